/*
 * Checks that when CommitAccountAnalyticsChanges cannot merge every downloaded "_b" table, the
 * analytics database keeps its earlier state. The constructor points a real folder provider at a
 * temp folder and creates the user data folder. It fakes the metadata database service so
 * DoesTableExist queries the passed SQLite connection directly, and installs the container as the
 * global locator. The static activity log agent is swapped for a fake; Dispose puts a real
 * ActivityLogAgent back and deletes the folder.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Service;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoSync
{
    /// <summary>
    /// DatabaseFunc.CommitAccountAnalyticsChanges merging the downloaded "_b" tables of the
    /// analytics database (vInsights.db3 in a temp user folder); the metadata services (not built
    /// yet) are test doubles.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class AnalyticsCommitTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-analytics-").FullName;

        public AnalyticsCommitTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            // The user data folder has to exist before DbFunc opens the analytics database file in
            // it.
            Directory.CreateDirectory(folders.UserDataFolder);
            var metadataDb = Fake<IMetadataDbService>.Create(
                ("DoesTableExist", a => a[1] is SQLiteConnection conn && conn.DoesTableExist((string)a[0])));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(metadataDb.Service).As<IMetadataDbService>();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<ICommFuncCaller>.Create().Service).As<ICommFuncCaller>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            // The agent is static, so Dispose restores a real one for the tests that run
            // afterwards.
            ActivityLog.SetAgent_OnlyUsedByUnitTestModule(Fake<IActivityLogAgent>.Create().Service);
        }

        public void Dispose()
        {
            ActivityLog.SetAgent_OnlyUsedByUnitTestModule(new ActivityLogAgent());
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void A_failed_merge_keeps_the_analytics_tables_and_timestamp_as_they_were()
        {
            // Each using block opens and closes its own connection, so the seeded tables are
            // written before the method under test opens the database itself.
            using (var conn = DbFunc.NewAnalyticsDbConn)
            {
                conn.Execute("CREATE TABLE LastSync_vod (id TEXT PRIMARY KEY, AnalyticsTimestamp TEXT)");
                conn.Execute("INSERT INTO LastSync_vod VALUES ('key', '2026-01-01T00:00:00.000Z')");
                // sales__v_b has no conflict and could be merged on its own; it shows that the
                // whole commit is undone, not only the failing table.
                conn.Execute("CREATE TABLE sales__v_b (id TEXT)");
                // The live table has a column its download lacks, so its merge fails.
                conn.Execute("CREATE TABLE goals__v (id TEXT, target__v TEXT)");
                conn.Execute("CREATE TABLE goals__v_b (id TEXT)");
            }

            // The method reports the failed merge by returning false.
            Assert.False(DatabaseFunc.CommitAccountAnalyticsChanges());

            using (var conn = DbFunc.NewAnalyticsDbConn)
            {
                // The stored analytics timestamp is unchanged, so the next sync still starts from
                // the old point.
                Assert.Equal("2026-01-01T00:00:00.000Z", conn.ExecuteScalar<string>("SELECT AnalyticsTimestamp FROM LastSync_vod WHERE id = 'key'"));
                Assert.True(conn.DoesTableExist("sales__v_b"));
                // The download stays in its "_b" table and no live sales__v was created, so the
                // part that could merge did not remain either.
                Assert.False(conn.DoesTableExist("sales__v"));
            }
        }
    }
}
