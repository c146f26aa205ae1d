/*
 * Shows an element for any non-null value and hides it for null; the reverse mapping gives true
 * only for Visibility.Visible.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Any other input, including null, gives false.
            return ((value is Visibility visibility) && visibility == Visibility.Visible);
        }
    }
}
