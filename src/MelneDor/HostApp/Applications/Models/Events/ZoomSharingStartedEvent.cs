/*
 * Prism event carrying ZoomSharingStartedArguments, which hold a native window handle.
 */
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models.Events
{
    public class ZoomSharingStartedEvent : PubSubEvent<ZoomSharingStartedArguments>
    {
    }
}
