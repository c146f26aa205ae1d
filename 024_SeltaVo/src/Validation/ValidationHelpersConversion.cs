using System;
using System.Globalization;

namespace SeltaVo.Validation
{
	public static partial class ValidationHelpers
	{
		/// <summary>
		/// Reads a field or function value as T: a T is returned as is, a string is parsed
		/// (invariant culture unless forceInvariantCulture is false, then the user's culture) and any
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
				return TryParse(text.Trim(), out T parsed, forceInvariantCulture) ? parsed : (T?)null;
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
