/*
 * Hosts remote CLM content in a WinUI WebView2 control. It builds the CoreWebView2 runtime with a
 * fixed set of command-line switches and passes navigation and web-message events to callers
 * through delegate properties. The constructor creates the control and hooks
 * CoreWebView2Initialized. Init then starts environment creation and EnsureCoreWebView2Async in
 * the background. Once the core exists, the ready handler wires core events, applies settings,
 * injects the navigation-controls script and raises BrowserReady. Web messages are first offered
 * to the present-mode navigation controls, and only those they do not accept reach
 * WebMessageReceived; Dispose detaches handlers and closes the control.
 */
using ClmPlayer.Utils;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Factory;
using Tortenex.CrmDesktop.WinHandles;
using Tortenex.CrmDesktop.WinHandles.Interfaces;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;
using Windows.System;
using CommonExceptionHandler = MelneDor.Common.ExceptionHandler;

namespace ClmPlayer.Browser;
public class RemoteClmWebBrowser
{
    protected readonly LogUtils _logger;
    protected IPresentModeNavigationControls _presentModeNaviControls;
    private const string WEBVIEW2_POSTMESSAGE_FUNCTION_NAME = "window.chrome.webview.postMessage";
    private const string WEBVIEW_POSTMESSAGE_FUNCTION_NAME = "window.external.notify";
    private const string WEBVIEW_POSTMESSAGE_FUNCTION_NAME1 = "window.parent.postMessage";
    private const string DISABLE_WEB_SECURITY_OPTION = "--disable-web-security";
    private const string DISABLE_AUTOPLAY_POLICY_GESTURE_REQUIRED = "--autoplay-policy=no-user-gesture-required";
    private const string DISABLE_GPU = "--disable-gpu";
    /// <summary>
    /// Holds the last value passed to NavigateToUrl, including null.
    /// </summary>
    private string _url;
    private CoreWebView2Environment? _CoreWebView2Environment;
    private ICoreWebView2EnvironmentWrapper _coreWebView2EnvironmentWrapper;

    /// <summary>
    /// The constructor sets this to a WebView2, and WebView2Browser casts it back. After Dispose
    /// sets it to null the cast yields null, so the null-conditional checks in other methods skip
    /// their work.
    /// </summary>
    public FrameworkElement Browser { get; protected set; }
    public WebView2 WebView2Browser => (WebView2)Browser;
    public event EventHandler BrowserReady;
    /// <summary>
    /// Set by the owner and invoked from the core event handlers below. Unset delegates are skipped
    /// through null-conditional invocation.
    /// </summary>
    public ClmPlayerWebBrowser.NavigationStartingDelegate NavigationStarting { get; set; }
    public ClmPlayerWebBrowser.NavigationCompletedDelegate NavigationCompleted { get; set; }
    public ClmPlayerWebBrowser.WebMessageReceivedDelegate WebMessageReceived { get; set; }

    public RemoteClmWebBrowser(LogUtils logger, ICoreWebView2EnvironmentWrapper coreWebView2EnvironmentWrapper, IPresentModeNavigationControls presentModeNaviControls)
    {
        _logger = logger;
        _presentModeNaviControls = presentModeNaviControls;
        _coreWebView2EnvironmentWrapper = coreWebView2EnvironmentWrapper;

        var webview2 = new WebView2();
        // Removing before adding keeps at most one subscription. The same pattern is used for
        // every handler attached in this class.
        webview2.CoreWebView2Initialized -= WebView2Browser_CoreWebView2Ready;
        webview2.CoreWebView2Initialized += WebView2Browser_CoreWebView2Ready;
        Browser = webview2;
    }

    public virtual void Init()
    {
        // The task is discarded, so callers do not wait for initialization. initAsync catches and
        // logs its own exceptions, and readiness is signalled later through BrowserReady.
        _ = initAsync();
    }

    private async Task initAsync()
    {
        try
        {
            string? browserExecutableFolder = null;
            // With the fixed-version runtime, the user data folder is cleaned up first and the
            // runtime path from FilePathHelpers is used. Otherwise the folder stays null, which
            // lets WebView2 use the installed runtime.
            if (_coreWebView2EnvironmentWrapper.IsFixedVersionEnabled())
            {
                _coreWebView2EnvironmentWrapper.CleanUpUserDataFolder();
                browserExecutableFolder = FilePathHelpers.WebView2FixedVersionRuntimePath;
            }
            _CoreWebView2Environment = await GetEnvironment(browserExecutableFolder);

            var webview2 = WebView2Browser;
            // The control is initialized with the environment returned by IWebView2Helper.
            // Completion of EnsureCoreWebView2Async raises CoreWebView2Initialized, which runs
            // WebView2Browser_CoreWebView2Ready.
            var env = await ServiceLocator.Current.GetInstance<IWebView2Helper>().GetUserDataFolderAgnosticEnvironment();
            await webview2.EnsureCoreWebView2Async(env);

        }
        catch (Exception e)
        {
            _logger.WriteException(e);
        }
    }

