/*
 * Models a Json.NET response made of a status envelope whose data object holds meeting details,
 * attendees and a list of dial-in entries. GlobalDialInNumbers reads the same
 * global_dial_in_numbers list from an object that has only that key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using static DataModelsShared.RemoteMeeting.ScheduleMeetingResponseData;

namespace DataModelsShared.RemoteMeeting
{
    public class ScheduleMeetingResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// StatusCode and StatusCodeInt are both strings. Nothing here converts or relates them, so
        /// a numeric value in either arrives as text.
        /// </summary>
        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("statusCodeInt")]
        public string StatusCodeInt { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public ScheduleMeetingResponseData Data { get; set; }
    }

    public class ScheduleMeetingResponseData
    {
        [JsonProperty("meetingId")]
        public string MeetingId { get; set; }

        [JsonProperty("objectId")]
        public string ObjectId { get; set; }

        [JsonProperty("meetingUuId")]
        public string MeetingUuId { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("objectMobileId")]
        public string ObjectMobileId { get; set; }

        [JsonProperty("type")]
        public string MeetingType { get; set; }

        [JsonProperty("timezone")]
        public string Timezone { get; set; }

        [JsonProperty("zoomMeetingId")]
        public string ZoomMeetingId { get; set; }

        [JsonProperty("zoomMeetingUuid")]
        public string ZoomMeetingUuid { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// Start and End are nullable, so they stay null when the key is absent or null. Otherwise
        /// Json.NET parses date strings into them.
        /// </summary>
        [JsonProperty("start")]
        public DateTime? Start { get; set; }

        [JsonProperty("end")]
        public DateTime? End { get; set; }

        /// <summary>
        /// Active is a non-nullable bool. A missing key reads as false and cannot be told apart
        /// from an explicit false, and a JSON null here makes deserialization fail.
        /// </summary>
        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("attendees")]
        public List<Attendee> Attendees { get; set; }

        [JsonProperty("zoomJoinUrl")]
        public string ZoomJoinUrl { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// This snake_case key differs from the camelCase keys around it. Each element becomes a
        /// ZoomDialInInfo.
        /// </summary>
        [JsonProperty("global_dial_in_numbers")]
        public List<ZoomDialInInfo> DialInNumbers { get; set; }
    }

    public class GlobalDialInNumbers
    {
        [JsonProperty("global_dial_in_numbers")]
        public List<ZoomDialInInfo> DialInNumbers { get; set; }
    }

    public class ZoomDialInInfo
    {
        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("country_name")]
        public string CountryName { get; set; }

        /// <summary>
        /// The JSON key number maps to FormattedNumber, and the text is kept as received.
        /// </summary>
        [JsonProperty("number")]
        public string FormattedNumber { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
