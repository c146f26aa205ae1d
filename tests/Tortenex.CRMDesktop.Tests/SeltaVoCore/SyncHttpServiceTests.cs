using System.Collections.Specialized;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;
using SeltaVo.Sync.Vault;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Models.Auth;
using Tortenex.CrmDesktop.Services.Core.Settings;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// The sync client's HTTP layer (SeltaVo Sync/Vault/SyncHttpService) as the program joins it: the real
    /// settings provider parses the common settings, and the real HttpClientWithProxyCredentials sends
    /// through a handler that answers from the request. The signed-in state and the re-sign-in are
    /// plain stand-ins.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class SyncHttpServiceTests
    {
        /// <summary>
        /// Every request that reaches the handler, in order; tests count it to see whether a retry
        /// happened.
        /// </summary>
        private readonly List<HttpRequestMessage> _requests = new List<HttpRequestMessage>();
        private Func<HttpRequestMessage, HttpResponseMessage> _answer;
        /// <summary>
        /// Both are read by the doubles on every call, so a test can sign out mid-test and the
        /// re-sign-in can switch sessions.
        /// </summary>
        private bool _signedIn = true;
        private string _session = "session-1";
        private readonly Fake<IAuthService> _authService;

        public SyncHttpServiceTests()
        {
            var common = new TortenexCommonProvider(Fake<ILogWrapper>.Create().Service);
            var authProvider = Fake<IAuthProvider>.Create(
                ("get_IsVaultAuthenticated", _ => _signedIn),
                ("get_SessionId", _ => _session),
                ("get_Vault", _ => new Vault { Url = "https://vault.test/ui" }));
            // Signing in again opens a new session.
            var authService = Fake<IAuthService>.Create(("EnsureAuthenticated", _ => { _session = "session-2"; return Task.FromResult(true); }));
            // Kept to read how often EnsureAuthenticated was called.
            _authService = authService.Fake;

            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IUpdateService>.Create().Service).As<IUpdateService>();
            builder.RegisterInstance(common).As<ITortenexCommonProvider>();
            builder.RegisterInstance(authProvider.Service).As<IAuthProvider>();
            builder.RegisterInstance(authService.Service).As<IAuthService>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);

            // Asserted so that a settings parse failure shows up here; the parsed server and
            // version give each request's host crm.test and its /v24 path prefix.
            Assert.True(common.ParseSettings("{\"tortenexCommon\":{\"tortenex_server__v\":\"https://crm.test/\",\"tortenex_version__v\":\"v24\"}}"));
        }

        // Callers reach it through the interface (ObjectIdSyncService, SyncConfigService).
        private static ISyncHttpService Service => new SyncHttpService();

        /// <summary>
        /// A new client for each request; if HttpMessageInvoker's private _handler field were not
        /// found, GetField would return null and SetValue would throw.
        /// </summary>
        private HttpClientWithProxyCredentials Client()
        {
            var client = new HttpClientWithProxyCredentials();
            // The client's own handler is swapped for one that answers here from the request.
            typeof(HttpMessageInvoker).GetField("_handler", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(client, new Answering(r => { _requests.Add(r); return _answer(r); }));
            return client;
        }

        private sealed class Answering(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
        {
            /// <summary>
            /// Answers synchronously and ignores the cancellation token.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                => Task.FromResult(answer(request));
        }

        private static string Read(Stream stream)
        {
            // Rewinds first so the whole body is read whatever position the stream was left at;
            // the stream must support seeking.
            stream.Position = 0;
            return new StreamReader(stream).ReadToEnd();
        }

        [Fact]
        public async Task Get_sends_the_session_to_the_settings_host_and_unzips_the_answer()
        {
            // The answer echoes the requested path and query, gzip-compressed and marked gzip, so
            // the expected plain text proves both the URL built and the decoding.
            _answer = r =>
            {
                var zipped = new MemoryStream();
                // leaveOpen true keeps zipped usable after the gzip stream is disposed, and that
                // disposal writes the gzip trailer before ToArray copies the bytes.
                using (var gz = new GZipStream(zipped, CompressionLevel.Fastest, true))
                {
                    gz.Write(Encoding.UTF8.GetBytes("ids for " + r.RequestUri.PathAndQuery));
                }
                var content = new ByteArrayContent(zipped.ToArray());
                content.Headers.ContentEncoding.Add("gzip");
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = content };
            };

            var (response, error) = await Service.Get("/api/sync/ids?x=1",
                new NameValueCollection { { "object", "account__v" } }, httpClient: Client());

            Assert.Equal(string.Empty, error);
            // The v24 prefix comes from the settings, ?x=1 is kept and the collection adds
            // &object=account__v.
            Assert.Equal("ids for /v24/api/sync/ids?x=1&object=account__v", Read(response));
            var sent = Assert.Single(_requests);
            Assert.Equal("crm.test", sent.RequestUri.Host);
            Assert.Equal("session-1", sent.Headers.GetValues("X-Vault-Session").Single());
            Assert.Equal("https://vault.test", sent.Headers.GetValues("X-Vault-Endpoint").Single());
        }

        [Fact]
        public async Task Post_signs_in_again_after_401_and_sends_the_body_again()
        {
            var bodies = new List<string>();
            _answer = r =>
            {
                bodies.Add(r.Content.ReadAsStringAsync().Result);
                // The first send gets 401 and the second 200, so the answer 'saved 2' shows
                // exactly one retry.
                return bodies.Count == 1
                    ? new HttpResponseMessage(HttpStatusCode.Unauthorized)
                    : new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("saved " + bodies.Count) };
            };

            var (response, error) = await Service.Post("/api/sync/objects", content: new StringContent("batch"), httpClient: Client());

            Assert.True(response != null, error);
            Assert.Equal("saved 2", Read(response));
            // Both sends carried the body, so the content could be read again for the retry.
            Assert.Equal(new[] { "batch", "batch" }, bodies);
            Assert.Equal(1, _authService.Calls["EnsureAuthenticated"]);
        }

        [Fact]
        public async Task A_request_resent_after_a_new_sign_in_carries_the_new_session()
        {
            // session-1 has expired; the server takes only the session of the new sign-in.
            var sessions = new List<string>();
            _answer = r =>
            {
                // The session header is read from each attempt, and only session-2 is accepted.
                sessions.Add(r.Headers.GetValues("X-Vault-Session").Single());
                return sessions.Last() == "session-2"
                    ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("ids") }
                    : new HttpResponseMessage(HttpStatusCode.Unauthorized);
            };

            var (response, error) = await Service.Get("/api/sync/ids", httpClient: Client());

            Assert.True(response != null, error);
            // The retry built its headers anew after the re-sign-in instead of reusing session-1.
            Assert.Equal(new[] { "session-1", "session-2" }, sessions);
        }

        [Fact]
        public async Task Client_errors_are_not_retried_and_nothing_is_sent_while_signed_out()
        {
            // 404 is a client error: one request, no retry, and the status code appears in the
            // error text.
            _answer = _ => new HttpResponseMessage(HttpStatusCode.NotFound);
            var (response, error) = await Service.Get("/api/missing", httpClient: Client());
            Assert.Null(response);
            Assert.Contains("404", error);
            Assert.Single(_requests);

            // Signed out, the call returns before sending, so the request count stays at one.
            _signedIn = false;
            (response, error) = await Service.Get("/api/missing", httpClient: Client());
            Assert.Null(response);
            Assert.Equal("null authentication data", error);
            Assert.Single(_requests);
        }
    }
}
