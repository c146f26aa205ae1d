/*
 * Prism event with no payload, published when a meeting starts.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class MeetingStartedEvent : PubSubEvent
    {
    }
}
