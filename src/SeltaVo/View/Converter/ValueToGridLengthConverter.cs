/*
 * Converts a double to a pixel GridLength and back; the bound value must be a boxed double, or the
 * unboxing cast throws.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public sealed class ValueToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return new GridLength((double)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Writing back returns the GridLength's numeric value, dropping its unit type.
            return ((GridLength)value).Value;
        }
    }
}
