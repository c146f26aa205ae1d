/*
 * Wraps the Zoom Windows SDK so the CRM can initialise it, authenticate, start or join a meeting,
 * share a window, monitor or image, control audio and video, and tear everything down. Init
 * creates the SDK and a network connection helper. When that helper reports that the proxy step is
 * complete, AuthenticateWithZoom runs, and UpdateCreds can repeat it later with new keys.
 * StartMeeting and JoinMeeting each rebuild the meeting service and its controllers, wire their
 * callbacks to the private *_eventHandler methods, and then ask the SDK to start or join. Those
 * handlers update shared state such as sharingStatus and userid and pass results on through the
 * public events, while vmi_SharingStatus records what this wrapper itself last asked to share.
 * Shutdown destroys the SDK services, Dispose releases them and cleans up the SDK, and Init runs
 * both before it replaces an existing SDK.
 */
using DataModelsShared.RemoteMeeting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using MelneDor.Common.Wrappers.Interfaces;
using Microsoft.Win32;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Features;
using ZOOM_SDK_WRAP;
using Exception = System.Exception;
using MeetingStatus = ZOOM_SDK_WRAP.MeetingStatus;
using System.Globalization;
using System.IO;
using DataModelsShared;

using Newtonsoft.Json;
using MelneDor.Common.Applications.MeetingSettings;
using System.Runtime.CompilerServices;
using MelneDor.Common.Wrappers;

namespace MelneDor.Common.Wrappers.ZoomSdk
{
    public partial class ZoomSdkWrapper : IDisposable, IZoomSdkWrapper
    {
        /// <summary>
        /// _microphoneON, _videoOn and _myVoiceInMix start true and are negated into the
        /// isAudioOff, isVideoOff and isMyVoiceInMix flags of the start and join parameters.
        /// JoinMeeting overwrites the first two, so a later StartMeeting on the same instance
        /// inherits the last join's choices.
        /// </summary>
        private bool _microphoneON = true;
        private string _attendeeName = string.Empty;
        /// <summary>
        /// Not assigned by the code here, so it keeps its default false when SetupInitialParameters
        /// copies it into InitParam.isMultiProcessMode.
        /// </summary>
        private bool _isMultiProcessMode;
        private bool _videoOn = true;
        private bool _myVoiceInMix = true;
        private bool _bJoin;
        /// <summary>
        /// Set to true by JoinMeeting and to false by StartMeeting. The in-meeting branch of
        /// MeetingEvent_eventHandler uses it to choose between the attendee adjustments and the
        /// honor-settings path.
        /// </summary>
        private bool isJoin;
        private string _participantId;
        /// <summary>
        /// Passed to the SDK as InitParam.brandingName in SetupInitialParameters.
        /// </summary>
        private string meetingBrand = $"Vault CRM - Remote";
        /// <summary>
        /// Cached Zoom id of this user. It is reset to 0 at each start or join so GetZoomUserId
        /// searches the participant list again, and it is filled in when a started meeting reaches
        /// MEETING_STATUS_INMEETING.
        /// </summary>
        private ulong userid;

        /// <summary>
        /// The current SDK instance. Init replaces it, and Dispose calls CleanUPSDK and sets it to
        /// null, so the Create* calls in StartMeeting, JoinMeeting, Settings and
        /// AuthenticateWithZoom need a successful Init first.
        /// </summary>
        private SDK _zoomSdk;
        /// <summary>
        /// Handles for the SDK services and in-meeting controllers. StartMeeting and JoinMeeting
        /// fetch the controllers again from each new IMeetingService, so these fields always refer
        /// to the controllers of the most recent start or join.
        /// </summary>
        private IAuthService _authService;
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
        private INetworkConnectionHandler _networkConnectHandler;
        private INetworkConnectionHelper _networkConnectionHelper;
        /// <summary>
        /// Stored by StartMeeting and JoinMeeting. The in-meeting handler reads IsMeetingType from
        /// it only when AllowAttendeeShareOption is non-empty, so it must be set before that option
        /// is given a value.
        /// </summary>
        private IGetTortenexMeetingType _getMeetingType;
        private WebinarOptions _webinarOptions;
        /// <summary>
        /// Created only by StartMeeting through GetSettingsAgent. It applies the remote meeting
        /// settings before and after connection, and Shutdown tells it about the disconnection.
        /// </summary>
        private IHonorZoomMeetingSettings _honorSettings;

        /// <summary>
        /// Stored by Init and UpdateCreds. Of the three, only _appJwt is read in this class, to
        /// build the AuthContext in AuthenticateWithZoom.
        /// </summary>
        private string _appKey;
        private string _appSecret;
        private string _appJwt;
        /// <summary>
        /// Compared against the exact strings "true" and "false" once a meeting-type session is in
        /// the meeting. Null, empty or any other text, such as "True", leaves the SDK's multi-share
        /// setting untouched.
        /// </summary>
        public string AllowAttendeeShareOption { get; set; }

        /// <summary>
        /// Keyed by MeetingFailCode member names as ToString produces them, such as
        /// "PASSWORD_ERROR". MeetingEvent_eventHandler only checks whether a key is present; the
        /// text it passes on comes from the localization service, not from these English strings.
        /// </summary>
        public Dictionary<string, string> MeetingFailCodeText = new Dictionary<string, string>
        {
            {MeetingFailCode.MEETING_SUCCESS.ToString(), "Start meeting successfully." },
            {MeetingFailCode.NETWORK_ERROR.ToString(), "Network error." },
            {MeetingFailCode.RECONNECT_ERROR.ToString(), "Reconnect error." },
            {MeetingFailCode.MMR_ERROR.ToString(), "Multi-media Router error." },
            {MeetingFailCode.PASSWORD_ERROR.ToString(), "Password is wrong." },
            {MeetingFailCode.SESSION_ERROR.ToString(), "Session error." },
            {MeetingFailCode.MEETING_OVER.ToString(), "Meeting is over." },
            {MeetingFailCode.MEETING_NOT_START.ToString(), "Meeting has not begun." },
            {MeetingFailCode.MEETING_NOT_EXIST.ToString(), "Meeting does not exist." },
            {MeetingFailCode.MEETING_USER_FULL.ToString(), "The capacity of meeting is full." },
            {MeetingFailCode.CLIENT_INCOMPATIBLE.ToString(), "The client is incompatible." },
            {MeetingFailCode.NO_MMR.ToString(), "The Multi-media router is not founded." },
            {MeetingFailCode.LOCKED_CANT_JOIN.ToString(), "The meeting is locked." },
            {MeetingFailCode.RESTRICTED_JBH.ToString(), "The meeting is failed because of the restriction by the same account." },
            {MeetingFailCode.RESTRICTED_JBH_WAIT_HOST_START_MEETING.ToString(), "The meeting is restricted by the same account while the attendee is allowed to join before the host." },
            {MeetingFailCode.NO_WEB_REQUEST.ToString(), "Unable to send web request." },
            {MeetingFailCode.TOKEN_EXPIRED.ToString(), "The token is expired." },
            {MeetingFailCode.VIDEO_ERROR.ToString(), "Video hardware or software error." },
            {MeetingFailCode.AUDIO_ERROR.ToString(), "Audio autostart error." },
            {MeetingFailCode.WEBINAR_JOIN_OVER_QUOTA.ToString(), "The number of webinar registered has reached the upper limit." },
            {MeetingFailCode.WEBINAR_JOIN_HOST_KEY_ERROR.ToString(), "Register webinar with the role of webinar host." },
            {MeetingFailCode.WEBINAR_JOIN_PANELIST_TOKEN_ERROR.ToString(), "Register webinar with the role of panelist member." },
            {MeetingFailCode.WEBINAR_JOIN_DENIED_EMAIL.ToString(), "Register webinar with the denied email." },
            {MeetingFailCode.WEBINAR_JOIN_NEED_LOGIN.ToString(), "Webinar request to login." },
            {MeetingFailCode.INVALID_FOR_WINDOW_SDK.ToString(), "Invalid for Windows SDK." },
            {MeetingFailCode.CONF_ID_NOT_EXIST.ToString(), "Vanity conference ID does not exist." },
            {MeetingFailCode.WEBINAR_JOIN_NEED_SWITCH_ATTENDEE.ToString(), "Join webinar with the same email." },
            {MeetingFailCode.START_MEETING_NOT_ALLOWED.ToString(), "Meeting settings is not allowed to start a meeting." },
            {MeetingFailCode.DISABLE_WRITE_CONFIRGURE_FILE.ToString(), "Disabled to write the configure file." },
            {MeetingFailCode.NOT_ALLOWED_JOIN_INTERNAL_MEETING.ToString(), "Forbidden to join the internal meeting." },
            {MeetingFailCode.MEETING_CLOSED_BY_HOST.ToString(), "Removed by the host. " }
        };

        /// <summary>
        /// Public events fed from the SDK callbacks. Those raised in this class are invoked with
        /// ?., so nothing happens when no subscriber is attached. OnAuthorizationComplete is raised
        /// here only when SDKAuth fails at once.
        /// </summary>
        public event AuthorizationCompletion OnAuthorizationComplete;
        public event MeetingStatusChanged OnMeetingStatusChanged;
        public event UserJoinEvent OnUserNotifyEvent;
        public event AudioStatusNotifyEvent OnAudioStatusNotifyEvent;
        public event VideoStatusNotifyEvent OnVideoStatusNotifyEvent;
        public event ChatMessageNotifyEvent OnChatMessageNotifyEvent;
        public event SharingStatusNotifyEvent OnSharingStatusNotifyEvent;
        public event RaiseHandStatusChangedNotifyEvent OnRaiseHandStatusChangedNotifyEvent;
        public event LockSharingStatusNotifyEvent OnLockSharingStatusNotifyEvent;
        public event ShareButtonPressedEvent OnShareButtonPressedEvent;

        private readonly ILogWrapper _logger;
        private readonly IWin32Wrapper _win32Wrapper;
        private readonly IScreenWrapper _screenWrapper;
        /// <summary>
        /// Last SharingStatus value reported by ShareEvent_eventHandler, stored as an int.
        /// ShareMonitor and ShareWindow read it to resume a paused share, and StopSharing reads it
        /// to skip a share the SDK has already reported as ended.
        /// </summary>
        private int sharingStatus;
        /// <summary>
        /// Captured once in the constructor, so the SDK language chosen in SetupInitialParameters
        /// follows the UI culture at construction time, not the culture at the time Init runs.
        /// </summary>
        private readonly CultureInfo _currentCultureInfo;
        private readonly ILocalizationService _loaclizationervice;

