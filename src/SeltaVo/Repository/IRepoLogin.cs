using System;

namespace SeltaVo.Repository
{
    public interface IRepoLogin
    {
        /// <summary>
        /// Uses the default interval; a stored setting may override it.
        /// </summary>
        bool IsPastSendReceiveInterval(out double daysSinceSync);

        /// <summary>
        /// Whether or not the amount of time that has passed since the last sync is greater than or equal to the provided time interval.
        /// </summary>
        /// <param name="interval">The interval of time to check. If a Tortenex setting exists, it will override this value.</param>
        /// <param name="daysSinceSync">The number of days that has past since the last sync.</param>
        /// <returns></returns>
        bool IsPastSendReceiveInterval(TimeSpan interval, out double daysSinceSync);
    }
}
