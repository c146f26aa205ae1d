/*
 * Prism event with no payload, published when the custom presentation cache is cleared.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class CustomPresentationCacheClearedEvent : PubSubEvent
    {

    }
}
