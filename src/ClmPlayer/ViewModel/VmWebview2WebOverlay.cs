/*
 * Shows the page at _uri in a WebView2 control as an overlay. initBrowser creates the control and
 * initializes its core with the environment from the helper. It sets Source only after that
 * initialization completes. When the core is ready, context menus are disabled and focus is posted
 * to the UI context. initAsync publishes the control as OverlayContent after the base step; Close
 * detaches the ready handler and blanks the page.
 */
using System;
using System.Threading;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;

namespace ClmPlayer.ViewModel
{
    using Utils;

    public class VmWebview2WebOverlay : VmWebOverlay, IVmWebview2WebOverlay
    {
        private WebView2 _webView2Browser;

        public override bool IsOverlayEnabled => true;

        public VmWebview2WebOverlay(FrameworkElement browser) : base(browser)
        {
        }

        protected override void initAsync()
        {
            try
            {
                base.initAsync();
                OverlayContent = _webView2Browser;
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        protected override async void initBrowser()
        {
            try
            {
                _webView2Browser = new WebView2();
                _webView2Browser.CoreWebView2Initialized -= _webView2Browser_CoreWebView2Ready;
                _webView2Browser.CoreWebView2Initialized += _webView2Browser_CoreWebView2Ready;
                WebView2 wv2 = _webView2Browser;
                await wv2.EnsureCoreWebView2Async(await CommonServiceLocator.ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Interfaces.IWebView2Helper>().GetUserDataFolderAgnosticEnvironment());
                // The URI is assigned after EnsureCoreWebView2Async has finished, so navigation
                // uses the initialized core.
                _webView2Browser.Source = new Uri(_uri);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        private void _webView2Browser_CoreWebView2Ready(WebView2 webView2, CoreWebView2InitializedEventArgs args)
        {
            _webView2Browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            // Focus is posted to the UI context so it runs after this handler returns.
            SynchronizationContext.Current.Post((state) => { _webView2Browser.Focus(FocusState.Programmatic); }, null);
        }

        public override void Close()
        {
            base.Close();
            cleanUp();
        }

        /// <summary>
        /// Unlike the PDF overlay, the control reference is kept after the page is blanked.
        /// </summary>
        private void cleanUp()
        {
            try
            {
                if (_webView2Browser != null)
                {
                    _webView2Browser.CoreWebView2Initialized -= _webView2Browser_CoreWebView2Ready;
                    _webView2Browser?.NavigateToString(string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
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
    }
}
