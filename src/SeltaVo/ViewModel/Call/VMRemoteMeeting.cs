/*
 * Runs the remote meeting part of a call report. It decides which meeting actions the user may
 * take and carries them out through the call report's RemoteMeetingUtils and its remote meeting
 * data service. Calls of RemoteMeetingType.PromoMats use a meeting link opened by the shell; other
 * types are scheduled, updated, started and joined through server requests. InitAsync records a
 * baseline of the call date, the scheduled attendees and the user's qualification, then
 * PostInitAsync runs at most one startup action. Later edits go through
 * UpdateRemoteMeetingWithServerAsync, which compares the call with that baseline to reschedule and
 * to add or remove attendees.
 */
namespace SeltaVo.ViewModel.Call;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels;
using MelneDor.Common.Interfaces;
using SeltaVo;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.EngageMeeting;
using SeltaVo.ViewModel.Interfaces;

/// <summary>
/// The Can* properties are computed on every read. The private setters below therefore raise extra
/// change notifications for them whenever an input they read changes.
/// </summary>
public class VMRemoteMeeting : ObservableObject
{
    readonly ITortenexMessagePopupUtils _tortenexMessagePopupUtils;
    readonly IMetadataProvider _metadataProvider;
    public MCall Call => CallReport.Call;
    public ICallReportForRemoteMeeting CallReport { get; }

    /// <summary>
    /// Baseline call date and time. InitAsync takes it when a meeting record exists or the call is
    /// a group unique child, and each successful reschedule moves it forward.
    /// UpdateRemoteMeetingWithServerAsync reschedules when the call's current value differs from
    /// it.
    /// </summary>
    DateTime? _initialCallDateTime;
    /// <summary>
    /// List snapshot of the attending attendees that already had a per-attendee meeting id.
    /// DeleteRemoteMeetingAttendeesAsync compares it with the current attendees to find removals.
    /// Null here turns attendee syncing off.
    /// </summary>
    List<ICallEntity> _initialRemoteMeetingAttendees;

    bool _isRemoteMeetingActive;
    MRemoteMeeting _remoteMeeting;
    VMRemoteMeetingEngageEdit _remoteMeetingEngageEdit;
    bool _scheduleRemoteMeetingBusy;
    bool _isStartingRemoteMeeting;
    bool _userQualifiedForRemoteMeeting;
    bool _userQualifiedForMSTeamsRemoteMeeting;
    /// <summary>
    /// Result of the local user check alone. When it is true, PostInitAsync still runs the online
    /// or settings-based check before UserQualifiedForRemoteMeeting is set.
    /// </summary>
    bool _userQualifiedForRemoteMeetingLocal;
    VMRemoteMeetingMSTeamsEdit _remoteMeetingMSTeamsEdit;
    VMRemoteMeetingMSTeamsShare _remoteMeetingMSTeamsShare;
    bool _IsUserEngageCheckComplete;

    public VMRemoteMeeting(ICallReportForRemoteMeeting callReport,
        ITortenexMessagePopupUtils tortenexMessagePopupUtils,
        IMetadataProvider metadataProvider)
    {
        CallReport = callReport;
        _tortenexMessagePopupUtils = tortenexMessagePopupUtils;
        _metadataProvider = metadataProvider;

        // ReactiveCommand.Create starts the scheduling task on execute and hands the task back as
        // the command's result instead of awaiting it.
        CommandMeetNow = ReactiveCommand.Create(() => ScheduleRemoteMeetingAsync(isMeetingNowActive: true));
        CommandScheduleRemoteMeeting = ReactiveCommand.Create(() => ScheduleRemoteMeetingAsync(false));

        // The start task is not awaited, so the command returns at once. Its outcome shows up only
        // through StartRemoteMeetingAsync's own dialogs and log entries.
        var commandStartRemoteMeeting = new RelayCommand(() => { StartRemoteMeetingAsync(false, true); });
        var commandShareMSTeamsMeeting = new RelayCommand(async () =>
        {
            await CallReport.ShareMSTeamsLink();
        });
        var commandEditRemoteMeeting = new RelayCommand(() => { EditRemoteMeetingAsync(); });
        var commandJoinRemoteMeeting = new RelayCommand(async () =>
        {
            await CallReport.JoinMeeting();
        });
        // A meeting that passes CanRescheduleMeeting is pushed to the server after the call is
        // saved, with no modal opened. In every other case a new meeting is scheduled.
        var commandReschedule = new RelayCommand(() =>
        {
            if (CanRescheduleMeeting())
            {
                // Unscheduled meetings require specific actions to update with server.
                UpdateRemoteMeetingWithServerAndReloadAsync(true, false);
            }
            else
            {
                ScheduleRemoteMeetingAsync(false);
            }
        });
        var commandSendAEInvite = new RelayCommand(() =>
        {
            CallReport.SendAEInvite();
        });

        // The cast yields null when CallReport is not a VMCallReport. Reading RemoteMeeting here
        // already triggers its lazy lookup.
        RemoteMeetingSection = new(CallReport as VMCallReport, this, RemoteMeeting, commandStartRemoteMeeting,
            commandEditRemoteMeeting, commandReschedule, commandShareMSTeamsMeeting, commandJoinRemoteMeeting, commandSendAEInvite);
    }

