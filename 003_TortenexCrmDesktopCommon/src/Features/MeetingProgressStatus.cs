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
    WaitingForHost
}
