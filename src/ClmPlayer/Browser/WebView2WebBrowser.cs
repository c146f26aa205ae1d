/*
 * Hosts web content in a WinUI WebView2 control and connects it to the player's navigation,
 * overlay and page-messaging logic. The constructor creates the control and hooks its
 * initialization event. Init then builds the WebView2 environment and calls
 * EnsureCoreWebView2Async. When the core is ready, the event, setting and script hooks are
 * attached and OnBrowserReady runs. NavigateToUrl records the requested address, which
 * NavigationStarting uses to filter navigations and Refresh uses to restore the page. Pages send
 * messages through postMessage, and they reach WebMessageReceived. OpenOverlay keeps at most one
 * overlay in _vmOverlay and watches IsOverlayOpen so that state is cleared once the overlay
 * closes.
 */
using ClmPlayer.Browser.Interfaces;
using ClmPlayer.Utils;
using ClmPlayer.ViewModel;
using CommunityToolkit.WinUI.Controls;
using CommunityToolkit.WinUI.Controls.Primitives;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Helpers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Views.Main.Controls;
using Visibility = System.Windows.Visibility;
using Windows.Storage.Streams;
using Microsoft.UI.Xaml.Input;
using WinRT;
using Windows.System;
using WinUIEx.Messaging;
using Tortenex.CrmDesktop.DisplayFunctions;
using Windows.Foundation;
using MelneDor.HostApp.Applications.ViewModels.Sync;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;


namespace ClmPlayer.Browser;
/// <summary>
/// Browser implementation whose Browser property always holds a WebView2 until Dispose sets it to
/// null.
/// </summary>
public class WebView2WebBrowser : ClmPlayerWebBrowser
{
    const String WEBVIEW2_POSTMESSAGE_FUNCTION_NAME = "window.chrome.webview.postMessage";
    const String WEBVIEW_POSTMESSAGE_FUNCTION_NAME  = "window.external.notify";

    #region ( private/public variables )

    /// <summary>
    /// Last URL accepted by NavigateToUrl. While it is null, NavigationStarting lets every
    /// navigation through without filtering.
    /// </summary>
    private string                  _url;
    /// <summary>
    /// Source as read back after the last NavigateToUrl. Refresh compares it with the current
    /// Source to choose between reloading and navigating back.
    /// </summary>
    private Uri                     _sourceUri;
    /// <summary>
    /// Environment set by initAsync and handed to the resource helper on every resource request. It
    /// is null until initAsync reaches that step.
    /// </summary>
    private CoreWebView2Environment _CoreWebView2Environment;
    private ICoreWebView2EnvironmentWrapper _coreWebView2EnvironmentWrapper;
    /// <summary>
    /// Read only after a successful navigation in present mode, to decide whether the
    /// scrollbar-hiding script is injected.
    /// </summary>
    private bool                            _disableScrollBars;
    /// <summary>
    /// Subscription to the current overlay's IsOverlayOpen. At most one is live: it is replaced in
    /// OpenOverlay and disposed when the overlay closes or on Dispose.
    /// </summary>
    private IDisposable                     _onOverlayOpenDisposable;


    public WebView2 WebView2Browser
    {
        get => (WebView2)Browser;
    }

    /// <summary>
    /// Returns the backing map directly, so after Dispose this getter yields null.
    /// </summary>
    public ConcurrentDictionary<nint, nint> BrowserPopupsHwnd2MirrorId
    {
        get
        {
            return _browserPopupsHwnd2MirrorId;
        }
    }

    private ConcurrentDictionary<nint, nint> _browserPopupsHwnd2MirrorId = new ConcurrentDictionary<nint, nint>();

    #endregion ( end private/public variables )

    /// <summary>
    /// Removing the handler before adding it keeps a single subscription on the new control.
    /// </summary>
    public WebView2WebBrowser( LogUtils logger, ICoreWebView2EnvironmentWrapper coreWebView2EnvironmentWrapper, IFileSystemService fileSystemService, IPresentModeNavigationControls presentModeNaviControls ) : base( logger, fileSystemService, presentModeNaviControls )
    {
        _coreWebView2EnvironmentWrapper = coreWebView2EnvironmentWrapper;
        Browser                         = new WebView2();
        WebView2Browser.CoreWebView2Initialized -= WebView2Browser_CoreWebView2Ready;
        WebView2Browser.CoreWebView2Initialized += WebView2Browser_CoreWebView2Ready;
    }

