/*
 * Runs the client's three lock-guarded sync routines: a full refresh, an automatic upload, and a
 * shadow-account send. Each one first takes the shared `_syncLock` and refreshes the online
 * session. Each one also shares static run state with the rest of `CommFunc`: `syncStats`,
 * `syncId`, `_syncProgressStatus` and `EnteringAutoSync`. The full refresh runs a fixed sequence:
 * a metadata pass, an upload of local transactions, a send of logs, a second metadata pass and a
 * data download. Then come the optional analytics and Nitro refreshes, followed by post-sync
 * processing, logging and a final progress message. The automatic upload can be skipped when
 * another sync is already queued on the lock, and it may hold the lock for a random pause after
 * one specific error code.
 */
using System;
using CommonServiceLocator;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Database;
using SeltaVo.Navigation;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync.Vault;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MedicalInquiry;
using SQLite;
using Microsoft.UI.Xaml;
using MelneDor.Common.Applications.Interfaces.Core.Auth;

namespace SeltaVo.Sync
{
    /// <summary>
    /// This is the main Sync/Common part in the Client
    /// </summary>
    public static partial class CommFunc
    {
        /// <summary>
        /// Method to refresh everything
        /// </summary>
        public static async Task<bool> PerformFullRefresh(CancellationToken cancelToken)
        {
            // The lock serializes this refresh with the other routines that take `_syncLock`. The
            // media-update deferral stays open until it is disposed partway through, or until the
            // using block ends on an early return.
            using (await _syncLock.LockAsync())
            using (IDisposable mediaUpdateDeferral = SyncMediaUpdateDeferral.Begin())
            {
                // Each run replaces the shared `syncStats` object and resets the progress state.
                // Any timing, upload flags or warnings left from an earlier sync therefore do not
                // carry over into this run's logs or tracking.
                syncStats = new SyncStats();
                SyncStopwatchProxy.Instance.Begin();
                _syncProgressStatus.ResetSyncProgress(true);
                UpdateProgressUI();
                syncStats.SyncType = "user_full_sync__v";

                // This flag is set to true in only one place: after `DataReceive` succeeds. It can
                // be cleared again later if any sync warnings were collected.
                bool syncSuccess = false; // assume it's not successful
                ReportMessage(MessageManager.getMessageCatalogWithDefault(DbConnectionProvider.SqliteConn, MessageCatalogConstants.MSG_TABLET_CONNECTING, MessageCatalogConstants.MSG_CAT_TABLET, "Connecting..."));

                bool ret = await RefreshSessionForOnline();

                Logger.Debug("session id", SessionId);

                var conn = DbConnectionProvider.SqliteConn;
                // A missing `isMissingWMVer` value aborts the run just like a failed session
                // refresh. Both cases stop the timers, show the connection error and the
                // auth-error flag, and return before any metadata or data is touched.
                if (!ret || isMissingWMVer)
                {
                    SyncStopwatchProxy.Instance.End();
                    syncStats.Stop();
                    _syncProgressStatus.Progress = connectionErrorMsg;
                    _syncProgressStatus.Status = MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error");
                    _syncProgressStatus.Error = true;
                    _syncProgressStatus.IsAuthError = authError;
                    UpdateProgressUI();
                    return false;
                }

                await ProcessClearSyncErrorSetting();

                DownloadCount = 0;
                _syncProgressStatus.Progress = MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_TABLET_UPDATING_CONFIG, MessageCatalogConstants.MSG_CAT_TABLET, "Updating Configuration...");
                UpdateProgressUI();
                // This first metadata pass uses `SyncType.EMPTY` and runs before any local
                // transaction is uploaded. If it fails, the whole upload and download block is
                // skipped and only the acknowledgement below runs.
                if (await MetadataSendReceive(conn, SessionId, cancelToken, 0, 15, SyncType.EMPTY, false))
                {
                    _syncProgressStatus.Progress = MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_TABLET_SENDING_DATA, MessageCatalogConstants.MSG_CAT_TABLET, "Sending data...");
                    UpdateProgressUI();
                    // Objects are queued on the UI side before `TransactionSend`, so the upload
                    // that follows can include them.
                    RealTimeSyncUtils.QueueObjectsOnUI();
                    int errorCount = await TransactionSend(cancelToken, SyncType.FULL_REFRESH);

                    if (errorCount == 0)
                    {
                        syncStats.UploadSuccessful = true;
                        ActivityLog.updateActionLog("Sync", "", "Upload Successful", CommFunc.syncId);
                        _syncProgressStatus.Error = false;
                        UpdateProgressUI();
                    }
                    else
                    {
                        // A negative count means the upload failed outright. The method returns
                        // false at once, which skips the download, the acknowledgement and
                        // `DropDescribeBTable`. The using blocks still release the lock and the
                        // media deferral.
                        if (errorCount < 0)
                        {
                            _syncProgressStatus.Progress = MessageManager.getMessageCatalogWithDefault(conn, "UNABLE_TO_SEND", MessageCatalogConstants.MSG_CAT_TABLET, "Unable to send data.");
                            _syncProgressStatus.Error = true;
                            UpdateProgressUI();
                            ActivityLog.updateActionLog("Sync", "", "Upload Failed", CommFunc.syncId);
                            return false;
                        }
                        else if (errorCount > 0)
                        {
                            // A positive count is only logged. The refresh continues with the
                            // download, and the final outcome is decided later from the error
                            // count stored in the database.
                            ActivityLog.updateActionLog("Sync", "", "Upload completed with " + errorCount + " errors.", CommFunc.syncId, logId: ActivityLog.logid.REFRESH_UPLOAD_WITH_ERRORS);
                        }
                    }
                    // Zip files, activity logs and the crash log are all sent after the
                    // transaction upload and before the download starts, whatever the upload's
                    // error count was.
                    await SendVTransZipFiles(conn, SessionId, false);

                    //send activity logs
                    await ActivityLogSendReceive();

                    //send recent crash log
                    await SendCrashLog();

                    _syncProgressStatus.Progress = MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_TABLET_DOWNLOADING_DATA, MessageCatalogConstants.MSG_CAT_TABLET, "Downloading Data...");
                    UpdateProgressUI();
                    // The cancel control becomes visible only when the download phase begins.
                    // Earlier steps can still observe `cancelToken`, but the user has no button
                    // for it until this point.
                    ThreadingUtil.RunOnUI(() => {
                        _syncProgress.CancelVisibility = Visibility.Visible;
                    });

