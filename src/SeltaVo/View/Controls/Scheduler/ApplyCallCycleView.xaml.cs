/*
 * Code-behind for the apply-call-cycle view; it only loads its markup.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class ApplyCallCycleView : UserControl
    {
        public ApplyCallCycleView()
        {
            this.InitializeComponent();
        }
    }
}
