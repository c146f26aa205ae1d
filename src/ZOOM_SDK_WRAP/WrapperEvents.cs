using System;
using System.Runtime.InteropServices;

namespace ZOOM_SDK_WRAP
{
	// The wrapper's callback interfaces: the native SDK's event sinks as the managed side sees them. Each
	// *Event4Reflection class of this folder implements one and raises its callbacks through its eventHandler.

	public interface IMeetingAnnotationSupportEvent
	{
		void onSupportAnnotationStatus(uint userID, [MarshalAs(UnmanagedType.U1)] bool bAnnotationSupported);
	}

	public interface IMeetingAudioCtrlEvent
	{
		void onUserAudioStatusChange(string strAudioStatusList);

		void onUserActiveAudioChange(string strUserList);
	}

	public interface IMeetingChatCtrlEvent
	{
		void onChatMsg(string strMsg);
	}

	public interface IMeetingConfigurationEvent
	{
		void onInputMeetingPasswordAndScreenNameNotification(RequiredInfoType type);
	}

	public interface IMeetingParticipantsCtrlEvent
	{
		void onUserJoin(string strUserList);

		void onUserLeft(string strUserList);

		void onHostChangeNotification(UInt64 userID);

		void onLowOrRaiseHandStatusChanged([MarshalAs(UnmanagedType.U1)] bool bLow, UInt64 userID);

		unsafe void onUserNameChanged(uint userId, char* userName);
	}

	public interface IMeetingRecordingCtrlEvent
	{
		void onRecordingStatusChange(RecordingStatus status);

		void onRecordPrivilegeChanged([MarshalAs(UnmanagedType.U1)] bool bCanRec);
	}

	public interface IMeetingRemoteCtrlEvent
	{
		void onRemoteControlStatus(ZOOMSDK.RemoteControlStatus status, UInt64 userId);
	}

	public interface IMeetingShareCtrlEvent
	{
		void onLockShareStatusChanged([MarshalAs(UnmanagedType.U1)] bool status);
	}

	public interface IMeetingUIControllerEvent
	{
		void onInviteBtnClicked();

		void onStartShareBtnClicked();

		void onEndMeetingBtnClicked();

		void onParticipantListBtnClicked();
	}

	public interface IMeetingVideoCtrlEvent
	{
		void onUserVideoStatusChange(UInt64 userID, VideoStatus status);

		void onSpotlightVideoChangeNotification([MarshalAs(UnmanagedType.U1)] bool bSpotlight, UInt64 userID);

		void onSpotlightedUserListChangeNotification(string lstSpotlightedUserID);
	}

	/// <summary>What AnnotationStatusChangedEvent4Reflection raises: whether the user's share can be annotated.</summary>
	public class AnnotationStatusChangedEventArgs : EventArgs
	{
		public uint userID;
		public bool bSupportAnnotation;
	}

	// The SDK's enumerations as the wrapper hands them to managed code (same names and values as the native ones).

	/// <summary>What the meeting asks the joining user to enter.</summary>
	public enum RequiredInfoType
	{
		REQUIRED_INFO_TYPE_NONE,
		REQUIRED_INFO_TYPE_Password,
		REQUIRED_INFO_TYPE_Password4WrongPassword,
		REQUIRED_INFO_TYPE_PasswordAndScreenName,
		REQUIRED_INFO_TYPE_ScreenName,
		REQUIRED_INFO_TYPE_MeetingIDAndScreenName
	}

	public enum RecordingStatus
	{
		Recording_Start,
		Recording_Stop,
		Recording_DiskFull,
		Recording_Pause,
		Recording_Connecting,
		Recording_Fail
	}

	public enum VideoStatus
	{
		Video_ON,
		Video_OFF,
		Video_Mute_ByHost
	}

	/// <summary>How the user who starts a meeting without signing in to the SDK is identified.</summary>
	public enum ZoomUserType
	{
		ZoomUserType_APIUSER,
		ZoomUserType_EMAIL_LOGIN,
		ZoomUserType_FACEBOOK,
		ZoomUserType_GoogleOAuth,
		ZoomUserType_SSO,
		ZoomUserType_Unknown
	}

	/// <summary>A user signed in to the SDK, or one who starts with a ZAK token without signing in.</summary>
	public enum SDKUserType
	{
		SDK_UT_NORMALUSER = 100,
		SDK_UT_WITHOUT_LOGIN
	}
}
