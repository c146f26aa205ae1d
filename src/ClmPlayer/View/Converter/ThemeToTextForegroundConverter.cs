using Microsoft.UI.Xaml.Data;
using System;
using Tortenex.CrmDesktop.Common.Features;

namespace ClmPlayer.View.Converter;

/// <summary>
/// The current theme's primary text brush, looked up on each conversion so a theme change shows on
/// the next one (the text counterpart of ThemeToPaneBackgroundConverter).
/// </summary>
public class ThemeToTextForegroundConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.TextFillColorPrimaryBrush);
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
