/*
 * Prism event that carries window info when a player opens.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class ClmPlayerOpenedEvent : PubSubEvent<ClmPlayerWindowInfo>
    {
    }
}
