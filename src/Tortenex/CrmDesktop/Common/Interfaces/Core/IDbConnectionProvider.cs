/*
 * Hands out lock-wrapping SQLite connections: fixed properties for several named databases, plus
 * pooled or freshly created connections by database name. Separate methods reset all connections,
 * only the analytics ones or only the Nitro ones.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

using SQLite;

public interface IDbConnectionProvider
{
    string DbName { get; }
    string DbNameAnalytics { get; }
    string NbNameNitro { get; }

    SQLiteConnectionWithLock SqliteConn { get; }

    SQLiteConnectionWithLock SqliteConn3 { get; }

    SQLiteConnectionWithLock SqliteConnNitro { get; }

    SQLiteConnectionWithLock AttachmentFileDbConn { get; }

    SQLiteConnectionWithLock GetPooledConnection(string dbName);

    SQLiteConnectionWithLock CreateConnection(string dbName);

    SQLiteConnectionWithLock CreateHomeConnection();

    void NullifyConnections();

    void NullifyNitroConnections();

    void NullifyAnalyticsConnections();

    string DbFilePath(string dbName);
}
