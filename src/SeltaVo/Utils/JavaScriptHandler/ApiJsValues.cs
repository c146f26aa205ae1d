namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Command names and argument values of the page script commands. The sort orders are compared
    /// with lower-cased input.
    /// </summary>
    public static class ApiJsValues
    {
        public const string QUERY_RECORDS = "queryObject";
        public const string GET_DATA_FOR_OBJECT = "getDataForObject";
        public const string GET_FIELD_LABEL = "getFieldLabel";
        public const string GET_OBJECT_LABELS = "getObjectLabels";
        public const string GET_PICKLIST_VALUE_LABELS = "getPicklistValueLabels";
        public const string ASC = "asc";
        public const string DESC = "desc";
        public const string TRUE = "true";
    }
}
