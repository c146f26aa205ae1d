/*
 * Prism event delivering a PresentationsLoadedEventModel to subscribers once loading finishes.
 */
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models.Events
{
    public class PresentationsLoadedEvent : PubSubEvent<PresentationsLoadedEventModel>
    {
    }
}