                    // This second metadata pass runs with `SyncType.FULL_REFRESH` after the
                    // upload. Its success gates sync tracking, the data download, and everything
                    // that depends on `syncSuccess`.
                    if (await MetadataSendReceive(conn, SessionId, cancelToken, 50, 100, SyncType.FULL_REFRESH, false))
                    {
                        await sendSyncTracking(cancelToken, conn);

                        // `forced` is reset before the download. The same value is then passed to
                        // the `AnalyticsSync` constructor below.
                        forced = false;
                        if (await DataReceive(conn, SessionId, cancelToken, SyncType.FULL_REFRESH))
                        {
                            MobileTransactionUtils.purgeSpecialObjectHistory(conn);
                            syncSuccess = true; // the two get sync went well
                            syncStats.DownloadSuccessful = true;
                            // Analytics and Nitro refreshes run only after a successful download
                            // and only while no cancellation has been requested.
                            if (AnalyticsSync.IsAnalyticsEnabled() && !cancelToken.IsCancellationRequested)
                            {
                                // A new AnalyticsSync instance is created for each refresh, so
                                // the connection, session id and cancel token it holds come from
                                // the current run.
                                analyticsSync = new AnalyticsSync(conn, SessionId, cancelToken, RETRYCOUNT, syncId, forced, IsSystemMaint, _syncProgressStatus);
                                await analyticsSync.RefreshAnalytics();
                            }
                            if (Nitro.NitroSync.Instance.IsEnabled() && !cancelToken.IsCancellationRequested)
                            {
                                bool nitroSuccess = await Nitro.NitroSync.Instance.ConfirmNitroSync();
                                if (nitroSuccess)
                                {
                                    bool ret2 = await Nitro.NitroSync.Instance.Refresh(cancelToken);
                                    // A failed Nitro refresh sets the error display but leaves
                                    // `syncSuccess` unchanged. If the database later reports no
                                    // upload errors, the success branch below resets `Error` to
                                    // false and replaces this message.
                                    if (!ret2)
                                    {
                                        _syncProgressStatus.Progress = MessageManager.getMessageCatalogWithDefault(DbConnectionProvider.SqliteConn, "Nitro_SYNC_FAILED", MessageCatalogConstants.MSG_CAT_TABLET, "Nitro Sync Failed.");
                                        _syncProgressStatus.Error = true;
                                        UpdateProgressUI();
                                    }
                                }
                            }
                        }
                    }
                    // Error transactions are applied whenever the first metadata pass succeeded,
                    // even if the second pass or the download failed.
                    ErrorTransactionUtils.ApplyErrorTransactions(conn, false);

