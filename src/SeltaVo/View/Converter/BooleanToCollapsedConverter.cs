/*
 * Inverts the usual visibility mapping, so true collapses the element.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public sealed class BooleanToCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null or non-bool input counts as not true, so the element stays Visible.
            return value is bool && (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Only Collapsed converts back to true.
            return value is Visibility && (Visibility)value == Visibility.Collapsed;
        }
    }
}
