/*
 * Answers every remote meeting and remote signature call through an optional delegate property
 * that the caller assigns, so no network is used. When the matching delegate is set, its result is
 * returned; when it is not set, the call returns null or the default value, except
 * GetParticipants, which returns an empty list. The Microsoft Teams, field query and current-call
 * members ignore their arguments and return fixed values. None of the async methods awaits
 * anything, so each one runs synchronously and returns a task that has already completed.
 */
using DataModelsShared.RemoteMeeting;
using DataModelsShared.RemoteSignature;

namespace SeltaVo.Service;
public class AutomationRemoteMeetingTranslationService : IRemoteMeetingTranslationService
{
    public async Task<ScheduleMeetingResponse?> ScheduleMeeting(ScheduleMeetingRequest scheduleMeetingRequest)
    {
        // An unset delegate gives a null response rather than an error, so callers must handle a
        // null result.
        if (NavServScheduleMeeting != null)
        {
            return NavServScheduleMeeting(scheduleMeetingRequest);
        }
        return null;
    }
    /// <summary>
    /// Assigning this delegate decides what ScheduleMeeting returns. Every later call uses the
    /// current value, so it can be swapped between calls.
    /// </summary>
    public Func<ScheduleMeetingRequest, ScheduleMeetingResponse>? NavServScheduleMeeting { get; set; }

    public async Task<ScheduleMeetingResponse?> UpdateMeeting(ScheduleMeetingRequest scheduleMeetingRequest, string meetingId)
    {
        if (NavServUpdateMeeting != null)
        {
            return NavServUpdateMeeting(scheduleMeetingRequest, meetingId);
        }
        return null;
    }
    public Func<ScheduleMeetingRequest, string, ScheduleMeetingResponse>? NavServUpdateMeeting { get; set; }

    public async Task<DeleteMeetingResponse?> DeleteMeeting(string meetingId)
    {
        if (NavServDeleteMeeting != null)
        {
            return NavServDeleteMeeting(meetingId);
        }
        return null;
    }
    public Func<string, DeleteMeetingResponse>? NavServDeleteMeeting { get; set; }

    public async Task<AttendeesAddResponse?> AddAttendees(AttendeesAddRequest attendeesAddRequest, string meetingId)
    {
        if (NavServAddAttendees != null)
        {
            return NavServAddAttendees(attendeesAddRequest, meetingId);
        }
        return null;
    }
    public Func<AttendeesAddRequest, string, AttendeesAddResponse>? NavServAddAttendees { get; set; }

    public async Task<DeleteAttendeeResponse?> DeleteAttendee(string meetingId, string urlIdentifyer)
    {
        if (NavServDeleteAttendee != null)
        {
            return NavServDeleteAttendee(meetingId, urlIdentifyer);
        }
        return null;
    }
    public Func<string, string, DeleteAttendeeResponse>? NavServDeleteAttendee { get; set; }

    public async Task<EngageGroupPermissions?> GetPermissions()
    {
        if (NavServEngageGroupPermissions != null)
        {
            return NavServEngageGroupPermissions();
        }
        return null;
    }
    public Func<EngageGroupPermissions>? NavServEngageGroupPermissions { get; set; }

    /// <summary>
    /// Unlike the other getters, this one never returns null when nothing is configured: an unset
    /// delegate gives a new empty list.
    /// </summary>
    public async Task<List<UserStatus>?> GetParticipants()
    {
        if (NavServGetParticipants != null)
        {
            return NavServGetParticipants();
        }
        return [];
    }
    public Func<List<UserStatus>>? NavServGetParticipants { get; set; }

    /// <summary>
    /// Both signature request methods share the two-argument helper, so a null delegate gives a
    /// null result.
    /// </summary>
    public async Task<RequestSignatureResult?> RequestSignature(string json, string imgPath)
    {
        return runNavFunc(json, imgPath, NavServRequestSignature);
    }
    public Func<string, string, RequestSignatureResult>? NavServRequestSignature { get; set; }

    public async Task<RequestSignatureResult?> RequestAsyncSignature(string json, string imgPath)
    {
        return runNavFunc(json, imgPath, NavServRequestAsyncSignature);
    }
    public Func<string, string, RequestSignatureResult>? NavServRequestAsyncSignature { get; set; }