                    // Allow the database to push Media updates once the deferral is released
                    mediaUpdateDeferral.Dispose();

                    // The server is told whether the sync completed, but only when the run was not
                    // cancelled. A cancelled run sends no acknowledgement.
                    if (!cancelToken.IsCancellationRequested)
                        await ServiceLocator.Current.GetInstance<SyncClient>().AcknowledgeSyncCompleted(syncSuccess);

                    if (syncSuccess == true)
                    {
                        // Attachment fields are processed only after a successful download.
                        // Post-sync processing still runs in both cases and receives the outcome.
                        ProcessAttachmentFields();
                    }

                    await doPostSyncProcessing(cancelToken, syncSuccess);
                }
                else if (!cancelToken.IsCancellationRequested)
                {
                    await ServiceLocator.Current.GetInstance<SyncClient>().AcknowledgeSyncCompleted(false);
                }

                // This count is read fresh from the database after all the work above. It is
                // separate from the `errorCount` returned by `TransactionSend`, and it drives the
                // final logs and the progress text.
                int uploaderrorCount = DatabaseFunc.getErrorCount(conn);
                if (!cancelToken.IsCancellationRequested)
                {
                    // The object count comes from stepping through every row of `DescribeObject`.
                    // Any exception is swallowed, so a failed query only drops the "Finished full
                    // refresh" log entry and does not stop the refresh.
                    SQLiteCommand sc = conn.CreateCommand();
                    sc.CommandText = "Select * from DescribeObject";
                    int count = 0;
                    try
                    {
                        using (SQLiteDataReader rdr = sc.ExecuteReader())
                        {
                            while (rdr.Read())
                                count += 1;

                            ActivityLog.updateActionLog("Sync", "", "Finished full refresh. " + count.ToString() + " objects.", CommFunc.syncId, logId: ActivityLog.logid.FULL_REFRESH_FINISHED);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    SyncStopwatchProxy.Instance.End();
                    syncStats.Stop();

                    // Any collected sync warning turns an otherwise successful run into a failure
                    // for the logs, the progress text and the return value.
                    if (syncWarnings.Count > 0)
                    {
                        syncSuccess = false;
                    }

                    // Example: `syncSuccess` is true and three upload errors remain in the
                    // database. The log then reads "Upload completed with 3 errors.", and the
                    // default progress text becomes "Send/Receive completed with 3 errors.".
                    if (syncSuccess == true)
                    {
                        if (uploaderrorCount == 0)
                        {
                            ActivityLog.updateActionLog("Sync", "", MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_UPLOAD_SUCCESSFUL, MessageCatalogConstants.MSG_CAT_TABLET), CommFunc.syncId, logId: ActivityLog.logid.SYNC_UPLOAD_SUCCESSFUL);
                        }
                        else
                        {
                            ActivityLog.updateActionLog("Sync", "", "Upload completed with " + uploaderrorCount + " errors.", CommFunc.syncId, logId: ActivityLog.logid.SYNC_UPLOAD_WITH_ERRORS);
                        }
                        // Durations are formatted with "#0.00" in the invariant culture, so 7.5
                        // seconds becomes "7.50" on every locale. The working time from the
                        // stopwatch proxy is logged alongside the total.
                        ActivityLog.updateActionLog("SyncTime", "", "SyncTime = " + syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat) + " seconds.", "Refresh", syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), CommFunc.syncId, SyncStopwatchProxy.Instance.ReportWorking().ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), "", ActivityLog.logid.SYNCTIME_REFRESH);

                    }
                    else
                    {
                        // The errors are joined with a trailing separator. For example, errors "A"
                        // and "B" produce "A, B, ".
                        string errorString = "";
                        foreach (string err in syncErrors)
                        {
                            errorString += err + ", ";
                        }

                        ActivityLog.updateActionLog("SyncError", "", "SyncErrorDuration = " + syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat) + " seconds.", "Refresh", syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), errorString, CommFunc.syncId, "", ActivityLog.logid.SYNCERROR_REFRESH);
                    }
                    ActivityLog.updateActionLog("Sync", "", "Refresh Complete", CommFunc.syncId, logId: ActivityLog.logid.REFRESH_COMPLETE);
                    // Activity logs are sent a second time so that the completion and timing
                    // entries written just above also reach the server.
                    await ActivityLogSendReceive();

                    if (syncStats != null)
                    {
                        await sendSyncTracking(cancelToken, conn);
                    }

                    if (syncSuccess == true)
                    {
                        if (uploaderrorCount == 0)
                        {
                            // The outer message template takes the localized "Send/Receive" label
                            // as `{0}`, so by default this shows "Send/Receive completed
                            // successfully.".
                            _syncProgressStatus.Progress = MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_TABLET_SYNC_SUCCESSFUL, MessageCatalogConstants.MSG_CAT_TABLET, "{0} completed successfully.", MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_TABLET_SEND_RECEIVE, MessageCatalogConstants.MSG_CAT_TABLET, "Send/Receive"));
                            _syncProgressStatus.Error = false;
                            UpdateProgressUI();
                        }
                        else
                        {
                            // This branch does not set `Error`, so the error flag keeps whatever
                            // value earlier steps left in it.
                            _syncProgressStatus.Progress = MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_TABLET_SYNC_WITH_ERRORS, MessageCatalogConstants.MSG_CAT_TABLET, "{0} completed with {1} errors.", MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_TABLET_SEND_RECEIVE, MessageCatalogConstants.MSG_CAT_TABLET, "Send/Receive"), uploaderrorCount.ToString());
                            UpdateProgressUI();
                        }
                    }
                    else
                    {
                        // A run that failed or had warnings is reported through
                        // `ReportRefreshFail`.
                        ReportRefreshFail();
                    }
                }
                else
                {
                    // This is the cancelled path. It stops the timers, logs the cancel duration
                    // and still sends logs and tracking. The progress display is changed only when
                    // upload errors remain in the database.
                    SyncStopwatchProxy.Instance.End();
                    syncStats.Stop();
                    if (uploaderrorCount > 0)
                    {
                        ActivityLog.updateActionLog("Sync", "", "Upload completed with " + uploaderrorCount + " errors.", CommFunc.syncId, logId: ActivityLog.logid.SYNC_UPLOAD_WITH_ERRORS);
                    }
                    ActivityLog.updateActionLog("SyncCancel", "", "SyncCancelDuration = " + syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat) + " seconds.", "Refresh", syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), CommFunc.syncId, "", "", ActivityLog.logid.SYNCCANCEL_REFRESH);
                    await ActivityLogSendReceive();
                    if (syncStats != null)
                    {
                        await sendSyncTracking(cancelToken, conn);
                    }
                    if (uploaderrorCount > 0)
                    {
                        _syncProgressStatus.Progress = MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_TABLET_SYNC_WITH_ERRORS, MessageCatalogConstants.MSG_CAT_TABLET, "{0} completed with {1} errors.", MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_TABLET_SEND_RECEIVE, MessageCatalogConstants.MSG_CAT_TABLET, "Send/Receive"), uploaderrorCount.ToString());
                        _syncProgressStatus.Error = true;
                        UpdateProgressUI();
                    }
                }
                // The temporary describe table is dropped on every path that reaches this point.
                // The two early returns above skip it.
                MetadataDbService.DropDescribeBTable(conn);

                return syncSuccess;
            }
        }

        /// <summary>
        /// Runs the automatic upload unless another sync is already waiting for the sync lock.
        /// </summary>
        public static async Task AutoSendIfLockAvailable(CancellationToken cancelToken = default)
        {
            // A queue depth above zero means another caller is already waiting for the sync lock.
            // In that case this automatic upload is skipped rather than added to the queue behind
            // it.
            if (_syncLock.QueueDepth > 0)
            {
                return;
            }
            await RawAutoSyncUpload(cancelToken);
        }

        /// <summary>
        /// Raw AutoSend logic used by AutoSend and bootstraps. Should not be invoked directly.
        /// </summary>
        public static async Task<int> RawAutoSyncUpload(CancellationToken cancelToken)
        {
            // Return values: -1 when the session refresh fails, otherwise the count returned by
            // `TransactionSend`. That count is 0 on success, positive for per-record errors and
            // negative for failures, one of which may equal `DELAYERROR`.
            int errorCount = 0;
            using (await _syncLock.LockAsync())
            {
                bool triggerDelay = false;

                try
                {
                    // The screen is locked for the whole upload. The finally block unlocks it and
                    // clears `EnteringAutoSync`, including on the early return after a failed
                    // session refresh.
                    DisplayLocker.LockScreen();
                    if (!(await RefreshSessionForOnline()))
                    {
                        ActivityLog.updateActionLog("AutosendError", "AuthFailed", ConnectionErrorMsg, String.IsNullOrEmpty(syncId) ? "" : syncId, "", "", "", "", ActivityLog.logid.AUTO_SEND);
                        return -1;
                    }

                    EnteringAutoSync = true; //-17864 to disable sync right after auto-submit
                    errorCount = await TransactionSend(cancelToken, SyncType.AUTO_SEND);
                    if (errorCount == 0)
                    {
                        // A clean upload resets the sync window and marks the auto-sync status as
                        // completed without an error text.
                        VMSyncWindow.Instance.ResetSync(false);
                        AutoSyncStatusManager.Instance.UpdateStatus_Error(AutoSyncStatus.Completed);
                    }

                    if (errorCount > 0)
                    {
                        string status = "";
                        // The count appears in the status only if the catalog text contains a
                        // `{0}` placeholder. The default "Sync Errors" has none, so in that case
                        // the number is dropped.
                        status = String.Format(MessageManager.getMessageCatalogWithDefault("SYNC_ERROR_COUNT", MessageCatalogConstants.MSG_CAT_COMMON, "Sync Errors"), errorCount);
                        AutoSyncStatusManager.Instance.UpdateStatus_Error(AutoSyncStatus.Completed, status);
                    }
                    else if (errorCount < 0)
                    {
                        string status = "";
                        status = MessageManager.getMessageCatalogWithDefault("AUTH_FAILED", MessageCatalogConstants.MSG_CAT_COMMON, "Authentication failed. Please log out and log back in.");
                        AutoSyncStatusManager.Instance.UpdateSessionStatus(AuthStatusType.LoginFailed);
                        // Only the `DELAYERROR` code triggers the pause. Other negative codes just
                        // mark the session status as login failed.
                        if (errorCount == DELAYERROR)
                        {
                            triggerDelay = true;
                        }
                    }
                }
                finally
                {
                    EnteringAutoSync = false; //-17864 to disable sync right after auto-submit
                    DisplayLocker.UnlockScreen();
                }

                if (triggerDelay)
                {
                    // `r.Next(3)` returns 0, 1 or 2, so the pause is 2, 3 or 4 minutes. It runs
                    // while the lock is still held, so any sync waiting on the lock is delayed
                    // too.
                    Random r = new Random();
                    int rInt = r.Next(3) + 2; //for ints
                    await Task.Delay(new TimeSpan(0, rInt, 0));
                }
            }
            return errorCount;
        }

        private static async Task<UploadAndParseShadowAccountResult> PerformSendReceiveShadowAccount(string masterDCRId)
        {
            // The method returns null when the session refresh fails. Otherwise it returns
            // whatever `TransactionShadowAccount` produced, which may itself be null or
            // unsuccessful.
            UploadAndParseShadowAccountResult uploadAndParseResult = null;

            using (await _syncLock.LockAsync())
            {
                try
                {
                    EnteringAutoSync = true;
                    DisplayLocker.LockScreen();
                    // Each shadow-account send starts a fresh stats object and a new `syncId`:
                    // "SYNCID" followed by a new GUID. Every log entry written in this call
                    // carries that ID.
                    syncStats = new SyncStats();
                    SyncStopwatchProxy.Instance.Begin();
                    syncStats.SyncType = "autosend__v";
                    syncId = "SYNCID" + System.Guid.NewGuid().ToString();
                    string logText = "Auto sending shadow account submitted.";
                    ActivityLog.updateActionLog("Autosend", "", logText, syncId, logId: ActivityLog.logid.AUTOSEND_START_SHADOW_ACCOUNT);

                    // On a failed session refresh, the timers are stopped before returning null.
                    // The finally block still writes the SyncTime entry for this attempt.
                    if (!(await RefreshSessionForOnline()))
                    {
                        ActivityLog.updateActionLog("AutosendError", "AuthFailed", ConnectionErrorMsg, String.IsNullOrEmpty(syncId) ? "" : syncId, "", "", "", "", ActivityLog.logid.AUTO_SEND);
                        SyncStopwatchProxy.Instance.End();
                        syncStats.Stop();
                        return null;
                    }

                    // Because of `ConfigureAwait(false)`, the code after this await may not run on
                    // the original context. The UI-facing reset in the finally block is therefore
                    // posted through `ThreadingUtil.RunOnUI`.
                    uploadAndParseResult = await TransactionShadowAccount(masterDCRId).ConfigureAwait(false);

                    // The upload counts as successful only when a result exists and reports
                    // `IsSuccess`. A null result leaves `UploadSuccessful` at its default.
                    if (uploadAndParseResult != null && uploadAndParseResult.IsSuccess)
                    {
                        syncStats.UploadSuccessful = true;
                    }

                    SyncStopwatchProxy.Instance.End();
                    syncStats.Stop();

                    // Tracking is sent with `CancellationToken.None`, because this routine takes
                    // no cancel token.
                    await sendSyncTracking(CancellationToken.None, DbConnectionProvider.SqliteConn);
                }
                finally
                {
                    // The SyncTime entry is written on every exit from the try block, whether
                    // success, auth failure or exception, using whatever `syncStats` holds at that
                    // point.
                    ActivityLog.updateActionLog("SyncTime", "", "SyncTime = " + syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat) + " seconds.",
                        "Autosend", syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), syncId,
                        SyncStopwatchProxy.Instance.ReportWorking().ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), "", ActivityLog.logid.SYNCTIME_AUTOSEND);
                    // Clearing `EnteringAutoSync` and unlocking the screen are queued to the UI
                    // thread. They may therefore happen after this method has already released the
                    // lock and returned.
                    ThreadingUtil.RunOnUI(() =>
                    {
                        EnteringAutoSync = false; //-17864 to disable sync right after auto-submit
                        DisplayLocker.UnlockScreen();
                    });
                }
            }
            return uploadAndParseResult;
        }
    }
}
