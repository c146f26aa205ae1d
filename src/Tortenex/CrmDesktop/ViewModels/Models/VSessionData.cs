/*
 * Session settings bound from JSON by Newtonsoft.Json. The key names follow mixed conventions,
 * such as MC_SERVER_URL, iMinVersion and OrgId, rather than the property names. Every value,
 * including version numbers and the maintenance flag, is held as a string, so any numeric or
 * boolean meaning must be parsed by the reader.
 */
using MelneDor.Common.Applications.Metadata;
using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.ViewModels.Models;

public class VSessionData
{
    [JsonProperty("MC_SERVER_URL")]
    public string MCServerUrl { get; set; }

    [JsonProperty("ORGTYPE")]
    public string OrgType { get; set; }

    [JsonProperty("WinCRMVersion")]
    public string WinCRMVersion { get; set; }

    [JsonProperty("iMiniOSVersion")]
    public string IMiniOSVersion { get; set; }

    [JsonProperty("iVersion")]
    public string IVersion { get; set; }

    [JsonProperty("PVERSION")]
    public string PVersion { get; set; }

    [JsonProperty("VOD_API")]
    public string VodApi { get; set; }

    [JsonProperty("URL")]
    public string Url { get; set; }

    [JsonProperty("iMinVersion")]
    public string IMinVersion { get; set; }

    [JsonProperty("BBVERSION")]
    public string BBVersion { get; set; }

    [JsonProperty("FTP_SERVER")]
    public string FtpServer { get; set; }

    [JsonProperty("USERID")]
    public string UserId { get; set; }

    [JsonProperty("MC_CONTEXT_ROOT")]
    public string MCContextRoot { get; set; }

    /// <summary>
    /// A single string, not a list of users.
    /// </summary>
    [JsonProperty("EXCLUDED_USERS")]
    public string ExcludedUsers { get; set; }

    [JsonProperty("WMVERSION")]
    public string WMVersion { get; set; }

    [JsonProperty("OrgId")]
    public string OrganizationId { get; set; }

    [JsonProperty("CONTENTSRVURL")]
    public string ContentServerUrl { get; set; }

    [JsonProperty("MVersion")]
    public string MVersion { get; set; }

    /// <summary>
    /// Kept as text, with no conversion to bool in this class.
    /// </summary>
    [JsonProperty("IsSystemMaintenance")]
    public string IsSystemMaintenance { get; set; }

	/// <summary>
	/// CDN
	/// </summary>
	[JsonProperty("ENGAGE_CDN_URL")]
	public string EngageCDNUrl { get; set; }

	/// <summary>
	/// engage-connect
	/// </summary>
	[JsonProperty("ENGAGE_CONNECT_SERVER_URL")]
	public string EngageConnectServerUrl { get; set; }

	[JsonProperty("ENGAGE_SERVER_URL")]
	public string EngageServerUrl { get; set; }

	/// <summary>
	/// Unlike most keys, the JSON name matches the property name exactly.
	/// </summary>
	[JsonProperty("MicrosoftAuthServerURL")]
	public string MicrosoftAuthServerURL { get; set; }
}
