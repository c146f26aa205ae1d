/*
 * Code-behind for an address button. When its flyout closes, it clears the wizard view model's
 * ShowAddressFlyout flag so that the bound flyout state matches the view.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call.TDDD;

namespace SeltaVo.View.Controls.Call.TDDD
{
    public sealed partial class CallStateDistribButton : UserControl
    {
        public CallStateDistribButton()
        {
            this.InitializeComponent();
        }

        private void Flyout_Closed(object sender, object e)
        {
            if (DataContext is VMCallTDDDWizard wizard)
            {
                wizard.ShowAddressFlyout = false;
            }
        }
    }
}
