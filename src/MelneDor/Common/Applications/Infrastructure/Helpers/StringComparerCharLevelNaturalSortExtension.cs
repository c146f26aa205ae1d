/*
 * Wraps a StringComparer in a natural-sort comparer that walks both strings in step. Where both
 * sides are at a digit, the whole digit runs compare by numeric value; any other pair compares as
 * one-character strings through the wrapped comparer. Nulls sort before any string. If every
 * compared part is equal, the string with fewer characters left sorts first.
 */
namespace MelneDor.Common.Applications.Infrastructure.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.Numerics;

	public static class StringComparerCharLevelNaturalSortExtension
	{
		public static IComparer<string> WithCharLevelNaturalSort(this StringComparer stringComparer)
		{
			return new CharLevelNaturalSortComparer(stringComparer);
		}

		/// <summary>
		/// Char level sorting handles partly numeric strings.
		/// This class is a adjusted variant of the pair sorting algorithm.
		/// </summary>
		private class CharLevelNaturalSortComparer : IComparer<string>
		{
			private readonly StringComparer _stringComparer;

			public CharLevelNaturalSortComparer(StringComparer stringComparer)
			{
				_stringComparer = stringComparer;
			}

			public int Compare(string s1, string s2)
			{
				if (s1 == null && s2 == null)
					return 0;

				if (s1 == null)
					return -1;

				if (s2 == null)
					return 1;

				int pos1 = 0, pos2 = 0;

				while (pos1 < s1.Length && pos2 < s2.Length)
				{
					if (Char.IsDigit(s1[pos1]) && Char.IsDigit(s2[pos2]))
					{
						// Both are numbers
						// Extract subsequent digits:

						int numEnd1, numEnd2;
						for (numEnd1 = pos1; numEnd1 < s1.Length; numEnd1++)
						{
							if (Char.IsDigit(s1[numEnd1]) == false)
								break;
						}

						for (numEnd2 = pos2; numEnd2 < s2.Length; numEnd2++)
						{
							if (Char.IsDigit(s2[numEnd2]) == false)
								break;
						}

						// BigInteger takes digit runs of any length without overflow; leading
						// zeros are ignored, so "007" equals "7".
						var num1 = BigInteger.Parse(s1.Substring(pos1, numEnd1 - pos1));
						var num2 = BigInteger.Parse(s2.Substring(pos2, numEnd2 - pos2));

						// Example: "file9" and "file10" match through "file", then 9 is less than
						// 10, so the result is negative.
						int comparison = num1.CompareTo(num2);
						if (comparison != 0)
							return comparison;

						pos1 = numEnd1;
						pos2 = numEnd2;
					}
					else
					{
						int comparison = _stringComparer.Compare(s1[pos1].ToString(), s2[pos2].ToString());
						if (comparison != 0)
							return comparison;

						pos1++;
						pos2++;
					}
				}

				// Compares the characters left over, e.g. "a1" against "a1b" leaves 0 and 1,
				// giving -1.
				int diff = s1.Length - pos1 - (s2.Length - pos2);
				return diff.CompareTo(0);
			}
		}
	}
}
