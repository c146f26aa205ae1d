namespace TortenexObjects
{
    /// <summary>
    /// Reference fields that the lookup (VMLinkLabel) filters on.
    /// </summary>
    public static class ObjectReferenceFields
    {
        public const string AccountField = "account__v";
        public const string ContractField = "contract__v";
        public const string TypeField = "object_type__v";
    }
}
