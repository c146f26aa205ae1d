/*
 * Holds string constants in two groups: FUNC_ entries name functions such as queryObject or
 * launchSelector, and ARG_ entries name argument keys such as objectName or limit. The class has
 * no access modifier, so it is internal to this assembly. As const values, the strings are
 * compiled into each place that uses them.
 */
namespace SeltaVo.Utils.JavaScriptHandler
{
    class MyInsightsConstants
    {
        public const string FUNC_QUERY_OBJECT = "queryObject";
        public const string FUNC_QUERY_VDS_RECORD = "queryVDSRecord";
        public const string FUNC_GET_DATA_FOR_OBJECT = "getDataForObject";
        public const string FUNC_GET_FIELD_LABEL = "getFieldLabel";
        public const string FUNC_GET_OBJECT_LABELS = "getObjectLabels";
        public const string FUNC_GET_RECORD_TYPE_LABELS = "getRecordTypeLabels";
        public const string FUNC_GET_PICKLIST_VALUE_LABELS = "getPicklistValueLabels";
        public const string FUNC_REQUEST = "request";
        public const string FUNC_SMART_LINKING = "smartLinking";
        public const string FUNC_NEW_RECORD = "newRecord";
        public const string FUNC_VIEW_RECORD = "viewRecord";
        public const string FUNC_GET_AVAILABLE_OBJECTS = "getAvailableObjects";
        public const string FUNC_GET_OBJECT_METADATA = "getObjectMetadata";
        public const string FUNC_GET_CURRENT_POSITION = "getCurrentPosition";
        public const string FUNC_LAUNCH_APPROVED_EMAIL = "launchApprovedEmail";
        public const string FUNC_LAUNCH_SELECTOR = "launchSelector";
        public const string FUNC_GET_OBJECT_TYPES = "getObjectTypes";
        /// <summary>
        /// The casing of the values does not follow the constant names: ARG_OBJ_ID is "objid" and
        /// ARG_FIELD_NAME is "fieldname", all lower case, while this value is camel case, so each
        /// string must be kept exactly as written.
        /// </summary>
        public const string ARG_OBJECT_NAME = "objectName";
        public const string ARG_OBJ_ID = "objid";
        public const string ARG_WHERE = "where";
        public const string ARG_COMMAND = "command";
        /// <summary>
        /// This value has a capital B in "callBack", unlike the all-lower-case "getutcdatetime"
        /// further down.
        /// </summary>
        public const string ARG_CALLBACK = "callBack";
        public const string ARG_SORT = "sort";
        public const string ARG_LIMIT = "limit";
        public const string ARG_FIELD_NAME = "fieldname";
        public const string ARG_FIELDS = "fields";
        public const string ARG_FIELD = "field";
        public const string ARG_EMAIL_TEMPLATE = "emailTemplate";
        public const string ARG_EMAIL_FRAGMENTS = "emailFragments";
        public const string ARG_PRESENTATION_SLIDES = "presentationSlides";
        public const string ARG_UPDATE_CURRENT_RECORD = "updateCurrentRecord";
        public const string ARG_GETUTCDATETIME = "getutcdatetime";
    }
}
