/*
 * Zooms HTML content in the player browser by scaling the page body with script. The constructor
 * injects script that defines applyZoomAndCenter, resetScrollPercentage and a scroll listener
 * keeping the scroll position as percentages. Zoom actions change the IZoomLevel first and then
 * call applyZoomAndCenter with its current level, so the page keeps the same relative spot. Every
 * action and availability check does nothing or returns false while IsZoomEnabled is false.
 */
using System.Globalization;
using ClmPlayer.Browser;
using ClmPlayer.View.Controls;
using CommonServiceLocator;
using SeltaVo.Services.Interfaces;
using Windows.Foundation;
using SeltaVo.Services;

namespace ClmPlayer.Utils
{
    public class HtmlZoomUtils : IZoom
    {
        /// <summary>
        /// Taken from the service locator; it holds the current level and decides whether a next
        /// step exists in each direction.
        /// </summary>
        private IZoomLevel _zoomLevel;
        private readonly ClmPlayerWebBrowser _clmPlayerWebBrowser;
        /// <summary>
        /// Starts false, so zoom stays off until a caller enables it.
        /// </summary>
        private bool _isZoomEnabled = false;

        public HtmlZoomUtils(ClmPlayerWebBrowser clmPlayerWebBrowser)
        {
            _clmPlayerWebBrowser = clmPlayerWebBrowser;
            _zoomLevel = ServiceLocator.Current.GetInstance<IZoomLevel>();
            // Runs at once, so the script functions exist before any zoom call; with a null
            // browser nothing is injected.
            InjectZoomAndScrollScriptAsync();
        }

        public bool IsZoomEnabled { 
            get
            {
                return _isZoomEnabled;
            }
            set
            {
                _isZoomEnabled = value;
            }
        }

        /// <summary>
        /// A level above 1 counts as zoomed in, and only then is a reset offered.
        /// </summary>
        private bool IsZoomed => _zoomLevel.CurrentZoomLevel > 1;

        public bool IsZoomInAvailable
        {
            get
            {
                // Only asks whether a next step exists; the out values are discarded.
                return IsZoomEnabled && _zoomLevel.GetNextZoomLevel(true, out _, out _);
            }
        }

        public bool IsZoomOutAvailable
        {
            get
            {
                return IsZoomEnabled && _zoomLevel.GetNextZoomLevel(false, out _, out _);
            }
        }

        public bool IsZoomResetAvailable
        {
            get
            {
                return IsZoomEnabled && IsZoomed;
            }
        }

        public void InjectZoomAndScrollScriptAsync()
        {
            var scriptToInject = GetHTMLZoomInjectableJS();

            _clmPlayerWebBrowser?.ExecuteScriptAsync(scriptToInject);
        }

