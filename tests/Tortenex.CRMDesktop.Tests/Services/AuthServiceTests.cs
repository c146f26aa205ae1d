/*
 * Drives AuthService against replies built in this process. The constructor gives the service a
 * credential store that reads and writes the _credentials dictionary, a network check that reads
 * _online, and the real AuthProvider. It then points the shared auth HttpClient at Answering. Each
 * test sets _answer, which turns a request and its body into a status and JSON, and then calls one
 * service method. Answering records every request in _requests, so afterwards the test can check
 * URLs, headers and form fields alongside the stored tokens and the sign-in state.
 */
using System.Net;
using System.Reflection;
using System.Web;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Parameters.DebugOptionsFromFile;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Auth;
using Tortenex.CrmDesktop.Services.Core.Auth;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Services
{
    /// <summary>
    /// AuthService signs in, renews and keeps the Vault session alive through the program's shared
    /// auth HttpClient, whose handler is swapped for one that answers here from the request. The
    /// credential store (an OS service) and the network check are stand-ins; the sign-in state is the
    /// real AuthProvider.
    /// </summary>
    public class AuthServiceTests : IDisposable
    {
        /// <summary>
        /// Every request that reached Answering, in the order it was sent, with its body read as
        /// text (null when the request had no content); tests index into it to check which calls
        /// were made.
        /// </summary>
        private readonly List<(HttpRequestMessage Request, string Body)> _requests = new();
        /// <summary>
        /// Assigned by each test before it calls the service; tests that expect no traffic leave it
        /// unset and check that _requests stays empty.
        /// </summary>
        private Func<HttpRequestMessage, string, (HttpStatusCode, string)> _answer;
        /// <summary>
        /// Backs the credential store: a missing type reads as null, and a store overwrites the
        /// entry and reports true, so tests can seed tokens and later see what the service saved.
        /// </summary>
        private readonly Dictionary<CredentialType, string> _credentials = new();
        /// <summary>
        /// Read on every network check, so flipping it partway through a test takes effect at the
        /// next sign-in.
        /// </summary>
        private bool _online = true;
        private readonly AuthProvider _authProvider = new AuthProvider();
        private readonly AuthService _service;

        public AuthServiceTests()
        {
            var appSettings = Fake<IAppSettingsService>.Create(("get_AppSettingsProvider",
                _ => Fake<IAppSettingsProvider>.Create(("get_AuthorizationDomain", _ => "auth.test")).Service)).Service;
            var settings = new AuthSettings(appSettings, Fake<IDebugOptionsProvider>.Create().Service);
            var tokens = Fake<IAuthTokenService>.Create(
                ("RetrieveCredentialAsync", a => Task.FromResult(_credentials.GetValueOrDefault((CredentialType)a[0]))),
                ("StoreCredentialAsync", a => { _credentials[(CredentialType)a[0]] = (string)a[1]; return Task.FromResult(true); }));
            // The shared _authProvider is passed in here, so tests can read the sign-in state
            // straight after each call.
            _service = new AuthService(settings, Fake<ITortenexCommonProvider>.Create().Service, Fake<IUserInfoProvider>.Create().Service,
                null, null, tokens.Service, Fake<IDialogService>.Create().Service, Fake<IAppArgumentService>.Create().Service,
                _authProvider, Fake<INetworkWrapper>.Create(("IsNetworkAvailable", _ => _online)).Service,
                Fake<IMessageService>.Create().Service, new LogWrapper(), appSettings);

            // Sets the private handler of the static auth HttpClient through reflection, so every
            // request the service sends lands in Answering; each test instance installs its own
            // Answering over the previous one.
            typeof(HttpMessageInvoker).GetField("_handler", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(HttpClientInstanceAuth.Instance, new Answering(this));
        }

        public void Dispose() => _service.Dispose();

        /// <summary>
        /// Reads the body, records the request, then builds the response from _answer; a null JSON
        /// reply becomes an empty body.
        /// </summary>
        private sealed class Answering(AuthServiceTests test) : HttpMessageHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
                test._requests.Add((request, body));
                var (status, json) = test._answer(request, body);
                return new HttpResponseMessage(status) { Content = new StringContent(json ?? "") };
            }
        }

        /// <summary>
        /// Parses a URL-encoded form body and returns one field, or null when the field or the body
        /// is missing; for example, Form("device_id=d1&amp;x=2", "device_id") gives d1.
        /// </summary>
        private static string Form(string body, string key) => HttpUtility.ParseQueryString(body ?? "")[key];

        /// <summary>
        /// Discovery reply with one auth profile: the session endpoint, client id idam, and a token
        /// endpoint that advertises S256 code challenges.
        /// </summary>
        private const string Discovery = "{\"data\":{\"auth_profiles\":[{\"vault_session_endpoint\":\"https://auth.test/session\",\"as_client_id\":\"idam\",\"as_metadata\":{\"token_endpoint\":\"https://auth.test/token\",\"code_challenge_methods_supported\":[\"S256\"]}}]}}";

        [Fact]
        public async Task NonInteractiveSignInRenewsTheStoredSession()
        {
            _credentials[CredentialType.DeviceId] = "d1";
            _credentials[CredentialType.SessionRenewalToken] = "r1";
            // Renewal answers only when the form carries the stored device id and renewal token
            // together with the vault and user ids passed to the call; any other path, or any
            // mismatch, gets 404.
            _answer = (r, body) => r.RequestUri.AbsolutePath switch
            {
                "/auth/discovery" => (HttpStatusCode.OK, Discovery),
                "/api/v24.3/renewsession" when Form(body, "device_id") == "d1" && Form(body, "session_renewal_token") == "r1"
                    && Form(body, "vaultId") == "V1" && Form(body, "userId") == "U1"
                    => (HttpStatusCode.OK, "{\"sessionId\":\"S2\",\"session_renewal_token\":\"r2\",\"vaultIds\":[{\"id\":\"V1\",\"name\":\"Main\",\"url\":\"https://vault.test\"}]}"),
                _ => (HttpStatusCode.NotFound, "{}"),
            };

            var result = await _service.AuthenticateNonInteractive("ann", "vault.test", "V1", "U1");

            Assert.Equal(AuthErrorCode.Success, result.ErrorCode);
            Assert.Equal("S2", result.SessionId);
            Assert.Equal("V1", Assert.Single(result.Vaults).Id);
            // Discovery goes first, on the authorization domain; the renewal goes second, on the
            // vault host given to the call.
            Assert.Equal("https://auth.test/auth/discovery", _requests[0].Request.RequestUri.GetLeftPart(UriPartial.Path));
            Assert.Equal("vault.test", _requests[1].Request.RequestUri.Host);
            Assert.True(_authProvider.IsAuthenticated);
            Assert.Equal(("S2", "U1"), (_authProvider.SessionId, _authProvider.UserId));
            // The renewal token from the reply replaces the stored r1.
            Assert.Equal("r2", _credentials[CredentialType.SessionRenewalToken]);
            Assert.Equal(AuthStatusType.Authorized, _service.CurrentAuthStatus);
        }

        [Fact]
        public async Task NonInteractiveSignInFailsWithoutStoredTokensAnIncompleteRenewalOrNetwork()
        {
            // Every request other than discovery gets a session id, but no renewal token and no
            // vault list.
            _answer = (r, _) => r.RequestUri.AbsolutePath == "/auth/discovery"
                ? (HttpStatusCode.OK, Discovery)
                : (HttpStatusCode.OK, "{\"sessionId\":\"S2\"}");

            // With no tokens stored, the call fails before sending anything, not even discovery.
            Assert.Equal(AuthErrorCode.UnableToRenewSession, (await _service.AuthenticateNonInteractive("ann", "vault.test", "V1", "U1")).ErrorCode);
            Assert.Empty(_requests);

            // A reply without a new renewal token keeps the old one and signs nobody in.
            _credentials[CredentialType.DeviceId] = "d1";
            _credentials[CredentialType.SessionRenewalToken] = "r1";
            Assert.Equal(AuthErrorCode.UnableToRenewSession, (await _service.AuthenticateNonInteractive("ann", "vault.test", "V1", "U1")).ErrorCode);
            Assert.Equal("r1", _credentials[CredentialType.SessionRenewalToken]);
            Assert.False(_authProvider.IsAuthenticated);
            Assert.Equal(AuthStatusType.Unauthorized, _service.CurrentAuthStatus);

            // The tokens are still stored at this point, so the NetworkNotAvailable code below
            // comes from the network check alone.
            _online = false;
            Assert.Equal(AuthErrorCode.NetworkNotAvailable, (await _service.AuthenticateNonInteractive("ann", "vault.test", "V1", "U1")).ErrorCode);
            Assert.Equal(AuthStatusType.NoInternetConnection, _service.CurrentAuthStatus);
        }

        [Fact]
        public async Task SessionRequestListsTheCrmVaultsAndKeepsTheRenewalToken()
        {
            // A full session comes back only when the bearer access token and device id arrive.
            // The vault list mixes app families, includes one vault without a URL, and spells the
            // family in different cases.
            _answer = (r, body) => (HttpStatusCode.OK, r.Headers.Authorization?.ToString() == "Bearer at" && Form(body, "device_id") == "d1"
                ? "{\"sessionId\":\"S1\",\"userId\":\"U1\",\"session_renewal_token\":\"r9\",\"vaultIds\":[" +
                  "{\"id\":\"2\",\"name\":\"Beta\",\"url\":\"https://b.test\",\"appFamily\":\"vaultcrm__v\"}," +
                  "{\"id\":\"3\",\"name\":\"Docs\",\"url\":\"https://c.test\",\"appFamily\":\"docs\"}," +
                  "{\"id\":\"4\",\"name\":\"NoUrl\",\"appFamily\":\"vaultcrm_v\"}," +
                  "{\"id\":\"1\",\"name\":\"Alpha\",\"url\":\"https://a.test\",\"appFamily\":\"VAULTCRM_V\"}]}"
                : "{}");
            // Only the session endpoint and the client id are filled in for this request.
            var profile = new AuthProfile("https://auth.test/session", "idam", "", "", true, "");

            var (code, sessionId, userId, vaults) = await _service.RequestSession("at", profile, "d1", "vault.test");

            Assert.Equal((AuthErrorCode.Success, "S1", "U1"), (code, sessionId, userId));
            // Docs and NoUrl are dropped, and Alpha comes first although the reply lists it last.
            Assert.Equal(new[] { "Alpha", "Beta" }, vaults.Select(v => v.Name));
            Assert.Equal("r9", _credentials[CredentialType.SessionRenewalToken]);
            // The session endpoint is called with the client id as its only query parameter.
            Assert.Equal("client_id=idam", _requests[0].Request.RequestUri.Query.TrimStart('?'));

            // A reply without a user id is no session, though its renewal token was kept.
            _answer = (_, _) => (HttpStatusCode.OK, "{\"sessionId\":\"S1\",\"session_renewal_token\":\"r10\"}");
            // The shorter call leaves out the device id and the vault host.
            Assert.Equal(AuthErrorCode.NoSessionId, (await _service.RequestSession("at", profile)).errorCode);
            Assert.Equal("r10", _credentials[CredentialType.SessionRenewalToken]);
        }

        [Fact]
        public async Task KeepAliveRetriesOnceAfterForbiddenAndReportsServerErrors()
        {
            // With no vault signed in yet, keep-alive returns false without sending anything, so
            // _answer can stay unset.
            Assert.False(await _service.CallSessionKeepAlive());
            Assert.Empty(_requests);

            _authProvider.SetVaultAuthResult(new VaultAuthResult(VaultAuthErrorCode.Success, "S1", new Vault { Id = "V1", Name = "Main", Url = "https://vault.test" }));
            var forbidden = 1;
            // Any header other than S1 gets 401. With S1, the first call gets 403 and later calls
            // succeed, because forbidden counts down from 1.
            _answer = (r, _) => r.Headers.Authorization?.ToString() != "S1" ? (HttpStatusCode.Unauthorized, "{}")
                : forbidden-- > 0 ? (HttpStatusCode.Forbidden, "{}") : (HttpStatusCode.OK, "{\"responseStatus\":\"SUCCESS\"}");

            Assert.True(await _service.CallSessionKeepAlive());
            // Two requests: the forbidden one and one retry, both to the keep-alive path under the
            // vault URL.
            Assert.Equal(2, _requests.Count);
            Assert.All(_requests, x => Assert.Equal("https://vault.test/v24.3/keep-alive", x.Request.RequestUri.ToString()));

            // From here on every request gets 500.
            _answer = (_, _) => (HttpStatusCode.InternalServerError, "{}");
            Assert.False(await _service.CallSessionKeepAlive());
            Assert.Equal(AuthStatusType.ServerError, _service.CurrentAuthStatus);
        }

        [Fact]
        public async Task TokenRequestSendsTheCodeWithItsVerifier()
        {
            // Only the client id and the token endpoint are set for the code exchange.
            var profile = new AuthProfile("", "idam", "", "https://auth.test/token", true, "");
            // Tokens come back only when the form holds code c1 and a non-empty PKCE
            // code_verifier, so success shows that a verifier was sent with the code.
            _answer = (_, body) => (HttpStatusCode.OK, Form(body, "code") == "c1" && Form(body, "code_verifier")?.Length > 0
                ? "{\"access_token\":\"at\",\"refresh_token\":\"rt\"}" : "{}");

            Assert.Equal((AuthErrorCode.Success, "at", "rt"), await _service.RequestTokensAsync("c1", profile));
            Assert.Equal("authorization_code", Form(_requests[0].Body, "grant_type"));

            // A refresh token without an access token does not count as success.
            _answer = (_, _) => (HttpStatusCode.OK, "{\"refresh_token\":\"rt\"}");
            Assert.Equal(AuthErrorCode.NoToken, (await _service.RequestTokensAsync("c1", profile)).errorCode);
        }
    }
}
