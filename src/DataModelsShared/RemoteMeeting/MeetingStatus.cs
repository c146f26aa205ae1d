namespace DataModelsShared.RemoteMeeting;

/// <summary>
/// The SDK's states come first without explicit values: members serialize as their position, so inserting or
/// reordering entries changes every later number. The Zoom service hands the SDK's status on by cast.
/// </summary>
public enum MeetingStatus
{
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
  MEETING_STATUS_LEAVE_BREAKOUT_ROOM,
  // The error a caller reports when a meeting cannot be started, and the app-level states that the waits read
  // (MeetingStatusExt, ScheduleRemoteMeetingUtils) that no SDK state means.
  MEETING_ERROR,
  AuthFailed,
  ControlUnavailableOrFailed,
  MeetingUpdated,
  // The app-level names of the SDK's own states.
  None = MEETING_STATUS_ENDED,
  InMeeting = MEETING_STATUS_INMEETING,
  InMeetingConnectionError = MEETING_STATUS_RECONNECTING,
  Failed = MEETING_STATUS_FAILED,
  MeetingFailed = MEETING_STATUS_FAILED,
}
