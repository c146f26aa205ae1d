using System;
using Tortenex.CrmDesktop.Common.Features;

namespace MelneDor.Common.Applications.Services.WebsiteUrlToken
{
    /// <summary>
    /// The resolver UrlTokenSentMessageMobileIdResolver.<br></br>
    /// This is mainly used to resolve the sent mobile id from a vault sent message.
    /// </summary>
    public class UrlTokenSentMessageMobileIdResolver : IUrlTokenResolver
    {
        /// <summary>
        /// The sent message in vault associated with the rep sent.
        /// </summary>
        private String _sentMessageMobileId;
        /// <summary>
        /// Create the object with provided sentMessageMobileId, which will be used for
        /// resolving the token.<br></br>
        /// If the sentMessageMobileId is null, the ResolvedToken when the token is supported
        /// will be an empty string which means blank.
        /// </summary>
        /// <param name="sentMessageMobileId"></param>
        public UrlTokenSentMessageMobileIdResolver(String sentMessageMobileId)
        {
            // A null id is stored as empty, so ResolveToken returns empty, not null. The MessageId
            // token is therefore always treated as resolved and blanked.
            _sentMessageMobileId = sentMessageMobileId ?? string.Empty;
        }
        /// <summary>
        /// Check if the token is supported, only the token named MessageId will be supported
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool IsSupported(string token)
        {
            // The match is exact and case-sensitive.
            return token == "MessageId";
        }
        /// <summary>
        /// Resolve the token MessageId to the URL escaped sent message mobile id.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public string ResolveToken(string token)
        {
            if (!IsSupported(token))
            {
                return null;
            }
            if (!_sentMessageMobileId.IsSomething())
            {
                //sentMobileId being empty, put empty string into the url
                return _sentMessageMobileId;
            }
            return Uri.EscapeDataString(_sentMessageMobileId);
        }
    }
}
