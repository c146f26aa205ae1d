/*
 * Runs work on the UI thread through a WinUI DispatcherQueue. The synchronous overloads run inline
 * when the caller is already on that queue's thread; otherwise they enqueue the work wrapped in
 * DispatcherUtils and return without waiting. RunOnUIAsync always enqueues and returns a task for
 * completion.
 */
using CommunityToolkit.WinUI;
using Microsoft.UI.Dispatching;
using System;
using System.Threading.Tasks;
using static Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper;
using MelneDor.Common.Applications.Interfaces;

namespace Tortenex.CrmDesktop.ViewModels.Features;

public class UIDispatcherProvider : IUIDispatcherProvider
{
    private readonly DispatcherQueue _uiDispatcherQueue;

    public UIDispatcherProvider(DispatcherQueue dispatcherQueue)
    {
        _uiDispatcherQueue = dispatcherQueue;
    }

    public void RunOnUI(Action action, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
    {
        if (!_uiDispatcherQueue.HasThreadAccess)
        {
            // TryEnqueue's result is ignored, and only queued work is wrapped in
            // DispatcherUtils.TryAction; the inline call below is not, so its exceptions reach the
            // caller.
            _uiDispatcherQueue.TryEnqueue(priority, () =>
            {
                DispatcherUtils.TryAction(action);
            });
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// The function's return value is discarded on both paths.
    /// </summary>
    public void RunOnUI<T>(Func<T> funk, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
    {
        if (!_uiDispatcherQueue.HasThreadAccess)
        {
            _uiDispatcherQueue.TryEnqueue(priority, () =>
            {
                DispatcherUtils.TryFunc(funk);
            });
        }
        else
        {
            funk();
        }
    }

    public Task RunOnUIAsync(Action action, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
    {
        // Enqueues even when already on the UI thread; the task completes once the queued action
        // has run.
        return _uiDispatcherQueue.EnqueueAsync(() => DispatcherUtils.TryAction(action), priority);
    }
}
