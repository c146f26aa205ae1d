/*
 * Picks a check-mark SVG for a boolean enabled flag, loading each image through
 * SvgImageSourceCache by its ms-appx path: true gives the blue check and false gives the disabled
 * check.
 */
using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.Converter;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// Converts a Signature Method Option Enabled Status to an SvgImageSource
    /// Bind this converter to the Enabled status
    /// e.g. "{Binding Enabled, Converter={StaticResource EnabledToCheckSvgImageSourceConverter}}"
    /// </summary>
    public class EnabledToCheckSvgImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            try
            {
                // A null or non-bool value makes the unboxing cast throw, so the catch below falls
                // back to the blue check rather than the disabled one.
                return (bool)value ? SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/crm-win-glyph-check-blue.svg") 
                    : SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/crm-win-glyph-check-disabled.svg");
            }
            catch (Exception e)
            {
                return SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/crm-win-glyph-check-blue.svg");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            string language)
        {
            return SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/crm-win-glyph-check-blue.svg");
        }
    }
}
