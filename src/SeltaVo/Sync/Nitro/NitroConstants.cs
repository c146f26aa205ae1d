namespace SeltaVo.Sync.Nitro
{
    /// <summary>
    /// Process names written to sync logs; other code matches these strings, so keep them
    /// unchanged.
    /// </summary>
    public struct NitroConstants
    {
        /// <summary>
        /// Nitro sync process name for call logs
        /// </summary>
        public const string NITRO_SYNC = "VDS Sync";

        /// <summary>
        /// Nitro sync process name for call logs with errors
        /// </summary>
        public const string NITRO_SYNC_ERROR = "VDS SyncError";

        /// <summary>
        /// Nitro sync process name for call logs with warnings
        /// </summary>
        public const string NITRO_SYNC_WARNING = "VDS SyncWarning";

        /// <summary>
        /// Nitro Sync/Report Type Override
        /// </summary>
        public const string NITRO_SYNC_TYPE = "VDS_vod";
    }

}
