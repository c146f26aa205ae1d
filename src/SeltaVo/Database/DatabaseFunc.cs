/*
 * Creates and migrates the tables of a local SQLite store, and merges downloaded sync data into
 * it. Schema helpers create change logs, upload and error queues, lookup tables and per-object
 * tables, and add columns and indexes that older databases lack. Merge methods work on staging
 * tables named after a live table plus "_b". Inside a transaction they replace live rows from
 * staging, delete rows flagged as deleted, clear or rename the staging table, then commit, or roll
 * back on failure. Services are fetched from the service locator on each use, and most SQL is
 * built by joining table and column names taken from metadata.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Metadata.SeltaVo.Metadata;
using System.Threading.Tasks;
using System.Linq;
using SeltaVo.Service;
using SeltaVo.Metadata;
using SeltaVo.Metadata.Utilities;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Sync;
using System.Diagnostics;
using SeltaVo.Auth;
using SeltaVo.Settings;
using System.Runtime.CompilerServices;
using SQLite;

namespace SeltaVo.Database
{
    // SQLite Database Data
    //The purpose of this class it to all services to interact with the database layers
    //and reduce the number of calls required by them. The functions within control the
    //retry logic, etc.
    //DB Calls Layer: DatabaseFunc -> DbFunc -> SQLiteConnection -> SQLite3

    public class DatabaseFunc
    {
        /// <summary>
        /// Each of these properties asks the service locator again on every read; nothing is cached
        /// here, so a method that uses one several times copies it into a local first.
        /// </summary>
        static ICommonFolderPathProvider CommonFolderPathProvider => ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();
        static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        static IDbConnectionProvider DbConnectionProvider => ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
        static IMetadataDbService MetadataDbService => ServiceLocator.Current.GetInstance<IMetadataDbService>();
        static ICommFuncCaller CommFunc => ServiceLocator.Current.GetInstance<ICommFuncCaller>();

        //
        //================Database table management functions===========================================
        //
        public static void createUpdateLogTable(SQLite.SQLiteConnection conn)
        {
            // Drops and recreates the table, so every call discards all logged rows. The composite
            // key (Id, Field) allows one row per changed field of each record.
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = "DROP TABLE IF EXISTS UpdateLog_vod";
                Cmd.ExecuteNonQuery();
                Cmd.CommandText = "CREATE table UpdateLog_vod (Id TEXT, Field TEXT, ObjectType TEXT, Value TEXT, NewValue TEXT, constraint pk_OriginalValues primary key (Id, Field))";
                Cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                SeltaVo.Service.Logger.WriteException("createUpdateLogTable", ex);
            }
        }

        /// <summary>
        /// Drops and recreates the table, so existing rows are lost on each call. The Id primary
        /// key allows one add-log row per record.
        /// </summary>
        public static void createAddLogTable(SQLite.SQLiteConnection conn)
        {
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = "DROP TABLE IF EXISTS AddLog_vod";
                Cmd.ExecuteNonQuery();
                Cmd.CommandText = "CREATE table AddLog_vod (Id TEXT primary key, ObjectType TEXT, CreatedDate TEXT)";
                Cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                SeltaVo.Service.Logger.WriteException("createAddLogTable", ex);
            }
        }

        /** Real Time Sync for Engage supportive ****/
        public static void createAutoSyncDataResponseTable(SQLite.SQLiteConnection conn)
        {
            // IF NOT EXISTS keeps rows across calls. The AUTOINCREMENT Id gives rows increasing
            // ids, so they can be read back in insert order.
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = @"CREATE table IF NOT EXISTS AutoSyncDataResponse_vod (
Id INTEGER PRIMARY KEY AUTOINCREMENT,
ContextId TEXT,
ObjectType TEXT,
ObjectId TEXT,
ObjectMobileId TEXT,
LastModifiedDate TEXT,
IsDeleted TEXT,
Details TEXT)";
                Cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                SeltaVo.Service.Logger.WriteException("createAutoSyncDataResponseTable", ex);
            }
        }

        /// <summary>
        /// ContextId is the primary key, so each context can be stored only once, and inserting a
        /// second row for it fails.
        /// </summary>
        public static void createAutoSyncCompletedContextTable(SQLite.SQLiteConnection conn)
        {
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = @"CREATE table IF NOT EXISTS AutoSyncCompletedContext_vod  (
ContextId TEXT PRIMARY KEY,
ContextTimestamp TEXT)";
                Cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                SeltaVo.Service.Logger.WriteException("createAutoSyncDataResponseTable", ex);
            }
        }
        /** Real Time Sync for Engage supportive ****/
        public static void createAutoSyncMetaDataResponseTable(SQLite.SQLiteConnection conn)
        {
            // Keyed by DeviceId, so the table holds one event and feed-time row per device.
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = @"CREATE table IF NOT EXISTS AutoSyncMetaDataResponse_vod  (
DeviceId TEXT PRIMARY KEY,
LastEventId INTEGER,
NextDataFeedTime TEXT,
LastSyncTime TEXT)";
                Cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                SeltaVo.Service.Logger.WriteException("createAutoSyncDataResponseTable", ex);
            }
        }

        public static void createUpdateQueueTable(SQLite.SQLiteConnection conn)
        {
            // Creates the queue if absent, then adds MobileId and the server timestamp column to
            // queue tables created before those columns existed.
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = @"CREATE table IF NOT EXISTS UpdateQueue_vod (
Id INTEGER PRIMARY KEY AUTOINCREMENT,
CreatedDate TEXT,
SObjectId TEXT,
MobileId TEXT,
ObjectType TEXT,
TransactionType TEXT,
TransactionData TEXT,
GroupId TEXT,
JobId TEXT)";
                Cmd.ExecuteNonQuery();

                // The two-argument IsFieldDefinedInTable checks the provider's shared connection,
                // while the ALTER runs on conn. The inner catch lets the second column check run
                // even when the first ALTER fails.
                if (!IsFieldDefinedInTable("UpdateQueue_vod", "MobileId"))
                    try
                    {
                        conn.CreateCommand("ALTER TABLE UpdateQueue_vod ADD COLUMN MobileId TEXT").ExecuteNonQuery();
                    }
                    catch
                    { }

                if (!IsFieldDefinedInTable("UpdateQueue_vod", ConstantsAPI.FLD_SERVERTIMESTAMP))
                    try
                    {
                        conn.CreateCommand($"ALTER TABLE UpdateQueue_vod ADD COLUMN {ConstantsAPI.FLD_SERVERTIMESTAMP} TEXT").ExecuteNonQuery();
                    }
                    catch
                    { }
            }
            catch (Exception ex)
            {
                SeltaVo.Service.Logger.WriteException("createUpdateQueueTable", ex);
            }
        }

        public static void createDeleteTrackingTable(SQLite.SQLiteConnection conn)
        {
            // Creates the tracking table, then a trigger that fires after each insert into
            // DeletedObjects.
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = @"CREATE table IF NOT EXISTS DeleteTracking_vod (
Id Text PRIMARY KEY,
DeleteDate TEXT)";
                Cmd.ExecuteNonQuery();

                // Each new DeletedObjects row is copied into DeleteTracking_vod with date('now'),
                // which SQLite returns as the current UTC date in YYYY-MM-DD form. Creating the
                // trigger fails, and the failure is logged, if DeletedObjects does not exist yet.
                Cmd.CommandText = @"CREATE TRIGGER IF NOT EXISTS Delete_Tracking_Trigger AFTER INSERT ON DeletedObjects
