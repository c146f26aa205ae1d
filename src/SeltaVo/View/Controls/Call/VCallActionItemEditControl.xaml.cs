/*
 * WinUI code-behind that shows a localized unassigned message in the control's pill label.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Localization;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallActionItemEditControl : UserControl
    {
        public VCallActionItemEditControl()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent, which creates the named TextBlock.
            this.UnassignedPillTextBlock.Text = CallReportMessageManager.UnassignedMessage;
        }
    }
}
