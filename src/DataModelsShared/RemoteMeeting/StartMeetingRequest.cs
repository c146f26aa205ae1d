/*
 * Holds string identifiers and a user name for a JSON payload, with Newtonsoft.Json mapping each
 * property to the key named in its attribute.
 */
using Newtonsoft.Json;

namespace DataModelsShared.RemoteMeeting;
public class StartMeetingRequest
{ 
    [JsonProperty("objectId")]
    public string? ObjectId { get; set; }

    [JsonProperty("objectMobileId")]
    public string? ObjectMobileId { get; set; }

    [JsonProperty("meetingId")]
    public string? MeetingId { get; set; }

    [JsonProperty("userId")]
    public string? UserId { get; set; }

    [JsonProperty("userName")]
    public string? UserName { get; set; }

    /// <summary>
    /// Ignored both when writing and when reading JSON, so this value stays local to the object.
    /// </summary>
    [JsonIgnore]
    public string? RemoteMeetingId { get; set; }
}
