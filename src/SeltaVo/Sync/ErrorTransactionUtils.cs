/*
 * Replays stored sync transactions against the local SQLite object model. ApplyErrorTransactions
 * gathers one context from the ErrorTransactions_vod table and one per real-time group id. It then
 * reapplies each context in a fixed order of transaction kinds and clears that context's process
 * flags. BuildErrorTransactionContext reads the table rows, skips records that still have
 * update-queue entries, and deserializes each Base64 payload into the list matching its
 * TransactionType. Failures there are logged, and a possibly partial context is returned.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Models;
using SeltaVo.Metadata.Utilities;
using SeltaVo.Repository;
using SeltaVo.Service;

namespace SeltaVo.Sync
{
    public class ErrorTransactionUtils
    {
        /// <summary>
        /// Applies the transactions in ErrorTransactions_vod to the object model
        /// </summary>
        public static void ApplyErrorTransactions(SQLite.SQLiteConnection conn, bool triggerAutoSend = true)
        {
            var allTransactionContexts = new List<MobileTransactionContext>();

            // ErrorTransactions_vod transactions
            MobileTransactionContext mobileTransCtx = BuildErrorTransactionContext(conn, null, true);
            // The error context goes first in the list, so its transactions are reapplied before
            // any real-time context's.
            allTransactionContexts.Add(mobileTransCtx);

            // Local transactions for active and pending real-time messages
            var rtGroupIds = RealTimeSyncUtils.GetAllTransactionGroupIds(conn);
            var realTimeTransCtxs = new List<MobileTransactionContext>();
            foreach (var groupId in rtGroupIds)
            {
                // note that GetTransactionContext will already handle deduplication of combined error + real-time transactions via checkForUpdateQueueItem
                var ctx = RealTimeSyncUtils.GetTransactionContext(conn, groupId);
                // Groups whose context comes back null are left out.
                if (ctx != null)
                {
                    realTimeTransCtxs.Add(ctx);
                }
            }
            allTransactionContexts.AddRange(realTimeTransCtxs);

            // The binder is built from the other-object syncs of every context before any reapply
            // starts. They all share it, and it is refreshed once after the loop.
            var customBinder = CustomBinderReapplyBatch.Create(mobileTransCtx.OtherObjects, realTimeTransCtxs.SelectMany(ctx => ctx.OtherObjects));
            foreach (var transCtx in allTransactionContexts)
            {
                // This order of transactions is kind of arbitrary.
                foreach (var report in transCtx.Reports) { report.Save(conn); }
                // Only other-object syncs receive the shared binder; the later reapply calls do
                // not.
                foreach (var obj in transCtx.OtherObjects) { obj.reapply(conn, triggerAutoSend, customBinder); }

                // order of call objectives, deletes, and updates in the ErrorTransactions_vod table can make these order-dependent relative to each other.
                // so we process them within the per-call report iteration, so runs whole cycle of all call objects, deletes, and updates for each call report
                foreach (var cobj in transCtx.CallObjectives) { cobj.reapply(conn, triggerAutoSend); }
                foreach (var delobj in transCtx.DeleteObjects) { delobj.reapply(conn, triggerAutoSend); }
                // Updates go through reapplyReal and get no triggerAutoSend flag.
                foreach (var update in transCtx.UpdateObjects) { update.reapplyReal(conn); }

                // these are probably not needed ... we don't do order
                foreach (var masterDetail in transCtx.MasterDetailTransactions) { masterDetail.reapply(conn); }
                foreach (var orderObjectSync in transCtx.OrderTransactions) { orderObjectSync.reapply(conn); }
                foreach (var expense in transCtx.ExpenseTransactions) { expense.Reapply(conn); }

                // Flags are cleared per context, right after that context's transactions have been
                // reapplied.
                transCtx.ClearProcessFlags(conn);
            }

            // Runs once, after all contexts, so it sees every row the other-object syncs touched.
            customBinder.RefreshActiveRows(conn);
        }

        /// <summary>
        /// Builds a mobile transaction context object from the error transactions
        /// </summary>
        public static MobileTransactionContext BuildErrorTransactionContext(SQLite.SQLiteConnection conn, string objectId = null, bool skipCleared = false)
        {
            var ctx = new MobileTransactionContext();

            var readCmd = conn.CreateCommand();
            readCmd.CommandText = "select SObjectId, TransactionType, TransactionData from ErrorTransactions_vod";
            if (skipCleared)
            {
                readCmd.CommandText += " where IsCleared != 'TRUE'";
            }
            if (objectId != null)
            {
                // Chooses AND or WHERE according to whether a WHERE was already added. Example:
                // objectId "X" with skipCleared false gives "... from ErrorTransactions_vod WHERE
                // SObjectId = ?".
                readCmd.CommandText += skipCleared ? " AND SObjectId = ?" : " WHERE SObjectId = ?";
                readCmd.Bind(objectId);
            }

            try
            {
                using (var reader = readCmd.ExecuteReader())
                {
                    int IdC = reader.GetOrdinal("SObjectId");
                    int TransactionTypeC = reader.GetOrdinal("TransactionType");
                    int TransactionDataC = reader.GetOrdinal("TransactionData");
                    while (reader.Read())
                    {
                        try
                        {
                            string SObjectId = reader.VGetString(IdC);

                            // if the record is in the UpdateQueue we need to let the record continue to be updated as it could
                            // be modified while the error transaction was open
                            if (MobileTransactionUtils.checkForUpdateQueueItem(conn, SObjectId))
                                continue;
                            var transactionTypeString = reader.VGetString(TransactionTypeC);

                            // Enum.Parse throws on a name that is not a TransactionType member.
                            // The inner catch logs it and skips only that row, and reading
                            // continues with the next one.
                            TransactionType tType = (TransactionType)Enum.Parse(typeof(TransactionType), transactionTypeString);
                            var TransactionData = reader.VGetString(TransactionDataC);
                            switch (tType)
                            {
                                case TransactionType.CallReport:
                                    CallReport report = SerializeUtility.FromBase64String<CallReport>(TransactionData);
                                    ctx.Reports.Add(report);
                                    break;
                                case TransactionType.DeleteObject:
                                    // The payload type is ObjectSync here and in the CallObjective
                                    // case; only the stored TransactionType decides which list it
                                    // joins.
                                    ObjectSync deleteObject = SerializeUtility.FromBase64String<ObjectSync>(TransactionData);
                                    ctx.DeleteObjects.Add(deleteObject);
                                    break;
                                case TransactionType.MasterDetailObject:
                                    MasterDetailObject md = SerializeUtility.FromBase64String<MasterDetailObject>(TransactionData);
                                    ctx.MasterDetailTransactions.Add(md);
                                    break;
                                case TransactionType.ObjectSync:
                                    ObjectSync obj = SerializeUtility.FromBase64String<ObjectSync>(TransactionData);
                                    // An ObjectSync transaction that is a delete is applied with the
                                    // deletes, not with the other objects.
                                    if (obj.IsDelete)
                                    {
                                        ctx.DeleteObjects.Add(obj);
                                    }
                                    else
                                    {
                                        ctx.OtherObjects.Add(obj);
                                    }
                                    break;
                                case TransactionType.CallObjective:
                                    ObjectSync callObj = SerializeUtility.FromBase64String<ObjectSync>(TransactionData);
                                    ctx.CallObjectives.Add(callObj);
                                    break;
                                case TransactionType.OrderObject:
                                    OrderObject od = SerializeUtility.FromBase64String<OrderObject>(TransactionData);
                                    ctx.OrderTransactions.Add(od);
                                    break;
                                case TransactionType.ExpenseObject:
                                    ExpenseObject ex = SerializeUtility.FromBase64String<ExpenseObject>(TransactionData);
                                    ctx.ExpenseTransactions.Add(ex);
                                    break;
                                case TransactionType.UpdateObject:
                                    UpdateObject uo = SerializeUtility.FromBase64String<UpdateObject>(TransactionData);
                                    ctx.UpdateObjects.Add(uo);
                                    break;
                                // Parsed types with no case here are ignored.
                                default:
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteException("CommFunc buildErrorTransactionContext", ex);
                        }
                    }
                }
                // Runs only when the whole read succeeds. After an outer exception, the context is
                // returned with the rows gathered so far and without this refresh.
                ctx.RefreshTransactions();
            }
            catch (Exception ex)
            {
                Logger.WriteException("CommFunc buildErrorTransactionContext", ex);
                ServiceLocator.Current.GetInstance<IActivityLogWrapper>()
                    .WriteToActivityLog("InternalError", "MobileTransactionUtils", "Error in buildErrorTransactionContext - " + ex.Message, "", "", "", "", "");
            }
            return ctx;
        }
    }
}
