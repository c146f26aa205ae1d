using SeltaVo.Service;

namespace SeltaVo.ViewModel.SettingsPane
{
    /// <summary>
    /// Field positions in one activity log line split on ActivityLog.Delimiter. A line holds 14
    /// fields (timestamp, vault, tenant, user id, user name, app version, process, object name,
    /// description, five parameters), each followed by the delimiter (ActivityLogWorker).
    /// </summary>
    public enum ActivityFieldLayout
    {
        LOG_TIME_STAMP = ActivityLog.TIMESTAMP_INDEX,
        LOG_PARENT_ACTIVITY_ID = ActivityLog.PROCESS_INDEX,
        LOG_ACTIVITY = ActivityLog.DESCRIPTION_INDEX,
        LOG_FIELDS_TOTAL = 14
    }
}
