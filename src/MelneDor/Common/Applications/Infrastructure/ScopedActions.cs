/*
 * Counts nested scopes through abstract refCount and state properties that subclasses supply. The
 * constructor raises the count and sets state for the first scope; Dispose lowers it and, at zero,
 * clears state and calls OnScopeEnd. DelayedAction starts a one-shot timer in the outermost scope
 * that runs the begin action after the delay, and at scope end stops the timer and runs the end
 * action.
 */
using System;
using System.Threading;
using System.Timers;

namespace MelneDor.Common.Applications.Infrastructure
{
    public abstract class ScopedStateBase : IDisposable
    {
        protected abstract int refCount { get; set; }
        protected abstract bool state { get; set; }

        /// <summary>
        /// refCount and state are read here, before any derived constructor body runs, so their
        /// storage must not depend on fields set in that body.
        /// </summary>
        public ScopedStateBase()
        {
            // Post-increment compares the old value: the first scope sees 0, sets state and leaves
            // the count at 1.
            if (refCount++ == 0)
            {
                state = true;
            }
        }

        public void Dispose()
        {
            // Pre-decrement: only the disposal that takes the count from 1 to 0 clears state and
            // runs OnScopeEnd.
            if (--refCount == 0)
            {
                state = false;
                OnScopeEnd();
            }
        }

        protected virtual void OnScopeEnd()
        {

        }
    }

    public abstract class DelayedAction : ScopedStateBase
    {
        private System.Timers.Timer? _delayTimer;
        private int _delay;
        private Action? _delayedActionBegin;
        private Action? _actionEnd;

        public DelayedAction(Action? delayedActionBegin, Action? actionEnd, int delay = 1000)
        {
            this._delay = delay;
            _delayedActionBegin = delayedActionBegin;
            _actionEnd = actionEnd;
            // Only the instance that sees state set and the count at one creates a timer, which
            // means only the outermost scope.
            if (this.state && this.refCount == 1)
            {
                OnScopeBegin();
            }
        }

        protected void OnScopeBegin()
        {
            if (_delayTimer != null)
            {
                return;
            }

            // AutoReset false makes the timer fire at most once per scope.
            _delayTimer = new System.Timers.Timer(_delay)
            {
                AutoReset = false
            };

            _delayTimer.Elapsed += (_, _) =>
            {
                // The null check skips the begin action once OnScopeEnd has cleared the field;
                // Elapsed runs on a thread-pool thread, so the begin action does too.
                if (_delayTimer != null)
                {
                    _delayedActionBegin?.Invoke();
                }
            };

            _delayTimer.Start();
        }

        protected override void OnScopeEnd()
        {
            base.OnScopeEnd();
            if (_delayTimer != null)
            {
                _delayTimer.Stop();
                _delayTimer.Dispose();
                _delayTimer = null;

                // The end action runs even if the delay never elapsed: with a 1000 ms delay and
                // disposal after 300 ms, begin never runs but end does.
                _actionEnd?.Invoke();
            }
        }
    }
}
