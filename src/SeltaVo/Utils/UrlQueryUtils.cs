using System;
using System.Linq;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Makes request URLs fit for logs: the named query parameters (such as the session id "ses") are taken out,
    /// every other part of the URL is kept as it was.
    /// </summary>
    public static class UrlQueryUtils
    {
        /// <summary>
        /// Removes each query parameter whose name is one of <paramref name="parameterNames"/> (compared without
        /// regard to case), with its value. A URL without a query, or null, comes back unchanged.
        /// </summary>
        public static string CleanQueryParameterFromUri(string url, params string[] parameterNames)
        {
            if (string.IsNullOrEmpty(url) || parameterNames == null || parameterNames.Length == 0)
            {
                return url;
            }

            int queryStart = url.IndexOf('?');
            if (queryStart < 0)
            {
                return url;
            }

            // A fragment (#...) stays after the cleaned query.
            int fragmentStart = url.IndexOf('#', queryStart);
            string fragment = fragmentStart < 0 ? string.Empty : url.Substring(fragmentStart);
            string query = fragmentStart < 0 ? url.Substring(queryStart + 1) : url.Substring(queryStart + 1, fragmentStart - queryStart - 1);

            var kept = query.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Where(pair =>
                {
                    int equals = pair.IndexOf('=');
                    string name = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                    return !parameterNames.Any(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase));
                })
                .ToList();

            string baseUrl = url.Substring(0, queryStart);
            return (kept.Count == 0 ? baseUrl : baseUrl + "?" + string.Join("&", kept)) + fragment;
        }
    }
}
