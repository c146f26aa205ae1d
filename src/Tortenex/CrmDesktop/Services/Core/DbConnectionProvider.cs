/*
 * Provides SQLite connections to database files in the current user's data folder. Each named
 * property opens its connection on first access and caches it. When the folder provider signals a
 * user change, the subscription disposes and clears the cached connections, so the next access
 * opens files in the new folder. CreateConnection, CreateHomeConnection and GetPooledConnection
 * hand out connections this class does not track.
 */
using SQLite;
using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace Tortenex.CrmDesktop.Services.Core;

public class DbConnectionProvider : IDbConnectionProvider, IDisposable
{
    public string DbName => "VodDB.db3";
    public string DbNameVstarter => "VStarter.db3";
    public string DbNameAnalytics => "vInsights.db3";
    public string NbNameNitro => "nitro.db3";

    private readonly ICommonFolderPathProvider _commonFolderPathProvider;
    private readonly IDisposable _subscription;

    private SQLiteConnectionWithLock _sqliteConn = null;
    private SQLiteConnectionWithLock _sqliteConn2 = null;
    private SQLiteConnectionWithLock _sqliteLogConn = null;
    private SQLiteConnectionWithLock _sqliteConn3 = null;
    private SQLiteConnectionWithLock _sqliteConnNitro = null;
    private SQLiteConnectionWithLock _attachmentFileConn = null;

    private const string ATTACH_DB_NAME = "attachFields.db3";

    public DbConnectionProvider(ICommonFolderPathProvider commonFolderPathProvider)
    {
        _commonFolderPathProvider = commonFolderPathProvider;
        // NullifyConnections runs synchronously inside the UserIdentifier setter, before the new
        // folder paths are first read.
        _subscription = _commonFolderPathProvider.UserDataFolderChangedObservable.Subscribe(_ => { NullifyConnections(); });
    }
    
    /// <summary>
    /// The file path is fixed when the connection is first created. A later user change takes
    /// effect only through NullifyConnections clearing this field.
    /// </summary>
    public SQLiteConnectionWithLock SqliteConn => _sqliteConn ?? (_sqliteConn = CreateConnection(DbName));

    public SQLiteConnection SqliteLogConn => _sqliteLogConn ?? (_sqliteLogConn = CreateConnection(DbName));
    public SQLiteConnectionWithLock SqliteConn2 => _sqliteConn2 ?? (_sqliteConn2 = CreateConnection(DbNameVstarter));
    public SQLiteConnectionWithLock SqliteConn3 => _sqliteConn3 ?? (_sqliteConn3 = CreateConnection(DbNameAnalytics));
    public SQLiteConnectionWithLock SqliteConnNitro => _sqliteConnNitro ?? (_sqliteConnNitro = CreateConnection(NbNameNitro));

    public SQLiteConnectionWithLock AttachmentFileDbConn
    {
        get
        {
            if (_attachmentFileConn == null)
            {
                _attachmentFileConn = CreateConnection(ATTACH_DB_NAME);
                // In SQLite the page size cannot change in WAL mode, and a new page size takes
                // effect only after VACUUM. So the size is set before switching to WAL. The WAL
                // setting is stored in the file, so later opens skip this block.
                if (_attachmentFileConn.ExecuteScalar<string>("PRAGMA journal_mode") != "wal")
                {
                    if (_attachmentFileConn.ExecuteScalar<int>("PRAGMA page_size") != 8192)
                    {
                        _attachmentFileConn.Execute("PRAGMA page_size = 8192;");
                        _attachmentFileConn.Execute("VACUUM;");
                    }

                    _attachmentFileConn.ExecuteScalar<string>("PRAGMA journal_mode=WAL");
                }
            }

            return _attachmentFileConn;
        }
    }

    public SQLite.SQLiteConnectionWithLock GetPooledConnection(string dbName)
    {
        var filePath = DbFilePath(dbName);
        // The pool returns a connection keyed by the file path, and no reference to it is kept in
        // this class.
        var pooledConn = SQLiteConnectionPool.HpcrPool.GetConnection(new SQLiteConnectionString(filePath, false), null);
        
        return pooledConn;
    }

    public SQLiteConnectionWithLock CreateHomeConnection()
    {
        // Opens the main database in VodFolder rather than the user folder, so the path does not
        // depend on UserIdentifier. The caller owns the returned connection.
        return new SQLiteConnectionWithLock(new SQLiteConnectionString(HomeFilePath(DbName), false), null);
    }

    public SQLiteConnectionWithLock CreateConnection(string dbName)
    {
        return new SQLiteConnectionWithLock(new SQLiteConnectionString(DbFilePath(dbName), false), null);
    }

    /// <summary>
    /// Any exception from a Dispose is swallowed. The Nitro and analytics resets run last, inside
    /// the same try block.
    /// </summary>
    public void NullifyConnections()
    {
        try
        {
            _sqliteConn?.Dispose();
            _sqliteConn2?.Dispose();
            _sqliteLogConn?.Dispose();
            _attachmentFileConn?.Dispose();

            _sqliteConn = null;
            _sqliteConn2 = null;
            _sqliteLogConn = null;
            _attachmentFileConn = null;

            NullifyNitroConnections();
            NullifyAnalyticsConnections();
        }
        catch
        {
            //suppress issue resetting connection
        }
    }

    public void NullifyNitroConnections()
    {
        _sqliteConnNitro?.Dispose();
        _sqliteConnNitro = null;
    }

    public void NullifyAnalyticsConnections()
    {
        _sqliteConn3?.Dispose();
        _sqliteConn3 = null;
    }

    public string DbFilePath(string dbName)
    {
        return Path.Combine(_commonFolderPathProvider.UserDataFolder, dbName);
    }

    public string HomeFilePath(string dbName)
    {
        return Path.Combine(_commonFolderPathProvider.VodFolder, dbName);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _subscription.Dispose();
            NullifyConnections();
        }
    }
}
