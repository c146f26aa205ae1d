/*
 * Gives a 2-pixel left-only thickness when the flag is true, and no thickness otherwise.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public sealed class BooleanToThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null and non-bool inputs get the zero thickness.
            return value is bool &&
                (bool)value
                ? new Thickness(2.0, 0.0, 0.0, 0.0) : new Thickness(0.0, 0.0, 0.0, 0.0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
