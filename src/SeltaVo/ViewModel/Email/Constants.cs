namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// API names the send-email helpers use to link a sent email to the record it was sent from
    /// (call, medical event, event attendee, medical inquiry) and to look up the recipients.
    /// </summary>
    public static class Constants
    {
        public const string SENT_EMAIL_OBJECT_NAME = "sent_email__v";
        public const string RELATED_TRANSACTION_ID_FIELD_NAME = "related_transaction_id__v";
        public const string CALL2_OBJECT_NAME = "call2__v";
        public const string CALL2_VR_OBJECT_NAME = "call2__vr";
        public const string MEDICAL_EVENT_OBJECT_NAME = "medical_event__v";
        public const string EVENT_MOBILE_ID_FIELD_NAME = "event_mobile_id__v";
        public const string EVENT_ATTENDEE_MOBILE_ID_FIELD_NAME = "event_attendee_mobile_id__v";
        public const string MEDICAL_INQ_FIELD_NAME = "medical_inquiry__v";
        public const string MEDICAL_INQ_VR_OBJECT_NAME = "medical_inquiry__vr";
        public const string ACCOUNT_OBJECT_NAME = "account__v";
        public const string CONTENT_TYPE_TABLE_NAME = "content_type__v";
        public const string MOBILE_ID_FIELD_NAME = "mobile_id__v";
        public const string ID_FIELD_NAME = "id";
    }
}
