/*
 * Runs SyncClient.DataReceive against pages the test supplies. The constructor swaps the private
 * handler of the shared HttpClientInstance for Answering, which logs each request's query and
 * answers with _page. It also puts an activity log double in place, clears the static sync
 * warnings, and registers metadata, sign-in and config doubles in the process-wide service
 * locator. Dispose puts the original handler and a real activity log agent back. Each test sets
 * _page, runs Receive against VodDB.db3 in the temp user data folder, and checks the result, the
 * request count and the metadata double's recorded calls.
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
using MelneDor.Common.Parameters.DebugOptionsFromFile;
using MelneDor.Common.Wrappers;
using SeltaVo.Auth;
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
    /// SyncClient.DataReceive, the paged data download of a sync: the requests go through the
    /// shared sync client, whose handler here answers for the server page by page; the local
    /// database is DbFunc's in a temp folder, and the metadata services and sign-in are test doubles.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class DataReceiveTests : IDisposable
    {
        private static readonly FieldInfo Handler = typeof(HttpMessageInvoker).GetField("_handler", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-datareceive-").FullName;
        private readonly CommonFolderPathProvider _folders;
        private readonly DbConnectionProvider _db;
        /// <summary>
        /// Read when the field initializers run, before the constructor swaps in the test handler,
        /// so Dispose can restore it; the instance is shared, so a handler left behind would answer
        /// for other tests.
        /// </summary>
        private readonly object _originalHandler = Handler.GetValue(HttpClientInstance.Instance);
        private readonly List<string> _requests = new List<string>();
        /// <summary>
        /// Its token goes to DataReceive; the second test cancels it only on a third request for
        /// the same page.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly (IMetadataDbService Service, Fake<IMetadataDbService> Fake) _metadataDb;
        private readonly SyncClient _client;
        /// <summary>
        /// Maps a request's query string to the page returned; each test sets it before calling
        /// Receive.
        /// </summary>
        private Func<string, HttpResponseMessage> _page;

        public DataReceiveTests()
        {
            _folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(_folders);
            _metadataDb = Fake<IMetadataDbService>.Create(("GetLastSyncTimestamp", _ => "2026-01-01T00:00:00.000Z"));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create(("IsValidConfig", _ => true)).Service).As<IMetadataProvider>();
            builder.RegisterInstance(_metadataDb.Service).As<IMetadataDbService>();
            builder.RegisterInstance(Fake<IDebugOptionsProvider>.Create().Service).As<IDebugOptionsProvider>();
            builder.RegisterInstance(Fake<IClmConfigService>.Create().Service).As<IClmConfigService>();
            builder.RegisterInstance(Fake<ICommFuncCaller>.Create(("get_SyncId", _ => "sync-1")).Service).As<ICommFuncCaller>();
            // A re-sign-in attempt here always reports failure.
            builder.RegisterInstance(Fake<IAuthService>.Create(("EnsureAuthenticated", _ => Task.FromResult(false))).Service).As<IAuthService>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            ActivityLog.SetAgent_OnlyUsedByUnitTestModule(Fake<IActivityLogAgent>.Create().Service);
            Handler.SetValue(HttpClientInstance.Instance, new Answering(this));
            // A static list, cleared so warnings from an earlier run do not carry into these
            // tests.
            CommFunc.syncWarnings.Clear();

            var syncSettings = new TortenexSyncCommonProvider(new LogWrapper());
            syncSettings.ParseSettings("{\"data\":{\"URL\":\"https://sync.test/v1?ses=S1&url=https://vault.test\"}}");
            _client = new SyncClient(
                Fake<ITortenexCommonProvider>.Create(("get_Settings", _ => new TortenexCommonSettings { TortenexServer = "https://sync.test", TortenexVersion = "v1" })).Service,
                syncSettings, Fake<IContentDownloader>.Create().Service, new LogWrapper(),
                Fake<IAuthProvider>.Create(("get_SessionId", _ => "S1")).Service, _metadataDb.Service);
        }

        public void Dispose()
        {
            Handler.SetValue(HttpClientInstance.Instance, _originalHandler);
            ActivityLog.SetAgent_OnlyUsedByUnitTestModule(new ActivityLogAgent());
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>Answers each request with the page the test gives for its query.</summary>
        private sealed class Answering(DataReceiveTests test) : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Locked because the client may call in on another thread; the query is logged
                // before _page runs, so _page's count includes the current request.
                lock (test._requests) test._requests.Add(request.RequestUri.Query);
                return Task.FromResult(test._page(request.RequestUri.Query));
            }
        }

        private static HttpResponseMessage Page(string text) => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(text) };

        /// <summary>A body marked gzip that is not, so reading it throws.</summary>
        private static HttpResponseMessage Unreadable()
        {
            // The body is plain text marked gzip, so decompressing it fails when it is read.
            var content = new StringContent("not gzip");
            content.Headers.ContentEncoding.Add("gzip");
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = content };
        }

        private async Task<bool> Receive(SyncType syncType)
        {
            // A separate connection on the database file in the user data folder, closed once the
            // receive ends.
            using var conn = new SQLiteConnection(Path.Combine(_folders.UserDataFolder, "VodDB.db3"));
            return await _client.DataReceive(conn, _cancel.Token, syncType, null);
        }

        [Fact]
        public async Task A_refresh_whose_first_page_fails_to_parse_swaps_nothing_in()
        {
            _page = _ => Page(":BEGINERROR:\nQuery failed\n:ENDERROR:\n");

            Assert.False(await Receive(SyncType.SYNC_REFRESH));

            // Only the first page was requested and SwapBTables was never called: the parse
            // failure stopped paging at once.
            Assert.Single(_requests);
            Assert.False(_metadataDb.Fake.Calls.ContainsKey("SwapBTables"));
        }

        [Fact]
        public async Task A_later_page_that_cannot_be_read_ends_the_receive()
        {
            // The third request for the same page stops the run, in case it would go on.
            _page = query =>
            {
                // The first request has no locator and gets the locator L2, so every later request
                // asks for page L2 and gets an unreadable body.
                if (!query.Contains("queryLocator")) return Page(":QUERY_LOCATOR:L2\n");
                // Counting the current request, the third L2 request cancels the token.
                if (_requests.Count(r => r.Contains("queryLocator=L2")) >= 3) _cancel.Cancel();
                return Unreadable();
            };

            Assert.False(await Receive(SyncType.SYNC_UPDATE));

            // Two requests, the first and one for L2, and no cancel: the first unreadable page
            // ended the receive without asking again.
            Assert.Equal(2, _requests.Count);
            Assert.False(_cancel.IsCancellationRequested);
        }
    }
}
