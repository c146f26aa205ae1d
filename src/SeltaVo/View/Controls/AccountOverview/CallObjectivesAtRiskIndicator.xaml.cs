/*
 * Places the "today" label panel (splToday) and the wedge image against the widths of borderV and
 * borderD each time the stack panel is resized. There are three cases: borderD fits within borderV
 * plus half the label; the label is at least as wide as borderV; or the label is centred on
 * borderV's width. The wedge margin changes only when the label is at least as wide as the image.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.AccountOverview
{
    public sealed partial class CallObjectivesAtRiskIndicator : UserControl
    {
        public CallObjectivesAtRiskIndicator()
        {
            this.InitializeComponent();
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double imageWidth = imgWedge.ActualWidth;
            double todayWidth = txtToday.ActualWidth;
            double borderVWidth = borderV.ActualWidth;
            double borderDWidth = borderD.ActualWidth;

            // Example: borderV 100, label 40, borderD 110 meets 110 <= 120, so splToday gets a
            // left margin of 100 - 40 = 60 and the wedge a left margin of 40 - 10 - imageWidth /
            // 2.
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
