/*
 * Drives a Zoom SDK session that either starts a meeting as host or joins one as attendee, and
 * turns SDK callbacks into Prism events and remote-meeting API calls. Initialize or
 * InitializeForJoin attaches the SDK handlers and runs Init on the UI thread, or only UpdateCreds
 * once the SDK is initialized. The SDK's authorization callback then starts or joins, depending on
 * which stored model is set. Status and sharing callbacks are republished as MeetingStatusEvent,
 * screen-sharing events and API notifications, and MeetingStartFailText keeps the latest failure
 * text. Dispose stops a meeting in progress, detaches all handlers and disposes the wrapper.
 */
using CommonServiceLocator;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Services.External;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Infrastructure.Threading;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.MeetingSettings;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Parameters;
using MelneDor.Common.Wrappers;
using MelneDor.Common.Wrappers.ZoomSdk;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Models.Events;
using MelneDor.HostApp.Utils;


namespace MelneDor.HostApp.Applications.Services;

public class ZoomRemoteMeetingService : IZoomRemoteMeetingService
{
    /// <summary>
    /// Web domain passed to Init. UpdateCreds does not take it, so it is used only on the first
    /// successful initialization.
    /// </summary>
    const string domain = "https://zoom.us";

    /// <summary>
    /// Host-side meeting data. When it is non-null, a successful authorization starts a meeting
    /// instead of joining one, so the join path must clear it.
    /// </summary>
    private RemoteMeetingModel _remoteMeetingModel;
    /// <summary>
    /// Last status reported by the SDK. Dispose reads it to decide whether a meeting must be
    /// stopped and the SDK shut down.
    /// </summary>
    private ZOOM_SDK_WRAP.MeetingStatus _meetingStatus;
    /// <summary>
    /// Attendee-side join data. It is used only when _remoteMeetingModel is null at authorization
    /// time.
    /// </summary>
    private JoinDetailsModel _joinDetailsModel;
    /// <summary>
    /// Failure text for the UI. Each status callback overwrites it with the SDK's fail-code text,
    /// so it reflects the most recent event, not only start failures.
    /// </summary>
    public string MeetingStartFailText { get; private set; }

