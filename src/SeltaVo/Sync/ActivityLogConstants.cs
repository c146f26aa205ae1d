namespace SeltaVo.Sync
{
    /// <summary>
    /// Titles and texts of the activity-log entries the sync writes.
    /// </summary>
    public static class ActivityLogConstants
    {
        public const string SYNC = "Sync";
        public const string SYNC_ERROR = "SyncError";
        public const string DESCRIPTION_ERROR_SENDING_LOG = "Error sending activity log";
        public const string DESCRIPTION_RETRY_SUCCESSFUL = "Retry successful.";
        /// <summary>
        /// Format with the inner exception's message as {0}.
        /// </summary>
        public const string INNER_EXCEPTION_MESSAGE = "Inner exception: {0}";
        public const string URI = "URI: ";
        public const string TITLE_SEND_VTRANS_ZIP_FILES = "SendVTransZipFiles: ";
        public const string MOVE_V_TRANS_TO_PROCESSED = "MoveVTransToProcessed";
    }
}
