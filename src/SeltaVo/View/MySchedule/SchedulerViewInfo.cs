/*
 * Holds shared scheduler view settings and the back-dating checks. LoadConfig must run before the
 * font and menu-item fields are read: it loads the scheduler configuration, reads the default font
 * family and size from application resources, and creates the three calendar menu items with
 * localized labels. The back-date checks take a cycle of calendar items, move each item onto the
 * week or day anchored at the scheduler's active date, and report whether any moved item falls
 * outside the allowed call back-dating window.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Scheduler;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;
using Microsoft.UI.Xaml.Markup;
using SeltaVo.Localization;

namespace SeltaVo.View.MySchedule
{
    public static class SchedulerViewInfo
    {
        public static Brush BrushShadeLight { get { return ColorUtils.AppColorM; } }
        public static Brush BrushShadeDark { get { return ColorUtils.AppColorN; } }
        public static Brush BrushOrange { get { return ColorUtils.AppColorV; } }
        public static Brush BrushText { get { return ColorUtils.AppColorF; } }
        public static Brush BrushWhite { get { return ColorUtils.ColorWhite; } }
        public static Brush BrushBlack { get { return ColorUtils.ColorBlack; } }
        /// <summary>
        /// A fixed ARGB colour built once; the other brushes are fetched from ColorUtils on each
        /// read.
        /// </summary>
        private static Brush brushCycleTitle = new SolidColorBrush(ColorHelper.FromArgb(0xFF, 205, 215, 185));
        public static Brush BrushCycleTitle { get { return brushCycleTitle; } }

        public static FontFamily DefaultFontFamily;
        public static double DefaultFontSize;

        public static TortenexMenuFlyoutItem CalendarMenuItemCall;
        public static TortenexMenuFlyoutItem CalendarMenuItemToT;
        public static TortenexMenuFlyoutItem CalendarMenuItemApplyCallCycle;

        /// <summary>
        /// Resolved on each read, so it follows the current scheduler mode.
        /// </summary>
        public static Type CallerType => SchedulerInfo.IsSchedulerMode ? typeof(MyScheduleView) :
                                                                         typeof(MultiChannelCalendar);

        public static void LoadConfig(bool isSchedulerMode)
        {
            SchedulerInfo.LoadConfig(isSchedulerMode);

            DefaultFontFamily = Application.Current.Resources["TortenexFontFamily"] as FontFamily;
            // The unboxing cast throws if the ElevenPT resource is absent or not a double.
            DefaultFontSize = (double)Application.Current.Resources["ElevenPT"];

            CalendarMenuItemCall = new TortenexMenuFlyoutItem(
                MessageManager.getMessageCatalogWithDefault("ADD_CALL", MessageCatalogConstants.MSG_CAT_SCHEDULER, "Add Call"));
            CalendarMenuItemToT = new TortenexMenuFlyoutItem(
                MessageManager.getMessageCatalogWithDefault("ADD_TIME_OFF_TERRITORY", MessageCatalogConstants.MSG_CAT_SCHEDULER, "Add Time Off Territory"));
            CalendarMenuItemApplyCallCycle = new TortenexMenuFlyoutItem(
                SchedulerInfo.LABEL_APPLY_CALL_CYCLE);
        }

        /// <summary>
        /// Returns true when the date is too far back to save a call, and a null date counts as not
        /// back-dated. The time of day is dropped before the validity check. The warning, with the
        /// threshold formatted into it, appears only when a sender is given and delayMessage is
        /// false.
        /// </summary>
        public static bool IsInputBackDate(DateTime? dateTime, UIElement sender = null, bool delayMessage = false)
        {
            if (dateTime == null)
                return false;

            if (VMCallUtils.IsCallBackDatingValid(((DateTime)dateTime).Date))
                return false;

            if (sender != null && delayMessage == false)
                TortenexMessageOK.ShowMessage(String.Format(MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CALLREPORT_CALL_BACKDATE_WARNING, 
                    MessageCatalogConstants.MSG_CAT_CALLREPORT,
                    "You may not save a call more than {0} days in the past."), 
                    VMCallUtils.CALL_BACKDATE_THRESHOLD),
                    sender);

            return true;
        }

        public static bool BackDateInCycleDataOccurs(CycleData cycleData, UIElement sender = null)
        {
            // A negative threshold or a missing cycle makes this report no back-dating.
            if (VMCallUtils.CALL_BACKDATE_THRESHOLD < 0 || cycleData == null)
                return false;

            DateTime firstCycleDate;
            // Week data is anchored to the locale's first day of the active date's week, so a
            // cycle applied midweek starts on that week's first day; day data uses the active date
            // itself.
            if (cycleData.IsWeekData)
            {
                firstCycleDate = SchedulerInfo.ActiveDate.Date;
                firstCycleDate = LocalizationUtils.LocaleGetFirstDayOfWeekDate(firstCycleDate);
                firstCycleDate = firstCycleDate.Date;
            }
            else  //day
                firstCycleDate = SchedulerInfo.ActiveDate.Date;

            return IsBackDateInCycle(cycleData, firstCycleDate, sender);
        }

        private static bool IsBackDateInCycle(CycleData cycleData, DateTime targetDateTime, UIElement sender)
        {
            if (cycleData == null) return false;
            var targetDate = targetDateTime.Date;

            if (cycleData.IsWeekData)
            {
                var weekStartDate = LocalizationUtils.LocaleGetFirstDayOfWeekDate(targetDate).Date;
                var oldWeekStart = LocalizationUtils.LocaleGetFirstDayOfWeekDate(cycleData.Data[0].Date).Date;
                // Whole days between the target week start and the week holding the cycle's first
                // day, so Data must contain at least one day. For example, a target week starting
                // on day 14 and a cycle week starting on day 7 give 7, and each item shifts by 7
                // days, keeping its time of day.
                var offset = (int)(weekStartDate.Subtract(oldWeekStart)).TotalDays;
                foreach (DayViewData day in cycleData.Data)
                {
                    foreach (VMCalendarItem calendarItem in day.DayData)
                    {
                        var dt = calendarItem.CurrentDate.AddDays(offset);
                        if(calendarItem.CallCycleData.duration__v != null && calendarItem.CallCycleData.duration__v.HasValue)
                        {
                            var temp = calendarItem.CallCycleData.duration__v.Value;
                        }

                        // Checking stops at the first back-dated item, so at most one warning is
                        // shown per call.
                        if (SchedulerViewInfo.IsInputBackDate(dt, sender))
                            return true;
                    }
                }
            }
            else
            {
                foreach (DayViewData day in cycleData.Data)
                {
                    foreach (VMCalendarItem calendarItem in day.DayData)
                    {
                        DateTime calItemTime = calendarItem.CurrentDate;
                        // Keeps each item's hour and minute but moves it onto the target date with
                        // seconds set to zero; an item at 09:30 becomes 09:30 on the target date.
                        DateTime newTime = new DateTime(targetDate.Year, targetDate.Month,
                            targetDate.Day, calItemTime.Hour, calItemTime.Minute, 0);

                        if (calendarItem.CallCycleData.duration__v != null && calendarItem.CallCycleData.duration__v.HasValue)
                        {
                            var temp = calendarItem.CallCycleData.duration__v.Value;
                        }

                        if (SchedulerViewInfo.IsInputBackDate(newTime, sender))
                            return true;
                    }
                }
            }
            // No shifted item fell outside the allowed back-dating window.
            return false;
        }
    }
}
