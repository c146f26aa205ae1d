// Stand-in for the native Zoom Windows SDK (sdk.dll and its C++ headers), a device-like native SDK that no registry
// serves: the native types and calls that the managed wrapper (src/ZOOM_SDK_WRAP) uses. This
// stand-in answers as a machine on which the SDK is not installed: InitSDK reports that the SDK module cannot be
// loaded, no service object is ever created (Create* hands out null), and a call made on a service anyway answers
// SDKERR_UNINITIALIZE (queries answer false). Nothing here starts, joins or hosts a meeting, and nothing authenticates.
// HWND__ is the native window-handle type that the C++/CLI wrapper exposes its pointers as.

public struct HWND__
{
}

namespace ZOOMSDK
{
    /// <summary>The SDK's result codes (zoom_sdk_def.h), in native order.</summary>
    public enum SDKError
    {
        SDKERR_SUCCESS = 0,
        SDKERR_NO_IMPL,
        SDKERR_WRONG_USAGE,
        SDKERR_INVALID_PARAMETER,
        SDKERR_MODULE_LOAD_FAILED,
        SDKERR_MEMORY_FAILED,
        SDKERR_SERVICE_FAILED,
        SDKERR_UNINITIALIZE,
        SDKERR_UNAUTHENTICATION
    }

    /// <summary>
    /// The functions that sdk.dll exports (zoom_sdk.h). Without the SDK, InitSDK cannot load the module; the service
    /// factories then hand out no service.
    /// </summary>
    public static unsafe class SdkLibrary
    {
        /// <summary>
        /// In this stub the domain, path and language arguments are ignored and the result is
        /// fixed, whereas the real InitSDK loads and initializes the SDK and answers SDKERR_SUCCESS
        /// when that works.
        /// </summary>
        public static SDKError InitSDK(string domain, string sdkPath, int langId) => SDKError.SDKERR_MODULE_LOAD_FAILED;

        public static SDKError CleanUPSDK() => SDKError.SDKERR_UNINITIALIZE;

        /// <summary>
        /// Here the out pointer is null alongside the error, while the real factory hands out a
        /// live meeting service on success; the other three Create calls below behave the same way.
        /// </summary>
        public static SDKError CreateMeetingService(out IMeetingService* service)
        {
            service = null;
            return SDKError.SDKERR_UNINITIALIZE;
        }

        public static SDKError DestroyMeetingService(IMeetingService* service) => SDKError.SDKERR_UNINITIALIZE;

        public static SDKError CreateSettingService(out ISettingService* service)
        {
            service = null;
            return SDKError.SDKERR_UNINITIALIZE;
        }

        public static SDKError DestroySettingService(ISettingService* service) => SDKError.SDKERR_UNINITIALIZE;

        public static SDKError CreateAuthService(out IAuthService* service)
        {
            service = null;
            return SDKError.SDKERR_UNINITIALIZE;
        }

        public static SDKError DestroyAuthService(IAuthService* service) => SDKError.SDKERR_UNINITIALIZE;

        public static SDKError CreateNetworkConnectionHelper(out INetworkConnectionHelper* helper)
        {
            helper = null;
            return SDKError.SDKERR_UNINITIALIZE;
        }

        public static SDKError DestroyNetworkConnectionHelper(INetworkConnectionHelper* helper) => SDKError.SDKERR_UNINITIALIZE;
    }

