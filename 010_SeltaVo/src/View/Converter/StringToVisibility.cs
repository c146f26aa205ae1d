using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Visible for a text that is not empty, collapsed for null, an empty text or a value that is not a text.
    /// </summary>
    public class StringToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value is string text && !string.IsNullOrEmpty(text) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
