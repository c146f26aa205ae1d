/*
 * Shows a PDF by loading a pdf.js viewer page in a web browser control and then telling that page,
 * through script, which file to open. On activation the item attaches its navigation and
 * web-message callbacks and registers its resource helper with the browser. If the viewer page is
 * already loaded it renders at once; otherwise rendering waits for the PdfJsApiUtils readiness
 * callback. Incoming web messages go to PdfJsApiUtils, which calls back into this class to run
 * scripts or open overlays. Deactivation detaches the callbacks.
 */
using ClmPlayer.Browser;
using ClmPlayer.Utils;
using System;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;

namespace ClmPlayer.ViewModel
{
    /// <summary>
    /// for pdf.js files
    /// </summary>
    public class VmPdfJsContentItem : VmWebContentItem
    {
        private PdfJsApiUtils _pdfJsApiUtils;

        public Microsoft.UI.Xaml.FrameworkElement Browser => _clmPlayerWebBrowser?.GetBrowserFrameworkElement();

        /// <summary>
        /// True only when DisableActions contains "zoom__v" in any letter case, e.g.
        /// "swipe,ZOOM__V" gives true, while a null KeyMessage or blank DisableActions gives false;
        /// the value becomes the second argument of window.openPdfFile.
        /// </summary>
        public bool IsDisableZoom => KeyMessage != null && !String.IsNullOrWhiteSpace(KeyMessage.DisableActions) && KeyMessage.DisableActions.Contains("zoom__v", StringComparison.OrdinalIgnoreCase);

        public VmPdfJsContentItem(LogicalKeyMessage key, LogicalPresentationSlide slide, Tortenex.CrmDesktop.Common.Interfaces.Services.IFileSystemService fileSystemService, Tortenex.CrmDesktop.Common.Features.ClmPresentState presentMode)
            : base(key, slide, fileSystemService, presentMode, false)
        {
            // The utils run scripts through executeScriptAsync and report viewer readiness through
            // onPdfJsReady, which starts rendering.
            _pdfJsApiUtils = new PdfJsApiUtils(Logger, executeScriptAsync)
            {
                OpenOverlay = openOverlay,
                IsNewOverlayAllowed = true,
                OnPdfJsReady = onPdfJsReady
            };

            _fileHelper = fileSystemService;
            // Supplies the media file path to renderPdfFile and is registered on the browser
            // during activation.
            _resourceHelper = new PdfJsResourceHelper(KeyMessage, Logger, fileSystemService);
        }
        #region Overrides of VmContentItem

        protected override void ActivateExecution()
        {
            base.ActivateExecution();

            try
            {
                // Set on every activation because DeActivate clears both callbacks.
                _clmPlayerWebBrowser.NavigationCompleted = navigationComplete;
                _clmPlayerWebBrowser.HandleWebMessageReceived = handleWebMessageReceived;

                _clmPlayerWebBrowser?.InitResourcesHelper(_resourceHelper);

                if (_clmPlayerWebBrowser.IsBrowserReady())
                {
                    // Any page other than the viewer leaves rendering to a later call.
                    if (IsPdfViewerUri(_clmPlayerWebBrowser.GetSourceAddress()?.AbsoluteUri))
                    {
                        // If PDF.js is already loaded, just render the file immediately
                        renderPdfFile();
                    }
                    // The reason a PDF would not be immediately rendered is because either
                    // 1) PDF.js has not loaded yet or 2) the PDF is being viewed in an overlay
                    // In the first case, pdfJsApiUtils.OnPdfJsReady will call RenderPDFFile()
                    // In the second case, VMOverlayPDF.RenderPDFFile() will be called explicitly
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        public override void DeActivate(VmContentItem nextItem)
        {
            base.DeActivate(nextItem);

            try
            {
                // Cleared so that browser events after deactivation no longer call this item's
                // handlers.
                _clmPlayerWebBrowser.NavigationCompleted = null;
                _clmPlayerWebBrowser.HandleWebMessageReceived = null;
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        public override void InitPath()
        {
            try
            {
                // The browser is pointed at the viewer page, not the PDF; the PDF is handed over
                // later by renderPdfFile.
                _address = FilePathHelpers.PdfJsReaderViewerHtmlPath;
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }
        #endregion

        private void navigationComplete(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            // Does not need to do anything
        }

        private async Task<Object> executeScriptAsync(String script)
        {
            try
            {
                return await _clmPlayerWebBrowser.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
                // Failures come back as null, so script callers in PdfJsApiUtils get a result
                // instead of an exception.
                return null;
            }
        }

        /// <summary>
        /// Call this call only when the pdf.js script is ready to receive the callback
        /// </summary>
        private async Task renderPdfFile()
        {
            try
            {
                String path = _resourceHelper.GetMediaResourcePath();
                // With no media path, no script runs.
                if (!String.IsNullOrEmpty(path))
                {
                    string cmd = $"window.openPdfFile('{_fileHelper.UriFromPath(path)?.AbsoluteUri?.Replace("'", "%27")}', {(IsDisableZoom ? "true" : "false")})";
                    await _clmPlayerWebBrowser.ExecuteScriptAsync(@"eval(" + cmd + ")");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        private bool handleWebMessageReceived(string request)
        {
            try
            {
                // An empty message returns false without reaching the utils; true means the
                // message was passed on.
                if (String.IsNullOrEmpty(request))
                {
                    return false;
                }

                // The second argument is true only in Present mode.
                _pdfJsApiUtils.HandleRequest(WebView2WebBrowser.PrepRequest(request), _presentMode == Tortenex.CrmDesktop.Common.Features.ClmPresentState.Present);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
                return false;
            }

            return true;
        }

        private void openOverlay(String uri, VmOverlay.OverlayType overlayType)
        {
            try
            {
                _clmPlayerWebBrowser.OpenOverlay(uri, overlayType);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        public override string GetMediaTypeSting()
        {
            return "PDF (pdf.js)";
        }

        public override MEDIA_TYPE GetMediaType()
        {
            return MEDIA_TYPE.PdfJS;
        }

        public bool IsPdfViewerUri(String uri)
        {
            if (String.IsNullOrEmpty(uri))
            {
                return false;
            }
            // A case-insensitive suffix match, so ".../web/viewer.html" gives true but
            // ".../viewer.html?file=a" gives false.
            return uri.EndsWith("viewer.html", StringComparison.InvariantCultureIgnoreCase);
        }

        private void onPdfJsReady()
        {
            // Called once the viewer reports it is ready to receive the file.
            renderPdfFile();
        }

    }
}
