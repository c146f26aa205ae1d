using System;
using Newtonsoft.Json;

/*
 * Represents a Engage remote meeting attendee
 * Corresponds to the Engage Remote Meeting domain object Attendee__v
 */

namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// Attendee as sent to and read from the remote meeting service; the same type is the item type
    /// of AttendeesAddRequest.
    /// </summary>
    public class Attendee
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("objectId")]
        public string ObjectId { get; set; }
        
        /// Attendee's full name
        [JsonProperty("name")]
        public string Name { get; set; }
        
        /// Attendee's formatted full name
        [JsonProperty("formattedName")]
        public string FormattedName { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("meetingRole")]
        public string MeetingRole { get; set; }

        [JsonProperty("urlIdentifier")]
        public string UrlIdentifier { get; set; }

        [JsonProperty("joinUrl")]
        public string JoinUrl { get; set; }

        /// <summary>
        /// A non-nullable bool, so it is written as false unless it is set, and reads as false when
        /// the JSON has no "active" key.
        /// </summary>
        [JsonProperty("active")]
        public bool Active { get; set; }

    }
}
