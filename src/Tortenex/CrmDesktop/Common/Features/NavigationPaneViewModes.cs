namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// MediaAi is the zero value, so an unset mode reads as MediaAi.
/// </summary>
public enum NavigationPaneViewModes
{
    MediaAi,
    CLMPresentations,
    MyPresentations,
    Favorites,
    Recent,
    Training,
    WebsitePresentations,
    // The e-mail history pane (NavigationModeToIconConverter gives it the AI star icon).
    EmailHistory,
    // Media stored on this machine only (filtered like the CLM presentations).
    LocalMedia,
    // The downloads pane (the media library hides its download status column there).
    Downloads
}
