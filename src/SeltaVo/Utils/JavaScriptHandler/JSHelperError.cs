namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Error numbers for the request helpers (MyInsightsJavaScriptHelpers.setError).
    /// </summary>
    public static class JSHelperError
    {
        public static class BigFragments
        {
            public const int UNEXPECTED_EXCEPTION = 0;
            public const int MISSING_PARAMETER = 2;
            public const int TIMEOUT = 4;
            public const int BAD_CONFIG_PAYLOAD = 5;
            /// <summary>The message is the first argument as given.</summary>
            public const int CLIENT_EXCEPTION = 1703;
        }
    }
}
