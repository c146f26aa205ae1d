/*
 * Code-behind for a location button. When its flyout closes, it clears the wizard view model's
 * ShowLocationFlyout flag so that the bound flyout state matches the view.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call.TDDD;

namespace SeltaVo.View.Controls.Call.TDDD
{
    public sealed partial class CallLocationButton : UserControl
    {
        public CallLocationButton()
        {
            this.InitializeComponent();
        }

        private void Flyout_Closed(object sender, object e)
        {
            if (DataContext is VMCallTDDDWizard wizard)
            {
                wizard.ShowLocationFlyout = false;
            }
        }
    }
}
