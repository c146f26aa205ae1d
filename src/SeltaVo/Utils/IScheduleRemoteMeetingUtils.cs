/*
 * Remote-meeting helper that is IDisposable, so its owner must dispose it. The permission checks
 * share one parameter shape: user id, call, describe page, isGroupUniqueChild and userQualified.
 * Scheduling chains by type: CreateRemoteMeetingInCall yields the MRemoteMeeting that
 * CreateScheduleMeetingRequest takes. That request goes to ScheduleMeetingAsync or
 * UpdateMeetingAsync, and the returned ScheduleMeetingResponse feeds
 * ValidateSchedulingMeetingResponse and UpdateAttendeeCalls.
 */
using DataModelsShared.RemoteMeeting;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.Utils
{
    public interface IScheduleRemoteMeetingUtils : IDisposable
    {
        bool IsMeetingActive { get; }
        /// <summary>
        /// The observable pairs with IsMeetingActive, so subscribers react to changes instead of
        /// polling the property, and each subscription returns an IDisposable to release.
        /// </summary>
        IObservable<bool> IsMeetingActiveObservable { get; }

        /// <summary>
        /// isMSTeams is false when omitted. The online counterpart is a separate async method
        /// returning Task&lt;bool&gt;.
        /// </summary>
        bool UserRequirementsSatisfiedLocal(string userId, bool isMSTeams = false);
        Task<bool> UserRequirementsSatisfiedOnlineAsync(string userId);
        bool CanScheduleMeeting(string userId, MCall call, MCall parentCall, DescribePageConfigBase describePage, bool isGroupUniqueChild, bool userQualified);
        bool CanScheduleMSTeamsMeeting(string userId, MCall call, MCall parentCall, DescribePageConfigBase describePage, bool isGroupUniqueChild, bool userQualified);
        bool CanRetrySchedulingMeeting(string userId, MCall call, MRemoteMeeting remoteMeeting, DescribePageConfigBase describePage, bool isGroupUniqueChild, bool userQualified);
        bool CanRescheduleMeeting(string userId, MCall call, MCall parentCall, MRemoteMeeting remoteMeeting, DescribePageConfigBase describePage, bool isGroupUniqueChild, bool userQualified);
        bool CanStartMeeting(string userId, MCall call, MRemoteMeeting remoteMeeting, DescribePageConfigBase describePage, bool isGroupUniqueChild, bool userQualified);
        bool CanStartMSTeamsMeeting(string userId, MCall call, MRemoteMeeting remoteMeeting, DescribePageConfigBase describePage, bool isGroupUniqueChild, bool userQualified);

        /// <summary>
        /// recordTypeId is null when omitted.
        /// </summary>
        MRemoteMeeting CreateRemoteMeetingInCall(MCall call, string userId, string fullUserName, string defaultMeetingName, string recordTypeId = null);
        ScheduleMeetingRequest CreateScheduleMeetingRequest(MCall call, MRemoteMeeting remoteMeeting, List<SObject> attendeeObjects);
        Task<(bool success, string remoteMeetingId, ScheduleMeetingResponse response)> ScheduleMeetingAsync(ScheduleMeetingRequest request);
		Task<(bool success, string remoteMeetingId, ScheduleMeetingResponse response)> UpdateMeetingAsync(ScheduleMeetingRequest request, string remoteMeetingId);
		/// <summary>
		/// The outer task yields success, id and error, and it carries a second Task for attendee
		/// webhooks. That inner task must be awaited separately to see its own success and error.
		/// </summary>
		Task<(bool success, string remoteMeetingId, string error, Task<(bool success, string error)> waitForAttendeeWebhooksTask)> StartMeetingAsync(StartMeetingRequest request, string remoteMeetingId);
        Task<(bool success, string remoteMeetingId, string error, Task<(bool success, string error)> waitForAttendeeWebhooksTask)> JoinMeetingAsync(JoinMeetingRequest request);
        Task<(bool success, string error, AttendeesAddResponse response)> AddAttendeesAsync(AttendeesAddRequest request, string meetingId);
        Task<(bool success, string error)> DeleteAttendeeAsync(string meetingId, string urlIdentifier);
        /// <summary>
        /// The error text comes back through an out parameter beside the bool.
        /// </summary>
        bool ValidateSchedulingMeetingResponse(ScheduleMeetingResponse response, out string error);
        void UpdateAttendeeCalls(IReadOnlyList<ICallEntity> attendees, MRemoteMeeting remoteMeeting, ScheduleMeetingResponse response);
        /// <summary>
        /// Each element pairs an MCall with an attendee SObject, and that SObject half is what
        /// CreateAttendee accepts.
        /// </summary>
        IEnumerable<(MCall call, SObject attendeeObject)> GetRemoteMeetingAttendees(string remoteMeetingId);
        Attendee CreateAttendee(SObject attendeeObject);
        string Obfuscate(string stringToObfuscate);
        string Deobfuscate(string obfuscatedString);
        bool InternetAvailable();
        void LogAction(string actionName, string description, string callId);
        Task<string> ScheduleMSTeamsMeeting(string providerUrl, string description, string startDate, int duration);
    }
}
