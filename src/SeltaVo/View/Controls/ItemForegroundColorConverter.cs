/*
 * Converts a bound bool into a brush from the application resources, picking the "Black" brush for
 * true and the "BottomAppBarUnselected" brush for false.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Controls
{
    public class ItemForegroundColorConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            // Unboxing needs a bool, so null or a value of another type throws here.
            if (!(bool)obj)
            {
                return Application.Current.Resources["BottomAppBarUnselected"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
            }
            return Application.Current.Resources["Black"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
        }

        /// <summary>
        /// Returns the brush it is given, not a bool.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
