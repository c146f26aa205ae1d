/*
 * Decides whether the player can use a WebView2 runtime: either a fixed-version runtime found on
 * disk, or an installed runtime whose version string is at least 86.0.664.37. The answer is
 * computed once through the environment wrapper and cached in a nullable flag. ClearCache resets
 * that flag so the next read checks again. Version strings are split by a regular expression into
 * four numeric parts, which are compared part by part against the constants. GetBrowserSelector
 * creates a single shared instance the first time it is called.
 */
using ClmPlayer.Utils;
using CommonServiceLocator;
using System;
using System.Text.RegularExpressions;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace ClmPlayer.Browser
{
    public class BrowserSelector : IBrowserSelector
    {
        public const int WEBVIEW2_MIN_MAJOR_VERSION = 86;
        public const int WEBVIEW2_MIN_MINOR_VERSION = 0;
        public const int WEBVIEW2_MIN_PATCH_VERSION = 664;
        public const int WEBVIEW2_MIN_BUILD_VERSION = 37;

        private static IBrowserSelector _instance = null;
        private readonly ILogUtils _logUtils = null;
        private readonly ICoreWebView2EnvironmentWrapper _coreWebView2EnvironmentWrapper = null;
        /// <summary>
        /// Null means not yet checked; otherwise it holds the result of isWebview2RuntimeInstalled
        /// until ClearCache resets it.
        /// </summary>
        private bool? _isWebview2Installed = null;

        public bool IsWebview2RuntimeInstalled
        {
            get
            {
                // Only the first read, or the first read after ClearCache, calls into the wrapper;
                // later reads return the stored value.
                if (!_isWebview2Installed.HasValue)
                {
                    _isWebview2Installed = isWebview2RuntimeInstalled();
                }

                return _isWebview2Installed.Value;
            }
        }

        //Constructor
        public BrowserSelector(ILogUtils logUtils, ICoreWebView2EnvironmentWrapper coreWebView2EnvironmentWrapper)
        {
            _logUtils = logUtils;
            _coreWebView2EnvironmentWrapper = coreWebView2EnvironmentWrapper;
        }

        private bool isWebview2RuntimeInstalled()
        {
            // if fixed version webview2 is enabled, we always return true because we need 
            // to use the fixed version of webview2 runtime which is included inside the CLMs.
            if (_coreWebView2EnvironmentWrapper.IsFixedVersionEnabled())
                return true;

            return isValidWebview2Version(availableWebview2BrowserVersionString);
        }

        /// <summary>
        /// Any exception from the wrapper is logged and turned into null, which
        /// isValidWebview2Version reports as not installed.
        /// </summary>
        private string availableWebview2BrowserVersionString
        {
            get
            {
                try
                {
                    return _coreWebView2EnvironmentWrapper.GetAvailableBrowserVersionString();
                }
                catch (Exception ex)
                {
                    _logUtils.Error("Unable to use WebView2: " + ex.Message);
                }

                return null;
            }
        }

        /// <summary>
        /// Builds the shared instance on the first call, resolving IFileSystemService from
        /// ServiceLocator.Current, so the locator must be configured before then; later calls
        /// return that same object.
        /// </summary>
        public static IBrowserSelector GetBrowserSelector()
        {
            if (null == _instance)
                _instance = new BrowserSelector(new LogUtils(), new CoreWebView2EnvironmentWrapper(ServiceLocator.Current.GetInstance<IFileSystemService>()));

            return _instance;
        }

        public void ClearCache()
        {
            _isWebview2Installed = null;
        }
      
        /// <summary>
        /// Returns true only when the parsed version is at or above the minimum; it returns false
        /// for an empty string, a string the pattern cannot match (all groups empty), a non-numeric
        /// or empty part, or any thrown exception.
        /// </summary>
        private bool isValidWebview2Version(string version)
        {
            try
            {
                if (String.IsNullOrEmpty(version))                    
                    return false;

                var reg = new Regex(@"(\d*)[.](\d*)[.](\d*)[.](\d*)");
                var result = reg.Match(version);

                var installedMajor = result.Groups[1].Value;
                var installedMinor = result.Groups[2].Value;
                var installedPatch = result.Groups[3].Value;

                // some versions do not have build, like 86.0.635.threshold2-experimental
                var installedBuild = result.Groups.Count == 5 ? result.Groups[4].Value : "0";

                int intMajor = 0, intMinor = 0, intPatch = 0, intBuild = 0;
                // if any segment is null or we cannot convert to int, return false
                if (String.IsNullOrEmpty(installedMajor) || String.IsNullOrEmpty(installedMinor) || String.IsNullOrEmpty(installedPatch) || String.IsNullOrEmpty(installedBuild))
                    return false;

                if (!(Int32.TryParse(installedMajor, out intMajor) && Int32.TryParse(installedMinor, out intMinor) && Int32.TryParse(installedPatch, out intPatch) && Int32.TryParse(installedBuild, out intBuild)))
                    return false;


                // check major
                if (intMajor > WEBVIEW2_MIN_MAJOR_VERSION)  // greater than minimum version
                    return true;
                if (intMajor == WEBVIEW2_MIN_MAJOR_VERSION)
                {
                    if (intMinor > WEBVIEW2_MIN_MINOR_VERSION)  // means it is bigger than min version
                        return true;
                    else if (intMinor == WEBVIEW2_MIN_MINOR_VERSION)
                    {
                        // check patch
                        if (intPatch > WEBVIEW2_MIN_PATCH_VERSION) // bigger than min version
                            return true;
                        else if (intPatch == WEBVIEW2_MIN_PATCH_VERSION)
                        {
                            return intBuild >= WEBVIEW2_MIN_BUILD_VERSION;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logUtils.WriteException(ex);
            }

            return false;
        }
    }
}
