using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using SQLite;
using SQLitePCL;

// In the global namespace on purpose: the client calls these as if they were members of
// sqlite-net's own types, from files that do not import the SQLite namespace.
/// <summary>
/// The calls the client makes on sqlite-net's connection and command beyond what sqlite-net
/// itself offers: the ADO-style reader (ExecuteReader into a SQLiteDataReader), a command
/// without text, a table check and the open state of a connection.
/// </summary>
public static class SQLiteExtensions
{
    /// <summary>
    /// sqlite-net prepares a command's text and binds its arguments in one private step; the
    /// reader needs that prepared statement, so it is taken from there.
    /// </summary>
    private static readonly MethodInfo s_prepare =
        typeof(SQLiteCommand).GetMethod("Prepare", BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null);

    extension(SQLiteConnection conn)
    {
        /// <summary>
        /// True from the connection's opening until Close or Dispose.
        /// </summary>
        public bool IsOpen => conn.Handle is { IsInvalid: false, IsClosed: false };

        /// <summary>
        /// A command with no text yet: set CommandText (and Bind arguments) before running it.
        /// </summary>
        public SQLiteCommand CreateCommand()
        {
            return new SQLiteCommand(conn);
        }

        /// <summary>
        /// Whether a table of that name exists in the database (names compare without case,
        /// as SQLite's do).
        /// </summary>
        public bool DoesTableExist(string tableName)
        {
            return conn.ExecuteScalar<int>(
                "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ? COLLATE NOCASE", tableName) > 0;
        }

        /// <summary>
        /// Runs a query that ends in "WHERE " (or has no filters), adding one condition per
        /// filter, joined with AND: the quoted column equal to the value, which is bound as a
        /// parameter; a null value matches NULL columns. The rows are mapped to T.
        /// </summary>
        public List<T> QueryFiltered<T>(string query, params (string columnName, object value)[] filters) where T : new()
        {
            if (filters == null || filters.Length == 0)
            {
                return conn.Query<T>(query);
            }

            var conditions = new List<string>();
            var args = new List<object>();
            foreach (var (columnName, value) in filters)
            {
                string column = "\"" + columnName?.Replace("\"", "\"\"") + "\"";
                if (value == null)
                {
                    conditions.Add(column + " IS NULL");
                }
                else
                {
                    conditions.Add(column + " = ?");
                    args.Add(value);
                }
            }

            return conn.Query<T>(query + string.Join(" AND ", conditions), args.ToArray());
        }

        /// <summary>
        /// The rows of T's table that match the predicate (translated to SQL by sqlite-net).
        /// </summary>
        public List<T> GetMany<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            return conn.Table<T>().Where(predicate).ToList();
        }

        /// <summary>
        /// The columns of the table T is mapped to; empty when that table does not exist.
        /// </summary>
        public List<SQLiteConnection.ColumnInfo> GetTableInfo<T>()
        {
            return conn.GetTableInfo(conn.GetMapping<T>().TableName);
        }
    }

    extension(SQLiteConnectionString connectionString)
    {
        /// <summary>
        /// Text that identifies the database and the way it is opened; connections with equal
        /// texts are the same connection for the pool.
        /// </summary>
        public string ConnectionString => connectionString.UniqueKey;
    }

    extension(SQLiteCommand cmd)
    {
        /// <summary>
        /// Runs the command and returns a reader over its rows, each value read as text (see
        /// ExecuteReader(bool)).
        /// </summary>
        public SQLiteDataReader ExecuteReader()
        {
            return cmd.ExecuteReader(false);
        }

        /// <summary>
        /// Runs the command and returns a reader over its rows. The column names are known at
        /// once; rows are stepped as Read is called, and the statement is finalized when the
        /// rows run out or the reader is closed. With nativeTypes, INTEGER and REAL values come
        /// back as long and double; otherwise as SQLite's own text for them (culture-free, which
        /// the reader's V-getters parse with the invariant culture). NULL is null and BLOB byte[]
        /// either way.
        /// </summary>
        public SQLiteDataReader ExecuteReader(bool nativeTypes)
        {
            sqlite3_stmt stmt;
            try
            {
                stmt = (sqlite3_stmt)s_prepare.Invoke(cmd, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            var reader = new SQLiteDataReader();
            try
            {
                reader.Prepare(stmt);
            }
            catch
            {
                SQLite3.Finalize(stmt);
                throw;
            }
            reader.Data = new RowEnumerator(stmt, reader.NumColumns, nativeTypes);
            return reader;
        }

        /// <summary>
        /// sqlite-net's command holds no native handle between runs (each run prepares and
        /// finalizes its own statement); disposing drops its text, so a disposed command is
        /// not run again by mistake.
        /// </summary>
        public void Dispose()
        {
            cmd.CommandText = null;
        }
    }

    extension(SQLite3)
    {
        /// <summary>
        /// Name of the table a result column comes from; null for an expression column.
        /// </summary>
        public static string ColumnTable(sqlite3_stmt stmt, int index)
        {
            return raw.sqlite3_column_table_name(stmt, index).utf8_to_string();
        }
    }

    /// <summary>
    /// Steps a prepared statement: each row is the list of its column values.
    /// </summary>
    private sealed class RowEnumerator : IEnumerator<List<object>>
    {
        private sqlite3_stmt _stmt;
        private readonly int _numColumns;
        private readonly bool _nativeTypes;

        public RowEnumerator(sqlite3_stmt stmt, int numColumns, bool nativeTypes)
        {
            _stmt = stmt;
            _numColumns = numColumns;
            _nativeTypes = nativeTypes;
        }

        public List<object> Current { get; private set; }

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            if (_stmt == null)
            {
                return false;
            }

            var r = SQLite3.Step(_stmt);
            if (r == SQLite3.Result.Row)
            {
                var row = new List<object>(_numColumns);
                for (int i = 0; i < _numColumns; i++)
                {
                    row.Add(ReadColumn(_stmt, i, _nativeTypes));
                }
                Current = row;
                return true;
            }

            Current = null;
            Dispose();
            if (r != SQLite3.Result.Done)
            {
                throw SQLiteException.New(r, r.ToString());
            }
            return false;
        }

        private static object ReadColumn(sqlite3_stmt stmt, int i, bool nativeTypes)
        {
            switch (SQLite3.ColumnType(stmt, i))
            {
                case SQLite3.ColType.Integer when nativeTypes:
                    return SQLite3.ColumnInt64(stmt, i);
                case SQLite3.ColType.Float when nativeTypes:
                    return SQLite3.ColumnDouble(stmt, i);
                case SQLite3.ColType.Integer:
                case SQLite3.ColType.Float:
                case SQLite3.ColType.Text:
                    return SQLite3.ColumnString(stmt, i);
                case SQLite3.ColType.Blob:
                    return SQLite3.ColumnByteArray(stmt, i);
                default:
                    return null;
            }
        }

        public void Reset()
        {
            throw new NotSupportedException("A statement's rows can be read once only.");
        }

        public void Dispose()
        {
            if (_stmt != null)
            {
                SQLite3.Finalize(_stmt);
                _stmt = null;
            }
        }
    }
}
