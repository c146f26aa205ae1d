/*
 * Builds the remote meeting section of a call report: it holds fixed icon locations, takes its
 * commands and meeting objects through the constructor, and works out which buttons show, the
 * meeting type label and icon, and the invitation status. UpdateOptions is the central step. It
 * runs at construction, when the remote meeting view model reports a change to its start, share or
 * join flags, and whenever Status or RemoteMeeting changes. It ends in UpdateInvitationStatus,
 * which may set Status, and Status in turn reruns UpdateOptions. The loop stops because Status
 * only reacts when its value really changes.
 */
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;
using SeltaVo.ViewModel.EngageMeeting;
using SeltaVo.Settings;
using SeltaVo.Utils;
using System;
using System.ComponentModel;

namespace SeltaVo.ViewModel.Call
{
    public partial class VMRemoteMeetingSection : SeltaVo.ViewModel.TortenexObservableObject
    {
        public Uri StartMeetingIconSource { get; } =
         new("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-remote-meeting-start.svg");

        public Uri ShareMeetingIconSource { get; } =
         new("ms-appx:///CRMDesktopResources/Assets/Share.svg");

        public Uri InviteIconSource { get; } =
         new("ms-appx:///CRMDesktopResources/Assets/crm_win_glyph_send_email_white.svg");

        public Uri MeetingInfoIconSource { get; } =
         new("ms-appx:///CRMDesktopResources/Assets/icon_regular_information.png");

        public Uri ErrorIconSource { get; } =
         new("ms-appx:///CRMDesktopResources/Assets/SVG_Error_Circle.svg");

        public Uri SuccessIconSource { get; } =
         new("ms-appx:///CRMDesktopResources/Assets/SVG_Checkmark_Circle.svg");

        public Uri WarningIconSource { get; } =
         new("ms-appx:///CRMDesktopResources/Assets/SVG_Warning.svg");

        public Uri JoinIconSource { get; } =
         new("ms-appx:///CRMDesktopResources/Assets/RemoteMeetingWhite.svg");

        VMCallReport CallReport { get; set; }

        public VMRemoteMeetingSection
        (
           VMCallReport vmCallReport,
           VMRemoteMeeting vmRemoteMeeting,
           MRemoteMeeting remoteMeeting,
           RelayCommand commandStartMeeting,
           RelayCommand commandEditRemoteMeeting,
           RelayCommand commandRetry,
           RelayCommand commandShareMeeting,
           RelayCommand commandJoin,
           RelayCommand commandSendInvite
        )
        {
            // CallReport and VMRemoteMeeting are assigned before RemoteMeeting because the
            // RemoteMeeting setter runs UpdateOptions and reads
            // VMRemoteMeeting.IsGroupUniqueChild, which would otherwise see them unset.
            CallReport = vmCallReport;
            VMRemoteMeeting = vmRemoteMeeting;
            CommandStartMeeting = commandStartMeeting;
            CommandEditRemoteMeeting = commandEditRemoteMeeting;
            CommandRetry = commandRetry;
            RemoteMeeting = remoteMeeting;
            CommandShareMeeting = commandShareMeeting;
            CommandJoin = commandJoin;
            CommandSendInvite = commandSendInvite;
            // Hooked to the remote meeting view model rather than the call report, despite the
            // handler's name, so its flag changes trigger UpdateOptions.
            VMRemoteMeeting.PropertyChanged += CallReport_PropertyChanged;
            // Needed when remoteMeeting is null: setting null over null does not fire the setter,
            // so without this call the Show flags, label and icon would never be computed.
            UpdateOptions();
        }

