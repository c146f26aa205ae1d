/*
 * Base view-model that tracks a busy state. On activation, the streams from GetBusyCommands are
 * merged into one flag that is true while any of them is true. That flag is exposed as
 * AreBusyCommandsExecuting and passed to BusyCommandsChanged, which starts the busy state or
 * force-stops it. StartBusy and StopBusy keep a counter under _BusyLock and also drive IsEnabled
 * and BusyMessage. A separate list holds Rx subscriptions so they can be disposed later.
 */
using Tortenex.CrmDesktop.Common.Interfaces;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Tortenex.CrmDesktop.ViewModels.Core
{
    public abstract partial class ViewModelBase : ReactiveObject, IActivatableViewModel, IViewModel
    {
        private ObservableAsPropertyHelper<bool> _areBusyCommandsExecuting;
        private List<IDisposable> _rxDisposables;
        /// <summary>
        /// Count of outstanding StartBusy calls. It changes only under _BusyLock and is clamped to
        /// zero.
        /// </summary>
        protected int _BusyCount;
        protected object _BusyLock;

        [Reactive] public string BusyMessage { get; set; }
        [Reactive] public string BusyMessageOverride { get; set; }
        /// <summary>
        /// Reads the helper created in Activated, so it has a value only after activation.
        /// </summary>
        public bool AreBusyCommandsExecuting => _areBusyCommandsExecuting.Value;
        [Reactive] public bool IsEnabled { get; set; }
        [Reactive] public bool IsBusy { get; set; }
        [Reactive] public bool IsActivated { get; set; }
        protected bool IsDisabledWhenBusy { get; set; }
        protected Action<bool> ToggleBusy { get; }
        [Obsolete] public object View { get; }

        public ViewModelBase(object view) : this()
        {
            View = view;
        }

        public ViewModelActivator Activator { get; }

        protected virtual bool Activated(CompositeDisposable disposable)
        {
            // CombineLatest emits once every stream has produced a value. Each emission carries
            // the latest values, which Select reduces to whether any of them is true.
            var busyObservable = GetBusyCommands()
                .CombineLatest()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(list => list.Any(y => y));

            _areBusyCommandsExecuting = busyObservable
                .ToProperty(this, x => x.AreBusyCommandsExecuting);

            busyObservable
                .Subscribe(BusyCommandsChanged)
                .DisposeWith(disposable);

            return true;
        }

        protected virtual void BusyCommandsChanged(bool isBusy)
        {
            if (isBusy)
            {
                StartBusy(null);
            }
            else
            {
                // The force stop clears the whole count, so nested StartBusy calls are dropped
                // once the commands go idle.
                StopBusy(true);
            }
        }

        protected virtual bool Deactivated()
        {
            return true;
        }

        protected virtual IList<IObservable<bool>> GetBusyCommands()
        {
            return new List<IObservable<bool>>();
        }

        // Puts the view into the "Busy" state
        protected void StartBusy(string message)
        {
            lock (_BusyLock)
            {
                // IsEnabled stays true unless IsDisabledWhenBusy is set.
                IsEnabled = !IsDisabledWhenBusy;
                _BusyCount++;
                IsBusy = true;

                if (string.IsNullOrWhiteSpace(message))
                {
                    // An override is used once and then cleared, so the next start without a
                    // message shows Loading... again.
                    if (string.IsNullOrWhiteSpace(BusyMessageOverride))
                    {
                        BusyMessage = "Loading...";
                    }
                    else
                    {
                        BusyMessage = BusyMessageOverride;
                        BusyMessageOverride = string.Empty;
                    }
                }
                else
                {
                    BusyMessage = message;
                }
            }
        }

        // Removes the view from the "Busy" state
        protected void StopBusy(bool forceStop = false)
        {
            lock (_BusyLock)
            {
                if (forceStop)
                {
                    // Setting the count to 1 before the decrement brings it to exactly 0. For
                    // example, a count of 3 with forceStop ends at 0 and the view leaves busy;
                    // without forceStop it ends at 2 and the view stays busy.
                    _BusyCount = 1;
                }

                _BusyCount--;

                if (_BusyCount <= 0)
                {
                    IsEnabled = true;
                    // Extra StopBusy calls cannot push the count below zero.
                    _BusyCount = 0;
                    IsBusy = false;
                    BusyMessage = string.Empty;
                }
            }
        }

        // Adds a handler to a list to be disposed of at a later point
        protected void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }

        // Cleans up a disposable
        protected void CleanupRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Remove(disposable);
            // The entry is removed before it is disposed. A null argument is removed from the list
            // if present and nothing is disposed.
            disposable?.Dispose();
        }

        // Cleans up all stored disposables and clears the array
        protected void CleanupRxDisposables()
        {
            _rxDisposables.ForEach(x => 
            {
                x.Dispose();
            });
            _rxDisposables.Clear();
        }

        private void SetBusyState(bool isBusy)
        {
            if (isBusy)
            {
                StartBusy(string.Empty);
            }
            else
            {
                StopBusy(false);
            }
        }

        private void HandleActivation(CompositeDisposable disposable)
        {
            Activated(disposable);
            // Deactivated is registered on the same CompositeDisposable after the busy
            // subscription, so that subscription is disposed first when the view deactivates.
            Disposable.Create(() =>
                {
                    Deactivated();
                })
                .DisposeWith(disposable);
            IsActivated = true;
        }
    }
}
