/*
 * Lets a developer drive meeting UI options from a fixed local text file while a meeting runs.
 * SettingsFromFile reads the file's key=value lines into a dictionary. DebugFromFileSettings reads
 * the file at construction, again after the meeting connects, and again on each detected write,
 * logging a banner each time. It also keeps a table that maps option names to SDK setters taking a
 * bool, which ExecFunc looks up without regard to case. Disconnected stops the file watcher, and
 * the mute methods forward to the audio controller and turn its error code into a bool.
 */
using Tortenex.CrmDesktop.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace MelneDor.Common.Wrappers.ZoomSdk
{
    /// <summary>
    /// Provide a way for developers to configure Zoom UI via a file
    /// </summary>
    public class DebugFromFileSettings : IHonorZoomMeetingSettings, MelneDor.Common.Applications.MeetingSettings.IHonorRemoteMeetingSettings
    {
        #region Init and Setup
        /// <summary>
        /// Fixed settings path, shared by the watcher, which splits it into directory and file
        /// name, and by every Prepare call.
        /// </summary>
        private const string _fileContainsSettings = @"c:\temp\EngageContainsZoomSettings.txt";
        /// <summary>
        /// Option name to SDK setter: each entry takes the bool to apply and returns the SDK's
        /// error code. BuildFunctionsTable fills it.
        /// </summary>
        private Dictionary<string, Func<bool, ZOOM_SDK_WRAP.SDKError>> _dictFuncs = new Dictionary<string, Func<bool, ZOOM_SDK_WRAP.SDKError>>();
        List<string> _errors; 
        private ZOOM_SDK_WRAP.ISettingService _settingService;
        private ZOOM_SDK_WRAP.IMeetingService _meetingService;
        private ZOOM_SDK_WRAP.IChatController _chatController;
        private ZOOM_SDK_WRAP.ISharingController _shareController;
        private ZOOM_SDK_WRAP.IAudioController _audioController;
        private ZOOM_SDK_WRAP.IVideoController _videoController;
        private ZOOM_SDK_WRAP.IUiController _uiController;
        private ZOOM_SDK_WRAP.IParticipantsController _participantsController;
        private ZOOM_SDK_WRAP.IConfigurationController _configurationController;
        private ZOOM_SDK_WRAP.IWaitingRoomController _waitingRoomController;
        private ILogWrapper _logger;
        /// <summary>
        /// Watches only the settings file; created in the constructor and detached in Disconnected.
        /// </summary>
        private FileSystemWatcher _fileWatcher;

        /// <summary>
        /// Create an instance of this provider. This class when used will supply ConfigurationController
        /// with configuration options to the Zoom UI.
        /// It attempts to give developers a wide range of configuration choices, here are another - https://devforum.zoom.us/t/how-to-hide-disable-remove-some-zoom-component-items-from-meeting-ui/120918
        /// </summary>
        /// <exception cref="ArgumentNullException">Inputs requested - Zoom SDK controllers and services.</exception>
        public DebugFromFileSettings(MelneDor.Common.Applications.MeetingSettings.IRemoteMeetingSettings remoteMeetingSettings, ZOOM_SDK_WRAP.ISettingService settingService, ZOOM_SDK_WRAP.IMeetingService meetingService, ZOOM_SDK_WRAP.IChatController chatController
            , ZOOM_SDK_WRAP.ISharingController shareController,
            ZOOM_SDK_WRAP.IAudioController audioController, ZOOM_SDK_WRAP.IVideoController videoController
            , ZOOM_SDK_WRAP.IUiController uiController, ZOOM_SDK_WRAP.IParticipantsController participantsController,
            ZOOM_SDK_WRAP.IConfigurationController configurationController, ZOOM_SDK_WRAP.IWaitingRoomController waitingRoomController
            , ILogWrapper logger)
        {
            // Fields are assigned before the null checks, so _logger is already set when a later
            // check logs a missing argument.
            this._errors = new List<string>();
            this._settingService = settingService;
            this._meetingService = meetingService;
            this._chatController = chatController;
            this._shareController = shareController;
            this._audioController = audioController;
            this._videoController = videoController;
            this._uiController = uiController;
            this._participantsController = participantsController;
            this._configurationController = configurationController;
            this._waitingRoomController = waitingRoomController;
            this._logger = logger;

            // Checks run in parameter order, so the first null argument found is the one reported
            // in the exception.
            this.ThrowArgumentExceptionIfNull(remoteMeetingSettings, "remoteMeetingSettings");
            this.ThrowArgumentExceptionIfNull(settingService, "settingService");
            this.ThrowArgumentExceptionIfNull(meetingService, "meetingService");
            this.ThrowArgumentExceptionIfNull(chatController, "chatController");
            this.ThrowArgumentExceptionIfNull(shareController, "shareController");
            this.ThrowArgumentExceptionIfNull(audioController, "audioController");
            this.ThrowArgumentExceptionIfNull(videoController, "videoController");
            this.ThrowArgumentExceptionIfNull(uiController, "uiController");
            this.ThrowArgumentExceptionIfNull(participantsController, "participantsController");
            this.ThrowArgumentExceptionIfNull(configurationController, "configurationController");
            this.ThrowArgumentExceptionIfNull(waitingRoomController, "waitingRoomController");
            this.ThrowArgumentExceptionIfNull(logger, "logger");
            // The watcher starts before Provider is assigned, so a change event arriving in
            // between hits RunSettings' null check and does nothing.
            _fileWatcher = BuildFileWatcher();
            this.Provider = new SettingsFromFile();
            // Reads the file once now so Provider holds its settings before any meeting event.
            this.Provider.Prepare(_fileContainsSettings, null);  // Initialize the provider to do its job.
            BuildFunctionsTable();
        }

        /// <summary>
        /// Public and settable: assigning null makes RunSettings return without doing anything.
        /// </summary>
        public MelneDor.Common.Applications.MeetingSettings.IRemoteMeetingSettings Provider { get; set; }

        #endregion Init and Setup

        #region Implement IConfigurationSetting
        /// <summary>
        /// Takes no action before connecting and always reports success.
        /// </summary>
        public bool BeforeMeetingConnected()
        {
            return true;
        }

        /// <summary>
        /// Re-reads and logs the settings once the meeting is connected, then always reports
        /// success.
        /// </summary>
        public bool AfterMeetingConnected()
        {
            RunSettings();
            return true;
        }

        public bool Disconnected()
        {
            // Stops change events and unhooks the handler so later writes to the file no longer
            // trigger RunSettings; always reports success.
            if (_fileWatcher != null)
            {
                _fileWatcher.EnableRaisingEvents = false;
                _fileWatcher.Changed -= SettingsFileChanged;
            }
            return true;
        }

        /// <summary>
        /// Each call returns a new, empty list.
        /// </summary>
        public List<string> GetErrorsDetail()
        {
            return new List<string>();
        }
        #endregion Implement IConfigurationSetting

        #region Private implementation
        /// <summary>
        /// The message is logged before the throw; the ?. keeps a null logger from raising a
        /// different exception here.
        /// </summary>
        private void ThrowArgumentExceptionIfNull(object obj, string name)
        {
            if (obj == null)
            {
                string funcMsg = $"Missing DebugZoomSettings Argument:{name}";
                _logger?.Debug(funcMsg);
                throw new ArgumentNullException(funcMsg);
            }
        }

        /// <summary>
        /// Convenience overload that discards the SDK result and never reports unknown keys.
        /// </summary>
        void ExecFunc(string key, bool param, System.Text.StringBuilder sb = null)
        {
            ZOOM_SDK_WRAP.SDKError ret = 0;
            ExecFunc(key, param, ref ret, false, sb);
        }

        /// <summary>
        /// Find the func by key, if not found ignore it, if found run the function with the param.
        /// </summary>
        bool ExecFunc(string key, bool param, ref ZOOM_SDK_WRAP.SDKError ret, bool showUnmatchedKey = false, System.Text.StringBuilder sb = null)
        {
            // Keys are compared in upper case. For example, "hidechatitemonmeetingui" becomes
            // "HIDECHATITEMONMEETINGUI" and matches HideChatItemOnMeetingUI. A null key becomes
            // empty and is rejected on the next line.
            string name = (key ?? string.Empty).ToUpper();
            if (string.IsNullOrEmpty(key) || _dictFuncs.Keys.ToList().All(x => x.ToUpper() != name))
            {
                // An unknown key is noted only when the caller asked for it and passed a builder;
                // either way the method returns false and ret keeps its incoming value.
                if (showUnmatchedKey && sb != null)
                {
                    sb.AppendLine($"DeveloperTestOptions does not contain key=[{key}]");
                }
                return false;
            }
            // The check above already confirmed a match, so the Value here is never the default
            // null delegate.
            var func = _dictFuncs.FirstOrDefault(x => x.Key.ToUpper() == name).Value;
            // Run function
            ret = func(param);
            // Logs the key as the caller spelled it, together with the SDK result, e.g.
            // "DeveloperTestOptions ExecFunc[HidePollOnMeetingUI]=...".
            if (sb != null) sb.AppendLine($"DeveloperTestOptions ExecFunc[{key}]={ret}");
            return true;
        }

        private void BuildFunctionsTable()
        {
            // Clearing first makes a rebuild start from an empty table.
            _dictFuncs.Clear();
            // Each method group converts to Func<bool, SDKError>, so calling an entry forwards the
            // bool to that controller method.
            _dictFuncs["EnableWaitingRoomOnEntry"] = _waitingRoomController.EnableWaitingRoomOnEntry;
            _dictFuncs["EnableLeaveMeetingOptionForHost"] = _meetingService.EnableLeaveMeetingOptionForHost;
            _dictFuncs["ShowParticipantsListWnd"] = _meetingService.ShowParticipantsListWnd;
            _dictFuncs["ShowBottomFloatToolbarWnd"] = _meetingService.ShowBottomFloatToolbarWnd;
            _dictFuncs["ShowSharingToolbar"] = _meetingService.ShowSharingToolbar;
            _dictFuncs["EnablePlayChimeWhenEnterOrExit"] = _audioController.EnablePlayChimeWhenEnterOrExit;
            _dictFuncs["AlwaysShowIconOnTaskBar"] = _configurationController.AlwaysShowIconOnTaskBar;
            _dictFuncs["DisablePopupMeetingWrongPSWDlg"] = _configurationController.DisablePopupMeetingWrongPSWDlg;
            _dictFuncs["DisableShowJoinMeetingWnd"] = _configurationController.DisableShowJoinMeetingWnd;
            _dictFuncs["DisableWaitingForHostDialog"] = _configurationController.DisableWaitingForHostDialog;
            _dictFuncs["EnableApproveRemoteControlDlg"] = _configurationController.EnableApproveRemoteControlDlg;
            _dictFuncs["EnableAutoAdjustMicVolumeWhenJoinAudio"] = _configurationController.EnableAutoAdjustMicVolumeWhenJoinAudio;
            _dictFuncs["EnableAutoAdjustSpeakerVolumeWhenJoinAudio"] = _configurationController.EnableAutoAdjustSpeakerVolumeWhenJoinAudio;
            _dictFuncs["EnableAutoEndOtherMeetingWhenStartMeeting"] = _configurationController.EnableAutoEndOtherMeetingWhenStartMeeting;
            _dictFuncs["EnableClaimHostFeature"] = _configurationController.EnableClaimHostFeature;
            _dictFuncs["EnableDeclineRemoteControlResponseDlg"] = _configurationController.EnableDeclineRemoteControlResponseDlg;
            _dictFuncs["EnableEnterAndExitFullScreenButtonOnMeetingUI"] = _configurationController.EnableEnterAndExitFullScreenButtonOnMeetingUI;
            _dictFuncs["EnableInputMeetingPasswordDlg"] = _configurationController.EnableInputMeetingPasswordDlg;
            _dictFuncs["EnableInviteButtonOnMeetingUI"] = _configurationController.EnableInviteButtonOnMeetingUI;
            // Assigning through the indexer replaces the entry set earlier for the same key, so
            // this key ends up bound to the configuration controller's method, not the meeting
            // service's.
            _dictFuncs["EnableLeaveMeetingOptionForHost"] = _configurationController.EnableLeaveMeetingOptionForHost;
            _dictFuncs["EnableToolTipsShow"] = _configurationController.EnableToolTipsShow;
            _dictFuncs["HideChatItemOnMeetingUI"] = _configurationController.HideChatItemOnMeetingUI;
            _dictFuncs["HideCopyInvitationOnInviteWindow"] = _configurationController.HideCopyInvitationOnInviteWindow;
            _dictFuncs["HideCopyUrlOnInviteWindow"] = _configurationController.HideCopyUrlOnInviteWindow;
            _dictFuncs["HideMeetingInfoOnMeetingUI"] = _configurationController.HideMeetingInfoOnMeetingUI;
            _dictFuncs["HidePollOnMeetingUI"] = _configurationController.HidePollOnMeetingUI;
            _dictFuncs["HideQAOnMeetingUI"] = _configurationController.HideQAOnMeetingUI;
            _dictFuncs["HideReactionsOnMeetingUI"] = _configurationController.HideReactionsOnMeetingUI;
            _dictFuncs["HideRecordItemOnMeetingUI"] = _configurationController.HideRecordItemOnMeetingUI;
            _dictFuncs["HideRemoteControlOnMeetingUI"] = _configurationController.HideRemoteControlOnMeetingUI;
            _dictFuncs["HideShareButtonOnMeetingUI"] = _configurationController.HideShareButtonOnMeetingUI;
            _dictFuncs["HideSwitchCameraButton"] = _configurationController.HideSwitchCameraButton;
            _dictFuncs["HideUpgradeFreeMeetingButton"] = _configurationController.HideUpgradeFreeMeetingButton;
            _dictFuncs["SetBottomFloatToolbarWndVisibility"] = _configurationController.SetBottomFloatToolbarWndVisibility;
            _dictFuncs["SetFloatVideoWndVisibility"] = _configurationController.SetFloatVideoWndVisibility;
            _dictFuncs["SetSharingToolbarVisibility"] = _configurationController.SetSharingToolbarVisibility;
            _dictFuncs["EnableShareWhiteBoard"] = _configurationController.EnableShareWhiteBoard;
            _dictFuncs["EnableCloudWhiteboard"] = _configurationController.EnableCloudWhiteboard;
        }

        private FileSystemWatcher BuildFileWatcher()
        {
            // Only last-write changes to the one named file raise events, so other files in the
            // same folder are ignored.
            FileSystemWatcher watcher = new FileSystemWatcher()
            {
                Path = Path.GetDirectoryName(_fileContainsSettings),
                NotifyFilter = NotifyFilters.LastWrite,
                Filter = Path.GetFileName(_fileContainsSettings)
            };
            watcher.Changed += SettingsFileChanged;
            watcher.EnableRaisingEvents = true;
            return watcher;
        }
        private async void SettingsFileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Events are switched off while handling one change, because a single save can
                // raise several Changed events.
                _fileWatcher.EnableRaisingEvents = false;
                // The 500 ms wait gives the writing program time to finish before the file is
                // read.
                await System.Threading.Tasks.Task.Delay(500);
                RunSettings();
                await System.Threading.Tasks.Task.Delay(200);
                // A system sound tells the developer the new settings have been read.
                System.Media.SystemSounds.Asterisk.Play();
            }
            finally
            {
                // Runs even if an earlier step throws, so the watcher keeps reporting later saves.
                _fileWatcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Run every option the user requested, and then log the Zoom codes from each request.
        /// </summary>
        private void RunSettings()
        {
            if (Provider == null)
            {
                return; // nothing to see or do;
            }
            try
            {
                // Re-reads the file on every run, so the latest saved contents replace what the
                // provider held before.
                Provider.Prepare(_fileContainsSettings, null);  // Initialize the provider to do its job.
                var sb = new System.Text.StringBuilder();
                sb.AppendLine();
                sb.AppendLine("=====================> Start running the Zoom UI options");
                sb.AppendLine("ToDo: Metadata has changed.");
                sb.AppendLine("=====================> Start running the Zoom UI options");
                sb.AppendLine();
                _logger.Info(sb.ToString());
            }
            catch (Exception exc)
            {
                // Exceptions are logged at debug level and swallowed, so a bad file or read error
                // never reaches the meeting event or the watcher handler.
                _logger.Debug("DebugFromFileSettings.RunSettings Exception:" + exc.Message);
            }
        }


        public bool UnMuteAudio(UInt64 userId)
        {
            // Returns true only for SDKERR_SUCCESS; every other SDK code becomes false.
            ZOOM_SDK_WRAP.SDKError ret = _audioController.UnMuteAudio(userId);
            return (ret == ZOOM_SDK_WRAP.SDKError.SDKERR_SUCCESS);
        }


        public bool MuteAudio(UInt64 userId, bool allowUnmuteBySelf = true)
        {
            // allowUnmuteBySelf is passed through unchanged and defaults to true; the result is
            // mapped to a bool the same way as in UnMuteAudio.
            ZOOM_SDK_WRAP.SDKError ret = _audioController.MuteAudio(userId, allowUnmuteBySelf);
            return (ret == ZOOM_SDK_WRAP.SDKError.SDKERR_SUCCESS);
        }

        #endregion Private implementation
    }

    /// <summary>
    /// Read the configuration options as a string in a text file.
    /// </summary>
    public class SettingsFromFile: MelneDor.Common.Applications.MeetingSettings.BaseRemoteMeetingSettings
    {
        /// <summary>
        /// Parsed settings from the last read, keyed by trimmed option name; a later line with the
        /// same key replaces the earlier value.
        /// </summary>
        protected Dictionary<string, string> DictSettings = new Dictionary<string, string>();
        private string _fileContainsSettings = string.Empty;

        /// <summary>
        /// The base class is prepared first. The dictionary is then emptied, and only a string
        /// input (a file path) refills it, so any other input leaves no settings.
        /// </summary>
        public override void Prepare(object input, DataModelsShared.RemoteMeeting.EngageMetadata engageMetadata)
        {
            base.Prepare(input, engageMetadata);
            DictSettings.Clear();

            if (input is string)
            {
                _fileContainsSettings = input as string;
                GetGettingsFromFile();
            }
            return;
        }

        private void GetGettingsFromFile()
        {
            try
            {
                DictSettings.Clear();
                // A missing path or missing file leaves the dictionary empty instead of raising an
                // error.
                if (string.IsNullOrEmpty(_fileContainsSettings) || !System.IO.File.Exists(_fileContainsSettings)) return;
                string line;
                System.IO.StreamReader file = new System.IO.StreamReader(_fileContainsSettings);
                while ((line = file.ReadLine()) != null)
                {
                    // Each line is parsed on its own; lines that fail to parse are skipped without
                    // stopping the read.
                    AddSetting(line);
                }
                file.Close();
            }
            catch (Exception)
            {
                // Any failure while reading discards the lines already added, so the result is
                // either the whole file or nothing.
                DictSettings.Clear();
            }
        }

        private void AddSetting(string line)
        {
            string input = line?.Trim();
            // Blank lines and lines starting with "##" or "//" after trimming are treated as
            // comments.
            if (string.IsNullOrEmpty(input) || input.StartsWith("##") || input.StartsWith("//")) return;
            string data, key;
            if (GetTwoParts(input, out key, out data))
            {
                if (IsAcceptedOption(key))
                {
                    DictSettings[key.Trim()] = TrimCommentIfNeeded(data);
                }
            }
        }

        /// <summary>
        /// Find if the data item has the optional comment starter string and remove it with following text.
        /// </summary>
        string TrimCommentIfNeeded(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                // Uses the last " //", so "true // hide chat" gives "true", and "a // b // c"
                // gives "a // b". Data arrives trimmed, so it cannot start with a space and a
                // match at index 0 cannot occur.
                int startComment = data.LastIndexOf(" //", StringComparison.Ordinal);
                if (startComment > 0)
                {
                    return data.Substring(0, startComment).Trim();
                }
            }
            return data;
        }

        /// <summary>
        /// Take a string in the format of something = something, as the input.
        /// Return the two sides of the '='.
        /// </summary>
        private bool GetTwoParts(string input, out string key, out string data)
        {
            // Splits at the first '='. "HidePollOnMeetingUI = true" gives key
            // "HidePollOnMeetingUI" and data "true", and "a=b=c" gives key "a" and data "b=c".
            key = data = string.Empty;
            if (string.IsNullOrEmpty(input)) return false;
            int pos = input.IndexOf('=');
            // Rejects lines with no '=' or with '=' as the last character, such as "x =" after
            // trimming.
            if (pos < 0 || pos + 1 >= input.Length) return false;

            key = input.Substring(0, pos).Trim();
            data = input.Substring(pos + 1).Trim();
            // Both sides must be non-empty after trimming, so "=true" fails because its key is
            // empty.
            return !(string.IsNullOrEmpty(key) || string.IsNullOrEmpty(data));
        }

        bool IsAcceptedOption(string option)
        {
            // Any key that is not blank is accepted. Keys from GetTwoParts are already non-empty
            // and trimmed, so every parsed line passes.
            if (string.IsNullOrWhiteSpace(option)) return false;

            return true;
        }


    }
}
