/*
 * Parses a JSON body whose data element holds TortenexSyncCommonSettings. It then derives session
 * values from the URL field: the ses and url query parameters, the URL path, and the scheme plus
 * authority of the url parameter. A body without data keeps earlier Settings. Any failure outside
 * the inner try clears them. TortenexSyncCommonSettings maps the response's JSON keys onto
 * properties through JsonProperty. Its last four properties are written after deserialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.Services.Core.Settings
{
    public class TortenexSyncCommonProvider
    {
        private ILogWrapper _logger;

        public TortenexSyncCommonSettings Settings { get; private set; }

        public bool AreSettingsAvailable => Settings != null;

        public TortenexSyncCommonProvider(ILogWrapper logger)
        {
            _logger = logger;
        }

        public bool ParseSettings(string tortenexSyncCommonResponseBody)
        {
            try
            {
                var json = JObject.Parse(tortenexSyncCommonResponseBody);
                if (json?.TryGetValue("data", out JToken data) == true)
                {
                    Settings = data.ToObject<TortenexSyncCommonSettings>();
                    // Url must be an absolute URI. A null or relative value throws, as does a null
                    // data token, and the outer catch then clears Settings.
                    var sfdcLoginInfoUri = new Uri(Settings.Url);
                    // Query values come back URL-decoded. A parameter missing from the query gives
                    // null.
                    Settings.SfdcSessionId = HttpUtility.ParseQueryString(sfdcLoginInfoUri.Query).Get("ses");
                    Settings.SfdcEndPoint = HttpUtility.ParseQueryString(sfdcLoginInfoUri.Query).Get("url");
                    // This is the path with the query dropped and the leading slash removed, so a
                    // path /a/b yields a/b.
                    Settings.CrmOnlineVersion = sfdcLoginInfoUri.GetComponents(UriComponents.Path, UriFormat.UriEscaped);
                    try
                    {
                        // Keeps only the endpoint's scheme and authority. A missing or invalid url
                        // parameter is logged here, and the other derived values are still kept.
                        Settings.SfdcUrl = new Uri(Settings.SfdcEndPoint).GetLeftPart(UriPartial.Authority);
                    }
                    catch
                    {
                        _logger.Error("Failed to parse Tortenex Url.");
                    }
                }
                else
                {
                    _logger.Error("Failed to retrieve Tortenex Sync Common Settings: data element not found.");
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to retrieve Tortenex Sync Common Settings: {e.ToString()}");
                Settings = null;
            }

            return AreSettingsAvailable;
        }
    }

    public class TortenexSyncCommonSettings
    {
        [JsonProperty("MC_SERVER_URL")]
        public string McServerUrl { get; set; }
        [JsonProperty("ORGTYPE")]
        public string OrgType { get; set; }
        [JsonProperty("iMiniOSVersion")]
        public string IMiniOSVersion { get; set; }
        [JsonProperty("iVersion")]
        public string IVersion { get; set; }
        [JsonProperty("URL")]
        public string Url { get; set; }
        [JsonProperty("iMinVersion")]
        public string IMinVersion { get; set; }
        [JsonProperty("USERID")]
        public string UserId { get; set; }
        [JsonProperty("MC_CONTEXT_ROOT")]
        public string McContextRoot { get; set; }
        [JsonProperty("ORGID")]
        public string OrgId { get; set; }
        [JsonProperty("CONTENTSRVURL")]
        public string ContentSrvUrl { get; set; }
        [JsonProperty("SyncConnections")]
        public string SyncConnections { get; set; }
        [JsonProperty("IsSystemMaintenance")]
        public bool IsSystemMaintenance { get; set; }
        [JsonProperty("iAppID")]
        public string IAppID { get; set; }
        [JsonProperty("MicrosoftAuthServerURL")]
        public string MicrosoftAuthServerUrl { get; set; }
        public string CrmOnlineVersion { get; set; }
        public string SfdcSessionId { get; set; }
        public string SfdcUrl { get; set; }
        public string SfdcEndPoint { get; set; }
    }
}
