using System;

namespace SeltaVo.Localization
{
    /// <summary>
    /// DateTime formatting as LocalizationUtils does it.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>The date in the database date format, so two dates compare as text.</summary>
        public static string DateToString(this DateTime datetime)
        {
            return LocalizationUtils.DateToString(datetime);
        }

        /// <summary>The date formatted with the format ("d", a time pattern...) in the user's culture.</summary>
        public static string DateToString(this DateTime datetime, string format)
        {
            return LocalizationUtils.DateToString(datetime, format);
        }

        /// <summary>The first day of the date's week, as the user's locale starts the week.</summary>
        public static DateTime LocaleGetFirstDayOfWeekDate(this DateTime date)
        {
            return LocalizationUtils.LocaleGetFirstDayOfWeekDate(date);
        }
    }
}
