/*
 * Prism event with no payload, published for a new presentation.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events {
    public class NewPresentationEvent : PubSubEvent { }
}
