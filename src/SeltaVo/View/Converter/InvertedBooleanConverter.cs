using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// The opposite of a bool; a value that is not a bool gives true.
    /// </summary>
    public class InvertedBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return !(value is bool flag && flag);
        }
    }
}
