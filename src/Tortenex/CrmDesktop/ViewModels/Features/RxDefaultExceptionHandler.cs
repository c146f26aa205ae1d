/*
 * Observer that forwards every exception it receives to a caller-supplied handler on ReactiveUI's
 * main-thread scheduler, always passing false as the second argument. OnNext and OnError behave
 * identically, and completion is ignored.
 */
using ReactiveUI;
using System.Reactive.Concurrency;

namespace Tortenex.CrmDesktop.ViewModels.Features;

public class RxDefaultExceptionHandler : IObserver<Exception>
{
    private Action<Exception, bool> _handler;

    public RxDefaultExceptionHandler(Action<Exception, bool> handler)
    {
        _handler = handler;
    }

    public void OnNext(Exception exception)
    {
        // Runs the handler through RxApp.MainThreadScheduler rather than on the thread that raised
        // the exception.
        Scheduler.Schedule(RxApp.MainThreadScheduler, () => _handler.Invoke(exception, false));
    }

    public void OnError(Exception exception)
    {
        Scheduler.Schedule(RxApp.MainThreadScheduler, () => _handler.Invoke(exception, false));
    }

    public void OnCompleted()
    {
    }
}
