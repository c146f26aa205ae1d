/*
 * Hosts HTML slide content in a ClmPlayerWebBrowser that is shared between slides. Init stores the
 * browser, and InitPath finds the slide's index file. Activate runs ActivateExecution once the
 * browser reports ready, and ActivateExecution wires the resource helpers, navigates and
 * subscribes to overlay updates. On deactivation the browser source is cleared only when the next
 * item cannot reuse it. CaptureContent takes a PNG snapshot through WebView2 and otherwise uses
 * the base capture.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ClmPlayer.Browser;
using ClmPlayer.Utils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using MelneDor.Common.Applications.Models;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;


namespace ClmPlayer.ViewModel
{
    /// <summary>
    /// Gives overlays and views access to the hosting browser, its visual element, the shared key
    /// message and the current overlay view model.
    /// </summary>
    public interface IVmWebContentItem : IVmWebOverlay
    {
        ClmPlayerWebBrowser WebBrowser { get; }
        LogicalKeyMessage SharedKeyMessage { get; set; }
        FrameworkElement Browser { get; }
        VmOverlay OverlayVm { get; set; }
    }

    public class VmWebContentItem : VmContentItem, IVmWebContentItem
    {
        protected FrameworkElement _browser;
        /// <summary>
        /// Assigned in Init; Activate dereferences it directly, so Init must run first.
        /// </summary>
        protected ClmPlayerWebBrowser _clmPlayerWebBrowser;
        public ClmPlayerWebBrowser WebBrowser
        {
            get
            {
                return this._clmPlayerWebBrowser;
            }
        }
        /// <summary>
        /// Set by InitPath; it stays empty when no candidate index file exists.
        /// </summary>
        protected string _address;
        /// <summary>
        /// Created in the constructor, handed to the browser on each activation, and released in
        /// CleanUp.
        /// </summary>
        protected IResourceHelper _resourceHelper;
        /// <summary>
        /// Only takes effect in Present mode, where it is passed as the navigation's fixed-size
        /// flag.
        /// </summary>
        private bool _isFixedSize;
        protected IFileSystemService _fileHelper;

        public LogicalKeyMessage SharedKeyMessage { get; set; }

        public event EventHandler<string> OnKeyPress;

        public FrameworkElement Browser
        {
            // Null until a browser has been assigned through Init.
            get => _clmPlayerWebBrowser?.GetBrowserFrameworkElement();
        }

        /// <summary>
        /// Raises PropertyChanged so bindings follow the overlay that the browser reports.
        /// </summary>
        public VmOverlay OverlayVm { get => _vmOverlay; set { _vmOverlay = value; OnPropertyChanged(); } }
        protected VmOverlay _vmOverlay = new VmOverlay();

        public VmWebContentItem(
            LogicalKeyMessage key,
            LogicalPresentationSlide slide,
            IFileSystemService fileSystemService,
            ClmPresentState presentMode,
            bool isFixedSize
            ) : base(key, slide, fileSystemService, presentMode)
        {
            _fileHelper = fileSystemService;
            _resourceHelper = new ResourceHelper(this.KeyMessage, this.Logger, fileSystemService);
            _isFixedSize = isFixedSize;
        }

        public override void Activate()
        {
            // When the browser is not ready yet, activation waits for a single BrowserReady event
            // instead of navigating into an uninitialised browser.
            if (_clmPlayerWebBrowser.IsBrowserReady())
            {
                ActivateExecution();
            }
            else
            {
                _clmPlayerWebBrowser.BrowserReady += _clmPlayerWebBrowser_BrowserReady;
            }
        }

        private void _clmPlayerWebBrowser_BrowserReady(object sender, EventArgs e)
        {
            // Unsubscribing first makes each deferred activation run once.
            _clmPlayerWebBrowser.BrowserReady -= _clmPlayerWebBrowser_BrowserReady;
            ActivateExecution();
        }

        /// <summary>
        /// Order matters: the resource helpers are installed before NavigateToUrl, so the page's
        /// requests are served by this item's helpers.
        /// </summary>
        protected virtual void ActivateExecution()
        {
            base.Activate();
            _clmPlayerWebBrowser?.InitResourcesHelper(_resourceHelper);
            _clmPlayerWebBrowser?.InitSharedResourcesHelper(KeyMessage, SharedKeyMessage);
            // For example, with isFixedSize true the flag is true in Present mode and false in any
            // other mode.
            _clmPlayerWebBrowser?.NavigateToUrl(_address, GetMediaType(), _isFixedSize && this._presentMode == ClmPresentState.Present);
            _clmPlayerWebBrowser.OverlayUpdated = overlayUpdated;
        }


        public override void DeActivate(VmContentItem nextItem = null)
        {
            // The base receives null rather than nextItem; only this class uses nextItem to choose
            // between DeActivate(true) and DeActivate(false).
            base.DeActivate(default);
            if (isSourceClearNeeded(nextItem))
            {
                _clmPlayerWebBrowser?.DeActivate(true);
                return;
            }
            _clmPlayerWebBrowser?.DeActivate(false);
        }

        public override void Init(ClmPlayerWebBrowser clmPlayerWebBrowser)
        {
            base.Init(clmPlayerWebBrowser);
            _clmPlayerWebBrowser = clmPlayerWebBrowser;
        }

        public override void InitPath()
        {
            string address = string.Empty;
            try
            {
                // Candidate names are tried in order, and the first one that exists under the key
                // message's media root becomes the address.
                foreach (var filename in ClmUtils.GetValidHtmlIndexFilenames(this.KeyMessage))
                {
                    var indexFilePath = Path.Combine(ClmUtils.GetKeyMsgMediaRootFolderPath(this.KeyMessage), filename);
                    if (File.Exists(indexFilePath))
                    {
                        address = Path.Combine(ClmUtils.GetKeyMsgMediaRootFolderPath(this.KeyMessage), filename);
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                // Errors are logged and the address falls back to an empty string.
                this.Logger.WriteException(err);
            }
            this._address = address;
        }

        public override void Refresh()
        {
            base.Refresh();
            _clmPlayerWebBrowser?.Refresh();
        }

        private void overlayUpdated()
        {
            // Copies the browser's overlay so that the property setter notifies listeners.
            OverlayVm = _clmPlayerWebBrowser.OverlayVm;
        }

        public override string GetMediaTypeSting()
        {
            return "HTML (" + (_clmPlayerWebBrowser?.getBrowserName() ?? string.Empty) + ")";
        }

        public override MEDIA_TYPE GetMediaType()
        {
            return MEDIA_TYPE.Html;
        }

        protected virtual bool isSourceClearNeeded(VmContentItem nextItem)
        {
            try
            {
                // With no next item, the source is always cleared.
                if (nextItem == null)
                {
                    return true;
                }
                // Because this is always a VmWebContentItem, the last clause alone keeps the
                // source whenever nextItem derives from VmWebContentItem. For example, an HTML
                // item followed by a video item returns false, and a next item of another type
                // returns true.
                return !(nextItem is VmPdfJsContentItem && this is VmPdfJsContentItem
                    || nextItem is VmVideoContentItem && this is VmVideoContentItem
                    || nextItem is VmWebContentItem && this is VmWebContentItem);
            }
            catch (Exception err)
            {
                this.Logger.WriteException(err);
            }
            // Reached only after an exception, in which case the source is kept.
            return false;
        }

        public override void ApplyZoomAction(ClmPlayer.View.Controls.ZoomAction zoomAction, IPresenterView presenterView)
        {            
            // Does nothing until InitZoom has supplied the zoom helper; the action is applied at
            // the default point (0,0).
            if (this.ZoomUtils != null)
            {
                this.ZoomUtils.ApplyZoomAction(zoomAction, presenterView, default(Windows.Foundation.Point));
            }
        }

        public override void InitZoom(ClmPlayer.View.Controls.IZoom zoomUtils)
        {
            base.InitZoom(zoomUtils);	    
            this.ZoomUtils = zoomUtils;
            // Zoom is enabled only in Present mode when DisableActions is null or does not contain
            // "zoom__v", compared ignoring case.
            this.ZoomUtils.IsZoomEnabled = this._presentMode == ClmPresentState.Present && (this.KeyMessage.DisableActions == null || !this.KeyMessage.DisableActions.Contains("zoom__v", StringComparison.OrdinalIgnoreCase));
        }

        public override void CleanUp()
        {
            // Helpers are released before the overlay and the base; clearing OverlayVm also raises
            // PropertyChanged.
            _resourceHelper?.CleanUp();
            _resourceHelper = null;
            OverlayVm?.CleanUp();
            OverlayVm = null;
            base.CleanUp();
        }


        /// <summary>
        /// Capture HTML content as an image.
        /// NOTE: This will not capture any elements generated via Flash content.
        /// </summary>
        /// <returns>An image of the slide content</returns>
        public override async Task<ImageSource> CaptureContent()
        {
            try
            {
                // Only a WebView2 browser with an initialised CoreWebView2 is captured here; any
                // other case falls through to the base capture.
                if (_clmPlayerWebBrowser is WebView2WebBrowser browser)
                {
                    var webView2 = browser.WebView2Browser;
                    if (webView2 != null)
                    {
                        CoreWebView2 core = webView2.CoreWebView2;
                        if (core != null)
                        {
                            using var stream = new MemoryStream();
                            await core.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, stream.AsRandomAccessStream());
                            // Writing the PNG leaves the position at the end, so the stream is
                            // rewound before the bitmap reads it.
                            stream.Seek(0, SeekOrigin.Begin);
                            var bitmapImage = new BitmapImage();
                            await bitmapImage.SetSourceAsync(stream.AsRandomAccessStream());
                            return bitmapImage;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Failures are logged, and the base capture is used instead.
                CommonServiceLocator.ServiceLocator.Current.GetInstance<MelneDor.Common.Wrappers.ILogWrapper>().WriteException(ex);
            }
            return await base.CaptureContent();
        }
    }
}
