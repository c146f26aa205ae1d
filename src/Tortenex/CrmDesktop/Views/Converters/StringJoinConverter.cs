using Microsoft.UI.Xaml.Data;
using System;
using System.Collections;
using System.Linq;

namespace Tortenex.CrmDesktop.Views.Converters
{
    /// <summary>
    /// Joins the items of a list into one text, separated by the converter parameter (", " when
    /// none is given). A string passes through as it is; null gives an empty text.
    /// </summary>
    public class StringJoinConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is string text)
            {
                return text;
            }

            if (value is IEnumerable items)
            {
                var separator = parameter as string ?? ", ";
                return string.Join(separator, items.Cast<object>().Where(item => item != null));
            }

            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
