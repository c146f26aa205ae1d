using System;
using System.Linq;
using System.Web;
using System.Windows;
using SeltaVo.Service;
using System.Net.NetworkInformation;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.Win32;

namespace SeltaVo.Utils
{
	/// <summary>
	/// Version helpers; comparison works on zero-padded strings, so parts must be numeric and at
	/// most six digits to sort correctly.
	/// </summary>
	public class VersionUtility
	{
		/// <summary>
		/// Compare two application version numbers. The arguments are in the format
		/// of four numbers delimited by dots.
		/// </summary>
		/// <param name="version1">First version to compare.</param>
		/// <param name="version2">Second version to compare.</param>
		/// <returns>
		/// less than 0 if version1 < version2
		/// 0 if version1 = version2
		/// greater than 0 if version1 > version2
		/// </returns>
		public static int CompareAppxVersions(string version1, string version2)
		{
			// A null or empty version sorts before any non-empty one; two empty versions compare
			// equal.
			if (string.IsNullOrEmpty(version1))
			{
				if (!string.IsNullOrEmpty(version2))
				{
					return -1;
				}
				return 0;
			}
			if (string.IsNullOrEmpty(version2))
			{
				return 1;
			}

			String fv1 = FixedLengthVersion(version1);
			String fv2 = FixedLengthVersion(version2);
			return string.Compare(fv1, fv2);
		}

		/// <summary>
		/// Convert a three to five part version string with dots as separators
		/// into a four part numeric version. Returns an empty string if any part
		/// holds no number.
		/// </summary>
		/// <param name="version">A version string to convert.</param>
		public static string GetWMVersion(string version)
		{
            if (string.IsNullOrWhiteSpace(version))
                return string.Empty;

            // "a.b.c" maps to a.b.c.0, "a.b.c.d" keeps d, and "a.b.c.d.e" drops d and uses e as
            // the fourth part.
            string[] versionParts = version.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
		    //Ensure we have a valid .net version string
            if (!(versionParts.Length == 3 || versionParts.Length == 4 || versionParts.Length == 5))
                return string.Empty;

            string thirdPart = "0";
            if (versionParts.Length == 4 || versionParts.Length == 5)
                thirdPart = versionParts.Length == 4 ? versionParts[3] : versionParts[4];

		    string wmVersion = "{0}.{1}.{2}.{3}";
		    bool isFirstPassing, isSecondPassing, isThirdPassing, isFourthPassing;
            var oldVersion = string.Format(wmVersion, 
                onlyNum(versionParts[0], out isFirstPassing),
                onlyNum(versionParts[1], out isSecondPassing),
                onlyNum(versionParts[2], out isThirdPassing),
                onlyNum(thirdPart, out isFourthPassing));

		    // Any part with no digits at all makes the whole result empty, so callers must handle
		    // an empty string.
		    if (!(isFirstPassing && isSecondPassing && isThirdPassing && isFourthPassing))
		    {
		        return string.Empty;
		    }

		    return oldVersion;
		}

	    public static string GetWindowsOSVersion()
	    {
		    var version = System.Environment.OSVersion.Version;
		    return (version != null ? version.ToString() : string.Empty);
	    }

        private static String onlyNum(String s, out bool good)
        {
            good = false;
            if (!string.IsNullOrEmpty(s))
            {
                String allowedChars = "0123456789";
                // Keeps only the digits, so "12b3" becomes 123; leading zeros vanish through the
                // int round trip.
                var val = new string((from c in s where allowedChars.Contains(c) select c).ToArray());
                int iVal;
                // More digits than fit in an int fail here and count as a non-number.
                if (int.TryParse(val, out iVal))
                {
                    good = true;
                    return iVal.ToString();
                }
            }
            return string.Empty;
        }

		/// <summary>
		/// Gets the version number and converts it to a fixed length string for sorting.
		/// </summary>
		/// <param name="version">Version arg</param>
		/// <returns>String with each version part padded to six digits and delimiters removed.</returns>
		private static String FixedLengthVersion(String version)
		{
			if (!string.IsNullOrWhiteSpace(version))
			{
				string[] parts = version.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 4)
				{
					return parts[0].PadLeft(6, '0') +
							parts[1].PadLeft(6, '0') +
							parts[2].PadLeft(6, '0') +
							parts[3].PadLeft(6, '0');
				}
			}
			return string.Empty;
		}
	}
}
