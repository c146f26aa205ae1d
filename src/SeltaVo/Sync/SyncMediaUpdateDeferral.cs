using System;
using System.Threading;
using CommonServiceLocator;
using SeltaVo.Service;

namespace SeltaVo.Sync
{
    /// <summary>
    /// Holds media updates back while any sync or backup restore scope is open, and runs one held
    /// update when the last scope closes.
    /// </summary>
    public static class SyncMediaUpdateDeferral
    {
        // need to use a common lock, so that Dispose/NavigateAsync/RequestMediaUpdate can work seamlessly together
        private static readonly object _lock = new();
        // track all active scopes of media update deferral
        private static int _activeScopes;
        // track if a pending media update is not processed because sync/backup restore is not active
        private static bool _isUpdatePending;

        /// <summary>
        /// Marks the beginning of achieving a "full commit" before attempting to process pending media updates.
        /// This typically happens when sync/backup restore is taking place.
        /// Supports nested usage.
        /// </summary>
        /// <returns>IDisposable scope that handles cleanup at the end of the returned scope block.</returns>
        public static IDisposable Begin()
        {
            lock (_lock)
            {
                _activeScopes++;
            }

            return new Scope();
        }

        /// <summary>
        /// Processes the pending media update.
        /// </summary>
        public static void RequestMediaUpdate()
        {
            // The check and the pending flag share one lock with End, so a request cannot slip in
            // between the final decrement and the flag test.
            lock (_lock)
            {
                // dont let Resources page intercept while sync is taking place, instead save what we got and tell sync itself to handle it
                if (_activeScopes > 0)
                {
                    _isUpdatePending = true;
                    return;
                }
            }

            // Called outside the lock so navigation work never runs while the lock is held.
            TriggerMediaUpdate();
        }

        private static void End()
        {
            bool shouldProcess;
            lock (_lock)
            {
                _activeScopes--;
                // Several requests during a scope collapse into one update, run only when the
                // outermost scope closes.
                shouldProcess = _activeScopes == 0 && _isUpdatePending;
                if (shouldProcess)
                {
                    _isUpdatePending = false;
                }
            }

            if (shouldProcess)
            {
                TriggerMediaUpdate();
            }
        }

        private static void TriggerMediaUpdate()
        {
            ServiceLocator.Current.GetInstance<INavigationService>().TriggerMediaUpdateIfSafe();
        }

        /// <summary>
        /// Each scope ends at most once; disposing twice, even from two threads, decrements the
        /// count only once.
        /// </summary>
        private sealed class Scope : IDisposable
        {
            private int _isDisposed;

            public void Dispose()
            {
                if (Interlocked.Exchange(ref _isDisposed, 1) == 0)
                {
                    End();
                }
            }
        }
    }
}
