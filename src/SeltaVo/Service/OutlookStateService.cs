/*
 * Tracks the Outlook connection state shown to the app and whether a manual refresh is running.
 * The constructor combines three streams from the service-located auth provider and maps each
 * combined value to a Status. RefreshOutlookAsync runs an incremental sync and sets Status to
 * Active on success. Both properties notify through ObservableObject's SetProperty, which raises
 * PropertyChanged only when the value actually changes, and the two observable properties
 * re-expose those notifications as streams. Dispose ends the auth subscription.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using SeltaVo.Sync;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using CommonServiceLocator;

namespace SeltaVo.Service
{
    public class OutlookStateService : ObservableObject, IOutlookStateService
    {
        private readonly IDisposable _msAuthSubscription;

        private OutlookAuthState _status;
        public OutlookAuthState Status
        {
            get => _status;
            private set => SetProperty(ref _status, value);
        }

        private bool _isSyncing;
        public bool IsSyncing
        {
            get => _isSyncing;
            private set => SetProperty(ref _isSyncing, value);
        }

        /// <summary>
        /// Each subscriber attaches its own PropertyChanged handler, filtered by property name, and
        /// detaches it on disposal; nothing is emitted on subscribe, only later changes.
        /// </summary>
        public IObservable<OutlookAuthState> StatusObservable => Observable
            .FromEvent<System.ComponentModel.PropertyChangedEventHandler, OutlookAuthState>(
                handler => (sender, e) =>
                {
                    if (e.PropertyName == nameof(Status)) handler(Status);
                },
                ev => PropertyChanged += ev,
                ev => PropertyChanged -= ev);

        public IObservable<bool> IsSyncingObservable => Observable
            .FromEvent<System.ComponentModel.PropertyChangedEventHandler, bool>(
                handler => (sender, e) =>
                {
                    if (e.PropertyName == nameof(IsSyncing)) handler(IsSyncing);
                },
                ev => PropertyChanged += ev,
                ev => PropertyChanged -= ev);

        public OutlookStateService()
        {
            var msAuthProvider = ServiceLocator.Current.GetInstance<IMSAuthProvider>();
            // CombineLatest emits nothing until all three sources have produced a value, then
            // emits again whenever any one of them changes.
            _msAuthSubscription = msAuthProvider.IsMSAuthenticatedObservable
                .CombineLatest(
                    msAuthProvider.IsTokenInvalidObservable,
                    msAuthProvider.IsSyncCompletedObservable,
                    (isAuthenticated, isTokenInvalid, isSyncCompleted) => new { isAuthenticated, isTokenInvalid, isSyncCompleted })
                .Subscribe(state => OnAuthStateChanged(state.isAuthenticated, state.isTokenInvalid, state.isSyncCompleted));
        }

        private void OnAuthStateChanged(bool isAuthenticated, bool isTokenInvalid, bool isSyncCompleted)
        {
            // An invalid token takes priority over authentication, so a value of (authenticated,
            // token invalid) still yields TokenExpired.
            if (isTokenInvalid)
            {
                Status = OutlookAuthState.TokenExpired;
            }
            else if (isAuthenticated)
            {
                if (isSyncCompleted)
                {
                    Status = OutlookAuthState.Active;
                    ServiceLocator.Current.GetInstance<IMSAuthProvider>().IsSyncReady = false;
                }
                else if (Status != OutlookAuthState.Active)
                {
                    Status = OutlookAuthState.AuthenticatedPendingSync;
                }
            }
            else
            {
                Status = OutlookAuthState.NotAuthenticated;
            }
        }

        public async Task RefreshOutlookAsync()
        {
            // A call made while another refresh is running returns at once, without waiting for
            // that refresh to finish.
            if (IsSyncing) return;
            IsSyncing = true;

            try
            {
                var success = await VMSyncWindow.Instance.InvokeSync(true, SyncCommand.Incremental, true, false);
                // A false result leaves Status unchanged; an exception propagates after the
                // finally block has reset IsSyncing.
                if (success)
                {
                    Status = OutlookAuthState.Active;
                }
            }
            finally
            {
                IsSyncing = false;
            }
        }

        public void SetStatus(OutlookAuthState newStatus)
        {
            Status = newStatus;
        }

        public void Dispose()
        {
            _msAuthSubscription?.Dispose();
        }
    }
}
