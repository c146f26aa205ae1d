using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System;

using SQLite;

namespace SQLite
{
    /// <summary>
    /// SQLite.net over-rides and helper classes
    /// </summary>


    /// <summary>
    /// A lock wrapper around Sqlite3 connections
    /// 
    /// Originally implemented to over-ride the SQLiteConnection so we could support nested lock-wrappers.
    /// This would let us use functions in other classes who were called from a lock.
    /// IE: dataModelIntegration and DatabaseDataModelPlugin
    /// </summary>
    public class SQLiteConnectionWithLock : SQLiteConnection
    {

        /// <summary>
        /// The recursive policy lets a thread that already holds this lock take it again, so nested
        /// Lock calls on one thread don't deadlock. A thread holding only a read lock still cannot
        /// take the write lock.
        /// </summary>
        private ReaderWriterLockSlim _lockPoint = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        public SQLiteConnectionWithLock() : base(":memory:")
        {
            // TextFlagCommand finds the statement it reads from among the connection's own.
            Handle.enable_sqlite3_next_stmt(true);
        }

        public SQLiteConnectionWithLock(SQLiteConnectionString connectionString, ReaderWriterLockSlim lockOverride = null)
            : base(connectionString.DatabasePath, connectionString.StoreDateTimeAsTicks)
        {
            Handle.enable_sqlite3_next_stmt(true);
            if (lockOverride != null)
            {
                // Connections given the same lock exclude each other, not just calls made on this
                // one connection.
                _lockPoint = lockOverride;
            }

        }

        /// <summary>
        /// Every command of the connection (Query, Table, Get, Find and the commands made with
        /// CreateCommand) reads flags as the program writes them.
        /// </summary>
        protected override SQLiteCommand NewCommand()
        {
            return new TextFlagCommand(this);
        }

        /// <summary>
        /// The program writes its boolean columns as the text 'true'/'false' (DataService, the
        /// sync merge, createTable's TEXT DEFAULT 'false'), while sqlite-net reads a bool member
        /// as true only from the integer 1. Each object a typed read creates therefore takes, from
        /// the row it was read from, the text 'true' (case ignored, as the reader's VParseBool)
        /// of a bool member's column as true.
        /// </summary>
        private sealed class TextFlagCommand : SQLiteCommand
        {
            private readonly SQLiteConnection _connection;

            public TextFlagCommand(SQLiteConnection connection) : base(connection)
            {
                _connection = connection;
            }

            protected override void OnInstanceCreated(object obj)
            {
                var map = _connection.GetMapping(obj.GetType());
                if (!map.Columns.Any(c => c.ColumnType == typeof(bool)))
                {
                    return;
                }

                var stmt = CurrentStatement();
                if (stmt == null)
                {
                    return;
                }
                for (int i = 0; i < SQLite3.ColumnCount(stmt); i++)
                {
                    var column = map.FindColumn(SQLite3.ColumnName16(stmt, i));
                    if (column?.ColumnType == typeof(bool) && SQLite3.ColumnType(stmt, i) == SQLite3.ColType.Text
                        && string.Equals(SQLite3.ColumnString(stmt, i), "true", StringComparison.OrdinalIgnoreCase))
                    {
                        column.SetValue(obj, true);
                    }
                }
            }

            /// <summary>
            /// sqlite-net steps its own prepared statement and calls OnInstanceCreated while that
            /// statement stands on the object's row: the running statement of this command's text.
            /// </summary>
            private SQLitePCL.sqlite3_stmt CurrentStatement()
            {
                for (var stmt = SQLitePCL.raw.sqlite3_next_stmt(_connection.Handle, null); stmt != null; stmt = SQLitePCL.raw.sqlite3_next_stmt(_connection.Handle, stmt))
                {
                    if (SQLitePCL.raw.sqlite3_stmt_busy(stmt) != 0 && SQLitePCL.raw.sqlite3_sql(stmt).utf8_to_string() == CommandText)
                    {
                        return stmt;
                    }
                }
                return null;
            }
        }

        public ReaderWriterLockSlim LockSlim
        {
            get
            {
                return _lockPoint;
            }
        }

        /// <summary>
        /// Dispose the result exactly once, on the thread that called Lock, because the lock is
        /// tied to the thread that took it.
        /// </summary>
        public IDisposable Lock(bool writeMode = false)
        {
            return new LockWrapper(_lockPoint, writeMode);
        }

        private class LockWrapper : IDisposable
        {
            private ReaderWriterLockSlim _lockPoint;
            private bool _writeMode;
            public LockWrapper(ReaderWriterLockSlim lockPoint, bool writemode)
            {
                _lockPoint = lockPoint;
                _writeMode = writemode;
                if (_writeMode)
                {
                    _lockPoint.EnterWriteLock();
                }
                else
                {
                    _lockPoint.EnterReadLock();
                }
            }

