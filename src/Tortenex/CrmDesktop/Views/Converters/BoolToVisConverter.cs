/*
 * Converts a bool to Visibility, using FalseValue for false, and back again; any non-null
 * converter parameter flips the result in both directions. A shared static instance lets code call
 * Convert(bool) without a binding.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using Tortenex.CrmDesktop.Views.Features;

namespace Tortenex.CrmDesktop.Views.Converters;

[Obsolete]
public sealed class BoolToVisConverter : IValueConverter
{
    public Visibility FalseValue { get; set; } = Visibility.Collapsed;

    private static BoolToVisConverter _Instance
        = new BoolToVisConverter();
    private static Type _VisType
        = typeof(Visibility);

    public object Convert(object value, Type targetType,
                          object parameter, string language)
    {
        Visibility state = value is bool b && b ? Visibility.Visible : FalseValue;

        if (parameter != null)
        {
            // Resolves to ViewExtensions.Invert: Visible becomes FalseValue and anything else
            // becomes Visible, so true with a parameter gives Collapsed by default.
            state = state.Invert(FalseValue);
        }

        return state;
    }

    public object ConvertBack(object value, Type targetType,
                               object parameter, string language)
    {
        bool v = value is Visibility vis && vis == Visibility.Visible;

        if (parameter != null)
        {
            v = !v;
        }

        return v;
    }

    public static Visibility Convert(bool input)
    {
        return (Visibility)_Instance.Convert(input, _VisType, null, null);
    }
}
