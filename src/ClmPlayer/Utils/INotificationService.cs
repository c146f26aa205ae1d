/*
 * Takes notification data holding image, title and message strings.
 */
using ClmPlayer.Model;

namespace ClmPlayer.Utils;

public interface INotificationService
{
    void AddNotification(INotificationData notificationData);
}
