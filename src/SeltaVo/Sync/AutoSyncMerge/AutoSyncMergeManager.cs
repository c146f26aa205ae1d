/*
 * Merges server-sent auto-sync records into the local SQLite tables on a background task, one
 * completed sync context at a time, oldest first. RunMerge reads a context's rows from
 * AutoSyncDataResponse_vod inside a single transaction and deletes, replaces or updates each
 * target row, mirroring some content types into Active* tables. It commits only while merging is
 * still allowed and no sync is running; it then raises OnDataMergeOccurred, logs per-type counts,
 * deletes the context and its rows, and fetches the next one. The merge lock serializes runs, and
 * SetMergeStatus flips a volatile flag that RunMerge rechecks before each row and before
 * committing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommonServiceLocator;
using Newtonsoft.Json;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Auth;
using SeltaVo.Cache;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Utils;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Sync.AutoSyncMerge
{
    /// <summary>
    /// Class for managing the background merging of auto-sync data into sqlite database.
    /// One just calls StartMergeProcess() to start off a background thread.
    /// </summary>
    public class AutoSyncMergeManager : IAutoSyncMergeManager
    {
        private readonly IActivityLogWrapper _activityLogWrapper;
        /// <summary>
        /// Resolved once, when the instance is created; supplies the field descriptions used to
        /// filter cloud fields and answers whether a type has mobile_id__v.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Held for the whole of RunMerge, so a second StartMergeProcess waits for the running
        /// merge and then rechecks the flags before doing anything.
        /// </summary>
        private object _MergeLock = new object();
        /// <summary>
        /// Volatile because SetMergeStatus writes it from other threads while the merge task reads
        /// it between rows and again just before commit.
        /// </summary>
        private volatile bool _mergeAllowed = true;

        /// <summary>
        /// Receives the set of object type names whose rows were deleted, updated or inserted by a
        /// committed context; defaults to a no-op.
        /// </summary>
        public Action<HashSet<string>> OnDataMergeOccurred { get; set; } = (a) => { };


        /// <summary>
        /// Throws ArgumentNullException when no activity log wrapper is given.
        /// </summary>
        public AutoSyncMergeManager(IActivityLogWrapper activityLogWrapper)
        {
            if (activityLogWrapper == null)
            {
                throw new ArgumentNullException(nameof(activityLogWrapper));
            }

            _activityLogWrapper = activityLogWrapper;
        }

        public void StartMergeProcess()
        {
            // The task is neither awaited nor stored, so the caller returns at once and the merge
            // runs on the thread pool.
            Task task = new Task(() => RunMerge());
            task.Start();
        }

        public void SetMergeStatus(bool Allowed)
        {
            // The flag is written before the shared reset event changes. Setting it false makes a
            // running merge stop at its next row check and roll back the current context.
            _mergeAllowed = Allowed;

            if (Allowed)
            {
                CommFunc.DataMergeAvailResetEvent.Set();
            }
            else
            {
                CommFunc.DataMergeAvailResetEvent.Reset();
            }
        }

        public bool GetMergeSatus()
        {
            return _mergeAllowed;
        }
        /// <summary>
        /// Answers through CustomDocumentVersionRules.IsRetired; a true result skips the row and
        /// stops the context from requesting new media. The id may be null when no local row
        /// exists.
        /// </summary>
        bool IsDocumentRetiredByNewerLocalSave(SQLiteConnection conn, string objectType, string objectId)
        {
            return CustomDocumentVersionRules.IsRetired(conn, objectType, objectId);
        }
        private void RunMerge()
        {
            lock (_MergeLock)
            {
                ICommFuncCallerEx commFunc = ServiceLocator.Current.GetInstance<ICommFuncCallerEx>();
                // Returns without touching the database when merging is paused or a full sync is
                // running.
                if (!_mergeAllowed || commFunc.IsSyncing)
                {
                    return;
                }
                // Null or empty means no completed context is waiting, so the loop below never
                // runs.
                string curContextId = GetNextContextId();
                // Records that the previous pass over the current context failed, giving a failing
                // context exactly one retry before it is dropped.
                bool bConnectionError = false;
                // Collected across all contexts, so the media update on the UI thread is requested
                // at most once per RunMerge.
                bool downloadNewMediaFiles = false;
                while (_mergeAllowed && !string.IsNullOrEmpty(curContextId) && !commFunc.IsSyncing)
                {
                    // Just makes breaking out of the loop easier.
                    bool bNeedsRollbackOrNotMergedTime = false;
                    // The next four flags apply to the current context only and are read after its
                    // connection is closed.
                    bool bNeedsRollbackDueToException = false;
                    bool bNeedsDownloadOfAttachmentOrMedia = false;
                    bool bShouldDownloadNewMedia = false;
                    bool bNeedsMediaSetUpAndDownload = false;
                    // Set only for a busy database, so the wait happens after rollback and
                    // connection disposal rather than while locks are held.
                    bool bNeedsBusyWait = false;

                    // Each context gets its own connection and transaction, so all its writes are
                    // committed or rolled back together.
                    using (SQLiteConnection conn = DbFunc.NewDbConn)
                    {
                        conn.BeginTransaction();
                        SQLiteCommand cmd = conn.CreateCommand();

                        cmd.CommandText = "Select ObjectType, ObjectId, ObjectMobileId, LastModifiedDate, IsDeleted, Details From AutoSyncDataResponse_vod WHERE ContextId = ?";
                        cmd.Bind(curContextId);

                        // These stay null if the reader fails to open; the finally block guards
                        // with ?., and the commit branch is reached only when nothing was caught,
                        // by which point they are set.
                        Dictionary<string, int> recordsDeleted = null;
                        Dictionary<string, int> recordsUpdated = null;

                        Dictionary<string, int> recordsUpdatedOrInserted = null;

                        Dictionary<string, int> recordsDiscarded = null;

                        // Used only for the log line: the first row's type, plus the ids of every
                        // later row of that same type, joined by commas. Rows (account__v a1),
                        // (address__v x), (account__v a2) give "account__v (a1,a2)".
                        string cloudDataObjectType = null;
                        string cloudDataMultipleObjectIds = null;

                        try
                        {
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                int ObjectTypeColIndex = reader.GetOrdinal("ObjectType");
                                int ObjectIdColIndex = reader.GetOrdinal("ObjectId");
                                int ObjectMobileIdColIndex = reader.GetOrdinal("ObjectMobileId");
                                int LastModifiedDateColIndex = reader.GetOrdinal("LastModifiedDate");
                                int IsDeletedColIndex = reader.GetOrdinal("IsDeleted");
                                int DetailsColIndex = reader.GetOrdinal("Details");

                                recordsUpdated = new Dictionary<string, int>();
                                recordsDeleted = new Dictionary<string, int>();

                                recordsUpdatedOrInserted = new Dictionary<string, int>();

                                recordsDiscarded = new Dictionary<string, int>();

                                bool isFirstObject = true;

                                // Process Rows 
                                while (reader.Read())
                                {
                                    // Checked before each row; breaking here marks the context for
                                    // rollback, so it is never half-merged and stays queued.
                                    if (!_mergeAllowed || commFunc.IsSyncing)
                                    {
                                        bNeedsRollbackOrNotMergedTime = true;
                                        break; // Exit out of while loop.
                                    }

                                    string objectType = reader.VGetString(ObjectTypeColIndex);

                                    // Check if there is any attachment need merge
                                    bNeedsDownloadOfAttachmentOrMedia |= objectType == "attachment_field__sys";

                                    string objectId = reader.VGetString(ObjectIdColIndex);
                                    string mobileId = reader.VGetString(ObjectMobileIdColIndex);
                                    bool deleted = reader.VGetStringAsBool(IsDeletedColIndex);

                                    // The ids are gathered before the metadata and validity
                                    // checks, so rows that are later skipped still appear in the
                                    // log.
                                    if (isFirstObject)
                                    {
                                        cloudDataObjectType = objectType;
                                        cloudDataMultipleObjectIds = objectId;
                                    }
                                    else if (objectType == cloudDataObjectType)
                                    {
                                        cloudDataMultipleObjectIds += "," + objectId;
                                    }

                                    isFirstObject = false;

                                    DescribeObjectResult descResult = _metadataProvider.GetDescribeObjectResult(objectType, null);
                                    // Without a describe result the row cannot be mapped to
                                    // columns and is skipped.
                                    if (descResult == null)
                                    {
                                        // Additional safety check. Guards against situation where
                                        // Metadata is not downloaded and because of this, merge cannot
                                        // confirm that we are merging against an object that exists on the device.
                                        continue;
                                    }

                                    string modDate = reader.VGetString(LastModifiedDateColIndex);
                                    string existingObjectId;
                                    bool existingObjectDeleted;
                                    bool fundamentalDelete = false;
                                    // A false result has two meanings: pending deletion in
                                    // DeleteTracking_vod skips the row, while any other false
                                    // (table missing, or a local row whose UploadTimeStamp is not
                                    // older than the cloud date) sets fundamentalDelete, which
                                    // keeps only the id field below.
                                    if (!CheckObjectValid(conn, objectType, objectId, mobileId, modDate, out existingObjectId, out existingObjectDeleted))
                                    {
                                        if (existingObjectDeleted)
                                        {
                                            // On any delete, we don't want to proceed with changes
                                            continue;
                                        }
                                        fundamentalDelete = true;
                                    }

                                    // Checked even when no local row exists, in which case
                                    // existingObjectId is null.
                                    if (IsDocumentRetiredByNewerLocalSave(conn, objectType, existingObjectId))
                                    {
                                        bShouldDownloadNewMedia = true;
                                        continue;
                                    }

                                    if (deleted)
                                    {
                                        // With fundamentalDelete set, a cloud delete is not
                                        // applied and is not counted.
                                        if (!fundamentalDelete) // No need to do deletes when deleting an object fundamentally, as it does not exist
                                        {
                                            // Handle delete
                                            deleteObject(conn, objectType, objectId, mobileId);

                                            if (objectType == "attachment__sys")
                                            {
                                                // Attachment records also have their stored content
                                                // removed by id.
                                                ParseUtils.DeleteAttachmentContent(objectId, null);
                                            }

                                            // Deletes are counted per object type for the change
                                            // notification and the log.
                                            if (recordsDeleted.ContainsKey(objectType))
                                            {
                                                ++recordsDeleted[objectType];
                                            }
                                            else
                                            {
                                                recordsDeleted[objectType] = 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Handle update or insert.

                                        Dictionary<string, string> cloudDataDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.VGetString(DetailsColIndex));

                                        var dictionaryKeys = cloudDataDictionary.Keys.ToList();
                                        var descDict = new Dictionary<string, Field>();
                                        foreach (Field field in descResult.Fields)
                                        {
                                            descDict[field.Name] = field;
                                        }

                                        // Walks a copied key list backwards so keys can be removed
                                        // safely: fields absent from the describe result are
                                        // dropped, and under fundamentalDelete every key except
                                        // "id" is dropped.
                                        for (int i = dictionaryKeys.Count - 1; i >= 0; i--)
                                        {
                                            if (!descDict.ContainsKey(dictionaryKeys[i]) || (fundamentalDelete && dictionaryKeys[i] != "id"))
                                            {
                                                cloudDataDictionary.Remove(dictionaryKeys[i]);
                                            }
                                        }

                                        if (!fundamentalDelete)
                                        {
                                            // Writing an empty UploadTimeStamp when the cloud sent
                                            // none clears any local stamp, and CheckObjectValid
                                            // treats an empty stamp as older than any cloud date,
                                            // so the next cloud change is accepted.
                                            if (DatabaseFunc.IsFieldDefinedInTable(conn, objectType, "UploadTimeStamp")
                                                && !cloudDataDictionary.ContainsKey("UploadTimeStamp"))
                                            {
                                                cloudDataDictionary["UploadTimeStamp"] = string.Empty;
                                            }

                                            if (objectType == "attachment__sys")
                                            {
                                                AttachmentSysFieldToRegularField(cloudDataDictionary);
                                            }

                                            // Runs only for rows whose fields are actually
                                            // written, and inside the same transaction.
                                            MobileTransactionUtils.deleteSpecialObjectHistory(conn, objectId, mobileId);
                                        }

                                        SQLiteCommand insCmd = conn.CreateCommand();

                                        List<string> fieldNames = cloudDataDictionary.Keys.ToList();

                                        // Parameters are bound :1..:N in fieldNames order, which
                                        // is the order in which both command builders number their
                                        // placeholders for the same list.
                                        for (int i = 1; i <= fieldNames.Count; i++)
                                        {
                                            string fieldName = fieldNames[i-1];

                                            insCmd.Bind(":" + i.ToString(), GetFieldValue(cloudDataDictionary[fieldName], descDict.ContainsKey(fieldName) ? descDict[fieldName] : null));
                                        }

                                        // No local row was found, so REPLACE INTO writes the whole
                                        // row; these are counted as "Upserted" in the log.
                                        if (string.IsNullOrEmpty(existingObjectId))
                                        {
                                            insCmd.CommandText = buildReplaceCommandStr(fieldNames, objectType);
                                            if (recordsUpdatedOrInserted.ContainsKey(objectType))
                                            {
                                                ++recordsUpdatedOrInserted[objectType];
                                            }
                                            else
                                            {
                                                recordsUpdatedOrInserted[objectType] = 1;
                                            }
                                            // Only newly inserted accounts get an AccountDelta_vod
                                            // entry; updates to existing accounts do not.
                                            if(objectType == "account__v")
                                            {
                                                // New Accounts require an addition to AccountDelta_vod to cause them to appear
                                                // in account list.
                                                AddNewAccountDelta(conn, cloudDataDictionary, descDict);
                                            }
                                        }
                                        else
                                        {
                                            insCmd.CommandText = buildUpdateCommandStr(fieldNames, objectType, existingObjectId);
                                            // buildUpdateCommandStr numbers the id placeholder
                                            // N+1, one past the field parameters, and the same
                                            // index is bound here. With 3 fields the id is :4.
                                            insCmd.Bind(":" + (fieldNames.Count + 1).ToString(), existingObjectId);

                                            if (recordsUpdated.ContainsKey(objectType))
                                            {
                                                ++recordsUpdated[objectType];
                                            }
                                            else
                                            {
                                                recordsUpdated[objectType] = 1;
                                            }
                                        }
                                        insCmd.ExecuteNonQuery();

                                        // Update Content table
                                        string targetTable = null;
                                        // Only these four content types are mirrored into a
                                        // content table; for every other type targetTable stays
                                        // null and this step is skipped.
                                        switch (objectType)
                                        {
                                            case "clm_presentation__v":
                                                targetTable = "ActivePresentations";
                                                break;
                                            case "clm_presentation_slide__v":
                                                targetTable = "ActiveSlides";
                                                break;
                                            case "documents":
                                                targetTable = "ActiveDocuments";
                                                break;
                                            case "binder_node__sys":
                                                targetTable = "ActiveBinderNodes";
                                                break;
                                        }

                                        if (targetTable.IsSomething())
                                        {
                                            try
                                            {
                                                // Bindings are cleared because the command is
                                                // reused; stale field parameters would otherwise
                                                // stay attached.
                                                insCmd.ClearBinding();
                                                // Existing mirror rows are removed by cloud id and,
                                                // when a mobile id exists, by that id in either id
                                                // or mobile_id__v, before the fresh row is written.
                                                insCmd.CommandText = mobileId.IsSomething()
                                                ? $"DELETE FROM {targetTable} WHERE id = :1 OR id = :2 OR mobile_id__v = :2"
                                                : $"DELETE FROM {targetTable} WHERE id = :1";
                                                insCmd.Bind(":1", objectId);
                                                if (mobileId.IsSomething())
                                                {
                                                    insCmd.Bind(":2", mobileId);
                                                }
                                                insCmd.ExecuteNonQuery();
                                                insCmd.ClearBinding();

                                                // Only the columns the mirror table actually has are
                                                // written, and the placeholders are renumbered from
                                                // :1 for that shorter list.
                                                List<string> targetFieldNames = conn.GetTableInfo(targetTable).Select(x => x.Name).ToList();

                                                List<string> filtedFieldNames = fieldNames.Where(x => targetFieldNames.Contains(x)).ToList();
                                              
                                                for (int i = 1; i <= filtedFieldNames.Count; i++)
                                                {
                                                    string fieldName = filtedFieldNames[i - 1];

                                                    insCmd.Bind(":" + i.ToString(), GetFieldValue(cloudDataDictionary[fieldName], descDict.ContainsKey(fieldName) ? descDict[fieldName] : null));
                                                }

                                                insCmd.CommandText = buildReplaceCommandStr(filtedFieldNames, objectType, targetTable);
                                                insCmd.ExecuteNonQuery();
                                            }
                                            catch (Exception e)
                                            {
                                                // A failure here is only logged; the main write
                                                // above stays part of the transaction and can still
                                                // be committed.
                                                _activityLogWrapper.WriteToActivityLog("InternalError", "AutoSyncMergeManager", $"Sqlite error in Merging CLM content- {e}", "", "", "", "", "", (ActivityLog.logid)(-1));
                                            }
                                            // Set even if the mirror write failed, so media setup
                                            // is still requested for this context.
                                            bNeedsMediaSetUpAndDownload = true;
                                        }
                                    }
                                }
                            }           
                        }
                        catch (SQLiteException ess)
                        {
                            bNeedsRollbackDueToException = true;
                            // Busy errors clear bConnectionError, so the retry allowance below is
                            // given again every time; a busy context is retried after each
                            // 20-second wait for as long as merging is allowed.
                            if (ess.Result == SQLite3.Result.Busy)
                            {
                                // Sets bConnectionError to false.
                                bConnectionError = false; // Suppress exception in this case.
                                bNeedsBusyWait = true; // Wait after the rollback and connection close, so no locks are held while waiting.
                            }
                            else
                            {
                                // Other SQLite errors are written to the exception log; a busy
                                // error is recorded only in the activity log below.
                                Logger.WriteException("AutoSyncMergeManager RunMerge Processing Rows", ess);
                            }
                            _activityLogWrapper.WriteToActivityLog("InternalError", "AutoSyncMergeManager", $"Sqlite error in RunMerge - {ess}", "", "", "", "", "", (ActivityLog.logid)(-1));
                        }
                        catch (Exception exx)
                        {
                            bNeedsRollbackDueToException = true;
                            Logger.WriteException("AutoSyncMergeManager RunMerge Processing Rows", exx);
                            _activityLogWrapper.WriteToActivityLog("InternalError", "AutoSyncMergeManager", $"Error in RunMerge - {exx}", "", "", "", "", "", (ActivityLog.logid)(-1));
                        }
                        finally
                        {
                            // Invalidate cached info for the account "attachment count" display.
                            // We "always" do this in case an Account is being deleted, for example.
                            if (recordsDeleted?.ContainsKey("account__v") == true
                                || recordsUpdatedOrInserted?.ContainsKey("account__v") == true)
                            {
                                InvalidateAccountCacheing();
                            }

                            // Any exception or interruption discards every write of this context.
                            if (bNeedsRollbackDueToException || bNeedsRollbackOrNotMergedTime)
                            {
                                conn.Rollback();
                            }
                            else
                            {
                                // The flags are read again because a pause or sync may have begun
                                // after the last row was read.
                                if (_mergeAllowed && !commFunc.IsSyncing)
                                {
                                    conn.Commit();

                                    HashSet<string> changedObjects = new HashSet<string>();
                                    changedObjects.UnionWith(recordsDeleted.Keys);
                                    changedObjects.UnionWith(recordsUpdated.Keys);
                                    changedObjects.UnionWith(recordsUpdatedOrInserted.Keys);

                                    // recordsDiscarded is included in the test, but only the three
                                    // change maps feed the notified set.
                                    if (changedObjects.Count > 0 || recordsDiscarded.Count > 0)
                                    {
                                        // Notify all the SQLite transaction has been committed
                                        OnDataMergeOccurred?.Invoke(changedObjects);

                                        // Log the data changes for sync
                                        string recordsDeletedStr = recordsDeleted.Count > 0
                                                ? "Deleted: (" + string.Join(",", recordsDeleted.ToList().Select(x => $" {x.Value} {x.Key}")) + ")"
                                                : string.Empty;
                                        string recordsUpdatedStr = recordsUpdated.Count > 0
                                                ? "Updated: (" + string.Join(",", recordsUpdated.ToList().Select(x => $" {x.Value} {x.Key}")) + ")"
                                                : string.Empty;
                                        string recordsUpdatedOrInsertedStr = recordsUpdatedOrInserted.Count > 0
                                                ? "Upserted: (" + string.Join(",", recordsUpdatedOrInserted.ToList().Select(x => $" {x.Value} {x.Key}")) + ")"
                                                : string.Empty;
                                        string recordsDiscardedStr = recordsDiscarded.Count > 0
                                                ? "Discarded: (" + string.Join(",", recordsDiscarded.ToList().Select(x => $" {x.Value} {x.Key}")) + ")"
                                                : string.Empty;

                                        _activityLogWrapper.WriteToActivityLog("AutoSync", "AutoSyncMergeManager", $"Data Merge: [{cloudDataObjectType} ({cloudDataMultipleObjectIds})] {recordsDeletedStr} {recordsUpdatedStr} {recordsUpdatedOrInsertedStr} {recordsDiscardedStr}", "", "", "", "", "", (ActivityLog.logid)(-1));
                                    }
                                }
                                else
                                {
                                    // A pause or sync that began after the last row discards the
                                    // work, and the flag makes the loop exit below.
                                    conn.Rollback();
                                    bNeedsRollbackOrNotMergedTime = true; // User manually stopped sync so we 'break' early rather than merge.
                                }
                            }
                        }
                    }

                    if (bNeedsBusyWait)
                    {
                        // Runs after the using block has closed the connection, so no lock is held
                        // during the wait; the context is then retried.
                        System.Threading.Thread.Sleep(20 * 1000); // (arbitrary) sleep 20 seconds in hopes that another process closes their connection -- say the UI is doing a lot of work
                    }

                    // The context is left in the queue and is merged again on a later run.
                    if (bNeedsRollbackOrNotMergedTime)
                    {
                        break; // exit out once we are done with the current context.
                    }

                    // The first failure on a context keeps curContextId unchanged, so the same
                    // context is tried once more on the next pass.
                    if (bNeedsRollbackDueToException && !bConnectionError)
                    {
                        bConnectionError = true; // Only give one reset in this case. Seems to be caused by CSharp-SQLite3 bug sometimes.
                    }
                    else
                    {
                        // Reached on success, or on a second consecutive failure; in both cases
                        // the context and its rows are deleted and the loop moves on.
                        bConnectionError = false;
                        if (bNeedsDownloadOfAttachmentOrMedia)
                        {
                            // The attachment field service is called on the UI thread.
                            ThreadingUtil.RunOnUI(() =>
                            {
                                // Trigger to clean up unused attachment field files
                                ServiceLocator.Current.GetInstance<IAttachmentFieldService>().TriggerCleanupAndDownloadNewAttachmentFields();
                            });
                        }

                        // A retired document anywhere in the context suppresses the media request
                        // for that context.
                        if (bNeedsMediaSetUpAndDownload && !bShouldDownloadNewMedia)
                        {
                            downloadNewMediaFiles = true;
                        }
                        // The context and its rows are deleted in a separate transaction after the
                        // merge has been committed or given up on.
                        deleteContextAndData(curContextId);
                        curContextId = GetNextContextId();
                    }
                }
                // A single media update request on the UI thread covers every context that set the
                // flag.
                if (downloadNewMediaFiles)
                {
                    ThreadingUtil.RunOnUI(() =>
                    {
                        // Trigger update the current Page
                        ServiceLocator.Current.GetInstance<INavigationService>().TriggerMediaUpdateIfSafe();
                    });
                }
            }
        }
        /// <summary>
        /// Below exists because Attachment table has columns that conflict with MAttachment implementation.
        /// Sets all string values that do not have a string variant to a regular field and then sets null on the equivalent system field name.
        /// </summary>
        /// <param name="fieldDictionary"></param>
        private void AttachmentSysFieldToRegularField(Dictionary<string, string> fieldDictionary)
        {
            // For each mapping, key is the regular name and value the sys name; a non-empty sys
            // value overwrites the regular key. The sys key itself stays in the dictionary
            // unchanged.
            var fieldNames = MAttachment.MappingSfdcNameToSysNameForMerge;
            foreach (var item in fieldNames)
            {
                string key = item.Key;
                string sysName = item.Value;
                if (fieldDictionary.TryGetValue(sysName, out string strValue)
                    && !string.IsNullOrEmpty(strValue))
                {
                    fieldDictionary[key] = strValue;
                }
            }
        }

        /// <summary>
        /// Produces "REPLACE INTO table (c1,c2) VALUES (:1,:2)", with column names passed through
        /// DBUtils.Esc; tableOverride, when set, replaces the object name as the table. An empty
        /// list gives empty column and value lists.
        /// </summary>
        private string buildReplaceCommandStr(List<string> fieldNames, string SobjectName, string tableOverride = null)
        {
            StringBuilder replaceStr = new StringBuilder("REPLACE INTO ");
            if (tableOverride.IsNothing())
            {
                replaceStr.Append(SobjectName).Append(" (");
            }
            else
            {
                replaceStr.Append(tableOverride).Append(" (");
            }
            StringBuilder valuesStr = new StringBuilder(" VALUES (");

            bool firstTime = true;
            int fieldNumber = 1;
            foreach (string fieldName in fieldNames)
            {
                if (firstTime)
                {
                    firstTime = false;
                }
                else
                {
                    replaceStr.Append(",");
                    valuesStr.Append(",");
                }

                replaceStr.Append(DBUtils.Esc(fieldName));
                valuesStr.Append(":").Append(fieldNumber);
                ++fieldNumber;
            }

            valuesStr.Append(")");
            replaceStr.Append(")").Append(valuesStr);
            return replaceStr.ToString();
        }

        /// <summary>
        /// Produces "UPDATE table SET c1 = :1,c2 = :2 WHERE id = :3", where the id placeholder is
        /// always one past the last field; the caller binds the id there.
        /// </summary>
        private string buildUpdateCommandStr(List<string> fieldNames, string SobjectName, string objectID, string tableOverride = null)
        {
            StringBuilder updateString = new StringBuilder("UPDATE ");
            if (tableOverride.IsNothing())
            {
                updateString.Append(SobjectName).Append(" SET ");
            }
            else
            {
                updateString.Append(tableOverride).Append(" SET ");
            }

            bool firstTime = true;
            int fieldNumber = 1;
            foreach (string fieldName in fieldNames)
            {
                if (firstTime)
                {
                    firstTime = false;
                }
                else
                {
                    updateString.Append(",");
                }

                updateString.Append(DBUtils.Esc(fieldName));
                updateString.Append(" = ");
                updateString.Append(":").Append(fieldNumber);
                ++fieldNumber;
            }

            string idParam = ":" + fieldNumber.ToString();
            // Ids longer than 20 characters, on types that have mobile_id__v, also match that
            // column through the same parameter, so one binding serves both comparisons.
            if (!string.IsNullOrEmpty(objectID) && objectID.Length > 20 && _metadataProvider.DoesFieldExist(SobjectName, "mobile_id__v"))
            {
                updateString.Append($" WHERE id = {idParam} or mobile_id__v = {idParam}");
            }
            else
            {
                updateString.Append($" WHERE id = {idParam}");
            }

            return updateString.ToString();
        }

        // An object response from the cloud (Only occurs with Account & Address objects),
        // assumed to be a child bridge between parent-child objects, occasionally has a blank string quirk transfered
        // onto Numeric fields. This method sets the cells value to null, thus enabling us to inserted a row into DatabaseHelpers.
        // Was a running issue with Address_vod Numeric columns. This bug became a more generalization for all object Numeric columns.
        private string GetFieldValue(string value, Field field)
        {
            if (string.IsNullOrEmpty(value) && field != null)
            {
                if (field.IsNumberFieldType)
                {
                    return null;
                }
                else if (field.Type == FieldType.DateTime)
                {
                    return null;
                }
                else
                {
                    return string.Empty;
                }
            }
            else if (value != null && field != null && (field.Type == FieldType.Object
                                            || (field.Type == FieldType.Picklist && field.Multivalue)))
            {
                // We are storing ObjectReference as semicolon string always.
                // even they are single value object reference. See PositionHelper.Handle() method.
                var valueArray = value.Split(new char[] { '[', ']', ';', ',', '{', '}' })
                                     .Select(element => element.Replace("\"", "").Trim()).Where(element => !string.IsNullOrEmpty(element));
                return String.Join(';', valueArray);
            }
            return value;
        }

        /// <summary>
        /// ExecuteScalar takes the first column of the first row, which is the context with the
        /// earliest ContextTimestamp. It returns null when the table is empty or the query fails;
        /// failures are logged and not rethrown.
        /// </summary>
        private string GetNextContextId()
        {
            string contextId = null;
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                SQLiteCommand cmd = conn.CreateCommand();
                // Doing only ONE context per merge patch. This way we avoid conflicts between a
                // later context updated or deleting an object that we will add twice from the first upsert.
                cmd.CommandText = "Select ContextId from AutoSyncCompletedContext_vod Order by ContextTimestamp ASC";
                try
                {
                    contextId = cmd.ExecuteScalar<string>();
                }
                catch (Exception ex)
                {
                    Logger.WriteException("AutoSyncMergeManager GetNextContextId", ex);
                }
            }
            return contextId;
        }

        /// <summary>
        /// Both deletes share one transaction; if either fails both are rolled back, so
        /// GetNextContextId returns the same context again and it is merged again.
        /// </summary>
        private void deleteContextAndData(string contextId)
        {
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                conn.BeginTransaction();

                bool rollbackDueToError = false;

                SQLiteCommand cmd = conn.CreateCommand();
                try
                {
                    cmd.CommandText = "DELETE from AutoSyncCompletedContext_vod WHERE contextId = ?";
                    cmd.Bind(contextId);
                    cmd.ExecuteNonQuery();

                    cmd.ClearBinding();
                    cmd.CommandText = "DELETE from AutoSyncDataResponse_vod WHERE contextId = ?";
                    cmd.Bind(contextId);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("AutoSyncMergeManager deleteContext", e);
                    rollbackDueToError = true;
                }
                finally
                {
                    if (rollbackDueToError)
                    {
                        conn.Rollback();
                    }
                    else
                    {
                        conn.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Matches the row by the type's id column against both the cloud id and the mobile id. Ids
        /// over 20 characters also match mobile_id__v when the type has that field or is listed in
        /// NO_MOBILE_ID_OBJECTS. Errors are logged and rethrown so RunMerge rolls back the context.
        /// </summary>
        private void deleteObject(SQLiteConnection conn, string sobjectType, string id, string mobileId)
        {
            string idName = SObject.GetSafeIdName(sobjectType);
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = $"DELETE FROM {sobjectType} WHERE {idName} = :1 OR {idName} = :2";
            cmd.Bind(":1", id);
            cmd.Bind(":2", mobileId);
            if (!string.IsNullOrEmpty(id) && id.Length > 20)
            {
                if (_metadataProvider.DoesFieldExist(sobjectType, "mobile_id__v")
                    || ConstantsAPI.NO_MOBILE_ID_OBJECTS.Contains(sobjectType))
                {
                    cmd.CommandText += " OR mobile_id__v = :3";
                    cmd.Bind(":3", id);
                }
            }

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.WriteException("AutoSyncMergeManager deleteObject", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns false with objectId null when the table is missing; false with isDeleted set
        /// when the id is pending deletion; true with objectId null when no local row exists;
        /// otherwise true only if the local row's UploadTimeStamp is null, empty or less than
        /// modDate, or the table has no such column. objectId is set whenever a local or
        /// pending-delete row was found.
        /// </summary>
        private bool CheckObjectValid(SQLiteConnection conn, string sobjType, string id, string mobileId, string modDate, out string objectId, out bool isDeleted)
        {
            objectId = null;
            isDeleted = false;

            if (!DatabaseFunc.IsTableExisting(conn, sobjType))
            {
                return false;
            }

            if (DatabaseFunc.IsTableExisting(conn, "DeleteTracking_vod"))
            {
                SQLiteCommand delCmd = conn.CreateCommand();
                delCmd.CommandText = "Select id From DeleteTracking_vod WHERE id = :1 OR id = :2";
                delCmd.Bind(":1", id);
                delCmd.Bind(":2", mobileId);
                try
                {
                    objectId = delCmd.ExecuteScalar<string>();
                }
                catch (Exception ex)
                {
                    Logger.WriteException("AutoSyncMergeManager CheckObjectValid", ex);
                    throw;
                }

                if (!string.IsNullOrEmpty(objectId))
                {
                    isDeleted = true;  // If in delete tracking, we don't want to merge because it is pending deletion.
                    return false;
                }
            }

            SQLiteCommand objCmd = conn.CreateCommand();
            objCmd.CommandText = "Select id From " + sobjType + " WHERE id = :1 OR id = :2";
            objCmd.Bind(":1", id);
            objCmd.Bind(":2", mobileId);

            try
            {
                objectId = objCmd.ExecuteScalar<string>();
            }
            catch (Exception ex)
            {
                Logger.WriteException("AutoSyncMergeManager CheckObjectValid", ex);
                throw;
            }

            if (string.IsNullOrEmpty(objectId))
            {
                return true; // Valid if the object doesn't already exist
            }

            // We want to make sure we are not starting with older values.
            string selectQueryString = "SELECT id FROM " + sobjType + " WHERE id = ?";
            SQLiteCommand queryCmd = conn.CreateCommand();
            queryCmd.Bind(objectId);

            if (DatabaseFunc.IsFieldDefinedInTable(conn, sobjType, "UploadTimeStamp"))
            {
                selectQueryString += " AND (UploadTimeStamp IS NULL OR UploadTimeStamp = '' OR UploadTimeStamp < ?)";
                queryCmd.Bind(modDate);
            }

            queryCmd.CommandText = selectQueryString;
            var result = string.Empty;
            try
            {
                result = queryCmd.ExecuteScalar<string>();
            }
            catch (Exception ex)
            {
                Logger.WriteException("AutoSyncMergeManager CheckObjectValid", ex);
                throw;
            }
            return !string.IsNullOrEmpty(result);
        }

        /// <summary>
        /// Failures are only logged and not rethrown, so the account row itself is still committed
        /// without its delta entry.
        /// </summary>
        private void AddNewAccountDelta(SQLiteConnection conn, AccountDeltaInfo accountDeltaInfo)
        {
            SQLiteCommand insertCommand = conn.CreateCommand();
            insertCommand.CommandText = "INSERT OR REPLACE Into AccountDelta_vod(id, account__v, Name, object_type__v, isadd__v, modifieddate__v, account_identifier__v, Processed) values (:1, :2, :3, :4, :5, :6, :7, :8)";
            try
            {
                insertCommand.Bind(":1", accountDeltaInfo.Id);
                insertCommand.Bind(":2", accountDeltaInfo.AccountId);
                insertCommand.Bind(":3", accountDeltaInfo.FormattedName);

                insertCommand.Bind(":4", accountDeltaInfo.RecordTypeId);
                insertCommand.Bind(":5", accountDeltaInfo.IsAdd);
                insertCommand.Bind(":6", accountDeltaInfo.ModifiedDate);
                insertCommand.Bind(":7", accountDeltaInfo.AccountIdentifier);
                insertCommand.Bind(":8", accountDeltaInfo.Processed);
                insertCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.Error("Add new AccountDelta_vod", ex.Message);
            }
        }

        /// <summary>
        /// Each of the four keys must still be present after field filtering; a missing key throws,
        /// RunMerge catches the exception, and the context is rolled back.
        /// </summary>
        private AccountDeltaInfo CreateAccountDeltaInfo(Dictionary<string, string> fieldDictionary, Dictionary<string, Field> descDict)
        {
            string Id = GetFieldValue(fieldDictionary["id"], descDict.ContainsKey("id") ? descDict["id"] : null);
            string FormattedName = GetFieldValue(fieldDictionary["formatted_name__v"], descDict.ContainsKey("formatted_name__v") ? descDict["formatted_name__v"]: null);
            string RecordTypeId = GetFieldValue(fieldDictionary["object_type__v"], descDict.ContainsKey("object_type__v") ? descDict["object_type__v"] : null);
            string AccountIdentifier = GetFieldValue(fieldDictionary["account_identifier__v"], descDict.ContainsKey("account_identifier__v") ? descDict["account_identifier__v"] : null);
            return new AccountDeltaInfo(Id, FormattedName, RecordTypeId, AccountIdentifier);

        }

        private void AddNewAccountDelta(SQLiteConnection conn, Dictionary<string, string> fieldDictionary, Dictionary<string, Field> descDict)
        {
            AccountDeltaInfo accountDeltaInfo = CreateAccountDeltaInfo(fieldDictionary, descDict);
            AddNewAccountDelta(conn, accountDeltaInfo);
        }
        /// <summary>
        /// Clears the whole account view count cache rather than individual entries.
        /// </summary>
        protected void InvalidateAccountCacheing()
        {
            ServiceLocator.Current.GetInstance<IAccountViewCountCache>().Clear();
        }
    }
}
