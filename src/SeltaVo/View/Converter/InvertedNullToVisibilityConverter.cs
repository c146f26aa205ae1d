/*
 * Maps a bound value to Visibility by a null check, showing the element only when the value is
 * null, with a boolean reverse mapping.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    public class InvertedNullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value != null ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Returns true only for Visibility.Collapsed.
            return (value is Visibility visibility) && visibility == Visibility.Collapsed;
        }
    }
}
