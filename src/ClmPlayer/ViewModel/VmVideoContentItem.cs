/*
 * Plays a slide's video inside the shared web browser by pointing it at a local video viewer HTML
 * page and driving that page through script calls. Activation hooks navigation completion, and
 * whenever the viewer page finishes loading, loadVideo passes the URL-encoded video path and the
 * autoplay setting to the page's loadVideo function. DisableContent pauses playback through
 * script, and EnableLoop asks the page to loop. Init must supply the browser before activation,
 * and InitPath sets the viewer page as the address.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Web;
using ClmPlayer.Browser;
using ClmPlayer.Utils;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using MelneDor.Common.Applications.Models;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace ClmPlayer.ViewModel
{
    public class VmVideoContentItem : VmWebContentItem
    {
        private VideoUtils _videoUtils;

        public VmVideoContentItem(
            LogicalKeyMessage key, 
            LogicalPresentationSlide slide,
            IFileSystemService fileSystemService,
            ClmPresentState presentMode
            )
            : base(key, slide, fileSystemService, presentMode, false)
        {
            this._videoUtils = new VideoUtils(this.Logger);
        }

        /// <summary>
        /// True only when the assigned browser is the WebView2 implementation.
        /// </summary>
        public bool IsValidBrowserType
        {
            get { return _clmPlayerWebBrowser != null && _clmPlayerWebBrowser is WebView2WebBrowser; }
        }
        private bool isAutoPlay
        {
            // Read on each access with a default of false, so a settings change applies to the
            // next video load.
            get { return SettingsManager.GetBooleanSetting("clm_video_autoplay__v", "tortenex_settings__v", false); }
        }

        /// <summary>
        /// Replaces the base activation sequence with a video-specific one and passes false for the
        /// fixed-size navigation flag.
        /// </summary>
        protected override void ActivateExecution()
        {
            // The handler is attached before navigating so that the load finishing afterwards
            // triggers loadVideo.
            _clmPlayerWebBrowser.NavigationCompleted = this.navigationComplete;
            _clmPlayerWebBrowser?.InitResourcesHelper(new VideoResourceHelper(this.KeyMessage, this.Logger, _fileHelper));
            if (_clmPlayerWebBrowser.IsBrowserReady())
            {
                // If the viewer page is already shown, the video loads at once, because navigation
                // completion may not fire again for it.
                if (isVideoViewerUri(_clmPlayerWebBrowser.GetSourceAddress()?.AbsoluteUri))
                {
                    loadVideo();
                }
            }
            _clmPlayerWebBrowser?.NavigateToUrl(_address, GetMediaType(), false);
        }

        public override void DeActivate(VmContentItem nextItem = null)
        {
            // The handler is detached after the base deactivation, so later navigations by
            // whatever uses the browser next do not load this item's video.
            base.DeActivate(nextItem);
            _clmPlayerWebBrowser.NavigationCompleted = null;
        }

        public override void InitPath()
        {
            try
            {
                // Every video item uses the same viewer page; the video file itself is chosen
                // later in loadVideo.
                this._address = (FilePathHelpers.VideoViewerHtmlPath);
            }
            catch (Exception e)
            {
                this.Logger.WriteException(e);
            }
        }

        private void navigationComplete(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            var args = e;
            var webBrowser = sender as CoreWebView2;
            // Unlike isVideoViewerUri, this match ignores case; failed navigations and other pages
            // are ignored.
            if (args != null && webBrowser != null && args.IsSuccess && webBrowser.Source.EndsWith("VideoViewer.html", StringComparison.InvariantCultureIgnoreCase))
            {
                loadVideo();
            }
        }

        private bool isVideoViewerUri(string uri)
        {
            if (string.IsNullOrEmpty(uri)) return false;
            return uri.EndsWith("VideoViewer.html");
        }

        public void EnableLoop()
        {
            try
            {
                _clmPlayerWebBrowser.ExecuteScriptAsync("enableLoop()");
            }
            catch (Exception e)
            {
                this.Logger.WriteException(e);
            }
        }

        private void loadVideo()
        {
            try
            {
                // An empty or null relative path means there is no video, so no script is sent.
                var videoFileRelPath = _videoUtils.GetVideoPath(this.KeyMessage);
                if (!string.IsNullOrEmpty(videoFileRelPath))
                {
                    var videoUri = _fileHelper.UriFromPath(videoFileRelPath);
                    var videoFilePath = videoUri?.AbsolutePath;
                    var autoPlayStr = isAutoPlay ? "true" : "false";
                    // Encoding keeps quotes and spaces from breaking the JavaScript string
                    // literal; for example, "/m/a b.mp4" becomes "%2fm%2fa+b.mp4".
                    _clmPlayerWebBrowser.ExecuteScriptAsync($"loadVideo('{HttpUtility.UrlEncode(videoFilePath)}', {autoPlayStr})");
                }
            }
            catch (Exception e)
            {
                this.Logger.WriteException(e);
            }
        }

        public override string GetMediaTypeSting()
        {
            return "Video";
        }

        public override MEDIA_TYPE GetMediaType()
        {
            return MEDIA_TYPE.Video;
        }

        private void pauseVideo()
        {
            try
            {
                _clmPlayerWebBrowser.ExecuteScriptAsync("pauseVideo()");
            }
            catch (Exception e)
            {
                this.Logger.WriteException(e);
            }
        }

        public override void DisableContent()
        {
            base.DisableContent();
            // The pause comes after the base disable, and script errors are only logged.
            this.pauseVideo();
        }

        public override void CleanUp()
        {
            // Dropped before base cleanup, so loadVideo must not run after CleanUp.
            _videoUtils = null;
            base.CleanUp();
        }
    }
}
