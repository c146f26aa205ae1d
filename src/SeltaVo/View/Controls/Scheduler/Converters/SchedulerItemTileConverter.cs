/*
 * Gets a scheduler cell's tile value by unwrapping its SchedulerCellData and passing the calendar
 * item to AgendaItemToTileBackgroundConverter. Target type, parameter and language pass through
 * unchanged.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    /// <summary>
    /// Converter for schedule tile
    /// </summary>
    public class SchedulerItemTileConverter : IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not SchedulerCellData cellData)
            {
                return null;
            }

            // A cell with no calendar item gets null, so it gets no tile value.
            if (cellData.CalendarItem == null)
            {
                return null;
            }

            // A new inner converter is created on every call.
            AgendaItemToTileBackgroundConverter tileConverter = new();
            return tileConverter.Convert(cellData.CalendarItem, targetType, parameter, language);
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
