/*
 * Prism event with no payload, asking listeners to pause slide viewing.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class PauseViewingSlideEvent : PubSubEvent
    {
    }
}
