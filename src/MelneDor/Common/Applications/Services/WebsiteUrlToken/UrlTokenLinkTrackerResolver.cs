using System;

namespace MelneDor.Common.Applications.Services.WebsiteUrlToken
{
    /// <summary>
    /// The resolver UrlTokenLinkTrackerResolver.<br></br>
    /// This is mainly used to resolve the link tracker data of a sent link.<br></br>
    /// The data format is: <br></br>
    /// src=VaultCRM&amp;dvc=CRM_Windows&amp;sentDateTime=2025-12-23T15:48:00Z
    /// </summary>
    public class UrlTokenLinkTrackerResolver : IUrlTokenResolver
    {
        /// <summary>
        /// Create the object
        /// </summary>
        public UrlTokenLinkTrackerResolver()
        {

        }
        /// <summary>
        /// Check if the token is supported, only the token named linkTracker will be supported
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool IsSupported(string token)
        {
            // The comparison is exact and case-sensitive, so "{{ linkTracker }}" also matches,
            // because tokens are trimmed before they get here.
            return token == "linkTracker";
        }
        /// <summary>
        /// Resolve the token linkTracker with the source, the device and the current UTC time.
        /// The data format is: <br></br>
        /// src=VaultCRM&amp;dvc=CRM_Windows&amp;sentDateTime=2025-12-23T15:48:00Z
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public string ResolveToken(string token)
        {
            if (!IsSupported(token))
            {
                return null;
            }

            const string src = "VaultCRM";
            const string dvc = "CRM_Windows";
            // Only the timestamp is escaped, so its colons become %3A. The & and = separators stay
            // literal, and the token expands into several query parameters.
            string sentDateTime = Uri.EscapeDataString(DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture));
            // The value is built from UTC and InvariantCulture, so it is the same on every machine
            // regardless of the user's locale or time zone.
            return $"src={src}&dvc={dvc}&sentDateTime={sentDateTime}";
        }
    }
}
