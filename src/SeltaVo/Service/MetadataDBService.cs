/*
 * Stores and reads the app's local SQLite data: compressed metadata descriptions, user and
 * currency rows, sync timestamps, sign-in history, pending deletes and per-object record tables.
 * Many readers take an optional connection. A caller's connection is used and left open, and
 * otherwise one is opened for the provider's DbName and closed in a finally block. Sync runs in
 * two steps: CreateBTable builds an "_b" staging table per object from the newest description,
 * then SwapBTables renames the staging tables over the live ones in one transaction. Analytics
 * tables follow the same pattern through CreateAnalyticsBTable and SwapAnalyticsBTables on
 * SqliteConn3. SQL failures are usually caught and logged, and the caller gets null, false or an
 * empty string instead of an exception.
 */
using Metadata;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Sync.Nitro;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using static SeltaVo.Metadata.Utilities.SerializeUtility;

namespace SeltaVo.Service;

public class MetadataDbService : IMetadataDbService
{
    /// <summary>
    /// Source of the connections opened for the main and analytics databases, of the SqliteConn3
    /// and SqliteConnNitro connections, and of the file paths used when deleting database files.
    /// </summary>
    private readonly IDbConnectionProvider _dbConnectionProvider;
    /// <summary>
    /// Resolved from the service locator only on the first .Value access. The locator must supply
    /// IMetadataProvider by the time a method that uses it runs, not when this service is built.
    /// Later accesses reuse that one instance.
    /// </summary>
    private readonly Lazy<IMetadataProvider> _metadataProvider = new(() => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>());
    /// <summary>
    /// Unlike the lazy provider above, this field initializer runs during construction, so the
    /// service locator must already be able to provide ICommonFolderPathProvider when this class is
    /// created.
    /// </summary>
    private readonly ICommonFolderPathProvider _commonFolderPathProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();
    public MetadataDbService(IDbConnectionProvider dbConnectionProvider)
    {
        _dbConnectionProvider = dbConnectionProvider;
    }

    /// <summary>
    /// Doubles each single quote so the value can sit inside a '...' SQL literal, so O'Neil becomes
    /// O''Neil. A null input gives null, which string concatenation and interpolation insert as
    /// nothing, so the literal reads ''.
    /// </summary>
    private static string EscapeSql(string value)
    {
        return value?.Replace("'", "''");
    }

    /// <summary>
    /// The three wrappers differ only in the table they read. DescribeObject is the live copy,
    /// DescribeObject_b is the staging copy, and DescribeObjectNew is the first table CreateBTable
    /// tries.
    /// </summary>
    public DescribeObjectResult GetDescribeObjectResult(string objectName, SQLite.SQLiteConnectionWithLock connection = null)
    {
        return GetDescribeObjectResult(objectName, "DescribeObject", connection);
    }

    public DescribeObjectResult GetDescribeObjectBResult(string objectName, SQLite.SQLiteConnectionWithLock connection = null)
    {
        return GetDescribeObjectResult(objectName, "DescribeObject_b", connection);
    }

    public DescribeObjectResult GetDescribeObjectNewResult(string objectName, SQLite.SQLiteConnectionWithLock connection = null)
    {
        return GetDescribeObjectResult(objectName, "DescribeObjectNew", connection);
    }

    /// <summary>
    /// Reads one compressed JSON description from the given describe table. Returns null for an
    /// empty name, a missing table, no matching row, or a read or deserialize error. A connection
    /// passed in by the caller is not closed; one created here is.
    /// </summary>
    public DescribeObjectResult GetDescribeObjectResult(string objectName, string tableName, SQLite.SQLiteConnectionWithLock connection = null)
    {
        if (string.IsNullOrEmpty(objectName))
        {
            return null;
        }

        // A caller's connection is reused as is, which lets SwapBTables run this lookup inside its
        // open transaction. Otherwise a new connection is created and then closed in the finally
        // below.
        var conn = connection ?? this._dbConnectionProvider.CreateConnection(_dbConnectionProvider.DbName);
        try
        {
            // Lock() holds the connection's lock until the using block ends, so other users of
            // this connection object cannot run statements between the existence check and the
            // read.
            using (conn.Lock())
            {
                // The check runs on the same connection. Without it, a missing table would make
                // ExecuteReader throw and be logged as an exception. Here the result is a quiet
                // null.
                if (!DoesTableExist(tableName, conn))
                {
                    return null;
                }

                // tableName is placed into the SQL as written, and only objectName is quoted and
                // escaped.
                var command = conn.CreateCommand($"select Data from {tableName} where ObjectName = '{EscapeSql(objectName)}'");
                {
                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            // Only the first matching row is used. The return inside the loop ends
                            // the read, and a query with no rows falls through to the null at the
                            // end.
                            while (reader.Read())
                            {
                                var doRes = reader.ValString(0);
                                // Stored values are base64 text of compressed JSON, so they are
                                // unpacked before they are deserialized.
                                doRes = doRes.DecompressBase64StringThatHasCompressedData();
                                // Unknown FieldType or ControlSectionType enum values deserialize
                                // as Unknown instead of failing the whole object.
                                return JsonConvert.DeserializeObject<DescribeObjectResult>(doRes, new EnumWithErrorHandlingJsonConverter<FieldType>(FieldType.Unknown), new EnumWithErrorHandlingJsonConverter<ControlSectionType>(ControlSectionType.Unknown));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("GetDescribeObjectResult", e);
                    }
                }
            }
        }
        finally
        {
            // Closing depends on whether the caller passed a connection, not on success. A
            // connection opened here is therefore closed on every return path, including the early
            // return for a missing table.
            if (connection == null)
            {
                conn.Close();
            }
        }

        return null;
    }

    /// <summary>
    /// Layout reads have no table-existence check. If DescribeLayout is missing, ExecuteReader
    /// throws, the exception is logged and null is returned. Deserialization goes through
    /// MetadataResponseDeserializer, not the enum-tolerant converters used for object descriptions.
    /// </summary>
    public DescribeLayoutResult GetDescribeLayoutResult(string objectName, SQLite.SQLiteConnectionWithLock connection = null)
    {
        if (string.IsNullOrEmpty(objectName))
        {
            return null;
        }

        var conn = connection ?? this._dbConnectionProvider.CreateConnection(_dbConnectionProvider.DbName);
        try
        {
            using (conn.Lock())
            {
                var command = conn.CreateCommand("select Data from DescribeLayout where ObjectName = '" + EscapeSql(objectName) + "'");
                {
                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var doRes = reader.ValString(0);
                                doRes = doRes.DecompressBase64StringThatHasCompressedData();
                                var deserializer = new MetadataResponseDeserializer();
                                return deserializer.DeserializeLayoutResult(doRes);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("GetDescribeLayoutResult", e);
                    }
                }
            }
        }
        finally
        {
            if (connection == null)
            {
                conn.Close();
            }
        }

