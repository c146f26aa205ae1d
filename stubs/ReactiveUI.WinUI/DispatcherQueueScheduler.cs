// Stands in for the package ReactiveUI.WinUI (not served): the scheduler over a WinUI DispatcherQueue that the package
// makes RxApp.MainThreadScheduler (through ReactiveUI's WaitForDispatcherScheduler, which runs work in place until a
// thread with a queue asks), so that what the view models observe "on the main thread" reaches the UI thread.
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Microsoft.UI.Dispatching;

namespace ReactiveUI
{
    public sealed class DispatcherQueueScheduler : LocalScheduler
    {
        private readonly DispatcherQueue _queue;

        public DispatcherQueueScheduler(DispatcherQueue queue) => _queue = queue;

        /// <summary>
        /// The queue of the calling thread; a thread without one (and off Windows, where WinRT has none, every thread) has
        /// none to give, and WaitForDispatcherScheduler asks again later.
        /// </summary>
        public static DispatcherQueueScheduler Current =>
            (OperatingSystem.IsWindows() ? DispatcherQueue.GetForCurrentThread() : null) is { } queue
                ? new(queue) : throw new InvalidOperationException("This thread has no DispatcherQueue.");

        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var work = new SingleAssignmentDisposable();
            void Run()
            {
                if (!work.IsDisposed) work.Disposable = action(this, state);
            }
            if (dueTime <= TimeSpan.Zero)
            {
                _queue.TryEnqueue(Run);
                return work;
            }
            var timer = _queue.CreateTimer();
            timer.Interval = dueTime;
            timer.IsRepeating = false;
            timer.Tick += (t, _) => { t.Stop(); Run(); };
            timer.Start();
            return new CompositeDisposable(work, Disposable.Create(timer.Stop));
        }
    }
}
