/*
 * A plain holder that pairs a meeting status with its result, error and fail-code texts; the
 * constructor sets all four, and each stays settable afterwards.
 */
using DataModelsShared.RemoteMeeting;

namespace SeltaVo.Utils
{
    public class MeetingStatusInfo
    {
        public MeetingStatusInfo(MeetingStatus meetingStatus, string result, string error, string failCodeText)
        {
            MeetingStatus = meetingStatus;
            Result = result;
            Error = error;
            FailCodeText = failCodeText;
        }

        public MeetingStatus MeetingStatus { get; set; }
        public string Result { get; set; }
        public string Error { get; set; }
        public string FailCodeText { get; set; }
    }
}
