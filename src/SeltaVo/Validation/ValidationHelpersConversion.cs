using System;
using System.Globalization;

namespace SeltaVo.Validation
{
	public static partial class ValidationHelpers
	{
		/// <summary>
		/// Reads a field or function value as T: a T is returned as is, a string is parsed
		/// (invariant culture unless forceInvariantCulture is false, then the current culture) and any
		/// other convertible value is changed to T. A record type reference counts only when
		/// convertRefernceObjects is set, through its ID. Null, blank text and values that cannot
		/// be converted give null.
		/// </summary>
		public static T? GetValueFromObject<T>(object obj, bool convertRefernceObjects = false, bool forceInvariantCulture = true)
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

			if (obj is RecordTypeHelper recordType)
			{
				if (!convertRefernceObjects)
				{
					return null;
				}
				obj = recordType.ID;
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
				try
				{
					var culture = forceInvariantCulture ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
					return (T)Convert.ChangeType(text.Trim(), typeof(T), culture);
				}
				catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
				{
					return null;
				}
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
