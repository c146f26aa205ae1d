/*
 * Resolves the real RepoAccountProfiling from an Autofac locator. Its database is a SQLite file in
 * a fresh temp folder, and its metadata double answers from the _objects descriptions. The
 * constructor builds this setup and a four-row account__v table for each test; Dispose closes the
 * connection and deletes the folder. One test checks the account search's literal matching and
 * furigana prefix, the other which profiling attributes field-level access shows.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model.AccountProfiling;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// The account profiling sheet's account search (a temp-folder database) and which template
    /// attributes a user may see, by the object descriptions (the server's metadata, a double).
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class AccountProfilingRepoTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-profiling-").FullName;
        private readonly DbConnectionProvider _db;
        /// <summary>
        /// These flags drive access: my_target__v is editable, last_call__v is not, and
        /// product_metrics__v is not creatable. comment__v's MaxLength of 1000 becomes
        /// MaxCommentLength.
        /// </summary>
        private readonly Dictionary<string, DescribeObjectResult> _objects = new()
        {
            ["account__v"] = new DescribeObjectResult { Name = "account__v", Fields = new[] { new Field { Name = "name__v" }, new Field { Name = "furigana__v" } } },
            ["tsf__v"] = new DescribeObjectResult { Name = "tsf__v", Fields = new[] { new Field { Name = "my_target__v", Editable = true }, new Field { Name = "last_call__v" } } },
            ["product_metrics__v"] = new DescribeObjectResult { Name = "product_metrics__v", Creatable = false, Fields = new[] { new Field { Name = "segment__v", Editable = true } } },
            ["profiling_sheet__v"] = new DescribeObjectResult { Name = "profiling_sheet__v", Fields = new[] { new Field { Name = "comment__v", MaxLength = 1000 } } },
        };

        public AccountProfilingRepoTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            // An unknown object name gives null, which the lookups below turn into a null field
            // and false.
            DescribeObjectResult Of(object name) => _objects.GetValueOrDefault((string)name);
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => Of(a[0])),
                ("GetFieldDefn", a => Of(a[0])?.Fields.FirstOrDefault(f => f.Name == (string)a[1])),
                ("DoesFieldExist", a => (object)(Of(a[0])?.Fields.Any(f => f.Name == (string)a[1]) ?? false))).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<IDataChangeRequestService>.Create().Service).As<IDataChangeRequestService>();
            // One repository per locator, so each Repo call within a test gets the same instance.
            builder.RegisterType<RepoAccountProfiling>().SingleInstance();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);

            _db.SqliteConn.Execute("CREATE TABLE account__v (id TEXT PRIMARY KEY, name__v TEXT, furigana__v TEXT)");
            // The names test literal matching. "0%" would also match Clinic 100 if % were a
            // wildcard, and "w_s" would match Drew Smith if _ were one; only A3 and A4 carry
            // furigana.
            _db.SqliteConn.Execute("INSERT INTO account__v VALUES ('A1', '100% Care', NULL), ('A2', 'Dr_Smith', NULL), ('A3', 'Drew Smith', 'スミス'), ('A4', 'Clinic 100', 'クリニック')");
        }

        public void Dispose()
        {
            _db.SqliteConn.Close();
            // A folder still locked by the database file is left behind rather than failing the
            // test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private static RepoAccountProfiling Repo() => ServiceLocator.Current.GetInstance<RepoAccountProfiling>();

        [Fact]
        public void The_account_search_takes_wildcards_and_quotes_literally_and_matches_a_furigana_prefix()
        {
            var repo = Repo();
            Assert.Equal(1000, repo.MaxCommentLength);
            // An empty search returns every account in no set order, hence the sort.
            Assert.Equal(new[] { "A1", "A2", "A3", "A4" }, repo.GetProfilingAccountIds("").OrderBy(i => i));
            Assert.Equal(new[] { "A1" }, repo.GetProfilingAccountIds("0%"));
            Assert.Equal(new[] { "A2" }, repo.GetProfilingAccountIds("r_s"));
            Assert.Empty(repo.GetProfilingAccountIds("w_s"));                 // "_" is no single-character wildcard
            Assert.Equal(new[] { "A3" }, repo.GetProfilingAccountIds("スミ"));
            Assert.Empty(repo.GetProfilingAccountIds("ミス"));      // furigana matches from its start only
            // The quote is matched as text: no row holds it, and the search does not fail.
            Assert.Empty(repo.GetProfilingAccountIds("O'Neil"));
        }

        [Fact]
        public void An_attribute_shows_when_its_field_exists_and_is_editable_or_shown_read_only()
        {
            var repo = Repo();
            var template = new MProfilingTemplate();
            // Asks about one attribute of an empty template; the type defaults to edit__v.
            bool Shown(string obj, string field, string type = "edit__v") =>
                repo.IsAccessibleBasedOnFls(template, new MProfilingAttribute { object__v = obj, field__v = field, type__v = type });

            // An edit attribute needs an editable field, and a read-only one needs only that the
            // field exists; an unknown object or field is hidden either way.
            Assert.True(Shown("tsf__v", "my_target__v"));
            Assert.False(Shown("tsf__v", "last_call__v"));
            Assert.True(Shown("tsf__v", "last_call__v", "read_only__v"));
            Assert.False(Shown("tsf__v", "nothing__v", "read_only__v"));
            Assert.False(Shown("call2__v", "my_target__v"));
            // Product metrics need create permission on the object, even for a read-only column.
            Assert.False(Shown("product_metrics__v", "segment__v"));
            Assert.False(Shown("product_metrics__v", "segment__v", "read_only__v"));
        }
    }
}