        return null;
    }

    public bool DoesTableExist(string table, SQLite.SQLiteConnection connection = null)
    {
        var conn = connection ?? this._dbConnectionProvider.CreateConnection(_dbConnectionProvider.DbName);
        var command = conn.CreateCommand(string.Format("PRAGMA TABLE_INFO({0})", table));
        {
            try
            {
                // All good if we don't crash.
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("DoesTableExist", e);
            }
            finally
            {
                // Only a connection created here is closed. A caller's connection stays open for
                // the caller's later statements.
                if (connection == null)
                {
                    conn.Close();
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The caller owns conn and keeps it open, and this method only disposes its command. Errors in
    /// the drop or the create are logged and swallowed, so the caller cannot tell from here whether
    /// the table exists afterwards.
    /// </summary>
    public void CreateDeletedTable(SQLite.SQLiteConnection conn)
    {
        var command = conn.CreateCommand();
        try
        {
            command.CommandText = "DROP TABLE IF EXISTS DeletedObjects";
            command.ExecuteNonQuery();
            // The table is dropped and recreated, so every pending delete recorded in it is lost.
            command.CommandText = "CREATE table DeletedObjects (id TEXT primary key, mobile_id__v TEXT, ObjectType TEXT, ObjectName TEXT, TimeStamp TEXT, ParentId TEXT)";
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.WriteException("createDeleteTable", e);
        }
        finally
        {
            command.Dispose();
        }
    }

    /// <summary>
    /// Follows the same drop-and-recreate pattern as DeletedObjects, so any ids recorded in
    /// Unlocked_vod are cleared on every call.
    /// </summary>
    public void CreateUnlockedTable(SQLite.SQLiteConnection conn)
    {
        var command = conn.CreateCommand();
        try
        {
            command.CommandText = "DROP TABLE IF EXISTS Unlocked_vod";
            command.ExecuteNonQuery();
            command.CommandText = "CREATE table Unlocked_vod (id TEXT primary key, SObjectType TEXT)";
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.WriteException("createUnlockedTable", e);
        }
        finally
        {
            command.Dispose();
        }
    }

    /// <summary>
    /// IF NOT EXISTS lets repeat calls keep existing log rows. A failure is recorded with
    /// Logger.Info and carries only the message, not the stack trace.
    /// </summary>
    public void CreateSyncLogTable(SQLite.SQLiteConnection conn)
    {
        var command = conn.CreateCommand();
        try
        {
            command.CommandText = "CREATE table IF NOT EXISTS SyncLog_vod (id TEXT primary key, ObjectName TEXT, Description TEXT, Status TEXT, Message TEXT)";
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.Info("createSyncLogTable", e.Message);
        }
        finally
        {
            command.Dispose();
        }
    }

    /// <summary>
    /// counter is an INTEGER PRIMARY KEY, which in SQLite aliases the rowid, so an insert that
    /// omits it gets the next number. Existing rows survive repeat calls.
    /// </summary>
    public void CreateActionLogTable(SQLite.SQLiteConnection conn)
    {
        var command = conn.CreateCommand();
        try
        {
            command.CommandText = "CREATE table IF NOT EXISTS ActionLog_vod (counter integer primary key, Timestamp TEXT, Process TEXT, ObjectName TEXT, Platform TEXT, Description TEXT, Username TEXT, UserId TEXT, OrgId TEXT, Param1 TEXT, Param2 TEXT, Param3 TEXT, Param4 TEXT, Param5 TEXT)";
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.Info("createActionLogTable", e.Message);
        }
        finally
        {
            command.Dispose();
        }
    }

    /// <summary>
    /// The embedded \r\n pairs are only whitespace inside the statement, and SQLite ignores them.
    /// Every column, including the isadd__v flag and modifieddate__v, is stored as TEXT.
    /// </summary>
    public void CreateAccountDelta(SQLite.SQLiteConnection conn)
    {
        var command = conn.CreateCommand();
        try
        {
            command.CommandText =
                "CREATE table IF NOT EXISTS AccountDelta_vod \r\n(\r\nid TEXT primary key, \r\naccount__v TEXT, \r\nisadd__v TEXT, \r\nName TEXT, \r\nobject_type__v TEXT, \r\nmodifieddate__v TEXT,\r\nparent_account__v TEXT, \r\naccount_identifier__v TEXT,\r\nProcessed TEXT\r\n)";
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.WriteException("createAccountDelta", e);
        }
        finally
        {
            command.Dispose();
        }
    }

    /// <summary>
    /// The three error tables share one shape, an id key plus a Data text column, and each is
    /// created only when absent, so existing rows are kept.
    /// </summary>
    public void CreateObjectErrorTable(SQLite.SQLiteConnection conn)
    {
        var command = conn.CreateCommand();
        try
        {
            command.CommandText = "CREATE table IF NOT EXISTS ObjectError_vod (id TEXT primary key, Data TEXT)";
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.Info("createObjectErrorTable", e.Message);
        }
        finally
        {
            command.Dispose();
        }
    }

    /// <summary>
    /// Same shape and create-if-absent rule as ObjectError_vod.
    /// </summary>
    public void CreateUpdateErrorTable(SQLite.SQLiteConnection conn)
    {
        var command = conn.CreateCommand();
        try
        {
            command.CommandText = "CREATE table IF NOT EXISTS UpdateError_vod (id TEXT primary key, Data TEXT)";
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.Info("createUpdateErrorTable", e.Message);
        }
        finally
        {
            command.Dispose();
        }
    }

    public void CreateOrderErrorTable(SQLite.SQLiteConnection conn)
    {
        var command = conn.CreateCommand();
        try
        {
            command.CommandText = "CREATE table IF NOT EXISTS OrderError_vod (id TEXT primary key, Data TEXT)";
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.Info("createOrderErrorTable", e.Message);
        }
        finally
        {
            command.Dispose();
        }
    }

    /// <summary>
    /// Default options are seeded only when the table is first created, so existing user settings
    /// are never overwritten.
    /// </summary>
    public void CreateVodOptionsTable(SQLite.SQLiteConnection conn)
    {
        // The check uses the connection's own DoesTableExist extension, not this class's method of
        // the same name.
        if (conn.DoesTableExist("VodOptions_vod"))
        {
            return;
        }

        var command = conn.CreateCommand();
        try
        {
            command.CommandText = "CREATE table VodOptions_vod (Key TEXT primary key, Value TEXT)";
            command.ExecuteNonQuery();
            // The inserts run in order on one command. If one throws, the keys after it are not
            // inserted, and the log records only the message.
            command.CommandText = "Insert into VodOptions_vod (Key, Value) values ('LogLevel','0')";
            command.ExecuteNonQuery();
            command.CommandText = "Insert into VodOptions_vod (Key, Value) values ('SidebarExpanded','true')";
            command.ExecuteNonQuery();
            // 1.ToString() produces "1", so the stored DatabaseVersion starts as the text "1".
            command.CommandText = "Insert into VodOptions_vod (Key, Value) values ('DatabaseVersion','" + 1.ToString() + "')";
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.Info("createVodOptionsTable", e.Message);
        }
        finally
        {
            command.Dispose();
        }
    }

    /// <summary>
    /// The getters below read the Timestamp, RefreshTimestamp and AnalyticsTimestamp columns from
    /// the row whose id is 'key'.
    /// </summary>
    public void CreateTimestampTable(SQLite.SQLiteConnection conn)
    {
        var command = conn.CreateCommand();
        try
        {
            command.CommandText = "CREATE table IF NOT EXISTS LastSync_vod (id TEXT primary key, Timestamp TEXT, RefreshTimestamp TEXT, AnalyticsTimestamp TEXT)";
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.WriteException("createTimestampTable", e);
        }
        finally
        {
            command.Dispose();
        }
    }

    /// <summary>
    /// Removes every row, including the 'key' row. Afterwards GetLastSyncTimestamp and
    /// GetLastRefreshTimestamp return an empty string and GetLastSyncRow returns false. A missing
    /// table makes this a no-op.
    /// </summary>
    public void ClearTimestampTable(SQLite.SQLiteConnectionWithLock connection = null)
    {
        var conn = connection ?? this._dbConnectionProvider.CreateConnection(_dbConnectionProvider.DbName);
        try
        {
            using (conn.Lock())
            {
                if (!DoesTableExist("LastSync_vod", conn))
                {
                    return;
                }

                var command = conn.CreateCommand();
                try
                {
                    command.CommandText = "DELETE from LastSync_vod";
                    command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("clearTimestampTable", e);
                }
                finally
                {
                    command.Dispose();
                }
            }
        }
        finally
        {
            if (connection == null)
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// counter is INTEGER PRIMARY KEY, the rowid alias, so each inserted row gets an increasing
    /// number unless a value is supplied.
    /// </summary>
    public void CreateCounterTable(SQLite.SQLiteConnection conn)
    {
        var command = conn.CreateCommand();
        try
        {
            command.CommandText = "CREATE table IF NOT EXISTS IdCounter (counter integer primary key, data TEXT)";
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.Info("createCounterTable", e.Message);
        }
        finally
        {
            command.Dispose();
        }
    }

    /// <summary>
    /// The row with id 'key' holds the sync timestamps. An empty string means no row, or an error
    /// while reading it.
    /// </summary>
    public string GetLastSyncTimestamp()
    {
        // Always opens its own connection and disposes it at the end of the method, rather than
        // accepting one from the caller.
        using var conn = this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        using (conn.Lock())
        {
            var command = conn.CreateCommand();
            try
            {
                // A missing LastSync_vod table makes ExecuteReader throw. That is logged, and the
                // result is the same empty string as for a missing row.
                command.CommandText = "Select Timestamp from LastSync_vod where id='key'";
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var timestamp = reader.ValString(0);
                        return timestamp;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getLastSyncTimestamp", e);
            }
            finally
            {
                command.Dispose();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// True only when the LastSync_vod table exists and already holds the 'key' row.
    /// </summary>
    public bool GetLastSyncRow()
    {
        using var conn = this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        var command = conn.CreateCommand();
        try
        {
            // DoesTableExist is called without conn here, so it opens and closes a second
            // connection for the check while this one is still open.
            if (DoesTableExist("LastSync_vod"))
            {
                command.CommandText = "Select * from LastSync_vod where id='key'";
                using (var reader = command.ExecuteReader())
                {
                    // if we can read a row, this means it's an install from the old mobile.
                    if (reader.Read())
                    {
                        return true;
                    }
                }
            }
        }
        catch (Exception e)
        {
            Logger.WriteException("getLastSyncRow", e);
        }
        finally
        {
            command.Dispose();
        }
        return false;
    }

    /// <summary>
    /// Rows go into a list that is returned even when reading stops with an exception. A failure
    /// part-way returns the rows read so far, and a missing table returns an empty list rather than
    /// null.
    /// </summary>
    public IReadOnlyList<MObjectType> GetObjectTypes(SQLite.SQLiteConnectionWithLock connection = null)
    {
        var conn = connection ?? this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        List<MObjectType> objectTypes = new List<MObjectType>();
        try
        {
            using (conn.Lock())
            {
                var command = new SQLite.SQLiteCommand(conn)
                {
                    CommandText = "Select id, name__v, status__v, person_type__v, link__sys, api_name__v, object_name__v from object_type__v"
                };
                {
                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            // Column positions are looked up once by name before the loop, so the
                            // reads in the loop do not depend on the column order of the SELECT.
                            int idOrd = reader.GetOrdinal("id");
                            int nameOrd = reader.GetOrdinal("name__v");
                            int statusOrd = reader.GetOrdinal("status__v");
                            int personTypeOrd = reader.GetOrdinal("person_type__v");
                            int linkOrd = reader.GetOrdinal("link__sys");
                            int apiNameOrd = reader.GetOrdinal("api_name__v");
                            int objectNameOrd = reader.GetOrdinal("object_name__v");

                            while (reader.Read())
                            {
                                // Person_Type__v becomes false whenever ValStringAsBool gives null
                                // for the stored value.
                                MObjectType objectType = new MObjectType
                                {
                                    id = reader.ValString(idOrd),
                                    name__v = reader.ValString(nameOrd),
                                    Status__v = reader.ValString(statusOrd),
                                    Person_Type__v = reader.ValStringAsBool(personTypeOrd).GetValueOrDefault(),
                                    Object_Name__v = reader.ValString(objectNameOrd),
                                    Api_Name__v = reader.ValString(apiNameOrd),
                                    Link__sys = reader.ValString(linkOrd),
                                };
                                objectTypes.Add(objectType);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("GetObjectTypes", e);
                    }
                }
            }
        }
        finally
        {
            if (connection == null)
            {
                conn.Close();
            }
        }
        return objectTypes;
    }

    /// <summary>
    /// Reads RefreshTimestamp from the same 'key' row as GetLastSyncTimestamp but accepts a
    /// caller's connection. An empty string covers no row, a missing table and read errors.
    /// </summary>
    public string GetLastRefreshTimestamp(SQLite.SQLiteConnectionWithLock connection = null)
    {
        var conn = connection ?? this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        try
        {
            using (conn.Lock())
            {
                var command = conn.CreateCommand();
                try
                {
                    command.CommandText = "Select RefreshTimestamp from LastSync_vod where id='key'";
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var timestamp = reader.ValString(0);
                            return timestamp;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getLastRefreshTimestamp", e);
                }
                finally
                {
                    command.Dispose();
                }
            }
        }
        finally
        {
            if (connection == null)
            {
                conn.Close();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// The analytics timestamp is read from the analytics database, not the main one.
    /// </summary>
    public string GetLastAnalyticsSyncTimestamp()
    {
        using var conn = this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbNameAnalytics);
        var command = conn.CreateCommand();
        try
        {
            // No table check runs first. If LastSync_vod is missing from the analytics file, the
            // exception is logged and an empty string is returned.
            command.CommandText = "Select AnalyticsTimestamp from LastSync_vod where id='key'";
            using (var reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    var timestamp = reader.ValString(0);
                    return timestamp;
                }
            }
        }
        catch (Exception e)
        {
            Logger.WriteException("GetLastAnalyticsSyncTimestamp", e);
        }
        finally
        {
            command.Dispose();
        }
        return string.Empty;
    }

    /// <summary>
    /// Tab definitions live under one fixed key, 'tabs'. Unlike object descriptions, the stored
    /// text goes straight to MetaDeserializeJson without base64 decompression.
    /// </summary>
    public DescribeTabSetResult GetDescribeTabSetResult(SQLite.SQLiteConnectionWithLock connection = null)
    {
        var conn = connection ?? this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        try
        {
            using (conn.Lock())
            {
                try
                {
                    var command = conn.CreateCommand();
                    command.CommandText = "select Data from DescribeTabs where Key='tabs'";
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            string data = reader.ValString(0);
                            DescribeTabSetResult describeTabResult = MetaDeserializeJson<DescribeTabSetResult>(data);
                            return describeTabResult;
                        }
                        else
                        {
                            // A missing 'tabs' row is logged as a warning, not as an exception,
                            // and the method returns null.
                            Logger.Warn("GetDescribeTabSetResult", "Tabs not found.");
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("GetDescribeTabSetResult", e);
                }
            }
        }
        finally
        {
            if (connection == null)
            {
                conn.Close();
            }
        }

        return null;
    }

    /// <summary>
    /// Reads the live describe table. SQLite matches table names case-insensitively, so
    /// describeObject finds DescribeObject. Null and empty names are skipped. An empty list means
    /// no rows, while null means the query itself failed, for example because the table is missing.
    /// </summary>
    public IReadOnlyList<string> GetObjectNames()
    {
        using var conn = this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        var command = conn.CreateCommand("select ObjectName from describeObject");
        try
        {
            using (var reader = command.ExecuteReader())
            {
                var res = new List<string>();
                while (reader.Read())
                {
                    var name = reader.ValString(0);
                    if (!string.IsNullOrEmpty(name))
                    {
                        res.Add(name);
                    }
                }

                return res;
            }
        }
        catch (Exception e)
        {
            Logger.WriteException("GetObjectNames", e);
        }
        finally
        {
            command.Dispose();
        }

        return null;
    }
    
    /// <summary>
    /// All pooled connections are released before the delete, because an open SQLite file can fail
    /// to delete. If the main file cannot be deleted, false is returned and the analytics and Nitro
    /// files are left in place.
    /// </summary>
    public bool DeleteDb()
    {
        ActivityLog.updateActionLog("DeleteDB", "", "", ActivityLog.logid.AndroidDebug);

        _dbConnectionProvider.NullifyConnections();

        DbFunc.FlushDbPool();

        try
        {
            string f = _dbConnectionProvider.DbFilePath(_dbConnectionProvider.DbName);
            // File.Exists is checked first, so a database that was never created counts as deleted
            // and the method goes on to the analytics and Nitro files.
            if (System.IO.File.Exists(f))
            {
                System.IO.File.Delete(f);
            }
        }
        catch (Exception e)
        {
            ActivityLog.updateActionLog("DeleteDB", "", "Error: " + e.Message, ActivityLog.logid.SyncError);
            return false;
        }

        // The results of these two deletes are ignored. The method reports true once the main file
        // is gone.
        DeleteAnalyticsDb();

        DeleteNitroDb();

        return true;
    }

    /// <summary>
    /// Only the analytics connections are released. Unlike DeleteDb, this method does not flush the
    /// DbFunc pool. A missing file counts as success.
    /// </summary>
    public bool DeleteAnalyticsDb()
    {
        _dbConnectionProvider.NullifyAnalyticsConnections();

        try
        {
            string f = _dbConnectionProvider.DbFilePath(_dbConnectionProvider.DbNameAnalytics);
            if (System.IO.File.Exists(f))
            {
                System.IO.File.Delete(f);
            }
            return true;
        }
        catch (Exception e)
        {
            Logger.Critical("DeleteAnalyticsDb", e.Message);
            ActivityLog.updateActionLog("DeleteAnalyticsDb", "", "Error: " + e.Message, ActivityLog.logid.SyncError);
            return false;
        }
    }

    public bool DeleteNitroDb()
    {
        // This releases the analytics connections, not Nitro-specific ones, before the Nitro file
        // is deleted.
        _dbConnectionProvider.NullifyAnalyticsConnections();

        DbFunc.FlushDbPool();

        try
        {
            // NbNameNitro names the Nitro file. A missing file is treated as success, and a failed
            // delete is logged as critical and returns false.
            string f = _dbConnectionProvider.DbFilePath(_dbConnectionProvider.NbNameNitro);
            if (System.IO.File.Exists(f))
            {
                System.IO.File.Delete(f);
            }
            return true;
        }
        catch (Exception e)
        {
            Logger.Critical("DeleteNitroDb", e.Message);
            ActivityLog.updateActionLog("DeleteNitroDb", "", "Error: " + e.Message, ActivityLog.logid.SyncError);
            return false;
        }
    }

    /// <summary>
    /// Prefers the live UserInfo table and falls back to the staging copy. An empty userName drops
    /// the filter, so the first row is returned. Matching is case-insensitive.
    /// </summary>
    public GetUserInfoResult GetUserInfo(string userName = null, SQLite.SQLiteConnectionWithLock connection = null)
    {
        var conn = connection ?? this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        try
        {
            using (conn.Lock())
            {
                string tableName;
                if (DoesTableExist("UserInfo", conn))
                {
                    tableName = "UserInfo";
                }
                else if (DoesTableExist("UserInfo_b", conn))
                {
                    tableName = "UserInfo_b";
                }
                else
                {
                    return null;
                }

                // With a name, the clause becomes where User = '...' COLLATE NOCASE. SQLite's
                // NOCASE folds only ASCII letters, so "A.User" matches "a.user" but accented
                // letters must match exactly.
                string whereByName = string.IsNullOrEmpty(userName) ? string.Empty : "where User = '" + EscapeSql(userName) + "' COLLATE NOCASE";

                var command = conn.CreateCommand();
                try
                {
                    command.CommandText = ("select Data from " + tableName + " " + whereByName);
                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first row is read. If several rows match the name, which one
                        // comes back depends on SQLite's row order.
                        if (reader.Read())
                        {
                            var data = reader.ValString(0);
                            var userObj = MetaDeserializeJson<GetUserInfoResult>(data);
                            return userObj;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("GetUserInfo", e);
                }
                finally
                {
                    command.Dispose();
                }
            }
        }
        finally
        {
            if (connection == null)
            {
                conn.Close();
            }
        }

        return null;
    }

    /// <summary>
    /// Runs the same query as GetUserInfo. Only the table order differs, and failures are logged
    /// under GetUserInfoDuringSync.
    /// </summary>
    public GetUserInfoResult GetUserInfoDuringSync(string userName = null, SQLite.SQLiteConnectionWithLock connection = null)
    {
        var conn = connection ?? this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        try
        {
            using (conn.Lock())
            {
                string tableName;
                // During a sync the staging copy is preferred because it holds the newly
                // downloaded user data.
                if (DoesTableExist("UserInfo_b", conn))
                {
                    tableName = "UserInfo_b";
                }
                else if (DoesTableExist("UserInfo", conn))
                {
                    tableName = "UserInfo";
                }
                else
                {
                    return null;
                }

                string whereByName = string.IsNullOrEmpty(userName) ? string.Empty : "where User = '" + EscapeSql(userName) + "' COLLATE NOCASE";

                var command = conn.CreateCommand();
                try
                {
                    command.CommandText = ("select Data from " + tableName + " " + whereByName);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var data = reader.ValString(0);
                            var userObj = MetaDeserializeJson<GetUserInfoResult>(data);
                            return userObj;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("GetUserInfoDuringSync", e);
                }
                finally
                {
                    command.Dispose();
                }
            }
        }
        finally
        {
            if (connection == null)
            {
                conn.Close();
            }
        }

        return null;
    }

    /// <summary>
    /// An empty id returns the culture's currency symbol, not an ISO code. A stored abbreviation
    /// shorter than 3 characters makes Substring throw, which is logged and gives null.
    /// </summary>
    public string GetCurrencyIsoCode(string currencyId, SQLite.SQLiteConnectionWithLock connection = null)
    {
        if (string.IsNullOrEmpty(currencyId))
        {
            return LocalizationUtils.Culture.NumberFormat.CurrencySymbol;
        }

        var conn = connection ?? this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        try
        {
            using (conn.Lock())
            {
                string tableName;
                // The live currency table is preferred over the staging copy, the same order
                // GetUserInfo uses. When neither table exists, the result is null rather than the
                // currency symbol.
                if (DoesTableExist("currency__sys", conn))
                {
                    tableName = "currency__sys";
                }
                else if (DoesTableExist("currency__sys_b", conn))
                {
                    tableName = "currency__sys_b";
                }
                else
                {
                    return null;
                }

                string whereById = string.IsNullOrEmpty(currencyId) ? string.Empty : "where id = '" + EscapeSql(currencyId) + "' COLLATE NOCASE";

                var command = conn.CreateCommand();
                try
                {
                    command.CommandText = ("select abbreviation__sys from " + tableName + " " + whereById);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var data = reader.ValString(0);
                            // For example, abbreviation__sys "usd" gives "USD", and "EURO" gives
                            // "EUR" because only the first three characters are kept. ToUpper uses
                            // the current culture.
                            return data.Substring(0, 3).ToUpper();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("GetCurrencyIsoCode", e);
                }
                finally
                {
                    command.Dispose();
                }
            }
        }
        finally
        {
            if (connection == null)
            {
                conn.Close();
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the id stored in the matched row. A lookup by mobile id therefore yields the row's
    /// id column, not the value passed in. Null means no match, empty input or an error.
    /// </summary>
    public string DoesObjectExistForError(string objectName, string id, SQLite.SQLiteConnectionWithLock connection = null)
    {
        if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(id))
        {
            return null;
        }

        var conn = connection ?? this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        try
        {
            using (conn.Lock())
            {
                var command = conn.CreateCommand();
                try
                {
                    // Ids longer than 20 characters are treated as possible mobile ids, so
                    // mobile_id__v is also matched when the object has that field.
                    if (id.Length > 20 && _metadataProvider.Value.DoesFieldExist(objectName, "mobile_id__v"))
                    {
                        // The table name comes from GetSafeName rather than from objectName
                        // directly. The same escaped id is compared against both id and
                        // mobile_id__v.
                        command.CommandText = $"Select id from {_metadataProvider.Value.GetSafeName(objectName)} where id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";
                    }
                    else
                    {
                        command.CommandText = $"Select id from {_metadataProvider.Value.GetSafeName(objectName)} where id = '{EscapeSql(id)}'";
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var i = reader.ValString(0);
                            // A null stored id is treated as not found and falls through to the
                            // final null.
                            if (i != null)
                            {
                                return i;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("DoesObjectExistForError", e);
                }
                finally
                {
                    command.Dispose();
                }
            }
        }
        finally
        {
            if (connection == null)
            {
                conn.Close();
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the same matching rules as DoesObjectExistForError but counts rows instead of returning
    /// an id. Any count above zero gives true, including one made up of separate id and mobile id
    /// matches.
    /// </summary>
    public bool DoesObjectExist(string objectName, string id, SQLite.SQLiteConnectionWithLock connection = null)
    {
        if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(id))
        {
            return false;
        }

        var conn = connection ?? this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        try
        {
            using (conn.Lock())
            {
                var command = conn.CreateCommand();
                try
                {
                    // For example, an 18-character id checks only the id column. A 36-character id
                    // also checks mobile_id__v when the object has that field.
                    if (!string.IsNullOrEmpty(id) && id.Length > 20 && _metadataProvider.Value.DoesFieldExist(objectName, "mobile_id__v"))
                    {
                        command.CommandText = $"Select count(*) from {_metadataProvider.Value.GetSafeName(objectName)} where id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";
                    }
                    else
                    {
                        command.CommandText = $"Select count(*) from {_metadataProvider.Value.GetSafeName(objectName)} where id = '{EscapeSql(id)}'";
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        // count(*) always yields one row, so a false result here comes from a zero
                        // count. Convert.ToInt32 turns the raw value into a number.
                        if (reader.Read() && Convert.ToInt32(reader.Val(0)) > 0)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("DoesObjectExist", e);
                }
                finally
                {
                    command.Dispose();
                }
            }
        }
        finally
        {
            if (connection == null)
            {
                conn.Close();
            }
        }

        return false;
    }

    /// <summary>
    /// Names are lowercased. Rows missing the name, org type or timestamp are skipped.
    /// </summary>
    public IEnumerable<(string username, string orgType, string hashLoginTime)> GetLoginHistory()
    {
        // Reads through the connection from CreateHomeConnection, not the DbName database that
        // most other methods here use.
        var userHistory = new List<(string, string, string)>();
        using (var conn = _dbConnectionProvider.CreateHomeConnection())
        {
            var command = conn.CreateCommand();
            try
            {
                // ORDER BY sorts the stored names before they are lowercased, using SQLite's
                // default binary collation, so names with uppercase initials come before lowercase
                // ones.
                command.CommandText = "SELECT username, orgtype, lastLoginTimestamp FROM SignInHistory ORDER BY username";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var userName = reader.ValString(0);
                        var orgType = reader.ValString(1);
                        var timestamp = reader.ValString(2);
                        if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(orgType) && !string.IsNullOrEmpty(timestamp))
                        {
                            userHistory.Add((userName.ToLower(), orgType, timestamp));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("GetLoginHistory", e);
            }
            finally
            {
                command.Dispose();
            }
        }
        return userHistory;
    }

    /// <summary>
    /// The query depends on the object type. Call records use a CASE over the attendee type, cases
    /// read CaseNumber, object types read name__v from object_type__v, and any other object reads
    /// name__v from its own table. string.Empty covers empty input, no row and errors.
    /// </summary>
    public string GetObjectNameFromId(string objectType, string id)
    {
        if (string.IsNullOrEmpty(objectType) || string.IsNullOrEmpty(id))
        {
            return string.Empty;
        }

        using var conn = this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        var command = conn.CreateCommand();
        {
            try
            {
                // Call records show the name of the attendee type. The joins to medical_event__v
                // and person__sys are added only when those objects are described, so the SQL
                // never refers to an absent table.
                if (objectType.Equals("call2__v"))
                {
                    // Each described object adds both a WHEN branch and a join, and the two checks
                    // must stay paired. A WHEN on c or d without its join would refer to an
                    // unknown alias and fail the whole query.
                    var medicalEventDO = this._metadataProvider.Value.GetDescribeObjectResult("medical_event__v");
                    command.CommandText = "Select case When a.attendee_type__v='group_account__v' Or a.attendee_type__v='person_account__v' Then b.Name ";
                    if (medicalEventDO != null)
                    {
                        command.CommandText += "When a.attendee_type__v='Event_vod' then c.Name ";
                    }
                    var personDO = this._metadataProvider.Value.GetDescribeObjectResult("person__sys");
                    if (personDO != null)
                    {
                        // For person attendees the CASE returns the person__sys id, not a name.
                        command.CommandText += "When a.attendee_type__v='person__v' then d.id ";
                    }
                    // For example, with both objects described, attendee_type__v 'user__v' yields
                    // e.Name from User. Any other type, including 'Event_vod' when
                    // medical_event__v is not described, falls to ELSE and yields the account name
                    // b.Name.
                    command.CommandText += "When a.attendee_type__v='user__v' then e.Name Else b.Name end from call2__v a LEFT OUTER JOIN account__v b on b.id=a.account__v ";
                    if (medicalEventDO != null)
                    {
                        command.CommandText += "LEFT OUTER JOIN medical_event__v c on c.id=a.medical_event__v ";
                    }
                    if (personDO != null)
                    {
                        command.CommandText += "LEFT OUTER JOIN person__sys d on d.id=a.person__v ";
                    }

                    if (!string.IsNullOrEmpty(id) && id.Length > 20 && this._metadataProvider.Value.DoesFieldExist("call2__v", "mobile_id__v"))
                    {
                        // The User join and the WHERE clause are appended together, so both
                        // branches end the statement the same way except for the mobile_id__v
                        // match.
                        command.CommandText += $"LEFT OUTER JOIN User e on e.id=a.user__v where a.id = '{EscapeSql(id)}' or a.mobile_id__v = '{EscapeSql(id)}'";
                    }
                    else
                    {
                        command.CommandText += "LEFT OUTER JOIN User e on e.id=a.user__v where a.id = '" + EscapeSql(id) + "'";
                    }
                }
                else if (objectType.Equals("Case_vod") || objectType.Equals("Case"))
                {
                    // Both "Case_vod" and "Case" read from the Case_vod table.
                    command.CommandText = "Select CaseNumber from Case_vod where id='" + EscapeSql(id) + "'";
                }
                else if (objectType.Equals("object_type__v"))
                {
                    command.CommandText = "Select name__v from object_type__v where id='" + EscapeSql(id) + "'";
                }
                else if (!string.IsNullOrEmpty(id) && id.Length > 20 && this._metadataProvider.Value.DoesFieldExist(objectType, "mobile_id__v"))
                {
                    // objectType is used as the table name as given, without GetSafeName.
                    command.CommandText = $"Select name__v from {objectType} where id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";
                }
                else
                {
                    command.CommandText = $"Select name__v from {objectType} where id = '{EscapeSql(id)}'";
                }
                // The full statement, including the id, is written to the debug log.
                Logger.Debug("SQL", command.CommandText);

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.ValString(0);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("GetObjectNameFromId", e);
            }
            finally
            {
                command.Dispose();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Records the delete in DeletedObjects unless an error object already exists for it. It then
    /// removes the row, its log entries and its cascade-delete children. Auto merge is turned off
    /// for the whole operation and restored at the end, even after an error.
    /// </summary>
    public void DeleteObject(string id, string table, string mobile_id, string name, string parentId, bool triggerAutoSend = true)
    {
        // Auto merge is switched off before any connection opens. At the end it is set to what
        // CheckCurrentNavMergeStatus reports, not to the value it had on entry.
        IAutoSyncMergeManager mergeManager = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
        mergeManager.SetMergeStatus(false);

        // No transaction is opened, so statements that already ran stay applied if a later one
        // throws.
        using (var conn = this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName))
        {
            var command = conn.CreateCommand();
            {
                try
                {
                    // Taken once, so the DeletedObjects timestamp reflects the start of the
                    // delete.
                    DateTime localNow = DateTime.Now;
                    // Escaped once and reused in every statement below that compares against the
                    // id.
                    var safeId = EscapeSql(id);

                    //clean up after account deletion
                    if (table.Equals("child_account__v"))
                    {
                        // The primary parent is cleared before the row is removed.
                        AccountUtils.clearPrimaryParent(id);
                    }

                    // When an error object for this delete already exists, no DeletedObjects row
                    // is written, but the data deletes below still run.
                    if (!MobileTransactionUtils.checkForExistingErrorObject(conn, id, TransactionType.DeleteObject))
                    {
                        // REPLACE keeps one pending-delete row per id, so deleting the same record
                        // twice does not add a second entry.
                        command.CommandText = "REPLACE into DeletedObjects (id, ObjectType, mobile_id__v, ObjectName, TimeStamp, ParentId) values ('" + safeId + "','" + EscapeSql(table) + "','" + EscapeSql(mobile_id) + "','" + this._metadataProvider.Value.EscapeSingleQuotes(name) + "','" + localNow.ToString("yyyy-MM-ddTHH:mm:ss.fffK") + "','" + EscapeSql(parentId) + "')";
                        // The timestamp comes from DateTime.Now, whose K specifier appends the
                        // local offset such as +02:00. The name is escaped with the metadata
                        // provider's EscapeSingleQuotes rather than EscapeSql.
                        command.ExecuteNonQuery();
                    }

                    // For example, a 36-character id deletes rows whose id or mobile_id__v equals
                    // it, while a shorter id deletes by id only.
                    if (!string.IsNullOrEmpty(id) && id.Length > 20 && this._metadataProvider.Value.DoesFieldExist(table, "mobile_id__v"))
                    {
                        command.CommandText = $"DELETE from {table} where id = '{safeId}' or mobile_id__v = '{safeId}'";
                    }
                    else
                    {
                        command.CommandText = $"DELETE from {table} where id = '{safeId}'";
                    }
                    command.ExecuteNonQuery();

                    // Afterwards no UpdateLog_vod, AddLog_vod or ErrorList_vod entry remains for
                    // this id. These three statements match on id only, not on mobile_id__v.
                    command.CommandText = "DELETE from UpdateLog_vod where id='" + safeId + "'";
                    command.ExecuteNonQuery();

                    command.CommandText = "DELETE from AddLog_vod where id='" + safeId + "'";
                    command.ExecuteNonQuery();

                    command.CommandText = "DELETE from ErrorList_vod where id='" + safeId + "'";
                    command.ExecuteNonQuery();

                    // The description supplies the child relationships for cascading and, at the
                    // end, the label for the action log. It is read through the metadata provider,
                    // not through this connection.
                    DescribeObjectResult doRes = this._metadataProvider.Value.GetDescribeObjectResult(table);

                    if (doRes != null
                        && doRes.ChildRelationships != null)
                    {
                        // A second command does the deletes because the first one is busy with an
                        // open reader over the child ids.
                        var command2 = conn.CreateCommand();
                        {
                            foreach (ChildRelationship child in doRes.ChildRelationships)
                            {
                                //special case to deal with deleting call2_sample_cancel__v when call2_sample__v is deleted
                                if (child.HasCascadeDelete
                                    && child.ChildObject.Equals("call2_sample__v")
                                    && DoesTableExist("call2_sample_cancel__v"))
                                {
                                    // This must run before the general branch below deletes the
                                    // call2_sample__v rows, because the cancel rows are found
                                    // through those sample ids. DoesTableExist in the condition
                                    // above opens its own connection, because no conn is passed.
                                    command.CommandText = "Select id from " + child.ChildObject + " where " + child.Field + "='" + safeId + "'";

                                    try
                                    {
                                        using (var reader2 = command.ExecuteReader())
                                        {
                                            while (reader2.Read())
                                            {
                                                command2.CommandText = "Delete from call2_sample_cancel__v where call2_sample__v='" + EscapeSql(reader2.ValString(0)) + "'";
                                                command2.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.WriteException("DeleteObject(" + child.ChildObject + ")", e);
                                    }
                                }

                                // call_objective__v children are never cascade-deleted here.
                                if (child.HasCascadeDelete
                                    && DoesTableExist(child.ChildObject, conn)
                                    && !child.ChildObject.Equals("call_objective__v"))
                                {
                                    // Log entries are cleared per child id before the child rows
                                    // are deleted, because the ids can only be read while the rows
                                    // still exist. Child cleanup covers UpdateLog_vod and
                                    // AddLog_vod but not ErrorList_vod.
                                    command.CommandText = "Select id from " + child.ChildObject + " where " + child.Field + "='" + safeId + "'";

                                    try
                                    {
                                        using (var reader = command.ExecuteReader())
                                        {
                                            while (reader.Read())
                                            {
                                                var childId = reader.ValString(0);
                                                command2.CommandText = "Delete from UpdateLog_vod where id='" + EscapeSql(childId) + "'";
                                                command2.ExecuteNonQuery();

                                                command2.CommandText = "Delete from AddLog_vod where id='" + EscapeSql(childId) + "'";
                                                command2.ExecuteNonQuery();

                                                // Writes one action-log entry per deleted child,
                                                // with the child id in the id slot.
                                                ActivityLog.updateActionLog(
                                                    MessageManager.getMessageCatalog(
                                                        MessageCatalogConstants.MSG_COMMON_DELETE,
                                                        MessageCatalogConstants.MSG_CAT_COMMON),
                                                    string.Empty,
                                                    MessageManager.getMessageCatalogWithDefault(
                                                        MessageCatalogConstants.MSG_TABLET_DELETED,
                                                        MessageCatalogConstants.MSG_CAT_TABLET,
                                                        "Deleted {0}", child.ChildObject),
                                                    string.Empty,
                                                    string.Empty,
                                                    childId,
                                                    string.Empty,
                                                    string.Empty,
                                                    ActivityLog.logid.DataDelete);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.WriteException("DeleteObject(" + child.ChildObject + ")", e);
                                    }

                                    // This delete runs even when reading the child ids failed
                                    // above. In that case the log cleanup for those children may
                                    // have been skipped.
                                    command.CommandText = $"DELETE from {child.ChildObject} where {child.Field} = '{safeId}'";
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    // When the deleted record is itself a call2_sample__v, its cancel rows are
                    // removed as well. This runs after the cascade loop and covers the record
                    // directly rather than its children.
                    if (table.Equals("call2_sample__v")
                        && DoesTableExist("call2_sample_cancel__v"))
                    {
                        command.CommandText = "Select id from call2_sample_cancel__v where call2_sample__v='" + safeId + "'";

                        // Unlike the cascade branch, no action-log entry is written for these
                        // cancel rows.
                        var command2 = conn.CreateCommand();
                        {
                            try
                            {
                                using (var reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        var cancelId = reader.ValString(0);
                                        command2.CommandText = "Delete from UpdateLog_vod where id='" + EscapeSql(cancelId) + "'";
                                        command2.ExecuteNonQuery();

                                        command2.CommandText = "Delete from AddLog_vod where id='" + EscapeSql(cancelId) + "'";
                                        command2.ExecuteNonQuery();
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.WriteException("DeleteObject(" + table + ")", e);
                            }
                        }

                        command.CommandText = "DELETE from call2_sample_cancel__v where call2_sample__v='" + safeId + "'";
                        command.ExecuteNonQuery();
                    }

                    // A null doRes or mobile_id throws here, which lands in the catch. The data
                    // deletes have already run by then, but this log entry is skipped.
                    ActivityLog.updateActionLog(MessageManager.getMessageCatalog(conn, MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON), string.Empty, MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_TABLET_DELETED, MessageCatalogConstants.MSG_CAT_TABLET, "Deleted {0} {1}", doRes.Label, name), string.Empty, string.Empty, id.Length <= 18 ? id : string.Empty, mobile_id.Length > 18 ? mobile_id : string.Empty, string.Empty, ActivityLog.logid.DataDelete);
                }
                catch (Exception e)
                {
                    Logger.WriteException("DeleteObject", e);
                }
                finally
                {
                    command.Dispose();

                    // This is in the finally block, so auto send is triggered after a failed
                    // delete too whenever triggerAutoSend is true.
                    if (triggerAutoSend)
                    {
                        RealTimeSyncUtils.TriggerAutoSend();
                    }
                }
                mergeManager.SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            }
        }
    }

    /// <summary>
    /// Only removes the pending-delete record. Rows and log entries that DeleteObject already
    /// removed are not restored.
    /// </summary>
    public void CancelDeleteObject(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        using var conn = this._dbConnectionProvider.CreateConnection(this._dbConnectionProvider.DbName);
        var command = conn.CreateCommand();
        {
            try
            {
                command.CommandText = "Delete from DeletedObjects where id = '" + EscapeSql(id) + "'";
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("CancelDeleteObject", e);
            }
            finally
            {
                command.Dispose();
            }
        }
    }

    /// <summary>
    /// table and keyName are placed into the SQL as given, and only key is quoted and escaped by
    /// the metadata provider. The caller's connection is neither locked nor closed.
    /// </summary>
    public bool IsExistingRow(string table, string keyName, string key, SQLite.SQLiteConnection conn)
    {
        var command = conn.CreateCommand();
        try
        {
            command.CommandText = $"Select {keyName} from {table} where {keyName} = '{this._metadataProvider.Value.EscapeSingleQuotes(key)}'";
            using (var reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            Logger.WriteException("isExistingRow", e);
        }
        finally
        {
            command.Dispose();
        }

        return false;
    }

    /// <summary>
    /// Prefers the live DescribeNitroObject table over the _b copy, the reverse of
    /// GetDescribeNitroObject_B. Object names match case-insensitively. The caller's connection is
    /// neither locked nor closed.
    /// </summary>
    public DescribeNitroObject GetDescribeNitroObject(string objectName, SQLite.SQLiteConnection conn)
    {
        DescribeNitroObject doRes = null;
        string tableName = null;
        if (this.DoesTableExist("DescribeNitroObject", conn))
        {
            tableName = "DescribeNitroObject";
        }
        else if (this.DoesTableExist("DescribeNitroObject_b", conn))
        {
            tableName = "DescribeNitroObject_b";
        }

        // When neither table exists, null is returned and no warning is logged.
        if (string.IsNullOrEmpty(tableName))
        {
            return null;
        }

        try
        {
            var command = conn.CreateCommand($"select Data from {tableName} where ObjectName = '{EscapeSql(objectName)}' COLLATE NOCASE");

            using (var reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    var data = reader.ValString(0);
                    doRes = MetaDeserializeJson<DescribeNitroObject>(data);
                }
                else
                {
                    // A missing object is logged as a warning under the table name, and null is
                    // returned.
                    Logger.Warn(tableName, "Object '" + objectName + "' not found.");
                }
            }
        }
        catch (Exception e)
        {
            Logger.Warn(tableName, e.Message);
        }

        return doRes;
    }

    public DescribeNitroObject GetDescribeNitroObject(string objectName)
    {
        // Uses the provider's SqliteConnNitro connection. This overload opens and closes nothing
        // itself.
        return GetDescribeNitroObject(objectName, _dbConnectionProvider.SqliteConnNitro);
    }

    /// <summary>
    /// Tries the staging table first and falls back to the live one only if the staging read
    /// produced nothing. No table check runs first, so a missing table throws, is logged as a
    /// warning and leads to the next step.
    /// </summary>
    public DescribeNitroObject GetDescribeNitroObject_B(string objectName, SQLite.SQLiteConnection conn)
    {
        DescribeNitroObject doRes = null;
        try
        {
            var command = conn.CreateCommand("select Data from DescribeNitroObject_b where ObjectName = '" + EscapeSql(objectName) + "' COLLATE NOCASE");

            using (var reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    var data = reader.ValString(0);
                    doRes = MetaDeserializeJson<DescribeNitroObject>(data);
                }
                else
                {
                    Logger.Warn("DescribeNitroObject_b", "Object '" + objectName + "' not found.");
                }
            }
        }
        catch (Exception e)
        {
            Logger.Warn("DescribeNitroObject_b", e.Message);
        }

        // doRes is still null after a missing row, a missing table or a deserialize failure, and
        // each of these triggers the fallback.
        if (doRes == null)
        {
            try
            {
                var command = conn.CreateCommand("select Data from DescribeNitroObject where ObjectName = '" + EscapeSql(objectName) + "' COLLATE NOCASE");

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var data = reader.ValString(0);
                        doRes = MetaDeserializeJson<DescribeNitroObject>(data);
                    }
                    else
                    {
                        Logger.Warn("DescribeNitroObject", "Object '" + objectName + "' not found.");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn("DescribeNitroObject", e.Message);
            }
        }

        return doRes;
    }

    /// <summary>
    /// Loads the whole description on every call. To test several fields, fetch it once and use the
    /// overload below.
    /// </summary>
    public bool DoesNitroFieldExist(string objectType, string fieldName, SQLite.SQLiteConnection conn, bool caseSensitive = true)
    {
        DescribeNitroObject describeObject = GetDescribeNitroObject(objectType, conn);
        if (describeObject is not null)
        {
            return this.DoesNitroFieldExist(describeObject, fieldName, caseSensitive);
        }
        return false;
    }

    /// <summary>
    /// Case-sensitive by default. With caseSensitive false, the comparison ignores case under the
    /// invariant culture, so "Name__V" matches "name__v".
    /// </summary>
    public bool DoesNitroFieldExist(DescribeNitroObject describeNitroObject, string fieldName, bool caseSensitive = true)
    {

        if (!caseSensitive)
        {
            return describeNitroObject.Columns.Any(t => string.Equals(t.Name, fieldName, StringComparison.InvariantCultureIgnoreCase));
        }

        return describeNitroObject.Columns.Any(t => t.Name == fieldName);
    }

    /// <summary>
    /// Returns the deviceID of the sign-in row for this user whose org id matches, in stored form
    /// or after decryption. If no row matches, the last row read is returned, or an empty string if
    /// there are none.
    /// </summary>
    public string GetAutoSyncDeviceId(string orgId, string userId)
    {
        string deviceId = string.Empty;
        // DbFunc.NewHomeDbConn is a different connection source from the provider's
        // CreateHomeConnection used by GetLoginHistory, though both read SignInHistory.
        using (var conn = DbFunc.NewHomeDbConn())
        {
            try
            {
                // GetTableInfo lists the columns of SignInHistory. An empty result means the table
                // is missing, and the initial empty deviceId is returned.
                var table = conn.GetTableInfo("SignInHistory");
                if (table.Any())
                {
                    var command = conn.CreateCommand();
                    command.CommandText = "SELECT deviceID, orgId, salt FROM SignInHistory WHERE userId = '" + EscapeSql(userId) + "'";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Assigned before the org check on each row. With two rows for the
                            // user and neither matching the org, the second row's deviceID is
                            // returned.
                            deviceId = reader.ValString(0);
                            var encryptedOrgId = reader.ValString(1);
                            var salt = reader.ValString(2);
                            // A row matches when its stored org id equals orgId as plain text, or
                            // when HashProvider.Decrypt with that row's salt returns orgId.
                            if (IsMatchOrgId(encryptedOrgId, salt, orgId))
                            {
                                return deviceId ?? string.Empty;
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Logger.Info("GetAutoSyncDeviceID", e.Message);
            }
            return deviceId;
        }
    }

    /// <summary>
    /// Does nothing when no sign-in row for this user matches the org. The update keys on the org
    /// id exactly as stored in that row.
    /// </summary>
    public void SaveAutoSyncDeviceId(string orgId, string userId, string deviceId)
    {
        // This lookup opens and closes its own home connection before the update below opens
        // another one.
        string encryptedOrgId = GetEncryptedOrgId(orgId, userId);
        if (string.IsNullOrEmpty(encryptedOrgId))
        {
            return;
        }
        using (var conn = DbFunc.NewHomeDbConn())
        {
            var command = conn.CreateCommand();
            try
            {
                // The WHERE clause uses the org id in its stored form, so it reaches the row
                // GetEncryptedOrgId matched. Every row for the user that holds that same stored
                // org id gets the new deviceID.
                command.CommandText = $"UPDATE SignInHistory SET deviceID = '{EscapeSql(deviceId)}' WHERE orgId = '{EscapeSql(encryptedOrgId)}' AND userId = '{EscapeSql(userId)}'";
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("SaveAutoSyncDeviceID", e);
            }
            finally
            {
                command.Dispose();
            }
        }
    }

    /// <summary>
    /// The stored org id may be plain or encrypted, so a direct match is tried before decryption.
    /// </summary>
    private bool IsMatchOrgId(string orgId, string salt, string comparedOrgId)
    {
        // An empty stored org id never matches, even when comparedOrgId is also empty.
        if (string.IsNullOrEmpty(orgId))
        {
            return false;
        }

        if (orgId == comparedOrgId)
        {
            return true;
        }

        // Decrypt is reached only when the plain comparison fails. An exception from it propagates
        // to the caller's catch block.
        return comparedOrgId == HashProvider.Decrypt(orgId, salt);
    }

    /// <summary>
    /// Returns the org id exactly as stored, plain or encrypted, from the first row for this user
    /// that matches. string.Empty covers empty inputs, no match and read errors.
    /// </summary>
    private string GetEncryptedOrgId(string orgId, string userId)
    {
        if (string.IsNullOrEmpty(orgId) || string.IsNullOrEmpty(userId))
        {
            return string.Empty;
        }
        using (var conn = DbFunc.NewHomeDbConn())
        {
            var command = conn.CreateCommand();
            try
            {
                command.CommandText = "SELECT orgId, salt FROM SignInHistory WHERE userId = '" + EscapeSql(userId) + "'";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string signInOrgId = reader.ValString(0);
                        string salt = reader.ValString(1);
                        if (IsMatchOrgId(signInOrgId, salt, orgId))
                        {
                            return signInOrgId;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("GetEncryptedOrgId", e);
            }
            finally
            {
                command.Dispose();
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Promotes the staging ("_b") tables produced by a sync into the live tables inside one
    /// transaction, then drops leftover staging tables and any table that has no stored object
    /// description. Returns false after a rollback, so the live tables stay as they were before the
    /// call.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> SwapBTables()
    {
        // Stays false until the commit succeeds, and every failure path leaves it false.
        var res = false;

        try
        {
            // These downloads run before the transaction. Their errors are logged and ignored, so
            // a download failure does not stop the swap.
            await ParseUtils.DownloadAutomaticallyDownloadedAttachmentContent(true);
            await ParseUtils.DownloadAutomaticallyDownloadedHTMLReports(true);
        }
        catch (Exception e)
        {
            Logger.WriteException("clear content", e);
        }

        // The table checks go through the service instance from the locator. They receive this
        // method's connection, so they see the tables as they stand inside the open transaction.
        IMetadataDbService metadataDbModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataDbService>();
        using (var conn = DbFunc.NewDBConnWithLock)
        {
            // Every DROP, RENAME and the timestamp update below run in this one transaction. Any
            // exception that escapes to the catch rolls all of them back.
            conn.BeginTransaction();
            var command = conn.CreateCommand();
            try
            {
                //If there are any objects with _b tables, we want to use those since they have the latest metadata
                if (metadataDbModel.DoesTableExist("DescribeObject_b", conn))
                {
                    // The live table is dropped before the rename because SQLite refuses to rename
                    // onto a name that already exists. Both statements are in the open
                    // transaction, so a failure in either one rolls back to the old table.
                    command.CommandText = "DROP TABLE IF EXISTS DescribeObject";
                    command.ExecuteNonQuery();

                    command.CommandText = "ALTER TABLE DescribeObject_b RENAME TO DescribeObject";
                    command.ExecuteNonQuery();
                }

                // The layout, user info and tab tables follow the same drop-then-rename steps.
                // Each is swapped only if its staging copy exists, so a sync that built only some
                // of them leaves the others untouched.
                if (metadataDbModel.DoesTableExist("DescribeLayout_b", conn))
                {
                    command.CommandText = "DROP TABLE IF EXISTS DescribeLayout";
                    command.ExecuteNonQuery();

                    command.CommandText = "ALTER TABLE DescribeLayout_b RENAME TO DescribeLayout";
                    command.ExecuteNonQuery();
                }

                if (metadataDbModel.DoesTableExist("UserInfo_b", conn))
                {
                    command.CommandText = "DROP TABLE IF EXISTS UserInfo";
                    command.ExecuteNonQuery();

                    command.CommandText = "ALTER TABLE UserInfo_b RENAME TO UserInfo";
                    command.ExecuteNonQuery();
                }

                if (metadataDbModel.DoesTableExist("DescribeTabs_b", conn))
                {
                    command.CommandText = "DROP TABLE IF EXISTS DescribeTabs";
                    command.ExecuteNonQuery();

                    command.CommandText = "ALTER TABLE DescribeTabs_b RENAME TO DescribeTabs";
                    command.ExecuteNonQuery();
                }

                // This list is read after DescribeObject has been swapped, so the per-object swap
                // below follows the new metadata. An object that only the old metadata listed is
                // left for the cleanup pass.
                command.CommandText = "Select ObjectName from DescribeObject";
                // All names are collected before any DDL runs, so the reader is closed before the
                // same command is reused for DROP and ALTER.
                List<string> params_list = new List<string>();

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        params_list.Add(reader.ValString(0));
                    }
                }

                foreach (var table in params_list)
                {
                    // An object whose staging table was not built in this sync keeps its current
                    // live table and data.
                    if (metadataDbModel.DoesTableExist(table + "_b", conn))
                    {

                        command.CommandText = "DROP TABLE IF EXISTS " + table;
                        command.ExecuteNonQuery();

                        command.CommandText = "ALTER TABLE " + table + "_b RENAME TO " + table;
                        command.ExecuteNonQuery();
                        Logger.Debug("swap tables", command.CommandText);
                    }
                }

                // The LIKE patterns use '_' unescaped, and in SQL LIKE that matches any single
                // character. So '%_b' and '%__v' are broader than a literal suffix, and the loop
                // below checks the real suffix with EndsWith before it drops anything.
                command.CommandText = "select name from SQLITE_MASTER where (tbl_name like '%__v' or tbl_name like '%_b' or tbl_name like 'Document' or tbl_name like 'ContentDocumentLink' or tbl_name like 'ContentDocument' or tbl_name like 'ContentVersion' or tbl_name like 'Territory' or tbl_name like 'UserTerritory') and type ='table'";
                List<string> params_list2 = new List<string>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        params_list2.Add(reader.ValString(0));
                    }
                }

                // For example, an account__v_b table still present after the loop above is dropped
                // by the first branch. A Territory table with no DescribeObject row is dropped by
                // the second branch. An account__v table with a row is kept.
                foreach (var table in params_list2)
                {
                    // Any "_b" table that is still present at this point was not promoted above,
                    // so it is dropped.
                    if (table.EndsWith("_b"))
                    {

                        // A failed drop here is caught and does not reach the outer catch, so it
                        // cannot roll back the swap.
                        command.CommandText = "DROP TABLE " + table;

                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            // mule tables or other build puts _b tables that do not have a describe
                            continue;
                        }

                        continue;
                    }

                    // A live table with no row in DescribeObject is dropped. This includes objects
                    // the new metadata no longer describes. The lookup reuses this connection and
                    // its open transaction.
                    if (GetDescribeObjectResult(table, conn) == null)
                    {
                        // GetDescribeObjectResult also returns null when the stored row cannot be
                        // decompressed or deserialized, and such a table is dropped in the same
                        // way.
                        command.CommandText = "DROP TABLE " + table;
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            // mule tables or other build puts _b tables that do not have a describe
                        }
                    }
                }

                // The sync timestamp is written inside the same transaction, so it only advances
                // when the table swap commits.
                ParseUtils.updateTimestamp(conn, ParseUtils.Timestamp, true);

                // The commit comes only after every step, including the timestamp update, and res
                // becomes true only after it.
                conn.Commit();

                res = true;
            }
            catch (Exception e)
            {
                // The message and the stack trace go into two separate action-log entries, both
                // tagged with the current sync id.
                ActivityLog.updateActionLog("SyncError", "", "Error, Refresh failed. " + e.Message, CommFunc.SyncId, "", "", "", "", ActivityLog.logid.SyncErrorGeneric);
                ActivityLog.updateActionLog("SyncError", "", "Error, Refresh failed. " + e.StackTrace, CommFunc.SyncId, "", "", "", "", ActivityLog.logid.SyncErrorDetails);
                try
                {
                    // A rollback error is swallowed, and the result is false either way.
                    conn.Rollback();
                }
                catch (Exception)
                {
                    //do nothing
                }

                res = false;
            }
            // Download success is only reported after a successful commit.
            if (res && CommFunc.syncStats != null)
            {
                CommFunc.syncStats.DownloadSuccessful = true;
            }
        }

        return res;
    }

    /// <summary>
    /// Creates the staging table "&lt;objectName&gt;_b" from the newest description available:
    /// DescribeObjectNew, then DescribeObject_b, then DescribeObject. Returns false when no
    /// description exists or the CREATE fails. Index creation errors are only logged and do not
    /// change the result.
    /// </summary>
    public bool CreateBTable(string objectName, SQLite.SQLiteConnectionWithLock conn)
    {
        // Starts as true and is set to false only by a failed CREATE. A missing description is
        // handled by the early return instead.
        var ok = true;

        DescribeObjectResult res = null;
        // The three lookups share the caller's connection, and each table is tried only when the
        // one before it returned null.
        res = this._metadataProvider.Value.GetDescribeObjectNewResult(objectName, conn);
        if (res == null)
        {
            res = this._metadataProvider.Value.GetDescribeObjectBResult(objectName, conn);
        }

        if (res == null)
        {
            res = this._metadataProvider.Value.GetDescribeObjectResult(objectName, conn);
        }

        if (res == null) return false;

        // These bookkeeping columns are always created, whatever fields the description lists. id
        // is the primary key, so a duplicate id replaces or rejects the row rather than adding a
        // second one.
        var query = new System.Text.StringBuilder("CREATE table IF NOT EXISTS ").Append(objectName).Append("_b (id TEXT primary key, IsChanged_vod TEXT DEFAULT 'false', IsNew_vod TEXT DEFAULT 'false', IsDeleted TEXT DEFAULT 'false', IsLocked TEXT DEFAULT 'false', MayEdit TEXT DEFAULT 'false', UploadTimeStamp TEXT");

        // account__v gets an extra territory__v column, and the two benefit design tables get
        // LastViewedDate and LastReferencedDate.
        if (objectName.Equals("account__v"))
        {
            query.Append(", territory__v TEXT ");
        }
        var decisionSupportSearchTables = new List<string>() { "benefit_design__v", "benefit_design_line__v" };
        if (decisionSupportSearchTables.Contains(objectName))
        {
            query.Append(", LastViewedDate TEXT, LastReferencedDate TEXT ");
        }

        // mobile_id__v is added for objects in NO_MOBILE_ID_OBJECTS, whose descriptions are
        // expected not to list it. For any other object a described mobile_id__v field would add
        // the column a second time, and SQLite rejects the whole CREATE.
        if (ConstantsAPI.NO_MOBILE_ID_OBJECTS.Contains(objectName))
        {
            query.Append(", mobile_id__v TEXT ");
        }

        // attachment__sys gets eight fixed columns for its name, audit fields, body and parent
        // link.
        if (objectName.Equals("attachment__sys"))
        {
            query.Append(", name__v TEXT ");
            query.Append(", created_date__v TEXT ");
            query.Append(", created_by__v TEXT ");
            query.Append(", modified_date__v TEXT ");
            query.Append(", modified_by__v TEXT ");
            query.Append(", Body TEXT ");
            query.Append(", ParentObject TEXT ");
            query.Append(", ParentId TEXT ");
        }

        // systemmodstamp__v is added for every object, before the described fields.
        query.Append(", systemmodstamp__v TEXT ");
            
        // Each described field adds one column in description order. Field names go through
        // DBUtils.Esc, but the object name does not.
        foreach (var b in res.Fields)
        {
            // id is skipped because it is already declared above as the primary key. Declaring it
            // again would fail the CREATE.
            if (!b.Name.ToLower().Equals("id"))
            {
                if (b.Type == FieldType.Number)
                {
                    // Number fields map by size. 32-bit integers become INTEGER, precision below
                    // 15 becomes DECIMAL, and anything wider becomes TEXT. For example, precision
                    // 18 gives TEXT, so digits beyond what a double holds are not rounded.
                    if (b.IsSystemInt32)
                    {
                        query.Append(", ").Append(DBUtils.Esc(b.Name)).Append(" INTEGER");
                    }
                    else if (b.Precision < 15)
                    {
                        query.Append(", ").Append(DBUtils.Esc(b.Name)).Append(" DECIMAL");
                    }
                    else
                    {
                        query.Append(", ").Append(DBUtils.Esc(b.Name)).Append(" TEXT");
                    }
                }
                else
                {
                    query.Append(", ").Append(DBUtils.Esc(b.Name)).Append(" TEXT");

                    // Non-nillable text columns default to an empty string, so inserts that omit
                    // the field still store a value.
                    if (!b.Nillable)
                    {
                        query.Append(" DEFAULT ''");
                    }
                }
            }
        }
        // Closes the column list, giving for example CREATE table IF NOT EXISTS x_b (id TEXT
        // primary key, ..., systemmodstamp__v TEXT , f1 TEXT).
        query.Append(")");


        // One command is reused for the CREATE and for every CREATE INDEX below, and it is
        // disposed at the end.
        var command = new SQLite.SQLiteCommand(conn);
        try
        {
            command.CommandText = query.ToString();
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.WriteException("createBTable", e);
            ok = false;
        }
        // This check runs even when the CREATE failed, because the table may already exist from an
        // earlier call through IF NOT EXISTS.
        if (DatabaseFunc.IsTableExisting(conn, objectName + "_b"))
        {
            foreach (var field in res.Fields)
            {
                // needCreateIndex picks fields by name, using the rules in that method.
                if (needCreateIndex(objectName, field.Name))
                {
                    try
                    {
                        string idxName = objectName + "_" + field.Name + "_idx";
                        // Index names are global in a SQLite database. If the live table already
                        // owns "<obj>_<field>_idx", the staging table uses the "_idx2" name. For
                        // example, account__v with parent_account__v gives
                        // account__v_parent_account__v_idx, or ..._idx2 when that name is taken.
                        if (!DatabaseFunc.IsIndexDefinedInTable(conn, objectName, idxName))
                        {
                            if (!DatabaseFunc.IsIndexDefinedInTable(conn, objectName + "_b", idxName))
                            {
                                command.CommandText = "Create Index " + idxName + " on " + objectName + "_b (" + DBUtils.Esc(field.Name) + ")";
                                command.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // After a swap renames the staging table, its _idx2 index moves with
                            // it to the live table. On the next sync the live table no longer owns
                            // _idx, so the staging table gets _idx again, and the two names
                            // alternate from sync to sync.
                            string idxNameNew = objectName + "_" + field.Name + "_idx2";

                            if (!DatabaseFunc.IsIndexDefinedInTable(conn, objectName + "_b", idxNameNew))
                            {
                                command.CommandText = "Create Index " + idxNameNew + " on " + objectName + "_b (" + DBUtils.Esc(field.Name) + ")";
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Index failures go to the action log and never change ok.
                        ActivityLog.updateActionLog("Create Index", e.Message, objectName + "." + field.Name, ActivityLog.logid.AndroidDebug);
                    }
                }
            }
        }

        command.Dispose();
        return ok;
    }

    /// <summary>
    /// Collects the names first, then drops each table with its own command and try, so one failed
    /// drop does not stop the rest. The caller's connection is not locked or closed, and no
    /// transaction is opened.
    /// </summary>
    public void DropAllBTables(SQLite.SQLiteConnectionWithLock conn)
    {
        var command = conn.CreateCommand();
        List<string> tables = new List<string>();

        // '_' in LIKE matches any single character, and LIKE ignores ASCII case. So any table name
        // of two or more characters ending in 'b' or 'B' is listed, not only names with a literal
        // "_b" suffix.
        command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE '%_b'";
        try
        {
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    tables.Add(reader.ValString(0));
                }
            }
        }
        catch (Exception e)
        {
            ActivityLog.updateActionLog("Drop BTables", string.Empty, e.Message, ActivityLog.logid.AndroidDebug);
        }

        foreach (var table in tables)
        {
            var command_drop = conn.CreateCommand();
            try
            {
                command_drop.CommandText = "DROP TABLE IF EXISTS " + table;
                command_drop.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("Drop " + table, string.Empty, e.Message, ActivityLog.logid.AndroidDebug);
            }
        }
    }

    /// <summary>
    /// Drops only the describe staging tables. If the first DROP throws, the second is skipped and
    /// the error goes to the action log.
    /// </summary>
    public void DropDescribeBTable(SQLite.SQLiteConnection conn)
    {
        var command = conn.CreateCommand();
        try
        {
            command.CommandText = "DROP TABLE IF EXISTS DescribeObject_b";
            command.ExecuteNonQuery();

            command.CommandText = "DROP TABLE IF EXISTS DescribeLayout_b";
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            ActivityLog.updateActionLog("Drop DescribeBTable", string.Empty, e.Message, ActivityLog.logid.AndroidDebug);
        }
    }

    /// <summary>
    /// Builds an analytics staging table in conn3 with every column as TEXT and VOD_AUTO_NUM as the
    /// key. It returns false without creating anything when sales_transaction__v has no
    /// description.
    /// </summary>
    public bool CreateAnalyticsBTable(SQLite.SQLiteConnection conn, SQLite.SQLiteConnection conn3, string objectName, List<string> fieldNames)
    {
        var ok = true;

        // Only the existence of the sales_transaction__v description is checked. Its fields are
        // not used, and the columns come from fieldNames.
        DescribeObjectResult res = this._metadataProvider.Value.GetDescribeObjectResult("sales_transaction__v");

        if (res == null)
            return false;

        // A leading "ST" is lowercased, so "STFoo" becomes table "stFoo_b".
        if (objectName.StartsWith("ST"))
            objectName = "st" + objectName.Substring(2);

        // For example, objectName "STSales" with fieldNames VOD_AUTO_NUM, id__v and qty gives
        // CREATE table IF NOT EXISTS stSales_b (VOD_AUTO_NUM TEXT primary key ,id__v TEXT,qty
        // TEXT). The field names are appended as given.
        var query = new System.Text.StringBuilder("CREATE table IF NOT EXISTS ").Append(objectName).Append("_b (VOD_AUTO_NUM TEXT primary key ");
        var hasProductField = false;

        foreach (var fieldName in fieldNames)
        {
            if (!fieldName.Equals("VOD_AUTO_NUM"))
            {
                query.Append(",").Append(fieldName).Append(" TEXT");
                // An id__v column marks the table for an index on that column below.
                if (fieldName.Equals("id__v"))
                {
                    hasProductField = true;
                }
            }
        }

        query.Append(")");
        Logger.Debug("SQL", query.ToString());

        var command = conn3.CreateCommand();
        try
        {
            // The staging table is rebuilt on each call, unlike CreateBTable, so columns from an
            // earlier field list do not remain.
            command.CommandText = "DROP TABLE IF EXISTS " + objectName + "_b";
            command.ExecuteNonQuery();
            command.CommandText = query.ToString();
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            Logger.Error("createAnalyticsBTable", e.Message);
            Logger.Info("createAnalyticsBTable", e.StackTrace);
            ok = false;
        }

        // The index is attempted even when the table creation failed. In that case both attempts
        // throw and are ignored.
        if (hasProductField)
        {
            try
            {
                // If the first index name is already taken, for example by the live table, the
                // "_idx2" name is tried. A second failure is ignored.
                command.CommandText = "Create Index " + objectName + "_id__v_idx on " + objectName + "_b ( id__v )";
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                command.CommandText = "Create Index " + objectName + "_id__v_idx2 on " + objectName + "_b ( id__v )";
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    //do nothing
                }
            }
        }

        command.Dispose();
        return ok;
    }

    /// <summary>
    /// Swaps the staging tables in the analytics connection (SqliteConn3). When refresh is true,
    /// every non-staging table except LastSync_vod is dropped first, so only freshly built tables
    /// remain.
    /// </summary>
    public bool SwapAnalyticsBTables(bool refresh)
    {
        // The transaction begins outside the try, so a failure to begin it reaches the caller as
        // an exception instead of returning false.
        _dbConnectionProvider.SqliteConn3.BeginTransaction();
        var command = _dbConnectionProvider.SqliteConn3.CreateCommand();

        List<string> tables = new List<string>();

        try
        {
            //We don't need to swap these out if not running a Refresh since sales_transaction__v is not being downloaded and updated in db
            if (refresh)
            {
                // For example, with tables stSales, stSales_b and LastSync_vod present, a refresh
                // drops stSales and keeps the other two for the rename step.
                command.CommandText = "Select name from sqlite_master where type = 'table' and name not like '%_b' and name !='LastSync_vod'";
                using (var reader = command.ExecuteReader())
                {
                    try
                    {
                        // A read error only shortens the list, and the tables already listed are
                        // still dropped.
                        while (reader.Read())
                        {
                            tables.Add(reader.ValString(0));
                        }
                    }
                    catch (Exception)
                    {
                        //do nothing 
                    }
                    foreach (var table in tables)
                    {
                        command.CommandText = "DROP TABLE IF EXISTS " + table;
                        command.ExecuteNonQuery();
                        Logger.Debug("swap tables", command.CommandText);
                    }
                }
            }

            // The list is cleared so the staging names from the next query are not mixed with the
            // tables already dropped.
            tables.Clear();
            // This uses the same wildcard reading of '_' as DropAllBTables. Substring then removes
            // the last two characters of each name, so stSales_b becomes stSales.
            command.CommandText = "Select name from sqlite_master where type = 'table' and name like '%_b'";
            try
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tables.Add(reader.ValString(0));
                    }
                }
            }
            catch (Exception)
            {
                //do nothing 
            }
            foreach (var table in tables)
            {
                // Removing the last two characters turns "x_b" into "x". The DROP is needed first
                // because SQLite will not rename onto an existing table.
                command.CommandText = "DROP TABLE IF EXISTS " + table.Substring(0, table.Length - 2);
                command.ExecuteNonQuery();
                command.CommandText = "ALTER TABLE " + table + " RENAME TO " + table.Substring(0, table.Length - 2);
                command.ExecuteNonQuery();
                Logger.Debug("swap tables", command.CommandText);
            }

            // Unlike SwapBTables, the analytics timestamp is written after Commit, outside the
            // transaction, and the success flag is set after that.
            _dbConnectionProvider.SqliteConn3.Commit();
            ParseUtils.updateAnalyticsTimestamp(_dbConnectionProvider.SqliteConn3, ParseUtils.Timestamp);
            if (CommFunc.syncStats != null)
            {
                CommFunc.syncStats.VInsightsSuccessful = true;
            }
        }
        catch (Exception e)
        {
            try
            {
                // A rollback failure is ignored. The method then logs the message and the stack
                // trace to both the critical log and the action log, and returns false.
                _dbConnectionProvider.SqliteConn3.Rollback();
            }
            catch
            {
                // nothing just continue
            }
            Logger.Critical("Analytics Refresh failed", e.Message);
            Logger.Critical("Analytics Refresh failed", e.StackTrace);
            ActivityLog.updateActionLog("SyncError", "", "Error, Analytics Refresh failed. " + e.Message, CommFunc.SyncId, "", "", "", "", ActivityLog.logid.SyncErrorAnalyticsGeneric);
            ActivityLog.updateActionLog("SyncError", "", "Error, Analytics Refresh failed. " + e.StackTrace, CommFunc.SyncId, "", "", "", "", ActivityLog.logid.SyncErrorAnalyticsDetails);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Lists, per object, the fields to index on top of the names needCreateIndex accepts for every
    /// object. For example, order_line__v indexes order__v, and pricing_rule__v indexes six lookup
    /// fields. It is static and shared by all instances, and nothing in this class changes it.
    /// </summary>
    private readonly static Dictionary<string, ISet<string>> _indexFields = new()
    {
        {"product__v" , new HashSet<string>(){"product_type__v", "parent_product__v"}},
        {"order__v" , new HashSet<string>(){"order_status__v"}},
        {"medical_inquiry__v" , new HashSet<string>(){"medical_inquiry_status__v"}},
        {"inventory_monitoring__v" , new HashSet<string>(){"inventory_monitoring_status__v"}},
        {"inventory_monitoring_line__v" , new HashSet<string>(){"inventory_monitoring__v"}},
        {"order_line__v" , new HashSet<string>(){"order__v"}},
        {"affiliation__v" , new HashSet<string>(){"from_account__v", "to_account__v", "from_person__v", "to_person__v"}},
        {"child_account__v" , new HashSet<string>(){"child_account__v", "parent_account__v"}},
        {"pricing_rule__v" , new HashSet<string>(){"product__v", "order_campaign__v", "contract__v", "account__v", "account_group__v", "object_type__v"}},
        {"product_metrics__v" , new HashSet<string>(){"products__v"}},
        {"cycle_plan_target__v" , new HashSet<string>(){"cycle_plan_account__v"}},
        {"event_attendee__v" , new HashSet<string>(){"medical_event__v"}},
        {"key_message__v" , new HashSet<string>(){"product__v"}},
        {"contract__v" , new HashSet<string>(){"contract_status__v", "object_type__v"}},
        {"contract_partner__v" , new HashSet<string>(){"contract_partner_status__v"}},
    };

    /// <summary>
    /// Decides which fields get an index in CreateBTable. A few field names are indexed on every
    /// object, because Contains on "account__v" also catches fields such as parent_account__v.
    /// Other fields are indexed only when listed for their object in _indexFields.
    /// </summary>
    private static bool needCreateIndex(string objectName, string fieldName)
    {
        // For example, parent_account__v on any object passes the Contains test. order_status__v
        // passes only for order__v, through _indexFields. name__v on product__v returns false. All
        // checks are case-sensitive, so "Call2__v" does not match.
        if (fieldName.Contains("account__v") || 
            fieldName.Contains("call_date__v") ||
            fieldName.Equals("call2__v") ||
            fieldName.Equals("parent_call__v") ||
            fieldName.Equals("UserId") ||
            fieldName.Equals("TerritoryId") ||
            fieldName == "mobile_id__v" ||
            fieldName.Equals("call__v") ||
            fieldName.Equals("parent_product__v"))
        {
            return true;
        }


        // TryGetValue leaves fields null when the object has no entry, and && then skips Contains,
        // so an unlisted object returns false here.
        ISet<string> fields = null;
        if (_indexFields.TryGetValue(objectName, out fields) && fields.Contains(fieldName))
        {
            return true;
        }

        return false;
    }
}
