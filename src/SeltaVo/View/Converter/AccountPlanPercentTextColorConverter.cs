/*
 * Chooses the text colour for an account-plan percentage. Zero gets the AppColorC theme brush and
 * everything else gets ColorWhite, using the shared percentage scaling.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    public class AccountPlanPercentTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            decimal? percentage = AccountPlanPercentBorderBushConverter.GetPercentage(value);

            // Comparing a nullable to 0 is false for null, so a null or non-decimal input gets the
            // white brush.
            if (percentage == 0)
            {
                // The as cast gives null if the theme resource is not a SolidColorBrush.
                return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.AppColorC) as SolidColorBrush;
            }

            return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ColorWhite) as SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
