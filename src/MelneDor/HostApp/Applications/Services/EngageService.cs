/*
 * Keeps one meeting state for the session in Status and the workflow field, and lets the meeting
 * status events drive it. Start and Join set the workflow and Connecting first. Each then reads
 * its meeting data from the REST API, prepares the meeting type and settings, and hands the data
 * to the lazily created Zoom service. After that, only OnMeetingStatusChanged moves Status,
 * including for the Failed status this class publishes itself. ShowMediaLibraryAsync,
 * CloseScreenSharing and EndMeeting read that state, and Dispose ends the event subscription and
 * the Zoom service.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DataModelsShared.RemoteMeeting;
using MelneDor.Common.Applications.MeetingSettings;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Controllers;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Models.Events;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Services.External;

namespace MelneDor.HostApp.Applications.Services;

/// <summary>
/// Runs the remote (Engage) meeting of the session: starts the meeting named by the launch's MeetingId or joins the
/// one named by its TortenexMeetingId through a Zoom meeting service, follows its status from the meeting-status
/// events, and closes the screen sharing and shows the media library around it. Scheduling, attendee and permission
/// calls go to the remote-meeting REST API.
/// </summary>
public class EngageService : IEngageService
{
    // The remote control helper that ships beside the app and has to run during meetings.
    private const string RemoteControlServiceName = "RmtControlServiceConsole";

    /// <summary>
    /// Records whether Start or Join began the current meeting; ShowMediaLibraryAsync reads it to
    /// choose the library's mode, and the Ended and Failed statuses put it back to None.
    /// </summary>
    private enum MeetingWorkflow
    {
        None,
        Start,
        Join
    }

    private readonly ILogWrapper _logger;
    private readonly IEventAggregator _eventAggregator;
    private readonly SessionContextProvider _sessionContextProvider;
    private readonly IMSTeamsRemoteMeetingService _remoteMeetingApi;
    private readonly Func<IZoomRemoteMeetingService> _zoomMeetingServiceFactory;
    private readonly IGetTortenexMeetingType _meetingType;
    private readonly IRemoteMeetingSettings _remoteMeetingSettings;
    private readonly IAppScreenSharingController _screenSharingController;
    private readonly IMediaLibraryService _mediaLibraryService;
    private readonly IProcessWrapper _processWrapper;

    /// <summary>
    /// Created on the first Start or Join that gets that far and kept for later meetings until
    /// Dispose; EndMeeting treats null as no meeting running.
    /// </summary>
    private IZoomRemoteMeetingService _zoomMeetingService;
    /// <summary>
    /// Start clears the join details and Join clears this model, so at most one of the two is set
    /// and GetMeetingDescription follows the last workflow that fetched its data.
    /// </summary>
    private RemoteMeetingModel _remoteMeetingModel;
    private JoinDetailsModel _joinDetailsModel;
    private MeetingWorkflow _workflow;
    private bool _disposed;

    public EngageService(ILogWrapper logger,
        IEventAggregator eventAggregator,
        SessionContextProvider sessionContextProvider,
        IMSTeamsRemoteMeetingService remoteMeetingApi,
        Func<IZoomRemoteMeetingService> zoomMeetingServiceFactory,
        IGetTortenexMeetingType meetingType,
        IRemoteMeetingSettings remoteMeetingSettings,
        IAppScreenSharingController screenSharingController,
        IMediaLibraryService mediaLibraryService,
        IProcessWrapper processWrapper)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        _sessionContextProvider = sessionContextProvider ?? throw new ArgumentNullException(nameof(sessionContextProvider));
        _remoteMeetingApi = remoteMeetingApi ?? throw new ArgumentNullException(nameof(remoteMeetingApi));
        _zoomMeetingServiceFactory = zoomMeetingServiceFactory ?? throw new ArgumentNullException(nameof(zoomMeetingServiceFactory));
        _meetingType = meetingType ?? throw new ArgumentNullException(nameof(meetingType));
        _remoteMeetingSettings = remoteMeetingSettings ?? throw new ArgumentNullException(nameof(remoteMeetingSettings));
        _screenSharingController = screenSharingController ?? throw new ArgumentNullException(nameof(screenSharingController));
        _mediaLibraryService = mediaLibraryService ?? throw new ArgumentNullException(nameof(mediaLibraryService));
        _processWrapper = processWrapper ?? throw new ArgumentNullException(nameof(processWrapper));

        // Because of this subscription, the Failed status that Start and Join publish also reaches
        // OnMeetingStatusChanged on this instance; Dispose removes it.
        _eventAggregator.GetEvent<MeetingStatusEvent>().Subscribe(OnMeetingStatusChanged);
    }

    public MeetingProgressStatus Status { get; private set; } = MeetingProgressStatus.Idle;

    public string GetMeetingDescription()
    {
        // The remote meeting's Description comes first; with neither model set, or no description
        // in either, the result is an empty string, not null.
        return _remoteMeetingModel?.Data?.Description ?? _joinDetailsModel?.Data?.joinDescription ?? string.Empty;
    }

    /// <summary>
    /// Makes sure the remote control helper that ships beside the app is running.
    /// </summary>
    public void Initialize()
    {
        try
        {
            // A null process array counts as none running, since the lifted comparison null > 0 is
            // false, so the helper is then looked for and started.
            if (_processWrapper.GetProcessesByName(RemoteControlServiceName)?.Length > 0)
            {
                return;
            }

            // The executable is looked for only in the app's base directory.
            var path = Path.Combine(AppContext.BaseDirectory, RemoteControlServiceName + ".exe");
            if (!File.Exists(path))
            {
                _logger.Info($"{RemoteControlServiceName}.exe is not installed beside the app; remote control is not available.");
                return;
            }

            // A false result from Run is only logged; Initialize does not throw, because any
            // exception is caught and logged below.
            if (!_processWrapper.Run(path))
            {
                _logger.Error($"{RemoteControlServiceName}.exe could not be started.", false);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Starts the meeting named by the session's MeetingId as its host.
    /// </summary>
    public async Task Start()
    {
        var meetingId = _sessionContextProvider.MeetingContext?.MeetingId;
        // Without an id nothing changes: Status, workflow and models keep their earlier values and
        // no status is published.
        if (string.IsNullOrEmpty(meetingId))
        {
            _logger.Error("EngageService.Start: the session names no meeting to start.", false);
            return;
        }

        // Workflow and Status are set before the first await, so ShowMediaLibraryAsync already
        // opens in start mode while the meeting is being read.
        _workflow = MeetingWorkflow.Start;
        _joinDetailsModel = null;
        Status = MeetingProgressStatus.Connecting;
        try
        {
            var model = await _remoteMeetingApi.Get(meetingId);
            if (model?.Data == null)
            {
                _logger.Error($"EngageService.Start: meeting {meetingId} could not be read. {model?.Message}", false);
                // Publishing Failed instead of setting Status lets OnMeetingStatusChanged put
                // Status back to Idle and the workflow to None, and informs other subscribers as
                // well.
                PublishMeetingStatus(RemoteMeetingStatus.Failed);
                return;
            }

            _remoteMeetingModel = model;
            // The model is stored before the awaits, so the description is available meanwhile;
            // the settings are prepared before the Zoom service is initialized with the model.
            await PrepareMeetingSettings(model.Data.MeetingType, model.Data);
            // Status stays Connecting here; it moves on only when meeting status events are
            // published.
            await GetZoomMeetingService().Initialize(model);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            PublishMeetingStatus(RemoteMeetingStatus.Failed);
        }
    }

    /// <summary>
    /// Joins the meeting named by the session's TortenexMeetingId as a participant.
    /// </summary>
    public async Task Join()
    {
        var meetingId = _sessionContextProvider.MeetingContext?.TortenexMeetingId;
        if (string.IsNullOrEmpty(meetingId))
        {
            _logger.Error("EngageService.Join: the session names no meeting to join.", false);
            return;
        }

        _workflow = MeetingWorkflow.Join;
        _remoteMeetingModel = null;
        Status = MeetingProgressStatus.Connecting;
        try
        {
            // The join details are requested with API version v1.
            var joinDetails = await _remoteMeetingApi.GetJoinDetails(meetingId, RestApiVersion.v1);
            if (joinDetails?.Data == null)
            {
                _logger.Error($"EngageService.Join: join details of meeting {meetingId} could not be read. {joinDetails?.Message}", false);
                PublishMeetingStatus(RemoteMeetingStatus.Failed);
                return;
            }

            _joinDetailsModel = joinDetails;
            // Same order as in Start: settings first, then the Zoom service, which here
            // initializes for joining with the join details.
            await PrepareMeetingSettings(joinDetails.Data.MeetingType, joinDetails.Data);
            await GetZoomMeetingService().InitializeForJoin(joinDetails);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            PublishMeetingStatus(RemoteMeetingStatus.Failed);
        }
    }

    /// <summary>
    /// Shows the media library; while a meeting is being started or joined it opens in that meeting's workflow.
    /// </summary>
    public Task ShowMediaLibraryAsync()
    {
        // Example: Status Connecting with workflow Start gives Show(true, false); Idle or
        // Closed4AutoAction gives Show(false, false) whatever the workflow.
        var inMeetingWorkflow = Status != MeetingProgressStatus.Idle && Status != MeetingProgressStatus.Closed4AutoAction;
        return _mediaLibraryService.Show(inMeetingWorkflow && _workflow == MeetingWorkflow.Start,
            inMeetingWorkflow && _workflow == MeetingWorkflow.Join);
    }

    public void CloseScreenSharing(bool openMediaLibrary = true)
    {
        _screenSharingController.Close();

        if (openMediaLibrary && _mediaLibraryService.HasShownMediaLibrary)
        {
            // The returned task is discarded, so an exception from showing the library is not
            // observed here.
            _ = ShowMediaLibraryAsync();
        }
    }

    /// <summary>
    /// Ends the meeting in progress. The status becomes Closed4AutoAction once the meeting reports that it ended, or at
    /// once when no meeting runs.
    /// </summary>
    public void EndMeeting()
    {
        // Example: after a Failed event Status is Idle, so this branch only sets Closed4AutoAction
        // and leaves the Zoom service alone.
        if (_zoomMeetingService == null || Status == MeetingProgressStatus.Idle || Status == MeetingProgressStatus.Closed4AutoAction)
        {
            Status = MeetingProgressStatus.Closed4AutoAction;
            return;
        }

        // Status is not changed here; it becomes Closed4AutoAction when an Ended status event
        // arrives.
        _zoomMeetingService.EndMeeting();
    }

    public nint GetSharedWindowId()
    {
        return _screenSharingController.GetSharedWindowId();
    }

    public Task<ScheduleMeetingResponse> ScheduleMeeting(ScheduleMeetingRequest scheduleMeetingRequest)
    {
        return _remoteMeetingApi.ScheduleMeeting(scheduleMeetingRequest);
    }

    public Task<ScheduleMeetingResponse> UpdateMeeting(ScheduleMeetingRequest scheduleMeetingRequest, string meetingId)
    {
        return _remoteMeetingApi.UpdateMeeting(scheduleMeetingRequest, meetingId);
    }

    public Task<DeleteMeetingResponse> DeleteMeeting(string meetingId)
    {
        return _remoteMeetingApi.DeleteMeeting(meetingId);
    }

    public Task<AttendeesAddResponse> AddAttendees(AttendeesAddRequest attendeesAddRequest, string meetingId)
    {
        return _remoteMeetingApi.AddAttendees(attendeesAddRequest, meetingId);
    }

    public Task<DeleteAttendeeResponse> DeleteAttendee(string meetingId, string urlIdentifyer)
    {
        return _remoteMeetingApi.DeleteAttendee(meetingId, urlIdentifyer);
    }

    public Task<EngageGroupPermissions> GetPermissions()
    {
        return _remoteMeetingApi.GetPermissions();
    }

    public void Dispose()
    {
        // A second Dispose does nothing.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _eventAggregator.GetEvent<MeetingStatusEvent>().Unsubscribe(OnMeetingStatusChanged);
        // This class created the service through the factory, so it disposes it; clearing the
        // field means a later Start or Join would create a new one.
        _zoomMeetingService?.Dispose();
        _zoomMeetingService = null;
    }

    /// <summary>
    /// The meeting type decides the host rules, and the remote meeting settings carry the meeting's permissions and
    /// the Engage metadata; both are read by the Zoom meeting service as it starts or joins.
    /// </summary>
    private async Task PrepareMeetingSettings(string meetingTypeName, object meetingData)
    {
        // An unknown type is only logged; the metadata is still fetched and the settings prepared.
        if (!_meetingType.SetType(meetingTypeName))
        {
            _logger.Info($"EngageService: meeting type '{meetingTypeName}' is not known.");
        }

        var engageMetadata = await _remoteMeetingApi.GetEngageMetadata();
        // meetingData is the remote meeting's data on Start and the join details' data on Join.
        _remoteMeetingSettings.Prepare(meetingData, engageMetadata);
    }

    // One Zoom meeting service serves the meetings of this session (it is not owned by the container).
    private IZoomRemoteMeetingService GetZoomMeetingService()
    {
        // The factory runs only when the field is null: on the first call and again after Dispose
        // has cleared it.
        return _zoomMeetingService ??= _zoomMeetingServiceFactory();
    }

    private void PublishMeetingStatus(RemoteMeetingStatus status)
    {
        // The status goes to every subscriber of MeetingStatusEvent, this instance included.
        _eventAggregator.GetEvent<MeetingStatusEvent>().Publish(status);
    }

    private void OnMeetingStatusChanged(RemoteMeetingStatus status)
    {
        // Statuses not listed here leave Status and the workflow unchanged.
        switch (status)
        {
            case RemoteMeetingStatus.Connecting:
                Status = MeetingProgressStatus.Connecting;
                break;
            case RemoteMeetingStatus.Connected:
                Status = MeetingProgressStatus.InProgress;
                break;
            case RemoteMeetingStatus.WaitingForHost:
            case RemoteMeetingStatus.InWaitingRoom:
                Status = MeetingProgressStatus.WaitingForHost;
                break;
            case RemoteMeetingStatus.Ended:
                Status = MeetingProgressStatus.Closed4AutoAction;
                _workflow = MeetingWorkflow.None;
                break;
            case RemoteMeetingStatus.Failed:
                // A failure goes back to Idle, not Closed4AutoAction, so EndMeeting and
                // ShowMediaLibraryAsync treat a failed attempt as no meeting.
                Status = MeetingProgressStatus.Idle;
                _workflow = MeetingWorkflow.None;
                break;
        }
    }
}
