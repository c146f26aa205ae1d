/*
 * Shows and sizes the per-day columns of the list scheduler. The parameter carries a zero-based
 * column index and the bound value carries the ListSchedulerMode. SchedulerDayVisibilityConverter
 * shows a column only when its index is below the mode's day count, which is five for
 * LastActivityDates. SchedulerDayColumnWidthConverter reuses that check, then divides the star
 * width from SchedulerDayDataListWidthConverter by the same day count.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.Metadata;
using SeltaVo.View.Controls.Scheduler;
using SeltaVo.View.Controls.Scheduler.Converters;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    public class SchedulerDayVisibilityConverter : IValueConverter
    {
        #region Public Methods
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            bool isValid = false;
            int div_columns = -1;
            // The parameter must be a string; any other type, a non-numeric string or a non-mode
            // value leaves the column collapsed.
            if (Int32.TryParse(parameter as string ?? string.Empty, out div_columns) && value is ListSchedulerMode)
            {
                var mode = (ListSchedulerMode)value;
                // Example: in Days7 the parameters "0" to "6" are visible and "7" collapses.
                if (mode == ListSchedulerMode.Days5 && div_columns < 5)
                {
                    isValid = true;
                }
                else if (mode == ListSchedulerMode.Days7 && div_columns < 7)
                {
                    isValid = true;
                }
                else if (mode == ListSchedulerMode.Days10 && div_columns < 10)
                {
                    isValid = true;
                }
                else if (mode == ListSchedulerMode.Days14 && div_columns < 14)
                {
                    isValid = true;
                }
                else if (mode == ListSchedulerMode.LastActivityDates && div_columns < 5)
                {
                    isValid = true;
                }
            }
            return isValid ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
        #endregion
    }
    public class SchedulerDayColumnWidthConverter : IValueConverter
    {
        #region Public Methods
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var visibilityConverter = new SchedulerDayVisibilityConverter();
            // Hidden columns get zero pixels so they take no space.
            if ((Visibility)visibilityConverter.Convert(value, targetType, parameter, language) == Visibility.Collapsed)
            {
                return new GridLength(0, GridUnitType.Pixel);
            }

            var widthConverter = new SchedulerDayDataListWidthConverter();
            // Only the numeric part of the star width is kept; the star unit is applied again when
            // the result is built.
            var width = ((GridLength)widthConverter.Convert(value, targetType, parameter, language)).Value;
            // This fallback divisor is never used for non-mode values, because the visibility
            // check above already returned zero width for them.
            double columns = 5;
            if(value is ListSchedulerMode)
            {
                var mode = (ListSchedulerMode) value;
                if(mode == ListSchedulerMode.Days5)
                {
                    columns = 5;
                }
                else if(mode == ListSchedulerMode.Days7)
                {
                    columns = 7;
                }
                else if (mode == ListSchedulerMode.Days10)
                {
                    columns = 10;
                }
                else if (mode == ListSchedulerMode.Days14)
                {
                    columns = 14;
                }
                else if (mode == ListSchedulerMode.LastActivityDates)
                {
                    columns = 5;
                }
            }
            // Example: Days10 gives 949.33096 / 10, about 94.93 star per column, and Days5 gives
            // 842.66456 / 5, about 168.53.
            return new GridLength(width / columns, GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
        #endregion
    }
}
