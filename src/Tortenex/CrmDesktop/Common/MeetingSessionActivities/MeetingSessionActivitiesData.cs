/*
 * Defines the JSON request and response bodies for reporting meeting activity, with each property
 * mapped by Newtonsoft.Json to a camelCase key. Three request shapes carry MeetingActivity lists:
 * a bare list, a session tied to a zoom instance, and a session with no instance. Responses carry
 * a status string, and the instance response also returns the ids assigned to the instance and the
 * session. The JsonProperty strings, not the C# names, set the wire keys, so renaming a property
 * keeps the payload the same but editing an attribute changes it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.Common.MeetingSessionActivities
{
    public class MeetingSessionPostBody
    {
        [JsonProperty("activities")]
        public List<MeetingActivity> Activities { get; set; }
    }

    public class MeetingSessionPostResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }

    /// <summary>
    /// Pairs the instance id with one session; the matching response echoes both zoom ids and adds
    /// meetingInstanceId and sessionId.
    /// </summary>
    public class MeetingInstancePostBody
    {
        [JsonProperty("zoomInstanceId")]
        public string ZoomInstanceId { get; set; }

        [JsonProperty("session")]
        public MeetingInstanceSession Session { get; set; }
    }

    /// <summary>
    /// Matches MeetingActivitySession field for field, apart from zoomUserId.
    /// </summary>
    public class MeetingInstanceSession
    {
        [JsonProperty("zoomUserId")]
        public string ZoomUserId { get; set; }

        [JsonProperty("participantId")]
        public string ParticipantId { get; set; }

        [JsonProperty("participantName")]
        public string ParticipantName { get; set; }

        [JsonProperty("tortenexMeetingId")]
        public string TortenexMeetingId { get; set; }

        [JsonProperty("appType")]
        public string AppType { get; set; }

        [JsonProperty("appVersion")]
        public string AppVersion { get; set; }

        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }

        [JsonProperty("networkType")]
        public string NetworkType { get; set; }

        [JsonProperty("activities")]
        public List<MeetingActivity> Activities { get; set; }
    }

    public class MeetingActivity
    {
        [JsonProperty("activityType")]
        public string ActivityType { get; set; }

        /// <summary>
        /// Non-nullable, so it is always written, as 0 when unset, and a missing key reads back as
        /// 0.
        /// </summary>
        [JsonProperty("activityOffset")]
        public int ActivityOffset { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    public class MeetingInstancePostResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Stays null when the response has no data object.
        /// </summary>
        [JsonProperty("data")]
        public MeetingInstancePostResponceData Data { get; set; }
    }
    public class MeetingInstancePostResponceData
    {
        [JsonProperty("zoomInstanceId")]
        public string ZoomInstanceId { get; set; }

        [JsonProperty("meetingInstanceId")]
        public string MeetingInstanceId { get; set; }

        [JsonProperty("session")]
        public MeetingInstanceResponseSession Session { get; set; }
    }
    public class MeetingInstanceResponseSession
    {
        [JsonProperty("zoomUserId")]
        public string ZoomUserId { get; set; }

        [JsonProperty("sessionId")]
        public string SessionId { get; set; }
    }

    /// <summary>
    /// Unlike MeetingInstancePostBody, this body has no instance id, and its session has no
    /// zoomUserId.
    /// </summary>
    public class MeetingActivitiesPostBody
    {
        [JsonProperty("session")]
        public MeetingActivitySession Session { get; set; }
    }

    public class MeetingActivitySession
    {
        [JsonProperty("participantId")]
        public string ParticipantId { get; set; }

        [JsonProperty("participantName")]
        public string ParticipantName { get; set; }

        [JsonProperty("tortenexMeetingId")]
        public string TortenexMeetingId { get; set; }

        [JsonProperty("appType")]
        public string AppType { get; set; }

        [JsonProperty("appVersion")]
        public string AppVersion { get; set; }

        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }

        [JsonProperty("networkType")]
        public string NetworkType { get; set; }

        [JsonProperty("activities")]
        public List<MeetingActivity> Activities { get; set; }
    }
}
