/*
 * Tests two stores on SQLite files in a temp folder, with the real folder and connection providers
 * reached through the process-wide service locator. One store saves and reads the vaults each user
 * may sign in to. The other collects ids of records linked to an account in KOL tables that the
 * test creates. Each test gets its own folder, which Dispose deletes.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.Auth.LocalStorage;
using SeltaVo.Database;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models.Auth;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// Stores of the SeltaVo core on real SQLite files in a temp folder, reached as the program reaches
    /// them: the real folder and connection providers through the service locator.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class LocalStoreTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-store-").FullName;
        private readonly DbConnectionProvider _db;

        public LocalStoreTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task Sign_in_remembers_each_users_vaults_in_the_home_database()
        {
            // The store finds its database through the locator, at vod/VodDB.db3 under the base
            // folder, as the last assert checks.
            var store = new UserVaultsLocalStorageManager();
            await store.SetUserVaultsToLocalStorage("u1", new List<Vault>
            {
                new Vault { Id = "1", Name = "Prod", Url = "https://prod.test/ui" },
                new Vault { Id = "2", Name = "Sandbox", Url = "https://sbx.test/ui" },
            });
            // u2 also has vault 1, and its row is kept apart from u1's.
            await store.SetUserVaultsToLocalStorage("u2", new List<Vault> { new Vault { Id = "1", Name = "Prod", Url = "https://prod.test/ui" } });
            // The same vault saved again for a user replaces its name and address.
            await store.SetUserVaultsToLocalStorage("u1", new List<Vault> { new Vault { Id = "2", Name = "Sandbox 2", Url = "https://sbx2.test/ui" } });

            // Vault 1 was missing from u1's last save, yet it is still listed: saving adds or
            // replaces vaults but does not remove the others.
            var vaults = store.GetUserVaultsFromLocalStorage("u1").OrderBy(v => v.Id).ToList();
            // Ordered by id: vault 1 is still Prod, and vault 2 carries its new name.
            Assert.Equal(new[] { "Prod", "Sandbox 2" }, vaults.Select(v => v.Name));
            Assert.Equal("https://sbx2.test/ui", vaults[1].Url);
            Assert.Single(store.GetUserVaultsFromLocalStorage("u2"));
            // An unknown user gives an empty list, not null.
            Assert.Empty(store.GetUserVaultsFromLocalStorage("nobody"));
            Assert.True(File.Exists(Path.Combine(_folder, "vod", "VodDB.db3")));
        }

        [Fact]
        public void KOL_ids_come_from_the_linked_records_of_the_account()
        {
            // The tables are created and filled on a connection that is closed before the repo
            // queries.
            using (var conn = DbFunc.NewDbConn)
            {
                conn.Execute("create table stakeholder_publication__v (publication_id__v text, account_id__v text)");
                conn.Execute("create table medical_event__v (id text, account__v text)");
                // O'Brien gets two identical rows and one empty publication id, and the quote in
                // that id must survive the query; a2 gets one row.
                conn.Execute("insert into stakeholder_publication__v values ('p1', 'O''Brien'), ('p1', 'O''Brien'), ('', 'O''Brien'), ('p2', 'a2')");
                conn.Execute("insert into medical_event__v values ('e1', 'a2')");
            }

            // The duplicates collapse to one p1 and the empty id is dropped.
            Assert.Equal(new[] { "p1" }, RepoKOL.GetSObjectIdsByAssociatedId("publication__v", "O'Brien"));
            // event_attendee__v is looked up in medical_event__v by its account__v column.
            Assert.Equal(new[] { "e1" }, RepoKOL.GetSObjectIdsByAssociatedId("event_attendee__v", "a2"));
            // A type with no linked table gives null, and so does an empty associated id.
            Assert.Null(RepoKOL.GetSObjectIdsByAssociatedId("account__v", "a2"));
            Assert.Null(RepoKOL.GetSObjectIdsByAssociatedId("publication__v", ""));
        }
    }
}
