/*
 * Checks the asynchronous locks. AsyncLock admits one holder at a time through the disposable that
 * LockAsync returns, and it counts waiters in QueueDepth. AsyncSemaphore(1) hands out its slot in
 * the order the waits were made. Waits that could block are bounded with WaitAsync timeouts, so a
 * hang fails the test instead of stalling it.
 */
using Tortenex.CrmDesktop.Common.Features;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Common
{
    public class AsyncLockTests
    {
        [Fact]
        public async Task SecondCallerWaitsUntilTheFirstReleases()
        {
            var asyncLock = new AsyncLock();
            var first = await asyncLock.LockAsync();

            // The lock is held, so the second request stays pending and counts as one waiter.
            var second = asyncLock.LockAsync();
            Assert.False(second.IsCompleted);
            Assert.Equal(1, asyncLock.QueueDepth);

            // Disposing the first holder's token releases the lock to the waiter, which then
            // leaves the queue.
            first.Dispose();
            using (await second.WaitAsync(TimeSpan.FromSeconds(5)))
            {
                Assert.Equal(0, asyncLock.QueueDepth);
            }

            // Free again: the lock is granted at once.
            Assert.True(asyncLock.LockAsync().IsCompleted);
        }

        [Fact]
        public async Task CriticalSectionsNeverOverlap()
        {
            var asyncLock = new AsyncLock();
            // inside counts current holders and maxInside records its peak, which stays 1 only if
            // sections never overlap.
            int inside = 0, maxInside = 0, done = 0;

            async Task Worker()
            {
                for (int i = 0; i < 20; i++)
                {
                    using (await asyncLock.LockAsync())
                    {
                        maxInside = Math.Max(maxInside, Interlocked.Increment(ref inside));
                        // Yielding while the lock is held lets other workers run, so any overlap
                        // would raise inside above 1.
                        await Task.Yield();
                        Interlocked.Decrement(ref inside);
                        // done uses a plain increment that only the lock protects; 8 workers times
                        // 20 rounds must total 160, and a lost increment would fall short.
                        done++;
                    }
                }
            }

            await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => Task.Run(Worker))).WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal(1, maxInside);
            Assert.Equal(160, done);
        }

        [Fact]
        public async Task WaitersAreServedInArrivalOrder()
        {
            var semaphore = new AsyncSemaphore(1);
            await semaphore.WaitAsync();
            var order = new List<int>();
            // Each continuation records its number and then releases the slot for the next waiter;
            // a waits before b.
            var a = semaphore.WaitAsync().ContinueWith(_ => { lock (order) order.Add(1); semaphore.Release(); });
            var b = semaphore.WaitAsync().ContinueWith(_ => { lock (order) order.Add(2); semaphore.Release(); });

            // Releasing the first hold starts the chain, which must run a and then b.
            semaphore.Release();
            await Task.WhenAll(a, b).WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(new[] { 1, 2 }, order);
        }
    }
}
