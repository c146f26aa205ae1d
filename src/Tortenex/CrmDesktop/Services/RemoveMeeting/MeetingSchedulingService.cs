/*
 * Exposes the remote-meeting operations of IEngageService as string-in, string-out calls. Request
 * JSON is deserialized with Json.NET, the engage service is resolved from the service locator on
 * every call, and its reply is serialized back to JSON. Each async method returns an empty string
 * when the service replies with null and the exception message when anything throws. A caller must
 * therefore tell JSON, empty and error text apart by content. GetParticipants instead reads the
 * participant list straight from the Zoom SDK wrapper.
 */
using CommonServiceLocator;
using DataModelsShared.RemoteMeeting;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Wrappers.ZoomSdk;

namespace Tortenex.CrmDesktop.Services.RemoveMeeting;

public class MeetingSchedulingService : IMeetingSchedulingService
{
    #region Implementation of IMeetingSchedulingService

    public async Task<string> ScheduleMeeting(string scheduleMeetingRequestJson)
    {
        try
        {
            // Malformed JSON throws here and is reported through the catch as the exception
            // message, not propagated.
            var request = JsonConvert.DeserializeObject<ScheduleMeetingRequest>(scheduleMeetingRequestJson);
            var response = await ServiceLocator.Current.GetInstance<IEngageService>().ScheduleMeeting(request);
            if (response != null)
            {
                // Schedule and update replies leave out null members and write dates as ISO 8601
                // in local time. The other operations use Json.NET defaults.
                var settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                settings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                settings.DateTimeZoneHandling = DateTimeZoneHandling.Local;
                return JsonConvert.SerializeObject(response, settings);
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            // Only the message is kept, so the caller loses the exception type and stack trace.
            return ex.Message;
        }
    }

    /// <summary>
    /// Same flow as ScheduleMeeting, with meetingId passed through to identify the meeting to
    /// change.
    /// </summary>
    public async Task<string> UpdateMeeting(string scheduleMeetingRequestJson, string meetingId)
    {
        try
        {
            var request = JsonConvert.DeserializeObject<ScheduleMeetingRequest>(scheduleMeetingRequestJson);
            var response = await ServiceLocator.Current.GetInstance<IEngageService>().UpdateMeeting(request, meetingId);
            if (response != null)
            {
                var settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                settings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                settings.DateTimeZoneHandling = DateTimeZoneHandling.Local;
                return JsonConvert.SerializeObject(response, settings);
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    public async Task<string> DeleteMeeting(string meetingId)
    {
        try
        {
            var response = await ServiceLocator.Current.GetInstance<IEngageService>().DeleteMeeting(meetingId);
            if (response != null)
            {
                // Default serializer settings, so nulls are written and dates keep Json.NET's
                // default format.
                return JsonConvert.SerializeObject(response);
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    public async Task<string> AddAttendees(string addAttendeeJson, string meetingId)
    {
        try
        {
            var request = JsonConvert.DeserializeObject<AttendeesAddRequest>(addAttendeeJson);
            var response = await ServiceLocator.Current.GetInstance<IEngageService>().AddAttendees(request, meetingId);
            if (response != null)
            {
                return JsonConvert.SerializeObject(response);
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    public async Task<string> DeleteAttendee(string meetingId, string urlIdentifyer)
    {
        try
        {
            var response = await ServiceLocator.Current.GetInstance<IEngageService>().DeleteAttendee(meetingId, urlIdentifyer);
            if (response != null)
            {
                return JsonConvert.SerializeObject(response);
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    public async Task<string> GetPermissions()
    {
        try
        {
            var response = await ServiceLocator.Current.GetInstance<IEngageService>().GetPermissions();
            if (response != null)
            {
                return JsonConvert.SerializeObject(response);
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    public List<UserStatus> GetParticipants()
    {
        var participants = ServiceLocator.Current.GetInstance<IZoomSdkWrapper>().GetParticipantsInfo();
        // An explicit cast: it throws InvalidCastException if the wrapper returns anything other
        // than a List<UserStatus>, and a null result passes through as null. Unlike the other
        // members, nothing here is caught.
        return (List<UserStatus>)participants;
    }
    #endregion
}
