/*
 * The layout values are const, so they compile into every caller, and changing one requires those
 * callers to be rebuilt.
 */
namespace SeltaVo.View.Controls.Scheduler
{
    public static class WeekViewConsts
    {
        public const double MarginTop = 20;
        public const double MarginBot = 20;
        public const double ItemRightMargin = 0;
        public const double ItemHeight = 40;
        /// <summary>
        /// MaxAllDayRows (5) and MaxAllDayRowCount (6) differ by one, so they are not
        /// interchangeable.
        /// </summary>
        public const int MaxAllDayRows = 5;
        public const int MaxNumWeekDays = 7;
        public const int MaxAllDayRowCount = 6;
    }
}
