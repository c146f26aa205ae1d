/*
 * Hosts a PDF viewer page in a WebView2 control and connects it to a PdfJsApiUtils instance.
 * initAsync creates the browser. Once its core is initialized, the browser disables context menus,
 * sends every web resource request through the resource helper and navigates to the viewer HTML
 * path. Messages posted by the page go to PdfJsApiUtils, which calls back here to run scripts, to
 * open a secondary overlay, or to report readiness, which opens the stored URI. Close and
 * DeActivate detach the handlers, blank the page and drop the browser reference.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;
using static ClmPlayer.Utils.PdfJsApiUtils;

namespace ClmPlayer.ViewModel
{
    using Utils;

    public class VmWebview2PdfJsOverlay : VmPdfOverlay, IVmWebview2PdfJsOverlay
    {
        private WebView2 _webView2Browser;
        private CoreWebView2Environment _coreWebView2Environment;
        private string _pdfJsReaderViewerHtmlPath = FilePathHelpers.PdfJsReaderViewerHtmlPath;
        /// <summary>
        /// Nested overlay opened at the page's request; DeActivate passes deactivation on to it.
        /// </summary>
        private VmOverlay _vmSecondaryOverlay;
        protected PdfJsApiUtils _pdfJsApiUtils;
        private IResourceHelper _resourceHelper;

        public override bool IsOverlayEnabled => true;

        public VmWebview2PdfJsOverlay(FrameworkElement browser, IResourceHelper resourceHelper) : base(browser)
        {
            _resourceHelper = resourceHelper;
            // New overlays are allowed by default; a nested PDF overlay turns this off for itself.
            _pdfJsApiUtils = new PdfJsApiUtils(Logger, executeScriptAsync)
            {
                OpenOverlay = openSecondaryOverlay,
                IsNewOverlayAllowed = true,
                OnPdfJsReady = onPdfJsReady
            };
        }

        private async Task<object> executeScriptAsync(string script)
        {
            try
            {
                // If the browser or its core does not exist yet, the null task cannot be awaited,
                // so the catch block logs the error and returns null.
                return await _webView2Browser?.CoreWebView2?.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a view model for the requested type, wraps it in an Overlay control, shows that
        /// control, and only then opens the URI in it.
        /// </summary>
        private void openSecondaryOverlay(string uri, OverlayType overlayType)
        {
            try
            {
                switch (overlayType)
                {
                    case OverlayType.html:
                        // The nested overlay receives this overlay's WebView2 as its base browser
                        // element.
                        _vmSecondaryOverlay = new VmWebview2WebOverlay(_webView2Browser);
                        break;

                    case OverlayType.pdfJs:
                        _vmSecondaryOverlay = new VmWebview2PdfJsOverlay(_webView2Browser, _resourceHelper);
                        (_vmSecondaryOverlay as VmWebview2PdfJsOverlay).SetIsNewOverlayAllowed(false);
                        break;
                }

                ClmPlayer.View.Controls.Overlay secondaryOverlay = new ClmPlayer.View.Controls.Overlay
                {
                    DataContext = _vmSecondaryOverlay
                };

                SecondaryOverlay = secondaryOverlay;
                IsShowingSecondaryOverlay = true;

                _vmSecondaryOverlay.OpenOverlay(uri);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        protected override void initAsync()
        {
            base.initAsync();
            initBrowser();
            OverlayContent = _webView2Browser;
        }

        /// <summary>
        /// This is async void, so callers cannot await it and failures are only logged. The control
        /// is initialized with the helper's environment. The environment stored in
        /// _coreWebView2Environment is used only when handling resource requests.
        /// </summary>
        private async void initBrowser()
        {
            try
            {
                _webView2Browser = new WebView2();
                // Removing the handler before adding it keeps exactly one subscription.
                _webView2Browser.CoreWebView2Initialized -= _webView2Browser_CoreWebView2Ready;
                _webView2Browser.CoreWebView2Initialized += _webView2Browser_CoreWebView2Ready;
                _coreWebView2Environment = await ClmPlayer.Browser.WebView2WebBrowser.GetEnvironment(null);
                WebView2 wv2 = _webView2Browser;
                await wv2.EnsureCoreWebView2Async(await CommonServiceLocator.ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Interfaces.IWebView2Helper>().GetUserDataFolderAgnosticEnvironment());
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        private void _webView2Browser_CoreWebView2Ready(WebView2 webView2, CoreWebView2InitializedEventArgs args)
        {
            _webView2Browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            _webView2Browser.Unloaded += webView2Browser_Unloaded;
            _webView2Browser.CoreWebView2.WebResourceRequested -= CoreWebView2_WebResourceRequested;
            _webView2Browser.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
            // A "*" filter with All contexts raises WebResourceRequested for every request the
            // page makes.
            _webView2Browser.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            _webView2Browser.NavigationCompleted -= Wv2_NavigationCompleted;
            _webView2Browser.NavigationCompleted += Wv2_NavigationCompleted;
            _webView2Browser.WebMessageReceived -= webView2Browser_WebMessageReceived;
            _webView2Browser.WebMessageReceived += webView2Browser_WebMessageReceived;
            // Navigation is started last so that all handlers are attached before the viewer page
            // loads.
            _webView2Browser.Source = new Uri(_pdfJsReaderViewerHtmlPath);
            // Focus is posted to the UI context so it runs after this handler returns.
            SynchronizationContext.Current.Post((state) => { _webView2Browser.Focus(FocusState.Programmatic); }, null);
        }

        /// <summary>
        /// Closes the control when it leaves the visual tree. It unsubscribes first so it runs only
        /// once per control.
        /// </summary>
        private void webView2Browser_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is WebView2 browser)
            {
                browser.Unloaded -= webView2Browser_Unloaded;
                browser.Close();
            }
        }

        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            _resourceHelper.ProcessWebResourceRequest(e, _coreWebView2Environment);
        }

        /// <summary>
        /// Runs only after onPdfJsReady, so the page's openPdfFile function exists. An empty _uri
        /// does nothing.
        /// </summary>
        private async void openPdf()
        {
            try
            {
                if (!string.IsNullOrEmpty(_uri))
                {
                    // Backslashes are doubled and single quotes become \' so the URI stays inside
                    // the single-quoted JavaScript string literal.
                    string uriAbsolute = new Uri(_uri).AbsoluteUri.Replace("\\", "\\\\").Replace("'", "\\'");
                    string script = $"window.openPdfFile('{uriAbsolute}')";
                    // The call is wrapped as eval(window.openPdfFile('...')), so any value
                    // returned by openPdfFile is itself evaluated.
                    await ExecuteScriptAsync("eval(" + script + ")");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Public counterpart of executeScriptAsync with the same null and error behaviour.
        /// </summary>
        public async Task<object> ExecuteScriptAsync(string script)
        {
            try
            {
                return await _webView2Browser?.CoreWebView2?.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
                return null;
            }
        }

        public override void Close()
        {
            base.Close();
            // cleanUp contains no awaits, so it finishes synchronously and the discarded task is
            // already complete.
            _ = cleanUp();
        }

        public override void DeActivate()
        {
            base.DeActivate();
            _vmSecondaryOverlay?.DeActivate();
            _ = cleanUp();
        }

        /// <summary>
        /// After _webView2Browser is set to null, script calls return null and GetBrowserPid falls
        /// back to the base value. The Unloaded handler stays attached and still closes the
        /// control.
        /// </summary>
        private async Task cleanUp()
        {
            try
            {
                if (_webView2Browser != null)
                {
                    _webView2Browser.NavigationCompleted -= Wv2_NavigationCompleted;
                    _webView2Browser.WebMessageReceived -= webView2Browser_WebMessageReceived;
                    _webView2Browser.CoreWebView2Initialized -= _webView2Browser_CoreWebView2Ready;
                    // The core is still null if cleanup runs before initialization has finished.
                    if (_webView2Browser.CoreWebView2 != null)
                    {
                        _webView2Browser.CoreWebView2.WebResourceRequested -= CoreWebView2_WebResourceRequested;
                    }

                    _webView2Browser.NavigateToString(string.Empty);
                    _webView2Browser = null;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        public void SetIsNewOverlayAllowed(bool isNewOverlayAllowed)
        {
            if (_pdfJsApiUtils != null)
            {
                _pdfJsApiUtils.IsNewOverlayAllowed = isNewOverlayAllowed;
            }
        }

        /// <summary>
        /// Called by PdfJsApiUtils once the viewer script reports that it is ready.
        /// </summary>
        private void onPdfJsReady()
        {
            openPdf();
        }

        /// <summary>
        /// Returns the WebView2 browser process ID once the core exists; otherwise returns the base
        /// value.
        /// </summary>
        public override uint GetBrowserPid()
        {
            if (_webView2Browser != null)
            {
                CoreWebView2 coreWebView2 = _webView2Browser.CoreWebView2;
                if (coreWebView2 != null)
                {
                    return coreWebView2.BrowserProcessId;
                }
            }

            return base.GetBrowserPid();
        }

        private void webView2Browser_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // A null argument or an empty message is ignored.
                string message = e?.WebMessageAsJson;
                if (string.IsNullOrEmpty(message))
                {
                    return;
                }

                message = Browser.WebView2WebBrowser.PrepRequest(message);

                // The normalized message is passed to PdfJsApiUtils, which may respond through the
                // script, overlay or ready callbacks.
                _pdfJsApiUtils.HandleRequest(message, true);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        private void Wv2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
        }
    }
}
