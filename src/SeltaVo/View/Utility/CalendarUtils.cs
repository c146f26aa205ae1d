using SeltaVo.Metadata;
using System;
using System.Reactive;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.ViewModel;
using Windows.UI;

namespace SeltaVo.View.Utility
{
    public class CalendarUtils
    {
        // Move an end date at exactly 12:00am back by one tick so that day is not counted as part of the period
        // The CalendarView.SelectedDate does not adhere to this rule and will always include the current day
        public static int NumDaysInPeriodForExtCalendar(DateTime date1, DateTime date2)
        {
            // An end at 2024-03-05 00:00 becomes 2024-03-04 23:59:59.9999999, so 03-01 to 03-05
            // counts 3 days, not 4.
            if (date2.TimeOfDay == TimeSpan.Zero)                
            {
                date2 = date2.AddTicks(-1);
            }

            return NumDaysInPeriod(date1, date2);

        }

        // The method calculates number of days between two dates
        public static int NumDaysInPeriod(DateTime date1, DateTime date2)
        {
            TimeSpan ts = date2 - date1;

            // Days counts only whole 24-hour spans; 23 hours gives 0.
            int days = ts.Days;

            // A reversed range counts as 0 rather than negative.
            if (days < 0)
            {
                days = 0;
            }
            else if (days == 0 && date1.Date < date2.Date)
            {
                days = 1;
            }

            return days;
        }
    }
}
