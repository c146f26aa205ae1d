/*
 * Maintains a separate SQLite store of synced objects and the steps that load it. A settings row
 * on the main connection decides whether the feature is on, and a one-row LastSync_vod table holds
 * the last sync timestamp. Incoming metadata and data are staged in tables whose names end in
 * "_b": metadata rows go into DescribeNitroObject_b, and CreateTable builds each staging table
 * from them. SwapBTables or CommitChanges then folds the staged tables into the live ones inside a
 * transaction. Most methods catch and log their own exceptions and report failure through false,
 * empty strings, empty dictionaries or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Service;
using SeltaVo.Metadata;
using SeltaVo.Localization;
using SQLite;

using Tortenex.CrmDesktop.Common.Enums;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using DescribeNitroObject = SeltaVo.Sync.Nitro.DescribeNitroObject;
using DescribeNitroObjectColumn = SeltaVo.Sync.Nitro.DescribeNitroObjectColumn;

using ActivityLog = SeltaVo.Service.ActivityLog;
using CommonServiceLocator;

namespace SeltaVo.Sync.Nitro
{
    public class NitroDbRepositoryDbRepository : INitroDbRepository
    {
        /// <summary>
        /// Resolved from the service locator on every access so the static helpers, which cannot
        /// see the injected _metadataDbService field, can still reach a metadata service.
        /// </summary>
        private static IMetadataDbService MetadataDbService 
            => ServiceLocator.Current.GetInstance<IMetadataDbService>();

        readonly IDbConnectionProvider _dbConnectionProvider;
        readonly IMetadataProvider _metadataProvider;
        readonly IMetadataDbService _metadataDbService;
        readonly IActivityLogWrapper _activityLogWrapper;
        readonly ICommFuncCallerEx _commFuncCaller;

        #region constants

        /// <summary>
        /// Object whose metadata and stored row together decide what IsEnabled returns.
        /// </summary>
        const string VDS_SETTINGS_OBJECT_NAME = "vds_settings__v";

        #endregion

        /// <summary>
        /// Stores the injected collaborators; each is used as given, with no null checks.
        /// </summary>
        public NitroDbRepositoryDbRepository(ICommFuncCallerEx commFuncCaller,
            IActivityLogWrapper activityLogWrapper, IMetadataDbService metadataDbService,
            IMetadataProvider metadataProvider, IDbConnectionProvider dbConnectionProvider)
        {
            _commFuncCaller = commFuncCaller;
            _activityLogWrapper = activityLogWrapper;
            _metadataDbService = metadataDbService;
            _metadataProvider = metadataProvider;
            _dbConnectionProvider = dbConnectionProvider;
        }

        public bool IsEnabled()
        {
            // Reads from the main connection fetched through the locator, not from the injected
            // provider or the separate Nitro connection used elsewhere in this class.
            SQLiteConnectionWithLock conn = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn;
            
            //If there is no metadata for the vds_settings object then return false;
            var describeObject = _metadataProvider.GetDescribeObjectResult(VDS_SETTINGS_OBJECT_NAME);
            // Without metadata for the settings object its table may not exist, so this returns
            // false before any query runs.
            if (describeObject == null)
                return false;

            //Read the vds_settings object to determine if it is turned on.
            SQLiteCommand command = conn.CreateCommand();
            // The table name comes from GetSafeName, and the row is matched on the user's
            // applicationProfile. When the user info or its profile is null, an empty string is
            // bound instead.
            command.CommandText = "Select vds_profile__v from " + _metadataProvider.GetSafeName(VDS_SETTINGS_OBJECT_NAME) +
                                   " where setupownerid__v=:1";
            command.Bind(":1", _metadataProvider.GetUserInfo()?.applicationProfile ?? string.Empty);
            try
            {
                using (SQLiteDataReader dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        // Only the first matching row is read. A value above zero enables the
                        // feature, so 1 gives true and 0 gives false; null, a missing row or any
                        // exception also ends in false.
                        int? enabled = dr.VGetInt32(0);

                        if (enabled != null)
                            return enabled.Value > 0;
                    }
                }
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Will return a list of key value pairs.  The value is the max effective date of all objects rows.
        /// </summary>
        /// <param name="objectNameList">List of object names</param>
        /// <returns></returns>
        public Dictionary<string, string> GetObjectsMaxEffectiveDates(List<string> objectNameList)
        {
            // Gets one entry per object whose query succeeded. A failing object, such as one with
            // no table, is logged and left out, so callers cannot assume every name becomes a key.
            // If a name repeats, the second Add throws inside the try and the first value is kept.
            Dictionary<string, string> result = new Dictionary<string, string>();

            SQLiteCommand command = _dbConnectionProvider.SqliteConnNitro.CreateCommand();
            foreach (string objectName in objectNameList)
            {
                try
                {
                    // The object name is used directly as the table name. MAX over an empty table
                    // still returns one row holding NULL, and that NULL becomes an empty string
                    // below.
                    command.CommandText = "SELECT max(Effective_Last_Modified_Date__v) FROM " + objectName;
                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            string maxLastModifiedDate = dr.VGetString(0);
                            result.Add(objectName, !string.IsNullOrEmpty(maxLastModifiedDate) ? maxLastModifiedDate : string.Empty);
                        }
                        else
                        {
                            result.Add(objectName, string.Empty);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException(nameof(GetObjectsMaxEffectiveDates), ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the single row keyed by the literal 'key'; a missing table or row produces an
        /// empty string.
        /// </summary>
        public string GetLastSyncTimestamp()
        {
            SQLiteCommand comm = _dbConnectionProvider.SqliteConnNitro.CreateCommand();
            comm.CommandText = "Select NitroTimestamp from LastSync_vod where id='key'";
            try
            {
                using (SQLiteDataReader dr = comm.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return dr.ValString(0);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetLastNitroSyncTimestamp", ex);
            }

            return string.Empty;
        }

        public void CleanLastSyncTimestamp()
        {
            // Clearing stores an empty string rather than deleting the row, so
            // GetLastSyncTimestamp returns "" in both the cleared and the missing cases.
            UpdateLastSyncTimestamp(string.Empty);
        }

        public void UpdateLastSyncTimestamp(string timestamp)
        {
            //Determine if record exists
            SQLiteCommand comm = _dbConnectionProvider.SqliteConnNitro.CreateCommand();
            // Any row at all counts as existing. If the read throws, the table is treated as
            // missing, recreated empty, and the insert branch is used.
            comm.CommandText = "Select * from LastSync_vod";
            bool recordExists = false;

            try
            {
                using (SQLiteDataReader dr = comm.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        recordExists = true;
                    }
                }
            }
            catch (Exception)
            {
                //Create it
                CreateTimestampTable();
            }

            // Picks update or insert so the table keeps its row under id 'key'; a null timestamp
            // is stored as "".
            comm.CommandText = recordExists
                ? "Update LastSync_vod set NitroTimestamp=:1 where id='key'"
                : "Insert into LastSync_vod(id, NitroTimestamp) values ('key',:1)";
            comm.Bind(":1", timestamp ?? string.Empty);

            try
            {
                comm.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.WriteException("updateNitroTimestamp", ex);
            }
        }

        /// <summary>
        /// Returns the CRC data from DescribeNitroObject A Table.  
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetMetadataCRC()
        {
            // Maps each object name in the live DescribeNitroObject table to its CRC. If reading
            // fails part-way, the entries read before the failure are still returned.
            Dictionary<string, string> result = new Dictionary<string, string>();

            SQLiteCommand sqlComm = _dbConnectionProvider.SqliteConnNitro.CreateCommand();
            try
            {
                sqlComm.CommandText = "SELECT ObjectName, CRC FROM DescribeNitroObject";
                using (SQLiteDataReader dataReader = sqlComm.ExecuteReader())
                {
                    int idxObjectName = dataReader.GetOrdinal("ObjectName");
                    int idxCRC = dataReader.GetOrdinal("CRC");
                    while (dataReader.Read())
                    {
                        result.Add(dataReader.ValString(idxObjectName), dataReader.ValString(idxCRC));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetNitroCRC", ex);
            }

            return result;
        }

        /// <summary>
        /// Recreates the staging metadata table empty, with ObjectName as primary key, so later
        /// InsertOrUpdateDescribeNitroObject calls start from nothing. The inner try lets a failed
        /// CREATE be logged apart from a failed DROP.
        /// </summary>
        public void DropAndCreateDescribeNitroObjectBTable(SQLiteConnection nitroConnection)
        {
            try
            {
                SQLiteCommand comm = nitroConnection.CreateCommand();
                comm.CommandText = "DROP TABLE IF EXISTS DescribeNitroObject_b";
                comm.ExecuteNonQuery();

                try
                {
                    comm.CommandText = "CREATE table DescribeNitroObject_b (ObjectName TEXT primary key, CRC TEXT, Data TEXT)";
                    comm.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.WriteException("CREATE DescribeNitroObject", ex);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("Creating Nitro Metadata", ex);
            }
        }

        public bool InsertOrUpdateDescribeNitroObject(SQLiteConnection nitroConnection, string objectName, string crc, string data)
        {
            try
            {
                SQLiteCommand comm = nitroConnection.CreateCommand();
                // The existence check goes through the locator-resolved service on the passed
                // connection. Both statements use the same parameter numbering: :1 is the data, :2
                // the CRC and :3 the object name.
                comm.CommandText = MetadataDbService.IsExistingRow("DescribeNitroObject_b", "ObjectName", objectName, nitroConnection)
                    ? "update DescribeNitroObject_b SET CRC=:2, Data=:1 WHERE ObjectName=:3"
                    : "insert into DescribeNitroObject_b (ObjectName, CRC, Data) values (:3, :2, :1)";

                // Data is bound as given, while a null CRC or object name is replaced with an
                // empty string.
                comm.Bind(":1", data);
                comm.Bind(":2", crc ?? string.Empty);
                comm.Bind(":3", objectName ?? string.Empty);
                comm.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteException("parseDescribe", ex);
                return false;
            }
        }

        //Supported by Thin Sqlite Wrapper
        public bool CreateTable(SQLiteConnection nitroConnection, string objectName, bool tempTable = true)
        {
            bool result = true;

            // With tempTable true, the staging metadata row builds objectName + "_b"; with false,
            // the live metadata row builds the live table itself. Missing metadata returns false
            // before the database is touched.
            DescribeNitroObject describeNitroObject = tempTable
                ? _metadataDbService.GetDescribeNitroObject_B(objectName, nitroConnection)
                : _metadataDbService.GetDescribeNitroObject(objectName, nitroConnection);
            if (describeNitroObject == null)
                return false;

            string tableName = tempTable ? objectName + "_b" : objectName;

            // 'Create Table' statement - loop is used for comma separated list of columns
            StringBuilder createTableStatement = new StringBuilder($"CREATE table {tableName} (");
            List<DescribeNitroObjectColumn> columnList = describeNitroObject.Columns.ToList();
            // Columns become "Name Type" pairs joined by ", ". For example, columns Id TEXT and
            // Name TEXT on Account__v in temp mode give "CREATE table Account__v_b (Id TEXT, Name
            // TEXT)".
            for (var i = 0; i < columnList.Count; i++)
            {
                createTableStatement.Append($"{columnList[i].Name} {columnList[i].Type}");
                if (i < columnList.Count - 1)
                    createTableStatement.Append(", ");
            }
            createTableStatement.Append(")");

            SQLiteCommand command = nitroConnection.CreateCommand();
            try
            {
                // Any table already using this name is dropped first, so its rows are lost
                // whenever the table is rebuilt.
                command.CommandText = "DROP TABLE IF EXISTS " + tableName;
                command.ExecuteNonQuery();

                command.CommandText = createTableStatement.ToString();
                command.ExecuteNonQuery();

                // Index failures do not change the result, because CreateIndex catches and logs
                // its own errors. It must run before the finally block disposes the shared
                // command.
                CreateIndex(command, describeNitroObject, tableName);
            }
            catch (Exception ex)
            {
                Logger.WriteException("createNitroTable", ex);
                result = false;
            }
            finally
            {
                command.Dispose();
            }

            return result;
        }

        // Supported by Thin Sqlite Wrapper
        private void CreateIndex(SQLiteCommand command, DescribeNitroObject describeNitroObject, string tableName)
        {
            try
            {
                // Creates a unique index on the object's DistKey column, named
                // idx_{table}_{DistKey}; on failure it tries again with a "_2" suffix, and only a
                // second failure is logged.
                command.CommandText = $@"CREATE UNIQUE INDEX idx_{tableName}_{describeNitroObject.DistKey} ON {tableName}({describeNitroObject.DistKey})";
                command.ExecuteNonQuery();
            }
            catch (Exception) // For some servers, Identifier_vod__c is case insensitive so the index would clash with the one above
            {
                command.CommandText = $@"CREATE UNIQUE INDEX idx_{tableName}_{describeNitroObject.DistKey}_2 ON {tableName}({describeNitroObject.DistKey})";
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception createIndexException)
                {
                    Logger.WriteException("createIndex tableName: " + tableName, createIndexException);
                }
            }
        }

        // Supported by Thin Sqlite Wrapper

        // Swaps the temporary B tables from the last refresh with the main tables in the Nitro Database
        public bool SwapBTables()
        {
            // The whole swap runs in one transaction on the shared Nitro connection.
            SQLiteConnectionWithLock nitroConn = _dbConnectionProvider.SqliteConnNitro;
            nitroConn.BeginTransaction();

            SQLiteCommand command = nitroConn.CreateCommand();
            List<string> tableList = new List<string>();

            try
            {
                // Drop all the existing tables
                command.CommandText = "Select name from sqlite_master where type = 'table' and name not like '%_b' and name !='LastSync_vod'";
                using (SQLiteDataReader dr = command.ExecuteReader()) // New "thin" wrapper 
                {
                    try
                    {
                        while (dr.Read())
                        {
                            tableList.Add(dr.ValString(0));
                        }
                    }
                    catch (Exception)
                    {
                        // Do Nothing
                    }

                    // Table names are read into tableList first, and the drops run only after the
                    // reading loop has ended.
                    foreach (string table in tableList)
                    {
                        command.CommandText = "DROP TABLE IF EXISTS " + table;
                        command.ExecuteNonQuery();
                        Logger.Debug("swap tables", command.CommandText);
                    }
                }

                // Get the b tables after dropping the original ones.
                tableList.Clear();
                command.CommandText = "Select name from sqlite_master where type = 'table' and name like '%_b'";
                try
                {
                    using (SQLiteDataReader dr = command.ExecuteReader()) // New "thin" wrapper 
                    {
                        while (dr.Read())
                        {
                            tableList.Add(dr.ValString(0));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException("SwapBTables", ex);
                }

                // Removing the last two characters gives the live name, so "Account__v_b" becomes
                // "Account__v"; that table is dropped and the staging table is renamed in its
                // place.
                foreach (string tableName in tableList)
                {
                    // Drop the original table 
                    command.CommandText = "DROP TABLE IF EXISTS " + tableName.Substring(0, tableName.Length - 2);
                    command.ExecuteNonQuery();

                    // Rename the b table to the original name
                    command.CommandText = "ALTER TABLE " + tableName + " RENAME TO " + tableName.Substring(0, tableName.Length - 2);
                    command.ExecuteNonQuery();
                    Logger.Debug("Swap nitro tables", command.CommandText);
                }
            }
            catch (Exception ex)
            {
                // On any failure a rollback is attempted and logged if it fails. Two activity-log
                // entries record the message and the stack trace, and false is returned.
                try
                {
                    nitroConn.Rollback();

                }
                catch (Exception rollBackEx)
                {
                    Logger.WriteException("SwapBTables-Rollback", rollBackEx);
                }

                Logger.WriteException("Nitro Refresh failed", ex);

                _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty, "Error, Nitro Refresh failed. " + ex.Message, _commFuncCaller.GetSyncId(), ActivityLog.logid.VDS_SYNCFAILED);

                _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty, "Error, Nitro Refresh failed. " + ex.StackTrace, _commFuncCaller.GetSyncId(), ActivityLog.logid.VDS_SYNC_ERROR);
                return false;
            }
            finally
            {
                // The finally block calls Commit on both the success path and the failure path.
                nitroConn.Commit();
            }

            return true;
        }

        public bool CommitChanges(Dictionary<string, bool> syncedMetadataObjects, List<string> syncedTables, List<string> refreshedTables,
            Dictionary<string, List<string>> deletedObjectRecords)
        {
            // Opens its own connection, disposed at the end, and runs every step in one
            // transaction. The order is: merge metadata, delete expired rows, merge synced tables,
            // swap refreshed tables, create missing tables, then drop stale ones.
            using (SQLiteConnection conn = DbFunc.NewNitroDbConn)
            {
                conn.BeginTransaction();

                try
                {
                    SQLiteCommand command = conn.CreateCommand();

                    // Swap out Describe Object
                    if (_metadataDbService.DoesTableExist("DescribeNitroObject_b", conn))
                    {
                        // REPLACE INTO overwrites live metadata rows that have the same ObjectName
                        // with the staged ones before the staging table is dropped. Every later
                        // GetDescribeNitroObject call on this connection therefore sees the new
                        // metadata.
                        command.CommandText = "Replace into DescribeNitroObject (ObjectName, CRC, Data) Select ObjectName, CRC, Data from DescribeNitroObject_b";
                        command.ExecuteNonQuery();

                        command.CommandText = "DROP TABLE IF EXISTS DescribeNitroObject_b";
                        command.ExecuteNonQuery();
                    }

                    // Exceptions from the expired-record deletes are not caught there, so they
                    // reach the outer catch and roll back every step.
                    DeleteExpiredRecords(conn);

                    foreach (string table in syncedTables)
                    {
                        // A table with no entry in deletedObjectRecords gets an empty list, which
                        // makes DeleteNitroRecords return at once.
                        List<string> deletedRecords = deletedObjectRecords.ContainsKey(table) ? deletedObjectRecords[table] : new List<string>();
                        ReplaceSyncedNitroTable(conn, command, table, deletedRecords);
                    }

                    // clean old records for temporary tables
                    foreach (string table in refreshedTables)
                    {
                        DatabaseFunc.SwapRefreshedTable(conn, command, table);
                    }

                    // create missing tables for synced objects
                    foreach (string objectName in syncedMetadataObjects.Keys)
                    {
                        // Only objects with no table yet are created here, so existing live tables
                        // are never dropped and rebuilt in this loop.
                        if (!_metadataDbService.DoesTableExist(objectName, conn))
                        {
                            // tempTable is false here, so CreateTable builds the live table
                            // from the live metadata row.
                            CreateTable(conn, objectName, false);
                        }
                    }

                    // drop tables that are no longer synced
                    foreach (string table in GetExistingNitroTables(command))
                    {
                        // Each existing table is checked twice: it is dropped when it has no live
                        // metadata row, and it is dropped again, with its metadata row deleted,
                        // when it is not a key of syncedMetadataObjects. Either drop may fail, for
                        // example when the first check has already removed the table, and those
                        // failures are swallowed.
                        if (_metadataDbService.GetDescribeNitroObject(table, conn) == null)
                        {
                            command.CommandText = "DROP TABLE " + table;
                            try
                            {
                                command.ExecuteNonQuery();
                                _activityLogWrapper.WriteToActivityLog("VDS Sync", "Drop Table: " + table, string.Empty, _commFuncCaller.GetSyncId(),
                                    ActivityLog.logid.NULL);
                            }
                            catch (Exception) { }
                        }
                        if (!syncedMetadataObjects.ContainsKey(table))
                        {
                            command.CommandText = "DROP TABLE " + table;
                            try
                            {
                                command.ExecuteNonQuery();
                                // Single quotes in the table name are doubled, so O'Table becomes
                                // 'O''Table' in the statement.
                                command.CommandText = "Delete from DescribeNitroObject where ObjectName='" + table.Replace("'", "''") + "'";
                                command.ExecuteNonQuery();
                                _activityLogWrapper.WriteToActivityLog("VDS Sync", "Lost Access so drop table " + table, string.Empty, _commFuncCaller.GetSyncId(),
                                    ActivityLog.logid.NULL);
                            }
                            catch (Exception) { }
                        }
                    }

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    // Any exception from the steps above rolls back the whole transaction, writes
                    // one activity-log entry and returns false.
                    try
                    {
                        conn.Rollback();
                    }
                    catch (Exception rollBackException)
                    {
                        Logger.WriteException("CommitChanges-Rollback", rollBackException);
                    }

                    _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty, "Error committing changes. " + ex.Message, _commFuncCaller.GetSyncId(),
                        ActivityLog.logid.VDS_COMMIT_CHANGES_FAIL);
                    return false;
                }
            }
            return true;
        }

        public string DoIntegrityCheck()
        {
            // Starts as "ok" and takes only the first row of SQLite's integrity_check, which is
            // "ok" when no problems are found. An exception gives "notok", and a null first value
            // leaves "ok".
            string result = "ok";
            SQLiteCommand command = _dbConnectionProvider.SqliteConnNitro.CreateCommand();
            command.CommandText = "Pragma integrity_check";
            SQLiteDataReader dr = null;
            try
            {
                dr = command.ExecuteReader();
                if (dr.Read() && !dr.IsDBNull(0))
                {
                    result = dr.ValString(0);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("DoIntegrityCheck", ex);
                result = "notok";
            }
            finally
            {
                // The reader may still be null here if ExecuteReader threw.
                command.VDispose(dr);
            }
            return result;
        }

        public bool DeleteNitroDatabase()
        {
            return _metadataDbService.DeleteNitroDb();
        }

        public DescribeNitroObject GetDescribeNitroObject(string objectName)
        {
            return _metadataDbService.GetDescribeNitroObject(objectName);
        }

        public bool DoesNitroFieldExist(DescribeNitroObject describeNitroObject, string fieldName, bool caseSensitive = true)
        {
            return _metadataDbService.DoesNitroFieldExist(describeNitroObject, fieldName, caseSensitive);
        }

        /// <summary>
        /// Runs the caller's SQL as given on a fresh connection and builds one dictionary per row,
        /// keyed by column name. No rows give an empty list, while any exception, including a
        /// repeated column name hitting Add, gives null.
        /// </summary>
        public List<Dictionary<string, object>> QueryNitroData(string queryText)
        {
            try
            {
                List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();
                using (SQLiteConnection conn = DbFunc.NewNitroDbConn)
                {
                    SQLiteCommand sqliteCommand = conn.CreateCommand();
                    sqliteCommand.CommandText = queryText;
                    using (SQLiteDataReader dr = sqliteCommand.ExecuteReader(true))
                    {
                        while (dr.Read())
                        {
                            Dictionary<string, object> row = new Dictionary<string, object>();
                            for (int i = 0; i < dr.NumColumns; i++)
                            {
                                row.Add(dr.GetName(i), dr.Val(i));
                            }
                            results.Add(row);
                        }
                    }
                }
                return results;
            }
            catch (Exception ex)
            {
                Logger.WriteException("QueryNitroData", ex);
                return null;
            }
        }

        /// <summary>
        /// Resolves the Nitro connection through the locator. Any existing LastSync_vod is dropped,
        /// so the table is always recreated empty with id as its primary key.
        /// </summary>
        private static void CreateTimestampTable()
        {
            SQLiteCommand comm = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConnNitro.CreateCommand();

            try
            {
                comm.CommandText = "DROP TABLE IF EXISTS LastSync_vod";
                comm.ExecuteNonQuery();

                comm.CommandText = "CREATE table LastSync_vod (id TEXT primary key, NitroTimestamp TEXT)";
                comm.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.WriteException("CreateNitroTimestampTable", ex);
            }
            finally
            {
                comm.Dispose();
            }
        }

        /// <summary>
        /// Deletes expired records from the database
        /// </summary>
        /// <param name="connection"></param>
        private static void DeleteExpiredRecords(SQLiteConnection connection)
        {
            // Each delete runs only when both the table and its date column exist. Sales detail
            // rows older than 30 days are removed, and the two summary tables lose months older
            // than two months. The date cutoff is quoted in the SQL and the month cutoff is not.
            // Errors are not caught here, so they propagate to CommitChanges and trigger its
            // rollback.
            IMetadataDbService metadataDbService = MetadataDbService;
            SQLiteCommand command = connection.CreateCommand();
            if (metadataDbService.DoesTableExist("Sales_Detail__v", connection) && MetadataDbService.DoesNitroFieldExist("Sales_Detail__v", "Sales_Date__v", connection))
            {
                command.CommandText = "DELETE FROM Sales_Detail__v WHERE Sales_Date__v < '" + LocalizationUtils.AddDaysToCurrentDate(-30) + "'";
                command.ExecuteNonQuery();
            }
            if (metadataDbService.DoesTableExist("Sales_Monthly_Summary__v", connection) && MetadataDbService.DoesNitroFieldExist("Sales_Monthly_Summary__v", "Sales_Month__v", connection))
            {
                command.CommandText = "DELETE FROM Sales_Monthly_Summary__v WHERE Sales_Month__v < " + LocalizationUtils.AddMonthsToCurrentDate(-2) + " ";
                command.ExecuteNonQuery();
            }
            if (metadataDbService.DoesTableExist("Sales_Summary__v", connection) && MetadataDbService.DoesNitroFieldExist("Sales_Summary__v", "Sales_Month__v", connection))
            {
                command.CommandText = "DELETE FROM Sales_Summary__v WHERE Sales_Month__v < " + LocalizationUtils.AddMonthsToCurrentDate(-2) + " ";
                command.ExecuteNonQuery();
            }
        }

        // Supported by Thin Sqlite Wrapper
        private static IEnumerable<string> GetExistingNitroTables(SQLiteCommand command)
        {
            // Underscores are wildcards here too, so these patterns match names ending in v, or in
            // v followed by any one character and b, which includes staging tables such as
            // Account__v_b.
            command.CommandText = "select name from SQLITE_MASTER where (tbl_name like '%__v' or tbl_name like '%__v_b') and type ='table'";
            List<string> result = new List<string>();
            using (SQLiteDataReader dr = command.ExecuteReader()) // New "thin" wrapper 
            {
                while (dr.Read())
                {
                    result.Add(dr.ValString(0));
                }
            }
            return result;
        }

        // Supported by Thin Sqlite Wrapper
        private static void ReplaceSyncedNitroTable(SQLiteConnection conn, SQLiteCommand command, string table, List<string> deletedRecords)
        {
            // The live metadata row must exist. A null result throws on the next line, and
            // CommitChanges turns that into a rollback.
            DescribeNitroObject describeObj = MetadataDbService.GetDescribeNitroObject(table, conn);
            // Deletions run before the staged rows are copied, so an id that is both deleted and
            // present in the staging table ends up in the live table.
            DeleteNitroRecords(command, table, describeObj.DistKey, deletedRecords);

            if (MetadataDbService.DoesTableExist(table + "_b", conn))
            {
                StringBuilder sb = new StringBuilder("Replace into ");
                sb.Append(table).Append(" (");
                StringBuilder sb2 = new StringBuilder("Select ");
                var first = true;
                // Builds matching column lists for both halves. With columns Id and Name on table
                // T this gives "Replace into T (Id,Name) Select Id,Name from T_b ", with each name
                // passed through DBUtils.Esc.
                foreach (DescribeNitroObjectColumn describeCol in describeObj.Columns)
                {
                    if (first)
                        first = false;
                    else
                    {
                        sb.Append(",");
                        sb2.Append(",");
                    }

                    sb.Append(DBUtils.Esc(describeCol.Name));
                    sb2.Append(DBUtils.Esc(describeCol.Name));
                }
                sb2.Append(" from ").Append(table).Append("_b ");
                sb.Append(") ").Append(sb2.ToString());

                // (Y) Insert records from the _b table - refreshed records will be unique due to primary key, but not to deleted records.
                command.CommandText = sb.ToString();
                command.ExecuteNonQuery();

                // (Y) Delete records in the _b tables
                command.CommandText = "Delete from " + table + "_b";
                command.ExecuteNonQuery();
            }
        }

        // Supported by Thin Sqlite Wrapper
        private static void DeleteNitroRecords(SQLiteCommand command, string table, string distKey, List<string> deletedIds)
        {
            if (deletedIds.Count == 0) // no need to go further if there is no row deleted
                return;

            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (string id in deletedIds)
                {
                    if (sb.Length > 0)
                        sb.Append(",");
                    // Each id is quoted with single quotes doubled, and a null id becomes ''. For
                    // example, ids a and b'c give 'a','b''c'. A failing delete is only logged, so
                    // it does not roll back CommitChanges.
                    sb.Append($"'{id?.Replace("'", "''")}'");
                }

                command.CommandText = $"DELETE FROM {table} WHERE {distKey} IN ({sb.ToString()})";
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.WriteException("Records could not deleted from " + table, ex);
            }
        }

    }
}
