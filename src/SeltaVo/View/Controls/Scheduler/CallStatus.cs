namespace SeltaVo.View.Controls.Scheduler
{
    /// <summary>
    /// Values of a call's call2_status__v that the week view tells apart (VMCalendarItem.CallStatus).
    /// </summary>
    public static class CallStatus
    {
        public const string Planned = "planned__v";
        public const string Saved = "saved__v";
    }
}
