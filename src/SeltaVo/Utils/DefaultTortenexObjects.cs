/*
 * Constants that let callers name these four local object tables with one shared spelling, instead
 * of repeating the literal text.
 */
namespace SeltaVo.Utils
{
    /// <summary>
    /// Object (table) names.
    /// </summary>
    public static class DefaultTortenexObjects
    {
        public const string Account = "account__v";
        public const string Address = "address__v";
        public const string Attachment = "attachment__sys";
        public const string EventAttendee = "event_attendee__v";
    }
}
