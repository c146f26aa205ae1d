/*
 * Extension methods sort a MeetingStatus into two overlapping groups. Failed and AuthFailed belong
 * to both: they count as in-meeting-or-failed, yet not as active.
 */
using DataModelsShared.RemoteMeeting;

namespace SeltaVo.Utils
{
    public static class MeetingStatusExt
    {
        public static bool IsInMeetingOrFailed(this MeetingStatus meetingStatus)
        {
            if (meetingStatus == MeetingStatus.InMeeting ||
                meetingStatus == MeetingStatus.InMeetingConnectionError ||
                meetingStatus == MeetingStatus.Failed ||
                meetingStatus == MeetingStatus.AuthFailed ||
                meetingStatus == MeetingStatus.ControlUnavailableOrFailed)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works by exclusion, so every status other than None, Failed or AuthFailed counts as
        /// active, including ones not named in this file.
        /// </summary>
        public static bool IsMeetingActive(this MeetingStatus meetingStatus)
        {
            if (meetingStatus == MeetingStatus.None ||
                meetingStatus == MeetingStatus.Failed ||
                meetingStatus == MeetingStatus.AuthFailed)
            {
                return false;
            }

            return true;
        }
    }
}