        /// <summary>
        /// What this wrapper last asked to share, kept apart from the SDK callbacks. Share requests
        /// set it, and StartMeeting, JoinMeeting and a performed StopSharing reset it to
        /// SharingStopped.
        /// </summary>
        private VMI_SharingStatus vmi_SharingStatus;
        /// <summary>
        /// Handle found by GetWindowHandle. When it is non-zero, ShareWindow shares this window
        /// instead of the handle it is given.
        /// </summary>
        private int crmWindowHandle = 0;
        private readonly IConfigurationWrapper _configurationWrapper;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="win32Wrapper"></param>
        public ZoomSdkWrapper(ILogWrapper logger, IWin32Wrapper win32Wrapper, IScreenWrapper screenWrapper, ILocalizationService localizationService, IConfigurationWrapper configurationWrapper)
        {
            // Every dependency is checked before any is stored. The exception names the first null
            // argument, in the order of the checks below.
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if (win32Wrapper == null)
            {
                throw new ArgumentNullException("win32Wrapper");
            }
            if (screenWrapper == null)
            {
                throw new ArgumentNullException("screenWrapper");

            }
            if (localizationService == null)
            {
                throw new ArgumentNullException("localizationService");
            }
            if (configurationWrapper == null)
            {
                throw new ArgumentNullException("configurationWrapper");
            }

            _logger = logger;
            _win32Wrapper = win32Wrapper;
            _screenWrapper = screenWrapper;
            _currentCultureInfo = CultureInfo.CurrentUICulture;
            _loaclizationervice = localizationService;
            _configurationWrapper = configurationWrapper;
        }

        /// <summary>
        /// SDK initialization
        /// </summary>
        /// <param name="jwt">A JSON Web Token is used to provide additional authorization for applications. If you are interested in using this app field, please contact our support team.</param>
        /// <param name="domain">The url of the host of the Zoom account</param>
        /// <returns>Error Code if error</returns>
        public SdkResponse Init(string domain, string appKey, string appSecret, string appJwt)
        {
            // The credentials are stored before the SDK is touched, so a later proxy-complete
            // callback or UpdateCreds authenticates with these values.
            _appKey = appKey;
            _appSecret = appSecret;
            _appJwt = appJwt;
            _logger.Info($"Init requested for domain: {domain}");

            var resultStr = "init";
            // The SDK files are looked for in a ZoomSDK folder under the application base
            // directory; the name is appended directly to BaseDirectory.
            string sdkPath = AppDomain.CurrentDomain.BaseDirectory + "ZoomSDK";

            try
            {
                if (_zoomSdk != null)
                {
                    // The expectation is that there should not be any sessions at this point (such as meetings).
                    // The explicit cleanup is to ensure that the logging resources are not locked.
                    Shutdown();
                    Dispose();
                    _zoomSdk = null;
                    // Dispose does not null _authService, so it is cleared here. Without this,
                    // AuthenticateWithZoom would reuse the service disposed above instead of
                    // creating one on the new SDK.
                    _authService = null;
                }

                // Lets Shutdown run again, because it returns early once it has completed.
                _alreadyShutdown = false;
                _zoomSdk = new SDK();
                var initParam = SetupInitialParameters(domain, sdkPath);

                var ret = _zoomSdk.Init(initParam);
                if (ret == SDKError.SDKERR_SUCCESS)
                {
                    _logger.Info($"ZoomSDK Init Successfully.");
                    resultStr = "success";

                    // Monitor for the connection finishing so the authentication service will have the proxy set.
                    _networkConnectionHelper = new INetworkConnectionHelper();
                    var networkConnectionHelperCreated = _zoomSdk.CreateNetworkConnectionHelper(_networkConnectionHelper);
                    _logger.Info($"Create NetworkConnectionHelper Result: {networkConnectionHelperCreated}");
                    var networkConnectionEvent4Reflection = new NetworkConnectionEvent4Reflection();
                    var networkConnectionHelperRegistered =
                        _networkConnectionHelper.RegisterNetworkConnectionHandler(networkConnectionEvent4Reflection);
                    networkConnectionEvent4Reflection.eventHandler +=
                        new EventHandler(_networkConnectionHandlerEvent_eventHandler);
                    // On success the response carries the result of registering the network
                    // handler, not the SDK init code. Authentication starts later, from
                    // _networkConnectionHandlerEvent_eventHandler, when the proxy step completes.
                    return SdkResponse.Create(networkConnectionHelperRegistered);
                }

                // On failure the SDK error is returned with its text. No network helper is created
                // in this case, so no proxy callback or authentication follows.
                resultStr = $"Zoom SDK Init failed: {ret}";
                _logger.Error(resultStr);
                return SdkResponse.Create(ret, resultStr);
            }
            catch (Exception ex)
            {
                // Any exception becomes a false response instead of propagating. This includes
                // exceptions thrown while InitParam is built, such as a culture name shorter than
                // two letters or a missing language folder.
                _logger.Error("Exeception triggered during zoom initialization");
                _logger.Error(ex);
                return SdkResponse.Create(false, "Exeception triggered during zoom initialization");
            }

        }

        /// <summary>
        /// key and secret key are used between Zoom system and the application. They are obtained from the developer tools.
        /// jwtToken - A JSON Web Token is used to provide additional authorization for applications. If you are interested in using this app field, please contact our support team.
        /// </summary>
        /// <param name="appKey"></param>
        /// <param name="appSecret"></param>
        /// <param name="appJwt"></param>
        public void UpdateCreds(string appKey, string appSecret, string appJwt)
        {
            // Authenticates immediately with the new JWT. When no auth service exists yet, this
            // needs a live _zoomSdk, because AuthenticateWithZoom creates the service from it.
            _appKey = appKey;
            _appSecret = appSecret;
            _appJwt = appJwt;
            AuthenticateWithZoom();
        }

