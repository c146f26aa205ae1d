/*
 * Holds the values for joining a meeting as a Json.NET payload whose camelCase keys are set by the
 * attributes.
 */
using Newtonsoft.Json;

namespace DataModelsShared.RemoteMeeting
{
    public class JoinMeetingRequest
    {
        [JsonProperty("objectId")]
        public string ObjectId { get; set; }

        [JsonProperty("objectMobileId")]
        public string ObjectMobileId { get; set; }

        [JsonProperty("meetingId")]
        public string MeetingId { get; set; }

        [JsonProperty("tortenexMeetingId")]
        public string TortenexMeetingId { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        /// <summary>
        /// JsonIgnore keeps RemoteMeetingId out of the JSON in both directions, so deserialization
        /// never fills it.
        /// </summary>
        [JsonIgnore]
        public string RemoteMeetingId { get; set; }
    }
}
