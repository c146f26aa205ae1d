/*
 * Declares a disposable contract for driving a Zoom SDK session: initialization and credentials,
 * starting, joining and stopping meetings, screen sharing, chat, muting, moderation and
 * participant queries. Most operations report through SdkResponse. Nine events push authorization,
 * meeting status, user, audio, video, chat, sharing, raise-hand and share-button notifications to
 * subscribers, mostly through delegate types declared after the interface.
 */
#nullable enable

using System;
using System.Collections.Generic;
using DataModelsShared.RemoteMeeting;
using Tortenex.CrmDesktop.Common.Features;
using ZOOM_SDK_WRAP;
using SDKError = ZOOM_SDK_WRAP.SDKError;
using MeetingStatus = ZOOM_SDK_WRAP.MeetingStatus;
using MelneDor.Common.Applications.MeetingSettings;

namespace MelneDor.Common.Wrappers.ZoomSdk;

public interface IZoomSdkWrapper : IDisposable
{
    event AuthorizationCompletion? OnAuthorizationComplete;
    event MeetingStatusChanged? OnMeetingStatusChanged;
    event UserJoinEvent? OnUserNotifyEvent;
    event AudioStatusNotifyEvent? OnAudioStatusNotifyEvent;
    event VideoStatusNotifyEvent? OnVideoStatusNotifyEvent;
    event ChatMessageNotifyEvent? OnChatMessageNotifyEvent;
    event SharingStatusNotifyEvent? OnSharingStatusNotifyEvent;
    event RaiseHandStatusChangedNotifyEvent? OnRaiseHandStatusChangedNotifyEvent;
    event ShareButtonPressedEvent? OnShareButtonPressedEvent;

    /// <summary>
    /// Init takes the domain plus app key, secret and JWT; UpdateCreds accepts only the latter
    /// three.
    /// </summary>
    SdkResponse Init(string domain, string appKey, string appSecret, string appJwt);
    void            UpdateCreds(string appKey, string appSecret, string appJwt);
    SdkResponse Shutdown();
    /// <summary>
    /// Starting needs a ZAK token and webinar options, whereas JoinMeeting takes microphone and
    /// video flags, a webinar token, a password and an on-behalf-of token instead; both take the
    /// same meeting-type and settings providers.
    /// </summary>
    SdkResponse StartMeeting(string userId, ulong meetingNumber, string userToken, string userName, string windowNameToShare, string participantId, string ZoomZakToken, WebinarOptions webinarOptions, IGetTortenexMeetingType getMeetingType, IRemoteMeetingSettings remoteMeetingSettings);
    SdkResponse StopMeeting();
    /// <summary>
    /// The lookup result comes back wrapped in SdkResponse, while the share calls below expect the
    /// handle as nint.
    /// </summary>
    SdkResponse GetWindowHandle(string WindowName);
    SdkResponse ShareApplication(nint windowId);
    SdkResponse ShareWindow(nint hwndToShare, bool showSharingFrameWindows = true);
    SdkResponse ShareStaticImage(string staticImageFilePath);
    SdkResponse ShareMonitor();
    SdkResponse StopSharing();
    SdkResponse Settings(int top, int left);
    string AllowAttendeeShareOption { get; set; }
    SdkResponse JoinMeeting(string userName, ulong meetingNumber, bool microphoneOn, bool videoOn, string participantId, string webinarToken, string password, string onBehalfOfToken, IGetTortenexMeetingType getMeetingType, IRemoteMeetingSettings remoteMeetingSettings);
    SdkResponse Chat(ulong receiver, string content);
    SdkResponse PauseCurrentSharing();
    SdkResponse ResumeCurrentSharing();
    /// <summary>
    /// Unlike the bool-returning mute calls of IHonorZoomMeetingSettings, these return SdkResponse
    /// and take no allowUnmuteBySelf flag; the ids have the same ulong type that GetZoomUserId
    /// returns.
    /// </summary>
    SdkResponse MuteAudio(ulong userId);
    SdkResponse UnMuteAudio(ulong userId);
    SdkResponse MuteVideo(ulong userId);
    SdkResponse UnMuteVideo(ulong userId);
    SdkResponse ShowZoomParticipantsListWindow(bool show);
    SdkResponse LockMeeting();
    SdkResponse UnLockMeeting();
    SdkResponse LowerAllHands(bool lowerHandsFOrWebinareAttendees);
    string GetMeetingId();
    ulong GetZoomUserId();
    int GetParticipantsCount();
    /// <summary>
    /// The list is nullable, so callers must handle a null result as well as an empty one.
    /// </summary>
    IList<UserStatus>? GetParticipantsInfo();
    /// <summary>
    /// These two return the raw SDKError from ZOOM_SDK_WRAP instead of SdkResponse.
    /// </summary>
    SDKError EnableShareComputerSound(bool enabled);
    SDKError EnableOptimizeVideo(bool enabled);
    bool IsSupportEnableOptimizeForFullScreenVideoClip();
    bool IsSupportEnableShareComputerSound();
}

#region DELEGATE METHODS
//--------------------------------------------- DELEGATE METHODS ----------------------------------------------------------------------------

public delegate void AudioStatusNotifyEvent(string status, string userid, string audioType);
/// <summary>
/// Audio and video status delegates pass user ids as strings, while the sharing and raise-hand
/// events carry them as ulong.
/// </summary>
public delegate void VideoStatusNotifyEvent(string status, string userid);
public delegate void SharingStatusNotifyEvent(ulong userId, string status);
public delegate void RaiseHandStatusChangedNotifyEvent(ulong userId,  string status);
public delegate void AuthorizationCompletion(SdkResponse result);
public delegate void MeetingStatusChanged(MeetingStatus status, string result, string error, string failCodeText);
public delegate void ChatMessageNotifyEvent(string message, string receiverId, string receiverName, string senderId, string senderName, string time_t);
public delegate void ShareButtonPressedEvent();
public delegate void LockSharingStatusNotifyEvent(bool status);

//--------------------------------------------- DELEGATE METHODS ----------------------------------------------------------------------------
#endregion DELEGATE METHODS
