// Stand-in for Prism.Events (package Prism.Core / Prism.Events, not served): EventBase, the subscriber list
// that PubSubEvent and PubSubEvent<T> publish to.
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Prism.Events
{
    public abstract class EventBase
    {
        private readonly List<EventSubscription> _subscriptions = new List<EventSubscription>();

        /// <summary>Set by the EventAggregator; where ThreadOption.UIThread subscribers are called.</summary>
        public SynchronizationContext SynchronizationContext { get; set; }

        internal SubscriptionToken InternalSubscribe(Delegate action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (threadOption == ThreadOption.UIThread && SynchronizationContext == null)
            {
                throw new InvalidOperationException(
                    "To use the UIThread option for subscribing, the EventAggregator must be constructed on the UI thread.");
            }

            var subscription = new EventSubscription(action, threadOption, keepSubscriberReferenceAlive, SynchronizationContext);
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }

            return subscription.Token;
        }

        internal void InternalPublish(object argument)
        {
            // Copy under the lock and call outside it, so a subscriber may subscribe or unsubscribe while called.
            var targets = new List<(EventSubscription Subscription, Delegate Action)>();
            lock (_subscriptions)
            {
                for (int i = _subscriptions.Count - 1; i >= 0; i--)
                {
                    Delegate action = _subscriptions[i].GetAction();
                    if (action == null)
                    {
                        // Its subscriber was collected (weak reference): drop it.
                        _subscriptions.RemoveAt(i);
                    }
                    else
                    {
                        // Subscribers are called in the order they subscribed, first subscriber
                        // first, because each one is inserted at the front of the list while the
                        // loop walks backwards. This stub differs from Prism, whose publish walks
                        // the list backwards the same way but appends each live subscriber, so
                        // there the most recent subscriber is called first.
                        targets.Insert(0, (_subscriptions[i], action));
                    }
                }
            }

            foreach (var (subscription, action) in targets)
            {
                subscription.Invoke(action, argument);
            }
        }

        internal void InternalUnsubscribe(Delegate action)
        {
            lock (_subscriptions)
            {
                EventSubscription match = _subscriptions.FirstOrDefault(s => Equals(s.GetAction(), action));
                if (match != null)
                {
                    _subscriptions.Remove(match);
                }
            }
        }

        /// <summary>Removes the subscription that Subscribe returned this token for.</summary>
        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                EventSubscription match = _subscriptions.FirstOrDefault(s => s.Token.Equals(token));
                if (match != null)
                {
                    _subscriptions.Remove(match);
                }
            }
        }

        /// <summary>One subscriber: its delegate (held strongly or weakly) and where it is called.</summary>
        private sealed class EventSubscription
        {
            private readonly Delegate _strongAction;
            private readonly WeakReference _weakTarget;
            private readonly MethodInfo _method;
            private readonly Type _delegateType;
            private readonly ThreadOption _threadOption;
            private readonly SynchronizationContext _synchronizationContext;

            public EventSubscription(Delegate action, ThreadOption threadOption, bool keepSubscriberReferenceAlive,
                SynchronizationContext synchronizationContext)
            {
                _threadOption = threadOption;
                _synchronizationContext = synchronizationContext;

                // A static method has no subscriber object to keep alive or let go.
                if (keepSubscriberReferenceAlive || action.Target == null)
                {
                    _strongAction = action;
                }
                else
                {
                    _weakTarget = new WeakReference(action.Target);
                    _method = action.Method;
                    _delegateType = action.GetType();
                }
            }

            public SubscriptionToken Token { get; } = new SubscriptionToken();

            /// <summary>The delegate, or null once a weakly held subscriber has been collected.</summary>
            public Delegate GetAction()
            {
                if (_strongAction != null)
                {
                    return _strongAction;
                }

                object target = _weakTarget.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }

            public void Invoke(Delegate action, object argument)
            {
                switch (_threadOption)
                {
                    case ThreadOption.UIThread:
                        _synchronizationContext.Post(_ => Call(action, argument), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => Call(action, argument));
                        break;
                    default:
                        Call(action, argument);
                        break;
                }
            }

            private static void Call(Delegate action, object argument)
            {
                if (action is Action plain)
                {
                    plain();
                }
                else
                {
                    try
                    {
                        action.DynamicInvoke(argument);
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        // Let the subscriber's own exception through, as a direct call would.
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
        }
    }
}
