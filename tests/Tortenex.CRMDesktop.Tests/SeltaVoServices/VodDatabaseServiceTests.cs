/*
 * Checks that VodDatabaseService.CreateNewObject writes only the fields the metadata describes and
 * refuses an undescribed object or empty data. The constructor builds a temp folder and a real
 * connection provider over SQLite in it. It fakes a metadata provider that describes only
 * preferences__v and registers these in an Autofac container, which becomes the global service
 * locator. It then creates the preferences__v table and the add-log table. Dispose closes the
 * connection and deletes the folder. The locator is process-wide, so the class joins
 * ServiceLocatorCollection, whose classes xUnit does not run in parallel.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoServices
{
    /// <summary>
    /// VodDatabaseService creating local records through the data service: real
    /// providers and SQLite in a temp folder; the user's metadata (not built yet) is a test double.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class VodDatabaseServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty temp folder
        /// and database file.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-vod-").FullName;
        private readonly DbConnectionProvider _db;

        public VodDatabaseServiceTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            var preferences = new DescribeObjectResult
            {
                Fields = new[]
                {
                    new Field { Name = "user__v", Type = FieldType.String, Editable = true },
                    new Field { Name = "last_view_used__v", Type = FieldType.String, Editable = true },
                },
            };
            // The fake answers calls by member name with the given arguments. Only preferences__v
            // gets a description and every other object gets null, which the refusal of nothing__v
            // in the test relies on.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => (string)a[0] == "preferences__v" ? preferences : null),
                ("GetSysFields", _ => new[] { "created_by__v" }),
                ("GetUserInfo", _ => new GetUserInfoResult { userId = "U1" }));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata.Service).As<IMetadataProvider>();
            // No one signed in: new records get no owner.
            builder.RegisterInstance(Fake<Tortenex.CrmDesktop.Common.Interfaces.Auth.IAuthProvider>.Create().Service)
                .As<Tortenex.CrmDesktop.Common.Interfaces.Auth.IAuthProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            // This replaces the locator for the whole process, which is why every class that does
            // it shares one test collection.
            ServiceLocator.SetLocatorProvider(() => locator);
            // Change notifications go through the dispatcher helper (test mode: run inline).
            DispatcherHelper.Initialize(true);

            var conn = _db.SqliteConn;
            // The table has columns for both described fields but none for not_a_field__v; the
            // test reads back only the two described fields.
            conn.Execute("CREATE TABLE preferences__v (id TEXT PRIMARY KEY, name__v TEXT, mobile_id__v TEXT, object_type__v TEXT, IsNew_vod TEXT, IsChanged_vod TEXT, IsDeleted TEXT, UploadTimeStamp TEXT, user__v TEXT, last_view_used__v TEXT, created_by__v TEXT)");
            DatabaseFunc.createAddLogTable(conn);
        }

        public void Dispose()
        {
            // The connection is closed first because an open SQLite file can stop the folder from
            // being deleted. A failed delete is ignored so that cleanup never fails a test.
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public async Task Only_described_fields_are_saved_and_an_unknown_object_or_empty_data_is_refused()
        {
            var service = new VodDatabaseService();
            var data = new Dictionary<string, object> { ["user__v"] = "U1", ["last_view_used__v"] = "Mine", ["not_a_field__v"] = "x" };

            // The result is deconstructed into a success flag and the new record's id, which the
            // next lines use to read the row back.
            var (created, id) = await service.CreateNewObject("preferences__v", data, new HashSet<string>());

            Assert.True(created);
            // The ? placeholder binds the returned id; Single fails the test unless exactly one
            // row has it.
            var row = _db.SqliteConn.Query<PrefRow>("SELECT * FROM preferences__v WHERE id = ?", id).Single();
            Assert.Equal(("U1", "Mine"), (row.user__v, row.last_view_used__v));

            // ToValueTuple turns the returned Tuple into a value tuple of the same type as the
            // expected (false, "") so that Assert.Equal can compare them.
            Assert.Equal((false, ""), (await service.CreateNewObject("nothing__v", data, new HashSet<string>())).ToValueTuple());
            // Empty data gets the same refusal even though preferences__v is described.
            Assert.Equal((false, ""), (await service.CreateNewObject("preferences__v", new Dictionary<string, object>(), new HashSet<string>())).ToValueTuple());
        }

        /// <summary>
        /// sqlite-net fills rows by matching column names to property names, so only the two
        /// checked columns are mapped.
        /// </summary>
        public class PrefRow
        {
            public string user__v { get; set; }
            public string last_view_used__v { get; set; }
        }
    }
}
