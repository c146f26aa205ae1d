/*
 * Vault API names kept as compile-time constants and grouped by role: objects, fields and picklist
 * values.
 */
namespace SeltaVo.ConnectedMode
{
    // Vault API names that the event management helpers query.

    internal static class MObjectDefs
    {
        public const string event_attendee = "event_attendee__v";
        public const string child_account = "child_account__v";
        public const string country = "country__v";
        public const string em_event_rule = "em_event_rule__v";
        public const string em_event_configuration_country = "em_event_configuration_country__v";
        public const string tortenex_settings = "tortenex_settings__v";
    }

    /// <summary>
    /// These are kept apart from the object names because the same text can appear in both:
    /// country__v is MObjectDefs.country and also this field, so the class name shows which role is
    /// meant.
    /// </summary>
    internal static class MFieldDefs
    {
        public const string signature = "signature__v";
        public const string country = "country__v";
        public const string event_configuration = "event_configuration__v";
        public const string object_type = "object_type__v";
    }

    internal static class MPicklistDefs
    {
        // Values of em_event_status__v.
        public const string closed = "closed__v";
        public const string canceled = "canceled__v";
    }
}
