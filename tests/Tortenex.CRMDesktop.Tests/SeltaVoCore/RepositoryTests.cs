using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// Repositories reading the local database: a temp-folder SQLite database, the object
    /// descriptions (the server's metadata) a double.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class RepositoryTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-010-repo-").FullName;
        private readonly DbConnectionProvider _db;

        public RepositoryTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            var describe = new DescribeObjectResult
            {
                Name = "documented_interest__v",
                Fields = new[]
                {
                    ("id", FieldType.Id), ("mobile_id__v", FieldType.String), ("account__v", FieldType.Object),
                    ("documented_interest_text__v", FieldType.String), ("scientific_interest__v", FieldType.Object),
                    ("documented_interest_status__v", FieldType.Picklist), ("expiration_date__v", FieldType.Date),
                    ("calculated_expiration_date__v", FieldType.Date),
                }.Select(f => new Field { Name = f.Item1, Type = f.Item2 }).ToArray(),
            };
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => (string)a[0] == describe.Name ? describe : null),
                ("GetObjectFields", _ => describe.Fields),
                ("GetFieldDefn", a => describe.Fields.FirstOrDefault(f => f.Name == (string)a[1])),
                ("GetObjectField", a => describe.Fields.FirstOrDefault(f => f.Name == (string)a[0])),
                ("DoesFieldExist", a => (object)describe.Fields.Any(f => f.Name == (string)a[1])),
                ("GetSysFields", _ => Array.Empty<string>()),
                ("GetUserInfo", _ => new GetUserInfoResult { userId = "U1" }));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata.Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);

            _db.SqliteConn.Execute("CREATE TABLE documented_interest__v (id TEXT PRIMARY KEY, IsChanged_vod TEXT, IsNew_vod TEXT, IsDeleted TEXT, UploadTimeStamp TEXT, " +
                string.Join(", ", describe.Fields.Where(f => f.Name != "id").Select(f => f.Name + " TEXT")) + ")");
            _db.GetPooledConnection(_db.DbName);
        }

        public void Dispose()
        {
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private void Interest(string id, string mobileId, string account, string expiration, string calculatedExpiration)
        {
            _db.SqliteConn.Execute("INSERT INTO documented_interest__v (id, mobile_id__v, account__v, expiration_date__v, calculated_expiration_date__v, IsDeleted) VALUES (?, ?, ?, ?, ?, 'false')",
                id, mobileId, account, expiration, calculatedExpiration);
        }

        [Fact]
        public void An_accounts_documented_interests_at_a_call_date_leave_out_the_expired_ones()
        {
            Interest("DI1", "m1", "A1", null, null);
            Interest("DI2", "m2", "A1", "2026-01-01", null);           // expired before the call
            Interest("DI3", "m3", "A1", "2026-12-31", null);
            Interest("m4", "m4", "A1", null, "2026-02-01");            // not yet synced, calculated expiry passed
            Interest("m5", "m5", "A1", null, "2026-09-30");            // not yet synced, still valid
            Interest("DI6", "m6", "MA1", null, null);                  // refers to the account by its mobile id
            Interest("DI7", "m7", "A2", null, null);

            var found = RepoDocumentedInterests.GetDocumentedInterests(new MAccount { id = "A1", mobile_id__v = "MA1" }, new DateTime(2026, 3, 5));

            Assert.Equal(new[] { "DI1", "DI3", "DI6", "m5" }, found.Select(d => d.id).OrderBy(i => i, StringComparer.Ordinal));
            // An unsynced interest shows its calculated expiry as its expiry.
            Assert.Equal(new DateTime(2026, 9, 30), found.Single(d => d.id == "m5").expiration_date__v);
            Assert.Equal(new[] { "DI3", "DI7" }, RepoDocumentedInterests.GetDocumentedInterests(new HashSet<string> { "DI3", "DI7" }).Select(d => d.id).OrderBy(i => i));
            Assert.Empty(RepoDocumentedInterests.GetDocumentedInterests(new HashSet<string>()));
        }
    }
}
