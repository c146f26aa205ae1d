/*
 * Does the same "today" label and wedge placement as the at-risk indicator, but measured against
 * borderOnSchedule instead of borderV. Every resize re-reads the four widths and recomputes the
 * splToday margin. The wedge margin is recomputed only when the label is at least as wide as the
 * image.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.AccountOverview
{
    public sealed partial class CallObjectivesOnScheduleIndicator : UserControl
    {
        public CallObjectivesOnScheduleIndicator()
        {
            this.InitializeComponent();
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double imageWidth = imgWedge.ActualWidth;
            double todayWidth = txtToday.ActualWidth;
            double borderVWidth = borderOnSchedule.ActualWidth;
            double borderDWidth = borderD.ActualWidth;

            // Example: borderOnSchedule 200, label 40, borderD 300 fails this test and the next,
            // so the last branch sets splToday's left margin to 200 - 20 = 180. With a 10-wide
            // image, the wedge's left margin becomes (40 - 10) / 2 = 15.
            if (borderDWidth <= borderVWidth + todayWidth / 2)
            {
                splToday.Margin = new Thickness(borderVWidth - todayWidth, 0, 0, 0);
                if (todayWidth >= imageWidth)
                {
                    imgWedge.Margin = new Thickness(todayWidth - (borderDWidth - borderVWidth) - imageWidth / 2, 1, -imageWidth / 2, 1);
                }
            }
            else if (todayWidth >= borderVWidth)
            {
                // Reached when borderD extends past the label's midpoint but the label is at least
                // as wide as borderOnSchedule. The panel shifts left by half the image width, and
                // the wedge is offset by borderOnSchedule's width.
                splToday.Margin = new Thickness(-imageWidth / 2, 0, 0, 0);
                if (todayWidth >= imageWidth)
                {
                    imgWedge.Margin = new Thickness(borderVWidth, 1, 1, 1);
                }
            }
            else
            {
                splToday.Margin = new Thickness(borderVWidth - todayWidth / 2, 0, -imageWidth / 2, 0);
                if (todayWidth >= imageWidth)
                {
                    imgWedge.Margin = new Thickness((todayWidth - imageWidth) / 2, 1, 1, 1);
                }
            }
        }
    }
}
