/*
 * Tests turning dynamic attribute criteria into a WHERE clause over account__v, using
 * configurations and values stored in a per-test SQLite database and a metadata double built from
 * one table of object fields. The constructor registers the folder, connection and metadata in the
 * process-wide locator and clears the static attribute and feature-flag caches. It then creates a
 * table per object and seeds three accounts, five configurations and their values. Accounts builds
 * the clause from criteria strings of the form id:::operator:::value, asserts that the clause is
 * valid and runs it, so each test compares the account ids that pass.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.FeatureFlags;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// An account view's dynamic attribute criteria turned into the account filter: the
    /// configurations read from a temp-folder database through the real data service, the filter
    /// run on the same database. The server's metadata is a double.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class DynamicAttributeFilterTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-da-").FullName;
        private readonly DbConnectionProvider _db;

        /// <summary>
        /// One list of fields per object drives both the describe results and the CREATE TABLE
        /// statements, so the double and the tables agree. Distinct keeps modified_date__v from
        /// being declared twice if the field list already has it, which SQLite would reject.
        /// </summary>
        private static readonly Dictionary<string, string[]> Objects = new()
        {
            ["account__v"] = new[] { "id", "name__v" },
            ["object_type__v"] = new[] { "id", "name__v", "api_name__v" },
            ["dynamic_attribute_configuration__v"] = RepoDynamicAttribute.DynamicAttributeConfigurationFields.ToArray(),
            ["dynamic_attribute__v"] = RepoDynamicAttribute.DynamicAttributeFields.Append("modified_date__v").Distinct().ToArray(),
        };

        public DynamicAttributeFilterTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            // Field types: id is an Id, track_changes__v is a Boolean, and every other field is a
            // String.
            var described = Objects.ToDictionary(o => o.Key, o => new DescribeObjectResult
            {
                Name = o.Key,
                Fields = o.Value.Select(f => new Field { Name = f, Type = f == "id" ? FieldType.Id : f == "track_changes__v" ? FieldType.Boolean : FieldType.String }).ToArray(),
            });
            // Returns null for an unknown object; the lambdas below pass that null on with ?.
            // instead of throwing.
            DescribeObjectResult Of(object name) => described.GetValueOrDefault((string)name);
            // Maps each configuration's object type to its kind: TXT is text, NUM a number and PCK
            // a picklist, while TRK and OLD are text too.
            var types = new Dictionary<string, string> { ["OT1"] = "text__v", ["OT2"] = "number__v", ["OT3"] = "picklist__v" };
            // GetObjectField takes the field first and the object second, the reverse of
            // GetFieldDefn. GetObjectTypeApiNameById turns a null id into "" because a Dictionary
            // lookup with a null key throws.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => Of(a[0])),
                ("GetObjectFields", a => Of(a[0])?.Fields),
                ("GetFieldDefn", a => Of(a[0])?.Fields.FirstOrDefault(f => f.Name == (string)a[1])),
                ("GetObjectField", a => Of(a[1])?.Fields.FirstOrDefault(f => f.Name == (string)a[0])),
                ("DoesFieldExist", a => (object)(Of(a[0])?.Fields.Any(f => f.Name == (string)a[1]) ?? false)),
                ("GetObjectTypeApiNameById", a => types.GetValueOrDefault((string)a[0] ?? "")),
                ("GetSysFields", _ => Array.Empty<string>()),
                ("GetUserInfo", _ => new GetUserInfoResult { userId = "U1" })).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);
            // The static caches are cleared so configurations and flags read by an earlier test
            // are not reused.
            RepoDynamicAttribute.Clear();
            FeatureFlagManager.Instance.Clear();

            foreach (var o in Objects)
            {
                // Each table also gets the sync bookkeeping columns. Every other column is TEXT,
                // so number values are stored as text such as "12".
                _db.SqliteConn.Execute($"CREATE TABLE {o.Key} (id TEXT PRIMARY KEY, IsChanged_vod TEXT, IsNew_vod TEXT, IsDeleted TEXT, UploadTimeStamp TEXT, " +
                    string.Join(", ", o.Value.Where(f => f != "id").Select(f => f + " TEXT")) + ")");
            }
            _db.SqliteConn.Execute("INSERT INTO account__v (id) VALUES ('A1'), ('A2'), ('A3')");
            // Four of the configurations are active, with TRK marked to track changes; OLD is
            // inactive.
            _db.SqliteConn.Execute("INSERT INTO dynamic_attribute_configuration__v (id, object_type__v, dynamic_attribute_configuration_status__v, track_changes__v) VALUES " +
                "('TXT', 'OT1', 'active__v', 'false'), ('NUM', 'OT2', 'active__v', 'false'), ('PCK', 'OT3', 'active__v', 'false'), ('TRK', 'OT1', 'active__v', 'true'), ('OLD', 'OT1', 'inactive__v', 'false')");
            // n numbers the value rows DA0, DA1 and so on, so each row has its own id.
            var n = 0;
            // column picks the text or number value column, and the values go in as ? parameters.
            // The modified argument lets two rows for one attribute differ only by their modified
            // date.
            void Value(string account, string dac, string column, string value, string modified = "2026-01-01") =>
                _db.SqliteConn.Execute($"INSERT INTO dynamic_attribute__v (id, account__v, dynamic_attribute_configuration__v, {column}, active__v, modified_date__v, dynamic_attribute_record_type__v) VALUES (?, ?, ?, ?, 'true', ?, 'x')",
                    "DA" + n++, account, dac, value, modified);
            Value("A1", "TXT", "dynamic_attribute_value_text__v", "Oncology Board");
            Value("A2", "TXT", "dynamic_attribute_value_text__v", "Cardiology");
            Value("A1", "NUM", "dynamic_attribute_value_number__v", "12");
            Value("A2", "NUM", "dynamic_attribute_value_number__v", "3");
            Value("A1", "PCK", "dynamic_attribute_value_text__v", "gold");
            Value("A2", "PCK", "dynamic_attribute_value_text__v", "silver");
            Value("A3", "PCK", "dynamic_attribute_value_text__v", "bronze");
            Value("A1", "TRK", "dynamic_attribute_value_text__v", "yes", "2026-01-01");
            // Same account and attribute as the row above but with a later modified date, so "no"
            // is A1's newest TRK value.
            Value("A1", "TRK", "dynamic_attribute_value_text__v", "no", "2026-02-01");
        }

        public void Dispose()
        {
            RepoDynamicAttribute.Clear();
            // The connection is closed first so the database file is not held open when the folder
            // is deleted.
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private string[] Accounts(params string[] criteria)
        {
            var valid = false;
            // valid is set by the builder, and every criteria list passed through here is expected
            // to be valid.
            var where = RepoDynamicAttribute.BuildDataServiceDAWhereClause(criteria.ToList(), ref valid);
            Assert.True(valid);
            // An empty clause means no condition, so every account is returned; ordering by id
            // keeps the arrays comparable.
            var sql = "SELECT id FROM account__v" + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where) + " ORDER BY id";
            return _db.SqliteConn.QueryScalars<string>(sql).ToArray();
        }

        [Fact]
        public void Each_criterion_keeps_the_accounts_whose_value_matches_and_criteria_join_with_and()
        {
            // Contains ignores case here: "onco" matches A1's "Oncology Board" and not
            // "Cardiology".
            Assert.Equal(new[] { "A1" }, Accounts("TXT:::c:::onco"));
            // The value is trimmed and compared as a number, so 12 > 5 keeps A1 and 3 does not.
            // Comparing the text "12" with "5" would leave A1 out.
            Assert.Equal(new[] { "A1" }, Accounts("NUM:::gt::: 5 "));                 // compared as numbers
            // ",," separates alternatives: gold or silver keeps A1 and A2 but not A3's bronze.
            Assert.Equal(new[] { "A1", "A2" }, Accounts("PCK:::eq:::gold,,silver"));
            // Criteria are joined with AND: only A2 both starts with "Card" and has 3 ≤ 3.
            Assert.Equal(new[] { "A2" }, Accounts("TXT:::sw:::Card", "NUM:::lte:::3"));
            // exc drops A1, whose picklist value is gold.
            Assert.Equal(new[] { "A2" }, Accounts("TXT:::eq:::Cardiology", "PCK:::exc:::gold"));
        }

        [Fact]
        public void Negations_and_blank_values_count_accounts_without_a_value_and_only_the_newest_tracked_value()
        {
            // An account with no value passes a negative test, and a blank value asks for no value.
            Assert.Equal(new[] { "A1", "A3" }, Accounts("TXT:::ne:::Cardiology"));
            // Only A3 has no TXT value, so eq with a blank value keeps just A3.
            Assert.Equal(new[] { "A3" }, Accounts("TXT:::eq:::"));
            // nc with a blank value keeps the accounts that have any TXT value, namely A1 and A2.
            Assert.Equal(new[] { "A1", "A2" }, Accounts("TXT:::nc:::"));
            // The quote in the value must not break the generated SQL; no account contains it, so
            // the result is empty.
            Assert.Empty(Accounts("TXT:::c:::O'Brien"));
            // A tracked attribute is compared on its newest value only.
            Assert.Empty(Accounts("TRK:::eq:::yes"));
            // A1's older TRK value is "yes", but only the newest, "no", is compared.
            Assert.Equal(new[] { "A1" }, Accounts("TRK:::eq:::no"));
            // Text tests on a number, range tests on a blank value and malformed entries add nothing.
            Assert.Equal(new[] { "A1", "A2", "A3" }, Accounts("NUM:::c:::1", "NUM:::gt:::", "TXT:::eq"));

            var valid = true;
            // OLD is inactive, so the whole list yields no clause and valid turns false, even
            // though the first criterion alone is fine.
            Assert.Null(RepoDynamicAttribute.BuildDataServiceDAWhereClause(new List<string> { "TXT:::eq:::Cardiology", "OLD:::eq:::x" }, ref valid));
            Assert.False(valid);
            string criteria = null;
            // The leading space and the object-name prefix are stripped. The configuration id
            // comes back as the result, and the rest comes back through criteria.
            Assert.Equal("NUM", RepoDynamicAttribute.GetDynamicAttributeConfigurationIdAndCriteria(" dynamic_attribute_configuration__v.NUM:::gt:::5", ref criteria));
            Assert.Equal("NUM:::gt:::5", criteria);
        }
    }
}
