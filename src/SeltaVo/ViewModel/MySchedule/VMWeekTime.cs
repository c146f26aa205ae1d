/*
 * Builds 24 hour-row captions for the week view, one per hour starting at midnight today, in "h
 * tt" or "HH" form depending on the locale's AM/PM setting.
 */
using System;
using System.Collections.ObjectModel;
using SeltaVo.Localization;

namespace SeltaVo.ViewModel.MySchedule
{
    public class VMWeekTime
    {
        public ObservableCollection<VMWeekTimeItem> WeekTimeItems { get; set; } = new ObservableCollection<VMWeekTimeItem>();

        public VMWeekTime()
        {
            DateTime dt = DateTime.Today;
            var is12hrFormat = LocalizationUtils.UseAmPmDesignator();
            for (int i = 0; i < 24; i++)
            {
                VMWeekTimeItem wti = new VMWeekTimeItem()
                {
                    Caption = is12hrFormat ?
                                LocalizationUtils.DateToString(dt, "h tt") :
                                LocalizationUtils.DateToString(dt, "HH")
                };

                WeekTimeItems.Add(wti);
                // Example: the fourth row reads "3 AM" in 12-hour form or "03" in 24-hour form.
                dt = dt.AddHours(1d);
            }
        }
    }

    public class VMWeekTimeItem
    {
        public string Caption { get; set; }
        /// <summary>
        /// Every row has the same fixed height of 80.
        /// </summary>
        public double Height { get; } = 80;

    }

}
