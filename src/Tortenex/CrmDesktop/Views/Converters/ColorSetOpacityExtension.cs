/*
 * Markup extension that resolves the Color resource key from the application resources and returns
 * a copy of that Windows.UI.Color with its alpha replaced by the Opacity text. The lookup runs
 * when XAML asks for the value, and an empty key, a missing resource or a resource that is not a
 * Color each throw.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using System;
using System.Globalization;
using Windows.UI;

namespace Tortenex.CrmDesktop.Views.Converters;

public class ColorSetOpacityExtension : MarkupExtension
{
    public string Color { get; set; }
    public string Opacity { get; set; } = "1.0";

    protected override object ProvideValue()
    {
        if (string.IsNullOrEmpty(Color))
            throw new ArgumentNullException(nameof(Color), "ColorSetOpacityExtension requires a ResourceKey.");

        // Get Resource from App Resources
        if (!Application.Current.Resources.TryGetValue(Color, out var resource))
            throw new InvalidOperationException($"Resource '{Color}' was not found in Application.Current.Resources.");

        // Cast Resource to Color
        if (resource is not global::Windows.UI.Color baseColor)
            throw new InvalidOperationException($"Resource '{Color}' is not a Windows.UI.Color.");

        // Apply Opacity
        return global::Windows.UI.Color.FromArgb(GetAlpha(), baseColor.R, baseColor.G, baseColor.B);
    }

    // Convert Opacity to Alpha
    private byte GetAlpha()
    {
        double alphaValue = 1.0;
        if (!double.TryParse(Opacity, NumberStyles.Float, CultureInfo.InvariantCulture, out alphaValue))
            alphaValue = 1.0;

        // The value is clamped to 0..1 and then truncated to a byte, so "0.5" gives 127, "1.5"
        // gives 255 and unparsable text gives 255.
        alphaValue = Math.Max(0.0, Math.Min(1.0, alphaValue));
        return (byte)(alphaValue * 255);
    }
}
