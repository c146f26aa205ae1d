namespace MelneDor.Common.Applications.Metadata;

/// <summary>
/// App lifecycle states. The PendingLogIn states mean a call or meeting is waiting on sign-in.
/// </summary>
public enum AppState
{
    Unknown,
    PrereqError, // app niceties like DB and proper install not met
    Starting, // app setup as part of its own start up (ex. Database init, catching up after MainWindow initialized)
    Started,
    ReadyToLogIn,
    LoggingIn,
    Authenticated,
    CallStarting,
    InCall,
    EventMeetingStarting,
    InEventMeeting,
    CallStartingPendingLogIn,
    EventMeetingStartingPendingLogIn,
    CallOrEventMeetingEnded,
    /// <summary>
    /// Tracks Microsoft sign-in so that it is attempted at most once a day.
    /// </summary>
    MsAuthenticated,
    MSAuthenticated = MsAuthenticated,
    MsAuthAttemptedOnceADay,
    // The host app's states (AppStateProvider, MSIntegrationAuthServiceStateProvider): the media library's start,
    // the CLM player opened from it or from an agenda, the offline modes that a player opening keeps, and the
    // Microsoft sign-in state before and after the first report.
    Startup,
    MediaLibraryDownloading,
    MediaLibraryToggledOffline,
    ProductSamplesToggledOffline,
    ClmPlayer,
    AgendaClmPlayer,
    LoggedInOfflineClmPlayer,
    LoggedInProductSamplesOffline,
    MSUnAuthenticated,
    Inactive,
    // The meetings, screens and activities that the CLM players check before they start call mode or a share.
    RemoteClm,
    CoBrowse,
    Parent,
    DetailedProductView,
    MediaLibrary,
    SkypeForBusiness_Call,
    SendMessageInProgress,
    OpenSentEmailInProgress,
    PresentationsViewerOutsideCallMode,
    // The user zone's states that the app's start (App.xaml.cs) records and watches: start-up, a failed
    // log-in (which drops to Offline), and the modes during which no update is offered.
    AppStartup,
    UserLoginFailed,
    Offline,
    UserCallMode,
    UserHealthEdu,
    UserESignOpen,
    UserSyncing,
    UserESigning,
    // The engage list's meeting selection and completion, during which the call-mode banner may show (CallModeVM).
    ENGAGE_LIST_ENGAGE_SELECT,
    ENGAGE_LIST_ENGAGE_COMPLETE,
    // The host app's start (AppInitService): the meeting manager it starts in, the media library (above) and a remote meeting.
    MeetingMgr,
    RemoteMeeting,
    // The CRM module and its email pop-out window, where a remote-meeting start failure goes to the meeting service
    // (RemoteMeetingViewModel), and the sync and backup runs during which no update is offered (MediaLibraryViewModel).
    SeltaVoModule,
    EmailPopoutWindow,
    LegacySyncInProgress,
    MediaLibrarySyncInProgress,
    BackupInProgress,
    // The names the host app records and reads the call-mode state under (CallModeVM, AppInitService).
    CallMode = UserCallMode,
    CALL_MODE = UserCallMode,
    CALL_MODE_COMPLETE = CallOrEventMeetingEnded,
    // The name the CLM players read the engage meeting under that the host app starts or joins (AppInitService).
    EngageMeeting = RemoteMeeting
}
