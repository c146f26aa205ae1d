/*
 * Prism event that carries window info when a player closes.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class ClmPlayerClosedEvent : PubSubEvent<ClmPlayerWindowInfo>
    {
    }
}
