/*
 * Holds, as constants, the API names of the objects whose permissions and labels the schedule
 * reads, so each object name is spelled once.
 */
namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// API names of the objects the schedule reads permissions and labels for (SchedulerInfo).
    /// </summary>
    public static class MetadataConstants
    {
        public const string ACCOUNT__V = "account__v";
        /// <summary>
        /// This is the same string as EnumCalendarDataType.call2__v, so a calendar item's type name
        /// can be matched to it.
        /// </summary>
        public const string CALL2__V = "call2__v";
        public const string CALL_CYCLE_ENTRY__V = "call_cycle_entry__v";
        public const string EXTERNAL_CALENDAR_EVENT__V = "external_calendar_event__v";
        public const string MEDICAL_EVENT__V = "medical_event__v";
        public const string MEDICAL_INQUIRY__V = "medical_inquiry__v";
        public const string MICROSOFT_OUTLOOK__V = "microsoft_outlook__v";
        public const string MULTICHANNEL_ACTIVITY__V = "multichannel_activity__v";
        public const string TIME_OFF_TERRITORY__V = "time_off_territory__v";
    }
}