        private void VMRemoteMeeting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VMRemoteMeeting.CanStartMeeting))
            {
                UpdateOptions();

            }
        }


        private void CallReport_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the start, share and join flags matter; other property changes on the meeting
            // view model are ignored.
            if (e.PropertyName == nameof(VMRemoteMeeting.CanStartMeeting) ||
                e.PropertyName == nameof(VMRemoteMeeting.CanShareMeeting) ||
                e.PropertyName == nameof(VMRemoteMeeting.CanJoinMeeting))
            {
                UpdateOptions();
            }

        }


        public void UpdateOptions()
        {
            // Start, share and invite are hidden in error mode; join ignores ErrorMode, and edit
            // depends only on edit mode and the Engage block.
            ShowStart = !ErrorMode && VMRemoteMeeting?.CanStartMeeting == true;
            ShowShare = !ErrorMode && VMRemoteMeeting?.CanShareMeeting == true;

            // Only an Engage meeting flagged as blocked hides the edit button; a missing call
            // counts as not blocked.
            bool blockedEngage = CallReport?.Call?.RemoteMeetingType == RemoteMeetingType.Engage &&
                       (CallReport?.Call?.IsEngageMeetingBlocked ?? false);

            ShowEdit = CallReport?.IsEditMode() == true && !blockedEngage;

            ShowJoin = VMRemoteMeeting?.CanJoinMeeting == true;
            ShowInvite = !ErrorMode && VMRemoteMeeting?.CanInviteMeeting == true;

            // Teams needs both the MsTeams type and a non-blank Teams meeting value; for example,
            // type MsTeams with an empty value still gets the Engage label and icon.
            bool isMsTeams = CallReport?.Call?.RemoteMeetingType == RemoteMeetingType.MsTeams &&
                 !string.IsNullOrWhiteSpace(CallReport?.Call?.ms_teams_remote_meeting__v);

            RemoteMeetingTypeLabel = isMsTeams
                ? MessageManager.getMessageCatalogWithDefault("MS_TEAMS_MEETING", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Microsoft Teams Meeting")
                : MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_SIGNATURE_METHOD", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Engage Meeting");

            MeetingIconSource = isMsTeams
                ? new Uri("ms-appx:///CRMDesktopResources/Logos/MicrosoftTeams.svg")
                : new Uri("ms-appx:///CRMDesktopResources/Logos/Engage.svg");

            UpdateInvitationStatus(isMsTeams);
        }


        /// <summary>
        /// Sets the status row from the meeting's scheduling and invitation state; an early return
        /// leaves the current status as it is.
        /// </summary>
        private void UpdateInvitationStatus(bool isMsTeams)
        {
            if (ErrorMode ||
                    CallReport?.Call == null ||
                    RemoteMeeting == null ||
                    string.IsNullOrEmpty(CallReport.Call.remote_meeting__v))
            {
                return;
            }

            // An unscheduled meeting becomes Error; the Status setter reruns UpdateOptions, which
            // hides start, share and invite and then returns at the ErrorMode check above.
            if (!RemoteMeeting.scheduled__v)
            {
                UpdateStatus(RemoteMeetingStatus.Error, MessageScheduleWarning);
                return;
            }

            // Invitations are counted only for non-Teams meetings when sending invitations is
            // enabled for the remote meeting entry point.
            if (isMsTeams || !VMEngageMeetingSchedule.IsSendInvitationsEnabled(ApprovedEmailEntryPoint.RemoteMeeting))
            {
                return;
            }

            var attendeeCalls = VMEngageMeetingSchedule.GetAccountAttendeeCalls(CallReport.Call);
            // The call itself counts as an attendee alongside the account attendee calls.
            attendeeCalls.Add(CallReport.Call);

            var matchedRemoteMeetingEmails = VMEngageMeetingSchedule.getRemoteMeetingSentEmailsForCall(
                attendeeCalls, RemoteMeeting, onlyValidStatus: true);

            // Example: two attendee calls plus this call give 3; one valid matching email leaves 2
            // missing, shown as "2 of 3 attendees have not been invited". Zero or a negative
            // difference goes to the success branch.
            int missingInvites = attendeeCalls.Count - matchedRemoteMeetingEmails.Count;

            if (missingInvites > 0)
            {
                string message = string.Format(
                    MessageManager.getMessageCatalogWithDefault(
                        "INVITATIONS_SENT_PARTIAL",
                        MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
                        "{0} of {1} attendees have not been invited"),
                    missingInvites,
                    attendeeCalls.Count);

                UpdateStatus(RemoteMeetingStatus.Warning, message);
            }
            else
            {
                string message = MessageManager.getMessageCatalogWithDefault(
                    "INVITATIONS_SENT",
                    MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
                    "Invitations Sent");

                UpdateStatus(RemoteMeetingStatus.Success, message);
            }
        }

        public void UpdateStatus(RemoteMeetingStatus status, string message)
        {
            // The message is set first so that anything reacting to the Status change already sees
            // the matching text.
            StatusMessage = message;
            Status = status;
        }

        public void ResetStatus()
        {
            // None hides the status row because IsStatusVisible is false for it.
            UpdateStatus(RemoteMeetingStatus.None, string.Empty);
        }

        internal void UpdateRemoteMeeting(MRemoteMeeting remoteMeeting)
        {
            // Goes through the private setter, so a new instance reruns UpdateOptions and
            // recomputes CanDisplaySection; passing the same instance does nothing.
            RemoteMeeting = remoteMeeting;
        }
    }
}
