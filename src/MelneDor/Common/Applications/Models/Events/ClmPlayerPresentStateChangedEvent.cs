/*
 * Prism event that carries window info when a player's present state changes.
 */
using Prism.Events;


namespace MelneDor.Common.Applications.Models.Events
{
    public class ClmPlayerPresentStateChangedEvent : PubSubEvent<ClmPlayerWindowInfo>
    {
    }
}
