using System.Net.Mail;
using System.Xml.Serialization;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DataModelsShared.RemoteMeeting;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync;

namespace SeltaVo.ViewModel;

using Utils;
using Extensions;
using Tortenex.CrmDesktop.ValroNor;
using View.Controls;
using View.Metadata;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Windows;
using Service;
using Metadata;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using AutoMapper;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.View.Reports.Balances.DTOs;
using SeltaVo.ViewModel.Email;
using Settings;
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.ViewModel.Account;
using Features = Tortenex.CrmDesktop.Common.Features;

public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IHpcrVM, IModal
{
    /// <summary>
    /// Schedule the action.
    /// </summary>
    /// <param name="isMeetNow">True for the 'Meet Now' action, false for 'Schedule Call' / 'Send Invites'.</param>
    /// <param name="isSwitchFromEngage">True if switching from Engage</param>
    /// <returns>True on success, or when Microsoft authentication was attempted.</returns>
    public async Task<bool> ScheduleMSTeamsActionAsync(bool isMeetNow = false, bool isSwitchFromEngage = false, string? meetingNameOverride = null, DateTime? callDateTimeOverride = null)
    {
        bool retVal = false;
        IAuthService authService = ServiceLocator.Current.GetInstance<IAuthService>();
        // Engage sign-in is checked first. If it fails, the method returns false before any
        // Microsoft sign-in is started.
        if (!await authService.EnsureAuthenticated(false))
        {
            // We're not authenticated to Engage yet, so we can't do anything
            return retVal;
        }

        var userData = GetUserIdAndName();
        IMSIntegrationAuthService svc = ServiceLocator.Current.GetInstance<IMSIntegrationAuthService>();
        // Only a user already signed in to Microsoft Graph gets a meeting created here. Everyone
        // else goes to the browser sign-in branch below, and no meeting is created on that pass.
        bool isMSGraphAuthenticated = await svc.IsUserMSGraphAuthenticated(false);
        if (isMSGraphAuthenticated)
        {
            // In case of timing issues / multiple tasks are running schedule, etc, we'll track this, so we don't lock logic for too long
            bool success = false;
            string errorMessage = null;
            string actionName = (isMeetNow ? "Meet Now" : "Schedule") + " MS Teams meeting.";
            
            // Everything after the busy flag is set sits inside this try, so the finally block
            // clears the flag on every path, including the early validation return.
            try
            {
                // There's a couple IsBusy bools that are not set all along the way, so set that one directly here
                RemoteMeetingVM.ScheduleRemoteMeetingBusy = true;

                // A validation failure returns false without logging, without an alert and without
                // reloading the page.
                if (!Validate(false, true) || RemoteMeetingVM == null || RemoteMeetingDataSvc == null || userData == null)
                {
                    // Some display validation failed
                    return false;
                }
                IDataService remoteMeetingDataSvc = RemoteMeetingDataSvc;

                MetadataProvider.GetUserInfo();
                string userId = userData.Value.Item1;
                string userName = userData.Value.Item2;
                
                // Set the call status, to get defaults (if needed)
                Call.status__v = "saved__v";
                DoSave(true);

                // This builds the meeting record in memory only. It is persisted further down,
                // once the Teams service has answered.
                MRemoteMeeting remoteMeeting = RemoteMeetingUtils.CreateRemoteMeetingInCall(Call,
                    userId, userName, RemoteMeetingVM.GetDefaultRemoteMeetingName(userName),
                    _MSTeamsRecordType.id);
                
                var teamsSvc = ServiceLocator.Current.GetInstance<IMSTeamsRemoteMeetingService>();
                var response = await teamsSvc.CreateMSTeamsMeeting(new MSTeamsCreateRequest(
                    "MS_TEAMS", 
                    CommFunc.MicrosoftAuthServerURL, 
                    remoteMeeting.meeting_name__v, 
                    (callDateTimeOverride ?? Call?.call_datetime__v ?? DateTime.Now).ToUniversalTime().ToString("o"), 
                    (int?)Call?.duration__v ?? 30));
                
                // Only the exact status "SUCCESS" counts. A null response, or any other status, is
                // treated as a failure.
                if (response?.Status == "SUCCESS")
                {
                    // A successful response without a meeting UUID is still a failure, because the
                    // UUID is what later updates use to find the meeting.
                    if (!string.IsNullOrWhiteSpace(response?.Data?.MeetingUuid))
                    {
                        // Save a new MRemoteMeeting, if coming from 'Send Invites' / we don't have an existing one
                        if (RemoteMeetingVM.RemoteMeeting == null || isSwitchFromEngage)
                        {
                            Call.RemoteMeetingType = RemoteMeetingType.MS_Teams;
                            // If this save fails, the call keeps its old link and the fields below
                            // are never written.
                            if (RemoteMeetingDataSvc.Save(remoteMeeting, new HashSet<string>()))
                            {
                                Call.ms_teams_remote_meeting__v = remoteMeeting.id;
                                Call.References["ms_teams_remote_meeting__v"] = remoteMeeting;
                                RemoteMeetingVM.UpdateRemoteMeeting(remoteMeeting);
                                Call.status__v = "saved__v";

                                DoSave(true);
                            }
                            else
                            {
                                errorMessage = "Failed to save the new RemoteMeeting";
                            }
                        }

                        // A null error message here means no save above failed, so it is safe to
                        // store the Teams details.
                        if (errorMessage == null)
                        {
                            remoteMeeting.meeting_id__v = response.Data.RemoteJoinId;
                            remoteMeeting.meeting_password__v = response.Data.Passcode;
                            // Just update the local Microsoft Teams RemoteMeeting object, then save
                            remoteMeeting.scheduled__v = true;
                            remoteMeeting.scheduled_datetime__v = DateTime.Now;
                            // When Teams returns a start time that parses, it replaces the call's
                            // time. When it does not parse, the call keeps its time.
                            if (DateTime.TryParse(response.Data.ScheduledStart, out var meetingDateTime))
                            {
                                Call.call_datetime__v = meetingDateTime;
                            }

                            remoteMeeting.vexternal_id__v = response.Data.MeetingUuid;
                            remoteMeeting.ms_teams_meeting_external_id__v = response.Data.RemoteId;
                            remoteMeeting.ms_teams_meeting_link__v = response.Data.JoinUrl;
                            if (DateTime.TryParse(response.Data.ScheduledEnd, out var meetingEndDateTime))
                            {
                                // The duration is recomputed only if the call already had one. It
                                // is measured from the call time, which may have just been set
                                // from ScheduledStart, and the cast drops any partial minute. For
                                // example, 10:00 to 10:45:30 gives 45.
                                if (Call.duration__v != null)
                                    Call.duration__v = (long)meetingEndDateTime.Subtract(Call.call_datetime__v.Value).TotalMinutes;
                            }
                            // This second save stores the join id, passcode, link and external ids
                            // on the same record.
                            remoteMeetingDataSvc.Save(remoteMeeting, new HashSet<string>());
                            
                            Call.status__v = "saved__v";
                            Call.RemoteMeetingType = RemoteMeetingType.MS_Teams;
                            DoSave(true);

                            success = true;
                        }
                    }
                    else
                    {
                        errorMessage = "Failure while creating MS Teams meeting.";
                    }
                }
                else
                {
                    errorMessage = "Failure while creating MS Teams meeting.";
                }
            }
            catch (Exception e)
            {
                // Any exception becomes the logged failure text, and success stays false.
                errorMessage = e.Message;
            }
            finally
            {
                // The busy flag is cleared whether the attempt succeeded, failed or threw.
                RemoteMeetingVM.ScheduleRemoteMeetingBusy = false;
            }

            if (success)
            {
                RemoteMeetingUtils.LogAction(actionName, $"{actionName} complete", Call.id);
                retVal = true;
                // After a successful schedule the page is rebuilt from saved data. For Meet Now,
                // the new page starts the meeting.
                ReloadPageAfterSchedulingRemoteMeeting(isMeetNow, false);
            }
            else
            {
                RemoteMeetingUtils.LogAction(actionName, $"{actionName} failed: {errorMessage}", Call.id);
                var messageTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SCHEDULING_FAILED, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Scheduling Failed");
                var message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SCHEDULING_FAILED_MS_TEAMS, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Microsoft Teams meeting failed to schedule. Please try again.");
                var alert = new TortenexMessageOK(messageTitle, message);
                await alert.Show();
                // The page is reloaded on failure too, so it shows what was actually saved. Meet
                // Now is not restarted.
                ReloadPageAfterSchedulingRemoteMeeting(false, false);
            }
        }
        else
        {
            // We haven't authed to MSGraph yet - this prompts the desktop browser to auth
            if (_hasUserAttemptedMSGraphAuth)
            {
                // We got back to the CallReport, so the user did try to auth. But it didn't work. This likely
                // means the user cancelled authentication. Return false, so no infinite loop of authentication
                // attempts is started.
                _hasUserAttemptedMSGraphAuth = false;
                return false;
            }

            // The entry point records which action started the sign-in. The switch case is checked
            // first, because a switch is a schedule call too.
            if (isSwitchFromEngage)
            {
                MSAuthEntryPoint = MSAuthEntryPoint.SwitchTo;
            }
            else if (isMeetNow)
            {
                MSAuthEntryPoint = MSAuthEntryPoint.MeetNow;
            }
            else
            {
                MSAuthEntryPoint = MSAuthEntryPoint.Schedule;
            }
            // Per the summary, this returns true when a sign-in was attempted, not when a meeting
            // exists.
            retVal = await LaunchMSIntegrationServiceAuthAsync();
        }
        
        return retVal;
    }

    /// <summary>
    /// Updates the scheduled date and saves the remote meeting.
    /// </summary>
    /// <param name="remoteMeeting"></param>
    /// <param name="scheduledDateTime"></param>
    public void UpdateRemoteMeetingScheduledDateTime(MRemoteMeeting remoteMeeting, DateTime scheduledDateTime)
    {
        // If there is no meeting or no data service, nothing is marked or saved.
        if (remoteMeeting == null || RemoteMeetingDataSvc == null)
        {
            return;
        }
        
        remoteMeeting.scheduled__v = true;
        remoteMeeting.scheduled_datetime__v = scheduledDateTime;
        RemoteMeetingDataSvc.Save(remoteMeeting, new HashSet<string>());
    }

    /// <summary>
    /// Updates the Teams meeting date time. The remoteMeeting property should NOT already be updated.
    /// Return null on success, else an error.
    /// </summary>
    public async Task<string> UpdateMSTeamsMeetingAsync(MCall call, MRemoteMeeting remoteMeeting, DateTime? callDateTimeOverride)
    {
        string? retVal = null;
        // Only a meeting that already has an external id can be updated on the Teams side.
        if (remoteMeeting.vexternal_id__v.IsSomething(true))
        {
            var teamsSvc = ServiceLocator.Current.GetInstance<IMSTeamsRemoteMeetingService>();
            var response = await teamsSvc.UpdateMSTeamsMeeting(remoteMeeting.vexternal_id__v, 
                new MSTeamsUpdateRequest(remoteMeeting.meeting_name__v, 
                    (callDateTimeOverride ?? Call?.call_datetime__v ?? DateTime.Now).ToUniversalTime().ToString("o"), 
                    (int?)call.duration__v ?? 30));
            if (response?.Status != "SUCCESS")
            {
                // A null response leaves the response code empty in this message.
                retVal = $"Failure updating MS Teams meeting {remoteMeeting.vexternal_id__v}: {response?.ResponseCode}";
            }
        }
        else
        {
            retVal = "Call is marked as MS Teams but vexternal_id__v is empty.";
        }

        return retVal;
    }
    
    #region Remote Meeting

    /// <summary>
    /// Is the logged-in user on the Call Attendees?
    /// </summary>
    /// <returns></returns>
    public bool IsUserAnAttendee()
    {
        bool retVal = false;
        var userData = GetUserIdAndName();
        // If there is no user info, the user id is null and the method returns false.
        var userId = userData.HasValue ? userData.Value.Item1 : null;
        if (!string.IsNullOrWhiteSpace(userId))
        {
            // Only attendees of the User entity type are matched. An account or contact with the
            // same id does not count.
            retVal = Attendees.Any(x => x.EntityType == eCallEntityType.User && x.Entity?.id == userId);
        }
        return retVal;
    }
    
    /// <summary>
    /// Shows a message telling the user that MS Teams auth failed.
    /// </summary>
    public async Task ShowFailedMSAuthDialog()
    {
        var title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_MICROSOFT_AUTH_FAILED_TITLE, MessageCatalogConstants.MSG_CAT_COMMON, "Authentication Failed");
        var message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_MICROSOFT_AUTH_FAILURE, MessageCatalogConstants.MSG_CAT_COMMON, "Authentication failed. Please try again.");
        var dialog = new TortenexMessageOK(title, message);
        await dialog.Show();
    }

    /// <summary>
    /// Asks the user if they'd like to switch to MS Teams and misses the meeting.
    /// </summary>
    /// <returns>
    ///     ContentDialogResult.Primary => SwitchToMSTeams()
    ///     ContentDialogResult.Secondary => (close and stay in Engage)
    /// </returns>
    private async Task<ContentDialogResult> PromptSwitchToMSTeamsAsync()
    {
        var dialog = new TortenexContentDialog(
            SwitchToMSTeamsAlertTitleLabel,
            SwitchToMSTeamsAlertLabel,
            ScheduleLabel,
            null,
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, "Common", "Cancel"));
        return await dialog.Show();
    }

    /// <summary>
    /// Switches the Call record type from Engage to Microsoft Teams.
    /// </summary>
    public async Task SwitchToMSTeamsAsync()
    {
        // The call must save before any switch, otherwise nothing happens.
        if (SaveWithoutNavigation())
        {
            // An existing Teams meeting is rescheduled. If there is none, a new one is created in
            // the else branch.
            if (Call.ms_teams_remote_meeting__v.IsSomething(true))
            {
                // This call already has a Microsoft Teams meeting, so just update the remote meeting URL to the correct
                // value and then navigate to this page again
                IAuthService authService = ServiceLocator.Current.GetInstance<IAuthService>();
                if (!await authService.EnsureAuthenticated(false))
                {
                    // We're not authenticated to Engage yet, so we can't do anything
                    return;
                }

                string? error = null;
                IMSIntegrationAuthService svc = ServiceLocator.Current.GetInstance<IMSIntegrationAuthService>();
                bool isMSGraphAuthenticated = await svc.IsUserMSGraphAuthenticated(false);
                if (isMSGraphAuthenticated)
                {
                    try
                    {
                        if (DataServiceUtils.GetObjectFromId("remote_meeting__v",
                                Call.ms_teams_remote_meeting__v) is not MRemoteMeeting remoteMeeting)
                        {
                            error = $"Could not load MS Teams remote meeting ID {Call.ms_teams_remote_meeting__v}.";
                        }
                        else
                        {
                            Call.RemoteMeetingType = RemoteMeetingType.MS_Teams;
                            // The same timestamp is sent to Teams and stored locally, so both
                            // agree.
                            var scheduledDateTime = DateTime.Now;
                            error = await UpdateMSTeamsMeetingAsync(Call, remoteMeeting, scheduledDateTime);
                            if (string.IsNullOrWhiteSpace(error))
                            {
                                // The local meeting is marked scheduled only after the Teams
                                // update returned no error.
                                UpdateRemoteMeetingScheduledDateTime(remoteMeeting, scheduledDateTime);
                                DoSave(true);
                                ReloadPageAfterSchedulingRemoteMeeting(false, false);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        error = exception.Message;
                    }

                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        // Errors go to the activity log and an alert, and the page is not
                        // reloaded.
                        ActivityLog.updateActionLog("Call", "call2__v", error);
                        var messageTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SCHEDULING_FAILED, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Scheduling Failed");
                        var message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SCHEDULING_FAILED_MS_TEAMS, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Microsoft Teams meeting failed to schedule. Please try again.");
                        var alert = new TortenexMessageOK(messageTitle, message);
                        await alert.Show();
                    }
                }
                else
                {
                    // We haven't authed to MSGraph yet - this prompts the desktop browser to auth
                    MSAuthEntryPoint = MSAuthEntryPoint.SwitchTo;
                    // This sign-in path does not use the retry guard that
                    // ScheduleMSTeamsActionAsync uses.
                    await LaunchMSIntegrationServiceAuthAsync();
                }

            }
            else
            {
                // isSwitchFromEngage forces a new Teams record to be saved even though an Engage
                // meeting exists. The call's current time is kept.
                await ScheduleMSTeamsActionAsync(isSwitchFromEngage: true, meetingNameOverride: RemoteMeetingVM?.RemoteMeeting?.meeting_name__v, callDateTimeOverride: Call.call_datetime__v);
            }
        }
    }

    /// <summary>
    /// Asks the user if they'd like to switch to Engage and miss the MS Teams meeting.
    /// </summary>
    /// <returns>
    ///     ContentDialogResult.Primary => SwitchToEngage()
    ///     ContentDialogResult.Secondary => (close and stay in MS Teams)
    /// </returns>
    private async Task<ContentDialogResult> PromptSwitchToEngageAsync()
    {
        var dialog = new TortenexContentDialog(
            SwitchToEngageAlertTitleLabel,
            SwitchToEngageAlertLabel,
            ScheduleLabel,
            null,
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, "Common", "Cancel"));
        return await dialog.Show();
    }
    
    /// <summary>
    /// Switches the Call record type from Microsoft Teams to Engage.
    /// </summary>
    public async Task SwitchToEngageAsync()
    {
        // An existing Engage meeting is re-marked as scheduled now. Otherwise a new one is
        // scheduled through the remote meeting view model.
        if (Call.remote_meeting__v.IsSomething(true))
        {
            // This call already has a Engage meeting, so just update the remote meeting URL to the correct
            // value and then navigate to this page again
            string? error = null;
            try
            {
                if (DataServiceUtils.GetObjectFromId("remote_meeting__v", Call.remote_meeting__v) is not MRemoteMeeting remoteMeeting)
                {
                    error = $"Could not load Engage remote meeting ID {Call.remote_meeting__v}.";
                }
                else
                {
                    Call.RemoteMeetingType = RemoteMeetingType.Engage;
                    // The meeting is marked scheduled locally before the server refresh and
                    // reload.
                    UpdateRemoteMeetingScheduledDateTime(remoteMeeting, DateTime.Now);
                    await RemoteMeetingVM.UpdateRemoteMeetingWithServerAndReloadAsync(true, false, true);
                }
            }
            catch (Exception exception)
            {
                error = exception.Message;
            }

            if (!string.IsNullOrWhiteSpace(error))
            {
                ActivityLog.updateActionLog("Call", "call2__v", error);
                var messageTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SCHEDULING_FAILED, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Scheduling Failed");
                var message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SCHEDULING_FAILED_ENGAGE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Engage meeting failed to schedule. Please try again.");
                var alert = new TortenexMessageOK(messageTitle, message);
                await alert.Show();
            }
        }
        else
        {
            await RemoteMeetingVM.ScheduleRemoteMeetingAsync(false, true, RemoteMeetingVM?.RemoteMeeting?.meeting_name__v, Call.call_datetime__v);
        }
    }

    /// <summary>
    /// Gets the current user ID and name or null if not set.
    /// </summary>
    /// <returns></returns>
    public (string Item1, string Item2)? GetUserIdAndName()
    {
        GetUserInfoResult userInfo = MetadataProvider.GetUserInfo();
        if (userInfo == null)
            return null;
        var userId = userInfo.userId;
        if (string.IsNullOrEmpty(userId))
            return null;
        // A user with an id but no full name is called "User". With no id, the result is null.
        return (userId, userInfo.userFullName ?? "User");
    }
    
    /// <summary>
    /// Launches the browser auth for Microsoft Graph Authentication.
    /// </summary>
    /// <returns></returns>
    private async Task<bool> LaunchMSIntegrationServiceAuthAsync()
    {
        IMSIntegrationAuthService msAuthService = ServiceLocator.Current.GetInstance<IMSIntegrationAuthService>();
        await msAuthService.LaunchMSIntegrationServiceAuthAsync(CommFunc.MicrosoftAuthServerURL, MSIntegrationProduct.TEAMS, false);
        // The service's flag is copied locally so the next schedule attempt can tell that a
        // sign-in already happened.
        _hasUserAttemptedMSGraphAuth = msAuthService.HasUserAttemptedMSGraphAuth;

        return _hasUserAttemptedMSGraphAuth;
    }

    /// <summary>
    /// Is the record valid to allow Microsoft Teams meeting schedule/updates?
    /// </summary>
    public bool CanScheduleMSTeamsMeeting
    {
        get
        {
            string? userId = MetadataProvider.GetUserInfo()?.userId;
            // Every check must pass. A missing user, call, data service or Teams record type alone
            // blocks scheduling.
            if (string.IsNullOrEmpty(userId) || _call == null || RemoteMeetingDataSvc == null || _MSTeamsRecordType == null
                || !CanAccessCallRemoteMeetingType || !IsUserMSTeamsEnabled || !CanAccessUserEnableMSTeams
                || !RemoteMeetingUtils.CanScheduleMSTeamsMeeting(userId, _call, ParentVM?.Call, DescrPageControl, IsGroupUniqueChild, RemoteMeetingVM.UserQualifiedForMSTeamsRemoteMeeting))
            {
                return false;
            }
            return true;
        }
    }
    
    /// <summary>
    /// Is the record valid to allow Engage meeting schedule/updates?
    /// </summary>
    public bool CanScheduleEngageMeeting => RemoteMeetingVM is { CanScheduleMeeting: true };

    public IDataService? RemoteMeetingDataSvc
    {
        get
        {
            // The service is built once and cached. When the describe result is missing, null is
            // returned and nothing is cached, so the next access tries again.
            if (_remoteMeetingSvc != null)
            {
                return _remoteMeetingSvc;
            }
            DescribeObjectResult descRes = MetadataProvider.GetDescribeObjectResult("remote_meeting__v");
            if (descRes == null)
            {
                return null;
            }
            
            // Create the service and fill in the properties we know now
            _remoteMeetingSvc = DataServiceFactory.GetInstance();
            _remoteMeetingSvc.ObjectName = "remote_meeting__v";
            // Every field the describe result lists is selected, so saved and loaded records carry
            // all remote meeting fields.
            _remoteMeetingSvc.SelectFields = descRes.Fields.Select((fld) => { return fld.Name; }).ToHashSet();
            return _remoteMeetingSvc;
        }
    }

    /// <summary>
    /// The utils instance is resolved lazily on first use and then reused.
    /// </summary>
    public IScheduleRemoteMeetingUtils RemoteMeetingUtils => _remoteMeetingUtils ?? (_remoteMeetingUtils = ServiceLocator.Current.GetInstance<IScheduleRemoteMeetingUtils>());
    
    /// <summary>
    /// In the page lifecycle, should we start a remote meeting on initialize?
    /// </summary>
    public bool ShouldStartMeetingOnInitialize { get; set; }
    
    /// <summary>
    /// In the page lifecycle, should we join a remote meeting on initialize? (This means this client is joining, not hosting.)
    /// </summary>
    public bool ShouldJoinMeetingOnInitialize { get; set; }
    
    /// <summary>
    /// In the page lifecycle, should we schedule a remote meeting on initialize?
    /// </summary>
    public bool ShouldScheduleMeetingOnInitialize { get; set; }

    /// <summary>
    /// In the page lifecycle, should we invoke "Meet Now" on initialize? This is set on the return of navigating back from the remote meeting.
    /// </summary>
    public bool ShouldMeetNowOnInitialize { get; set; }
    
    /// <summary>
    /// In the page lifecycle, should we start a Microsoft Teams remote meeting on initialize?
    /// </summary>
    public bool ShouldStartMSTeamsMeetingOnInitialize { get; set; }
    
    /// <summary>
    /// In the page lifecycle, should we schedule a Microsoft Teams remote meeting on initialize?
    /// </summary>
    public bool ShouldScheduleMSTeamsMeetingOnInitialize { get; set; }

    /// <summary>
    /// In the page lifecycle, should we invoke "Meet Now" Microsoft Teams remote meeting on initialize? This is set on the return of navigating back from the remote meeting.
    /// </summary>
    public bool ShouldMeetNowMSTeamsOnInitialize { get; set; }

    /// <summary>
    /// Should the call report immediately prompt the user to switch call types from Engage to Microsoft Teams?
    /// </summary>
    public bool ShouldSwitchToMSTeamsOnInitialize { get; set; }
    
    /// <summary>
    /// Should the call report immediately prompt the user to switch call types from Microsoft Teams to Engage?
    /// </summary>
    public bool ShouldSwitchToEngageOnInitialize { get; set; }

    /// <summary>
    /// In the page lifecycle, should we open the remote meeting modal on initialize? This is set on the return of navigating back from the remote meeting.
    /// </summary>
    public bool OpenRemoteMeetingModalOnInitialize { get; set; }

    /// <summary>
    /// Represents the data as seen on the Remote Meeting section of the page. Computed properties in
    /// <see cref="VMRemoteMeetingSection"/> prefer locally-cached values from the RemoteMeeting when
    /// they are valid.
    /// </summary>
    public VMRemoteMeetingSection? RemoteMeetingSection => RemoteMeetingVM?.RemoteMeetingSection;
    
    /// <summary>
    /// Edit remote meeting data within the <see cref="VMRemoteMeetingEngageEdit"/>. Since this is a "stub" object and not bound
    /// to the Call, only the properties that should be edited from within the call report are exposed,
    /// and onlhy when they should be.
    /// </summary>
    public VMRemoteMeetingEngageEdit? RemoteMeetingEngageEdit => RemoteMeetingVM?.RemoteMeetingEngageEdit;

    public VMRemoteMeetingMSTeamsEdit? RemoteMeetingMSTeamsEdit => RemoteMeetingVM?.RemoteMeetingMSTeamsEdit;
    
    /// <summary>
    /// Is the controller busy loading a remote meeting from the server or otherwise processing things?
    /// </summary>
    public bool ScheduleRemoteMeetingBusy => RemoteMeetingVM?.ScheduleRemoteMeetingBusy ?? false;
    
    /// <summary>
    /// The window handle to the top-level window. Required to show native dialogs.
    /// This is set in the code-behind handler for 'OnLoaded' so the window is activated and visible.
    /// Also, it won't be null. It's 0x0 or an invalid pointer from an earlier phase of the page.
    /// </summary>
    public nint MainWindowHwnd { get; internal set; }

    /// <summary>
    /// Is the service currently busy starting (standing up) a meeting, and connecting to it (for hosting or joining)?
    /// Note that for Microsoft Teams meetings, the view may still be transitioning to the target remote meeting
    /// page, and this may be false.
    /// </summary>
    public bool IsStartingRemoteMeeting => RemoteMeetingVM?.IsStartingRemoteMeeting ?? false;

    /// <summary>
    /// If <see cref="IsStartingRemoteMeeting"/> they return a user message about what is happening.
    /// </summary>
    public string MessageStartingRemoteMeeting => RemoteMeetingVM?.MessageStartingRemoteMeeting ?? string.Empty;
    
    public string MessageScheduleRemoteMeetingBusy => RemoteMeetingVM?.ScheduleRemoteMeetingBusyMessage ?? string.Empty;
    
    public VMRemoteMeeting? RemoteMeetingVM
    {
        get { return _remoteMeetingVM; }
        private set { SetProperty(ref _remoteMeetingVM, value);
        }
    }

    # endregion
    
    ICallEntity ICallReportForRemoteMeeting.Entity => Entity;

    IEnumerable<ICallEntity> ICallReportForRemoteMeeting.Attendees => Attendees;

    DescribePageConfigBase ICallReportForRemoteMeeting.DescrPageControl => DescrPageControl;

    public ICallReportForRemoteMeeting? Parent => ParentVM;

    public bool IsRemoteMeetingActive => RemoteMeetingVM?.IsRemoteMeetingActive ?? false;

    public void ReloadPageAfterSchedulingRemoteMeeting(bool isMeetNowActive, bool openRemoteEditModal)
    {
        // A fresh view model in view mode is built for the same record and navigated to. The flags
        // below tell it what to do once it initializes.
        var vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(Model.id, Model.SObjName, RecordTypeId, eObjectState.MODE_VIEW);
        if (vm is VMCallReport callReport)
        {
            callReport.ShouldStartMeetingOnInitialize = isMeetNowActive;
            callReport.OpenRemoteMeetingModalOnInitialize = openRemoteEditModal;
        }
        NavigationService.NavigateTo(vm);
    }
    
    #region Remote Meeting Share MS Teams Link Support

    private void InitRemoteMeeting()
    {
        ITortenexMessagePopupUtils messagePopupUtils = ServiceLocator.Current.GetInstance<ITortenexMessagePopupUtils>();
        RemoteMeetingVM = new VMRemoteMeeting(this, messagePopupUtils, MetadataProvider);

        // Important: When the EngageEdit status changes, the editor needs to know about it
        RaisePropertyChanged(nameof(RemoteMeetingSection));
        // These names are taken from this class's own properties, so they raise events only when
        // the child view model uses the same property names.
        RemoteMeetingVM.PropertyChanged += (s, e) =>
        {
            switch (e.PropertyName)
            {
                case nameof(ScheduleRemoteMeetingBusy):
                {
                    RaisePropertyChanged(nameof(ScheduleRemoteMeetingBusy));
                    break;
                }
                case nameof(RemoteMeetingEngageEdit):
                {
                    RaisePropertyChanged(nameof(RemoteMeetingEngageEdit));
                    break;
                }
                case nameof(RemoteMeetingMSTeamsEdit):
                {
                    RaisePropertyChanged(nameof(RemoteMeetingMSTeamsEdit));
                    break;
                }
                case nameof(RemoteMeetingSection):
                {
                    RaisePropertyChanged(nameof(RemoteMeetingSection));
                    break;
                }
                case nameof(IsRemoteMeetingActive):
                {
                    RaisePropertyChanged(nameof(IsRemoteMeetingActive));
                    break;
                }
                case nameof(IsStartingRemoteMeeting):
                {
                    RaisePropertyChanged(nameof(IsStartingRemoteMeeting));
                    break;
                }
            }
        };
        // Init runs after the handler is attached, so changes raised during init are forwarded to
        // the page.
        RemoteMeetingVM.Init();
        UpdateAttendeeInvitationStatus();
    }

    public void UpdateAttendeeInvitationStatus()
    {
        foreach (VMCallEntity attendee in Attendees)
        {
            // Only attending accounts get their invitation status refreshed.
            if (attendee.Attending && attendee.IsAccount)
            {
                attendee.UpdateInvitationStatus();
            }
        }
    }

    /// <summary>
    /// Uploads the Microsoft Teams link to CRM via plugin. This must be called after the CallReport has been saved.
    /// </summary>
    public async Task<bool> ShareMSTeamsLink()
    {
        bool retVal = false;
        if (User != null && Call != null && RemoteMeetingVM != null)
        {
            try
            {
                // A new share view model is created for each share, and the finally block always
                // closes it.
                RemoteMeetingVM.RemoteMeetingMSTeamsShare = new VMRemoteMeetingMSTeamsShare();
                ShowShareLinkWindow(User.id, Call.id, RemoteMeetingVM.RemoteMeeting.ms_teams_meeting_link__v, App.Window as WindowBase);
            }
            catch (Exception e)
            {
                RemoteMeetingUtils.LogAction($"Share MS Teams Link", $"Sharing failed: {e.Message}", Call.id);
            }

            finally
            {
                // The share view model is closed, awaited and then cleared on every path, so the
                // next share starts fresh.
                if (RemoteMeetingVM.RemoteMeetingMSTeamsShare != null)
                {
                    RemoteMeetingVM.RemoteMeetingMSTeamsShare.Close();
                    await RemoteMeetingVM.RemoteMeetingMSTeamsShare.WaitAsync();
                    RemoteMeetingVM.RemoteMeetingMSTeamsShare = null;
                }
            }
        }
        
        return retVal;
    }

    public void SendAEInvite()
    {
        // Engage 'send invites'
        new EngageMeetingSendEmail(this).ToApprovedEmailPage();
    }

    public void SendTeamsAEInvite()
    {
        // MS Teams 'send invites'
        new MsTeamsMeetingSendEmail(this).ToApprovedEmailPage();
    }

    #endregion
}
