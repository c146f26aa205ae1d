/*
 * Draws a bar with recurring markers and a "today" label with a wedge image.
 * StackPanel_SizeChanged first places splToday and imgWedge against the width of borderOnSchedule
 * inside borderD. It then calls UpdateRecurringData. That method rebuilds one line in splLines and
 * one icon in splImages for each RecurringData fraction, scaled to borderD's width. In this code,
 * markers are redrawn only on that resize, not when the collection or property changes.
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
    public sealed partial class CallObjectivesOnScheduleIndicator2 : UserControl
    {
        public CallObjectivesOnScheduleIndicator2()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registered with a null default and no change callback, so assigning a new collection
        /// does not redraw the markers by itself.
        /// </summary>
        public static readonly DependencyProperty RecurringDataProperty =
            DependencyProperty.Register("RecurringData", typeof(ObservableCollection<double>),
                typeof(CallObjectivesOnScheduleIndicator2), new PropertyMetadata(null));

        public ObservableCollection<double> RecurringData
        {
            get => (ObservableCollection<double>)GetValue(RecurringDataProperty);
            set => SetValue(RecurringDataProperty, value);
        }

        private void UpdateRecurringData()
        {
            // Returns before clearing when there is no data or borderD has not been laid out, so
            // the previous markers stay on screen.
            if (this.RecurringData == null || this.RecurringData.Count <= 0 || this.borderD.ActualWidth <= 0)
            {
                return;
            }

            // Clearing first stops markers from piling up across repeated resizes.
            this.splLines.Children.Clear();
            this.splImages.Children.Clear();
            // Each new margin is measured from where the earlier children end, so these running
            // totals are subtracted from each absolute position. For example, with width 200 and
            // items 0.25 and 0.5, the line margins are 49 and then 100-1-51=48.
            double leftMarginLine = 0;
            double leftMarginImg = 2;
            foreach (var item in this.RecurringData)
            {
                // Fractions outside 0 to 1 get no marker and do not move the running totals.
                if (item >= 0 && item <= 1)
                {
                    var itemLine = new Border();
                    itemLine.Background = Application.Current.Resources["CallObjectiveRecurringLineBackgroundBrush"] as SolidColorBrush;
                    itemLine.Width = 1;
                    itemLine.Height = borderD.Height;
                    itemLine.HorizontalAlignment = HorizontalAlignment.Left;
                    var tempMarginLine = borderD.ActualWidth * item - 1 - leftMarginLine;
                    itemLine.Margin = new Thickness(tempMarginLine, 0, 0, 0);
                    this.splLines.Children.Add(itemLine);
                    leftMarginLine += tempMarginLine + 2;

                    var itemImg = new Image();
                    itemImg.Width = 8;
                    itemImg.Height = 8;
                    itemImg.Source =
                        new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_completed.png"));

                    //the width is 8,and we need to set it to center,we need to minus it
                    var tempMarginImg = borderD.ActualWidth * item - 8 / 2 - leftMarginImg;

                    // With width 200 and item 0.25, the icon margin is 50-4-2=44. The next icon at
                    // 0.5 then gets 100-4-54=42.
                    itemImg.Margin = new Thickness(tempMarginImg, 1, 0, 1 + 4);
                    itemImg.HorizontalAlignment = HorizontalAlignment.Left;
                    this.splImages.Children.Add(itemImg);
                    leftMarginImg += tempMarginImg + 8;
                }
            }
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double wedgeWidth = imgWedge.ActualWidth;
            double todayWidth = txtToday.ActualWidth;
            double borderWidth = borderOnSchedule.ActualWidth;
            double totalWidth = borderD.ActualWidth;
            // Label too close to the right end: its right edge is aligned with the on-schedule
            // width. With border 120, label 40 and total 130, 130 <= 140, so the margin is 80.
            if (totalWidth <= borderWidth + todayWidth / 2)
            {
                splToday.Margin = new Thickness(borderWidth - todayWidth, 0, 0, 0);
                if (todayWidth >= wedgeWidth)
                {
                    imgWedge.Margin = new Thickness(todayWidth - (totalWidth - borderWidth) - wedgeWidth / 2, 1, -wedgeWidth / 2, 1);
                }
            }
            else if (todayWidth >= borderWidth)
            {
                splToday.Margin = new Thickness(-wedgeWidth / 2, 0, 0, 0);
                if (todayWidth >= wedgeWidth)
                {
                    imgWedge.Margin = new Thickness(borderWidth, 1, 1, 1);
                }
            }
            else
            {
                splToday.Margin = new Thickness(borderWidth - todayWidth / 2, 0, -wedgeWidth / 2, 0);
                if (todayWidth >= wedgeWidth)
                {
                    imgWedge.Margin = new Thickness((todayWidth - wedgeWidth) / 2, 1, 1, 1);
                }
            }

            // Markers depend on borderD's width, so they are rebuilt after every resize.
            UpdateRecurringData();
        }
    }
}
