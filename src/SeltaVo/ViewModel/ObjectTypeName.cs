namespace SeltaVo.ViewModel
{
    /// <summary>
    /// The object type (record type) object and the fields read from it when it is joined as the
    /// object_type__v parent of a record.
    /// </summary>
    public static class ObjectTypeName
    {
        public const string ObjectName = "object_type__v";

        public static class Field
        {
            public const string ID = "id";
            public const string NAME = "name__v";
            public const string API_NAME = "api_name__v";
            public const string OBJECT_TYPE = "object_type__v";
        }
    }
}
