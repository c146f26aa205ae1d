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
    MsAuthAttemptedOnceADay,
    Inactive,
    EngageMeeting,
    RemoteClm,
    CoBrowse,
    Parent,
    DetailedProductView,
    MediaLibrary,
    SkypeForBusiness_Call,
    SendMessageInProgress,
    OpenSentEmailInProgress,
    PresentationsViewerOutsideCallMode
}
