/*
 * Converts between bool and XAML Visibility for bindings. True gives Visible; anything else,
 * including null or a non-bool, gives Collapsed.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using System.Net.Http;

namespace SeltaVo.Common
{
    public sealed class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // cast to bool, then return the visibility
            return (value is bool) && (bool)value ? Visibility.Visible: Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Only Visible maps back to true; Collapsed or a value that is not a Visibility gives
            // false.
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
