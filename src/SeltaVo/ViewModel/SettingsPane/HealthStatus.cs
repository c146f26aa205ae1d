namespace SeltaVo.ViewModel.SettingsPane
{
    /// <summary>
    /// The state of the local database that the database report shows.
    /// </summary>
    public enum HealthStatus
    {
        Unknown,
        Good,
        Healthy,
        No_Tables,
        Temp_Tables_Exist,
        Non_Indexed_Tables_Exist,
        SyncQueueNonEmpty,
        DataRejected,
        NotSafeForUpload
    }
}
