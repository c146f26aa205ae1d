using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;
using Windows.UI.Text;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Text style of an order line's main text by its CanEdit flag: the default style for an editable
    /// line, the italic body style for one that cannot be edited.
    /// </summary>
    public class ItalicColorEBlockStyle : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return ResourceLookup.GetTypographyStyle(value is bool canEdit && canEdit
                ? TypographyThemeResourceKey.DefaultStyle
                : TypographyThemeResourceKey.UIBodyItalic);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Text style of an order line's secondary text (under the main text) by its CanEdit flag: the
    /// caption style, in italics for a line that cannot be edited.
    /// </summary>
    public class SubItalicColorEBlockStyle : IValueConverter
    {
        private static Style _italicCaptionStyle;

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var captionStyle = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.CaptionTextBlockStyle);
            if (value is bool canEdit && canEdit)
            {
                return captionStyle;
            }

            return _italicCaptionStyle ??= new Style(typeof(TextBlock))
            {
                BasedOn = captionStyle,
                Setters = { new Setter(TextBlock.FontStyleProperty, FontStyle.Italic) }
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
