namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Error numbers for MyInsightsJavaScriptHelpers.setError; each is the number of the ApiJsError
    /// code whose message fits the arguments the callers pass.
    /// </summary>
    public static class JavaScriptHandlerError
    {
        public const int INVALID_FUNCTION_CALL = 0;
        public const int MISSING_RECORD_FIELD = 2;
        public const int OBJECT_NOT_CREATEABLE = 11;
        public const int INVALID_TARGET_FIELD = 21;
        public const int UNSUPPORTED_NULL_OPERATION = 24;
        public const int UNSUPPORTED_FIELD_TYPE = 25;
        public const int MAX_LENGTH_EXCEEDED = 26;
        public const int INVALID_VALUE_FOR_FIELD = 27;
        public const int INVALID_RECORD_ID = 31;
        /// <summary>Location services are off: "No Access Granted".</summary>
        public const int GEO_LOCATION_API_ERROR = 61;
        /// <summary>Location services have no connection: "Location Unavailable".</summary>
        public const int GEO_LOCATION_API_TIMEOUT = 62;
    }
}