        private string GetHTMLZoomInjectableJS()
        {
            // Scroll percentages start at 50 (the centre). On each scroll, updateScrollPercentage
            // maps the offset to 0–100 of the scrollable range, e.g. width 2000, viewport 1000 and
            // scrollLeft 250 give 25, and gives 0 when the page cannot scroll. scrollToPercentage
            // clamps to 0–100 and uses the scaled body size: at scale 2 a 1000-wide body is 2000
            // wide, so 50 scrolls to 500 with a 1000 viewport. transformOrigin '0 0' keeps scaling
            // anchored top-left, where scroll offsets start.
            return "let scrollXPercentage = 50;" +
                    "let scrollYPercentage = 50;" +
                    "function applyZoomAndCenter(zoomFactor) {" +
                        "    document.body.style.transform = `scale(${zoomFactor})`;" +
                        "    document.body.style.transformOrigin = '0 0';" +
                        "    scrollToPercentage(scrollXPercentage, scrollYPercentage);" +
                    "} " +
                    "function resetScrollPercentage() {" +
                        "    scrollXPercentage = 50;" +
                        "    scrollYPercentage = 50;" +
                    "} " +
                    "function updateScrollPercentage() {" +
                        "    const bodyRect = document.body.getBoundingClientRect();" +
                        "    const viewportWidth = window.innerWidth;" +
                        "    const viewportHeight = window.innerHeight;" +
                        "    const scrollLeft = window.pageXOffset;" +
                        "    const scrollTop = window.pageYOffset;" +
                        "    const documentWidth = Math.max(" +
                        "        document.body.scrollWidth, " +
                        "        document.documentElement.scrollWidth" +
                        "    );" +
                        "    const documentHeight = Math.max(" +
                        "        document.body.scrollHeight, " +
                        "        document.documentElement.scrollHeight" +
                        "    );" +
                        "    scrollXPercentage = documentWidth > viewportWidth " +
                        "        ? (scrollLeft / (documentWidth - viewportWidth)) * 100 " +
                        "        : 0;" +
                        "    scrollYPercentage = documentHeight > viewportHeight " +
                        "        ? (scrollTop / (documentHeight - viewportHeight)) * 100 " +
                        "        : 0;" +
                    "} " +
                    "window.addEventListener('scroll', updateScrollPercentage); " +
                    "function scrollToPercentage(xPercent, yPercent) {" +
                        "    const clampedXPercent = Math.max(0, Math.min(100, xPercent));" +
                        "    const clampedYPercent = Math.max(0, Math.min(100, yPercent));" +
                        "    const viewportWidth = window.innerWidth;" +
                        "    const viewportHeight = window.innerHeight;" +
                        "    const bodyRect = document.body.getBoundingClientRect();" +
                        "    const scaledWidth = bodyRect.width;" +
                        "    const scaledHeight = bodyRect.height;" +
                        "    const scrollLeft = (clampedXPercent / 100) * (scaledWidth - viewportWidth);" +
                        "    const scrollTop = (clampedYPercent / 100) * (scaledHeight - viewportHeight);" +
                        "    window.scrollTo(scrollLeft, scrollTop);" +
                    "}";

        }

        private void ApplyZoomAndCenter(double zoomFactor)
        {
            // Invariant culture writes 1.5 as "1.5"; a comma decimal separator would turn it into
            // two script arguments.
            string scriptToCall = $"applyZoomAndCenter({zoomFactor.ToString(CultureInfo.InvariantCulture)});";
            _clmPlayerWebBrowser.ExecuteScriptAsync(scriptToCall);
        }

        private void ResetScrollPercentageToCenter()
        {
            string scriptToCall = "resetScrollPercentage()";
            _clmPlayerWebBrowser.ExecuteScriptAsync(scriptToCall);
        }

        /// <summary>
        /// With isReset set, isZoomIn is ignored and the level is reset.
        /// </summary>
        private void SetZoom(bool isZoomIn, bool isReset = false)
        {
            if(isReset)
            {
                _zoomLevel.ResetZoom();
                return;
            }
            _zoomLevel.SetZoom(isZoomIn);
        }

        /// <summary>
        /// Example: at level 1.5, zooming out with a next level of 1.0 goes through ResetZoom; at
        /// other levels the step is stored and then applied, in that order, so the script receives
        /// the new level.
        /// </summary>
        public void ApplyZoomAction(ZoomAction zoomAction, IPresenterView presenterView = null, Point point = default)
        {
            if (!IsZoomEnabled) return;
            switch (zoomAction)
            {
                case ZoomAction.Reset:
                    ResetZoom();
                    break;
                case ZoomAction.ZoomIn:
                case ZoomAction.ZoomOut:
                    bool isZoomIn = zoomAction == ZoomAction.ZoomIn;
                    // Percentages recorded at level 1 are often 0 because the page cannot scroll,
                    // so the first zoom in is centred instead.
                    if (isZoomIn && _zoomLevel.CurrentZoomLevel == 1.0d)
                    {
                        ResetScrollPercentageToCenter();
                    }
                    // False means no further step in that direction, and the zoom stays unchanged.
                    if (!_zoomLevel.GetNextZoomLevel(isZoomIn, out double nextZoomLevel, out _))
                        break;
                    if (nextZoomLevel == 1.0f && !isZoomIn && IsZoomed)
                    {
                        ResetZoom();
                        break;
                    }
                    SetZoom(isZoomIn);
                    ApplyZoomAndCenter(_zoomLevel.CurrentZoomLevel);
                    break;
            }
        }

        /// <summary>
        /// Applies whatever level the reset leaves, using the stored scroll percentages without
        /// re-centring them.
        /// </summary>
        public void ResetZoom()
        {
            SetZoom(true, true);
            ApplyZoomAndCenter(_zoomLevel.CurrentZoomLevel);
        }
    }
}
