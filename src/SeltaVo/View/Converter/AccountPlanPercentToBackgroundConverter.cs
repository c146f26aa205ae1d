/*
 * Chooses a background brush from an account-plan fraction. The value is scaled to 0–100 by the
 * shared helper, then split into three bands: complete, partial, and everything else.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    public class AccountPlanPercentToBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // 100 on the scaled value matches an input fraction of 1.0.
            var maxValue = 100;

            decimal? percentage = AccountPlanPercentBorderBushConverter.GetPercentage(value);

            // An input of 1.0m scales to 100 and gets LimitGreen. Null never matches this check.
            if (percentage == maxValue)
            {
                return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.LimitGreen) as SolidColorBrush;
            }

            // Both bounds are exclusive. For example, 0.4m scales to 40 and gets Yellow.
            if (percentage > 0 && percentage < maxValue)
            {
                return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.Yellow) as SolidColorBrush;
            }

            // Zero, negative values, values above 100 (1.5m scales to 150) and null all land here.
            return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ColorV) as SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
