/*
 * The constructor points the static service locator at a fresh temp folder, a database connection
 * provider and fake metadata, then creates the attachment, deleted-object and log tables. The
 * tests save a new attachment and read it back by its parent. They then edit it and delete it,
 * which must leave no upload work behind. Deleting an attachment that came from the server must
 * record the delete for upload. The last test maps file extensions to content types. The class
 * sits in ServiceLocatorCollection because the locator it sets is process-wide.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    /// <summary>
    /// Attachments saved, read and deleted through AttachmentAndContentDocumentUtil on a temp-folder
    /// SQLite database (attachment__sys laid out as the program creates it); the user's metadata
    /// is a test double.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class AttachmentAndContentDocumentTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and
        /// therefore its own database file.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-024-att-").FullName;
        private readonly DbConnectionProvider _db;

        public AttachmentAndContentDocumentTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            // The attachment field names. Any name containing "date" is typed DateTime and the
            // rest String, all editable, matching the columns added to attachment__sys below.
            string[] names = { "attachment_id__sys", "file_name__sys", "object_record_id__sys", "object_name__sys", "format__sys",
                "description__sys", "created_by__sys", "modified_by__sys", "created_date__sys", "modified_date__sys" };
            var describe = new DescribeObjectResult
            {
                Fields = names.Select(n => new Field { Name = n, Type = n.Contains("date") ? FieldType.DateTime : FieldType.String, Editable = true }).ToArray(),
            };
            // The fake metadata describes only attachment__sys and returns null for any other
            // object; GetUserInfo makes "U1" the current user that the ownership check compares
            // with.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => (string)a[0] == "attachment__sys" ? describe : null),
                ("GetObjectFields", _ => describe.Fields),
                ("GetSysFields", _ => Array.Empty<string>()),
                ("GetUserInfo", _ => new GetUserInfoResult { userId = "U1" }));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata.Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            // This replaces the process-wide locator, which AttachmentAndContentDocumentUtil
            // resolves its folder, database and metadata services through.
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);

            var conn = _db.SqliteConn;
            // The table holds the sync bookkeeping columns (IsChanged_vod, IsNew_vod, IsDeleted
            // and so on), the __v name and audit columns, Body and the parent columns, followed by
            // one TEXT column for each name above.
            conn.Execute("CREATE TABLE attachment__sys (id TEXT PRIMARY KEY, IsChanged_vod TEXT, IsNew_vod TEXT, IsDeleted TEXT, UploadTimeStamp TEXT, mobile_id__v TEXT, " +
                "name__v TEXT, created_date__v TEXT, created_by__v TEXT, modified_date__v TEXT, modified_by__v TEXT, Body TEXT, ParentObject TEXT, ParentId TEXT, " +
                string.Join(", ", names.Select(n => n + " TEXT")) + ")");
            // DeletedObjects and the log tables created next are where saving and deleting record
            // the work still to be sent to the server.
            conn.Execute("CREATE TABLE DeletedObjects (id TEXT primary key, mobile_id__v TEXT, ObjectType TEXT, ObjectName TEXT, TimeStamp TEXT, ParentId TEXT)");
            DatabaseFunc.createAddLogTable(conn);
            DatabaseFunc.createUpdateLogTable(conn);
            DatabaseFunc.createErrorListTable(conn);
            DatabaseFunc.createErrorTransactionTable(conn);
            // The program's database runs in WAL mode, which the connection pool turns on at first use.
            _db.GetPooledConnection(_db.DbName);
        }

        public void Dispose()
        {
            // The connection is closed before the folder is deleted so the database file is no
            // longer held open; an IOException while deleting is swallowed so cleanup cannot fail
            // the test.
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void An_attachment_is_saved_for_upload_read_back_by_its_parent_edited_and_deleted()
        {
            var conn = _db.SqliteConn;
            // A new, never-uploaded attachment for an account. IsNew_vod = true is what sends it
            // down the add path on save.
            var photo = new MAttachment();
            photo.IsNew_vod = true;
            photo.ParentId = "0AC000000000001";
            photo.ParentObject = "account__v";
            photo.name__v = "photo.png";
            photo.format__sys = "image/png";
            photo.Body = "iVBORw0KGgo=";

            // Saving clears IsNew_vod and queues the record in AddLog_vod under the object type
            // attachment__sys.
            AttachmentAndContentDocumentUtil.DoAttachmentAndContentDocumentSave(photo);

            Assert.False(photo.IsNew_vod);
            Assert.Equal("attachment__sys", conn.ExecuteScalar<string>("SELECT ObjectType FROM AddLog_vod WHERE id = ?", photo.id));
            var parent = new SObject { SObjName = "account__v", id = "0AC000000000001" };
            // Passing true loads the body with the record; the false case a few lines below leaves
            // Body empty.
            var stored = Assert.Single(AttachmentAndContentDocumentUtil.GetAttachmentAndContentDocumentForSObject(parent, true));
            Assert.Equal((photo.id, "photo.png", "image/png", "iVBORw0KGgo="), (stored.id, stored.name__v, stored.format__sys, stored.Body));
            Assert.True(AttachmentAndContentDocumentUtil.IsSObjectOwnedByCurrentUser(stored));
            // Without file data the body is left to be read on demand.
            Assert.True(string.IsNullOrEmpty(AttachmentAndContentDocumentUtil.GetAttachmentAndContentDocumentForSObject(parent, false).Single().Body));
            // GetSignatureGraphic looks records up by parent id, so an id that is not the parent
            // finds nothing, while adding the parent's id below finds the edited attachment.
            Assert.Empty(AttachmentAndContentDocumentUtil.GetSignatureGraphic(new[] { "0PR000000000001" }));

            stored.Description = "Front desk";
            AttachmentAndContentDocumentUtil.SaveAttachmentAndContentDocument(stored);
            Assert.Equal("Front desk", AttachmentAndContentDocumentUtil.GetSignatureGraphic(new[] { "0PR000000000001", parent.id }).Single().Description);

            // Because this record was only ever added locally, the delete removes its AddLog_vod
            // entry and writes nothing to DeletedObjects, as the counts below show.
            AttachmentAndContentDocumentUtil.DeleteAttachmentAndContentDocument(stored);
            Assert.Empty(AttachmentAndContentDocumentUtil.GetAttachmentAndContentDocumentForSObject(parent, true));
            // Never uploaded, it leaves the upload queue and no delete is recorded for the server.
            Assert.Equal(0, conn.ExecuteScalar<int>("SELECT count(*) FROM AddLog_vod"));
            Assert.Equal(0, conn.ExecuteScalar<int>("SELECT count(*) FROM DeletedObjects"));
        }

        [Fact]
        public void Deleting_an_attachment_that_came_from_the_server_records_the_delete_for_upload()
        {
            var conn = _db.SqliteConn;
            // A row inserted directly as a record already synced from the server: IsNew_vod is
            // 'false', and both ParentId and object_record_id__sys are P1.
            conn.Execute("INSERT INTO attachment__sys (id, attachment_id__sys, object_record_id__sys, object_name__sys, ParentId, IsNew_vod) VALUES ('0AT1', '0AT1', 'P1', 'account__v', 'P1', 'false')");
            // The parent is given only by id, without SObjName, and the lookup still finds the
            // row.
            var synced = Assert.Single(AttachmentAndContentDocumentUtil.GetAttachmentAndContentDocumentForSObject(new SObject { id = "P1" }, false));

            AttachmentAndContentDocumentUtil.DeleteAttachmentAndContentDocument(synced);

            Assert.Equal(0, conn.ExecuteScalar<int>("SELECT count(*) FROM attachment__sys"));
            // The delete is kept for upload as one DeletedObjects row keyed by the attachment id,
            // carrying the object type and the parent id.
            Assert.Equal(("attachment__sys", "P1"), conn.Query<(string, string)>("SELECT ObjectType, ParentId FROM DeletedObjects WHERE id = '0AT1'").Single());
        }

        [Fact]
        public void The_content_type_comes_from_the_extension_with_or_without_its_dot()
        {
            // The extension is matched with or without a leading dot and in any letter case. An
            // unknown extension falls back to application/octet-stream, while an empty one gives
            // an empty string.
            Assert.Equal("application/pdf", AttachmentAndContentDocumentUtil.GetContentTypeFromFileExtension("PDF"));
            Assert.Equal("image/png", AttachmentAndContentDocumentUtil.GetContentTypeFromFileExtension(".png"));
            Assert.Equal("application/octet-stream", AttachmentAndContentDocumentUtil.GetContentTypeFromFileExtension("nosuchext"));
            Assert.Equal(string.Empty, AttachmentAndContentDocumentUtil.GetContentTypeFromFileExtension(""));
        }
    }
}
