/*
 * Draws the same recurring markers along borderRect. Grid_SizeChanged sets borderRect's width from
 * colMiddle minus a fixed offset, then calls UpdateRecurringData. Marker positions use the
 * assigned Width, not ActualWidth, so they follow the value just set.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.View.Controls.AccountOverview
{
    public sealed partial class CallObjectivesOnScheduleIndicator3 : UserControl
    {
        public CallObjectivesOnScheduleIndicator3()
        {
            this.InitializeComponent();
        }

        public static readonly DependencyProperty RecurringDataProperty =
            DependencyProperty.Register("RecurringData", typeof(ObservableCollection<double>),
                typeof(CallObjectivesOnScheduleIndicator3), new PropertyMetadata(null));

        public ObservableCollection<double> RecurringData
        {
            get => (ObservableCollection<double>)GetValue(RecurringDataProperty);
            set => SetValue(RecurringDataProperty, value);
        }

        private void UpdateRecurringData()
        {
            // Returns before clearing when there is no data or no positive assigned width, so
            // earlier markers remain.
            if (this.RecurringData == null || this.RecurringData.Count <= 0 || this.borderRect.Width <= 0)
            {
                return;
            }

            // Clearing first stops markers from piling up across repeated resizes.
            this.splLines.Children.Clear();
            this.splImages.Children.Clear();
            // These running totals hold how far the earlier children already extend, so each
            // margin is relative. For example, with width 300 and items 0.2 and 0.6, the lines get
            // margins 59 and 179-61=118.
            double leftMarginLine = 0;
            double leftMarginImg = 2;
            foreach (var item in this.RecurringData)
            {
                // Fractions outside 0 to 1 are skipped and leave the totals unchanged.
                if (item >= 0 && item <= 1)
                {
                    var itemLine = new Border();
                    itemLine.Background = Application.Current.Resources["CallObjectiveRecurringLineBackgroundBrush"] as SolidColorBrush;
                    itemLine.Width = 1;
                    itemLine.Height = borderRect.Height;
                    itemLine.HorizontalAlignment = HorizontalAlignment.Left;
                    var tempMarginLine = borderRect.Width * item - 1 - leftMarginLine;
                    itemLine.Margin = new Thickness(tempMarginLine, 0, 0, 0);
                    this.splLines.Children.Add(itemLine);
                    leftMarginLine += tempMarginLine + 2;

                    var itemImg = new Image();
                    itemImg.Width = 8;
                    itemImg.Height = 8;
                    itemImg.Source =
                        new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_completed.png"));

                    //the width is 8,and we need to set it to center,we need to minus it
                    var tempMarginImg = borderRect.Width * item - 8 / 2 - leftMarginImg;

                    // Icons are top-aligned with a 4-unit top margin. With width 300 and item 0.2,
                    // the left margin is 60-4-2=54, and leftMarginImg becomes 64.
                    itemImg.Margin = new Thickness(tempMarginImg, 4, 0, 0);
                    itemImg.HorizontalAlignment = HorizontalAlignment.Left;
                    itemImg.VerticalAlignment = VerticalAlignment.Top;
                    this.splImages.Children.Add(itemImg);
                    leftMarginImg += tempMarginImg + 8;
                }
            }
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double offsetFactor = 32.31089;
            // Markers are redrawn only when the width was updated. A column at or below the offset
            // leaves both the width and the markers as they were.
            if (colMiddle.ActualWidth > offsetFactor)
            {
                borderRect.Width = colMiddle.ActualWidth - offsetFactor;
                UpdateRecurringData();
            }
        }
    }
}
