/*
 * Holds the bindable state of the remote meeting section: status and message, labels, icons,
 * commands and a visibility flag per button. Most setters are private and notify through
 * SetProperty, so the view follows whatever the action part of the class recomputes. Status is the
 * hub: ErrorMode, IsStatusVisible, StatusIconSource and ShowRetry all derive from it, and each
 * change reruns UpdateOptions. Changing RemoteMeeting also reruns UpdateOptions and decides
 * whether the section appears at all.
 */
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;
using SeltaVo.Model;
using SeltaVo.Settings;
using System;

namespace SeltaVo.ViewModel.Call
{
    public partial class VMRemoteMeetingSection : SeltaVo.ViewModel.TortenexObservableObject
    {
        bool _canDisplaySection;
        public VMRemoteMeeting VMRemoteMeeting { get; }

        MRemoteMeeting _remoteMeeting;
        bool _showRetry;
        RemoteMeetingStatus _status;
        string _RemoteMeetingTypeLabel;
        string _statusMessage;
        Uri _MeetingIconSource;
        bool _showMsgNotSupportEnageMeeting;

        bool _showStart;
        bool _showShare;
        bool _showEdit;
        bool _showJoin;
        bool _showInvite;

        /// <summary>
        /// Not stored on its own: true sets Status to Error, and false sets it to None, which also
        /// clears a Warning or Success status.
        /// </summary>
        public bool ErrorMode
        {
            get => Status == RemoteMeetingStatus.Error;
            set => Status = value ? RemoteMeetingStatus.Error : RemoteMeetingStatus.None;
        }

        public RemoteMeetingStatus Status
        {
            get => _status;
            set
            {
                // Acts only on a real change, which ends the cycle where UpdateOptions sets Status
                // again through UpdateInvitationStatus.
                if (SetProperty(ref _status, value))
                {
                    // Both are computed from Status, so their change notices are raised here by
                    // hand.
                    OnPropertyChanged(nameof(IsStatusVisible));
                    OnPropertyChanged(nameof(StatusIconSource));

                    // Retry appears only for an error that the meeting view model can retry or
                    // reschedule; any other status hides it.
                    ShowRetry = value == RemoteMeetingStatus.Error &&
                                (VMRemoteMeeting.CanRetrySchedulingMeeting ||
                                 VMRemoteMeeting.CanRescheduleMeeting(false));

                    UpdateOptions();
                }
            }

        }
        public bool IsStatusVisible => Status != RemoteMeetingStatus.None;
        /// <summary>
        /// None, or any value not listed, gives no icon.
        /// </summary>
        public Uri StatusIconSource => Status switch
        {
            RemoteMeetingStatus.Error => ErrorIconSource,
            RemoteMeetingStatus.Warning => WarningIconSource,
            RemoteMeetingStatus.Success => SuccessIconSource,
            _ => null
        };

        public MRemoteMeeting RemoteMeeting
        {
            get => _remoteMeeting;
            private set
            {
                // UpdateOptions runs before CanDisplaySection is set; the section shows only for a
                // non-null meeting that is not a group unique child.
                if (SetProperty(ref _remoteMeeting, value))
                {
                    UpdateOptions();
                    CanDisplaySection = _remoteMeeting != null && !VMRemoteMeeting.IsGroupUniqueChild;
                }
            }
        }

        public bool CanDisplaySection
        {
            get => _canDisplaySection;
            private set => SetProperty(ref _canDisplaySection, value);
        }

        public string RemoteMeetingMessage => MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Remote Meeting");
        public string RemoteMeetingTypeLabel
        {
            get => _RemoteMeetingTypeLabel;
            private set => SetProperty(ref _RemoteMeetingTypeLabel, value);
        }

        public string StartMeetingMessage => MessageManager.getMessageCatalogWithDefault("START_REMOTE_MEETING", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Start");
        public string ShareMeetingMessage => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SEND_INVITE_BUTTON, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Send Invite");
        public string JoinMeetingMessage => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_JOIN_BUTTON, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Join");
        public string MessageRetry => MessageManager.getMessageCatalogWithDefault("RETRY", MessageCatalogConstants.MSG_CAT_COMMON, "Retry");
        public string StatusMessage
        {
            get => _statusMessage;
            private set => SetProperty(ref _statusMessage, value);
        }
        public string MessageDefaultError => MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_EDIT_SAVE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Server or internet error. Try again later.");
        public string MessageScheduleWarning => MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_SCHEDULE_WARNING", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Remote Meeting is not fully scheduled.");
        /// <summary>
        /// Falls back to empty text when the call report or its label is null.
        /// </summary>
        public string NotSupportEngageMeetingMessage => CallReport?.SwitchToMSTeamsLabel?? string.Empty;

        public Uri MeetingIconSource
        {
            get => _MeetingIconSource;
            private set => SetProperty(ref _MeetingIconSource, value);
        }

        public RelayCommand CommandStartMeeting { get; }
        public RelayCommand CommandShareMeeting { get; }
        public RelayCommand CommandEditRemoteMeeting { get; }
        public RelayCommand CommandRetry { get; }

        public RelayCommand CommandJoin { get; }

        public RelayCommand CommandSendInvite { get; }

        /// <summary>
        /// Unlike the other Show flags this setter is public, and UpdateOptions never sets it, so
        /// it changes only through here.
        /// </summary>
        public bool ShowMsgNotSupportEnageMeeting
        {
            get => _showMsgNotSupportEnageMeeting;
            set => SetProperty(ref _showMsgNotSupportEnageMeeting, value);
        }

        public bool ShowRetry
        {
            get => _showRetry;
            private set => SetProperty(ref _showRetry, value);
        }

        /// <summary>
        /// ShowStart through ShowInvite are written only by UpdateOptions; ShowRetry above is
        /// written only by the Status setter.
        /// </summary>
        public bool ShowStart
        {
            get => _showStart;
            private set => SetProperty(ref _showStart, value);
        }

        public bool ShowShare
        {
            get => _showShare;
            private set => SetProperty(ref _showShare, value);
        }
        public bool ShowEdit
        {
            get => _showEdit;
            private set => SetProperty(ref _showEdit, value);
        }
        public bool ShowJoin
        {
            get => _showJoin;
            private set => SetProperty(ref _showJoin, value);
        }
        public bool ShowInvite
        {
            get => _showInvite;
            private set => SetProperty(ref _showInvite, value);
        }
    }
}
