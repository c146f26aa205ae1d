/*
 * Supplies image source, title and message strings for a notification.
 */
using Windows.Win32.Foundation;

namespace ClmPlayer.Model;

public interface INotificationData
{
    string ImageSource { get; }
    string TitleText { get; }
    string MessageText { get; }
}
