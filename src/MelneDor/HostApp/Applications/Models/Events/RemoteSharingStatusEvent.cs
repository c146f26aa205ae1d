/*
 * Prism event publishing a RemoteSharingStatus value to its subscribers.
 */
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models.Events
{
    public class RemoteSharingStatusEvent : PubSubEvent<RemoteSharingStatus>
    {
    }
}
