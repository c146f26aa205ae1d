/*
 * Checks that a decimal set on an account's dynamic number attribute reaches the attribute table
 * with its fraction. The constructor builds a temp-folder database through the real
 * DbConnectionProvider, creates one table per listed object with the sync bookkeeping columns plus
 * every field as TEXT, and seeds one active configuration that ties visits__c to object type OT2.
 * A metadata fake answers describe and field lookups from the same field lists and names OT2 as
 * number__v. Dispose clears the repository again and closes the connection before the folder goes.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.FeatureFlags;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync.AutoSyncMerge;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// An account's dynamic attribute values written back through the real data service to a
    /// temp-folder database. The server's metadata is a double.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class DynamicAttributeSaveTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder, because xUnit makes a new instance of the class per test.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-das-").FullName;
        private readonly DbConnectionProvider _db;

        public DynamicAttributeSaveTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            // The field lists come from the repository itself. The attribute table also gets
            // modified_date__v, and Distinct drops a repeated name so CREATE TABLE never declares
            // a column twice, which SQLite would refuse.
            var objects = new Dictionary<string, string[]>
            {
                ["object_type__v"] = new[] { "id", "name__v", "api_name__v" },
                ["dynamic_attribute_configuration__v"] = RepoDynamicAttribute.DynamicAttributeConfigurationFields.ToArray(),
                ["dynamic_attribute__v"] = RepoDynamicAttribute.DynamicAttributeFields.Append("modified_date__v").Distinct().ToArray(),
            };
            // Every field is creatable. dynamic_attribute_value_number__v is a Number with scale 2
            // and a maximum of 99999999.99. id is typed Id, track_changes__v Boolean, and every
            // other field String.
            var described = objects.ToDictionary(o => o.Key, o => new DescribeObjectResult
            {
                Name = o.Key,
                Fields = o.Value.Select(f => f == "dynamic_attribute_value_number__v"
                    ? new Field { Name = f, Type = FieldType.Number, Scale = 2, MaxValue = 99999999.99m, Creatable = true }
                    : new Field { Name = f, Type = f == "id" ? FieldType.Id : f == "track_changes__v" ? FieldType.Boolean : FieldType.String, Creatable = true }).ToArray(),
            });
            // Of gives null for an object not in the dictionary. Each handler passes that through
            // with ?., so an unknown object yields null, or false from DoesFieldExist.
            DescribeObjectResult Of(object name) => described.GetValueOrDefault((string)name);
            // Argument order differs by call: GetFieldDefn and DoesFieldExist take the object
            // first, while GetObjectField takes the field first and the object second.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => Of(a[0])),
                ("GetObjectFields", a => Of(a[0])?.Fields),
                ("GetFieldDefn", a => Of(a[0])?.Fields.FirstOrDefault(f => f.Name == (string)a[1])),
                ("GetObjectField", a => Of(a[1])?.Fields.FirstOrDefault(f => f.Name == (string)a[0])),
                ("DoesFieldExist", a => (object)(Of(a[0])?.Fields.Any(f => f.Name == (string)a[1]) ?? false)),
                ("GetObjectTypeApiNameById", a => (string)a[0] == "OT2" ? "number__v" : null),
                ("GetSysFields", _ => Array.Empty<string>())).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<IAutoSyncMergeManager>.Create().Service).As<IAutoSyncMergeManager>();
            builder.RegisterInstance(Fake<IAuthProvider>.Create().Service).As<IAuthProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);
            // Both are reset before the tables exist, so state left by another test in the same
            // process does not carry into this one.
            RepoDynamicAttribute.Clear();
            FeatureFlagManager.Instance.Clear();

            foreach (var o in objects)
            {
                // id becomes the primary key and is filtered out of the field list so it is not
                // declared again. IsChanged_vod, IsNew_vod, IsDeleted and UploadTimeStamp come
                // before the object's own fields.
                _db.SqliteConn.Execute($"CREATE TABLE {o.Key} (id TEXT PRIMARY KEY, IsChanged_vod TEXT, IsNew_vod TEXT, IsDeleted TEXT, UploadTimeStamp TEXT, " +
                    string.Join(", ", o.Value.Where(f => f != "id").Select(f => f + " TEXT")) + ")");
            }
            _db.SqliteConn.Execute("CREATE TABLE AddLog_vod (id TEXT PRIMARY KEY, ObjectType TEXT, CreatedDate TEXT)");
            // Configuration NUM is active and untracked and names attribute visits__c on object
            // type OT2. The metadata fake resolves OT2 to number__v.
            _db.SqliteConn.Execute("INSERT INTO dynamic_attribute_configuration__v (id, object_type__v, dynamic_attribute_configuration_status__v, track_changes__v, attribute_name__v) VALUES " +
                "('NUM', 'OT2', 'active__v', 'false', 'visits__c')");
        }

        public void Dispose()
        {
            // Clearing the repository here as well keeps configuration read from this database out
            // of later tests.
            RepoDynamicAttribute.Clear();
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void A_decimal_entered_for_a_number_attribute_is_stored_with_its_fraction()
        {
            var account = new MAccount { id = "A1" };
            // 2.75 has a fraction within the field's scale of 2, so a stored 3 or 2 would show
            // rounding or truncation.
            account.SetValue("visits__c", 2.75m);

            Assert.True(RepoDynamicAttribute.SaveDynamicAttributes(account));
            // The column is TEXT but is read back as double, so the check is on the stored number,
            // not its exact text.
            Assert.Equal(2.75, _db.SqliteConn.ExecuteScalar<double>("SELECT dynamic_attribute_value_number__v FROM dynamic_attribute__v WHERE account__v = 'A1'"));
        }
    }
}
