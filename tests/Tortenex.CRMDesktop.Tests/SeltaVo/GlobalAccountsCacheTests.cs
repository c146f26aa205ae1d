/*
 * Each test gets its own temp folder, and the service locator supplies a folder provider rooted
 * there. DbFunc therefore creates its database inside that folder, and Dispose deletes the whole
 * folder. The tests check saving, reading, replacing and deleting per-account JSON, and that
 * failed fetches and failed saves are not counted as cached.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Model.GlobalAccounts;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Core;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    /// <summary>
    /// The global-accounts cache keeps each account's JSON in the user's local database (DbFunc's
    /// VodDB.db3 under the real folder provider, on a temp folder), as the account views use it.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class GlobalAccountsCacheTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test has a fresh folder and
        /// database.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-gacache-").FullName;
        /// <summary>
        /// One logger fake serves every cache in a test, and its WriteException count shows whether
        /// any error was logged.
        /// </summary>
        private readonly (IAuthLogger Service, Fake<IAuthLogger> Fake) _logger = Fake<IAuthLogger>.Create();

        public GlobalAccountsCacheTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            // The user data folder is created before any cache opens the database file there.
            Directory.CreateDirectory(folders.UserDataFolder);
            var builder = new ContainerBuilder();
            // This folder provider is the only registration in the locator.
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void Saved_json_is_read_back_and_replaced_per_account()
        {
            var cache = new GlobalAccountsDBCache("Affiliations", _logger.Service);
            // Intialize, spelled as in the type, creates the table and the database file.
            cache.Intialize();
            Assert.True(cache.IsInitialized);
            Assert.True(File.Exists(DbFunc.DataPathFileName("VodDB.db3")));

            cache.Save("A1", "{\"v\":1}");
            // The second save for A1 replaces the first rather than adding a row.
            cache.Save("A1", "{\"v\":2}");
            Assert.True(cache.IsCached("A1"));
            Assert.Equal("{\"v\":2}", cache.Query("A1"));
            Assert.Null(cache.Query("A2"));

            // Rows of an earlier run are in the table but not counted as cached by a new instance.
            var next = new GlobalAccountsDBCache("Affiliations", _logger.Service);
            // IsCached tracks only what this instance saved, while Query reads the table.
            Assert.False(next.IsCached("A1"));
            Assert.Equal("{\"v\":2}", next.Query("A1"));

            // Delete removes the rows, and the ids this instance counted as cached are no longer
            // reported.
            cache.Delete();
            Assert.Null(cache.Query("A1"));
            Assert.False(cache.IsCached("A1"));
            Assert.False(_logger.Fake.Calls.ContainsKey("WriteException"));
        }

        [Fact]
        public async Task A_failed_reply_is_not_cached_and_the_next_fetch_asks_the_server_again()
        {
            // Each GetDataAsync call takes the next reply, first a failure and then a success.
            var replies = new Queue<string>(new[] { "{\"responseStatus\":\"FAILURE\"}",
                "{\"responseStatus\":\"SUCCESS\",\"data\":{\"accountId\":\"A1\",\"affiliations\":[]}}" });
            var server = Fake<IJSONDataProvider<MAffiliation>>.Create(("GetDataAsync", _ => Task.FromResult(replies.Dequeue())));
            var provider = new GlobalAccountsDataProvider<MAffiliation>(server.Service,
                new GlobalAccountsDBCache("Affiliations", _logger.Service), Fake<IActivityLogWrapper>.Create().Service, _logger.Service);

            Assert.Equal(DataFetchStatus.Failure, (await provider.FetchAsync("A1")).status);
            var (status, data) = await provider.FetchAsync("A1");

            Assert.Equal(DataFetchStatus.Success, status);
            Assert.Empty(data);
            // The failure was not cached, so the server was asked twice. The empty affiliations
            // array gives empty data.
            Assert.Equal(2, server.Fake.Calls["GetDataAsync"]);
        }

        [Fact]
        public void A_failed_save_is_logged_and_not_counted_as_cached()
        {
            var cache = new GlobalAccountsDBCache("NotCreated", _logger.Service);
            // Without Intialize the insert fails. The error is logged once and A1 is not marked as
            // cached.
            cache.Save("A1", "{}");   // no Intialize: the table does not exist
            Assert.False(cache.IsCached("A1"));
            Assert.Equal(1, _logger.Fake.Calls["WriteException"]);
            // Query lets the SQLite error through instead of logging it.
            Assert.ThrowsAny<SQLite.SQLiteException>(() => cache.Query("A1"));
        }
    }
}