        /// <summary>
        /// This function is used to start an instant meeting.
        /// </summary>
        /// <param name="zoomMeetingNumber"></param>
        /// <param name="userToken"></param>
        /// <param name="userName"></param>
        /// <returns>SDK Error Code</returns>
        public SdkResponse StartMeeting(string userID, ulong meetingNumber, string userToken, string userName, string windowNameToShare, string participantId, string ZoomZakToken, WebinarOptions webinarOptions, IGetTortenexMeetingType getTortenexMeeting, IRemoteMeetingSettings remoteMeetingSettings)
        {
            _attendeeName = userName;
            isJoin = false;

            // A valid meeting type and settings object are required. If either is missing,
            // SDKERR_INVALID_PARAMETER is returned before any existing meeting is ended or any
            // service is created.
            if (getTortenexMeeting == null || !getTortenexMeeting.HasValidType || remoteMeetingSettings == null)
            {
                _logger.Info("ZoomSdkWrapper.StartMeeting with null parameters - getTortenexMeeting/remoteMeetingSettings");
                return SdkResponse.Create(SDKError.SDKERR_INVALID_PARAMETER);
            }

            // An existing meeting service is ended and disposed before a new one is created, so
            // each call begins with a fresh service and a fresh set of controllers.
            if (_meetingService != null)
            {
                _meetingService.Leave((int)LeaveMeetingCmd.END_MEETING);
                var leaveMeetingResult = _meetingService.Leave((int)LeaveMeetingCmd.END_MEETING);
                _meetingService.Dispose();
                _logger.Info($"Meeting exists, so, end it. Leave Meeting Results:  {leaveMeetingResult}");
            }
            // Sharing state and the cached user id are reset so that ShareMonitor, StopSharing and
            // GetZoomUserId do not act on the previous meeting.
            vmi_SharingStatus = VMI_SharingStatus.SharingStopped;
            userid = 0;

            _meetingService = new IMeetingService();
            var ret = _zoomSdk.CreateMeetingService(_meetingService);
            _logger.Info($"meeting Create Result: {ret}");

            // A setting service is created for each start. The auto-copy invite link checkbox is
            // hidden and the option is turned off before the meeting begins.
            _settingService = new ISettingService();
            var createSettingService = _zoomSdk.CreateSettingService(_settingService);
            _logger.Info($"Create Setting Service Result: {createSettingService}");
            var hideMeetingLinkResult = _settingService.HideAutoCopyInviteLinkCheckBox(true);
            _logger.Info($"Hide Auto Copy InviteLinkCheckBox: {hideMeetingLinkResult}");
            bool getIsthisPropertyEnabled = _settingService.IsAutoCopyInviteLinkEnabled();
            _logger.Info($"Enable Auto Copy Invite Checkbox was set to {getIsthisPropertyEnabled}");
            var disableAutoCopyLink = _settingService.EnableAutoCopyInviteLink(false);
            _logger.Info($"Enable Auto Copy Invite Link set to false result: {disableAutoCopyLink}");

            // Each controller follows the same pattern: fetch it from the new meeting service,
            // register a reflection event object with SetEvent, then attach the matching private
            // handler. SDK callbacks enter this class through these handlers.
            var meetingEvent = new MeetingEvent4Reflection();
            _meetingService.SetEvent(meetingEvent);
            meetingEvent.eventHandler += new EventHandler(MeetingEvent_eventHandler);

            _chatController = _meetingService.GetChatController();
            MeetingChatEvent4Reflection chatEvent = new MeetingChatEvent4Reflection();
            var setEventResult = _chatController.SetEvent(chatEvent);
            _logger.Info($"Chat SetEvent Results: {setEventResult}");
            chatEvent.eventHandler += new EventHandler(ChatEvent_eventHandler);

            _shareController = _meetingService.GetSharingController();
            MeetingShareEvent4Reflection shareEvent = new MeetingShareEvent4Reflection();
            var setShareResult = _shareController.SetEvent(shareEvent);
            _logger.Info($"Share SetEvent Results: {setShareResult}");
            shareEvent.eventHandler += new EventHandler(ShareEvent_eventHandler);

            _audioController = _meetingService.GetAudioController();
            MeetingAudioEvent4Reflection audioEvent = new MeetingAudioEvent4Reflection();
            var setAudioResult = _audioController.SetEvent(audioEvent);
            _logger.Info($"Audio SetEvent Results: {setAudioResult}");
            audioEvent.eventHandler += new EventHandler(AudioEvent_eventHandler);

            _videoController = _meetingService.GetVideoController();
            MeetingVideoEvent4Reflection videoEvent = new MeetingVideoEvent4Reflection();
            var setVideoResult = _videoController.SetEvent(videoEvent);
            _logger.Info($"Video SetEvent Results: {setVideoResult}");
            videoEvent.eventHandler += new EventHandler(VideoEvent_eventHandler);

            _uiController = _meetingService.GetUiController();
            MeetingUiCtrlEvent4Reflection uiEvent = new MeetingUiCtrlEvent4Reflection();
            var setUIResult = _uiController.SetEvent(uiEvent);
            _logger.Info($"UI SetEvent Results: {setUIResult}");
            uiEvent.eventHandler += new EventHandler(UiEvent_eventHandler);
            // With redirection on, pressing the meeting window's share button raises
            // StartShareBtnClickedEventArgs, which UiEvent_eventHandler turns into
            // OnShareButtonPressedEvent so the CRM decides what to share.
            _meetingService.RedirectClickShareBTNEvent(true); //Set this as false if Crm doesnt want to override start share behavior

            _participantsController = _meetingService.GetParticipantsController();
            MeetingParticipantsEvent4Reflection ctrlEvt = new MeetingParticipantsEvent4Reflection();
            var setParticipantsSetEventResult = _participantsController.SetEvent(ctrlEvt);
            _logger.Info($"Participants SetEvent Results: {setParticipantsSetEventResult}");
            ctrlEvt.eventHandler += new EventHandler(ParticipantsEvent_eventHandler);

            // The waiting room controller is fetched only on this path. It and the configuration
            // controller are handed to the honor-settings agent below.
            _configurationController = _meetingService.GetConfigurationController();
            _waitingRoomController = _meetingService.GetWaitingRoomController();

            //Enable the honor client settings before starting the meeting
            _getMeetingType = getTortenexMeeting;
            // GetSettingsAgent captures the controller fields as they are at this moment, so it
            // must run after every controller above has been assigned. BeforeMeetingConnected runs
            // before Start is called.
            _honorSettings = GetSettingsAgent(remoteMeetingSettings, _getMeetingType);
            _honorSettings.BeforeMeetingConnected();

            // normalUserParam is filled with fixed values, while the caller's user name and ZAK
            // token go into withoutLoginStartParam. The userType set below is
            // SDK_UT_WITHOUT_LOGIN.
            StartParam4NormalUser normalUserParam = new StartParam4NormalUser();
            normalUserParam.meetingNumber = meetingNumber;
            normalUserParam.vanityID = null;
            normalUserParam.hDirectShareAppWnd = 0;
            normalUserParam.customer_key = participantId;
            normalUserParam.isDirectShareDesktop = false;
            normalUserParam.isVideoOff = false;
            normalUserParam.isAudioOff = false;
            normalUserParam.isMyVoiceInMix = false;

            int nHwnd = 0;

            // When a window title is given and a window with that title is found, its handle goes
            // into hDirectShareAppWnd. An unknown title leaves the handle at 0.
            if (windowNameToShare != string.Empty)
            {
                int AppWindowId = _win32Wrapper.FindWindowIdByTitle(windowNameToShare);
                if (AppWindowId != 0)
                {
                    nHwnd = AppWindowId;
                }
            }

            // The off flags are the negations of the stored fields. For example, if an earlier
            // JoinMeeting set _microphoneON to false, isAudioOff is true here.
            StartParam4WithoutLogin withoutLoginStartParam = new StartParam4WithoutLogin(ZoomZakToken, userName, ZoomUserType.ZoomUserType_APIUSER, meetingNumber, null, nHwnd, participantId, false, !_videoOn, !_microphoneON, !_myVoiceInMix);
            _logger.Info($"\r\nStart Param for User Without Login: \r\nstartParam4WithoutLogin.userName: {withoutLoginStartParam.userName}\r\nstartParam4WithoutLogin.zoomuserType: {withoutLoginStartParam.zoomuserType}\r\nstartParam4WithoutLogin.meetingNumber: {withoutLoginStartParam.meetingNumber}\r\nstartParam4WithoutLogin.vanityID: {withoutLoginStartParam.vanityID}\r\nstartParam4WithoutLogin.hDirectShareAppWnd: {withoutLoginStartParam.hDirectShareAppWnd}\r\nstartParam4WithoutLogin.customer_key: {withoutLoginStartParam.customer_key}\r\nstartParam4WithoutLogin.isDirectShareDesktop: {withoutLoginStartParam.isDirectShareDesktop}\r\nstartParam4WithoutLogin.isVideoOff: {withoutLoginStartParam.isVideoOff}\r\nstartParam4WithoutLogin.isAudioOff: {withoutLoginStartParam.isAudioOff}\r\nstartParam4WithoutLogin.isMyVoiceInMix: {withoutLoginStartParam.isMyVoiceInMix}\r\n");

            StartParam startParam = new StartParam();
            startParam.userType = SDKUserType.SDK_UT_WITHOUT_LOGIN;
            startParam.normalUserParam = normalUserParam;
            startParam.withoutLoginStart = withoutLoginStartParam;
            _logger.Info($"\r\nstartParam: \r\nstartParam.userType: {startParam.userType}\r\nstartParam.normalUserParam: {startParam.normalUserParam}\r\nstartParam.withoutLoginStart: {startParam.withoutLoginStart}\r\n");

            // Stored so the audio-related webinar option can be applied later in
            // MeetingEvent_eventHandler. The configuration options are applied now, before Start.
            _webinarOptions = webinarOptions;
            AdjustWebinarOptions(_webinarOptions, _configurationController);

            // A non-success code is logged and returned. Status changes after a successful request
            // arrive through MeetingEvent_eventHandler.
            var retStartMeeting = _meetingService.Start(startParam); //This action will mimic user start a meeting operation.
            if (retStartMeeting != SDKError.SDKERR_SUCCESS)
            {
                _logger.Error($"Tortenex meeting start failed: {retStartMeeting}\r\n");
            }

            return SdkResponse.Create(retStartMeeting);
        }

        /// <summary>
        /// Builds the HonorZoomMeetingSettings agent from the service and controller fields as they
        /// are at call time, together with the logger and the meeting type.
        /// </summary>
        private IHonorZoomMeetingSettings GetSettingsAgent(IRemoteMeetingSettings remoteMeetingSettings, IGetTortenexMeetingType getMeetingType, bool debugFromFileSettings = false)
        {
            return new HonorZoomMeetingSettings(remoteMeetingSettings, _settingService, _meetingService, _chatController, _shareController, _audioController, _videoController, _uiController, _participantsController, _configurationController, _waitingRoomController, _logger, getMeetingType);
        }

        /// <summary>
        /// Renames the given Zoom user to hostDisplayName, passing false as the third argument. A
        /// null controller or an empty name makes the call do nothing.
        /// </summary>
        private void UpdateWebinarHostName(string hostDisplayName, ulong zoomUserId, IParticipantsController participantsController)
        {
            if (participantsController == null || String.IsNullOrEmpty(hostDisplayName))
            {
                return;
            }

            participantsController.ChangeUserName(zoomUserId, hostDisplayName, false);
        }

        /// <summary>
        /// Applies only the chime option. It does nothing unless the options are present, the
        /// controller exists and IsWebinar is true. MeetingEvent_eventHandler calls it once the
        /// meeting is in progress.
        /// </summary>
        private void AdjustWebinarOptions(WebinarOptions webinarOptions, IAudioController audioCtr)
        {
            if (webinarOptions == null || audioCtr == null || !webinarOptions.IsWebinar)
            {
                return;
            }

            audioCtr.EnablePlayChimeWhenEnterOrExit(webinarOptions.AllowChime);
        }

        /// <summary>
        /// Applies the webinar UI switches before Start. Each Allow flag is negated into a Hide
        /// call, for example AllowPoll false gives HidePollOnMeetingUI(true). The whiteboard is
        /// disabled for every webinar, and options with IsWebinar false are ignored.
        /// </summary>
        private void AdjustWebinarOptions(WebinarOptions webinarOptions, IConfigurationController configurationCtr)
        {
            if (webinarOptions == null || configurationCtr == null || !webinarOptions.IsWebinar)
            {
                return;
            }

            configurationCtr.EnableInviteButtonOnMeetingUI(webinarOptions.AllowInvitation);
            configurationCtr.EnableLeaveMeetingOptionForHost(webinarOptions.AllowLeaveWebinar);
            configurationCtr.EnableShareWhiteBoard(false);

            bool hideChatItem = !(webinarOptions.AllowChat);
            configurationCtr.HideChatItemOnMeetingUI(hideChatItem);

            bool hidePollOnMeetingUI = !(webinarOptions.AllowPoll);
            configurationCtr.HidePollOnMeetingUI(hidePollOnMeetingUI);

            bool hideReactions = !(webinarOptions.AllowReaction);
            configurationCtr.HideReactionsOnMeetingUI(hideReactions);

            bool hideRecordItemOnMeetingUI = !webinarOptions.AllowRecording;
            configurationCtr.HideRecordItemOnMeetingUI(hideRecordItemOnMeetingUI);
        }

