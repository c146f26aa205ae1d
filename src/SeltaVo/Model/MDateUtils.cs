using System;

namespace SeltaVo.Model
{
    /// <summary>
    /// Date helpers for model values.
    /// </summary>
    public static class MDateUtils
    {
        /// <summary>The date with its time of day dropped, so dates compare by day.</summary>
        public static DateTime RoundDateToDay(DateTime date)
        {
            return date.Date;
        }
    }
}
