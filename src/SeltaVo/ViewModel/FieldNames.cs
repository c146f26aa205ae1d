namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Field names shared by the Vault objects, used in select lists, where clauses and initial
    /// values.
    /// </summary>
    public static class FieldNames
    {
        public const string Id = "id";
        public const string MobileId = "mobile_id__v";
        public const string FIELD_ID = Id;
        public const string FIELD_OBJECT_TYPE = "object_type__v";
        public const string FIELD_ACCOUNT = "account__v";
        public const string FIELD_RECURRING = "recurring__v";
        public const string FIELD_PARENT_OBJECTIVE = "parent_objective__v";
    }
}
