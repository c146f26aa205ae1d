/*
 * Every constant here holds exactly its own identifier as its value, so NameConstants.x and
 * nameof(NameConstants.x) give the same string, and a new entry has to keep that match.
 */
namespace SeltaVo.Model
{
    /// <summary>
    /// Object, field, relationship and object type names, each spelled as its name.
    /// </summary>
    public static class NameConstants
    {
        /// <summary>
        /// account__v names the object or reference field and account__vr the relationship that
        /// follows it; the two strings are not interchangeable.
        /// </summary>
        public const string account__v = "account__v";
        public const string account__vr = "account__vr";
        public const string actioned__v = "actioned__v";
        public const string activity_execution_type__v = "activity_execution_type__v";
        /// <summary>
        /// call2__v, not call__v, is the string that ModelConstants.CALL2 and
        /// CallRepositoryConstants.CALL2__v hold.
        /// </summary>
        public const string call2__v = "call2__v";
        public const string call__v = "call__v";
        public const string call_objective__v = "call_objective__v";
        public const string dismissed__v = "dismissed__v";
        /// <summary>
        /// The four dismissfeedback fields are separate constants; nothing groups them, so code
        /// that needs all four names each one.
        /// </summary>
        public const string dismissfeedback1__v = "dismissfeedback1__v";
        public const string dismissfeedback2__v = "dismissfeedback2__v";
        public const string dismissfeedback3__v = "dismissfeedback3__v";
        public const string dismissfeedback4__v = "dismissfeedback4__v";
        public const string email__v = "email__v";
        public const string id = "id";
        public const string insight__v = "insight__v";
        public const string marked_as_complete__v = "marked_as_complete__v";
        /// <summary>
        /// This is the Vault field object_type__v, a different string from
        /// ModelConstants.OBJECT_TYPE, the local ObjectType column.
        /// </summary>
        public const string object_type__v = "object_type__v";
        public const string sent_email__v = "sent_email__v";
        public const string suggestion__v = "suggestion__v";

        // Lookup target objects DescribeFieldConfig picks a link label for (by nameof), and objects
        // DescribePageBuilder does not cache.
        public const string account_plan__v = "account_plan__v";
        /// <summary>
        /// Both blocks run in ordinal order; in C# a duplicate identifier in one class does not
        /// compile, so each name appears once.
        /// </summary>
        public const string account_tactic__v = "account_tactic__v";
        public const string action_item__v = "action_item__v";
        public const string approved_document__v = "approved_document__v";
        public const string child_account__v = "child_account__v";
        public const string clinical_trial__v = "clinical_trial__v";
        public const string clm_presentation__v = "clm_presentation__v";
        public const string contract__v = "contract__v";
        public const string em_attendee__v = "em_attendee__v";
        public const string em_budget__v = "em_budget__v";
        public const string em_catalog__v = "em_catalog__v";
        public const string em_event_budget__v = "em_event_budget__v";
        public const string em_event_speaker__v = "em_event_speaker__v";
        public const string em_event_team_member__v = "em_event_team_member__v";
        public const string em_expense_estimate__v = "em_expense_estimate__v";
        public const string em_speaker__v = "em_speaker__v";
        public const string em_vendor__v = "em_vendor__v";
        public const string em_venue__v = "em_venue__v";
        public const string event_attendee__v = "event_attendee__v";
        /// <summary>
        /// group__sys and user__sys end in __sys, not __v; the suffix is part of the API name.
        /// </summary>
        public const string group__sys = "group__sys";
        public const string medical_event__v = "medical_event__v";
        public const string plan_tactic__v = "plan_tactic__v";
        public const string product__v = "product__v";
        public const string publication__v = "publication__v";
        public const string survey__v = "survey__v";
        public const string user__sys = "user__sys";
        public const string vcountry__v = "vcountry__v";
    }
}
