/*
 * Checks how the CLM player reads requests that slide content sends. Parsing is tested through a
 * small subclass that republishes the API view model's parsers. The pdf.js helper is driven with
 * delegates that record the scripts it would run and the overlays it would open, so its replies
 * can be compared in order. The presentation helper's choice among candidates is checked against
 * the linked key message's status.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClmPlayer.Utils;
using ClmPlayer.ViewModel;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using Tortenex.CRMDesktop.Tests.MelneDorCommon;
using Tortenex.CrmDesktop.Common.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ClmPlayer
{
    /// <summary>
    /// What slide content asks of the player: the JS API's navigation calls, the pdf.js viewer's calls, and the
    /// choice of presentation for a linked key message.
    /// </summary>
    [Collection(LocatorCollection.Name)]
    public class ClmContentRequestTests
    {
        /// <summary>
        /// Makes the base class's parsing methods callable from the tests. The base is built with a
        /// null first argument, and the optional translator passes straight through.
        /// </summary>
        private sealed class ApiRequests : VMTortenexApi
        {
            public ApiRequests(ICcmTranslator ccmTranslator = null) : base(null, ccmTranslator) { }
            public bool IsApiCall(string request) => isTortenexApiCall(request);
            public bool IsNavigation(string request) => isNavigationFunction(request);
            public NavigationFunctionType? Navigation(string request) => getNavigationFunctionType(request);
            public GotoSlideParams GotoSlide(string request, NavigationFunctionType type) => parseGotoSlideRequest(request, type);
            public Dictionary<string, object> Values(string request, string command) => parseRequestFuncValues(request, command);
        }

        [Fact]
        public void GotoSlideCalls_AreReadUnderBothPrefixes_WithOneOrTwoArguments()
        {
            var api = new ApiRequests();

            // Both prefixes are accepted in any letter case. The test trims the outer spaces
            // itself, so the parser is given spaces around the colon. A URL that merely contains
            // "tortenex:" later on is not an API call.
            Assert.True(api.IsApiCall("tortenex:gotoSlide(intro.zip, P1)"));
            Assert.True(api.IsApiCall(" VaultCRM : nextSlide()".Trim()));
            Assert.False(api.IsApiCall("https://example.invalid/tortenex:gotoSlide(a)"));
            Assert.True(api.IsNavigation("tortenex:gotoSlideV2(S1, EXT1)"));
            Assert.False(api.IsNavigation("tortenex:getSession(cb)"));
            Assert.Equal(VMTortenexApi.NavigationFunctionType.gotoSlideV2, api.Navigation("vaultcrm:gotoSlideV2(S1)"));
            Assert.Equal(VMTortenexApi.NavigationFunctionType.prevSlide, api.Navigation("tortenex:prevSlide()"));

            // Each argument is trimmed of surrounding spaces. With one argument the presentation
            // id stays null. The V2 form fills Slide and PresentationVaultExternalId instead of
            // KeyMessage and PresentationId.
            var two = api.GotoSlide("tortenex:gotoSlide( intro.zip , P1 )", VMTortenexApi.NavigationFunctionType.gotoSlide);
            Assert.Equal(("intro.zip", "P1"), (two.KeyMessage, two.PresentationId));
            var one = api.GotoSlide("tortenex:gotoSlide(intro.zip)", VMTortenexApi.NavigationFunctionType.gotoSlide);
            Assert.Equal(("intro.zip", null), (one.KeyMessage, one.PresentationId));
            var v2 = api.GotoSlide("vaultcrm:gotoSlideV2(S7, EXT9)", VMTortenexApi.NavigationFunctionType.gotoSlideV2);
            Assert.Equal(("S7", "EXT9"), (v2.Slide, v2.PresentationVaultExternalId));
            // A request that is not a gotoSlide call gives null rather than empty parameters.
            Assert.Null(api.GotoSlide("tortenex:nextSlide()", VMTortenexApi.NavigationFunctionType.gotoSlide));
        }

        [Fact]
        public void LaunchApprovedEmail_WithATemplateAndNoFragments_KeepsTheTemplate()
        {
            // The trailing ",callback(cb)" part must not leak into the values. Without fragments,
            // the map has no emailFragments key at all rather than an empty one.
            var values = new ApiRequests().Values("tortenex:launchApprovedEmail(T1),callback(cb)", "launchApprovedEmail");

            Assert.Equal("T1", values["emailTemplate"]);
            Assert.False(values.ContainsKey("emailFragments"));
        }

        [Fact]
        public async Task QueryWhereClause_KeepsSignsAndDecimals_WhenTranslated()
        {
            // The where clause has to come back unchanged from CcmTranslate. That means the minus
            // sign and the decimal point of "-1.5" are neither split off nor altered.
            var query = new VMTortenexApi.QueryRecordParams(new ApiRequests(new IdentityCcmTranslator()), "cb")
            {
                Object = "account__v",
                WhereString = "WHERE rank__v > -1.5"
            };

            await query.CcmTranslate();

            Assert.Equal("WHERE rank__v > -1.5", query.WhereString);
        }

        [Fact]
        public async Task PdfJsViewer_ReadyOpensTheFile_AndLinksOpenOverlaysOnlyWhereAllowed()
        {
            var scripts = new List<string>();
            var overlays = new List<(string, VmOverlay.OverlayType)>();
            int ready = 0;
            // Every script the helper would run in the viewer lands in scripts. The returned
            // completed task stands for the browser's answer.
            var pdfJs = new PdfJsApiUtils(new LogUtils(), s => { scripts.Add(s); return Task.FromResult<object>(null); })
            {
                OpenOverlay = (uri, type) => overlays.Add((uri, type)),
                IsNewOverlayAllowed = true,
                OnPdfJsReady = () => ready++
            };

            // "ready" calls OnPdfJsReady once. The quoted .PDF link still counts as pdf despite
            // its capital letters and query string, opens a pdfJs overlay and answers
            // window.onLink(true). The unquoted link keeps its comma, opens an html overlay and
            // answers nothing, since it has no callback.
            pdfJs.HandleRequest("pdfjs:ready()");
            pdfJs.HandleRequest("pdfjs:openLink('https://host.invalid/doc.PDF?page=2#x', window.onLink)");
            pdfJs.HandleRequest("pdfjs:openLink(https://host.invalid/a,b.html)");
            // A click that is not allowed, and then a helper that allows no new overlay, each
            // answer cb(false) and open nothing. The tortenex request is not a pdf.js request, so
            // it produces no output.
            pdfJs.HandleRequest("pdfjs:openLink('https://host.invalid/c.html', cb)", isClickAllowed: false);
            pdfJs.IsNewOverlayAllowed = false;
            pdfJs.HandleRequest("pdfjs:openLink('https://host.invalid/d.pdf', cb)");
            pdfJs.HandleRequest("tortenex:gotoSlide(a)");
            await Task.Yield();

            Assert.Equal(1, ready);
            Assert.Equal(new[]
            {
                ("https://host.invalid/doc.PDF?page=2#x", VmOverlay.OverlayType.pdfJs),
                ("https://host.invalid/a,b.html", VmOverlay.OverlayType.html)
            }, overlays);
            Assert.Equal(new[] { "window.onLink(true)", "cb(false)", "cb(false)" }, scripts);
            Assert.False(pdfJs.IsPdfJsApiRequest("tortenex:gotoSlide(a)"));
        }

        [Fact]
        public void LinkedKeyMessage_OpensThePresentationWithItsStatus_ElseTheFirstCandidate()
        {
            DispatcherHelper.Initialize(true);
            var helper = new MultiProductPresentationsHelper(new LogWrapper(), null, null);
            var source = new LogicalKeyMessage(new MKeyMessage()) { KeyMessageId = "K1", Status = "approved__v" };
            var staged = new LogicalPresentation(new MCLMPresentation { id = "P1" }) { Status = "staged__v" };
            var approved = new LogicalPresentation(new MCLMPresentation { id = "P2" }) { Status = "approved__v" };

            // The candidate whose status equals the source key message's status wins. When none
            // matches, as with "expired__v", the first candidate is taken. An empty candidate list
            // gives null.
            Assert.Same(approved, helper.SelectOne(source, new[] { staged, approved }, null, true));
            source.Status = "expired__v";
            Assert.Same(staged, helper.SelectOne(source, new[] { staged, approved }, null, true));
            Assert.Null(helper.SelectOne(source, new LogicalPresentation[0], null, true));
        }
    }
}
