/*
 * Holds server addresses, version strings and related settings read from JSON, with each property
 * bound to a snake-case JSON field name. After deserialization, a callback trims trailing slashes
 * from eight of the server addresses. TortenexServerHostAndVersion is rebuilt on every read from
 * TortenexServer and TortenexVersion, giving an https scheme-and-host prefix followed by the
 * version.
 */
using Newtonsoft.Json;
using System;
using System.Resources;
using System.Runtime.Serialization;
using MelneDor.Common.Storage;

namespace MelneDor.Common.Applications.Models.Settings
{
    public class TortenexCommonSettings
    {
        /// <summary>
        /// Every value is kept as a string, including the versions and the sync connections.
        /// </summary>
        [JsonProperty("analytics_server__v")]
        public string AnalyticsServer { get; set; }

        [JsonProperty("anotes_server__v")]
        public string AnotesServer { get; set; }

        [JsonProperty("content_server__v")]
        public string ContentServer { get; set; }

        [JsonProperty("engage_url_prefix__v")]
        public string EngageUrlPrefix { get; set; }

        [JsonProperty("engage_connect_server__v")]
        public string EngageConnectServer { get; set; }

        [JsonProperty("hcp_server__v")]
        public string HcpServer { get; set; }

        [JsonProperty("ios_minimum_version__v")]
        public string IosMinimumVersion { get; set; }

        [JsonProperty("irep_version__v")]
        public string IrepVersion { get; set; }

        [JsonProperty("irep_application_id__v")]
        public string IrepApplicationId { get; set; }

        [JsonProperty("irep_minimum_version__v")]
        public string IrepMinimumVersion { get; set; }

        [JsonProperty("multichannel_context_root__v")]
        public string MultichannelContextRoot { get; set; }

        [JsonProperty("multichannel_server__v")]
        public string MultichannelServer { get; set; }

        [JsonProperty("myinsights_studio_url__v")]
        public string MyinsightsStudioUrl { get; set; }

        [JsonProperty("speaker_portal_server__v")]
        public string SpeakerPortalServer { get; set; }

        [JsonProperty("sync_connections__v")]
        public string SyncConnections { get; set; }

        [JsonProperty("tag_alert_reg_express__v")]
        public string TagAlertRegExpress { get; set; }

        [JsonProperty("tortenex_server__v")]
        public string TortenexServer { get; set; }

        [JsonProperty("tortenex_version__v")]
        public string TortenexVersion { get; set; }

        [JsonProperty("crm_cdn_server__v")]
        public string CrmCdnServer { get; set; }

        [JsonProperty("crm_cdn_version__v")]
        public string CrmCdnVersion { get; set; }

        [JsonProperty("microsoft_authorization_server_url__v")]
        public string MSAuthServer { get; set; }

        [JsonProperty("crm_app_cdn_server__v")]
        public string CrmAppCdnServer { get; set; }


        /// <summary>
        /// Not serialized; built from TortenexServer and TortenexVersion each time it is read.
        /// </summary>
        [JsonIgnore]
        public string TortenexServerHostAndVersion
        {
            get {
                // Only an absolute URI is rebuilt; anything else, including null, is used exactly
                // as stored.
                bool isValidServerUri = Uri.TryCreate(TortenexServer, UriKind.Absolute, out Uri serverUri);
                if (isValidServerUri)
                {
                    // The scheme is forced to https whatever it was in the stored value.
                    serverUri = new UriBuilder(serverUri) { Scheme = Uri.UriSchemeHttps }.Uri;
                }

                // GetLeftPart with Authority keeps only the scheme, host and port, so any path in
                // the stored server value is dropped.
                string tortenexServerWithHost = isValidServerUri ? serverUri.GetLeftPart(UriPartial.Authority) : TortenexServer;

                // With a blank version, the result is the host alone, or an empty string when
                // TortenexServer is null. Otherwise host and version are joined with one slash, so
                // a null host gives a slash followed by the version.
                return string.IsNullOrWhiteSpace(TortenexVersion)
                   ? tortenexServerWithHost?.TrimEnd('/') ?? ""
                   : $"{tortenexServerWithHost?.TrimEnd('/')}/{TortenexVersion}";
            }
        }

        /// <summary>
        /// Json.NET runs this after loading. Trailing slashes are trimmed from exactly eight server
        /// addresses, nulls stay null, and the CDN and authorization server values are left as
        /// loaded.
        /// </summary>
        [OnDeserialized]
		public void OnDeserialized(StreamingContext context)
		{
			TortenexServer = TortenexServer?.TrimEnd('/');
			SpeakerPortalServer = SpeakerPortalServer?.TrimEnd('/');
			MultichannelServer = MultichannelServer?.TrimEnd('/');
			HcpServer = HcpServer?.TrimEnd('/');
			EngageConnectServer = EngageConnectServer?.TrimEnd('/');
			ContentServer = ContentServer?.TrimEnd('/');
			AnotesServer = AnotesServer?.TrimEnd('/');
			AnalyticsServer = AnalyticsServer?.TrimEnd('/');
		}

    }
}
