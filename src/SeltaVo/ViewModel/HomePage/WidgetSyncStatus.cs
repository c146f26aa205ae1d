namespace SeltaVo.ViewModel.HomePage
{
    /// <summary>
    /// The state the sync widget shows.
    /// </summary>
    public enum WidgetSyncStatus
    {
        SyncComplete,
        SyncInProgress,
        PendingChanges,
        PendingChangesWarn,
        NoInternetWarn,
        Errors
    }
}
