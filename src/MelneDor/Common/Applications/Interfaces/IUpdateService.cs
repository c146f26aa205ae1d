/*
 * Checks for, downloads and installs app updates. It exposes the update state, available version,
 * download time and whether the first check finished. UpdateAppAsync reports int progress through
 * an optional callback, and optional updates are confirmed or declined. The service is
 * IDisposable.
 */
using System.Diagnostics;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Services;

namespace MelneDor.Common.Applications.Interfaces;

public interface IUpdateService : IDisposable
{
    AppUpdateState AppUpdateState { get; }
    bool IsInitialCheckComplete { get; }
    Version VersionAvailable { get; }
    Task<ExecResult> UpdateAppAsync(Action<int> progressCallback = null);
    Task<bool> CheckForUpdatesAsync();
    void ConfirmOptionalUpdate();
    void DeclineOptionalUpdate();
    void CallOrMeetingEnded();
    void RestartApp();
    Task<Process> RestartAppWhenExitedAsync();
    Task UpdatePaths(string CDNUrl);
    Task<bool> DeleteLocalPackages();
    DateTime? UpdateDownloadTime { get; }
}
