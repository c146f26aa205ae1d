using System;
using System.IO;

namespace MelneDor.HostApp.Applications.Downloads
{
	public static class CDNContentFilePathHelper
    {
        /// <summary>
        /// The main concern with some CDN file paths on the Desktop platform is special characters or spaces in the URI.
        /// We need to still encode these match what is coming down from the API calls
        /// </summary>
        /// <returns>Null if the path was not a valid absolute URL.</returns>
        public static string ProperlyEncodeHttpFileUrl(string rawPath)
        {
            if (Uri.TryCreate(rawPath, UriKind.Absolute, out Uri filePathAsURI))
            {
                string fileName = Path.GetFileName(rawPath);
                string encodedFileName = Uri.EscapeDataString(fileName);

                // Only the file name is encoded; the rest of the path stays as it came in.
                string encodedFilePath = string.IsNullOrEmpty(fileName) ? rawPath : rawPath.Replace(fileName, encodedFileName);
                // Null is returned when the escaped result is no longer a valid absolute URI.
                if (Uri.TryCreate(encodedFilePath, UriKind.Absolute, out _))
                    return encodedFilePath;
            }
            return null;
        }
    }
}
