/*
 * Classifies a meeting type string. SetType trims the input, with null becoming empty, and the Is
 * properties compare it exactly and case-sensitively to MEETING, WEBINAR or EVENT. For example, "
 * WEBINAR " is valid but "webinar" is not.
 */
namespace MelneDor.Common.Applications.MeetingSettings
{
    public class GetTortenexMeetingType : IGetTortenexMeetingType
    {
        private string _typeName = string.Empty;

        private const string _meetingType = "MEETING";
        private const string _webinarType = "WEBINAR";
        private const string _eventType = "EVENT";

        public bool HasValidType => IsEventType || IsMeetingType || IsWebinarType;
        public bool IsMeetingType => _typeName == _meetingType;
        public bool IsWebinarType => _typeName == _webinarType;
        public bool IsEventType => _typeName == _eventType;

        /// <summary>
        /// Returns true if valid type.
        /// </summary>
        /// <param name="inputTypeName"></param>
        /// <returns></returns>
        public bool SetType(string inputTypeName)
        {
            _typeName = (inputTypeName ?? string.Empty).Trim();
            return HasValidType;
        }
    }
}
