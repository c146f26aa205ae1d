/*
 * Checks how SyncClient.MetadataSendReceive behaves when the server is unavailable. The
 * constructor builds a temp-folder database, registers fakes for metadata, the metadata database
 * and authentication in the global service locator, and silences the static activity log. It swaps
 * the private handler of HttpClientInstance.Instance for Answering, which answers every request
 * with 503 and an empty body. Sync settings are parsed from a JSON payload whose URL carries
 * session S1, and the SyncClient is built from them with fakes. Dispose restores the handler and
 * the real activity log agent, then removes the folder.
 */
using System.Net;
using System.Net.Http;
using System.Reflection;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using MelneDor.Common.Applications.Models.Settings;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Sync.Vault;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.Services.Core.Settings;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoSync
{
    /// <summary>
    /// SyncClient.MetadataSendReceive, the metadata exchange that opens each sync: the request goes
    /// through the shared sync client, whose handler here answers for the server; the local
    /// database is DbFunc's in a temp folder and the sign-in a test double.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class MetadataExchangeTests : IDisposable
    {
        /// <summary>
        /// Setting HttpMessageInvoker's private handler field redirects every send of the shared
        /// sync client. A runtime without this field makes GetField return null, and the first use
        /// throws.
        /// </summary>
        private static readonly FieldInfo Handler = typeof(HttpMessageInvoker).GetField("_handler", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-metadata-").FullName;
        private readonly CommonFolderPathProvider _folders;
        private readonly DbConnectionProvider _db;
        /// <summary>
        /// Field initializers run before the constructor, so this captures the real handler before
        /// Answering replaces it.
        /// </summary>
        private readonly object _originalHandler = Handler.GetValue(HttpClientInstance.Instance);
        private readonly List<string> _requests = new List<string>();
        private readonly SyncClient _client;

        public MetadataExchangeTests()
        {
            _folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(_folders);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            // The same fake is both registered in the locator and passed to SyncClient, so both
            // paths see one last-sync timestamp.
            var metadataDb = Fake<IMetadataDbService>.Create(("GetLastSyncTimestamp", _ => "2026-01-01T00:00:00.000Z"));
            builder.RegisterInstance(metadataDb.Service).As<IMetadataDbService>();
            // The session can no longer be renewed, so no retry follows the first failure.
            builder.RegisterInstance(Fake<IAuthService>.Create(("EnsureAuthenticated", _ => Task.FromResult(false))).Service).As<IAuthService>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            // ActivityLog holds its agent statically. Dispose installs a new ActivityLogAgent so
            // later tests do not keep this fake.
            ActivityLog.SetAgent_OnlyUsedByUnitTestModule(Fake<IActivityLogAgent>.Create().Service);
            Handler.SetValue(HttpClientInstance.Instance, new Answering(this));

            var syncSettings = new TortenexSyncCommonProvider(new LogWrapper());
            // The session id and vault address travel as query parameters of the sync URL. ses=S1
            // matches the session id the fake auth provider reports.
            syncSettings.ParseSettings("{\"data\":{\"URL\":\"https://sync.test/v1?ses=S1&url=https://vault.test\"}}");
            // Server and version match the host and path of the parsed sync URL.
            _client = new SyncClient(
                Fake<ITortenexCommonProvider>.Create(("get_Settings", _ => new TortenexCommonSettings { TortenexServer = "https://sync.test", TortenexVersion = "v1" })).Service,
                syncSettings, Fake<IContentDownloader>.Create().Service, new LogWrapper(),
                Fake<IAuthProvider>.Create(("get_SessionId", _ => "S1")).Service, metadataDb.Service);
        }

        public void Dispose()
        {
            Handler.SetValue(HttpClientInstance.Instance, _originalHandler);
            ActivityLog.SetAgent_OnlyUsedByUnitTestModule(new ActivityLogAgent());
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>The server is unavailable and answers each request with an empty body.</summary>
        private sealed class Answering(MetadataExchangeTests test) : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Only the path is recorded, so the test counts requests rather than inspecting
                // their content.
                lock (test._requests) test._requests.Add(request.RequestUri.AbsolutePath);
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.ServiceUnavailable) { Content = new StringContent("") });
            }
        }

        [Fact]
        public async Task A_metadata_request_that_fails_before_the_session_check_fails_the_exchange()
        {
            // The connection opens VodDB.db3 inside the temp user-data folder, and using closes it
            // when the test ends.
            using var conn = new SQLiteConnection(Path.Combine(_folders.UserDataFolder, "VodDB.db3"));

            bool ok = await _client.MetadataSendReceive(conn, CancellationToken.None, SyncType.SYNC_UPDATE, false);

            Assert.False(ok);
            // Exactly one request: after the first 503 the exchange returns false without sending
            // again.
            Assert.Single(_requests);
        }
    }
}
