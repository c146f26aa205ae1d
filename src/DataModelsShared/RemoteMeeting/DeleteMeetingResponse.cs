/*
 * Models the reply to deleting a remote meeting: status text, codes and a message around a data
 * part that holds only the meeting's id.
 */
using Newtonsoft.Json;

/*
 * Service response for deleting a remote meeting.
 */

namespace DataModelsShared.RemoteMeeting
{
    public class DeleteMeetingResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        
        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }
        
        [JsonProperty("statusCodeInt")]
        public string StatusCodeInt { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// No instance is created up front, so this is null when the reply has no "data" key.
        /// </summary>
        [JsonProperty("data")]
        public DeleteMeetingResponseData Data { get; set; }
    }

    public class DeleteMeetingResponseData
    {
        [JsonProperty("meetingId")]
        public string MeetingId { get; set; }
    }
}
