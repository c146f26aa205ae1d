using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    /// <summary>
    /// Converter for column/row border from day header control
    /// </summary>
    public class SchedulerDaysHeaderBoarderConverter : IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Only an actual Visible value drops the bottom edge; Collapsed, null or a
            // non-Visibility value all fall through to the bordered case.
            if (value is Visibility visibility && visibility == Visibility.Visible)
            {
                return new Thickness(1, 0, 0, 0);
            }

            // Left and bottom edges of 1, so a hidden header row still keeps its bottom line.
            return new Thickness(1, 0, 0, 1);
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
