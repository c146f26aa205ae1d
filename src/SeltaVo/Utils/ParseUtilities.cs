using System;
using System.Linq;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Provides extension methods for parsing strings
    /// </summary>
    public static class ParseUtilities
    {
        /// <summary>
        /// Converts a string to System.DateTime?
        /// </summary>
        /// <param name="strDate">String to be converted</param>
        /// <returns>System.DateTime? parsed from string</returns>
        public static DateTime? VParseDateTime(this string strDate)
        {
            try
            {
                // Uses the current culture, so the same text can parse differently on different
                // machines. Null or invalid input gives null.
                return DateTime.Parse(strDate);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a string to an int returning 0 on failure.
        /// </summary>
        /// <param name="strInt">String to convert</param>
        /// <returns>Parsed integer value or 0 in failure case</returns>
        public static int VParseInt(this string strInt)
        {
            // Null, empty and unparseable text all give 0, so a real 0 cannot be told apart from a
            // failure.
            int i = 0;
            if(!string.IsNullOrEmpty(strInt))
            {
                if(!int.TryParse(strInt, out i))
                {
                    i = 0;
                }
            }

            return i;
        }

        /// <summary>
        /// Parses a string into a boolean
        /// </summary>
        /// <param name="strBool">String to be converted.</param>
        /// <param name="trueValue">The string value to be considered "true"</param>
        /// <returns>false if the string is nullOrEmpty, otherwise the boolean value.</returns>
        public static bool VParseBool(this string strBool, string trueValue)
        {
            if (string.IsNullOrEmpty(strBool)) return false;
            // The comparison ignores case in the current culture, so "TRUE" and "True" match
            // "true".
            return strBool.Equals(trueValue, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Parses a string into a boolean
        /// </summary>
        /// <param name="strBool">String to be converted</param>
        /// <returns>false if the string is nullOrEmpty, otherwise the boolean value.</returns>
        public static bool VParseBool(this string strBool)
        {
            return VParseBool(strBool, "true");
        }

        /// <summary>
        /// Returns the boolean value of "true" if the string is truthy
        /// </summary>
        /// <param name="strBool">String to be converted.</param>
        /// <returns>Boolean value of the string truthiness</returns>
        public static bool VIsTrue(this string strBool)
        {
            return VParseBool(strBool, "true");
        }

    }
}
