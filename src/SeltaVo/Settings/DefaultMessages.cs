namespace SeltaVo.Settings
{
    /// <summary>
    /// Default texts of message catalog entries; each member is named after its message name, so
    /// callers look the entry up by nameof and fall back to the text.
    /// </summary>
    public static class DefaultMessages
    {
        public const string meeting_not_scheduled_title__v = "Engage Meeting Not Scheduled";
        public const string engage_meeting_not_scheduled__v = "Engage Meeting could not be scheduled";
    }
}
