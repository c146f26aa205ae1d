/*
 * Models the reply to a join-details request: a status envelope with a data part describing the
 * meeting, the participant's role and ids, SDK and session values, client display options and the
 * speakers. Properties with an attribute read the named JSON key; the rest have none and, under
 * Newtonsoft's default lookup, are matched to a key of the same name without regard to case.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace MelneDor.HostApp.Applications.Models
{
    public class JoinDetailsModel
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }
        /// <summary>
        /// Typed int, unlike the string StatusCodeInt of the shared response models; a JSON number
        /// such as 200 reads directly, and a missing key leaves 0.
        /// </summary>
        [JsonProperty("statusCodeInt")]
        public int StatusCodeInt { get; set; }
        [JsonProperty("data")]
        public data Data { get; set; }
        /// <summary>
        /// The same default name matching applies to these three, so a "userName" key fills
        /// UserName.
        /// </summary>
        public string UserName { get; set; }
        public string MeetingNumber { get; set; }
        public string Password { get; set; }
    }
    public class data
    {
        /// <summary>
        /// Fills engageMeetingId from the key "meetingId".
        /// </summary>
        [JsonProperty("meetingId")]
        public string engageMeetingId { get; set; }
        public string participantId { get; set; }
        public string joinStart { get; set; }
        public string joinEnd { get; set; }
        public string joinDescription { get; set; }
        public string MeetingInstanceId { get; set; }
        public string SessionId { get; set; }
        [JsonProperty("meetingType")]
        public string MeetingType { get; set; }
        [JsonProperty("meetingRole")]
        public string MeetingRole { get; set; }
        [JsonProperty("zoomMeetingId")]
        public string ZoomMeetingId { get; set; }
        [JsonProperty("attendeeId")]
        public string AttendeeId { get; set; }
        [JsonProperty("zoomSdkKey")]
        public string ZoomSdkKey { get; set; }
        [JsonProperty("zoomSdkSecret")]
        public string ZoomSdkSecret { get; set; }
        /// <summary>
        /// Read from the key "zoomSdkJwt" despite the shorter property name.
        /// </summary>
        [JsonProperty("zoomSdkJwt")]
        public string ZoomJwt { get; set; }
        [JsonProperty("obfToken")]
        public string ObfToken { get; set; }
        [JsonProperty("clientAppParameters")]
        public clientAppParameters ClientAppParameters { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("descriptionLong")]
        public string DescriptionLong { get; set; }
        /// <summary>
        /// Newtonsoft parses a date string into this DateTime; a reply without "start" leaves
        /// DateTime.MinValue, and the same holds for End.
        /// </summary>
        [JsonProperty("start")]

        public DateTime Start { get; set; }
        [JsonProperty("end")]

        public DateTime End { get; set; }

        [JsonProperty("keyContactName")]
        public string KeyContactName { get; set; }
        [JsonProperty("keyContactEmail")]
        public string KeyContactEmail { get; set; }
        [JsonProperty("keyContactPhone")]
        public string KeyContactPhone { get; set; }
        [JsonProperty("speakerName")]
        public string SpeakerName { get; set; }
        [JsonProperty("speakerKey")]
        public string SpeakerKey { get; set; }
        [JsonProperty("speakerEmail")]
        public string SpeakerEmail { get; set; }
        [JsonProperty("presentationMetadata")]
        public string PresentationMetadata { get; set; }
        [JsonProperty("webinarToken")]
        public string WebinarToken { get; set; }
        /// <summary>
        /// Newtonsoft fills this IEnumerable with a List; it stays null when the reply has no
        /// "speakers" key.
        /// </summary>
        [JsonProperty("speakers")]
        public IEnumerable<Speaker>? Speakers { get; set; }
    }

    public class clientAppParameters
    {
        /// <summary>
        /// Each flag here is a plain bool, so an absent key reads as false.
        /// </summary>
        [JsonProperty("thumbnailHidden")]
        public bool ThumbnailHidden { get; set; }
        [JsonProperty("requireTouchSignatures")]
        public bool RequireTouchSignatures { get; set; }
        [JsonProperty("isExperienceRating")]
        public bool IsExperienceRating { get; set; }
        [JsonProperty("eventAllowAttendeeShare")]
        public bool EventAllowAttendeeShare { get; set; }
        [JsonProperty("desktopSharingDisabled")]
        public bool DesktopSharingDisabled { get; set; }
    }
    public class Speaker
    {
        /// <summary>
        /// The JSON "name" value lands in Namename.
        /// </summary>
        [JsonProperty ("name")]
        public string Namename { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; } 
    }
}