        /// <summary>
        /// This function is used to join a meeting.
        /// To join a meeting, you must set the remote window handler, and client name before, otherwise, the join action will be failed.
        /// Preconditions: SDK Init successfully, and Authenticated succssfully
        /// </summary>
        /// <param name="userName">User Name</param>
        /// <param name="meetingNumber">Zoom Meeting Number</param>
        /// <param name="microphoneOn">Microphone on / off flag</param>
        /// <param name="videoOn">Video On / Off Flag</param>
        /// <param name="participantId">Custom participant Id</param>
        /// <returns>SDK Error Code</returns>
        public SdkResponse JoinMeeting(string userName, ulong meetingNumber, bool microphoneOn, bool videoOn, string participantId, string webinarToken, string password, string onBehalfOfToken, IGetTortenexMeetingType getTortenexMeeting, IRemoteMeetingSettings remoteMeetingSettings)
        {
            try
            {
                // The join choices are stored in fields so that later callbacks and StartMeeting
                // can see them. Setting isJoin to true sends the in-meeting handler down the
                // attendee path.
                _microphoneON = microphoneOn;
                _videoOn = videoOn;
                _attendeeName = userName;
                _participantId = participantId;
                isJoin = true;

                if (_meetingService != null)
                {
                    _meetingService.Leave((int)LeaveMeetingCmd.END_MEETING);
                    var leaveMeetingResult = _meetingService.Leave((int)LeaveMeetingCmd.END_MEETING);
                    _meetingService.Dispose();
                    _logger.Info($"Meeting exists, so, end it. Leave Meeting Results:  {leaveMeetingResult}");
                }
                vmi_SharingStatus = VMI_SharingStatus.SharingStopped;
                userid = 0;

                // Unlike StartMeeting, no setting service is created here. _settingService keeps
                // whatever an earlier StartMeeting left, or the in-meeting handler gives it a new
                // instance if it is still null.
                _meetingService = new IMeetingService();
                var ret = _zoomSdk.CreateMeetingService(_meetingService);
                _logger.Info($"meeting Create Result: {ret}");

                var meetingEvent = new MeetingEvent4Reflection();
                _meetingService.SetEvent(meetingEvent);
                meetingEvent.eventHandler += new EventHandler(MeetingEvent_eventHandler);

                _chatController = _meetingService.GetChatController();
                MeetingChatEvent4Reflection chatEvent = new MeetingChatEvent4Reflection();
                var setEventResult = _chatController.SetEvent(chatEvent);
                _logger.Info($"Chat SetEvent Results: {setEventResult}");
                chatEvent.eventHandler += new EventHandler(ChatEvent_eventHandler);

                _shareController = _meetingService.GetSharingController();
                MeetingShareEvent4Reflection shareEvent = new MeetingShareEvent4Reflection();
                var setShareResult = _shareController.SetEvent(shareEvent);
                _logger.Info($"Share SetEvent Results: {setShareResult}");
                shareEvent.eventHandler += new EventHandler(ShareEvent_eventHandler);

                _audioController = _meetingService.GetAudioController();
                MeetingAudioEvent4Reflection audioEvent = new MeetingAudioEvent4Reflection();
                var setAudioResult = _audioController.SetEvent(audioEvent);
                _logger.Info($"Audio SetEvent Results: {setAudioResult}");
                audioEvent.eventHandler += new EventHandler(AudioEvent_eventHandler);

                _videoController = _meetingService.GetVideoController();
                MeetingVideoEvent4Reflection videoEvent = new MeetingVideoEvent4Reflection();
                var setVideoResult = _videoController.SetEvent(videoEvent);
                _logger.Info($"Video SetEvent Results: {setVideoResult}");
                videoEvent.eventHandler += new EventHandler(VideoEvent_eventHandler);

                _uiController = _meetingService.GetUiController();
                MeetingUiCtrlEvent4Reflection uiEvent = new MeetingUiCtrlEvent4Reflection();
                var setUIResult = _uiController.SetEvent(uiEvent);
                _logger.Info($"UI SetEvent Results: {setUIResult}");
                uiEvent.eventHandler += new EventHandler(UiEvent_eventHandler);
                _meetingService.RedirectClickShareBTNEvent(true); //Set this as false if Crm doesnt want to override start share behavior

                _participantsController = _meetingService.GetParticipantsController();
                MeetingParticipantsEvent4Reflection ctrlEvt = new MeetingParticipantsEvent4Reflection();
                var setParticipantsSetEventResult = _participantsController.SetEvent(ctrlEvt);
                _logger.Info($"Participants SetEvent Results: {setParticipantsSetEventResult}");
                ctrlEvt.eventHandler += new EventHandler(ParticipantsEvent_eventHandler);

                _configurationController = _meetingService.GetConfigurationController();

                // Stored as given. The in-meeting handler reads it only when
                // AllowAttendeeShareOption is non-empty.
                _getMeetingType = getTortenexMeeting;

                // Disable direct join by meeting ID option in standard meeting window with the join meeting button
                _configurationController?.DisableShowJoinMeetingWnd(true);

                //Hide reaction button from the meeting controls
                _configurationController?.HideReactionsOnMeetingUI(true);

                // Hide the Meeting Info toolbar button
                _configurationController?.HideMeetingInfoOnMeetingUI(true);

                //Show the share toolbar for the attendee
                _configurationController?.EnableInviteButtonOnMeetingUI(false);
                _meetingService.SetSharingToolbarVisibility(true);

                // No join token or live-streaming token is used; both parameter sets receive null
                // for them.
                string joinToken = null;
                string custom_live_streaming_token = null;
                string appPrivilegeToken = onBehalfOfToken;
                // A non-blank onBehalfOfToken selects the without-login join and becomes its app
                // privilege token. A null, empty or whitespace-only value such as "   " selects
                // the normal-user join.
                SDKUserType userType = (string.IsNullOrWhiteSpace(appPrivilegeToken)) ? SDKUserType.SDK_UT_NORMALUSER : SDKUserType.SDK_UT_WITHOUT_LOGIN;

                // Both parameter sets are built from the same caller values, and JoinParam
                // receives the user type as an int. The choice made above therefore decides which
                // set applies.
                var joinOptionsWoLogin = new JoinParam4WithoutLogin(meetingNumber, custom_live_streaming_token, userName, password, string.Empty, 0, joinToken, participantId, webinarToken, false, !(videoOn), !(microphoneOn), string.Empty, !(_myVoiceInMix), appPrivilegeToken);
                var joinOptionsWLogin = new JoinParam4NormalUser(meetingNumber, custom_live_streaming_token, userName, password, string.Empty, 0, participantId, webinarToken, false, !(videoOn), !(_microphoneON), string.Empty, !(_myVoiceInMix));

                var joinParam = new JoinParam((int)userType, joinOptionsWoLogin, joinOptionsWLogin);
                var retjoin = _meetingService.Join(joinParam);

                _logger.Info($"Join Meeting UserType: {userType.ToString()}");
                _logger.Info($"Join Meeting Results: {retjoin.ToString()}");

                return SdkResponse.Create(retjoin);
            }
            catch (Exception exAll)
            {
                // Any exception during service setup or the join request becomes a false response
                // that carries the exception message.
                string msg = $"Error occurred while Joining Meeting.Message: {exAll.Message}";
                _logger.Error(msg);
                return SdkResponse.Create(false, msg);
            }
        }

        /// <summary>
        /// A user can start/join a meeting. When a user has started/joined a meeting successfully, this user will have the Setting Permission.
        /// </summary>
        /// <returns>SDK Error Code</returns>
        public SdkResponse Settings(int top, int left)
        {
            // A new setting service is created in a local variable that hides the _settingService
            // field, so the field is left unchanged. top and left go into ShowSettingDlgParam.
            ISettingService _settingService = new ISettingService();
            _zoomSdk.CreateSettingService(_settingService);
            ShowSettingDlgParam settingDlgParam = new ShowSettingDlgParam(top, left, true);
            SDKError retSettingsDlg = _settingService.ShowSettingDlg(settingDlgParam);

            if (retSettingsDlg != SDKError.SDKERR_SUCCESS)
            {
                _logger.Error($"settings start failed: {retSettingsDlg}");
            }

            return SdkResponse.Create(retSettingsDlg);
        }

        /// <summary>
        /// This function is used to send chat in meeting.
        /// </summary>
        /// <param name="meetingNumber">current joined meeting number</param>
        /// <param name="receiver">chat receiver id, if you want to send to all attendees, please set this value to zero</param>
        /// <returns>SDK Error Code</returns>
        public SdkResponse Chat(ulong receiver, string content)
        {
            // Returns SDKERR_UNSUPPORTED for any receiver and content; no message is sent.
            _logger.Info("chat Send NOOP");
            return SdkResponse.Create(SDKError.SDKERR_UNSUPPORTED);
        }

        /// <summary>
        /// This function is used to start sharing monitor. The monitor could be the global monitor or the monitor where your app window is.
        /// Only after host starts/joins the meeting, can the host invoke this function successfully.
        /// </summary>
        /// <returns>SDK Error Code</returns>
        public SdkResponse ShareMonitor()
        {
            _logger.Info($"ShareMonitor Entered with VMI_SharingStatus of: {vmi_SharingStatus.ToString()}");
            // A paused share is resumed first. The result of resuming is not checked before the
            // monitor share is considered.
            if (sharingStatus == (int)SharingStatus.Sharing_Pause)
            {
                ResumeCurrentSharing();
            }

            // The primary screen's name is what StartMonitorShare receives to identify the monitor
            // to share.
            string primaryScreenName = _screenWrapper.FindPrimaryScreenName();
            // The local state guards against restarting a monitor share that is already running.
            // The state is set only when StartMonitorShare succeeds.
            if (vmi_SharingStatus != VMI_SharingStatus.SharingMonitor)
            {
                var result = _shareController.StartMonitorShare(primaryScreenName);
                _logger.Info($"Start Monitor Share Results: {result.ToString()}");
                if (result == SDKError.SDKERR_SUCCESS)
                    vmi_SharingStatus = VMI_SharingStatus.SharingMonitor;
                return SdkResponse.Create(result);
            }
            // A second call while the state is SharingMonitor returns success with this message
            // and makes no SDK call. For example, two clicks in a row start only one share.
            _logger.Info("Request to Share Monitor ignored. Already Sharing Monitor.");
            return SdkResponse.Create(SDKError.SDKERR_SUCCESS, "Request to Share Monitor ignored. Already Sharing Monitor.");
        }

        /// <summary>
        /// This function is used to start sharing a static image.
        /// Only after host/cohost/attendee has started/joined the meeting, can he invoke this function successfully.
        /// </summary>
        /// <returns>SDK Error Code</returns>
        public SdkResponse ShareStaticImage(string imgPath)
        {
            _logger.Info($"ShareStaticImage Entered with VMI_SharingStatus of: {vmi_SharingStatus}");
            // StopSharing runs first so that a window or monitor share ends before the image share
            // starts. StopSharing itself does nothing when no share is recorded.
            StopSharing();
            _logger.Info($"Share Static Image requested for file: {imgPath}");
            _logger.Info($"Sharing Status is: {sharingStatus}");
            // The image share is started through the meeting service, not the sharing controller.
            // The image path is passed to the SDK unchanged.
            var result = _meetingService.StartStaticImageShare(imgPath);
            _logger.Info($"Share Static Image Result: {result}");
            vmi_SharingStatus = VMI_SharingStatus.SharingImage;

            return SdkResponse.Create(result);

        }
        /// <summary>
        /// This function is used to get the window handle of CRM given its window title
        /// </summary>
        /// <returns>SDK Error Code</returns>
        public SdkResponse GetWindowHandle(string windowName)
        {
            // The found handle is stored in crmWindowHandle even when it is 0. A 0 clears an
            // earlier value, so ShareWindow falls back to its argument. The response carries the
            // handle as decimal text.
            var hwnd = _win32Wrapper.FindWindowIdByTitle(windowName);

            _logger.Info($"Window Handle Requested for window named: {windowName} with a hwnd of: {hwnd.ToString()}");
            crmWindowHandle = hwnd;
            bool success = false;

            if (crmWindowHandle != 0)
            {
                success = true;
            }
            return SdkResponse.Create(success, crmWindowHandle.ToString());
        }

        /// <summary>
        /// This function is used to get the ID of the current meeting
        /// </summary>
        /// <returns>Meeting ID</returns>
        public string GetMeetingId()
        {
            // Needs a meeting service from StartMeeting or JoinMeeting. The id comes from the SDK
            // as a string.
            return _meetingService.GetMeetingID();
        }

        /// <summary>
        /// This function is used to start share an application.
        /// Before sharing, you can set the share setting by calling the function setShareOption.
        /// Only after host/cohost/attendee has started/joined the meeting, can he invoke this function successfully.
        /// </summary>
        /// <param name="window ID"></param>
        /// <returns>SDK Error Code</returns>
        public SdkResponse ShareApplication(IntPtr windowId)
        {
            // Unlike ShareWindow, this neither resumes a paused share nor changes
            // vmi_SharingStatus. The handle is narrowed to int for StartAppShare.
            return SdkResponse.Create(_shareController.StartAppShare(windowId.ToInt32()));
        }

