using Newtonsoft.Json;
namespace Tortenex.CrmDesktop.Common.Models;
/// <summary>
/// RemoteSignatureCancelResponse
/// </summary>
public class RemoteSignatureCancelResponse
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
    public RemoteSignatureCancelResponseData? Data { get; set; }
}

/// <summary>
/// RemoteSignatureCancelResponseData
/// </summary>
public class RemoteSignatureCancelResponseData
{
    /// <summary>
    /// Gets or sets the signin id.
    /// </summary>
    [JsonProperty("signinId")]
    public string? SigninId { get; set; }
}
