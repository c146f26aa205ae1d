namespace DataModelsShared.RemoteMeeting;

/// <summary>
/// No explicit values: members serialize as their position, so inserting or reordering entries
/// changes every later number.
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
  // The app-level states that the remote-meeting API passes on (MeetingStatusExt, ScheduleRemoteMeetingUtils) and
  // the error a caller reports when a meeting cannot be started.
  MEETING_ERROR,
  None,
  InMeeting,
  InMeetingConnectionError,
  Failed,
  AuthFailed,
  ControlUnavailableOrFailed,
  MeetingUpdated,
  MeetingFailed,
}
