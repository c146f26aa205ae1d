/*
 * Runs the auto-sync download loop end to end against a feed served in-process. The constructor
 * clears the options cache and opens an options database of the program's own locked connection
 * type. It registers doubles and the real web API client in the process-wide service locator; that
 * client gets a factory yielding a Feed handler that serves the Events array. After
 * InitializeDataFeed the manager waits its first ten seconds and then polls. Each test waits until
 * the merge double has been started twice, shuts the feed down in a finally block, and reads what
 * was staged through DbFunc.NewDbConn.
 */
using System.Net;
using System.Net.Http;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Newtonsoft.Json;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using SeltaVo.Sync.AutoSyncMerge;
using Tortenex.CrmDesktop.Common.Models.Auth;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoSync
{
    /// <summary>
    /// The auto-sync data feed: AutoSyncDownloadManager polls the real AutoSyncDownloadWebApiClient,
    /// whose handler serves the events after the lastEventId the request names, stages UPLOAD and PUSH
    /// contexts in DbFunc's database (temp folder), keeps the event cursor and starts the merge.
    /// The first poll waits the manager's fixed ten seconds.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class AutoSyncDownloadTests : IDisposable
    {
        /// <summary>
        /// Also served as the user data folder, so the database DbFunc opens lives here.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-feed-").FullName;
        /// <summary>
        /// Answers IDbConnectionProvider.SqliteConn and holds the VodOptions_vod key-value table.
        /// </summary>
        private readonly SQLiteConnection _options;
        private readonly List<string> _requests = new List<string>();
        /// <summary>
        /// The double counts StartMergeProcess calls, which the tests poll to know the feed has
        /// done its work.
        /// </summary>
        private readonly (IAutoSyncMergeManager Service, Fake<IAutoSyncMergeManager> Fake) _merge;

        /// <summary>
        /// Builds one event as an anonymous object for JSON: a summary with the server's record
        /// count only when summaryRecords is given, and one product__v object whose records each
        /// carry an id and the same modified date.
        /// </summary>
        private static object Item(long eventId, string context, string contextId, int? summaryRecords, string action, params string[] ids) => new
        {
            eventId, context, contextId,
            summary = summaryRecords == null ? null : new { objects = 1, records = summaryRecords, failures = 0 },
            objects = new[] { new { type = "product__v", action, records = ids.Select(id => new { fields = new object[] {
                new { name = "id", value = id }, new { name = "modified_date__v", value = "2026-06-01T10:00:00.000Z" } } }) } },
        };

        /// <summary>
        /// Events 41 and 44 are UPLOAD contexts with counts, 43 has a context the feed does not
        /// stage, and 45 is a PUSH delete without a summary; there is no event 42, and the highest
        /// id, 45, becomes the cursor.
        /// </summary>
        private static readonly object[] Events =
        {
            Item(41, "UPLOAD", "ctx-A", 2, "UPSERT", "P1", "P2"),
            Item(43, "OTHER", "ctx-X", null, "UPSERT", "P9"),
            Item(44, "UPLOAD", "ctx-C", 3, "UPSERT", "P3"),       // the server counted 3, 1 came: purged
            Item(45, "PUSH", "ctx-B", null, "DELETE", "P4"),
        };

        public AutoSyncDownloadTests()
        {
            // Cleared here and in Dispose so option values cached by one test do not reach the
            // next.
            TortenexOptions.ClearCache();
            // The program's own SQLiteConnectionWithLock (sqlite-net has one of the same name).
            _options = (SQLiteConnection)Activator.CreateInstance(typeof(DbFunc).Assembly.GetType("SQLite.SQLiteConnectionWithLock"),
                new SQLiteConnectionString(Path.Combine(_folder, "options.db"), false), null);
            _options.Execute("CREATE TABLE VodOptions_vod (Key TEXT, Value TEXT)");
            var caller = Fake<ICommFuncCallerEx>.Create(
                ("IsInternet", _ => true),
                ("RefreshSessionForOnline", _ => Task.FromResult(true)),
                ("GetRestApiBaseUrl", _ => "https://vault.test"),
                ("get_Version", _ => "24.1")).Service;
            _merge = Fake<IAutoSyncMergeManager>.Create();
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<ICommonFolderPathProvider>.Create(("get_UserDataFolder", _ => _folder)).Service).As<ICommonFolderPathProvider>();
            // Every table is reported as existing, and device-1 comes back in each request's
            // deviceId header.
            builder.RegisterInstance(Fake<IMetadataDbService>.Create(("DoesTableExist", _ => true), ("GetAutoSyncDeviceId", _ => "device-1")).Service).As<IMetadataDbService>();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<IDbConnectionProvider>.Create(("get_SqliteConn", _ => _options)).Service).As<IDbConnectionProvider>();
            builder.RegisterInstance(Fake<IAuthProvider>.Create(("get_SessionId", _ => "session-1"), ("get_Vault", _ => new Vault { Url = "https://vault.test/ui" })).Service).As<IAuthProvider>();
            builder.RegisterInstance(Fake<IAutoSyncStatusManager>.Create().Service).As<IAutoSyncStatusManager>();
            builder.RegisterInstance(_merge.Service).As<IAutoSyncMergeManager>();
            builder.RegisterInstance(new AutoSyncDownloadWebApiClient(caller, Fake<IAuthLogger>.Create().Service, Fake<IActivityLogWrapper>.Create().Service,
                () => new Feed(this))).As<IAutoSyncDownloadWebApiClient>();
            builder.RegisterInstance(caller).As<ICommFuncCallerEx>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            Manager = new AutoSyncDownloadManager(caller, Fake<IActivityLogWrapper>.Create().Service,
                Fake<ITortenexCommonProvider>.Create(("get_AreSettingsAvailable", _ => true)).Service);
        }

        private AutoSyncDownloadManager Manager { get; }

        public void Dispose()
        {
            TortenexOptions.ClearCache();
            _options.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>The feed server: the events after the request's lastEventId; once caught up it asks for a longer pause.</summary>
        private sealed class Feed(AutoSyncDownloadTests test) : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var query = System.Web.HttpUtility.ParseQueryString(request.RequestUri.Query);
                // No lastEventId on the first poll means 0, so every event is sent.
                long after = long.TryParse(query["lastEventId"], out var n) ? n : 0;
                // Locked because the polling loop calls in on another thread; each entry is path
                // and query, then the device id.
                lock (test._requests) test._requests.Add(request.RequestUri.PathAndQuery + " " + request.Headers.GetValues("deviceId").Single());
                var data = Events.Where(e => (long)e.GetType().GetProperty("eventId").GetValue(e) > after).ToArray();
                // delayToNextRequest is 0 while there were events to send and 600 once none are
                // newer than the cursor.
                var body = new { status = "SUCCESS", data, meta = new { delayToNextRequest = data.Length > 0 ? 0 : 600 } };
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(JsonConvert.SerializeObject(body)) });
            }
        }

        [Fact]
        public async Task The_feed_stages_complete_contexts_moves_the_cursor_and_starts_the_merge()
        {
            Manager.InitializeDataFeed();
            try
            {
                // Up to 300 waits of 100 ms, 30 seconds in all, cover the first ten-second wait
                // and two merge starts.
                for (int i = 0; i < 300 && _merge.Fake.Calls.GetValueOrDefault("StartMergeProcess") < 2; i++)
                {
                    await Task.Delay(100);
                }
            }
            finally
            {
                // In finally so the loop stops even if the wait runs out.
                Manager.ShutdownDataFeed();
            }

            // The second poll asks after 45, the highest event id in the first answer.
            Assert.Equal(new[] { "/api/v1/transactions/records device-1", "/api/v1/transactions/records?lastEventId=45 device-1" }, _requests.Take(2));
            using var conn = DbFunc.NewDbConn;
            // ctx-A's two records match its count of 2 and ctx-B is a PUSH; ctx-C got 1 of 3 and
            // ctx-X is not staged.
            Assert.Equal(new[] { "ctx-A", "ctx-B" }, conn.QueryScalars<string>("SELECT ContextId FROM AutoSyncCompletedContext_vod ORDER BY ContextId"));
            // Built with the program's own converter, so the test does not depend on the stored
            // date format.
            string modified = LocalizationUtils.convertSourceDatetimeToDBString(new DateTime(2026, 6, 1, 10, 0, 0, DateTimeKind.Utc));
            // The upserts carry an empty IsDeleted, since a null would make the whole SQLite
            // concatenation null, and the DELETE carries 'true'; P3 and P9 are absent.
            Assert.Equal(new[] { $"ctx-A P1 {modified} ", $"ctx-A P2 {modified} ", $"ctx-B P4 {modified} true" },
                conn.QueryScalars<string>("SELECT ContextId || ' ' || ObjectId || ' ' || LastModifiedDate || ' ' || IsDeleted FROM AutoSyncDataResponse_vod ORDER BY ObjectId"));
            Assert.Equal(45, conn.ExecuteScalar<long>("SELECT LastEventId FROM AutoSyncMetaDataResponse_vod WHERE DeviceId = 'device-1'"));
        }

        [Fact]
        public async Task A_feed_shut_down_and_started_again_stops_the_old_polling_loop()
        {
            Manager.InitializeDataFeed();
            try
            {
                for (int i = 0; i < 300 && _merge.Fake.Calls.GetValueOrDefault("StartMergeProcess") < 2; i++)
                {
                    await Task.Delay(100);
                }
                // Caught up, the loop now waits the server's ten minutes before its next poll.
                await Task.Delay(500);
                // Two requests: the first poll and the one that found nothing newer.
                Assert.Equal(2, _requests.Count);

                Manager.ShutdownDataFeed();
                Manager.InitializeDataFeed();
                // The new loop waits its first ten seconds; the old one must not poll meanwhile.
                await Task.Delay(3000);
                Assert.Equal(2, _requests.Count);
            }
            finally
            {
                Manager.ShutdownDataFeed();
            }
        }
    }
}
