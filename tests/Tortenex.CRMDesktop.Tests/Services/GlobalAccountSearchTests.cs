/*
 * Tests global account search and import against an HttpListener on a free loopback port. Serve
 * answers every request with the current _answer and records its method, path, body, Authorization
 * header and X-Network-Session-Id header. Session puts a log and an event aggregator into the
 * global service locator and builds a SessionContextProvider whose auth context points at the
 * listener's /api, so the services' request URLs reach the listener. A further test maps a search
 * result into the network-account DTO list, with the locator swapped for one that holds a metadata
 * provider.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Parameters;
using MelneDor.Common.Wrappers;
using Prism.Events;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.ViewModel.Network;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;
using Tortenex.CrmDesktop.Services.GlobalAccountSearch;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Services
{
    /// <summary>
    /// Global account search and import send through the program's shared HttpClient, so the Vault
    /// server is an HTTP listener on this machine, on a free port, that answers from the request.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class GlobalAccountSearchTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _endPoint;
        /// <summary>
        /// Appended to from Serve's thread under a lock. The reply is written only after the
        /// request is recorded, so the entry is there once the awaited service call returns.
        /// </summary>
        private readonly List<(string Method, string Url, string Body, string Authorization, string NetworkSession)> _requests = new();
        /// <summary>
        /// Read for each request, so changing it between calls changes the next reply.
        /// </summary>
        private string _answer;

        public GlobalAccountSearchTests()
        {
            // Binding port 0 lets the OS pick a free port, which is released straight away so the
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _endPoint = $"http://localhost:{port}";
            _listener.Prefixes.Add(_endPoint + "/");
            _listener.Start();
            // The serve loop runs in the background for the whole test and ends when Dispose
            // closes the listener.
            _ = Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once the listener is closed, which ends the loop.
                try { context = await _listener.GetContextAsync(); } catch { return; }
                var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                lock (_requests)
                {
                    _requests.Add((context.Request.HttpMethod, context.Request.Url.PathAndQuery, body,
                        context.Request.Headers["Authorization"], context.Request.Headers["X-Network-Session-Id"]));
                }
                var bytes = Encoding.UTF8.GetBytes(_answer);
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                // Closing the response sends it to the waiting client.
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();

        private SessionContextProvider Session()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(new LogWrapper()).As<ILogWrapper>();
            builder.RegisterInstance(new EventAggregator()).As<IEventAggregator>();
            var locator = new AutofacServiceLocator(builder.Build());
            // Each call replaces the global locator with one that holds only the log and the event
            // aggregator.
            ServiceLocator.SetLocatorProvider(() => locator);
            var session = new SessionContextProvider();
            // The first argument, the listener address plus /api, is the base of every request
            // path checked below.
            session.AuthContext.Overlay(AuthContext.Create(_endPoint + "/api", "sess-1", "ann", "u1", "https://ai.test", null, null, null), true);
            return session;
        }

        [Fact]
        public async Task SearchPostsTheTermsAndKeepsOnlySuccessfulAnswersWithAccounts()
        {
            var service = new GlobalAccountSearchService(new LogWrapper(), Session());
            _answer = "{\"responseStatus\":\"SUCCESS\",\"data\":[{\"id\":\"a1\",\"insideTerritory\":true,\"accountFieldValueMap\":{\"name__v\":\"Clinic\"}}]}";

            // isPersonAccount false sends HCO as the account type; leaving it out sends ALL, as
            // the second search shows.
            var found = await service.GlobalAccountSearchAsync("sess-1", "net-1", "clinic", isPersonAccount: false);

            Assert.Equal("a1", found.AccountDetails.Single().Id);
            Assert.True(found.AccountDetails[0].InsideTerritory);
            var request = _requests.Single();
            // Authorization carries the session id passed to the call unchanged, and
            // X-Network-Session-Id carries the network session.
            Assert.Equal(("POST", "/api/v25.2/app/vaultcrm/v2/external/global-accounts/records", "sess-1", "net-1"),
                (request.Method, request.Url, request.Authorization, request.NetworkSession));
            Assert.Contains("\"accountSearchTerm\":\"clinic\"", request.Body);
            Assert.Contains("\"accountType\":\"HCO\"", request.Body);
            // An address term that was not given is sent as an empty string.
            Assert.Contains("\"addressSearchTerm\":\"\"", request.Body);

            _answer = "{\"responseStatus\":\"FAILURE\",\"data\":[{\"id\":\"a2\"}]}";
            // A FAILURE answer gives null AccountDetails even though its data holds an account.
            Assert.Null((await service.GlobalAccountSearchAsync("sess-1", "net-1", "x")).AccountDetails);
            Assert.Contains("\"accountType\":\"ALL\"", _requests[1].Body);
        }

        [Fact]
        public async Task AnAccountWithAnEmptyMultiValueFieldStillReachesTheResultsList()
        {
            var service = new GlobalAccountSearchService(new LogWrapper(), Session());
            // specialty_1__v arrives as an empty JSON array, the parent list is empty, and the
            // field names carry the account__v. prefix.
            _answer = "{\"responseStatus\":\"SUCCESS\",\"data\":[{\"id\":\"a1\",\"accountFieldValueMap\":{\"account__v.formatted_name__v\":\"Clinic\",\"account__v.specialty_1__v\":[]},\"parentAccountRecords\":[]}]}";
            var found = await service.GlobalAccountSearchAsync("sess-1", "net-1", "clinic");
            // The mapping below runs with a locator that holds only a metadata provider with no
            // configured answers.
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);

            var account = Assert.Single(GAStoNASAccountDataUtils.ToNASAccountDtoList(found));

            // The account__v. prefix is gone from field names, and the empty array maps to a null
            // value.
            Assert.Equal("Clinic", account.FormattedName);
            Assert.Null(account.Details.Fields.Single(f => f.FieldName == "specialty_1__v").Value);
        }

        [Fact]
        public async Task ImportSendsTheAccountWithItsSourceAndReturnsTheServerAnswer()
        {
            // The import's Authorization header comes from this provider's session id, sess-2.
            var auth = Fake<IAuthProvider>.Create(("get_SessionId", _ => "sess-2")).Service;
            var service = new GlobalAccountImportService(new LogWrapper(), Session(), auth);
            _answer = "{\"responseStatus\":\"SUCCESS\",\"data\":[{\"objectName\":\"account__v\",\"id\":\"a1\"}]}";

            var result = await service.ImportAccountAsync(new GlobalAccountImportRequestDto { AccountId = "a1", ParentAccountIds = { "p1" } }, GlobalAccountImportSource.network);

            Assert.Equal("a1", result.Data.Single().Id);
            var request = _requests.Single();
            // Import uses API v24.3 and the v3 import path, and the source enum's name becomes the
            // addToTerritorySource value.
            Assert.Equal("/api/v24.3/app/vaultcrm/v3/external/global-accounts/import?addToTerritorySource=network", request.Url);
            Assert.Equal("sess-2", request.Authorization);
            Assert.Contains("\"parentAccountIds\":[\"p1\"]", request.Body);
        }
    }
}
