/*
 * Applies a fixed set of meeting UI, audio and video settings through SDK controller interfaces at
 * two points, before and after a meeting connects, and adds extra settings when event mode is
 * active. Every SDK call's result code passes through AddErrorInfoIfFails, which adds a message to
 * the shared _errors list for any non-success code. The action methods clear that list on entry
 * and report success as the list being empty at the end. Callers collect the messages with
 * GetErrorsDetail, so messages survive only until the next action call or retrieval. Exceptions in
 * the two connection hooks become an error message and a false return.
 */
using System;
using System.Collections.Generic;
using MelneDor.Common.Applications.MeetingSettings;
using ZOOM_SDK_WRAP;

namespace MelneDor.Common.Wrappers.ZoomSdk
{
	public class HonorZoomMeetingSettings : IHonorZoomMeetingSettings, IHonorRemoteMeetingSettings
	{
		/// <summary>
		/// Holds the messages for the current action call; it is filled by AddErrorInfoIfFails and
		/// by the catch blocks, and emptied by ClearErrors and GetErrorsDetail.
		/// </summary>
		private List<string> _errors = new List<string>();
		private ISettingService _settingService;
		private IMeetingService _meetingService;
		private IChatController _chatController;
		private ISharingController _shareController;
		private IAudioController _audioController;
		private IVideoController _videoController;
		private IUiController _uiController;
		private IParticipantsController _participantsController;
		private IConfigurationController _configurationController;
		private IWaitingRoomController _waitingRoomController;
		private IGetTortenexMeetingType _getMeetingType;
		private ILogWrapper _logger;
		
		/// <summary>
		/// Fields are assigned before the checks, and a null argument raises ArgumentNullException;
		/// because logger is checked last, ThrowArgumentExceptionIfNull reads _logger with ?. so
		/// that reporting an earlier missing argument still works when the logger is null.
		/// </summary>
		public HonorZoomMeetingSettings(IRemoteMeetingSettings remoteMeetingSettings, 
			ISettingService settingService,
			IMeetingService meetingService, 
			IChatController chatController, 
			ISharingController shareController, 
			IAudioController audioController,
			IVideoController videoController, 
			IUiController uiController, 
			IParticipantsController participantsController, 
			IConfigurationController configurationController,
			IWaitingRoomController waitingRoomController,
			ILogWrapper logger,
			IGetTortenexMeetingType getMeetingType)
		{
			_settingService = settingService;
			_meetingService = meetingService;
			_chatController = chatController;
			_shareController = shareController;
			_audioController = audioController;
			_videoController = videoController;
			_uiController = uiController;
			_participantsController = participantsController;
			_configurationController = configurationController;
			_waitingRoomController = waitingRoomController;
			_logger = logger;
			_getMeetingType = getMeetingType;
			this.Provider = remoteMeetingSettings;
			ThrowArgumentExceptionIfNull(remoteMeetingSettings, nameof(remoteMeetingSettings));

			ThrowArgumentExceptionIfNull(settingService, nameof(settingService));
			ThrowArgumentExceptionIfNull(meetingService, nameof(meetingService));
			ThrowArgumentExceptionIfNull(chatController, nameof(chatController));
			ThrowArgumentExceptionIfNull(shareController, nameof(shareController));
			ThrowArgumentExceptionIfNull(audioController, nameof(audioController));
			ThrowArgumentExceptionIfNull(videoController, nameof(videoController));
			ThrowArgumentExceptionIfNull(uiController, nameof(uiController));
			ThrowArgumentExceptionIfNull(participantsController, nameof(participantsController));
			ThrowArgumentExceptionIfNull(configurationController, nameof(configurationController));
			ThrowArgumentExceptionIfNull(waitingRoomController, nameof(waitingRoomController));
			ThrowArgumentExceptionIfNull(getMeetingType, nameof(getMeetingType));
			ThrowArgumentExceptionIfNull(logger, nameof(logger));
		}

		/// <summary>
		/// Event mode is on when the engage-meetings permission is exactly true or the meeting type
		/// reports an event type. Both inputs are logged on every read, so each hook that reads it
		/// writes one info line.
		/// </summary>
		private bool IsEventMeetingOn
		{
			get
			{
				var setting = Provider.EngageMetadata.Data.Permissions.IsEngageMeetingsEnabled == true;
				_logger.Info($"IsEngageMeetingsEnabled={setting}, MeetingType.IsEventType={_getMeetingType.IsEventType}");
				return setting||_getMeetingType.IsEventType;
			}
		}
		