    /// <summary>
    /// The SDK's meeting service with the controllers it hands out (meeting_service_interface.h and the
    /// meeting_*_interface.h controllers, flattened here). The stand-in never creates one.
    /// </summary>
    public unsafe struct IMeetingService
    {
        public SDKError SetEvent() => SDKError.SDKERR_UNINITIALIZE;
        public SDKError Start(int userType, ulong meetingNumber, string userName, string token, string customerKey, int hDirectShareAppWnd, bool isVideoOff, bool isAudioOff) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError Join(int userType, ulong meetingNumber, string userName, string password, string webinarToken, string customerKey, bool isVideoOff, bool isAudioOff, string appPrivilegeToken) => SDKError.SDKERR_UNINITIALIZE;
        public int GetMeetingStatus() => 0;
        public string GetMeetingID() => null;
        public SDKError SetControllerEvent(int controller) => SDKError.SDKERR_UNINITIALIZE;
        public FixedIListPtrAdapter<IUserInfo>* GetParticipantsList() => null;
        public IUserInfo* GetUserByUserID(uint userid) => null;
        public SDKError AlwaysShowIconOnTaskBar(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError DisablePopupMeetingWrongPSWDlg(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError DisableShowJoinMeetingWnd(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError DisableWaitingForHostDialog(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableApproveRemoteControlDlg(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableAutoAdjustMicVolumeWhenJoinAudio(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableAutoAdjustSpeakerVolumeWhenJoinAudio(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableAutoEndOtherMeetingWhenStartMeeting(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableClaimHostFeature(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableDeclineRemoteControlResponseDlg(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableEnterAndExitFullScreenButtonOnMeetingUI(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableInputMeetingPasswordDlg(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableInviteButtonOnMeetingUI(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableLeaveMeetingOptionForHost(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableToolTipsShow(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HideChatItemOnMeetingUI(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HideCopyInvitationOnInviteWindow(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HideCopyUrlOnInviteWindow(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HideMeetingInfoOnMeetingUI(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HidePollOnMeetingUI(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HideQAOnMeetingUI(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HideReactionsOnMeetingUI(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HideRecordItemOnMeetingUI(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HideRemoteControlOnMeetingUI(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HideShareButtonOnMeetingUI(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HideSwitchCameraButton(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HideUpgradeFreeMeetingButton(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError SetBottomFloatToolbarWndVisibility(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError SetFloatVideoWndVisibility(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError SetSharingToolbarVisibility(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableShareWhiteBoard(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableCloudWhiteboard(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError MuteAudio(ulong userid, bool allowUnmuteBySelf) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError UnMuteAudio(ulong userid) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnablePlayChimeWhenEnterOrExit(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError MuteVideo() => SDKError.SDKERR_UNINITIALIZE;
        public SDKError UnmuteVideo() => SDKError.SDKERR_UNINITIALIZE;
        public SDKError ShowSharingFrameWindows(bool bShow) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableWaitingRoomOnEntry(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError StartAppShare(int hwndSharedApp) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError StartMonitorShare(string monitorID) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError StopShare() => SDKError.SDKERR_UNINITIALIZE;
        public SDKError PauseCurrentSharing() => SDKError.SDKERR_UNINITIALIZE;
        public SDKError ResumeCurrentSharing() => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableShareComputerSound(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableOptimizeForFullScreenVideoClip(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public bool IsSupportEnableShareComputerSound(bool bCurEnableOrNot) => false;
        public bool IsSupportEnableOptimizeForFullScreenVideoClip(bool bCurEnableOrNot) => false;
        public SDKError SetMultiShareSettingOptions(int shareOption) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError ChangeUserName(ulong userid, string userName, bool bSaveUserName) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError Leave(int leaveCmd) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError RedirectClickShareBTNEvent(bool bRedirect) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError StartStaticImageShare(string imagePath) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError ShowParticipantsListWnd(bool bShow) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError LockMeeting() => SDKError.SDKERR_UNINITIALIZE;
        public SDKError UnlockMeeting() => SDKError.SDKERR_UNINITIALIZE;
        public SDKError LowerAllHands(bool forWebinarAttendees) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError ShowBottomFloatToolbarWnd(bool bShow) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError ShowSharingToolbar(bool bShow) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError ChangeFloatoActiveSpkVideoSize(uint sizeType) => SDKError.SDKERR_UNINITIALIZE;
    }

    /// <summary>The SDK's setting service (setting_service_interface.h). The stand-in never creates one.</summary>
    public struct ISettingService
    {
        public SDKError ShowSettingDlg(int top, int left, bool show) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError HideAutoCopyInviteLinkCheckBox(bool bHide) => SDKError.SDKERR_UNINITIALIZE;
        public SDKError EnableAutoCopyInviteLink(bool bEnable) => SDKError.SDKERR_UNINITIALIZE;
        public bool IsAutoCopyInviteLinkEnabled() => false;
        public bool IsAutoTurnOffVideoWhenJoinMeetingEnabled() => false;
        public SDKError SetScreenCaptureMode(int captureMode) => SDKError.SDKERR_UNINITIALIZE;
    }

    /// <summary>The SDK's authentication service (auth_service_interface.h). The stand-in never creates one.</summary>
    public struct IAuthService
    {
        public SDKError SetEvent() => SDKError.SDKERR_UNINITIALIZE;
        public SDKError SDKAuth(string jwtToken) => SDKError.SDKERR_UNINITIALIZE;
    }

    /// <summary>The SDK's proxy/network helper (network_connection_handler_interface.h). The stand-in never creates one.</summary>
    public struct INetworkConnectionHelper
    {
        public SDKError RegisterNetworkConnectionHandler() => SDKError.SDKERR_UNINITIALIZE;
    }

    /// <summary>The SDK's annotation controller (native interface; opaque here).</summary>
    public struct IAnnotationController
    {
    }

    /// <summary>One participant's information object in the SDK (meeting_participants_ctrl_interface.h).</summary>
    public struct IUserInfo
    {
        /// <summary>
        /// Every getter here returns a fixed default (0, null or false) whatever the participant,
        /// while the real object reports that participant's ID, name and states.
        /// </summary>
        public uint GetUserID() => 0;
        public string GetUserNameW() => null;
        public bool IsHost() => false;
        public bool IsVideoOn() => false;
        public bool IsAudioMuted() => false;
        public int GetAudioJoinType() => 0;
        public bool IsMySelf() => false;
        public bool IsInWaitingRoom() => false;
        public bool IsRaiseHand() => false;
        public int GetUserRole() => 0;
        public bool IsPurePhoneUser() => false;
        public bool IsClosedCaptionSender() => false;
    }

    /// <summary>The SDK's fixed list of native interface pointers (native template).</summary>
    public unsafe struct FixedIListPtrAdapter<T> where T : unmanaged
    {
        /// <summary>
        /// The list is always empty in this stub and GetItem gives null for any index, while the
        /// real adapter counts and returns the list's actual entries.
        /// </summary>
        public int GetCount() => 0;
        public T* GetItem(int index) => null;
    }
    /// <summary>Remote-control states that the SDK reports (meeting_remote_ctrl_interface.h).</summary>
    public enum RemoteControlStatus
    {
        Remote_Control_None,
        Remote_Control_I_Can_Request_Control_Who,
        Remote_Control_I_Can_Control_Who_Begin,
        Remote_Control_I_Can_Control_Who_End,
        Remote_Control_I_Be_Controlled_By_Who_Begin,
        Remote_Control_I_Be_Controlled_By_Who_End,
        Remote_Control_I_Can_Not_Control_Who,
        Remote_Control_I_Be_Controlled_Request_Timeout,
        Remote_Control_I_Request_Control_Denied,
        Remote_Control_I_Request_Control_Approved
    }

    /// <summary>Kinds of shared content that the SDK reports (meeting_sharing_interface.h).</summary>
    public enum ShareType
    {
        SHARE_TYPE_UNKNOWN,
        SHARE_TYPE_AS,
        SHARE_TYPE_DS,
        SHARE_TYPE_WB,
        SHARE_TYPE_AIRHOST,
        SHARE_TYPE_CAMERA,
        SHARE_TYPE_DATA,
        SHARE_TYPE_VIDEO_FILE
    }
}
