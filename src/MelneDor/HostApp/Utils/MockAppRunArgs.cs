/*
 * Builds an app-launch URI string from a query string stored in a local text file. The text is
 * trimmed, a trailing "#/" is removed and "&" is appended. Retrieve then pulls out each named
 * parameter, and the values fill a fixed format under the scheme. A missing file, an empty file or
 * a missing required parameter gives null.
 */
using System;
using System.IO;
using System.Net;

namespace MelneDor.HostApp.Utils
{
	#region MOCK CODE

	internal class MockAppRunArgs
	{
		/// <summary>
		/// Used when the constructor receives no file name.
		/// </summary>
		private const string defaultFileName = @"c:\temp\MockEngageHostArgs.txt";

		public MockAppRunArgs(string fileName = defaultFileName)
		{
			this._fileName = fileName;
		}

		public string GetParameters()
		{
			try
			{
				if (File.Exists(_fileName))
				{
					string inputTxtFromFile = File.ReadAllText(_fileName);
					if (string.IsNullOrWhiteSpace(inputTxtFromFile))
					{
						// This is caught below, so an empty file gives null just as a missing file
						// does.
						throw new System.Exception("No parameters input in file.");
					}
					string query = inputTxtFromFile.Trim();

					if (query.EndsWith(@"#/"))
					{
						// chop off
						query = query.Substring(0, query.Length - 2);
						// processing code excepts '&' on the end
					}
					// Retrieve ends each value at the next '&', so without this terminator the
					// last parameter would read as empty.
					query += "&"; // set terminator for schml array

					// schml query variable
					string schmlQual = Retrieve("?j=", query, false);

					// Calls using the default throwNotFound throw when the value is missing or
					// blank, which GetParameters turns into null; j, msu, mcr and jid may be
					// absent and then become empty.
					string userSessionId = Retrieve("&i=", query);
					string sfdcInstanceUrl = ToDecode(Retrieve("&u=", query));
					string sessionIdToken = ToDecode(Retrieve("&t=", query));
					string email = ToDecode(Retrieve("&e=", query));
					string userFullName = ToDecode(Retrieve("&b=", query));

					string msu = ToDecode(Retrieve("&msu=", query, false));
					string mcr = Retrieve("&mcr=", query, false);
					string jobId = Retrieve("&jid=", query, false);

					var scheme = "com.tortenex.vaultcrm";
					// Two keys are renamed on output, j to m and i to uid; the others keep their
					// names.
					string fmt = scheme + @":///?m={0}&e={1}&t={2}&u={3}&b={4}&jid={5}&uid={6}&mcr={7}&msu={8}";
					var results = string.Format(fmt
						, schmlQual
						, email
						, sessionIdToken
						, sfdcInstanceUrl
						, userFullName
						, jobId
						, userSessionId
						, mcr
						, msu
					);
					return results;
				}
			}
			catch (Exception)
			{
				return null;
			}
			return null;
		}

		private string ToDecode(string input)
		{
			// Null or empty input returns an empty string instead of going to UrlDecode.
			if (!string.IsNullOrEmpty(input))
			{
				return WebUtility.UrlDecode(input);
			}
			return string.Empty;
		}

		/// <summary>
		/// Takes the text after the first occurrence of whichParam up to the next '&amp;' and trims
		/// it; "&amp;i=" in "?j=a&amp;i= 42 &amp;" gives "42". A missing key, a missing closing
		/// '&amp;' or a whitespace-only value all count as not found.
		/// </summary>
		private string Retrieve(string whichParam, string input, bool throwNotFound = true)
		{
			string value = string.Empty;
			int iDx = input.IndexOf(whichParam);
			if (iDx >= 0)
			{
				string subString = input.Substring(iDx + whichParam.Length);
				iDx = subString.IndexOf(@"&");
				if (iDx >= 0)
				{
					value = subString.Substring(0, iDx);
				};
			}
			if (string.IsNullOrWhiteSpace(value))
			{
				value = string.Empty;
				if (throwNotFound)
				{
					throw new Exception("Missing parameter " + whichParam);
				}
			}
			return value.Trim();
		}

		private string _fileName = null;
	}

	#endregion
}