		#region IHonorMeetingSettings
		public IRemoteMeetingSettings Provider { get; set; }
		/// <summary>
		/// Failed settings do not stop the sequence; every call still runs. When event mode is off,
		/// the base stage's result is returned, which equals _errors being empty. Otherwise the
		/// waiting room is enabled on entry and the share button is shown, and the result is false
		/// if any call in either stage failed.
		/// </summary>
		public bool AfterMeetingConnected()
		{
			try
			{
				ClearErrors();
				var isBaseMeetingSettingOk = OriginalMeetingSetting2();

				if (!IsEventMeetingOn) return isBaseMeetingSettingOk;
				

				var sdkErrCode = _waitingRoomController.EnableWaitingRoomOnEntry(true);
				AddErrorInfoIfFails(sdkErrCode, nameof(_waitingRoomController.EnableWaitingRoomOnEntry), true);

				sdkErrCode = _configurationController.HideShareButtonOnMeetingUI(false);
				AddErrorInfoIfFails(sdkErrCode, nameof(_configurationController.HideShareButtonOnMeetingUI), false);
				
				return _errors.Count == 0;
			}
			catch (Exception e)
			{
				_errors.Add(e.Message);
				return false;
			}
		}
		/// <summary>
		/// The return values of both stages are ignored; success is judged from _errors. For
		/// example, if HideReactionsOnMeetingUI returns a non-success code, the remaining calls
		/// still run, _errors holds one entry, and the method returns false.
		/// </summary>
		public bool BeforeMeetingConnected()
		{
			try
			{
				ClearErrors();
				
				OriginalMeetingSettins1();

				if (IsEventMeetingOn) EventTypeSettings();
				
				return _errors.Count == 0;
			}
			catch (Exception e)
			{
				_errors.Add(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Only resets the error list and always reports success.
		/// </summary>
		public bool Disconnected()
		{
			ClearErrors();
			return true;
		}

		/// <summary>
		/// The result reflects only this SDK call; on failure, the message is also kept for
		/// GetErrorsDetail.
		/// </summary>
		public bool UnMuteAudio(ulong userId)
		{
			ClearErrors();
			SDKError err = _audioController.UnMuteAudio(userId);
			AddErrorInfoIfFails(err, nameof(_audioController.UnMuteAudio));
			return err == SDKError.SDKERR_SUCCESS;
		}

		/// <summary>
		/// allowUnmuteBySelf is passed straight to the SDK and defaults to letting the user unmute
		/// themselves.
		/// </summary>
		public bool MuteAudio(ulong userId, bool allowUnmuteBySelf=true)
		{
			ClearErrors();
			SDKError err = _audioController.MuteAudio(userId, allowUnmuteBySelf);
			AddErrorInfoIfFails(err, nameof(_audioController.MuteAudio));
			return err == SDKError.SDKERR_SUCCESS;
		}

		/// <summary>
		/// A copy is returned before clearing, so the caller's list is unaffected by later calls,
		/// and a second call without an action in between returns an empty list.
		/// </summary>
		public List<string> GetErrorsDetail()
		{
			var result = new List<string>(_errors);
			_errors.Clear();
			return result;
		}
		#endregion
		private void ClearErrors()
		{
			_errors.Clear();
		}

		/// <summary>
		/// The message names the missing argument and is logged at debug level before the exception
		/// is thrown.
		/// </summary>
		private void ThrowArgumentExceptionIfNull(object obj, string name)
		{
			if (obj == null)
			{
				var msg = "Missing HonorZoomMeetingSettings Argument:" + name;
				_logger?.Debug(msg);
				throw new ArgumentNullException(msg);
			}
		}
		
		/// <summary>
		/// The settings are driven by the engage metadata messages. The record and chat items are
		/// hidden unless their flag is exactly true, and the chime plays only when EnterExitChime
		/// is exactly true. For example, CloudRecording true gives hide=false, so the record item
		/// is shown.
		/// </summary>
		private bool EventTypeSettings()
		{
			var hideRecodingMeetingUI = !(Provider.EngageMetadata.Data.Messages.CloudRecording == true);
			var sdkErrCode = _configurationController.HideRecordItemOnMeetingUI(hideRecodingMeetingUI);
			AddErrorInfoIfFails(sdkErrCode, nameof(_configurationController.HideRecordItemOnMeetingUI), hideRecodingMeetingUI);

			var enterOrExitChime = Provider.EngageMetadata.Data.Messages.EnterExitChime == true;
			sdkErrCode = _audioController.EnablePlayChimeWhenEnterOrExit(enterOrExitChime);
			AddErrorInfoIfFails(sdkErrCode, nameof(_audioController.EnablePlayChimeWhenEnterOrExit), enterOrExitChime);
			
			var hideChat = !(Provider.EngageMetadata.Data.Messages.Chat == true);
			sdkErrCode = _configurationController.HideChatItemOnMeetingUI(hideChat);
			AddErrorInfoIfFails(sdkErrCode, nameof(_configurationController.HideChatItemOnMeetingUI), hideChat);
			
			
			return _errors.Count == 0;
		}

		/// <summary>
		/// Runs after connection. It shows the bottom toolbar, hides the participants list, and
		/// turns off the host leave option, the invite button and both whiteboards.
		/// </summary>
		private bool OriginalMeetingSetting2()
		{
			var sdkErrCode = _meetingService.ShowBottomFloatToolbarWnd(true);
			AddErrorInfoIfFails(sdkErrCode, nameof(_meetingService.ShowBottomFloatToolbarWnd), true);

			sdkErrCode = _meetingService.ShowParticipantsListWnd(false);
			AddErrorInfoIfFails(sdkErrCode, nameof(_meetingService.ShowParticipantsListWnd), false);

			sdkErrCode = _meetingService.EnableLeaveMeetingOptionForHost(false);
			AddErrorInfoIfFails(sdkErrCode, nameof(_meetingService.EnableLeaveMeetingOptionForHost), false);
			
			sdkErrCode = _configurationController.EnableInviteButtonOnMeetingUI(false);
			AddErrorInfoIfFails(sdkErrCode, nameof(_configurationController.EnableInviteButtonOnMeetingUI), false);

			sdkErrCode = _configurationController.EnableShareWhiteBoard(false);
			AddErrorInfoIfFails(sdkErrCode, nameof(_configurationController.EnableShareWhiteBoard), false);

			sdkErrCode = _configurationController.EnableCloudWhiteboard(false);
			AddErrorInfoIfFails(sdkErrCode, nameof(_configurationController.EnableCloudWhiteboard), false);
			
			// Only the meeting type hides the record item here; for other types, the item keeps
			// whatever state it already had.
			if (_getMeetingType.IsMeetingType)
			{
				sdkErrCode = _configurationController.HideRecordItemOnMeetingUI(true);
				AddErrorInfoIfFails(sdkErrCode, nameof(_configurationController.HideRecordItemOnMeetingUI), true);
			}

			// Video follows the user's auto-turn-off-on-join setting. These calls pass no data, so
			// a failure message has no Param part.
			if (_settingService.IsAutoTurnOffVideoWhenJoinMeetingEnabled())
			{
				sdkErrCode = _videoController.MuteVideo();
				AddErrorInfoIfFails(sdkErrCode, nameof(_videoController.MuteVideo));
			}
			else
			{
				sdkErrCode = _videoController.UnmuteVideo();
				AddErrorInfoIfFails(sdkErrCode, nameof(_videoController.UnmuteVideo));
			}
			return _errors.Count == 0;
		}
		
		/// <summary>
		/// Runs before connection. It suppresses the join meeting window, hides reactions and
		/// meeting info, and turns off both whiteboards.
		/// </summary>
		private bool OriginalMeetingSettins1()
		{
			var sdkErrCode = _configurationController.DisableShowJoinMeetingWnd(true);
			AddErrorInfoIfFails(sdkErrCode, nameof(_configurationController.DisableShowJoinMeetingWnd), true);

			sdkErrCode = _configurationController.HideReactionsOnMeetingUI(true);
			AddErrorInfoIfFails(sdkErrCode, nameof(_configurationController.HideReactionsOnMeetingUI), true);

			sdkErrCode = _configurationController.HideMeetingInfoOnMeetingUI(true);
			AddErrorInfoIfFails(sdkErrCode, nameof(_configurationController.HideMeetingInfoOnMeetingUI), true);

			sdkErrCode = _configurationController.EnableShareWhiteBoard(false);
			AddErrorInfoIfFails(sdkErrCode, nameof(_configurationController.EnableShareWhiteBoard), false);

			sdkErrCode = _configurationController.EnableCloudWhiteboard(false);
			AddErrorInfoIfFails(sdkErrCode, nameof(_configurationController.EnableCloudWhiteboard), false);
			
			
			
			return _errors.Count == 0;
		}
		
		/// <summary>
		/// The flag becomes "True" or "False", so a failure message shows Param=True or
		/// Param=False.
		/// </summary>
		private void AddErrorInfoIfFails(SDKError errCode, string apiName, bool data)
		{
			AddErrorInfoIfFails(errCode, apiName, data.ToString());
		}

		/// <summary>
		/// A success code records nothing. Otherwise the message is "Setting
		/// MuteVideo:&lt;code&gt;" when data is null or empty, or "Setting HideChatItemOnMeetingUI
		/// [Param=False]:&lt;code&gt;" when data is given. Each message is both stored in _errors
		/// and logged at debug level.
		/// </summary>
		private void AddErrorInfoIfFails(SDKError errCode, string apiName, string data = null)
		{
			if (errCode == SDKError.SDKERR_SUCCESS) return;
			string msg;
			if (string.IsNullOrEmpty(data))
			{
				msg = "Setting " + apiName + ":" + errCode;
			}
			else
			{
				msg = $"Setting {apiName} [Param={data}]:{errCode}";
			}
			_errors.Add(msg);
			_logger.Debug(msg);
		}
	}
}
