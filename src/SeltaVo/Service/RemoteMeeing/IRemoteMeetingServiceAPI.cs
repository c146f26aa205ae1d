/*
 * Declares the calls a web conferencing client makes to a remote meeting server: schedule, update
 * and delete meetings, add and remove attendees, read permissions, list meetings and fetch
 * participants, all asynchronously. Status changes come out as a stream of tuples and user join or
 * leave notices as an event. Two void methods take the same values as parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataModelsShared;
using DataModelsShared.RemoteMeeting;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Service.RemoteMeeing
{
    /// <summary>
    /// web conferencing client request to remote meeting server
    /// </summary>
    public interface IRemoteMeetingServiceAPI
    {
        /// <summary>
        /// Each item pairs the meeting status with result, error and fail-code text strings.
        /// </summary>
        public IObservable<(MeetingStatus meetingStatus, string result, string error, string failCodeText)> MeetingStatusObservable { get; }

        /// <summary>
        /// user notification event, fire on use jion meeting or user leave meeting
        /// </summary>
        event UserJoinEvent OnUserNotifyEvent;

        Task<ScheduleMeetingResponse> ScheduleMeetingAsync(ScheduleMeetingRequest scheduleMeetingRequest);

        Task<ScheduleMeetingResponse> UpdateMeetingAsync(ScheduleMeetingRequest scheduleMeetingRequest, string MeetingId);

        Task<DeleteMeetingResponse> DeleteMeetingAsync(string MeetingId);

        Task<AttendeesAddResponse> AddAttendeesAsync(AttendeesAddRequest attendeesAddRequest, string MeetingId);

        /// <summary>
        /// The attendee is picked out by urlIdentifyer within the meeting given by MeetingId.
        /// </summary>
        Task<DeleteAttendeeResponse> DeleteAttendeeAsync(string MeetingId, string urlIdentifyer);

        Task<EngageGroupPermissions> GetPermissionsAsync();

        Task<ListMeetingResponse> ListMeetingsAsync();

        void OnMeetingStatusChangedEvent(MeetingStatus meetingStatus, string result, string error, string failCodeText);
        /// <summary>
        /// bjoin tells a join from a leave; ishost arrives as a string, not a bool.
        /// </summary>
        void OnUserNotify(bool bjoin, string username, string userid, string ishost, string audioType);

        Task<List<UserStatus>> GetParticipants();

    }
}
