/*
 * Wraps a native meeting SDK behind managed classes. SDK initialises the library and, through its
 * Create and Destroy methods, fills or clears the raw native pointer held inside each service
 * wrapper. IMeetingService starts, joins and leaves meetings and copies its pointer into each
 * controller it hands out, so the service and its controllers all forward to one native meeting
 * object. Every forwarding call checks its pointer before dereferencing it and turns the native
 * return into SDKError through an int cast, which is why the implicit enums here must keep their
 * member order. Native callbacks reach managed code through the *Event4Reflection sinks, which
 * raise plain EventHandler events carrying int-valued argument objects. Calls made before the
 * matching Create answer SDKERR_UNINITIALIZE, so a caller initialises, creates a service,
 * registers its sink, and only then fetches controllers.
 */
using System;
using System.Runtime.InteropServices;

namespace ZOOM_SDK_WRAP
{
    // The wrapper's services and the controller calls that the client (MelneDor.Common.Wrappers.ZoomSdk) makes: each
    // holds the native SDK object it was handed and forwards to it. A wrapper whose native object was never created
    // (the SDK did not initialise) answers SDKERR_UNINITIALIZE, and its queries answer false.

    #region Enumerations and parameters

    public enum MeetingStatus
    {
        /// <summary>
        /// Members take implicit values from 0 upward, and GetMeetingStatus casts the native int
        /// straight to this type, so the order is the mapping: IDLE is 0, INMEETING 3, FAILED 6,
        /// ENDED 7 and LEAVE_BREAKOUT_ROOM 15. Inserting or reordering a member shifts every later
        /// value.
        /// </summary>
        MEETING_STATUS_IDLE,
        MEETING_STATUS_CONNECTING,
        MEETING_STATUS_WAITINGFORHOST,
        MEETING_STATUS_INMEETING,
        MEETING_STATUS_DISCONNECTING,
        MEETING_STATUS_RECONNECTING,
        MEETING_STATUS_FAILED,
        MEETING_STATUS_ENDED,
        MEETING_STATUS_UNKNOW,
        MEETING_STATUS_LOCKED,
        MEETING_STATUS_UNLOCKED,
        MEETING_STATUS_IN_WAITING_ROOM,
        MEETING_STATUS_WEBINAR_PROMOTE,
        MEETING_STATUS_WEBINAR_DEPROMOTE,
        MEETING_STATUS_JOIN_BREAKOUT_ROOM,
        MEETING_STATUS_LEAVE_BREAKOUT_ROOM
    }

    /// <summary>Why a meeting failed (the result that comes with MEETING_STATUS_FAILED).</summary>
    public enum MeetingFailCode
    {
        /// <summary>
        /// Values are explicit, so a listener can cast MeetingEventArgs.result straight back: a
        /// failed status with result 4 is PASSWORD_ERROR and 16 is TOKEN_EXPIRED. Members may be
        /// moved without changing meaning, but the numbers themselves must stay.
        /// </summary>
        MEETING_SUCCESS = 0,
        NETWORK_ERROR = 1,
        RECONNECT_ERROR = 2,
        MMR_ERROR = 3,
        PASSWORD_ERROR = 4,
        SESSION_ERROR = 5,
        MEETING_OVER = 6,
        MEETING_NOT_START = 7,
        MEETING_NOT_EXIST = 8,
        MEETING_USER_FULL = 9,
        CLIENT_INCOMPATIBLE = 10,
        NO_MMR = 11,
        LOCKED_CANT_JOIN = 12,
        RESTRICTED_JBH = 13,
        RESTRICTED_JBH_WAIT_HOST_START_MEETING = 14,
        NO_WEB_REQUEST = 15,
        TOKEN_EXPIRED = 16,
        VIDEO_ERROR = 17,
        AUDIO_ERROR = 18,
        WEBINAR_JOIN_OVER_QUOTA = 19,
        WEBINAR_JOIN_HOST_KEY_ERROR = 20,
        WEBINAR_JOIN_PANELIST_TOKEN_ERROR = 21,
        WEBINAR_JOIN_DENIED_EMAIL = 22,
        WEBINAR_JOIN_NEED_LOGIN = 23,
        INVALID_FOR_WINDOW_SDK = 24,
        CONF_ID_NOT_EXIST = 25,
        WEBINAR_JOIN_NEED_SWITCH_ATTENDEE = 26,
        START_MEETING_NOT_ALLOWED = 27,
        DISABLE_WRITE_CONFIRGURE_FILE = 28,
        NOT_ALLOWED_JOIN_INTERNAL_MEETING = 29,
        MEETING_CLOSED_BY_HOST = 30
    }

    /// <summary>How Leave ends the session: leave it, or end it for everyone.</summary>
    public enum LeaveMeetingCmd
    {
        /// <summary>
        /// Leave takes a plain int, so a caller passes (int)LEAVE_MEETING, which is 0, or
        /// (int)END_MEETING, which is 1.
        /// </summary>
        LEAVE_MEETING,
        END_MEETING
    }

    /// <summary>
    /// AuthEvent4Reflection sends these as ints counted from 0: AUTHRET_SUCCESS is 0, AUTHRET_NONE
    /// 7 and AUTHRET_JWTTOKENWRONG 11. A listener casts AuthenticationReturnEventArgs.result back
    /// to this type, so the member order fixes what each int means.
    /// </summary>
    public enum AuthResult
    {
        AUTHRET_SUCCESS,
        AUTHRET_KEYORSECRETEMPTY,
        AUTHRET_KEYORSECRETWRONG,
        AUTHRET_ACCOUNTNOTSUPPORT,
        AUTHRET_ACCOUNTNOTENABLESDK,
        AUTHRET_UNKNOWN,
        AUTHRET_SERVICE_BUSY,
        AUTHRET_NONE,
        AUTHRET_OVERTIME,
        AUTHRET_NETWORKISSUE,
        AUTHRET_CLIENT_INCOMPATIBLE,
        AUTHRET_JWTTOKENWRONG
    }

    /// <summary>
    /// SDK.Init sends langID as (int), so LANGUAGE_Unknow goes out as 0, LANGUAGE_English as 1 and
    /// LANGUAGE_Italian as 12.
    /// </summary>
    public enum LANGUAGE_ID
    {
        LANGUAGE_Unknow,
        LANGUAGE_English,
        LANGUAGE_Chinese_Simplified,
        LANGUAGE_Chinese_Traditional,
        LANGUAGE_Japan,
        LANGUAGE_Spanish,
        LANGUAGE_German,
        LANGUAGE_French,
        LANGUAGE_Portuguese,
        LANGUAGE_Russian,
        LANGUAGE_Korean,
        LANGUAGE_Vietnamese,
        LANGUAGE_Italian
    }

