/*
 * Two enums, starting window state and sharing status, with explicit numeric values that stay
 * fixed if members are reordered.
 */
namespace ClmPlayer;

public enum StartingWindowState
{
    Normal = 0,
    Maximized = 1,
    FullScreen = 2
}

public enum SharingStatus
{
    NotSharing = 0,
    Sharing = 1,
    Paused = 2
}
