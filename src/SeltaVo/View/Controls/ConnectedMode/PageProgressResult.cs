namespace SeltaVo.View.Controls.ConnectedMode
{
    /// <summary>
    /// Result of a progress operation
    /// </summary>
    public class PageProgressResult
    {
        /// <summary>
        /// construct 
        /// </summary>
        /// <param name="result">true for success result, else failure</param>
        /// <param name="displayMessage">If there is an error and they have a way to retry</param>
        /// <param name="moreData">custom data </param>
        public PageProgressResult(bool result, string displayMessage, object moreData = null)
        {
            // Result alone decides success; DisplayMsg is only used on failure.
            Result = result;
            // Null or empty makes the control fall back to its generic error text.
            DisplayMsg = displayMessage;
            // Not read by the progress control; for the caller's own use.
            MoreData = moreData;
        }
        /// <summary>
        ///  what was the custom display message when there was an error
        /// </summary>
        public string DisplayMsg { get; private set; }
        /// <summary>
        /// Was the result true or false?
        /// </summary>
        public bool  Result { get; private set; }
        /// <summary>
        /// Pass back more data if desired
        /// </summary>
        public object MoreData { get; private set; }
    }
}
