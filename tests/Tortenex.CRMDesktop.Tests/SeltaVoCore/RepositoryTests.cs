/*
 * Tests repository queries against a real SQLite file in a temp folder made for each test. The
 * constructor builds the object descriptions and serves them through a metadata double. It
 * registers that double, the folder provider and the connection provider in the process-wide
 * service locator the repositories resolve from, then creates one all-TEXT table per described
 * object. Each test inserts rows with raw SQL through the same connection and calls the
 * repositories' static methods. Dispose closes that connection and removes the folder.
 */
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
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and
        /// database file.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-010-repo-").FullName;
        private readonly DbConnectionProvider _db;

        public RepositoryTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            var objects = new[]
            {
                Describe("documented_interest__v", ("id", FieldType.Id), ("mobile_id__v", FieldType.String), ("account__v", FieldType.Object),
                    ("documented_interest_text__v", FieldType.String), ("scientific_interest__v", FieldType.Object),
                    ("documented_interest_status__v", FieldType.Picklist), ("expiration_date__v", FieldType.Date),
                    ("calculated_expiration_date__v", FieldType.Date)),
                Describe("tortenex_settings__v", ("id", FieldType.Id), ("application_profile__v", FieldType.String), ("status__v", FieldType.Picklist)),
                Describe("attachment__sys", ("id", FieldType.Id), ("attachment_id__sys", FieldType.String), ("file_name__sys", FieldType.String),
                    ("format__sys", FieldType.String), ("md5checksum__sys", FieldType.String), ("object_name__sys", FieldType.String),
                    ("object_record_id__sys", FieldType.String), ("size__sys", FieldType.Number), ("modified_date__sys", FieldType.DateTime)),
            }.ToDictionary(d => d.Name);
            // Takes object because the double passes call arguments as an object array; an
            // undescribed name gives null, which the ?. in the handlers below turns into a null
            // answer rather than an exception.
            DescribeObjectResult Of(object name) => objects.GetValueOrDefault((string)name);
            // GetFieldDefn gets the object name first and the field name second, GetObjectField
            // the other way round, hence the swapped a[0] and a[1]; DoesFieldExist boxes its bool
            // and answers false for an undescribed object.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => Of(a[0])),
                ("GetObjectFields", a => Of(a[0])?.Fields),
                ("GetFieldDefn", a => Of(a[0])?.Fields.FirstOrDefault(f => f.Name == (string)a[1])),
                ("GetObjectField", a => Of(a[1])?.Fields.FirstOrDefault(f => f.Name == (string)a[0])),
                ("DoesFieldExist", a => (object)(Of(a[0])?.Fields.Any(f => f.Name == (string)a[1]) ?? false)),
                ("GetSysFields", _ => Array.Empty<string>()),
                ("GetUserInfo", _ => new GetUserInfoResult { userId = "U1" }));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata.Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            // The locator provider is process-wide, which is why this class sits in the shared
            // collection: classes in one xUnit collection do not run in parallel, so none replaces
            // it mid-test.
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);

            foreach (var o in objects.Values)
            {
                // Every table gets id as a TEXT primary key and the five bookkeeping columns, then
                // each described field other than id as TEXT; documented_interest__v, for example,
                // ends up with 1 + 5 + 7 = 13 columns, and dates are stored as text.
                _db.SqliteConn.Execute($"CREATE TABLE {o.Name} (id TEXT PRIMARY KEY, IsChanged_vod TEXT, IsNew_vod TEXT, IsDeleted TEXT, UploadTimeStamp TEXT, " +
                    string.Join(", ", o.Fields.Where(f => f.Name != "id").Select(f => f.Name + " TEXT")) + ")");
            }
            _db.GetPooledConnection(_db.DbName);
        }

        /// <summary>
        /// Sets only Name and Type on each field; every other field property keeps its default.
        /// </summary>
        private static DescribeObjectResult Describe(string name, params (string Name, FieldType Type)[] fields) =>
            new DescribeObjectResult { Name = name, Fields = fields.Select(f => new Field { Name = f.Name, Type = f.Type }).ToArray() };

        public void Dispose()
        {
            // Closed before the delete, as an open database file can keep the folder from being
            // removed; an IOException during cleanup is ignored so it does not fail a test that
            // passed.
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Sets id, mobile id, account, both expiry dates as yyyy-MM-dd text or null, and IsDeleted
        /// 'false'; every other column stays null.
        /// </summary>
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

            // With the call date 2026-03-05: DI1 has no expiry and stays, DI2 expired on
            // 2026-01-01 and goes, DI3 runs to year end and stays, m4's calculated expiry
            // 2026-02-01 has passed, m5's 2026-09-30 has not, DI6 matches through the account's
            // mobile id MA1, and DI7 belongs to another account.
            var found = RepoDocumentedInterests.GetDocumentedInterests(new MAccount { id = "A1", mobile_id__v = "MA1" }, new DateTime(2026, 3, 5));

            Assert.Equal(new[] { "DI1", "DI3", "DI6", "m5" }, found.Select(d => d.id).OrderBy(i => i, StringComparer.Ordinal));
            // An unsynced interest shows its calculated expiry as its expiry.
            Assert.Equal(new DateTime(2026, 9, 30), found.Single(d => d.id == "m5").expiration_date__v);
            // The id-set overload returns the listed rows whatever their account, and an empty set
            // returns nothing.
            Assert.Equal(new[] { "DI3", "DI7" }, RepoDocumentedInterests.GetDocumentedInterests(new HashSet<string> { "DI3", "DI7" }).Select(d => d.id).OrderBy(i => i));
            Assert.Empty(RepoDocumentedInterests.GetDocumentedInterests(new HashSet<string>()));
        }

        [Fact]
        public void A_new_name_is_not_made_when_the_counter_table_cannot_be_written()
        {
            // No IdCounter table: the insert fails, and no prefix-and-zeros name is handed out.
            Assert.Throws<SQLite.SQLiteException>(() => DatabaseNewNameHelpers.getNewName("new", _db.SqliteConn));
        }

        /// <summary>
        /// Uses the id as both the record id and attachment_id__sys and ties each file to a
        /// tortenex_settings__v record; modified times are ISO 8601 UTC text in one fixed format.
        /// </summary>
        private void Logo(string id, string settingsId, string fileName, string modified)
        {
            _db.SqliteConn.Execute("INSERT INTO attachment__sys (id, attachment_id__sys, object_name__sys, object_record_id__sys, file_name__sys, modified_date__sys, IsDeleted) VALUES (?, ?, 'tortenex_settings__v', ?, ?, ?, 'false')",
                id, id, settingsId, fileName, modified);
        }

        [Fact]
        public void Logos_come_from_the_profiles_settings_and_else_from_the_default_settings_newest_first()
        {
            // TS0 has an empty application profile and is the default settings; TS1 is the active
            // oncology profile and TS2 an inactive cardio profile.
            _db.SqliteConn.Execute("INSERT INTO tortenex_settings__v (id, application_profile__v, status__v, IsDeleted) VALUES ('TS0', '', 'active__v', 'false'), ('TS1', 'oncology', 'active__v', 'false'), ('TS2', 'cardio', 'inactive__v', 'false')");
            Logo("AT1", "TS0", "order_logo.png", "2026-01-01T10:00:00.000Z");
            Logo("AT2", "TS0", "order_logo.jpg", "2026-02-01T10:00:00.000Z");
            Logo("AT3", "TS0", "order_logo.pdf", "2026-03-01T10:00:00.000Z");
            Logo("AT4", "TS1", "consent_logo.gif", "2026-01-01T10:00:00.000Z");
            Logo("AT5", "TS0", "signature-call-ack.png", "2026-01-01T10:00:00.000Z");

            // AT3 is the newest order logo on the default settings but a .pdf, and the expected
            // answer is AT2, the newer of the .png and the .jpg.
            Assert.Equal("AT2", RepoAttachment.GetOrderLogo()?.attachment_id__sys);
            Assert.Equal("AT4", RepoAttachment.GetConsentLogo("oncology")?.attachment_id__sys);
            // The profile has settings but no such image, or only inactive settings: the default settings' image.
            Assert.Equal("AT5", RepoAttachment.GetCallAcknowledgement("oncology")?.attachment_id__sys);
            Assert.Equal("AT5", RepoAttachment.GetCallAcknowledgement("cardio")?.attachment_id__sys);
            // cardio has only inactive settings and the default settings hold no consent logo, so
            // nothing is found.
            Assert.Null(RepoAttachment.GetConsentLogo("cardio"));
        }
    }
}
