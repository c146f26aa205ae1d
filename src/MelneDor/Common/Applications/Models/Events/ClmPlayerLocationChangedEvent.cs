/*
 * Prism event that carries window info when a player window moves.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class ClmPlayerLocationChangedEvent : PubSubEvent<ClmPlayerWindowInfo>
    {
    }
}
