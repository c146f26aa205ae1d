/*
 * Maps a flag to a foreground brush: true gives ColorWhite, and false, null or non-bool values
 * give AppColorF.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Utility;

namespace SeltaVo.View.Converter
{
    public sealed class BooleanToForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value is bool foreground && foreground
                ? ColorUtils.ColorWhite
                : ColorUtils.AppColorF;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // The reverse gives true only for a brush that equals ColorWhite.
            return value is Brush && ((Brush)value).Equals(ColorUtils.ColorWhite);
        }
    }
}
