/*
 * Holds two converters that branch on whether the bound value is null: one returns one of two
 * configured objects, the other a Visibility. Neither maps a value back.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Views.Features;

namespace Tortenex.CrmDesktop.Views.Converters;

public class NullToValueConverter : IValueConverter
{
    public object ValueForNull { get; set; }
    public object ValueForNotNull { get; set; }

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Tests only for null, so empty strings and default values count as not null.
        var retVal = (value == null) ? ValueForNull : ValueForNotNull;
        // Lets XAML supply the values as plain strings for an enum target: with ValueForNull
        // "Collapsed" and target Visibility, a null input parses to Visibility.Collapsed. If
        // parsing fails, the string itself is returned.
        if (targetType.IsEnum)
        {
            if (retVal is string)
            {
                object enumRetval;
                if (Enum.TryParse(targetType, (string)retVal, out enumRetval))
                {
                    return enumRetval;
                }
            }
        }

        return retVal;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}


public class NullVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Null gives FalseValue, which defaults to Collapsed; any other value gives Visible.
        Visibility ret = value == null ? FalseValue : Visibility.Visible;
        // Any non-null parameter, whatever its content, passes the result through Invert.
        if (parameter != null)
            ret = ret.Invert();

        return ret;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return null;
    }

    public Visibility FalseValue { get; set; } = Visibility.Collapsed;
}
