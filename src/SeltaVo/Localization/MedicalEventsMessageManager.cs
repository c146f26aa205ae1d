/*
 * Serves "MEDICAL_EVENTS" category labels, mostly filter names, each a catalog lookup by key with
 * a default English text. Only FormatEventTimeMessage takes input.
 */
using SeltaVo.Settings;

namespace SeltaVo.Localization
{
    public static class MedicalEventsMessageManager
    {
        public static string EventDateMessage => MessageManager.getMessageCatalogWithDefault("EVENT_DATE", "MEDICAL_EVENTS", "Event Date");

        /// <summary>
        /// arg0 becomes index 0 of the array built by [arg0, ..extraArgs] and so fills the {0}
        /// inside the parentheses. Extra values are passed along, but the default text has no slot
        /// for them.
        /// </summary>
        public static string FormatEventTimeMessage(string arg0, params string[] extraArgs) => MessageManager.getMessageCatalogWithDefault("EVENT_TIME", "MEDICAL_EVENTS", "Event Time ({0})", [arg0, ..extraArgs]);

        public static string FilterAllEventsMessage => MessageManager.getMessageCatalogWithDefault("FILTER_ALL_EVENTS", "MEDICAL_EVENTS", "All Events");

        public static string FilterEventTypeMessage => MessageManager.getMessageCatalogWithDefault("FILTER_EVENT_TYPE", "MEDICAL_EVENTS", "Event Type");

        public static string FilterEventsIAttendMessage => MessageManager.getMessageCatalogWithDefault("FILTER_EVENTS_I_ATTEND", "MEDICAL_EVENTS", "Events I'm Attending");

        public static string FilterEventsIOwnMessage => MessageManager.getMessageCatalogWithDefault("FILTER_EVENTS_I_OWN", "MEDICAL_EVENTS", "Events I Own");
    }
}
