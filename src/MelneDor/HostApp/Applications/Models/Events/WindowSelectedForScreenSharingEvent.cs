/*
 * Prism event carrying the window handle and sharing options chosen.
 */
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models.Events
{
    public class WindowSelectedForScreenSharingEvent : PubSubEvent<WindowSelectedForScreenSharing>
    {
    }
}
