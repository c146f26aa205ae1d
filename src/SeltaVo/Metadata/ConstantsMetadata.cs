namespace SeltaVo.Metadata
{
    /// <summary>
    /// Object, field and relationship names of the account, address and TSF objects, as the
    /// account searches query them.
    /// </summary>
    public static class ConstantsMetadata
    {
        public const string ACCOUNT_OBJECT_NAME = "account__v";
        public const string ACCOUNT_NAME = "name__v";
        public const string ACCOUNT_FURIGANA = "furigana__v";
        public const string ACCOUNT_PRIMARY_PARENT_NAME = "primary_parent__vr";

        public const string ADDRESS_OBJECT_NAME = "address__v";
        public const string ADDRESS_CHILD_OBJECT_NAME = "address__vr";
        public const string ADDRESS_PRIMARY = "primary_cda__v";
        public const string ADDRESS_INACTIVE = "inactive__v";

        public const string TSF_OBJECT_NAME = "tsf__v";
        public const string TSF_CHILD_OBJECT_NAME = "tsf__vr";
        public const string TSF_PREFERRED_ACCOUNT = "preferred_account__v";
        public const string TSF_TERR_NAME = "territory_name__v";
    }

    /// <summary>
    /// Boolean values as a VQL where clause writes them.
    /// </summary>
    public static class ConstantsVql
    {
        public const string TRUE_VALUE = "true";
        public const string FALSE_VALUE = "false";
    }
}
