/*
 * Turns a bool into an opacity: 1.0 for true and a dimmer value for false, with Not swapping which
 * side is dimmed.
 */
using System;
using System.Globalization;
using Microsoft.UI.Xaml.Data;

namespace Tortenex.CrmDesktop.Views.Converters;

public class BooleanToOpacityConverter : IValueConverter
{
    private bool _not;
    public bool Not
    {
        get => _not;
        set => _not = value;
    }

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        var visibleValue = 1.0;
        var collapseValue = 0.5;

        // The parameter is read with the invariant culture and replaces the 0.5 default, so "0.2"
        // makes the dimmed value 0.2; unparsable text keeps 0.5.
        if (double.TryParse(parameter?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var newValue))
        {
            collapseValue = newValue;
        }

        if (Not)
        {
            return !(bool)value ? visibleValue : collapseValue;
        }

        return (bool)value ? visibleValue : collapseValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}