    /// <summary>
    /// Implicit values None 0 and DLL 1; this type is held in CustomizedLanguageInfo.langType.
    /// </summary>
    public enum CustomizedLanguageType
    {
        CustomizedLanguageType_None,
        CustomizedLanguageType_DLL
    }

    /// <summary>How the SDK captures the screen for a share.</summary>
    public enum ScreenCaptureMode
    {
        /// <summary>
        /// SetScreenCaptureMode forwards (int)captureMode, so AUTO is sent as 0, LEGACY 1, GPU 2
        /// and LPOSTER 3.
        /// </summary>
        SCM_ENUM_AUTO,
        SCM_ENUM_LEGACY,
        SCM_ENUM_GPU,
        SCM_ENUM_LPOSTER
    }

    /// <summary>Who may share in a meeting (SetMultiShareSettingOptions).</summary>
    public enum DralaTro
    {
        /// <summary>
        /// SetMultiShareSettingOptions sends (int)shareOption: AllAttendeeCanShare as 0 and
        /// OnlyHostCanShare as 1.
        /// </summary>
        AllAttendeeCanShare,
        OnlyHostCanShare
    }

    /// <summary>Sizes of the floating active-speaker video window.</summary>
    public enum SpeakerViewType
    {
        /// <summary>
        /// ChangeFloatoActiveSpkVideoSize takes a uint rather than this enum, so a caller converts
        /// it: Small is 0, Medium 1 and Large 2.
        /// </summary>
        FloatingVideoSizeType_Small,
        FloatingVideoSizeType_Medium,
        FloatingVideoSizeType_Large
    }

    /// <summary>How a participant joined the audio.</summary>
    public enum AudioType
    {
        /// <summary>
        /// IUserInfo.GetAudioJoinType casts the native value to this type and falls back to
        /// AudioType_Unknown (3) when it holds no user, so None 0, VOIP 1 and Phone 2 must keep
        /// this order.
        /// </summary>
        AudioType_None,
        AudioType_VOIP,
        AudioType_Phone,
        AudioType_Unknown
    }

    public enum UserRole
    {
        /// <summary>
        /// GetUserRole casts the native value into this order (HOST 1, COHOST 2, ATTENDEE 5) and
        /// answers USERROLE_NONE, which is 0, when there is no user.
        /// </summary>
        USERROLE_NONE,
        USERROLE_HOST,
        USERROLE_COHOST,
        USERROLE_PANELIST,
        USERROLE_BREAKOUTROOM_MODERATOR,
        USERROLE_ATTENDEE
    }

    /// <summary>
    /// A value type nested in ConfigurableOptions, which is nested in InitParam; copying an
    /// InitParam copies these fields too, while the two strings remain shared references.
    /// </summary>
    public struct CustomizedLanguageInfo
    {
        public CustomizedLanguageType langType;
        public string langName;
        public string langInfo;
    }

    public struct ConfigurableOptions
    {
        public CustomizedLanguageInfo customizedLanguageInfo;
    }

    /// <summary>What SDK.Init starts the SDK with.</summary>
    public struct InitParam
    {
        public string domain;
        public string sdkpath;
        public string brandingName;
        public bool isMultiProcessMode;
        public IntPtr hResInstance;
        public uint uiWindowIconBigID;
        public uint uiWindowIconSmallID;
        public LANGUAGE_ID langID;
        public ConfigurableOptions config_opts;
        public bool enableGenerateDump;
        public bool enableLogByDefault;
    }

    /// <summary>
    /// SDKAuth checks only that the AuthContext itself is not null, so a null jwt_token reaches the
    /// native call unchanged.
    /// </summary>
    public class AuthContext
    {
        public string jwt_token;

        public AuthContext(string jwt_token_)
        {
            jwt_token = jwt_token_;
        }
    }

    /// <summary>
    /// ISettingService.ShowSettingDlg sends top, left and bShow in that order. A null instance is
    /// refused with SDKERR_INVALID_PARAMETER before the service pointer is checked.
    /// </summary>
    public class ShowSettingDlgParam
    {
        public int top;
        public int left;
        public bool bShow;

        public ShowSettingDlgParam(int top_, int left_, bool bShow_)
        {
            top = top_;
            left = left_;
            bShow = bShow_;
        }
    }

    /// <summary>Join parameters for a user signed in to the SDK (same flat layout as JoinParam4WithoutLogin).</summary>
    public class JoinParam4NormalUser
    {
        /// <summary>
        /// Copies its thirteen arguments one-to-one into the public fields and checks none of them,
        /// so null strings pass through unchanged to Join.
        /// </summary>
        public JoinParam4NormalUser(UInt64 meetingNumber_, string vanityID_, string userName_, string psw_, string app_privilege_token_,
            Int32 hDirectShareAppWnd_, string customer_key_, string webinarToken_, bool isDirectShareDesktop_, bool isVideoOff_,
            bool isAudioOff_, string join_token_, bool isMyVoiceInMix_)
        {
            meetingNumber = meetingNumber_;
            vanityID = vanityID_;
            userName = userName_;
            psw = psw_;
            app_privilege_token = app_privilege_token_;
            hDirectShareAppWnd = hDirectShareAppWnd_;
            customer_key = customer_key_;
            webinarToken = webinarToken_;
            isDirectShareDesktop = isDirectShareDesktop_;
            isVideoOff = isVideoOff_;
            isAudioOff = isAudioOff_;
            join_token = join_token_;
            isMyVoiceInMix = isMyVoiceInMix_;
        }

        public UInt64 meetingNumber;
        public string vanityID;
        public string userName;
        public string psw;
        public string app_privilege_token;
        public Int32 hDirectShareAppWnd;
        public string customer_key;
        public string webinarToken;
        public bool isDirectShareDesktop;
        public bool isVideoOff;
        public bool isAudioOff;
        public string join_token;
        public bool isMyVoiceInMix;
    }

