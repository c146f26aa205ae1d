/*
 * Models the reply to removing an attendee: a status envelope whose data part names the attendee
 * and carries its active flag.
 */
using Newtonsoft.Json;

/*
 * Represents the service level response for deleting an Engage attendee via the v24.3 API
 */
namespace DataModelsShared.RemoteMeeting
{
    public class DeleteAttendeeResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("statusCodeInt")]
        public string StatusCodeInt { get; set; }
        
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public DeleteAttendeeResponseData Data { get; set; }
    }

    public class DeleteAttendeeResponseData
    {
        [JsonProperty("attendeeId")]
        public string AttendeeId { get; set; }

        /// <summary>
        /// A plain bool, so it reads as false when the reply omits the key.
        /// </summary>
        [JsonProperty("active")]
        public bool Active { get; set; }
    }
}
