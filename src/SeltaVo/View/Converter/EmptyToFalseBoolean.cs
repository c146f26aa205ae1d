using System;
using System.Collections;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// False for null, an empty text or an empty collection; true for any other value.
    /// </summary>
    public class EmptyToFalseBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value switch
            {
                null => false,
                string text => text.Length > 0,
                ICollection collection => collection.Count > 0,
                _ => true
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
