/*
 * Turns typed meeting requests into JSON strings for the scheduling service, and turns its JSON
 * string replies back into typed responses. Every method except GetParticipants catches exceptions
 * and returns a failure object instead of throwing. Schedule, update and add-attendee mark that
 * object "FAILED" and include a message. Delete, delete-attendee and permissions mark it "FAILURE"
 * and leave the message out. An empty reply from the scheduling service counts as a failure.
 * Schedule, update and add-attendee check for this with IsNullOrWhiteSpace, and the other three
 * use IsNullOrEmpty.
 */
using CommonServiceLocator;
using DataModelsShared.RemoteMeeting;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace SeltaVo.Service;

public class RemoteMeetingTranslationService : IRemoteMeetingTranslationService
{
    private readonly IHpcrService _hpcrService;
    private readonly IMeetingSchedulingService _meetingSchedulingService;
    /// <summary>
    /// These fields are resolved from the service locator by their initializers. Initializers run
    /// before the constructor body, so the locator must already be set up before this class is
    /// constructed.
    /// </summary>
    private readonly INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
    private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();
    private readonly IViewModelBuilder _viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();

    public RemoteMeetingTranslationService(IHpcrService hpcrService, IMeetingSchedulingService meetingSchedulingService)
    {
        _hpcrService = hpcrService;
        _meetingSchedulingService = meetingSchedulingService;
    }
    #region  IRemoteMeetingTranslationService
    public async Task<ScheduleMeetingResponse> ScheduleMeeting(ScheduleMeetingRequest scheduleMeetingRequest)
    {
        try
        {
            // Ignoring nulls leaves null properties out of the JSON completely. For example, an
            // ObjectId cleared by the caller is omitted rather than sent as null. DateTime values
            // are written as ISO strings after being converted to UTC.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            };

            var jsonString = JsonConvert.SerializeObject(scheduleMeetingRequest, settings);
            var remoteMeetingResponse = await _meetingSchedulingService.ScheduleMeeting(jsonString);
            if (!string.IsNullOrWhiteSpace(remoteMeetingResponse))
            {
                // A non-blank reply is deserialized straight into the response. Whatever status
                // and message the service sent are passed through unchanged.
                return JsonConvert.DeserializeObject<ScheduleMeetingResponse>(remoteMeetingResponse);
            }
            // A blank reply gets a fixed failure message, so the caller can tell it apart from an
            // exception, which instead carries the exception's own text.
            return new ScheduleMeetingResponse
            {
                Message = "Schedule Meeting Failed",
                Status = "FAILED"
            };
        }
        catch (Exception e)
        {
            var msg = e.Message;
            return new ScheduleMeetingResponse
            {
                Message = msg,
                Status = "FAILED"
            };
        }
    }
    public async Task<ScheduleMeetingResponse> UpdateMeeting(ScheduleMeetingRequest scheduleMeetingRequest,
        string meetingId)
    {
        try
        {
            // These are the same serializer settings as ScheduleMeeting, so update requests follow
            // the same rules for nulls and UTC dates.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            };

            var jsonString = JsonConvert.SerializeObject(scheduleMeetingRequest, settings);
            // The meeting id is passed to the scheduling service separately and is not part of the
            // serialized request.
            var remoteMeetingResponse = await _meetingSchedulingService.UpdateMeeting(jsonString, meetingId);
            if (!string.IsNullOrWhiteSpace(remoteMeetingResponse))
            {
                return JsonConvert.DeserializeObject<ScheduleMeetingResponse>(remoteMeetingResponse);
            }
            return new ScheduleMeetingResponse
            {
                Message = "Update Meeting Failed",
                Status = "FAILED"
            };
        }
        catch (Exception e)
        {
            var msg = e.Message;
            return new ScheduleMeetingResponse
            {
                Message = msg,
                Status = "FAILED"
            };
        }
    }
    public async Task<DeleteMeetingResponse> DeleteMeeting(string meetingId)
    {
        try
        {
            var remoteMeetingResponse = await _meetingSchedulingService.DeleteMeeting(meetingId);
            // A null or empty reply and an exception both give a bare "FAILURE" status, so callers
            // cannot tell these two cases apart.
            if (!string.IsNullOrEmpty(remoteMeetingResponse))
            {
                return JsonConvert.DeserializeObject<DeleteMeetingResponse>(remoteMeetingResponse);
            }

            return new DeleteMeetingResponse
            {
                Status = "FAILURE"
            };
        }
        catch (Exception e)
        {
            return new DeleteMeetingResponse
            {
                Status = "FAILURE"
            };
        }
    }
    public async Task<AttendeesAddResponse> AddAttendees(AttendeesAddRequest attendeesAddRequest, string meetingId)
    {

        try
        {
            // This uses default serializer settings. Null properties are written as null, and
            // DateTime values keep their original kind instead of being converted to UTC.
            var jsonString = JsonConvert.SerializeObject(attendeesAddRequest);
            var remoteMeetingResponse = await _meetingSchedulingService.AddAttendees(jsonString, meetingId);
            if (!string.IsNullOrWhiteSpace(remoteMeetingResponse))
            {
                return JsonConvert.DeserializeObject<AttendeesAddResponse>(remoteMeetingResponse);
            }
            return new AttendeesAddResponse
            {
                Message = "Add Attendees Failed",
                Status = "FAILED"
            };
        }
        catch (Exception e)
        {
            var msg = e.Message;
            return new AttendeesAddResponse
            {
                Message = msg,
                Status = "FAILED"
            };
        }
    }
    public async Task<DeleteAttendeeResponse> DeleteAttendee(string meetingId, string urlIdentifyer)
    {
        try
        {
            // The attendee is identified by urlIdentifyer within the meeting given by meetingId.
            var remoteMeetingResponse = await _meetingSchedulingService.DeleteAttendee(meetingId, urlIdentifyer);
            if (!string.IsNullOrEmpty(remoteMeetingResponse))
            {
                return JsonConvert.DeserializeObject<DeleteAttendeeResponse>(remoteMeetingResponse);
            }
            return new DeleteAttendeeResponse
            {
                Status = "FAILURE"
            };
        }
        catch (Exception e)
        {
            return new DeleteAttendeeResponse
            {
                Status = "FAILURE"
            };
        }
    }
    public async Task<EngageGroupPermissions> GetPermissions()
    {
        try
        {
            var remoteMeetingResponse = await _meetingSchedulingService.GetPermissions();
            // A permissions object with only Status set to "FAILURE" is what callers get whenever
            // the permissions cannot be read.
            if (!string.IsNullOrEmpty(remoteMeetingResponse))
            {
                return JsonConvert.DeserializeObject<EngageGroupPermissions>(remoteMeetingResponse);
            }
            return new EngageGroupPermissions
            {
                Status = "FAILURE"
            };
        }
        catch (Exception e)
        {
            return new EngageGroupPermissions
            {
                Status = "FAILURE"
            };
        }
    }
    public async Task<List<UserStatus>> GetParticipants()
    {
        // The participant list comes back synchronously and is wrapped in a completed task. Any
        // exception it throws is stored in the returned task, not caught here.
        return _meetingSchedulingService.GetParticipants();
    }
    #endregion IRemoteMeetingTranslationService
}
