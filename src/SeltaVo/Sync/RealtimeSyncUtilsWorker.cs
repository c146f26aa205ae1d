/*
 * Moves locally saved changes toward upload in two stages. First, each built transaction context
 * is serialized into the UploadHolding_vod table. Then the table is drained oldest-first: each
 * context gets attachment data on a separate connection, is split into one UpdateQueue_vod row per
 * transaction under a shared GroupId, and is deleted from holding. Draining runs either
 * synchronously inside SyncBuildUpdateQueue or on a background task, and both paths take the same
 * static lock so two drains never handle one holding row at once. The read side rebuilds a context
 * per GroupId from UpdateQueue_vod, merging in stored error transactions, and also offers group
 * listings, counts, a paused-upload log entry and delete-tracking cleanup.
 */
using CommonServiceLocator;
using SQLite;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Metadata.Utilities;
using SeltaVo.Navigation;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.Sync {
    /// <summary>
    /// Static helper whose only shared state is the lock below. Every method reaches the database
    /// through either the provider's shared connection or a fresh DbFunc.NewDbConn.
    /// </summary>
    public class RealTimeSyncUtilsWorker {
        /// <summary>
        /// Held around every drain of UploadHolding_vod, both the synchronous one in
        /// SyncBuildUpdateQueue and the background ProcessHoldingTable, so two drains cannot read
        /// the same oldest row and queue it twice. Inserts into holding happen outside it.
        /// </summary>
        static readonly Object _HoldingLock = new Object();
        /// <summary>
        /// Resolved from the service locator on each access, so callers get whatever shared
        /// connection is registered at that moment rather than a cached instance.
        /// </summary>
        private static IDbConnectionProvider DbConnectionProvider { get { return ServiceLocator.Current.GetInstance<IDbConnectionProvider>(); } }
        /// <summary>
        /// Read fresh on each trigger call. When true, every Trigger method returns without
        /// building, queuing or sending anything.
        /// </summary>
        public static bool IsAutoSyncDisabled { get { return InternalBuildAutoSyncSettings.Instance.IsAutoSyncDisabled; } }

        /// <summary>
        /// Creates new transaction objects and uploads them
        /// </summary>
        public static void TriggerAutoSend() {
            if (!IsAutoSyncDisabled) {
                // Non-bulk save: QueueSavedObjects passes true to the builder and clears process
                // flags directly on the connection, without an explicit transaction around them.
                QueueSavedObjects(false);
            }
        }

        public static void TriggerBulkSaveAutoSend() {
            if (!IsAutoSyncDisabled) {
                // Bulk save: the builder gets false, and the process-flag clear runs inside its
                // own BeginTransaction and Commit pair.
                QueueSavedObjects(true);
            }
        }

        public static void TriggerSentEmailAutoSend() {
            if (!IsAutoSyncDisabled) {
                // Builds only the sent-email context and drains holding synchronously on the
                // calling thread, so the queue is filled before AutoSend runs. Unlike
                // TriggerAutoSend, there is no background task and no internet check on this path.
                SyncBuildUpdateQueue(DbConnectionProvider.SqliteConn, true, false, false);
                CommFunc.AutoSend();
            }
        }

        public static void TriggerRemoteMeetingAutoSend() {
            if (!IsAutoSyncDisabled) {
                // Same synchronous build-then-send sequence, selecting the remote-meeting builder
                // through the second flag.
                SyncBuildUpdateQueue(DbConnectionProvider.SqliteConn, false, true, false);
                CommFunc.AutoSend();
            }
        }

        public static void TriggerPreferencesAutoSend() {
            if (!IsAutoSyncDisabled) {
                // Same sequence for preferences. Only the third flag is set, and the flags are
                // tested in order, so this reaches the preferences branch.
                SyncBuildUpdateQueue(DbConnectionProvider.SqliteConn, false, false, true);
                CommFunc.AutoSend();
            }
        }

        static void QueueSavedObjects(bool isBulkSave) {
            var commFunc = ServiceLocator.Current.GetInstance<ICommFuncCallerEx>();
            // The condition yields !isBulkSave: a bulk save builds with false and a normal save
            // with true. Example: isBulkSave = true gives BuildMobileTransactionObject(false).
            var context = commFunc.BuildMobileTransactionObject(isBulkSave ? false : true );

            // There is nothing new to hold, but the drain task is still started so rows left in
            // holding by an earlier stopped pass get another chance to reach the update queue.
            if (context == null || context.PendingAndTransactionCount == 0) {
                var t = new Task(ProcessHoldingTable);
                t.Start();
                return;
            }

            var conn = DbConnectionProvider.SqliteConn;

            // Process flags are cleared only after the context is committed to holding. If the
            // insert fails, the flags stay set and this call starts no drain task.
            if (writeContextToHoldingTable(conn, context)) {
                if (isBulkSave) {
                    ClearProcessFlagsWithinTransaction(conn, context);
                }
                else {
                    context.ClearProcessFlags(conn);
                }
                // The task is created and started explicitly, so ProcessHoldingTable runs
                // asynchronously and this method returns without waiting for the drain.
                var t = new Task(ProcessHoldingTable);
                t.Start();
            }
        }

        /// <summary>
        /// Wraps ClearProcessFlags in an explicit transaction so its statements run inside one
        /// transaction. The commit sits in finally, so it runs whether or not ClearProcessFlags
        /// throws, and any exception still propagates to QueueSavedObjects.
        /// </summary>
        static void ClearProcessFlagsWithinTransaction(SQLiteConnection conn, MobileTransactionContext ctx) {
            conn.BeginTransaction();
            try {
                ctx.ClearProcessFlags(conn);
            }
            finally {
                conn.Commit();
            }            
        }

        /// <summary>
        /// Runs entirely on the caller's thread. Old delete-tracking rows are purged, saved changes
        /// are built and drained into the update queue, and then the error-transaction context is
        /// written back to the update queue as new rows if it holds any transactions.
        /// </summary>
        public static void QueueObjectsOnUI() {
            var conn = DbConnectionProvider.SqliteConn;
            PurgeDeleteTracking(conn);
            SyncBuildUpdateQueue(conn);
            var context = ErrorTransactionUtils.BuildErrorTransactionContext(conn, null, true);
            // TransactionsCount is read only after these two calls, and the boolean result of the
            // write below is not checked here.
            context.RefreshTransactions();
            context.ResetTranasctionInformation();
            if (context.TransactionsCount > 0)
                writeTransactionsToUpdateQueue(conn, context);
        }

        /// <summary>
        /// Synchronously builds the mobileTransactionContext and inserts it into the database.
        /// </summary>
        public static void SyncBuildUpdateQueue(SQLiteConnection conn, bool onlySentEmail = false, bool onlySendRemoteMeeting = false, bool onlyPreferences = false) {
            // first, build a context using the current data flags
            var commFunc = ServiceLocator.Current.GetInstance<ICommFuncCallerEx>();
            // Exactly one builder runs. Flags are tested in the order sent email, remote meeting,
            // preferences, so if several are true the earliest wins; with all false, the full
            // build runs with the argument true.
            MobileTransactionContext context = null;

            // build context using flags according to what we are syncing
            if (onlySentEmail) {
                context = commFunc.BuildSentEmailMobileTransactionObject();
            }
            else if (onlySendRemoteMeeting) {
                context = commFunc.BuildRemoteMeetingMobileTransactionObject();
            }
            else if (onlyPreferences) {
                context = commFunc.BuildPreferencesMobileTransactionObjet();
            }
            else {
                context = commFunc.BuildMobileTransactionObject(true);
            }

            // Serialize the build context to uploadholding
            if (context != null && context.PendingAndTransactionCount > 0 && writeContextToHoldingTable(conn, context))
                context.ClearProcessFlags(conn);

            // The insert into holding above happens before the lock is taken. Draining below runs
            // even when nothing new was built or the insert failed, so leftovers from earlier
            // passes are processed too. This drain uses the caller's connection for reading,
            // writing and deleting, whereas ProcessHoldingTable opens its own.
            lock (_HoldingLock) {
                // Each pass re-queries the table and takes the oldest readable row, so the loop
                // ends when holding is empty or every remaining row is unreadable.
                var tuple = readContextFromHoldingTable(conn);

                while (tuple != null) {
                    int id = tuple.Item1;
                    var mtc = tuple.Item2;
                    // build attachment data (on another connection)
                    using (var newConn = DbFunc.NewDbConn) {
                        // The fresh connection is disposed as soon as phase 2 returns, before the
                        // transactions are written on conn.
                        CommFunc.BuildMobileTransactionObjectPhase2(newConn, mtc);
                    }
                    // write transactions
                    if (!writeTransactionsToUpdateQueue(conn, mtc)) {
                        // A failed write has already been retried once and rolled back. The
                        // holding row is kept and the loop stops instead of moving on to a newer
                        // context, so newer contexts never reach the queue ahead of an older one.
                        break;
                    }
                    // delete from holding table
                    if (!deleteContextFromHoldingTable(conn, id)) {
                        break;
                    }
                    tuple = readContextFromHoldingTable(conn);
                }
            }
        }

        /// <summary>
        /// Background counterpart of the drain in SyncBuildUpdateQueue. It waits on the same lock,
        /// opens its own connection for the whole drain and disposes it afterwards, then hands
        /// AutoSend to the UI thread.
        /// </summary>
        static void ProcessHoldingTable() {
            lock (_HoldingLock) {
                using (var conn = DbFunc.NewDbConn) {
                    // Reads, writes and deletes all go through this one connection, kept open for
                    // the whole drain while the lock is held.
                    var tuple = readContextFromHoldingTable(conn);

                    while (tuple != null) {
                        int id = tuple.Item1;
                        MobileTransactionContext mtc = tuple.Item2;
                        // build attachment data
                        using (var newConn = DbFunc.NewDbConn) {
                            CommFunc.BuildMobileTransactionObjectPhase2(newConn, mtc);
                        }
                        // write transactions
                        if (!writeTransactionsToUpdateQueue(conn, mtc)) {
                            break;
                        }
                        // delete from holding table
                        if (!deleteContextFromHoldingTable(conn, id)) {
                            break;
                        }
                        tuple = readContextFromHoldingTable(conn);
                    }
                }
            }
            // Posted after the lock and connection are released, and reached whether the drain
            // emptied holding or stopped early. AutoSend runs only if CommFunc reports an internet
            // connection when the UI callback executes.
            ThreadingUtil.RunOnUI(() => {
                if (CommFunc.IsInternet()) {
                    CommFunc.AutoSend();
                }
            });
        }

        /// <summary>
        /// Returns false and logs on failure. Callers stop draining on failure, so a row that fails
        /// to delete is read and queued again on a later pass.
        /// </summary>
        static bool deleteContextFromHoldingTable(SQLiteConnection conn, int id) {
            bool success = false;
            var uploadCmd = conn.CreateCommand();
            const string deleteHoldingSql = "DELETE FROM UploadHolding_vod where id = :1";
            uploadCmd.CommandText = deleteHoldingSql;
            // The id comes from the row just read by readContextFromHoldingTable. Deleting an id
            // that no longer exists affects no rows, throws nothing and still counts as success.
            uploadCmd.Bind(":1", id);
            try {
                uploadCmd.ExecuteNonQuery();
                success = true;
            }
            catch (Exception e) {
                Logger.WriteException("CommFunc deleteContextFromHoldingTable", e);
            }
            return success;
        }

        /// <summary>
        /// Serializes the whole context to a Base64 string and inserts it as one row in its own
        /// transaction. The id is not supplied, so the table assigns it, and that id sets the row's
        /// place in the oldest-first drain. On any exception the transaction is rolled back and
        /// false is returned, so the caller skips clearing process flags.
        /// </summary>
        static bool writeContextToHoldingTable(SQLiteConnection conn, MobileTransactionContext transactionContext) {
            bool success = false;
            try {
                conn.BeginTransaction();
                var uploadCmd = conn.CreateCommand();
                uploadCmd.CommandText = "INSERT INTO UploadHolding_vod (TransactionContext) VALUES (:1)";
                uploadCmd.Bind(":1", SerializeUtility.ToBase64String(transactionContext));
                uploadCmd.ExecuteNonQuery();
                uploadCmd.ClearBinding();
                success = true;
            }
            catch (Exception e) {
                Logger.WriteException("CommFunc writeContextToHoldingTable", e);
                success = false;
            }
            finally {
                // Commit or rollback always closes the transaction begun above, so the connection
                // is not left inside an open transaction after a failed insert.
                if (success) conn.Commit();
                else conn.Rollback();
            }
            return success;
        }

        /// <summary>
        /// Returns the lowest-id row that has a non-null id and a non-empty context string that
        /// deserializes. Rows failing those checks are skipped for this call but stay in the table.
        /// Returns null when the table is empty, every row is skipped, or the query itself fails.
        /// Example: rows 4 (empty), 5 (bad data) and 6 (valid) yield row 6; once 6 is deleted, the
        /// next call reads 4 and 5 again and returns null.
        /// </summary>
        static Tuple<int, MobileTransactionContext> readContextFromHoldingTable(SQLiteConnection conn) {
            var uploadCmd = conn.CreateCommand();
            uploadCmd.CommandText = "select id, TransactionContext from UploadHolding_vod Order By id ASC";
            try {
                using (var dr = uploadCmd.ExecuteReader()) {
                    int tcOrdinal = dr.GetOrdinal("TransactionContext");
                    int idOrdinal = dr.GetOrdinal("id");
                    while (dr.Read()) {
                        try {
                            int? id = dr.VGetInt32(idOrdinal);
                            string tc_id = dr.VGetString(tcOrdinal);
                            // A null id or empty payload skips the row without logging anything.
                            if (id == null || String.IsNullOrEmpty(tc_id)) {
                                continue;
                            }
                            // A deserialization failure is caught just below and logged, and the
                            // reader moves to the next row.
                            var mtc = SerializeUtility.FromBase64String<MobileTransactionContext>(tc_id);
                            // Returning inside the using disposes the reader, so each call
                            // materializes at most one context.
                            return new Tuple<int, MobileTransactionContext>(id.Value, mtc);
                        }
                        catch (Exception e) {
                            Logger.WriteException("CommFunc readContextFromHoldingTable", e);
                        }
                    }
                }
            }
            catch (Exception e) {
                Logger.WriteException("CommFunc readContextFromHoldingTable", e);
            }
            return null;
        }

        /// <summary>
        /// Writes every transaction of one context as UpdateQueue_vod rows inside a single
        /// transaction, all stamped with the context's GroupId, so a later read by GroupId rebuilds
        /// the same set. Categories are written in a fixed order: other objects, call objectives,
        /// deletes, updates, call reports, master-detail, orders, expenses. A failure anywhere
        /// rolls back every row of the context, waits five seconds and tries the whole context once
        /// more.
        /// </summary>
        private static bool writeTransactionsToUpdateQueue(SQLiteConnection conn, MobileTransactionContext transactionContext) {
            bool success = false;
            bool retry = false;
            var activityLog = ServiceLocator.Current.GetInstance<IActivityLogWrapper>();

            // Retry trace: if the first attempt fails, retry becomes true after the sleep and the
            // loop repeats. A second failure takes the else branch, resets retry and exits with
            // success false. A first-attempt success also takes the else branch and exits.
            do {
                try {
                    conn.BeginTransaction();

                    var updateQueueCommand = conn.CreateCommand();
                    // Parameters are bound by name, not position: :7 is the third column
                    // (MobileId), while :1 to :6 are CreatedDate, SObjectId, ObjectType,
                    // TransactionType, TransactionData and GroupId. One command object is reused
                    // for every row of every category.
                    updateQueueCommand.CommandText = "INSERT INTO UpdateQueue_vod (CreatedDate, SObjectId, MobileId ,ObjectType, TransactionType, TransactionData, GroupId) VALUES (:1, :2, :7 ,:3, :4 ,:5, :6)";

                    try {
                        foreach (ObjectSync otherObject in transactionContext.OtherObjects) {
                            // A missing mobile id is stored as an empty string, and the same value
                            // is passed when deleting the matching error transaction.
                            var mobileId = otherObject.Data.ContainsKey("mobile_id__v") ? otherObject.Data["mobile_id__v"] : string.Empty;
                            // CreatedDate is the local time at each insert, converted by
                            // LocalizationUtils, so rows of one context can carry slightly
                            // different timestamps.
                            updateQueueCommand.Bind(":1", LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now));
                            updateQueueCommand.Bind(":2", otherObject.Data["id"]);
                            updateQueueCommand.Bind(":7", mobileId);
                            updateQueueCommand.Bind(":3", otherObject.SObjectType);
                            updateQueueCommand.Bind(":4", TransactionType.ObjectSync.ToString());
                            updateQueueCommand.Bind(":5", SerializeUtility.ToBase64String(otherObject));
                            updateQueueCommand.Bind(":6", transactionContext.GroupId);
                            updateQueueCommand.ExecuteNonQuery();
                            updateQueueCommand.ClearBinding();
                            // delete any errors
                            MobileTransactionUtils.deleteErrorTransaction(conn, otherObject.Data["id"], mobileId);
                        }
                    }
                    catch {
                        // Each category has its own catch only to log which category failed. The
                        // rethrow sends the exception to the outer catch, which also rolls back
                        // rows already written for earlier categories.
                        Logger.Error("writeTransactionsToUpdateQueue", "Error processing OtherObjects");
                        throw;
                    }

                    try {
                        foreach (ObjectSync callObjective in transactionContext.CallObjectives) {
                            var mobileId = callObjective.Data.ContainsKey("mobile_id__v") ? callObjective.Data["mobile_id__v"] : string.Empty;
                            // A stored error transaction for the same id and mobile id is merged
                            // into the new call objective before serialization. The error is
                            // deleted afterwards inside the same transaction, so the merge and the
                            // removal commit or roll back together.
                            var errorCallObjective = MobileTransactionUtils.getCallObjectiveErrorTransaction(conn, callObjective.Data["id"], mobileId);
                            if (errorCallObjective != null)
                                callObjective.MergeNew(errorCallObjective);
                            updateQueueCommand.Bind(":1", LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now));
                            updateQueueCommand.Bind(":2", callObjective.Data["id"]);
                            updateQueueCommand.Bind(":7", mobileId);
                            updateQueueCommand.Bind(":3", callObjective.SObjectType);
                            updateQueueCommand.Bind(":4", TransactionType.CallObjective.ToString());
                            updateQueueCommand.Bind(":5", SerializeUtility.ToBase64String(callObjective));
                            updateQueueCommand.Bind(":6", transactionContext.GroupId);
                            updateQueueCommand.ExecuteNonQuery();
                            updateQueueCommand.ClearBinding();
                            MobileTransactionUtils.deleteErrorTransaction(conn, callObjective.Data["id"], mobileId);
                        }
                    }
                    catch {
                        Logger.Error("writeTransactionsToUpdateQueue", "Error processing CallObjectives");
                        throw;
                    }

                    try {
                        // Deletes, like the updates below, are written without consulting or
                        // removing error transactions.
                        foreach (ObjectSync deleteObject in transactionContext.DeleteObjects) {
                            updateQueueCommand.Bind(":1", LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now));
                            updateQueueCommand.Bind(":2", deleteObject.Data["id"]);
                            if (deleteObject.Data.ContainsKey("mobile_id__v")) {
                                updateQueueCommand.Bind(":7", deleteObject.Data["mobile_id__v"]);
                            }
                            else {
                                updateQueueCommand.Bind(":7", string.Empty);
                            }
                            updateQueueCommand.Bind(":3", deleteObject.SObjectType);
                            updateQueueCommand.Bind(":4", TransactionType.DeleteObject.ToString());
                            updateQueueCommand.Bind(":5", SerializeUtility.ToBase64String(deleteObject));
                            updateQueueCommand.Bind(":6", transactionContext.GroupId);
                            updateQueueCommand.ExecuteNonQuery();
                            updateQueueCommand.ClearBinding();
                        }
                    }
                    catch {
                        Logger.Error("writeTransactionsToUpdateQueue", "Error processing DeleteObjects");
                        throw;
                    }


                    try {
                        foreach (UpdateObject updateObject in transactionContext.UpdateObjects) {
                            updateQueueCommand.Bind(":1", LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now));
                            // Update data holds value objects: SObjectId takes the id entry's
                            // OriginalValue, and the mobile id is written through ToString.
                            updateQueueCommand.Bind(":2", updateObject.Data["id"].OriginalValue);
                            if (updateObject.Data.ContainsKey("mobile_id__v")) {
                                updateQueueCommand.Bind(":7", updateObject.Data["mobile_id__v"].ToString());
                            }
                            else {
                                updateQueueCommand.Bind(":7", string.Empty);
                            }
                            updateQueueCommand.Bind(":3", updateObject.SObjectType);
                            updateQueueCommand.Bind(":4", TransactionType.UpdateObject.ToString());
                            updateQueueCommand.Bind(":5", SerializeUtility.ToBase64String(updateObject));
                            updateQueueCommand.Bind(":6", transactionContext.GroupId);
                            updateQueueCommand.ExecuteNonQuery();
                            updateQueueCommand.ClearBinding();
                        }
                    }
                    catch {
                        Logger.Error("writeTransactionsToUpdateQueue", "Error processing UpdateObjects");
                        throw;
                    }

                    try {
                        foreach (CallReport report in transactionContext.Reports) {
                            var mobileId = report.Data.ContainsKey("mobile_id__v") ? report.Data["mobile_id__v"] : string.Empty;
                            var errorReport = MobileTransactionUtils.getCallReportErrorTransaction(conn, report.Data["id"], mobileId);
                            if (errorReport != null)
                                report.MergeNew(errorReport);
                            updateQueueCommand.Bind(":1", LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now));
                            updateQueueCommand.Bind(":2", report.Data["id"]);
                            updateQueueCommand.Bind(":7", mobileId);
                            // Call reports use a fixed object type rather than one read from the
                            // report.
                            updateQueueCommand.Bind(":3", "call2__v");
                            updateQueueCommand.Bind(":4", TransactionType.CallReport.ToString());
                            updateQueueCommand.Bind(":5", SerializeUtility.ToBase64String(report));
                            updateQueueCommand.Bind(":6", transactionContext.GroupId);
                            updateQueueCommand.ExecuteNonQuery();
                            updateQueueCommand.ClearBinding();
                            MobileTransactionUtils.deleteErrorTransaction(conn, report.Data["id"], mobileId);
                        }
                    }
                    catch {
                        Logger.Error("writeTransactionsToUpdateQueue", "Error processing CallReports");
                        throw;
                    }

                    try {
                        // Master-detail and order entries without a ParentTransaction are skipped
                        // without logging, because both the SObjectId and the error lookup come
                        // from the parent.
                        foreach (MasterDetailObject masterDetailTransaction in transactionContext.MasterDetailTransactions) {
                            if (masterDetailTransaction.ParentTransaction != null) {
                                var mobileId = masterDetailTransaction.ParentTransaction.Data.ContainsKey("mobile_id__v") ? masterDetailTransaction.ParentTransaction.Data["mobile_id__v"] : string.Empty;
                                var errorMasterDetail = MobileTransactionUtils.getMasterDetailErrorTransaction(conn, masterDetailTransaction.ParentTransaction.Data["id"], mobileId);
                                if (errorMasterDetail != null)
                                    masterDetailTransaction.MergeNew(errorMasterDetail);
                                updateQueueCommand.Bind(":1", LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now));
                                updateQueueCommand.Bind(":2", masterDetailTransaction.ParentTransaction.Data["id"]);
                                updateQueueCommand.Bind(":7", mobileId);
                                updateQueueCommand.Bind(":3", masterDetailTransaction.ParentTransaction.SObjectType);
                                updateQueueCommand.Bind(":4", TransactionType.MasterDetailObject.ToString());
                                updateQueueCommand.Bind(":5", SerializeUtility.ToBase64String(masterDetailTransaction));
                                updateQueueCommand.Bind(":6", transactionContext.GroupId);
                                updateQueueCommand.ExecuteNonQuery();
                                updateQueueCommand.ClearBinding();
                                MobileTransactionUtils.deleteErrorTransaction(conn, masterDetailTransaction.ParentTransaction.Data["id"], mobileId);
                            }
                        }
                    }
                    catch {
                        Logger.Error("writeTransactionsToUpdateQueue", "Error processing MasterDetailTransactions");
                        throw;
                    }

                    try {
                        foreach (OrderObject orderTransaction in transactionContext.OrderTransactions) {
                            if (orderTransaction.ParentTransaction != null) {
                                var mobileId = orderTransaction.ParentTransaction.Data.ContainsKey("mobile_id__v") ? orderTransaction.ParentTransaction.Data["mobile_id__v"] : string.Empty;
                                var errorOrder = MobileTransactionUtils.getOrderObjectErrorTransaction(conn, orderTransaction.ParentTransaction.Data["id"], mobileId);
                                if (errorOrder != null)
                                    orderTransaction.MergeNew(errorOrder);
                                updateQueueCommand.Bind(":1", LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now));
                                updateQueueCommand.Bind(":2", orderTransaction.ParentTransaction.Data["id"]);
                                updateQueueCommand.Bind(":7", mobileId);
                                updateQueueCommand.Bind(":3", orderTransaction.ParentTransaction.SObjectType);
                                updateQueueCommand.Bind(":4", TransactionType.OrderObject.ToString());
                                updateQueueCommand.Bind(":5", SerializeUtility.ToBase64String(orderTransaction));
                                updateQueueCommand.Bind(":6", transactionContext.GroupId);
                                updateQueueCommand.ExecuteNonQuery();
                                updateQueueCommand.ClearBinding();
                                MobileTransactionUtils.deleteErrorTransaction(conn, orderTransaction.ParentTransaction.Data["id"], mobileId);
                            }
                        }
                    }
                    catch {
                        Logger.Error("writeTransactionsToUpdateQueue", "Error processing OrderTransactions");
                        throw;
                    }

                    try {
                        foreach (ExpenseObject expenseTransactionItem in transactionContext.ExpenseTransactions) {
                            // Expense items are keyed by HeaderId and written under the fixed type
                            // expense_header__v. They are skipped when GetHeader returns null; the
                            // header supplies only the mobile id.
                            ObjectSync expenseHeader = expenseTransactionItem.GetHeader();
                            if (expenseHeader != null) {
                                var mobileId = expenseHeader.Data.ContainsKey("mobile_id__v") ? expenseHeader.Data["mobile_id__v"] : string.Empty;
                                updateQueueCommand.Bind(":1", LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now));
                                updateQueueCommand.Bind(":2", expenseTransactionItem.HeaderId);
                                updateQueueCommand.Bind(":7", mobileId);
                                updateQueueCommand.Bind(":3", "expense_header__v");
                                updateQueueCommand.Bind(":4", TransactionType.ExpenseObject.ToString());
                                updateQueueCommand.Bind(":5", SerializeUtility.ToBase64String(expenseTransactionItem));
                                updateQueueCommand.Bind(":6", transactionContext.GroupId);
                                updateQueueCommand.ExecuteNonQuery();
                                updateQueueCommand.ClearBinding();
                                MobileTransactionUtils.deleteErrorTransaction(conn, expenseTransactionItem.HeaderId, mobileId);
                            }
                        }
                    }
                    catch {
                        Logger.Error("writeTransactionsToUpdateQueue", "Error processing ExpenseTransactions");
                        throw;
                    }

                    // Reached only when all eight categories were written. An empty context also
                    // succeeds and commits a transaction with no rows.
                    success = true;
                }
                catch (Exception e) {
                    Logger.WriteException("CommFunc writeTransactionsToUpdateQueue", e);
                    activityLog.WriteToActivityLog("InternalError",
                        "RealTimeSyncUtils",
                        "Error in writeTransactionsToUpdateQueue - " + e.Message,
                        "", "", "", "", "");
                    success = false;
                }
                finally {
                    if (success) conn.Commit();
                    else conn.Rollback();
                }

                if (!success && !retry) {
                    // When called from a drain, this sleep happens while _HoldingLock is held, so
                    // any other drain waits through it too.
                    Thread.Sleep(5000);
                    retry = true;
                }
                else {
                    retry = false;
                }
            }
            while (retry);

            // Logged once, after both attempts failed. Each attempt's exception was already logged
            // in the catch above.
            if (!success) {
                activityLog.WriteToActivityLog("SyncError",
                "RealTimeSyncUtils",
                "Failed to write upload transactions to update queue",
                "", "", "", "", "");
            }
            return success;
        }

        /// <summary>
        /// Reads a group of transactions from the UpdateQueue_Vod
        /// that all share the same GroupId
        /// </summary>
        /// <param name="groupId">The GroupId</param>
        /// <returns></returns>
        public static MobileTransactionContext GetTransactionContext(SQLiteConnection conn, string groupId) {
            // Rebuilds a context from the update queue rows of one group without merging error
            // transactions, purging history or changing any row. Returns null only for an empty
            // group id; an unknown group yields an empty context.
            if (string.IsNullOrEmpty(groupId)) {
                return null;
            }

            SQLiteCommand uploadCmd = conn.CreateCommand();
            uploadCmd.CommandText = "SELECT id, TransactionType, TransactionData, JobId, ServerTimeStamp FROM UpdateQueue_vod WHERE GroupId = :1";
            uploadCmd.Bind(":1", groupId);
            // JobId and ServerTimeStamp come from the first row that supplies each value, and
            // later rows do not overwrite them.
            MobileTransactionContext mtc = new MobileTransactionContext { GroupId = groupId };
            try {
                using (var dr = uploadCmd.ExecuteReader()) {
                    int typeOrdinal = dr.GetOrdinal("TransactionType");
                    int dataOrdinal = dr.GetOrdinal("TransactionData");
                    int jobOrdinal = dr.GetOrdinal("JobId");
                    dr.GetOrdinal("id");
                    int tsOrdinal = dr.GetOrdinal("ServerTimeStamp");
                    while (dr.Read()) {
                        try {
                            string type = dr.VGetString(typeOrdinal);
                            // An unrecognized type name makes Enum.Parse throw. The inner catch
                            // logs it and skips the row, while the rest of the group still loads.
                            var transactionType = (TransactionType)Enum.Parse(typeof(TransactionType), type);
                            if (string.IsNullOrEmpty(mtc.JobId)) {
                                mtc.JobId = dr.VGetString(jobOrdinal);
                            }
                            if (!mtc.ServerTimeStamp.HasValue) {
                                mtc.ServerTimeStamp = dr.VGetDateTime(tsOrdinal);
                            }
                            string transactionData = dr.VGetString(dataOrdinal);

                            switch (transactionType) {
                            case TransactionType.CallReport:
                                var r = SerializeUtility.FromBase64String<CallReport>(transactionData);
                                mtc.Reports.Add(r);
                                break;
                            case TransactionType.DeleteObject:
                                var d = SerializeUtility.FromBase64String<ObjectSync>(transactionData);
                                mtc.DeleteObjects.Add(d);
                                break;
                            case TransactionType.MasterDetailObject:
                                var m = SerializeUtility.FromBase64String<MasterDetailObject>(transactionData);
                                mtc.MasterDetailTransactions.Add(m);
                                break;
                            case TransactionType.ObjectSync:
                                var n = SerializeUtility.FromBase64String<ObjectSync>(transactionData);
                                // An ObjectSync row flagged as a delete is loaded into
                                // DeleteObjects.
                                if (n.IsDelete) {
                                    mtc.DeleteObjects.Add(n);
                                }
                                else {
                                    mtc.OtherObjects.Add(n);
                                }
                                break;
                            case TransactionType.CallObjective:
                                var o = SerializeUtility.FromBase64String<ObjectSync>(transactionData);
                                mtc.CallObjectives.Add(o);
                                break;
                            case TransactionType.OrderObject:
                                var p = SerializeUtility.FromBase64String<OrderObject>(transactionData);
                                mtc.OrderTransactions.Add(p);
                                break;
                            case TransactionType.ExpenseObject:
                                var q = SerializeUtility.FromBase64String<ExpenseObject>(transactionData);
                                mtc.ExpenseTransactions.Add(q);
                                break;
                            case TransactionType.UpdateObject:
                                var f = SerializeUtility.FromBase64String<UpdateObject>(transactionData);
                                mtc.UpdateObjects.Add(f);
                                break;
                            } //end switch
                        }
                        catch (Exception e) {
                            Logger.WriteException("CommFunc getNextTransactionGroup", e);
                        }
                    } //end while
                }
                // Skipped when the query or reader fails, in which case the partly filled context
                // is still returned.
                mtc.RefreshTransactions();
            }
            catch (Exception e) {
                Logger.WriteException("CommFunc getNextTransactionGroup", e);
            }

            return mtc;
        }

        /// <summary>
        /// Picks the group of the oldest queued row and loads all of its rows, preparing each for
        /// upload. Stored error transactions are merged in, special-object history is purged from
        /// the data, deletes blocked by an ObjectSync error are held back, and updates may be
        /// folded into an errored insert or an errored update. Returns null when the queue is empty
        /// or the group query fails.
        /// </summary>
        public static MobileTransactionContext getNextTransactionGroup() {
            SQLiteConnectionWithLock conn = DbConnectionProvider.SqliteConn;
            SQLiteCommand uploadCmd = conn.CreateCommand();
            uploadCmd.CommandText = "select GroupId from UpdateQueue_vod Order By id ASC";
            string groupId = null;
            try {
                // ExecuteScalar returns the first column of the first row. With rows 3 (group A)
                // and 7 (group B), this yields A.
                groupId = uploadCmd.ExecuteScalar<string>();
            }
            catch (Exception e) {
                Logger.WriteException("CommFunc getNextTransactionGroup", e);
            }

            if (string.IsNullOrEmpty(groupId)) {
                return null;
            }

            // The same command object is reused with new text and a bound group id.
            uploadCmd.CommandText = "SELECT id, TransactionType, TransactionData, JobId, ServerTimeStamp FROM UpdateQueue_vod WHERE GroupId = :1";
            uploadCmd.Bind(":1", groupId);
            MobileTransactionContext mtc = new MobileTransactionContext { GroupId = groupId };
            try {
                using (var dr = uploadCmd.ExecuteReader()) {
                    int typeOrdinal = dr.GetOrdinal("TransactionType");
                    int dataOrdinal = dr.GetOrdinal("TransactionData");
                    int jobOrdinal = dr.GetOrdinal("JobId");
                    int idOrdinal = dr.GetOrdinal("id");
                    int tsOrdinal = dr.GetOrdinal("ServerTimeStamp");
                    while (dr.Read()) {
                        try {
                            string type = dr.VGetString(typeOrdinal);
                            var transactionType = (TransactionType)Enum.Parse(typeof(TransactionType), type);
                            if (String.IsNullOrEmpty(mtc.JobId)) {
                                mtc.JobId = dr.VGetString(jobOrdinal);
                            }
                            if (!mtc.ServerTimeStamp.HasValue) {
                                mtc.ServerTimeStamp = dr.VGetDateTime(tsOrdinal);
                            }
                            string transaction_data = dr.VGetString(dataOrdinal);

                            switch (transactionType) {
                            case TransactionType.CallReport:
                                var r = SerializeUtility.FromBase64String<CallReport>(transaction_data);
                                // A missing mobile id defaults to an empty string for both the
                                // error lookup and the history lookup.
                                var errorReport = MobileTransactionUtils.getCallReportErrorTransaction(conn, r.Data["id"], r.Data.ContainsKey("mobile_id__v") ? r.Data["mobile_id__v"] : string.Empty);
                                if (errorReport != null)
                                    r.MergeNew(errorReport);
                                // History found for the report is passed to PurgeData after the
                                // error merge, so PurgeData works on the merged data.
                                var specialObjectHistory0 = MobileTransactionUtils.getCallReportSpecialObjectHistory(conn, r.Data["id"], r.Data.ContainsKey("mobile_id__v") ? r.Data["mobile_id__v"] : string.Empty);
                                if (specialObjectHistory0 != null)
                                    r.PurgeData(specialObjectHistory0);
                                mtc.Reports.Add(r);
                                break;
                            case TransactionType.DeleteObject:
                                var d = SerializeUtility.FromBase64String<ObjectSync>(transaction_data);
                                if (d != null) {
                                    // A delete is dropped from this upload while an ObjectSync
                                    // error still exists for the same id. The continue moves on to
                                    // the next row.
                                    if (MobileTransactionUtils.checkForExistingErrorObject(conn, d.Data["id"], TransactionType.ObjectSync))
                                        continue;
                                }
                                mtc.DeleteObjects.Add(d);
                                break;
                            case TransactionType.MasterDetailObject:
                                var m = SerializeUtility.FromBase64String<MasterDetailObject>(transaction_data);
                                if (m.ParentTransaction != null) {
                                    var mobileId = m.ParentTransaction.Data.ContainsKey("mobile_id__v") ? m.ParentTransaction.Data["mobile_id__v"] : string.Empty;
                                    var errorMasterDetail = MobileTransactionUtils.getMasterDetailErrorTransaction(conn, m.ParentTransaction.Data["id"], mobileId);
                                    if (errorMasterDetail != null)
                                        m.MergeNew(errorMasterDetail);
                                    var specialObjectHistory = MobileTransactionUtils.getMasterDetailSpecialObjectHistory(conn, m.ParentTransaction.Data["id"], mobileId);
                                    if (specialObjectHistory != null)
                                        m.PurgeData(specialObjectHistory);
                                }
                                mtc.MasterDetailTransactions.Add(m);
                                break;
                            case TransactionType.ObjectSync:
                                var n = SerializeUtility.FromBase64String<ObjectSync>(transaction_data);
                                mtc.OtherObjects.Add(n);
                                break;
                            case TransactionType.CallObjective:
                                var o = SerializeUtility.FromBase64String<ObjectSync>(transaction_data);
                                var mobileId1 = o.Data.ContainsKey("mobile_id__v") ? o.Data["mobile_id__v"] : string.Empty;
                                var errorCallObjective = MobileTransactionUtils.getCallObjectiveErrorTransaction(conn, o.Data["id"], mobileId1);
                                if (errorCallObjective != null)
                                    o.MergeNew(errorCallObjective);
                                var specialObjectHistory1 = MobileTransactionUtils.getCallObjectiveSpecialObjectHistory(conn, o.Data["id"], mobileId1);
                                if (specialObjectHistory1 != null)
                                    o.PurgeData(specialObjectHistory1);
                                mtc.CallObjectives.Add(o);
                                break;
                            case TransactionType.OrderObject:
                                var p = SerializeUtility.FromBase64String<OrderObject>(transaction_data);
                                if (p.ParentTransaction != null) {
                                    var mobileId = p.ParentTransaction.Data.ContainsKey("mobile_id__v") ? p.ParentTransaction.Data["mobile_id__v"] : string.Empty;
                                    var errorOrder = MobileTransactionUtils.getOrderObjectErrorTransaction(conn, p.ParentTransaction.Data["id"], mobileId);
                                    if (errorOrder != null)
                                        p.MergeNew(errorOrder);
                                    var specialObjectHistory = MobileTransactionUtils.getOrderObjectSpecialObjectHistory(conn, p.ParentTransaction.Data["id"], mobileId);
                                    if (specialObjectHistory != null)
                                        p.PurgeData(specialObjectHistory);
                                }
                                mtc.OrderTransactions.Add(p);
                                break;
                            case TransactionType.ExpenseObject:
                                var q = SerializeUtility.FromBase64String<ExpenseObject>(transaction_data);
                                mtc.ExpenseTransactions.Add(q);
                                break;
                            case TransactionType.UpdateObject:
                                var u = SerializeUtility.FromBase64String<UpdateObject>(transaction_data);
                                // UpdateObject values are read through OriginalValue, unlike the
                                // plain lookups used for the other types.
                                var updateMobileId = u.Data.ContainsKey("mobile_id__v") ? u.Data["mobile_id__v"].OriginalValue : string.Empty;
                                var insertUpdateError = MobileTransactionUtils.getObjectSyncErrorTransaction(conn, u.Data["id"].OriginalValue, updateMobileId);
                                // An errored ObjectSync for the same record absorbs the update and
                                // is sent as an other object, so the update is not added on its
                                // own.
                                if (insertUpdateError != null) {
                                    insertUpdateError.MergeUpdate(u);
                                    mtc.OtherObjects.Add(insertUpdateError);
                                }
                                else {
                                    var updateError = MobileTransactionUtils.getUpdateErrorTransaction(conn, u.Data["id"].OriginalValue, updateMobileId);
                                    // An errored update is merged with the new one. The merged
                                    // result is passed with this queue row's id to
                                    // updateExistingUpdateTransaction before being added for
                                    // upload.
                                    if (updateError != null) {
                                        updateError.Merge(u);
                                        // The id column is read only in this branch.
                                        int? updateErrorID = dr.VGetInt32(idOrdinal);
                                        if (updateErrorID != null) {
                                            MobileTransactionUtils.updateExistingUpdateTransaction(conn, updateErrorID.Value, updateError);
                                        }
                                        mtc.UpdateObjects.Add(updateError);
                                    }
                                    else {
                                        mtc.UpdateObjects.Add(u);
                                    }
                                }
                                break;
                            } //end switch
                        }
                        catch (Exception e) {
                            Logger.WriteException("CommFunc getNextTransactionGroup", e);
                        }
                    } //end while
                }
                // These three calls run only when the reader finished without throwing. The
                // context is returned either way.
                mtc.RefreshTransactions();
                mtc.ResetTranasctionInformation();
                mtc.PopulateAtfUploadPaths();
            }
            catch (Exception e) {
                Logger.WriteException("CommFunc getNextTransactionGroup", e);
            }

            return mtc;
        }

        /// <summary>
        /// Writes one SyncError activity entry describing the queue size and its oldest row.
        /// Nothing is logged when the queue is empty.
        /// </summary>
        public static void writeUploadPausedActivityLog() {
            var conn = DbConnectionProvider.SqliteConn;
            SQLiteCommand uploadCmd = conn.CreateCommand();
            uploadCmd.CommandText = "select Count(*) from UpdateQueue_vod";
            // Stays -1 if the count query fails, so the message then reports -1 transactions.
            // Example: 12 queued rows give "Suspended Upload Queue with 12 transactions".
            int count = -1;
            try {
                count = uploadCmd.ExecuteScalar<int>();
            }
            catch (Exception e) {
                Logger.WriteException("CommFunc writeUploadPausedActivityLog", e);
            }
            string result_text = $"Suspended Upload Queue with {count} transactions";
            uploadCmd.CommandText = "SELECT CreatedDate, SObjectId, ObjectType FROM UpdateQueue_vod ORDER BY id ASC LIMIT 1";
            try {
                using (var dr = uploadCmd.ExecuteReader()) {
                    int udpateDateOrdinal = dr.GetOrdinal("CreatedDate");
                    int sobjIdOrdinal = dr.GetOrdinal("SObjectId");
                    int sobjectOrdinal = dr.GetOrdinal("ObjectType");
                    while (dr.Read()) {
                        try {
                            string sobjId = dr.VGetString(sobjIdOrdinal);
                            string sobjType = dr.VGetString(sobjectOrdinal);
                            string updateDate = dr.VGetString(udpateDateOrdinal);
                            // The oldest row's object type, id and created date fill the entry's
                            // detail fields. Returning here ends the method after that single
                            // entry.
                            ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("SyncError", "Upload Error", result_text, sobjType, sobjId, updateDate, null, null);
                            return;
                        }
                        catch (Exception ex) {
                            Logger.WriteException("CommFunc writeUploadPausedActivityLog", ex);
                        }
                    } //end while
                }
            }
            catch (Exception ex) {
                Logger.WriteException("CommFunc writeUploadPausedActivityLog", ex);
            }
        }

        /// <summary>
        /// Lists each distinct group once, ordered by the lowest row id in it: rows 1 (A), 2 (B), 3
        /// (A) give [A, B]. On error, the groups read so far are returned.
        /// </summary>
        public static List<string> GetAllTransactionGroupIds(SQLiteConnection conn) {
            var ret = new List<string>();
            try {
                using (var dr = conn.CreateCommand("SELECT GroupId FROM UpdateQueue_vod GROUP BY GroupId ORDER BY MIN(Id)").ExecuteReader()) {
                    while (dr.Read()) {
                        string groupId = dr.ValString(0);
                        ret.Add(groupId);
                    }
                }
            }
            catch (Exception e) {
                Logger.WriteException("RealTimeSyncUtils GetAllTransactionGroupIds", e);
            }
            return ret;
        }

        /// <summary>
        /// Maps each group to its row count, storing a null count as 0; the same rows give A = 2
        /// and B = 1. Unlike GetAllTransactionGroupIds, the result carries no ordering.
        /// </summary>
        public static Dictionary<string, int> GetTransactionGroupRecordCounts(SQLiteConnection conn) {
            var ret = new Dictionary<string, int>();
            try {
                using (var dr = conn.CreateCommand("SELECT GroupId, COUNT(*) FROM UpdateQueue_vod GROUP BY GroupId").ExecuteReader()) {
                    while (dr.Read()) {
                        string groupId = dr.ValString(0);
                        int count = dr.VGetInt32(1) ?? 0;
                        ret[groupId] = count;
                    }
                }
            }
            catch (Exception e) {
                Logger.WriteException("RealTimeSyncUtils GetTransactionGroupRecordCounts", e);
            }
            return ret;
        }

        /// <summary>
        /// Removes delete-tracking rows whose DeleteDate compares below the date SQLite returns for
        /// seven days before now, where date('now') is in UTC. Failures are only logged, so
        /// QueueObjectsOnUI goes on to build the queue.
        /// </summary>
        public static void PurgeDeleteTracking(SQLiteConnection conn) {
            try {
                string sql = $"DELETE " +
                    $" FROM DeleteTracking_vod " +
                    $"WHERE DeleteDate < date('now', '-7 days')";

                conn.CreateCommand(sql).ExecuteNonQuery();

            }
            catch (Exception ex) {
                Logger.WriteException("RealTimeSyncUtils PurgeDeleteTracking", ex);
            }
        }
    }
}
