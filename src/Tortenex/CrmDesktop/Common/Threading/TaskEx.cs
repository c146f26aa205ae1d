/*
 * Wraps Task.Delay so tests can skip waiting. After SetupForTest sets the shared static flag,
 * every Delay overload returns an already completed task instead of waiting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Tortenex.CrmDesktop.Common.Threading
{
    public static class TaskEx
    {
        /// <summary>
        /// Nothing in this class clears the flag, so test mode lasts for the rest of the process
        /// once it is set.
        /// </summary>
        private static bool _isInUnitTest;
        
        public static void SetupForTest()
        {
            _isInUnitTest = true;
        }

        public static Task Delay(int milisecondsDelay)
        {
            if (!_isInUnitTest)
                return Task.Delay(milisecondsDelay);

            // Task.FromResult(0) is already complete, so an awaiting caller continues at once.
            return Task.FromResult(0);
        }
        
        public static Task Delay(int milisecondsDelay, CancellationToken cancellationToken)
        {
            if (!_isInUnitTest)
                return Task.Delay(milisecondsDelay, cancellationToken);
            
            // In test mode the token is never checked, so even an already cancelled token yields a
            // successfully completed task.
            return Task.FromResult(0);
        }
        
        public static Task Delay(TimeSpan delay)
        {
            if (!_isInUnitTest)
                return Task.Delay(delay);
            
            return Task.FromResult(0);
        }
        
        public static Task Delay(TimeSpan delay, CancellationToken cancellationToken)
        {
            if (!_isInUnitTest)
                return Task.Delay(delay, cancellationToken);

            return Task.FromResult(0);
        }
    }
}
