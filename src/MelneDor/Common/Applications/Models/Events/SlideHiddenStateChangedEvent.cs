/*
 * Prism event that carries a string when a slide's hidden state changes.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class SlideHiddenStateChangedEvent : PubSubEvent<string>
    {
    }
}
