/*
 * Code-behind for the agenda loading view; it only loads its markup.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class AgendaLoadingView : UserControl
    {
        public AgendaLoadingView()
        {
            this.InitializeComponent();
        }
    }
}
