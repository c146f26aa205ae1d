/*
 * Defines the common base for the player's embedded browser controls. Subclasses supply the
 * browser element, navigation, script execution, dev tools and overlay handling through the
 * abstract members. This class keeps the shared services and the helpers that sort URLs into local
 * and external ones. Hosts hook in through the public delegate properties and the BrowserReady
 * event, which subclasses raise via OnBrowserReady. The resource helpers are set after
 * construction through the Init methods, and DeActivate reuses the stored media type when it
 * blanks the browser.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.UI.Xaml;
using System;
using ClmPlayer.Utils;
using MelneDor.Common.Applications.Models;
using ClmPlayer.ViewModel;
using Tortenex.CrmDesktop.Common.Features;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using System.Diagnostics;
using Web = Windows.System;

namespace ClmPlayer.Browser
{
    public abstract class ClmPlayerWebBrowser
    {
        protected const Web.VirtualKey SHOW_DEV_TOOLS_HOTKEY = Web.VirtualKey.F12;
        public delegate void WebMessageReceivedDelegate(object sender, CoreWebView2WebMessageReceivedEventArgs e);
        public delegate void NavigationCompletedDelegate(object sender, CoreWebView2NavigationCompletedEventArgs e);
        public delegate void NavigationStartingDelegate(object? sender, CoreWebView2NavigationStartingEventArgs e);
        public delegate bool HandleWebMessageReceivedDelegate(string request);
        public delegate void OverlayUpdatedDelegate();
        protected readonly LogUtils _logger;
        protected IFileSystemService _fileSystemService;
        protected IPresentModeNavigationControls _presentModeNaviControls;
        /// <summary>
        /// Media type of the current content; DeActivate passes it to NavigateToUrl when clearing
        /// the page.
        /// </summary>
        protected MEDIA_TYPE _mediaType;
        protected SharedResourcesHelper _sharedResourcesHelper;
        protected IResourceHelper _resourceHelper;
        protected VmOverlay _vmOverlay;

        public FrameworkElement Browser { get; protected set; }
        public VMTortenexApi TortenexApi { get; set; }
        public NavigationCompletedDelegate NavigationCompleted { get; set; }
        public HandleWebMessageReceivedDelegate HandleWebMessageReceived { get; set; }
        public OverlayUpdatedDelegate OverlayUpdated { get; set; }
        /// <summary>
        /// Anyone can read the overlay view model, but only this class and its subclasses can
        /// replace it.
        /// </summary>
        public VmOverlay OverlayVm
        {
            get
            {
                return _vmOverlay;
            }
            protected set
            {
                _vmOverlay = value;
            }
        }
        public ClmPresentState PresentMode { get; internal set; }

        public event EventHandler? BrowserReady;

        /**********************************************************************
           *Constructors for CLMPlayerWebBrowser
           *********************************************************************/

        public ClmPlayerWebBrowser(LogUtils logger, IFileSystemService fileSystemService, IPresentModeNavigationControls presentModeNaviControls)
        {
            _logger = logger;
            _fileSystemService = fileSystemService;
            _presentModeNaviControls = presentModeNaviControls;
        }

        /**********************************************************************
             *Abstract Methods
             *********************************************************************/

        public abstract void Dispose();
        public abstract void Refresh();
        public abstract FrameworkElement GetBrowserFrameworkElement();
        public abstract void NavigateToUrl(string url, MEDIA_TYPE mediaType, bool disableScrollBars = false);        
        public abstract void ShowDevTools();
        public abstract Task<object?> ExecuteScriptAsync(string script);
        public abstract VmPdfOverlay GetPdfOverlayVm(FrameworkElement browser);
        public abstract VmWebOverlay GetVmWebOverlay(FrameworkElement browser);
        public abstract void OpenOverlay(string uri, VmOverlay.OverlayType overlayType);
        public abstract Uri? GetSourceAddress();

        /**********************************************************************
         *Virtual Methods
         *********************************************************************/
        public virtual void Init()
        { }

        /// <summary>
        /// Each call replaces any earlier helper with a new one built from the two key messages.
        /// </summary>
        public virtual void InitSharedResourcesHelper(LogicalKeyMessage keyMessage, LogicalKeyMessage sharedKeyMessage)
        {
            _sharedResourcesHelper = new SharedResourcesHelper(keyMessage, sharedKeyMessage);
        }

        public virtual void InitResourcesHelper(IResourceHelper resourceHelper)
        {
            _resourceHelper = resourceHelper;
        }

        /// <summary>
        /// Passing true navigates to null, which isValidUrl accepts as the blank seed, using the
        /// stored media type; the overlay, if any, is deactivated either way.
        /// </summary>
        public virtual void DeActivate(bool clearSource)
        {
            // call this before any tear-down of browser instance
            if (clearSource)
            {
                NavigateToUrl(null, _mediaType);
            }

            OverlayVm?.DeActivate();
        }

        public virtual string getBrowserName()
        {
            return string.Empty;
        }        

        public virtual bool IsBrowserReady()
        {
            return true;
        }

        /// <summary>
        /// Subclasses call this to raise BrowserReady; nothing happens when no handler is attached.
        /// </summary>
        protected void OnBrowserReady(object sender)
        {
            BrowserReady?.Invoke(sender, EventArgs.Empty);
        }
                
        /// <summary>
        /// A path counts as local when the file-system service turns it into a file URI or
        /// about:blank; null or empty input is not local.
        /// </summary>
        protected bool isLocalPath(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                var uri = _fileSystemService.UriFromPath(path);

                return uri.IsFile || uri.IsAboutBlank();
            }

            return false;
        }

        /// <summary>
        /// Empty input is neither local nor external, so this returns false instead of the negation
        /// of isLocalPath.
        /// </summary>
        protected bool isExternalLink(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return false;

            return !isLocalPath(uri);
        }

        /// <summary>
        /// Shell execution hands the URL to the system's default handler, such as the default web
        /// browser for http links; a failure to start is logged and swallowed.
        /// </summary>
        protected void openExternalLink(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                _logger.WriteException(ex);
            }
        }
        
        /// <summary>
        /// Accepts null but not an empty string: empty input goes to isLocalPath, which returns
        /// false.
        /// </summary>
        protected bool isValidUrl(string url)
        {
            // Null means we are blank seed for Urls
            if (url == null)
                return true;

            return isLocalPath(url);
        }

        /// <summary>
        /// Offers the request to the present-mode navigation controls; true means they handled it,
        /// and an exception is logged and treated as not navigational.
        /// </summary>
        protected bool IsNavigationalRequest(string request)
        {
            try
            {
                if (_presentModeNaviControls.ProcessNaviJSRequest(request))
                    return true;
            }
            catch (Exception ex)
            {
                _logger.WriteException(ex);
            }

            return false;
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Matches scheme about and path blank without regard to case, so about:blank and
        /// ABOUT:Blank both qualify; a null URI yields false.
        /// </summary>
        public static bool IsAboutBlank(this Uri uri)
        {
            if (uri != null)
                return (uri.Scheme.Equals("about", StringComparison.OrdinalIgnoreCase) &&
                    uri.PathAndQuery.Equals("blank", StringComparison.OrdinalIgnoreCase));
            return false;
        }
    }
}
