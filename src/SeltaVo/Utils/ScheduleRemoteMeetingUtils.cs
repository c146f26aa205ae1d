/*
 * Decides whether the current user, call and page layout allow scheduling, rescheduling, retrying
 * or starting a remote meeting, builds schedule requests and attendee data from local records, and
 * drives the remote meeting service for those actions. Schedule, update and attendee API calls run
 * one after another through a TaskCompletionSource guarded by a semaphore: each call first awaits
 * WaitForExistingApiTaskAsync, which installs a fresh source, and must then report its outcome
 * through SetExistingApiTaskComplete so the next queued call can go on. Meeting status events from
 * the service are pushed into a BehaviorSubject; start and join clear it, run the app's main flow
 * and wait for an in-meeting or failed status, then hand back a task that finishes when the
 * meeting ends. A second BehaviorSubject tracks whether a meeting is active.
 */
using CommunityToolkit.Mvvm.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using CommonServiceLocator;
using Microsoft.UI;
using Metadata.SeltaVo.Metadata;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Service.RemoteMeeing;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel.Call;
using DataModelsShared.RemoteMeeting;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Services.Interfaces;
using Newtonsoft.Json;

namespace SeltaVo.Utils
{
    public class ScheduleRemoteMeetingUtils : IScheduleRemoteMeetingUtils, IDisposable
    {

        /// <summary>
        /// Field lists checked by UserRequirementsSatisfiedLocal; each is built on first use and
        /// then reused by later checks.
        /// </summary>
        IReadOnlyList<(string ObjectName, string FieldName)>? _editFieldsForEngageValidation = null;
        IReadOnlyList<(string ObjectName, string FieldName)>? _readFieldsForEngageValidation = null;
        IReadOnlyList<(string ObjectName, string FieldName)>? _editFieldsForMSTeamsValidation = null;
        IReadOnlyList<(string ObjectName, string FieldName)>? _readFieldsForMSTeamsValidation = null;
        private readonly IRemoteMeetingServiceAPI _remoteMeetingService;
        private readonly IMetadataProvider _metadataProvider;
        private readonly IInternetConnectionCheckService _internetConnectionCheckService;
        /// <summary>
        /// Count of one, so only one caller at a time reads and replaces _existingApiTcs in
        /// WaitForExistingApiTaskAsync.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreWaitForExistingTask = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Latest meeting status reported by the service. Null means the status was cleared before
        /// a new start or join, and waiters filter null out.
        /// </summary>
        private readonly BehaviorSubject<MeetingStatusInfo?> _meetingStatusSubject;
        private readonly IDisposable _meetingStatusSubscription;
        /// <summary>
        /// Completion source of the most recent queued API call; null until the first call to
        /// WaitForExistingApiTaskAsync.
        /// </summary>
        private TaskCompletionSource<bool> _existingApiTcs = null;
        /// <summary>
        /// Starts false, goes true when a start or join begins, and goes back to false on any
        /// failure path or when the meeting ends.
        /// </summary>
        private readonly BehaviorSubject<bool> _isMeetingActiveSubject;

        public ScheduleRemoteMeetingUtils(IRemoteMeetingServiceAPI remoteMeetingService,
            IMetadataProvider metadataProvider,
            IInternetConnectionCheckService internetConnectionCheckService)
        {
            _remoteMeetingService = remoteMeetingService;
            _metadataProvider = metadataProvider;
            _internetConnectionCheckService = internetConnectionCheckService;
            _meetingStatusSubject = new BehaviorSubject<MeetingStatusInfo>(null);
            _isMeetingActiveSubject = new BehaviorSubject<bool>(false);

            // Every status tuple from the service is turned into a MeetingStatusInfo and pushed
            // into _meetingStatusSubject; the subscription is released in Dispose.
            _meetingStatusSubscription = remoteMeetingService.MeetingStatusObservable.Subscribe(data => RemoteMeetingService_OnMeetingStatusChanged(data.Item1, data.Item2, data.Item3, data.Item4));
        }

        public bool IsMeetingActive => _isMeetingActiveSubject.Value;

        public IObservable<bool> IsMeetingActiveObservable => _isMeetingActiveSubject.AsObservable();

        /// <summary>
        /// Returns true when no call has run yet (the source is null) or the previous call's task
        /// has already completed, without reading its result; otherwise it awaits the previous call
        /// and returns the success flag that call passed to SetExistingApiTaskComplete.
        /// </summary>
        public async Task<bool> WaitForExistingApiTaskAsync()
        {
            await _semaphoreWaitForExistingTask.WaitAsync();
            try
            {
                // Null makes the comparison null != false, which is true, so the first caller
                // passes straight through.
                if (_existingApiTcs?.Task.IsCompleted != false)
                {
                    return true;
                }
                return await _existingApiTcs.Task;
            }
            finally
            {
                // Runs on every path, so each caller leaves behind a new pending source that the
                // next caller waits on; the caller must later complete it through
                // SetExistingApiTaskComplete or the next queued call waits forever.
                _existingApiTcs = new TaskCompletionSource<bool>();
                _semaphoreWaitForExistingTask.Release();
            }
        }

        /// <summary>
        /// Completes the current queued-call source with the caller's outcome. TrySetResult ignores
        /// a second completion, so reporting twice keeps the first result.
        /// </summary>
        public void SetExistingApiTaskComplete(bool taskSuccess)
        {
            if (_existingApiTcs != null)
            {
                _existingApiTcs.TrySetResult(taskSuccess);
            }
        }

