/*
 * Prism event publishing a RemoteMeetingStatus value to its subscribers.
 */
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models.Events
{
    public class MeetingStatusEvent : PubSubEvent<RemoteMeetingStatus>
    {
    }
}
