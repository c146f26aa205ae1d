/*
 * Picks a text brush from a boolean: false gives the theme's primary text fill brush and true
 * gives the disabled text fill brush. The value must be a boxed bool, since the direct cast throws
 * on null or any other type. ConvertBack hands the value back unchanged.
 */
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;

namespace ClmPlayer.View.Converter
{
    public class BooleanToForegroundBrushConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            bool state = (bool)value;
            Brush normalBackground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.TextFillColorPrimaryBrush);
            Brush disableBackground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.TextFillColorDisabledBrush);

            if (!state)
            {
                return normalBackground;
            }

            return disableBackground;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

}
