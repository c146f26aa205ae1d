using Newtonsoft.Json;

namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// Represents the response model containing data returned from a Microsoft Teams change meeting request.
    /// This class contains the response received from the Teams change meeting process in Sales Cloud.
    /// </summary>
    public class MSTeamsChangeResponse
    {
        /// <summary>
        /// Represents the status of the request.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Represents the message associated with the response, if any.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Represents the data object containing Teams meeting details if the request was successful.
        /// </summary>
        [JsonProperty("data")]
        public MSTeamsChangeResponseData Data { get; set; }
		
		/// <summary>
        /// Represents the internal error code for processing (this is not recieved from Sales Cloud)
        /// </summary>
        [JsonIgnore]
        public int ResponseCode { get; set; }
    }

    /// <summary>
    /// Represents the data object containing updated Teams meeting information.
    /// </summary>
    public class MSTeamsChangeResponseData
    {
        /// <summary>
        /// The UUID of the Teams meeting.
        /// </summary>
        [JsonProperty("meetingUuid")]
        public string MeetingUuid { get; set; }

        /// <summary>
        /// The remote ID of the Teams meeting.
        /// </summary>
        [JsonProperty("remoteId")]
        public string RemoteId { get; set; }

        /// <summary>
        /// The remote join ID of the Teams meeting.
        /// </summary>
        [JsonProperty("remoteJoinId")]
        public string RemoteJoinId { get; set; }

        /// <summary>
        /// The join URL of the Teams meeting.
        /// </summary>
        [JsonProperty("joinUrl")]
        public string JoinUrl { get; set; }

        /// <summary>
        /// The passcode for the Teams meeting.
        /// </summary>
        [JsonProperty("passcode")]
        public string Passcode { get; set; }

        /// <summary>
        /// The description of the Teams meeting.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// The scheduled start time of the Teams meeting.
        /// </summary>
        [JsonProperty("scheduledStart")]
        public string ScheduledStart { get; set; }

        /// <summary>
        /// The scheduled end time of the Teams meeting.
        /// </summary>
        [JsonProperty("scheduledEnd")]
        public string ScheduledEnd { get; set; }
    }
}
