/*
 * Backs the dialog for editing a call's remote meeting. The constructor reads layout and field
 * metadata to decide whether the meeting name and description are editable, required or
 * length-limited. It then copies the current values into the input fields and builds the account
 * and user attendee rows. Edits to the inputs re-check CommandSave through CanSave. Save sends a
 * changed name to the remote service first, and only if that succeeds updates RemoteMeeting, saves
 * it locally and triggers a sync send. The owner awaits WaitAsync, which Cancel completes with
 * false and Save completes with true or an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.Settings;

using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Dispatching;
using CommunityToolkit.Mvvm.Input;
using System.Text.Json;
using System.Net.Http;
using DataModelsShared.RemoteMeeting;
using ReactiveUI;
using Microsoft.Windows.ApplicationModel.Resources;

namespace SeltaVo.ViewModel.Call
{
    public class VMRemoteMeetingEngageEdit: TortenexObservableObject
    {
        /// <summary>
        /// Completed by Cancel or Save; the TrySet calls ignore any later completion, so the first
        /// outcome is the one the owner sees.
        /// </summary>
        private readonly TaskCompletionSource<bool> _completion = new();
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        private readonly IDataService _remoteMeetingSvc;
        private readonly IScheduleRemoteMeetingUtils _remoteMeetingUtils;
        private readonly ITortenexMessagePopupUtils _tortenexMessagePopupUtils;
        /// <summary>
        /// Both attendee lists are filled once by LoadAttendeeItems during construction and are
        /// exposed only as read-only lists.
        /// </summary>
        private readonly List<VMRemoteMeetingAttendeeItem> _accountAttendeeItems;
        private readonly List<VMRemoteMeetingAttendeeItem> _userAttendeeItems;
        private readonly ICallReportForRemoteMeeting _VMCallReport;
        private string _meetingNameInput;
        private string _descriptionInput;
        /// <summary>
        /// Snapshots taken at construction that CanSave compares against; they are not updated when
        /// Save writes new values into RemoteMeeting.
        /// </summary>
        private string _originalMeetingName;
        private string _originalDescription;
        /// <summary>
        /// Catalog message looked up on the first copy and reused afterwards.
        /// </summary>
        private string _messageCopiedToClipboard;
        public VMRemoteMeetingEngageEdit(
            MCall call,
            IEnumerable<ICallEntity> attendees,
            MRemoteMeeting remoteMeeting,
            IDataService remoteMeetingSvc,
            IScheduleRemoteMeetingUtils remoteMeetingUtils,
            ITortenexMessagePopupUtils tortenexMessagePopupUtils,
            ICallReportForRemoteMeeting callReportForRemoteMeeting)
        {
            _remoteMeetingSvc = remoteMeetingSvc;
            _remoteMeetingUtils = remoteMeetingUtils;
            _tortenexMessagePopupUtils = tortenexMessagePopupUtils;
            _VMCallReport = callReportForRemoteMeeting;
            Call = call;
            // Materialized once so that LoadAttendeeItems and the Attendees property work over the
            // same list.
            Attendees = attendees.ToList();
            RemoteMeeting = remoteMeeting;

            Commandcancel__v = new RelayCommand(Cancel);
            // The lambda starts Save without awaiting it, so its outcome reaches the owner only
            // through the completion.
            CommandSave = new RelayCommand(() => { Save(); }, CanSave);
            CommandCopy = new RelayCommand<string>(Copy);
            CommandCopyMeetingInformation = new RelayCommand<object>(CopyMeetingInformation);

            AccountIconSource = new Uri("ms-appx:///CRMDesktopResources/Assets/SVG_Account_Professional.svg");
            UserIconSource = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-avatar-genericuser.svg");

            // The layout decides the initial required flag, and the object-level requirement below
            // can only add to it when field metadata exists.
            IsMeetingNameRequired = _metadataProvider.IsFieldRequiredOnLayout("remote_meeting__v", remoteMeeting.object_type__v, "meeting_name__v");
            global::Metadata.SeltaVo.Metadata.VaultObject.Field meetingNameField = _metadataProvider.GetObjectField("meeting_name__v", "remote_meeting__v", true);
            if (meetingNameField != null)
            {
                bool fieldNotReadOnly = !_metadataProvider.IsFieldReadOnlyOnLayout("remote_meeting__v", remoteMeeting.object_type__v, "meeting_name__v");
                // Editable only when the layout does not mark the name read-only and the field is
                // editable or creatable; with no field metadata the name stays read-only.
                CanEditMeetingName = fieldNotReadOnly && (meetingNameField.Editable || meetingNameField.Creatable);
                // A MaxLength of zero or less hides the counter; a MaxLength of 80 shows it with
                // an 80-character limit.
                MeetingNameCounterVisible = meetingNameField.MaxLength > 0;
                MeetingNameMaxLength = meetingNameField.MaxLength;
                IsMeetingNameRequired |= meetingNameField.GetIsRequiredOnObject();
            }
            LabelMeetingName = meetingNameField?.Label ?? "Meeting Name";
            _meetingNameInput = RemoteMeeting.meeting_name__v;
            _originalMeetingName = RemoteMeeting.meeting_name__v;

            global::Metadata.SeltaVo.Metadata.VaultObject.Field descriptionField = _metadataProvider.GetObjectField("description__v", "remote_meeting__v", true);
            if (descriptionField != null)
            {
                // Unlike the name, editability ignores the layout's read-only flag; without field
                // metadata the description is not editable and stays hidden.
                CanEditDescription = (descriptionField.Editable || descriptionField.Creatable);
                DescriptionCounterVisible = descriptionField.MaxLength > 0;
                DescriptionMaxLength = descriptionField.MaxLength;
                ShowDescription = true;
            }
            LabelDescription = descriptionField?.Label ?? "Description";
            _descriptionInput = RemoteMeeting.description__v;
            _originalDescription = RemoteMeeting.description__v;

            LabelMeetingPassword = _metadataProvider.GetObjectFieldLabel("meeting_password__v", "remote_meeting__v", "") ?? "Meeting Password";
            // The URL that is shown and copied is produced from the stored join token by the
            // remote meeting utils.
            ZoomURL = _remoteMeetingUtils.Deobfuscate(remoteMeeting.zoom_join_token__v);

            _accountAttendeeItems = new List<VMRemoteMeetingAttendeeItem>();
            _userAttendeeItems = new List<VMRemoteMeetingAttendeeItem>();
            // Must run after the icon URIs and CommandCopy are assigned, because each account row
            // captures them.
            LoadAttendeeItems();
        }

        public MCall Call { get; }
        public IReadOnlyList<ICallEntity> Attendees { get; }

        /// <summary>
        /// A meeting counts as scheduled once it has a meeting id, and the attendee sections appear
        /// only then.
        /// </summary>
        public bool MeetingScheduled => !string.IsNullOrEmpty(RemoteMeeting.meeting_id__v);

        public string MessageCancel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
        public string MessageSave => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
        public string MessageEngageMeeting => MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_SIGNATURE_METHOD", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Engage Meeting");
        public string MessageAttendees => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ATTENDEES, MessageCatalogConstants.MSG_CAT_COMMON, "Attendees");
        public string MessageUserAttendees => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_USER_ATTENDEES, MessageCatalogConstants.MSG_CAT_COMMON, "User Attendees");
        public string MessageCannotUpdateMeetingName => MessageManager.getMessageCatalogWithDefault("CANNOT_UPDATE_MEETING_NAME", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Meeting Name cannot be updated at this time");
        public string MessageOk => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK");

        public RelayCommand Commandcancel__v { get; }
        public RelayCommand CommandSave { get; }
        public RelayCommand<string> CommandCopy { get; }
        public RelayCommand<object> CommandCopyMeetingInformation { get; }

        public MRemoteMeeting RemoteMeeting { get; }
        public string LabelCopyMeetingInformation => MessageManager.getMessageCatalogWithDefault("COPY_MEETING_INFORMATION", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Copy Meeting Information");
        public string LabelMeetingName { get; }
        public string LabelMeetingPassword { get; }
        public string LabelDescription { get; }
        public string LabelZoomURL => MessageManager.getMessageCatalogWithDefault("ZOOM_URL", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Zoom URL");
        public string ZoomURL { get; }

        public string MeetingNameInput
        {
            get => _meetingNameInput;
            // Raising CanExecuteChanged on each edit lets the Save button enable or disable as the
            // user types.
            set => SetProperty(ref _meetingNameInput, value, changed: () => CommandSave.NotifyCanExecuteChanged());
        }
        public bool MeetingNameCounterVisible { get; }
        public int MeetingNameMaxLength { get; }
        public bool CanEditMeetingName { get; }
        public bool IsMeetingNameReadOnly => !CanEditMeetingName;

        public string DescriptionInput
        {
            get => _descriptionInput;
            set => SetProperty(ref _descriptionInput, value, changed: () => CommandSave.NotifyCanExecuteChanged());
        }
        public bool IsMeetingNameRequired { get; }
        public bool DescriptionCounterVisible { get; }
        public int DescriptionMaxLength { get; }
        public bool CanEditDescription { get; }
        public bool IsDescriptionReadOnly => !CanEditDescription;
        public bool ShowDescription { get; }

        public Uri AccountIconSource { get; }
        public Uri UserIconSource { get; }

        public bool ShowAccountAttendeesSection => MeetingScheduled && _accountAttendeeItems.Any();
        public bool ShowUserAttendeesSection => MeetingScheduled && _userAttendeeItems.Any();

        public IReadOnlyList<VMRemoteMeetingAttendeeItem> AccountAttendees => _accountAttendeeItems;
        public IReadOnlyList<VMRemoteMeetingAttendeeItem> UserAttendees => _userAttendeeItems;

        /// <summary>
        /// Awaited by the dialog's owner: false after cancel, true after save, or the exception
        /// that Save caught.
        /// </summary>
        public Task<bool> WaitAsync() => _completion.Task;

        private bool CanSave()
        {
            // An editable, required name that is empty or whitespace blocks saving, even when the
            // description has changed.
            if (CanEditMeetingName && IsMeetingNameRequired && string.IsNullOrWhiteSpace(MeetingNameInput))
            {
                return false;
            }

            // Otherwise an editable field must differ from its snapshot. Typing a name and then
            // restoring the original text disables Save again.
            return (CanEditMeetingName && MeetingNameInput != _originalMeetingName) || (CanEditDescription && DescriptionInput != _originalDescription);
        }

        private void Cancel() => _completion.TrySetResult(false);

        private async Task Save()
        {
            try
            {
                // Changes are measured against the current model rather than the CanSave
                // snapshots.
                var meetingNameChanged = RemoteMeeting.meeting_name__v != MeetingNameInput;
                var descriptionChanged = RemoteMeeting.description__v != DescriptionInput;
                var meetingId = RemoteMeeting.vexternal_id__v;
                // The external id addresses the remote meeting; without one Save returns before
                // sending or saving anything.
                if (string.IsNullOrEmpty(meetingId)) return;

                if(meetingNameChanged is true)
                {
                    // The request is built from the call and the meeting with an empty object
                    // list, and its Description is then set to the new name.
                    var updateMeetingRequest = _remoteMeetingUtils.CreateScheduleMeetingRequest(Call, RemoteMeeting, new List<SObject>());
                    updateMeetingRequest.Description = MeetingNameInput;
                    _remoteMeetingUtils.LogAction("Update", "Update meeting name", Call.id);
                    var (isSuccess, errorMessage, _) = await _remoteMeetingUtils.UpdateMeetingAsync(updateMeetingRequest, meetingId);
                    // On failure the user is told, the input reverts to the model's name, and Save
                    // returns before any local write, so a description edit made at the same time
                    // is not saved either.
                    if (!isSuccess)
                    {
                        _remoteMeetingUtils.LogAction("Update", $"Update meeting name failed: {errorMessage}", Call.id);
                        await _tortenexMessagePopupUtils.ShowMessageAsync(MessageCannotUpdateMeetingName);

                        MeetingNameInput = RemoteMeeting.meeting_name__v;
                        return;
                    }

                    // The model's name changes only after the remote update has succeeded.
                    RemoteMeeting.meeting_name__v = MeetingNameInput;
                }

                if(descriptionChanged is true)
                {
                    RemoteMeeting.description__v = DescriptionInput;
                }

                // The local save and the real-time sync trigger run once, covering both fields
                // together.
                if (meetingNameChanged || descriptionChanged)
                {
                    _remoteMeetingSvc.Save(RemoteMeeting, new HashSet<string>());
                    RealTimeSyncUtils.TriggerRemoteMeetingAutoSend();
                    _remoteMeetingUtils.LogAction("Update", "Update meeting name complete", Call.id);
                }

                // Completes with true even when neither value differed from the model.
                _completion.TrySetResult(true);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the remote call or the popup, is logged and
                // passed to whoever awaits WaitAsync.
                _remoteMeetingUtils.LogAction("Update", $"Update meeting name exception: {ex}", Call.id);
                _completion.TrySetException(ex);
            }
        }

        private void Copy(string textToCopy)
        {
            try
            {
                // Null text does nothing, but an empty string is still placed on the clipboard.
                if (textToCopy != null)
                {
                    DataPackage dataPackage = new();
                    dataPackage.SetText(textToCopy);
                    Clipboard.SetContent(dataPackage);

                    _messageCopiedToClipboard ??= MessageManager.getMessageCatalogWithDefault("COPIED_TO_CLIPBOARD", MessageCatalogConstants.MSG_CAT_COMMON, "Text copied to clipboard");
                    _tortenexMessagePopupUtils.ShowMessageAsync(_messageCopiedToClipboard);
                }
            }
            catch { }
        }

        private void CopyMeetingInformation(object parameter)
        {
            // The command parameter must be a view model of this type; any other value is ignored.
            if (parameter is VMRemoteMeetingEngageEdit viewModel)
            {
                var meetingPassword = viewModel.RemoteMeeting?.meeting_password__v;
                // Joins the name, URL and a "label: password" line with newlines, dropping empty
                // parts; with name "Review" and no password the result is "Review", then the URL
                // on the next line.
                var meetingInfo = string.Join(Environment.NewLine,
                    new string[]
                    {
                            viewModel.MeetingNameInput,
                            viewModel.ZoomURL,
                            string.IsNullOrEmpty(meetingPassword) ? string.Empty : $"{LabelMeetingPassword}: {meetingPassword}"
                    }
                    .Where(s => !string.IsNullOrEmpty(s)));

                Copy(meetingInfo);
            }
        }

        private void LoadAttendeeItems()
        {
            var labelMeetingId = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_MEETING_ID_ENGAGE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Meeting ID");
            var labelCopyLink = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_COPY_LINK_ENGAGE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Copy Link");

            foreach (var attendee in Attendees)
            {
                var attendeeCall = attendee.AttendeeCallObject;
                // Attendees without an attendee call object get no row.
                if (attendeeCall == null)
                {
                    continue;
                }

                // Account rows carry the meeting id, participant URL and copy command, while user
                // rows get only a name and icon; an entity of neither type is skipped.
                if (attendee.Entity is MAccount account)
                {
                    _accountAttendeeItems.Add(new VMRemoteMeetingAttendeeItem
                    {
                        Name = $"{account.last_name_cda__v}, {account.first_name_cda__v}",
                        MeetingId = attendeeCall.tortenex_remote_meeting_id__v,
                        ParticipantURL = attendeeCall.cobrowse_url_participant__v,
                        Icon = AccountIconSource,
                        MeetingIdPrefix = labelMeetingId,
                        LabelCopyLink = labelCopyLink,
                        CopyCommand = CommandCopy
                    });
                }

                if (attendee.Entity is MUser user)
                {
                    _userAttendeeItems.Add(new VMRemoteMeetingAttendeeItem
                    {
                        Name = $"{user.last_name__sys}, {user.first_name__sys}",
                        Icon = UserIconSource
                    });
                }
            }
        }
    }

    /// <summary>
    /// Plain data for one attendee row; its setters raise no change notifications, so values are
    /// meant to be set at creation.
    /// </summary>
    public class VMRemoteMeetingAttendeeItem
    {
        public string Name { get; set; }
        public string MeetingId { get; set; }
        public string ParticipantURL { get; set; }
        public Uri Icon { get; set; }
        public string MeetingIdPrefix { get; set; }
        public string LabelCopyLink { get; set; }
        public RelayCommand<string> CopyCommand { get; set; }
        /// <summary>
        /// Empty when there is no meeting id, otherwise prefixed, for example "Meeting ID: 123".
        /// </summary>
        public string FormattedMeetingId => !string.IsNullOrEmpty(MeetingId)
            ? $"{MeetingIdPrefix}: {MeetingId}"
            : string.Empty;
    }
}
