using System.Threading;
using System.Threading.Tasks;

using SeltaVo.Metadata;
using System;

namespace SeltaVo.View.Utility
{
    /// <summary>
    /// A generic class used to run certains tasks asynchroniusly among threads,
    /// checking with a Semaphore only one task will run at a time.
    /// </summary>
    public class SynchronizedAsync
    {
        /// <summary>
        /// Initial count 1 makes this a mutex for async code; SemaphoreSlim is not reentrant, so a
        /// func that calls Execute on the same instance waits forever.
        /// </summary>
        private SemaphoreSlim _semaphore = new SemaphoreSlim(1); // Max 1 request per time
        /// <summary>
        /// Runs a task class, using the semaphore to only run a task at a time, even on a multi thread scenario.
        /// </summary>
        /// <param name="func">A Task to run.</param>
        /// <returns>A task.</returns>
        public async Task Execute(Func<Task> func)
        {
            // WaitAsync sits inside try, so if it throws before acquiring, finally still calls
            // Release and can raise the count above 1.
            try
            {
                await _semaphore.WaitAsync();
                await func();
            }
            finally
            {
                _semaphore.Release();
            }
        }
        /// <summary>
        /// Runs a task class, using the semaphore to only run a task at a time, even on a multi thread scenario. Returns a value from the task function.
        /// </summary>
        /// <typeparam name="T">Any type.</typeparam>
        /// <param name="func">A Task to run.</param>
        /// <returns>A task of T.</returns>
        public async Task<T> Execute<T>(Func<Task<T>> func)
        {
            // retVal is returned after the finally, so the semaphore is already released when the
            // caller sees the value; an exception from func propagates after release.
            T retVal;
            try
            {
                await _semaphore.WaitAsync();
                retVal = await func();
            }
            finally
            {
                _semaphore.Release();
            }
            return retVal;
        }

    }
}
