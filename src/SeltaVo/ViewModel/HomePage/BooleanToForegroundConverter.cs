/*
 * Maps a bound boolean to a foreground brush: true gives the red brush from ColorUtils, and false,
 * null or any non-boolean value gives the black one.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Utility;

namespace SeltaVo.ViewModel.HomePage;

public class BooleanToForegroundConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return value is bool && ((bool)value) ? ColorUtils.ColorRed : ColorUtils.ColorBlack;
    }

    // ConvertBack should not normally be called in a one way binding mode
    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return (value is Brush && ((Brush)value).Equals(ColorUtils.ColorBlack));
    }
}
