namespace SeltaVo.ViewModel
{
    // Object, field and relationship names the call objectives page (VMCallObjectivesPage) queries
    // and navigates with. Relationship names are the keys DataService.AddParent and SObject.GetParent
    // take (a field's outbound relationship name).

    /// <summary>The call objective object.</summary>
    public static class CallObjTypes
    {
        public const string CALL_OBJ_RTS = "call_objective__v";
    }

    /// <summary>The call object.</summary>
    public static class CallTypes
    {
        public const string CALL_RTS = "call2__v";
    }

    /// <summary>The object type object and the fields read from it.</summary>
    public static class ObjectTypeName
    {
        public const string ObjectName = "object_type__v";

        public static class Field
        {
            public const string ID = "id";
            public const string NAME = "name__v";
            public const string API_NAME = "api_name__v";
            // Also the relationship name under which a record's object type is loaded.
            public const string OBJECT_TYPE = "object_type__v";
        }
    }

    /// <summary>The account object, the call objective's account field and the account's primary parent relationship.</summary>
    public static class AccountTypeNames
    {
        public const string ACCOUNT_OBJECT = "account__v";
        public const string ACCOUNT_FIELD = "account__v";
        public const string PRIMARY_PARENT_FIELD = "primary_parent__vr";
    }

    /// <summary>The call objective's account relationship.</summary>
    public static class CallObjectiveNames
    {
        public const string ACCOUNT = "account__vr";
    }
}