BEGIN 
INSERT INTO DeleteTracking_vod (Id, DeleteDate) VALUES (NEW.Id, date('now')); 
END;";
                Cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                SeltaVo.Service.Logger.WriteException("createUpdateQueueTable", ex);
            }
        }

        public static void createErrorTransactionTable(SQLite.SQLiteConnection conn)
        {
            // The key (SObjectId, TransactionType) keeps one error row per record and transaction
            // type. IsCleared is stored as the text 'FALSE', not as a boolean.
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = @"CREATE table IF NOT EXISTS ErrorTransactions_vod (
SObjectId TEXT,
TransactionType TEXT,
TransactionData TEXT,
IsCleared TEXT DEFAULT 'FALSE',
PRIMARY KEY (SObjectId, TransactionType)
)";
                Cmd.ExecuteNonQuery();

                // Adds IsCleared to tables created before that column existed. Every failure in
                // this method is swallowed, so a caller cannot tell whether the table exists.
                if (!IsFieldDefinedInTable("ErrorTransactions_vod", ConstantsAPI.FLD_ISCLEARED))
                {
                    Cmd.CommandText = "ALTER TABLE ErrorTransactions_vod ADD COLUMN IsCleared TEXT DEFAULT 'FALSE'";
                    Cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex) { }
        }

        public static void createSpecialObjectHistoryTable(SQLite.SQLiteConnection conn)
        {
            // Same key as the error table, so each record keeps one history entry per transaction
            // type. Errors are ignored.
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = @"CREATE table IF NOT EXISTS SpecialObjectHistory_vod (
SObjectId TEXT,
TransactionType TEXT,
TransactionData TEXT,
PRIMARY KEY (SObjectId, TransactionType)
)";
                Cmd.ExecuteNonQuery();
            }
            catch (Exception ex) { }
        }

        public static void createUploadTransactionHoldingTable(SQLite.SQLiteConnection conn)
        {
            // Holds serialized transaction contexts, ordered by the autoincrement Id.
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = @"CREATE table IF NOT EXISTS UploadHolding_vod (
Id INTEGER PRIMARY KEY AUTOINCREMENT,
TransactionContext TEXT)";
                Cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                SeltaVo.Service.Logger.WriteException("createUploadTransactionHoldingTable", ex);
            }
        }

        public static void createExpanderTable(SQLite.SQLiteConnection conn)
        {
            // Stores one expand or collapse flag per section, object type and record type. Errors
            // are ignored.
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = "CREATE table IF NOT EXISTS Expanded_vod (SectionName TEXT, ObjectType TEXT, RecordType TEXT, IsExpanded TEXT, constraint pk_Key primary key (SectionName, ObjectType, RecordType))";
                Cmd.ExecuteNonQuery();
            }
            catch (Exception ex) { }
        }

        public static void createAttachmentVaultIdLookupTable(SQLite.SQLiteConnection conn)
        {
            // The key is mobile_id__v alone, so each mobile id maps to at most one id. Errors are
            // ignored.
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = "CREATE table IF NOT EXISTS attachment_vault_id_lookup (id TEXT, mobile_id__v TEXT, constraint pk_Key primary key (mobile_id__v))";
                Cmd.ExecuteNonQuery();
            }
            catch (Exception ex) { }
        }

        public static void CheckMobileIdIndices(SQLite.SQLiteConnection conn)
        {
            // Reads every object name from DescribeObject. For each existing table with a mobile
            // id column, it adds an index on that column unless an index with either of two fixed
            // names is already there.
            List<string> SODList = new List<string>();
            try
            {
                // If the query fails partway, the names read so far are still processed, because
                // the catch falls through to the loop.
                using (var r = conn.CreateCommand("SELECT ObjectName FROM DescribeObject").ExecuteReader(false))
                while (r.Read())
                {
                    string objName = r.ValString(0);
                    SODList.Add(objName);
                };
            }
            catch { }

            foreach (var objName in SODList)
            {
                if (IsTableExisting(conn, objName) && IsFieldDefinedInTable(objName, ConstantsAPI.FLD_MOBILEID))
                    try
                    {
                        // For an object named x the names are x_<mobile id field>_idx and
                        // x_<mobile id field>_idx2. Only the first name is ever created; the
                        // second only stops creation when it already exists.
                        var idx1Name = objName + "_" + ConstantsAPI.FLD_MOBILEID + "_idx";
                        var idx2Name = objName + "_" + ConstantsAPI.FLD_MOBILEID + "_idx2";

                        // continue is inside the try, so it moves on to the next object without
                        // creating an index.
                        if (IsIndexDefinedInTable(conn, objName, idx1Name)) continue;
                        if (IsIndexDefinedInTable(conn, objName, idx2Name)) continue;

                        conn.CreateCommand($"Create Index {idx1Name} on {objName} ({ConstantsAPI.FLD_MOBILEID})").ExecuteNonQuery();
                    }
                    catch { }
            }
        }

        public static void createParentObjectColumnOnAttachment(SQLite.SQLiteConnection conn)
        {
            // Adds the parent-object column to attachment__sys when the table exists without it,
            // then adds a mobile id column to each listed object table that lacks one.
            string attachObj = "attachment__sys";
            if (MetadataDbService.DoesTableExist(attachObj) && !IsFieldDefinedInTable(attachObj, ConstantsAPI.FLD_ATTACHMENT_PARENT_OBJECT))
            {
                try
                {
                    conn.CreateCommand($"ALTER TABLE {attachObj} ADD COLUMN {ConstantsAPI.FLD_ATTACHMENT_PARENT_OBJECT} TEXT").ExecuteNonQuery();
                }
                catch { }
            }

            foreach (var objName in ConstantsAPI.NO_MOBILE_ID_OBJECTS)
            {
                // Table existence is checked through MetadataDbService, not through conn. A table
                // that is missing or already has the column is skipped.
                if (!MetadataDbService.DoesTableExist(objName) || IsFieldDefinedInTable(objName, ConstantsAPI.FLD_MOBILEID))
                    continue;

                //its possible that FLD_MOBILEID doesnt exist, add it if needed
                try
                {
                    conn.CreateCommand($"ALTER TABLE {objName} ADD COLUMN {ConstantsAPI.FLD_MOBILEID} TEXT").ExecuteNonQuery();
                }
                catch
                { }
            }
        }

        public static void MigrateInjectedColumns(SQLite.SQLiteConnection conn)
        {
            // Collects the object names from DescribeObject, then adds the composite-upload column
            // to the three document tables and UploadTimeStamp to each object table that lacks
            // them.
            List<string> SODList = new List<string>();
            try
            {
                using (var r = conn.CreateCommand("SELECT ObjectName FROM DescribeObject").ExecuteReader(false))
                while (r.Read())
                {
                    string objName = r.ValString(0);
                    SODList.Add(objName);
                };
            }
            catch { }

            string[] docObjs = new string[] { "documents", "ActiveDocuments", "documents_b" };
            foreach (var objName in docObjs)
            {
                // The document tables are checked through conn, while the loop below uses the
                // overload on the provider's shared connection. Each ALTER failure is ignored, so
                // one bad table does not stop the rest.
                if (IsTableExisting(conn, objName) && !IsFieldDefinedInTable(conn, objName, ConstantsAPI.FLD_COMPOSITEUPLOAD))
                    try
                    {
                        conn.CreateCommand($"ALTER TABLE {objName} ADD COLUMN {ConstantsAPI.FLD_COMPOSITEUPLOAD} TEXT DEFAULT NULL").ExecuteNonQuery();
                    }
                    catch { }
            }

            foreach (var objName in SODList)
            {
                if (IsTableExisting(conn, objName) && !IsFieldDefinedInTable(objName, "UploadTimeStamp"))
                    try
                    {
                        conn.CreateCommand("ALTER TABLE " + objName + " ADD COLUMN UploadTimeStamp TEXT").ExecuteNonQuery();
                    }
                    catch { }
            }
        }
        
        // This function takes a table in the database and copies it as a temp table
        // oldTableName = name of existing table
        // newTableName = name you want the new table to be
        // asTemp = should the copied table be a temp, or a permanent table
        // Copy will always copy structure, but not data.
        public static void CopyTable(SQLite.SQLiteConnectionWithLock conn, string oldTableName, string newTableName, bool asTemp)
        {
            // Reads the table's stored CREATE statement from sqlite_master and changes only its
            // header. The Replace matches only the exact text CREATE TABLE "old", so SQL stored in
            // another case or without quotes runs unchanged. If the table has no entry, cmdText is
            // null and Replace throws.
            string cmdText = conn.ExecuteScalar<string>("SELECT sql FROM sqlite_master WHERE type='table' AND name=?", oldTableName);
            if (asTemp) 
                cmdText = cmdText.Replace("CREATE TABLE \"" + oldTableName + "\"", "CREATE TEMP TABLE " + newTableName);
            else
                cmdText = cmdText.Replace("CREATE TABLE \"" + oldTableName + "\"", "CREATE TABLE " + newTableName);
            conn.Execute(cmdText);

        }

        /// <summary>
        /// createBTable appends "_b" to the created table, and the DROP below targets the same
        /// name. Returns false when there is no metadata or the create fails.
        /// </summary>
        public static bool createTable(string objectName, SQLite.SQLiteConnection conn, bool createBTable = true)
        {
            // Returns false at once when metadata has no describe result, and then no table is
            // touched.
            bool retVal = true;
            var result = MetadataProvider.GetDescribeObjectResult(objectName);
            if (result == null)
                return false;

            // The id column is declared first as the primary key, together with tracking flags
            // that default to the text 'false'. A metadata field whose name equals "id" in any
            // case is skipped below so it is not declared twice.
            var dObjField = "id";

            var sb = new StringBuilder("CREATE table ").Append(objectName).Append(createBTable ? "_b" : string.Empty).Append($" ({dObjField} TEXT primary key, IsChanged_vod TEXT DEFAULT 'false', IsNew_vod TEXT DEFAULT 'false', IsDeleted TEXT DEFAULT 'false', IsLocked TEXT DEFAULT 'false', MayEdit TEXT DEFAULT 'false', UploadTimeStamp TEXT");
            // Account, the listed objects without their own mobile id field, and attachment each
            // get one extra column that their metadata field list does not supply.
            if (objectName.Equals(ConstantsAPI.OBJ_ACCOUNT))
                sb.Append(", territory__v TEXT " );
            if (ConstantsAPI.NO_MOBILE_ID_OBJECTS.Contains(objectName))
                sb.Append($", {ConstantsAPI.FLD_MOBILEID} TEXT " );
            if (objectName.Equals(ConstantsAPI.OBJ_ATTACHMENT))
                sb.Append(", ParentObject TEXT ");
            foreach (var field in result.Fields)
            {
                if (!field.Name.ToLower().Equals(dObjField))
                {
                    // Number fields map by size: system Int32 fields become INTEGER, precision
                    // under 15 becomes DECIMAL, and anything larger is stored as TEXT. For
                    // example, precision 10 gives DECIMAL and precision 18 gives TEXT.
                    if (field.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Number)
                    {
                        if (field.IsSystemInt32)
                            sb.Append(", ").Append(DBUtils.Esc(field.Name)).Append(" INTEGER");
                        else if (field.Precision < 15)
                            sb.Append(", ").Append(DBUtils.Esc(field.Name)).Append(" DECIMAL");
                        else
                            sb.Append(", ").Append(DBUtils.Esc(field.Name)).Append(" TEXT");
                    }
                    else
                    {
                        sb.Append(", ").Append(DBUtils.Esc(field.Name)).Append(" TEXT");
                        // Non-nillable text fields default to an empty string, so inserts that
                        // leave them out still succeed.
                        if (!field.Nillable)
                            sb.Append(" DEFAULT ''");
                    }
                }
            }
            sb.Append(")");
            
            var Cmd = new SQLiteCommand(conn);
            try
            {
                // The DROP and CREATE target the same name, with or without "_b", so a rebuild
                // discards any rows in that table.
                Cmd.CommandText = "DROP TABLE IF EXISTS " + objectName + (createBTable ? "_b" : string.Empty);
                Cmd.ExecuteNonQuery();
                Cmd.CommandText = sb.ToString();
                Cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Failure is logged and returned as false; the index loop below still runs.
                SeltaVo.Service.Logger.WriteException("createTable", e);
                retVal = false; ;
            }   // Need to catch if there were problems with creating the table
            
            
            // Indexes are built on the live table named objectName, even when the "_b" table was
            // just created, and only if that live table exists. Account and call-date fields match
            // by substring; the other names match exactly.
            foreach (var field in result.Fields)
            {
                if (field.Name.Contains(ConstantsAPI.FLD_ACCOUNT) || field.Name.Contains(ConstantsAPI.FLD_CALLDATE) || field.Name == ConstantsAPI.FLD_MOBILEID ||
                    field.Name.Equals(ConstantsAPI.FLD_CALL2) || field.Name.Equals(ConstantsAPI.FLD_PARENTCALL) || field.Name.Equals("UserId") || field.Name.Equals("TerritoryId") || field.Name.Equals("parent_product__v"))
                {
                    try
                    {
                        // For object t and field f the index name is t_f_idx. An existing index
                        // with that name is kept, and any creation error is ignored.
                        string idxName = objectName + "_" + field.Name + "_idx";
                        if (IsTableExisting(conn, objectName) && !IsIndexDefinedInTable(conn, objectName, idxName))
                        {
                            
                            Cmd.CommandText = "Create Index " + idxName + " on " + objectName + " (" + DBUtils.Esc(field.Name) + ")";
                            Cmd.ExecuteNonQuery();
                            
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            
            // Reports only whether the drop and create succeeded; index failures do not change the
            // result.
            return retVal;
        }

        public static void createAnalyticsTimestampTable()
        {
            // Runs on the provider's third connection, not on a passed-in one. Dropping and
            // recreating the table clears any stored analytics timestamp.
            var Cmd = DbConnectionProvider.SqliteConn3.CreateCommand();
            try
            {
                Cmd.CommandText = "DROP TABLE IF EXISTS " + ConstantsAPI.TBL_LASTSYNC;
                Cmd.ExecuteNonQuery();
                Cmd.CommandText = $"CREATE table {ConstantsAPI.TBL_LASTSYNC} ({ConstantsAPI.FLD_ID} TEXT primary key, {ConstantsAPI.FLD_ANALYTICS_TIMESTAMP} TEXT)";
                Cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                SeltaVo.Service.Logger.WriteException("createAnalyticsTimestampTable",e);
            }
            finally
            {
                Cmd.Dispose();
            }
        }

        public static void createErrorListTable(SQLite.SQLiteConnection conn)
        {
            // A failure is written as an info log with the message only, not as an exception.
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            try
            {
                Cmd.CommandText = @"CREATE table IF NOT EXISTS ErrorList_vod (
Id TEXT primary key, 
ObjectType TEXT, 
Action TEXT, 
ErrorMessage TEXT, 
ErrorCode TEXT)";
                Cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                SeltaVo.Service.Logger.Info("createErrorListTable", e.Message);
            }
            finally
            {
                Cmd.Dispose();
            }
        }

        public static void addToErrorList(SQLite.SQLiteConnection conn, string id, string objectType, string action, string message, string errorCode)
        {
            // Multi-line messages are reduced to their distinct non-empty lines, each followed by
            // a newline. For example, "a", "b", "a" becomes "a\nb\n". Line order follows HashSet
            // enumeration.
            if (!string.IsNullOrEmpty(message) && message.Contains(Environment.NewLine))
            {
                var lines = new HashSet<string>(message.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
                message = string.Empty;
                foreach (string str in lines)
                    message += str + Environment.NewLine;
            }
                
            SQLiteCommand Cmd = new SQLiteCommand(conn);

            // This runs only when the object has a mobile id column and id is no longer than the
            // server-id length. It looks up the record's mobile id and removes any error row
            // stored under it, so the record is not listed under both ids.
            if (MetadataProvider.DoesFieldExist(objectType, ConstantsAPI.FLD_MOBILEID) && id.Length <= ConstantsUtilities.SF_SMARTID_LENGTH)
            {
                // With a short id, getMobileId matches on the Id column only, so it finds the
                // mobile id of the record whose server id this is.
                string newId = DatabaseFunc.getMobileId(objectType, id, conn);
                if (!string.IsNullOrEmpty(newId))
                {
                    Cmd.CommandText = "Delete from ErrorList_vod where Id = :1";
                    Cmd.Bind(":1", newId);
                    try
                    {
                        Cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("addToErrorList-delete", e);
                    }
                    // The delete's binding is cleared so the insert below starts with its own five
                    // parameters.
                    Cmd.ClearBinding();
                }
            }

            // Insert or Replace on the Id key keeps one error per record; a newer error overwrites
            // the older one.
            Cmd.CommandText = "Insert or Replace into ErrorList_vod (Id, ObjectType, Action, ErrorMessage, ErrorCode) values (:1,:2,:3,:4,:5)";
			
			Cmd.Bind(":1", id);
            Cmd.Bind(":2", objectType);
            Cmd.Bind(":3", action);
            Cmd.Bind(":4", message);
            Cmd.Bind(":5", errorCode);

            try
            {
                Cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("addToErrorList-replace", e);
            }
        }

        public static void clearErrorList(SQLite.SQLiteConnection conn)
        {
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            // Removes every row but keeps the table. A failure, for example a missing table, is
            // only logged.
            Cmd.CommandText = "Delete from ErrorList_vod";
            try
            {
                Cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                SeltaVo.Service.Logger.WriteException("clearErrorList", e);
            }
        }

        public static int getErrorCount(SQLite.SQLiteConnection conn)
        {
            // Counts all rows in the error table; 0 also comes back when the count fails.
            return getRecordsCount(conn, "ErrorList_vod");
        }

        /// <summary>
        /// The caller's member name is filled in by the compiler attribute and used only as a log
        /// prefix. tableName is placed into the SQL as given.
        /// </summary>
        public static int getRecordsCount(SQLite.SQLiteConnection conn, string tableName, [CallerMemberName] string methodName = null)
        {
            int errorCount = 0;
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            Cmd.CommandText = "Select count(*) from " + tableName;
            try
            {
                using (SQLiteDataReader sr = Cmd.ExecuteReader(false))
                {
                    if (sr.Read())
                    {
                        // count(*) always returns one row, so the result is 0 only for an empty
                        // table or a failure that was logged.
                        errorCount = Convert.ToInt32(sr.Val(0));
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException($"{methodName}::getRecordsCount::{tableName}", e);
            }
            return errorCount;
        }

        public static void updateUserInfo(GetUserInfoResult user)
        {
            //Save User Info
            string serializedUserInfo = SerializeUtility.MetaSerializeJson(user);
            // Saves the JSON-serialized user info into the row whose User matches user.userName,
            // ignoring case. No row is inserted when none matches, and the debug line is logged
            // either way.
            string tbl = ConstantsAPI.TBL_USER_INFO;
            try
            {
                var Cmd = DbConnectionProvider.SqliteConn.CreateCommand();
                Cmd.CommandText = "update " + tbl + " SET Data=:1 WHERE User=:2 COLLATE NOCASE";
                Cmd.Bind(":1", serializedUserInfo);
                Cmd.Bind(":2", user.userName);
                Cmd.ExecuteNonQuery();

                Logger.Debug("updateUserInfo", "update GetUserInfoResult for " + user.userName);
            }
            catch (Exception ex)
            {
                SeltaVo.Service.Logger.WriteException("updateUserInfo", ex);
            }
        }

        public static bool IsFieldDefinedInTable(string tableName, string fieldName)
        {
            // Always checks through the provider's shared connection, whatever connection the
            // caller is using.
            return IsFieldDefinedInTable(DbConnectionProvider.SqliteConn, tableName, fieldName);
        }

        public static bool IsFieldDefinedInTable(SQLite.SQLiteConnection conn, string tableName, string fieldName)
        {
            // Null or empty arguments return false without querying.
            if (conn == null) return false;
            if (string.IsNullOrEmpty(tableName)) return false;
            if (string.IsNullOrEmpty(fieldName)) return false;

            bool fieldExists = false;
            SQLiteCommand Cmd = conn.CreateCommand();
            try
            {
                Cmd.CommandText = string.Format("PRAGMA TABLE_INFO({0})", tableName);

                using (SQLiteDataReader sr = Cmd.ExecuteReader(false))
                {
                    while (sr.Read())
                    {
                        if (!sr.IsDBNull(1))
                        {
                            // The comparison ignores case, because SQLite column names are
                            // case-insensitive.
                            if (sr.ValString(1).Equals(fieldName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                fieldExists = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("IsFieldDefinedInTable", e);
            }
            finally
            {
                Cmd.Dispose();
            }

            return fieldExists;
        }

        public static bool IsIndexDefinedInTable(SQLite.SQLiteConnection conn, string tableName, string indexName)
        {
            if (conn == null) return false;
            if (string.IsNullOrEmpty(tableName)) return false;
            if (string.IsNullOrEmpty(indexName)) return false;

            bool indexExists = false;

            // A missing table makes this return true, so callers that create an index only when it
            // is absent do nothing for such a table.
            if (!IsTableExisting(conn, tableName)) return true;

            SQLiteCommand Cmd = conn.CreateCommand();
            try
            {
                Cmd.CommandText = string.Format("PRAGMA index_list({0})", tableName);

                using (SQLiteDataReader sr = Cmd.ExecuteReader(false))
                {
                    while (sr.Read())
                    {
                        if (!sr.IsDBNull(1))
                        {
                            if (sr.ValString(1).Equals(indexName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                indexExists = true;
                                break;
                            }
                        }
                    }
                }   
            }
            catch (Exception e)
            {
                Logger.WriteException("IsFieldDefinedInTable", e);
            }

            return indexExists;
        }

        public static bool IsTableExisting(SQLite.SQLiteConnection conn, string tableName)
        {
            // Matches tbl_name exactly with SQLite's default case-sensitive comparison. There is
            // no try, so query errors reach the caller.
            var Cmd = conn.CreateCommand();
            Cmd.CommandText = "select name from SQLITE_MASTER where (tbl_name = :1) and type ='table'";
            Cmd.Bind(":1", tableName);
            
            // The using block disposes the reader even on the early return.
            using (SQLiteDataReader sr = Cmd.ExecuteReader(false))
            {
                if (sr.Read())
                {
                    return true;
                }
            }
            return false;
        }

       

        public static void deleteAccounts(List<string> accountIds)
        {
            // An empty list returns here, before the IN list would be built with nothing in it.
            if (accountIds.Count == 0)
                return;

            var metadataProvider = MetadataProvider;
            // Uses a fresh connection and one transaction for every delete below.
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                SQLiteCommand Cmd = new SQLiteCommand(conn);
                conn.BeginTransaction();

                StringBuilder accountIdList = new StringBuilder();

                foreach (var accountId in accountIds)
                {
                    if (accountIdList.Length > 0)
                        accountIdList.Append(",");
                    // Each id is quoted and its single quotes are doubled. For example, ids a1 and
                    // o'b give 'a1','o''b'. A null id adds nothing between the quotes, giving ''.
                    accountIdList.Append("'").Append(accountId?.Replace("'", "''")).Append("'");
                }

                try
                {
                    //delete the account
                    Cmd.CommandText = "DELETE from account__v where Id in (" + accountIdList.ToString() + ")";
                    Cmd.ExecuteNonQuery();

                    //delete the account from the update log
                    Cmd.CommandText = "DELETE from UpdateLog_vod where Id in (" + accountIdList.ToString() + ")";
                    Cmd.ExecuteNonQuery();

                    //delete the account from the add log
                    Cmd.CommandText = "DELETE from AddLog_vod where Id in (" + accountIdList.ToString() + ")";
                    Cmd.ExecuteNonQuery();


                    //Delete Cascade delete objects
                    var result = metadataProvider.GetDescribeObjectResult(ConstantsAPI.OBJ_ACCOUNT);
                    // When account metadata is missing, only the account rows and their own log
                    // entries are removed.
                    if (result != null)
                    {
                        var Cmd2 = new SQLiteCommand(conn);
                        // For each child relationship marked cascade-delete whose table exists,
                        // the child ids are read first so their log rows can be removed, and then
                        // the child rows are deleted by their account field.
                        foreach (var child in result.ChildRelationships)
                        {
                            if (!child.HasCascadeDelete || !MetadataDbService.DoesTableExist(child.ChildObject, conn))
                                continue;

                            // Cmd's reader stays open while Cmd2 runs the log deletes, so both
                            // commands are active on the same connection.
                            Cmd.CommandText = $"Select Id from {child.ChildObject} where {child.Field} in ({accountIdList.ToString()})";
                            try
                            {
                                using (SQLiteDataReader sr = Cmd.ExecuteReader(false))
                                {
                                    StringBuilder idsToDelete = new StringBuilder();
                                    while (sr.Read())
                                    {
                                        if (idsToDelete.Length > 0)
                                            idsToDelete.Append(",");

                                        idsToDelete.Append("'").Append(sr.ValString(0)?.Replace("'", "''")).Append("'");
                                    }

                                    Cmd2.CommandText = "Delete from UpdateLog_vod where Id in (" + idsToDelete.ToString() + ")";
                                    Cmd2.ExecuteNonQuery();

                                    Cmd2.CommandText = "Delete from AddLog_vod where Id in (" + idsToDelete.ToString() + ")";
                                    Cmd2.ExecuteNonQuery();
                                }
                            }
                            catch (Exception e)
                            { Logger.WriteException("del", e); }

                            Cmd.CommandText = $"DELETE from {child.ChildObject} where {child.Field} in ({accountIdList.ToString()})";
                            Logger.Debug("SQL", Cmd.CommandText);
                            // This delete has no local catch. If it fails, control jumps to the
                            // outer catch, the remaining children are skipped, and the commit
                            // below still runs.
                            Cmd.ExecuteNonQuery();
                        }


                        // The territory-loader and call-cycle entries are handled the same way,
                        // with log rows deleted one id at a time. Failures of their final deletes
                        // are ignored.
                        Cmd.CommandText = "Select Id from account_territory_loader__v where account__v in (" + accountIdList.ToString() + ")";
                        try
                        {
                            using (SQLiteDataReader sr = Cmd.ExecuteReader(false))
                            {
                                if (sr != null)
                                {
                                    while (sr.Read())
                                    {
                                        string id = sr.ValString(0)?.Replace("'", "''");
                                        Cmd2.CommandText = "Delete from UpdateLog_vod where Id='" + id + "'";
                                        Cmd2.ExecuteNonQuery();

                                        Cmd2.CommandText = "Delete from AddLog_vod where Id='" + id + "'";
                                        Cmd2.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        catch (Exception e) { Logger.WriteException("del", e); }

                        Cmd.CommandText = "DELETE from account_territory_loader__v where account__v in (" + accountIdList.ToString() + ")";
                        Logger.Debug("SQL", Cmd.CommandText);
                        try
                        {
                            Cmd.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                        }

                        Cmd.CommandText = "Select Id from call_cycle_entry__v where account__v in (" + accountIdList.ToString() + ")";
                        try
                        {
                            using (SQLiteDataReader sr = Cmd.ExecuteReader(false))
                            {
                                if (sr != null)
                                {
                                    while (sr.Read())
                                    {
                                        string id = sr.ValString(0)?.Replace("'", "''");
                                        Cmd2.CommandText = "Delete from UpdateLog_vod where Id='" + id + "'";
                                        Cmd2.ExecuteNonQuery();

                                        Cmd2.CommandText = "Delete from AddLog_vod where Id='" + id + "'";
                                        Cmd2.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        catch (Exception e) { Logger.WriteException("del", e); }

                        Cmd.CommandText = "DELETE from call_cycle_entry__v where account__v in (" + accountIdList.ToString() + ")";
                        Logger.Debug("SQL", Cmd.CommandText);
                        try
                        {
                            Cmd.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("deleteAccount", e);
                }
                finally
                {
                    try
                    {
                        // The commit runs in finally, so statements that succeeded before an
                        // exception are still committed. A commit failure is written to the
                        // activity log.
                        conn.Commit();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("deleteAccounts", e);
                        ActivityLog.updateActionLog("Delete Accounts", "", e.Message, ActivityLog.logid.GENERAL_EXCEPTION_ERROR);
                    }
                }
            }
        }

        public static string getMobileId(string sObjectType, string id)
        {
            // Uses the provider's shared connection.
            return getMobileId(sObjectType, id, DbConnectionProvider.SqliteConn);
        }

        public static string getMobileId(string sObjectType, string id, SQLiteConnection conn)
        {
            string retVal = null;
            SQLiteCommand Cmd = new SQLiteCommand(conn);
            // Ids longer than the server-id length may be local ids. When the object has a mobile
            // id column, the query then matches either Id or the mobile id column, so both forms
            // resolve.
            if (!string.IsNullOrEmpty(id) && id.Length > ConstantsUtilities.SF_SMARTID_LENGTH && MetadataProvider.DoesFieldExist(sObjectType, ConstantsAPI.FLD_MOBILEID))
            {
                Cmd.CommandText = $"Select {ConstantsAPI.FLD_MOBILEID} from {sObjectType} where {ConstantsAPI.FLD_ID} = :1 or {ConstantsAPI.FLD_MOBILEID} = :1"; 
            }
            else
            {
                // This branch still selects the mobile id column. If the object lacks it, the
                // query fails, the error is logged and null is returned.
                Cmd.CommandText = $"Select {ConstantsAPI.FLD_MOBILEID} from {sObjectType} where {ConstantsAPI.FLD_ID} = :1";
            }
            Cmd.Bind(":1", id);

            SQLiteDataReader sr = null;

            try
            {
                sr = Cmd.ExecuteReader(false);
                if (sr.Read())
                {
                    // Returns null when no row matches, when the stored value is NULL, or when the
                    // query failed.
                    retVal = sr.IsDBNull(0) ? null : sr.ValString(0);
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("getMobileId", e);
            }
            finally
            {
                Cmd.VDispose(sr);
            }

            return retVal;
        }

        public static bool DeleteTables(SQLiteCommand command, List<string> tableNames)
        {
            // There is no try, so the first failing DROP stops the loop and the exception reaches
            // the caller. Tables not yet reached are kept.
            foreach (string table in tableNames)
            {
                command.CommandText = "DROP TABLE IF EXISTS " + table;
                command.ExecuteNonQuery();
                SeltaVo.Service.Logger.Debug("delete table", command.CommandText);
            }
            // The result is true whenever the method returns at all.
            return true;
        }

        public static string doIntegrityCheck()
        {
            // integrity_check returns "ok" as its first row on a healthy database, or the first
            // problem found. "notok" marks a failed query, and "ok" stays if no row comes back.
            string result = "ok";

            SQLiteCommand Cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            Cmd.CommandText = "Pragma integrity_check";

            SQLiteDataReader sr = null;
            try
            {
                sr = Cmd.ExecuteReader(false);
                if (sr.Read())
                {
                    if (!sr.IsDBNull(0))
                        result = sr.ValString(0);
                }
            }
            catch (Exception)
            {
                result = "notok";
            }
            finally
            {
                Cmd.VDispose(sr);
            }


            return result;
        }

        public static string DoAnalyticsIntegrityCheck()
        {
            string result = "ok";

            // A null third connection, or an exception while getting it, gives "notok" before any
            // query is made.
            try
            {
                if (DbConnectionProvider.SqliteConn3 == null)
                    return "notok";
            }
            catch (Exception ex)
            {
                return "notok";
            }

            SQLiteCommand Cmd = DbConnectionProvider.SqliteConn3.CreateCommand();
            Cmd.CommandText = "Pragma integrity_check";

            SQLiteDataReader sr = null;
            try
            {
                sr = Cmd.ExecuteReader(false);
                if (sr.Read())
                {
                    if (!sr.IsDBNull(0))
                        result = sr.ValString(0);
                }
            }
            catch (Exception)
            {
                result = "notok";
            }
            finally
            {
                Cmd.VDispose(sr);
            }


            return result;
        }

        public static async Task<bool> CommitChanges()
        {
            IMetadataDbService metadataDbService = MetadataDbService;
            bool retVal = false;
            // One transaction covers every table in ParseUtils.Synced and ParseUtils.Refreshed.
            // Any exception rolls back all of them.
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                conn.BeginTransaction();
                try
                {
                    SQLiteCommand Cmd = conn.CreateCommand();
                    var metadataProvider = MetadataProvider;
                    foreach (string table in ParseUtils.Synced)
                    {
                        // Metadata is looked up by the object name derived from the table's safe
                        // name. If none is found, result is null and the access below throws,
                        // which rolls back the whole commit.
                        var result = metadataProvider.GetDescribeObjectResult(metadataProvider.GetObjectNameFromSafeName(table));
                        StringBuilder replaceIntoStmt = new StringBuilder("Replace into ");
                        replaceIntoStmt.Append(table).Append(" (");
                        StringBuilder selectStmt = new StringBuilder("Select ");
                        bool first = true;

                        // Builds matching column lists for both statements. For fields a and b the
                        // result is Replace into t (a,b, IsNew_vod, IsChanged_vod) Select a,b,
                        // IsNew_vod, IsChanged_vod from t_b, using the escaped names.
                        foreach (var field in result.Fields)
                        {
                            if (first)
                                first = false;
                            else
                            {
                                replaceIntoStmt.Append(",");
                                selectStmt.Append(",");
                            }
                            replaceIntoStmt.Append(DBUtils.Esc(field.Name));
                            selectStmt.Append(DBUtils.Esc(field.Name));
                        }
                        replaceIntoStmt.Append(", IsNew_vod, IsChanged_vod");
                        selectStmt.Append(", IsNew_vod, IsChanged_vod");

                        // object_type__v also carries name__v, which is not in its metadata field
                        // list.
                        if (table.Equals("object_type__v"))
                        {
                            replaceIntoStmt.Append(", name__v");
                            selectStmt.Append(", name__v");
                        }

                        selectStmt.Append(" from ").Append(table).Append("_b ");
                        // The IsDeleted filter is used only when the staging table has that
                        // column; otherwise every staged row is copied.
                        bool deletedExists = conn.DoesTableColumnExist(table + "_b", ConstantsAPI.FLD_ISDELETED);
                        if (deletedExists)
                            selectStmt.Append("Where IsDeleted!='true'");

                        replaceIntoStmt.Append(") ").Append(selectStmt.ToString());
                        Cmd.CommandText = replaceIntoStmt.ToString();
                        Logger.Debug("SQL", Cmd.CommandText);
                        // REPLACE overwrites any live row with the same key, so staged rows win
                        // over local ones.
                        Cmd.ExecuteNonQuery();

                        // Runs before staging is cleared, because it reads the staged deletions to
                        // remove attachment files.
                        await BeforeDeleteProcess(table, conn);

                        StringBuilder delStmt = new StringBuilder("Delete from ");
                        delStmt.Append(table).Append(" Where Id in (");
                        bool hasMobileId = metadataProvider.DoesFieldExist(table, ConstantsAPI.FLD_MOBILEID);
                        // Besides rows flagged as deleted, rows whose Id equals a staged mobile id
                        // are deleted. For example, live row M1 with staged row S1 (mobile_id__v
                        // M1, IsDeleted 'false') leaves only S1.
                        if (deletedExists && hasMobileId)
                        {
                            delStmt.Append("Select Id from ").Append(table).Append("_b where IsDeleted='true' Union Select mobile_id__v from ");
                            delStmt.Append(table).Append("_b where IsDeleted='false' and mobile_id__v!=''");
                        }
                        else if (deletedExists)
                        {
                            delStmt.Append("Select Id from ").Append(table).Append("_b where IsDeleted='true'");
                        }
                        // Without an IsDeleted column the list is "()", and the delete removes
                        // nothing.
                        delStmt.Append(")");
                        Cmd.CommandText = delStmt.ToString();
                        Logger.Debug("SQL", Cmd.CommandText);
                        Cmd.ExecuteNonQuery();

                        if (deletedExists)
                        {
                            // Removes the DeletedObjects entries of the rows just deleted.
                            delStmt = new StringBuilder("Delete from DeletedObjects Where Id in (");
                            delStmt.Append("Select Id from ").Append(table).Append("_b where IsDeleted='true')");
                            Cmd.CommandText = delStmt.ToString();
                            Logger.Debug("SQL", Cmd.CommandText);
                            Cmd.ExecuteNonQuery();
                        }
                        Cmd.CommandText = delStmt.ToString();
                        Logger.Debug("SQL", Cmd.CommandText);
                        Cmd.ExecuteNonQuery();

                        //delete all from temp
                        Cmd.CommandText = "Delete from " + table + "_b";
                        Cmd.ExecuteNonQuery();
                    }

                    foreach (string table in ParseUtils.Refreshed)
                    {
                        // A refreshed table is replaced by its staging copy only when that copy
                        // exists; otherwise the live table is left as it is.
                        if (metadataDbService.DoesTableExist(table + "_b", conn))
                        {
                            // Replace is not sufficient for tables with changing columns (page layout)
                            // Drop original and set both the schema and data at once
                            Cmd.CommandText = "DROP TABLE IF EXISTS " + table;
                            Cmd.ExecuteNonQuery();

                            Cmd.CommandText = "ALTER TABLE " + table + "_b RENAME TO " + table;
                            Cmd.ExecuteNonQuery();
                            Logger.Debug("swap tables", Cmd.CommandText);
                        }
                    }


                    conn.Commit();
                    retVal = true;
                }
                catch (Exception e)
                {
                    try
                    {
                        conn.Rollback();
                    }
                    catch (Exception e1)
                    {
                        ;
                    }
                    Logger.WriteException("CommitChanges", e);
                    // Writes the failure to the activity log under the current sync id with the
                    // apply-change error code.
                    ActivityLog.updateActionLog("SyncError", "", $"Error Executing changes. {e.Message}", CommFunc.SyncId, "", "", "", "",ActivityLog.logid.APPLYCHANGE_ERROR);
                    retVal = false;
                }
                finally
                {
                    // Sets DownloadSuccessful only after a successful commit; it is never reset to
                    // false here.
                    if (CommFunc.SyncStats != null && retVal)
                        CommFunc.SyncStats.DownloadSuccessful = true;
                }
            }

            return retVal;
        }

        public static bool CommitAccountAnalyticsChanges()
        {
            // Commits and also stores the analytics timestamp.
            return CommitAccountAnalyticsChanges(true);
        }
        
        public static bool CommitAccountAnalyticsChanges(bool bUpdateTS)
        {
            var metadataProvider = MetadataProvider;
            bool success = true;
            // The main and analytics databases each get their own connection and transaction. Both
            // are committed or both rolled back, in the finally and catch below.
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                conn.BeginTransaction();
                using (SQLiteConnection analyticsConn = DbFunc.NewAnalyticsDbConn)
                {
                    analyticsConn.BeginTransaction();
                    try
                    {
                        // Handle the tables in the main DB first
                        String[] BenTablesInMainDB = new String[2] { "benefit_design_line__v", "benefit_design__v" };
                        SQLiteCommand Cmd = conn.CreateCommand();
                        foreach (string table in BenTablesInMainDB)
                        {
                            var result = metadataProvider.GetDescribeObjectResult(table);
                            // A table is skipped when it has no metadata or when its staging table
                            // is missing on the provider's shared connection.
                            if (result == null || !MetadataDbService.DoesTableExist(table + "_b")) continue;

                            StringBuilder replaceIntoStmt = new StringBuilder("Replace into ");
                            replaceIntoStmt.Append(table).Append(" (");
                            StringBuilder selectStmt = new StringBuilder("Select ");
                            bool first = true;

                            foreach (var field in result.Fields)
                            {
                                if (first)
                                    first = false;
                                else
                                {
                                    replaceIntoStmt.Append(",");
                                    selectStmt.Append(",");
                                }
                                replaceIntoStmt.Append(DBUtils.Esc(field.Name));
                                selectStmt.Append(DBUtils.Esc(field.Name));
                            }
                            replaceIntoStmt.Append(", IsNew_vod, IsChanged_vod");
                            selectStmt.Append(", IsNew_vod, IsChanged_vod");

                            selectStmt.Append(" from ").Append(table).Append("_b ");
                            // Here the IsDeleted check comes from metadata, not from the staging
                            // table's columns. Only rows whose IsDeleted is exactly 'false' are
                            // copied.
                            bool deletedExists = metadataProvider.DoesFieldExist(table, ConstantsAPI.FLD_ISDELETED);
                            if (deletedExists)
                                selectStmt.Append("Where IsDeleted='false'");

                            replaceIntoStmt.Append(") ").Append(selectStmt.ToString());
                            Cmd.CommandText = replaceIntoStmt.ToString();
                            Logger.Debug("SQL", Cmd.CommandText);
                            Cmd.ExecuteNonQuery();

                            StringBuilder delStmt = new StringBuilder("Delete from ");
                            delStmt.Append(table).Append(" Where Id in (");
                            bool hasMobileId = metadataProvider.DoesFieldExist(table, ConstantsAPI.FLD_MOBILEID);
                            // The same mobile-id rule as the main commit: a live row stored under
                            // a staged record's mobile id is deleted once the server copy has
                            // replaced it.
                            if (deletedExists && hasMobileId)
                            {
                                delStmt.Append("Select Id from ").Append(table).Append("_b where IsDeleted='true' Union Select mobile_id__v from ");
                                delStmt.Append(table).Append("_b where IsDeleted='false' and mobile_id__v!=''");
                            }
                            else if (deletedExists)
                            {
                                delStmt.Append("Select Id from ").Append(table).Append("_b where IsDeleted='true'");
                            }
                            delStmt.Append(")");
                            Cmd.CommandText = delStmt.ToString();
                            Logger.Debug("SQL", Cmd.CommandText);
                            Cmd.ExecuteNonQuery();

                            if (deletedExists)
                            {
                                delStmt = new StringBuilder("Delete from DeletedObjects Where Id in (");
                                delStmt.Append("Select Id from ").Append(table).Append("_b where IsDeleted='true')");
                                Cmd.CommandText = delStmt.ToString();
                                Logger.Debug("SQL", Cmd.CommandText);
                                Cmd.ExecuteNonQuery();
                            }
                            Cmd.CommandText = delStmt.ToString();
                            Logger.Debug("SQL", Cmd.CommandText);
                            Cmd.ExecuteNonQuery();

                            //delete all from temp
                            Cmd.CommandText = "Delete from " + table + "_b";
                            Cmd.ExecuteNonQuery();
                        }

                        Cmd.Dispose();
                        Cmd = analyticsConn.CreateCommand();
                        List<string> tableNames = new List<string>();
                        // In LIKE, '_' matches any single character, so every table name that ends
                        // in b after at least one other character is selected. A failed query
                        // leaves the list empty.
                        Cmd.CommandText = "Select name from sqlite_master where type = 'table' and name like '%_b'";
                        try
                        {
                            using (SQLiteDataReader sr = Cmd.ExecuteReader(false))
                            {
                                while (sr.Read())
                                {
                                    tableNames.Add(sr.ValString(0));
                                }
                            }
                        }
                        catch (Exception e) { }
                        foreach (string baTable in tableNames)
                        {
                            // Drops the last two characters to get the live name; for example,
                            // sales_b becomes sales.
                            string table = baTable.Substring(0, baTable.Length - 2);
                            if (MetadataDbService.DoesTableExist(table, analyticsConn))
                            {
                                StringBuilder replaceIntoStmt = new StringBuilder("Replace into ");
                                replaceIntoStmt.Append(table).Append(" (");
                                StringBuilder selectStmt = new StringBuilder("Select ");

                                // Use the pragma table_info so we don't have to worry about table defs being different on each side
                                Cmd.CommandText = "pragma TABLE_INFO(" + table + ")";
                                List<string> fieldsInTable = new List<string>();
                                try
                                {
                                    using (SQLiteDataReader sr = Cmd.ExecuteReader(false))
                                    {
                                        while (sr.Read())
                                        {
                                            fieldsInTable.Add(sr.ValString(1));
                                        }
                                    }
                                }
                                catch (Exception e) { }

                                bool first = true;
                                foreach (var field in fieldsInTable)
                                {
                                    if (first)
                                        first = false;
                                    else
                                    {
                                        replaceIntoStmt.Append(",");
                                        selectStmt.Append(",");
                                    }
                                    replaceIntoStmt.Append(DBUtils.Esc(field));
                                    selectStmt.Append(DBUtils.Esc(field));
                                }
                                selectStmt.Append(" from ").Append(baTable);
                                replaceIntoStmt.Append(") ").Append(selectStmt.ToString());
                                Cmd.CommandText = replaceIntoStmt.ToString();
                                Logger.Debug("SQL", Cmd.CommandText);
                                Cmd.ExecuteNonQuery();

                                // After the merge the staging table is dropped; when no live table
                                // exists, the staging table is renamed instead.
                                Cmd.CommandText = "Drop table " + baTable;
                                Cmd.ExecuteNonQuery();
                            }
                            else
                            {
                                Cmd.CommandText = "ALTER TABLE " + baTable + " RENAME TO " + table;
                                Cmd.ExecuteNonQuery();
                            }
                        }
                        Cmd.Dispose();

                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CommitAnalyticsChanges", e);
                        ActivityLog.updateActionLog("SyncError", "", $"Error committing Account Analytics changes. {e.Message}", CommFunc.SyncId, "", "", "", "", ActivityLog.logid.ANALYTICS_APPLYCHANGE_ERROR);
                        try
                        {
                            // Both rollbacks are tried separately, so a failure in one does not
                            // stop the other.
                            conn.Rollback();
                        }
                        catch (Exception e1)
                        {
                            ;
                        }
                        try
                        {
                            analyticsConn.Rollback();
                        }
                        catch (Exception e1)
                        {
                            ;
                        }

                        success = false;
                        // Returning from the catch still runs finally, but success is false there,
                        // so nothing is committed.
                        return false;
                    }
                    finally
                    {
                        // This block commits only when the merge above succeeded. A commit
                        // failure is logged and the method then returns false.
                        if (success)
                        try
                        {
                            if (bUpdateTS)
                            {
                                // The timestamp is written inside the analytics transaction, so it
                                // is saved only together with the merged data.
                                ParseUtils.updateAnalyticsTimestamp(analyticsConn, ParseUtils.Timestamp);
                            }
                            // The main database commits first. If the analytics commit then fails,
                            // the main changes stay committed and false is returned.
                            conn.Commit();
                            analyticsConn.Commit();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("CommitAccountAnalyticsChanges", e);
                            ActivityLog.updateActionLog("SyncError", "", $"Error, Commit Analytics Changes failed. {e.StackTrace}", CommFunc.SyncId, "", "", "", "", ActivityLog.logid.GENERAL_EXCEPTION_ERROR);
                            success = false;
                        }
                    }
                }
            }
            // This returns false when the merge or a commit in finally failed.
            return success;
        }

        public static void updateAccountTerritories(Dictionary<string, string> results)
        {
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                conn.BeginTransaction();
                SQLiteCommand Cmd = conn.CreateCommand();
                try
                {
                    // A null map clears territory_test__v on every account.
                    if (results == null)
                    {
                        Cmd.CommandText = "Update account__v set territory_test__v=''";
                        try
                        {
                            Cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("updateAccountTerritories", e);
                        }
                    }
                    else
                    {
                        // Each map key is matched against Id, and also against the mobile id
                        // column when the account has one, so local and server ids both work.
                        if (MetadataProvider.DoesFieldExist(ConstantsAPI.OBJ_ACCOUNT, ConstantsAPI.FLD_MOBILEID))
                            Cmd.CommandText = $"Update account__v set territory_test__v=:1 where {ConstantsAPI.FLD_ID}=:2 or {ConstantsAPI.FLD_MOBILEID}=:2";
                        else
                            Cmd.CommandText = $"Update account__v set territory_test__v=:1 where {ConstantsAPI.FLD_ID}=:2";

                        foreach (var result in results)
                        {
                            // Bindings are cleared before each row. A row that fails is logged and
                            // skipped, and all the others are committed together.
                            Cmd.ClearBinding();
                            Cmd.Bind(":1", result.Value);
                            Cmd.Bind(":2", result.Key);
                            try
                            {
                                Cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                Logger.WriteException("updateAccountTerritories", e);
                            }
                        }
                    }
                    conn.Commit();
                }
                catch (Exception e)
                {
                    try
                    {
                        conn.Rollback();
                    }
                    catch (Exception e1)
                    {
                        ;
                    }
                    Logger.WriteException("updateAccountTerritories", e);
                    // Only a failure outside the per-row catches reaches here; it rolls back every
                    // update of this call.
                    ActivityLog.updateActionLog("Error", "", $"Error, Unable to update account territories. {e.StackTrace}", CommFunc.SyncId, "", "", "", "", ActivityLog.logid.GENERAL_EXCEPTION_ERROR);
                }
            }
        }

        public static async Task<bool> CommitChanges2(bool saveTimestamp, bool commitMetadata, HashSet<string> syncedTables,
            HashSet<string> refreshedTables, HashSet<string> attachmentObjectsToDelete, bool commitAnalytics, string userId)
        {
            IMetadataDbService metadataDbService = MetadataDbService;
            bool retVal = false;
            var metadataProvider = MetadataProvider;

            // Uses a locked connection and one transaction for metadata, table merges, swaps,
            // cleanup and the timestamp. An exception rolls all of it back and is recorded only in
            // the activity log.
            using (SQLiteConnectionWithLock conn = DbFunc.NewDBConnWithLock)
            {
                conn.BeginTransaction();
                try
                {
                    SQLiteCommand Cmd = conn.CreateCommand();

                    // replace describe object and layout info early so you don't have to go through all the metadata again.
                    // In theory, if the app gets interrupted, you will never have to go through sync metadata again.
                    if (commitMetadata)
                    {
                        // New describe data replaces the stored rows before any table merge, and
                        // the provider cache is then cleared so later metadata lookups in this
                        // method read the new definitions.
                        if (metadataDbService.DoesTableExist(ConstantsAPI.TBL_DESCRIBEOBJECT_NEW))
                        {
                            Cmd.CommandText = $"Replace into {ConstantsAPI.TBL_DESCRIBEOBJECT} ({ConstantsAPI.FLD_OBJNAME}, {ConstantsAPI.FLD_CRC}, {ConstantsAPI.FLD_DATA}) Select {ConstantsAPI.FLD_OBJNAME}, {ConstantsAPI.FLD_CRC}, {ConstantsAPI.FLD_DATA} from {ConstantsAPI.TBL_DESCRIBEOBJECT_NEW}";
                            Cmd.ExecuteNonQuery();
                        }
                        if (metadataDbService.DoesTableExist(ConstantsAPI.TBL_DESCRIBELAYOUT_NEW))
                        {
                            Cmd.CommandText = $"Replace into {ConstantsAPI.TBL_DESCRIBELAYOUT} ({ConstantsAPI.FLD_OBJNAME}, {ConstantsAPI.FLD_CRC}, {ConstantsAPI.FLD_DATA}) Select {ConstantsAPI.FLD_OBJNAME}, {ConstantsAPI.FLD_CRC}, {ConstantsAPI.FLD_DATA} from {ConstantsAPI.TBL_DESCRIBELAYOUT_NEW}";
                            Cmd.ExecuteNonQuery();
                        }
                        metadataProvider.Clear();
                    }

                    // The settings object is merged and swapped before all other tables and
                    // removed from the caller's sets, so the loops below do not handle it again.
                    if (syncedTables.Contains(ConstantsAPI.OBJ_TORTENEX_SETTINGS))
                    {
                        await ReplaceSyncedTable(conn, Cmd, ConstantsAPI.OBJ_TORTENEX_SETTINGS);
                        syncedTables.Remove(ConstantsAPI.OBJ_TORTENEX_SETTINGS);
                    }

                    if (refreshedTables.Contains(ConstantsAPI.OBJ_TORTENEX_SETTINGS))
                    {
                        SwapRefreshedTable(conn, Cmd, ConstantsAPI.OBJ_TORTENEX_SETTINGS);
                        refreshedTables.Remove(ConstantsAPI.OBJ_TORTENEX_SETTINGS);
                    }
                    
                    //Instead of doing 700 individual queries to DeletedObjects in BeforeDeleteProcess, just one query to delete the attachments that are to be deleted.
                    if (attachmentObjectsToDelete.Count > 0)
                    {
                        // All attachment rows whose object name is in the set are removed with one
                        // IN statement.
                        string deleteAttachmentsInObjsThatGotDeletedStmt =
                            $"DELETE FROM {ConstantsAPI.OBJ_ATTACHMENT} WHERE {ConstantsAPI.FLD_OBJECT_NAME} IN {attachmentObjectsToDelete.ToCommaSeperated()}";
                        conn.Execute(deleteAttachmentsInObjsThatGotDeletedStmt);
                    }

                    foreach (string table in syncedTables)
                    {
                        // A table listed as both synced and refreshed is only swapped in the
                        // refresh loop below.
                        if (refreshedTables.Contains(table))
                        {
                            SeltaVo.Service.Logger.Critical("CommitChanges2", $"Object '{table}' classified as both SYNC and REFRESH; skipping SYNC merge.");
                            continue;
                        }
                        await ReplaceSyncedTable(conn, Cmd, table);
                    }

                    foreach (string table in refreshedTables)
                    {
                        SwapRefreshedTable(conn,Cmd,table);
                    }

                    foreach (string table in ParseUtils.Access)
                    {
                       // Accessible tables that are still missing get a live table, not a staging
                       // table, so later queries find them.
                       if (!metadataDbService.DoesTableExist(table,conn))
                       {
                           //because we didnt sync it here, it should list in the Refreshed tables list, but the projection took a while to get there, so we'll let this happen first.
                           createTable(table, conn, false);
                       }
                    }

                    //Delete tables not in lists
                    Cmd.CommandText = "select name from SQLITE_MASTER where (tbl_name like '%__v' or tbl_name like '%__v_b'" +
                        " or tbl_name like 'Document' or tbl_name like 'ContentDocumentLink'" +
                        " or tbl_name like 'ContentDocument' or tbl_name like 'ContentVersion'" +
                        " or tbl_name like 'Territory' or tbl_name like 'UserTerritory'" +
                        ") and type ='table'";
                    SQLiteDataReader sr = null;
                    var tablesInDB = new List<string>();
                    try
                    {
                        sr = Cmd.ExecuteReader(false);
                        while (sr.Read())
                        {
                            string tableName = sr.ValString(0);
                            tablesInDB.Add(tableName);
                        }
                    }
                    finally
                    {
                        if (sr != null)
                        {
                            sr.Close();
                            sr.Dispose();
                        }
                    }

                    foreach (string table in tablesInDB)
                    {
                        // Names ending in __v_b are staging tables and are skipped. Every other
                        // listed table is dropped when it has no metadata, or when it has metadata
                        // but is not in the accessible set.
                        if (!table.EndsWith("__v_b"))
                        {
                            // Try and determine if we still have access to this table in Vault
                            if (metadataProvider.GetDescribeObjectResult(table,conn) == null)
                            {
                                Cmd.CommandText = $"DROP TABLE {table}";
                                try
                                {
                                    Cmd.ExecuteNonQuery();
                                    ActivityLog.updateActionLog("CommitChanges2", $"Drop Table: {table}", CommFunc.SyncId);
                                }
                                catch (Exception e) { }
                            }
                            else if (!ParseUtils.Access.Contains(table))
                            {
                                Cmd.CommandText = $"DROP TABLE {table}";
                                try
                                {
                                    Cmd.ExecuteNonQuery();
                                    // When access is lost, the table's DescribeObject row is
                                    // deleted and its cache entry cleared as well, so later
                                    // lookups no longer find it. Drop failures are ignored.
                                    Cmd.CommandText = $"Delete from DescribeObject where ObjectName='{table}'";
                                    Cmd.ExecuteNonQuery();
                                    ActivityLog.updateActionLog("Sync", $"Lost Access so drop table {table}", CommFunc.SyncId);
                                }
                                catch (Exception e) { }
                                MetadataProvider.ClearDescribeObjectCache(table);
                            }
                        }
                    }
                    Cmd.Dispose();

                    // The sync timestamp is written in the same transaction, so it is saved only
                    // when the data commit succeeds.
                    if (saveTimestamp)
                        ParseUtils.updateTimestamp(conn, ParseUtils.Timestamp, false);

                    conn.Commit();
                    retVal = true;
                }
                catch (Exception e)
                {
                    try
                    {
                        conn.Rollback();
                    }
                    catch (Exception e1)
                    {
                        ;
                    }
                    retVal = false;
                    ActivityLog.updateActionLog("SyncError", "", $"Error committing changes. {e.Message}", CommFunc.SyncId, "", "", "", "", ActivityLog.logid.APPLYCHANGE_ERROR);
                }

                // Set only after a successful commit.
                if (retVal && CommFunc.SyncStats != null)
                    CommFunc.SyncStats.DownloadSuccessful = true;
            }

            return retVal;
        }

        private static void CheckDBVacuum(SQLiteConnection conn)
        {
            // Logs the free-page count, reads the threshold from the message catalog with "15000"
            // as the default, and vacuums when the count is higher. For example, a threshold of
            // 20000 and a count of 18000 mean no vacuum.
            long freeListCount = getFreeListCount();
            ActivityLog.updateActionLog("Sync", "", "Vod DB has " + freeListCount.ToString() + "k unused space.  ", CommFunc.SyncId);
            string vacuumThreshold = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SYNC_VACUUM_FREECOUNT, MessageCatalogConstants.MSG_CAT_TABLET, "15000");
            int intVacuumThreshold = 15000;
            try { intVacuumThreshold = int.Parse(vacuumThreshold); }
            catch (Exception e) { intVacuumThreshold = 15000; }


            if (freeListCount > intVacuumThreshold)
            {
                ActivityLog.updateActionLog("Sync", "", "Vod DB Performing vacuum.", CommFunc.SyncId);
                vacuumDB();
                ActivityLog.updateActionLog("Sync", "", "Vod vacuum complete. ", CommFunc.SyncId);
            }
        }

        public static void SwapRefreshedTable(SQLiteConnection conn, SQLiteCommand Cmd, string table)
        {
            // Without a staging copy the live table is untouched. Otherwise it is dropped together
            // with its indexes, and the staging table takes its name and schema.
            if (MetadataDbService.DoesTableExist(table + "_b", conn))
            {
                Cmd.CommandText = "DROP TABLE IF EXISTS " + table;
                Cmd.ExecuteNonQuery();

                Cmd.CommandText = "ALTER TABLE " + table + "_b RENAME TO " + table;
                Cmd.ExecuteNonQuery();
                Logger.Debug("swap tables", Cmd.CommandText);
            }
        }

        private static void DeleteUserTerritory(SQLiteConnection conn, SQLiteCommand Cmd, string userId)
        {
            // An empty or null user id deletes nothing. Otherwise every user-territory row for
            // that user is removed, with a parameter bound on the caller's command.
            if (string.IsNullOrEmpty(userId))
                return;

            var userTerritoryObj = ConstantsAPI.OBJ_USER_TERRITORY;
            var userField = ConstantsAPI.FLD_USER;
            Cmd.CommandText = $"Delete from {userTerritoryObj} where {userField} = :1";
            Cmd.Bind(":1", userId);
            Cmd.ExecuteNonQuery();
        }

        private static async Task ReplaceSyncedTable(SQLiteConnectionWithLock conn, SQLiteCommand Cmd, string table)
        {
            var metadataProvider = MetadataProvider;
            // Missing metadata makes result null, and the loop then throws, which aborts and rolls
            // back the calling commit.
            var result = metadataProvider.GetDescribeObjectResult(metadataProvider.GetObjectNameFromSafeName(table));
            StringBuilder replaceIntoStmt = new StringBuilder("Replace into ");
            replaceIntoStmt.Append(table).Append(" (");
            StringBuilder selectStmt = new StringBuilder("Select ");
            bool first = true;

            foreach (var field in result.Fields)
            {
                if (first)
                    first = false;
                else
                {
                    replaceIntoStmt.Append(",");
                    selectStmt.Append(",");
                }
                replaceIntoStmt.Append(DBUtils.Esc(field.Name));
                selectStmt.Append(DBUtils.Esc(field.Name));
            }
            replaceIntoStmt.Append(", IsNew_vod, IsChanged_vod");
            selectStmt.Append(", IsNew_vod, IsChanged_vod");

            if (table.Equals(ConstantsAPI.OBJ_OBJECT_TYPE))
            {
                replaceIntoStmt.Append(", name__v");
                selectStmt.Append(", name__v");
            }

            // Attachments also copy id explicitly, alongside their metadata fields.
            if (table.Equals(ConstantsAPI.OBJ_ATTACHMENT))
            {
                replaceIntoStmt.Append(", id");
                selectStmt.Append(", id");
            }

            selectStmt.Append(" from ").Append(table).Append("_b ");
            bool deletedExists = conn.DoesTableColumnExist(table + "_b", ConstantsAPI.FLD_ISDELETED);
            if (deletedExists)
                selectStmt.Append("Where IsDeleted!='true'");

            replaceIntoStmt.Append(") ").Append(selectStmt.ToString());
            Cmd.CommandText = replaceIntoStmt.ToString();
            Logger.Debug("SQL", Cmd.CommandText);
            Cmd.ExecuteNonQuery();

            await BeforeDeleteProcess(table, conn);

            StringBuilder delStmt = new StringBuilder("Delete from ");
            delStmt.Append(table).Append(" Where Id in (");
            bool hasMobileId = metadataProvider.DoesFieldExist(table, ConstantsAPI.FLD_MOBILEID);
            // Deletes flagged rows, plus live rows stored under the mobile id of a staged record.
            // For example, staged S1 with mobile_id__v M1 removes local row M1.
            if (deletedExists && hasMobileId)
            {
                delStmt.Append("Select Id from ").Append(table).Append("_b where IsDeleted='true' Union Select mobile_id__v from ");
                delStmt.Append(table).Append("_b where IsDeleted='false' and mobile_id__v!=''");
            }
            else if (deletedExists)
            {
                delStmt.Append("Select Id from ").Append(table).Append("_b where IsDeleted='true'");
            }
            delStmt.Append(")");
            Cmd.CommandText = delStmt.ToString();
            Logger.Debug("SQL", Cmd.CommandText);
            Cmd.ExecuteNonQuery();
            
            if (deletedExists)
            {
                delStmt = new StringBuilder("Delete from DeletedObjects Where Id in (");
                delStmt.Append("Select Id from ").Append(table).Append("_b where IsDeleted='true')");
                Cmd.CommandText = delStmt.ToString();
                Logger.Debug("SQL", Cmd.CommandText);
                Cmd.ExecuteNonQuery();

                // Also removes live rows whose own IsDeleted flag is 'true', which are not in the
                // staged deletion list.
                Cmd.CommandText = $"Delete from {table} WHERE IsDeleted = 'true'";
                Cmd.ExecuteNonQuery();
            }

            //delete all from temp
            Cmd.CommandText = "Delete from " + table + "_b";
            Cmd.ExecuteNonQuery();
            
        }

        public static long getFreeListCount()
        {
            long retVal = 0;

            try
            {
                if (DbConnectionProvider.SqliteConn == null) return 0;
            }
            catch (Exception ex)
            {
                return 0;
            }


            SQLiteCommand Cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            Cmd.CommandText = "Pragma freelist_count";

            SQLiteDataReader sr = null;
            try
            {
                sr = Cmd.ExecuteReader(false);
                if (sr.Read())
                {
                    retVal = Convert.ToInt64(sr.Val(0));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Cmd.VDispose(sr);
            }

            return retVal;
        }

        /// <summary>
        /// Attempts to conserve space by cleaning up space that was used by deleted records
        /// NOTE:Requires db connection
        /// </summary>
        public static void vacuumDB()
        {
            try
            {
                // Does nothing when the shared connection is null or cannot be obtained.
                if (DbConnectionProvider.SqliteConn == null) return;
            }
            catch (Exception ex)
            {
                return;
            }


            SQLiteCommand Cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            Cmd.CommandText = "VACUUM";
            try
            {
                // SQLite refuses VACUUM inside an open transaction; that error, like any other, is
                // only logged.
                Cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                SeltaVo.Service.Logger.WriteException("vacuumDB", e);
            }
            finally
            {
                Cmd.Dispose();
            }
        }

        public static bool DeleteAttachment(string attachmentId)
        {
            try
            {
                // A fresh connection is used. The id is trimmed first, and a null id throws inside
                // the try, which returns false.
                using (SQLiteConnection conn = DbFunc.NewDbConn)
                {
                    SQLiteCommand Cmd = conn.CreateCommand();
                    Cmd.CommandText = $"DELETE FROM {ConstantsAPI.OBJ_ATTACHMENT} WHERE {ConstantsAPI.FLD_ATTACHMENTID__SYS} = :1";
                    Cmd.Bind(":1", attachmentId.Trim());
                    Cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                SeltaVo.Service.Logger.WriteException("Error in DeleteAttachmentAsync", ex);
                return false;
            }

            // True even when no row matched.
            return true;
        }

        //this function deletes all of the local objects with the id's and object names from the collection passed in
        public static async Task<bool> deleteObjects(List<string> objectsToDelete, string sObjectName)
        {
            // The ids are placed into an IN clause by ToCommaSeperated, and the object name is
            // joined into the SQL as given.
            string idsToDelete = string.Format(" Where Id in {0}", objectsToDelete.ToCommaSeperated());
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                SQLiteCommand Cmd = conn.CreateCommand();
                Cmd.CommandText = "Delete from " + sObjectName + idsToDelete;

                try
                {
                    Cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Only a failed delete returns false. In that case no attachment content or
                    // report files are removed.
                    return false;
                }

                //If the files exist on disk, remove them
                if (sObjectName == ConstantsAPI.FLD_ATTACHMENT)
                {
                    foreach (string attachmentId in objectsToDelete)
                        ParseUtils.DeleteAttachmentContent(attachmentId);
                }
                else if(sObjectName == ConstantsAPI.OBJ_HTML_REPORT)
                {
                    foreach (string htmlReportId in objectsToDelete)
                        await ParseUtils.DeleteHTMLReport(htmlReportId);
                }
            }
            return true;
        }

        private static void deleteItem(string path)
        {
            try
            {

                // A file is deleted, or else a directory. Directory.Delete without the recursive
                // flag throws on a non-empty directory, and that error is ignored here.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                else if (System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.Delete(path);
                }
            }
            catch
            {
            }
        }

        // If we are about to delete anything, then we need to determine if we need to 
        // remove the attachment content from disk.
        public static async Task BeforeDeleteProcess(string table, SQLiteConnection conn)
        {
            // GATHER UP THE FILES
            if (table.Equals(ConstantsAPI.FLD_ATTACHMENT) || table.Equals(ConstantsAPI.TBL_CONTENTDOCUMENT) ||
                table.Equals(ConstantsAPI.TBL_DOCUMENT_CAP) || table.Equals(ConstantsAPI.OBJ_ANALYTIC_FILES))
            {

                // Runs only for the four listed table names and reads the ids flagged deleted from
                // their staging tables. Only attachment ids lead to content deletion; the other
                // three are read and ignored.
                SQLiteCommand Cmd = conn.CreateCommand();
                Cmd.CommandText = $"Select Id from {table}_b where IsDeleted='true'";
                try
                {
                    using (SQLiteDataReader sr = Cmd.ExecuteReader(false))
                    {
                        while (sr.Read())
                        {
                            string id = sr.ValString(0);
                            if (table.Equals(ConstantsAPI.FLD_ATTACHMENT))
                                ParseUtils.DeleteAttachmentContent(id);
                        }
                        // Returns after one pass. Query failures, such as a missing staging table,
                        // are ignored, and the method has no await, so it completes at once.
                        return;
                    }
                }
                catch (Exception ex) { }
            }
        }

        public static void CreateNewRealTimeSyncTables()
        {
            // All steps share one fresh connection and each handles its own errors, so a failing
            // step does not stop the later ones. The queue table comes first, and the
            // delete-tracking trigger needs DeletedObjects to exist already.
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                createUpdateQueueTable(conn);
                createErrorTransactionTable(conn);
                createSpecialObjectHistoryTable(conn);
                createUploadTransactionHoldingTable(conn);
                MigrateInjectedColumns(conn);
                CheckMobileIdIndices(conn);
                createDeleteTrackingTable(conn);
                createParentObjectColumnOnAttachment(conn);
            }
        }
    }
}
