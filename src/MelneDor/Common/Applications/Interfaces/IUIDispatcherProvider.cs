/*
 * Runs work on the UI DispatcherQueue at a priority, Normal by default. The Func overload returns
 * void, so its result never reaches the caller; RunOnUIAsync returns a Task to await.
 */
using Microsoft.UI.Dispatching;

namespace MelneDor.Common.Applications.Interfaces;

public interface IUIDispatcherProvider
{
    void RunOnUI(Action action, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal);
    void RunOnUI<T>(Func<T> funk, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal);
    Task RunOnUIAsync(Action action, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal);
}
