/*
 * Image control that loads PNG app resources and shares each BitmapImage through a process-wide
 * cache keyed by URI string, so repeated images reuse one bitmap. An image is chosen either by
 * enum name, whose URI the static constructor works out once, or by an explicit path override.
 * Once an override is set, name changes stop updating the image until Reset clears the flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Views.Controls;

public sealed partial class CachedPngImage : UserControl
{
    #region Fields
    private static readonly ConcurrentDictionary<string, BitmapImage> _Cache = new();
    /// <summary>
    /// Filled once in the static constructor and only read afterwards.
    /// </summary>
    private static readonly Dictionary<PngImageName, string?> _TranslatedPaths = new();
    /// <summary>
    /// Set by a non-null override; while true, the PngImageName setter leaves the image alone.
    /// </summary>
    private bool _isOverriding;
    #endregion
    
    #region Properties
    public PngImageName PngImageName
    {
        get => (PngImageName) GetValue(PngImageNameProperty);
        set
        {
            SetValue(PngImageNameProperty, value);
            if (!_isOverriding)
                MainImage.Source = _Cache.GetOrAdd(GetImagePath(value), imgPath => new BitmapImage(new Uri(imgPath)));
        }
    }
    
    public string PngImagePathOverride
    {
        get => (string) GetValue(PngImagePathOverrideProperty);
        set
        {
            SetValue(PngImagePathOverrideProperty, value);
            if (value is null)
                return;
            // A null override returns before this line, so it neither sets the flag nor changes
            // the image.
            _isOverriding = true;
            MainImage.Source = _Cache.GetOrAdd(value, x => new BitmapImage(new Uri(x)));
        }
    }
    
    public static readonly DependencyProperty PngImageNameProperty =
        DependencyProperty.Register("PngImageName", typeof(PngImageName), typeof(CachedPngImage), null);
    
    public static readonly DependencyProperty PngImagePathOverrideProperty =
        DependencyProperty.Register("PngImagePath", typeof(string), typeof(CachedPngImage), null);
    #endregion

    static CachedPngImage()
    {
        //Setup paths during static initialization so we don't have to do it every load:
        var type = typeof(PngImageName);
        foreach (PngImageName pngImageName in Enum.GetValues<PngImageName>())
        {
            var name = pngImageName.ToString();
            var member = type.GetMember(name).FirstOrDefault();
            var folderAttribute = member?.GetCustomAttribute<DescriptionAttribute>();

            if (!string.IsNullOrWhiteSpace(folderAttribute?.Description))
                name = $"{folderAttribute.Description}/{name}";
            
            _TranslatedPaths.Add(pngImageName, $"ms-appx:///CRMDesktopResources/Images/{name}.png");
        }
    }

    public CachedPngImage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// After Reset, a later PngImageName assignment updates the image again.
    /// </summary>
    public void Reset()
    {
        PngImageName = default;
        PngImagePathOverride = null;
        _isOverriding = false;
    }

    /// <summary>
    /// The static constructor adds every declared enum value, so the fallback to the default
    /// value's path only matters for integers cast to the enum.
    /// </summary>
    private string GetImagePath(PngImageName svgImageName) => _TranslatedPaths.TryGetValue(svgImageName, out var path) ? path : _TranslatedPaths[default]!;
}
