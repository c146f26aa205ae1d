namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Idle is the zero value, so an unset status means no meeting.
/// </summary>
public enum MeetingProgressStatus
{
    /// <summary>
    /// There is no meeting in progress
    /// </summary>
    Idle,
    /// <summary>
    /// Connecting to the meeting
    /// </summary>
    Connecting,
    /// <summary>
    /// Connected and in the meeting
    /// </summary>
    InProgress,
    /// <summary>
    /// Waiting for the host to connect
    /// </summary>
    WaitingForHost,
    /// <summary>
    /// The name the call mode gives the no-meeting state (same value as Idle).
    /// </summary>
    None = Idle,
    /// <summary>
    /// The meeting has closed after it was ended, so an automatic next step (such as starting
    /// another meeting) can go ahead.
    /// </summary>
    Closed4AutoAction = WaitingForHost + 1
}
