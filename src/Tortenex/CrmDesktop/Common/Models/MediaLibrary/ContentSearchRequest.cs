/*
 * Request body for a content search, serialized by Newtonsoft.Json as "query" and "limit".
 */
using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.Common.Models.MediaLibrary;
public class ContentSearchRequest
{
    [JsonProperty("query")]
    public string Query { get; set; }

    [JsonProperty("limit")]
    public int  Limit { get; set; }
}
