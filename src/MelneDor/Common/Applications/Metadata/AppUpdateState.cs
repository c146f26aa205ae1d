namespace MelneDor.Common.Applications.Metadata;

/// <summary>
/// Optional moves to Confirmed or Declined through the update service.
/// </summary>
public enum AppUpdateState
{
    None,
    Required,
    Optional,
    OptionalConfirmed,
    OptionalDeclined,
    // The installed version may no longer run (forced log-out): the update is installed without a prompt.
    Leaked,
    // An update has been applied; launch links then only bring the window forward (AppInitService).
    Done,
    // The media library's update banner and download-all button watch these (UpdateService itself reports
    // Required/Optional).
    IsDownloadingUpdate,
    IsInstallPending,
    // An update is available that is not required: UpdateService's Optional.
    UpdateAvailable = Optional,
    UPDATE_AVAILABLE = UpdateAvailable
}
