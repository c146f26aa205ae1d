/*
 * Checks DbConnectionProvider on a temp folder tree. Connections open files under vod/<user id>,
 * are reused while the user id stays the same, and are reopened on the new user's file once
 * UserIdentifier changes. The attachment database is also checked for its journal mode, page size
 * and file name.
 */
using Tortenex.CrmDesktop.Services.Core;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Services
{
    public class DbConnectionProviderTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test instance, deleted with its contents in Dispose.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "dbconn-" + Guid.NewGuid().ToString("N"));
        private readonly CommonFolderPathProvider _folders;
        private readonly DbConnectionProvider _provider;

        public DbConnectionProviderTests()
        {
            _folders = new CommonFolderPathProvider { BaseFolder = _root, UserIdentifier = "u1" };
            _provider = new DbConnectionProvider(_folders);
        }

        public void Dispose()
        {
            // The provider is disposed first, so its connections are closed before the folder tree
            // is removed.
            _provider.Dispose();
            _folders.Dispose();
            Directory.Delete(_root, true);
        }

        [Fact]
        public void ConnectionOpensTheUsersFileAndIsReopenedUnderTheNextUser()
        {
            var conn = _provider.SqliteConn;
            conn.Execute("CREATE TABLE t (v TEXT)");
            conn.Execute("INSERT INTO t (v) VALUES (?)", "x");

            // Repeated reads return the same connection while the user id is unchanged.
            Assert.Same(conn, _provider.SqliteConn);
            Assert.Equal(Path.Combine(_root, "vod", "u1", "VodDB.db3"), conn.DatabasePath);
            // The log connection sees the table written through the main connection, so both read
            // the same user file.
            Assert.Equal(1, _provider.SqliteLogConn.ExecuteScalar<int>("SELECT count(*) FROM t"));

            // Changing the user id on the folder provider is enough to make the next read open a
            // different file.
            _folders.UserIdentifier = "u2";

            var next = _provider.SqliteConn;
            Assert.NotSame(conn, next);
            Assert.Equal(Path.Combine(_root, "vod", "u2", "VodDB.db3"), next.DatabasePath);
            // The new user's database starts without table t.
            Assert.Equal(0, next.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE name = 't'"));
        }

        [Fact]
        public void AttachmentDatabaseIsSwitchedToWalWithLargerPages()
        {
            var conn = _provider.AttachmentFileDbConn;

            // The journal mode is reported in lowercase.
            Assert.Equal("wal", conn.ExecuteScalar<string>("PRAGMA journal_mode"));
            Assert.Equal(8192, conn.ExecuteScalar<int>("PRAGMA page_size"));
            Assert.Equal(Path.Combine(_root, "vod", "u1", "attachFields.db3"), conn.DatabasePath);
        }
    }
}
