/*
 * Tests the SQLite access layer against a database file in a fresh temp folder.
 * SQLiteConnectionPool hands out one shared connection per path and replaces it once it is closed.
 * SQLiteDataReader reads columns by name and through the V getters, with fallbacks or null for
 * NULL values. A mapped table rejects a null in a required column. Dispose resets the pool before
 * it deletes the folder that holds the file.
 */
using System.Globalization;
using SQLite;
using Tortenex.CrmDesktop.Common.Models.Services;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Common
{
    public class SQLiteReaderTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so tests never share a database file.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-sqlite-").FullName;
        private readonly SQLiteConnectionPool _pool = new SQLiteConnectionPool();

        public void Dispose()
        {
            _pool.ResetAll();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Opening the same path twice must return the pooled instance.
        /// </summary>
        private SQLiteConnection Open(string name = "data.db") =>
            _pool.GetConnection(new SQLiteConnectionString(Path.Combine(_folder, name), false));

        [Fact]
        public void PooledConnectionIsSharedSwitchedToWalAndReplacedOnceClosed()
        {
            var conn = Open();
            Assert.Same(conn, Open());
            Assert.True(conn.IsOpen);
            Assert.Equal("wal", conn.ExecuteScalar<string>("PRAGMA journal_mode"));

            // After a manual close the pool drops that instance and opens a new one on the next
            // request.
            conn.Close();
            Assert.False(conn.IsOpen);
            var again = Open();
            Assert.NotSame(conn, again);
            Assert.True(again.IsOpen);
        }

        [Fact]
        public void ReaderGivesColumnsByNameAndTypedValuesThroughTheVGetters()
        {
            var conn = Open();
            // Table lookup ignores case: false before creation, and true for the upper-case name
            // afterwards.
            Assert.False(conn.DoesTableExist("message__v"));
            conn.Execute("CREATE TABLE message__v (name__v TEXT, amount__v REAL, count__v INTEGER, active__v TEXT)");
            conn.Execute("INSERT INTO message__v VALUES (?, ?, ?, ?)", "Hello", 1234.5, 7, "TRUE");
            // The all-NULL row exercises the fallback and nullable returns below.
            conn.Execute("INSERT INTO message__v VALUES (NULL, NULL, NULL, NULL)");
            Assert.True(conn.DoesTableExist("MESSAGE__V"));

            var previous = CultureInfo.CurrentCulture;
            // de-DE writes the decimal separator as a comma; the finally block restores the
            // culture for other tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var cmd = conn.CreateCommand();
                // The OR keeps the NULL row, and ordering by rowid fixes the read order to the
                // insertion order.
                cmd.CommandText = "SELECT name__v, amount__v, count__v, active__v FROM message__v WHERE count__v = ? OR count__v IS NULL ORDER BY rowid";
                cmd.Bind(7);
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    // Ordinals are zero-based and matched ignoring case; the table name comes from
                    // the column metadata.
                    Assert.Equal(1, rdr.GetOrdinal("AMOUNT__V"));
                    Assert.Equal("message__v", rdr.GetTableName(0));

                    Assert.True(rdr.Read());
                    Assert.Equal("Hello", rdr.VGetString(0));
                    // Stored numbers read the same whatever the user's culture.
                    Assert.Equal(1234.5m, rdr.VGetDecimal(1, 2));
                    Assert.Equal(7, rdr.VGetInt32(2));
                    // The stored text "TRUE" reads as true.
                    Assert.True(rdr.VGetStringAsBool(3));

                    Assert.True(rdr.Read());
                    Assert.True(rdr.IsDBNull(0));
                    // On NULL the string getter returns the given fallback, while the int getter
                    // returns null.
                    Assert.Equal("none", rdr.VGetString(0, "none"));
                    Assert.Null(rdr.VGetInt32(2));

                    Assert.False(rdr.Read());
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }

            // Val returns raw storage values: INTEGER as a boxed long, so 7L matches, and REAL as
            // a double.
            using (var rdr = conn.CreateCommand("SELECT count__v, amount__v FROM message__v WHERE count__v = 7").ExecuteReader(true))
            {
                Assert.True(rdr.Read());
                Assert.Equal(7L, rdr.Val(0));
                Assert.Equal(1234.5, rdr.Val(1));
            }
        }

        [Fact]
        public void BadSqlFailsWhenTheReaderIsCreated()
        {
            var cmd = Open().CreateCommand();
            cmd.CommandText = "SELECT nothing FROM missing_table";
            // The error surfaces when the reader is created, before any Read.
            Assert.Throws<SQLiteException>(() => cmd.ExecuteReader());
        }

        [Fact]
        public void NotNullColumnRejectsAMissingValue()
        {
            var conn = Open();
            // Md5Hash is the key that Get uses below, and FileBytes must not be null.
            conn.CreateTable<AttachmentFieldInfo>();
            conn.Insert(new AttachmentFieldInfo { Md5Hash = "a", FileBytes = new byte[] { 1, 2 } });

            Assert.Throws<NotNullConstraintViolationException>(() =>
                conn.Insert(new AttachmentFieldInfo { Md5Hash = "b", FileBytes = null }));
            // The failed insert leaves the first row intact.
            Assert.Equal(new byte[] { 1, 2 }, conn.Get<AttachmentFieldInfo>("a").FileBytes);
        }
    }
}
