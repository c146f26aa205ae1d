/*
 * Collects, as string constants, the object and reference-field API names that the error page
 * reads. Several names appear under two constants that hold the same string. Some field constants
 * equal an object constant because a reference field is named after its object. A comparison
 * therefore matches whichever constant of such a pair a caller uses.
 */
namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Vault object and reference field API names that the error page (VMErrors) reads. A reference
    /// field to an object carries the object's name (call2__v, contract__v, medical_event__v).
    /// </summary>
    public static class ObjectReferences
    {
        // objects
        public const string ATTACHMENT = "attachment__sys";
        public const string CALLTABLENAME = "call2__v";
        public const string CALL_OBJECTIVE = "call_objective__v";
        /// <summary>
        /// CALL_DISCUSSION and CALL2_DISCUSSION__V hold the same string. The sample, expense and
        /// medical discussion pairs below do the same, so changing one constant of a pair leaves
        /// the other unchanged.
        /// </summary>
        public const string CALL_DISCUSSION = "call2_discussion__v";
        public const string CALL2_DISCUSSION__V = "call2_discussion__v";
        public const string CALL_SAMPLE = "call2_sample__v";
        public const string CALL2_SAMPLE__V = "call2_sample__v";
        public const string CALL2_EXPENSE_OBJECT = "call2_expense__v";
        public const string CALL2_EXPENSE__V = "call2_expense__v";
        public const string CALL2_KEY_MESSAGE_OBJECT = "call2_key_message__v";
        public const string EXPENSE__V = "expense__v";
        public const string MEDICAL_DISCUSSION = "medical_discussion__v";
        public const string MEDICAL_DISCUSSION__V = "medical_discussion__v";
        public const string CONTRACT_OBJECT = "contract__v";
        public const string CONTRACT_PARTNER_OBJECT = "contract_partner__v";
        public const string DATA_CHANGE_REQUEST = "data_change_request__v";
        public const string DATA_CHANGE_REQUEST_LINE = "data_change_request_line__v";
        public const string EVENT_ATTENDEE = "event_attendee__v";
        public const string MEDICAL_EVENT = "medical_event__v";
        public const string MEDICAL_INQUIRY_FULFILLMENT = "medical_inquiry_fulfillment__v";
        public const string MEDICAL_INSIGHT = "medical_insight__v";
        public const string INVENTORY_MONITORING = "inventory_monitoring__v";
        public const string INVENTORY_MONITORING_LINE_OBJECT = "inventory_monitoring_line__v";
        public const string ORDER = "order__v";
        public const string ORDER_LINE_OBJECT = "order_line__v";

        // fields
        public const string CALL2 = "call2__v";
        /// <summary>
        /// MCONTRACT equals CONTRACT_OBJECT because a reference field carries its object's name.
        /// CALL2 above equals CALLTABLENAME for the same reason.
        /// </summary>
        public const string MCONTRACT = "contract__v";
        /// <summary>
        /// Holds the same value as FieldNames.MobileId.
        /// </summary>
        public const string MOBILEID = "mobile_id__v";
        public const string OBJECT_TYPE = "object_type__v";
        public const string INVENTORY_MONITORING_STATUS = "inventory_monitoring_status__v";
        public const string ORDER_STATUS = "order_status__v";
    }
}
