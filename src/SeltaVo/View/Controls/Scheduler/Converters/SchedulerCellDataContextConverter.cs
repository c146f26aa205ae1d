/*
 * Wraps a bound ListSchedulerItem and a cell index, given as the converter parameter, into a
 * SchedulerCellData.
 */
using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    /// <summary>
    /// Converter for cell datacontext
    /// </summary>
    public class SchedulerCellDataContextConverter : IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The parameter must be a string that parses as an int, such as "2". Any other
            // parameter, or a value that is not a ListSchedulerItem, yields null.
            if (value is ListSchedulerItem item && int.TryParse(parameter as string, out int index))
            {
                return new SchedulerCellData(item, index);
            }

            return null;
        }

        /// <summary>
        /// Convert back
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