        /// <summary>
        /// Shared gate: after the meeting-type check, it needs both CallRequirementsSatisfied and
        /// the caller-supplied userQualified flag.
        /// </summary>
        public bool CanScheduleMeeting(string userId, MCall call, MCall parentCall, DescribePageConfigBase describePage, bool isGroupUniqueChild, bool userQualified)
        {
            // Omit scheduling button if the call is an engage virtual meeting call, or the call is a meeting call and its parent call has already had a meeting scheduled
            if (call.RemoteMeetingType == RemoteMeetingType.Engage ||
                call.RemoteMeetingType == RemoteMeetingType.None && !string.IsNullOrEmpty(parentCall?.remote_meeting__v))
            {
                // Since && binds tighter than ||, this returns false for any Engage call, or for a
                // call with no meeting type whose parent already has a remote meeting id.
                return false;
            }
            return CallRequirementsSatisfied(userId, call, describePage, isGroupUniqueChild) && userQualified;
        }

        public bool CanScheduleMSTeamsMeeting(string userId, MCall call, MCall parentCall, DescribePageConfigBase describePage, bool isGroupUniqueChild, bool userQualified)
        {
            // A call that already carries a Teams meeting cannot get another; any other type falls
            // through to the shared checks.
            if (call.RemoteMeetingType == RemoteMeetingType.MSTeams)
            {
                return false;
            }
            return CallRequirementsSatisfied(userId, call, describePage, isGroupUniqueChild) && userQualified;
        }

        public bool CanRetrySchedulingMeeting(string userId, MCall call, MRemoteMeeting? remoteMeeting, DescribePageConfigBase describePage, bool isGroupUniqueChild, bool userQualified)
        {
            // A null remoteMeeting gives null here, which differs from any non-null userId, so a
            // missing meeting also returns false and the later lines can dereference it.
            if (remoteMeeting?.ownerid__v != userId)
            {
                return false;
            }

            // Retry is only for a meeting that never got a meeting id or external id back; having
            // either one means scheduling already reached the service.
            if (!string.IsNullOrEmpty(remoteMeeting.meeting_id__v) || !string.IsNullOrEmpty(remoteMeeting.vexternal_id__v))
            {
                return false;
            }

            return CallRequirementsSatisfied(userId, call, describePage, isGroupUniqueChild) && userQualified;
        }

        public bool CanRescheduleMeeting(string userId, MCall call, MCall parentCall, MRemoteMeeting? remoteMeeting, DescribePageConfigBase describePage, bool isGroupUniqueChild, bool userQualified)
        {
            if (remoteMeeting?.ownerid__v != userId)
            {
                return false;
            }

            // Rescheduling needs both ids, the reverse of the retry check, so a meeting is never
            // offered both retry and reschedule.
            if (string.IsNullOrEmpty(remoteMeeting.meeting_id__v) || string.IsNullOrEmpty(remoteMeeting.vexternal_id__v))
            {
                return false;
            }

            return CallRequirementsSatisfied(userId, call, describePage, isGroupUniqueChild) && userQualified;
        }

        public bool CanStartMeeting(string userId, MCall call, MRemoteMeeting? remoteMeeting, DescribePageConfigBase describePage, bool isGroupUniqueChild, bool userQualified)
        {
            // Starting needs a live connection, checked first through InternetAvailable.
            if (!InternetAvailable())
            {
                return false;
            }

            // scheduled__v must be exactly true; false, null or a missing meeting all return
            // false.
            if (remoteMeeting?.scheduled__v != true)
            {
                return false;
            }

            if (string.IsNullOrEmpty(remoteMeeting.meeting_id__v) || string.IsNullOrEmpty(remoteMeeting.vexternal_id__v))
            {
                return false;
            }

            return CallRequirementsSatisfied(userId, call, describePage, isGroupUniqueChild) && userQualified;
        }

        public bool CanStartMSTeamsMeeting(string userId, MCall call, MRemoteMeeting? remoteMeeting, DescribePageConfigBase describePage, bool isGroupUniqueChild, bool userQualified)
        {
            if (!InternetAvailable())
            {
                return false;
            }

            if (remoteMeeting?.scheduled__v != true)
            {
                return false;
            }

            // Unlike CanStartMeeting, a Teams meeting only needs the meeting id; the external id
            // is not checked.
            if (string.IsNullOrEmpty(remoteMeeting.meeting_id__v))
            {
                return false;
            }

            return CallRequirementsSatisfied(userId, call, describePage, isGroupUniqueChild) && userQualified;
        }

