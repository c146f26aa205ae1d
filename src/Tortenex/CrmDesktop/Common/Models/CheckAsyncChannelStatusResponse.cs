using Newtonsoft.Json;
namespace Tortenex.CrmDesktop.Common.Models;
/// <summary>
/// CheckAsyncChannelStatusResponse
/// </summary>
public class CheckAsyncChannelStatusResponse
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
    public CheckAsyncChannelStatusResponseData? Data { get; set; }
}

/// <summary>
/// CheckAsyncChannelStatusResponseData
/// </summary>
public class CheckAsyncChannelStatusResponseData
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
