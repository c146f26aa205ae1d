/*
 * Chooses Visibility from a count: by default only a positive int shows the element, while
 * DisplayWhenZero or a true parameter switches it to show the element only at zero.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Tortenex.CrmDesktop.Views.Converters;

public class CountToVisibility : IValueConverter
{
    public CountToVisibility()
    {
    }

    public CountToVisibility(bool displayWhenZero)
    {
        DisplayWhenZero = displayWhenZero;
    }

    /// <summary>
    /// When true, Visibility will be visible when value is 0.
    /// </summary>
    public bool DisplayWhenZero { get; set; }

    public object Convert(object value, Type targetType, object parameter, System.String language)
    {
        // Only a boxed int matches; a long, a string or null leaves this null and ends in
        // Collapsed.
        int? intValue = value as int?;

        if (intValue != null)
        {
            // The parameter must be a boxed bool, so a plain string such as "True" doesn't count;
            // negative counts stay Collapsed in both modes.
            if (DisplayWhenZero || (parameter is bool paramBool && paramBool))
            {
                if (0 == intValue.Value)
                    return Visibility.Visible;
            }
            else 
            {
                if (0 < intValue.Value)
                    return Visibility.Visible;
            }
        }

        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.String language)
    {
        return value;
    }
}
