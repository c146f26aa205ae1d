/*
 * Prism event with no payload, raised through the event aggregator.
 */
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models
{
    public class LostNetworkEvent : PubSubEvent
    {
    }
}
