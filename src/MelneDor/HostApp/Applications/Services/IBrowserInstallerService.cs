/*
 * Drives the WebView2 runtime install. It reports whether an install is running or finished,
 * starts one with a meeting flag, lets callers await it, and calls back through spinner-hiding and
 * install-finished delegates set by callers.
 */
using ClmPlayer.Browser;
using System.Threading.Tasks;

namespace MelneDor.HostApp.Applications.Services {
    public interface IBrowserInstallerService 
    {
        bool IsInstalling { get; }
        bool IsWebView2RuntimeInstalled{ get; }

        IBrowserSelector BrowserSelector { get; set; }
        BrowserInstallerService.HideInstallSpinnerDelegate HideInstallSpinner { get; set; }
        BrowserInstallerService.ShowMediaLibraryDelegate InstallFinished { get; set; }

        Task StartWebView2RuntimeInstall(bool isMeeting);
        Task WaitForInstallerToFinish();
        bool IsValidWindowsVersion();
    }
}
