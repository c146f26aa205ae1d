/*
 * Exercises VMPreviewEmail.IsValidReferencePath, which walks a dotted token path from an account
 * through lookup relationships to a final field. The constructor points the database provider at a
 * fresh temp folder, registers it with metadata that describes only account__v in a new global
 * locator, and seeds a two-row account__v table. Dispose closes that connection and removes the
 * folder. The test covers related records that come from the account's References and ones that
 * come from the table.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.ViewModel.Email;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// An approved email's field token path ("primary_parent__vr.name__v") checked against an
    /// account: related records come from the record's references or from a temp-folder database.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class EmailTokenPathTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temp folder as the database provider's base folder,
        /// which Dispose deletes.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-email-path-").FullName;
        private readonly DbConnectionProvider _db;

        public EmailTokenPathTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            var account = new DescribeObjectResult
            {
                Name = "account__v",
                Fields = new[]
                {
                    new Field { Name = "id", Type = FieldType.Id },
                    new Field { Name = "name__v", Type = FieldType.String },
                    new Field { Name = "notes__v", Type = FieldType.LongText },
                    new Field { Name = "primary_parent__v", Type = FieldType.Lookup, ReferenceTo = "account__v", RelationshipOutboundName = "primary_parent__vr" },
                },
            };
            // All metadata answers use this lookup, which knows only account__v. Any other name
            // gives null, and the ?. calls then return null rather than throwing.
            DescribeObjectResult Of(object name) => (string)name == "account__v" ? account : null;
            // GetObjectField takes the field name first and the object name second, the reverse of
            // GetFieldDefn, hence a[1] and a[0]. DoesFieldExist casts its bool to object because
            // each answer returns object.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => Of(a[0])),
                ("GetObjectFields", a => Of(a[0])?.Fields),
                ("GetFieldDefn", a => Of(a[0])?.Fields.FirstOrDefault(f => f.Name == (string)a[1])),
                ("GetObjectField", a => Of(a[1])?.Fields.FirstOrDefault(f => f.Name == (string)a[0])),
                ("DoesFieldExist", a => (object)(Of(a[0])?.Fields.Any(f => f.Name == (string)a[1]) ?? false)),
                ("GetSysFields", _ => Array.Empty<string>()),
                ("GetUserInfo", _ => new GetUserInfoResult { userId = "U1" })).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);

            // The bookkeeping columns IsChanged_vod, IsNew_vod, IsDeleted and UploadTimeStamp sit
            // beside the described fields id, name__v, notes__v and primary_parent__v.
            _db.SqliteConn.Execute("CREATE TABLE account__v (id TEXT PRIMARY KEY, IsChanged_vod TEXT, IsNew_vod TEXT, IsDeleted TEXT, UploadTimeStamp TEXT, name__v TEXT, notes__v TEXT, primary_parent__v TEXT)");
            // A0 is a parent whose own primary_parent__v is NULL, and A1 points to A0. No row
            // exists for A404, which the missing-record cases rely on.
            _db.SqliteConn.Execute("INSERT INTO account__v (id, name__v, primary_parent__v, IsDeleted) VALUES ('A0', 'Parent Clinic', NULL, 'false'), ('A1', 'Child', 'A0', 'false')");
        }

        public void Dispose()
        {
            // The connection is closed before the folder is removed so the database file is not
            // held open. An IOException from the delete is ignored, so cleanup does not fail the
            // test.
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Splitting on '.' with RemoveEmptyEntries turns "" into an empty array and "a.b" into two
        /// steps. checkTextArea defaults to true, which refuses long-text fields.
        /// </summary>
        private static bool Valid(MAccount account, string path, bool checkTextArea = true) =>
            VMPreviewEmail.IsValidReferencePath(account, path.Split('.', StringSplitOptions.RemoveEmptyEntries), checkTextArea);

        [Fact]
        public void A_token_path_is_valid_when_each_step_leads_to_a_record_and_the_last_field_exists()
        {
            var child = new MAccount { id = "A1", primary_parent__v = "A0" };
            Assert.True(Valid(child, "name__v"));
            // Walk: A1's primary_parent__v is A0, and A0's row supplies name__v.
            Assert.True(Valid(child, "primary_parent__vr.name__v"));                         // parent read from the database
            // A0's primary_parent__v is NULL, so the second relationship step reaches no record.
            Assert.False(Valid(child, "primary_parent__vr.primary_parent__vr.name__v"));           // the parent has no parent
            // Long text is refused unless the caller allows it.
            Assert.False(Valid(child, "primary_parent__vr.notes__v"));
            // notes__v is LongText, so this path fails with the default checkTextArea of true and
            // passes only when it is false.
            Assert.True(Valid(child, "primary_parent__vr.notes__v", checkTextArea: false));
            // A step through a plain field, an unknown relation, a missing record, an empty path.
            Assert.False(Valid(child, "name__v.name__v"));
            Assert.False(Valid(child, "nothing__vr.name__v"));
            // A404 has no row in account__v and nothing is in References, so the first step finds
            // no record.
            Assert.False(Valid(new MAccount { id = "A9", primary_parent__v = "A404" }, "primary_parent__vr.name__v"));
            Assert.False(Valid(child, ""));
            Assert.False(Valid(child, "primary_parent__vr.nothing__v"));

            // A related record already on the account is used without reading the database.
            var unsaved = new MAccount { id = "A9", primary_parent__v = "A404" };
            // The References key is the relationship name primary_parent__vr, not the lookup field
            // primary_parent__v.
            unsaved.References["primary_parent__vr"] = new MAccount { id = "A404" };
            Assert.True(Valid(unsaved, "primary_parent__vr.name__v"));
        }
    }
}
