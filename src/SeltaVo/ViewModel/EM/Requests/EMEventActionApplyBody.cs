/*
 * Defines the JSON body posted when an event action is applied. Newtonsoft attributes fix the
 * camel-case wire names. The approver, participant-group and time fields are nullable strings, and
 * SkipWorkflow defaults to false.
 */
using Newtonsoft.Json;

namespace SeltaVo.ViewModel.EM.Requests;

public class EMEventActionApplyBody
{
    [JsonProperty("comment")]
    public string? Comment { get; init; }

    [JsonProperty("nextApproverUserId")]
    public string? NextApproverUserId { get; init; }

    [JsonProperty("nextApproverGroupId")]
    public string? NextApproverGroupId { get; init; }

    [JsonProperty("nextApproverGroupName")]
    public string? NextApproverGroupName { get; init; }

    [JsonProperty("participantGroupName")]
    public string? ParticipantGroupName { get; init; }

    [JsonProperty("eventStartTime")]
    public string? EventStartTime { get; init; }

    [JsonProperty("eventEndTime")]
    public string? EventEndTime { get; init; }

    [JsonProperty("skipWorkflow")]
    public bool SkipWorkflow { get; init; }

    /// <summary>
    /// The required modifier makes the compiler reject any object initializer that leaves this
    /// block out, so every body carries verification data.
    /// </summary>
    [JsonProperty("verification")]
    public required VerificationData Verification { get; init; }

    /// <summary>
    /// The first three strings start as empty rather than null, so they serialize as empty strings
    /// when the caller does not set them.
    /// </summary>
    public class VerificationData
    {
        [JsonProperty("eventStatus")]
        public string EventStatus { get; init; } = string.Empty;

        [JsonProperty("country")]
        public string Country { get; init; } = string.Empty;

        [JsonProperty("eventConfiguration")]
        public string EventConfiguration { get; init; } = string.Empty;

        [JsonProperty("eventTeamMemberRole")]
        public string? EventTeamMemberRole { get; init; }

        [JsonProperty("eventTimezone")]
        public string? EventTimezone { get; init; }
    }
}
