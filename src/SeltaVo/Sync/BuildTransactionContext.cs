/*
 * Gathers locally pending records from a SQLite database into MobileTransactionContext objects for
 * upload, and writes the outcome back after the upload. One of the Build methods first collects
 * ids and records for a given scope: a general sync, remote meetings, sent emails, preferences or
 * a single shadow account. BuildMobileTransactionObjectPhase2 then loads full call reports,
 * master-detail and order transactions into a context built this way, reading the id lists that
 * context already holds. After the upload, UpdateMobileTransactionObjects or
 * UpdateSubmittedMobileTransactionObjects open a fresh connection and record sync logs, errors and
 * cleared flags in one transaction. The instance holds only the injected logger, and progress
 * messages go to the static ActivityLog tagged with CommFunc.SyncId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Service;
using SQLite;
using Tortenex.CrmDesktop.Common.Models;
using CommonServiceLocator;
using MelneDor.Common.Wrappers;

namespace SeltaVo.Sync
{
    public class BuildTransactionContext
    {
        /// <summary>
        /// Receives exceptions from phase two and failed commits; it is set once by the
        /// constructor.
        /// </summary>
        private ILogWrapper _logger;

        public BuildTransactionContext(ILogWrapper logger) 
        {
            _logger = logger;
        }

        /// <summary>
        /// Collects what a general sync will send: changed call report ids, new, deleted and
        /// updated objects, call objectives, master-detail and order ids, plus expense
        /// transactions. checkNewDescribe is only passed through to UpdateObject.getUpdatedObjects.
        /// Expense deletes and expense attachments are moved out of the generic lists so each
        /// record is sent through exactly one path. When every list is empty, a parameterless
        /// context is returned instead.
        /// </summary>
        internal MobileTransactionContext BuildMobileTransactionObject(SQLiteConnection conn, bool checkNewDescribe = true)
        {
            var reportInfos = MobileTransactionUtils.getNewChangedCallReportIds(conn);
            var otherObjects = new List<ObjectSync>();
            otherObjects.AddRange(ObjectSync.getNewObjects(conn));
            List<ObjectSync> deleteObjects = ObjectSync.getDeletedObjects(conn);
            List<UpdateObject> updateObjects = UpdateObject.getUpdatedObjects(conn, checkNewDescribe);
            List<ObjectSync> callObjectives = ObjectSync.getCallObjectives(conn);
            
            int newCallsCount = reportInfos.Count;
            if (newCallsCount > 0)
            {
                // Written only when calls are pending, with a singular or plural form: one call
                // gives "Sending 1 Call." and three give "Sending 3 Calls.".
                ActivityLog.updateActionLog("Sync", "", "Sending " + newCallsCount + ((newCallsCount == 1) ? " Call." : " Calls."), CommFunc.SyncId, "", "", "", "", ActivityLog.logid.Sync);
            }

            List<MasterDetailObjectInfo> masterDetailInfos = new List<MasterDetailObjectInfo>();
            // DCR infos are kept apart from the other master-detail infos so phase two can merge
            // child DCR lines into their parent before upload.
            List<MasterDetailObjectInfo> dcrDetailInfos = new List<MasterDetailObjectInfo>();
            // Each lookup names the master table, the detail table and the detail column that
            // links back to the master.
            masterDetailInfos.AddRange(MasterDetailObject.getMasterDetailObjectsId(conn, "sample_inventory__v", "sample_inventory_item__v", "inventory_name__v"));
            masterDetailInfos.AddRange(MasterDetailObject.getMasterDetailObjectsId(conn, "inventory_monitoring__v", "inventory_monitoring_line__v", "inventory_monitoring__v"));
            // DCR Masters MUST be synced before the DCR Detail records (parent_data_change_request__v must exist on the server when the DCR children are processed)
            dcrDetailInfos.AddRange(MasterDetailObject.getMasterDetailObjectsId(conn, "data_change_request__v", "data_change_request_line__v", "data_change_request__v", " order by parent_data_change_request__v"));
            masterDetailInfos.AddRange(MasterDetailObject.getMasterDetailObjectsId(conn, "medical_inquiry_fulfillment__v", "medical_inquiry_fulfillment_response__v", "medical_inquiry_fulfillment__v"));
            masterDetailInfos.AddRange(MasterDetailObject.getMasterDetailObjectsId(conn, "content_acknowledgement__v", "content_acknowledgement_item__v", "content_acknowledgement__v"));
            
            List<OrderObjectInfo> orderTransInfos = OrderObject.getOrderTransactionIds(conn);
            // Deletes of the three expense object types are taken out of deleteObjects and handed
            // to GetExpenseTransactions, so they are not also sent as plain deletes.
            List<ObjectSync> expenseDeletes = deleteObjects
                .Where(o => o.SObjectType == "expense_header__v" || o.SObjectType == "expense_line__v" || o.SObjectType == "expense_attribution__v").ToList();
            deleteObjects.RemoveAll(o => expenseDeletes.Contains(o));

            // Build standalone ExpenseObject transactions grouped by header
            List<ExpenseObject> expenseTransactions = ExpenseObject.GetExpenseTransactions(conn, expenseDeletes);

            // Identify expense attachment creates (must move from otherObjects to expenseTransactions)
            HashSet<string> expenseHeaderIds = new HashSet<string>(expenseTransactions.Select(e => e.HeaderId));
            // An attachment create counts as an expense attachment only if it has an
            // object_record_id__sys that matches the header id of a built expense transaction.
            // Creates that lack the key are left in otherObjects.
            List<ObjectSync> expenseAttachmentCreates = otherObjects
                .Where(o => o.SObjectType == "attachment__sys" && o.Data.TryGetValue("object_record_id__sys", out var orid) && expenseHeaderIds.Contains(orid)).ToList();
            otherObjects.RemoveAll(o => expenseAttachmentCreates.Contains(o));

            // Identify expense attachment deletes (Name = 'expense_header__v')
            List<ObjectSync> expenseAttachmentDeletes = deleteObjects
                .Where(o => o.SObjectType == "attachment__sys" && o.Data.TryGetValue("Name", out var name) && name == "expense_header__v").ToList();
            // Expense attachment deletes leave the generic delete list only when an expense
            // transaction exists to carry them. With no expense transactions they stay in
            // deleteObjects and go out as ordinary deletes.
            if (expenseTransactions.Count > 0)
            {
                deleteObjects.RemoveAll(o => expenseAttachmentDeletes.Contains(o));
            }

            // Attach attachment transactions (creates + deletes) to expense transactions
            foreach (var expenseObj in expenseTransactions)
            {
                // Indexing object_record_id__sys directly is backed by the filter above, which
                // kept only creates where TryGetValue found that key. The attachment id becomes
                // the transaction id.
                foreach (var creat in expenseAttachmentCreates.Where(a => a.Data["object_record_id__sys"] == expenseObj.HeaderId))
                {
                    creat.TransactionId = creat.Data["attachment_id__sys"];
                    expenseObj.Transactions.Add(creat);
                }
                // Attachment deletes carry no header link, so all of them are attached to the
                // first expense transaction only. With three expense transactions, every delete
                // lands on the first one. The loop runs only when the list is non-empty, so
                // deletes removed above always land somewhere.
                if (expenseObj != expenseTransactions[0])
                {
                    continue;
                }
                foreach (var del in expenseAttachmentDeletes)
                {
                    del.TransactionId = del.Data["id"];
                    expenseObj.Transactions.Add(del);
                }
            }

            // Sums all nine collections; expense attachment creates and deletes are already inside
            // expenseTransactions, so they need no separate count.
            if (0 == reportInfos.Count + callObjectives.Count + otherObjects.Count + deleteObjects.Count + updateObjects.Count + masterDetailInfos.Count + dcrDetailInfos.Count + orderTransInfos.Count + expenseTransactions.Count)
            {
                return new MobileTransactionContext();
            }

            // ExpenseTransactions is not a constructor parameter and is set through the object
            // initializer.
            return new MobileTransactionContext(reportInfos, otherObjects, callObjectives, deleteObjects, updateObjects, masterDetailInfos, dcrDetailInfos, orderTransInfos)
            {
                ExpenseTransactions = expenseTransactions
            };
        }

        /// <summary>
        /// Builds a context holding only new remote_meeting__v records in the saved__v or
        /// scheduled__v state; every other list is empty. Unlike the sent-email and preferences
        /// builders, it returns a populated context even when nothing is found.
        /// </summary>
        internal MobileTransactionContext BuildRemoteMeetingMobileTransactionObject(SQLiteConnection conn)
        {
            List<CallReportInfo> reportInfos = new List<CallReportInfo>();
            List<ObjectSync> otherObjects = new List<ObjectSync>();
            // Resolves the value passed in the same argument position where the sent-email builder
            // passes its status field name.
            string status = SeltaVo.Model.SObject.GetAssociatedStatusName("remote_meeting__v", true);

            otherObjects.AddRange(ObjectSync.GetNewSubmittedObjects(conn, "remote_meeting__v", "saved__v", status));
            otherObjects.AddRange(ObjectSync.GetNewSubmittedObjects(conn, "remote_meeting__v", "scheduled__v", status));

            List<ObjectSync> deleteObjects = new List<ObjectSync>(); // remote meetings do not support updates or deletes
            List<UpdateObject> updateObjects = new List<UpdateObject>(); // remote meetings do not support updates or deletes
            List<ObjectSync> callObjectives = new List<ObjectSync>();

            // There will not be sample, attachment and discussion data attached to remote meetings.
            List<MasterDetailObjectInfo> masterDetailInfos = new List<MasterDetailObjectInfo>();
            List<MasterDetailObjectInfo> dcrDetailInfos = new List<MasterDetailObjectInfo>();
            List<OrderObjectInfo> orderTransInfos = new List<OrderObjectInfo>(); // remote meetings do not support orders

            return new MobileTransactionContext(reportInfos, otherObjects, callObjectives, deleteObjects, updateObjects, masterDetailInfos, dcrDetailInfos, orderTransInfos);
        }

        /// <summary>
        /// Same shape as the remote meeting builder, but for sent_email__v records. It returns the
        /// parameterless context when no saved or scheduled email is found.
        /// </summary>
        internal MobileTransactionContext BuildSentEmailMobileTransactionObject(SQLiteConnection conn)
        {
            List<CallReportInfo> reportInfos = new List<CallReportInfo>();
            List<ObjectSync> otherObjects = new List<ObjectSync>();
            
            otherObjects.AddRange(ObjectSync.GetNewSubmittedObjects(conn, "sent_email__v", "saved__v", "sent_email_status__v"));
            otherObjects.AddRange(ObjectSync.GetNewSubmittedObjects(conn, "sent_email__v", "scheduled__v", "sent_email_status__v"));

            List<ObjectSync> deleteObjects = new List<ObjectSync>(); // sent emails do not support updates or deletes
            List<UpdateObject> updateObjects = new List<UpdateObject>(); // sent emails do not support updates or deletes
            List<ObjectSync> callObjectives = new List<ObjectSync>();

            List<MasterDetailObjectInfo> masterDetailInfos = new List<MasterDetailObjectInfo>();
            List<MasterDetailObjectInfo> dcrDetailInfos = new List<MasterDetailObjectInfo>();
            List<OrderObjectInfo> orderTransInfos = new List<OrderObjectInfo>(); // sent emails do not support orders

            if (0 == otherObjects.Count)
            {
                return new MobileTransactionContext();
            }

            return new MobileTransactionContext(reportInfos, otherObjects, callObjectives, deleteObjects, updateObjects, masterDetailInfos, dcrDetailInfos, orderTransInfos);
        }

        /// <summary>
        /// Limits the sync to preferences__v records: new ones are read directly, and updated ones
        /// are filtered in memory from the full list of updated objects. The constructor is
        /// positional, so the new preferences fill the creates slot and the empty otherObjects list
        /// fills the deletes slot.
        /// </summary>
        internal MobileTransactionContext BuildPreferencesMobileTransactionObjet(SQLiteConnection conn)
        {
            List<CallReportInfo> reportInfos = new List<CallReportInfo>();
            List<ObjectSync> otherObjects = new List<ObjectSync>();
            List<ObjectSync> callObjectives = new List<ObjectSync>();
            List<MasterDetailObjectInfo> masterDetailInfos = new List<MasterDetailObjectInfo>();
            List<MasterDetailObjectInfo> dcrDetailInfos = new List<MasterDetailObjectInfo>();
            List<OrderObjectInfo> orderTransInfos = new List<OrderObjectInfo>();

            var newPreferenceObjects = ObjectSync.getNewObjects(conn, "preferences__v", "");
            var updatedPreferenceObjects = UpdateObject.getUpdatedObjects(conn, true)
                .Where(o => o.SObjectType == "preferences__v")
                .ToList();

            // Returns the parameterless context when neither new nor updated preferences exist.
            if ((newPreferenceObjects.Count + updatedPreferenceObjects.Count) == 0)
            {
                return new MobileTransactionContext();
            }

            return new MobileTransactionContext(reportInfos, newPreferenceObjects, callObjectives, otherObjects, updatedPreferenceObjects, masterDetailInfos, dcrDetailInfos, orderTransInfos);
        }

        /// <summary>
        /// Second phase for a context from BuildMobileTransactionObject: it turns ReportInfos,
        /// MasterDetailInfos, DCRDetailInfos and OrderTransInfos into full transaction objects and
        /// stores them on ctx, then writes a one-line summary to the activity log.
        /// </summary>
        internal void BuildMobileTransactionObjectPhase2(SQLiteConnection conn, MobileTransactionContext ctx)
        {
            try
            {
                // The loads run inside one transaction. A failure is logged and written to the
                // activity log rather than rethrown, so ctx keeps only the fields assigned before
                // the failure.
                conn.BeginTransaction();
                List<CallReport> reports = MobileTransactionUtils.getNewChangedCallReports(conn, ctx.ReportInfos);
                ctx.Reports = reports;

                // build master detail objects
                List<MasterDetailObject> masterDetailTransactions = new List<MasterDetailObject>();
                foreach (var info in ctx.MasterDetailInfos)
                {
                    masterDetailTransactions.AddRange(MasterDetailObject.getMasterDetailObjects(conn, info));
                }

                // build DCR master detail objects (grouping to make the DCR doc child/parent logic easier to follow)
                List<MasterDetailObject> dcrMasterDetailObjects = new List<MasterDetailObject>();
                foreach (var info in ctx.DCRDetailInfos)
                {
                    dcrMasterDetailObjects.AddRange(MasterDetailObject.getMasterDetailObjects(conn, info));
                }
                
                // DCR Parents (parent_data_change_request__v == null) MUST be uploaded before DCR Children
                Dictionary<string, MasterDetailObject> dcrDocParentToTransMap = new Dictionary<string, MasterDetailObject>();
                // Merges DCR lines. A record whose parent_data_change_request__v is empty is a
                // parent and is keyed by its id. A record with a value is a child, and its
                // transactions are appended to that parent's list. A record without the key is a
                // regular master-detail keyed by id. Example: parent P with 2 lines and child C
                // pointing at P with 1 line leave one map entry P with 3 lines. C is not sent as
                // its own object.
                foreach(var mObj in dcrMasterDetailObjects)
                {
                    string parentDCRId = null;
                    if(mObj.ParentTransaction.Data.TryGetValue("parent_data_change_request__v", out parentDCRId))
                    {
                        if(String.IsNullOrEmpty(parentDCRId))
                        {
                            // DCR Parent
                            dcrDocParentToTransMap[mObj.ParentTransaction.Data["id"]] = mObj;
                        }
                        else
                        {
                            // DCR Child

                            // All main DCRs must be included in the "getMasterDetailObjects" records because the MasterDetailInfos are built off the record lineage table
                            // Because of that, the below code should always find a dcr parent because that is the main DCR record
                            MasterDetailObject dcrDocParent = null;
                            // A child whose parent is not yet in the map is skipped entirely, so
                            // parents must come before their children in dcrMasterDetailObjects.
                            if(dcrDocParentToTransMap.TryGetValue(parentDCRId, out dcrDocParent))
                            {
                                // Merge the children transaction lines into the parent transactions list
                                foreach(var trans in mObj.Transactions)
                                {
                                    dcrDocParent.Transactions.Add(trans);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Just a regular Master Detail
                        dcrDocParentToTransMap[mObj.ParentTransaction.Data["id"]] = mObj;
                    }
                }
                
                // Only merged parents and regular DCR-type records are added, after the non-DCR
                // master-detail transactions.
                masterDetailTransactions.AddRange(dcrDocParentToTransMap.Values);
                ctx.MasterDetailTransactions = masterDetailTransactions;
                
                // build order objects
                List<OrderObject> orderTransactions = OrderObject.getOrderTransactions(conn, ctx.OrderTransInfos);
                ctx.OrderTransactions = orderTransactions;
            }
            catch (Exception ex)
            {
                conn.Rollback();
                _logger.WriteException("BuildMobileTransactionObjectPhase2 - error occurred", ex);
                ServiceLocator.Current.GetInstance<IActivityLogWrapper>().WriteToActivityLog("InternalError", "CommFunc", "Error in BuildMobileTransactionObjectPhase2 - " + ex.Message);
            }
            finally
            {
                conn.Commit();
            }

            // Log the sync type being built
            try
            {
                // ToHashSet lists each type name once, so two calls of type A and one of type B
                // give the two names A and B.
                string reportTypes = string.Join(",", ctx.Reports.Select(x => x.EntityName).ToHashSet());
                string deletesTypes = string.Join(",", ctx.DeleteObjects.Select(x => x.SObjectType).ToHashSet());
                string updateTypes = string.Join(",", ctx.UpdateObjects.Select(x => x.SObjectType).ToHashSet());
                string createTypes = string.Join(",", ctx.OtherObjects.Select(x => x.SObjectType).ToHashSet());
                string masterDetailTypes = string.Join(",", ctx.MasterDetailTransactions.Select(x => x.SObjectType).ToHashSet());

                StringBuilder syncMessage = new StringBuilder("Uploading ");
                // Each non-empty group adds "count noun (types)". For example, 2 deletes and 1
                // update give "Uploading 2 deletes (...) 1 updates (...) ". A single call is
                // described by its entity name, its id and its attached data instead.
                if (ctx.Reports.Count > 0)
                {
                    if (ctx.Reports.Count == 1)
                    {
                        string callId = "";
                        if (ctx.Reports[0].Data != null)
                        {
                            // callId stays "" when the report has no Data or its Data has no id.
                            ctx.Reports[0].Data.TryGetValue("id", out callId);
                        }
                        syncMessage.Append($"1 call for { ctx.Reports[0].EntityName } ({callId}) {BuildAdditionalInfo(ctx)}");
                    }
                    else
                    {
                        syncMessage.Append(ctx.Reports.Count).Append($" calls ({reportTypes}) ");
                    }
                }
                if (ctx.DeleteObjects.Count > 0)
                {
                    syncMessage.Append(ctx.DeleteObjects.Count).Append($" deletes ({deletesTypes}) ");
                }
                if (ctx.UpdateObjects.Count > 0)
                {
                    syncMessage.Append(ctx.UpdateObjects.Count).Append($" updates ({updateTypes}) ");
                }
                if (ctx.OtherObjects.Count > 0)
                {
                    syncMessage.Append(ctx.OtherObjects.Count).Append($" creates ({createTypes}) ");
                }
                if (ctx.OrderTransactions.Count > 0)
                {
                    syncMessage.Append(ctx.OrderTransactions.Count).Append($" orders ");
                }
                if (ctx.MasterDetailTransactions.Count > 0)
                {
                    syncMessage.Append(ctx.MasterDetailTransactions.Count).Append($" MasterDetails ({masterDetailTypes})");
                }
                ActivityLog.updateActionLog("AutoSync", "", syncMessage.ToString(), CommFunc.SyncId, CommFunc.SyncId, CommFunc.SyncId, CommFunc.SyncId, CommFunc.SyncId, ActivityLog.logid.SyncMessage);
            }
            catch (Exception ex)
            {
                _logger.WriteException("BuildMobileTransactionObjectPhase2 - activity logging", ex);
            }
        }

        /// <summary>
        /// Wraps the master-detail object loaded for one master DCR id in a context whose other
        /// lists are empty, using the six-argument constructor. PopulateAtfUploadPaths is then
        /// called on that context before it is returned.
        /// </summary>
        internal MobileTransactionContext BuildShadowAccountMobileTransactionObject(SQLiteConnection conn, string masterDCRId)
        { 

            // Set up the data for the shadow account
            var shadowAccount = MasterDetailObject.getShadowAccountMasterDetailObject(conn, masterDCRId);
            var masterObjects = new List<MasterDetailObject>() { shadowAccount };
            var mobileTrans = new MobileTransactionContext(new List<CallReport>(), new List<ObjectSync>(), new List<ObjectSync>(), new List<UpdateObject>(), masterObjects, new List<OrderObject>());
            mobileTrans.PopulateAtfUploadPaths();

            return mobileTrans;
        }

        /// <summary>
        /// Records the outcome of an upload for the given syncType. Resend checks and timestamp
        /// updates run first, outside the transaction. Unlocks are then cleared, and sync logs,
        /// error flags and saved errors are written for each group before a single commit. It
        /// returns false only when that commit throws; exceptions from earlier calls are not caught
        /// here and reach the caller.
        /// </summary>
        internal bool UpdateMobileTransactionObjects(MobileTransactionContext mobileTransactionObject, SyncType syncType)
        {
            // conn has to be separate
            // CommFunc.updateMasterStatus accesses the database
            // will get error "database is locked"
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                CommFunc.checkForResend(conn, mobileTransactionObject.Reports, syncType);
                mobileTransactionObject.UpdateTimeStampForTransactionObjects(conn, syncType);

                // update everything else
                conn.BeginTransaction();

                // Runs first inside the transaction, so the cleared unlocks are committed together
                // with the logs and errors below.
                MobileTransactionUtils.clearUnlocks(conn);

                MobileTransactionUtils.writeSyncLog(conn, mobileTransactionObject.Reports, syncType);
                MobileTransactionUtils.writeSyncLog(conn, mobileTransactionObject.OtherObjects);
                MobileTransactionUtils.writeSyncLog(conn, mobileTransactionObject.CallObjectives);
                MobileTransactionUtils.writeSyncLog(conn, mobileTransactionObject.DeleteObjects);
                MobileTransactionUtils.writeSyncLog(conn, mobileTransactionObject.UpdateObjects);
                MobileTransactionUtils.writeSyncLog(conn, mobileTransactionObject.OrderTransactions);
                MobileTransactionUtils.WriteSyncLog(conn, mobileTransactionObject.ExpenseTransactions);

                MobileTransactionUtils.writeErrors(conn, mobileTransactionObject.OtherObjects);
                MobileTransactionUtils.writeCallObjectiveErrors(conn, mobileTransactionObject.CallObjectives);
                MobileTransactionUtils.writeErrors(conn, mobileTransactionObject.MasterDetailTransactions);
                MobileTransactionUtils.writeErrors(conn, mobileTransactionObject.DeleteObjects, true);
                MobileTransactionUtils.writeErrors(conn, mobileTransactionObject.UpdateObjects);
                MobileTransactionUtils.writeErrors(conn, mobileTransactionObject.OrderTransactions);
                MobileTransactionUtils.WriteErrors(conn, mobileTransactionObject.ExpenseTransactions);

                MobileTransactionUtils.saveCallErrors(conn, mobileTransactionObject.Reports, syncType);
                MobileTransactionUtils.saveObjectSyncErrors(conn, mobileTransactionObject.OtherObjects);
                MobileTransactionUtils.saveCallObjectiveSyncErrors(conn, mobileTransactionObject.CallObjectives);
                MobileTransactionUtils.saveMasterDetailObjectErrors(conn, mobileTransactionObject.MasterDetailTransactions);
                MobileTransactionUtils.saveDeleteSyncErrors(conn, mobileTransactionObject.DeleteObjects);
                MobileTransactionUtils.saveUpdateObjectErrors(conn, mobileTransactionObject.UpdateObjects);
                MobileTransactionUtils.saveMasterDetailObjectErrors(conn, mobileTransactionObject.OrderTransactions);
                MobileTransactionUtils.SaveExpenseObjectErrors(conn, mobileTransactionObject.ExpenseTransactions);

                try
                {
                    conn.Commit();
                }
                catch (Exception ex)
                {
                    _logger.WriteException("Commit", ex);
                    // The commit failure's stack trace, not its message, goes to the activity log
                    // under UpdateFailed before false is returned.
                    SeltaVo.Service.ActivityLog.updateActionLog("SyncError", "", "Error during cleanup commit. " + ex.StackTrace, CommFunc.SyncId, "", "", "", "", SeltaVo.Service.ActivityLog.logid.UpdateFailed);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Post-upload bookkeeping for a submitted sync, with every step, including the timestamp
        /// update, inside one transaction. Submitted flags are cleared for reports, creates,
        /// orders, master-detail and expense transactions, and local deletes are cleared. Update
        /// rows are logged and then their submitted state is cleared. Call objectives are not
        /// touched here.
        /// </summary>
        internal bool UpdateSubmittedMobileTransactionObjects(MobileTransactionContext mobileTransactionObject)
        {
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                // update everything else
                conn.BeginTransaction();

                // Always uses SyncType.SUBMITTED, unlike the general update method, which takes
                // the sync type as a parameter.
                mobileTransactionObject.UpdateTimeStampForTransactionObjects(conn, SyncType.SUBMITTED);

                MobileTransactionUtils.clearSubmittedFlags(conn, mobileTransactionObject.Reports);
                MobileTransactionUtils.clearSubmittedFlags(conn, mobileTransactionObject.OtherObjects);
                MobileTransactionUtils.clearSubmittedFlags(conn, mobileTransactionObject.OrderTransactions);
                MobileTransactionUtils.clearSubmittedFlags(conn, mobileTransactionObject.MasterDetailTransactions);
                MobileTransactionUtils.ClearSubmittedFlags(conn, mobileTransactionObject.ExpenseTransactions);

                MobileTransactionUtils.writeErrors(conn, mobileTransactionObject.OrderTransactions);
                MobileTransactionUtils.writeErrors(conn, mobileTransactionObject.MasterDetailTransactions);

                MobileTransactionUtils.clearDeletes(conn, mobileTransactionObject.DeleteObjects);

                MobileTransactionUtils.writeSyncLog(conn, mobileTransactionObject.Reports, SyncType.SUBMITTED);
                MobileTransactionUtils.writeSyncLog(conn, mobileTransactionObject.OtherObjects);
                MobileTransactionUtils.writeErrors(conn, mobileTransactionObject.OtherObjects);

                MobileTransactionUtils.writeSyncLog(conn, mobileTransactionObject.UpdateObjects);
                MobileTransactionUtils.writeErrors(conn, mobileTransactionObject.UpdateObjects);
                // Runs after the update objects' sync log and errors have been written, as the
                // last step before the commit.
                UpdateObject.clearSubmittedUpdates(conn, mobileTransactionObject.UpdateObjects);

                try
                {
                    conn.Commit();
                }
                catch (Exception ex)
                {
                    _logger.WriteException("Commit", ex);
                    SeltaVo.Service.ActivityLog.updateActionLog("SyncError", "", "Error during cleanup commit. " + ex.StackTrace, CommFunc.SyncId, "", "", "", "", SeltaVo.Service.ActivityLog.logid.UpdateFailed);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Builds the "with ..." suffix for the single-call summary from the first report's related
        /// data counts. Each non-empty group adds " N label,", so 2 samples and 1 attachment give
        /// "with 2 Sample, 1 Attachments,", keeping the trailing comma. Phase two calls it only
        /// when there is exactly one report.
        /// </summary>
        private string BuildAdditionalInfo(MobileTransactionContext ctx)
        {
            StringBuilder sb = new StringBuilder("with");

            if (ctx.Reports[0].SampleData.Count > 0) sb.Append($" {ctx.Reports[0].SampleData.Count} Sample,");
            if (ctx.Reports[0].AttachmentData.Count > 0) sb.Append($" {ctx.Reports[0].AttachmentData.Count} Attachments,");
            if (ctx.Reports[0].ExpenseData.Count > 0) { sb.Append($" {ctx.Reports[0].ExpenseData.Count} Expense,"); }
            // ExpenseData and MultiExpenseData share the label "Expense", so when both are
            // non-empty the label appears twice.
            if (ctx.Reports[0].MultiExpenseData.Count > 0) { sb.Append($" {ctx.Reports[0].MultiExpenseData.Count} Expense,"); }
            if (ctx.Reports[0].DiscussionData.Count > 0) { sb.Append($" {ctx.Reports[0].DiscussionData.Count} Discussion,"); }
            if (ctx.Reports[0].FollowupTaskData.Count > 0) { sb.Append($" {ctx.Reports[0].FollowupTaskData.Count} FollowupTaskData,"); }
            if (ctx.Reports[0].TaskData.Count > 0) { sb.Append($" {ctx.Reports[0].TaskData.Count} Task,"); }
            if (ctx.Reports[0].SurveyData.Count > 0) { sb.Append($" {ctx.Reports[0].SurveyData.Count} Survey,"); }
            if (ctx.Reports[0].KeyMessageData.Count > 0) { sb.Append($" {ctx.Reports[0].KeyMessageData.Count} Key Message,"); }
            if (ctx.Reports[0].MedicalDiscussions.Count > 0) { sb.Append($" {ctx.Reports[0].MedicalDiscussions.Count} Medical Discussion,"); }

            // When no group was appended, the builder still holds just "with", and the suffix is
            // cleared to an empty string.
            if (sb.Length <= "with".Length) { sb.Clear(); }

            return sb.ToString();
        }
    }
}
