using System;

namespace SeltaVo.Utils
{
    /// <Summary>
    ///     Provides an extension method for the .NET Random class
    ///     that can generate random Int64 values.
    /// </Summary>
    public static class RandomExtensions
    {
        public static long NextLong(this Random random, long min, long max)
        {
            // The range is half-open: min can be returned, max never can.
            if (max <= min)
                throw new ArgumentOutOfRangeException(nameof(max), "max must be > min!");

            //Working with ulong so that modulo works correctly with values > long.MaxValue
            var uRange = (ulong)(max - min);

            //Prevent a modolo bias; see https://stackoverflow.com/a/10984975/238419
            ulong ulongRand;
            do
            {
                byte[] buf = new byte[8];
                random.NextBytes(buf);
                ulongRand = (ulong)BitConverter.ToInt64(buf, 0);
            } while (ulongRand > ulong.MaxValue - ((ulong.MaxValue % uRange) + 1) % uRange);

            return (long)(ulongRand % uRange) + min;
        }

        public static long NextLong(this Random random, long max)
        {
            return random.NextLong(0, max);
        }

        public static long NextLong(this Random random)
        {
            // long.MaxValue itself is never returned, because max is exclusive.
            return random.NextLong(long.MinValue, long.MaxValue);
        }
    }
}