        /// <summary>
        /// Checks run in order and the first failing one returns false: the page must be a call
        /// page with a REM section, the user must own the call unless it is new, the call must not
        /// be submitted, it must not be tied to a medical or em event, and it must not be a group
        /// unique child.
        /// </summary>
        public bool CallRequirementsSatisfied(string userId, MCall call, DescribePageConfigBase describePage, bool isGroupUniqueChild)
        {
            if (describePage is not DescribeCallPageConfig)
            {
                return false;
            }

            // return false if the REM section does not exist or is empty
            if (!((DescribeCallPageConfig)describePage).HasRemSectionSignal())
            {
                return false;
            }

            // return false if current user doesn't own the call but not a new call
            if (!call.IsNew_vod && call.ownerid__v != userId)
            {
                return false;
            }

            // Exact string match, so any other status value, including null, passes this check.
            if (call.call2_status__v == "submitted__v")
            {
                return false;
            }

            if (!string.IsNullOrEmpty(call.medical_event__v) || !string.IsNullOrEmpty(call.em_event__v))
            {
                return false;
            }

            if (isGroupUniqueChild)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks local metadata permissions only, with no network call. Engage mode (isMSTeams
        /// false) also needs specific field-level access and a host id and token on the user
        /// record; Teams mode skips those.
        /// </summary>
        public bool UserRequirementsSatisfiedLocal(string userId, bool isMSTeams = false)
        {
            // The user needs both create and update on remote meetings before any field is looked
            // at.
            if (!_metadataProvider.CanCreate("remote_meeting__v", true) || !_metadataProvider.CanUpdate("remote_meeting__v", true))
            {
                return false;
            }

            // true if we have background meeting recordtype
            if (_metadataProvider.GetObjectTypeByApiName("call__v", "remote_meeting__v",
                    ObjectTypeFilter.Active | ObjectTypeFilter.Available) == null)
            {
                return false;
            }

            if (!isMSTeams)
            {
                // Fails if any one of the six remote meeting fields does not pass CheckFLS; this
                // failure is the only one in the method that is logged.
                if (
                    !_metadataProvider.CheckFLS("remote_meeting__v", "meeting_id__v", true) ||
                    !_metadataProvider.CheckFLS("remote_meeting__v", "meeting_name__v", true) ||
                    !_metadataProvider.CheckFLS("remote_meeting__v", "meeting_password__v", true) ||
                    !_metadataProvider.CheckFLS("remote_meeting__v", "scheduled__v", true) ||
                    !_metadataProvider.CheckFLS("remote_meeting__v", "scheduled_datetime__v", true) ||
                    !_metadataProvider.CheckFLS("remote_meeting__v", "vexternal_id__v", true)
                    )
                {
                    ServiceLocator.Current.GetInstance<ILogWrapper>()?.Error("RemoteMeeting FLS check failed for user " + userId);
                    return false;
                }
            }

            _editFieldsForEngageValidation ??= new List<(string ObjectName, string FieldName)>()
            {
                ("call2__v", "call_datetime__v"),
                ("call2__v", "remote_meeting__v"),
                ("call2__v", "cobrowse_url_participant__v"),
                ("call2__v", "tortenex_remote_meeting_id__v"),
                ("remote_meeting__v", "meeting_id__v"),
                ("remote_meeting__v", "scheduled__v"),
                ("remote_meeting__v", "scheduled_datetime__v"),
                ("remote_meeting__v", "vexternal_id__v"),
                ("remote_meeting__v", "dial_in_numbers__v"),
            };

            _readFieldsForEngageValidation ??= new List<(string ObjectName, string FieldName)>()
            {
                ("remote_meeting__v", "meeting_name__v"),
                ("user__sys", "remote_meeting_host_id__v"),
                ("user__sys", "remote_meeting_host_token__v"),
            };

            _editFieldsForMSTeamsValidation ??= new List<(string ObjectName, string FieldName)>()
            {
                ("call2__v", "call_datetime__v"),
                ("call2__v", "ms_teams_remote_meeting__v"),
                ("call2__v", "remote_meeting_type__v"),
                ("remote_meeting__v", "meeting_id__v"),
                ("remote_meeting__v", "meeting_password__v"),
                ("remote_meeting__v", "ms_teams_meeting_external_id__v"),
                ("remote_meeting__v", "ms_teams_meeting_link__v"),
                ("remote_meeting__v", "scheduled__v"),
                ("remote_meeting__v", "scheduled_datetime__v"),
            };

            _readFieldsForMSTeamsValidation ??= new List<(string ObjectName, string FieldName)>()
            {
                ("remote_meeting__v", "meeting_name__v"),
            };

            // Every listed edit field must exist and be editable or creatable; one missing or
            // read-only field fails the check. For example, an Engage user lacking
            // dial_in_numbers__v gets false.
            if (!(isMSTeams ? _editFieldsForMSTeamsValidation : _editFieldsForEngageValidation)!.Select(i => _metadataProvider.GetObjectField(i.FieldName, i.ObjectName, true))
                .All(field => field != null && (field.Editable || field.Creatable)))
            {
                return false;
            }

            // Read fields only have to exist in metadata; their edit rights are not checked.
            if (!(isMSTeams ? _readFieldsForMSTeamsValidation : _readFieldsForEngageValidation)!.Select(i => _metadataProvider.GetObjectField(i.FieldName, i.ObjectName, true))
                .All(field => field != null))
            {
                return false;
            }

            // For Engage only: a missing description field passes, but one present that is neither
            // editable nor creatable fails. In Teams mode the value is fetched and not used.
            var field = _metadataProvider.GetObjectField("description__v", "remote_meeting__v", true);
            if (!isMSTeams)
            {
                if (field != null && !field.Editable && !field.Creatable)
                {
                    return false;
                }
            }

            // check user object
            if (DataServiceUtils.GetObjectFromId("user__sys", userId) is not MUser user)
            {
                return false;
            }

            if (!isMSTeams)
            {
                // Engage hosting needs both a host id and a host token on the user; an empty value
                // for either fails.
                if (string.IsNullOrEmpty(user.remote_meeting_host_id__v))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(user.remote_meeting_host_token__v))
                {
                    return false;
                }
            }

            return true;
        }

        public async Task<bool> UserRequirementsSatisfiedOnlineAsync(string userId)
        {
            // The online check is only the Engage group permission lookup; userId is not passed
            // on.
            return await GetStartMeetingFromCRMOnlineFromEngageGroupSettingsAsync();
        }

        /// <summary>
        /// Builds an unsaved remote meeting record. The name comes from the user's latest user
        /// detail, with fullUserName filled in; when that yields nothing usable, defaultMeetingName
        /// is used.
        /// </summary>
        public MRemoteMeeting CreateRemoteMeetingInCall(MCall call, string userId, string fullUserName, string defaultMeetingName, string? recordTypeId = null)
        {
            var meetingName = GetUserDetailRemoteMeetingName(userId, fullUserName).WhitespaceToNull() ?? defaultMeetingName;

            // A builder result that is null or of another type is treated as a hard failure, so
            // callers get an exception, not a null meeting.
            if (SObjectBuilder.CreateNewInstance("remote_meeting__v", string.Empty) is not MRemoteMeeting remoteMeeting)
            {
                throw new Exception("Failed to create a new RemoteMeeting");
            }

            // A new meeting starts unscheduled; scheduled__v is false until a schedule succeeds.
            remoteMeeting.Name = string.Empty;
            remoteMeeting.meeting_name__v = meetingName;
            remoteMeeting.scheduled__v = false;

            // A blank or whitespace recordTypeId leaves the builder's own object type in place.
            if (!string.IsNullOrWhiteSpace(recordTypeId))
            {
                remoteMeeting.object_type__v = recordTypeId;
            }

            return remoteMeeting;
        }

        /// <summary>
        /// Attendees are built in the same order as attendeeObjects; UpdateAttendeeCalls later
        /// pairs the response attendees with call entities by that same position.
        /// </summary>
        public ScheduleMeetingRequest CreateScheduleMeetingRequest(MCall call, MRemoteMeeting remoteMeeting, List<SObject> attendeeObjects)
        {
            var attendees = attendeeObjects.Select(a => CreateAttendee(a)).ToList();

            var callStartDt = call.call_datetime__v ?? DateTime.Now;
            // Only Unspecified times are treated as local and turned into UTC; Utc and Local times
            // pass unchanged. The DateTime.Now fallback is already Local, so it is not converted.
            if (callStartDt.Kind == DateTimeKind.Unspecified) { callStartDt = DateTime.SpecifyKind(callStartDt, DateTimeKind.Local).ToUniversalTime(); }// convert to UTC

            var scheduleMeetingReq = new ScheduleMeetingRequest
            {
                Description = remoteMeeting.meeting_name__v,
                Attendees = attendees,
                MeetingType = "MEETING",
                ObjectId = call.id,
                ObjectMobileId = call.mobile_id__v,
                Start = callStartDt,
                Duration = (int)(call.duration__v ?? 0),
                Timezone = GetUserTimeZone() ?? "",
                HostVideo = true,
                Audio = AudioOption.both,
                HostInChina = false,
                JoinBeforeHost = false,
            };

            // CountryCodes is only set when at least one code was found; otherwise the request
            // keeps its default value.
            var countryCodes = GetCountryCodes();
            if (countryCodes != null && countryCodes.Count > 0)
            {
                scheduleMeetingReq.CountryCodes = countryCodes;
            }

            return scheduleMeetingReq;
        }

        // <! private
        private List<string>? GetCountryCodes()
        {
            List<string> countryCodes = new();
            // Get Login User's Country_Code__v
            MUser loginUser = MUser.LoginUser;
            if (!string.IsNullOrEmpty(loginUser.country_code__v))
            {
                countryCodes.Add(loginUser.country_code__v);
            }

            // Get Additional_Zoom_Dial_In_Countries__v
            HashSet<string> columns = new() { "id", "ownerid__v", "additional_zoom_dial_in_countries__v", };
            // Single quotes in the id are doubled so the id stays inside the quoted query literal;
            // the order and limit pick only the newest user detail row.
            var userDetail = DataServiceUtils.GetObjectsByQuery("user_detail__v", columns, $"user__v = '{loginUser.id?.Replace("'", "''")}' order by datetime(modified_date__v) desc limit 1").Cast<MUserDetail>().FirstOrDefault();
            if (userDetail != null)
            {
                // Entries are split on semicolons and empty pieces dropped, so "us__v;;gb__v"
                // gives two entries.
                var additionalZoomDialInCountries = userDetail.additional_zoom_dial_in_countries__v?.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                if (additionalZoomDialInCountries != null && additionalZoomDialInCountries.Length > 0)
                {
                    // Entries ending in "__v" lose that suffix and are upper-cased, so "us__v"
                    // becomes "US"; entries without the suffix are kept exactly as they are.
                    IEnumerable<string> countryCodeList = additionalZoomDialInCountries.Select(x => x.EndsWith("__v") ? x[..^3].ToUpper() : x); // remove the trailing "__v"
                    countryCodes.AddRange(countryCodeList);
                }
            }

            return countryCodes;
        }

        /// <summary>
        /// Returns (success, error text, response). On failure the response is either what the
        /// service returned or an empty new instance, never null.
        /// </summary>
        public async Task<(bool, string, ScheduleMeetingResponse)> ScheduleMeetingAsync(ScheduleMeetingRequest request)
        {
            // Scheduling aborts when the previous queued call reported failure, and passes that
            // failure on to the next queued call. Update, add and delete wait but proceed regardless.
            if (!await WaitForExistingApiTaskAsync())
            {
                // Completes the source that WaitForExistingApiTaskAsync just installed, so a call
                // queued behind this one can go on and also sees the failure.
                SetExistingApiTaskComplete(false);
                return (false, "existing task failed", new());
            }

            try
            {
                var response = await _remoteMeetingService.ScheduleMeetingAsync(request);
                // A non-null response can still fail here on a non-SUCCESS status or missing data;
                // the queued-call outcome is set to match.
                if (!ValidateSchedulingMeetingResponse(response, out var error))
                {
                    SetExistingApiTaskComplete(false);
                    return (false, error, response);
                }
                SetExistingApiTaskComplete(true);

                return (true, string.Empty, response);
            }
            catch (Exception ex)
            {
                SetExistingApiTaskComplete(false);
                return (false, $"unexpected exception: {ex}", new());
            }
        }

        /// <summary>
        /// Like ScheduleMeetingAsync, but a failed earlier call does not stop the update; it still
        /// reports its own outcome for the next queued call.
        /// </summary>
        public async Task<(bool, string, ScheduleMeetingResponse)> UpdateMeetingAsync(ScheduleMeetingRequest request, string remoteMeetingId)
        {
            await WaitForExistingApiTaskAsync(); // we don't care if existing task failed
            try
            {
                // ConfigureAwait(false) lets the rest of this method resume off the caller's
                // synchronization context.
                var needScheduleResponse = await _remoteMeetingService.UpdateMeetingAsync(request, remoteMeetingId).ConfigureAwait(false);
                if (!ValidateSchedulingMeetingResponse(needScheduleResponse, out var error))
                {
                    SetExistingApiTaskComplete(false);
                    return (false, error, needScheduleResponse);
                }
                SetExistingApiTaskComplete(true);
                return (true, string.Empty, needScheduleResponse);
            }
            catch (Exception ex)
            {
                SetExistingApiTaskComplete(false);
                return (false, $"unexpected exception: {ex}", new());
            }
        }

        /// <summary>
        /// Returns (started, error message, meeting error or fail code, end task). On any failure
        /// the end task is already completed with (true, empty), so callers can always await it.
        /// </summary>
        public async Task<(bool, string, string, Task<(bool, string)>)> StartMeetingAsync(StartMeetingRequest request, string remoteMeetingId)
        {
            // need to do this before the call to start meeting to handle the case where the user cancels the meeting during start
            _meetingStatusSubject.OnNext(new MeetingStatusInfo(MeetingStatus.MeetingUpdated, null, null, null));
            _meetingStatusSubject.OnNext(null); // Clear the status before starting a new meeting

            // Marked active before the app flow runs; each early return below resets it to false.
            _isMeetingActiveSubject.OnNext(true);

            IAppInitService appInitService = ServiceLocator.Current.GetInstance<IAppInitService>();
            // A false result from the main flow is reported with the fixed fail code "Unknown".
            if (!await appInitService.ExecuteMainFlow(ParsedAppArgumentCollection.FromStartMeetingRequest(request)))
            {
                _isMeetingActiveSubject.OnNext(false);
                return (false, "Error starting meeting", "Unknown", Task.FromResult((true, string.Empty)));
            }

            try
            {
                // we wait for the meeting to finish starting up to throw known errors 
                var info = await _meetingStatusSubject
                    .Where(info => info is not null && MeetingStatusExt.IsInMeetingOrFailed(info.MeetingStatus))
                    .Timeout(TimeSpan.FromSeconds(30))
                    .Take(1)
                    .ToTask();

                if (info is not null) // this is called in case of failure
                {
                    // A status that is in-meeting-or-failed but not active counts as a failed
                    // start; its Error is preferred over FailCodeText.
                    if (!MeetingStatusExt.IsMeetingActive(info.MeetingStatus))
                    {
                        _isMeetingActiveSubject.OnNext(false);
                        return (false, string.Empty, info.Error ?? info.FailCodeText ?? string.Empty, Task.FromResult((true, string.Empty)));
                    }
                }
            }
            catch (TimeoutException)
            {
                _isMeetingActiveSubject.OnNext(false);
                return (false, "timeout waiting for meeting to start", string.Empty, Task.FromResult((true, string.Empty)));
            }
            catch (Exception e)
            {
                _isMeetingActiveSubject.OnNext(false);
                return (false, e.Message, string.Empty, Task.FromResult((true, string.Empty)));
            }

            // note that this shouldn't throw other exceptions)
            var meetingEndTask = WaitForMeetingEndAsync();
            return (true, string.Empty, string.Empty, meetingEndTask);
        }

        /// <summary>
        /// Same sequence as StartMeetingAsync, but built from a join request and with join wording
        /// in the error messages.
        /// </summary>
        public async Task<(bool, string, string, Task<(bool, string)>)> JoinMeetingAsync(JoinMeetingRequest request)
        {
            // need to do this before the call to the call to join meeting agent to handle the case where the user cancels the meeting early
            _meetingStatusSubject.OnNext(new MeetingStatusInfo(MeetingStatus.MeetingUpdated, null, null, null));
            _meetingStatusSubject.OnNext(null); // Clear the status before joining a new meeting

            _isMeetingActiveSubject.OnNext(true);

            // The join request is turned into app arguments for the same main flow that starting
            // uses.
            ParsedAppArgumentCollection appArgs = ParsedAppArgumentCollection.FromJoinMeetingRequest(request);
            IAppInitService appInitService = ServiceLocator.Current.GetInstance<IAppInitService>();
            if (!await appInitService.ExecuteMainFlow(appArgs))
            {
                _isMeetingActiveSubject.OnNext(false);
                return (false, "Error joining meeting", "Unknown", Task.FromResult((true, string.Empty)));
            }

            try
            {
                // we wait for the meeting to finish starting up to throw known errors
                var info = await _meetingStatusSubject
                    .Where(info => info is not null && MeetingStatusExt.IsInMeetingOrFailed(info.MeetingStatus))
                    .Timeout(TimeSpan.FromSeconds(30))
                    .Take(1)
                    .ToTask();

                if (info is not null) // this is called in case of failure
                {
                    // Not active means the join failed; the meeting error, or failing that the
                    // fail code, is returned.
                    if (!MeetingStatusExt.IsMeetingActive(info.MeetingStatus))
                    {
                        _isMeetingActiveSubject.OnNext(false);
                        return (false, string.Empty, info.Error ?? info.FailCodeText ?? string.Empty, Task.FromResult((true, string.Empty)));
                    }
                }
            }
            catch (TimeoutException)
            {
                _isMeetingActiveSubject.OnNext(false);
                return (false, "timeout waiting for meeting to join", string.Empty, Task.FromResult((true, string.Empty)));
            }
            catch (Exception e)
            {
                _isMeetingActiveSubject.OnNext(false);
                return (false, e.Message, string.Empty, Task.FromResult((true, string.Empty)));
            }

            // note that this shouldn't throw other exceptions)
            var meetingEndTask = WaitForMeetingEndAsync();
            return (true, string.Empty, string.Empty, meetingEndTask);
        }

        /// <summary>
        /// Waits with no timeout for the first non-null status that is not active. It returns
        /// (false, error) only for MeetingFailed; any other ending status, or an exception, gives
        /// (true, empty).
        /// </summary>
        public async Task<(bool, string)> WaitForMeetingEndAsync()
        {
            // wait until the meeting has ended
            try
            {
                var info = await _meetingStatusSubject
                    .Where(info => info != null && !MeetingStatusExt.IsMeetingActive(info.MeetingStatus))
                    .Take(1)
                    .ToTask();
                if (info?.MeetingStatus == MeetingStatus.MeetingFailed)
                {
                    return (false, info.Error ?? info.FailCodeText ?? string.Empty);
                }
            }
            catch
            {
                // ignore
            }
            finally
            {
                // Runs on every path, so the active flag is always cleared once the wait ends,
                // even on error.
                _isMeetingActiveSubject.OnNext(false);
            }

            return (true, string.Empty);
        }

        /// <summary>
        /// Queued like the other API calls but ignores an earlier failure. The request goes through
        /// the IEngageService resolved here rather than through _remoteMeetingService.
        /// </summary>
        public async Task<(bool, string, AttendeesAddResponse)> AddAttendeesAsync(AttendeesAddRequest request, string meetingId)
        {
            await WaitForExistingApiTaskAsync();
            try
            {
                var response = await ServiceLocator.Current.GetInstance<IEngageService>().AddAttendees(request, meetingId);
                // Besides status and data, success here needs at least one attendee in the
                // response.
                if (!ValidateAddAttendeesResponse(response, out var error))
                {
                    SetExistingApiTaskComplete(false);
                    return (false, error, response);
                }
                SetExistingApiTaskComplete(true);

                return (true, string.Empty, response);
            }
            catch (Exception ex)
            {
                SetExistingApiTaskComplete(false);
                return (false, $"unexpected exception: {ex}", new());
            }
        }

        /// <summary>
        /// Queued behind earlier calls, ignoring their outcome; returns only a flag and an error
        /// text.
        /// </summary>
        public async Task<(bool, string)> DeleteAttendeeAsync(string meetingId, string urlIdentifier)
        {
            await WaitForExistingApiTaskAsync();
            try
            {
                var response = await _remoteMeetingService.DeleteAttendeeAsync(meetingId, urlIdentifier);
                if (!ValidateDeleteAttendeeResponse(response, out var error))
                {
                    SetExistingApiTaskComplete(false);
                    return (false, error);
                }
                SetExistingApiTaskComplete(true);
                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                SetExistingApiTaskComplete(false);
                return (false, $"unexpected exception: {ex}");
            }
        }

        /// <summary>
        /// Success needs three things: a non-null response, Status exactly "SUCCESS"
        /// (case-sensitive), and non-null Data. On a bad status the service's Message becomes the
        /// error, and it may itself be null.
        /// </summary>
        public bool ValidateSchedulingMeetingResponse(ScheduleMeetingResponse response, out string error)
        {
            // this sanity check would prevent most of the NRE crashes
            if (response is null)
            {
                error = "null response";
                return false;
            }
            // when query remote_meeting gets back a bad response, sometimes the response is not null but Status is "ERROR", in that case response.Message contains the error text
            if (response.Status != "SUCCESS")
            {
                error = response.Message;
                return false;
            }
            if (response.Data is null)
            {
                error = "null response data";
                return false;
            }
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Same three checks as ValidateSchedulingMeetingResponse, applied to a delete response.
        /// </summary>
        public bool ValidateDeleteAttendeeResponse(DeleteAttendeeResponse response, out string error)
        {
            // this sanity check would prevent most of the NRE crashes
            if (response is null)
            {
                error = "null response";
                return false;
            }
            // when query remote_meeting gets back a bad response, sometimes the response is not null but Status is "ERROR", in that case response.Message contains the error text
            if (response.Status != "SUCCESS")
            {
                error = response.Message;
                return false;
            }
            if (response.Data is null)
            {
                error = "null response data";
                return false;
            }
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Same checks as for scheduling, except that a null or empty Attendees list also fails and
        /// is reported as "null response data".
        /// </summary>
        public bool ValidateAddAttendeesResponse(AttendeesAddResponse response, out string error)
        {
            // this sanity check would prevent most of the NRE crashes
            if (response is null)
            {
                error = "null response";
                return false;
            }
            // when query remote_meeting gets back a bad response, sometimes the response is not null but Status is "ERROR", in that case response.Message contains the error text
            if (response.Status != "SUCCESS")
            {
                error = response.Message;
                return false;
            }
            if (response.Data is null || !(response.Data.Attendees?.Any() ?? false))
            {
                error = "null response data";
                return false;
            }
            error = string.Empty;
            return true;
        }

        /// <param name="attendees">this should be ordered in the same way as the attendeeObjects in CreateScheduleMeetingRequest</param>
        public void UpdateAttendeeCalls(IReadOnlyList<ICallEntity> attendees, MRemoteMeeting remoteMeeting, ScheduleMeetingResponse response)
        {
            // Assumes response.Data is non-null, as ValidateSchedulingMeetingResponse ensures; a
            // null attendee list leaves every call unchanged.
            var responseAttendees = response.Data.Attendees;
            if (responseAttendees is null)
            {
                return;
            }
            // Pairs by index up to the shorter list, so with three call entities and two response
            // attendees the third call is left untouched.
            for (int i = 0; i < attendees.Count && i < responseAttendees.Count; i++)
            {
                var attendee = responseAttendees[i];
                var callObject = attendees[i].AttendeeCallObject;
                if (callObject is not null)
                {
                    callObject.remote_meeting__v = remoteMeeting.id;
                    callObject.tortenex_remote_meeting_id__v = attendee.UrlIdentifier ?? string.Empty;
                    // Only CRM user attendees keep a join url; for HCP attendees the participant
                    // url is cleared to null.
                    if (attendee.Type == "CRM")
                    {
                        callObject.cobrowse_url_participant__v = attendee.JoinUrl ?? string.Empty;
                    }
                    else
                    {
                        callObject.cobrowse_url_participant__v = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the meeting name template from the user's newest user detail and fills {0} with
        /// fullUserName; for example "{0} Meeting" becomes "Ann Lee Meeting". A template that
        /// string.Format cannot parse throws FormatException.
        /// </summary>
        public string? GetUserDetailRemoteMeetingName(string userId, string fullUserName)
        {
            var columns = new HashSet<string> { "id", "ownerid__v", "remote_meeting_name__v" };
            var meetingName = DataServiceUtils.GetObjectsByQuery("user_detail__v", columns, $"ownerid__v = '{userId?.Replace("'", "''")}' order by datetime(modified_date__v) desc limit 1").OfType<MUserDetail>().FirstOrDefault()?.remote_meeting_name__v;

            // if there is a meeting name, fill in the logged in person's name
            if (meetingName is not null)
            {
                meetingName = string.Format(meetingName, fullUserName);
            }
            return meetingName;
        }

        public string? GetUserTimeZone()
        {
            // Null when there is no login user or no time zone; CreateScheduleMeetingRequest then
            // sends an empty string.
            return MUser.LoginUser?.TimeZoneSidKey;
        }

        /// <summary>
        /// Accounts become HCP participants and users become CRM participants; any other record
        /// type throws NotSupportedException with the type name.
        /// </summary>
        public Attendee CreateAttendee(SObject attendeeObject)
        {
            if (attendeeObject is MAccount attendeeAccountObject)
            {
                return new Attendee()
                {
                    MeetingRole = "PARTICIPANT",
                    Name = attendeeAccountObject.name__v,
                    FirstName = attendeeAccountObject.first_name_cda__v,
                    LastName = attendeeAccountObject.last_name_cda__v,
                    FormattedName = attendeeAccountObject.FormattedName,
                    ObjectId = attendeeAccountObject.id,
                    Type = "HCP"
                };
            }
            else if (attendeeObject is MUser attendeeUserObject)
            {
                return new Attendee()
                {
                    MeetingRole = "PARTICIPANT",
                    Name = attendeeUserObject.name__v,
                    FirstName = attendeeUserObject.first_name__sys,
                    LastName = attendeeUserObject.last_name__sys,
                    FormattedName = attendeeUserObject.LastNameFirstName,
                    ObjectId = attendeeUserObject.id,
                    Type = "CRM"
                };
            }

            throw new NotSupportedException(attendeeObject.GetType().Name);
        }

        /// <summary>
        /// An iterator, so the query runs only on first enumeration. Each call can yield up to
        /// three pairs, one each for its account, user and person, and a call whose linked record
        /// did not load is skipped for that link.
        /// </summary>
        public IEnumerable<(MCall, SObject)> GetRemoteMeetingAttendees(string remoteMeetingId)
        {
            // Quotes in the id are doubled to keep it inside the query literal.
            var calls = DataServiceUtils.GetObjectsByQuery("call2__v", $"remote_meeting__v='{remoteMeetingId?.Replace("'", "''")}'").OfType<MCall>().ToList();
            if (!calls.Any())
            {
                yield break;
            }


            var accountIdList = calls.Select(i => i.account__v).Where(i => !string.IsNullOrEmpty(i)).ToList();
            var userIdList = calls.Select(i => i.user__v).Where(i => !string.IsNullOrEmpty(i)).ToList();
            var personIdList = calls.Select(i => i.person__v).Where(i => !string.IsNullOrEmpty(i)).ToList();

            // ToDictionary throws ArgumentException if a loader returns the same id twice, so each
            // loader must return distinct ids.
            var accounts = RepoCallReports.LoadAccountDetail(accountIdList)
                .ToDictionary(account => account.id, account => account);

            var users = RepoCallReports.LoadUserDetail(userIdList)
                .ToDictionary(user => user.id, user => user);

            var persons = RepoCallReports.LoadPersonDetail(personIdList)
                .ToDictionary(person => person.id, person => person);

            foreach (var call in calls)
            {
                if (!string.IsNullOrEmpty(call.account__v))
                {
                    if (accounts.TryGetValue(call.account__v, out var acc))
                    {
                        yield return (call, acc);
                    }
                }

                if (!string.IsNullOrEmpty(call.user__v))
                {
                    if (users.TryGetValue(call.user__v, out var user))
                    {
                        yield return (call, user);
                    }
                }

                if (!string.IsNullOrEmpty(call.person__v))
                {
                    if (persons.TryGetValue(call.person__v, out var person))
                    {
                        yield return (call, person);
                    }
                }
            }
        }

        /// <summary>
        /// True only when the service answers "SUCCESS" and the permission list contains
        /// HOST_BROWSER_CLIENT_ENABLED; a null response, another status or a null list all give
        /// false.
        /// </summary>
        public async Task<bool> GetStartMeetingFromCRMOnlineFromEngageGroupSettingsAsync()
        {
            var response = await _remoteMeetingService.GetPermissionsAsync();
            if (response?.Status == "SUCCESS")
            {
                var permissions = response.Permissions;
                return permissions?.Any(i => i.Name == "HOST_BROWSER_CLIENT_ENABLED") == true;
            }
            else
            {
                return false;
            }
        }

        // returns null if excepion is thrown or the string is not ascii
        public string? Obfuscate(string stringToObfuscate)
        {
            try
            {
                if (string.IsNullOrEmpty(stringToObfuscate))
                {
                    return stringToObfuscate;
                }

                if (stringToObfuscate.Any(ch => ch > 127)) // only ascii
                {
                    return null;
                }

                byte[] stringBytes = System.Text.Encoding.UTF8.GetBytes(stringToObfuscate);
                for (int i = 0; i < stringBytes.Length; i++)
                {
                    stringBytes[i] = (byte)(stringBytes[i] << 1);
                }
                return Convert.ToBase64String(stringBytes);
            }
            catch
            {
                return null;
            }
        }

        public string? Deobfuscate(string? obfuscatedString)
        {
            try
            {
                if (string.IsNullOrEmpty(obfuscatedString))
                {
                    return obfuscatedString;
                }
                byte[] stringBytes = Convert.FromBase64String(new string(obfuscatedString.ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray()));
                for (int i = 0; i < stringBytes.Length; i++)
                {
                    stringBytes[i] = (byte)(stringBytes[i] >> 1);
                }
                return System.Text.Encoding.UTF8.GetString(stringBytes);
            }
            catch
            {
                return null;
            }
        }

        public bool InternetAvailable()
        {
            return _internetConnectionCheckService.CheckInternet();
        }

        /// <summary>
        /// A null callId is logged as an empty string; the OS version is added to every entry.
        /// </summary>
        public void LogAction(string actionName, string description, string callId)
        {
            string osVersion = VersionUtility.GetWindowsOSVersion();

            ActivityLog.updateActionLog("RemoteMeetingActivity", "remote_meeting__v", description,
                actionName, callId ?? string.Empty, osVersion, string.Empty, string.Empty, ActivityLog.logid.Invalid);
        }

        /// <summary>
        /// Wraps the service's four status values into one record; every status, including repeats,
        /// is pushed to subscribers.
        /// </summary>
        private void RemoteMeetingService_OnMeetingStatusChanged(MeetingStatus meetingStatus, string? result, string? error, string? failCodeText)
        {
            _meetingStatusSubject.OnNext(new MeetingStatusInfo(meetingStatus, result, error, failCodeText));
        }

        /// <summary>
        /// Sends the Teams meeting details as JSON, with the session id and vault endpoint from the
        /// auth provider as headers, and returns the raw response body as text whatever the HTTP
        /// status.
        /// </summary>
        public async Task<string> ScheduleMSTeamsMeeting(string providerUrl, string description, string startDate, int duration)
        {
            MSTeamsCreateRequest msTeamsCreateRequest = new(
                "MS_TEAMS",
                providerUrl,
                description,
                startDate,
                duration
            );
            HttpClient httpClient = new HttpClientWithProxyCredentials();
            IAuthProvider authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
            httpClient.DefaultRequestHeaders.Add("X-Vault-Session", authProvider.SessionId);
            httpClient.DefaultRequestHeaders.Add("X-Vault-Endpoint", authProvider.Vault?.XVaultEndPoint);
            httpClient.DefaultRequestHeaders.Add("capabilityLevel", "3");
            
            var response = await httpClient.PostAsync("https://meeting-app.example/232.0.100-mstms/api/v1/hcp-proxy/engage-meeting/remote-meetings",
                new StringContent(JsonConvert.SerializeObject(msTeamsCreateRequest)));
            // Reads the body synchronously; it is returned unparsed.
            var responseStream = response.Content.ReadAsStream();

            return new StreamReader(responseStream).ReadToEnd();
        }

        /// <summary>
        /// The subscription to the service is released before the subjects are disposed, so no
        /// later service event is pushed into a disposed subject.
        /// </summary>
        public void Dispose()
        {
            _meetingStatusSubject.OnNext(new MeetingStatusInfo(MeetingStatus.MeetingUpdated, null, null, null));
            _meetingStatusSubscription.Dispose();
            _meetingStatusSubject.Dispose();
            _isMeetingActiveSubject.Dispose();
            _semaphoreWaitForExistingTask.Dispose();
        }

        public async Task<MSIntPreAuthResponse> GetMSIntPreAuth()
        {
            // Passes straight through to the Microsoft integration auth service resolved at call
            // time.
            return await ServiceLocator.Current.GetInstance<IMSIntegrationAuthService>().GetMSIntPreAuth();
        }
    }
}
