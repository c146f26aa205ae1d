using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.Common.Features;

//This class is for the POST response
public class MeetingActivitiesPostResponse
{
    /// <summary>
    /// The attribute ties this to the JSON key "status", so the C# name can change freely.
    /// </summary>
    [JsonProperty("status")]
    public string Status { get; set; }
}
