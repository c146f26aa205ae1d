/*
 * Hides an element when the bound value is true and shows it otherwise. Converting back turns
 * Collapsed into true.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public sealed class InvertedBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null and non-bool values count as false, so the element stays visible.
            return value is bool && (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Visible, or any value that is not a Visibility, converts back to false.
            return value is Visibility && (Visibility)value == Visibility.Collapsed;
        }
    }
}
