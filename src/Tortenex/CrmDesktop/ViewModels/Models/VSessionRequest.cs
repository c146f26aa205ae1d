/*
 * Request body that nests the session id, endpoint URL and username under a top-level "session"
 * JSON object.
 */
using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.ViewModels.Models;

public class VSessionRequest
{
    [JsonProperty("session")]
    public VSessionRequestData Session { get; set; }
}

public class VSessionRequestData
{
    [JsonProperty("sessionId")]
    public string SessionId { get; set; }

    [JsonProperty("endpointUrl")]
    public string EndpointUrl { get; set; }

    [JsonProperty("username")]
    public string UserName { get; set; }
}
