/*
 * Runs the app's sync passes against the server: an incremental send/receive that may turn into a
 * full or realigned refresh, a standalone full refresh, and a Nitro-only refresh. The incremental
 * pass and the Nitro refresh both take _syncLock, so they cannot overlap with each other. The
 * incremental pass checks the session first, then sends metadata, then uploads transactions, then
 * works out whether to refresh or receive incrementally, then acknowledges the result to the
 * SyncClient, and last writes timing and outcome entries to the activity log. These methods share
 * static state such as syncStats, syncId, forced, syncErrors, syncWarnings and
 * _syncProgressStatus, and each one resets the parts it depends on before it uses them.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ValroNor;
using MelneDor.Common.Wrappers;
using SeltaVo.Database;
using SeltaVo.Navigation;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync.Nitro;
using SeltaVo.Sync.Vault;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using WinUIEx;

namespace SeltaVo.Sync
{
    public static partial class CommFunc
    {
        /// <summary>
        /// Performs Send/Receive actions.
        /// </summary>
        private static async Task PerformIncrementalSendReceive(CancellationToken cancelToken)
        {
            // The sync lock and the media update deferral are held for the whole pass, so a
            // NitroRefresh call waits until this method returns. The deferral is disposed
            // explicitly further down, after error transactions are applied, so attachment and
            // post-sync processing do not run inside it.
            using (await _syncLock.LockAsync())
            using (var mediaUpdateDeferral = SyncMediaUpdateDeferral.Begin())
            {
                // A new SyncStats object is created for every pass, so flags and timings from an
                // earlier run are not carried over. The SyncType label set below can later be
                // replaced by the forced label if a refresh happens.
                syncStats = new SyncStats();
                SyncStopwatchProxy.Instance.Begin();
                _syncProgressStatus.ResetSyncProgress();
                UpdateProgressUI();

                syncStats.SyncType = "incremental_sync__v";

                // isRefresh only chooses the "Refresh" or "Incremental" label in the completion,
                // error and cancel log entries. It is set by forced refreshes, by account
                // realignment, and by a first sync that has no last sync timestamp.
                var isRefresh = false;
                // This flag is set when a forced or realigned receive has run and the run was not
                // cancelled. In this method it is read only before the Nitro download on the
                // incremental path, where it causes the Nitro sync timestamp to be cleared first.
                var shouldCleanNitroSyncTimeStamp = false;
                ReportMessage(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_TABLET_CONNECTING, MessageCatalogConstants.MSG_CAT_TABLET,
                    "Connecting..."));

                // A false result, or a missing WM version flag, ends the pass before any data is
                // sent. The progress text and the auth-error state shown to the user come from the
                // shared connectionErrorMsg and authError fields.
                var r = await RefreshSessionForOnline();

                Logger.Debug("session id", SessionId);

                SQLiteConnection conn = DbConnectionProvider.SqliteConn;

                // The failure path stops the timers and marks the progress as an error with the
                // auth flag. It logs the duration with InvalidLogId and returns without
                // acknowledging anything to the SyncClient.
                if (!r || isMissingWMVer)
                {
                    // End interval timer.
                    SyncStopwatchProxy.Instance.End();
                    syncStats.Stop();
                    _syncProgressStatus.Progress = connectionErrorMsg;
                    _syncProgressStatus.Status = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn,
                        MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error");
                    _syncProgressStatus.Error = true;
                    _syncProgressStatus.IsAuthError = authError;
                    UpdateProgressUI();
                    ActivityLog.updateActionLog("SyncError", "",
                        "SyncErrorDuration = " +
                        syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat) +
                        " seconds.",
                        "Incremental",
                        syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat),
                        connectionErrorMsg,
                        syncId,
                        "",
                        ActivityLog.logid.InvalidLogId
                    );
                    return;
                }

                // These three flags start false and are set true one at a time, only as media,
                // upload and download each succeed. The stats then record how far the pass got.
                syncStats.MediaProcessed = false;
                syncStats.UploadSuccessful = false;
                syncStats.DownloadSuccessful = false;

                await ProcessClearSyncErrorSetting();

                var syncSuccess = false;

                // The shared parse caches and IdSyncObjects are emptied before metadata runs.
                // IdSyncObjects is what is later handed to SyncObjectIds after a successful
                // incremental receive.
                ParseUtils.Access.Clear();
                IdSyncObjects.Clear();

                // Metadata Send/Receive
                _syncProgressStatus.Progress =
                    SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn,
                        MessageCatalogConstants.MSG_TABLET_UPDATING_CONFIG, MessageCatalogConstants.MSG_CAT_TABLET,
                        "Updating Configuration...");
                _syncProgressStatus.Status = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn,
                    MessageCatalogConstants.MSG_TABLET_SEND_RECEIVE, MessageCatalogConstants.MSG_CAT_TABLET,
                    "Send/Receive");
                UpdateProgressUI();

                // Metadata must succeed before anything else happens. On failure, the else branch
                // far below only sends a false acknowledgement, and only when the pass was not
                // cancelled.
                bool metSuccess = await MetadataSendReceive(conn, SessionId, cancelToken);

                if (metSuccess)
                {
                    // Queue up objects with their last modified time if they haven't been uploaded yet (e.g. created from 3rd party launch).
                    // Do this now before we update the RTS Query Object Last Modified Cache (by TransactionSend) so we will upload the most recent change.
                    RealTimeSyncUtils.QueueObjectsOnUI();

                    // The TransactionSend result works as follows: 0 means the upload succeeded; a
                    // negative value aborts the pass right away; a positive value is an error
                    // count, and the pass continues. For example, a result of 2 logs "Upload
                    // completed with 2 errors." and sets the auto-sync status to an error message.
                    int retval = await TransactionSend(cancelToken);
                    if (retval == 0)
                    {
                        syncStats.UploadSuccessful = true;
                        ActivityLog.updateActionLog("Sync", "", "Upload Successful", syncId, "", "", "", "");
                    }
                    else if (retval < 0)
                    {
                        ReportError(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn,
                            "UNABLE_TO_SEND",
                            MessageCatalogConstants.MSG_CAT_TABLET, "Unable to send data."));
                        ActivityLog.updateActionLog("Sync", "", "Upload Failed", syncId, "", "", "", "");
                        // This return skips the refresh decision, the acknowledgement, the timer
                        // stop and every completion log entry further down.
                        return;
                    }
                    else if (retval > 0)
                    {
                        ActivityLog.updateActionLog("Sync", "", "Upload completed with " + retval + " errors.", syncId,
                            "", "", "", "", (ActivityLog.logid)313);
                        // string.Format ignores extra arguments, so if the catalog text has no {0}
                        // placeholder, as with the default "Sync Errors", the count does not
                        // appear in the message.
                        string msg = string.Format(
                            SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("SYNC_ERROR_COUNT",
                                MessageCatalogConstants.MSG_CAT_COMMON, "Sync Errors"), retval);
                        AutoSyncStatusManager.Instance.UpdateStatus_Error(AutoSyncStatus.InProgress, msg);
                    }

                    // Determine whether to Refresh or Incremental
                    ISet<string> ignoreDelta = new HashSet<string>();
                    // The sync type is worked out only after the upload, so local changes are sent
                    // before any refresh replaces data. A FILTER result is used only to tell
                    // SendVTransZipFiles about a filter change; a FORCED result sends the pass
                    // down the refresh branch.
                    SyncType syncType = RefreshUtils.GetSyncType(conn, ref ignoreDelta);
                    bool isFilterChange = syncType == SyncType.FILTER;

                    await SendVTransZipFiles(conn, SessionId, isFilterChange);
                    await ActivityLogSendReceive();
                    await SendCrashLog();
                    await sendSyncTracking(cancelToken, conn);
                    // A refresh is taken when either the server-side flag reported here is set or
                    // GetSyncType returned FORCED. Only the server flag is cleared later, through
                    // ClearForceFullRefreshFlag.
                    bool refreshNeeded = await CheckForRefresh();
                    if (refreshNeeded)
                    {
                        ActivityLog.updateActionLog("Sync", "", "Force Full Refresh flag set on user.", syncId, "", "",
                            "", "", ActivityLog.logid.ForceFullRefreshSet);
                    }


                    // The cancel control is shown only now, after the upload and log sending, so a
                    // user cancel can only affect the receive stage and the steps after it.
                    ThreadingUtil.RunOnUI(() => _syncProgress.CancelVisibility = Visibility.Visible);

                    SyncClient syncClient = CommonServiceLocator.ServiceLocator.Current.GetInstance<SyncClient>();
                    // If refresh is required.
                    if (refreshNeeded || syncType == SyncType.FORCED)
                    {
                        isRefresh = true;

                        _syncProgressStatus.Progress =
                            SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn, "REFRESHING_DB",
                                MessageCatalogConstants.MSG_CAT_TABLET, "Refreshing Database...");
                        UpdateProgressUI();

                        ActivityLog.updateActionLog("Sync", "", "Running Full Refresh.", syncId, "", "", "", "",
                            ActivityLog.logid.ForceFullRefreshSet);

                        // A second metadata pass runs in FORCED mode before the forced data
                        // receive. If it fails, no data is received, and syncSuccess stays false.
                        bool backupSuccess =
                            await MetadataSendReceive(conn, SessionId, cancelToken, 50, 100, SyncType.FORCED);

                        if (backupSuccess)
                        {
                            // forced is a shared field. It stays true through the receive and is
                            // reset after the error transactions are applied, so code that reads
                            // it during the receive sees a forced run.
                            forced = true;
                            if (syncStats != null)
                            {
                                syncStats.SyncType = "forced_full_sync__v";
                            }

                            syncSuccess = await DataReceive(conn, SessionId, cancelToken, SyncType.FORCED);

                            if (syncSuccess)
                            {
                                MobileTransactionUtils.purgeSpecialObjectHistory(conn);
                                syncStats.DownloadSuccessful = true;
                            }

                            // On a forced refresh that was not cancelled, the analytics timestamp
                            // is set to empty. The analytics download itself runs only on the
                            // incremental branch below.
                            if (AnalyticsSync.IsAnalyticsEnabled() && !cancelToken.IsCancellationRequested)
                            {
                                AnalyticsSync.SetLastAnalyticsSyncTimestamp(string.Empty);
                            }

                            if (NitroSync.Instance.IsEnabled() && !cancelToken.IsCancellationRequested)
                            {
                                shouldCleanNitroSyncTimeStamp = true;
                            }
                        }
                    }
                        // Do send/receive.
                    else
                    {
                        // forced is set false here at the start of the incremental branch. It can
                        // still become true if account realignment triggers a refresh below.
                        forced = false;

                        //if last sync timestamp is empty, convert isRefresh to True, this way the duration stats 
                        //for Initial will be sent to the backend
                        if (string.IsNullOrEmpty(MetadataDbService.GetLastSyncTimestamp()))
                        {
                            isRefresh = true;
                        }

                        syncSuccess = await DataReceive(conn, SessionId, cancelToken, SyncType.INCREMENTAL);
                        if (syncSuccess)
                        {
                            bool bNeedDataRefresh = false;
                            // The account delta check is skipped when account__v is already in
                            // ParseUtils.Refreshed. Otherwise a positive result replaces the
                            // incremental result with a REALIGNED receive, and that receive's
                            // result becomes the new syncSuccess.
                            if (!ParseUtils.Refreshed.Contains("account__v"))
                            {
                                bNeedDataRefresh = await DoesAccountDeltaRequireRefresh(conn, SessionId, cancelToken);
                                if (bNeedDataRefresh)
                                {
                                    isRefresh = true;
                                    ActivityLog.updateActionLog("Sync", "Send/Receive",
                                        "Account realignment detected, doing Refresh", syncId, "", "", "", "",
                                        ActivityLog.logid.AccountEventRefresh);
                                    forced = true;
                                    if (syncStats != null)
                                    {
                                        syncStats.SyncType = "forced_full_sync__v";
                                    }

                                    _syncProgressStatus.Progress =
                                        SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn,
                                            "REFRESHING_DB", MessageCatalogConstants.MSG_CAT_TABLET,
                                            "Refreshing Database...");
                                    UpdateProgressUI();

                                    // syncSuccess now reflects only the realigned receive. If that
                                    // receive fails, the download flag, analytics and Nitro steps
                                    // below are all skipped, even though the incremental receive
                                    // succeeded.
                                    syncSuccess = await DataReceive(conn, SessionId, cancelToken, SyncType.REALIGNED);

                                    if (AnalyticsSync.IsAnalyticsEnabled() && !cancelToken.IsCancellationRequested)
                                    {
                                        AnalyticsSync.SetLastAnalyticsSyncTimestamp(string.Empty);
                                    }

                                    if (NitroSync.Instance.IsEnabled() && !cancelToken.IsCancellationRequested)
                                    {
                                        shouldCleanNitroSyncTimeStamp = true;
                                    }
                                }
                            }

                            // After a realignment, the synced object history is not cleared and
                            // object IDs are not synced, because the realigned receive has
                            // replaced the incremental data.
                            if (!bNeedDataRefresh)
                            {
                                ParseUtils.ClearSyncedObjectHistory();
                                await SyncObjectIds(IdSyncObjects);
                            }

                            // On successful sync response.
                            if (syncSuccess)
                            {
                                syncStats.DownloadSuccessful = true;

                                MobileTransactionUtils.purgeSpecialObjectHistory(conn);
                                // On this path sync tracking is sent three times: after the
                                // upload, here after the receive, and again at the end if the pass
                                // is not cancelled.
                                await sendSyncTracking(cancelToken, conn);
                                if (AnalyticsSync.IsAnalyticsEnabled() && !cancelToken.IsCancellationRequested)
                                {
                                    // A new AnalyticsSync instance is created for each sync, so
                                    // the forced value, syncId and cancel token it captures come
                                    // from the current run.
                                    analyticsSync = new AnalyticsSync(conn, SessionId, cancelToken, RETRYCOUNT,
                                        syncId, forced,
                                        IsSystemMaint, _syncProgressStatus);
                                    await analyticsSync.DownloadAnalytics();
                                }

                                if (NitroSync.Instance.IsEnabled() && !cancelToken.IsCancellationRequested)
                                {
                                    // Confirm if nitro sync needed. If yes, result&attachment data will be downloaded after full sync
                                    if (await NitroSync.Instance.ConfirmNitroSync())
                                    {
                                        if (shouldCleanNitroSyncTimeStamp)
                                        {
                                            NitroSync.Instance.SetSyncTimestamp(string.Empty);
                                        }

                                        if (!(await NitroSync.Instance.Download(cancelToken)))
                                        {
                                            _syncProgressStatus.Progress =
                                                SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(DbConnectionProvider.SqliteConn,
                                                    "Nitro_SYNC_FAILED", MessageCatalogConstants.MSG_CAT_TABLET,
                                                    "Nitro Sync Failed.");
                                            _syncProgressStatus.Error = true;
                                            UpdateProgressUI();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Error transactions are applied after either branch, whether or not the
                    // receive succeeded. The deferral is then released so that the acknowledgement
                    // and post-sync work do not run inside it.
                    ErrorTransactionUtils.ApplyErrorTransactions(conn, false);
                    mediaUpdateDeferral.Dispose();

                    // The single & evaluates both operands, but the result is the same as &&. The
                    // server flag is cleared only when a refresh it demanded actually succeeded; a
                    // FORCED sync type alone never clears it.
                    if (syncSuccess & refreshNeeded)
                    {
                        await ClearForceFullRefreshFlag();
                    }

                    forced = false;
                    if (!cancelToken.IsCancellationRequested)
                    {
                        // The outcome is acknowledged only when the pass was not cancelled, so a
                        // cancelled pass sends no acknowledgement.
                        await syncClient.AcknowledgeSyncCompleted(syncSuccess);
                    }

                    if (syncSuccess)
                    {
                        ProcessAttachmentFields();
                    }

                    // Post-sync processing runs even after a failed receive. It gets the outcome
                    // as syncSuccess, so it can decide for itself what to do.
                    await doPostSyncProcessing(cancelToken, syncSuccess);
                }
                else
                {
                    if (!cancelToken.IsCancellationRequested)
                    {
                        SyncClient syncClient = CommonServiceLocator.ServiceLocator.Current.GetInstance<SyncClient>();
                        await syncClient.AcknowledgeSyncCompleted(false);
                    }
                }

                // The error count is read after every branch, including a failed metadata step. It
                // drives the "completed with N errors" log entries and messages in both the
                // completed and the cancelled branches.
                var uploaderrorCount = DatabaseFunc.getErrorCount(conn);

                if (!cancelToken.IsCancellationRequested)
                {
                    // End interval timer.
                    SyncStopwatchProxy.Instance.End();
                    syncStats.Stop();

                    // Post completion activity log entries.
                    if (syncSuccess == false)
                    {
                        // The errors are joined with a separator after every entry, so a trailing
                        // ", " is always left. For example, ["Timeout","Denied"] becomes "Timeout,
                        // Denied, ".
                        var errors = "";
                        foreach (var msg in syncErrors)
                        {
                            errors += $"{msg}, ";
                        }

                        // Durations use the "#0.00" format with the invariant culture, so 3.456
                        // seconds is logged as "3.46" and 0.5 seconds as "0.50" on any locale.
                        ActivityLog.updateActionLog("SyncError", "",
                            "SyncErrorDuration = " +
                            syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat) +
                            " seconds.",
                            isRefresh ? "Refresh" : "Incremental",
                            syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat),
                            errors,
                            syncId,
                            "",
                            ActivityLog.logid.SyncError
                        );
                    }
                    else
                    {
                        // These completion entries are written only when the receive succeeded. A
                        // successful receive with three failed uploads logs "Upload completed with
                        // 3 errors." under UploadComplete_withErrors.
                        if (uploaderrorCount == 0)
                        {
                            ActivityLog.updateActionLog("Sync", "", "Upload completed successfully", syncId, "", "", "",
                                "",
                                ActivityLog.logid.UploadComplete);
                        }
                        else
                        {
                            ActivityLog.updateActionLog("Sync", "", "Upload completed with " + uploaderrorCount + " errors.",
                                syncId, "", "", "", "", ActivityLog.logid.UploadComplete_withErrors);
                        }
                    }

                    // Whether warnings exist decides which SyncTime entry is written. The entry
                    // with warnings adds the joined warnings list, with the same trailing
                    // separator as the errors list.
                    if (syncWarnings.Count > 0)
                    {
                        var warnings = "";
                        foreach (var msg in syncWarnings)
                        {
                            warnings += $"{msg}, ";
                        }

                        ActivityLog.updateActionLog("SyncTime", "",
                            "SyncTime = " +
                            syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat) +
                            " seconds with SyncWarnings",
                            isRefresh ? "Refresh" : "Incremental",
                            syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat),
                            warnings,
                            syncId,
                            SyncStopwatchProxy.Instance.ReportWorking().ToString("#0.00",
                                CultureInfo.InvariantCulture.NumberFormat),
                            ActivityLog.logid.SyncTimeWith_SyncWarnings
                        );
                    }
                    else
                    {
                        ActivityLog.updateActionLog("SyncTime", "",
                            "SyncTime = " +
                            syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat) +
                            " seconds.",
                            isRefresh ? "Refresh" : "Incremental",
                            syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat),
                            syncId,
                            SyncStopwatchProxy.Instance.ReportWorking().ToString("#0.00",
                                CultureInfo.InvariantCulture.NumberFormat),
                            "",
                            ActivityLog.logid.SyncTime
                        );
                    }

                    ActivityLog.updateActionLog("Sync", "", "Send / Receive Complete", syncId, "", "", "", "",
                        ActivityLog.logid.Sync_SendReceiveComplete);
                    // The activity log is sent again after the completion entries are written, so
                    // this pass's entries go out now rather than in a later sync.
                    await ActivityLogSendReceive();

                    if (_syncProgressStatus != null)
                    {
                        if (syncSuccess == true)
                        {
                            if (uploaderrorCount == 0)
                            {
                                // The inner lookup fills {0} with the localized "Send/Receive"
                                // label. With the defaults, the result is "Send/Receive completed
                                // successfully.", and with 3 upload errors the next message reads
                                // "Send/Receive completed with 3 errors."
                                _syncProgressStatus.Progress =
                                    SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn,
                                        MessageCatalogConstants.MSG_TABLET_SYNC_SUCCESSFUL,
                                        MessageCatalogConstants.MSG_CAT_TABLET, "{0} completed successfully.",
                                        SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn,
                                            MessageCatalogConstants.MSG_TABLET_SEND_RECEIVE,
                                            MessageCatalogConstants.MSG_CAT_TABLET, "Send/Receive"));
                                _syncProgressStatus.Error = false;
                                UpdateProgressUI();
                            }
                            else
                            {
                                _syncProgressStatus.Progress =
                                    SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn,
                                        MessageCatalogConstants.MSG_TABLET_SYNC_WITH_ERRORS,
                                        MessageCatalogConstants.MSG_CAT_TABLET, "{0} completed with {1} errors.",
                                        SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn,
                                            MessageCatalogConstants.MSG_TABLET_SEND_RECEIVE,
                                            MessageCatalogConstants.MSG_CAT_TABLET, "Send/Receive"),
                                        uploaderrorCount.ToString());
                                _syncProgressStatus.Error = true;
                                UpdateProgressUI(true);
                            }
                        }
                        else
                        {
                            _syncProgressStatus.Progress =
                                SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn,
                                    "SYNC_FAILED", MessageCatalogConstants.MSG_CAT_IPAD, "Sync Failed");
                            _syncProgressStatus.Error = true;
                            UpdateProgressUI();
                        }
                    }

                    if (syncStats != null)
                    {
                        // Attempt to upload telemetry prior to give the OS a chance to suspend the UWP app
                        await sendSyncTracking(cancelToken, conn);
                    }
                }
                    // Canceled
                else
                {
                    // On cancel, upload errors are still logged and shown. No acknowledgement is
                    // sent, and the progress text changes only when the error count is above zero.
                    if (uploaderrorCount > 0)
                    {
                        ActivityLog.updateActionLog("Sync", "", "Upload completed with " + uploaderrorCount + " errors.",
                            syncId, "", "", "", "", ActivityLog.logid.UploadComplete_withErrors);
                    }

                    // End interval timer.
                    SyncStopwatchProxy.Instance.End();
                    syncStats.Stop();

                    // Activity Log Cancel.
                    ActivityLog.updateActionLog("SyncCancel", "",
                        "SyncCancelDuration = " +
                        syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat) + " seconds.",
                        isRefresh ? "Refresh" : "Incremental",
                        syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), "", syncId,
                        "",
                        ActivityLog.logid.SyncCancel
                    );

                    await ActivityLogSendReceive();

                    if (uploaderrorCount > 0)
                    {
                        _syncProgressStatus.Progress =
                            SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn,
                                MessageCatalogConstants.MSG_TABLET_SYNC_WITH_ERRORS,
                                MessageCatalogConstants.MSG_CAT_TABLET, "{0} completed with {1} errors.",
                                SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(conn,
                                    MessageCatalogConstants.MSG_TABLET_SEND_RECEIVE,
                                    MessageCatalogConstants.MSG_CAT_TABLET, "Send/Receive"),
                                uploaderrorCount.ToString());
                        UpdateProgressUI();
                    }

                    if (syncStats != null)
                    {
                        // Attempt to upload telemetry prior to give the OS a chance to suspend the UWP app.
                        await sendSyncTracking(cancelToken, conn);
                    }
                }
            }
        }

        /// <summary>
        /// Performs a Full Refresh get the entire users dataset again from the server.
        /// </summary>
        public static async Task<bool> FullRefresh(CancellationToken cancellationToken)
        {
            // lastSyncDateTime is set both before and after the refresh, so it marks the end of
            // the run even when the refresh throws.
            lastSyncDateTime = DateTime.Now;
            resetSSID();
            // Every full refresh gets a new syncId, and its error and warning lists are cleared,
            // so the log entries and messages belong to this run only.
            syncId = "SYNCID" + Guid.NewGuid();
            ActivityLog.updateActionLog("Sync", "", "Beginning Refresh", syncId, "", "", "", "",
                ActivityLog.logid.FullRefresh_Start);
            syncErrors.Clear();
            syncWarnings.Clear();

            // The document-model setting is read before the refresh and again after it. If the
            // refresh changes the setting, the cached content and chat history have to be rebuilt
            // instead of just being prepared for tracking.
            bool isOrigDocServiceEnabled = CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();

            // All the B tables are dropped before the try block and before the screen is locked.
            // An exception here goes straight to the caller, and the screen is never locked.
            MetadataDbService.DropAllBTables(DbConnectionProvider.SqliteConn);
            var success = false;

            try
            {
                // The screen stays locked for the whole refresh and the follow-up steps. The
                // finally block unlocks it even when one of those steps throws.
                DisplayLocker.LockScreen();
                success = await PerformFullRefresh(cancellationToken);
                
                // handle expanded to parsed doc service switch
                bool isDocServiceEnabled = CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
                if (isOrigDocServiceEnabled != isDocServiceEnabled)
                {
                    await DeleteMultiProductKMFolder();
                    await HomePageContentTracking.DeleteContentDataFile();
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaUpdateTrigger>().RefreshChatHistory();
                }
                else
                {
                    await HomePageContentTracking.PrepareTracking(false);
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged, not rethrown. If PerformFullRefresh already returned true
                // and a later cleanup step throws, the method still returns true.
                ActivityLog.updateActionLog("SyncError", "", "Exception thrown during refresh", 
                    exc.Message, exc.StackTrace, syncId, "", "");
            }
            finally
            {
                DisplayLocker.UnlockScreen();
            }

            lastSyncDateTime = DateTime.Now;
            return success;
        }

        /// <summary>
        /// Performs a Vault Direct Refresh.
        /// </summary>
        public static async Task<bool> NitroRefresh(CancellationToken cancellationToken)
        {
            var success = false;
            // When Nitro is disabled, the method returns false before syncId is changed or the
            // error lists are cleared, so nothing from the last sync is touched.
            if (NitroSync.Instance.IsEnabled() == false)
            {
                return false;
            }

            syncErrors.Clear();
            syncWarnings.Clear();
            syncId = $"SYNCID{Guid.NewGuid()}";

            // This takes the same lock as the incremental pass, so a Nitro refresh waits until any
            // running send/receive has finished, and the reverse.
            using (await _syncLock.LockAsync())
            {
                _syncProgressStatus.ResetSyncProgress();
                UpdateProgressUI();

                // Pending activity log entries are sent before the start entry, and the log is
                // sent again after the end entry, so this refresh's entries go out before the
                // method returns.
                await ActivityLogSendReceive();
                ActivityLog.updateActionLog("VDS Sync", "", "Beginning Refresh", syncId, "", "", "", "",
                    ActivityLog.logid.FullRefresh_Start);


                success = await NitroSync.Instance.Refresh(cancellationToken);

                // A failed refresh only sets the progress status to an error. The false result is
                // returned to the caller, and nothing is thrown.
                if (!success)
                {
                    _syncProgressStatus.Progress =
                        SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(DbConnectionProvider.SqliteConn,
                            "Nitro_SYNC_FAILED", MessageCatalogConstants.MSG_CAT_TABLET, "Nitro Sync Failed.");
                    _syncProgressStatus.Error = true;
                    UpdateProgressUI();
                }

                ActivityLog.updateActionLog("VDS Sync", "", "Refresh Complete", syncId, "", "", "", "",
                    ActivityLog.logid.VaultDirectSync_end);
                await ActivityLogSendReceive();
            }

            return success;
        }
    }
}
