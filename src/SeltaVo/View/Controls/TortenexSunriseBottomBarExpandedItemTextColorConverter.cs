/*
 * Picks the text brush for an expanded bottom bar item from a bound bool, where true yields the
 * "Black" resource brush and false the "BottomAppBarUnselected" one.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Controls
{
    public class TortenexSunriseBottomBarExpandedItemTextColorConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            // The cast requires a boxed bool, so null or another type throws.
            if (!(bool)obj)
            {
                return Application.Current.Resources["BottomAppBarUnselected"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
            }
            return Application.Current.Resources["Black"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
        }

        /// <summary>
        /// Hands the brush back instead of a bool.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
