/*
 * Runs one Nitro download in three ordered steps: a metadata request, data requests that follow
 * query locators page by page, and a commit of the staged tables. The shared parser carries
 * results from each step to the next. Whether a run is a full refresh is decided once per run from
 * whether a last sync timestamp is stored. A refresh sends no CRCs or effective dates and swaps
 * the staging tables in, while an incremental run merges changes and deletions. A failed commit,
 * or a run that loaded rows, triggers an integrity check that can delete the database and start a
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;

namespace SeltaVo.Sync.Nitro;

    public class NitroSync : INitroSync
    {
        private readonly ICommFuncCallerEx _commFuncCaller;
        private readonly ITortenexMessageManager _messageManager;
        private readonly IActivityLogWrapper _activityLogWrapper;
        private readonly INitroMessageParser _nitroMessageParser;
        private readonly INitroDbRepository _nitroDbRepository;
        private readonly INitroSyncWebApiClient _nitroSyncWebApiClient;
        /// <summary>
        /// Caches the refresh decision for the current run; it is null until first asked and
        /// cleared by Reset.
        /// </summary>
        private bool? _isRefresh;
        private SyncStats _nitroSyncStats;

        /// <summary>
        /// The instance is taken from the service locator on first use and reused afterward.
        /// </summary>
        private static readonly Lazy<INitroSync> lazy =
            new Lazy<INitroSync>(() => ServiceLocator.Current.GetInstance<INitroSync>());

        private const string VDS_SETTINGS_OBJECT_NAME = "vds_settings__v";
        private TaskCompletionSource<bool> _confirmTaskCompletionSource = null;

        public NitroSync(ICommFuncCallerEx commFuncCaller, ITortenexMessageManager messageManager, IActivityLogWrapper activityLogWrapper,INitroDbRepository nitroDbRepository, INitroMessageParser nitroMessageParser, INitroSyncWebApiClient nitroSyncWebApiClient)
        {
            _commFuncCaller = commFuncCaller;
            _messageManager = messageManager;
            _activityLogWrapper = activityLogWrapper;
            _nitroDbRepository = nitroDbRepository;
            _nitroMessageParser = nitroMessageParser;
            _nitroSyncWebApiClient = nitroSyncWebApiClient;
        }

        public async Task<bool> Download(CancellationToken cancellationToken)
        {
            // Must run first: it clears the parser's collections and the refresh cache and creates
            // fresh stats for this run.
            Reset();

            var result = await StartDownload(cancellationToken);
            // Stats are stopped and sent whether or not the download succeeded.
            _nitroSyncStats.Stop();
            await _commFuncCaller.SendSyncTracking(cancellationToken, _nitroSyncStats);

            return result;
        }

        public Task<bool> Refresh(CancellationToken cancellationToken)
        {
            // With no stored timestamp, IsRefresh (re-evaluated after Download's Reset) makes this
            // a full refresh.
            _nitroDbRepository.CleanLastSyncTimestamp();
            return Download(cancellationToken);
        }

        public bool IsEnabled()
        {
            return _nitroDbRepository.IsEnabled();
        }

        public void SetSyncTimestamp(string timestamp)
        {
            _nitroDbRepository.UpdateLastSyncTimestamp(timestamp);
        }

        public static INitroSync Instance => lazy.Value;

        /// <summary>
        /// The order is required. Metadata parsing fills NitroMetadataObjects, which
        /// GetObjectsEffectiveModifiedDate reads to build the data request, and CommitTables needs
        /// the timestamp and lists gathered during data parsing. The first failing step ends the
        /// run.
        /// </summary>
        private async Task<bool> StartDownload(CancellationToken cancellationToken)
        {
            try
            {
                _commFuncCaller.ReportMessage(_messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_CHECKING_VDS, MessageCatalogConstants.MSG_CAT_TABLET, "Checking for new Nitro data"), false);

                var metaDataReceive = await MetadataReceive(cancellationToken);
                if (!metaDataReceive)
                {
                    _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty, "Metadata sync failed.", _commFuncCaller.GetSyncId(), ActivityLog.logid.Nitro_Metadata_Sync_Failure);
                    return false;
                }

                var dataReceive = await DataReceive(cancellationToken);
                if (!dataReceive)
                {
                    _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty, "Failed to receive data.", _commFuncCaller.GetSyncId(), ActivityLog.logid.Nitro_Metadata_Sync_Failure);
                    return false;
                }

                var commit = await CommitTables(cancellationToken);
                if (!commit)
                {
                    _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty, "Failed to commit nitro sync tables.", _commFuncCaller.GetSyncId(), ActivityLog.logid.Nitro_Metadata_Sync_Failure);
                    return false;
                }

                await _commFuncCaller.SendSyncTracking(cancellationToken, _nitroSyncStats);

                return true;
            }
            catch (Exception e)
            {
                _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty, "Exception thrown during Nitro sync. " + e.StackTrace, _commFuncCaller.GetSyncId(), ActivityLog.logid.Nitro_Metadata_Sync_Failure);
                Logger.WriteException("Nitro Download", e);
                return false;
            }
        }

        /// <summary>
        /// Request Nitro metadata
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<bool> MetadataReceive(CancellationToken cancellationToken)
        {
            try
            {
                // Sends the stored timestamp and the local CRCs (null on a refresh); the response
                // is disposed after parsing.
                using var response = await _nitroSyncWebApiClient.SendReceiveMetadata(_nitroDbRepository.GetLastSyncTimestamp(),cancellationToken, GetMetadataCrc());
                return ProcessMetadataResponse(response, cancellationToken);
            }
            catch (Exception e)
            {
                _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty, "Exception thrown during Nitro metadata receiving. " + e.StackTrace, _commFuncCaller.GetSyncId(), ActivityLog.logid.Nitro_Metadata_Sync_Failure);
                Logger.WriteException("Nitro MetadataReceive", e);
                return false;
            }
        }

        /// <summary>
        /// Request Nitro data
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<bool> DataReceive(CancellationToken cancellationToken)
        {
            try
            {
                // Effective dates are limited to objects whose metadata matched, and are null on a
                // refresh.
                using var response = await _nitroSyncWebApiClient.GetData(_nitroDbRepository.GetLastSyncTimestamp(),cancellationToken, GetObjectsEffectiveModifiedDate());
                return await ProcessDataResponse(response, cancellationToken);
            }
            catch (Exception e)
            {
                _activityLogWrapper.WriteToActivityLog("VDS SyncError", "", "Exception thrown during Nitro data receiving. " + e.StackTrace, _commFuncCaller.GetSyncId(), "", "", "", "", ActivityLog.logid.Nitro_Metadata_Sync_Failure);
                Logger.WriteException("Nitro DataReceive", e);
                return false;
            }
        }

        /// <summary>
        /// Process metadata response from the server
        /// </summary>
        /// <param name="response"></param>
        /// <param name="cancellationToken"></param>
        ///  <returns></returns>
        private bool ProcessMetadataResponse(ResponseData response, CancellationToken cancellationToken)
        {
            if (response == null)
            {
                return false;
            }

            if (!NitroSyncWebApiClient.IsRequestSuccessful(response))
            {
                return false;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // Rewinds the buffered body so the parser reads from the start.
            response.ResetMemStream();

            using (var dataReader = new StreamReader(response.MemStream, Encoding.UTF8))
            {
                var qLoc = _nitroMessageParser.Parse(dataReader, true);
                stopWatch.Stop();
                Logger.Info("Nitro Sync", $"Time to parse and metadata response: {stopWatch.Elapsed.TotalMilliseconds} ms.");

                // Only RESPONSE_ERROR fails this step; a query locator in a metadata response is
                // ignored.
                if (qLoc != null && qLoc.Equals("RESPONSE_ERROR"))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Processes data respose from the server.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<bool> ProcessDataResponse(ResponseData response, CancellationToken cancellationToken)
        {
            if (response == null)
            {
                return false;
            }

            if (!NitroSyncWebApiClient.IsRequestSuccessful(response))
            {
                return false;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            response.ResetMemStream();
            using (var dataReader = new StreamReader(response.MemStream, Encoding.UTF8))
            {
                var qLoc = _nitroMessageParser.Parse(dataReader, false);
                stopWatch.Stop();
                Logger.Info("Nitro Sync", $"Time to parse and data response: {stopWatch.Elapsed.TotalMilliseconds} ms.");
                // Paging: a locator such as "abc:def" is sent back to request the next page, which
                // is processed recursively. This stops when Parse returns null or "DONE" in any
                // case. A block that failed to load does not fail this step; it leaves the
                // timestamp unset, which CommitTables then rejects.
                if (qLoc != null && !qLoc.ToUpper().Equals("DONE"))
                {
                    _commFuncCaller.ReportMessage(_messageManager.GetMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_TABLET_RECEIVING_DATA,
                        MessageCatalogConstants.MSG_CAT_TABLET, "Receiving data..."), false);
                    using (var qLocResponse = await _nitroSyncWebApiClient.GetData(_nitroDbRepository.GetLastSyncTimestamp(), cancellationToken, qLoc))
                    {
                        return await ProcessDataResponse(qLocResponse, cancellationToken);
                    }
                }

            }
            return true;
        }

        private async Task<bool> CommitTables(CancellationToken cancellationToken)
        {
            bool success;
            // A missing timestamp means the data did not finish loading, so nothing is merged.
            if (!_nitroMessageParser.ReceivedTimestamp)
            {
                Logger.Critical("Config or Sync error", "Error. No Nitro timestamp received from server.  Nitro Sync failed.");
                _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty, "Error. No Nitro timestamp received from server. Nitro Sync failed.", _commFuncCaller.GetSyncId(), ActivityLog.logid.Warning_nitroerror);
                success = false;
            }
            else
            {
                try
                {
                    // Waits until merging is allowed, then holds DataMergeResetEvent reset for the
                    // duration of the commit. The finally block sets it again, so waiters resume
                    // even if the commit throws.
                    CommFunc.DataMergeAvailResetEvent.WaitOne();
                    CommFunc.DataMergeResetEvent.Reset();
                    // A refresh replaces the live tables with the staging tables. Otherwise,
                    // matched metadata, synced and refreshed objects, and deleted ids are merged.
                    success = IsRefresh() ? _nitroDbRepository.SwapBTables() : _nitroDbRepository.CommitChanges(_nitroMessageParser.NitroMetadataObjects, _nitroMessageParser.NitroSynced, _nitroMessageParser.NitroRefreshed, _nitroMessageParser.DeletedObjectRecords);
                }
                finally
                {
                    CommFunc.DataMergeResetEvent.Set();
                }

                if (success)
                {
                    // The timestamp is stored only after a successful commit, so the next run asks
                    // again from the last good point.
                    _nitroDbRepository.UpdateLastSyncTimestamp(_nitroMessageParser.Timestamp);
                    _nitroSyncStats.NitroSuccessful = true;
                }
            }

            // Checks the database after any run that inserted rows, or after any failure,
            // including a missing timestamp.
            if ((_commFuncCaller.GetSyncStats() != null && (_commFuncCaller.GetSyncStats().Nitro > 0)) || (!success))
            {
                Logger.Info("Performance", "Beginning integrity check.");
                var status = _nitroDbRepository.DoIntegrityCheck();
                Logger.Info("Performance", "Finished integrity check.");
                if (string.IsNullOrEmpty(status) || (!"ok".Equals(status.ToLower())))
                {
                    _activityLogWrapper.WriteToActivityLog("VDS Sync", string.Empty, "Error: Nitro DB corrupt. " + status, _commFuncCaller.GetSyncId(), ActivityLog.logid.Nitro_Corrupted_DB);
                    _activityLogWrapper.WriteToActivityLog("VDS Sync", string.Empty, "Deleting Nitro DB and reloading. " + status, _commFuncCaller.GetSyncId(), ActivityLog.logid.Recreate_DB_After_Corruption);
                    // Refresh re-runs Download from the start, which resets the parser and
                    // replaces _nitroSyncStats, so the outer Download stops and reports that newer
                    // stats object. This method still returns its own success value.
                    _nitroDbRepository.DeleteNitroDatabase();
                    await Refresh(cancellationToken);
                }
            }

            _commFuncCaller.ReportMessage(_messageManager.GetMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_TABLET_DOWNLOAD_COMPLETE,
                MessageCatalogConstants.MSG_CAT_TABLET, "Download Complete!"), false);
            return success;
        }

        private bool IsRefresh()
        {
            // Decided once per run, so later changes to the stored timestamp during the run do not
            // switch modes.
            if (!_isRefresh.HasValue)
            {
                _isRefresh = string.IsNullOrEmpty(_nitroDbRepository.GetLastSyncTimestamp());
            }
            
            return _isRefresh.Value;
        }

        private void Reset()
        {
            _nitroMessageParser.Reset();
            _isRefresh = null;
            _nitroSyncStats = new NitroSyncStats();
        }

        /// <summary>
        /// Get metadata CRC, only if its not refresh.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetMetadataCrc()
        {
            return IsRefresh() ? null : _nitroDbRepository.GetMetadataCRC();
        }

        /// <summary>
        /// Get objects effective date
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetObjectsEffectiveModifiedDate()
        {
            if (IsRefresh())
            {
                return null;
            }

            // Keeps only objects whose metadata matched, so {account: true, contact: false} yields
            // ["account"].
            var objectsWithMatchingMetaData = _nitroMessageParser.NitroMetadataObjects.Where(t => t.Value).ToDictionary(kvp => kvp.Key, kvp => kvp.Value).Keys.ToList();
            return _nitroDbRepository.GetObjectsMaxEffectiveDates(objectsWithMatchingMetaData);
        }
        /// <summary>
        /// Returns true without doing any work.
        /// </summary>
        public async Task<bool> ConfirmNitroSync()
        {
            return true;
        }
    }
