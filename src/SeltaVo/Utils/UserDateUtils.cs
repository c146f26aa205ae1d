using System;

namespace SeltaVo.Utils
{
    /// <summary>
    /// The user's current date and time. The desktop client works in the machine's local time.
    /// </summary>
    public static class UserDateUtils
    {
        public static DateTime UserToday => DateTime.Today;

        public static DateTime UserNow => DateTime.Now;
    }
}