    public override void Init()
    {
        base.Init();
        initAsync();
    }

    /// <summary>
    /// With a fixed-version runtime, the user data folder is cleaned and the fixed runtime path is
    /// used; otherwise the folder stays null and the environment uses the installed runtime. The
    /// stored environment is separate from the one passed to EnsureCoreWebView2Async, which comes
    /// from the helper. Failures are only logged, so IsBrowserReady stays false.
    /// </summary>
    private async Task initAsync()
    {
        try
        {
            string browserExecutableFolder = null;
            if (_coreWebView2EnvironmentWrapper.IsFixedVersionEnabled())
            {
                _coreWebView2EnvironmentWrapper.CleanUpUserDataFolder();
                browserExecutableFolder = FilePathHelpers.WebView2FixedVersionRuntimePath;
            }

            _CoreWebView2Environment = await GetEnvironment(browserExecutableFolder);

            var oBrowser = WebView2Browser;
            await oBrowser.EnsureCoreWebView2Async(await ServiceLocator.Current.GetInstance<IWebView2Helper>().GetUserDataFolderAgnosticEnvironment());
            oBrowser = null;
        }
        catch (Exception ex)
        {
            _logger.WriteException( ex );
        }
    }
    
    /// <summary>
    /// Joins the helper's parameters with single spaces, e.g. ["--a", "--b"] becomes "--a --b", and
    /// always uses the shared user data folder path.
    /// </summary>
    public static async Task<CoreWebView2Environment> GetEnvironment( string browserExecutableFolder )
    {
        var options    = new CoreWebView2EnvironmentOptions();
        var addtlParms = string.Join( " ", ServiceLocator.Current.GetInstance<IWebView2Helper>().WebView2Params );
        options.AdditionalBrowserArguments = addtlParms;
        return await CoreWebView2Environment.CreateWithOptionsAsync( browserExecutableFolder, FilePathHelpers.WebView2UserDataFolderPath, options );
    }

    /// <summary>
    /// Runs once the core exists. Every handler is detached before it is attached so that repeated
    /// initialization cannot double-subscribe. The "*" filter with context All routes every request
    /// through WebResourceRequested.
    /// </summary>
    private async void WebView2Browser_CoreWebView2Ready(WebView2 webview2, CoreWebView2InitializedEventArgs args)
    {
        try
        {
            webview2.CoreWebView2.WebResourceRequested -= CoreWebView2_WebResourceRequested;
            webview2.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
            webview2.CoreWebView2.AddWebResourceRequestedFilter( "*", CoreWebView2WebResourceContext.All );
            webview2.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
            webview2.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
            webview2.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
            webview2.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            webview2.CoreWebView2.NavigationStarting -= CoreWebView2_NavigationStarting;
            webview2.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
            webview2.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
            webview2.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

            webview2.CoreWebView2.Settings.AreDevToolsEnabled = true; 
            webview2.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webview2.CoreWebView2.Settings.IsScriptEnabled               = true;
            webview2.CoreWebView2.Settings.IsBuiltInErrorPageEnabled     = false;
            webview2.CoreWebView2.Settings.IsWebMessageEnabled           = true;
            webview2.CoreWebView2.Settings.IsStatusBarEnabled            = false;
            webview2.CoreWebView2.Settings.IsZoomControlEnabled          = false;

            WebView2Browser.KeyDown -= Browser_KeyDown;
            WebView2Browser.KeyDown += Browser_KeyDown;

            // Registered before OnBrowserReady so that every later document defines
            // window.external.notify as a forwarder to postMessage, and pages using that call
            // reach WebMessageReceived.
            await webview2.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync( "eval(\"window.external.notify = function(request) { window.chrome.webview.postMessage(request); };\")" );

            OnBrowserReady(webview2);
        }
        catch ( Exception ex )
        {
            _logger.WriteException( ex );
        }
    }

