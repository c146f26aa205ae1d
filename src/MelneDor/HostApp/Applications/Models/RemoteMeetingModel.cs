/*
 * Models a remote meeting record reply: the same status envelope as the join details, around a
 * MeetingData part with the meeting's ids, schedule strings, host and SDK values, its attendees
 * and its permissions. Attendee and Permission are nested in MeetingData, so they are separate
 * types from the same-named ones in DataModelsShared.RemoteMeeting and EngageGroupPermissions;
 * outside MeetingData they are reached as RemoteMeetingModel.MeetingData.Attendee and
 * RemoteMeetingModel.MeetingData.Permission.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace MelneDor.HostApp.Applications.Models
{
    public class RemoteMeetingModel
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }
        /// <summary>
        /// An int, so a JSON number reads directly and a missing key leaves 0.
        /// </summary>
        [JsonProperty("statusCodeInt")]
        public int StatusCodeInt { get; set; }
        [JsonProperty("data")]
        public MeetingData Data { get; set; }

        public class MeetingData
        {
            [JsonProperty("created")]
            public string Created { get; set; }
            [JsonProperty("lastModified")]
            public string LastModified { get; set; }
            [JsonProperty("id")]
            public int Id { get; set; }
            [JsonProperty("meetingUuid")]
            public string MeetingUuid { get; set; }
            [JsonProperty("meetingInstanceId")]
            public string MeetingInstanceId { get; set; }
            [JsonProperty("sessionId")]
            public string SessionId { get; set; }
            /// <summary>
            /// Held as a string, unlike the bool Active of the attendee models.
            /// </summary>
            [JsonProperty("active")]
            public string Active { get; set; }
            [JsonProperty("description")]
            public string Description { get; set; }
            /// <summary>
            /// A ulong holds whole numbers from 0 to 18446744073709551615; a missing key leaves 0.
            /// </summary>
            [JsonProperty("zoomMeetingId")]
            public ulong ZoomMeetingId { get; set; }
            [JsonProperty("participantId")]
            public string ParticipantId { get; set; }
            [JsonProperty("zoomMeetingUuid")]
            public string ZoomMeetingUuid { get; set; }
            [JsonProperty("salesforceId")]
            public string SalesforceId { get; set; }
            [JsonProperty("salesforceCallMobileId")]
            public string SalesforceCallMobileId { get; set; }
            [JsonProperty("salesforceCallId")]
            public string SalesforceCallId { get; set; }
            /// <summary>
            /// The attribute gives no name, so the JSON key is the property name itself,
            /// "SalesforceMobileId".
            /// </summary>
            [JsonProperty]
            public string SalesforceMobileId { get; set; }
            [JsonProperty("meetingType")]
            public string MeetingType { get; set; }
            [JsonProperty("timezone")]
            public string TimeZone { get; set; }
            /// <summary>
            /// Start and End are typed string, unlike the DateTime Start and End of the join
            /// details data, so a value that is not a date still reads.
            /// </summary>
            [JsonProperty("start")]
            public string Start { get; set; }
            [JsonProperty("end")]
            public string End { get; set; }
            [JsonProperty("lastModifiedByZoom")]
            public string LastModifiedByZoom { get; set; }
            [JsonProperty("zoomHostId")]
            public string ZoomHostId { get; set; }
            [JsonProperty("zoomToken")]
            public string ZoomToken { get; set; }
            [JsonProperty("zoomZakToken")]
            public string ZoomZakToken { get; set; }
            [JsonProperty("zoomSdkKey")]
            public string ZoomSdkKey { get; set; }
            [JsonProperty("zoomSdkSecret")]
            public string ZoomSdkSecret { get; set; }
            [JsonProperty("zoomSdkJwt")]
            public string ZoomSdkJwt { get; set; }
            /// <summary>
            /// No list is created up front, so this is null when the reply has no "attendees" key.
            /// </summary>
            [JsonProperty("attendees")]
            public List<Attendee> Attendees { get; set; }
            /// <summary>
            /// HostFullName and SalesforceUserId carry no attribute and are matched to keys of the
            /// same name by Newtonsoft's default, case-insensitive lookup.
            /// </summary>
            public string HostFullName { get; set; }
            public string SalesforceUserId { get; set; }
            /// <summary>
            /// Read from the key "zoomPermissions".
            /// </summary>
            [JsonProperty("zoomPermissions")]
            public List<Permission> Permissions { get; set; }
            /// <summary>
            /// An attendee as stored with the meeting record, with an integer id and an account id
            /// but no name or active flag.
            /// </summary>
            public class Attendee
            {
                [JsonProperty("created")]
                public string Created { get; set; }
                [JsonProperty("lastModified")]
                public string LastModified { get; set; }
                [JsonProperty("id")]
                public int Id { get; set; }
                [JsonProperty("salesforceAccountId")]
                public string SalesforceAccountId { get; set; }
                [JsonProperty("type")]
                public string Type { get; set; }
                [JsonProperty("urlIdentifier")]
                public string UrlIdentifier { get; set; }
                [JsonProperty("joinUrl")]
                public string JoinUrl { get; set; }
            }
            /// <summary>
            /// Same shape as EngageGroupPermissions.Permission, with "modified" feeding
            /// LastModified.
            /// </summary>
            public class Permission
            {
                [JsonProperty("id")]
                public int Id { get; set; }
                [JsonProperty("modified")]
                public string LastModified { get; set; }
                [JsonProperty("link")]
                public string Link { get; set; }
                [JsonProperty("created")]
                public string Created { get; set; }
                [JsonProperty("name")]
                public string Name { get; set; }
                [JsonProperty("value")]
                public string Value { get; set; }
            }
        }
    }
}
