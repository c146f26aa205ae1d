/*
 * Runs the sync's session refresh end to end against a fake HTTP layer. The constructor builds the
 * real AuthService and, through reflection, swaps the handler inside the shared auth HttpClient
 * for Answering. It registers real services and doubles in the global locator and clears
 * CommFunc's static auth service. It seeds a settings table with redirect rules and marks the user
 * as signed in to vault V1 with session S1. Answering chooses each reply from the Authorization
 * header, the URL and _sessionAlive, and records every request. Tests therefore read _requests and
 * the static CommFunc fields after calling CommFuncCaller.
 */
using System.Net;
using System.Reflection;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Parameters.DebugOptionsFromFile;
using MelneDor.Common.Wrappers;
using SeltaVo.Auth;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Auth;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.Services.Core.Auth;
using Tortenex.CrmDesktop.Services.Core.Settings;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// The sync's session refresh as the program joins it: CommFuncCaller -> CommFunc -> the real AuthService,
    /// whose shared auth HttpClient gets a handler that answers keep-alive and the sync settings from the request;
    /// the sync settings land in the real TortenexSyncCommonProvider, settings in a temp-folder SQLite database.
    /// The credential store, dialogs and the user's metadata are doubles.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class SessionRefreshTests : IDisposable
    {
        /// <summary>
        /// The ses parameter carries the sync session SF1, and url carries the server address
        /// sf.test that the redirect rules rewrite.
        /// </summary>
        private const string SyncUrl = "https://crm.test/v24/sync?ses=SF1&url=https%3A%2F%2Fsf.test%2Fservices";
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-010-auth-").FullName;
        private readonly CommonFolderPathProvider _folders;
        private readonly DbConnectionProvider _db;
        private readonly List<HttpRequestMessage> _requests = new();
        /// <summary>
        /// The same instance goes to the AuthService and the locator, so results set on it here and
        /// flags set in tests reach both.
        /// </summary>
        private readonly AuthProvider _authProvider = new AuthProvider();
        private readonly AuthService _service;
        /// <summary>
        /// _online feeds the network double's IsNetworkAvailable, and _sessionAlive decides whether
        /// keep-alive succeeds.
        /// </summary>
        private bool _online = true;
        private bool _sessionAlive = true;

        public SessionRefreshTests()
        {
            _folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(_folders);
            var appSettings = Fake<IAppSettingsService>.Create(("get_AppSettingsProvider", _ => Fake<IAppSettingsProvider>.Create().Service)).Service;
            var network = Fake<INetworkWrapper>.Create(("IsNetworkAvailable", _ => _online)).Service;
            var syncCommon = new TortenexSyncCommonProvider(new LogWrapper());
            _service = new AuthService(new AuthSettings(appSettings, Fake<IDebugOptionsProvider>.Create().Service),
                Fake<ITortenexCommonProvider>.Create().Service, Fake<IUserInfoProvider>.Create().Service, syncCommon, null,
                Fake<IAuthTokenService>.Create().Service, Fake<IDialogService>.Create().Service, Fake<IAppArgumentService>.Create().Service,
                _authProvider, network, Fake<IMessageService>.Create().Service, new LogWrapper(), appSettings);
            // Overwriting HttpMessageInvoker's private handler field sends every request made
            // through the shared client instance to Answering instead of the network.
            typeof(HttpMessageInvoker).GetField("_handler", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(HttpClientInstanceAuth.Instance, new Answering(this));

            var user = new GetUserInfoResult { userId = "U9", applicationProfile = "sales" };
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_service).As<MelneDor.Common.Applications.Interfaces.Core.Auth.IAuthService>();
            builder.RegisterInstance(network).As<INetworkWrapper>();
            builder.RegisterInstance(syncCommon);
            builder.RegisterInstance(_authProvider).As<IAuthProvider>();
            builder.RegisterInstance(_folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create(("GetUserInfo", _ => user)).Service).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<ITortenexAccountSettingsProvider>.Create().Service).As<ITortenexAccountSettingsProvider>();
            builder.RegisterInstance(Fake<ITortenexSettingsProvider>.Create().Service).As<ITortenexSettingsProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            // CommFunc holds an auth service in a static field; clearing it removes any instance
            // left there by an earlier test.
            typeof(CommFunc).GetField("_authService", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            TortenexSettings.Clear();

            _db.SqliteConn.Execute("CREATE TABLE tortenex_settings__v (application_profile__v TEXT, go_online_url_redirect__v TEXT)");
            _db.SqliteConn.Execute("INSERT INTO tortenex_settings__v VALUES ('sales', 'old.test;new.test,sf.test;sf-eu.test')");

            var vault = new Vault { Id = "V1", Name = "Main", Url = "https://vault.test" };
            // S1 is the session Answering expects in the Authorization header; any other value is
            // answered with 401.
            _authProvider.SetAuthResult(new AuthResult("ann", "U9", "at", "rt", "S1", new List<Vault> { vault }, null));
            _authProvider.SetVaultAuthResult(new VaultAuthResult(VaultAuthErrorCode.Success, "S1", vault));
        }

        public void Dispose()
        {
            TortenexSettings.Clear();
            _service.Dispose();
            _db.Dispose();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Stands in for the network under the shared auth client, recording each request before
        /// answering it.
        /// </summary>
        private sealed class Answering(SessionRefreshTests test) : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                test._requests.Add(request);
                var session = request.Headers.Authorization?.ToString();
                // Arms are tried in order, so a wrong session is refused before the URL counts.
                // Keep-alive follows _sessionAlive. The settings call returns SyncUrl with ORGTYPE
                // 1, org O1 and user U9. Any other URL gets 404.
                var (status, json) = request.RequestUri!.ToString() switch
                {
                    _ when session != "S1" => (HttpStatusCode.Unauthorized, "{}"),
                    "https://vault.test/v24.3/keep-alive" when test._sessionAlive => (HttpStatusCode.OK, "{\"responseStatus\":\"SUCCESS\"}"),
                    "https://vault.test/v24.3/keep-alive" => (HttpStatusCode.Unauthorized, "{}"),
                    "https://vault.test/v24.3/app/vaultcrm/sync/settings/common" => (HttpStatusCode.OK,
                        "{\"data\":{\"URL\":\"" + SyncUrl + "\",\"ORGTYPE\":\"1\",\"ORGID\":\"O1\",\"USERID\":\"U9\"}}"),
                    _ => (HttpStatusCode.NotFound, "{}"),
                };
                return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(json) });
            }
        }

        [Fact]
        public async Task A_live_session_takes_the_sync_settings_and_drops_the_other_org_types_folder()
        {
            // A folder for user ann under the Production org type; the settings report ORGTYPE 1,
            // read as Sandbox, so this other type's folder is expected to go.
            var oldOrgFolder = Directory.CreateDirectory(Path.Combine(_folders.VodFolder, "Production", "ann")).FullName;
            var caller = new CommFuncCaller();

            Assert.True(await caller.RefreshSessionForOnline());

            // Only two requests: keep-alive succeeded, so the settings are fetched straight away
            // with no sign-in in between.
            Assert.Equal(new[] { "keep-alive", "common" }, _requests.Select(r => r.RequestUri!.Segments.Last()));
            // SessionId holds the whole sync URL and SfdcSessionId its ses parameter SF1; ORGTYPE
            // 1 reads as Sandbox.
            Assert.Equal((SyncUrl, "SF1", "Sandbox", "O1", "U9"), (CommFunc.SessionId, CommFunc.SfdcSessionId, CommFunc.OrgType, caller.OrgId, caller.UserId));
            // The server's address is redirected by the first rule whose source it contains.
            Assert.Equal("https://sf-eu.test", CommFunc.SfdcUrl);
            Assert.False(Directory.Exists(oldOrgFolder));
        }

        [Fact]
        public async Task A_refused_renewal_keeps_the_last_session_and_clearing_signs_out()
        {
            var caller = new CommFuncCaller();
            Assert.True(await caller.RefreshSessionForOnline());

            // Session gone on the server and the user logged out by hand: no sign-in is attempted.
            _sessionAlive = false;
            _authProvider.IsManuallyLoggedOut = true;
            _requests.Clear();
            // The refresh fails without fetching the settings, yet the previous SessionId stays in
            // place.
            Assert.False(await caller.RefreshSessionForOnline());
            Assert.DoesNotContain(_requests, r => r.RequestUri!.AbsolutePath.EndsWith("/common"));
            Assert.Equal(SyncUrl, CommFunc.SessionId);

            // Clearing empties SessionId and leaves the auth provider unauthenticated.
            await caller.ClearSession();
            Assert.Equal("", CommFunc.SessionId);
            Assert.False(_authProvider.IsAuthenticated);

            // Offline, the refresh returns false without sending any request.
            _online = false;
            _requests.Clear();
            Assert.False(await caller.RefreshSessionForOnline());
            Assert.Empty(_requests);
        }
    }
}

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
#pragma warning disable CS0618 // the program still registers the obsolete manager
    /// <summary>The obsolete sign-in manager the program still registers: it never refreshes; its credentials hold a name and password.</summary>
    public class AuthenticationManagerTests
    {
        [Fact]
        public async Task Credentials_need_a_name_and_a_password_and_a_reset_clears_the_update_mark()
        {
            // The caller double records its calls; an empty list shows the manager's refresh never
            // touches it.
            var caller = Fake<ICommFuncCaller>.Create();
            var manager = new global::SeltaVo.Auth.AuthenticationManager(caller.Service, new AuthLogger());
            var create = new CreateTortenexSecureString();

            Assert.False(await manager.RefreshSessionForOnline());
            Assert.Empty(caller.Fake.Calls);
            Assert.False(manager.CurrentCredentials.IsValid());

            // An empty password leaves the credentials invalid even with a name set.
            manager.ResetAuthCredentials("ann", create.ToCreate(""));
            Assert.False(manager.CurrentCredentials.IsValid());
            // Updating the password makes the credentials valid and sets the update mark.
            manager.CurrentCredentials.UpdatePassword(create.ToCreate("pw"));
            Assert.True(manager.CurrentCredentials.IsValid() && manager.CurrentCredentials.IsPasswordUpdated());
            // A reset replaces the name and clears the mark that UpdatePassword set.
            manager.ResetAuthCredentials("bob", create.ToCreate("pw2"));
            Assert.Equal("bob", manager.CurrentCredentials.Username);
            Assert.False(manager.CurrentCredentials.IsPasswordUpdated());
        }
    }
#pragma warning restore CS0618
}
