/*
 * Tests the host app's services against fakes. ConnectionProvider reads and writes the
 * custom-server setting, and PresentationDownloadController keeps a running total of downloads.
 * AppStateProvider changes state as the user moves through the app. RemoteSignatureRestApiClient
 * sends requests through an in-memory HttpMessageHandler, and media library items are sorted by
 * PresentationComparer. Fake<T>.Create answers interface members by name, where a property getter
 * is named get_X, so each test supplies only the members the code under test reads.
 */
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Parameters;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Downloads;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.ViewModels.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.HostApp
{
    /// <summary>
    /// The host app's own services as the container builds them: sign-in servers, the app state, and the REST
    /// client base over a real HttpClient whose handler answers from the request.
    /// </summary>
    public class HostAppServicesTests
    {
        /// <summary>
        /// Builds a ConnectionProvider whose settings service returns one AppSettingsProvider
        /// holding the raw custom-server string and the selected name. Localization echoes its
        /// first argument, so the built-in servers' display names are their keys. With null for
        /// both arguments the provider holds only the two built-in servers.
        /// </summary>
        private static ConnectionProvider NewConnections(string custom, string selected)
        {
            var settings = new AppSettingsProvider { CustomConnections = custom, SelectedConnectionName = selected };
            var service = Fake<IAppSettingsService>.Create(("get_AppSettingsProvider", _ => settings)).Service;
            var localization = Fake<ILocalizationService>.Create(("GetLocalizedText", a => a[0].ToString())).Service;
            return new ConnectionProvider(localization, service);
        }

        [Fact]
        public void SavedCustomServersFollowTheBuiltInOnes_AndOnlyTheyAreSavedBack()
        {
            // The setting is '~'-separated 'label;url' entries. Zeta is listed before Alpha,
            // Alpha's URL ends in a slash, and the selected name is upper-case.
            var provider = NewConnections("Zeta;https://zeta.test~Alpha;https://alpha.test/", "ALPHA");

            // Production and Sandbox come first, followed by the two custom entries.
            Assert.Equal(new[] { ConnectionType.Production, ConnectionType.Sandbox, ConnectionType.Custom, ConnectionType.Custom },
                provider.Connections.Select(c => c.ConnectionType));
            // Custom entries are sorted by label, Alpha before Zeta, whatever their order in the
            // setting.
            Assert.Equal(new[] { "Alpha", "Zeta" }, provider.Connections.Skip(2).Select(c => c.DisplayName));
            // The saved selection matches ignoring case, so 'ALPHA' selects index 2, which is
            // Alpha.
            Assert.True(provider.Connections[2].IsSelected);
            Assert.Equal("https://test.salesforce.com", provider.Connections[1].ServerUrl);
            // Only the custom servers are written back. They appear in sorted order, and the
            // trailing slash is gone from Alpha's URL.
            Assert.Equal("Alpha;https://alpha.test~Zeta;https://zeta.test", provider.SerializeToSetting());
        }

        [Fact]
        public void AddingAServer_MakesItHttps_ReplacesAnExistingLabel_AndRefusesAMalformedOne()
        {
            // No saved servers, so the provider starts with just the two built-in ones.
            var provider = NewConnections(null, null);

            var added = provider.AddOrReplaceConnection(" Lab ", "http://lab.test:8080/login");
            Assert.Equal("https://lab.test/login", added.ServerUrl);
            Assert.Same(added, provider.AddOrReplaceConnection("LAB", "lab2.test"));
            Assert.Equal("https://lab2.test", added.ServerUrl);
            // Two built-in servers plus the single Lab entry; the replacement added nothing.
            Assert.Equal(3, provider.Connections.Count);
            // An unparsable URL throws a plain Exception. Assert.Throws matches that exact type,
            // not a subtype.
            Assert.Throws<Exception>(() => provider.AddOrReplaceConnection("Bad", "https://[bad"));
            // Removal reports whether the entry was present: true the first time, false once it is
            // gone.
            Assert.True(provider.RemoveConnection(added));
            Assert.False(provider.RemoveConnection(added));
        }

        [Fact]
        public void ACdnFolderUrlWithNoFileNameIsKeptAsItIs()
        {
            // A URL ending in '/' has no file name to encode, so it is returned unchanged.
            Assert.Equal("https://cdn.test/content/", CDNContentFilePathHelper.ProperlyEncodeHttpFileUrl("https://cdn.test/content/"));
        }

        [Fact]
        public async Task ACancelledDownloadRunsTotalDoesNotCarryIntoTheNextRun()
        {
            // Every executor's Cancel completes at once, so the test measures only the
            // controller's own counting.
            static Task Idle(object[] _) => Task.CompletedTask;
            var initial = new InitialQueue();
            // Gives WorkArrived a subscriber before any downloads are added.
            initial.WorkArrived += (_, _) => { };
            var controller = new PresentationDownloadController(new LogWrapper(),
                Fake<IPrepareExecutor>.Create(("Cancel", Idle)).Service, Fake<IDownloadExecutor>.Create(("Cancel", Idle)).Service,
                Fake<IFinalizerExecutor>.Create(("Cancel", Idle)).Service, initial, Fake<IErrorExecutor>.Create(("Cancel", Idle)).Service);

            // Two null entries go in and are cancelled. The next run adds one, so its total must
            // be 1, not 3.
            controller.AddDownloads(new KeyMessageDownloadInfo[2]);
            await controller.Cancel(false);
            controller.AddDownloads(new KeyMessageDownloadInfo[1]);
            var total = controller.TotalDownloads;
            // Cancels the second run with the default argument.
            await controller.Cancel();

            Assert.Equal(1, total);
        }

        [Fact]
        public void SignInStartsTheDownloads_AndOpeningThePlayerKeepsTheOfflineMode()
        {
            DispatcherHelper.Initialize(true);
            // The vault sign-in observable yields true at once and IsAuthenticated is true, so the
            // provider starts in MediaLibraryDownloading.
            var auth = Fake<IAuthProvider>.Create(
                ("get_IsVaultAuthenticatedObservable", _ => Observable.Return(true)),
                ("get_IsAuthenticated", _ => true)).Service;
            using var states = new AppStateProvider(auth);
            Assert.Equal(AppState.MediaLibraryDownloading, states.AppState);

            // With the media library toggled offline, asking for the CLM player returns
            // LoggedInOfflineClmPlayer instead of ClmPlayer. With product samples offline, it
            // returns LoggedInProductSamplesOffline.
            states.UpdateState(AppZone.AppWide, AppState.MediaLibraryToggledOffline);
            Assert.Equal(AppState.LoggedInOfflineClmPlayer, states.UpdateState(AppZone.AppWide, AppState.ClmPlayer));
            states.UpdateState(AppZone.AppWide, AppState.ProductSamplesToggledOffline);
            Assert.Equal(AppState.LoggedInProductSamplesOffline, states.UpdateState(AppZone.AppWide, AppState.ClmPlayer));

            // Asking again keeps the offline state.
            Assert.Equal(AppState.LoggedInProductSamplesOffline, states.UpdateState(AppZone.AppWide, AppState.ClmPlayer));
            // Back in MediaLibraryDownloading the player request gives plain ClmPlayer. From
            // ClmPlayer, a request for AgendaClmPlayer returns ClmPlayer, while the same request
            // from MediaLibraryDownloading is granted.
            states.UpdateState(AppZone.AppWide, AppState.MediaLibraryDownloading);
            states.UpdateState(AppZone.AppWide, AppState.ClmPlayer);
            Assert.Equal(AppState.ClmPlayer, states.UpdateState(AppZone.AppWide, AppState.AgendaClmPlayer));
            states.UpdateState(AppZone.AppWide, AppState.MediaLibraryDownloading);
            Assert.Equal(AppState.AgendaClmPlayer, states.UpdateState(AppZone.AppWide, AppState.AgendaClmPlayer));
        }

        /// <summary>
        /// Records every request and answers with the status and JSON body that the given function
        /// computes from it, so HttpClient runs without a network.
        /// </summary>
        private sealed class Answering : HttpMessageHandler
        {
            public readonly List<HttpRequestMessage> Requests = new List<HttpRequestMessage>();
            private readonly Func<HttpRequestMessage, (HttpStatusCode, string)> _answer;
            public Answering(Func<HttpRequestMessage, (HttpStatusCode, string)> answer) => _answer = answer;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Requests are kept so the test can check method, URI and headers after the call.
                Requests.Add(request);
                var (status, json) = _answer(request);
                return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
            }
        }

        /// <summary>
        /// Session whose auth context returns fixed REST parameters: vault URL, session id, a
        /// percent-encoded user name, the API base URL and a version string.
        /// </summary>
        private sealed class Session : SessionContextProvider
        {
            public override IAuthContext AuthContext { get; } = Fake<IAuthContext>.Create(
                ("get_RestApiParams", _ => RestApiRequestContext.Create("https://vault.test", "session-1", "rep%40pharma.test", "https://api.test/base/", "V1"))).Service;
        }

        [Fact]
        public async Task ASignatureRequestIsCancelledUnderTheSessionsVaultHeaders()
        {
            // The handler echoes the URI's last segment as signinId, which shows which id reached
            // the URL.
            var handler = new Answering(r => (HttpStatusCode.OK, "{\"status\":\"SUCCESS\",\"data\":{\"signinId\":\"" + r.RequestUri.Segments.Last() + "\"}}"));
            var client = new RemoteSignatureRestApiClient(new Session(), new LogWrapper(), handler, Fake<IFeatureFlags>.Create().Service);

            var response = await client.CancelSignatureCapture("S-7");

            Assert.Equal("SUCCESS", response.Status);
            Assert.Equal("S-7", response.Data.SigninId);
            var request = Assert.Single(handler.Requests);
            Assert.Equal(HttpMethod.Delete, request.Method);
            // The id is placed under api/v3/hcp-proxy/signature-requests on the session's base
            // URL, and the call uses DELETE.
            Assert.Equal("https://api.test/base/api/v3/hcp-proxy/signature-requests/S-7", request.RequestUri.ToString());
            // The session id travels in X-Vault-Session. Authorization is Basic: the user name is
            // percent-decoded, paired with a fixed password part, then Base64-encoded.
            Assert.Equal("session-1", request.Headers.GetValues("X-Vault-Session").Single());
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("rep@pharma.test:pwDoesntMatter")), request.Headers.GetValues("Authorization").Single());

            // An empty id returns null without sending anything, so the handler still holds only
            // the one request.
            Assert.Null(await client.CancelSignatureCapture(""));
            Assert.Single(handler.Requests);
        }

        [Fact]
        public void SortColumnsAndTheirSavedNamesConvertBothWays()
        {
            // Each listed column's sort name is its enum name, and that name converts back to the
            // same column.
            foreach (var column in new[] { Columns.Name, Columns.Product, Columns.DownloadStatus, Columns.Status, Columns.LastOpened, Columns.Favorites, Columns.MediaType })
            {
                string name = MediaLibraryColumns.getColumnSortName(column);
                Assert.Equal(column.ToString(), name);
                Assert.Equal(column, MediaLibraryColumns.ColumnNameToEnum(name));
            }
            // Score has no sort name, and an empty name maps to no column.
            Assert.Equal(string.Empty, MediaLibraryColumns.getColumnSortName(Columns.Score));
            Assert.Null(MediaLibraryColumns.ColumnNameToEnum(""));
        }

        /// <summary>
        /// Fake presentation answering Name, LastOpened, MatchPoints and PresLastModifiedDate. The
        /// modified date varies only in its day, which breaks score ties.
        /// </summary>
        private static IMediaLibraryClmPresentationViewModel Pres(string name, DateTime? opened = null, double points = 0, int modifiedDay = 1) =>
            Fake<IMediaLibraryClmPresentationViewModel>.Create(("get_Name", _ => name), ("get_LastOpened", _ => opened),
                ("get_MatchPoints", _ => points), ("get_PresLastModifiedDate", _ => new DateTime(2026, 1, modifiedDay))).Service;

        [Fact]
        public void TheLibrarySortKeepsMissingValuesLastInBothDirections_AndBreaksScoreTiesByName()
        {
            // One item has an empty name and one, Beta, has no LastOpened, to show where missing
            // values go.
            var items = new[] { Pres("", new DateTime(2026, 3, 1)), Pres("Beta"), Pres("alpha", new DateTime(2026, 2, 1)), Pres("Gamma", new DateTime(2026, 4, 1)) };

            // Name descending is alphabetical rather than by character code, Gamma, Beta, alpha,
            // and the empty name stays last.
            Assert.Equal(new[] { "Gamma", "Beta", "alpha", "" }, items.OrderBy(x => x, new PresentationComparer(Columns.Name, true)).Select(x => x.Name));
            // LastOpened ascending runs from earliest to latest, alpha, the unnamed item, Gamma,
            // and then Beta, which has no date.
            Assert.Equal(new[] { "alpha", "", "Gamma", "Beta" }, items.OrderBy(x => x, new PresentationComparer(Columns.LastOpened)).Select(x => x.Name));
            // Descending reverses the dated items, but undated Beta still comes last.
            Assert.Equal(new[] { "Gamma", "", "alpha", "Beta" }, items.OrderBy(x => x, new PresentationComparer(Columns.LastOpened, true)).Select(x => x.Name));

            // Three items tie on 2 points; c has the later modified day (5) and a and b share day
            // 1.
            var scored = new[] { Pres("b", points: 2), Pres("a", points: 2), Pres("c", points: 2, modifiedDay: 5), Pres("d", points: 9) };
            // Score descending puts d (9 points) first. Among the ties c leads by its later
            // modified date, then a before b by name.
            Assert.Equal(new[] { "d", "c", "a", "b" }, scored.OrderBy(x => x, new PresentationComparer(Columns.Score, true)).Select(x => x.Name));
        }
    }
}
