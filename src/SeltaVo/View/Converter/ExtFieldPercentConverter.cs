using System;
using Microsoft.UI.Xaml.Data;

using SeltaVo.Model;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// This converter is used for extension fields data binding.
    /// The converter is used to convert a decimal value into a percentage.
    /// It receives the value from the extension fields decimal value property, and
    /// returns the percent value (times by 100).
    ///
    /// If an optional integer parameter is provided, it is used as the number of
    /// decimals to round to, with MidpointRounding.AwayFromZero. By default, no rounding is done.
    /// </summary>
    public class ExtFieldPercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            decimal decimalValue;
            // Only a boxed decimal is accepted; double, int or string input gives null.
            if (value is decimal)
            {
                decimalValue = (decimal)value;
            }
            else
            {
                return null;
            }

            decimal percentValue = decimalValue * 100;

            // We have passed an integer value as format for decimals?
            // Update the value conversion to the corresponding format.
            if (parameter is int)
            {
                int decimals = (int)parameter;
                percentValue = Math.Round(percentValue, decimals, MidpointRounding.AwayFromZero);
            }

            return percentValue;
        }

        /// <summary>
        /// Divides by 100 without undoing any rounding, so 12.5 goes back as 0.125.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            decimal decimalValue;
            if (value is decimal)
            {
                decimalValue = (decimal)value;
            }
            else
            {
                return null;
            }

            return decimalValue / 100;
        }
    }
}
