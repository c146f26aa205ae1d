/*
 * Prism event that carries a bool for changes in syncing state.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class CommFuncIsSyncingChangedEvent : PubSubEvent<bool>
    {
    }
}
