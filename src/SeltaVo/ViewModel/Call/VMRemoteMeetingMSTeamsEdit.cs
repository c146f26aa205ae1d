/*
 * Edits the name of a Microsoft Teams remote meeting tied to a call. The constructor reads field
 * metadata, the page layout and internet availability to decide what is shown and whether the name
 * can be edited, then seeds the input from the meeting record. Save sends a changed name to the
 * Teams meeting service, and only after a SUCCESS status does it write the name to the model,
 * store it locally and trigger real-time sync. Callers await WaitAsync, which is completed by
 * whichever of Cancel or Save finishes first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.View.Controls;
using SeltaVo.Settings;
using Windows.ApplicationModel.DataTransfer;
using SeltaVo.View.Metadata;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using DataModelsShared.RemoteMeeting;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel.Call
{
    public class VMRemoteMeetingMSTeamsEdit : TortenexObservableObject
    {
        /// <summary>
        /// Completed only through TrySet calls, so the first result wins and any later Cancel or
        /// Save leaves the awaited value unchanged.
        /// </summary>
        private readonly TaskCompletionSource<bool> _completion = new();
        /// <summary>
        /// Resolved from the service locator when the object is constructed, so the provider must
        /// already be registered before this dialog is created.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        private readonly IDataService _remoteMeetingSvc;
        private readonly IScheduleRemoteMeetingUtils _remoteMeetingUtils;
        public string TitleLabel { get; set; }
        public string MeetingNameLabel { get; }
        public string MeetingUrlLabel { get; }
        public string MeetingIDLabel { get; }
        public string MeetingPasscodeLabel { get; }
        public string CancelLabel { get; }
        public string SaveLabel { get; }
        /// <summary>
        /// Stays 0 when there is no meeting name field metadata. MeetingNameCounterVisible is false
        /// in that case too.
        /// </summary>
        public int MeetingNameMaxLength { get; }
        /// <summary>
        /// Stays false when the meeting name field metadata is missing, because it is only set
        /// inside the metadata check in the constructor.
        /// </summary>
        public bool CanEditMeetingName { get; }
        public bool MeetingNameCounterVisible { get; }
        public Uri CopyIconSource { get; }
        public RelayCommand Commandcancel__v { get; }
        public RelayCommand Commandsave__v { get; }
        public RelayCommand<string> CommandCopy { get; }

        public MCall Call { get; }
        public MRemoteMeeting RemoteMeeting { get; }

        private string _meetingNameInput;
        public string MeetingNameInput
        {
            get =>  _meetingNameInput;
            // Raises the save command's can-execute event on every edit. The command has no
            // predicate, so it stays enabled whatever this value is.
            set => SetProperty(ref _meetingNameInput, value, changed: () => Commandsave__v.NotifyCanExecuteChanged());
        }

        bool _CanShowMeetingName;
        public bool CanShowMeetingName
        {
            get => _CanShowMeetingName;
            set => SetProperty(ref _CanShowMeetingName, value);
        }

        bool _CanShowPassword;
        public bool CanShowPassword
        {
            get => _CanShowPassword;
            set => SetProperty(ref _CanShowPassword, value);
        }

        public VMRemoteMeetingMSTeamsEdit(MCall call,
                                         MRemoteMeeting remoteMeeting,
                                         IDataService remoteMeetingSvc,
                                         IScheduleRemoteMeetingUtils remoteMeetingUtils)
        {
            _remoteMeetingSvc = remoteMeetingSvc;
            _remoteMeetingUtils = remoteMeetingUtils;
            Call = call;
            RemoteMeeting = remoteMeeting;

            Commandcancel__v = new RelayCommand(Cancel);
            // Unlike the other dialog, no CanExecute is given, so Save stays enabled even with no
            // changes. Save then returns false.
            Commandsave__v = new RelayCommand(() => { Save(); });
            CommandCopy = new RelayCommand<string>(Copy);

            CopyIconSource = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-copy.svg");

            // Each label falls back to its English default only when the lookup returns null.
            TitleLabel = MessageManager.getMessageCatalogWithDefault("MS_TEAMS_MEETING", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Microsoft Teams Meeting");
            MeetingUrlLabel = _metadataProvider.GetObjectFieldLabel("ms_teams_meeting_link__v", "remote_meeting__v", "") ?? "Microsoft Teams Url";
            MeetingIDLabel = _metadataProvider.GetObjectFieldLabel("meeting_id__v", "remote_meeting__v", "") ?? "Meeting ID";
            MeetingPasscodeLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_MS_TEAMS_PASSCODE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Passcode");
            CancelLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            SaveLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");

            global::Metadata.SeltaVo.Metadata.VaultObject.Field meetingPasscodeField = _metadataProvider.GetObjectField("meeting_password__v", "remote_meeting__v", true);
            if (meetingPasscodeField != null)
            {
                // The passcode row depends on the field's edit and create flags. When there is no
                // metadata it stays hidden.
                CanShowPassword = meetingPasscodeField.Editable || meetingPasscodeField.Creatable;
            }

            global::Metadata.SeltaVo.Metadata.VaultObject.Field meetingNameField = _metadataProvider.GetObjectField("meeting_name__v", "remote_meeting__v", true);
            if (meetingNameField != null)
            {
                // The name row is shown whenever the field metadata exists, even when
                // CanEditMeetingName ends up false.
                CanShowMeetingName = true;
                // For example, a MaxLength of 128 shows the counter with a limit of 128, while 0
                // hides it.
                MeetingNameCounterVisible = meetingNameField.MaxLength > 0;
                MeetingNameMaxLength = meetingNameField.MaxLength;

                // The null-conditional chain gives a null fieldConfig when either the page config
                // or the field control is missing.
                DescribeFieldConfig fieldConfig = DescribePageBuilder.CreatePageConfig("remote_meeting__v", RemoteMeeting.object_type__v, false, "", null)?.GetDescrFieldControl(meetingNameField.Name);
                // Editing needs both a layout that is not read-only and internet access, checked
                // once when the dialog opens. A missing page config counts as editable.
                CanEditMeetingName = fieldConfig?.ReadOnly != true && _remoteMeetingUtils.InternetAvailable();
            }
            MeetingNameLabel = meetingNameField?.Label ?? "Meeting Name";
            // Save compares this input with RemoteMeeting.meeting_name__v itself rather than a
            // stored copy, so after a successful save the new name becomes the baseline.
            _meetingNameInput = RemoteMeeting.meeting_name__v;
        }

        public Task<bool> WaitAsync() => _completion.Task;

        /// <summary>
        /// Cancel completes with true here, while Save reports false when nothing was updated.
        /// </summary>
        void Cancel() => _completion.TrySetResult(true);
        private async Task Save()
        {
            // Stays false when the name is unchanged, so an unchanged Save closes the dialog with
            // false.
            bool wasUpdateSuccessful = false;

            try
            {
                // This is an ordinal string comparison. For example, a stored null name and an
                // empty input count as different, so an update is attempted.
                if(RemoteMeeting.meeting_name__v != MeetingNameInput)
                {
                    string errorMessage = null;
                    // Only calls typed as MS Teams can be renamed here. Any other type records an
                    // error, shows the failure popup and reverts the input.
                    if (Call.RemoteMeetingType == RemoteMeetingType.MSTeams)
                    {
                        if (RemoteMeeting.vexternal_id__v.IsSomething())
                        {
                            // This service is resolved on each save rather than in the
                            // constructor.
                            var remoteMeetingService = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Services.IMSTeamsRemoteMeetingService>();
                            // The update always resends the call start in ISO 8601 UTC and the
                            // duration. When they are missing, it uses the current time and 30
                            // minutes.
                            MSTeamsChangeResponse response = await remoteMeetingService.UpdateMSTeamsMeeting(RemoteMeeting.vexternal_id__v, new MSTeamsUpdateRequest(MeetingNameInput, Call?.call_datetime__v?.ToUniversalTime().ToString("o") ?? DateTime.Now.ToUniversalTime().ToString("o"), (int)Call.duration__v.GetValueOrDefault(30)));
                            // The status must equal "SUCCESS" exactly, including case. Any other
                            // value, or a null response, counts as a failure.
                            if (response?.Status == "SUCCESS")
                            {
                                wasUpdateSuccessful = true;
                            }
                            else
                            {
                                // If the response is null this line throws, and the catch below
                                // handles it.
                                errorMessage = $"Failure updating MS Teams meeting {RemoteMeeting.vexternal_id__v}: {response.ResponseCode}";
                            }
                        }
                        else
                        {
                            errorMessage = "Call is marked as MS Teams but vexternal_id__v is empty.";
                        }
                    }
                    else
                    {
                        errorMessage = "Invalid remote meeting type.";
                    }
                    // Local save and sync happen only after the Teams service reports SUCCESS.
                    if (wasUpdateSuccessful)
                    {
                        // The model is changed before the local save so that the stored record and
                        // the queued sync carry the new name.
                        RemoteMeeting.meeting_name__v = MeetingNameInput;
                        _remoteMeetingSvc.Save(RemoteMeeting, new HashSet<string>());
                        RealTimeSyncUtils.TriggerRemoteMeetingAutoSend();
                        _remoteMeetingUtils.LogAction("Update", "Update meeting name complete", Call.id);
                    }
                    else
                    {
                        _remoteMeetingUtils.LogAction("Update", $"Update meeting name failed: {errorMessage}" , Call.id);
                        // The popup is awaited before the input is reverted, so the rejected text
                        // stays in the box while the message is showing.
                        await TortenexMessageOK.ShowMessage(MessageManager.getMessageCatalogWithDefault("CANNOT_UPDATE_MEETING_NAME", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Meeting Name cannot be updated at this time"), sender: this);
                        // The input is reverted after the message, but the dialog still closes
                        // below with false.
                        MeetingNameInput = RemoteMeeting.meeting_name__v;
                    }
                }
            }
            catch (Exception ex)
            {
                _remoteMeetingUtils.LogAction("Update", $"Update meeting name exception: {ex}" , Call.id);
                // The exception text is logged in full before the completion task is faulted, so
                // anyone awaiting WaitAsync sees the same exception.
                _completion.TrySetException(ex);
            }

            // Runs after the catch too. It has no effect there, because the task is already
            // faulted.
            _completion.TrySetResult(wasUpdateSuccessful);
        }

        /// <summary>
        /// A null text does nothing, but an empty string is still placed on the clipboard.
        /// </summary>
        private void Copy(string textToCopy)
        {
            if (textToCopy != null)
            {
                DataPackage dataPackage = new();
                dataPackage.SetText(textToCopy);
                // Unlike the Engage dialog, there is no confirmation popup and no exception
                // handling.
                Clipboard.SetContent(dataPackage);
            }
        }
    }
}
