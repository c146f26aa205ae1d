using System;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// The plain text of an HTML fragment; anything that is not a text gives an empty text.
    /// </summary>
    public class HtmlStripperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return StringUtils.StripHtmlFormatting(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
