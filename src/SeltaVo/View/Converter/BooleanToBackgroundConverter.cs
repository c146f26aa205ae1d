/*
 * Maps a flag to a background brush: true gives AppColorV, and false, null or non-bool values give
 * AppColorC.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Utility;

namespace SeltaVo.View.Converter
{
    public sealed class BooleanToBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value is bool foreground && foreground
                ? ColorUtils.AppColorV
                : ColorUtils.AppColorC;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // The reverse gives true only when the incoming brush equals AppColorV. Any other
            // brush or non-brush gives false.
            return value is Brush && ((Brush)value).Equals(ColorUtils.AppColorV);
        }
    }
}
