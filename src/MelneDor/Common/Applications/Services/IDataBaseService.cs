/*
 * Declares a wrapper over SQLite connections with locks. It offers typed and untyped queries,
 * scalar reads, dictionary-shaped results, non-query execution, command creation and bulk
 * execution, manual transactions, and table existence, creation and truncation. Each query and
 * execute call takes its connection explicitly, while the main connection and a
 * ReaderWriterLockSlim for it are exposed as properties. Several reads and writes also come in a
 * NoLock variant with the same parameters.
 */
using System.Collections.Generic;
using System.Threading;
using SQLite;
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Services
{
    public interface IDataBaseService
    {
        SQLiteConnectionWithLock MainDbConn { get; }
        ReaderWriterLockSlim MainDbLock { get; }
        IEnumerable<T> Table<T>(SQLiteConnectionWithLock conn) where T : new();
        IEnumerable<SObject> QueryVObject(SQLiteConnectionWithLock conn, string qry, string obj);
        IEnumerable<object> QueryObject(SQLiteConnectionWithLock conn, string qry, string obj);
        IEnumerable<T> Query<T>(SQLiteConnectionWithLock conn, string qry, object[] args) where T : new();
        IEnumerable<T> Query<T>(SQLiteConnectionWithLock conn, string qry) where T : new();
        /// <summary>
        /// The untyped overloads take a sqlite-net TableMapping in place of a type parameter to
        /// shape the returned rows.
        /// </summary>
        IEnumerable<object> Query(SQLiteConnectionWithLock conn, string qry, TableMapping map, object[] args);
        IEnumerable<object> Query(SQLiteConnectionWithLock conn, string qry, TableMapping map);
        T QueryScalar<T>(SQLiteConnectionWithLock conn, string qry);
        T QueryScalar<T>(SQLiteConnectionWithLock conn, string qry, object[] args);
        T QueryScalarNoLock<T>(SQLiteConnectionWithLock conn, string qry);
        T QueryScalarNoLock<T>(SQLiteConnectionWithLock conn, string qry, object[] args);
        List<Dictionary<string, string>> QueryAsDict(SQLiteConnectionWithLock conn, string qry);
        IEnumerable<T> QueryTable<T>(SQLiteConnectionWithLock conn, string tableName) where T : new();
        SQLiteCommand CreateCommand(SQLiteConnectionWithLock conn, string qry, params object[] args);
        int ExecuteNonQuery(SQLiteConnectionWithLock conn, string qry);
        int ExecuteNonQuery(SQLiteConnectionWithLock conn, string qry, object[] args);
        int ExecuteNonQueryNoLock(SQLiteConnectionWithLock conn, string qry);
        int ExecuteNonQueryNoLock(SQLiteConnectionWithLock conn, string qry, object[] args);
        IEnumerable<T> QueryNoLock<T>(SQLiteConnectionWithLock conn, string qry) where T : new();
        IEnumerable<T> QueryNoLock<T>(SQLiteConnectionWithLock conn, string qry, object[] args) where T : new();
        /// <summary>
        /// Runs prebuilt commands, such as those from CreateCommand, as one batch; unlike the other
        /// methods it takes no connection argument.
        /// </summary>
        void ExecuteNonQuerysInBulk(List<SQLiteCommand> cmds);
        /// <summary>
        /// Begin, commit and rollback are separate calls, so the caller must end each begin with a
        /// commit or a rollback on the same connection.
        /// </summary>
        void BeginTransaction(SQLiteConnectionWithLock conn);
        void Commit(SQLiteConnectionWithLock conn);
        void Rollback(SQLiteConnectionWithLock conn);
        /// <summary>
        /// Unlike the other table checks, this one takes a plain SQLiteConnection rather than the
        /// locking wrapper.
        /// </summary>
        bool IsTableExisting(SQLiteConnection conn, string tableName);
        bool DoesTableExist<T>(SQLiteConnectionWithLock conn);
        bool DoesTableExist(SQLiteConnectionWithLock conn, string tableName);
        bool DoesTableHasData(SQLiteConnectionWithLock conn, string tableName);
        bool DoesTableExistNoLock(SQLiteConnectionWithLock conn, string tableName);
        bool DoesTableColumnExist(SQLiteConnectionWithLock conn, string tableName, string columnName);
        bool CreateTable(SQLiteConnectionWithLock conn, System.Type type);
        bool CreateTableIfNotExists<T>(SQLiteConnectionWithLock conn);
        bool TruncateTable<T>(SQLiteConnectionWithLock conn);
    }
}
