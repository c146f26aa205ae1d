/*
 * Remote meeting operations as async request-response calls: schedule a meeting, update or delete
 * one by meeting id, add attendees or remove one, and fetch participant statuses and group
 * permissions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SeltaVo.ConnectedMode;
using SeltaVo.Database;
using DataModelsShared.RemoteMeeting;

namespace SeltaVo.Service
    {
        public interface IRemoteMeetingTranslationService
        {
            Task<ScheduleMeetingResponse> ScheduleMeeting(ScheduleMeetingRequest scheduleMeetingRequest);
            Task<ScheduleMeetingResponse> UpdateMeeting(ScheduleMeetingRequest scheduleMeetingRequest, string meetingId);
            Task<DeleteMeetingResponse> DeleteMeeting(string meetingId);
            Task<AttendeesAddResponse> AddAttendees(AttendeesAddRequest attendeesAddRequest, string meetingId);
            /// <summary>
            /// The attendee to remove is named by urlIdentifyer together with the meeting id, not
            /// by an attendee id.
            /// </summary>
            Task<DeleteAttendeeResponse> DeleteAttendee(string meetingId, string urlIdentifyer);
            Task<List<UserStatus>> GetParticipants();
            Task<EngageGroupPermissions> GetPermissions();
        }
    }
