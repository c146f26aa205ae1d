/*
 * Shows a scheduler content column only when its index, passed as the converter parameter, maps to
 * a date in the ListSchedulerValidColumns application resource; the bound value is ignored. The
 * static IsInValidColumns also hands back that date for callers that need it. FindCalendarItem
 * looks up a row's calendar item for a given day.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using System.Linq;
using SeltaVo.View.Controls.Scheduler;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    public class SchedulerContentColumnVisibilityConverter : IValueConverter
    {
        #region Public Methods
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            DateTime? date;
            // The date is discarded here; only whether one exists matters.
            if (IsInValidColumns(parameter, out date))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }

        public static bool IsInValidColumns(object parameter, out DateTime? associatedDate)
        {
            associatedDate = null;
            int columnIndex;
            //If parameter isn't a valid int, return false. 
            if (!Int32.TryParse(parameter?.ToString(), out columnIndex)) return false;

            //Check if the current column index is valid.
            if (App.Current.Resources.ContainsKey("ListForSchedulerValidColumns"))
            {
                var resource = App.Current.Resources["ListForSchedulerValidColumns"] as ListSchedulerValidColumns;
                if (resource != null)
                {
                    associatedDate = resource.GetAssociatedDate(columnIndex);
                    // A null date from GetAssociatedDate means the index has no valid column. A
                    // missing resource or an unparsable parameter also yields false with a null
                    // date.
                    return associatedDate!=null;
                }
            }
            return false;
        }

        public static VMCalendarItem FindCalendarItem(ListSchedulerItem item, DateTime dt)
        {
            if (item == null)
            {
                return null;
            }

            var calendarItems = item.CalenderItemsWithinDateRange;
            if (calendarItems == null)
            {
                return null;
            }

            // Returns the first item whose call date has the same day of month as dt. Items
            // without call data or a call date are skipped, and an empty list gives null.
            return calendarItems.FirstOrDefault(x => x.CallData != null && x.CallData.call_date__v.HasValue && x.CallData.call_date__v.Value.Day == dt.Day);
        }

        #endregion
    }
}
