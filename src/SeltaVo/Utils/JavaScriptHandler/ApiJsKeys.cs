namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Argument keys of the page script commands, spelled as the script sends them (see
    /// MyInsightsConstants).
    /// </summary>
    public static class ApiJsKeys
    {
        public const string OBJECT_NAME = "objectName";
        public const string OBJ_ID = "objid";
        public const string CALL_BACK = "callBack";
        public const string FIELD_NAME = "fieldname";
        public const string FIELDS = "fields";
        public const string FIELD = "field";
        public const string WHERE = "where";
        public const string SORT = "sort";
        public const string LIMIT = "limit";
        public const string GET_UTC_DATETIME = "getutcdatetime";
    }
}
