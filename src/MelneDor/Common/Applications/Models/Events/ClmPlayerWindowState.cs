namespace MelneDor.Common.Applications.Models.Events;

/// <summary>
/// Player window sizing state.
/// </summary>
public enum ClmPlayerWindowState
{
    Normal,
    Maximized,
    FullScreen,
    PreviewMode,
    Compact,
    Flyout,
    // The restored window (WindowState.Restored), in which the restore button hides.
    Windowed = Normal
}
