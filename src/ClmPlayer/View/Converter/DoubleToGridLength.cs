using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace ClmPlayer.View.Converter
{
    /// <summary>
    /// Converter for the grid length
    /// </summary>
    public class DoubleToGridLength : IValueConverter
    {
        /// <summary>
        /// Convert Value to grid length
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>Gridlength</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            // Only a boxed double gives its own pixel width. An int, null or any other type gives
            // 0 pixels.
            if (value is double)
            {
                double d = (double)value;
                return new GridLength(d, GridUnitType.Pixel);
            }
            return new GridLength(0, GridUnitType.Pixel);
        }

        /// <summary>
        /// Converter.ConvertBack
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>The value of the grid length</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            if (value is GridLength)
            {
                // Only the number is returned; the unit type is dropped.
                return ((GridLength)value).Value;
            }
            return 0;
        }
    }
}
