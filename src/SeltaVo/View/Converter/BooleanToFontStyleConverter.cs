/*
 * Picks a typography style from a flag: true gives DefaultBoldStyle, and anything else gives
 * DefaultStyle.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    public class BooleanToFontStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null and non-bool inputs also get the regular style.
            return value is bool foreground && foreground ? ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.DefaultBoldStyle) : ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.DefaultStyle);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
