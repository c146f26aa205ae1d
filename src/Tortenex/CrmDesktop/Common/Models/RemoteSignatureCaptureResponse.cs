using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.Common.Models;
/// <summary>
/// RemoteSignatureCaptureResponse
/// </summary>
public class RemoteSignatureCaptureResponse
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
    public RemoteSignatureCaptureResponseData? Data { get; set; }
}

/// <summary>
/// RemoteSignatureCaptureResponseData
/// </summary>
public class RemoteSignatureCaptureResponseData
{
    /// <summary>
    /// Gets or sets the sig status.
    /// </summary>
    [JsonProperty("sigStatus")]
    public string? SigStatus { get; set; }

    /// <summary>
    /// Gets or sets the type of the signin.
    /// </summary>
    [JsonProperty("signinType")]
    public string? SigninType { get; set; }

    /// <summary>
    /// Gets or sets the signature.
    /// </summary>
    [JsonProperty("signature")]
    public string? Signature { get; set; }

    /// <summary>
    /// Gets or sets the type of the connection.
    /// </summary>
    [JsonProperty("connectionType")]
    public string? ConnectionType { get; set; }

    /// <summary>
    /// Gets or sets the status of the asynchronous signature.
    /// </summary>
    [JsonProperty("status")]
    public string? AsyncSigStatus { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is async.
    /// </summary>
    [JsonProperty("async")]
    public bool IsAsync { get; set; }

    /// <summary>
    /// Gets or sets the captured timestamp.
    /// </summary>
    [JsonProperty("capturedTimestamp")]
    public string? CapturedTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the marketing banner URL.
    /// </summary>
    [JsonProperty("marketingBannerURL")]
    public string? MarketingBannerURL { get; set; }
}
