using System;

namespace Tortenex.CrmDesktop.Common.Features;

public static class UrlBuilder
{
    /// <summary>
    /// Builds a URL for the Vault off a string with server id.
    /// </summary>
    /// <param name="schemeName"></param>
    /// <param name="inputString"></param>
    /// <param name="defaultUrl"></param>
    /// <returns></returns>
    public static string BuildUrl(string schemeName, string inputString, string defaultUrl = null)
    {
        try
        {
            // Blank input and malformed URIs both return defaultUrl, which may be null.
            if (string.IsNullOrWhiteSpace(inputString))
            {
                return defaultUrl;
            }

            //Valid url starts with http or https
            var uri = StripScheme(inputString);

            // The stripped input is passed as the host, and schemeName replaces whatever scheme
            // the input had.
            return new UriBuilder(schemeName, uri).Uri.ToString();
        }
        catch (UriFormatException)
        {
            return defaultUrl;
        }
    }

    public static string StripScheme(this string inputString)
    {
        // Removes every occurrence, not only a leading one, and ignores case.
        return inputString?.Replace("http://", "", StringComparison.OrdinalIgnoreCase)
            ?.Replace("https://", "", StringComparison.OrdinalIgnoreCase)
            ?.TrimEnd('/');
    }
}
