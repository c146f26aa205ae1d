/*
 * Prism events for a call starting and ending, each carrying the call id, plus two payload-free
 * events for the call's final write and for a restricted-product update.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class CallModeStartedEvent : PubSubEvent<CallModeStatus>
    {
    }

    public class CallModeEndedEvent : PubSubEvent<CallModeStatus>
    {
    }

    public class CallFinalWriteCompleteEvent : PubSubEvent
    {
    }

    public class CallRestrictProdUpdated : PubSubEvent
    {
    }

    public class CallModeStatus
    {
        public string CallId { get; set; }
    }
}
