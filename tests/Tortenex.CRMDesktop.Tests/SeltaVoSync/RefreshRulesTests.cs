/*
 * Tests RefreshUtils.GetSyncType on real SQLite tables: VodOptions_vod for queued objects, and
 * DescribeObjectNew and DescribeObject for new and old CRCs. The fakes read the mutable fields
 * _lastSync, _describes and _newDescribes when called, so a test can change their answers between
 * decisions. Activity log messages are collected in _log. TortenexOptions' cache is cleared in the
 * constructor and in Dispose so no test sees options from another database. The second class,
 * UploadQueueRepairTests, checks VaultObjectSyncQueuePopulator.FixQueueErrors and
 * SyncConfigService.ClearErrorTransactions on its own temp database. It has no Collection
 * attribute because it does not touch the locator.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.Vault;
using SQLite;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoSync
{
    /// <summary>
    /// RefreshUtils.GetSyncType, the rule that decides before a download whether the whole
    /// database is refreshed (Full) or only the objects whose shape changed (Refresh): real SQLite
    /// in a temp folder; the metadata services (not built yet) are test doubles.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class RefreshRulesTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-sync-").FullName;
        private readonly SQLiteConnection _conn;
        /// <summary>
        /// Read through a lambda on every call, so setting it to null mid-test changes what
        /// GetLastSyncTimestamp reports.
        /// </summary>
        private string _lastSync = "2026-01-01T00:00:00.000Z";
        private readonly List<string> _log = new List<string>();
        private readonly Dictionary<string, DescribeObjectResult> _describes = new Dictionary<string, DescribeObjectResult>();
        private readonly Dictionary<string, DescribeObjectResult> _newDescribes = new Dictionary<string, DescribeObjectResult>();

        public RefreshRulesTests()
        {
            _conn = new SQLiteConnection(Path.Combine(_folder, "sync.db"));
            _conn.Execute("CREATE TABLE VodOptions_vod (Key TEXT, Value TEXT)");
            _conn.Execute("CREATE TABLE DescribeObjectNew (ObjectName TEXT, CRC TEXT)");
            _conn.Execute("CREATE TABLE DescribeObject (ObjectName TEXT, CRC TEXT)");
            // Options are cached statically, so a value read from a previous test's VodOptions_vod
            // could otherwise leak in.
            TortenexOptions.ClearCache();

            // DoesTableExist asks the real connection, so tables dropped inside a test are seen by
            // the code under test.
            var metadataDb = Fake<IMetadataDbService>.Create(
                ("GetLastSyncTimestamp", _ => _lastSync),
                ("DoesTableExist", a => _conn.DoesTableExist((string)a[0])));
            // Unless a test gives one, no object has an old describe, so every changed object counts as new.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => _describes.GetValueOrDefault((string)a[0])),
                ("GetDescribeObjectNewResult", a => _newDescribes.GetValueOrDefault((string)a[0])));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadataDb.Service).As<IMetadataDbService>();
            builder.RegisterInstance(metadata.Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            // Argument index 2 of updateActionLog is the message text the assertions search for.
            ActivityLog.SetAgent_OnlyUsedByUnitTestModule(Fake<IActivityLogAgent>.Create(
                ("updateActionLog", a => { _log.Add((string)a[2]); return null; })).Service);
        }

        public void Dispose()
        {
            ActivityLog.SetAgent_OnlyUsedByUnitTestModule(new ActivityLogAgent());
            TortenexOptions.ClearCache();
            _conn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Each decision starts from an empty set. It is passed by ref so GetSyncType can fill or
        /// replace it, and the out parameter hands the result to the test.
        /// </summary>
        private SyncType Decide(out ISet<string> objects)
        {
            objects = new HashSet<string>();
            return RefreshUtils.GetSyncType(_conn, ref objects);
        }

        [Fact]
        public void Only_objects_whose_shape_changed_are_refreshed_and_queued_ones_carry_over()
        {
            // The two objects queued from an earlier sync, separated by semicolons, are expected
            // to appear in the result.
            _conn.Execute("INSERT INTO VodOptions_vod VALUES ('ObjectsToRefresh', 'product__v;call2__v')");
            // Each CRC has two comma-separated parts. account__v differs only in the first part,
            // user__sys only in the second, address__v not at all, and survey__v has no old row.
            _conn.Execute("INSERT INTO DescribeObjectNew VALUES ('account__v', '11,22'), ('user__sys', '1,9'), ('address__v', '5,6'), ('survey__v', '7,8')");
            _conn.Execute("INSERT INTO DescribeObject VALUES ('account__v', '99,22'), ('user__sys', '1,2'), ('address__v', '5,6')");

            var kind = Decide(out var objects);

            Assert.Equal(SyncType.Refresh, kind);
            // account__v differs only in the first CRC part, address__v not at all: both stay out.
            // survey__v has no old CRC, so it counts as changed; user__sys brings its territories.
            Assert.Equal(new[] { "call2__v", "product__v", "survey__v", "user__sys", "user_territory__v" }, objects.OrderBy(o => o));
            // With these rows the decision is a plain Refresh, not the FORCED result.
            Assert.NotEqual(SyncType.FORCED, kind);
        }

        [Fact]
        public void A_known_object_whose_new_describe_adds_a_field_is_refreshed()
        {
            _conn.Execute("INSERT INTO DescribeObjectNew VALUES ('account__v', '1,3')");
            _conn.Execute("INSERT INTO DescribeObject VALUES ('account__v', '1,2')");
            // The old describe has only name__v and the new one adds phone__v. Together with the
            // second CRC part changing from 2 to 3, this marks account__v as changed.
            _describes["account__v"] = new DescribeObjectResult { Name = "account__v", Fields = new[] { new Field { Name = "name__v", Type = FieldType.String } } };
            _newDescribes["account__v"] = new DescribeObjectResult { Name = "account__v", Fields = new[] {
                new Field { Name = "name__v", Type = FieldType.String }, new Field { Name = "phone__v", Type = FieldType.String } } };

            Assert.Equal(SyncType.Refresh, Decide(out var objects));
            // The set holds account__v alone, with nothing queued or added.
            Assert.Equal(new[] { "account__v" }, objects);
        }

        [Fact]
        public void Without_a_last_sync_or_with_an_old_style_crc_the_whole_database_is_refreshed()
        {
            _conn.Execute("INSERT INTO DescribeObjectNew VALUES ('account__v', '1,2')");
            // A single-part CRC ("12") is the old style that triggers a whole-database refresh.
            _conn.Execute("INSERT INTO DescribeObject VALUES ('account__v', '12')");
            Assert.Equal(SyncType.Full, Decide(out _));
            // With the same rows unchanged, the first decision is expected to be Full and the
            // second FORCED, and the old-CRC message is logged.
            Assert.Equal(SyncType.FORCED, Decide(out _));
            Assert.Contains("Old CRCs found. Forcing full refresh.", _log);

            // Without a last-sync timestamp the result is Full, whatever the CRC tables hold.
            _lastSync = null;
            Assert.Equal(SyncType.Full, Decide(out _));
            Assert.Contains("No last update timestamp found. Forcing full refresh.", _log);
        }

        [Fact]
        public void A_failed_comparison_is_a_full_refresh_only_when_the_old_describe_table_is_missing()
        {
            // With only the new describe table gone, the comparison fails but the result stays
            // Refresh. Dropping the old table as well turns it into Full.
            _conn.Execute("DROP TABLE DescribeObjectNew");
            Assert.Equal(SyncType.Refresh, Decide(out _));

            _conn.Execute("DROP TABLE DescribeObject");
            Assert.Equal(SyncType.Full, Decide(out _));
        }
    }
}

namespace Tortenex.CRMDesktop.Tests.SeltaVoSync
{
    /// <summary>
    /// The upload queue repair that runs before an object sync is awaited (real SQLite).
    /// </summary>
    public class UploadQueueRepairTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-queue-").FullName;
        private readonly SQLiteConnection _conn;

        public UploadQueueRepairTests()
        {
            _conn = new SQLiteConnection(Path.Combine(_folder, "queue.db"));
        }

        public void Dispose()
        {
            _conn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void Rows_without_a_group_get_one_each_and_rows_without_data_are_dropped()
        {
            // Called before the queue table exists, and it must simply return.
            VaultObjectSyncQueuePopulator.FixQueueErrors(_conn); // no queue table yet: nothing to do
            _conn.Execute("CREATE TABLE UpdateQueue_vod (Id INTEGER PRIMARY KEY AUTOINCREMENT, SObjectId TEXT, TransactionData TEXT, GroupId TEXT)");
            // Row a has a null group, b an empty group, c empty data with group G1, d data with
            // G1, and e null data and group.
            _conn.Execute("INSERT INTO UpdateQueue_vod (SObjectId, TransactionData, GroupId) VALUES " +
                "('a', 'x', NULL), ('b', 'y', ''), ('c', '', 'G1'), ('d', 'z', 'G1'), ('e', NULL, NULL)");

            VaultObjectSyncQueuePopulator.FixQueueErrors(_conn);

            var rows = _conn.Query<QueueRow>("SELECT SObjectId, GroupId FROM UpdateQueue_vod ORDER BY Id");
            // Rows c and e, with empty or null TransactionData, are deleted. The rest keep their
            // Id order.
            Assert.Equal(new[] { "a", "b", "d" }, rows.Select(r => r.SObjectId));
            // Row d already had G1 and keeps it.
            Assert.Equal("G1", rows[2].GroupId);
            Assert.All(rows, r => Assert.False(string.IsNullOrEmpty(r.GroupId)));
            // a and b each receive a group, and not the same one.
            Assert.NotEqual(rows[0].GroupId, rows[1].GroupId);
        }

        [Fact]
        public void Errors_of_records_no_longer_queued_are_cleared_while_an_offline_record_is_queued()
        {
            // Queue rows are matched against errors by SObjectId or MobileId.
            _conn.Execute("CREATE TABLE UpdateQueue_vod (Id INTEGER PRIMARY KEY AUTOINCREMENT, SObjectId TEXT, MobileId TEXT)");
            _conn.Execute("CREATE TABLE ErrorTransactions_vod (SObjectId TEXT, IsCleared TEXT)");
            // The record created offline has no server id yet.
            _conn.Execute("INSERT INTO UpdateQueue_vod (SObjectId, MobileId) VALUES ('a', 'ma'), (NULL, 'm1')");
            // The error for a matches a queued SObjectId, m1 matches the MobileId of the offline
            // row, and b matches no queued row.
            _conn.Execute("INSERT INTO ErrorTransactions_vod VALUES ('a', 'FALSE'), ('m1', 'FALSE'), ('b', 'FALSE')");

            Assert.True(new SyncConfigService().ClearErrorTransactions(_conn).ok);

            // Only b's error is marked cleared; the errors of queued records stay uncleared.
            Assert.Equal(new[] { "b" }, _conn.QueryScalars<string>("SELECT SObjectId FROM ErrorTransactions_vod WHERE IsCleared = 'TRUE'"));
        }

        /// <summary>
        /// sqlite-net fills these properties from the selected columns by name.
        /// </summary>
        public class QueueRow
        {
            public string SObjectId { get; set; }
            public string GroupId { get; set; }
        }
    }
}
