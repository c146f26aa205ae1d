/*
 * Holds the identifiers and URL used for authorization. The short constructor supplies fixed
 * default client ids, version, code-challenge method and fallback URL. Both constructors then
 * compute AuthUrl through UpdateAuthUrl, which can be called again later to recompute it. The
 * authorization domain comes from the debug option when that is set and not blank, else from the
 * app settings provider. UrlBuilder.BuildUrl turns the domain into the final URL with the https
 * scheme and DefaultAuthUrl as its defaultUrl.
 */
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Parameters.DebugOptionsFromFile;

namespace MelneDor.Common.Applications.Interfaces.Models.Auth
{
    /// <summary>
    /// AuthSettings
    /// </summary>
    public class AuthSettings
    {
        private const string DefaultAuthClientId = "YOUR_AUTH_CLIENT_ID";
        private const string DefaultApiClientId = "YOUR_API_CLIENT_ID";
        private const string DefaultVersion = "v24.3";
        /// <summary>
        /// S256 is the PKCE code-challenge method that hashes the verifier with SHA-256.
        /// </summary>
        private const string DefaultCodeChallengeMethodS256 = "S256";
        private const string DefaultFallbackAuthUrl = "https://login.auth-service.example/";

        /// <summary>
        /// AuthSettings
        /// </summary>
        /// <param name="appSettingsService"></param>
        /// <param name="debugOptionsProvider"></param>
        public
            AuthSettings(
            IAppSettingsService appSettingsService,
            IDebugOptionsProvider debugOptionsProvider) : this(
            DefaultAuthClientId,
            DefaultApiClientId,
            DefaultVersion,
            DefaultCodeChallengeMethodS256,
            DefaultFallbackAuthUrl,
            appSettingsService,
            debugOptionsProvider)
        {
        }

        /// <summary>
        /// AuthSettings
        /// </summary>
        /// <param name="authClientId"></param>
        /// <param name="apiClientId"></param>
        /// <param name="apiVersion"></param>
        /// <param name="defaultAuthUrl"></param>
        /// <param name="appSettingsService"></param>
        /// <param name="debugOptionsProvider"></param>
        /// <param name="codeChallengeMethodS256"></param>
        public AuthSettings(
            string authClientId,
            string apiClientId,
            string apiVersion,
            string codeChallengeMethodS256,
            string defaultAuthUrl,
            IAppSettingsService appSettingsService,
            IDebugOptionsProvider debugOptionsProvider
            )
        {
            AuthClientId = authClientId;
            ApiClientId = apiClientId;
            ApiVersion = apiVersion;
            CodeChallengeMethodS256 = codeChallengeMethodS256;
            DefaultAuthUrl = defaultAuthUrl;
            // Called last, after DefaultAuthUrl is assigned, because UpdateAuthUrl reads it.
            UpdateAuthUrl(appSettingsService, debugOptionsProvider);
        }
        /// <summary>
        /// UpdateAuthUrl
        /// </summary>
        /// <param name="appSettingsService"></param>
        /// <param name="debugOptionsProvider"></param>
        public void UpdateAuthUrl(IAppSettingsService appSettingsService, IDebugOptionsProvider debugOptionsProvider)
        {
            // Trims surrounding double and single quotes, so a debug value written as "abc" or
            // 'abc' becomes abc; a missing option stays null.
            var authDomainUrl = debugOptionsProvider.GetDebugOptionValue(OptionName.AuthorizationDomain)?.Trim('\"', '\'');
            // Null, empty or whitespace-only after quote trimming falls back to the app settings
            // value.
            if (string.IsNullOrWhiteSpace(authDomainUrl))
            {
                authDomainUrl = appSettingsService.AppSettingsProvider.AuthorizationDomain;
            }
            
            // The app settings value may itself be blank; BuildUrl receives it as it is, together
            // with DefaultAuthUrl as defaultUrl.
            AuthUrl = UrlBuilder.BuildUrl(schemeName: "https", inputString: authDomainUrl, defaultUrl: this.DefaultAuthUrl);
        }
        /// <summary>
        /// AuthClientId
        /// </summary>
        public string AuthClientId { get; }
        /// <summary>
        /// ApiClientId
        /// </summary>
        public string ApiClientId { get; }
        /// <summary>
        /// ApiVersion
        /// </summary>
        public string ApiVersion { get; }
        /// <summary>
        /// CodeChallengeMethodS256
        /// </summary>
        public string CodeChallengeMethodS256 { get; }
        /// <summary>
        /// DefaultAuthUrl
        /// </summary>
        public string DefaultAuthUrl { get; }
        /// <summary>
        /// AuthUrl
        /// </summary>
        public string AuthUrl { get; private set; }
    }
}
