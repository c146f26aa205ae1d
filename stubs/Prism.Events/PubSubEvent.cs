// Stand-in for Prism.Events (package Prism.Core / Prism.Events, not served): PubSubEvent, PubSubEvent<TPayload>.
namespace Prism.Events
{
    /// <summary>An event without payload.</summary>
    public class PubSubEvent : EventBase
    {
        /// <summary>Called on the publisher's thread; the subscriber is held by a weak reference.</summary>
        public SubscriptionToken Subscribe(Action action)
            => InternalSubscribe(action, ThreadOption.PublisherThread, false);

        public virtual void Publish() => InternalPublish(null);

        public virtual void Unsubscribe(Action subscriber) => InternalUnsubscribe(subscriber);
    }

    /// <summary>An event that carries a payload to its subscribers.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary>Called on the publisher's thread; the subscriber is held by a weak reference.</summary>
        public SubscriptionToken Subscribe(Action<TPayload> action)
            => Subscribe(action, ThreadOption.PublisherThread, false);

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
            => InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive);

        public virtual void Publish(TPayload payload) => InternalPublish(payload);

        public virtual void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);
    }
}
