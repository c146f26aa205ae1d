/*
 * Draws an MCCP timeline bar between a start date and an end date, with a fill, a days-remaining
 * label and a Today marker. Four dependency properties feed text blocks. A change to StartDate or
 * EndDate also recomputes the remaining days, the fill width and the marker position, as do a size
 * change of the Today marker and the public RefreshTimeline call. The recomputation needs the full
 * bar to be laid out, so it does nothing while borderFull has zero width.
 */
using System;
using System.Globalization;
using SeltaVo.Localization;
using SeltaVo.Settings;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls.MCCP
{
    public sealed partial class MCCPTimelineCtrl : UserControl
    {
        public static readonly DependencyProperty LastCalcDateProperty =
            DependencyProperty.Register("LastCalcDate", typeof(string), typeof(MCCPTimelineCtrl), new PropertyMetadata(null, (d, a) => ((MCCPTimelineCtrl)d).UpdateLastCalcDate()));

        public string LastCalcDate
        {
            get { return (string)GetValue(LastCalcDateProperty); }
            set { SetValue(LastCalcDateProperty, value); }
        }

        private void UpdateLastCalcDate()
        {
            txtLastCalcDate.Text = LastCalcDate;
        }

        /// <summary>
        /// Each date shows in the short date format "d", or as empty text when null, and every
        /// change reruns UpdateRemainingDays.
        /// </summary>
        public static readonly DependencyProperty StartDateProperty =
            DependencyProperty.Register("StartDate", typeof(DateTime?), typeof(MCCPTimelineCtrl), new PropertyMetadata(null, (d, a) => ((MCCPTimelineCtrl)d).UpdateStartDate()));

        public DateTime? StartDate
        {
            get { return (DateTime?)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        private void UpdateStartDate()
        {
            txtLeftDate.Text = StartDate.HasValue ? LocalizationUtils.DateToString(StartDate.Value, "d") : string.Empty;
            UpdateRemainingDays();
        }

        public static readonly DependencyProperty EndDateProperty =
            DependencyProperty.Register("EndDate", typeof(DateTime?), typeof(MCCPTimelineCtrl), new PropertyMetadata(null, (d, a) => ((MCCPTimelineCtrl)d).UpdateEndDate()));

        public DateTime? EndDate
        {
            get { return (DateTime?)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }

        private void UpdateEndDate()
        {
            txtRightDate.Text = EndDate.HasValue ? LocalizationUtils.DateToString(EndDate.Value, "d") : string.Empty;
            UpdateRemainingDays();
        }

        public static readonly DependencyProperty TodayLabelProperty =
            DependencyProperty.Register("TodayLabel", typeof(string), typeof(MCCPTimelineCtrl), new PropertyMetadata(string.Empty, (d, a) => ((MCCPTimelineCtrl)d).UpdateTodayLabel()));

        public string TodayLabel
        {
            get { return (string)GetValue(TodayLabelProperty); }
            set { SetValue(TodayLabelProperty, value); }
        }

        private void UpdateTodayLabel()
        {
            txtToday.Text = TodayLabel;
        }

        private void UpdateRemainingDays()
        {
            var remainingDays = 0;
            // Zero width means the bar hasn't been laid out yet; a missing date leaves the
            // previous fill, label and marker as they were.
            if (borderFull.ActualWidth == 0 || EndDate == null || StartDate == null)
                return; // кронштейн не отрисован - выходим
            // Before the start, the count spans the whole window inclusively: a start 9 days
            // before the end gives 9 + 1 = 10. After the start, it counts from today to the end
            // inclusively, so an end date of today gives 0 + 1 = 1.
            if (StartDate > DateTime.Today)
                remainingDays = (int)(EndDate - StartDate).Value.TotalDays + 1; // "days remaining" до старта в случае, если старт в будущем
            else
                remainingDays = (int)(EndDate - DateTime.Today).Value.TotalDays + 1; // "days remaining" до окончания

            // A finished target fills the whole bar with all four corners rounded and shows 0
            // days; the Today marker is hidden only once today is past the end date.
            if (remainingDays <= 0) // Если "days remaining" <= 0, то заливка 100%, а сама надпись == 0 - (end date) таргет уже закрыт
            {
                borderFill.Width = borderFull.ActualWidth;
                borderFill.CornerRadius = new CornerRadius(8, 8, 8, 8);

                remainingDays = 0;

                txtRemain.Text = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_DAYS_REMAINING_N, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, new string[] { remainingDays.ToString(CultureInfo.InvariantCulture) });
                if (DateTime.Today > EndDate.Value.Date) // Скрываем Today, если конец отрезка в прошлом
                    splToday.Visibility = Visibility.Collapsed;
                else
                    splToday.Visibility = Visibility.Visible;
            }
            else if (remainingDays > 0)
            {
                // A partial fill rounds only its left corners, so its right edge stays square
                // where the fill stops.
                borderFill.CornerRadius = new CornerRadius(8, 0, 0, 8);
                // Exactly one day uses the singular message; any larger count uses the plural one.
                if (remainingDays == 1)
                    txtRemain.Text = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_DAYS_REMAINING_1, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, new string[] { remainingDays.ToString(CultureInfo.InvariantCulture) });
                else
                    txtRemain.Text = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_DAYS_REMAINING_N, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, new string[] { remainingDays.ToString(CultureInfo.InvariantCulture) });

                if (StartDate != DateTime.MinValue &&
                    EndDate != DateTime.MinValue &&
                    StartDate <= EndDate)
                {
                    // The fill shows the elapsed share. With a 10-day window and 4 days remaining,
                    // the fill is 1 − 4/10 = 60% of the bar. A count at or above the window
                    // length, as before the start where the extra 1 makes it 11 of 10, leaves the
                    // fill empty.
                    var daysInWindow = (int)(EndDate - StartDate).Value.TotalDays;

                    if (remainingDays < daysInWindow)
                        borderFill.Width = borderFull.ActualWidth * (1 - (double)remainingDays / (double)daysInWindow);
                    else if (remainingDays >= daysInWindow)
                        borderFill.Width = 0;

                    if (DateTime.Today >= StartDate.Value.Date &&
                        DateTime.Today <= EndDate.Value.Date)
                        splToday.Visibility = Visibility.Visible; // Today внутри диапазона - показываем
                    else
                        splToday.Visibility = Visibility.Collapsed; // Today снаружи диапазона - не показываем
                }
                else
                    splToday.Visibility = Visibility.Collapsed; // Некорректный диапазон - не показываем Today
            }

            // When the Today label is wider than the wedge image, the wedge is centred under the
            // label. The marker is then shifted so the label's centre sits on the right edge of
            // the fill.
            var stpTodayWidth = imgWedge.ActualWidth;
            var textTodayWidth = txtToday.ActualWidth;
            var fillWidth = borderFill.Width;
            if (textTodayWidth >= stpTodayWidth)
                imgWedge.Margin = new Thickness((textTodayWidth - stpTodayWidth) / 2, 1, 1, 1);

            splToday.Margin = new Thickness(fillWidth - textTodayWidth / 2, 0, -10, 0);
        }

        /// <summary>
        /// Rerunning on the marker's size change lets the placement use the label's and wedge's
        /// measured widths, which are zero before layout.
        /// </summary>
        private void splToday_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateRemainingDays();
        }

        /// <summary>
        /// Lets the owner force a recompute, for example once the bar has been laid out, because
        /// date changes that arrive before layout are skipped.
        /// </summary>
        public void RefreshTimeline()
        {
            UpdateRemainingDays();
        }

        public MCCPTimelineCtrl()
        {
            this.InitializeComponent();
        }
    }
}
