/*
 * Holds the string codes that page scripts receive as failure codes, grouped by range: 0xxx for
 * general field and record errors, 1000s for record queries, 1100s for getDataForObject, 1200s for
 * saves, 1300s for approved email, 1400s and 1500s for new and view record, and 1703. Inside a
 * range the last two digits mostly repeat the general code of the same kind, so 1010, 1110, 1410
 * and 1510 each pair with 0010 for an invalid object.
 */
namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Error codes sent back to page scripts in the "code" member of a failure response, and the keys
    /// of JavaScriptHelpers.GetErrorMsg. MyInsightsJavaScriptHelpers.setError looks a numeric code up
    /// as its four-digit form (61 as "0061"), so a code that the helpers raise by number is written
    /// here in that form. A code that no helper raises by number carries its own name.
    /// </summary>
    public static class ApiJsError
    {
        /// <summary>
        /// Number 0 looks up this code, whether it comes from
        /// JavaScriptHandlerError.INVALID_FUNCTION_CALL,
        /// JSHelperError.BigFragments.UNEXPECTED_EXCEPTION or CallBackStatus.JsExcetpionErr.
        /// </summary>
        public const string JS_ERR_GENERAL = "0000";
        public const string JS_ERR_NO_CALLBACK = "0001";
        /// <summary>
        /// Number 2 lands here, from MISSING_RECORD_FIELD, MISSING_PARAMETER and
        /// JsInvaidArgumentErr alike.
        /// </summary>
        public const string JS_ERR_MISSING_PARAM = "0002";
        /// <summary>
        /// JSHelperError.BigFragments.TIMEOUT (4) looks up this code, and BAD_CONFIG_PAYLOAD (5)
        /// the next one.
        /// </summary>
        public const string JS_ERR_TIMEOUT = "0004";
        public const string JS_ERR_BAD_PARAM = "0005";
        /// <summary>
        /// CallBackStatus.JsInvalidSObjectName (10) looks up this code.
        /// </summary>
        public const string JS_ERR_UNSUPPORTED_OBJECT = "0010";
        /// <summary>
        /// JavaScriptHandlerError.OBJECT_NOT_CREATEABLE (11) looks up this code.
        /// </summary>
        public const string JS_ERR_OBJECT_NOT_ACCESSIBLE = "0011";
        public const string JS_ERR_UNSUPPORTED_PREVIEW = "0012";
        public const string JS_ERR_NO_CURRENT_RECORD = "0020";
        /// <summary>
        /// JavaScriptHandlerError.INVALID_TARGET_FIELD (21) looks up this code.
        /// </summary>
        public const string JS_ERR_NOT_ACCESSIBLE_FIELDS = "0021";
        public const string JS_ERR_NOT_DATE_FIELD = "0022";
        public const string JS_ERR_NOT_PICKLIST_FIELD = "0023";
        /// <summary>
        /// Numbers 24 through 27 in JavaScriptHandlerError map one to one onto this code and the
        /// three after it.
        /// </summary>
        public const string JS_ERR_UNSUPPORTED_FIELD = "0024";
        public const string JS_ERR_UNSUPPORTED_FIELD_TYPE = "0025";
        public const string JS_ERR_DATA_TOO_LONG = "0026";
        public const string JS_ERR_VALUE_INVALID = "0027";
        public const string JS_ERR_INVALID_DATE_TIME_FORMAT = "0028";
        /// <summary>
        /// JavaScriptHandlerError.INVALID_RECORD_ID (31) looks up this code.
        /// </summary>
        public const string JS_ERR_ID_NOT_ACCESSIBLE = "0031";
        public const string JS_ERR_NOT_ACCESSIBLE = "0061";
        public const string JS_ERR_LOCATION_NOT_AVAILABLE = "0062";
        public const string JS_ERR_FIELDS_NOT_SAVABLE = "0200";

        /// <summary>
        /// NitroErrorCode values 1010, 1021, 1041, 1042 and 1070 are the numbers of codes in this
        /// block, so a Nitro search error reaches the page as the matching query code.
        /// </summary>
        public const string QUERY_RECORDS_FAILED = "1000";
        public const string JS_ERR_CONNECT_MISSING_PARAMS = "1003";
        public const string QUERY_RECORDS_INVALID_OBJECT = "1010";
        public const string QUERY_RECORDS_OBJECT_INACCESSIBLE = "1011";
        public const string QUERY_RECORDS_FIELDS_INACCESSIBLE = "1021";
        public const string QUERY_RECORDS_INVALID_WHERE_CLAUSE = "1030";
        public const string QUERY_RECORDS_INVALID_SORT_FIELD = "1041";
        public const string QUERY_RECORDS_INVALID_SORT_ORDER = "1042";
        /// <summary>
        /// The code of NitroErrorCode.RecordSearchError, sent when the query gave no data.
        /// </summary>
        public const string JS_ERR_NO_TABLE = "1070";
        public const string JS_ERR_ACCT_PDRP_NOT_ACCESSIBLE = "1071";

        public const string GET_DATA_FOR_OBJECT_INVALID_OBJECT = "1110";
        public const string GET_DATA_FOR_OBJECT_INACCESSIBLE = "1111";
        public const string GET_DATA_FOR_OBJECT_UNSUPPORTED_PREVIEW = "1112";
        public const string JS_ERR_GET_DATA_FOR_OBJECT_INACCESSIBLE_FIELDS = "1121";
        public const string JS_ERR_GET_DATA_FOR_OBJECT_INACCESSIBLE_RECORDIDS = "1131";

        public const string SAVE_OBJECT_FAILED = "1200";
        public const string JS_ERR_SAVE_OBJECT_INACCESSIBLE_IDNUMBER = "1231";
        /// <summary>
        /// Its value is its own name, so a number passed to setError never reaches it; the numbered
        /// date-time code is 0028.
        /// </summary>
        public const string JS_ERR_SAVE_OBJECT_INVALID_DATE_TIME_FORMAT = "JS_ERR_SAVE_OBJECT_INVALID_DATE_TIME_FORMAT";

        public const string LAUNCH_APPROVED_EMAIL_NO_ACCOUNT = "1302";

        public const string NEW_RECORD_FAILED = "1400";
        public const string NEW_RECORD_NO_OBJECT = "1402";
        public const string JS_ERR_NEW_RECORD_MISSING_PARAM = "1404";
        public const string JS_ERR_NEW_RECORD_NOT_CREATABLE = "1405";
        public const string NEW_RECORD_NOT_PERMITTED = "1406";
        public const string JS_ERR_NEW_RECORD_INVALID_OBJECT = "1410";
        public const string JS_ERR_NEW_RECORD_OBJECT_INACCESSIBLE = "1411";
        public const string JS_ERR_NEW_RECORD_FIELD_INACCESSIBLE = "1421";
        public const string JS_ERR_NEW_RECORD_RECORD_NOT_FOUND = "1422";
        public const string JS_ERR_NEW_RECORD_RECORD_TYPE_NOT_FOUND = "1424";
        public const string JS_ERR_UNSUPPORTED_FIELD_NAMES = "1425";

        public const string VIEW_RECORD_FAILED = "1500";
        public const string VIEW_RECORD_NO_OBJECT = "1502";
        public const string JS_ERR_VIEW_RECORD_MISSING_PARAM = "1504";
        public const string JS_ERR_VIEW_RECORD_NOT_CREATABLE = "1505";
        public const string VIEW_RECORD_NOT_PERMITTED = "1506";
        public const string JS_ERR_VIEW_RECORD_INVALID_OBJECT = "1510";
        public const string JS_ERR_VIEW_RECORD_OBJECT_INACCESSIBLE = "1511";
        public const string JS_ERR_VIEW_RECORD_FIELD_INACCESSIBLE = "1521";
        public const string JS_ERR_VIEW_RECORD_RECORD_NOT_FOUND = "1522";

        /// <summary>
        /// Its message is the first argument as given; ExternalServiceJavaScriptHelper raises client
        /// failures (1703) this way.
        /// </summary>
        public const string JS_ERR_QUERY_RESULTS_TOO_LARGE = "1703";

        /// <summary>
        /// Like the next code, the value is the name itself, and the message table is keyed by that
        /// name.
        /// </summary>
        public const string JS_ERR_NO_SESSION_ID = "JS_ERR_NO_SESSION_ID";
        public const string NO_INTERNET_CONNECTION = "NO_INTERNET_CONNECTION";
    }
}
