// Stand-in for CommunityToolkit.WinUI (package CommunityToolkit.WinUI.Extensions, not served):
// DispatcherQueueExtensions.EnqueueAsync, which queues work on a DispatcherQueue and hands back a Task
// that completes (or faults) when the work has run there.
using Microsoft.UI.Dispatching;

namespace CommunityToolkit.WinUI
{
    public static class DispatcherQueueExtensions
    {
        public static Task EnqueueAsync(this DispatcherQueue dispatcher, Action function, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
        {
            ArgumentNullException.ThrowIfNull(function);
            return dispatcher.EnqueueAsync<object>(() =>
            {
                function();
                return null;
            }, priority);
        }

        public static Task<T> EnqueueAsync<T>(this DispatcherQueue dispatcher, Func<T> function, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
        {
            ArgumentNullException.ThrowIfNull(dispatcher);
            ArgumentNullException.ThrowIfNull(function);

            // Already on the queue's thread: run inline, as the toolkit does.
            if (dispatcher.HasThreadAccess)
            {
                try
                {
                    return Task.FromResult(function());
                }
                catch (Exception e)
                {
                    return Task.FromException<T>(e);
                }
            }

            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!dispatcher.TryEnqueue(priority, () =>
                {
                    try
                    {
                        tcs.SetResult(function());
                    }
                    catch (Exception e)
                    {
                        tcs.SetException(e);
                    }
                }))
            {
                tcs.SetException(new InvalidOperationException("Failed to enqueue the operation"));
            }

            return tcs.Task;
        }

        public static Task EnqueueAsync(this DispatcherQueue dispatcher, Func<Task> function, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
        {
            ArgumentNullException.ThrowIfNull(function);
            // If function returns a null Task, awaiting it here faults the result with a
            // NullReferenceException, while the toolkit faults it with an
            // InvalidOperationException, as the generic overload below does.
            return dispatcher.EnqueueAsync<object>(async () =>
            {
                await function().ConfigureAwait(false);
                return null;
            }, priority);
        }

        public static Task<T> EnqueueAsync<T>(this DispatcherQueue dispatcher, Func<Task<T>> function, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
        {
            ArgumentNullException.ThrowIfNull(dispatcher);
            ArgumentNullException.ThrowIfNull(function);

            if (dispatcher.HasThreadAccess)
            {
                try
                {
                    return function() ?? Task.FromException<T>(new InvalidOperationException("The Task returned by function cannot be null."));
                }
                catch (Exception e)
                {
                    return Task.FromException<T>(e);
                }
            }

            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!dispatcher.TryEnqueue(priority, async () =>
                {
                    try
                    {
                        Task<T> task = function();
                        if (task is null)
                        {
                            tcs.SetException(new InvalidOperationException("The Task returned by function cannot be null."));
                            return;
                        }

                        tcs.SetResult(await task.ConfigureAwait(false));
                    }
                    catch (Exception e)
                    {
                        tcs.SetException(e);
                    }
                }))
            {
                tcs.SetException(new InvalidOperationException("Failed to enqueue the operation"));
            }

            return tcs.Task;
        }
    }
}
