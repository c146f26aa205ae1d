/*
 * REST calls for remote meetings. It reads meetings and join details, updates status, and posts
 * meeting, instance and session activities. It also schedules meetings, changes attendees, reads
 * permissions and metadata, and creates or updates Teams meetings.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

using System.Threading.Tasks;
using DataModelsShared.RemoteMeeting;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.MeetingSessionActivities;
using MelneDor.Common.Applications.MeetingSettings;
using MelneDor.HostApp.Applications.Models;

public interface IMSTeamsRemoteMeetingService : IService
{
    public string MeetingUUID { get; set; }

    /// <summary>
    /// Both this and GetJoinDetails take an explicit RestApiVersion, unlike Get, which takes only
    /// the meeting ID.
    /// </summary>
    Task<ResponseWithHeaders> GetWithHeaders(string meetingId, RestApiVersion restApiVersion);

    Task<RemoteMeetingModel> Get(string meetingId);

    Task<JoinDetailsModel> GetJoinDetails(string meetingId, RestApiVersion restApiVersion);

    /// <summary>
    /// Status update is driven by an IGetTortenexMeetingType rather than by a status value.
    /// </summary>
    Task<bool> UpdateRemoteMeetingStatus(string meetingId,
        IGetTortenexMeetingType getMeetingType);

    string GetUsersFullname();

    Task<EngageMetadata> GetEngageMetadata();

    Task<MeetingActivitiesPostResponse> PostMeetingActivity(string meetingId, MeetingActivitiesPostBody meetingActivitiesPostBody);

    Task<MeetingInstancePostResponse> CreateMeetingInstance(string meetingId, MeetingInstancePostBody meetingInstancePostBody);

    /// <summary>
    /// Takes meetingId, meetingInstanceId and sessionId, in that order, before the body; all three
    /// are strings, so their order matters.
    /// </summary>
    Task<MeetingSessionPostResponse> PostSessionActivity(string meetingId, string meetingInstanceId, string sessionId, MeetingSessionPostBody sessionPostBody);

    /// <summary>
    /// These scheduling, attendee and permission methods match IEngageService's signatures one for
    /// one.
    /// </summary>
    Task<ScheduleMeetingResponse> ScheduleMeeting(ScheduleMeetingRequest scheduleMeetingRequest);

    Task<ScheduleMeetingResponse> UpdateMeeting(ScheduleMeetingRequest scheduleMeetingRequest, string meetingId);

    Task<DeleteMeetingResponse> DeleteMeeting(string meetingId);

    Task<AttendeesAddResponse> AddAttendees(AttendeesAddRequest attendeesAddRequest, string meetingId);

    Task<DeleteAttendeeResponse> DeleteAttendee(string meetingId, string urlIdentifyer);

    Task<EngageGroupPermissions> GetPermissions();

    Task<MSTeamsChangeResponse> CreateMSTeamsMeeting(MSTeamsCreateRequest msTeamsCreateRequest);

    /// <summary>
    /// Creation takes only a request, while an update is keyed by an external UUID rather than a
    /// meeting ID.
    /// </summary>
    Task<MSTeamsChangeResponse> UpdateMSTeamsMeeting(string externalUuid, MSTeamsUpdateRequest msTeamsUpdateRequest);
}
