using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.Common.Models;
/// <summary>
/// RemoteSignatureAttendeesResponse
/// </summary>
public class RemoteSignatureAttendeesResponse
{
    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    [JsonProperty("status")]
    public string? Status { get; set; }

    /// <summary>
    /// Gets or sets the data.
    /// </summary>
    [JsonProperty("data")]
    public RemoteSignatureAttendeesResponseData[]? Data { get; set; }
}

/// <summary>
/// RemoteSignatureAttendeesResponseData
/// </summary>
public class RemoteSignatureAttendeesResponseData
{
    /// <summary>
    /// Gets or sets the zoom user id.
    /// </summary>
    [JsonProperty("zoomUserId")]
    public string? ZoomUserId { get; set; }

    /// <summary>
    /// Gets or sets the supported signin types.
    /// </summary>
    [JsonProperty("supportedSigninTypes")]
    public string[]? SupportedSigninTypes { get; set; }
}
