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
    Windowed,
    Compact,
    Flyout
}
