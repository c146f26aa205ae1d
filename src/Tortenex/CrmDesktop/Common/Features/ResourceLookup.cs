/*
 * Looks up entries in the application's resource dictionary using keys built from enum names and
 * flags. The as-cast returns null when the found value is not of the requested type.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace Tortenex.CrmDesktop.Common.Features;

public static class ResourceLookup
{
    public static T GetThemeResource<T>(string themeKey) where T : class
    {
        return Application.Current.Resources[themeKey] as T;
    }

    public static Brush GetThemeBrush(ColorThemeResourceKey resourceKey)
    {
        return GetThemeResource<Brush>(resourceKey.ToString());
    }

    public static Style GetTypographyStyle(TypographyThemeResourceKey resourceKey)
    {
        return GetThemeResource<Style>(resourceKey.ToString());
    }

    public static SvgImageSource GetAccountIconSource(AccountIconType type, bool isOot = false)
    {
        // For an icon type named X, isOot gives the key AccountIconXOot, and otherwise
        // AccountIconX.
        return GetThemeResource<SvgImageSource>($"AccountIcon{type}{(isOot ? "Oot" : string.Empty)}");
    }

    public static string GetAccountIconPath(AccountIconType type, bool isOot = false)
    {
        // Uses the same key pattern with an AccountIconPath prefix. string satisfies the class
        // constraint.
        return GetThemeResource<string>($"AccountIconPath{type}{(isOot ? "Oot" : string.Empty)}");
    }

    public static SvgImageSource GetNavBarIconSource(string navigationIcon, bool isOn)
    {
        // For example, icon "Home" with isOn false gives NavBarHomeOffIcon.
        return GetThemeResource<SvgImageSource>($"NavBar{navigationIcon}{(isOn ? "On" : "Off")}Icon");
    }
}
