/*
 * Picks one of two theme color keys from a bool and returns what ResourceLookup.GetThemeBrush
 * gives for that key; only a boxed true selects TrueValue, while null or any other value selects
 * FalseValue.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Views.Converters;

public sealed class BooleanToThemeBrushConverter : IValueConverter
{
    public ColorThemeResourceKey TrueValue { get; set; }
    public ColorThemeResourceKey FalseValue { get; set; }

    public object? Convert(object value, Type targetType, object parameter, string language)
    {
        return ResourceLookup.GetThemeBrush(value is true ? TrueValue : FalseValue);
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}
