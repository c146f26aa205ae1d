/*
 * Colours a limit indicator by whether the bound flag reports that the limit is exceeded.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public sealed class LimitBooleanToForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // True gives the Red resource, and false, null or non-bool values give
            // TortenexBrandOrange. Both are returned as objects, without a cast.
            return value is bool isOverLimit && isOverLimit
                ? Application.Current.Resources["Red"]
                : Application.Current.Resources["TortenexBrandOrange"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
