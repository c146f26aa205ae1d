namespace SeltaVo.ViewModel.HomePage
{
    /// <summary>
    /// The state the sync status widget shows.
    /// </summary>
    public enum SyncStatus
    {
        NoPendingChanges,
        PendingChanges,
        SyncWarn,
        Errors
    }
}
