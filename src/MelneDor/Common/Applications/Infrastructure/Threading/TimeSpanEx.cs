using System;

namespace MelneDor.Common.Applications.Infrastructure.Threading
{
    /// <summary>
    /// TimeSpanEx
    /// </summary>
    public static class TimeSpanEx
    {
        /// <summary>
        /// Once set for tests, this switch stays on for the whole process.
        /// </summary>
        private static bool _isInUnitTest = false;

        /// <summary>
        /// UpdateInUnitTest
        /// </summary>
        public static void SetupForTest()
        {
            _isInUnitTest = true;
        }

        /// <summary>
        /// Create TimeSpan from second, smaller short version for test purpose
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static TimeSpan FromSeconds(double value)
        {
            // In tests every duration shrinks to 100 ms whatever is asked for, for example
            // FromSeconds(30) gives 0.1 s.
            return _isInUnitTest
                ? TimeSpan.FromMilliseconds(100)
                : TimeSpan.FromSeconds(value);
        }
    }
}
