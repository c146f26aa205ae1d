/*
 * Tests account search over the full-text tables built in a per-test SQLite database. The real
 * metadata and search classes are resolved from the process-wide locator, with doubles for server
 * metadata and settings. The constructor creates account__v and address__v with three accounts and
 * one address; each test then calls InitializeAsync to build the index and searches by name,
 * address, id, search-layout fields or through a lookup. Later inserts, updates and deletes on the
 * source tables are expected to reach the index without another InitializeAsync, and CleanupAsync
 * removes the index. Fields set by the tests change what the doubles answer on their next call.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// Account search over the FTS4 tables FullTextSearch builds in the user's database (a temp
    /// folder), with the real MetadataFuncManager; the server's metadata and settings are doubles.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class FullTextSearchTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-fts-").FullName;
        /// <summary>
        /// Read by the settings double on each call, so the second test can turn advanced search
        /// off midway.
        /// </summary>
        private bool _advancedSearch = true;
        /// <summary>
        /// Null means no terms are disabled.
        /// </summary>
        private string _disabledTerms;
        /// <summary>
        /// Null means search layouts are off; when set, it names the layout's fields.
        /// </summary>
        private string[] _searchLayout;

        /// <summary>
        /// The metadata's view of each object; specialty__v and country__v exist as columns only
        /// after the third test adds them.
        /// </summary>
        private static readonly Dictionary<string, string[]> Fields = new()
        {
            ["account__v"] = new[] { "id", "mobile_id__v", "formatted_name__v", "npi__v", "ispersonaccount__v", "specialty__v", "country__v" },
            ["address__v"] = new[] { "id", "account__v", "name__v", "city_cda__v" },
            ["country__v"] = new[] { "id", "country_name__v" },
        };

        public FullTextSearchTests()
        {
            Field Of(object obj, object field) =>
                Fields.TryGetValue((string)obj, out var f) && f.Contains((string)field) ? new Field { Name = (string)field, Type = FieldType.String } : null;
            // GetObjectField takes the field first and the object second. GetFieldDefn gives
            // country__v a picklist whose stored name pt__v has the label Portugal, which the
            // third test searches for.
            var metadata = Fake<IMetadataProvider>.Create(
                ("DoesFieldExist", a => Of(a[0], a[1]) != null),
                ("GetObjectField", a => Of(a[1], a[0])),
                ("GetDescribeObjectResult", a => Fields.ContainsKey((string)a[0]) ? new DescribeObjectResult { Name = (string)a[0] } : null),
                ("SearchLayoutsEnabled", _ => _searchLayout != null),
                ("GetSearchLayout", _ => Layout(_searchLayout)),
                ("GetFieldDefn", a => a[0] as string == "country__v"
                    ? new Field { Name = "country_name__v", PicklistValues = new[] { new PicklistEntry { Name = "pt__v", Label = "Portugal" } } } : null)).Service;
            var settings = Fake<ITortenexSettingsManager>.Create(
                ("get_IsAdvancedSearchEnabled", _ => _advancedSearch),
                ("get_DisableSearchTerms", _ => _disabledTerms)).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(new CommonFolderPathProvider { BaseFolder = _folder }).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            builder.RegisterInstance(settings).As<ITortenexSettingsManager>();
            // RegisterType builds a new instance for every resolve, so when a fresh instance
            // reports the index as initialized, that state lives in the database rather than in an
            // object.
            builder.RegisterType<MetadataFuncManager>().As<IMetadataFuncManager>();
            builder.RegisterType<FullTextSearch>().As<IFullTextSearch>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);

            // Disposed at the end of the constructor; the source tables exist before any index
            // does.
            using var conn = DbFunc.NewDbConn;
            conn.Execute("CREATE TABLE account__v (id TEXT PRIMARY KEY, mobile_id__v TEXT, formatted_name__v TEXT, npi__v TEXT, ispersonaccount__v TEXT)");
            conn.Execute("CREATE TABLE address__v (id TEXT PRIMARY KEY, account__v TEXT, name__v TEXT, city_cda__v TEXT)");
            // A1 and A3 are person accounts whose names start with "Smi"; A2's address, AD1, is in
            // Lisbon.
            conn.Execute("INSERT INTO account__v VALUES ('A1', 'mA1', 'Smith John', '1234567', 'true'), ('A2', 'mA2', 'Akata-Jabe Clinic', '7654321', 'false'), ('A3', 'mA3', 'Smirnova Anna', NULL, 'true')");
            conn.Execute("INSERT INTO address__v VALUES ('AD1', 'A2', 'Harbour Road 5', 'Lisbon')");
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private static IFullTextSearch Search() => ServiceLocator.Current.GetInstance<IFullTextSearch>();

        private static DescribeSearchLayout Layout(string[] fields)
        {
            var layout = new DescribeSearchLayout();
            layout.Fields.AddRange(fields);
            return layout;
        }

        [Fact]
        public async Task Accounts_are_found_by_name_address_and_id_prefix_and_the_triggers_keep_the_index_in_step()
        {
            var fts = Search();
            // A fresh database has no index until InitializeAsync runs.
            Assert.False(await fts.IsInitializedAsync());
            await fts.InitializeAsync();
            Assert.True(await Search().IsInitializedAsync());

            // Both ids of each match, a prefix of the last word, the address's columns.
            Assert.Equal(new[] { "A1", "A3", "mA1", "mA3" }, (await fts.FindMatchingAccountsSetAsync("smi")).OrderBy(i => i));
            // Each match yields both its id and its mobile id, and "smi" matches as a prefix of a
            // word in the names. Likewise "lisb" matches AD1's city, and the hit is reported as
            // A2's pair of ids.
            Assert.Equal(new[] { Tuple.Create("A2", "mA2") }, await fts.FindMatchingAccountsAsync("lisb"));
            // A hyphen or a star in the text is no query operator.
            Assert.Equal(new[] { "A2", "mA2" }, (await fts.FindMatchingAccountsSetAsync("AKATA-JABE")).OrderBy(i => i));
            // The star is read as plain text between the two words, not as a wildcard.
            Assert.Equal(new[] { "A2" }, await fts.SearchAccountAsync("jabe*clin"));
            // A query of spaces only finds nothing rather than failing.
            Assert.Empty(await fts.FindMatchingAccountsSetAsync("   "));

            using (var conn = DbFunc.NewDbConn)
            {
                // These changes reach the index after InitializeAsync: A4 is new, A1 no longer
                // starts with "Smi", A3 gains a Porto address and A2 is gone.
                conn.Execute("INSERT INTO account__v VALUES ('A4', 'mA4', 'Smithers Wayland', NULL, 'false')");
                conn.Execute("UPDATE account__v SET formatted_name__v = 'Jones John' WHERE id = 'A1'");
                conn.Execute("INSERT INTO address__v VALUES ('AD2', 'A3', 'Main Street 1', 'Porto')");
                conn.Execute("DELETE FROM account__v WHERE id = 'A2'");
            }
            // So "smi" finds A3 and the new A4, but not the renamed A1.
            Assert.Equal(new[] { "A3", "A4" }, (await fts.SearchAccountAsync("smi")).OrderBy(i => i));
            Assert.Equal(new[] { "A3" }, await fts.SearchAccountAsync("porto"));
            Assert.Empty(await fts.SearchAccountAsync("lisbon"));

            // After cleanup the index is gone, and the next search returns an empty result instead
            // of throwing.
            await fts.CleanupAsync();
            Assert.False(await fts.IsInitializedAsync());
            Assert.Empty(await fts.SearchAccountAsync("smi"));
        }

        [Fact]
        public async Task Disabled_terms_leave_fields_out_but_never_the_name_and_search_needs_the_setting()
        {
            // Names are matched with or without the object prefix and in any case, and
            // other__v.name__v names no searched object. formatted_name__v is listed, but the name
            // stays searchable.
            _disabledTerms = "account__v.npi__v, ADDRESS__V.city_cda__v, account__v.formatted_name__v, npi__v, other__v.name__v";
            var fts = Search();
            await fts.InitializeAsync();

            // npi__v and the address city are left out of the index, while the address name is
            // still searched.
            Assert.Empty(await fts.SearchAccountAsync("1234567"));
            Assert.Empty(await fts.SearchAccountAsync("lisbon"));
            Assert.Equal(new[] { "A2" }, await fts.SearchAccountAsync("harbour"));
            // The person filter, a caller's extra condition, the order by name and the limit.
            Assert.Equal(new[] { "A3" }, await fts.SearchAccountAsync("smi", personOnly: true, limit: 1));
            // With persons only, A1 and A3 remain; ordered by name, "Smirnova Anna" comes before
            // "Smith John", so limit 1 gives A3. extraWhere is added as one more SQL condition on
            // account__v.
            Assert.Equal(new[] { "A1" }, await fts.SearchAccountAsync("smi", extraWhere: "account__v.id = 'A1'"));

            _advancedSearch = false;
            // With advanced search off, FindMatchingAccountsSetAsync and InitializeAsync throw,
            // while SearchAccountAsync still answers from the index built earlier.
            await Assert.ThrowsAsync<InvalidOperationException>(() => fts.FindMatchingAccountsSetAsync("smi"));
            await Assert.ThrowsAsync<InvalidOperationException>(() => Search().InitializeAsync());
            Assert.Equal(new[] { "A1", "A3" }, (await fts.SearchAccountAsync("smi")).OrderBy(i => i));
        }

        [Fact]
        public async Task Lookup_search_follows_a_new_accounts_country_and_an_edited_search_layout_field()
        {
            // Turns search layouts on with these two fields, which lookup searches use.
            _searchLayout = new[] { "specialty__v", "country__v" };
            using (var conn = DbFunc.NewDbConn)
            {
                // The columns and the country table are added before InitializeAsync so the index
                // is built with them.
                conn.Execute("ALTER TABLE account__v ADD COLUMN specialty__v TEXT");
                conn.Execute("ALTER TABLE account__v ADD COLUMN country__v TEXT");
                conn.Execute("CREATE TABLE country__v (id TEXT PRIMARY KEY, country_name__v TEXT)");
                conn.Execute("INSERT INTO country__v VALUES ('C1', 'pt__v')");
                conn.Execute("UPDATE account__v SET specialty__v = 'Cardiology' WHERE id = 'A1'");
            }
            var fts = Search();
            await fts.InitializeAsync();

            using (var conn = DbFunc.NewDbConn)
            {
                // A4 is inserted after the index exists, and its country column points at C1.
                conn.Execute("INSERT INTO account__v VALUES ('A4', 'mA4', 'Smithers Wayland', NULL, 'false', NULL, 'C1')");
                conn.Execute("UPDATE account__v SET specialty__v = 'Oncology' WHERE id = 'A1'");
            }
            // "portugal" is the label for C1's pt__v, so the index follows the new account's
            // country to its picklist label.
            Assert.Equal(new[] { "A4", "mA4" }, (await fts.FindMatchingAccountsSetAsync("portugal", fromLookup: true)).OrderBy(i => i));
            // A1's edited specialty replaces the old one: "oncology" finds A1 and "cardiology"
            // finds nothing.
            Assert.Equal(new[] { "A1", "mA1" }, (await fts.FindMatchingAccountsSetAsync("oncology", fromLookup: true)).OrderBy(i => i));
            Assert.Empty(await fts.FindMatchingAccountsSetAsync("cardiology", fromLookup: true));
        }
    }
}
