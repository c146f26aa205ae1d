namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Errors of the Nitro record search (queryVDSRecord). Each value is the number of the ApiJsError
    /// code whose message the page gets; HelperResult passes at most the one argument named beside it.
    /// </summary>
    public enum NitroErrorCode
    {
        /// <summary>The object is not a Nitro object (argument: object name).</summary>
        InvalidObjectNameForSearch = 1010,
        /// <summary>Fields the object does not have (arguments: the field names).</summary>
        InvalidFieldsSelectForSearch = 1021,
        /// <summary>A sort field the object does not have (argument: the field).</summary>
        InvalidFieldsOrderForSearch = 1041,
        /// <summary>A sort order other than asc/desc (argument: the order).</summary>
        InvalidOrderTypeInOrderByForSearch = 1042,
        /// <summary>The query gave no data (no argument).</summary>
        RecordSearchError = 1070,
    }
}
