/*
 * Prism event that carries a string for consent capture navigation changes.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class ConsentCaptureNavigationChangedEvent : PubSubEvent<string>
    {
    }
}
