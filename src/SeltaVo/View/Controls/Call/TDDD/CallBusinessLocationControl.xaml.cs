/*
 * Code-behind for a user control that only loads its XAML layout and adds no logic.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call.TDDD;

namespace SeltaVo.View.Controls.Call.TDDD
{
    public sealed partial class CallBusinessLocationControl : UserControl
    {
        public CallBusinessLocationControl()
        {
            this.InitializeComponent();
        }
    }
}
