using CommonServiceLocator;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo;
using SeltaVo.Auth;
using SeltaVo.Database;

namespace SeltaVo.Sync
{
    /// <summary>
    /// Base class for specifying a MobileTransaction uploader for API connection
    /// </summary>
    public abstract class MobileTransactionUploaderBaseAPI : IMobileTransactionUploaderAPI
    {
        protected readonly IAuthLogger Logger;
        protected readonly ICommFuncCallerEx CommFuncCaller;
        protected readonly SeltaVo.Settings.ITortenexMessageManager MessageManager;
        protected readonly SeltaVo.Service.IActivityLogWrapper ActivityLogWrapper;


        /// <summary>
        /// Constructor for uploader.
        /// </summary>
        /// <param name="commFuncCaller">Callbacks for the comm function.</param>
        /// <param name="logger">Logger for logging network communication to a file.</param>
        protected MobileTransactionUploaderBaseAPI(ICommFuncCallerEx commFuncCaller, IAuthLogger logger, SeltaVo.Settings.ITortenexMessageManager messageManager, SeltaVo.Service.IActivityLogWrapper activityLogWrapper)
        {
            if (commFuncCaller == null)
            {
                throw new ArgumentNullException("commFuncCaller");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            if (messageManager == null)
            {
                throw new ArgumentNullException("messageManager");
            }

            if (activityLogWrapper == null)
            {
                throw new ArgumentNullException("activityLogWrapper");
            }

            CommFuncCaller = commFuncCaller;
            Logger = logger;
            MessageManager = messageManager;
            ActivityLogWrapper = activityLogWrapper;
        }

        /// <summary>
        /// Sends all transaction objects to the server.
        /// </summary>
        /// <param name="cancellationToken">Cancellation Token</param>
        /// <param name="syncType">the sync type</param>
        /// <returns>error count</returns>
        public virtual async Task<int> Send(CancellationToken cancellationToken, SyncType syncType)
        {
            int errorCount = 0;
            // The group that last got a not-found answer; a second one for it ends the send.
            string notFoundGroupId = null;

            if (RealTimeSyncUtils.IsAutoSyncDisabled)
            {
                return errorCount;
            }

            // The id is generated once per Send call, so every group uploaded in this pass shares
            // it in activity log entries.
            string syncId = "SYNCID" + Guid.NewGuid().ToString();

            // Snapshot of record counts per group taken before any upload. It is the denominator
            // base for progress and grows only when new groups appear.
            Dictionary<string, int> transactionGroupRecordCounts = CommFuncCaller.GetTransactionGroupRecordCounts();
            HashSet<string> processedGroupIds = [];

            // Started is reported even when the queue turns out to be empty, and Completed is
            // reported after the loop, so callers always see both states on a normal exit.
            AutoSyncStatusManager.Instance.UpdateStatus(AutoSyncStatus.Started, 0, 0);

            // Groups are pulled one at a time rather than listed up front, because each one is
            // removed from the queue only after it has been handled.
            MobileTransactionContext mobileTransactionObject = CommFuncCaller.GetNextTransactionGroup();

            if (mobileTransactionObject != null)
            {
                CommFuncCaller.ReportMessage(MessageManager.GetMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_TABLET_SENDING_DATA,
                                                            Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Sending data...", []), false);

            }

            while (mobileTransactionObject != null)
            {
                // An empty group is dropped from the queue without any upload or progress update.
                // It is not counted as processed.
                if (mobileTransactionObject.TransactionsCount == 0)
                {
                    CommFuncCaller.RemoveGroupFromUploadQueue(mobileTransactionObject.GroupId);
                    mobileTransactionObject = CommFuncCaller.GetNextTransactionGroup();
                    continue;
                }
                
                // Update progress tracking
                UpdateSyncProgressStatus(transactionGroupRecordCounts, processedGroupIds, mobileTransactionObject);


                try
                {
                    using (Stream mobileTransactionStream = new MemoryStream())
                    {
                        //Before beginning, create a mobileCommunication object based on the mobile transaction object passed to send.
                       MobileCommunication comm = CommFuncCaller.BuildMobileComm(mobileTransactionStream, mobileTransactionObject, false);

                       // BuildMobileComm produced nothing to send for this group. The transaction
                       // information is reset and every collection's errors are written to the
                       // local error tables. Then the group is dropped so the loop can move on.
                       if (comm.TransactionGroups.Count == 0)
                       {
                           IDbConnectionProvider dbCon = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
                           // The reset happens before the error writers run, so they see the
                           // group's state after the reset.
                           mobileTransactionObject.ResetTranasctionInformation();

                           MobileTransactionUtils.saveCallErrors(dbCon.SqliteConn, mobileTransactionObject.Reports, syncType);
                           MobileTransactionUtils.saveObjectSyncErrors(dbCon.SqliteConn, mobileTransactionObject.OtherObjects);
                           MobileTransactionUtils.saveCallObjectiveSyncErrors(dbCon.SqliteConn, mobileTransactionObject.CallObjectives);
                           MobileTransactionUtils.saveMasterDetailObjectErrors(dbCon.SqliteConn, mobileTransactionObject.MasterDetailTransactions);
                           MobileTransactionUtils.saveDeleteSyncErrors(dbCon.SqliteConn, mobileTransactionObject.DeleteObjects);
                           MobileTransactionUtils.saveUpdateObjectErrors(dbCon.SqliteConn, mobileTransactionObject.UpdateObjects);
                           MobileTransactionUtils.saveMasterDetailObjectErrors(dbCon.SqliteConn, mobileTransactionObject.OrderTransactions);
                           MobileTransactionUtils.SaveExpenseObjectErrors(dbCon.SqliteConn, mobileTransactionObject.ExpenseTransactions);

                           CommFuncCaller.RemoveGroupFromUploadQueue(mobileTransactionObject.GroupId);
                           mobileTransactionObject = CommFuncCaller.GetNextTransactionGroup();
                           continue;
                       }

                       // Attachment files are staged before the transaction payload is posted. A
                       // failure while staging throws into the catch below, and that ends Send
                       // with -1.
                       await UploadAttachmentFieldsToStaging(mobileTransactionObject);
                       UploadAndParseResult result = await UploadAndParse(mobileTransactionStream, comm, syncType, syncId).ConfigureAwait(false);

                       if (!result.IsSuccess)
                       {
                           // On 401 the session is cleared and refreshed. If the refresh succeeds,
                           // the same group is retried from the top of the loop. No retry limit is
                           // applied, so repeated 401s with successful refreshes keep looping on
                           // this group.
                           if (result.HTMLError == (int)HttpStatusCode.Unauthorized)
                           {
                                await CommFuncCaller.ClearSession();
                                bool isSuccess = await CommFuncCaller.RefreshSessionForOnline();
                                if(isSuccess == false)
                                {
                                    CommFuncCaller.PauseDownloadFromUploadError = true;
                                    CommFuncCaller.ClearTransactionGroupJobId(mobileTransactionObject.GroupId);
                                    CommFuncCaller.WritePauseActivityLogMessage();
                                    // The refresh failed, so download is paused and this group's
                                    // job id is cleared. The group stays queued for the next Send.
                                    return -1;
                                }
                                else
                                {
                                    //Start upload transaction again with new CSRF token
                                    mobileTransactionObject.ResetTranasctionInformation();
                                    continue;
                                }
                            
                           }
                            else if (result.ErrorCount == -1)
                            {
                                //fail normally with a -1.
                                CommFuncCaller.ClearTransactionGroupJobId(mobileTransactionObject.GroupId);
                                // Real-time sync returns the JSONExceptionError code, while other
                                // sync types return -1. Callers tell the two apart by that value.
                                if (syncType == SyncType.RealTime)
                                {
                                    return (int)MobileTransactionUploadResult.JSONExceptionError;
                                }
                                else
                                {
                                    return -1;
                                }
                                
                            }
                            else if (result.HTMLError == (int)HttpStatusCode.NotFound)
                            {
                                CommFuncCaller.PauseDownloadFromUploadError = true;
                                CommFuncCaller.ClearTransactionGroupJobId(mobileTransactionObject.GroupId);
                                CommFuncCaller.WritePauseActivityLogMessage();
                                bool isSuccess = await CommFuncCaller.RefreshSessionForOnline();
                                // The group stays queued: it is sent once more after the refresh,
                                // and a second not-found for it stops the send.
                                if (isSuccess == false || notFoundGroupId == mobileTransactionObject.GroupId)
                                {
                                    return -1;
                                }
                                else
                                {
                                    notFoundGroupId = mobileTransactionObject.GroupId;
                                    mobileTransactionObject = CommFuncCaller.GetNextTransactionGroup();
                                    continue;
                                }
                            }
                            else if (result.HTMLError == 600)
                            {
                                CommFuncCaller.PauseDownloadFromUploadError = true;
                                CommFuncCaller.ClearTransactionGroupJobId(mobileTransactionObject.GroupId);
                                CommFuncCaller.WritePauseActivityLogMessage();
                                if (syncType == SyncType.RealTime)
                                {
                                    return (int)MobileTransactionUploadResult.JSONExceptionError;
                                }
                                else
                                {
                                    return -1;
                                }
                            }
                          else
                          {
                               //general fail, returns -1 if fail.
                               if (syncType == SyncType.RealTime)
                               {
                                    return (int)MobileTransactionUploadResult.JSONExceptionError;
                               }
                               else
                               {
                                    return -1;
                               }
                          }
                       }
                       else
                        {
                            // A successful upload lifts any pause set by an earlier upload
                            // failure.
                            CommFuncCaller.PauseDownloadFromUploadError = false;
                            // Per-record errors reported by the server add to the total, but they
                            // do not stop the loop. Only transport or parse failures end Send
                            // early.
                            errorCount += result.ErrorCount;

                            ReportUnRespondedTransactions(comm);

                            // The upload time from the comm object is copied onto the context
                            // before UpdateMobileTransactionObjects, which receives the context.
                            mobileTransactionObject.UploadTimeStamp = comm.UploadTimeStamp;

                            //now that we've downloaded and parsed the result, we need to update the mobile transactions with object ids.
                            // and clear out the record in sqlite
                            if (!CommFuncCaller.UpdateMobileTransactionObjects(mobileTransactionObject, syncType))
                           {
                                //return failure if anything did not work.
                                return -1;
                           }

                            //remove all records from VReportMobile and VObjectMobile but save them in VReportMobileProcessed and VObjectMobileProcessed
                            //This is a soft delete. For call reports, you can hard delete after 30 days. Views will not show anything after this step is complete for the uploaded records.
                            await CommFuncCaller.MoveVTransToProcessed(mobileTransactionObject).ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the whole Send with -1, and the current group stays in
                    // the queue.
                    ActivityLogWrapper.WriteToActivityLog("SyncError", "TransactionSend ", ex.Message, syncId, "", "", "", "", Service.ActivityLog.logid.exceptionlog);
                    return -1;
                }

                //do this removal at the end in case of error.
                
                CommFuncCaller.RemoveGroupFromUploadQueue(mobileTransactionObject.GroupId);

                //move to the next transaction object
                mobileTransactionObject = CommFuncCaller.GetNextTransactionGroup();
                
            }

            //mobileTransactionObject was null. 
            //no transactions left to upload.
            //tell the user we are done.
            CommFuncCaller.ReportMessage(MessageManager.GetMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_TABLET_CHECKING_NEW,
                                                            Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Checking for new data...", []), false);

            // Only reached when the queue is drained. Early returns skip the Completed status and
            // the message above.
            AutoSyncStatusManager.Instance.UpdateStatus(AutoSyncStatus.Completed, 0, 0);
            // The result is the sum of per-record server errors across all groups. A value of 0
            // means no errors or that auto sync is disabled.
            return errorCount;
        }

        /// <summary>
        /// Sends every attachment path listed on the context to staging. Paths that yield no bytes
        /// are skipped silently.
        /// </summary>
        private async Task UploadAttachmentFieldsToStaging(MobileTransactionContext context)
        {
            if (context.AttachmentFieldPathsToUploadList.Any())
            {
                IAttachmentFieldService attachmentFieldService = ServiceLocator.Current.GetInstance<IAttachmentFieldService>();


                foreach (string localPath in context.AttachmentFieldPathsToUploadList)
                {
                    byte[] attachmentBytes = attachmentFieldService.GetAttachmentFieldBytesForUpload(localPath);

                    if (attachmentBytes == null || attachmentBytes.Length == 0)
                    {
                        continue;
                    }

                    // JPEG files go up as raw bytes, and every other file is decoded as UTF-8
                    // text. A binary file with another extension would be altered by that
                    // decoding.
                    if (localPath.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                        localPath.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                    {
                        await attachmentFieldService.UploadBytesAttachmentFieldToStaging(localPath, attachmentBytes);
                    }
                    else
                    {
                        await attachmentFieldService.UploadStringAttachmentFieldToStaging(localPath, Encoding.UTF8.GetString(attachmentBytes));
                    }

                }

            }
        }

        /// <summary>
        /// Reports cumulative progress in records. Groups first seen mid-sync are added to the
        /// total using their count at that moment, so the total can grow while a sync runs.
        /// </summary>
        private void UpdateSyncProgressStatus(Dictionary<string, int> transactionGroupRecordCounts, HashSet<string> processedGroupIds, MobileTransactionContext mobileTransactionObjectInProgress)
        {
            string transactionGroupInProgressId = mobileTransactionObjectInProgress.GroupId;
            int transactionGroupInProgresRecordCount = mobileTransactionObjectInProgress.TransactionsCount;

            var transactionGroupsRemaining = CommFuncCaller.GetTransactionGroupRecordCounts();

            foreach (var kvp in transactionGroupsRemaining)
            {
                // Existing entries keep their first-seen counts and are not refreshed, so
                // processed groups stay at their original size.
                if (!transactionGroupRecordCounts.ContainsKey(kvp.Key))
                {
                    transactionGroupRecordCounts.Add(kvp.Key, kvp.Value);
                }
            }

            // Covers a group that was absent from both snapshots, using the group's own
            // transaction count.
            if (!transactionGroupRecordCounts.ContainsKey(transactionGroupInProgressId))
            {
                transactionGroupRecordCounts.Add(transactionGroupInProgressId, transactionGroupInProgresRecordCount);
            }
            processedGroupIds.Add(transactionGroupInProgressId);

            int allTransactionGroupRecordCount = transactionGroupRecordCounts.Values.Sum();
            // Sums the recorded counts of every group started so far, including the current one.
            int processedTransactionRecordCount = transactionGroupRecordCounts
                .Where(kvp => processedGroupIds.Contains(kvp.Key))
                .Sum(kvp => kvp.Value);    

            AutoSyncStatusManager.Instance.UpdateStatus(AutoSyncStatus.InProgress, processedTransactionRecordCount, allTransactionGroupRecordCount);
        }

        /// <summary>
        /// The function to upload the transaction queue containing shadow account call report.
        /// </summary>
        /// <param name="masterDCRId">the mobile id of the master dcr</param>
        /// <returns>the result of the upload </returns>
        public virtual async Task<UploadAndParseShadowAccountResult> SendShadowAccount(
            string masterDCRId)
        {
            UploadAndParseShadowAccountResult uploadResult = null;
            // Unlike Send, this reuses the sync id supplied by CommFuncCaller instead of creating
            // a new one.
            string syncId = CommFuncCaller.GetSyncId();

            MobileTransactionContext mobileTransactionObject = CommFuncCaller.BuildShadowAccountMobileTransactionObject(masterDCRId);
            try
            {
                using (Stream mobileTransactionStream = new MemoryStream())
                {
                    //Before beginning, create a mobileCommunication object based on the mobile transaction object passed to send.
                    MobileCommunication comm = CommFuncCaller.BuildMobileComm(mobileTransactionStream, mobileTransactionObject, true);
                    // Attachments are staged before the upload, the same order Send uses.
                    await UploadAttachmentFieldsToStaging(mobileTransactionObject);

                    uploadResult = await UploadAndParseShadowAccount(mobileTransactionStream, comm, syncId).ConfigureAwait(false);

                    if (!uploadResult.IsSuccess)
                    {
                        // Errors are written to a fresh connection only when the server reported
                        // record errors. Whatever the count, the caller gets a failed result with
                        // an error count of 0.
                        if (uploadResult.ErrorCount > 0) //If errors in Report or Object
                        {
                            //Save errors into Error tables for sync and autosync
                            using (SQLiteConnection sqLiteConnection = DbFunc.NewDbConn)
                            {
                                MobileTransactionUtils.writeErrors(sqLiteConnection, mobileTransactionObject.MasterDetailTransactions);
                            }
                        }
                        return UploadAndParseShadowAccountResult.CreateFailedResult(0);
                    }
                    else
                    {
                        mobileTransactionObject.UploadTimeStamp = comm.UploadTimeStamp;

                        //now that we've downloaded and parsed the result, we need to update the mobile transactions with object ids.
                        // and clear out the record in sqlite          

                        if (!CommFuncCaller.UpdateSubmittedMobileTransactionObjects(mobileTransactionObject))
                        {
                            //return failure if anything did not work.
                            return UploadAndParseShadowAccountResult.CreateFailedResult(0);
                        }
                    }
                    // Once this point is reached the result is always successful, so the log entry
                    // is written for every completed upload.
                    if (uploadResult != null && uploadResult.IsSuccess)
                    {
                        ActivityLogWrapper.WriteToActivityLog("Autosend", "", "Upload completed successfully",
                                                    string.IsNullOrEmpty(syncId) ? "" : syncId, "", "", "", "",
                                                    Service.ActivityLog.logid.autosendupload);
                    }
                }
            }
            catch (Exception ex)
            {
                ActivityLogWrapper.WriteToActivityLog("SyncError", "Autosend ", ex.Message, syncId, "", "", "", "", Service.ActivityLog.logid.exceptionlog);
                return UploadAndParseShadowAccountResult.CreateFailedResult(0);
            }

            // Returns the parsed result itself, including its error count, rather than a newly
            // built one.
            return uploadResult;
        }

        /// <summary>
        /// Takes the mobile comm object and records how many responses were unmatched. Reports that information to the user.
        /// </summary>
        /// <param name="comm">The comm object for logging.</param>
        protected virtual void ReportUnRespondedTransactions(MobileCommunication comm)
        {
            //check that all records were sent back properly to resolve ids in sqlite.
            //for ones that dont, report back.
            int missingResponseCount = 0;
            // Counts sent transactions that the parsed response never marked as received. Those
            // records keep their local ids.
            foreach (MobileTransactions m in comm.TransactionGroups)
            {
                foreach (Tortenex.CrmDesktop.Common.Models.MobileTransaction mt in m.Transactions)
                {
                    if (!mt.ResponseReceived)
                    {
                        missingResponseCount++;
                    }
                }
            }

            // Exactly 1 and more than 1 use separate catalog keys so the message reads correctly
            // in the singular and plural.
            if (missingResponseCount == 1)
            {
                CommFuncCaller.ReportMessage(MessageManager.GetMessageCatalogWithDefault("MISSING_RESPONSE",
                                                                SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Did not receive response from server about 1 object.", []), true);
            }
            else if (missingResponseCount > 1)
            {
                CommFuncCaller.ReportMessage(MessageManager.GetMessageCatalogWithDefault("MISSING_RESPONSES",
                                                                SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Did not receive response from server about {0} objects.", [missingResponseCount.ToString()]), true);
            }
        }

        /// <summary>
        /// Writes one activity log row per call report in the groups. The saved id comes from the
        /// report's Data under the "id" key, and an empty string is logged if the lookup fails.
        /// </summary>
        protected virtual void WriteCallIdIntoActivityLog(List<MobileTransactions> transactionGroups, string syncId)
        {
            foreach (MobileTransactions mobileTransactions in transactionGroups)
            {
                if ((mobileTransactions.Transactions != null) && (mobileTransactions.Transactions.Count > 0))
                {
                    foreach (Tortenex.CrmDesktop.Common.Models.MobileTransaction transaction in mobileTransactions.Transactions)
                    {
                        if (transaction is CallReport)
                        {
                            string savedCallId = "";
                            try
                            {
                                (transaction as CallReport).Data.TryGetValue("id", out savedCallId);
                            }
                            catch (Exception) { }
                            ActivityLogWrapper.WriteToActivityLog("Autosend", "", "Auto Sending Call",
                                                    string.IsNullOrEmpty(syncId) ? "" : syncId, string.IsNullOrEmpty(savedCallId) ? "" : savedCallId, "", "", "",
                                                    Service.ActivityLog.logid.autosend);
                        }

                    }
                }
            }

        }

        #region Abstract Methods - to be implemented by child classes
        /// <summary>
        /// Uploads a stream of data to the server and parses the resulting stream. This function is defined in each child class that inherits from this base class.
        /// The base class handles all other steps. This function deals with the actual POST.
        /// </summary>
        /// <param name="mobileTransactionStream">The stream to upload.</param>
        /// <param name="comm">Object describing communication session to be uploaded.</param>
        /// <param name="syncType">the sync type</param>
        /// <param name="syncId">the sync id</param>
        /// <returns>result object containing properties about the success or failure of the upload and parsing.</returns>
        public abstract Task<UploadAndParseResult> UploadAndParse(
            Stream mobileTransactionStream, MobileCommunication comm, SyncType syncType, string syncId);

        protected abstract Task<UploadAndParseShadowAccountResult> UploadAndParseShadowAccount(
            Stream mobileTransactionStream, MobileCommunication comm, string syncId);
        #endregion
    }
}
