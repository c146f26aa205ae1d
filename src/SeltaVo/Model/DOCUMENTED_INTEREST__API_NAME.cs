namespace SeltaVo.Model
{
    /// <summary>
    /// Object and field names of documented_interest__v.
    /// </summary>
    public static class DOCUMENTED_INTEREST__API_NAME
    {
        public const string OBJECT_NAME = "documented_interest__v";
        public const string id = "id";
        public const string mobile_id__v = "mobile_id__v";
        public const string account__v = "account__v";
        // The model (MDocumentedInterest) and the expiry check read this field as calculated_expiration_date__v.
        public const string calculated_expiration__v = "calculated_expiration_date__v";
        public const string documented_interest_status__v = "documented_interest_status__v";
        public const string documented_interest_text__v = "documented_interest_text__v";
        public const string expiration_date__v = "expiration_date__v";
        public const string scientific_interest__v = "scientific_interest__v";
    }
}
