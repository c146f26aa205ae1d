/*
 * Prism event with no payload, raised through the event aggregator.
 */
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models.Events
{
    public class DownloadAllEvent : PubSubEvent
    {
    }
}
