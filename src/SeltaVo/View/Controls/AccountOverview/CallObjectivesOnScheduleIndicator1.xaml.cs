/*
 * Keeps borderRect sized to the middle column. On each grid resize, its width becomes colMiddle's
 * actual width minus a fixed offset.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Controls.AccountOverview
{
    public sealed partial class CallObjectivesOnScheduleIndicator1 : UserControl
    {
        public CallObjectivesOnScheduleIndicator1()
        {
            this.InitializeComponent();
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double offsetFactor = 32.31089;
            // If the column is no wider than the offset, the rectangle keeps its last width, so it
            // never gets a zero or negative width.
            if (colMiddle.ActualWidth > offsetFactor)
            {
                borderRect.Width = colMiddle.ActualWidth - offsetFactor;
            }

        }
    }
}
