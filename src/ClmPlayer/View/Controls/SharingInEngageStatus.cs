/*
 * Sharing states; NotSharing is 0 and so the default value.
 */
namespace ClmPlayer.View.Controls;

public enum SharingInEngageStatus
{
    NotSharing,
    Sharing,
    SharingPaused
}
