/*
 * Downloads the server's offline analytics data, parses it into the local database and then swaps
 * or commits it into the analytics tables. DownloadAnalytics drives the main path:
 * analyticsReceive posts the session query with retries, processResponse parses each body and
 * follows query locators page by page, and SwapAnalyticsBTables promotes the parsed data once a
 * server timestamp has been seen. AnalyticsAccountsReceive runs the same request, parse and commit
 * steps for explicit account batches. Both paths share static ParseUtils flags. Both serialise
 * their final database step through the CommFunc merge events.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.Database;
using SeltaVo.Service;
using SeltaVo.Settings;
using Windows.Foundation.Diagnostics;
using System.Net.Http;
using System.IO.Compression;
using System.Diagnostics;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using System.Linq;
using static SeltaVo.Service.ActivityLog;

namespace SeltaVo.Sync
{
    /// <summary>
    /// One instance carries one sync run's session id, cancellation token, retry limit and sync id,
    /// and every request and activity log entry below uses those values.
    /// </summary>
    public class AnalyticsSync
    {
        /// <summary>
        /// Resolved from the service locator on every access rather than held in a field, so
        /// IsAnalyticsEnabled, being static, needs no instance.
        /// </summary>
        private static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Milliseconds that pauseBeforeRetry waits between attempts; with _maxRetrys of 3, a
        /// request that keeps failing waits through 3 pauses, 15 seconds in total.
        /// </summary>
        private const int RETRY_WAIT_TIME = 5000;
        private SQLiteConnection _conn;
        protected string _sessionId;
        CancellationToken _token;
        /// <summary>
        /// Number of extra attempts after the first one; the loops test retryCount &lt;=
        /// _maxRetrys, so a value of 0 still allows one request.
        /// </summary>
        int _maxRetrys;
        string _syncId;
        /// <summary>
        /// Only matters when there is no stored timestamp, because SessionAnalytics appends
        /// forced=true only in that case.
        /// </summary>
        bool _forced;
        /// <summary>
        /// When set, checkSessionAndSysMaint refuses every request and reports the maintenance
        /// message instead of contacting the server.
        /// </summary>
        protected bool _isSystemMaint;
        private SyncProgressStatus _syncProgressStatus;

        private SeltaVo.Service.HttpClientWithProxyCredentials _client;
        public SeltaVo.Service.HttpClientWithProxyCredentials Client
        {
            get
            {
                // Takes the shared client on first use and reuses it for the rest of this
                // instance's requests.
                if (_client == null)
                {
                    _client = HttpClientInstance.Instance;
                }
                return _client;
            }
        }

        public string SessionAnalytics
        {
            get
            {
                // The stored timestamp is read again on every access, so each page request and
                // retry rebuilds the query from the current stored value. With no timestamp, the
                // query asks without LastSyncTs and may add forced=true. Otherwise it adds
                // LastSyncTs=<stored value> and never sends forced.
                string lastRequestTs = getLastAnalyticsSyncTimestamp();
                return string.IsNullOrEmpty(lastRequestTs)
                    ? $"{_sessionId}&oType=tbref2&NODATA=true&NOMETA=true&NODEL=true&ANALYTIC=true&bd=true&tabver={Version}" + (_forced ? "&forced=true" : "") + $"&SyncId={_syncId}"
                    : $"{_sessionId}&oType=tbref2&NODATA=true&NOMETA=true&NODEL=true&ANALYTIC=true&bd=true&tabver={Version}&LastSyncTs={lastRequestTs}&SyncId={_syncId}";
            }
        }

        public string SessionAccountAnalytics
        {
            get
            {
                // Same parameters as SessionAnalytics but without LastSyncTs or forced;
                // AnalyticsAccountsReceive appends an ACCLIST to it.
                return $"{_sessionId}&oType=tbref2&NODATA=true&NOMETA=true&NODEL=true&ANALYTIC=true&bd=true&tabver={Version}&SyncId={_syncId}";
            }
        }

        public string Version
        {
            get
            {
                return $"{AppConst.VERSION_NUMBER}";
            }
        }

        private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();

        internal AnalyticsSync(SQLiteConnection conn, string sessionId, CancellationToken token, int maxRetrys, 
            string syncId, bool forced, bool isSystemMaint, SyncProgressStatus syncProgressStatus)
        {
            _conn = conn;
            _sessionId = sessionId;
            _token = token;
            _maxRetrys = maxRetrys;
            _syncId = syncId;
            _forced = forced;
            _isSystemMaint = isSystemMaint;
            _syncProgressStatus = syncProgressStatus;
        }

        /// <summary>
        /// Returns true only when the request succeeded, every page parsed and the table swap
        /// succeeded; any exception is logged to both logs and becomes false.
        /// </summary>
        public async Task<bool> DownloadAnalytics()
        {
            try
            {
                updateProgress(MessageManager.getMessageCatalogWithDefault("CHECKING_ANALYTICS", MessageCatalogConstants.MSG_CAT_ANALYTICS, "Checking for new VInsights data"), false);
                // Cleared before parsing so that SwapAnalyticsBTables can tell whether this
                // response actually carried a server timestamp.
                ParseUtils.ReceivedTimestamp = false;
                // Read before the request: an empty value means there is no earlier analytics
                // sync, so the later swap is done as a full refresh.
                string lastRequestTs = getLastAnalyticsSyncTimestamp();
                bool isRefresh = false;
                if (string.IsNullOrEmpty(lastRequestTs))
                {
                    isRefresh = true;
                }
                bool success = false;
                using (ResponseData response = await analyticsReceive())
                {
                    // analyticsReceive returns null when the session is refused, on a
                    // non-retryable failure or on cancellation, and returns the last failed
                    // response when retries run out; all of these end here with false.
                    if (!IsRequestSuccessful(response) || isCancelled())
                    {
                        return false;
                    }

                    // A parse failure on any page skips the swap entirely.
                    success = await processResponse(response, SessionAnalytics);
                    if (success)
                    {
                        success = await SwapAnalyticsBTables(isRefresh);
                    }
                }
                return success;
            }
            catch (Exception ex)
            {
                writeToActivityLog("SyncError", "", $"VInsights Failed. {ex.StackTrace}", _syncId, "", "", "", "", logid.SYNC_ANALYTICS_FAIL);
                writeException("Analytics GetResponse", ex);
                return false;
            }
        }

        /// <summary>
        /// Stores an empty timestamp and then runs the normal download; if the stored value reads
        /// back empty, the request omits LastSyncTs and the swap runs with refresh set.
        /// </summary>
        public async Task<bool> RefreshAnalytics()
        {
            SetLastAnalyticsSyncTimestamp(string.Empty);
            return await DownloadAnalytics();
        }

        /* Check metadata to see if account__v, sales_transaction__v and analytics_files__v are available and offline VInsights is enabled
        */
        public static bool IsAnalyticsEnabled()
        {
            var metadataProvider = MetadataProvider;
            var sObjectNames = new List<object>
            {
               metadataProvider.GetObjectField("id__v", "account__v", true),
               metadataProvider.GetDescribeObjectResult("sales_transaction__v"),
               metadataProvider.GetDescribeObjectResult("analytics_files__v"),
            };

            // All three lookups must return non-null; a single null disables analytics without
            // reading the setting.
            if (sObjectNames.Any(x => x == null))
            {
                return false;
            }

            // With the metadata present, the result rests only on this setting, which counts as
            // off when absent.
            return TortenexSettings.GetBooleanWithDefault("enable_offline_vinsights__v", false);
        }

        /// <summary>
        /// Posts to requestUri without a body, asks for gzip, and buffers the whole response body
        /// into the ResponseData memory stream. Exceptions, including cancellation through _token,
        /// are logged and swallowed: null comes back if sending failed, and a ResponseData with a
        /// partly filled stream if the copy failed.
        /// </summary>
        protected virtual async Task<ResponseData> runAnalyticsRequest(string requestUri) 
        {
            ResponseData responseData = null;
            using (HttpRequestMessage hrm = new HttpRequestMessage(HttpMethod.Post, requestUri))
            {
                try
                {
                    hrm.Headers.Add("Accept-Encoding", "gzip");
                    using (HttpResponseMessage response = await Client.SendAsync(hrm, HttpCompletionOption.ResponseHeadersRead, _token))
                    {
                        // Created before the body copy, so a failed copy still leaves the status
                        // code available to the caller.
                        responseData = new ResponseData { StatusCode = response.StatusCode };
                        await copyResponseContentToMemoryStream(response, responseData.MemStream);
                    }
                }
                catch (Exception ex)
                {
                    writeException("runAnalyticsRequest", ex);
                }
            }
            return responseData;
        }

        public bool IsRequestSuccessful(ResponseData response)
        {
            if (response == null)
            {
                return false;
            }
            // Any 2xx code counts as success; for example 204 succeeds while 304 does not.
            return (int)response.StatusCode >= (int)HttpStatusCode.OK && (int)response.StatusCode <= 299;
        }

        public bool IsRetryError(ResponseData response)
        {
            // A null response means the send itself failed, and it is treated as retryable so the
            // loops try again unless the token is cancelled.
            if (response == null)
            {
                return true;
            }
            return CommFunc.isRetryError((int)response.StatusCode);
        }

        protected virtual void writeToActivityLog(string process, string objectName, string description, 
            string param1, string param2, string param3, string param4, string param5, logid logId)
        {
            ActivityLog.updateActionLog(process, objectName, description, param1, param2, param3, param4, param5, logId);
        }

        protected virtual void writeToLog(string tag, string msg, LoggingLevel loggingLevel = LoggingLevel.Information)
        {
            // Only Critical is kept apart; every other level, warnings and errors included, is
            // written through Logger.Info.
            if (loggingLevel == LoggingLevel.Critical)
            {
                Logger.Critical(tag, msg);
            }
            else
            {
                Logger.Info(tag, msg);
            }
        }

        protected virtual void writeException(string tag, Exception ex)
        {
            Logger.WriteException(tag, ex);
        }

        protected virtual void updateProgress(string msg, bool error)
        {
            // Does nothing when the run was started without a progress object.
            if (_syncProgressStatus != null)
            {
                _syncProgressStatus.Progress = msg;
                _syncProgressStatus.Error = error;
                _syncProgressStatus.ShowProgressBar = false;
                _syncProgressStatus.Progress = string.Empty;
                CommFunc.UpdateProgressUI(false);
            }
        }

        public async Task<bool> SwapAnalyticsBTables(bool refresh)
        {
            bool success;
            // The flag is set during parsing; without it the tables are left untouched and the
            // method reports failure.
            if (!ParseUtils.ReceivedTimestamp)
            {
                writeToLog("Config or Sync error", "Error. No Analytics timestamp received from server.  Analytics Sync failed.", LoggingLevel.Critical);
                writeToActivityLog("SyncError", "", "Error. No Analytics timestamp received from server.  Analytics Sync failed.", _syncId, "", "", "", "", logid.SYNC_ANALYTICS_NO_TIMESTAMP);
                success = false;
            }
            else
            {
                try
                {
                    // Blocks until DataMergeAvailResetEvent is signalled and holds
                    // DataMergeResetEvent reset for the length of the swap; the finally block sets
                    // it again even if the swap throws.
                    CommFunc.DataMergeAvailResetEvent.WaitOne();
                    CommFunc.DataMergeResetEvent.Reset();
                    success = _metadataDbService.SwapAnalyticsBTables(refresh);
                }
                finally
                {
                    CommFunc.DataMergeResetEvent.Set();
                }
            }

            // The integrity check runs when this run counted analytics rows or when the swap
            // failed, and is skipped after an unchanged successful sync.
            if ((CommFunc.syncStats != null && CommFunc.syncStats.Analytics > 0) || !success)
            {
                writeToLog("Performance", "Beginning integrity check.");
                string ret = DatabaseFunc.DoAnalyticsIntegrityCheck();
                writeToLog("Performance", "Finished integrity check.");
                // An empty result, or anything other than "ok" in any letter case, is treated as a
                // corrupt database.
                if (String.IsNullOrEmpty(ret) || !"ok".Equals(ret.ToLower()))
                {
                    writeToActivityLog("Sync", "", "Error: VInsights DB corrupt. " + ret, _syncId, "", "", "", "", logid.SYNC_ANALYTICS_INTEGRITY_CHECK_FAIL);
                    writeToActivityLog("Sync", "", "Deleting VInsights DB and reloading. " + ret, _syncId, "", "", "", "", logid.SYNC_ANALYTICS_INTEGRITY_CHECK_DATA_DELETE);
                    // Deletes the database and runs the whole download again. That run's result is
                    // not returned, so this method still returns the original swap outcome. The
                    // nested run can reach this check again.
                    _metadataDbService.DeleteAnalyticsDb();
                    await DownloadAnalytics();
                }
            }
            updateProgress(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_DOWNLOAD_COMPLETE, MessageCatalogConstants.MSG_CAT_TABLET, "Download Complete!"), false);
            return success;
        }

        private bool isValidSession()
        {
            return !string.IsNullOrEmpty(_sessionId);
        }

        private bool checkSessionAndSysMaint()
        {
            // Refuses to contact the server with an empty session id or during maintenance; the
            // maintenance message wins when both apply, and the activity log id records which case
            // it was.
            if (!isValidSession() || _isSystemMaint)
            {
                string progressMsg = _isSystemMaint ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SYSTEM_MAINTENANCE, MessageCatalogConstants.MSG_CAT_TABLET, "The system is undergoing maintenance, please try again later.") : MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SYNC_UNABLE_CONNECT, MessageCatalogConstants.MSG_CAT_TABLET, "Sync failed, unable to connect.");
                updateProgress(progressMsg, true);
                writeToActivityLog("SyncError", "", progressMsg, _syncId, "", "", "", "", _isSystemMaint ? logid.SYNC_STATE_SYSTEM_MAINT : logid.SYNC_ANALYTICS_CHECK_SESSION);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the main analytics request with up to _maxRetrys extra attempts. With _maxRetrys
        /// of 2, a retryable failure followed by a success costs two requests and one pause and
        /// logs "Retry successful". Three retryable failures end the loop, and the third failed
        /// response is returned for the caller to reject.
        /// </summary>
        protected async Task<ResponseData> analyticsReceive()
        {
            int retryCount = 0;
            ResponseData response = null;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // A refused session returns null before any request is sent.
            if (!checkSessionAndSysMaint())
            {
                return null;
            }
            try
            {
                while (retryCount <= _maxRetrys)
                {
                    response = await runAnalyticsRequest(SessionAnalytics);
                    if (IsRequestSuccessful(response))
                    {
                        if (retryCount >= 1)
                        {
                            writeToActivityLog("Sync", "", "Retry successful.", _syncId, "", "", "", "", logid.SYNC_ANALYTICS_RECEIVE_RETRY_SUCCESS);
                        }
                        sw.Stop();
                        writeToLog("Analytics Sync", $"Time to receive response: {sw.Elapsed.TotalMilliseconds} ms.");
                        break;
                    }
                    // A non-retryable status or a cancelled token stops at once with null, without
                    // using the remaining attempts.
                    if (IsRetryError(response) && !isCancelled())
                    {
                        writeToActivityLog("Sync", "", "Sync error. Retrying.", _syncId, "", "", "", "", logid.SYNC_ANALYTICS_RECEIVE_RETRY_ERROR);
                        await pauseBeforeRetry();
                        retryCount++;
                        continue;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                // An exception inside the loop is logged, and whatever response was last received,
                // possibly null, is returned.
                writeToActivityLog("SyncError", "", string.Format("Analytics Sync error. {0}", ex.Message), _syncId, "", "", "", "", logid.UNKNOWN);
            }
            return response;
        }

        virtual protected async Task pauseBeforeRetry()
        {
            await Task.Delay(RETRY_WAIT_TIME);
        }

        /// <summary>
        /// Fills ms with the decoded body: a gzip Content-Encoding is decompressed here, and any
        /// other body is copied byte for byte.
        /// </summary>
        protected async Task copyResponseContentToMemoryStream(HttpResponseMessage response, MemoryStream ms)
        {
            if (response == null || ms == null)
            {
                return;
            }
            if (response.Content.Headers.ContentEncoding.Contains("gzip"))
            {
                using (Stream gzipStream = await response.Content.ReadAsStreamAsync())
                using (var decompressionStream = new GZipStream(gzipStream, CompressionMode.Decompress))
                {
                    decompressionStream.CopyTo(ms);
                }
            }
            else
            {
                using (Stream decompressionStream = await response.Content.ReadAsStreamAsync())
                {
                    decompressionStream.CopyTo(ms);
                }
            }
        }

        /// <summary>
        /// Parses one response into the database and follows paging. A query locator other than
        /// DONE, in any case, triggers a request for the next page with QLOC appended, and that
        /// page is handled by a recursive call, so N pages give N nested calls. Any exception,
        /// including one from a nested page, returns false.
        /// </summary>
        protected async Task<bool> processResponse(ResponseData response, string requestUri)
        {
            if (response == null)
            {
                return false;
            }
            Stopwatch sw = new Stopwatch();
            sw.Start();
            response.ResetMemStream();
            using (var dataReader = new StreamReader(response.MemStream, Encoding.UTF8))
            {
                try
                {
                    response.ResetMemStream();
                    var queryLocator = ParseUtils.parseAnalytics(_conn, dataReader);
                    sw.Stop();
                    writeToLog("Analytics Sync", $"Time to parse and insert response: {sw.Elapsed.TotalMilliseconds} ms.");
                    // A null locator or DONE marks the last page, and the method falls through to
                    // true.
                    if (queryLocator != null && !queryLocator.ToUpper().Equals("DONE"))
                    {
                        int retryCount = 0;
                        updateProgress(MessageManager.getMessageCatalogWithDefault("DOWNLOADING_ANALYTICS", MessageCatalogConstants.MSG_CAT_ANALYTICS, "Downloading VInsights data..."), false);
                        while (retryCount <= _maxRetrys)
                        {
                            // The next page's query is the current SessionAnalytics followed by
                            // &QLOC=<locator>, and it shares this page's retry budget.
                            using (ResponseData qLocResponse = await runAnalyticsRequest(string.Format("{0}&QLOC={1}", SessionAnalytics, queryLocator)))
                            {
                                if (IsRequestSuccessful(qLocResponse))
                                {
                                    if (retryCount >= 1)
                                    {
                                        writeToActivityLog("Analytics Sync", "", "Retry successful.", "", "", "", "", "", logid.SYNC_ANALYTICS_PROCESS_RETRY_SUCCESS);
                                    }
                                    bool success = await processResponse(qLocResponse, requestUri);

                                    if (!success)
                                    {
                                        return false;
                                    }
                                    break;
                                }
                                if (IsRetryError(qLocResponse) && !isCancelled())
                                {
                                    writeToActivityLog("Analytics Sync", "", "Retrying.", _syncId, "", "", "", "", logid.SYNC_ANALYTICS_PROCESS_RETRY_ERROR);
                                    await pauseBeforeRetry();
                                    retryCount++;
                                    continue;
                                }
                                // A non-retryable failure or cancellation on any page ends the
                                // whole chain with false.
                                return false;
                            }
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        private bool isCancelled()
        {
            return _token.IsCancellationRequested;
        }

        protected virtual string getLastAnalyticsSyncTimestamp()
        {
            return _metadataDbService.GetLastAnalyticsSyncTimestamp();
        }

        public static void SetLastAnalyticsSyncTimestamp(string timestamp)
        {
            ParseUtils.updateAnalyticsTimestamp(ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn3, timestamp);
        }

        /// <summary>
        /// Fetches analytics for given accounts in batches of at most 100, then commits once after
        /// every batch has been parsed. The caller's list is emptied as batches are taken: for 250
        /// ids it sends 100, 100 and then 50. Any failed batch returns false at once, and the
        /// commit is skipped.
        /// </summary>
        public async Task<bool> AnalyticsAccountsReceive(List<string> accounts)
        {
            if (isCancelled() || !checkSessionAndSysMaint())
            {
                return false;
            }
            bool success = true;
            // Cleared once for the whole call, before the first batch is parsed.
            ParseUtils.Refreshed.Clear();
            int counter;
            while (accounts.Count > 0)
            {
                // Reset at the start of every batch, so the timestamp check after the loop
                // reflects only the last batch.
                ParseUtils.ReceivedTimestamp = false;
                StringBuilder sessionRequest = new StringBuilder(SessionAccountAnalytics);

                counter = 0;
                foreach (var account in accounts)
                {
                    if (counter == 0)
                    {
                        sessionRequest.Append("&ACCLIST=");
                    }
                    else
                    {
                        sessionRequest.Append(",");
                    }

                    // Each id is quoted and comma-joined; ids A and B give "&ACCLIST='A','B'".
                    sessionRequest.Append("'").Append(account).Append("'");
                    counter++;
                    if (counter >= 100)
                    {
                        break;
                    }      
                }
                // counter reaches 100 only for a full batch; a shorter count means these were the
                // last ids, so the list is cleared and the loop ends after this batch.
                if (counter == 100)
                {
                    accounts.RemoveRange(0, 100);
                }
                else
                {
                    accounts.Clear();
                }

                int retryCount = 0;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                try
                {
                    while (retryCount <= _maxRetrys)
                    {
                        try
                        {
                            using (ResponseData response = await runAnalyticsRequest(sessionRequest.ToString()))
                            {
                                if (IsRequestSuccessful(response))
                                {
                                    if (retryCount >= 1)
                                    {
                                        writeToActivityLog("Sync", "", "Retry successful.", _syncId, retryCount.ToString(), "", "", "", logid.SYNC_ANALYTICS_ACCOUNTS_RECEIVE_RETRY_SUCCESS);
                                    }
                                    sw.Stop();
                                    writeToLog("Analytics Account Sync", $"Time to receive response: {sw.Elapsed.TotalMilliseconds} ms.");
                                    // Parsing uses the same page-following logic as the main
                                    // download.
                                    bool responseSuccess = await processResponse(response, sessionRequest.ToString());
                                    if (!responseSuccess)
                                    {
                                        return false;
                                    }
                                    break;
                                }
                                if (IsRetryError(response) && !isCancelled())
                                {
                                    writeToActivityLog("Sync", "", "Sync error. Retrying.", _syncId, "", "", "", "", logid.SYNC_ANALYTICS_ACCOUNTS_RECEIVE_RETRY_ERROR);
                                    await pauseBeforeRetry();
                                    retryCount++;
                                    continue;
                                }
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            writeException("AnalyticsAccountsReceive", ex);
                            writeToActivityLog("SyncError", "", ex.Message, _syncId, "", "", "", "", logid.SYNC_ANALYTICS_ACCOUNTS_RECEIVE);
                            updateProgress(MessageManager.getMessageCatalogWithDefault("VINSIGHTS_FAILED", MessageCatalogConstants.MSG_CAT_TABLET, "VInsights Failed."), true);
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActivityLog.updateActionLog("SyncError", "", $"VInsights Failed. {ex.Message} {ex.StackTrace}", _syncId, "", "", "", "", logid.SYNC_ANALYTICS_ACCOUNTS_RECEIVE_CATCH);
                    writeException("Analytics GetResponse", ex);
                    return false;
                }
            }
            // Without a server timestamp the commit is skipped and the whole call fails.
            if (!ParseUtils.ReceivedTimestamp)
            {
                writeToActivityLog("SyncError", "", "Error. No Analytics timestamp received from server.  Account Analytics Sync failed.", _syncId, "", "", "", "", logid.SYNC_ANALYTICS_ACCOUNTS_RECEIVE_NO_TIMESTAMP);
                writeToLog("Config or Sync error", "Error. No Analytics timestamp received from server.  Account Analytics Sync failed.");
                success = false;
            }
            else
            {
                try
                {
                    // Uses the same merge-event sequence as SwapAnalyticsBTables, with the event
                    // set again in finally even if the commit throws.
                    CommFunc.DataMergeAvailResetEvent.WaitOne();
                    CommFunc.DataMergeResetEvent.Reset();
                    success = DatabaseFunc.CommitAccountAnalyticsChanges();
                }
                finally
                {
                    CommFunc.DataMergeResetEvent.Set();
                }
            }
            return success;
        }
    }
}
