/*
 * Builds a per-column show/hide mask for the list scheduler from a start date, a column count and
 * a display mode. The mask has one entry per column, and every entry starts hidden. The mode then
 * decides which columns become visible. IsValid takes a column index given as a string, and
 * GetAssociatedDate takes it as an int; both return a result only for visible columns.
 */
using System;
using System.Collections.Generic;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.Localization;

namespace SeltaVo.View.Controls.Scheduler
{
    public class ListSchedulerValidColumns
    {
        public List<bool> ShowIndex;
        public DateTime StartDate;

        /// <summary>
        /// In Days10 mode, column i is visible only when the day StartDate plus i is not a locale
        /// weekend. In Days14 mode, every column is visible. Days5 and LastActivityDates show the
        /// first 5 columns, and Days7 shows the first 7. In those two cases totalColumns must be at
        /// least 5 or 7, or the indexing throws. Any other mode leaves daysToShow at -1, so no
        /// column is visible.
        /// </summary>
        public ListSchedulerValidColumns(DateTime start, int totalColumns, ListSchedulerMode mode)
        {
            StartDate = start;
            ShowIndex = new List<bool>();

            for (int i = 0; i < totalColumns; i++)
            {
                ShowIndex.Add(false);
            }

            if (mode == ListSchedulerMode.Days10)
            {
                for (int i = 0; i < totalColumns; i++)
                {
                    DateTime day = StartDate.AddDays(i);
                    ShowIndex[i] = !LocalizationUtils.LocaleIsWeekend(day);
                }

                return;
            }

            int daysToShow = -1;
            if (mode == ListSchedulerMode.Days5 || mode == ListSchedulerMode.LastActivityDates)
            {
                daysToShow = 5;
            }
            else if (mode == ListSchedulerMode.Days14)
            {
                daysToShow = totalColumns;
            }
            else if (mode == ListSchedulerMode.Days7)
            {
                daysToShow = 7;
            }

            for (int i = 0; i < daysToShow; i++)
            {
                ShowIndex[i] = true;
            }
        }

        /// <summary>
        /// Only a string is parsed. Any other type becomes null, so TryParse fails and the result
        /// is false. For example, "3" returns ShowIndex[3], and "-1" or "20" with 14 columns return
        /// false.
        /// </summary>
        public bool IsValid(object index)
        {
            if (int.TryParse(index as string, out int value))
            {
                return value < ShowIndex.Count && value >= 0 && ShowIndex[value];
            }

            return false;
        }

        /// <summary>
        /// The date is a plain offset of index days from StartDate, whatever the mode. For a
        /// visible column 4, that is StartDate plus 4 days.
        /// </summary>
        public DateTime? GetAssociatedDate(int index)
        {
            if (index < ShowIndex.Count && index >= 0 && ShowIndex[index])
            {
                return StartDate.AddDays(index);
            }

            return null;
        }
    }
}
