// Stand-in for Squirrel (the Squirrel / Clowd.Squirrel updater, not served): IUpdateManager, UpdateManager,
// EasyModeMixin. This build has no update server and no Squirrel installer: an update check reports no
// release to apply, and there is nothing to download or apply.
using System.Diagnostics;

namespace Squirrel
{
    public interface IUpdateManager : IDisposable
    {
        Task<UpdateInfo> CheckForUpdate();

        /// <summary>The installed version, or null when the app was not installed by the updater.</summary>
        SemanticVersion CurrentlyInstalledVersion();

        Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload);

        Task<string> ApplyReleases(UpdateInfo updateInfo, Action<int> progress);
    }

    public class UpdateManager : IUpdateManager
    {
        private readonly string _updateUrlOrPath;

        public UpdateManager(string urlOrPath)
        {
            _updateUrlOrPath = urlOrPath;
        }

        public Task<UpdateInfo> CheckForUpdate()
        {
            // No release feed is read: the check finds no release, so nothing is offered.
            return Task.FromResult(UpdateInfo.Create(null, Enumerable.Empty<ReleaseEntry>(), PackagesDirectory()));
        }

        public SemanticVersion CurrentlyInstalledVersion() => null;

        public Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload)
        {
            if (releasesToDownload?.Any() == true)
            {
                throw new InvalidOperationException("No update server in this build: release packages cannot be downloaded from " + _updateUrlOrPath);
            }

            return Task.CompletedTask;
        }

        public Task<string> ApplyReleases(UpdateInfo updateInfo, Action<int> progress)
        {
            if (updateInfo?.ReleasesToApply?.Any() == true)
            {
                throw new InvalidOperationException("No updater in this build: releases cannot be applied.");
            }

            progress?.Invoke(100);
            return Task.FromResult(AppContext.BaseDirectory);
        }

        /// <summary>Starts the app again with its arguments and ends this process.</summary>
        public static void RestartApp()
        {
            Process.Start(new ProcessStartInfo(Environment.ProcessPath, Environment.GetCommandLineArgs().Skip(1)) { UseShellExecute = false });
            Environment.Exit(0);
        }

        /// <summary>Starts a process that waits for this one to exit and then starts the app again.</summary>
        public static Task<Process> RestartAppWhenExited()
        {
            int pid = Environment.ProcessId;
            string exe = Environment.ProcessPath;
            ProcessStartInfo waiter = OperatingSystem.IsWindows()
                ? new ProcessStartInfo("powershell.exe", new[]
                {
                    "-NoProfile", "-NonInteractive", "-Command",
                    $"Wait-Process -Id {pid} -ErrorAction SilentlyContinue; Start-Process -FilePath '{exe.Replace("'", "''")}'"
                })
                : new ProcessStartInfo("/bin/sh", new[]
                {
                    "-c", $"while kill -0 {pid} 2>/dev/null; do sleep 0.2; done; exec \"$0\"", exe
                });
            waiter.UseShellExecute = false;
            waiter.CreateNoWindow = true;
            return Task.FromResult(Process.Start(waiter));
        }

        public void Dispose()
        {
        }

        // The updater keeps its packages in "packages" beside the app folder.
        private static string PackagesDirectory()
            => Path.Combine(Directory.GetParent(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))?.FullName ?? AppContext.BaseDirectory, "packages");
    }

    public static class EasyModeMixin
    {
        /// <summary>Checks, downloads and applies in one go; returns the release the app is on afterwards.</summary>
        public static async Task<ReleaseEntry> UpdateApp(this IUpdateManager updateManager, Action<int> progress = null)
        {
            UpdateInfo updateInfo = await updateManager.CheckForUpdate().ConfigureAwait(false);
            progress?.Invoke(33);
            await updateManager.DownloadReleases(updateInfo.ReleasesToApply).ConfigureAwait(false);
            progress?.Invoke(66);
            await updateManager.ApplyReleases(updateInfo, null).ConfigureAwait(false);
            progress?.Invoke(100);
            return updateInfo.FutureReleaseEntry;
        }
    }
}