    /// <summary>
    /// Static, so other code can create an environment with the same switches and user data folder
    /// path.
    /// </summary>
    public static async Task<CoreWebView2Environment> GetEnvironment(string? browserExecutableFolder)
    {
        var webview2Options = new CoreWebView2EnvironmentOptions();

        // Switches are joined with single spaces, for example "--disable-web-security
        // --autoplay-policy=no-user-gesture-required --disable-gpu" when the GPU is disabled.
        webview2Options.AdditionalBrowserArguments = string.Join(" ", GetWebView2Params());

        return await CoreWebView2Environment.CreateWithOptionsAsync(browserExecutableFolder, FilePathHelpers.WebView2UserDataFolderPath, webview2Options);
    }

    private static object _argsLock = new();
    private static List<string> _args;
    /// <summary>
    /// Builds the list lazily under a lock and returns the same shared instance on every call. Any
    /// change a caller makes to it is therefore seen by all later callers in the process.
    /// </summary>
    public static List<string> GetWebView2Params()
    {
        lock (_argsLock)
        {
            if (_args == null)
            {
                //initialize command line options
                _args = new List<string>()
                {
                    DISABLE_WEB_SECURITY_OPTION,
                    DISABLE_AUTOPLAY_POLICY_GESTURE_REQUIRED,
                };

                // The hardware-acceleration decision is read only when the list is first built. A
                // later settings change does not alter the switches during this process.
                if (!UseHardwareAccelerationWhenAvailable())
                {
                    var logger = ServiceLocator.Current.GetInstance<ILogWrapper>();
                    logger.Info("Disabled GPU in WebView2.");
                    _args.Add(DISABLE_GPU);
                }
            }

            return _args;
        }
    }

    /// <summary>
    /// Reads the cached setting. When HardwareAcceleration is null, it asks ShouldDisableGPU once
    /// and stores the inverse, so later calls return the stored value. Example: ShouldDisableGPU
    /// returns true, false is stored, and GetWebView2Params adds --disable-gpu.
    /// </summary>
    public static bool UseHardwareAccelerationWhenAvailable()
    {
        var appSettingsService = ServiceLocator.Current.GetInstance<IAppSettingsService>();

        if (appSettingsService.AppSettingsProvider.HardwareAcceleration == null)
        {
            var info = appSettingsService.ShouldDisableGPU();
            appSettingsService.AppSettingsProvider.HardwareAcceleration = new HardwareAccelerationInfo()
            {
                UseHardwareAccelerationWhenAvailable = !info
            };
        }

        return appSettingsService.AppSettingsProvider.HardwareAcceleration.UseHardwareAccelerationWhenAvailable;
    }

