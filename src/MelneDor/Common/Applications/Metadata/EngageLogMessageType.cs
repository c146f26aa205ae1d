/*
 * Kinds of engage log message that UploadLog accepts. They cover durations and metrics for sync,
 * search, media, updates and key messages, and failures in sync, remote CLM, Zoom init,
 * presentation URLs and call reporting. Unknown is the zero default.
 */
namespace MelneDor.Common.Applications.Metadata;

public enum EngageLogMessageType
{
    Unknown,
    UpsertDurationWindows,
    SearchMetrics,
    QueryRecordRunTime,
    KeyMessageNormalViewWindows,
    KeyMessagePresentViewWindows,
    AppUpdateDownloadDurationWindows,
    LoadMediaDurationWindows,
    FullSyncDurationWindows,
    IncrementalSyncDurationWindows,
    CallSyncDurationWindows,
    ZoomInitFailed,
    WindowsQuitTime,
    SearchMetricsWindows,
    SendPresentationMetrics,
    PresentationUrlsFailed,
    LaunchClmFromMyInsightsOnline,
    SyncFailed,
    CLM,
    DataGridLoader,
    RemoteClmFailed,
    RemoteClmInviteOnlyFailed,
    SkellyMetadata,
    MediaLibrary_AdvancedSearch,
    AdvancedSearchCompleted,
    PRESENTATION_LIST_DETAILS,
    BadData,
    CallReporting_Failure
}
