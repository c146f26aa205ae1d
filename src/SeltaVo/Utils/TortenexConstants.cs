namespace SeltaVo.Utils
{
    /// <summary>
    /// Object and field names that the event helpers compare layouts against.
    /// </summary>
    public static class TortenexConstants
    {
        public const string MEDICAL_EVENT_OBJECT_NAME = "medical_event__v";
        public const string EVENT_ATTENDEE_OBJECT_NAME = "event_attendee__v";
        public const string SIGNATURE_DATETIME = "signature_datetime__v";
    }
}
