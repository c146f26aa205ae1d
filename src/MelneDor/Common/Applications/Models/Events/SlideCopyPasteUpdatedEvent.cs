/*
 * Prism event with no payload, published when the slide copy/paste state updates.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class SlideCopyPasteUpdatedEvent : PubSubEvent
    {
    }
}