    /// <summary>
    /// Marks Alt+Left as handled (Menu is the Alt modifier) so the key combination is not acted on
    /// by the page or the control.
    /// </summary>
    private void Browser_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (VirtualKey.Left == e.Key && VirtualKeyModifiers.Menu == Keyboard.GetModifierKeys())
            e.Handled = true;
    }



    /// <summary>
    /// Tears down in this order: the overlay subscription, the control's events, closing the
    /// control, then the API object, the overlay and the popup map. An exception skips the
    /// remaining steps and is logged.
    /// </summary>
    public override void Dispose()
    {
        try
        {
            DisposeOnOverlayOpen();
            if (WebView2Browser != null)
            {
                WebView2Browser.CoreWebView2Initialized -= WebView2Browser_CoreWebView2Ready;
                Browser.KeyDown                         -= Browser_KeyDown;
                if (WebView2Browser.CoreWebView2 != null)
                {
                    WebView2Browser.CoreWebView2.WebResourceRequested -= CoreWebView2_WebResourceRequested;
                    WebView2Browser.CoreWebView2.WebMessageReceived   -= CoreWebView2_WebMessageReceived;
                    WebView2Browser.CoreWebView2.NewWindowRequested   -= CoreWebView2_NewWindowRequested;
                    WebView2Browser.CoreWebView2.NavigationStarting   -= CoreWebView2_NavigationStarting;
                    WebView2Browser.CoreWebView2.NavigationCompleted  -= CoreWebView2_NavigationCompleted;
                }
                WebView2Browser.Close();
                Browser = null;
            }

            TortenexApi?.CleanUp();
            TortenexApi = null;

            OverlayVm?.DeActivate();

            _browserPopupsHwnd2MirrorId?.Clear();
            _browserPopupsHwnd2MirrorId = null;
        }
        catch ( Exception ex )
        {
            _logger.WriteException( ex );
        }
    }

    private void DisposeOnOverlayOpen()
    {
        if (_onOverlayOpenDisposable != null)
        {
            _onOverlayOpenDisposable.Dispose();
            _onOverlayOpenDisposable = null;
        }
    }

    /// <summary>
    /// Any open overlay is closed first. If the page is still at the remembered address, or none
    /// was remembered, it reloads. If the page has moved elsewhere, for example via a link, the
    /// remembered address is restored instead.
    /// </summary>
    public override void Refresh()
    {
        try
        {
            if (_vmOverlay?.IsOverlayOpen == true)
            {
                _vmOverlay?.DeActivate();
            }

            if (WebView2Browser != null)
            {
                if (WebView2Browser.Source == _sourceUri || _sourceUri == null)
                {
                    WebView2Browser?.Reload();
                }
                else
                {
                    WebView2Browser.Source = _sourceUri;
                }
            }
        }
        catch ( Exception ex )
        {
            _logger.Error( ex.Message );
        }
    }

    public override FrameworkElement GetBrowserFrameworkElement()
    {
        return WebView2Browser;
    }

    /// <summary>
    /// The media type is stored even when the URL is rejected. The file system service turns the
    /// path into a Uri, and _sourceUri is read back from Source so that Refresh compares like with
    /// like.
    /// </summary>
    public override void NavigateToUrl( string url, ClmPlayer.ViewModel.MEDIA_TYPE mediaType, bool disableScrollBars = false )
    {
       
      
        try
        {
            _mediaType = mediaType;
            if (isValidUrl(url) && WebView2Browser != null)
            {
                _url = url;
                if (_url == null)
                {
                    WebView2Browser.Source = new Uri("about:blank");
                }
                else
                {
                    _disableScrollBars = disableScrollBars;
                    WebView2Browser.Source = _fileSystemService.UriFromPath(_url);
                }
                _sourceUri = WebView2Browser.Source;
            }
        }
        catch ( Exception ex )
        {
            _logger.WriteException( ex );
        }
    }
    

    /// <summary>
    /// Before the core is ready, CoreWebView2 is null and the call throws; the exception is caught
    /// and its message logged.
    /// </summary>
    public override void ShowDevTools()
    {
        try
        {
            WebView2Browser?.CoreWebView2.OpenDevToolsWindow();
        }
        catch (Exception ex)
        {
            _logger.Error("ShowDevTools error: " + ex.Message);
        }
    }
   
    /// <summary>
    /// Does nothing in Normal mode or while an overlay is open. WhenAnyValue emits the current
    /// value on subscribing, so an overlay that is already closed is cleaned up at once by
    /// OnOverlayOpen. OverlayUpdated fires even if no overlay was created.
    /// </summary>
    public override void OpenOverlay( string uri, VmOverlay.OverlayType overlayType )
    {
        try
        {
            if (PresentMode == ClmPresentState.Normal) 
            {
                return;
            }
            if (_vmOverlay?.IsOverlayOpen == true)
            {
                return;
            }

            switch(overlayType)
            {
                case VmOverlay.OverlayType.pdfJs:
                    // Pauses all videos in the underlying page so they don't keep playing behind
                    // the PDF overlay.
                    WebView2Browser.ExecuteScriptAsync("document.querySelectorAll('video').forEach(function (node) { node.pause(); });");
                    string url = _sharedResourcesHelper?.IsSharedResourcesEnabled() == true ? _sharedResourcesHelper.GetSharedResourceUrl(uri) : uri;
                    _vmOverlay = GetPdfOverlayVm(Browser);
                    _vmOverlay?.OpenOverlay(url);
                    break;
                case VmOverlay.OverlayType.html:
                    _vmOverlay = GetVmWebOverlay(Browser);
                    _vmOverlay?.OpenOverlay(uri);
                    break;
            }

            if (_vmOverlay != null)
            {
                DisposeOnOverlayOpen();

                _onOverlayOpenDisposable = _vmOverlay
                                            .WhenAnyValue( x => x.IsOverlayOpen )
                                            .ObserveOn( RxApp.MainThreadScheduler )
                                            .Subscribe( OnOverlayOpen );
            }
            
            OverlayUpdated?.Invoke();
        }
        catch ( Exception ex )
        {
            _logger.WriteException( ex );
        }
    }

    /// <summary>
    /// Only the closing transition acts. Posting the focus call to the synchronization context runs
    /// it after the current dispatch, once the overlay has gone.
    /// </summary>
    private void OnOverlayOpen( bool isOpen )
    {
        if (!isOpen)
        {
            DisposeOnOverlayOpen();
            _vmOverlay = null;
            OverlayUpdated?.Invoke();

            // hack, need to keep focus on browser after closing overlay
            SynchronizationContext.Current.Post( ( state ) => 
            { 
                WebView2Browser?.Focus( FocusState.Programmatic ); 
            }, null );
        }
    }

    /// <summary>
    /// Returns the JSON-encoded script result. It returns null when the script call fails or the
    /// browser or core is null, because awaiting the resulting null task throws and is caught.
    /// </summary>
    public override async Task<object> ExecuteScriptAsync( string script )
    {
        try
        {
            string result = await WebView2Browser?.CoreWebView2?.ExecuteScriptAsync(script);
            if (result != null)
            {
                return result;
            }
        }
        catch (Exception ex)
        {
            _logger.WriteException(ex);
        }

        return null;
    }

    /// <summary>
    /// Forwards a page message only when it is non-empty, the API object exists and the player is
    /// not in Normal mode. Quotes and escapes are removed first.
    /// </summary>
    private void handleWebMessageReceived(string req)
    {
        try
        {
            if (string.IsNullOrEmpty(req) || TortenexApi == null)
            {
                return;
            }

            if (PresentMode == ClmPresentState.Normal) 
            {
                return;
            }

            TortenexApi.notify(PrepRequest( req ) );
        }
        catch ( Exception ex )
        {
            _logger.WriteException( ex );
        }
    }

    /// <summary>
    /// Case-insensitive suffix test: "a/DOC.PDF" matches, but "a.pdf?x=1" does not.
    /// </summary>
    private bool isPdfUri(string uri)
    {
        return !string.IsNullOrEmpty(uri) && uri.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase);
    }

    public override VmPdfOverlay GetPdfOverlayVm( FrameworkElement browser )
    {
        return new VmWebview2PdfJsOverlay( browser, _resourceHelper );
    }
    public override VmWebOverlay GetVmWebOverlay( FrameworkElement browser )
    {
        return new VmWebview2WebOverlay( browser );
    }

    /// <summary>
    /// WebMessageAsJson wraps a string message as a JSON string literal. Trimming strips the
    /// surrounding double quotes and Regex.Unescape undoes the escapes, so "{\"command\":\"next\"}"
    /// becomes {"command":"next"}.
    /// </summary>
    public static string PrepRequest(string req)
    {
        return string.IsNullOrEmpty(req) ? req : Regex.Unescape(req.Trim(new char[] { '\"' }));
    }

    public override string getBrowserName()
    {
        return "WebView2";
    }

    /// <summary>
    /// Current Source, which can differ from _sourceUri after in-page navigation.
    /// </summary>
    public override Uri GetSourceAddress()
    {
        try
        {
            return WebView2Browser?.Source;
        }
        catch (Exception ex)
        {
            _logger.WriteException(ex);
        }

        return null;
    }

    public override bool IsBrowserReady()
    {
        return WebView2Browser?.CoreWebView2 != null;
    }

    /// <summary>
    /// The event is forwarded first. Scripts are injected only after a successful navigation to
    /// something other than about:blank: navigation controls plus optional scrollbar hiding in
    /// present mode, or the preview script for HTML media otherwise.
    /// </summary>
    private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        NavigationCompleted?.Invoke(sender, e);
        if (e.IsSuccess && !WebView2Browser.Source.IsAboutBlank())
        {
            if (PresentMode == ClmPresentState.Present)
            {
                WebView2Browser.ExecuteScriptAsync(_presentModeNaviControls.GetInjectableJS());
                if (_disableScrollBars)
                    WebView2Browser.ExecuteScriptAsync(GetDisableFixedSizeScrollbarsInjectableJS());
            }
            else if (_mediaType == MEDIA_TYPE.Html)
            {
                WebView2Browser.ExecuteScriptAsync(GetHTMLPreviewInjectableJS());
            }
        }
    }

    /// <summary>
    /// Hides body overflow and adds a style element that hides WebKit scrollbars.
    /// </summary>
    private string GetDisableFixedSizeScrollbarsInjectableJS() 
    {
        return "eval(\"function DisableScrollbarsCLM(){  document.body.style.overflow = 'hidden';  var style=document.createElement('style'); style.type='text/css'; style.innerHTML='::-webkit-scrollbar{display:none}'; document.getElementsByTagName('body')[0].appendChild(style);}DisableScrollbarsCLM();\")";
    }

    /// <summary>
    /// Turns the page into a static preview. Capture-phase listeners cancel clicks, key, pointer
    /// and wheel events, pointer events are disabled on every element, and videos stop autoplaying.
    /// The body is pinned to the full viewport. Mouse movement is still reported to the host as a
    /// mousemove command message.
    /// </summary>
    private static string GetHTMLPreviewInjectableJS()
    {      
        return "eval(\"function SetupNormalViewEventsCLM(){  document.addEventListener( 'click', CanceEvent, true );  window.addEventListener( 'click', CanceEvent, true );  document.addEventListener( 'mousedown', CanceEvent, true );  document.addEventListener( 'mouseup', CanceEvent, true );  document.addEventListener( 'keydown', CanceEvent, true );  document.addEventListener( 'keyup', CanceEvent, true );  document.addEventListener( 'pointerdown', CanceEvent, true );  document.addEventListener( 'pointermove', CanceEvent, true );  document.addEventListener( 'wheel', CanceEvent, true );  document.querySelectorAll('*').forEach(function(node) { node.style.pointerEvents = 'none'; });  document.querySelectorAll('video').forEach(function(node) { node.removeAttribute('autoplay'); node.pause(); });  document.body.style['position'] = 'fixed';  document.body.style.margin = '0px';  document.body.style.top = '0px';  document.body.style.left = '0px';  document.body.style.height = '100%';  document.body.style.width = '100%';  document.body.style.cursor = 'default';  document.addEventListener( 'mouseover', function (e) {e.target.style.cursor='default'}, true );  document.addEventListener( 'mousemove', function (e) {window.chrome.webview.postMessage( JSON.stringify({ command: 'mousemove' }) );}, true );}function CanceEvent( e ){  e.stopPropagation();  e.preventDefault();  return false;}SetupNormalViewEventsCLM();\")";
    }

    /// <summary>
    /// Checks run in order. With no URL set, everything is allowed. External links are opened
    /// outside the control and cancelled. When a key message is set, URIs outside its folder that
    /// are not shared-resource URLs are cancelled, except the PDF and video viewer pages. Finally,
    /// any PDF is cancelled and shown in an overlay.
    /// </summary>
    private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        if (_url == null)
        {
            return;
        }

        if (isExternalLink(e.Uri))
        {
            openExternalLink(e.Uri);
            e.Cancel = true;
            return;
        }

        var sMsgId = _sharedResourcesHelper?.KeyMessage?.KeyMessageId;
        if (!string.IsNullOrEmpty(sMsgId) && !string.IsNullOrEmpty(e?.Uri))
        {
            // Folder name for the current key message, derived from its id, CDN path and CRC. A
            // navigation URI containing it counts as local content.
            var kmFldrName = ServiceLocator.Current.GetInstance<IMultiProductFileHelper>().GetKMSharedOrLegacyFolderName(sMsgId, _sharedResourcesHelper?.KeyMessage.CdnPath, _sharedResourcesHelper?.KeyMessage.MediaFileCrc);
            if (!e.Uri.Contains(kmFldrName) && (!_sharedResourcesHelper.IsSharedResourcesEnabled() || !_sharedResourcesHelper.IsSharedResourcesUrl(e.Uri, null)))
            {
                // its okay to navigate if it is index file (Eg - viewer.html or VideoViewer.html)
                if (!e.Uri.EndsWith("PdfReader/web/viewer.html") && !e.Uri.EndsWith("VideoViewer/VideoViewer.html"))
                {
                    e.Cancel = true;
                }
            }
        }
        if (isPdfUri(e?.Uri))
        {
            e.Cancel = true;
            OpenOverlay(e.Uri, VmOverlay.OverlayType.pdfJs);
        }
    }

    /// <summary>
    /// Setting Handled means no new window is ever created. PDFs open in the overlay, external
    /// links open outside the control, and any other request is dropped.
    /// </summary>
    private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        e.Handled = true;
        if (isPdfUri(e?.Uri))
        {
            OpenOverlay(e.Uri, VmOverlay.OverlayType.pdfJs);
        }
        else if (isExternalLink(e.Uri))
        {
            openExternalLink(e.Uri);
        }
    }

    /// <summary>
    /// The URI is mapped to its shared-resource location before the resource helper processes the
    /// request with the stored environment.
    /// </summary>
    private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        try
        {
            if (e?.Request == null)
            {
                return;
            }
           
            if (_sharedResourcesHelper != null && _sharedResourcesHelper.IsSharedResourcesEnabled())
            {
                e.Request.Uri = _sharedResourcesHelper.GetSharedResourceUrl(e.Request.Uri);
            }

            if (_resourceHelper != null)
            {
                _resourceHelper.ProcessWebResourceRequest(e, _CoreWebView2Environment);
            }
        }
        catch ( Exception ex )
        {
            _logger.WriteException( ex );
        }
    }

    /// <summary>
    /// Messages pass through stages in order. Empty messages are ignored. Navigational requests,
    /// detected on the unquoted text, are consumed. Next, an external handler returning true
    /// consumes the raw message. Anything left goes to handleWebMessageReceived.
    /// </summary>
    private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            var req = e?.WebMessageAsJson;
            if (string.IsNullOrEmpty(req))
            {
                return;
            }
            if (IsNavigationalRequest(PrepRequest(req)))
            {
                return;
            }
            
            if (HandleWebMessageReceived?.Invoke(req) == true)
            {
                return;
            }

            handleWebMessageReceived(req);
        }
        catch ( Exception ex )
        {
            _logger.WriteException( ex );
        }
    }
}
