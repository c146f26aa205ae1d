using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// True when the value is a non-empty string (e.g. a controlled field is enabled once its controlling field,
    /// or the order's contract, has a value); null, empty and non-string values are false.
    /// </summary>
    public sealed class StringToBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value is string text && !string.IsNullOrEmpty(text);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
