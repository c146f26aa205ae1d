/*
 * Builds a temporary SQLite database, a fake metadata provider and an Autofac locator, then lets
 * the auto-sync merge copy two settings rows from the sync response table into the settings table.
 * It then reads those rows back through the settings service and the account settings provider.
 * The fake's GetUserInfo reads _profile on every call, so changing _profile between Refresh calls
 * changes which row the provider picks. Dispose closes the shared connection before it deletes the
 * folder.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using Common.Models.Settings;
using CommonServiceLocator;
using MelneDor.Common.Wrappers;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Sync.AutoSyncMerge;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.Services.Core.Settings;
using Tortenex.CrmDesktop.Services.Database;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Services
{
    /// <summary>
    /// Settings rows merged by the auto sync into a table the program creates (DatabaseFunc.createTable),
    /// read back through the settings service and the account settings provider.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class SyncedSettingsFlagTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-gas-").FullName;
        private readonly DbConnectionProvider _db;
        /// <summary>
        /// Null until the test sets it; the GetUserInfo fake reads the field when called, not when
        /// the constructor runs.
        /// </summary>
        private string _profile;

        public SyncedSettingsFlagTests()
        {
            DispatcherHelper.Initialize(true);
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            // Gives the settings object its four columns and their types; the metadata fake
            // returns this result only for this object name and null for any other.
            var describe = new DescribeObjectResult
            {
                Name = "global_account_search_settings__v",
                Fields = new[] { ("id", FieldType.Id), ("name__v", FieldType.String), ("application_profile__v", FieldType.String), ("enable_global_account_search__v", FieldType.Boolean) }
                    .Select(f => new Field { Name = f.Item1, Type = f.Item2 }).ToArray(),
            };
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => (string)a[0] == describe.Name ? describe : null),
                ("GetUserInfo", _ => new GetUserInfoResult { userId = "U1", applicationProfile = _profile })).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<ICommFuncCallerEx>.Create().Service).As<ICommFuncCallerEx>();
            var locator = new AutofacServiceLocator(builder.Build());
            // Replaces the process-wide locator, which is why the class joins the collection whose
            // tests run one at a time.
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        public void Dispose()
        {
            // The database file is closed first so the folder can be deleted; an IOException is
            // swallowed so cleanup never fails the test.
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public async Task A_merged_flag_reads_back_on_through_the_settings_service_and_one_stored_false_off()
        {
            var conn = _db.SqliteConn;
            // The settings table comes from the program's own code; the three sync tables are made
            // by hand with the columns the inserts below fill.
            DatabaseFunc.createTable("global_account_search_settings__v", conn, false);
            conn.Execute("CREATE TABLE AutoSyncCompletedContext_vod (ContextId TEXT, ContextTimestamp TEXT)");
            conn.Execute("CREATE TABLE AutoSyncDataResponse_vod (ContextId TEXT, ObjectType TEXT, ObjectId TEXT, ObjectMobileId TEXT, LastModifiedDate TEXT, IsDeleted TEXT, Details TEXT)");
            conn.Execute("CREATE TABLE DeleteTracking_vod (id TEXT)");
            // One completed context, 'ctx-1', to which both response rows below belong.
            conn.Execute("INSERT INTO AutoSyncCompletedContext_vod VALUES ('ctx-1', '1')");
            // G1 is the "sales" profile's row and is on; G2 has an empty profile, is stored off,
            // and is the row other profiles fall back to.
            foreach (var (id, profile, on) in new[] { ("G1", "sales", true), ("G2", "", false) })
            {
                // Details carries the record as JSON, with the flag written bare (true or false)
                // rather than quoted; IsDeleted is 'false' so the row is merged, not removed.
                conn.Execute("INSERT INTO AutoSyncDataResponse_vod VALUES ('ctx-1', 'global_account_search_settings__v', ?, NULL, '2026-06-01', 'false', ?)", id,
                    $"{{\"id\":\"{id}\",\"name__v\":\"{id}\",\"application_profile__v\":\"{profile}\",\"enable_global_account_search__v\":{(on ? "true" : "false")}}}");
            }
            var merged = new TaskCompletionSource<HashSet<string>>();
            // The callback ends the wait; TrySetResult makes a repeated callback harmless, and
            // WaitAsync throws a TimeoutException after 20 seconds.
            new AutoSyncMergeManager(Fake<IActivityLogWrapper>.Create().Service) { OnDataMergeOccurred = t => merged.TrySetResult(t) }.StartMergeProcess();
            await merged.Task.WaitAsync(TimeSpan.FromSeconds(20));
            // The merged boolean is stored and read back as the text "true".
            Assert.Equal("true", conn.ExecuteScalar<string>("SELECT enable_global_account_search__v FROM global_account_search_settings__v WHERE id = 'G1'"));

            var log = Fake<ILogWrapper>.Create().Service;
            var metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            // Built on the same connection provider, with the locator's metadata, which is the
            // fake registered above.
            var service = new TortenexSettingsService(new DbCrudService<MAccountNetworkSettings>(_db, log), new DbCrudService<MGlobalAccountSearchSettings>(_db, log),
                new DbCrudService<MTortenexSettings>(_db, log), metadata);
            var provider = new TortenexAccountSettingsProvider(service, log, metadata);

            // "sales" matches G1's application_profile__v, so Refresh picks G1, which is on.
            _profile = "sales";
            Assert.True(await provider.Refresh());
            Assert.Equal("G1", provider.GlobalAccountSearchSettings.name__v);
            Assert.True(provider.IsGlobalAccountSearchEnabled);
            // A profile without a row of its own falls back to the global row, stored 'false'.
            _profile = "other";
            Assert.True(await provider.Refresh());
            Assert.Equal("G2", provider.GlobalAccountSearchSettings.name__v);
            Assert.False(provider.IsGlobalAccountSearchEnabled);
        }
    }
}
