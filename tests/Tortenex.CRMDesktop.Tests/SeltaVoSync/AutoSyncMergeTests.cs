/*
 * Runs the auto-sync merge as the program starts it and checks what ends up in the local tables.
 * Each test seeds the database through DbFunc with a completed context row, its downloaded
 * response rows and a product__v table. It then starts AutoSyncMergeManager and waits for the
 * OnDataMergeOccurred callback. After that it polls until the completed-context row is gone,
 * because that row can still exist when the callback fires. A faked metadata provider describes
 * product__v, and its field types decide how values are stored.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Service;
using SeltaVo.Sync.AutoSyncMerge;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoSync
{
    /// <summary>
    /// The merge of a downloaded auto-sync context into the local database (VodDB.db3 of DbFunc in a
    /// temp folder), started as the program starts it: AutoSyncMergeManager.StartMergeProcess.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class AutoSyncMergeTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-merge-").FullName;

        public AutoSyncMergeTests()
        {
            // Only the UserDataFolder getter ("get_" plus the property name) is answered; the
            // database files are opened there.
            var folders = Fake<ICommonFolderPathProvider>.Create(("get_UserDataFolder", _ => _folder));
            // qty__v is described as a number and tags__v as an object, which drives the null and
            // list conversions the tests check. unknown__x is not described at all.
            var describe = new DescribeObjectResult
            {
                Fields = new[]
                {
                    new Field { Name = "id", Type = FieldType.Id },
                    new Field { Name = "name__v", Type = FieldType.String },
                    new Field { Name = "qty__v", Type = FieldType.Number },
                    new Field { Name = "tags__v", Type = FieldType.Object },
                    new Field { Name = "UploadTimeStamp", Type = FieldType.String },
                },
            };
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => (string)a[0] == "product__v" ? describe : null));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders.Service).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(metadata.Service).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<ICommFuncCallerEx>.Create().Service).As<ICommFuncCallerEx>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Adds one response row for context ctx-1 and object type product__v, with no mobile id
        /// and IsDeleted as the text "true" or "false". The default modified date falls between the
        /// local upload timestamps of P-OLD and P-LOCAL.
        /// </summary>
        private static void Row(SQLiteConnection conn, string id, bool deleted, string details, string modDate = "2026-06-01")
            => conn.Execute("INSERT INTO AutoSyncDataResponse_vod VALUES ('ctx-1', 'product__v', ?, NULL, ?, ?, ?)", id, modDate, deleted ? "true" : "false", details);

        [Fact]
        public async Task A_completed_context_is_merged_once_then_dropped_while_pending_local_saves_and_deletes_win()
        {
            using (var conn = DbFunc.NewDbConn)
            {
                conn.Execute("CREATE TABLE AutoSyncCompletedContext_vod (ContextId TEXT, ContextTimestamp TEXT)");
                conn.Execute("CREATE TABLE AutoSyncDataResponse_vod (ContextId TEXT, ObjectType TEXT, ObjectId TEXT, ObjectMobileId TEXT, LastModifiedDate TEXT, IsDeleted TEXT, Details TEXT)");
                conn.Execute("CREATE TABLE DeleteTracking_vod (id TEXT)");
                conn.Execute("CREATE TABLE product__v (id TEXT PRIMARY KEY, name__v TEXT, qty__v INTEGER, tags__v TEXT, UploadTimeStamp TEXT)");
                // P-OLD has a pending upload stamp earlier than the server change, while P-LOCAL's
                // stamp is later. P-GONE and P-DEL have none.
                conn.Execute("INSERT INTO product__v VALUES ('P-OLD', 'old', 1, '', '2026-01-01'), ('P-LOCAL', 'saved here', 2, '', '2026-09-01'), ('P-GONE', 'gone', 3, '', ''), ('P-DEL', 'deleted here', 4, '', '')");
                // A DeleteTracking_vod entry marks P-DEL as deleted locally but not yet uploaded.
                conn.Execute("INSERT INTO DeleteTracking_vod VALUES ('P-DEL')");
                // Marking ctx-1 complete is what lets the merge pick up its response rows.
                conn.Execute("INSERT INTO AutoSyncCompletedContext_vod VALUES ('ctx-1', '1')");
                // Details carries a null number, tags as a JSON array inside a string, and a field
                // the metadata does not describe.
                Row(conn, "P-NEW", false, "{\"id\":\"P-NEW\",\"name__v\":\"new\",\"qty__v\":null,\"tags__v\":\"[\\\"a\\\",\\\"b\\\"]\",\"unknown__x\":\"z\"}");
                Row(conn, "P-OLD", false, "{\"id\":\"P-OLD\",\"name__v\":\"from server\"}");
                Row(conn, "P-LOCAL", false, "{\"id\":\"P-LOCAL\",\"name__v\":\"from server\"}");
                Row(conn, "P-DEL", false, "{\"id\":\"P-DEL\",\"name__v\":\"from server\"}");
                // A server deletion carries no details.
                Row(conn, "P-GONE", true, null);
            }
            // TrySetResult is used so that a second callback does not throw once the task is
            // already completed.
            var merged = new TaskCompletionSource<HashSet<string>>();
            var manager = new AutoSyncMergeManager(Fake<IActivityLogWrapper>.Create().Service) { OnDataMergeOccurred = t => merged.TrySetResult(t) };

            // StartMergeProcess returns before the merge has run, so the test waits on the
            // callback.
            manager.StartMergeProcess();

            // The callback receives the set of object types that were merged. WaitAsync turns a
            // merge that never signals into a timeout failure instead of a hang.
            Assert.Equal(new[] { "product__v" }, await merged.Task.WaitAsync(TimeSpan.FromSeconds(20)));
            using var check = DbFunc.NewDbConn;
            // Polls at most 200 times with a 50 ms delay, which is about 10 seconds, for the
            // completed context to be dropped.
            for (int i = 0; i < 200 && check.ExecuteScalar<int>("SELECT count(*) FROM AutoSyncCompletedContext_vod") > 0; i++)
            {
                await Task.Delay(50);
            }
            // Every response row of the merged context has been removed.
            Assert.Equal(0, check.ExecuteScalar<int>("SELECT count(*) FROM AutoSyncDataResponse_vod"));
            // Each row is flattened to id|name|qty|tags|stamp, with a NULL quantity printed as
            // "null". P-GONE is missing from the expected rows because the server's deletion
            // removed it.
            var rows = check.Query<ProductRow>("SELECT id, name__v, qty__v, tags__v, UploadTimeStamp FROM product__v ORDER BY id")
                .Select(r => $"{r.id}|{r.name__v}|{r.qty__v?.ToString() ?? "null"}|{r.tags__v}|{r.UploadTimeStamp}");
            Assert.Equal(new[]
            {
                "P-DEL|deleted here|4||",                 // a local delete is pending: the server's change waits
                "P-LOCAL|saved here|2||2026-09-01",      // saved here after the server's change: kept
                "P-NEW|new|null|a;b|",                   // unknown field dropped, object list as a;b
                "P-OLD|from server|1||",                 // the pending-upload mark is cleared
            }, rows);
        }

        [Fact]
        public async Task A_blank_number_from_the_server_is_stored_as_null()
        {
            using (var conn = DbFunc.NewDbConn)
            {
                conn.Execute("CREATE TABLE AutoSyncCompletedContext_vod (ContextId TEXT, ContextTimestamp TEXT)");
                conn.Execute("CREATE TABLE AutoSyncDataResponse_vod (ContextId TEXT, ObjectType TEXT, ObjectId TEXT, ObjectMobileId TEXT, LastModifiedDate TEXT, IsDeleted TEXT, Details TEXT)");
                conn.Execute("CREATE TABLE DeleteTracking_vod (id TEXT)");
                conn.Execute("CREATE TABLE product__v (id TEXT PRIMARY KEY, name__v TEXT, qty__v INTEGER, tags__v TEXT, UploadTimeStamp TEXT)");
                conn.Execute("INSERT INTO AutoSyncCompletedContext_vod VALUES ('ctx-1', '1')");
                // The server sends the number as an empty string, not as null.
                Row(conn, "P-BLANK", false, "{\"id\":\"P-BLANK\",\"name__v\":\"blank\",\"qty__v\":\"\"}");
            }
            var merged = new TaskCompletionSource<HashSet<string>>();
            var manager = new AutoSyncMergeManager(Fake<IActivityLogWrapper>.Create().Service) { OnDataMergeOccurred = t => merged.TrySetResult(t) };

            manager.StartMergeProcess();

            await merged.Task.WaitAsync(TimeSpan.FromSeconds(20));
            using var check = DbFunc.NewDbConn;
            for (int i = 0; i < 200 && check.ExecuteScalar<int>("SELECT count(*) FROM AutoSyncCompletedContext_vod") > 0; i++)
            {
                await Task.Delay(50);
            }
            // SQLite's typeof gives the storage class; "null" means a real NULL was stored rather
            // than empty text or 0.
            Assert.Equal("null", check.ExecuteScalar<string>("SELECT typeof(qty__v) FROM product__v WHERE id = 'P-BLANK'"));
        }

        /// <summary>
        /// qty__v is long? so that a NULL column reads back as null instead of 0.
        /// </summary>
        private class ProductRow
        {
            public string id { get; set; }
            public string name__v { get; set; }
            public long? qty__v { get; set; }
            public string tags__v { get; set; }
            public string UploadTimeStamp { get; set; }
        }
    }
}
