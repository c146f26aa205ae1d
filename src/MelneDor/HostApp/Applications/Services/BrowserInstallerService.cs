/*
 * Downloads the WebView2 runtime bootstrapper into the app root folder, runs it with elevation,
 * and reports the end of the install through two delegate properties. StartWebView2RuntimeInstall
 * starts an asynchronous download. The download-completed handler either reports failure or
 * launches the installer along with a one-second DispatcherTimer that polls the browser selector.
 * Either the process Exited event or a poll that finds the runtime calls installFinished, which
 * stops the timer, deletes the installer and raises the callbacks. The fields _isInstalling,
 * _isMeeting, _client and _installProcess carry this state between the event handlers.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ClmPlayer.Browser;
using Microsoft.Win32;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Views.Features;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Wrappers;

namespace MelneDor.HostApp.Applications.Services
{
    public class BrowserInstallerService : IBrowserInstallerService
    {
        #region Constants

        public const string WEBVIEW2_SILENT_INSTALL_ARGS = "/silent /install";
        public const string WEBVIEW2_INSTALLER_FILENAME = "MicrosoftEdgeWebView2RuntimeInstaller.exe";
        public const string WINDOWS_VERSION_SUB_KEY = @"SOFTWARE\Wow6432Node\Microsoft\Windows NT\CurrentVersion";
        public const string WINDOWS_VERSION_PRODUCT_NAME = "ProductName";

        /// <summary>
        /// Each install start fetches the bootstrapper from this address.
        /// </summary>
        private const string WEBVIEW2_BOOTSTAPER_LINK = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";
        /// <summary>
        /// Bounds the WaitForInstallerToFinish loop, which checks once per second, so it waits
        /// roughly 300 seconds at most.
        /// </summary>
        private const int MAX_INSTALL_WAIT_TIME = 300; // seconds

        #endregion

        #region Events

        public delegate void HideInstallSpinnerDelegate();
        /// <summary>
        /// Invoked by installFinished only when the install was not started with isMeeting set.
        /// </summary>
        public HideInstallSpinnerDelegate HideInstallSpinner { get; set; }

        public delegate Task ShowMediaLibraryDelegate();
        /// <summary>
        /// Invoked at the end of every installFinished call, on success or failure; the returned
        /// Task is not awaited.
        /// </summary>
        public ShowMediaLibraryDelegate InstallFinished { get; set; }

        #endregion

        #region Properties

        public IBrowserSelector BrowserSelector
        {
            get { return _browserSelector; }
            set { _browserSelector = value; }
        }
        private IBrowserSelector _browserSelector;

        public bool IsWebView2RuntimeInstalled
        {
            // With no selector assigned this reports true, so callers treat the runtime as
            // present.
            get { return _browserSelector?.IsWebview2RuntimeInstalled ?? true; }
        }

        public bool IsInstalling
        {
            get { return _isInstalling; }
        }

        private string _webview2InstallerPath
        {
            // Rebuilt on each access, so the download target, the launched file and the deleted
            // file are the same path.
            get { return _fileSystemService.BuildPath(_fileSystemService.AppRootFolder, BrowserInstallerService.WEBVIEW2_INSTALLER_FILENAME); }
        }

        #endregion

        #region Members

        private readonly ILogWrapper _logger;
        private readonly IFileSystemService _fileSystemService;
        private readonly ICrmWindowProvider _windowProvider;

        private Process _installProcess;
        private bool _isInstalling;
        /// <summary>
        /// Chooses at finish between hiding the spinner and bringing the root window to the front.
        /// </summary>
        private bool _isMeeting;
        private System.Net.WebClient _client;
        private System.Windows.Threading.DispatcherTimer _installStatusTimer;

        #endregion

        #region Con/Destructors

        public BrowserInstallerService(ILogWrapper logger,
                                      IFileSystemService fileSystemService,
                                      ICrmWindowProvider windowProvider)
        {
            _logger = logger;
            _fileSystemService = fileSystemService;
            _windowProvider = windowProvider;
        }

        #endregion

        #region Install Methods

        /// <summary>
        /// Contains no await, so the returned task completes as soon as the download has been
        /// started; the rest of the install proceeds through event handlers. Exceptions are logged
        /// and not rethrown.
        /// </summary>
        public async Task StartWebView2RuntimeInstall(bool isMeeting)
        {
            try
            {
                _isMeeting = isMeeting;
                _isInstalling = true;
                _logger.Info("Installing WebView2 Runtime");

                // downloadInstaller returns false only when creating the client or starting the
                // download throws; a later download error is handled in
                // Installer_DownloadFileCompleted.
                if (!downloadInstaller())
                {
                    _logger.Info("Unable to download WebView2 installer");
                    installFinished(false);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private bool isInstallerDownloaded()
        {
            return _fileSystemService.FileExists(_webview2InstallerPath);
        }

        private bool downloadInstaller()
        {
            _logger.Info("Downloading WebView2 Installer");

            try
            {
                _client = new System.Net.WebClient();
                // Removing before adding leaves exactly one subscription on this client.
                _client.DownloadFileCompleted -= Installer_DownloadFileCompleted;
                _client.DownloadFileCompleted += Installer_DownloadFileCompleted;
                _client.DownloadFileAsync(new Uri(WEBVIEW2_BOOTSTAPER_LINK), _webview2InstallerPath);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                disposeWebClient();
                return false;
            }

            return true;
        }


        /// <summary>
        /// A download error reports failure; otherwise the installer is launched without the silent
        /// arguments. The finally block disposes the client in both cases, after startInstall has
        /// returned at its first await.
        /// </summary>
        private void Installer_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    _logger.Error("Error downloading WebView2 runtime installer: " + e.Error.Message);
                    installFinished(false);
                }
                else
                {
                    startInstall();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                disposeWebClient();
            }
        }

        private void startTmer()
        {
            try
            {
                // Need to wait until the installer finishes before we can continue
                _installStatusTimer = new System.Windows.Threading.DispatcherTimer();
                _installStatusTimer.Tick += installStatusTimer_Tick;
                _installStatusTimer.Interval = new TimeSpan(0, 0, 1);
                _installStatusTimer.Start();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void stopTimer()
        {
            _installStatusTimer?.Stop();
        }

        private void installStatusTimer_Tick(object sender, EventArgs e)
        {
            if (isInstallComplete())
            {
                installFinished(true);
            }
        }

        /// <summary>
        /// Returns true once _isInstalling is false. Otherwise it clears the selector's cache and
        /// then reads IsWebview2RuntimeInstalled.
        /// </summary>
        private bool isInstallComplete()
        {
            if (!IsInstalling)
                return true;

            _browserSelector.ClearCache();

            return _browserSelector.IsWebview2RuntimeInstalled;
        }

        /// <summary>
        /// The timer starts before the process so polling covers the whole install. Only a true
        /// argument adds the silent arguments, and the call shown uses the default, so the
        /// installer shows its own UI.
        /// </summary>
        private async void startInstall(bool silentInstall = false)
        {
            try
            {
                startTmer();

                _installProcess = new Process() { EnableRaisingEvents = true };

                if (silentInstall)
                    _installProcess.StartInfo.Arguments = WEBVIEW2_SILENT_INSTALL_ARGS;

                _installProcess.StartInfo.FileName = _webview2InstallerPath;
                _installProcess.StartInfo.UseShellExecute = true;
                // With UseShellExecute, the runas verb requests elevation. If the user declines
                // the prompt, Start throws and the catch reports failure.
                _installProcess.StartInfo.Verb = "runas";
                _installProcess.Exited -= installProcess_Exited;
                _installProcess.Exited += installProcess_Exited;
                _installProcess.Start();
                // Brings the root window back to the front on the UI thread once the installer has
                // launched.
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(() => _windowProvider.BringRootToFront());
            }
            catch (Exception e)
            {
                _logger.Error("WebView2 install failed: " + e.Message);
                _logger.Error(e);
                installFinished(false);
            }
        }

        /// <summary>
        /// This event is raised because EnableRaisingEvents is true. Any exit counts as success,
        /// whatever the exit code.
        /// </summary>
        private void installProcess_Exited(object sender, EventArgs e)
        {
            installFinished(true);
        }

        /// <summary>
        /// The timer is stopped first so no further tick reports completion again. Clearing
        /// _isInstalling makes later isInstallComplete calls return true at once. cleanUp then
        /// deletes the installer and unhooks Exited before the callbacks run. The finish time is
        /// recorded in RunTimeInfo.
        /// </summary>
        private async void installFinished(bool isSuccess)
        {
            stopTimer();

            _isInstalling = false;

            cleanUp();

            if (!_isMeeting)
            {
                HideInstallSpinner?.Invoke();
            }
            else
            {
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(() => _windowProvider.BringRootToFront());
            }

            RunTimeInfo.Webview2InstallComplete = DateTime.Now;
            InstallFinished?.Invoke();
        }

        /// <summary>
        /// Polls once per second and stops early when no install is in progress or the runtime is
        /// detected. For example, if the third check succeeds, iTotalSeconds is 2 and no timeout is
        /// logged. Only when all 300 checks fail does the counter reach 300 and log the error. The
        /// selector cache is cleared in every case.
        /// </summary>
        public async Task WaitForInstallerToFinish()
        {
            try
            {
                int iTotalSeconds = 0;
                for (iTotalSeconds = 0; iTotalSeconds < MAX_INSTALL_WAIT_TIME; iTotalSeconds++)
                {
                    if (isInstallComplete())
                        break;

                    await Task.Delay(1000);
                }

                if (iTotalSeconds == MAX_INSTALL_WAIT_TIME)
                {
                    _logger.Error($"Webview2 install timeout. Waited {MAX_INSTALL_WAIT_TIME} seconds");
                }

                _browserSelector.ClearCache();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads ProductName from the Wow6432Node key, falling back to the same path without that
        /// segment. It returns false when the key or value is missing or empty, or when reading
        /// throws.
        /// </summary>
        public bool IsValidWindowsVersion()
        {
            try
            {
                // from a current registry key, get current windows version
                var isValidWindowsVer = (Registry.LocalMachine.OpenSubKey(WINDOWS_VERSION_SUB_KEY)
                                              ?? Registry.LocalMachine.OpenSubKey(WINDOWS_VERSION_SUB_KEY.Replace(@"\Wow6432Node", "")))
                                              ?.GetValue(WINDOWS_VERSION_PRODUCT_NAME)?.ToString();

                if (string.IsNullOrEmpty(isValidWindowsVer))
                {
                    return false;
                }

                //check if current windows version is 8
                Regex regex = new Regex(@"windows\s*8", RegexOptions.IgnoreCase);
                // The pattern also matches prefixes such as "Windows 8.1 Pro", so that returns
                // false, while "Windows 10 Pro" returns true.
                var match = regex.IsMatch(isValidWindowsVer);
                return !match; // if match value is true then windows version is invalid
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return false;
        }

        #endregion

        #region Helper Methods

        private void cleanUp()
        {
            try
            {
                // A delete is attempted only when the file exists; a failed delete is logged and
                // does not stop the unhooking.
                if (isInstallerDownloaded() && !_fileSystemService.DeleteFile(_webview2InstallerPath))
                {
                    _logger.Error("Error cleaning up webview2 installer");
                }

                if (_installProcess != null)
                    _installProcess.Exited -= installProcess_Exited;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Unhooks the handler before disposing, and nulls the field so repeated calls do nothing.
        /// </summary>
        private void disposeWebClient()
        {
            try
            {
                if (_client != null)
                {
                    _client.DownloadFileCompleted -= Installer_DownloadFileCompleted;
                    _client.Dispose();
                    _client = null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        #endregion
    }
}
