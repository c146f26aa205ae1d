using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.Common.Models;

/// <summary>
/// UpdateSignatureRequest.
/// </summary>
public class UpdateSignatureRequest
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
    public UpdateSignatureRequestData? Data { get; set; }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    [JsonProperty("message")]
    public string? Message { get; set; }
}

/// <summary>
/// UpdateSignatureRequestData.
/// </summary>
public class UpdateSignatureRequestData
{
    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    [JsonProperty("status")]
    public string? Status { get; set; }

    /// <summary>
    /// Gets or sets the signin id.
    /// </summary>
    [JsonProperty("signinId")]
    public string? SigninId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is async.
    /// </summary>
    [JsonProperty("async")]
    public bool IsAsync { get; set; }
}
