/*
 * Disposable meeting service with a status, Initialize, join or start, media library display,
 * screen-share closing and meeting end. Its scheduling, attendee and permission calls have the
 * same signatures as those on IMSTeamsRemoteMeetingService.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

using DataModelsShared.RemoteMeeting;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Models.Services;

public interface IEngageService : IDisposable
{
    MeetingProgressStatus Status { get; }
    string GetMeetingDescription();
    void Initialize();
    Task Join();
    Task Start();
    Task ShowMediaLibraryAsync();
    /// <summary>
    /// openMediaLibrary defaults to true.
    /// </summary>
    void CloseScreenSharing(bool openMediaLibrary = true);
    void EndMeeting();

    /// <summary>
    /// Returns the window identifier as a native-sized integer.
    /// </summary>
    nint GetSharedWindowId();

    Task<ScheduleMeetingResponse> ScheduleMeeting(ScheduleMeetingRequest scheduleMeetingRequest);

    Task<ScheduleMeetingResponse> UpdateMeeting(ScheduleMeetingRequest scheduleMeetingRequest, string meetingId);

    Task<DeleteMeetingResponse> DeleteMeeting(string meetingId);

    Task<AttendeesAddResponse> AddAttendees(AttendeesAddRequest attendeesAddRequest, string meetingId);

    Task<DeleteAttendeeResponse> DeleteAttendee(string meetingId, string urlIdentifyer);

    Task<EngageGroupPermissions> GetPermissions();
}
