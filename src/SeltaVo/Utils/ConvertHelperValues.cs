using System;
using System.Globalization;

namespace SeltaVo.Utils
{
    public static partial class ConvertHelper
    {
        /// <summary>
        /// Reads a value as T with the invariant culture: a T is returned as is, text is parsed and
        /// any other convertible value is changed to T. Null, blank text and values that cannot be
        /// converted give null.
        /// </summary>
        public static T? GetValueFromObject<T>(object obj)
            where T : struct
        {
            if (obj == null || obj is DBNull)
            {
                return null;
            }

            if (obj is T value)
            {
                return value;
            }

            if (obj is string text)
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }
                // Text that reads as a number is never taken for a date ("1.5" would otherwise parse
                // as a day and month).
                if (typeof(T) == typeof(DateTime) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                {
                    return null;
                }
                return TryParse(text.Trim(), out T parsed) ? parsed : null;
            }

            if (obj is IConvertible)
            {
                try
                {
                    return (T)Convert.ChangeType(obj, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                    return null;
                }
            }

            return null;
        }
    }
}
