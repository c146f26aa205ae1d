/*
 * Serializes async operations per key: calls with equal keys, by the dictionary's comparer, run
 * one at a time in arrival order, while different keys run concurrently. Each call queues a
 * TaskCompletionSource in a per-key list under a lock on the dictionary; the first entry is
 * completed at once. Each finishing call removes its entry and completes the next one, deleting
 * the list when it empties. The non-generic overload wraps its action so both overloads share the
 * same queues.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelneDor.Common.Applications.Infrastructure.Threading
{
    /// <summary>
    /// Async locker
    /// </summary>
    public class AsyncLocker<TK>
    {
        /// <summary>
        /// Maps each key to a FIFO list of waiters; index 0 is the call currently running.
        /// </summary>
        private readonly Dictionary<TK, List<TaskCompletionSource<bool>>> _waitingTasks;

        /// <summary>
        /// Async locker
        /// </summary>
        public AsyncLocker()
        {
            _waitingTasks = new Dictionary<TK, List<TaskCompletionSource<bool>>>();
        }

        public AsyncLocker(IEqualityComparer<TK> comparer)
        {
            _waitingTasks = new Dictionary<TK, List<TaskCompletionSource<bool>>>(comparer);
        }
        /// <summary>
        /// Execute the task.
        /// </summary>
        /// <param name="actionAsync"></param>
        /// <param name="syncRoot"></param>
        /// <returns></returns>
        public Task Execute(Func<Task> actionAsync, TK syncRoot)
        {
            return this.Execute(async () =>
            {
                await actionAsync().ConfigureAwait(false);
                return true;
            }, syncRoot);
        }
        /// <summary>
        /// Execute the task.
        /// </summary>
        /// <param name="funcAsync"></param>
        /// <param name="syncRoot"></param>
        /// <returns></returns>
        public async Task<T> Execute<T>(Func<Task<T>> funcAsync, TK syncRoot)
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_waitingTasks)
            {
                List<TaskCompletionSource<bool>> queue;
                // syncRoot must not be null, since Dictionary throws on a null key.
                if (!_waitingTasks.TryGetValue(syncRoot!, out queue!))
                {
                    queue = new List<TaskCompletionSource<bool>>();
                    _waitingTasks.Add(syncRoot, queue);
                }
                queue.Add(tcs);
                // Only a caller that finds the list empty proceeds at once; e.g. with A running, B
                // and C wait at indexes 1 and 2.
                if (queue.Count == 1)
                {
                    tcs.SetResult(true);
                }
            }
            await tcs.Task.ConfigureAwait(false);
            try
            {
                // funcAsync runs outside the lock; if it throws, the finally still hands the key
                // on, so one failure does not block later callers.
                return await funcAsync().ConfigureAwait(false);
            }
            finally
            {
                lock (_waitingTasks)
                {
                    // The list still exists here: it is removed only when empty, and this call's
                    // entry is still in it.
                    var queue = _waitingTasks[syncRoot];
                    queue.Remove(tcs);
                    if (queue.Count == 0)
                    {
                        _waitingTasks.Remove(syncRoot);
                    }
                    else
                    {
                        // Hands the lock to the next waiter. Its continuation runs asynchronously,
                        // not inline on this thread while the dictionary lock is held.
                        queue[0].SetResult(true);
                    }
                }
            }
        }
    }
}