    /// <summary>
    /// Requires a signed-in user id and a call that is neither PromoMats nor blocked for Engage,
    /// then defers to RemoteMeetingUtils. In edit mode, PostInitAsync consults this first and calls
    /// ScheduleRemoteMeetingAsync again when it is true.
    /// </summary>
    public bool CanRetrySchedulingMeeting
    {
        get
        {
            string userId = _metadataProvider.GetUserInfo()?.userId;
            if (string.IsNullOrEmpty(userId))
            {
                return false;
            }

            if (Call == null || Call.RemoteMeetingType == RemoteMeetingType.PromoMats)
            {
                return false;
            }

            if (Call.IsEngageMeetingBlocked)
            {
                return false;
            }

            if (!RemoteMeetingUtils.CanRetrySchedulingMeeting(userId, Call, RemoteMeeting,
                CallReport.DescrPageControl, IsGroupUniqueChild, UserQualifiedForRemoteMeeting))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Unlike the other checks, this one requires the call report's remote meeting data service,
    /// because scheduling saves a new meeting record through it. It passes the parent's call, if
    /// any, to RemoteMeetingUtils.
    /// </summary>
    public bool CanScheduleMeeting
    {
        get
        {

            string userId = _metadataProvider.GetUserInfo()?.userId;
            if (string.IsNullOrEmpty(userId))
            {
                return false;
            }

            if (Call == null)
            {
                return false;
            }

            if (CallReport.RemoteMeetingDataSvc == null)
            {
                return false;
            }

            if (!RemoteMeetingUtils.CanScheduleMeeting(userId, Call, CallReport.Parent?.Call,
                CallReport.DescrPageControl, IsGroupUniqueChild, UserQualifiedForRemoteMeeting))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// The two meeting kinds follow different rules. A PromoMats call passes only if
    /// CanStartMSTeamsMeeting accepts it with the MS Teams qualification and the report is in edit
    /// mode. An Engage call passes only if it is not blocked and CanStartMeeting accepts it with
    /// the Engage qualification. A running meeting makes this false, so a second start is not
    /// offered.
    /// </summary>
    public bool CanStartMeeting
    {
        get
        {
            if (IsRemoteMeetingActive)
            {
                return false;
            }

            string userId = _metadataProvider.GetUserInfo()?.userId;
            if (string.IsNullOrEmpty(userId))
            {
                return false;
            }

            if (Call == null)
            {
                return false;
            }

            if (Call.RemoteMeetingType != RemoteMeetingType.PromoMats &&
                Call.IsEngageMeetingBlocked)
            {
                return false;
            }

            // Check if we can start MS Teams Meeting.
            if (Call.RemoteMeetingType == RemoteMeetingType.PromoMats &&
               (!RemoteMeetingUtils.CanStartMSTeamsMeeting(userId, Call, RemoteMeeting,
                 CallReport.DescrPageControl, IsGroupUniqueChild, UserQualifiedForMSTeamsRemoteMeeting)
               || !CallReport.IsEditMode()))
            {
                return false;
            }
            else if (!Call.IsEngageMeetingBlocked &&
                   Call.RemoteMeetingType != RemoteMeetingType.PromoMats &&
                   !RemoteMeetingUtils.CanStartMeeting(userId, Call, RemoteMeeting,
                     CallReport.DescrPageControl, IsGroupUniqueChild, UserQualifiedForRemoteMeeting))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Only a non-blocked Engage call flagged as a remote meeting call can invite. The final answer
    /// then comes from the send-invitations setting for the RemoteMeeting entry point.
    /// </summary>
    public bool CanInviteMeeting
    {
        get
        {
            if (((Call.RemoteMeetingType == RemoteMeetingType.Engage) && !Call.IsEngageMeetingBlocked && CallReport.IsRemoteMeetingCall))
            {
                return VMEngageMeetingSchedule.IsSendInvitationsEnabled(ApprovedEmailEntryPoint.RemoteMeeting);
            }
            return false;
        }
    }

    /// <summary>
    /// Sharing is offered only while editing, when the user has MS Teams enabled, the call is
    /// PromoMats and its meeting record already holds a link.
    /// </summary>
    public bool CanShareMeeting
    {
        get
        {
            if (CallReport.IsEditMode() && (CallReport.User?.enable_ms_teams__v ?? false) && Call?.RemoteMeetingType == RemoteMeetingType.PromoMats)
            {
                return !string.IsNullOrEmpty(RemoteMeeting?.ms_teams_meeting_link__v);
            }

            return false;
        }
    }

    /// <summary>
    /// Joining is a view-mode action, open only to attendees. A PromoMats call needs a link. A
    /// non-blocked Engage call needs a record marked scheduled that has an external id. Other
    /// types, or a running meeting, return false.
    /// </summary>
    public bool CanJoinMeeting
    {
        get
        {
            if (IsRemoteMeetingActive)
            {
                return false;
            }

            if (CallReport.IsEditMode() || !CallReport.IsUserAnAttendee())
            {
                return false;
            }

            if (Call?.RemoteMeetingType == RemoteMeetingType.PromoMats)
            {
                return !string.IsNullOrEmpty(RemoteMeeting?.ms_teams_meeting_link__v);
            }
            else if (Call?.RemoteMeetingType == RemoteMeetingType.Engage && !Call.IsEngageMeetingBlocked)
            {
                return (RemoteMeeting?.scheduled__v ?? false) && !string.IsNullOrEmpty(RemoteMeeting?.vexternal_id__v);
            }

            return false;
        }
    }

    public ICommand CommandMeetNow { get; }

    public ICommand CommandScheduleRemoteMeeting { get; }

    public bool IsGroupUniqueChild => CallReport.IsGroupUniqueChild;

    /// <summary>
    /// Setting this to true while a meeting runs hides the start and join actions, because those
    /// two properties are re-raised here.
    /// </summary>
    public bool IsRemoteMeetingActive
    {
        get => _isRemoteMeetingActive;
        private set
        {
            if (SetProperty(ref _isRemoteMeetingActive, value))
            {
                OnPropertyChanged(nameof(CanStartMeeting));
                OnPropertyChanged(nameof(CanJoinMeeting));
            }
        }
    }


    /// <summary>
    /// The record is looked up once and then cached. PromoMats calls use ms_teams_remote_meeting__v
    /// and all others use remote_meeting__v. A null result is not cached, so the lookup repeats on
    /// each read until a record exists. A cached record stays until UpdateRemoteMeeting replaces
    /// it, even if the call's meeting type changes later.
    /// </summary>
    public MRemoteMeeting RemoteMeeting
    {
        get
        {
            return _remoteMeeting ??= DataServiceUtils.GetObjectFromId("remote_meeting__v", Call.RemoteMeetingType == RemoteMeetingType.PromoMats ? Call.ms_teams_remote_meeting__v : Call.remote_meeting__v) as MRemoteMeeting;
        }

        private set => SetProperty(ref _remoteMeeting, value);
    }

    public VMRemoteMeetingEngageEdit RemoteMeetingEngageEdit
    {
        get => _remoteMeetingEngageEdit;
        private set => SetProperty(ref _remoteMeetingEngageEdit, value);
    }

    public VMRemoteMeetingMSTeamsEdit RemoteMeetingMSTeamsEdit
    {
        get => _remoteMeetingMSTeamsEdit;
        set => SetProperty(ref _remoteMeetingMSTeamsEdit, value);
    }

    public VMRemoteMeetingMSTeamsShare RemoteMeetingMSTeamsShare
    {
        get => _remoteMeetingMSTeamsShare;
        set => SetProperty(ref _remoteMeetingMSTeamsShare, value);
    }

    public bool IsStartingRemoteMeeting
    {
        get => _isStartingRemoteMeeting;
        private set => SetProperty(ref _isStartingRemoteMeeting, value);
    }

    /// <summary>
    /// This setter raises no Can* notifications. Those come from IsUserEngageCheckComplete, which
    /// PostInitAsync sets right after assigning this.
    /// </summary>
    public bool UserQualifiedForRemoteMeeting
    {
        get => _userQualifiedForRemoteMeeting;
        private set => SetProperty(ref _userQualifiedForRemoteMeeting, value);
    }

    /// <summary>
    /// Set once in InitAsync from the local check alone, with no online step. It re-raises the
    /// start, schedule and share checks that read it.
    /// </summary>
    public bool UserQualifiedForMSTeamsRemoteMeeting
    {
        get => _userQualifiedForMSTeamsRemoteMeeting;
        private set
        {
            if (SetProperty(ref _userQualifiedForMSTeamsRemoteMeeting, value))
            {
                OnPropertyChanged(nameof(CanStartMeeting));
                OnPropertyChanged(nameof(CanScheduleMeeting));
                OnPropertyChanged(nameof(CanShareMeeting));
            }
        }
    }

    /// <summary>
    /// Stays false while the online Engage qualification is pending. The four re-raised checks
    /// update once it completes.
    /// </summary>
    public bool IsUserEngageCheckComplete
    {
        get => _IsUserEngageCheckComplete;
        private set
        {
            if (SetProperty(ref _IsUserEngageCheckComplete, value))
            {
                OnPropertyChanged(nameof(CanStartMeeting));
                OnPropertyChanged(nameof(CanScheduleMeeting));
                OnPropertyChanged(nameof(CanRescheduleMeeting));
                OnPropertyChanged(nameof(CanRetrySchedulingMeeting));
            }
        }
    }

    public string MessageStartingRemoteMeeting => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CLM_INITIATING_CALL, MessageCatalogConstants.MSG_CAT_CLM, "Initiating Call...");

    public VMRemoteMeetingSection RemoteMeetingSection { get; }

    /// <summary>
    /// Every RemoteMeetingUtils call in this class goes through the call report's instance, which
    /// is read again on each access.
    /// </summary>
    public IScheduleRemoteMeetingUtils RemoteMeetingUtils => CallReport.RemoteMeetingUtils;

    public bool ScheduleRemoteMeetingBusy
    {
        get => _scheduleRemoteMeetingBusy;
        set => SetProperty(ref _scheduleRemoteMeetingBusy, value);
    }

    public string ScheduleRemoteMeetingBusyMessage => MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_SCHEDULING",
        MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Schedule Engage Meeting");

    /// <summary>
    /// Returns false for PromoMats calls, blocked Engage calls, a missing baseline or a missing
    /// user; otherwise it defers to RemoteMeetingUtils with the Engage qualification. Passing true
    /// treats a group unique child as if it were not one. With the default false and
    /// IsGroupUniqueChild true, the utils receive true.
    /// </summary>
    public bool CanRescheduleMeeting(bool allowRescheduleForGroupUniqueChild = false)
    {
        if (Call == null)
        {
            return false;
        }

        if (Call.RemoteMeetingType == RemoteMeetingType.PromoMats)
        {
            return false;
        }

        if (Call.RemoteMeetingType == RemoteMeetingType.Engage && Call.IsEngageMeetingBlocked)
        {
            return false;
        }

        // Both baseline values stay null until InitAsync finds a meeting record or a group unique
        // child, so rescheduling is refused before then.
        if (_initialCallDateTime == null && _initialRemoteMeetingAttendees == null)
        {
            // No Initial Call Date and Attendees to work with
            return false;
        }

        string userId = _metadataProvider.GetUserInfo()?.userId;
        if (string.IsNullOrEmpty(userId))
        {
            return false;
        }

        var isGroupUniqueChild = !allowRescheduleForGroupUniqueChild && IsGroupUniqueChild;
        if (!RemoteMeetingUtils.CanRescheduleMeeting(userId, Call, CallReport.Parent?.Call, RemoteMeeting,
            CallReport.DescrPageControl, isGroupUniqueChild, UserQualifiedForRemoteMeeting))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Counterpart of CanRescheduleMeeting for PromoMats calls only. It has no blocked check and
    /// passes the MS Teams qualification to the same RemoteMeetingUtils.CanRescheduleMeeting.
    /// </summary>
    public bool CanRescheduleMSTeamsMeeting(bool allowRescheduleForGroupUniqueChild = false)
    {
        if (Call == null)
        {
            return false;
        }

        if (!(Call.RemoteMeetingType == RemoteMeetingType.PromoMats))
        {
            return false;
        }

        if (_initialCallDateTime == null && _initialRemoteMeetingAttendees == null)
        {
            // No Initial Call Date and Attendees to work with
            return false;
        }

        string userId = _metadataProvider.GetUserInfo()?.userId;

        if (string.IsNullOrEmpty(userId))
        {
            return false;
        }

        var isGroupUniqueChild = !allowRescheduleForGroupUniqueChild && IsGroupUniqueChild;
        if (!RemoteMeetingUtils.CanRescheduleMeeting(userId, Call, CallReport.Parent?.Call, RemoteMeeting,
            CallReport.DescrPageControl, isGroupUniqueChild, UserQualifiedForMSTeamsRemoteMeeting))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Resets the busy flags and drops any edit or share view models. It does not touch the meeting
    /// record or the baseline.
    /// </summary>
    public void Cleanup()
    {
        ScheduleRemoteMeetingBusy = false;
        IsStartingRemoteMeeting = false;
        RemoteMeetingEngageEdit = null;
        RemoteMeetingMSTeamsEdit = null;
        RemoteMeetingMSTeamsShare = null;
    }

    /// <summary>
    /// Removes from the server each baseline attendee that is no longer in the current scheduled,
    /// attending set. Example: with baseline A, B, C and current A, C, B's call id is missing, so
    /// B's local ids are cleared and DeleteAttendeeAsync runs for B's url id. Returns whether any
    /// local fields were cleared. Returns false when there is no external meeting id or no
    /// baseline.
    /// </summary>
    public async Task<bool> DeleteRemoteMeetingAttendeesAsync()
    {
        string meetingId = RemoteMeeting?.vexternal_id__v;

        if (string.IsNullOrEmpty(meetingId))
        {
            return false;
        }

        if (_initialRemoteMeetingAttendees == null)
        {
            return false;
        }

        // Only attending attendees that already carry a per-attendee id count as current, so a
        // baseline attendee now marked not attending is removed as well.
        HashSet<string> currentAttendees = [.. GetAttendeesForRemoteMeeting(true, true).Select(i => i.AttendeeCallObject.id)];
        bool dataModified = false;
        foreach (ICallEntity initialAttendee in _initialRemoteMeetingAttendees)
        {
            MCall attendeeCall = initialAttendee.AttendeeCallObject;

            if (attendeeCall != null)
            {
                string attendeeCallId = attendeeCall.id;
                string urlId = attendeeCall.tortenex_remote_meeting_id__v;
                if (!string.IsNullOrEmpty(attendeeCallId) &&
                    !string.IsNullOrEmpty(urlId) &&
                    !currentAttendees.Contains(attendeeCallId))
                {
                    // For CallEntity
                    await ThreadingUtil.RunOnUIAsync(() =>
                    {
                        attendeeCall.tortenex_remote_meeting_id__v = null;
                        attendeeCall.cobrowse_url_participant__v = null;
                    });
                    dataModified = true;

                    RemoteMeetingUtils.LogAction("Delete Attendee",
                        $"Delete attendee {urlId}", Call.id);
                    (bool success, string error) = await RemoteMeetingUtils.DeleteAttendeeAsync(meetingId, urlId);
                    if (success)
                    {
                        RemoteMeetingUtils.LogAction("Delete Attendee",
                            $"Delete attendee {urlId} complete", Call.id);
                    }
                    else
                    {
                        RemoteMeetingUtils.LogAction("Delete Attendee",
                            $"Delete attendee {urlId} failed: {error}", Call.id);
                        // The first failed delete ends the loop, and later removed attendees are
                        // not processed in this call. The return value still reports the fields
                        // already cleared.
                        return dataModified;
                    }
                }
            }
        }

        return dataModified;
    }

    /// <summary>
    /// PromoMats calls open the MS Teams edit view model and wait until it finishes. Blocked Engage
    /// calls only show the not-supported message. All other calls save and sync with the server,
    /// and the modal opens after the reload.
    /// </summary>
    public async Task EditRemoteMeetingAsync()
    {
        if (Call.RemoteMeetingType == RemoteMeetingType.PromoMats)
        {
            RemoteMeetingMSTeamsEdit = new VMRemoteMeetingMSTeamsEdit(Call, RemoteMeeting
               , DataServiceFactory.GetInstance(), RemoteMeetingUtils);

            await RemoteMeetingMSTeamsEdit.WaitAsync();
            RemoteMeetingMSTeamsEdit = null;
        }
        else
        {
            if (Call.IsEngageMeetingBlocked)
            {
                RemoteMeetingSection.ShowMsgNotSupportEnageMeeting = true;
                return;
            }
            // A false result also comes from a failed save or a failed server update, and the
            // modal is opened in those cases too.
            if (!await UpdateRemoteMeetingWithServerAndReloadAsync(true, true))
            {
                // If there was no need to do a save then we won't get a save callback.
                // Make sure the modal is shown in this special case.
                await ShowRemoteMeetingModalAsync();
            }
        }
    }

    /// <summary>
    /// Returns at once without a meeting record or data service. The modal receives the scheduled
    /// attending attendees, and the property stays set until its WaitAsync completes.
    /// </summary>
    public async Task ShowRemoteMeetingModalAsync()
    {
        if (RemoteMeeting == null || CallReport.RemoteMeetingDataSvc == null)
        {
            return;
        }

        var attendees = GetAttendeesForRemoteMeeting(true, true);
        RemoteMeetingEngageEdit = new VMRemoteMeetingEngageEdit(Call, attendees,
            RemoteMeeting, CallReport.RemoteMeetingDataSvc, RemoteMeetingUtils, _tortenexMessagePopupUtils, CallReport);

        await RemoteMeetingEngageEdit.WaitAsync();
        RemoteMeetingEngageEdit = null;
    }

    /// <summary>
    /// Lazily yields the attendees that matter for the meeting. A person call's primary entity
    /// always comes first, whatever the two flags are. Other attendees must match the attending
    /// flag, be a person account or user, have an attendee call object and, when meetingScheduled
    /// is true, already carry a per-attendee meeting id. Example: an attending user without an id
    /// is yielded for (false, true) and skipped for (true, true). Each enumeration re-reads
    /// CallReport.Attendees.
    /// </summary>
    public IEnumerable<ICallEntity> GetAttendeesForRemoteMeeting(bool meetingScheduled, bool attending)
    {
        if (CallReport.IsPersonCall() && CallReport.Entity != null)
        {
            // Note: In Desktop, clm_presentation2__v objects aren't stored in the call.attendees__v array, unlike Mobile,
            // so we manually add the primary attendee in this case.
            yield return CallReport.Entity;
        }

        if (CallReport.Attendees != null)
        {
            foreach (ICallEntity attendee in CallReport.Attendees)
            {
                if (attendee.Attending != attending)
                {
                    continue;
                }

                if ((attendee.IsPersonAccount || attendee.EntityType == eCallEntityType.User) &&
                    (attendee.AttendeeCallObject != null) &&
                    (!meetingScheduled || !string.IsNullOrEmpty(attendee.AttendeeCallObject.tortenex_remote_meeting_id__v)))
                {
                    yield return attendee;
                }
            }
        }
    }

    /// <summary>
    /// Returns (success, dataModified, status). Registers attending attendees that have no
    /// per-attendee id yet and writes the server's data back onto their call objects. With no
    /// external meeting id or no new attendees, it reports success with no change. On failure, the
    /// third item carries the response status code, which the caller compares with "Forbidden".
    /// </summary>
    public async Task<(bool, bool, string)> GetRemoteMeetingDataForNewAttendeesAsync()
    {
        string meetingId = RemoteMeeting?.vexternal_id__v;
        if (string.IsNullOrEmpty(meetingId))
        {
            return (true, false, string.Empty);
        }

        IEnumerable<ICallEntity> currentAttendees = GetAttendeesForRemoteMeeting(meetingScheduled: false, attending: true);
        // Materialized into a list so the index positions used below stay fixed while the response
        // is matched against them.
        List<ICallEntity> newAttendees = [.. currentAttendees.Where(i => i.AttendeeCallObject != null && string.IsNullOrEmpty(i.AttendeeCallObject.tortenex_remote_meeting_id__v))];
        if (!newAttendees.Any())
        {
            return (true, false, string.Empty);
        }

        var attendeesAddRequest = new DataModelsShared.RemoteMeeting.AttendeesAddRequest()
        {
            Attendees = newAttendees.Select(i => RemoteMeetingUtils.CreateAttendee(i.Entity)).ToList(),
        };

        RemoteMeetingUtils.LogAction("Add Attendees", "Add attendees", Call.id);
        (bool success, string error, DataModelsShared.RemoteMeeting.AttendeesAddResponse attendeesAddResponse) =
            await RemoteMeetingUtils.AddAttendeesAsync(attendeesAddRequest, meetingId);
        if (!success)
        {
            RemoteMeetingUtils.LogAction("Add Attendees", $"Add attendee failed: {error}", Call.id);
            return (false, false, attendeesAddResponse?.StatusCode ?? "Null StatusCode");
        }
        else
        {
            RemoteMeetingUtils.LogAction("Add Attendees", $"Add attendee complete", Call.id);
        }

        // A successful call whose data lists no attendees counts as success without change.
        if (attendeesAddResponse.Data?.Attendees?.Any() != true)
        {
            return (true, false, string.Empty);
        }

        // Response attendees are matched to the request by position, and the loop stops at the
        // shorter list. Example: three new attendees and two returned entries update only the
        // first two call objects.
        for (int i = 0; i < newAttendees.Count && i < attendeesAddResponse.Data.Attendees.Count; i++)
        {
            MCall attendeeCall = newAttendees[i].AttendeeCallObject;
            DataModelsShared.RemoteMeeting.AttendeeResponse responseAttendee = attendeesAddResponse.Data.Attendees[i];
            if (attendeeCall != null)
            {
                await ThreadingUtil.RunOnUIAsync(() =>
                {
                    // Attendees of type "CRM" get their participant url cleared. All others get
                    // the join url, or an empty string when none was returned.
                    if (responseAttendee.Type != "CRM")
                    {
                        attendeeCall.cobrowse_url_participant__v = responseAttendee.JoinUrl ?? string.Empty;
                    }
                    else
                    {
                        attendeeCall.cobrowse_url_participant__v = null;
                    }
                    attendeeCall.tortenex_remote_meeting_id__v = responseAttendee.UrlIdentifier ?? string.Empty;
                });
            }
        }

        return (true, true, string.Empty);
    }

    /// <summary>
    /// Fire-and-forget wrapper; this method does not observe exceptions from InitAsync.
    /// </summary>
    public void Init()
    {
        _ = InitAsync();
    }

    public async Task InitAsync()
    {
        // While a meeting is already running, the subscription clears the flag the first time the
        // utils report it inactive, then ends through Take(1).
        if (RemoteMeetingUtils.IsMeetingActive)
        {
            IsRemoteMeetingActive = true;
            RemoteMeetingUtils.IsMeetingActiveObservable
                .Where(isActive => isActive == false)
                .Take(1)
                .Subscribe(_ => { IsRemoteMeetingActive = false; });
        }

        IsRemoteMeetingActive = RemoteMeetingUtils.IsMeetingActive;

        // The attendee baseline is taken only when a meeting record exists. The date baseline is
        // also taken for group unique children.
        if (RemoteMeeting != null)
        {
            UpdateInitialRemoteMeetingAttendees();
        }

        if (RemoteMeeting != null || IsGroupUniqueChild)
        {
            _initialCallDateTime = Call?.call_datetime__v;
        }

        string userId = GetUserIdAndName()?.Item1;

        // The Engage check is split in two. A locally qualified user leaves
        // IsUserEngageCheckComplete false until PostInitAsync finishes. An unqualified user
        // completes it at once, with UserQualifiedForRemoteMeeting left false.
        _userQualifiedForRemoteMeetingLocal = !string.IsNullOrEmpty(userId) && // has a userId
            RemoteMeetingUtils.UserRequirementsSatisfiedLocal(userId);

        UserQualifiedForMSTeamsRemoteMeeting = !string.IsNullOrEmpty(userId) && RemoteMeetingUtils.UserRequirementsSatisfiedLocal(userId, true);

        IsUserEngageCheckComplete = _userQualifiedForRemoteMeetingLocal ? false : true;
        // Not awaited, so InitAsync returns before the online check and the startup actions
        // finish.
        _ = PostInitAsync(userId);
    }

    /// <summary>
    /// After the qualification step, runs the edit-mode server sync, then at most one startup
    /// action chosen by the call report's flags. The order is: start, join, meet now, schedule, MS
    /// Teams schedule, MS Teams meet now, switch to Engage, switch to MS Teams. A failed
    /// precondition skips the chosen action without trying later flags.
    /// </summary>
    private async Task PostInitAsync(string userId)
    {
        if (_userQualifiedForRemoteMeetingLocal)
        {
            if (MUser.LoginUser?._remote_meeting_start_from_crm_online__v ?? false)
            {
                // For Engag meetings, in online mode we need to use the local user qualification check (as we need
                // dm roles from MLocalCache and we can't query MLocalCache without a sync id in online mode) - unless
                // we aren't checking settings dynamically from the server. In that case we can use the online user
                // qualification check result.
                UserQualifiedForRemoteMeeting = true;
            }
            else
            {
                UserQualifiedForRemoteMeeting = await RemoteMeetingUtils.UserRequirementsSatisfiedOnlineAsync(userId);
            }

            IsUserEngageCheckComplete = true;
        }

        // NOTE: this must be done after the UserQualifiedForRemoteMeeting property is finished updating or the
        // modal will attempt to schedule the meeting if user qualification is still in progress.
        if (CallReport.OpenRemoteMeetingModalOnInitialize)
        {
            await ShowRemoteMeetingModalAsync();
        }

        if (CallReport.IsEditMode())
        {
            // NOTE: this only executes when opening an engage meeting or msTeams meeting call for the first time and the call is saved as draft or has never been saved before 
            if (CanRetrySchedulingMeeting)
            {
                _ = ScheduleRemoteMeetingAsync(false);
            }
            else if (CanRescheduleMeeting())
            {
                // Unscheduled meetings require specific actions to update with server.
                _ = UpdateRemoteMeetingWithServerAndReloadAsync(false, false);
            }
        }

        if (CallReport.ShouldStartMeetingOnInitialize || CallReport.ShouldStartMSTeamsMeetingOnInitialize)
        {
            if (!CanStartMeeting)
            {
                RemoteMeetingUtils.LogAction("Meet Now", "Cannot start meeting", Call.id);
                return;
            }

            _ = StartRemoteMeetingAsync(true, false);
        }
        else if (CallReport.ShouldJoinMeetingOnInitialize)
        {
            if (!CanJoinMeeting)
            {
                RemoteMeetingUtils.LogAction("Join", "Cannot join meeting", Call.id);
                return;
            }

            _ = JoinRemoteMeetingAsync();
        }
        else if (CallReport.ShouldMeetNowOnInitialize)
        {
            if (CanScheduleMeeting)
            {
                _ = ScheduleRemoteMeetingAsync(isMeetingNowActive: true);
            }
        }
        else if (CallReport.ShouldScheduleMeetingOnInitialize)
        {
            // Schedules only when the call has no meeting type set yet.
            if (CanScheduleMeeting && Call.RemoteMeetingType == RemoteMeetingType.None)
            {
                _ = ScheduleRemoteMeetingAsync(false);
            }
        }
        else if (CallReport.ShouldScheduleMSTeamsMeetingOnInitialize)
        {
            if (CallReport.CanScheduleMSTeamsMeeting)
            {
                _ = CallReport.ScheduleMSTeamsActionAsync(false);
            }
        }
        else if (CallReport.ShouldMeetNowMSTeamsOnInitialize)
        {
            if (CallReport.CanScheduleMSTeamsMeeting)
            {
                _ = CallReport.ScheduleMSTeamsActionAsync(true);
            }
        }
        else if (CallReport.ShouldSwitchToEngageOnInitialize)
        {
            _ = CallReport.SwitchToEngageAsync();
        }
        else if (CallReport.ShouldSwitchToMSTeamsOnInitialize)
        {
            _ = CallReport.SwitchToMSTeamsAsync();
        }
    }

    /// <summary>
    /// Returns (success, dataModified) for the call's own meeting. A group unique child does not
    /// contact the server: it marks the parent's meeting unscheduled and reports success without
    /// change.
    /// </summary>
    public async Task<(bool, bool)> RescheduleRemoteMeetingAsync()
    {
        RemoteMeetingUtils.LogAction("Reschedule", "Reschedule remote meeting", Call.id);

        if (IsGroupUniqueChild)
        {
            CallReport.Parent?.RemoteMeetingVM?.SetRemoteMeetingUnscheduled();
            return (true, false);
        }

        (bool success, string error, bool dataModified) = await DoRescheduleRemoteMeetingAsync(Call.RemoteMeetingType, RemoteMeeting);

        // Always update both the engage meeting and the msteams meeting together.
        RemoteMeetingType remoteMeetingType = Call.RemoteMeetingType == RemoteMeetingType.PromoMats ? RemoteMeetingType.Engage : RemoteMeetingType.PromoMats;
        // The counterpart is found by the opposite type: a PromoMats call updates its Engage
        // record, and any other call updates its MS Teams record. The counterpart's outcome is not
        // part of the returned result.
        string externalRemoteMeetingId = remoteMeetingType == RemoteMeetingType.PromoMats ? Call.ms_teams_remote_meeting__v : Call.remote_meeting__v;
        MRemoteMeeting remoteMeeting = DataServiceUtils.GetObjectFromId("remote_meeting__v", externalRemoteMeetingId) as MRemoteMeeting;

        if (externalRemoteMeetingId != null && remoteMeeting != null)
        {
            await DoRescheduleRemoteMeetingAsync(remoteMeetingType, remoteMeeting);
        }

        if (success)
        {
            // The baseline moves only on success, so after a failed reschedule the dates still
            // differ and the next sync tries again.
            _initialCallDateTime = Call.call_datetime__v;
            RemoteMeetingUtils.LogAction("Reschedule", "Reschedule remote meeting complete", Call.id);
        }
        else
        {
            RemoteMeetingUtils.LogAction("Reschedule", $"Reschedule remote meeting failed: {error}", Call.id);
        }

        return (success, dataModified);
    }

    /// <summary>
    /// Returns true only when a change was saved and a page reload was requested;
    /// EditRemoteMeetingAsync reads that as the modal opening after reload. PromoMats calls skip
    /// the server update and save only when switching from MS Teams.
    /// </summary>
    public async Task<bool> UpdateRemoteMeetingWithServerAndReloadAsync(bool shouldSaveCall,
        bool openRemoteMeetingModal, bool isSwitchFromMSTeams = false)
    {
        if (RemoteMeeting == null || CallReport.RemoteMeetingDataSvc == null)
        {
            return false;
        }

        (bool success, bool dataModified, string error) = (true, false, string.Empty);
        // The finally block restores the busy flag and the save callbacks, including on the early
        // return after a refused save.
        try
        {
            ScheduleRemoteMeetingBusy = true;

            // Do not perform the staggered remote meeting actions in OnSaveComplete in VMCallReport.
            CallReport.PerformRemoteMeetingActionsOnCallSave = false;

            RemoteMeetingSection.ResetStatus();
            // A refused save stops here with false, before any server request.
            if (shouldSaveCall && !CallReport.SaveWithoutNavigation())
            {
                return false;
            }

            if (Call.RemoteMeetingType != RemoteMeetingType.PromoMats)
            {
                (success, dataModified, error) = await UpdateRemoteMeetingWithServerAsync();
            }

            // The non-short-circuit | evaluates both operands. A switch from MS Teams forces a
            // save and a reload even when the server reported no change.
            if (dataModified | isSwitchFromMSTeams)
            {
                CallReport.DoSave(true);
            }
        }
        finally
        {
            // Perform the actions in OnSaveComplete again after the remote meeting update has completed.
            CallReport.PerformRemoteMeetingActionsOnCallSave = true;
            ScheduleRemoteMeetingBusy = false;
        }

        if (!success)
        {
            // A "Forbidden" status shows the schedule warning; every other failure shows the
            // default error.
            RemoteMeetingSection.UpdateStatus(RemoteMeetingStatus.Error,
                error == "Forbidden" ? RemoteMeetingSection.MessageScheduleWarning : RemoteMeetingSection.MessageDefaultError);
            return false;
        }

        if (dataModified | isSwitchFromMSTeams)
        {
            CallReport.ReloadPageAfterSchedulingRemoteMeeting(false, openRemoteMeetingModal);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reports success without change when the call may not be rescheduled; group unique children
    /// are treated as eligible. Reschedules when the call date has moved from the baseline or the
    /// record is not yet scheduled. Then, for non-PromoMats calls with a baseline, it deletes
    /// removed attendees and registers new ones. The tuple combines both success flags, any
    /// modification and the attendee status string.
    /// </summary>
    public async Task<(bool RemoteMeetingScheduled, bool, string)> UpdateRemoteMeetingWithServerAsync()
    {
        if ((Call.RemoteMeetingType != RemoteMeetingType.PromoMats && !CanRescheduleMeeting(true)) ||
            (Call.RemoteMeetingType == RemoteMeetingType.PromoMats && !CanRescheduleMSTeamsMeeting(true)))
        {
            return (true, false, string.Empty);
        }

        MRemoteMeeting remoteMeeting = RemoteMeeting;
        if (remoteMeeting == null)
        {
            return (true, false, string.Empty);
        }

        (bool success, bool dataModified) rescheduleResult = (true, false);
        (bool success, bool dataModified, string error) updateAttendeeResult = (true, false, string.Empty);
        bool dataModifiedOnDelete = false;

        // Example: a baseline of 10:00 against a call now at 11:00 triggers a reschedule. A null
        // baseline triggers one only when scheduled__v is false.
        if ((_initialCallDateTime.HasValue && _initialCallDateTime != Call.call_datetime__v) || remoteMeeting.scheduled__v == false)
        {
            rescheduleResult = await RescheduleRemoteMeetingAsync();
        }

        if (_initialRemoteMeetingAttendees != null && Call.RemoteMeetingType != RemoteMeetingType.PromoMats)
        {
            dataModifiedOnDelete = await DeleteRemoteMeetingAttendeesAsync();
            updateAttendeeResult = await GetRemoteMeetingDataForNewAttendeesAsync();
            if (updateAttendeeResult.success)
            {
                // The baseline is refreshed only after new attendees were registered, so the next
                // comparison starts from the attendees that now carry ids.
                UpdateInitialRemoteMeetingAttendees();
            }
        }

        return (rescheduleResult.success && updateAttendeeResult.success,
            rescheduleResult.dataModified || updateAttendeeResult.dataModified | dataModifiedOnDelete, updateAttendeeResult.error);

    }

    /// <summary>
    /// Saves through the call report's remote meeting data service, and returns false when that
    /// service is missing.
    /// </summary>
    public bool SaveRemoteMeeting(MRemoteMeeting remoteMeeting)
    {
        IDataService svc = CallReport.RemoteMeetingDataSvc;
        if (svc == null)
        {
            return false;
        }

        return svc.Save(remoteMeeting, new HashSet<string>());
    }

    /// <summary>
    /// Validates the call report first and returns false on failure, without logging. The busy flag
    /// wraps only the server work and is cleared even on exceptions. On success, meet now starts
    /// the meeting without awaiting it, and a plain schedule reloads the page. On failure, the
    /// section shows the warning for a "Forbidden" status and the default error otherwise.
    /// </summary>
    public async Task<bool> ScheduleRemoteMeetingAsync(bool isMeetingNowActive, bool isSwitchFromMSTeams = false, string meetingNameOverride = null, DateTime? callDateTimeOverride = null)
    {
        if (!CallReport.Validate(false, true))
        {
            return false;
        }

        string action = isMeetingNowActive ? "Meet Now" : "Schedule";
        RemoteMeetingUtils.LogAction(action, "Schedule meeting", Call.id);

        string remoteMeetingId = string.Empty;
        bool success = false;
        string error = remoteMeetingId;
        string status = string.Empty;
        try
        {
            ScheduleRemoteMeetingBusy = true;
            (success, error, status) = await DoScheduleRemoteMeetingAsync(isSwitchFromMSTeams, meetingNameOverride, callDateTimeOverride);
        }
        finally
        {
            ScheduleRemoteMeetingBusy = false;
        }

        if (success)
        {
            RemoteMeetingUtils.LogAction(action, "Schedule meeting complete", Call.id);
            if (isMeetingNowActive)
            {
                StartRemoteMeetingAsync(true, false);
            }
            else
            {
                // NOTE:  Reset so that the UpdateRemoteMeetingWithServerAndReloadAsync will happen on reload
                CallReport.ReloadPageAfterSchedulingRemoteMeeting(false, false);
            }
        }
        else
        {
            RemoteMeetingUtils.LogAction(action, $"Schedule meeting failed: {error}", Call.id);
            if (RemoteMeetingSection != null)
            {
                RemoteMeetingSection.UpdateStatus(RemoteMeetingStatus.Error,
                    status == "Forbidden" ? RemoteMeetingSection.MessageScheduleWarning : RemoteMeetingSection.MessageDefaultError);
            }
        }

        return success;
    }

    /// <summary>
    /// A group unique child's reschedule calls this on the parent. It clears the scheduled flag and
    /// time only when one of them is set, then saves. On a successful save it refreshes the
    /// section's options on the UI thread. Nothing changes when rescheduling is not allowed here.
    /// </summary>
    public void SetRemoteMeetingUnscheduled()
    {
        MRemoteMeeting remoteMeeting = RemoteMeeting;
        if (remoteMeeting == null)
        {
            return;
        }

        if (!CanRescheduleMeeting(false))
        {
            return;
        }

        if (remoteMeeting.scheduled__v || remoteMeeting.scheduled_datetime__v != null)
        {
            remoteMeeting.scheduled__v = false;
            remoteMeeting.scheduled_datetime__v = null;
            if (!SaveRemoteMeeting(remoteMeeting))
            {
                RemoteMeetingUtils.LogAction("Reschedule", "Reset RemoteMeeting scheduled", Call.id);
            }
            else
            {
                ThreadingUtil.RunOnUI(() =>
                {
                    RemoteMeetingSection?.UpdateOptions();
                });
            }
        }
    }

    /// <summary>
    /// The network wrapper comes from the service locator, and a missing wrapper counts as offline.
    /// IsRemoteMeetingActive stays true for the whole meeting, because the inner call waits for it
    /// to end. The finally clears it even on exceptions, which restores the start and join actions.
    /// </summary>
    public async Task<bool> StartRemoteMeetingAsync(bool isMeetNowActive, bool shouldSave)
    {
        var networkWrapper = CommonServiceLocator.ServiceLocator.Current.GetInstance<MelneDor.Common.Wrappers.INetworkWrapper>();
        if (networkWrapper?.IsNetworkAvailable() != true)
        {
            await ShowNoInternetDialogAsync();
            return false;
        }

        if (shouldSave)
        {
            if (!CallReport.SaveWithoutNavigation())
            {
                return false;
            }
        }

        IsRemoteMeetingActive = true;
        try
        {
            string action = isMeetNowActive ? "Meet Now" : "Schedule";
            RemoteMeetingUtils.LogAction(action, "Start meeting", Call.id);
            (bool success, string error, string userMessage) = await DoStartRemoteMeetingAndWaitForEndAsync();

            if (success)
            {
                RemoteMeetingUtils.LogAction(action, "Start meeting complete", Call.id);
                // Only records whose IsIdMobile is true get the start time written and saved.
                if (RemoteMeeting?.IsIdMobile ?? false)
                {
                    RemoteMeeting.latest_meeting_start_datetime__v = DateTime.Now;
                    SaveRemoteMeeting(RemoteMeeting);
                }
            }
            else
            {
                RemoteMeetingUtils.LogAction(action, $"Start meeting failed: {error}", Call.id);

                string title = MessageManager.getMessageCatalogWithDefault("CANNOT_START_REMOTE_MEETING",
                    MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Cannot start meeting");

                // The message prefers the user-facing text. For a meeting that ended
                // unsuccessfully, that text is the end reason from the meeting task.
                string message = !string.IsNullOrEmpty(userMessage) ? userMessage : error;
                if (!string.IsNullOrEmpty(message) && _tortenexMessagePopupUtils != null)
                {
                    await _tortenexMessagePopupUtils.ShowMessageAsync(message, title);
                }
            }

            return success;
        }
        finally
        {
            IsRemoteMeetingActive = false;
        }
    }

    /// <summary>
    /// PromoMats calls go through StartRemoteMeetingAsync, which opens the meeting link. Other
    /// calls need the network and then wait in DoJoinRemoteMeetingAndWaitForEndAsync until the
    /// meeting ends, with the same active flag and error dialog handling as a start.
    /// </summary>
    public async Task<bool> JoinRemoteMeetingAsync()
    {
        if (Call?.RemoteMeetingType == RemoteMeetingType.PromoMats)
        {
            return await StartRemoteMeetingAsync(false, false);
        }

        var networkWrapper = CommonServiceLocator.ServiceLocator.Current.GetInstance<MelneDor.Common.Wrappers.INetworkWrapper>();
        if (networkWrapper?.IsNetworkAvailable() != true)
        {
            await ShowNoInternetDialogAsync();
            return false;
        }

        IsRemoteMeetingActive = true;
        try
        {
            RemoteMeetingUtils.LogAction("Join", "Join meeting", Call.id);
            (bool success, string error, string userMessage) = await DoJoinRemoteMeetingAndWaitForEndAsync();

            if (success)
            {
                RemoteMeetingUtils.LogAction("Join", "Join meeting complete", Call.id);
            }
            else
            {
                RemoteMeetingUtils.LogAction("Join", $"Join meeting failed: {error}", Call.id);

                string title = MessageManager.getMessageCatalogWithDefault("CANNOT_START_REMOTE_MEETING",
                    MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Cannot start meeting");

                string message = !string.IsNullOrEmpty(userMessage) ? userMessage : error;
                if (!string.IsNullOrEmpty(message) && _tortenexMessagePopupUtils != null)
                {
                    await _tortenexMessagePopupUtils.ShowMessageAsync(message, title);
                }
            }

            return success;
        }
        finally
        {
            IsRemoteMeetingActive = false;
        }
    }

    /// <summary>
    /// Needs both the meeting's external id and the call's own per-user meeting id. After a
    /// successful join, the local call is sent to the host app and the method waits for the meeting
    /// task. It then navigates to a fresh view of the call and returns the end reason as the third
    /// item. Exceptions become a failure carrying the exception text.
    /// </summary>
    async Task<(bool success, string error, string userMessage)> DoJoinRemoteMeetingAndWaitForEndAsync()
    {
        try
        {
            string remoteMeetingId = RemoteMeeting?.vexternal_id__v;
            string tortenexRemoteMeetingId = Call?.tortenex_remote_meeting_id__v;
            if (string.IsNullOrEmpty(remoteMeetingId) || string.IsNullOrEmpty(tortenexRemoteMeetingId))
            {
                return (false, "Null remoteMeetingId", string.Empty);
            }

            (string userId, string firstName, string userName)? userIdAndName = GetUserIdAndName();
            if (userIdAndName == null)
            {
                return (false, "UserData not found", string.Empty);
            }

            var joinMeetingRequest = new DataModelsShared.RemoteMeeting.JoinMeetingRequest
            {
                ObjectId = Call.id,
                ObjectMobileId = Call.mobile_id__v,
                MeetingId = remoteMeetingId,
                TortenexMeetingId = tortenexRemoteMeetingId,
                Password = RemoteMeeting?.meeting_password__v,
                UserId = userIdAndName.Value.userId,
                UserName = userIdAndName.Value.userName,
                RemoteMeetingId = RemoteMeeting?.id
            };

            (bool success, string error, string userMessage, Task<(bool success, string endReason)> meetingTask) =
                            await RemoteMeetingUtils.JoinMeetingAsync(joinMeetingRequest);
            if (!success)
            {
                return (success, error, userMessage);
            }

            // Meeting was successfully joined. Now wait until the meeting ends.
            // During this time, a new call is presented on top of the call report to record the report and to export feedback.
            // This call report instance is not related with the selected call instance.
            // The purpose is to allow user to complete the call to record and export while the meeting is still running.
            // Once the call is completed, the new call instance will be navigated at the top.
            // Till then, the meeting shall be blocked from running.
            await CallReport.SendLocalCallToHostApp(true);
            (bool meetingEndSuccess, string meetingEndReason) = await meetingTask;
            await NavigateBackToCallReportAfterAttendeeJoinAsync();
            return (meetingEndSuccess, string.Empty, meetingEndReason);
        }
        catch (Exception ex)
        {
            return (false, $"Exception: {ex}", string.Empty);
        }
    }

    /// <summary>
    /// Builds a new VMCallReport in view state for the same call id, on the UI thread. Nothing
    /// happens when the id is empty or the builder returns another type.
    /// </summary>
    private async Task NavigateBackToCallReportAfterAttendeeJoinAsync()
    {
        if (string.IsNullOrEmpty(Call?.id))
        {
            return;
        }

        await ThreadingUtil.RunOnUIAsync(() =>
        {
            VMCallReport callReport = CommonServiceLocator.ServiceLocator.Current
                .GetInstance<IViewModelBuilder>()
                .CreateInstance(Call.id, "call2__v", Call.object_type__v, eObjectState.View) as VMCallReport;
            if (callReport != null)
            {
                // Calling Navigate will replace the remote meeting call in the MainViewModel.Workspace.Documents,
                // and Remove the current one. If we used back navigation instead, the call report would be on the render cache,
                // but it would not be added to the MWorkspace. It's not directly used for anything, but InterceptNavigation
                // in VMCallReport.cs would block sharing (via InitializeMDAndBroadcast).
                // User would be able to share but not able to save the call.
                CommonServiceLocator.ServiceLocator.Current
                    .GetInstance<INavigationService>()
                    .Navigate("call2__v", callReport);
            }
        });
    }

    /// <summary>
    /// The catalog lookups fall back to the given defaults. Without a popup utility, no dialog
    /// appears.
    /// </summary>
    private async Task ShowNoInternetDialogAsync()
    {
        string title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CLM_NO_INTERNET_CONNECTION_TITLE,
            MessageCatalogConstants.MSG_CAT_CLM, "No Internet Connection");
        string message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CLM_NO_INTERNET_CONNECTION_MESSAGE,
            MessageCatalogConstants.MSG_CAT_CLM, "Make sure your device is connected to the internet.");

        if (_tortenexMessagePopupUtils != null)
        {
            await _tortenexMessagePopupUtils.ShowMessageAsync(message, title);
        }
    }

    /// <summary>
    /// Returns (success, error, dataModified) for one record. For PromoMats, it sends an update
    /// with the meeting name, the call time in UTC in round-trip "o" format and the duration cast
    /// to int, defaulting to 30; success means a "SUCCESS" status. Example: a duration of 45.5 is
    /// sent as 45, and a null call time uses the current time. Other types send the schedule
    /// request built by RemoteMeetingUtils as an update.
    /// </summary>
    async Task<(bool success, string error, bool dataModified)> DoRescheduleRemoteMeetingAsync(RemoteMeetingType remoteMeetingType, MRemoteMeeting remoteMeeting)
    {
        if (remoteMeeting == null)
        {
            return (false, "null RemoteMeeting", false);
        }

        string meetingId = remoteMeeting.vexternal_id__v;
        if (string.IsNullOrEmpty(meetingId))
        {
            return (false, "null meeting id", false);
        }

        bool success = false;
        string error = string.Empty;

        if (remoteMeetingType == RemoteMeetingType.PromoMats)
        {
            IMSTeamsRemoteMeetingService msTeamsService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMSTeamsRemoteMeetingService>();
            DateTime startTime = (Call?.call_datetime__v ?? DateTime.Now).ToUniversalTime();
            var msTeamsUpdateRequest = new DataModelsShared.RemoteMeeting.MSTeamsUpdateRequest(remoteMeeting.meeting_name__v,
                startTime.ToString("o"), (int)(Call.duration__v ?? 30));

            DataModelsShared.RemoteMeeting.MSTeamsChangeResponse response = await msTeamsService.UpdateMSTeamsMeeting(meetingId, msTeamsUpdateRequest);
            success = response?.Status == "SUCCESS";
            if (!success)
            {
                error = $"{response?.Status} - {response?.ResponseCode}";
            }
        }
        else
        {
            DataModelsShared.RemoteMeeting.ScheduleMeetingRequest updateRequest = RemoteMeetingUtils.CreateScheduleMeetingRequest(Call, remoteMeeting, []);
            (success, error, _) = await RemoteMeetingUtils.UpdateMeetingAsync(updateRequest, meetingId);
        }

        bool dataModified = false;
        // The scheduled flag and time follow the outcome. The record is saved only when
        // SetScheduledAndScheduledDateTime reports a change, and a failed save turns the result
        // into a failure.
        if (success)
        {
            dataModified = remoteMeeting.SetScheduledAndScheduledDateTime(true, DateTime.Now);
        }
        else
        {
            dataModified = remoteMeeting.SetScheduledAndScheduledDateTime(false, null);
        }

        if (dataModified && !SaveRemoteMeeting(remoteMeeting))
        {
            return (false, "failed to save RemoteMeeting", false);
        }

        return (success, error, dataModified);
    }

    /// <summary>
    /// Returns (success, error, status). When no record exists, or when switching from MS Teams, it
    /// creates and links a new meeting record, marks the call Engage and saves the call. It then
    /// asks the server to schedule the meeting and copies the response into the record. The
    /// original type is captured first, so a failed schedule or a failed record save can restore it
    /// and save the call again.
    /// </summary>
    async Task<(bool success, string error, string status)> DoScheduleRemoteMeetingAsync(bool isSwitchFromMSTeams = false, string meetingNameOverride = null, DateTime? callDateTimeOverride = null)
    {
        RemoteMeetingType originalRemoteMeetingType = Call.RemoteMeetingType;
        try
        {
            IDataService dataSvc = CallReport.RemoteMeetingDataSvc;
            if (dataSvc == null)
            {
                return (false, "Null remoteMeetingDataSvc", string.Empty);
            }

            if (RemoteMeeting == null || isSwitchFromMSTeams)
            {
                (string userId, string firstName, string userName)? userIdAndName = GetUserIdAndName();
                if (userIdAndName == null)
                {
                    return (false, "User data not found", string.Empty);
                }

                (string userId, string userFullName, _) = userIdAndName.Value;
                string defaultRemoteMeetingName = GetDefaultRemoteMeetingName(userFullName);

                MRemoteMeeting remoteMeeting = RemoteMeetingUtils.CreateRemoteMeetingInCall(Call, userId, userFullName, defaultRemoteMeetingName);
                if (!string.IsNullOrWhiteSpace(meetingNameOverride))
                {
                    remoteMeeting.meeting_name__v = meetingNameOverride;
                }
                // The call is linked to the record, by id and by the remote_meeting__vr reference,
                // only after this save succeeds.
                if (!dataSvc.Save(remoteMeeting, new HashSet<string>()))
                {
                    return (false, "Failed to save the new RemoteMeeting", string.Empty);
                }

                Call.remote_meeting__v = remoteMeeting.id;
                Call.References["remote_meeting__vr"] = remoteMeeting;
                UpdateRemoteMeeting(remoteMeeting);
                Call.call2_status__v = "saved__v";

                if (CallReport is VMCallReport callReport)
                {
                    callReport.CommandName = KnownCommand.Save;
                }

                // The override replaces the call date before the call is saved and before the
                // schedule request is built from the call.
                if (callDateTimeOverride != null)
                {
                    Call.call_datetime__v = callDateTimeOverride;
                }

                Call.RemoteMeetingType = RemoteMeetingType.Engage;
                CallReport.DoSave(true);
            }

            DataModelsShared.RemoteMeeting.ScheduleMeetingRequest scheduleMeetingRequest = RemoteMeetingUtils.CreateScheduleMeetingRequest(Call, RemoteMeeting, []);
            (bool success, string error, DataModelsShared.RemoteMeeting.ScheduleMeetingResponse scheduleMeetingResponse) = await RemoteMeetingUtils.ScheduleMeetingAsync(scheduleMeetingRequest);

            // Only the meeting type is restored here. A record created above stays linked to the
            // call by id.
            if (!success)
            {
                Call.RemoteMeetingType = originalRemoteMeetingType;
                CallReport.DoSave(true);
                return (false, $"Received invalid response: {error}", scheduleMeetingResponse?.StatusCode ?? string.Empty);
            }

            // The response is copied into the record, including the external id that later update,
            // start, join and attendee requests read.
            var scheduleMeetingResponseData = scheduleMeetingResponse.Data;
            RemoteMeeting.meeting_id__v = scheduleMeetingResponseData.ZoomMeetingId;
            RemoteMeeting.meeting_name__v = scheduleMeetingResponseData.Description;
            RemoteMeeting.meeting_password__v = scheduleMeetingResponseData.Password;
            RemoteMeeting.scheduled__v = true;
            RemoteMeeting.scheduled_datetime__v = DateTime.Now;
            RemoteMeeting.zoom_join_token__v = RemoteMeetingUtils.Obfuscate(scheduleMeetingResponseData.ZoomJoinUrl);
            RemoteMeeting.allow_for_joining_via_zoom__v = true;
            RemoteMeeting.vexternal_id__v = scheduleMeetingResponseData.MeetingUuId;

            // Dial-in numbers are stored as JSON only when the response lists any; otherwise the
            // field keeps its value.
            if (scheduleMeetingResponseData.DialInNumbers?.Count > 0)
            {
                var dialInNumbers = new DataModelsShared.RemoteMeeting.GlobalDialInNumbers
                {
                    DialInNumbers = scheduleMeetingResponseData.DialInNumbers
                };
                RemoteMeeting.dial_in_numbers__v = JsonConvert.SerializeObject(dialInNumbers);
            }

            if (!dataSvc.Save(RemoteMeeting, new HashSet<string>()))
            {
                Call.RemoteMeetingType = originalRemoteMeetingType;
                CallReport.DoSave(true);
                return (false, "Failed to save the new RemoteMeeting", string.Empty);
            }

            Call.call2_status__v = "saved__v";

            CallReport.DoSave(true);

            return (true, string.Empty, string.Empty);
        }
        catch (Exception ex)
        {
            return (false, $"Exception: {ex}", string.Empty);
        }
    }

    /// <summary>
    /// IsStartingRemoteMeeting is set while the start request runs, and the finally clears it on
    /// every path. PromoMats calls open the meeting link through the shell and return at once,
    /// without waiting for the meeting. Other calls send a start request and then, as with a join,
    /// wait for the meeting task to end.
    /// </summary>
    async Task<(bool success, string error, string userMessage)> DoStartRemoteMeetingAndWaitForEndAsync()
    {
        try
        {
            IsStartingRemoteMeeting = true;

            if (Call.RemoteMeetingType == RemoteMeetingType.PromoMats)
            {
                if (string.IsNullOrWhiteSpace(RemoteMeeting.ms_teams_meeting_link__v))
                {
                    return (false, "MS Teams meeting link not found.", string.Empty);
                }

                // UseShellExecute hands the link to the system's default handler instead of
                // treating it as an executable path.
                Process.Start(new ProcessStartInfo(RemoteMeeting.ms_teams_meeting_link__v)
                {
                    UseShellExecute = true,
                });
                return (true, string.Empty, string.Empty);
            }

            string remoteMeetingId = RemoteMeeting?.vexternal_id__v;
            if (string.IsNullOrEmpty(remoteMeetingId))
            {
                return (false, "Null remoteMeetingId", string.Empty);
            }

            (string userId, string firstName, string userName)? userIdAndName = GetUserIdAndName();
            if (userIdAndName == null)
            {
                return (false, "UserData not found", string.Empty);
            }

            var startMeetingRequest = new DataModelsShared.RemoteMeeting.StartMeetingRequest
            {
                MeetingId = remoteMeetingId,
                ObjectId = Call.id,
                ObjectMobileId = Call.mobile_id__v,
                UserId = userIdAndName.Value.userId,
                UserName = userIdAndName.Value.userName,
                RemoteMeetingId = RemoteMeeting?.id
            };

            (bool success, string error, string userMessage, Task<(bool success, string endReason)> meetingTask) =
                await RemoteMeetingUtils.StartMeetingAsync(startMeetingRequest, remoteMeetingId);

            IsStartingRemoteMeeting = false;

            IsStartingRemoteMeeting = false;
            if (!success)
            {
                return (success, error, userMessage);
            }

            // Meeting was successlly started. Now wait until the meeting ends.
            // During this time, a new call is presented on top of the call report to record the report and to export feedback.
            // This call report instance is not related with the selected call instance.
            // The purpose is to allow user to complete the call to record and export while the meeting is still running.
            // Once the call is completed, the new call instance will be navigated at the top.
            // Till then, the meeting shall be blocked from running.
            await CallReport.SendLocalCallToHostApp(true);
            (bool meetingEndSuccess, string meetingEndReason) = await meetingTask;
            return (meetingEndSuccess, string.Empty, meetingEndReason);
        }
        catch (Exception ex)
        {
            return (false, $"Exception: {ex}", string.Empty);
        }
        finally
        {
            IsStartingRemoteMeeting = false;
        }
    }

    /// <summary>
    /// Example: with the default catalog text "{0}'s Meeting" and the fallback name "User", the
    /// result is "User's Meeting".
    /// </summary>
    public string GetDefaultRemoteMeetingName(string userName)
    {
        return string.Format(MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_NAME_DEFAULT",
            MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "{0}'s Meeting"), userName);
    }

    /// <summary>
    /// Returns null when there is no user info or no user id. The second item holds userFullName,
    /// or "User" when it is null; the third item holds userName.
    /// </summary>
    private (string userId, string firstName, string userName)? GetUserIdAndName()
    {
        GetUserInfoResult userInfoResult = _metadataProvider.GetUserInfo();
        if (userInfoResult == null)
        {
            return null;
        }

        string userId = userInfoResult.userId;
        if (string.IsNullOrEmpty(userId))
        {
            return null;
        }

        string userName = userInfoResult.userFullName ?? "User";
        return (userId, userName, userInfoResult.userName);
    }

    /// <summary>
    /// Materialized as a list, so later changes to CallReport.Attendees do not alter the baseline.
    /// </summary>
    private void UpdateInitialRemoteMeetingAttendees()
    {
        _initialRemoteMeetingAttendees = [.. GetAttendeesForRemoteMeeting(meetingScheduled: true, attending: true)];
    }

    /// <summary>
    /// Replaces the cached record, which raises its change notification, and passes the same record
    /// to the section so its display matches.
    /// </summary>
    internal void UpdateRemoteMeeting(MRemoteMeeting remoteMeeting)
    {
        RemoteMeeting = remoteMeeting;
        RemoteMeetingSection.UpdateRemoteMeeting(remoteMeeting);
    }
}
