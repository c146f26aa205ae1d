/*
 * Wraps the shared WeakReferenceMessenger.Default instance in typed helpers, one nested static
 * class per notification. Each class pairs a message type with a fixed uint token, so classes
 * sharing a type such as BoolMessage, IntMessage or string still reach only recipients registered
 * on their own token. Send delivers synchronously to the current recipients. Register adds a
 * handler only when the recipient has none yet for that type and token, and the UnRegister methods
 * remove it. EMEventNotificationMessage also keeps the last undelivered message, so a recipient
 * that registers later still receives it once.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using SeltaVo.Database;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Token map: 0 currency, 1 section title, 2 launch suggestion, 3 refresh suggestions, 4 left
    /// panels, 5 busy, 7 bookmark, 8 territory sync, 10 call location, 11 comment scroll, 12
    /// objective selection, 13 order warning, 14 number add and close, 15 call channel, 16 event
    /// notification. A new channel needs a token not already paired with the same message type.
    /// </summary>
    public static class AppMessage
    {
        public static class EMEventNotificationMessage
        {
            /// <summary>
            /// Holds the most recent message that no handler has received yet. It is shared by all
            /// recipients and holds at most one message, so two sends before any registration leave
            /// only the second.
            /// </summary>
            private static EMEventNotificationMessageInfo _pendingMessage;

            /// <summary>
            /// The message is stored before sending. If a recipient is registered, its handler
            /// receives this same instance synchronously and clears the field; if none is, the
            /// message stays pending for the next Register.
            /// </summary>
            public static void Send(EMEventNotificationMessageInfo info)
            {
                _pendingMessage = info;
                WeakReferenceMessenger.Default.Send<EMEventNotificationMessageInfo, uint>(info, 16u);
            }

            public static void Register(object recipient, Action<EMEventNotificationMessageInfo> action)
            {
                // A recipient that is already registered returns here without any pending message
                // being replayed.
                if (WeakReferenceMessenger.Default.IsRegistered<EMEventNotificationMessageInfo, uint>(recipient, 16u))
                    return;

                // The handler clears the pending slot only when it receives that exact instance,
                // so a live delivery counts as consumed and a later Register does not replay it
                // again.
                WeakReferenceMessenger.Default.Register<object, EMEventNotificationMessageInfo, uint>(recipient, 16u, (r, m) =>
                {
                    if (ReferenceEquals(_pendingMessage, m))
                        _pendingMessage = null;
                    action(m);
                });

                // Replays to late subscribers: a message sent while nobody was registered is
                // handed straight to this action once and then dropped, so only the first
                // recipient to register receives it.
                if (_pendingMessage != null)
                {
                    var pending = _pendingMessage;
                    _pendingMessage = null;
                    action(pending);
                }
            }

            /// <summary>
            /// Removes the recipient's handler on token 16. The action argument is not used, and
            /// the same holds for every UnRegister below.
            /// </summary>
            public static void UnRegister(object recipient, Action<EMEventNotificationMessageInfo> action)
            {
                WeakReferenceMessenger.Default.Unregister<EMEventNotificationMessageInfo, uint>(recipient, 16u);
            }
        }

        /// <summary>
        /// Carries a plain string on token 13. Token 12 also carries strings, and only the token
        /// keeps these two channels apart.
        /// </summary>
        public static class ShowOrderImWarningMessage
        {
            public static void Send(string Message)
            {
                WeakReferenceMessenger.Default.Send<string, uint>(Message, 13u);
            }

            /// <summary>
            /// The messenger holds the recipient weakly, so a recipient that is garbage-collected
            /// stops receiving even without UnRegister.
            /// </summary>
            public static void Register(object recipient, Action<string> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<string, uint>(recipient, 13u))
                    return;

                WeakReferenceMessenger.Default.Register<object, string, uint>(recipient, 13u, (r, m) => action(m));
            }

            public static void UnRegister(object recipient, Action<string> action)
            {
                WeakReferenceMessenger.Default.Unregister<string, uint>(recipient, 13u);
            }
        }

        /// <summary>
        /// Sends currency changes on token 0. This class has no UnRegister, so a registration ends
        /// only when the recipient is collected or is removed by a direct messenger call.
        /// </summary>
        public static class ChangeCurrencyMessage
        {
            public static void Send(CurrencyChangedInfo info)
            {
                WeakReferenceMessenger.Default.Send<CurrencyChangedInfo, uint>(info, 0u);
            }

            public static void Register(object recipient, Action<CurrencyChangedInfo> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<CurrencyChangedInfo, uint>(recipient, 0u))
                    return;

                WeakReferenceMessenger.Default.Register<object, CurrencyChangedInfo, uint>(recipient, 0u, (r, m) => action(m));
            }
        }

        /// <summary>
        /// Wraps the AccountOverviewSections value in a reference type, because the messenger
        /// requires class messages; the value is set once in the constructor.
        /// </summary>
        public class AccountOverviewSectionsMessage
        {
            public AccountOverviewSectionsMessage(AccountOverviewSections accountOverviewSections)
            {
                this.AccountOverviewSections = accountOverviewSections;
            }

            public AccountOverviewSections AccountOverviewSections
            {
                get;
                private set;
            }
        }

        public static class AccountOverviewSectionTitleClickedMessage
        {
            public static void Send(AccountOverviewSectionsMessage info)
            {
                WeakReferenceMessenger.Default.Send<AccountOverviewSectionsMessage, uint>(info, 1u);
            }

            public static void Register(object recipient, Action<AccountOverviewSections> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<AccountOverviewSectionsMessage, uint>(recipient, 1u))
                    return;

                // The handler unwraps the message, so callers pass the wrapper to Send but receive
                // the plain AccountOverviewSections value.
                WeakReferenceMessenger.Default.Register<object, AccountOverviewSectionsMessage, uint>(recipient, 1u, (r, m) => action(m.AccountOverviewSections));
            }

            public static void UnRegister(object recipient, Action<AccountOverviewSections> action)
            {
                WeakReferenceMessenger.Default.Unregister<AccountOverviewSectionsMessage, uint>(recipient, 1u);
            }
        }

        /// <summary>
        /// Reference-type wrapper for a SuggestionPageType value, for the same reason as
        /// AccountOverviewSectionsMessage.
        /// </summary>
        public class SuggestionPageTypeMessage
        {
            public SuggestionPageTypeMessage(SuggestionPageType suggestionPageType)
            {
                this.SuggestionPageType = suggestionPageType;
            }

            public SuggestionPageType SuggestionPageType
            {
                get;
                private set;
            }
        }

        public static class RefreshSuggestionsMessage
        {
            public static void Send(SuggestionPageTypeMessage info)
            {
                WeakReferenceMessenger.Default.Send<SuggestionPageTypeMessage, uint>(info, 3u);
            }

            public static void Register(object recipient, Action<SuggestionPageType> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<SuggestionPageTypeMessage, uint>(recipient, 3u))
                    return;

                // Token 3: the handler receives the SuggestionPageType taken out of the wrapper.
                WeakReferenceMessenger.Default.Register<object, SuggestionPageTypeMessage, uint>(recipient, 3u, (r, m) => action(m.SuggestionPageType));
            }

            public static void UnRegister(object recipient, Action<SuggestionPageType> action)
            {
                WeakReferenceMessenger.Default.Unregister<SuggestionPageTypeMessage, uint>(recipient, 3u);
            }
        }

        /// <summary>
        /// Token 2: LauchSuggestionInfo is sent and received unchanged.
        /// </summary>
        public static class LaunchSuggestionMessage
        {
            public static void Send(LauchSuggestionInfo info)
            {
                WeakReferenceMessenger.Default.Send<LauchSuggestionInfo, uint>(info, 2u);
            }

            public static void Register(object recipient, Action<LauchSuggestionInfo> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<LauchSuggestionInfo, uint>(recipient, 2u))
                    return;

                WeakReferenceMessenger.Default.Register<object, LauchSuggestionInfo, uint>(recipient, 2u, (r, m) => action(m));
            }

            public static void UnRegister(object recipient, Action<LauchSuggestionInfo> action)
            {
                WeakReferenceMessenger.Default.Unregister<LauchSuggestionInfo, uint>(recipient, 2u);
            }
        }

        /// <summary>
        /// Bool wrapper shared by tokens 5, 8, 10, 14 and 15; each channel's handler receives
        /// BoolValue unwrapped.
        /// </summary>
        public class BoolMessage
        {
            public BoolMessage(bool msg)
            {
                this.BoolValue = msg;

            }

            public bool BoolValue
            {
                get;
                private set;
            }
        }

        public static class SuggestionDetailSetBusyMessage
        {
            public static void Send(BoolMessage info)
            {
                WeakReferenceMessenger.Default.Send<BoolMessage, uint>(info, 5u);
            }

            public static void Register(object recipient, Action<bool> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<BoolMessage, uint>(recipient, 5u))
                    return;

                WeakReferenceMessenger.Default.Register<object, BoolMessage, uint>(recipient, 5u, (r, m) => action(m.BoolValue));
            }

            public static void UnRegister(object recipient, Action<bool> action)
            {
                WeakReferenceMessenger.Default.Unregister<BoolMessage, uint>(recipient, 5u);
            }
        }

        /// <summary>
        /// Int wrapper shared by tokens 4 and 7.
        /// </summary>
        public class IntMessage
        {
            public IntMessage(int value)
            {
                this.Intvalue = value;
            }

            public int Intvalue
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Token 4: Send(new IntMessage(2)) ends with action(2) being called for each registered
        /// recipient.
        /// </summary>
        public static class ResetSuggestionLeftPanelsMessage
        {
            public static void Send(IntMessage index)
            {
                WeakReferenceMessenger.Default.Send<IntMessage, uint>(index, 4u);
            }

            public static void Register(object recipient, Action<int> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<IntMessage, uint>(recipient, 4u))
                    return;

                WeakReferenceMessenger.Default.Register<object, IntMessage, uint>(recipient, 4u, (r, m) => action(m.Intvalue));
            }

            public static void UnRegister(object recipient, Action<int> action)
            {
                WeakReferenceMessenger.Default.Unregister<IntMessage, uint>(recipient, 4u);
            }
        }

        /// <summary>
        /// Token 7 uses the same IntMessage type as token 4, so registering here does not subscribe
        /// to ResetSuggestionLeftPanelsMessage.
        /// </summary>
        public static class NewSOIBookmarkCreatedMessage
        {
            public static void Send(IntMessage index)
            {
                WeakReferenceMessenger.Default.Send<IntMessage, uint>(index, 7u);
            }

            public static void Register(object recipient, Action<int> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<IntMessage, uint>(recipient, 7u))
                    return;

                WeakReferenceMessenger.Default.Register<object, IntMessage, uint>(recipient, 7u, (r, m) => action(m.Intvalue));
            }

            public static void UnRegister(object recipient, Action<int> action)
            {
                WeakReferenceMessenger.Default.Unregister<IntMessage, uint>(recipient, 7u);
            }
        }

        /// <summary>
        /// Token 8 carries a success flag as a BoolMessage.
        /// </summary>
        public static class TerritoryAddMiniSyncCompletedMessage
        {
            public static void Send(BoolMessage success)
            {
                WeakReferenceMessenger.Default.Send<BoolMessage, uint>(success, 8u);
            }

            public static void Register(object recipient, Action<bool> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<BoolMessage, uint>(recipient, 8u))
                    return;

                WeakReferenceMessenger.Default.Register<object, BoolMessage, uint>(recipient, 8u, (r, m) => action(m.BoolValue));
            }

            public static void UnRegister(object recipient, Action<bool> action)
            {
                WeakReferenceMessenger.Default.Unregister<BoolMessage, uint>(recipient, 8u);
            }
        }

        /// <summary>
        /// Token 10 carries a changed flag as a BoolMessage.
        /// </summary>
        public static class CallLocationChangedMessage
        {
            public static void Send(BoolMessage changed)
            {
                WeakReferenceMessenger.Default.Send<BoolMessage, uint>(changed, 10u);
            }

            public static void Register(object recipient, Action<bool> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<BoolMessage, uint>(recipient, 10u))
                    return;

                WeakReferenceMessenger.Default.Register<object, BoolMessage, uint>(recipient, 10u, (r, m) => action(m.BoolValue));
            }

            public static void UnRegister(object recipient, Action<bool> action)
            {
                WeakReferenceMessenger.Default.Unregister<BoolMessage, uint>(recipient, 10u);
            }
        }

        /// <summary>
        /// The message type is object, and the messenger matches on the generic type argument, so
        /// only sends made through this class on token 11 reach these handlers, whatever the
        /// runtime payload.
        /// </summary>
        public static class ACRRepCommentScrollIntoView
        {
            public static void Send(object info)
            {
                WeakReferenceMessenger.Default.Send<object, uint>(info, 11u);
            }

            public static void Register(object recipient, Action<object> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<object, uint>(recipient, 11u))
                    return;

                WeakReferenceMessenger.Default.Register<object, object, uint>(recipient, 11u, (r, m) => action(m));
            }

            public static void UnRegister(object recipient, Action<object> action)
            {
                WeakReferenceMessenger.Default.Unregister<object, uint>(recipient, 11u);
            }
        }
        
        /// <summary>
        /// Token 12: the selection is sent as a plain string.
        /// </summary>
        public static class CallObjectiveInCallSelectionChangedMessage
        {
            public static void Send(string info)
            {
                WeakReferenceMessenger.Default.Send<string, uint>(info, 12u);
            }

            public static void Register(object recipient, Action<string> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<string, uint>(recipient, 12u))
                    return;

                WeakReferenceMessenger.Default.Register<object, string, uint>(recipient, 12u, (r, m) => action(m));
            }

            public static void UnRegister(object recipient, Action<string> action)
            {
                WeakReferenceMessenger.Default.Unregister<string, uint>(recipient, 12u);
            }
        }

        /// <summary>
        /// Token 14 carries a bool flag as a BoolMessage.
        /// </summary>
        public static class ExtCtrNumberAddAndCloseMessage
        {
            public static void Send(BoolMessage info)
            {
                WeakReferenceMessenger.Default.Send<BoolMessage, uint>(info, 14u);
            }

            public static void Register(object recipient, Action<bool> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<BoolMessage, uint>(recipient, 14u))
                    return;

                WeakReferenceMessenger.Default.Register<object, BoolMessage, uint>(recipient, 14u, (r, m) => action(m.BoolValue));
            }

            public static void UnRegister(object recipient, Action<bool> action)
            {
                WeakReferenceMessenger.Default.Unregister<BoolMessage, uint>(recipient, 14u);
            }
        }

        /// <summary>
        /// Token 15 carries a bool flag as a BoolMessage.
        /// </summary>
        public static class CallChannelValidateMessage
        {
            public static void Send(BoolMessage info)
            {
                WeakReferenceMessenger.Default.Send<BoolMessage, uint>(info, 15u);
            }
            public static void Register(object recipient, Action<bool> action)
            {
                if (WeakReferenceMessenger.Default.IsRegistered<BoolMessage, uint>(recipient, 15u))
                    return;

                WeakReferenceMessenger.Default.Register<object, BoolMessage, uint>(recipient, 15u, (r, m) => action(m.BoolValue));
            }
            public static void UnRegister(object recipient, Action<bool> action)
            {
                WeakReferenceMessenger.Default.Unregister<BoolMessage, uint>(recipient, 15u);
            }
        }
    }
}
