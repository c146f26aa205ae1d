/*
 * Reply envelope in which Status keeps its property name in JSON and "data" maps to VSessionData.
 */
using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.ViewModels.Models;

public class VSessionResponse
{
    [JsonProperty]
    public string Status { get; set; }

    [JsonProperty("data")]
    public VSessionData VSessionData { get; set; }
}