        /// <summary>
        /// This function is used to get userID
        /// </summary>
        /// <returns>user ID</returns>
        public ulong GetZoomUserId()
        {
            // An id already cached by the in-meeting handler is returned without asking the SDK
            // again.
            if (userid != 0)
            {
                return userid;
            }

            // Otherwise the participant list is fetched and scanned in order for the first display
            // name equal to _attendeeName (ordinal and case-sensitive). If no name matches, the
            // loop ends holding the last id it read. If the list cannot be fetched or is empty,
            // the result is 0. Example: participants 101 "Host" and 102 "Ann" with _attendeeName
            // "Ann" return 102. This method does not store the result in userid.
            bool lstCounts = _participantsController.GetParticipantsList();
            int counts = _participantsController.GetParticipantsListCount();
            uint participant = 0;

            if (lstCounts)
            {
                if (counts > 0)
                {
                    for (int n = 0; n < counts; n++)
                    {
                        participant = _participantsController.GetParticipant(n);
                        var user = _participantsController.GetUserByUserID(participant);
                        var ishost = user.IsHost();

                        if (user.GetUserNameW() == _attendeeName)
                            break;
                    }
                }
            }

            return participant;
        }

        /// <summary>
        /// This function is used to start sharing a window.
        /// Only after host/cohost/attendee has started/joined the meeting, can he invoke this function successfully.
        /// </summary>
        /// <param name="hwndToShare"> The Tortenex window handle (may already be retrieved). </param>
        /// <returns>SDK Error Code</returns>
        public SdkResponse ShareWindow(IntPtr hwndToShare, bool showSharingFrameWindows=true)
        {
            _logger.Info($"ShareWindow Entered with VMI_SharingStatus of: {vmi_SharingStatus}");
            // A paused share is resumed first, as in ShareMonitor.
            if (sharingStatus == (int)SharingStatus.Sharing_Pause)
            {
                ResumeCurrentSharing();
            }

            // A handle saved by GetWindowHandle takes precedence over the argument. For example,
            // after GetWindowHandle found 1234, ShareWindow(5678) still shares 1234.
            int hwnd = 0;
            if (crmWindowHandle != 0)
            {
                hwnd = crmWindowHandle;
            }
            else
            {
                hwnd = hwndToShare.ToInt32();
            }
            _logger.Info($"ShareWindow Requested for window with a hwnd of: {hwnd}");
            _settingService.SetScreenCaptureMode(ScreenCaptureMode.SCM_ENUM_LPOSTER); //ScreenCaptureMode.SCM_ENUM_LPOSTER seems to offer the best text resolution, despite the camera viewpoint
            SDKError startShareResult = 0;
            // If neither handle is usable, no share is requested and startShareResult stays at
            // enum value 0. vmi_SharingStatus is still set to SharingWindow and the frame setting
            // is still applied.
            if (hwnd!=0)
            { 
                startShareResult = _shareController.StartAppShare(hwnd);
                _logger.Info($"ShareWindow startShareResult: {startShareResult}");
            }
            vmi_SharingStatus = VMI_SharingStatus.SharingWindow;
            // showSharingFrameWindows defaults to true and is passed unchanged to the UI
            // controller. Passing false asks it not to show the sharing frame.
            SDKError hideHaloResult = _uiController.ShowSharingFrameWindows(showSharingFrameWindows);
            _logger.Info($"Hide Halo Result: {hideHaloResult.ToString()}");
            
            return SdkResponse.Create(startShareResult);
        }

        /// <summary>
        /// Set by Shutdown and cleared by Init, so repeated Shutdown calls between two Init calls
        /// do nothing and report success.
        /// </summary>
        private bool _alreadyShutdown;
        /// <summary>
        /// SDK Unintialization
        /// </summary>
        /// <returns>SDK Error Code</returns>
        public SdkResponse Shutdown()
        {
            if (_alreadyShutdown)
            {
                return SdkResponse.Create(SDKError.SDKERR_SUCCESS);
            }

            // The honor-settings agent is notified first, before the services below are destroyed.
            _honorSettings?.Disconnected();

            // Each destroy is attempted even if an earlier one failed, and err keeps the last
            // failing code. For example, if the auth destroy fails and then the meeting destroy
            // fails, the meeting error is returned.
            SDKError err = SDKError.SDKERR_SUCCESS;
            if (_authService != null)
            {
                var retStatus = _zoomSdk.DestroyAuthService(_authService);
                _logger.Info($"Shutdown - destroy Auth Service Results: {retStatus}");
                if (retStatus != SDKError.SDKERR_SUCCESS)
                {
                    err = retStatus;
                }
            }

            if (_networkConnectionHelper != null)
            {
                var retStatus = _zoomSdk.DestroyNetworkConnectionHelper(_networkConnectionHelper);
                _logger.Info($"Shutdown - destroy Network Connection Helper Results: {retStatus}");
                if (retStatus != SDKError.SDKERR_SUCCESS)
                {
                    err = retStatus;
                }

            }
            if (_meetingService != null)
            {
                var retStatus = _zoomSdk.DestroyMeetingService(_meetingService);
                _logger.Info($"Shutdown - destroy Meeting Service Results: {retStatus}");
                if (retStatus != SDKError.SDKERR_SUCCESS)
                {
                    err = retStatus;
                }
            }
            if (_settingService != null && (!_settingService.Equals(0)))
            {
                var retStatus = _zoomSdk.DestroySettingService(_settingService);
                _logger.Info($"Shutdown - destroy Setting Service Results: {retStatus}");
                if (retStatus != SDKError.SDKERR_SUCCESS)
                {
                    err = retStatus;
                }
            }

            // The flag is set even when a destroy failed, so a second call returns success without
            // trying again.
            _alreadyShutdown = true;
            return SdkResponse.Create(err);
        }

        public SdkResponse StopMeeting()
        {
            // Leaves with END_MEETING only when a meeting service exists and the SDK does not
            // already report ENDED. Otherwise success is returned with an explanatory message and
            // no SDK call is made.
            if (_meetingService != null && _meetingService.GetMeetingStatus() != ZOOM_SDK_WRAP.MeetingStatus.MEETING_STATUS_ENDED)
            {
                var result = _meetingService.Leave((int)LeaveMeetingCmd.END_MEETING);
                _logger.Info($"Meeting Leave Results: {result}");
                return SdkResponse.Create(result);
            }
            _logger.Info("Stop meeting requested, but meeting already stopped. Request ignored.");
            return SdkResponse.Create(SDKError.SDKERR_SUCCESS, "Stop meeting requested, but meeting already stopped. Request ignored.");
        }

        /// <summary>
        /// This function is used to stop sharing.
        /// </summary>
        /// <returns>SDK Error Code</returns>
        public SdkResponse StopSharing()
        {
            _logger.Info($"StopSharing Entered with VMI_SharingStatus of: {vmi_SharingStatus}");
            _logger.Info($"Stop sharing requested. SharingStatus: {sharingStatus}");
            // Three conditions must all hold: this wrapper has recorded a share, and the SDK's
            // last sharing status is neither Sharing_Self_Send_End nor Sharing_Other_Share_End.
            // Example: after ShareMonitor and then a Sharing_Self_Send_End callback, StopSharing
            // is ignored and vmi_SharingStatus stays SharingMonitor.
            if (vmi_SharingStatus != VMI_SharingStatus.SharingStopped && sharingStatus != (int)SharingStatus.Sharing_Self_Send_End && sharingStatus != (int)SharingStatus.Sharing_Other_Share_End)
            {
                var result = _shareController.StopShare();
                vmi_SharingStatus = VMI_SharingStatus.SharingStopped;
                _logger.Info($"Stop Share Result: {result}");
                return SdkResponse.Create(result);
            }
            _logger.Info("Stop Sharing request ignored.");
            return SdkResponse.Create(SDKError.SDKERR_SUCCESS, "Stop Sharing request ignored.");
        }

        /// <summary>
        /// This function is used to pause share.
        /// After pausing, attendees can't see the shared content.
        /// After the host/cohost/attendee pauses the sharing successfully, others will receive a callback if callbcak is supported.
        /// Only the sharing owner can pause/re-sharing .
        /// </summary>
        /// <returns>SDK Error Code</returns>
        public SdkResponse PauseCurrentSharing()
        {
            // Returns SDKERR_UNINITIALIZE when no start or join has set up a sharing controller.
            // sharingStatus changes only when the SDK later reports the pause.
            if (_shareController != null)
            {
                var result = _shareController.PauseCurrentSharing();
                _logger.Info($"pause Current Sharing Result: {result}");
                return SdkResponse.Create(result);
            }

            return SdkResponse.Create(SDKError.SDKERR_UNINITIALIZE);
        }

        /// <summary>
        /// This function is used to resume the paused share.
        /// After resuming, attendees can see the shared content again.
        /// Only the sharing owner can pause/re-sharing.
        /// </summary>
        /// <returns>SDK Error Code</returns>
        public SdkResponse ResumeCurrentSharing()
        {
            // ShareMonitor and ShareWindow call this when sharingStatus is Sharing_Pause. It
            // returns SDKERR_UNINITIALIZE when there is no sharing controller.
            if (_shareController != null)
            {
                var result = _shareController.ResumeCurrentSharing();
                _logger.Info($"resume Current Sharing Result: {result}");
                return SdkResponse.Create(result);
            }

            return SdkResponse.Create(SDKError.SDKERR_UNINITIALIZE);
        }

        /// <summary>
        /// This function is used to mute someone's audio.
        /// </summary>
        /// <returns>SDK Error Code</returns>
        public SdkResponse MuteAudio(ulong userIdToMute)
        {
            // Mutes the given user id through the audio controller. Like the other in-meeting
            // calls below, it needs the controller fields that StartMeeting or JoinMeeting assign.
            var result = _audioController.MuteAudio(userIdToMute, true);

            _logger.Info($"mute Result: {result}");

            return SdkResponse.Create(result);
        }

        /// <summary>
        /// This function is used to unmute someone's audio.
        /// </summary>
        /// <returns>SDK Error Code</returns>
        public SdkResponse UnMuteAudio(ulong userIdToUnMute)
        {
            var result = _audioController.UnMuteAudio(userIdToUnMute);

            _logger.Info($"unMute Result: {result}");

            return SdkResponse.Create(result);
        }

        /// <summary>
        /// This function is used to mute the own video.
        /// </summary>
        /// <returns>SDK Error Code</returns>
        public SdkResponse MuteVideo(ulong userIdToMute)
        {
            // Acts on this user's own video; the user id argument is not passed to the controller.
            var result = _videoController.MuteVideo();

            _logger.Info($"mute Result: {result}");

            return SdkResponse.Create(SDKError.SDKERR_SUCCESS);
        }

