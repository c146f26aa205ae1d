/*
 * Turns a bool into a theme brush for text colour. True gives the THEMED_RED_1 brush, while false,
 * null or any non-bool value gives THEMED_RED_4.
 */
using Microsoft.UI.Xaml.Data;
using System;
using Tortenex.CrmDesktop.Common.Features;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Controls.SphereOfInfluence
{
    /// <summary>
    /// With how resources are being parsed, we need to do a couple converters for this.
    /// </summary>
    class OutOfTerritoryTextColorConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, string language)
        {

            if (value is bool b)
            {
                if (b)
                {
                    return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.THEMED_RED_1);
                }
            }
            return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.THEMED_RED_4);
        }

        /// <summary>
        /// Conversion works in one direction only, so bindings that use this converter must be
        /// one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
