using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// A count to bool: a count of 0 (or no count) is false, any other count true. A field with no errors
    /// (FieldErrors[..].Count of 0) is therefore not invalid, and an order discount is enabled once the order has
    /// lines.
    /// </summary>
    public sealed class ZeroCountToBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value switch
            {
                int count => count != 0,
                long count => count != 0,
                _ => false
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
