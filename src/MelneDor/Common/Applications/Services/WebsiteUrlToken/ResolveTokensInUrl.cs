using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Wrappers;

namespace MelneDor.Common.Applications.Services.WebsiteUrlToken
{
    /// <summary>
    /// This is class to resolve the tokens in the URL
    /// All the token resolvers should be provided and after the resolver
    /// the instanace will resolve all the tokens inside. And will return
    /// the URL with the resolved data replaced to the URL
    /// </summary>
    public class ResolveTokensInUrl : IResolveTokensInUrl
    {
        /// <summary>
        /// All the tokens resolve status map
        /// </summary>
        private Dictionary<String, TokenResolvedStatus> _tokenMap;
        /// <summary>
        /// Indicate if there is a invalid token will place to a blank string output to URL
        /// </summary>
        bool _invalidTokenAsBlank;
        /// <summary>
        /// Indicate if the value of the linkTracker token is kept out of the logged result
        /// </summary>
        bool _redactLinkTrackerUrl;
        /// <summary>
        /// Wrapper for logging
        /// </summary>
        private ILogWrapper _logger;
        /// <summary>
        /// All token resolvers to resolve the token map
        /// </summary>
        public List<IUrlTokenResolver> TokenResolvers
        {
            get;
            private set;
        }
        /// <summary>
        /// The URL with tokens to be resolved
        /// </summary>
        public String Url
        {
            get;
            private set;
        }
        /// <summary>
        /// Create the Object with the token resolvers
        /// </summary>
        /// <param name="tokenResolvers"></param>
        public ResolveTokensInUrl(String url, List<IUrlTokenResolver> tokenResolvers, ILogWrapper logger = null, bool invalidTokenAsBlank = true, bool redactLinkTrackerUrl = false)
        {
            this._redactLinkTrackerUrl = redactLinkTrackerUrl;
            this.TokenResolvers = tokenResolvers ?? new List<IUrlTokenResolver>();
            this.Url = url.IsSomething() ? url : string.Empty;
            this._tokenMap = ExtractTokensToMap();
            this._invalidTokenAsBlank = invalidTokenAsBlank;
            _logger = logger;
        }
        /// <summary>
        /// Resolve all tokens with provided resolvers
        /// </summary>
        /// <returns>The URL with resolved data</returns>
        public string Resolve()
        {
            // Unresolved tokens stay in the map with IsResolved false, so later resolvers in the
            // list still get a chance at them.
            if (_tokenMap != null && _tokenMap.Any() && TokenResolvers.Any())
            {
                // Resolvers run in list order, and the first one that returns non-null for a token
                // wins, so earlier resolvers take priority.
                foreach (var provider in TokenResolvers)
                {
                    // The map is changed in place through the mutable status records, and the same
                    // dictionary instance comes back.
                    _tokenMap = Resolve(_tokenMap, provider);
                }
                var resolvedURL = this.Url;
                var loggedURL = this.Url;
                foreach (var item in _tokenMap)
                {
                    // With _invalidTokenAsBlank false, unresolved tokens stay in the output
                    // verbatim. With it true, they are replaced by an empty string.
                    if (item.Value.IsResolved || _invalidTokenAsBlank)
                    {
                        // The key was trimmed when it was read, so the token is matched with any
                        // spaces inside its braces: for key "MessageId" both "{{MessageId}}" and
                        // "{{ MessageId }}".
                        var token = @"{{\s*" + Regex.Escape(item.Key) + @"\s*}}";
                        var resolvedValue = item.Value.ResolvedData ?? string.Empty;
                        // Every occurrence is replaced, so a token repeated in the URL is
                        // resolved once and filled in everywhere.
                        resolvedURL = Regex.Replace(resolvedURL, token, _ => resolvedValue);
                        // The logged URL shows each resolved token in place of its value, which can
                        // carry account and user data; the linkTracker value carries none and is
                        // logged unless redaction was asked for.
                        var loggedValue = item.Value.IsResolved && (_redactLinkTrackerUrl || item.Key != "linkTracker") ? "{{" + item.Key + "}}" : resolvedValue;
                        loggedURL = Regex.Replace(loggedURL, token, _ => loggedValue);
                    }
                }
                // The resolved URL is logged without the resolved field values it now carries.
                _logger?.Info($"ResolveTokensInUrl Result: Input=[{Url}], Resolved=[{loggedURL}]");
                return resolvedURL;
            }
            // Reached when the URL has no tokens or no resolvers were given. The URL is then
            // returned unchanged, tokens included.
            _logger?.Info("ResolveTokensInUrl: Invalid input(s) for resolving");
            return Url;
        }
        /// <summary>
        /// Extract the tokens inside the url and save into a dicitonary with token name and false, means not resolved
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, TokenResolvedStatus> ExtractTokensToMap()
        {
            var tokenMap = new Dictionary<string, TokenResolvedStatus>();
            if (Url.IsNothing())
            {
                return tokenMap;
            }
            //Find tokens inside the input URL
            const string pattern = @"{{(.*?)}}";
            // Group 1 is the text between the braces, trimmed of surrounding whitespace before it
            // becomes a map key.
            var tokens = Regex.Matches(Url, pattern).Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToList();
            foreach (var token in tokens)
            {
                // The indexer rather than Add keeps a token that appears several times from
                // throwing, leaving one entry per distinct name.
                tokenMap[token] = new TokenResolvedStatus
                {
                    ResolvedData = string.Empty,
                    IsResolved = false
                };
            }
            return tokenMap;
        }
        /// <summary>
        /// Run the resolver to resolve all tokens inside the tokenMap
        /// </summary>
        /// <param name="tokenMap"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        private Dictionary<string, TokenResolvedStatus> Resolve(Dictionary<string, TokenResolvedStatus> tokenMap, IUrlTokenResolver provider)
        {
            foreach (var item in tokenMap)
            {
                // Tokens already resolved by an earlier resolver are skipped. IsSupported is
                // checked before any resolution is attempted.
                if (!item.Value.IsResolved && provider.IsSupported(item.Key))
                {
                    var resolvedData = provider.ResolveToken(item.Key);
                    item.Value.ResolvedData = resolvedData;
                    // Only null means "not resolved". An empty string counts as resolved and
                    // blanks the token even when _invalidTokenAsBlank is false.
                    item.Value.IsResolved = resolvedData != null;
                }
            }
            return tokenMap;
        }
        /// <summary>
        /// To record the token resolving status
        /// </summary>
        private record TokenResolvedStatus
        {
            public string ResolvedData { get; set; }
            public bool IsResolved { get; set; }
        }
    }
}
