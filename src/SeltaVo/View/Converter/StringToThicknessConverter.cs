/*
 * Gives a 1-pixel thickness on every side when the bound value is a non-blank string, and zero
 * otherwise.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public sealed class StringToThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null returns zero straight away.
            if (value == null)
            {
                return new Thickness(0.0, 0.0, 0.0, 0.0);
            }

            // A non-string value makes the as cast give null, so it gets zero thickness, the same
            // as an empty or whitespace-only string.
            return !string.IsNullOrWhiteSpace(value as string)
                ? new Thickness(1.0, 1.0, 1.0, 1.0)
                : new Thickness(0.0, 0.0, 0.0, 0.0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
