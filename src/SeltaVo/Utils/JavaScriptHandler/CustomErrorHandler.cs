namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Callback failure states of the metadata script commands; each value is the error number
    /// (MyInsightsJavaScriptHelpers.setError) whose message fits the arguments passed with it.
    /// </summary>
    public static class CustomErrorHandler
    {
        public enum CallBackStatus
        {
            JsExcetpionErr = 0,
            JsInvaidArgumentErr = 2,
            JsInvalidSObjectName = 10,
        }
    }
}
