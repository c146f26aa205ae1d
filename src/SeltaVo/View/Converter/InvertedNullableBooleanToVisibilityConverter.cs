/*
 * Collapses an element only for a nullable boolean holding true. False, null and any other value
 * leave it visible, and converting back maps Collapsed to true.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;


namespace SeltaVo.View.Converter
{
    public sealed class InvertedNullableBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A null value never passes the type test, so an unset flag shows the element.
            return value is bool? && ((bool?)value).HasValue && ((bool?)value).Value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value is Visibility && (Visibility)value == Visibility.Collapsed;
        }
    }
}
