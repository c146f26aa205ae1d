using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// An async-compatible counting semaphore: WaitAsync completes at once while a slot is free,
/// otherwise its task completes, in FIFO order, when Release hands a slot on to it.
/// </summary>
public class AsyncSemaphore
{
    private static readonly Task s_completed = Task.CompletedTask;
    private readonly Queue<TaskCompletionSource<bool>> m_waiters = new Queue<TaskCompletionSource<bool>>();
    private int m_currentCount;

    public AsyncSemaphore(int initialCount)
    {
        if (initialCount < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(initialCount));
        }
        m_currentCount = initialCount;
    }

    /// <summary>
    /// Number of callers waiting for a slot.
    /// </summary>
    public int QueueDepth
    {
        get
        {
            lock (m_waiters)
            {
                return m_waiters.Count;
            }
        }
    }

    public Task WaitAsync()
    {
        lock (m_waiters)
        {
            if (m_currentCount > 0)
            {
                --m_currentCount;
                return s_completed;
            }

            // Continuations run asynchronously so a releasing thread never runs the waiter's code
            // while it still holds the lock above.
            var waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            m_waiters.Enqueue(waiter);
            return waiter.Task;
        }
    }

    public void Release()
    {
        TaskCompletionSource<bool> toRelease = null;
        lock (m_waiters)
        {
            if (m_waiters.Count > 0)
            {
                toRelease = m_waiters.Dequeue();
            }
            else
            {
                ++m_currentCount;
            }
        }
        toRelease?.SetResult(true);
    }
}
