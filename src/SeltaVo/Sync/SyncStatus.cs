namespace SeltaVo.Sync
{
    /// <summary>
    /// Stages of the automatic sync; their names are the process names of its activity-log rows.
    /// </summary>
    public enum SyncStatus
    {
        AutoSync,
        SyncError,
        Completed
    }
}