        /// <summary>
        /// This function is used to unmute the own video.
        /// </summary>
        /// <returns>SDK Error Code</returns>
        public SdkResponse UnMuteVideo(ulong userIdToUnMute)
        {
            // Acts on this user's own video; the user id argument is not passed to the controller.
            var result = _videoController.UnmuteVideo();

            _logger.Info($"unMute Result: {result}");

            return SdkResponse.Create(SDKError.SDKERR_SUCCESS);
        }

        /// <summary>
        /// Show the participant window.
        /// </summary>
        public SdkResponse ShowZoomParticipantsListWindow(bool show)
        {
            var result = _meetingService.ShowParticipantsListWnd(show);
            _logger.Info($"Show Zoom Participants List Window Result: {result}");
            return SdkResponse.Create(result);
        }

        /// <summary>
        /// Lock the meeting if the conference is procted.
        /// </summary>
        public SdkResponse LockMeeting()
        {
            // Lock and unlock go through the meeting service and return its code unchanged, so
            // both need a started or joined meeting service.
            var result = _meetingService.LockMeeting();
            _logger.Info($"Lock Meeting Result: {result}");
            return SdkResponse.Create(result);
        }

        /// <summary>
        /// Unlock the conference procted.
        /// </summary>
        public SdkResponse UnLockMeeting()
        {
            var result = _meetingService.UnlockMeeting();
            _logger.Info($"Unlock Meeting Result: {result}");
            return SdkResponse.Create(result);
        }

        /// <summary>
        /// Lower all hands
        /// </summary>
        public SdkResponse LowerAllHands(bool lowerHandsFOrWebinareAttendees)
        {
            var result = _meetingService.LowerAllHands(lowerHandsFOrWebinareAttendees);
            _logger.Info($"Lower All Hands Result: {result}");
            return SdkResponse.Create(result);
        }

        /// <summary>
        /// Enable/disable Shares system sound when sharing.
        /// </summary>
        public SDKError EnableShareComputerSound(bool enable)
        {
            // These two return the raw SDKError instead of an SdkResponse and need the sharing
            // controller from a start or join. IsSupportEnableShareComputerSound and
            // IsSupportEnableOptimizeForFullScreenVideoClip report whether the SDK supports each
            // option.
            return _shareController.EnableShareComputerSound(enable);
        }

        /// <summary>
        /// Enable/disable of the optimize video option
        /// </summary>
        public SDKError EnableOptimizeVideo(bool enable)
        {
            return _shareController.EnableOptimizeForFullScreenVideoClip(enable);
        }


        #region IDisposable Members
        /// <summary>
        /// Releases the network helper, the auth, meeting and setting services, and then cleans up
        /// and drops the SDK. Fields other than _zoomSdk keep their references. Init calls Shutdown
        /// and then this method when it replaces an SDK.
        /// </summary>
        public void Dispose()
        {
            if (_networkConnectionHelper != null)
            {
                _networkConnectionHelper.Dispose();
                _logger.Info("Zoom NetworkConnectionHelper disposed.");
            }
            if (_authService != null)
            {
                _authService.Dispose();
                _logger.Info("Zoom AuthService disposed.");
            }

            if (_meetingService != null)
            {
                _meetingService.Dispose();
                _logger.Info("Zoom Meting Service disposed.");
            }

            if (_settingService != null)
            {
                _settingService.Dispose();
                _logger.Info("Zoom SettingService disposed.");
            }
            if (_zoomSdk != null)
            {
                _zoomSdk.CleanUPSDK();
                _zoomSdk = null;
            }
        }
        #endregion

        /// <summary>
        /// Builds InitParam from the branding name, the captured UI culture and two configuration
        /// flags, and logs the result. The language is chosen from the culture's first two letters,
        /// with Chinese split by region. A custom language DLL is attached when ZoomLanguageFiles
        /// holds one for the same two letters.
        /// </summary>
        private InitParam SetupInitialParameters(string domain, string sdkPath)
        {
            InitParam initParam = default(InitParam);
            initParam.domain = domain;
            initParam.sdkpath = sdkPath;
            initParam.isMultiProcessMode = _isMultiProcessMode;
            initParam.brandingName = meetingBrand;
            initParam.hResInstance = new IntPtr(-1);
            initParam.uiWindowIconBigID = 5005;
            initParam.uiWindowIconSmallID = 5005;
            string cultureName = _currentCultureInfo.Name;
            // The two-letter branches take the first two characters of the culture name, so this
            // throws if the name is shorter than two characters; the invariant culture has an
            // empty name and would throw here. No branch matches an unlisted language, so langID
            // keeps the default from default(InitParam).
            if (cultureName.Substring(0, 2) == "en")
            {
                initParam.langID = LANGUAGE_ID.LANGUAGE_English;
            }
            else if (cultureName.Substring(0, 2) == "de")
            {
                initParam.langID = LANGUAGE_ID.LANGUAGE_German;
            }
            else if (cultureName.Substring(0, 2) == "es")
            {
                initParam.langID = LANGUAGE_ID.LANGUAGE_Spanish;
            }
            else if (cultureName.Substring(0, 2) == "fr")
            {
                initParam.langID = LANGUAGE_ID.LANGUAGE_French;
            }
            else if (cultureName.Substring(0, 2) == "ja")
            {
                initParam.langID = LANGUAGE_ID.LANGUAGE_Japan;
            }
            else if (cultureName.StartsWith("zh_CN", StringComparison.Ordinal) || cultureName.StartsWith("zh-CN", StringComparison.Ordinal))
            {
                // The zh-CN and zh-SG checks come before the plain zh check so that those regions
                // get Simplified Chinese; zh-TW or zh-HK fall through to Traditional. Both
                // underscore and hyphen separators are accepted.
                initParam.langID = LANGUAGE_ID.LANGUAGE_Chinese_Simplified;
            }
            else if (cultureName.StartsWith("zh_SG", StringComparison.Ordinal) || cultureName.StartsWith("zh-SG", StringComparison.Ordinal))
            {
                initParam.langID = LANGUAGE_ID.LANGUAGE_Chinese_Simplified;
            }
            else if (cultureName.Substring(0, 2) == "zh")
            {
                initParam.langID = LANGUAGE_ID.LANGUAGE_Chinese_Traditional;
            }
            else if (cultureName.Substring(0, 2) == "ru")
            {
                initParam.langID = LANGUAGE_ID.LANGUAGE_Russian;
            }
            else if (cultureName.Substring(0, 2) == "pt")
            {
                initParam.langID = LANGUAGE_ID.LANGUAGE_Portuguese;
            }
            else if (cultureName.Substring(0, 2) == "ko")
            {
                initParam.langID = LANGUAGE_ID.LANGUAGE_Korean;
            }
            else if (cultureName.Substring(0, 2) == "vi")
            {
                initParam.langID = LANGUAGE_ID.LANGUAGE_Vietnamese;
            }
            else if (cultureName.Substring(0, 2) == "it")
            {
                initParam.langID = LANGUAGE_ID.LANGUAGE_Italian;
            }

            // GetDirectoryName on the CodeBase URI leaves a scheme prefix such as file:\ before
            // the drive, and Substring(6) removes those six characters. For example, file:\C:\App
            // becomes C:\App.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
            string resLang = string.Empty;
            string dllPath = string.Empty;
            // Each file's language is taken as the two characters after the last '-' in its full
            // path; for example, ...\ZoomLanguageFiles\res-de.dll gives de. The first file that
            // matches the culture's two letters is used. A missing folder throws, and Init turns
            // that into a failed response.
            foreach (string item in Directory.GetFiles(path + "\\ZoomLanguageFiles"))
            {
                int index = item.LastIndexOf("-");
                resLang = item.Substring(index + 1, 2);

                if (resLang == cultureName.Substring(0, 2))
                {
                    dllPath = item;
                    break;
                }
            }

            // Only a match attaches the custom DLL with its two-letter name. Otherwise config_opts
            // keeps its default.
            if (dllPath != string.Empty)
            {
                ConfigurableOptions configOpts = default(ConfigurableOptions);
                configOpts.customizedLanguageInfo.langType = CustomizedLanguageType.CustomizedLanguageType_DLL;
                configOpts.customizedLanguageInfo.langName = resLang;
                configOpts.customizedLanguageInfo.langInfo = dllPath;
                initParam.config_opts = configOpts;
                _logger.Info($"Custom Language used with Language Name = {configOpts.customizedLanguageInfo.langName} and Custom File: {dllPath}");
            }

            _logger.Info($"Language Name: {cultureName}");
            _logger.Info($" Zoom Language_ID: {initParam.langID}");

            // Generated Zoom dump and logs
            if (_configurationWrapper.EnableZoomDump == "true")
            {
                // Set only when EnableZoomDump is exactly "true"; values such as "True" or "1"
                // leave it at its default. EnableZoomLogging below is compared the same way.
                initParam.enableGenerateDump = true;
            }
            if (_configurationWrapper.EnableZoomLogging == "true")
            {
                initParam.enableLogByDefault = true;
            }

            var retSdkInitParams = new StringBuilder();
            retSdkInitParams.Append($"\r\nZoom Init Params: \r\n");
            retSdkInitParams.Append($"initParam.domain: {initParam.domain ?? string.Empty}\r\n");
            retSdkInitParams.Append($"initParam.sdkpath: {initParam.sdkpath ?? string.Empty}\r\n");
            retSdkInitParams.Append($"initParam.isMultiProcessMode.ToString: {initParam.isMultiProcessMode.ToString() ?? string.Empty}\r\n");
            retSdkInitParams.Append($"initParam.brandingName: {initParam.brandingName ?? string.Empty}\r\n");
            retSdkInitParams.Append($"initParam.uiWindowIconBigID: {initParam.uiWindowIconBigID.ToString() ?? string.Empty}\r\n");
            retSdkInitParams.Append($"initParam.uiWindowIconSmallID: {initParam.uiWindowIconSmallID.ToString() ?? string.Empty}\r\n");
            retSdkInitParams.Append($"initParam.langID: {initParam.langID.ToString() ?? string.Empty}\r\n");
            retSdkInitParams.Append($"initParam.enableGenerateDump: {initParam.enableGenerateDump.ToString() ?? string.Empty}\r\n");
            retSdkInitParams.Append($"initParam.enableLogByDefault: {initParam.enableLogByDefault.ToString() ?? string.Empty}\r\n");
            _logger.Info(retSdkInitParams.ToString());

            return initParam;
        }

