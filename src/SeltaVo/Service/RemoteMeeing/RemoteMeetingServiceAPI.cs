/*
 * Forwards meeting calls to a translation service that is fetched from the service locator on each
 * call, and relays meeting status and user-join notices to listeners. Schedule, update and
 * add-attendee catch any exception and return a response marked "FAILED" that carries the
 * exception message. Delete, delete-attendee, permissions and participants have no catch, so any
 * exception reaches the caller. Meeting status goes out through a Reactive subject that callers
 * observe. User join and leave notices go out through a plain event.
 */
using CommonServiceLocator;
using DataModelsShared.RemoteMeeting;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Service;
using static SeltaVo.Sync.CommFunc;

namespace SeltaVo.Service.RemoteMeeing;

[Obsolete]
/// <summary>
/// This class is obsolete. Use RemoteMeetingService from SynoTor instead.
/// </summary>
public class RemoteMeetingServiceAPI : IRemoteMeetingServiceAPI
{
    #region Member Variables

    /// <summary>
    /// Each tuple holds the status, result, error and fail-code text, in the order that
    /// OnMeetingStatusChangedEvent passes them. A Subject does not replay earlier values, so a
    /// subscriber only sees the statuses pushed after it subscribes.
    /// </summary>
    private readonly Subject<(MeetingStatus, string, string, string)> _meetingStatusSubject = new();

    #endregion Member Variables

    #region Public Methods

    /// <summary>
    /// AsObservable hides the subject, so callers can subscribe to it but cannot push statuses into
    /// it themselves.
    /// </summary>
    public IObservable<(MeetingStatus, string, string, string)> MeetingStatusObservable => _meetingStatusSubject.AsObservable();

    #region Remote Meeting Translation Service Methods
    public async Task<ScheduleMeetingResponse> ScheduleMeetingAsync(ScheduleMeetingRequest scheduleMeetingRequest)
    {
        // The response is created before the try block. If the await throws, the catch fills in
        // this fresh object, and it is what the method returns.
        ScheduleMeetingResponse scheduleMeetingesponse = new();
        try
        {
            var remoteMeetingTranslationService =
                ServiceLocator.Current.GetInstance<IRemoteMeetingTranslationService>();
            //To Check whether Object is Contact or Account, if object is Account, No need to Pass object id
            if (scheduleMeetingRequest.ObjectId.Length > 18)
            {
                // Clearing the id means the request is sent without an ObjectId. An 18-character
                // id is kept, and a 19-character one is cleared. If ObjectId is null, reading
                // Length throws, and the catch below turns that into a "FAILED" response.
                scheduleMeetingRequest.ObjectId = null;
            }
            scheduleMeetingesponse = await remoteMeetingTranslationService.ScheduleMeeting(scheduleMeetingRequest);
        }
        catch (Exception e)
        {
            // The exception message is copied into both Message and Data.ErrorMessage, so callers
            // that read either one see why the call failed.
            scheduleMeetingesponse.Status = "FAILED";
            scheduleMeetingesponse.Message = e.Message;
            scheduleMeetingesponse.Data.ErrorMessage = e.Message;
        }
        return scheduleMeetingesponse;
    }
    public async Task<ScheduleMeetingResponse> UpdateMeetingAsync(ScheduleMeetingRequest scheduleMeetingRequest, string meetingId)
    {
        ScheduleMeetingResponse scheduleMeetingesponse = new();
        try
        {
            var remoteMeetingTranslationService =
                ServiceLocator.Current.GetInstance<IRemoteMeetingTranslationService>();
            //To Check whether Object is Contact or Account, if object is Account, No need to Pass object id
            if (scheduleMeetingRequest.ObjectId.Length > 18)
            {
                // The same length rule as in ScheduleMeetingAsync is applied before the update is
                // sent.
                scheduleMeetingRequest.ObjectId = null;
            }
            scheduleMeetingesponse = await remoteMeetingTranslationService.UpdateMeeting(scheduleMeetingRequest, meetingId);
        }
        catch (Exception e)
        {
            scheduleMeetingesponse.Status = "FAILED";
            scheduleMeetingesponse.Message = e.Message;
            scheduleMeetingesponse.Data.ErrorMessage = e.Message;
        }
        return scheduleMeetingesponse;
    }
    /// <summary>
    /// There is no try/catch here. DeleteMeeting in the translation service catches its own
    /// exceptions and returns a "FAILURE" status.
    /// </summary>
    public async Task<DeleteMeetingResponse> DeleteMeetingAsync(string meetingId)
    {
        var remoteMeetingTranslationService = ServiceLocator.Current.GetInstance<IRemoteMeetingTranslationService>();
        return await remoteMeetingTranslationService.DeleteMeeting(meetingId);
    }
    public async Task<AttendeesAddResponse> AddAttendeesAsync(AttendeesAddRequest attendeesAddRequest, string meetingId)
    {
        AttendeesAddResponse attendeeAddResponse = new();
        try
        {
            var remoteMeetingTranslationService = ServiceLocator.Current.GetInstance<IRemoteMeetingTranslationService>();
            attendeeAddResponse = await remoteMeetingTranslationService.AddAttendees(attendeesAddRequest, meetingId);
        }
        catch (Exception e)
        {
            // Only Message is set here. Unlike the schedule and update paths, there is no
            // Data.ErrorMessage to fill.
            attendeeAddResponse.Status = "FAILED";
            attendeeAddResponse.Message = e.Message;
        }
        return attendeeAddResponse;
    }
    public async Task<DeleteAttendeeResponse> DeleteAttendeeAsync(string meetingId, string urlIdentifyer)
    {
        var remoteMeetingTranslationService =
                ServiceLocator.Current.GetInstance<IRemoteMeetingTranslationService>();

        return await remoteMeetingTranslationService.DeleteAttendee(meetingId, urlIdentifyer);
    }
    public async Task<EngageGroupPermissions> GetPermissionsAsync()
    {
        var remoteMeetingTranslationService = ServiceLocator.Current.GetInstance<IRemoteMeetingTranslationService>();
        return await remoteMeetingTranslationService.GetPermissions();
    }
    public async Task<ListMeetingResponse> ListMeetingsAsync()
    {
        // Returns an empty response without calling the translation service.
        return new();
    }
    public async Task<List<UserStatus>> GetParticipants()
    {
        var remoteMeetingTranslationService = ServiceLocator.Current.GetInstance<IRemoteMeetingTranslationService>();
        return await remoteMeetingTranslationService.GetParticipants();
    }
    #endregion Remote Meeting Translation Service Methods
    #region Native Remote Meeting Impl Methods
    /// <summary>
    /// Broadcast meeting status to user who joined meeting
    /// </summary>
    /// <param name="meetingStatus"></param>
    /// <param name="result"></param>
    /// <param name="error"></param>
    public void OnMeetingStatusChangedEvent(MeetingStatus meetingStatus, string result, string error, string failCodeText)
    {
        // OnNext delivers the tuple at once to every current subscriber, on the thread that called
        // this method.
        _meetingStatusSubject.OnNext((meetingStatus, result, error, failCodeText));
    }
    public event UserJoinEvent OnUserNotifyEvent;
    public void OnUserNotify(bool bjoin, string username, string userid, string ishost, string audioType)
    {
        // The null-conditional call means a notice raised with no handlers attached is simply
        // dropped.
        OnUserNotifyEvent?.Invoke(bjoin, username, userid, ishost, audioType);
    }
    #endregion

    #endregion Public Methods
}
