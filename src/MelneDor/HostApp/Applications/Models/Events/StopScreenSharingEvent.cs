/*
 * Prism event carrying a StopScreenSharing payload with an optional presentation id.
 */
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models.Events
{
    public class StopScreenSharingEvent : PubSubEvent<StopScreenSharing>
    {
    }
}
