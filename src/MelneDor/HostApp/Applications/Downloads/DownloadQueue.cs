/*
 * Thread-safe FIFO queues that count enqueues and successful dequeues, and raise WorkArrived on a
 * pool thread after each Enqueue or EnqueueRange call; that event is what wakes the executors. The
 * methods hide rather than override the base ones, so only calls through a DownloadQueue-typed
 * reference update counters or raise events. The subclasses give each pipeline stage its own type,
 * and the prepared queue also signals when it runs low.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models;

namespace MelneDor.HostApp.Applications.Downloads
{
    public class DownloadQueue<T> : ConcurrentQueue<T>
    {
        long _enqueuedCount = 0;
        long _dequeuedCount = 0;

        public event EventHandler WorkArrived;

        public new void Enqueue(T item)
        {
            base.Enqueue(item);
            Interlocked.Increment(ref _enqueuedCount);

            // Raised on the thread pool so the enqueuer returns without running a listener's
            // Execute pass.
            Task.Run(() => WorkArrived.Invoke(this, new EventArgs()));
        }

        public void EnqueueRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                base.Enqueue(item);
                Interlocked.Increment(ref _enqueuedCount);
            }

            // One event for the whole batch, raised even when items is empty.
            Task.Run(() => WorkArrived.Invoke(this, new EventArgs()));
        }

        public long EnqueuedItems { get { return _enqueuedCount; } }

        public long DequeuedItems { get { return _dequeuedCount; } }

        public new bool TryDequeue(out T item)
        {
            var result = base.TryDequeue(out item);
            if (result)
            {
                Interlocked.Increment(ref _dequeuedCount);
            }
            return result;
        }

        public void ResetCounters()
        {
        }
    }

    public class InitialQueue : DownloadQueue<KeyMessageDownloadInfo>
    {
        public InitialQueue()
        {

        }
    }

    public class PreparedQueue : DownloadQueue<KeyMessageDownloadInfo>
    {
        public event EventHandler PreparedQueueLow;

        public new bool TryDequeue(out KeyMessageDownloadInfo kmInfo)
        {
            // Checked before dequeuing, so the event fires even when the queue is already empty
            // and the dequeue fails.
            if (this.Count < DownloadConstants.KEY_MESSAGE_DOWNLOAD_BOTTOM_THRESHOLD)
            {
                Task.Run(() => PreparedQueueLow.Invoke(this, new EventArgs()));
            }

            return base.TryDequeue(out kmInfo);
        }
    }

    public class FinializerQueue : DownloadQueue<KeyMessageDownloadInfo>
    {
        public FinializerQueue()
        {

        }
    }

    public class ErrorQueue : DownloadQueue<KeyMessageDownloadInfo>
    {
        public ErrorQueue()
        {

        }
    }
}
