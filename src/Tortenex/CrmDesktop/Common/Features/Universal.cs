/*
 * Fixed app-wide names and icon paths. Each tray icon is given both as an ms-appx package URI and
 * as a relative path.
 */
namespace Tortenex.CrmDesktop.Common.Features;

public static class Universal
{
    public static string AppTitle => "Vault CRM";
    public static string ImmutableAppTitle => "Vault CRM";
    public static string TrayIconCallModePath => "ms-appx:///Icons/TrayIconCallMode.ico";
    public static string TrayIconCallModePathRelative => "Icons/TrayIconCallMode.ico";
    public static string TrayIconStandardPath => "ms-appx:///Icons/TrayIconStandard.ico";
    public static string TrayIconStandardPathRelative => "Icons/TrayIconStandard.ico";
    public static string Win32ResourcesModule => "Win32Resources.dll";
}
