/*
 * Prism event whose payload is the empty StartScreenSharing marker class.
 */
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models.Events
{
    public class StartScreenSharingEvent : PubSubEvent<StartScreenSharing>
    {
    }
}
