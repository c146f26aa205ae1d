/*
 * Models the reply to adding attendees to a remote meeting: status text, codes and a message
 * around a data part with the meeting's uuid and one entry per added attendee. Newtonsoft fills
 * each property from the JSON key named in its attribute.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataModelsShared.RemoteMeeting
{
    public class AttendeesAddResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        /// <summary>
        /// Typed string, so a JSON number such as 200 is read in as the text "200".
        /// </summary>
        [JsonProperty("statusCodeInt")]
        public string StatusCodeInt { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public AttendeeResponseData Data { get; set; }
    }

    public class AttendeeResponseData
    {
        [JsonProperty("meetingUuid")]
        public string MeetingUuid { get; set; }

        /// <summary>
        /// Starts as an empty list, so a reply without an "attendees" key leaves an empty list
        /// rather than null.
        /// </summary>
        [JsonProperty("attendees")]
        public List<AttendeeResponse> Attendees { get; set; } = new List<AttendeeResponse>();
    }

    public class AttendeeResponse
    {
        [JsonProperty("objectId")]
        public string objectId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("urlIdentifier")]
        public string UrlIdentifier { get; set; }

        [JsonProperty("meetingRole")]
        public string MeetingRole { get; set; }

        [JsonProperty("joinUrl")]
        public string JoinUrl { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }
    }
}