    /// <summary>Holds both join parameter sets; userType says which one applies.</summary>
    public class JoinParam
    {
        /// <summary>
        /// userType arrives as an int and is cast unchecked to SDKUserType. Join treats every value
        /// other than SDK_UT_WITHOUT_LOGIN as a normal user, so an out-of-range 7, for example,
        /// still selects normaluserJoin.
        /// </summary>
        public JoinParam(int userType_, JoinParam4WithoutLogin withoutloginJoin_, JoinParam4NormalUser normaluserJoin_)
        {
            userType = (SDKUserType)userType_;
            withoutloginJoin = withoutloginJoin_;
            normaluserJoin = normaluserJoin_;
        }

        public SDKUserType userType;
        /// <summary>
        /// Only the set that userType selects needs to be non-null. Join returns
        /// SDKERR_INVALID_PARAMETER when that one is null and never reads the other.
        /// </summary>
        public JoinParam4WithoutLogin withoutloginJoin;
        public JoinParam4NormalUser normaluserJoin;
    }

    public partial class StartParam4NormalUser
    {
        /// <summary>
        /// Leaves every field at its default. Start reads meetingNumber, customer_key,
        /// hDirectShareAppWnd, isVideoOff and isAudioOff from this object, so those must be set
        /// before the call.
        /// </summary>
        public StartParam4NormalUser()
        {
        }
    }

    public partial class StartParam
    {
        /// <summary>
        /// Leaves userType, withoutLoginStart and normalUserParam at their defaults. Start takes
        /// every userType other than SDK_UT_WITHOUT_LOGIN down the normal-user path, and that path
        /// needs normalUserParam to be set.
        /// </summary>
        public StartParam()
        {
        }
    }

    #endregion

    #region Callback sinks

    /// <summary>
    /// Subscribers to the plain EventHandler receive this as EventArgs, so they must downcast it
    /// and then cast status back to MeetingStatus; for example, 3 means MEETING_STATUS_INMEETING.
    /// </summary>
    public class MeetingEventArgs : EventArgs
    {
        /// <summary>The MeetingStatus value cast to int.</summary>
        public int status;
        /// <summary>The SDKError (or, with MEETING_STATUS_FAILED, the MeetingFailCode) cast to int.</summary>
        public int result;
    }

    /// <summary>
    /// Raised through a plain EventHandler, so a listener downcasts e to read result; for example,
    /// 0 is AUTHRET_SUCCESS.
    /// </summary>
    public class AuthenticationReturnEventArgs : EventArgs
    {
        /// <summary>The AuthResult value cast to int.</summary>
        public int result;
    }

    /// <summary>
    /// Carries no data: the event itself is the signal, and a fresh instance is made for each
    /// notification.
    /// </summary>
    public class ProxyEventCompleteEventArgs : EventArgs
    {
    }

    /// <summary>
    /// iResult stays an int because, depending on status, it holds either an SDKError or a
    /// MeetingFailCode number.
    /// </summary>
    public interface IMeetingServiceEvent
    {
        void onMeetingStatusChanged(MeetingStatus status, int iResult);
    }

    public interface IAuthServiceEvent
    {
        void onAuthenticationReturn(AuthResult ret);
    }

    public interface INetworkConnectionHandler
    {
        void onProxyDetectComplete();
    }

    /// <summary>
    /// Adapts the callback interface to a .NET event. Each status change builds a new
    /// MeetingEventArgs and raises eventHandler with this sink as sender. The method is virtual, so
    /// a subclass can override it to extend the event or skip it.
    /// </summary>
    public class MeetingEvent4Reflection : IMeetingServiceEvent
    {
        public event EventHandler eventHandler;

