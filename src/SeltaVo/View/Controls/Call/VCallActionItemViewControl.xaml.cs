/*
 * Read-only counterpart that puts the same localized unassigned message in its pill label.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Localization;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallActionItemViewControl : UserControl
    {
        public VCallActionItemViewControl()
        {
            this.InitializeComponent();
            // Needs InitializeComponent first, or the TextBlock field is unset.
            this.UnassignedPillTextBlock.Text = CallReportMessageManager.UnassignedMessage;
        }
    }
}
