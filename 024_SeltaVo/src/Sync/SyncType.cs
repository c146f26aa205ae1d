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
        small = 5
    }
}
