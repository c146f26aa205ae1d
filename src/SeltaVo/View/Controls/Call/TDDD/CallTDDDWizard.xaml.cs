/*
 * Code-behind for the wizard user control, which only loads its XAML layout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call.TDDD;

namespace SeltaVo.View.Controls.Call.TDDD
{
    public sealed partial class CallTDDDWizard : UserControl
    {
        public CallTDDDWizard()
        {
            this.InitializeComponent();
        }
    }
}
