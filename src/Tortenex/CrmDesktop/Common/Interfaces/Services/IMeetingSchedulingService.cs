/*
 * String-based counterpart to the scheduling calls on IEngageService: requests go in as strings
 * named as JSON and results come back as strings. GetParticipants returns a list of UserStatus.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

using System.Collections.Generic;
using System.Threading.Tasks;
using DataModelsShared.RemoteMeeting;

public interface IMeetingSchedulingService
{
    Task<string> ScheduleMeeting(string scheduleMeetingRequestJson);

    Task<string> UpdateMeeting(string scheduleMeetingRequestJson, string meetingId);

    Task<string> DeleteMeeting(string meetingId);

    Task<string> AddAttendees(string addAttendeeJson, string meetingId);

    Task<string> DeleteAttendee(string meetingId, string urlIdentifyer);

    List<UserStatus> GetParticipants();

    Task<string> GetPermissions();
}