    private readonly ILogWrapper _logger;
    private readonly IZoomSdkWrapper _zoomSdkWrapper;
    private readonly IEventAggregator _eventAggregator;
    private readonly IPrepareWebinarOptions _prepareWebinarOptions;
    private readonly IRemoteMeetingSettings _remoteMeetingSettings;
    private readonly IGetTortenexMeetingType _getMeetingType;
    private readonly IFeatureFlags _featureFlags;
    private readonly ILocalizationService _localizationService;
    private readonly SeltaVo.Service.IHpcrService _hpcrService;
    private readonly ICrmDesktopRemoteSignatureService _crmDesktopApp;    
    private IMessageService MessageService { get; set; }
    private INetworkWrapper NetworkWrapper { get; set; }
    /// <summary>
    /// Set only after Init succeeds. A failed Init leaves it false, so the next call runs Init
    /// again instead of UpdateCreds.
    /// </summary>
    private bool _zoomInitialized;
    public ZoomRemoteMeetingService(ILogWrapper logger, IZoomSdkWrapper zoomSdkWrapper
        , IEventAggregator eventAggregator
        , IPrepareWebinarOptions prepareWebinarOptions
        , IGetTortenexMeetingType getMeetingType
        , IRemoteMeetingSettings remoteMeetingSettings
        , IFeatureFlags featureFlags
        , ILocalizationService localizationService
        , SeltaVo.Service.IHpcrService hpcrService
        , ICrmDesktopRemoteSignatureService crmDesktopApp)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _zoomSdkWrapper = zoomSdkWrapper ?? throw new ArgumentNullException(nameof(zoomSdkWrapper));
        _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        _prepareWebinarOptions = prepareWebinarOptions ?? throw new ArgumentNullException(nameof(prepareWebinarOptions));
        _getMeetingType = getMeetingType ?? throw new ArgumentNullException(nameof(getMeetingType));
        _remoteMeetingSettings = remoteMeetingSettings ?? throw new ArgumentNullException(nameof(remoteMeetingSettings));
        _featureFlags = featureFlags ?? throw new ArgumentNullException(nameof(featureFlags));
        _localizationService = localizationService;
        _hpcrService = hpcrService;
        _crmDesktopApp = crmDesktopApp.ThrowIfNull();
        // Subscribed at construction, so pause and resume requests work before any meeting is
        // initialized. DisposeZoomSdkWrapper removes this subscription.
        _eventAggregator.GetEvent<ZoomSharingPauseResumeEvent>()?.Subscribe(PauseResumeZoomSharing);
    }

    public async Task Initialize(RemoteMeetingModel remoteMeetingModel)
    {
        try
        {
            // Handlers are attached only on this path. The initialized path reuses the existing
            // subscriptions, which keeps each handler from being attached twice.
            if (!_zoomInitialized)
            {
                _zoomSdkWrapper.OnAuthorizationComplete += OnAuthorizationComplete;
                _zoomSdkWrapper.OnMeetingStatusChanged += OnMeetingStatusChanged;
                _zoomSdkWrapper.OnShareButtonPressedEvent += OnShareButtonPressed;
                _zoomSdkWrapper.OnSharingStatusNotifyEvent += zoomSdkWrapper_OnSharingStatusNotifyEvent;
                _zoomSdkWrapper.OnUserNotifyEvent += _zoomSdkWrapper_OnUserNotifyEvent;

                // Stored before Init so OnAuthorizationComplete can find it. The join model is not
                // cleared here, but the host model is checked first, so the start path still wins.
                _remoteMeetingModel = remoteMeetingModel;

                // Init runs on the UI thread, and the await makes the caller wait until the
                // dispatched work has finished.
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                {
                    var sdkResponse = _zoomSdkWrapper.Init(domain, remoteMeetingModel.Data.ZoomSdkKey,
                        remoteMeetingModel.Data.ZoomSdkSecret, remoteMeetingModel.Data.ZoomSdkJwt);

                    if (sdkResponse.IsSuccess)
                    {
                        PublishMeetingStatus(RemoteMeetingStatus.Connecting);
                        _zoomInitialized = true;
                    }
                    else
                    {
                        // On failure the log upload goes through the service locator. Only the SDK
                        // message and system info are sent; the remaining arguments are null.
                        ServiceLocator.Current.GetInstance<IEngageLogUploadService>()
                            .UploadLog(Common.Applications.Metadata.EngageLogMessageType.ZoomInitFailed,
                                Common.Applications.Metadata.RunTimeInfo.GetSystemInfoString(),
                                sdkResponse.Message, null, null, null, null);
                        MeetingStartFailText =
                            _localizationService.GetLocalizedText(
                                LocalizedMessageType.MeetingErrorConnectingToZoomPortal) + " - " + sdkResponse.Message;
                        PublishMeetingStatus(RemoteMeetingStatus.Failed);

                        // Detaching on failure keeps the subscriptions balanced, because
                        // _zoomInitialized is still false and the next call attaches the handlers
                        // again.
                        _zoomSdkWrapper.OnAuthorizationComplete -= OnAuthorizationComplete;
                        _zoomSdkWrapper.OnMeetingStatusChanged -= OnMeetingStatusChanged;
                        _zoomSdkWrapper.OnShareButtonPressedEvent -= OnShareButtonPressed;
                        _zoomSdkWrapper.OnSharingStatusNotifyEvent -= zoomSdkWrapper_OnSharingStatusNotifyEvent;
                        _zoomSdkWrapper.OnUserNotifyEvent -= _zoomSdkWrapper_OnUserNotifyEvent;

                        var status = DataModelsShared.RemoteMeeting.MeetingStatus.MEETING_STATUS_FAILED;
                        SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI apiCall = ServiceLocator.Current.GetInstance<SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI>();
                        // The remote-meeting API gets the failed status, with the SDK message as
                        // the result, the localized text as the error, and an empty fail code.
                        apiCall.OnMeetingStatusChangedEvent(status, sdkResponse.Message, MeetingStartFailText, string.Empty);
                    }
                });
            }
            else
            {
                _remoteMeetingModel = remoteMeetingModel;
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                {
                    // Already initialized: only the credentials are swapped, and Connecting is
                    // published. Authorization then proceeds with the newly stored model.
                    _zoomSdkWrapper.UpdateCreds(remoteMeetingModel.Data.ZoomSdkKey, remoteMeetingModel.Data.ZoomSdkSecret,
                        remoteMeetingModel.Data.ZoomSdkJwt);
                    
                    PublishMeetingStatus(RemoteMeetingStatus.Connecting);
                });
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    public async Task InitializeForJoin(JoinDetailsModel joinDetailModel)
    {
        try
        {
            if (!_zoomInitialized)
            {
                _zoomSdkWrapper.OnAuthorizationComplete += OnAuthorizationComplete;
                _zoomSdkWrapper.OnMeetingStatusChanged += OnMeetingStatusChanged;
                _zoomSdkWrapper.OnShareButtonPressedEvent += OnShareButtonPressed;
                _zoomSdkWrapper.OnSharingStatusNotifyEvent += zoomSdkWrapper_OnSharingStatusNotifyEvent;
                _zoomSdkWrapper.OnUserNotifyEvent += _zoomSdkWrapper_OnUserNotifyEvent;

                // The host model is cleared so that OnAuthorizationComplete takes the join branch
                // for this session.
                _joinDetailsModel = joinDetailModel;
                _remoteMeetingModel = null;

                await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                {
                    var sdkResponse = _zoomSdkWrapper.Init(domain, joinDetailModel.Data.ZoomSdkKey,
                        joinDetailModel.Data.ZoomSdkSecret, joinDetailModel.Data.ZoomJwt);

                    if (sdkResponse.IsSuccess)
                    {
                        PublishMeetingStatus(RemoteMeetingStatus.Connecting);
                        _zoomInitialized = true;
                    }
                    else
                    {
                        ServiceLocator.Current.GetInstance<IEngageLogUploadService>()
                            .UploadLog(Common.Applications.Metadata.EngageLogMessageType.ZoomInitFailed,
                                Common.Applications.Metadata.RunTimeInfo.GetSystemInfoString(),
                                sdkResponse.Message, null, null, null, null);
                        // Unlike the host path, this failure sets no MeetingStartFailText and
                        // makes no remote-meeting API call; only the Failed status is published.
                        PublishMeetingStatus(RemoteMeetingStatus.Failed);

                        _zoomSdkWrapper.OnAuthorizationComplete -= OnAuthorizationComplete;
                        _zoomSdkWrapper.OnMeetingStatusChanged -= OnMeetingStatusChanged;
                        _zoomSdkWrapper.OnShareButtonPressedEvent -= OnShareButtonPressed;
                        _zoomSdkWrapper.OnSharingStatusNotifyEvent -= zoomSdkWrapper_OnSharingStatusNotifyEvent;
                        _zoomSdkWrapper.OnUserNotifyEvent -= _zoomSdkWrapper_OnUserNotifyEvent;
                    }
                });
            }
            else
            {
                _joinDetailsModel = joinDetailModel;
                _remoteMeetingModel = null;
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                {
                    // This uses the join model's ZoomJwt field, where the host path uses
                    // ZoomSdkJwt.
                    _zoomSdkWrapper.UpdateCreds(joinDetailModel.Data.ZoomSdkKey, joinDetailModel.Data.ZoomSdkSecret,
                        joinDetailModel.Data.ZoomJwt);
                    PublishMeetingStatus(RemoteMeetingStatus.Connecting);
                });
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    public void EndMeeting()
    {
        // The stop request is queued on the UI thread and the host model is cleared there. The
        // join model stays set until the SDK reports the ENDED status.
        DispatcherHelper.CheckBeginInvokeOnUi(() =>
        {
            _zoomSdkWrapper.StopMeeting();
            _remoteMeetingModel = null;
        });
    }

    public void ShareApplication(nint windowId, bool isShareComputerSoundEnabled, bool isOptimizeVideoEnabled)
    {
        try
        {
            // Queued at low priority. The share settings are applied before ShareWindow, so the
            // share starts with them in effect.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                setZoomSettings(isShareComputerSoundEnabled, isOptimizeVideoEnabled);
                _zoomSdkWrapper.ShareWindow(windowId, true);
            }, Microsoft.UI.Dispatching.DispatcherQueuePriority.Low);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Both options are always attempted, so one failing does not skip the other. Failures are only
    /// logged, and sharing still goes ahead.
    /// </summary>
    void setZoomSettings(bool isShareComputerSoundEnabled, bool isOptimizeVideoEnabled)
    {
        try
        {
            ZOOM_SDK_WRAP.SDKError resultComputerSound = _zoomSdkWrapper.EnableShareComputerSound(isShareComputerSoundEnabled);
            ZOOM_SDK_WRAP.SDKError resultOptimizeVideo = _zoomSdkWrapper.EnableOptimizeVideo(isOptimizeVideoEnabled);

            if (resultComputerSound != ZOOM_SDK_WRAP.SDKError.SDKERR_SUCCESS)
            {
                _logger.Error($"Error setting EnableShareComputerSound. {resultComputerSound}", false);
            }

            if (resultOptimizeVideo != ZOOM_SDK_WRAP.SDKError.SDKERR_SUCCESS)
            {
                _logger.Error($"Error setting EnableOptimizeForFullScreenVideoClip. {resultOptimizeVideo}", false);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }
    

    private void PublishMeetingStatus(RemoteMeetingStatus remoteMeetingStatus)
    {
        _eventAggregator.GetEvent<MeetingStatusEvent>().Publish(remoteMeetingStatus);
    }

    /// <summary>
    /// Authorization result from the SDK. On success, the model stored by the last Initialize or
    /// InitializeForJoin call decides between starting and joining; if both models are null,
    /// nothing happens.
    /// </summary>
    private async void OnAuthorizationComplete(SdkResponse result)
    {
        if (!result.IsSuccess)
        {
            // The failure text combines the localized authentication error with the SDK message,
            // for example "<localized text> - <sdk message>".
            MeetingStartFailText = _localizationService.GetLocalizedText(LocalizedMessageType.MeetingErrorAuthenticatingWithZoomPortal) + " - " + result.Message;
            PublishMeetingStatus(RemoteMeetingStatus.Failed);

            var status = DataModelsShared.RemoteMeeting.MeetingStatus.MEETING_STATUS_FAILED;
            SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI apiCall = ServiceLocator.Current.GetInstance<SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI>();
            apiCall.OnMeetingStatusChangedEvent(status, result.Message, MeetingStartFailText, string.Empty);
        }
        else
        {
            if (_remoteMeetingModel != null)
            {
                await StartMeeting();
            }
            else if (_joinDetailsModel != null)
            {
                await JoinMeeting();
            }
        }
    }
    
    /// <summary>
    /// Starts the meeting as host. The participant id comes from a feature flag: ParticipantId
    /// under the version-2 APIs, otherwise the older user id field.
    /// </summary>
    private async Task StartMeeting()
    {
        string participantId = string.Empty;
        if (_featureFlags.IsVersion2RestApis)
        {
            participantId = _remoteMeetingModel.Data.ParticipantId;
        }
        else
        {
            participantId = _remoteMeetingModel.Data.SalesforceUserId;
        }
        // Reset to "false" on every start. It becomes "true" if any permission's name equals the
        // attendee-share permission name. For example, permissions [A,
        // ONLINE_ALLOW_ATTENDEES_SHARE] give "true", and a null or empty list leaves "false".
        _zoomSdkWrapper.AllowAttendeeShareOption = "false";
        if (_remoteMeetingModel.Data.Permissions != null)
        {
            foreach (RemoteMeetingModel.MeetingData.Permission permission in _remoteMeetingModel.Data.Permissions)
            {
                _logger.Info("Permission received: " + permission.Name);
                if (permission.Name == PermissionType.ONLINE_ALLOW_ATTENDEES_SHARE.ToString())
                {
                    _logger.Info("Allow Attendee Share Option set to true");
                    _zoomSdkWrapper.AllowAttendeeShareOption = "true";
                }
            }
        }
        // Preset so the variable is definitely assigned. The dispatched lambda overwrites it, and
        // it is read only after the await completes.
        SdkResponse sdkResponse = new SdkResponse();
        await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
        {
            
            // Convert.ToUInt64 turns a null meeting id into 0 and throws for a value outside the
            // ulong range.
            sdkResponse = _zoomSdkWrapper.StartMeeting(_remoteMeetingModel.Data.ZoomHostId,
                Convert.ToUInt64(_remoteMeetingModel.Data.ZoomMeetingId),
                _remoteMeetingModel.Data.ZoomToken, _remoteMeetingModel.Data.HostFullName, string.Empty,
                participantId,
                _remoteMeetingModel.Data.ZoomZakToken, _prepareWebinarOptions.Options, _getMeetingType,
                _remoteMeetingSettings);
        });
        
        if (sdkResponse.IsSuccess == false)
        {
            NetworkWrapper = new Common.Wrappers.NetworkWrapper();
            // Two cases are shown as a lost connection: no network, or an SDK message equal to the
            // name of SDKERR_WRONG_USAGE. In the second case the text appears even when the
            // network is up. Any other failure gets the localized join error plus the SDK message.
            if (NetworkWrapper.IsNetworkAvailable() == false || sdkResponse.Message == ZOOM_SDK_WRAP.SDKError.SDKERR_WRONG_USAGE.ToString())
            {
                // The message service is resolved only when needed. Each GetMessageText call
                // passes a default English text, which is its fallback.
                MessageService = ServiceLocator.Current.GetInstance<IMessageService>();

                MeetingStartFailText = MessageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_CONNECTION_LOST, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Connection Lost")
                    + " - " + MessageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_CONNECT_TRY_AGAIN, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Your internet connection was lost. Connect and try again.");
            }
            else
            {
                MeetingStartFailText = _localizationService.GetLocalizedText(LocalizedMessageType.MeetingErrorJoiningMeeting) + " - " + sdkResponse.Message;
            }

            PublishMeetingStatus(RemoteMeetingStatus.Failed);

            var status = DataModelsShared.RemoteMeeting.MeetingStatus.MEETING_STATUS_FAILED;
            SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI apiCall = ServiceLocator.Current.GetInstance<SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI>();
            apiCall.OnMeetingStatusChangedEvent(status, sdkResponse.Message, MeetingStartFailText, string.Empty);
        }
    }

    /// <summary>
    /// Joins as an attendee. The participant id is chosen by the same feature flag as in
    /// StartMeeting, using participantId or AttendeeId.
    /// </summary>
    private async Task JoinMeeting()
    {
        string participantId = string.Empty;
        if (_featureFlags.IsVersion2RestApis)
        {
            participantId = _joinDetailsModel.Data.participantId;
        }
        else
        {
            participantId = _joinDetailsModel.Data.AttendeeId;
        }
        SdkResponse sdkResponse = new SdkResponse();
        // Microphone and video are always requested on when joining.
        bool microphoneOn = true;
        bool videoOn = true;
        await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
        {
            sdkResponse = _zoomSdkWrapper.JoinMeeting(
            _joinDetailsModel.UserName, 
            Convert.ToUInt64(_joinDetailsModel.Data.ZoomMeetingId),
            microphoneOn, videoOn, participantId,
            _joinDetailsModel.Data.WebinarToken, _joinDetailsModel.Password, _joinDetailsModel.Data.ObfToken ?? string.Empty,
            _getMeetingType, 
            _remoteMeetingSettings);
        });

        if (sdkResponse.IsSuccess == false)
        {
            // Every join failure is described as a wrong meeting id or password, followed by the
            // SDK message.
            MeetingStartFailText = _localizationService.GetLocalizedText(LocalizedMessageType.MeetingErrorWrongMeetingIdPassword) + " - " + sdkResponse.Message;
            PublishMeetingStatus(RemoteMeetingStatus.Failed);
        }
    }
    
    /// <summary>
    /// Records the status and fail text first, then maps the five handled statuses to
    /// MeetingStatusEvent values. Every status, handled or not, is forwarded to the remote-meeting
    /// API.
    /// </summary>
    private async void OnMeetingStatusChanged(ZOOM_SDK_WRAP.MeetingStatus status, string result, string error, string failCodeText)
    {
        _meetingStatus = status;
        MeetingStartFailText = failCodeText;
        try
        {
            if (status == ZOOM_SDK_WRAP.MeetingStatus.MEETING_STATUS_INMEETING)
            {
                PublishMeetingStatus(RemoteMeetingStatus.Connected);
            }

            if (status == ZOOM_SDK_WRAP.MeetingStatus.MEETING_STATUS_ENDED)
            {
                // Both stored models are cleared when the meeting ends, so a later authorization
                // neither starts nor joins until Initialize is called again.
                _remoteMeetingModel = null;
                _joinDetailsModel = null;
                PublishMeetingStatus(RemoteMeetingStatus.Ended);
            }

            if (status == ZOOM_SDK_WRAP.MeetingStatus.MEETING_STATUS_FAILED)
            {
                PublishMeetingStatus(RemoteMeetingStatus.Failed);
            }

            if (status == ZOOM_SDK_WRAP.MeetingStatus.MEETING_STATUS_WAITINGFORHOST)
            {
                PublishMeetingStatus(RemoteMeetingStatus.WaitingForHost);
            }

            if (status == ZOOM_SDK_WRAP.MeetingStatus.MEETING_STATUS_IN_WAITING_ROOM)
            {
                PublishMeetingStatus(RemoteMeetingStatus.InWaitingRoom);
            }

            SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI apiCall = ServiceLocator.Current.GetInstance<SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI>();
            // The enum cast goes by underlying number, so the SDK status and the shared status
            // enum must keep matching values.
            apiCall.OnMeetingStatusChangedEvent((DataModelsShared.RemoteMeeting.MeetingStatus)status, result, error, failCodeText);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Forwards user join and leave notifications to the remote-meeting API unchanged.
    /// </summary>
    private async void _zoomSdkWrapper_OnUserNotifyEvent(bool bjoin, string username, string userid, string ishost, string audioType)
    {
        SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI apiCall = ServiceLocator.Current.GetInstance<SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI>();
        apiCall.OnUserNotify(bjoin, username, userid, ishost, audioType);
    }

    /// <summary>
    /// Only the self-send begin and end statuses start or stop local sharing handling. Every status
    /// that parses is also republished through OnSharingStatusChanged, which parses the string
    /// again, so a bad string is logged twice.
    /// </summary>
    private void zoomSdkWrapper_OnSharingStatusNotifyEvent(ulong userId, string status)
    {
        var sharingStatus = ToEnum(status);
        if (sharingStatus != null)
        {
            switch (sharingStatus)
            {
                case ZOOM_SDK_WRAP.SharingStatus.Sharing_Self_Send_Begin:
                    OnStartShare();
                    break;
                case ZOOM_SDK_WRAP.SharingStatus.Sharing_Self_Send_End:
                    OnStopShare();
                    break;
            }
        }
        OnSharingStatusChanged(status);
    }

    private void OnShareButtonPressed()
    {
        _eventAggregator.GetEvent<StartScreenSharingEvent>().Publish(null);
    }
    
    private void OnStopShare()
    {
        // Publishes a stop request with an empty PresentationId.
        _eventAggregator.GetEvent<StopScreenSharingEvent>().Publish(new StopScreenSharing { PresentationId = string.Empty});
    }

    private void OnStartShare()
    {
        _eventAggregator.GetEvent<RemoteSharingStatusEvent>().Publish(RemoteSharingStatus.SharingBegin);
    }
    private void OnSharingStatusChanged(string status)
    {
        var sharingStatus = ToEnum(status);
        if (sharingStatus != null)
        {
            _eventAggregator.GetEvent<ZoomSharingStatusChangedEvent>().Publish(new ZoomSharingStatusChangedArguments(sharingStatus.Value));
        }
    }

    /// <summary>
    /// Enum.Parse accepts member names and numeric strings. A null, empty or unknown name throws,
    /// which is logged here, and the method returns null.
    /// </summary>
    private ZOOM_SDK_WRAP.SharingStatus? ToEnum(string enumString)
    {
        try
        {
            return (ZOOM_SDK_WRAP.SharingStatus)Enum.Parse(typeof(ZOOM_SDK_WRAP.SharingStatus), enumString);
        }
        catch(Exception ex)
        {
            _logger.Error(ex);
        }
        return null;
    }

    public string GetZoomMeetingInstanceId()
    {
        return _zoomSdkWrapper.GetMeetingId();
    }

    public ulong GetZoomUserId()
    {
        return _zoomSdkWrapper.GetZoomUserId();
    }

    public void Dispose()
    {
        _logger.Info("ZoomRemoteMeetingService is being disposed.");
        DisposeZoomSdkWrapper();
    }

    private void DisposeZoomSdkWrapper()
    {
        try
        {
            _logger.Info("ZoomSdkWrapper is being disposed.");

            // If meeting started, shutdown.
            if (_meetingStatus == ZOOM_SDK_WRAP.MeetingStatus.MEETING_STATUS_INMEETING)
            {
                _meetingStatus = ZOOM_SDK_WRAP.MeetingStatus.MEETING_STATUS_ENDED;
                _zoomSdkWrapper.StopMeeting();
                _logger.Info("Meeting is being shutdown.");
                _zoomSdkWrapper.Shutdown();
                // Blocks the calling thread for two seconds after Shutdown, before the handlers
                // are detached and the wrapper is disposed.
                Thread.Sleep(TimeSpanEx.FromSeconds(2));
            }

            _zoomSdkWrapper.OnAuthorizationComplete -= OnAuthorizationComplete;
            _zoomSdkWrapper.OnMeetingStatusChanged -= OnMeetingStatusChanged;
            _zoomSdkWrapper.OnShareButtonPressedEvent -= OnShareButtonPressed;
            _zoomSdkWrapper.OnSharingStatusNotifyEvent -= zoomSdkWrapper_OnSharingStatusNotifyEvent;
            _zoomSdkWrapper.OnUserNotifyEvent -= _zoomSdkWrapper_OnUserNotifyEvent;
            // This removes the pause/resume subscription made in the constructor.
            _eventAggregator.GetEvent<ZoomSharingPauseResumeEvent>()?.Unsubscribe(PauseResumeZoomSharing);
            _zoomSdkWrapper.Dispose();
            _remoteMeetingModel = null;
            _joinDetailsModel = null;
        }
        catch (Exception ex)
        {
            // Any failure while disposing is logged, and the finally block still logs completion.
            _logger.Error("Error disposing meeting. Message : " + ex.ToString(), false);
        }
        finally
        {
            _logger.Info("ZoomSdkWrapper was disposed.");
        }
    }

    public string GetCurrentMeetingId()
    {
        // This is null for join sessions, because the join path clears the host model.
        return _remoteMeetingModel?.Data?.MeetingInstanceId;
    }

    public int GetParticipantsCount()
    {
        // Returns 0 when the wrapper is null.
        return _zoomSdkWrapper?.GetParticipantsCount() ?? 0;
    }

    public IList<DataModelsShared.RemoteMeeting.UserStatus> GetParticipantsInfo()
    {
        return _zoomSdkWrapper?.GetParticipantsInfo();
    }
    /// <summary>
    /// Handler for ZoomSharingPauseResumeEvent: true pauses the current share, false resumes it.
    /// SDK errors are logged and not rethrown.
    /// </summary>
    private void PauseResumeZoomSharing(bool isPause)
    {
        if (_zoomSdkWrapper != null)
        {
            try
            {
                if (isPause)
                {
                    _zoomSdkWrapper.PauseCurrentSharing();
                }
                else
                {
                    _zoomSdkWrapper.ResumeCurrentSharing();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
