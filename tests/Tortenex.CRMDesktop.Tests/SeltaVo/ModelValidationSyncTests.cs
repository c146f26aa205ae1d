using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Sync;
using SeltaVo.Validation;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    /// <summary>
    /// 024's records, formulas and sync queue as the program joins them: the real folder and
    /// connection providers on a temp folder, the user's metadata (not built yet) a test double.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ModelValidationSyncTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-024-").FullName;
        private readonly DbConnectionProvider _db;
        private readonly Dictionary<string, string> _formulas = new Dictionary<string, string>();

        public ModelValidationSyncTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDefaultValueFormula", a => _formulas.GetValueOrDefault((string)a[1])));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata.Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            // Change notifications go through the dispatcher helper (test mode: run inline).
            DispatcherHelper.Initialize(true);
        }

        public void Dispose()
        {
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void A_failed_upload_is_queued_for_retry_and_a_later_success_clears_it()
        {
            var conn = _db.SqliteConn;
            DatabaseFunc.createErrorTransactionTable(conn);
            var failed = new ObjectSync { SObjectType = "account__v", Success = false };
            failed.Data["id"] = "0AC000000000001";
            failed.Data["name__v"] = "Dr. Müller & Söhne <GmbH>";

            MobileTransactionUtils.saveObjectSyncErrors(conn, new List<ObjectSync> { failed });

            var queued = MobileTransactionUtils.getObjectSyncErrorTransaction(conn, "0AC000000000001", "");
            Assert.Equal("account__v", queued.SObjectType);
            Assert.Equal("Dr. Müller & Söhne <GmbH>", queued.Data["name__v"]);
            Assert.False(queued.Success);

            // The same record sent successfully takes its entry off the queue.
            failed.Success = true;
            MobileTransactionUtils.saveObjectSyncErrors(conn, new List<ObjectSync> { failed });
            Assert.Null(MobileTransactionUtils.getObjectSyncErrorTransaction(conn, "0AC000000000001", ""));
        }

        [Fact]
        public void A_default_value_formula_is_evaluated_into_the_new_record()
        {
            _formulas["name__v"] = "UPPER(LEFT(\"sample request\", 6)) & \"-\" & TEXT(2*3+1)";
            var record = new SObject { SObjName = "call2__v" };

            record.SetFieldDefaultValue(new Field { Name = "name__v", Type = FieldType.String });

            Assert.Equal("SAMPLE-7", record.name__v);
        }

        [Fact]
        public void A_default_value_formula_that_does_not_parse_leaves_the_field_alone()
        {
            _formulas["name__v"] = "(1, 2)";
            var record = new SObject { SObjName = "call2__v", name__v = "kept" };

            Assert.Throws<ParsingExecption>(() => ParsingEngine.ParseValidationString("(1, 2)"));
            record.SetFieldDefaultValue(new Field { Name = "name__v", Type = FieldType.String });

            Assert.Equal("kept", record.name__v);
        }

        [Fact]
        public void Resending_a_transaction_purges_unchanged_fields_but_never_identity_or_mandatory_ones()
        {
            var sent = new MTransaction("call2__v");
            sent.Data = new Dictionary<string, string>
            {
                ["id"] = "C1", ["mobile_id__v"] = "M1", ["account__v"] = "A1",
                ["detail__v"] = "same", ["notes__v"] = "", ["status__v"] = "saved__v",
            };
            var again = new MTransaction("call2__v");
            again.Data = new Dictionary<string, string>
            {
                ["id"] = "C1", ["mobile_id__v"] = "M1", ["account__v"] = "A1",
                ["detail__v"] = "same", ["notes__v"] = null, ["status__v"] = "submitted__v",
            };

            again.PurgeData(sent);

            Assert.Equal(new[] { "detail__v", "notes__v" }, again.PurgedFields.OrderBy(f => f));
        }
    }
}