    private void Browser_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // The modifier state must equal Menu exactly, so only Alt+Left is swallowed, while
        // Alt+Shift+Left passes through. Alt+Left is the usual browser Back shortcut.
        if (VirtualKey.Left == e.Key && VirtualKeyModifiers.Menu == Tortenex.CrmDesktop.DisplayFunctions.Keyboard.GetModifierKeys())
        {
            e.Handled = true;
        }
    }

    public virtual void Dispose()
    {
        try
        {
            // After a first Dispose the control is null, so a repeated call does nothing.
            if (WebView2Browser != null)
            {
                WebView2Browser.CoreWebView2Initialized -= WebView2Browser_CoreWebView2Ready;
                Browser.KeyDown -= Browser_KeyDown;
                // CoreWebView2 is null when Dispose runs before initialization completed. In that
                // case only the control-level handlers are removed.
                if (WebView2Browser.CoreWebView2 != null)
                {
                    WebView2Browser.CoreWebView2.WebResourceRequested -= CoreWebView2_WebResourceRequested;
                    WebView2Browser.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                    WebView2Browser.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                    WebView2Browser.CoreWebView2.NavigationStarting -= CoreWebView2_NavigationStarting;
                    WebView2Browser.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
                }

                WebView2Browser.Close();
                Browser = null;
            }
        }
        catch (Exception ex)
        {
            _logger.WriteException(ex);
        }
    }

    public virtual void Refresh()
    {
        try
        {
            WebView2Browser?.Reload();
        }
        catch (Exception ex)
        {
            _logger.Error(ex.Message);
        }
    }

    public virtual FrameworkElement GetBrowserFrameworkElement()
    {
        return WebView2Browser;
    }

    public virtual void NavigateToUrl(string url)
    {
        try
        {
            if (WebView2Browser != null)
            {
                _url = url;
                // A null url shows about:blank. A malformed url makes the Uri constructor throw,
                // which is logged, but _url has already been updated by then.
                if (_url == null)
                {
                    WebView2Browser.Source = new Uri("about:blank");
                }
                else
                {
                    WebView2Browser.Source = new System.Uri(_url);
                }
            }
        }
        catch (Exception e)
        {
            _logger.WriteException(e);
        }
    }

    public virtual void ShowDevTools()
    {
        try
        {
            // Before initialization CoreWebView2 is null. The resulting exception is caught and
            // logged.
            WebView2Browser?.CoreWebView2.OpenDevToolsWindow();
        }
        catch (System.Exception e)
        {
            _logger.Error("ShowDevTools error: " + e.Message);
        }
    }

    public virtual async Task<object?> ExecuteScriptAsync(string script)
    {
        try
        {
            // Yields the script's result as the JSON-encoded string from ExecuteScriptAsync. Any
            // failure is logged, and null is returned instead.
            return await WebView2Browser?.CoreWebView2?.ExecuteScriptAsync(script);
        }
        catch (Exception e)
        {
            _logger.WriteException(e);
        }
        return null;
    }

    private void handleWebMessageReceived(string req)
    {
    }

    private bool isPdfUri(string uri)
    {
        // The match is a case-insensitive suffix check, so "a.PDF" matches but "a.pdf?x=1" does
        // not.
        return !string.IsNullOrEmpty(uri) && uri.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// A string posted from the page arrives in WebMessageAsJson quoted and escaped. For example
    /// "{\"a\":1}" becomes {"a":1}. Trim removes every leading and trailing quote, not just one
    /// pair. Null or empty input is returned unchanged.
    /// </summary>
    public static string PrepRequest(string req)
    {
        if (string.IsNullOrEmpty(req))
        {
            return req;
        }
        return Regex.Unescape(req.Trim('"'));
    }

    public virtual string getBrowserName()
    {
        return "WebView2";
    }

    public virtual Uri? GetSourceAddress()
    {
        try
        {
            return WebView2Browser?.Source;
        }
        catch (Exception e)
        {
            _logger.WriteException(e);
        }
        return null;
    }

    /// <summary>
    /// Readiness is judged only by the core object existing, independently of whether BrowserReady
    /// has fired.
    /// </summary>
    public virtual bool IsBrowserReady()
    {
        return (WebView2Browser?.CoreWebView2 != null);
    }

    /// <summary>
    /// This is an async void event handler, so everything is caught here. An unhandled exception
    /// would otherwise escape to the synchronization context.
    /// </summary>
    private async void WebView2Browser_CoreWebView2Ready(WebView2 webview2, CoreWebView2InitializedEventArgs args)
    {
        try
        {
            webview2.CoreWebView2.WebResourceRequested -= CoreWebView2_WebResourceRequested;
            webview2.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
            // The "*" filter with context All routes every resource request through
            // WebResourceRequested.
            webview2.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);

            webview2.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
            webview2.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;

            webview2.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
            webview2.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;

            webview2.CoreWebView2.NavigationStarting -= CoreWebView2_NavigationStarting;
            webview2.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
            webview2.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
            webview2.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

            // Dev tools stay enabled for ShowDevTools, and web messages are enabled for the
            // WebMessageReceived path. Context menus, the status bar, zoom controls and the
            // built-in error page are turned off.
            webview2.CoreWebView2.Settings.AreDevToolsEnabled = true;
            webview2.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webview2.CoreWebView2.Settings.IsScriptEnabled = true;
            webview2.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
            webview2.CoreWebView2.Settings.IsWebMessageEnabled = true;
            webview2.CoreWebView2.Settings.IsStatusBarEnabled = false;
            webview2.CoreWebView2.Settings.IsZoomControlEnabled = false;

            Browser.KeyDown -= Browser_KeyDown;
            Browser.KeyDown += Browser_KeyDown;

            // The script is registered for every later document creation. Awaiting it before
            // BrowserReady means pages navigated to after the event already receive it.
            await webview2.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(_presentModeNaviControls.GetRemoteClmInjectableJS());

            BrowserReady?.Invoke(webview2, EventArgs.Empty);
        }
        catch (Exception e)
        {
            _logger.WriteException(e);
        }
    }

    private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        // Callers are notified before any local handling of the completed navigation.
        NavigationCompleted?.Invoke(sender, e);

        if (e.IsSuccess)
        {
            WebView2Browser.Source.IsAboutBlank();
        }
    }

    private string GetDisableFixedSizeScrollbarsInjectableJS()
    {
        // Builds a script that defines and runs a function hiding body overflow and WebKit
        // scrollbars. The inner code uses only single quotes so it fits inside eval's
        // double-quoted string.
        return $"eval(\"{"function DisableScrollbarsCLM(){" +
                       "  document.body.style.overflow = 'hidden';" +
                       "  var style=document.createElement('style'); style.type='text/css'; style.innerHTML='::-webkit-scrollbar{display:none}'; document.getElementsByTagName('body')[0].appendChild(style);" +
                       "}" +
                       "DisableScrollbarsCLM();"
                      }\")";
    }

    private static string GetHTMLPreviewInjectableJS()
    {
        // Builds a script that cancels click, mouse, key, pointer and wheel events in the capture
        // phase and disables pointer events on every element. It also pauses videos, removes their
        // autoplay attribute and pins the body to fill the viewport. Mouse movement is reported to
        // the host as a {command:'mousemove'} web message.
        return $"eval(\"{"function SetupNormalViewEventsCLM(){" +
                       "  document.addEventListener( 'click', CanceEvent, true );" +
                       "  window.addEventListener( 'click', CanceEvent, true );" +
                       "  document.addEventListener( 'mousedown', CanceEvent, true );" +
                       "  document.addEventListener( 'mouseup', CanceEvent, true );" +
                       "  document.addEventListener( 'keydown', CanceEvent, true );" +
                       "  document.addEventListener( 'keyup', CanceEvent, true );" +
                       "  document.addEventListener( 'pointerdown', CanceEvent, true );" +
                       "  document.addEventListener( 'pointermove', CanceEvent, true );" +
                       "  document.addEventListener( 'wheel', CanceEvent, true );" +
                       "  document.querySelectorAll('*').forEach(function(node) { node.style.pointerEvents = 'none'; });" +
                       "  document.querySelectorAll('video').forEach(function(node) { node.removeAttribute('autoplay'); node.pause(); });" +
                       "  document.body.style['position'] = 'fixed';" +
                       "  document.body.style.margin = '0px';" +
                       "  document.body.style.top = '0px';" +
                       "  document.body.style.left = '0px';" +
                       "  document.body.style.height = '100%';" +
                       "  document.body.style.width = '100%';" +
                       "  document.body.style.cursor = 'default';" +
                       "  document.addEventListener( 'mouseover', " +
                       "function (e) {e.target.style.cursor='default'}, true );" +
                       "  document.addEventListener( 'mousemove', function (e) {window.chrome.webview.postMessage( JSON.stringify({ command: 'mousemove' }) );}, true );" +
                       "}" +
                       "function CanceEvent( e ){" +
                       "  e.stopPropagation();" +
                       "  e.preventDefault();" +
                       "  return false;" +
                       "}" +
                       "SetupNormalViewEventsCLM();"
                      }\")";
    }

    private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        NavigationStarting?.Invoke(sender, e);
    }

    private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
    }

    private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
    }

    private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            // A null argument or an empty message ends handling here, and nothing is forwarded.
            var req = e?.WebMessageAsJson;
            if (string.IsNullOrEmpty(req))
            {
                return;
            }

            // Messages accepted by the navigation controls are consumed and never reach
            // WebMessageReceived.
            if (IsNavigationalRequest(PrepRequest(req)))
            {
                return;
            }

            WebMessageReceived?.Invoke(sender, e);
        }
        catch (Exception ex)
        {
            _logger.WriteException(ex);
        }
    }

    /// <summary>
    /// Returns true only when ProcessNaviJSRequest reports success. If it throws, the exception is
    /// logged and false is returned, so the message continues to the WebMessageReceived
    /// subscribers.
    /// </summary>
    protected bool IsNavigationalRequest(string request)
    {
        try
        {
            var success = _presentModeNaviControls.ProcessNaviJSRequest(request);
            if (success)
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            _logger.WriteException(ex);
        }
        return false;
    }
}
