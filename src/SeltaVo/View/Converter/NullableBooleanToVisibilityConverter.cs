/*
 * Shows an element only when a nullable boolean holds true. False, null and other values collapse
 * it, and converting back gives true only for Visible.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;


namespace SeltaVo.View.Converter
{
    public sealed class NullableBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A null value fails the type test, so an unset flag keeps the element collapsed.
            return value is bool? && ((bool?)value).HasValue && ((bool?)value).Value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