    public async Task<CheckForSignatureCaptureResult?> CheckForAsyncSignatureCapture(string signId)
    {
        return runNavFunc(signId, NavServCheckForAsyncSignatureCapture);
    }
    public Func<string, CheckForSignatureCaptureResult>? NavServCheckForAsyncSignatureCapture { get; set; }

    public async Task<CheckForSignatureCaptureResult?> CheckForSignatureCapture(string signId)
    {
        return runNavFunc(signId, NavServCheckForSignatureCapture);
    }
    public Func<string, CheckForSignatureCaptureResult>? NavServCheckForSignatureCapture { get; set; }

    public async Task<GetRemoteSignatureAttendeesResult?> GetRemoteSignatureAttendees(string tortenexRemoteMeetingId)
    {
        return runNavFunc(tortenexRemoteMeetingId, NavServGetRemoteSignatureAttendees);
    }
    public Func<string, GetRemoteSignatureAttendeesResult>? NavServGetRemoteSignatureAttendees { get; set; }

    public async Task<CancelSignatureCaptureResult?> CancelSignatureCapture(string tortenexRemoteMeetingId)
    {
        return runNavFunc(tortenexRemoteMeetingId, NavServCancelSignatureCapture);
    }
    public Func<string, CancelSignatureCaptureResult>? NavServCancelSignatureCapture { get; set; }

    public async Task<CreateAsyncSignatureRequestChannelResult?> CreateAsyncSignatureRequestChannel(string jsonPayload)
    {
        return runNavFunc(jsonPayload, NavServCreateAsyncSignatureRequestChannel);
    }
    public Func<string, CreateAsyncSignatureRequestChannelResult>? NavServCreateAsyncSignatureRequestChannel { get; set; }

    public async Task<CheckAsyncChannelStatusResult?> CheckAsyncChannelStatus(string channelId)
    {
        return runNavFunc(channelId, NavServCheckAsyncChannelStatus);
    }
    public Func<string, CheckAsyncChannelStatusResult>? NavServCheckAsyncChannelStatus { get; set; }

    public async Task<UpdateSignatureResult?> UpdateSignatureRequest(string id, string status)
    {
        return runNavFunc(id, status, NavServUpdateSignatureRequest);
    }
    public Func<string, string, UpdateSignatureResult>? NavServUpdateSignatureRequest { get; set; }

    /// <summary>
    /// Shared by the single-string members: a null delegate gives default(T), which is null for the
    /// reference result types used here. Otherwise the string is passed straight to the delegate.
    /// </summary>
    private T? runNavFunc<T>(string val, Func<string, T>? func)
    {
        if (func == null)
        {
            return default;
        }
        // Because the calling methods are async, an exception thrown by the delegate is stored in
        // the returned task and raised when the task is awaited.
        return func(val);
    }
    /// <summary>
    /// Works like the single-argument helper but passes two strings in order, for example (json,
    /// imgPath) or (id, status).
    /// </summary>
    private T? runNavFunc<T>(string val, string val2, Func<string, string, T>? func)
    {
        if (func == null)
        {
            return default;
        }
        return func(val, val2);
    }
    /// <summary>
    /// Every field query returns an empty string, whatever object, field or id is given.
    /// </summary>
    public async Task<string> QueryFieldAsync(string objectName, string fieldName, string objectId)
    {
        return await Task.FromResult(string.Empty);
    }

    /// <summary>
    /// Returns a response with default values and does not read the provider, time or duration.
    /// </summary>
    public async Task<MSTeamsChangeResponse> CreateMSTeamsMeeting(string remoteProvider, string providerUrl, string description, string scheduledStart, int durationMinutes)
    {
        return await Task.FromResult(new MSTeamsChangeResponse());
    }

    public async Task<MSTeamsChangeResponse> UpdateMSTeamsMeeting(string meetingUuid, string meetingName, string scheduledStart, int duration)
    {
        return await Task.FromResult(new MSTeamsChangeResponse());
    }

    /// <summary>
    /// Always reports that sharing succeeded, without using the window handle or coordinates.
    /// </summary>
    public async Task<bool> ShareMSTeamsLink(string userId, string callId, string link, int parentHwnd, int x, int y)
    {
        return await Task.FromResult(true);
    }

    /// <summary>
    /// Not marked async, and it treats every call id as the current call.
    /// </summary>
    public Task<bool> IsCurrentCall(string callId)
    {
        return Task.FromResult(true);
    }
}
