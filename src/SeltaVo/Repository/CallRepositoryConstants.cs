namespace SeltaVo.Repository
{
    /// <summary>
    /// Object, field and relationship names of the call tables that the call report reads and
    /// validates.
    /// </summary>
    public static class CallRepositoryConstants
    {
        public const string CALL2__v = "call2__v";
        public const string CALL2__VR = "call2__vr";
        public const string CALL2_SAMPLE__v = "call2_sample__v";
        public const string ACCOUNT__v = "account__v";
        public const string AMOUNT__v = "amount__v";
        public const string ATTENDEE_LIST__v = "attendee_list__v";
        public const string EXPENSE_TYPE__v = "expense_type__v";
        public const string LOT__v = "lot__v";
        public const string PRODUCT__v = "product__v";
        public const string SHIP_TO_ADDRESS__v = "ship_to_address__v";
    }
}
