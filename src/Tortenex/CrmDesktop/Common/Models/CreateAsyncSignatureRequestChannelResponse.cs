using Newtonsoft.Json;
namespace Tortenex.CrmDesktop.Common.Models;
/// <summary>
/// Response from creating an async signature channel; it has the same data fields as
/// CheckAsyncChannelStatusResponseData, so a change to one may need the other.
/// </summary>
public class CreateAsyncSignatureRequestChannelResponse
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
    public CreateAsyncSignatureRequestChannelData? Data { get; set; }
}

/// <summary>
/// CreateAsyncSignatureRequestChannelData
/// </summary>
public class CreateAsyncSignatureRequestChannelData
{
    /// <summary>
    /// Gets or sets the channel identifier.
    /// </summary>
    [JsonProperty("channelId")]
    public string? ChannelId { get; set; }

    /// <summary>
    /// Gets or sets the channel status.
    /// </summary>
    [JsonProperty("channelStatus")]
    public string? ChannelStatus { get; set; }

    /// <summary>
    /// Gets or sets the channel domain.
    /// </summary>
    [JsonProperty("channelDomain")]
    public string? ChannelDomain { get; set; }

    /// <summary>
    /// Gets or sets the short URL.
    /// </summary>
    [JsonProperty("shortUrl")]
    public string? ShortUrl { get; set; }
}
