// Stand-in for Prism.Events (package Prism.Core / Prism.Events, not served): IEventAggregator, EventAggregator.
namespace Prism.Events
{
    /// <summary>Hands out one event object per event type, shared by publishers and subscribers.</summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        // Taken on the thread that builds the aggregator (the UI thread at start), for ThreadOption.UIThread.
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (_events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    return (TEventType)existing;
                }

                var newEvent = new TEventType { SynchronizationContext = _synchronizationContext };
                _events[typeof(TEventType)] = newEvent;
                return newEvent;
            }
        }
    }
}
