/*
 * Holds one ISI or PI link set read from JSON with shortURL, longURL, previewURL and boxedWarning
 * keys.
 */
using Newtonsoft.Json;

namespace MelneDor.Common.Applications.Services;

public class IsiPiLink
{
    [JsonProperty("shortURL")] 
    public string                ShortLink { get; set; }
    [JsonProperty("longURL")]
    public string                LongLink { get; set; }
    [JsonProperty("previewURL")]
    public string                PreviewLink { get; set; }
    [JsonProperty("boxedWarning")]
    public bool?                 IsBoxedWarning { get; set; }
    /// <summary>
    /// Falls back to LongLink when ShortLink is null, empty or whitespace.
    /// </summary>
    public string                ShareableLink => !string.IsNullOrWhiteSpace(ShortLink) ? ShortLink : LongLink;
}
