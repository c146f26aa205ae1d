namespace SeltaVo.Sync
{
    /// <summary>
    /// This enumerates the various types of syncs the app can perform.
    /// </summary>
    public enum SyncType
    {
        /// <summary>
        /// Only get the metadata from the org.
        /// This is typically performed to refresh the metadata
        /// </summary>
        MetadataOnly = 0,

        /// <summary>
        /// Sends data up to the org and pulls data down from the org
        /// </summary>
        Sync = 1,

        /// <summary>
        /// Clear out local metadata and data and replaces it with all the data from the org.
        /// This will replace offline edits and unsent transactions and will clear the sent transactions log
        /// </summary>
        FullRefresh = 2,

        /// <summary>
        /// Deletes and table data and replaces that data with data from the org.
        /// Clears the transaction queue and will not clear the sent transaction log
        /// </summary>
        DataRefresh = 3,

        /// <summary>
        /// Same as Sync but it will not upload errors and usage data
        /// </summary>
        AutoSend = 4,

        /// <summary>
        /// The sync type MobileTransactionContext passes when it clears the upload stamps of call reports.
        /// </summary>
        small = 5,

        /// <summary>
        /// Names the sync code uses for the kinds above: a full refresh (forced, user-started or
        /// first-time) replaces metadata and data, a replace (realignment) replaces data only.
        /// </summary>
        SYNC_REFRESH = FullRefresh,
        FULL_REFRESH = FullRefresh,
        FORCED = FullRefresh,
        Full = FullRefresh,
        FullSync = FullRefresh,
        SYNC_REPLACE = DataRefresh,
        REALIGNED = DataRefresh,
        SYNC_UPDATE = MetadataOnly,
        INCREMENTAL = Sync,
        Refresh = Sync,
        AUTO_SEND = AutoSend,

        /// <summary>
        /// Metadata request of a full refresh before the transactions are sent: neither refresh nor update.
        /// </summary>
        EMPTY = 6,

        /// <summary>
        /// A change of the user's data filter.
        /// </summary>
        FILTER = 7,

        /// <summary>
        /// Transactions stamped as submitted before they are sent.
        /// </summary>
        SUBMITTED = 8,

        /// <summary>
        /// An upload only (no download): the auto send, which skips call reports rejected with 501V unless submitted
        /// (checkForResend reads it as MobileTransactionUtils and CallReport read AutoSend).
        /// </summary>
        Upload = AutoSend,

        /// <summary>
        /// The automatic (background) upload of a single context.
        /// </summary>
        Automatic = 10,

        /// <summary>
        /// Upload made by the auto sync download: a failing status stops its retries.
        /// </summary>
        AutoSyncDownload = 11,

        /// <summary>
        /// Real-time sync of the update queue: RealtimeSyncUtilsWorker sends it through CommFunc.AutoSend, as AutoSend.
        /// </summary>
        RealTime = AutoSend
    }
}
