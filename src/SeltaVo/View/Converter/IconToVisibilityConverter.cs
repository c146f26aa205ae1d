/*
 * Shows an element only when the bound value is a BitmapImage or a subclass of it; null or any
 * other image source collapses it, and ConvertBack returns null.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.View.Converter
{
    public class IconToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            return value is BitmapImage ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
