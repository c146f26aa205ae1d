/*
 * Formats a color as a CSS rgba() string with alpha scaled to three decimals, so A=128 gives
 * 0.502.
 */
using Windows.UI;

namespace Tortenex.CrmDesktop.Views.Features;

public static class ColorExtensions
{
    extension(Color color)
    {
        public string ToRgbaCssString() =>
            System.FormattableString.Invariant($"rgba({color.R}, {color.G}, {color.B}, {color.A / 255.0:F3})");
    }
}
