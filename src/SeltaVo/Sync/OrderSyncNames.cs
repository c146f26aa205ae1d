namespace SeltaVo.Sync
{
    /// <summary>
    /// Table, field and status names that OrderObject reads and writes, as the local tables and
    /// the other transaction writers name them.
    /// </summary>
    public static class MetaData
    {
        public static class Object
        {
            public const string Id = "id";
            public const string MobileId = "mobile_id__v";
            public const string IsNew = "IsNew_vod";
            public const string IsChanged = "IsChanged_vod";
            public const string UploadTimeStamp = "UploadTimeStamp";
            public const string EntityRefId = "entity_reference_id__v";
        }

        public static class Order
        {
            public const string EntityDef = "order__v";
            public const string account = "account__v";
            public const string parent_order = "parent_order__v";
            public const string order_status = "order_status__v";

            public static class OrderStatus
            {
                public const string Saved = "saved__v";
                public const string Submitted = "submitted__v";
                public const string Voided = "voided__v";
            }
        }

        public static class OrderLine
        {
            public const string EntityDef = "order_line__v";
            public const string LookupToOrder = "order__v";
        }

        public static class Account
        {
            public const string EntityDef = "account__v";
        }

        public static class DeleteTracking
        {
            public const string EntityDef = "DeleteTracking_vod";
        }

        public static class ErrorList
        {
            public const string EntityDef = "ErrorList_vod";
        }
    }

    /// <summary>Element and attribute names of the upload XML, as the other writers spell them.</summary>
    public static class XMLHelpers
    {
        public const string MobileTransactionsElement = "MOBILE_TRANSACTIONS";
        public const string MobileTransactionElement = "MOBILE_TRANSACTION";
        public const string ObjectElement = "OBJECT";
        public const string FieldElement = "FIELD";
        public const string TypeAttribute = "type";
        public const string IDAttribute = "id";
        public const string ActionAttribute = "action";
        public const string NameAttribute = "name";
        public const string ValueAttribute = "value";
        public const string UpdateOperation = "U";
        // A mobile id (longer than 20) is sent wrapped in this, for the server to substitute.
        public const string IdentifierWrapper = "@";
    }

    /// <summary>How the local tables store flags.</summary>
    public static class StringValues
    {
        public const string TrueValue = "true";
        public const string FalseValue = "false";
    }
}