            public void Dispose()
            {
                if (_writeMode)
                {
                    _lockPoint.ExitWriteLock();
                }
                else
                {
                    _lockPoint.ExitReadLock();
                }
            }
        }
    }
    /// <summary>
    /// A pool of Sqlite3 connections
    /// 
    /// The goal was to remove connections manually and eliminate open read locks blocking write locks (Also eliminating database lock errors)
    /// 
    /// Current Issues with technique
    ///   Sqlite3 only lets you have 1 write connection at a time (Read connections are unlimited)
    ///   Sqlite3's settings get reset if you open a different connection directly (So we let connection persist for the lifespan of the app)
    ///   This means we can't close these connections without putting them back in an unreferenced or null state
    /// </summary>
    public class SQLiteConnectionPool
    {
        private class Entry
        {
            public SQLiteConnectionString ConnectionString { get; private set; }

            public SQLiteConnectionWithLock Connection { get; private set; }

            public Entry(SQLiteConnectionString connectionString, ReaderWriterLockSlim lockOverride = null)
            {
                ConnectionString = connectionString;
                Connection = new SQLiteConnectionWithLock(connectionString, lockOverride);
            }

            /// <summary>
            /// Leaves Connection null, so every caller removes the entry from _entries afterwards;
            /// GetConnection would otherwise read IsOpen on null.
            /// </summary>
            public void OnApplicationSuspended()
            {
                Connection.Dispose();
                Connection = null;
            }
        }

        /// <summary>
        /// Keyed by the connection string text, so there is one pooled connection per distinct
        /// string.
        /// </summary>
        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();

        private readonly object _entriesLock = new object();

        static readonly SQLiteConnectionPool _clmPool = new SQLiteConnectionPool();
        /// <summary>
        /// The singleton instance of this SQLite connection pool.
        /// </summary>
        public static SQLiteConnectionPool ClmPool
        {
            get
            {
                return _clmPool;
            }
        }
        static readonly SQLiteConnectionPool _hpcrPool = new SQLiteConnectionPool();
        /// <summary>
        /// The singleton instance of this SQLite connection pool for HCP's.
        /// </summary>
        public static SQLiteConnectionPool HpcrPool
        {
            get
            {
                return _hpcrPool;
            }
        }

        /// <summary>
        /// Returns a database connection for the given SQLite database file path and perceived flags.
        /// Every call to this method for any particular database and set of flags will
        /// return the same connection. The connection will automatically be closed when the
        /// app is suspended by the system.
        /// </summary>
        public SQLiteConnectionWithLock GetConnection(SQLiteConnectionString connectionString, ReaderWriterLockSlim lockOverride = null)
        {
            lock (_entriesLock)
            {
                string key = connectionString.ConnectionString;
                Entry entry;
                var exists = _entries.TryGetValue(key, out entry);
                // A closed connection is dropped and replaced rather than returned.
                if (exists && !entry.Connection.IsOpen)
                {
                    entry.OnApplicationSuspended();
                    _entries.Remove(key);
                    exists = false;
                }

                if (!exists)
                {
                    // lockOverride only takes effect here; when an open entry already exists, the
                    // passed lock is ignored.
                    entry = new Entry(connectionString, lockOverride);
                    _entries[key] = entry;

                    // Reading journal_mode first skips the switch when the file is already in WAL
                    // mode, which lets readers run alongside a writer.
                    var cmd = new SQLiteCommand(entry.Connection) { CommandText = "PRAGMA journal_mode" };
                    string res = null;
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            res = r.VGetString(0);
                        }
                    }
                    if (res != "wal")
                    {
                        cmd = new SQLiteCommand(entry.Connection) { CommandText = "PRAGMA journal_mode=WAL" };

                        using (SQLiteDataReader r = cmd.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                res = r.VGetString(0);
                            }
                        }
                    }
                    
                    // Cache size belongs to the connection, so it is reapplied for every new
                    // entry; a positive value counts pages, not bytes.
                    new SQLiteCommand(entry.Connection) { CommandText = "PRAGMA cache_size = 40000" }.ExecuteNonQuery();
                }

                return entry.Connection;
            }
        }

        /// <summary>
        /// Closes all connections managed by this pool.
        /// </summary>
        public void ResetAll()
        {
            lock (_entriesLock)
            {
                // Connections handed out earlier are disposed even if callers still hold them.
                foreach (Entry e in _entries.Values)
                {
                    e.OnApplicationSuspended();
                }
                _entries.Clear();
            }
        }

        public void Reset(IList<SQLiteConnection> connectionsToReset)
        {
            lock (_entriesLock)
            {
                foreach (var conn in connectionsToReset)
                {
                    if (conn != null)
                    {
                        // Matches on database path ignoring case, so a passed connection to the
                        // same file closes the pooled one. Only the first matching entry is closed
                        // for each passed connection.
                        Entry entry = _entries.Values.FirstOrDefault(e => e.Connection.DatabasePath.Equals(conn.DatabasePath, StringComparison.OrdinalIgnoreCase));
                        if (entry != null)
                        {
                            entry.OnApplicationSuspended();
                            _entries.Remove(entry.ConnectionString.ConnectionString);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Call this method when the application is suspended.
        /// </summary>
        /// <remarks>Behaviour here is to close any open connections.</remarks>
        public void ApplicationSuspended()
        {
            //Close any open connections. (This is a CLM specific requirement)
            ResetAll();
        }
    }
}
