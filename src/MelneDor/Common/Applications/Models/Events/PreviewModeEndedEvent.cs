/*
 * Prism event with no payload, published when preview mode ends.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class PreviewModeEndedEvent : PubSubEvent
    {
    }
}
