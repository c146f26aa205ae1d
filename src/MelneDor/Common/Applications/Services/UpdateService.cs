/*
 * Tracks whether the app has an update and drives the update process through Squirrel's
 * UpdateManager. CheckForUpdatesAsync queries the release feed and a minimum-version file
 * together. It reuses a downloaded package whose size and SHA1 match, and otherwise clears the
 * packages folder and downloads. It then stores the result and chooses an AppUpdateState on the UI
 * dispatcher. UpdateAppAsync, ConfirmOptionalUpdate, DeclineOptionalUpdate and CallOrMeetingEnded
 * change that state on the dispatcher under the same one-slot semaphore. UpdatePaths rebuilds the
 * manager when a new base URL changes the stored paths, and then starts a new check.
 */
using CommonServiceLocator;
using Newtonsoft.Json;
using Squirrel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo;
using SeltaVo.Service;
using SeltaVoBase.Support;
using CancellationToken = System.Threading.CancellationToken;
using Tortenex.CrmDesktop.Common.Models;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// Implements both the update service and the state provider, so listeners observe
    /// AppUpdateState and IsInitialCheckComplete through the change notifications inherited from
    /// NotifyBase.
    /// </summary>
    public class UpdateService : NotifyBase, IUpdateService, IDisposable, IAppUpdateStateProvider
    {
        #region Fields

        /// <summary>
        /// Becomes true in the finally block of every CheckForUpdatesAsync call, including calls
        /// that skipped the check because another one was running.
        /// </summary>
        private bool _IsInitialCheckComplete;
        private AppUpdateState _AppUpdateState;
        private Uri _MinVersionUri;
        private readonly ILogWrapper _Logger;
        private IUpdateManager _UpdateManager;
        /// <summary>
        /// Counts the callers currently inside CheckForUpdatesAsync. Only the caller that raises it
        /// from 0 to 1 performs the check.
        /// </summary>
        private int _UpdateCheckLock = 0;
        /// <summary>
        /// Holds the result of the last check. UpdateDownloadTime, VersionAvailable and
        /// UpdateAppAsync read it. It is written only on the dispatcher while the semaphore is
        /// held.
        /// </summary>
        private IAppUpdateInfo _AppUpdateInfo;
        /// <summary>
        /// This one-slot semaphore serialises the dispatcher lambdas that read or write the update
        /// state. Each holder releases it in a finally block, so a throwing lambda cannot block
        /// later ones.
        /// </summary>
        SemaphoreSlim _stateSemaphoreSlim = new SemaphoreSlim(1, 1);

        #endregion Fields

        #region Properties

        public bool IsInitialCheckComplete
        {
            get { return _IsInitialCheckComplete; }

            // Raises the notification on every assignment, even when the value does not change.
            set
            {
                _IsInitialCheckComplete = value;
                RaisePropertyChanged(nameof(IsInitialCheckComplete));
            }
        }

        public AppUpdateState AppUpdateState
        {
            get { return _AppUpdateState; }

            set
            {
                // Raises the notification only when the value changes. CallOrMeetingEnded depends
                // on this and sets None before restoring a state so that listeners see two
                // changes.
                if (_AppUpdateState != value)
                {
                    _AppUpdateState = value;
                    RaisePropertyChanged(nameof(AppUpdateState));
                }
            }
        }

        /// <summary>
        /// Stays null until a check stores a result. During a check it is set to the newest write
        /// time among the .nupkg files in the packages folder.
        /// </summary>
        public DateTime? UpdateDownloadTime => _AppUpdateInfo?.UpdateTime;

        /// <summary>
        /// Returns null before the first check, or when the stored result has no future release
        /// entry.
        /// </summary>
        public Version VersionAvailable => _AppUpdateInfo?.UpdateInfo?.FutureReleaseEntry?.Version?.Version;

        private Uri MinVersionUri
        {
            get { return _MinVersionUri; }

            set
            {
                _MinVersionUri = value;
                _Logger.Info($"UpdateService.MinVersionUri: {_MinVersionUri}");
            }
        }

        IAppSettingsService AppSettingsService { get; }
        IFileSystemService FileSystemService { get; }

        #endregion

        public UpdateService(ILogWrapper logger, IAppSettingsService appSettingsService, IFileSystemService fileSystemService)
        {
            _Logger = logger.ThrowIfNull();
            AppSettingsService = appSettingsService.ThrowIfNull();
            FileSystemService = fileSystemService.ThrowIfNull();

            // Any exception from building the URI or the manager is logged and swallowed, so
            // construction succeeds. MinVersionUri and _UpdateManager may then remain null until
            // UpdatePaths assigns them.
            try
            {
                // A blank URL leaves MinVersionUri null. GetMinimumRequiredVersionAsync then
                // returns its default data.
                if (!string.IsNullOrWhiteSpace(AppSettingsService.AppSettingsProvider.MinimumVersionFileUrl))
                    MinVersionUri = new Uri(AppSettingsService.AppSettingsProvider.MinimumVersionFileUrl);

                _UpdateManager = CreateUpdateManager(AppSettingsService.AppSettingsProvider.UpdatePath);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
        }

        /// <summary>
        /// Each call creates a new manager pointed at the given path. The caller owns the old
        /// instance: UpdatePaths disposes it before replacing it, and Dispose releases the current
        /// one.
        /// </summary>
        private IUpdateManager CreateUpdateManager(string updatePath)
        {
            _Logger.Info("Creating new UpdateManager pointing to: " + updatePath);
            return new UpdateManager(updatePath);
        }

        public async Task<bool> CheckForUpdatesAsync()
        {
            _Logger.Info("CheckForUpdatesAsync - Start");
            bool retVal = false;

            try
            {
                // This guard prevents overlapping checks. For two concurrent calls, the first sees
                // 1 and runs. The second sees 2, skips straight to finally, decrements back to 1
                // and returns false. The first call later decrements to 0.
                if (Interlocked.Increment(ref _UpdateCheckLock) == 1)
                {
                    _Logger.Info($"Checking for app updates. IsInitialCheckComplete: {IsInitialCheckComplete}");

                    // always update to latest
                    // Get the latest version info even if the installed version is newer than
                    // what's available. In that case, we want to display this new version info
                    // in the update dialog but not update the user.
                    // This makes sure we always see the latest update instead of the next update.

                    IAppUpdateInfo appUpdateInfo = null;

                    // With a debugger attached, the feed and minimum-version file are not
                    // contacted. The fake response is built from the entry assembly's name and
                    // version.
                    if (Debugger.IsAttached)
                    {
                        _Logger.Info("Debugger attached, creating fake update.");
                        appUpdateInfo = CreateFakeResponse(); // else no update being detected
                    }
                    else
                    {
                        try
                        {
                            var appRootDir = new DirectoryInfo(FileSystemService.AppRootFolder);
                            // The packages folder is a sibling of the app root folder. For an app
                            // root X\app-1.0, it is X\packages.
                            var packagesDir = new DirectoryInfo(Path.Combine(appRootDir.Parent.FullName, "packages"));
                            _Logger.Info($"CheckForUpdatesAsync appRootDir={appRootDir.FullName}, packagesDir={packagesDir.FullName}");

                            // Both tasks start before the await, so the feed query and the
                            // minimum-version read run concurrently.
                            var minVersionTask = GetMinimumRequiredVersionAsync();
                            var updateTask = _UpdateManager.CheckForUpdate();
                            await Task.WhenAll(minVersionTask, updateTask);

                            // Version.Parse throws if the minimum version text is not a valid
                            // version, and the catch below then substitutes the fake response. The
                            // installed version comes from Squirrel, or from the entry assembly
                            // when Squirrel reports none.
                            appUpdateInfo = new AppUpdateInfo(updateTask.Result, Version.Parse(minVersionTask.Result.MinimumVersion), _UpdateManager.CurrentlyInstalledVersion()?.Version ?? Assembly.GetEntryAssembly().GetName().Version);

                            _Logger.Info($"Current<{appUpdateInfo?.UpdateInfo?.CurrentlyInstalledVersion}> Future<{appUpdateInfo.UpdateInfo.FutureReleaseEntry}> UpdatePath<{appUpdateInfo.UpdateInfo.PackageDirectory}>");

                            _Logger.Info($"IsUpdateAvailable={appUpdateInfo.IsUpdateAvailable}, IsUpdateRequired={appUpdateInfo.IsUpdateRequired}");

                            if (appUpdateInfo.IsUpdateAvailable)
                            {
                                var lastUpdateFound = DateTime.Now;
                                // The highest version among the releases to apply decides which
                                // package file name is checked for an earlier download.
                                var lastRelease = appUpdateInfo.UpdateInfo.ReleasesToApply.OrderBy(x => x.Version).Last();
                                // The size is in whole kilobytes, truncated by integer division.
                                // Two files of 3,500,000 and 600,000 bytes give 4,100,000 / 1024 =
                                // 4003.
                                var size = appUpdateInfo.UpdateInfo.ReleasesToApply.Sum(x => x.Filesize)/1024;

                                var startDl = DateTime.Now;
                                _Logger.Info($"New Update is available. Version: {lastRelease.Version}");

                                var releasesFile = new FileInfo(Path.Combine(packagesDir.FullName, lastRelease.Filename));
                                // The download is skipped only when the newest package file exists
                                // with the expected length and its hex SHA1 equals the release
                                // entry's hash. The string comparison is ordinal, so the letter
                                // case must also match.
                                if (releasesFile.Exists && releasesFile.Length == lastRelease.Filesize && lastRelease.SHA1 == GenerateSHA1(releasesFile.FullName))
                                {
                                    _Logger.Info("Update already downloaded.");
                                }
                                else
                                {
                                    // clear existing packages
                                    FileSystemService.ClearDirectoryExcept(packagesDir.FullName, "RELEASES");

                                    // update
                                    await _UpdateManager.DownloadReleases(appUpdateInfo.UpdateInfo.ReleasesToApply).ConfigureAwait(false);
                                    // Before downloading, everything in the packages folder except
                                    // RELEASES was cleared, so partial or stale packages do not
                                    // stay next to the new ones.
                                    _Logger.Info("Update downloaded.");
                                }


                                // Set the UpdateTime to the creation time of the most recent update package.
                                var packages = packagesDir.GetFiles("*.nupkg");
                                // Every .nupkg in the folder is scanned, whether it was just
                                // downloaded or reused, and UpdateTime keeps the latest
                                // LastWriteTime. If there are no packages, it stays null.
                                foreach (var package in packages)
                                {
                                    if (appUpdateInfo.UpdateTime == null || appUpdateInfo.UpdateTime < package.LastWriteTime)
                                        appUpdateInfo.UpdateTime = package.LastWriteTime;
                                }

                                // log 
                                var endTs = DateTime.Now;
                                // The upload service is resolved from the global service locator
                                // at this point. The message carries the size in KB plus two
                                // durations in seconds, formatted invariantly with three decimals.
                                var engageLogUploadService = ServiceLocator.Current.GetInstance<IEngageLogUploadService>();
                                engageLogUploadService.UploadLog(Applications.Metadata.EngageLogMessageType.AppUpdateDownloadDurationWindows, RunTimeInfo.GetSystemInfoString(), size.ToString(CultureInfo.InvariantCulture), ((endTs - startDl).TotalSeconds).ToString("0.000", CultureInfo.InvariantCulture), ((endTs - lastUpdateFound).TotalSeconds).ToString("0.000", CultureInfo.InvariantCulture), null, null);
                            }
                            else
                                _Logger.Info("No updates available.");
                        }
                        catch (System.Exception ex)
                        {
                            // Any failure here, including a bad minimum version or a missing
                            // parent folder, is logged. The result is replaced by a fake response,
                            // which uses the entry assembly version for the current, next and
                            // minimum versions.
                            _Logger.Error(ex);
                            appUpdateInfo = CreateFakeResponse(); // else no update being detected
                        }
                    }

                    // The result is stored and the state chosen on the UI thread inside the
                    // semaphore, the same as every other state change in this class.
                    await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
                    {
                        try
                        {
                            await _stateSemaphoreSlim.WaitAsync();
                            _AppUpdateInfo = appUpdateInfo;
                            // Required takes precedence over Optional, and Optional over None. A
                            // new Optional result does not overwrite OptionalDeclined, so a
                            // declined prompt stays declined. It does replace OptionalConfirmed.
                            // None and Required always replace the current state.
                            var newState = _AppUpdateInfo.IsUpdateRequired ? AppUpdateState.Required :
                            _AppUpdateInfo.IsUpdateAvailable ? AppUpdateState.Optional : AppUpdateState.None;
                            // 1st: we have just detected an update
                            // 2nd: user has previously declined the update, we don't want to show the modal immediately 
                            // we detect that the decline update is the same thats being offered
                            if (newState != AppUpdateState.Optional || AppUpdateState != AppUpdateState.OptionalDeclined)
                                AppUpdateState = newState;

                            _Logger.Info($"CheckForUpdatesAsync FinalDecision AppUpdateState={AppUpdateState}");
                        }
                        finally
                        {
                            _stateSemaphoreSlim.Release();                            
                        }
                    });

                    // True means this caller actually ran the check, even when the result came
                    // from the fake response after an error.
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                //Fail silently
            } finally
            {
                _Logger.Info("CheckForUpdatesAsync - Finsih");
                // Set for skipped, failed and successful calls alike, so waiters are released
                // after any attempt finishes.
                IsInitialCheckComplete = true;
                Interlocked.Decrement(ref _UpdateCheckLock);
            }
            return retVal;
        }
        /// <summary>
        /// Reads the first line of a fixed local file, trims it and parses it as a version. A
        /// missing file, an empty file, an unparsable line or any I/O exception gives null.
        /// </summary>
        private Version FakeMinimumVersionFromTestFile()
        {
            string filePath = @"C:\temp\testversion.txt";
            try
            {
                var firstLine = File.ReadLines(filePath).FirstOrDefault();
                var line = firstLine?.Trim();
                if (Version.TryParse(line,  out Version parsed))
                    return parsed;
                return null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Builds both paths from a base URL. For a base B/ the trailing slash is removed, giving
        /// update path B/vaultcrm and minimum-version file B/vaultcrm/MinimumVersion.json. A null
        /// or empty base does nothing.
        /// </summary>
        public async Task UpdatePaths(string CDNUrl)
        {

            if (string.IsNullOrEmpty(CDNUrl))
            {
                return;
            }
            try
            {

                // Only one trailing slash is removed, so B// becomes B/ and produces B//vaultcrm.
                if (CDNUrl.EndsWith("/"))
                {
                    CDNUrl = CDNUrl.Substring(0, CDNUrl.Length - 1);
                }


                string newUpdatePath = CDNUrl + "/vaultcrm";
                string newMinFile = newUpdatePath + "/MinimumVersion.json";

                _Logger.Info($"UpdatePaths newMinFile={newMinFile}, newUpdatePath={newUpdatePath}");
                _Logger.Info($"UpdatePaths AppSetting: UpdatePath={AppSettingsService.AppSettingsProvider.UpdatePath}, MinimumVersionFileUrl={AppSettingsService.AppSettingsProvider.MinimumVersionFileUrl}");

                bool hasUpdate = false;
                // Each stored path is compared separately. A change to either one makes hasUpdate
                // true and triggers the rebuild below.
                if (newUpdatePath != AppSettingsService.AppSettingsProvider.UpdatePath)
                {
                    AppSettingsService.AppSettingsProvider.UpdatePath = newUpdatePath;
                    hasUpdate = true;
                }
                if (newMinFile != AppSettingsService.AppSettingsProvider.MinimumVersionFileUrl)
                {
                    AppSettingsService.AppSettingsProvider.MinimumVersionFileUrl = newMinFile;
                    hasUpdate = true;
                }
                _Logger.Info($"UpdatePaths Latest AppSetting: UpdatePath={AppSettingsService.AppSettingsProvider.UpdatePath}, MinimumVersionFileUrl={AppSettingsService.AppSettingsProvider.MinimumVersionFileUrl}");
                _Logger.Info($"UpdatePaths hasUpdate={hasUpdate}");
                // The order matters. The URI is refreshed first, the old manager is disposed
                // before its replacement is created, and the settings are saved. The new check
                // then runs against the new manager and URI.
                if (hasUpdate)
                { 
                    MinVersionUri = new Uri(AppSettingsService.AppSettingsProvider.MinimumVersionFileUrl);
 
                    if (_UpdateManager != null)
                    {
                        _UpdateManager.Dispose();
                        _UpdateManager = null;
                    }

                    _UpdateManager = CreateUpdateManager(AppSettingsService.AppSettingsProvider.UpdatePath);

                    await AppSettingsService.SaveSettingsAsync();
                   
                    // The returned task is not awaited. UpdatePaths completes after saving while
                    // the check continues, and CheckForUpdatesAsync logs its own errors.
                    CheckForUpdatesAsync();
                    
                }
            }
            catch (Exception ex)
            {
                // Failures from URI parsing, manager creation or saving are logged and not
                // rethrown. Settings changed before the failure keep their new values in memory.
                _Logger.Error("Error Updating application paths", false);
                _Logger.Error(ex);
            }
        }

        /// <summary>
        /// Deletes only the .nupkg files in the sibling packages folder, on the thread pool.
        /// Returns true when the folder is missing or every file was deleted. Returns false if any
        /// deletion throws, in which case files deleted before the failure stay deleted.
        /// </summary>
        public async Task<bool> DeleteLocalPackages()
        {
            bool retVal = true;
            var appRootDir = new DirectoryInfo(FileSystemService.AppRootFolder);
            var packagesDir = new DirectoryInfo(Path.Combine(appRootDir.Parent.FullName, "packages"));
            if (packagesDir.Exists)
                await Task.Run(() =>
                {
                    try
                    {
                        // clear existing packages 
                        var packages = packagesDir.GetFiles("*.nupkg");
                        foreach (var package in packages)
                            package.Delete();
                    }
                    catch (Exception ex)
                    {
                        retVal = false;
                        _Logger.Error(ex);
                    }
                });
            return retVal;
        }

        /// <summary>
        /// Return the version number from the minimum version file as a string.
        /// </summary>
        /// <returns></returns>
        async Task<MinimumAppVersionData> GetMinimumRequiredVersionAsync()
        {
            // This fallback is returned unchanged when no URI is set, when the content is blank,
            // or when any step below throws.
            MinimumAppVersionData retVal = new MinimumAppVersionData("1.1.1.1", "01/01/2001"); // if file not found
            try
            {
                if (MinVersionUri != null)
                {
                    string fileContents = null;
                    // For a file URI the content is read from disk. A missing file throws into the
                    // catch below, which leaves the fallback in place.
                    if (MinVersionUri.IsFile)
                    {
                        if (File.Exists(MinVersionUri.AbsolutePath))
                            fileContents = File.ReadAllText(MinVersionUri.AbsolutePath);
                        else
                        {
                            throw new FileNotFoundException("Can't find minimum version file.", MinVersionUri.AbsolutePath);
                        }
                    }
                    else
                        fileContents = await ReadMinVersionFromWebAsync();

                    // Now check if string empty and attempt to convert
                    if (!string.IsNullOrWhiteSpace(fileContents))
                    {
                        // The deserialized object is returned even when its MinimumVersion does
                        // not parse. The error is only logged here, and Version.Parse in
                        // CheckForUpdatesAsync then throws into that method's catch.
                        retVal = JsonConvert.DeserializeObject<MinimumAppVersionData>(fileContents);
                        Version nextPossibleVersion;
                        if (!Version.TryParse(retVal.MinimumVersion, out nextPossibleVersion))
                        {
                            _Logger.Error("Unable to parse minimum required version file: " + fileContents, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                // Failure silently
            }
            _Logger.Info($"GetMinimumRequiredVersionAsync: {retVal}.");
            return retVal;
        }

        /// <summary>
        /// Any exception from the request or from reading the body is logged and turned into null,
        /// which the caller treats as blank content.
        /// </summary>
        async Task<string> ReadMinVersionFromWebAsync()
        {
            string retVal = null;

            try
            {
                var response = await HttpClientInstanceAuto.Instance.GetAsync(MinVersionUri.AbsoluteUri);
                retVal = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                _Logger.Info($"Error getting min ver from {MinVersionUri?.AbsoluteUri}.");
                _Logger.Error(ex);
                //Fail silent
            }
            return retVal;
        }

        /// <summary>
        /// Copies the stored result and resets the state to None on the dispatcher under the
        /// semaphore, and only then applies releases. A check that finishes meanwhile cannot change
        /// the data used for this attempt.
        /// </summary>
        public async Task<ExecResult> UpdateAppAsync(Action<int> progressCallback = null)
        {
            _Logger.Info($"Updating app to {_AppUpdateInfo?.UpdateInfo?.ReleasesToApply?.OrderBy(x => x.Version)?.Last()?.Version}.");

            // Only use new data for this attempt to update. If there is new data downloaded
            // `UpdateApp` api will automatically use it. This solves the issues where the
            // CurrentlyInstalledVersion does not seem to get updated.
            IAppUpdateInfo appUpdateInfo = null;
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
            {
                try
                {
                    await _stateSemaphoreSlim.WaitAsync();
                    appUpdateInfo = this._AppUpdateInfo;
                    AppUpdateState = AppUpdateState.None;
                }
                finally
                {
                    _stateSemaphoreSlim.Release();
                }
            });
            // When there is nothing to apply, the method returns this default value, and neither
            // Success nor Failure is assigned.
            var retVal = default(ExecResult);
            try
            {
                if (appUpdateInfo?.UpdateInfo?.ReleasesToApply?.Any() == true)
                {
                    // First applies the releases already downloaded for the stored result.
                    // Squirrel's UpdateApp then checks, downloads and applies again through the
                    // same manager and reports progress to the callback.
                    await _UpdateManager.ApplyReleases(appUpdateInfo.UpdateInfo, null).ConfigureAwait(false);
                    await EasyModeMixin.UpdateApp(_UpdateManager, progressCallback).ConfigureAwait(false);

                    // The same moment is kept in local time in RunTimeInfo and saved in settings
                    // as UTC.
                    var dateTime = DateTime.Now;
                    RunTimeInfo.UpdateComplete = dateTime;
                    await SetApplicationUpgradedDateTimeUTC(dateTime);
                    retVal = ExecResult.Success;

                    _Logger.Info("Application has been updated to newer version.");
                }
            }
            catch (Exception ex)
            {
                retVal = ExecResult.Failure;
                _Logger.Error(ex);
            }
            return retVal;
        }

        /// <summary>
        /// The dispatcher task is not awaited, so the state becomes OptionalConfirmed later on the
        /// UI thread, after this method has returned.
        /// </summary>
        public void ConfirmOptionalUpdate()
        {
            DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
            {
                try
                {
                    await _stateSemaphoreSlim.WaitAsync();
                    AppUpdateState = AppUpdateState.OptionalConfirmed;
                }
                finally
                {
                    _stateSemaphoreSlim.Release();
                }
            });
        }

        /// <summary>
        /// The declined version is saved before the state changes. CheckForUpdatesAsync does not
        /// overwrite OptionalDeclined with Optional. The save call is not awaited.
        /// </summary>
        public void DeclineOptionalUpdate()
        {
            if (this.VersionAvailable != null)
            {
                AppSettingsService.AppSettingsProvider.DeclinedUpdateVersion = this.VersionAvailable;
                AppSettingsService.SaveSettingsAsync();
            }

            DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
            {
                try
                {
                    await _stateSemaphoreSlim.WaitAsync();
                    AppUpdateState = AppUpdateState.OptionalDeclined;
                }
                finally
                {
                    _stateSemaphoreSlim.Release();
                }
            });
        }

        /// <summary>
        /// Re-raises the current Optional or Required state by switching to None and back. The
        /// setter ignores an assignment of the same value, so this produces two notifications that
        /// let listeners show the prompt again. Other states are left unchanged.
        /// </summary>
        public void CallOrMeetingEnded()
        {
            DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
            {
                try
                {
                    await _stateSemaphoreSlim.WaitAsync();
                    if (AppUpdateState == AppUpdateState.Optional || AppUpdateState == AppUpdateState.Required)
                    {
                        var oldState = AppUpdateState;
                        AppUpdateState = AppUpdateState.None;
                        AppUpdateState = oldState;
                    }
                }
                finally
                {
                    _stateSemaphoreSlim.Release();
                }
            });
        }

        /// <summary>
        /// Calls Squirrel's static restart, so it does not depend on the instance's current
        /// manager.
        /// </summary>
        public void RestartApp()
        {
            UpdateManager.RestartApp();
        }

        public async Task<Process> RestartAppWhenExitedAsync()
        {
            return await UpdateManager.RestartAppWhenExited();
        }

        #region IDisposable

        /// <summary>
        /// Releases only the current update manager, which may be null if construction failed.
        /// </summary>
        public void Dispose()
        {
            _UpdateManager?.Dispose();
        }

        #endregion IDisposable

        #region Helper Methods


        /// <summary>
        /// Reads the whole file into memory and returns uppercase hex without separators. For
        /// example, the bytes AB 0F give AB-0F from BitConverter, which becomes AB0F.
        /// </summary>
        private string GenerateSHA1(string filePath)
        {
            // This should be the equivalent of: 
            // $sha1 = [BitConverter]::ToString((New-Object -TypeName System.Security.Cryptography.SHA1CryptoServiceProvider).ComputeHash($zip)) -replace '-'
            //
            using (var stream = new SHA1CryptoServiceProvider())
            {
                return BitConverter.ToString(stream.ComputeHash(File.ReadAllBytes(filePath))).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// If saving throws, the previous value is put back, so the in-memory setting does not keep
        /// a time that was not saved.
        /// </summary>
        private async Task SetApplicationUpgradedDateTimeUTC(DateTime dateTime)
        {
            var existed = AppSettingsService.AppSettingsProvider.LastAppUpgradedDatetime;
            try
            {
                AppSettingsService.AppSettingsProvider.LastAppUpgradedDatetime = dateTime.ToUniversalTime();
                await AppSettingsService.SaveSettingsAsync();
            }
            catch (Exception ex)
            {
                AppSettingsService.AppSettingsProvider.LastAppUpgradedDatetime = existed;
                _Logger.Error("SetApplicationUpgradedDateTime Exception:" + ex, false);
            }
        }

        /// <summary>
        /// Uses the argument's minimum version when it parses, and otherwise the entry assembly
        /// version. The current entry and the single next entry are parsed from release lines built
        /// from the assembly name, with the assembly version and the minimum version respectively.
        /// </summary>
        AppUpdateInfo CreateFakeResponse(MinimumAppVersionData minimumAppVersion = null)
        {
            var asm = Assembly.GetEntryAssembly().GetName();
            var minVersion = minimumAppVersion?.MinimumVersion;

            // If no version set set it fo the current version
            Version minimumVersion, nextVersionValue;
            minimumVersion = Version.TryParse(minVersion, out nextVersionValue) ? nextVersionValue : asm.Version;

            _Logger.Info($"Creating fake update response. Min: {minimumVersion} Next: {minimumVersion}");

            // Mock / Fake data, used for debugging
            var mock = ReleaseEntry.ParseReleaseEntry($"0000000000000000000000000000000000000000 {asm.Name}-{asm.Version}-full.nupkg 0000000");
            var next = ReleaseEntry.ParseReleaseEntry($"0000000000000000000000000000000000000000 {asm.Name}-{minimumVersion}-full.nupkg 0000000");

            return new AppUpdateInfo(UpdateInfo.Create(mock, new List<ReleaseEntry> { next }, "https://updates.example/404"), minimumVersion, asm.Version);
        }
        #endregion
    }
}