        /// <summary>
        /// Only ProxyEventCompleteEventArgs starts authentication; other network events are
        /// ignored. After Init, authentication therefore waits until the SDK reports that proxy
        /// handling has finished.
        /// </summary>
        private void _networkConnectionHandlerEvent_eventHandler(object sender, EventArgs e)
        {
            if (e.GetType() == typeof(ProxyEventCompleteEventArgs))
                AuthenticateWithZoom();
        }

        private void AuthenticateWithZoom()
        {
            var resultStr = "init";
            // The auth service is created and its event handler attached only once per SDK
            // instance. Later calls, for example from UpdateCreds, reuse it and only repeat
            // SDKAuth.
            if (_authService == null)
            {
                _authService = new IAuthService();
                var retAuth = _zoomSdk.CreateAuthService(_authService);
                AuthEvent4Reflection authEvent = new AuthEvent4Reflection();
                _authService.SetEvent(authEvent);
                authEvent.eventHandler += new EventHandler(AuthEvent_eventHandler);
            }

            //Must have the AppJwt set prior to authenticating
            var authContext = new AuthContext(_appJwt);
            var ret = _authService.SDKAuth(authContext);
            // On success this method raises nothing. OnAuthorizationComplete is invoked from here
            // only with a false response carrying the SDK error name.
            if (ret == SDKError.SDKERR_SUCCESS)
            {
                resultStr = "success";
                _logger.Info("Authentication is successfully initialized.");
                return;
            }

            resultStr = $"Zoom auth failed: {ret}";
            _logger.Error(resultStr);
            bool success = false;
            OnAuthorizationComplete?.Invoke(SdkResponse.Create(success, ret.ToString()));
        }

