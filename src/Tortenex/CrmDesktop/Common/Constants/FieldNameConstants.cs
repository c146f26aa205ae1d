/*
 * Collects string keys in the __v form as compile-time constants, so code that looks up fields,
 * sections or actions by name shares one spelling per key. Because they are const, their values
 * are copied into calling code when it compiles, and a changed value reaches other assemblies only
 * once those are rebuilt.
 */
namespace Tortenex.CrmDesktop.Common.Constants
{
    /// <summary>
    /// Each value is the constant's own name in lower case, except UNIQUE_GROUP_ACTIVITIES__V,
    /// whose value has an extra zvod_ prefix, so a key built from the constant name alone would not
    /// match it.
    /// </summary>
    public static class FieldNameConstants
    {
        public const string ADDRESS__V = "address__v";
        public const string ALERTS__V = "alerts__v";
        public const string ATTACHMENTS__V = "attachments__v";
        public const string ATTENDEES__V = "attendees__v";
        public const string BARCODE_SCAN__V = "barcode_scan__v";
        public const string CALL_OBJECTIVE__V = "call_objective__v";
        /// <summary>
        /// This differs from CALL_OBJECTIVE__V only by the trailing s, and the two are separate
        /// keys.
        /// </summary>
        public const string CALL_OBJECTIVES__V = "call_objectives__v";
        public const string CHECK_IN__V = "check_in__v";
        public const string CLMDETAILS__V = "clmdetails__v";
        public const string COBROWSE__V = "cobrowse__v";
        public const string CYCLEPLAN__V = "cycleplan__v";
        public const string DELETE__V = "delete__v";
        public const string DETAILING__V = "detailing__v";
        public const string DELIVERY_METHOD__V = "delivery_method__v";
        public const string END_TIME__V = "end_time__v";
        public const string EVENT_LAYOUT__V = "event_layout__v";
        public const string EXPENSES__V = "expenses__v";
        public const string FOLLOWUP__V = "followup__v";
        public const string KEY_MESSAGES__V = "key_messages__v";
        public const string MC_ACTIVITY__V = "mc_activity__v";
        public const string MEDICAL_DISCUSSION__V = "medical_discussion__v";
        public const string MEDICAL_INQUIRY__V = "medical_inquiry__v";
        public const string MORE_ACTIONS__V = "more_actions__v";
        public const string PRODUCT_DISCUSSION__V = "product_discussion__v";
        public const string SALUTATION__V = "salutation__v";
        public const string SAMPLE_OPT_IN__V = "sample_opt_in__v";
        public const string SAMPLES__V = "samples__v";
        public const string SAVE__V = "save__v";
        /// <summary>
        /// This is a separate key from SAVE__V, not a variant of it.
        /// </summary>
        public const string SAVENEW__V = "savenew__v";
        public const string SUBMIT__V = "submit__v";
        public const string START_TIME__V = "start_time__v";
        public const string SUGGESTIONS__V = "suggestions__v";
        public const string SURVEY_TARGET__V = "survey_target__v";
        public const string SURVEYS__V = "surveys__v";
        public const string SYNCSTATS__V = "syncstats__v";
        public const string TERR_SALES_RPT__V = "terr_sales_rpt__v";
        public const string TERR_CHANGES__V = "terr_changes__v";
        public const string TASKS__V = "tasks__v";
        public const string UNIQUE_GROUP_ACTIVITIES__V = "zvod_unique_group_activities__v";
    }
}
