/*
 * Two static factory methods create the browser controls used by the player. Each returns a new
 * browser only when the browser selector reports that the WebView2 runtime is installed, and
 * returns null otherwise. Any exception is logged and also produces null, so callers must handle a
 * null browser.
 */
using ClmPlayer.Browser;
using ClmPlayer.Utils;
using Tortenex.CrmDesktop.Common.Interfaces.Services;


namespace ClmPlayer.Factory
{
    public class BrowserFactory
    {
        public static ClmPlayerWebBrowser GetBrowser(LogUtils logUtils, IFileSystemService fileSystemService, IPresentModeNavigationControls presentModeNaviControls)
        {
            try
            {
                if (BrowserSelector.GetBrowserSelector().IsWebview2RuntimeInstalled)
                {
                    // Every call builds a fresh environment wrapper from the file system service,
                    // so browsers do not share a wrapper instance.
                    return new WebView2WebBrowser(logUtils, new CoreWebView2EnvironmentWrapper(fileSystemService), fileSystemService, presentModeNaviControls);
                }
                return null;
            }
            catch (System.Exception ex)
            {
                logUtils.WriteException(ex);
                return null;
            }            
        }
        /// <summary>
        /// GetRemoteClmBrowser
        /// </summary>
        public static RemoteClmWebBrowser GetRemoteClmBrowser(LogUtils logUtils, IFileSystemService fileSystemService, IPresentModeNavigationControls presentModeNaviControls)
        {
            try
            {
                if (BrowserSelector.GetBrowserSelector().IsWebview2RuntimeInstalled)
                {
                    // Unlike GetBrowser, the remote browser receives the file system service only
                    // through the environment wrapper.
                    return new RemoteClmWebBrowser(logUtils, new CoreWebView2EnvironmentWrapper(fileSystemService), presentModeNaviControls);
                }
                return null;
            }
            catch (System.Exception ex)
            {
                logUtils.WriteException(ex);
                return null;
            }
        }
    }
}