        /// <summary>
        /// For every MeetingEventArgs this handler logs the status, turns a failure code into
        /// localized text and applies in-meeting adjustments for the join or start path. It then
        /// passes status, result and fail text to OnMeetingStatusChanged, even if the adjustments
        /// threw.
        /// </summary>
        private void MeetingEvent_eventHandler(object sender, EventArgs e)
        {
            Type eType = e.GetType();
            try
            {
                if (eType == typeof(MeetingEventArgs))
                {
                    string result = string.Empty;
                    MeetingStatus userStatus = 0;
                    string raiseHandData = string.Empty;
                    string failCode = string.Empty;
                    string failCodeText = string.Empty;
                    try
                    {
                        var eventArgs = (MeetingEventArgs)e;
                        // result is the SDKError name of the numeric result. When the status is
                        // FAILED, the same number is read as a MeetingFailCode below.
                        result = ((SDKError)eventArgs.result).ToString();
                        userStatus = (MeetingStatus)eventArgs.status;
                        _logger.Info($"Meeting Status changed. Status: {userStatus} Result: {result}");
                        if (eventArgs.result == (int)SDKError.SDKERR_SERVICE_FAILED)
                        {
                            _logger.Error($"meeting failed: {userStatus}");
                        }

                        // Example: status FAILED with a result whose MeetingFailCode name is
                        // PASSWORD_ERROR gives failCode "PASSWORD_ERROR". The dictionary holds
                        // that key, and the same name parsed as LocalizedMessageType selects the
                        // localized text. A code missing from either leaves failCodeText empty.
                        if (eventArgs.status == (int)ZOOM_SDK_WRAP.MeetingStatus.MEETING_STATUS_FAILED)
                        {
                            failCode = ((MeetingFailCode)eventArgs.result).ToString();
                            if (MeetingFailCodeText.ContainsKey(failCode))
                            {
                                if (Enum.TryParse<LocalizedMessageType>(failCode, out LocalizedMessageType localizedMessageType))
                                {
                                    failCodeText = _loaclizationervice.GetLocalizedText(localizedMessageType);
                                }
                            }
                            _logger.Error($"Tortenex meeting failed with status: {userStatus.ToString()} fail code: {result}");
                        }

                        // Controller and setting fields that are still null get new instances so
                        // that the calls below have objects to act on.
                        if (userStatus == MeetingStatus.MEETING_STATUS_INMEETING)
                        {
                            if (_audioController == null)
                            {
                                _audioController = new IAudioController();
                            }
                            if (_videoController == null)
                            {
                                _videoController = new IVideoController();
                            }
                            if (_shareController == null)
                            {
                                _shareController = new ISharingController();
                            }
                            if (_settingService == null)
                            {
                                _settingService = new ISettingService();
                            }

                            // Join path: video is unmuted once connected, and the invite button
                            // and the record item are hidden for the attendee.
                            if (isJoin)
                            {
                                var unmuteVidResult = _videoController.UnmuteVideo();
                                _logger.Info($"Unmute Video Result: {unmuteVidResult.ToString()}");

                                //Hide the Invite option on Zoom Task Bar
                                var hideInviteOnZoomToolbarResult = _configurationController.EnableInviteButtonOnMeetingUI(false);
                                _logger.Info($"Disable Invite Button OnMeeting UI result: {hideInviteOnZoomToolbarResult.ToString()}");

                                // Hide the record menu item in attendee context menu
                                _configurationController.HideRecordItemOnMeetingUI(true);
                            }
                            else if (_honorSettings != null)
                            {
                                // Start path: the honor agent finishes its settings, this user's
                                // id is looked up and cached in userid, and the microphone follows
                                // _microphoneON. For example, false mutes that id.
                                bool retDone = _honorSettings.AfterMeetingConnected();
                                _logger.Info($"Honor Settings After Meeting Connected Result: {retDone.ToString()}");

                                userid = GetZoomUserId();
                                var retMuteAudio = (_microphoneON) ? _honorSettings.UnMuteAudio(userid) : _honorSettings.MuteAudio(userid, true);
                                _logger.Info($"Honor Settings Microphone Result: {retMuteAudio.ToString()}");
                            }

                            // The webinar chime option is applied on both paths once the meeting
                            // is in progress. Options with IsWebinar false are skipped inside the
                            // call.
                            AdjustWebinarOptions(_webinarOptions, _audioController);


                            if (!String.IsNullOrEmpty(AllowAttendeeShareOption))
                            {
                                // Sessions that are not of the meeting type skip the multi-share
                                // setting even when the option has a value.
                                if (_getMeetingType.IsMeetingType)
                                {
                                    if (AllowAttendeeShareOption == "true")
                                    {
                                        var retMultiShare = _shareController.SetMultiShareSettingOptions(ZOOM_SDK_WRAP.DralaTro.AllAttendeeCanShare);
                                        _logger.Info($"Set MultiShare Option result:  {retMultiShare}");
                                    }
                                    else if (AllowAttendeeShareOption == "false")
                                    {
                                        var retMultiShare = _shareController.SetMultiShareSettingOptions(ZOOM_SDK_WRAP.DralaTro.OnlyHostCanShare);
                                        _logger.Info($"Set MultiShare Option result:  {retMultiShare}");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        _logger.Error(ex1);
                    }

                    // Called after the inner catch, so subscribers receive the status even if the
                    // processing above failed. userStatus stays 0 if the cast itself failed.
                    OnMeetingStatusChanged?.Invoke(status: userStatus, result: result, error: raiseHandData, failCodeText: failCodeText);
                }
                else
                {
                    _logger.Info($"Unknown MeetingEvent_eventHandler Event Arg received.  Type of: {eType}");
                }
            }
            catch (Exception x)
            {
                _logger.Error(x);
            }
        }
        /// <summary>
        /// Json.NET shape for the audio status JSON the SDK sends. JsonProperty maps the top-level
        /// array, while member names such as userid match the JSON keys case-insensitively.
        /// </summary>
        public class AudioNotificationArgs
        {
            [JsonProperty("audiostatusnotify")]
            public List<AudioStatus> userAudioList;
        }
        /// <summary>
        /// Shape of the active-audio user list. Its elements use the same UserStatus type that
        /// GetParticipantsInfo returns.
        /// </summary>
        public class UserNotificationArgs
        {
            [JsonProperty("userlist")]
            public List<UserStatus> userStatusList;
        }
        /// <summary>
        /// All values are kept as strings; audiotype is parsed into AudioType only in
        /// AudioEvent_eventHandler.
        /// </summary>
        public class AudioStatus
        {
            public string status { get; set; }
            public string userid { get; set; }
            public string audiotype { get; set; }
        }
        public class ChatMessageReceivedNotificationArgs
        {
            [JsonProperty("message")]
            public Message[] receivedMessages;
        }
        /// <summary>
        /// One chat message as the SDK reports it. time_t is kept as text and passed on unchanged.
        /// </summary>
        public class Message
        {
            public string msg { get; set; }
            public string receiverid { get; set; }
            public string receivername { get; set; }
            public string senderid { get; set; }
            public string sendername { get; set; }
            public string time_t { get; set; }
        }

        /// <summary>
        /// Deserializes the chat JSON and passes only the first message's fields on through
        /// OnChatMessageNotifyEvent.
        /// </summary>
        private void ChatEvent_eventHandler(object sender, EventArgs e)
        {
            Type eType = e.GetType();
            try
            {
                _logger.Info($"Enter ChatEvent_eventHandler type: {eType.FullName}");
                if (eType == typeof(ChatMsgNotifyEventArgs))
                {
                    try
                    {
                        var msgArgsJson = ((ChatMsgNotifyEventArgs)e).strMsg;
                        _logger.Info($"Chat Message Notify Event.  Message: {msgArgsJson}");

                        // A null result or an empty message array throws at the [0] index below.
                        // The inner catch logs this at Info level, and no event is raised.
                        var msgArgs = JsonConvert.DeserializeObject<ChatMessageReceivedNotificationArgs>(msgArgsJson);

                        _logger.Info($"Chat Message received.   msg: {msgArgs.receivedMessages[0].msg}; receiverId: {msgArgs.receivedMessages[0].receiverid}; receiverName: {msgArgs.receivedMessages[0].receivername}; senderId: {msgArgs.receivedMessages[0].senderid}; senderName: {msgArgs.receivedMessages[0].sendername}; time_t{msgArgs.receivedMessages[0].time_t}");
                        OnChatMessageNotifyEvent?.Invoke(msgArgs.receivedMessages[0].msg, msgArgs.receivedMessages[0].receiverid, msgArgs.receivedMessages[0].receivername, msgArgs.receivedMessages[0].senderid, msgArgs.receivedMessages[0].sendername, msgArgs.receivedMessages[0].time_t);
                    }
                    catch (Exception x)
                    {
                        _logger.Info($"Exception occurred while processing Chat Message Notify Event: {x.Message}");
                    }
                }
                else
                {
                    _logger.Info($"Unknown ChatEvent_eventHandler Event Arg received.  Type of: {eType}");
                }
            }
            catch (Exception x)
            {
                _logger.Error(x);
            }
        }

        /// <summary>
        /// Records the SDK sharing status in sharingStatus, adjusts the floating video and the
        /// sharing toolbar, and handles lock-share and share-content notices. Only sharing status
        /// and lock-share changes reach public events.
        /// </summary>
        private void ShareEvent_eventHandler(object sender, EventArgs e)
        {
            Type eType = e.GetType();
            try
            {
                _logger.Info($"ShareEvent - eType = {eType.FullName}");
                if (eType == typeof(SharingStatusNotifyEventArgs))
                {
                    var eventArgs = (SharingStatusNotifyEventArgs)e;
                    // Stored first so that ShareMonitor, ShareWindow and StopSharing see the
                    // latest status. The local userid here hides the cached field of the same
                    // name.
                    sharingStatus = eventArgs.status;
                    UInt64 userid = eventArgs.userID;
                    if (_shareController == null)
                    {
                        _shareController = new ISharingController();
                    }

                    _logger.Info($"Sharing Status changed. SharingStatus: {sharingStatus} userid: {userid}");
                    // Viewing another user's share switches the floating speaker video to medium
                    // size. Starting or ending one's own share shows or hides the sharing toolbar.
                    if (sharingStatus == (int)SharingStatus.Sharing_View_Other_Sharing)
                    {
                        _meetingService.ChangeFloatoActiveSpkVideoSize((uint)SpeakerViewType.FloatingVideoSizeType_Medium);
                    }
                    else if (sharingStatus == (int)SharingStatus.Sharing_Self_Send_Begin)
                    {
                        _meetingService.ShowSharingToolbar(true);
                    }
                    else if (sharingStatus == (int)SharingStatus.Sharing_Self_Send_End)
                    {
                        _meetingService.ShowSharingToolbar(false);
                    }

                    // The status is sent as the text of its int value, so subscribers receive
                    // digits rather than the enum name.
                    OnSharingStatusNotifyEvent?.Invoke(eventArgs.userID, eventArgs.status.ToString());
                }
                else if (eType == typeof(LockShareStatusChangedArgs))
                {
                    var eventArgs = (LockShareStatusChangedArgs)e;
                    bool lockShareStatus = eventArgs.status;
                    _logger.Info($"Lock Sharing Status changed. Status: {lockShareStatus}");
                    OnLockSharingStatusNotifyEvent?.Invoke(lockShareStatus);
                    _logger.Info("OnLockSharingStatusNotifyEvent processing complete.");
                }
                else if (eType == typeof(ShareContentNotificationArgs))
                {
                    // Share content notices are only logged, with their share type.
                    ShareContentNotificationArgs shareContentNotificationArgs = (ShareContentNotificationArgs)e;
                    _logger.Info($"Share content Share Type: {shareContentNotificationArgs.shareType.ToString()}");
                }
                else
                {
                    _logger.Info($"Unknown ShareEvent_eventHandler Event Arg received.  Type of: {eType}");
                }
            }
            catch (Exception x)
            {
                _logger.Error(x);
            }
        }

        /// <summary>
        /// Parses the audio status JSON and passes on the first user's status, id and audio type.
        /// Active-audio changes are only logged.
        /// </summary>
        private void AudioEvent_eventHandler(object sender, EventArgs e)
        {
            Type eType = e.GetType();
            try
            {
                _logger.Info($"Audio Event handler entered type: {eType.FullName}");
                if (eType == typeof(AudioStatusNotifyEventArgs))
                {
                    var eventArgs = (AudioStatusNotifyEventArgs)e;
                    var eventArgsStr = eventArgs.strAudioStatusList;
                    _logger.Info($"Audio Status List from Zoom: {eventArgsStr}");

                    if (eventArgsStr != null)
                    {
                        AudioNotificationArgs audioUserList = null;
                        try
                        {
                            // Only JsonSerializationException is swallowed here. Other parse
                            // errors, and an empty userAudioList at index 0, reach the outer catch
                            // and are logged there.
                            audioUserList = JsonConvert.DeserializeObject<AudioNotificationArgs>(eventArgsStr);
                        }
                        catch (JsonSerializationException)
                        {
                            // sometimes Zoom sends malformed JSON on AudioEvent_eventHandler
                        }

                        if (audioUserList != null)
                        {
                            var audioStatusStr = audioUserList.userAudioList[0].status;
                            var audioUserId = audioUserList.userAudioList[0].userid;
                            AudioType audioType, audioTypeParsed;
                            // An audiotype that is null or not an AudioType name falls back to
                            // AudioType_Unknown. Enum.TryParse also accepts numeric text.
                            if (Enum.TryParse(audioUserList.userAudioList[0].audiotype, out audioTypeParsed))
                            {
                                audioType = audioTypeParsed;
                            }
                            else
                            {
                                audioType = AudioType.AudioType_Unknown;
                            }

                            _logger.Info($"Audio Status Notify Event. Audio status: {audioStatusStr} Userid: {audioUserId} AudioType: {audioType}");
                            _logger.Info($"Number of users in Audio List is: {audioUserList.userAudioList.Count}");
                            OnAudioStatusNotifyEvent?.Invoke(audioStatusStr, audioUserId, audioType.ToString());
                        }
                    }
                }
                else if (eType == typeof(UserActiveAudioChangeEventArgs))
                {
                    if (e != null)
                    {
                        var eventArgs = ((UserActiveAudioChangeEventArgs)e).strUserList;
                        _logger.Info($"Audio User Arg String from Zoom: {eventArgs}");

                        if (eventArgs != null)
                        {
                            UserNotificationArgs userList = null;
                            try
                            {
                                userList = JsonConvert.DeserializeObject<UserNotificationArgs>(eventArgs);
                            }
                            catch (JsonSerializationException)
                            {
                                // sometimes Zoom sends malformed JSON on AudioEvent_eventHandler
                            }

                            // A failed parse or a missing userlist skips the log line. An empty
                            // list reaches the outer catch at index 0.
                            if (userList != null && userList.userStatusList != null)
                            {
                                var audioUserId = userList.userStatusList[0].userid;
                                _logger.Info($"User Active Audio change to userID: {audioUserId}");
                            }
                        }
                    }
                }
                else
                {
                    _logger.Info($"Unknown AudioEvent_eventHandler Event Arg received.  Type of: {eType}");
                }
            }
            catch (Exception x)
            {
                _logger.Error(x);
            }
        }

        /// <summary>
        /// Turns the redirected share button click into OnShareButtonPressedEvent with no
        /// arguments. Invite clicks and any other UI events are only logged.
        /// </summary>
        private void UiEvent_eventHandler(object sender, EventArgs e)
        {
            Type eType = e.GetType();
            try
            {
                _logger.Info($"Enter UiEvent_eventHandler - UiEvent has occurred type: {eType.FullName}");

                if (eType == typeof(StartShareBtnClickedEventArgs))
                {
                    var eventArgs = (StartShareBtnClickedEventArgs)e;
                    _logger.Info("Start Share Button event has occurred.");
                    OnShareButtonPressedEvent?.Invoke();

                }
                else if (eType == typeof(InviteBtnClickedEventArgs))
                {
                    var eventArgs = (InviteBtnClickedEventArgs)e;
                    _logger.Info("Invite Button event has occurred");
                }
                else
                {
                    _logger.Info($"Unknown UiEvent_eventHandler Event Arg received.  Type of: {eType}");
                }
            }
            catch (Exception x)
            {
                _logger.Error(x);
            }
        }
        /// <summary>
        /// This function is used to get the current participants count in a meeting.
        /// </summary>
        /// <returns>Participants count</returns>
        public int GetParticipantsCount()
        {
            // A missing controller and a failed GetParticipantsList both give 0, so callers cannot
            // tell "no meeting" from an empty participant list.
            if (!(_participantsController?.GetParticipantsList() ?? false))
            {
                return 0;
            }
            return _participantsController.GetParticipantsListCount();
        }

        /// <summary>
        /// This function is used to get the name list of all participants in the meeting.
        /// </summary>
        /// <returns>UserInfo object</returns>
        public IList<UserStatus> GetParticipantsInfo()
        {
            int counts = GetParticipantsCount();

            // Zero participants returns null, not an empty list, so callers must check for null.
            if (counts == 0)
            {
                return null;
            }
            List<UserStatus> userList = new List<UserStatus>();
            for (int i = 0; i < counts; i++)
            {
                // Indexes run from 0 to count-1 over the list fetched by GetParticipantsCount. A
                // user the SDK cannot resolve is skipped, so the result can be shorter than the
                // count.
                var userId = _participantsController.GetParticipant(i);
                var user = _participantsController.GetUserByUserID(userId);
                if (user != null)
                {
                    string userinfo = user.GetUserNameW();
                    string userid = userId.ToString();
                    var isHost = user.IsHost();
                    // Boolean flags are copied as returned, audio join type and role are stored as
                    // their enum names, and the id is stored as decimal text.
                    var userStatus = new UserStatus()
                    {
                        ishost = isHost,
                        userid = userid,
                        username = userinfo,
                        isVideoOn = user.IsVideoOn(),
                        isAudioMuted = user.IsAudioMuted(),
                        audioType = user.GetAudioJoinType().ToString(),
                        isMySelf = user.IsMySelf(),
                        isInWaitingRoom = user.IsInWaitingRoom(),
                        isRaiseHand = user.IsRaiseHand(),
                        userRole = user.GetUserRole().ToString(),
                        isPurePhoneUser = user.IsPurePhoneUser(),
                        isClosedCaptionSender = user.IsClosedCaptionSender()

                    };
                    userList.Add(userStatus);
                }
            }

            return userList;
        }

        /// <summary>
        /// bEnable is passed by value and stays true, so the result is simply whether the sharing
        /// controller reports support. For example, isSupport false gives false.
        /// </summary>
        public bool IsSupportEnableOptimizeForFullScreenVideoClip()
        {
            bool bEnable = true;
            bool isSupport = _shareController.IsSupportEnableOptimizeForFullScreenVideoClip(bEnable);

            if (!isSupport)
            {
                return false;
            }
            return bEnable;
        }

        /// <summary>
        /// Follows the same pattern for sharing computer sound: the result is true exactly when the
        /// controller reports support.
        /// </summary>
        public bool IsSupportEnableShareComputerSound()
        {
            bool bEnable = true;
            bool isSupport = _shareController.IsSupportEnableShareComputerSound(bEnable);

            if (!isSupport)
            {
                return false;
            }

            return bEnable;
        }

        /// <summary>
        /// Wrapper-side sharing state held in vmi_SharingStatus. Values run from 0 to 4 in
        /// declaration order, and SharingStopped is 0, which is also the field's default.
        /// </summary>
        public enum VMI_SharingStatus:int
        {
            SharingStopped,
            SharingWindow,
            SharingHandle,
            SharingMonitor,
            SharingImage
        };
    }
}
