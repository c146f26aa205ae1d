using System;

namespace SeltaVo.Localization
{
    /// <summary>
    /// DateTime formatting in the user's culture, as LocalizationUtils does it.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>The date formatted with the format ("d", a time pattern...) in the user's culture.</summary>
        public static string DateToString(this DateTime datetime, string format)
        {
            return LocalizationUtils.DateToString(datetime, format);
        }
    }
}
