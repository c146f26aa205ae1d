/*
 * Shows an SVG chosen either by an SvgImageName enum value or by an explicit URI string, and draws
 * it in MainImage. A static constructor maps every enum value to an ms-appx path once. A static
 * cache keyed by URI string lets all instances share one SvgImageSource per image. A non-null
 * override path raises a flag; after that, SvgImageName changes no longer touch the image until
 * Reset clears the flag.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Views.Controls;

//dotcover disable
public sealed partial class CachedSvgImage
{
    /// <summary>
    /// Shared by every instance and keyed by the full URI string, so two controls showing the same
    /// image reuse one SvgImageSource.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SvgImageSource> _Cache = [];
    /// <summary>
    /// Filled once in the static constructor and only read afterwards.
    /// </summary>
    private static readonly Dictionary<SvgImageName, string> _TranslatedPaths = [];

    public static readonly DependencyProperty SvgImageNameProperty =
        DependencyProperty.Register(nameof(SvgImageName), typeof(SvgImageName), typeof(CachedSvgImage), null);

    public static readonly DependencyProperty SvgImagePathOverrideProperty =
        DependencyProperty.Register("SvgImagePath", typeof(string), typeof(CachedSvgImage), null);

    /// <summary>
    /// Set by the first non-null override and cleared only in Reset. While it is true, SvgImageName
    /// changes store the value but leave MainImage unchanged.
    /// </summary>
    private bool _isOverriding;

    public SvgImageName SvgImageName
    {
        get => (SvgImageName)GetValue(SvgImageNameProperty);
        set
        {
            SetValue(SvgImageNameProperty, value);
            if (!_isOverriding)
            {
                MainImage.Source = _Cache.GetOrAdd(GetImagePath(value), imgPath => new SvgImageSource(new Uri(imgPath)));
            }
        }
    }

    public string? SvgImagePathOverride
    {
        get => (string)GetValue(SvgImagePathOverrideProperty);
        set
        {
            SetValue(SvgImagePathOverrideProperty, value);
            // Null only stores the value; it neither restores the named image nor clears the flag.
            if (value is null)
            {
                return;
            }

            _isOverriding = true;
            MainImage.Source = _Cache.GetOrAdd(value, x => new SvgImageSource(new Uri(x)));
        }
    }

    static CachedSvgImage()
    {
        var myEnumType = typeof(SvgImageName);
        foreach (var namesvg in Enum.GetValues<SvgImageName>())
        {
            var svgPath = namesvg.ToString();

            // Get Description Attribute if present
            var folder = myEnumType.GetMember(svgPath).FirstOrDefault()
                ?.GetCustomAttribute<DescriptionAttribute>()?.Description;

            if (!string.IsNullOrWhiteSpace(folder))
            {
                svgPath = $"{folder}/{svgPath}";
            }

            _TranslatedPaths.Add(namesvg, $"ms-appx:///CRMDesktopResources/Images/{svgPath}.svg");
        }
    }

    public CachedSvgImage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Order matters: the name is set while the flag may still be set, so the Blank image only
    /// shows if no override was active.
    /// </summary>
    public void Reset()
    {
        SvgImageName = SvgImageName.Blank;
        SvgImagePathOverride = null;
        _isOverriding = false;
    }

    private string GetImagePath(SvgImageName svgImageName)
    {
        // Any value outside the enum falls back to the Blank icon, which the static
        // constructor always registers.
        if (!_TranslatedPaths.TryGetValue(svgImageName, out var result))
        {
            result = _TranslatedPaths[SvgImageName.Blank];
        }

        return result;
    }
}
//dotcover enable