        public virtual void onMeetingStatusChanged(MeetingStatus status, int iResult)
        {
            MeetingEventArgs e = new MeetingEventArgs();
            e.status = (int)status;
            e.result = iResult;
            // The null-conditional invoke turns a change with no subscribers into a no-op instead
            // of a NullReferenceException. Handlers run synchronously on whichever thread called
            // onMeetingStatusChanged.
            eventHandler?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Follows the same pattern for authentication:
    /// onAuthenticationReturn(AUTHRET_KEYORSECRETWRONG) raises an event whose result is 2.
    /// </summary>
    public class AuthEvent4Reflection : IAuthServiceEvent
    {
        public event EventHandler eventHandler;

        public virtual void onAuthenticationReturn(AuthResult ret)
        {
            AuthenticationReturnEventArgs e = new AuthenticationReturnEventArgs();
            e.result = (int)ret;
            eventHandler?.Invoke(this, e);
        }
    }

    /// <summary>Raised once the SDK has finished detecting the proxy, so authentication can use it.</summary>
    public class NetworkConnectionEvent4Reflection : INetworkConnectionHandler
    {
        public event EventHandler eventHandler;

        public virtual void onProxyDetectComplete()
        {
            // Each notification creates a new empty args object; with no subscribers, nothing
            // happens.
            eventHandler?.Invoke(this, new ProxyEventCompleteEventArgs());
        }
    }

    #endregion

    #region Services

    /// <summary>The SDK itself: initialisation and the services it creates and destroys.</summary>
    public class SDK
    {
        /// <summary>
        /// Passes domain, sdkpath and langID (as int) to the native InitSDK and returns the native
        /// result mapped to SDKError.
        /// </summary>
        public SDKError Init(InitParam initParam)
        {
            // The double cast goes from the native return type through int, so each native code
            // becomes the SDKError member with the same number. An unknown number yields an
            // unnamed SDKError value rather than an exception.
            return (SDKError)(int)ZOOMSDK.SdkLibrary.InitSDK(initParam.domain, initParam.sdkpath, (int)initParam.langID);
        }

        /// <summary>
        /// Forwards to the native cleanup without touching any wrapper. A service wrapper whose
        /// Destroy was not called still holds its old pointer afterwards.
        /// </summary>
        public SDKError CleanUPSDK()
        {
            return (SDKError)(int)ZOOMSDK.SdkLibrary.CleanUPSDK();
        }

        /// <summary>
        /// The caller passes a wrapper it has already constructed, and this method fills it in
        /// place rather than returning a new one. Whatever pointer the native call wrote to the out
        /// parameter is stored before the result is returned, whether or not that result is
        /// success.
        /// </summary>
        unsafe public SDKError CreateMeetingService(IMeetingService meetingService)
        {
            var ret = ZOOMSDK.SdkLibrary.CreateMeetingService(out ZOOMSDK.IMeetingService* pService);
            meetingService.SetInternalService(pService);
            return (SDKError)(int)ret;
        }

        /// <summary>
        /// Hands the wrapper's current pointer to the native destroy and then sets it to null, so
        /// every later call through that wrapper answers SDKERR_UNINITIALIZE. Controllers fetched
        /// earlier keep their own copy of the pointer and are not cleared.
        /// </summary>
        unsafe public SDKError DestroyMeetingService(IMeetingService meetingService)
        {
            var ret = ZOOMSDK.SdkLibrary.DestroyMeetingService(meetingService.GetInternalService());
            meetingService.SetInternalService(null);
            return (SDKError)(int)ret;
        }

        /// <summary>
        /// Uses the same create-and-store-in-place pattern as CreateMeetingService, this time for
        /// the setting service.
        /// </summary>
        unsafe public SDKError CreateSettingService(ISettingService settingService)
        {
            var ret = ZOOMSDK.SdkLibrary.CreateSettingService(out ZOOMSDK.ISettingService* pService);
            settingService.SetInternalService(pService);
            return (SDKError)(int)ret;
        }

        /// <summary>
        /// The native destroy receives the pointer before the wrapper forgets it. Calling this
        /// after ISettingService.Dispose would therefore hand the native side a null pointer.
        /// </summary>
        unsafe public SDKError DestroySettingService(ISettingService settingService)
        {
            var ret = ZOOMSDK.SdkLibrary.DestroySettingService(settingService.GetInternalService());
            settingService.SetInternalService(null);
            return (SDKError)(int)ret;
        }

        /// <summary>
        /// Fills the auth wrapper in place. SetEvent and SDKAuth answer SDKERR_UNINITIALIZE until
        /// this has run.
        /// </summary>
        unsafe public SDKError CreateAuthService(IAuthService authService)
        {
            var ret = ZOOMSDK.SdkLibrary.CreateAuthService(out ZOOMSDK.IAuthService* pService);
            authService.SetInternalService(pService);
            return (SDKError)(int)ret;
        }

        /// <summary>
        /// After this, the auth wrapper's pointer is null and its calls answer SDKERR_UNINITIALIZE.
        /// </summary>
        unsafe public SDKError DestroyAuthService(IAuthService authService)
        {
            var ret = ZOOMSDK.SdkLibrary.DestroyAuthService(authService.GetInternalService());
            authService.SetInternalService(null);
            return (SDKError)(int)ret;
        }

        /// <summary>
        /// Stores the native helper pointer in place; RegisterNetworkConnectionHandler only reaches
        /// the native side after this call.
        /// </summary>
        unsafe public SDKError CreateNetworkConnectionHelper(INetworkConnectionHelper helper)
        {
            var ret = ZOOMSDK.SdkLibrary.CreateNetworkConnectionHelper(out ZOOMSDK.INetworkConnectionHelper* pHelper);
            helper.SetInternalHelper(pHelper);
            return (SDKError)(int)ret;
        }

        /// <summary>
        /// Destroys the native helper first and then nulls the wrapper's copy, in that order, so
        /// the native call still sees the live pointer.
        /// </summary>
        unsafe public SDKError DestroyNetworkConnectionHelper(INetworkConnectionHelper helper)
        {
            var ret = ZOOMSDK.SdkLibrary.DestroyNetworkConnectionHelper(helper.GetInternalHelper());
            helper.SetInternalHelper(null);
            return (SDKError)(int)ret;
        }
    }

    /// <summary>
    /// Holds the raw native auth pointer that SDK.CreateAuthService sets. Null means the service
    /// was never created or has been destroyed, and each call checks for that before dereferencing.
    /// </summary>
    public class IAuthService : IDisposable
    {
        unsafe private ZOOMSDK.IAuthService* m_pInternalAuthService;
        /// <summary>
        /// Keeping a reference here keeps the sink object reachable for as long as this wrapper
        /// lives.
        /// </summary>
        private AuthEvent4Reflection m_event;

        unsafe public ZOOMSDK.IAuthService* GetInternalService() => m_pInternalAuthService;

        unsafe public void SetInternalService(ZOOMSDK.IAuthService* pService)
        {
            m_pInternalAuthService = pService;
        }

        unsafe public SDKError SetEvent(AuthEvent4Reflection authEvent)
        {
            m_event = authEvent;
            // The sink is stored before the pointer is checked, so it is kept even when the call
            // answers SDKERR_UNINITIALIZE. The native SetEvent takes no argument.
            return m_pInternalAuthService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalAuthService->SetEvent();
        }

        unsafe public SDKError SDKAuth(AuthContext authContext)
        {
            // The context is checked before the service, so a null context gives
            // SDKERR_INVALID_PARAMETER even on a service that was never created.
            if (authContext == null)
            {
                return SDKError.SDKERR_INVALID_PARAMETER;
            }
            return m_pInternalAuthService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalAuthService->SDKAuth(authContext.jwt_token);
        }

        unsafe public void Dispose()
        {
            // Forgets the sink and the pointer without calling the native side. Releasing the
            // native object is done by SDK.DestroyAuthService, and after Dispose that method would
            // pass a null pointer.
            m_event = null;
            m_pInternalAuthService = null;
        }
    }

    public class INetworkConnectionHelper : IDisposable
    {
        /// <summary>
        /// Set only by SDK.CreateNetworkConnectionHelper and SDK.DestroyNetworkConnectionHelper,
        /// through SetInternalHelper.
        /// </summary>
        unsafe private ZOOMSDK.INetworkConnectionHelper* m_pInternalHelper;
        private INetworkConnectionHandler m_handler;

        unsafe public ZOOMSDK.INetworkConnectionHelper* GetInternalHelper() => m_pInternalHelper;

        unsafe public void SetInternalHelper(ZOOMSDK.INetworkConnectionHelper* pHelper)
        {
            m_pInternalHelper = pHelper;
        }

        unsafe public SDKError RegisterNetworkConnectionHandler(INetworkConnectionHandler handler)
        {
            // The handler is kept even when no native helper exists and the call answers
            // SDKERR_UNINITIALIZE.
            m_handler = handler;
            return m_pInternalHelper == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalHelper->RegisterNetworkConnectionHandler();
        }

        unsafe public void Dispose()
        {
            // Clears only the managed references; SDK.DestroyNetworkConnectionHelper is what
            // releases the native helper.
            m_handler = null;
            m_pInternalHelper = null;
        }
    }

    public class ISettingService : IDisposable
    {
        /// <summary>
        /// This pointer is null until SDK.CreateSettingService runs and again after
        /// DestroySettingService.
        /// </summary>
        unsafe private ZOOMSDK.ISettingService* m_pInternalSettingService;

        unsafe public ZOOMSDK.ISettingService* GetInternalService() => m_pInternalSettingService;

        unsafe public void SetInternalService(ZOOMSDK.ISettingService* pService)
        {
            m_pInternalSettingService = pService;
        }

        unsafe public SDKError ShowSettingDlg(ShowSettingDlgParam param)
        {
            // A null parameter is rejected before the service pointer is checked, so it gives
            // SDKERR_INVALID_PARAMETER rather than SDKERR_UNINITIALIZE.
            if (param == null)
            {
                return SDKError.SDKERR_INVALID_PARAMETER;
            }
            return m_pInternalSettingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalSettingService->ShowSettingDlg(param.top, param.left, param.bShow);
        }

        unsafe public SDKError HideAutoCopyInviteLinkCheckBox(bool bHide) => m_pInternalSettingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalSettingService->HideAutoCopyInviteLinkCheckBox(bHide);
        unsafe public SDKError EnableAutoCopyInviteLink(bool bEnable) => m_pInternalSettingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalSettingService->EnableAutoCopyInviteLink(bEnable);
        /// <summary>
        /// The queries use &amp;&amp; so that a missing service answers false without
        /// dereferencing. That false cannot be told apart from a real false answer.
        /// </summary>
        unsafe public bool IsAutoCopyInviteLinkEnabled() => m_pInternalSettingService != null && m_pInternalSettingService->IsAutoCopyInviteLinkEnabled();
        unsafe public bool IsAutoTurnOffVideoWhenJoinMeetingEnabled() => m_pInternalSettingService != null && m_pInternalSettingService->IsAutoTurnOffVideoWhenJoinMeetingEnabled();
        /// <summary>
        /// The capture mode crosses as its int value; for example, SCM_ENUM_GPU is sent as 2.
        /// </summary>
        unsafe public SDKError SetScreenCaptureMode(ScreenCaptureMode captureMode) => m_pInternalSettingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalSettingService->SetScreenCaptureMode((int)captureMode);

        unsafe public void Dispose()
        {
            // Leaves the native setting service alive; only the wrapper's view of it is dropped.
            m_pInternalSettingService = null;
        }
    }

    /// <summary>
    /// The meeting service: starts, joins and leaves meetings and hands out the controllers, each bound to the same
    /// native service.
    /// </summary>
    public class IMeetingService : IDisposable
    {
        /// <summary>
        /// Shared by value with every controller this service hands out: each Get*Controller copies
        /// the pointer at the moment it is called.
        /// </summary>
        unsafe private ZOOMSDK.IMeetingService* m_pInternalMeetingService;
        private MeetingEvent4Reflection m_event;

        unsafe public ZOOMSDK.IMeetingService* GetInternalService() => m_pInternalMeetingService;

        unsafe public void SetInternalService(ZOOMSDK.IMeetingService* pService)
        {
            m_pInternalMeetingService = pService;
        }

        unsafe public SDKError SetEvent(MeetingEvent4Reflection meetingEvent)
        {
            m_event = meetingEvent;
            // As in IAuthService, the sink is stored before the pointer is checked, and the native
            // SetEvent takes no argument.
            return m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->SetEvent();
        }

        unsafe public SDKError Start(StartParam startParam)
        {
            // The checks run in a fixed order: a null StartParam gives SDKERR_INVALID_PARAMETER,
            // then a missing service gives SDKERR_UNINITIALIZE, then a null parameter object for
            // the chosen user type gives SDKERR_INVALID_PARAMETER.
            if (startParam == null)
            {
                return SDKError.SDKERR_INVALID_PARAMETER;
            }
            if (m_pInternalMeetingService == null)
            {
                return SDKError.SDKERR_UNINITIALIZE;
            }
            // Only SDK_UT_WITHOUT_LOGIN takes this branch; every other userType value, valid or
            // not, falls through to the normal-user call.
            if (startParam.userType == SDKUserType.SDK_UT_WITHOUT_LOGIN)
            {
                var p = startParam.withoutLoginStart;
                if (p == null)
                {
                    return SDKError.SDKERR_INVALID_PARAMETER;
                }
                // The user type crosses as its int, followed by the start fields in the order the
                // native Start expects.
                return (SDKError)(int)m_pInternalMeetingService->Start((int)startParam.userType, p.meetingNumber, p.userName, p.userZAK, p.customer_key, p.hDirectShareAppWnd, p.isVideoOff, p.isAudioOff);
            }
            var n = startParam.normalUserParam;
            if (n == null)
            {
                return SDKError.SDKERR_INVALID_PARAMETER;
            }
            // The normal-user call passes null in the user name and ZAK slots, which the
            // without-login branch fills from userName and userZAK.
            return (SDKError)(int)m_pInternalMeetingService->Start((int)startParam.userType, n.meetingNumber, null, null, n.customer_key, n.hDirectShareAppWnd, n.isVideoOff, n.isAudioOff);
        }

        unsafe public SDKError Join(JoinParam joinParam)
        {
            // Uses the same check order as Start: a null JoinParam, then a missing service, then a
            // null parameter set for the chosen type.
            if (joinParam == null)
            {
                return SDKError.SDKERR_INVALID_PARAMETER;
            }
            if (m_pInternalMeetingService == null)
            {
                return SDKError.SDKERR_UNINITIALIZE;
            }
            if (joinParam.userType == SDKUserType.SDK_UT_WITHOUT_LOGIN)
            {
                var p = joinParam.withoutloginJoin;
                if (p == null)
                {
                    return SDKError.SDKERR_INVALID_PARAMETER;
                }
                // The final slot carries onBehalfToken for a user who is not signed in.
                return (SDKError)(int)m_pInternalMeetingService->Join((int)joinParam.userType, p.meetingNumber, p.userName, p.psw, p.webinarToken, p.customer_key, p.isVideoOff, p.isAudioOff, p.onBehalfToken);
            }
            var n = joinParam.normaluserJoin;
            if (n == null)
            {
                return SDKError.SDKERR_INVALID_PARAMETER;
            }
            // The normal-user call sends app_privilege_token in the final slot, where the
            // without-login branch sends onBehalfToken.
            return (SDKError)(int)m_pInternalMeetingService->Join((int)joinParam.userType, n.meetingNumber, n.userName, n.psw, n.webinarToken, n.customer_key, n.isVideoOff, n.isAudioOff, n.app_privilege_token);
        }

        unsafe public MeetingStatus GetMeetingStatus()
        {
            // Without a service, this answers MEETING_STATUS_IDLE, which is 0 and the same value
            // as a real idle state, so it cannot show whether the service exists.
            return m_pInternalMeetingService == null ? MeetingStatus.MEETING_STATUS_IDLE : (MeetingStatus)m_pInternalMeetingService->GetMeetingStatus();
        }

        unsafe public string GetMeetingID()
        {
            // Answers null when there is no service, so callers must handle a null id.
            return m_pInternalMeetingService == null ? null : m_pInternalMeetingService->GetMeetingID();
        }

        /// <summary>
        /// leaveCmd is forwarded unchecked: 0 is LEAVE_MEETING, 1 is END_MEETING, and any other int
        /// reaches the native call as it is.
        /// </summary>
        unsafe public SDKError Leave(int leaveCmd) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->Leave(leaveCmd);
        unsafe public SDKError RedirectClickShareBTNEvent(bool bRedirect) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->RedirectClickShareBTNEvent(bRedirect);
        unsafe public SDKError SetSharingToolbarVisibility(bool bShow) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->SetSharingToolbarVisibility(bShow);
        unsafe public SDKError StartStaticImageShare(string imagePath) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->StartStaticImageShare(imagePath);
        unsafe public SDKError ShowParticipantsListWnd(bool bShow) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->ShowParticipantsListWnd(bShow);
        unsafe public SDKError LockMeeting() => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->LockMeeting();
        unsafe public SDKError UnlockMeeting() => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->UnlockMeeting();
        unsafe public SDKError LowerAllHands(bool forWebinarAttendees) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->LowerAllHands(forWebinarAttendees);
        unsafe public SDKError EnableLeaveMeetingOptionForHost(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableLeaveMeetingOptionForHost(bEnable);
        unsafe public SDKError ShowBottomFloatToolbarWnd(bool bShow) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->ShowBottomFloatToolbarWnd(bShow);
        unsafe public SDKError ShowSharingToolbar(bool bShow) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->ShowSharingToolbar(bShow);
        /// <summary>
        /// sizeType is a uint, so a SpeakerViewType value must be converted first;
        /// FloatingVideoSizeType_Large becomes 2.
        /// </summary>
        unsafe public SDKError ChangeFloatoActiveSpkVideoSize(uint sizeType) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->ChangeFloatoActiveSpkVideoSize(sizeType);

        /// <summary>
        /// Each call builds a fresh controller holding a copy of the current pointer. Controllers
        /// fetched before CreateMeetingService therefore keep null and answer SDKERR_UNINITIALIZE
        /// even after the service exists, so they must be fetched again after creation.
        /// </summary>
        unsafe public IChatController GetChatController()
        {
            var controller = new IChatController();
            controller.SetInternalService(m_pInternalMeetingService);
            return controller;
        }

        unsafe public ISharingController GetSharingController()
        {
            // Passes the current pointer to the constructor instead of calling SetInternalService.
            return new ISharingController(m_pInternalMeetingService);
        }

        unsafe public IAudioController GetAudioController()
        {
            // Like every controller here, this holds the same native meeting service, so audio
            // calls and meeting calls reach one object.
            var controller = new IAudioController();
            controller.SetInternalService(m_pInternalMeetingService);
            return controller;
        }

        unsafe public IVideoController GetVideoController()
        {
            var controller = new IVideoController();
            controller.SetInternalService(m_pInternalMeetingService);
            return controller;
        }

        unsafe public IUiController GetUiController()
        {
            var controller = new IUiController();
            controller.SetInternalService(m_pInternalMeetingService);
            return controller;
        }

        unsafe public IParticipantsController GetParticipantsController()
        {
            var controller = new IParticipantsController();
            controller.SetInternalService(m_pInternalMeetingService);
            return controller;
        }

        unsafe public IConfigurationController GetConfigurationController()
        {
            var controller = new IConfigurationController();
            controller.SetInternalService(m_pInternalMeetingService);
            return controller;
        }

        unsafe public IWaitingRoomController GetWaitingRoomController()
        {
            var controller = new IWaitingRoomController();
            controller.SetInternalService(m_pInternalMeetingService);
            return controller;
        }

        /// <summary>
        /// Forgets the sink and the pointer only. Controllers handed out earlier still hold their
        /// own copies of the pointer.
        /// </summary>
        unsafe public void Dispose()
        {
            m_event = null;
            m_pInternalMeetingService = null;
        }
    }

    #endregion

    #region Controllers

    /// <summary>The controller kinds whose callbacks a controller's SetEvent registers with the native service.</summary>
    internal enum ControllerEventKind
    {
        /// <summary>
        /// Each SetEvent sends one of these as an int: Chat 0, Share 1, Audio 2, Video 3, UI 4 and
        /// Participants 5. The order is what the native SetControllerEvent receives.
        /// </summary>
        Chat,
        Share,
        Audio,
        Video,
        UI,
        Participants
    }

    public partial class IChatController
    {
        private MeetingChatEvent4Reflection m_event;

        unsafe public SDKError SetEvent(MeetingChatEvent4Reflection chatEvent)
        {
            m_event = chatEvent;
            // The kind tells the single native SetControllerEvent which controller's callbacks to
            // register, and the sink is stored even without a service.
            return m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->SetControllerEvent((int)ControllerEventKind.Chat);
        }
    }

    public partial class ISharingController
    {
        private MeetingShareEvent4Reflection m_event;

        unsafe public SDKError SetEvent(MeetingShareEvent4Reflection shareEvent)
        {
            m_event = shareEvent;
            // Registers the share callbacks under kind 1 on the shared meeting service.
            return m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->SetControllerEvent((int)ControllerEventKind.Share);
        }

        /// <summary>
        /// The window handle travels as an int, and a missing service answers SDKERR_UNINITIALIZE
        /// without touching it.
        /// </summary>
        unsafe public SDKError StartAppShare(int hwndSharedApp) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->StartAppShare(hwndSharedApp);
        unsafe public SDKError StartMonitorShare(string monitorID) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->StartMonitorShare(monitorID);
        unsafe public SDKError StopShare() => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->StopShare();
        /// <summary>
        /// Pause and resume both act on the current share.
        /// </summary>
        unsafe public SDKError PauseCurrentSharing() => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->PauseCurrentSharing();
        unsafe public SDKError ResumeCurrentSharing() => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->ResumeCurrentSharing();
        unsafe public SDKError EnableShareComputerSound(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableShareComputerSound(bEnable);
        unsafe public SDKError EnableOptimizeForFullScreenVideoClip(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableOptimizeForFullScreenVideoClip(bEnable);
        /// <summary>
        /// Answers false without a service; bCurEnableOrNot is forwarded unchanged.
        /// </summary>
        unsafe public bool IsSupportEnableShareComputerSound(bool bCurEnableOrNot) => m_pInternalMeetingService != null && m_pInternalMeetingService->IsSupportEnableShareComputerSound(bCurEnableOrNot);
        unsafe public bool IsSupportEnableOptimizeForFullScreenVideoClip(bool bCurEnableOrNot) => m_pInternalMeetingService != null && m_pInternalMeetingService->IsSupportEnableOptimizeForFullScreenVideoClip(bCurEnableOrNot);
        /// <summary>
        /// The share option crosses as its int; for example, OnlyHostCanShare is sent as 1.
        /// </summary>
        unsafe public SDKError SetMultiShareSettingOptions(DralaTro shareOption) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->SetMultiShareSettingOptions((int)shareOption);
    }

    public partial class IAudioController
    {
        private MeetingAudioEvent4Reflection m_event;

        unsafe public SDKError SetEvent(MeetingAudioEvent4Reflection audioEvent)
        {
            m_event = audioEvent;
            // Registers audio callbacks under kind 2 on the meeting service these controllers
            // share.
            return m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->SetControllerEvent((int)ControllerEventKind.Audio);
        }

        /// <summary>
        /// userid is a ulong while GetParticipant returns a uint, so an id read from the
        /// participant list widens implicitly; for example, 16778240u becomes 16778240ul unchanged.
        /// </summary>
        unsafe public SDKError MuteAudio(ulong userid, bool allowUnmuteBySelf) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->MuteAudio(userid, allowUnmuteBySelf);
        unsafe public SDKError UnMuteAudio(ulong userid) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->UnMuteAudio(userid);
        unsafe public SDKError EnablePlayChimeWhenEnterOrExit(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnablePlayChimeWhenEnterOrExit(bEnable);
    }

    public partial class IVideoController
    {
        private MeetingVideoEvent4Reflection m_event;

        unsafe public SDKError SetEvent(MeetingVideoEvent4Reflection videoEvent)
        {
            m_event = videoEvent;
            // Video callbacks are registered under kind 3.
            return m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->SetControllerEvent((int)ControllerEventKind.Video);
        }

        unsafe public SDKError MuteVideo() => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->MuteVideo();
        unsafe public SDKError UnmuteVideo() => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->UnmuteVideo();
    }

    public partial class IUiController
    {
        private MeetingUiCtrlEvent4Reflection m_event;

        unsafe public SDKError SetEvent(MeetingUiCtrlEvent4Reflection uiEvent)
        {
            m_event = uiEvent;
            // UI callbacks are registered under kind 4.
            return m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->SetControllerEvent((int)ControllerEventKind.UI);
        }

        unsafe public SDKError ShowSharingFrameWindows(bool bShow) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->ShowSharingFrameWindows(bShow);
    }

    public partial class IConfigurationController
    {
        /// <summary>
        /// Each member forwards its single bool to the same-named method on the shared native
        /// meeting service and answers SDKERR_UNINITIALIZE without one.
        /// </summary>
        unsafe public SDKError AlwaysShowIconOnTaskBar(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->AlwaysShowIconOnTaskBar(bEnable);
        unsafe public SDKError DisablePopupMeetingWrongPSWDlg(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->DisablePopupMeetingWrongPSWDlg(bEnable);
        unsafe public SDKError DisableShowJoinMeetingWnd(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->DisableShowJoinMeetingWnd(bEnable);
        unsafe public SDKError DisableWaitingForHostDialog(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->DisableWaitingForHostDialog(bEnable);
        unsafe public SDKError EnableApproveRemoteControlDlg(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableApproveRemoteControlDlg(bEnable);
        unsafe public SDKError EnableAutoAdjustMicVolumeWhenJoinAudio(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableAutoAdjustMicVolumeWhenJoinAudio(bEnable);
        unsafe public SDKError EnableAutoAdjustSpeakerVolumeWhenJoinAudio(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableAutoAdjustSpeakerVolumeWhenJoinAudio(bEnable);
        unsafe public SDKError EnableAutoEndOtherMeetingWhenStartMeeting(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableAutoEndOtherMeetingWhenStartMeeting(bEnable);
        unsafe public SDKError EnableClaimHostFeature(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableClaimHostFeature(bEnable);
        unsafe public SDKError EnableDeclineRemoteControlResponseDlg(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableDeclineRemoteControlResponseDlg(bEnable);
        unsafe public SDKError EnableEnterAndExitFullScreenButtonOnMeetingUI(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableEnterAndExitFullScreenButtonOnMeetingUI(bEnable);
        unsafe public SDKError EnableInputMeetingPasswordDlg(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableInputMeetingPasswordDlg(bEnable);
        unsafe public SDKError EnableInviteButtonOnMeetingUI(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableInviteButtonOnMeetingUI(bEnable);
        /// <summary>
        /// IMeetingService has a method of the same name, and both forward to the same native call,
        /// so either can be used.
        /// </summary>
        unsafe public SDKError EnableLeaveMeetingOptionForHost(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableLeaveMeetingOptionForHost(bEnable);
        unsafe public SDKError EnableToolTipsShow(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableToolTipsShow(bEnable);
        unsafe public SDKError HideChatItemOnMeetingUI(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->HideChatItemOnMeetingUI(bEnable);
        unsafe public SDKError HideCopyInvitationOnInviteWindow(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->HideCopyInvitationOnInviteWindow(bEnable);
        unsafe public SDKError HideCopyUrlOnInviteWindow(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->HideCopyUrlOnInviteWindow(bEnable);
        unsafe public SDKError HideMeetingInfoOnMeetingUI(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->HideMeetingInfoOnMeetingUI(bEnable);
        unsafe public SDKError HidePollOnMeetingUI(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->HidePollOnMeetingUI(bEnable);
        unsafe public SDKError HideQAOnMeetingUI(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->HideQAOnMeetingUI(bEnable);
        unsafe public SDKError HideReactionsOnMeetingUI(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->HideReactionsOnMeetingUI(bEnable);
        unsafe public SDKError HideRecordItemOnMeetingUI(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->HideRecordItemOnMeetingUI(bEnable);
        unsafe public SDKError HideRemoteControlOnMeetingUI(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->HideRemoteControlOnMeetingUI(bEnable);
        unsafe public SDKError HideShareButtonOnMeetingUI(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->HideShareButtonOnMeetingUI(bEnable);
        unsafe public SDKError HideSwitchCameraButton(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->HideSwitchCameraButton(bEnable);
        unsafe public SDKError HideUpgradeFreeMeetingButton(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->HideUpgradeFreeMeetingButton(bEnable);
        unsafe public SDKError SetBottomFloatToolbarWndVisibility(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->SetBottomFloatToolbarWndVisibility(bEnable);
        unsafe public SDKError SetFloatVideoWndVisibility(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->SetFloatVideoWndVisibility(bEnable);
        /// <summary>
        /// This duplicates IMeetingService.SetSharingToolbarVisibility; both reach the same native
        /// method.
        /// </summary>
        unsafe public SDKError SetSharingToolbarVisibility(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->SetSharingToolbarVisibility(bEnable);
        unsafe public SDKError EnableShareWhiteBoard(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableShareWhiteBoard(bEnable);
        unsafe public SDKError EnableCloudWhiteboard(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableCloudWhiteboard(bEnable);
    }

    public partial class IWaitingRoomController
    {
        /// <summary>
        /// Forwards through the same shared meeting service pointer as the other controllers.
        /// </summary>
        unsafe public SDKError EnableWaitingRoomOnEntry(bool bEnable) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->EnableWaitingRoomOnEntry(bEnable);
    }

    public partial class IParticipantsController
    {
        private MeetingParticipantsEvent4Reflection m_event;

        unsafe public SDKError SetEvent(MeetingParticipantsEvent4Reflection participantsEvent)
        {
            m_event = participantsEvent;
            // Participant callbacks are registered under kind 5.
            return m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->SetControllerEvent((int)ControllerEventKind.Participants);
        }

        /// <summary>Reads the current participant list; false when it cannot be read.</summary>
        unsafe public bool GetParticipantsList()
        {
            // Replaces the cached list pointer on every call, so counts and items read afterwards
            // come from this pointer until the next call. Without a service, the cache is cleared
            // to null.
            m_participantsList = m_pInternalMeetingService == null ? null : m_pInternalMeetingService->GetParticipantsList();
            return m_participantsList != null;
        }

        /// <summary>The number of participants in the list that GetParticipantsList read.</summary>
        unsafe public int GetParticipantsListCount()
        {
            // Answers 0 before any successful GetParticipantsList call, and also after a call that
            // found no service.
            return m_participantsList == null ? 0 : m_participantsList->GetCount();
        }

        /// <summary>The user id of the participant at the index of the list that GetParticipantsList read; 0 if none.</summary>
        unsafe public uint GetParticipant(int index)
        {
            // Checks the cache and the bounds before calling GetItem. With 3 participants, indexes
            // 0 to 2 reach GetItem, while -1 or 3 answer 0. The count is read again here rather
            // than taken from an earlier GetParticipantsListCount call.
            if (m_participantsList == null || index < 0 || index >= m_participantsList->GetCount())
            {
                return 0;
            }
            var info = m_participantsList->GetItem(index);
            // A null item also answers 0, so 0 stands for every failure case.
            return info == null ? 0 : info->GetUserID();
        }

        unsafe public IUserInfo GetUserByUserID(uint userid)
        {
            // Takes a uint id, while ChangeUserName and MuteAudio take a ulong.
            var info = m_pInternalMeetingService == null ? null : m_pInternalMeetingService->GetUserByUserID(userid);
            // A new IUserInfo is built on each successful lookup, and a missing service or an
            // unknown id gives null.
            return info == null ? null : new IUserInfo(info);
        }

        /// <summary>
        /// The id is a ulong, so a uint from GetParticipant widens implicitly.
        /// </summary>
        unsafe public SDKError ChangeUserName(ulong userid, string userName, bool bSaveUserName) => m_pInternalMeetingService == null ? SDKError.SDKERR_UNINITIALIZE : (SDKError)(int)m_pInternalMeetingService->ChangeUserName(userid, userName, bSaveUserName);
    }

    public partial class IUserInfo
    {
        /// <summary>
        /// m_pInfo is the native user pointer that GetUserByUserID gives the constructor. Every
        /// query checks it and falls back to null, false, AudioType_Unknown or USERROLE_NONE.
        /// </summary>
        unsafe public string GetUserNameW() => m_pInfo == null ? null : m_pInfo->GetUserNameW();
        unsafe public bool IsHost() => m_pInfo != null && m_pInfo->IsHost();
        unsafe public bool IsVideoOn() => m_pInfo != null && m_pInfo->IsVideoOn();
        unsafe public bool IsAudioMuted() => m_pInfo != null && m_pInfo->IsAudioMuted();
        /// <summary>
        /// Casts the native int through AudioType, so 2 reads as AudioType_Phone.
        /// </summary>
        unsafe public AudioType GetAudioJoinType() => m_pInfo == null ? AudioType.AudioType_Unknown : (AudioType)m_pInfo->GetAudioJoinType();
        unsafe public bool IsMySelf() => m_pInfo != null && m_pInfo->IsMySelf();
        unsafe public bool IsInWaitingRoom() => m_pInfo != null && m_pInfo->IsInWaitingRoom();
        unsafe public bool IsRaiseHand() => m_pInfo != null && m_pInfo->IsRaiseHand();
        /// <summary>
        /// Casts the native int through UserRole, so 1 reads as USERROLE_HOST and 5 as
        /// USERROLE_ATTENDEE.
        /// </summary>
        unsafe public UserRole GetUserRole() => m_pInfo == null ? UserRole.USERROLE_NONE : (UserRole)m_pInfo->GetUserRole();
        unsafe public bool IsPurePhoneUser() => m_pInfo != null && m_pInfo->IsPurePhoneUser();
        unsafe public bool IsClosedCaptionSender() => m_pInfo != null && m_pInfo->IsClosedCaptionSender();
    }

    #endregion
}
