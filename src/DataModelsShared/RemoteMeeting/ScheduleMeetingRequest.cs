using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// Represents the request model used to schedule a meeting.
    /// This class contains the necessary information to schedule a meeting in Sales Cloud.
    /// </summary>
    public class ScheduleMeetingRequest
    {
        /// <summary>
        /// The description of the meeting.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// The ID of the Sales Cloud object where the request originated.
        /// </summary>
        [JsonProperty("objectId")]
        public string ObjectId { get; set; }

        /// <summary>
        /// The mobile ID of the Sales Cloud object where the request originated.
        /// </summary>
        [JsonProperty("objectMobileId")]
        public string ObjectMobileId { get; set; }

        /// <summary>
        /// The type of the meeting being scheduled.
        /// </summary>
        [JsonProperty("type")]
        public string MeetingType { get; set; }

        /// <summary>
        /// The scheduled start time of the meeting in UTC format.
        /// </summary>
        [JsonProperty("start")]
        public DateTime? Start { get; set; }

        /// <summary>
        /// The duration of the meeting in minutes.
        /// </summary>
        [JsonProperty("duration")]
        public int? Duration { get; set; }

        /// <summary>
        /// The time zone of the meeting.
        /// </summary>
        [JsonProperty("timezone")]
        public string Timezone { get; set; }

        /// <summary>
        /// The audio options for the meeting.
        /// </summary>
        [JsonProperty("audio")]
        public AudioOption? Audio { get; set; }

        /// <summary>
        /// Indicates if attendees are allowed to join before the host.
        /// </summary>
        [JsonProperty("joinBeforeHost")]
        public bool? JoinBeforeHost { get; set; }

        /// <summary>
        /// Indicates if the host's video is on when the meeting starts.
        /// </summary>
        [JsonProperty("hostVideo")]
        public bool? HostVideo { get; set; }

        /// <summary>
        /// Temporary value to test requests originating from China.
        /// </summary>
        [JsonProperty("hostInChina ")]
        public bool? HostInChina { get; set; }

        /// <summary>
        /// List of attendees who have been invited to the meeting.
        /// </summary>
        [JsonProperty("attendees")]
        public List<Attendee> Attendees { get; set; }

        /// <summary>
        /// The ISO country codes of the attendee invited to the meeting.
        /// </summary>
        [JsonProperty("countryCodes")]
        public List<string> CountryCodes { get; set; }
    }
}
