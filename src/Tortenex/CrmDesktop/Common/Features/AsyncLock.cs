using System;
using System.Threading.Tasks;

namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// An async-compatible mutex.
/// </summary>
public class AsyncLock
{
    private readonly AsyncSemaphore m_semaphore;
    /// <summary>
    /// The releaser for the uncontended path is built once and reused, so no task is allocated when
    /// the lock is free.
    /// </summary>
    private readonly Task<Releaser> m_releaser;

    public AsyncLock()
    {
        m_semaphore = new AsyncSemaphore(1);
        m_releaser = Task.FromResult(new Releaser(this));
    }

    /// <summary>
    /// Check the length of the queue.  Useful for "circuit busters" where we want to priotize quick end states.
    /// </summary>
    public int QueueDepth => m_semaphore.QueueDepth;

    /// <summary>
    /// Asynchronously acquires the lock. Returns a disposable that releases the lock when disposed.
    /// </summary>
    /// <returns>A disposable that releases the lock when disposed.</returns>
    public Task<Releaser> LockAsync()
    {
        // Completes at once when the lock is free; otherwise the releaser is created only after
        // the semaphore is granted.
        var wait = m_semaphore.WaitAsync();

        return wait.IsCompleted
            ? m_releaser
            : wait.ContinueWith((_, state) => new Releaser((AsyncLock)state!), this, default, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    /// <summary>
    /// A disposable that releases an <see cref="AsyncLock"/> when disposed.
    /// </summary>
    public struct Releaser : IDisposable
    {
        private readonly AsyncLock? m_toRelease;

        internal Releaser (AsyncLock toRelease)
        {
            m_toRelease = toRelease;
        }

        public void Dispose()
        {
            // A default Releaser holds null, so disposing it does nothing.
            m_toRelease?.m_semaphore.Release();
        }
    }
}
