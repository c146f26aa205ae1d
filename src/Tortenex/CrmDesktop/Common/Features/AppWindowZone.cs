/*
 * Lists the window zones an action can target, from app-wide through root.
 */
namespace Tortenex.CrmDesktop.Common.Features;

public enum AppWindowZone
{
    AppWide,
    CurrentActive,
    SignIn,
    MediaLibrary,
    ScreenSharing,
    ClmPlayer,
    Clm,
    Root
}
