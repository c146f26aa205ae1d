/*
 * Converts between DateTime values, doubles and the strings used for storage and display. Storage
 * strings use fixed patterns under the invariant culture. Display strings use the short "d", "t"
 * and "g" patterns of a culture the caller passes, and a null or invariant culture falls back to
 * the storage patterns. ConvertSourceDatetimeToDBString shifts a value to UTC before writing it,
 * and convertDBStringToLocalDateTime shifts it back to the machine's time zone on reading. Failed
 * parses yield null, 0 or an empty string, except the string branch of TimeToString, which throws.
 */
using System;
using System.Globalization;

namespace Tortenex.CrmDesktop.Common.Localization
{
    public class LocalizationHelper
    {
        /// <summary>
        /// These fields are public, static and writable, so assigning one changes the output of
        /// every method here that reads it.
        /// </summary>
        public static string DB_TIME_FORMAT = "HH:mm:ss";
        //DateTime format for DB. to read: y=year, M=month, d=day H=hour m=minute s=second f=fraction
        public static string DBDATETIMEFORMAT = "yyyy-MM-ddTHH:mm:ss.fff%Z"; //ISO 8601 - e.g. 2013-07-30T16:28:52.004Z
        public static string TODBDATETIMEFORMAT = "yyyy-MM-ddTHH:mm:ss.fff";
        public static string TRIGGERDATETIMEFORMAT = "yyyy-MM-dd HH:mm:ss";
        public static string DBDATEFORMAT = "yyyy-MM-dd";
        /// <summary>
        /// Only the format-string overload of DateToString reads this field; the cultureInfo
        /// parameter of both TimeToString overloads hides it.
        /// </summary>
        private static CultureInfo cultureInfo = CultureInfo.InvariantCulture;

        /// <summary>
        /// Convert a DateTime object to a string
        /// </summary>
        /// <param name="datetime">The date time to convert</param>
        /// <param name="culture">Culture info indicating how the date and time value should be represented as a string</param>
        /// <returns>String representing DateTime value</returns>
        public static string DateToString(DateTime datetime, CultureInfo culture)
        {
            // A null culture is treated like the invariant one, so the result uses the storage
            // pattern, e.g. 2013-07-30, and not a short date such as 7/30/2013 in en-US.
            if (culture == null || culture == CultureInfo.InvariantCulture)
            {
                return datetime.ToString(DBDATEFORMAT, CultureInfo.InvariantCulture);
            }
            else
            {
                return datetime.ToString("d", culture);
            }
        }

        /// <summary>
        /// Convert a DateTime object to a string
        /// </summary>
        /// <param name="datetime">The date time to convert</param>
        /// <param name="format">format string</param>
        /// <returns>String representing DateTime value</returns>
        public static string DateToString(DateTime datetime, string format)
        {
            return datetime.ToString(format, cultureInfo);
        }

        public static string DateToIOSSytleString(DateTime? datetime, CultureInfo culture)
        {
            // Both a date and a culture are needed, otherwise the result is empty; in en-US the
            // output reads like 7/30/2013, 4:28 PM.
            if (datetime.HasValue && culture != null)
            {
                return datetime.Value.ToString("d", culture) + ", " + datetime.Value.ToString("t", culture);
            }
            return string.Empty;
        }

        public static string DatetimeToString(DateTime datetime, CultureInfo culture, bool UTC)
        {
            // ToUniversalTime treats an Unspecified-kind value as local time and leaves a Utc-kind
            // value unchanged.
            if (UTC)
                datetime = datetime.ToUniversalTime();
            if (culture == null || culture == CultureInfo.InvariantCulture)
                return datetime.ToString(DBDATETIMEFORMAT, CultureInfo.InvariantCulture);
            else
                return (datetime.ToString("g", culture));
        }

        public static DateTime? convertDBStringToLocalDateTime(string date)
        {
            // TryParse uses the current culture. A string ending in Z comes back already in local
            // time. One without an offset has Unspecified kind, and ToLocalTime then treats it as
            // UTC.
            if (DateTime.TryParse(date, out var sourceDate))
            {                
                return sourceDate.ToLocalTime();
            }
            return null;
        }

        public static string ConvertSourceDatetimeToDBString(DateTime? datetime)
        {
            if (datetime == null)
                return null;

            DateTime sourceDate = (DateTime)datetime;
            sourceDate = sourceDate.ToUniversalTime();
            return sourceDate.ToString(DBDATETIMEFORMAT, CultureInfo.InvariantCulture);
        }

        public static double StringToDouble(string str)
        {
            double retVal = 0;
            // On failure TryParse sets retVal to 0, so unparsable, null or empty input returns 0.
            // NumberStyles.Any accepts group separators, so "1,234.5" gives 1234.5.
            Double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out retVal);
            return retVal;
        }

        public static DateTime? convertDBStringToLocalDate(string date)
        {
            DateTime sourceDate = new DateTime();
            // Only the exact yyyy-MM-dd shape parses. The result has Unspecified kind and no zone
            // shift, and null input returns null.
            if (DateTime.TryParseExact(date, DBDATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out sourceDate))
            {
                return sourceDate;
            }
            return null;
        }

        public static DateTime? ConvertDBStringToLocalTime(string timeString)
        {
            if (string.IsNullOrWhiteSpace(timeString))
            {
                return null;
            }

            // Trim removes Z from both ends, so the value is not shifted to local time;
            // "16:28:52Z" parses as 16:28:52 on the current date.
            if (DateTime.TryParse(timeString.Trim('Z'), out var dateTime))
            {
                return dateTime;
            }
            return null;
        }

        public static string ConvertTimeToDbTimeString(object dateTimeValue)
        {
            // Any value that is not a boxed DateTime, including null, yields an empty string.
            if (dateTimeValue is DateTime dateTime)
            {
                // The invariant culture is passed here, so the fixed pattern keeps its colon
                // separators.
                return dateTime.ToString(DB_TIME_FORMAT, CultureInfo.InvariantCulture);
            }
            return string.Empty;
        }

        public static string TimeToString(DateTime dateTime, CultureInfo cultureInfo = null)
        {
            // With no culture given, the invariant short time pattern gives 24-hour HH:mm, e.g.
            // 16:28.
            if (cultureInfo == null)
                cultureInfo = CultureInfo.InvariantCulture;

            return dateTime.ToString("t", cultureInfo);
        }

        public static string TimeToString(object dateTimeValue, CultureInfo cultureInfo = null)
        {
            if (dateTimeValue is DateTime sourceDate)
            {
                return TimeToString(sourceDate, cultureInfo);
            }

            if (dateTimeValue is string dbTime)
            {
                // ParseExact gets the caller's culture before the null default is applied, and it
                // throws FormatException on any string not in HH:mm:ss shape. The short time
                // pattern that follows then drops the seconds.
                var time = DateTime.ParseExact(dbTime, "HH:mm:ss", cultureInfo);
                return TimeToString(time, cultureInfo);
            }

            return string.Empty;
        }
    }
}
