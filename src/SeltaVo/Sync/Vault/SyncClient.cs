/*
 * Runs one sync round against the server and writes what it receives into the local SQLite
 * database. MetadataSendReceive posts the locally stored describe and layout checksums under a
 * freshly generated sync id and parses the metadata reply. DataReceive pulls data pages for that
 * same id, following query locators, and then commits the parsed data in a way chosen by the sync
 * type. AcknowledgeSyncCompleted reports SUCCESS or FAILURE for the id with a PUT. The data and
 * acknowledgement URLs end with _syncGuid, and only MetadataSendReceive assigns it, so that call
 * comes first in a round. Parsing results pass between steps through static ParseUtils and
 * CommFunc state, and every retry loop waits in DelayAndCheckSession before trying again.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Collections.Specialized;
using System.Threading.Tasks;
using SeltaVo.Metadata;
using SeltaVo.Database;
using SQLite;
using SeltaVo.Settings;
using SeltaVo.Service;
using System.Threading;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Parameters.DebugOptionsFromFile;
using MelneDor.Common.Wrappers;
using SeltaVo.Repository;
using SeltaVo.Model;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Services.Core.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using SeltaVo.Utils;

namespace SeltaVo.Sync.Vault
{
    /// <summary>
    /// Carries the state of one sync round. That state is the sync id plus the OS and app version
    /// strings, which are captured once and sent as headers on every request the instance makes.
    /// </summary>
    public class SyncClient
    {

        /// <summary>
        /// Sync Client Id returned by Vault
        /// </summary>
        public string SyncId { get { return _syncGuid; } }

        private ILogWrapper _logger;
        private IAuthProvider _authProvider;
        /// <summary>
        /// Resolved through the service locator as the field initializes, so the locator must be
        /// configured before any SyncClient is built. DataReceive clears it before parsing the
        /// first data page and again after a refresh commit, and MetadataSendReceive clears it
        /// around its own parse.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        private ITortenexCommonProvider _tortenexCommonProvider;
        private TortenexSyncCommonProvider _syncCommonProvider;
        private IContentDownloader _contentDownloader;
        /// <summary>
        /// Supplies the lastSyncTimestamp sent by both the metadata and data requests, and performs
        /// the B table swap that commits refresh and replace receives.
        /// </summary>
        private readonly SeltaVo.Service.IMetadataDbService _metadataDbService;
        /// <summary>
        /// Used for the metadata and data requests. AcknowledgeSyncCompleted reads
        /// HttpClientInstance.Instance again into a local variable instead of using this field.
        /// </summary>
        private readonly HttpClientWithProxyCredentials _httpClient = HttpClientInstance.Instance;

        /// <summary>
        /// Null until MetadataSendReceive runs. Each call to MetadataSendReceive replaces it with a
        /// new GUID string, which then appears in URLs and in every activity log entry written
        /// afterwards.
        /// </summary>
        private string _syncGuid;
        /// <summary>
        /// Computed in the constructor, so the osVersion header keeps the same value for the whole
        /// life of the instance.
        /// </summary>
        private string _osVersion;
        private string _appVersion;
        /// <summary>
        /// Names of the custom headers that carry _appVersion and _osVersion on each of the three
        /// request kinds.
        /// </summary>
        private const string SoftwareVersionHeader = "softwareVersion";
        private const string WindowsOSVersionHeader = "osVersion";
        /// <summary>
        /// Maximum number of retries to send/receive call to server
        /// </summary>
        public const int RetryCount = 5;
        /// <summary>
        /// string for query_done element.
        /// </summary>
        public const string QueryDone = "DONE";
        /// <summary>
        /// milliseconds to wait to retry
        /// </summary>
        public const int WaitForRetryMillisecs = 5000;
        /// <summary>
        /// Null means the debug option has not been read yet. After the first read through
        /// WaitSecondsBeforeHpcrDataSync it keeps the parsed value, or 0, for the rest of the
        /// instance's life.
        /// </summary>
        private int? _waitSecondsBeforeHpcrDataSync;

        /// <summary>Constructor for SyncClient
        /// 
        /// </summary>
        /// <returns>SyncClient</returns>
        public SyncClient(ITortenexCommonProvider tortenexCommonProvider, TortenexSyncCommonProvider syncCommonProvider, IContentDownloader contentDownloader, ILogWrapper logger, IAuthProvider authProvider, IMetadataDbService metadataDbService)
        {
            // All dependencies are stored without null checks. A null provider only shows up
            // later, when a sync method dereferences it.
            _tortenexCommonProvider = tortenexCommonProvider;
            _syncCommonProvider = syncCommonProvider;
            _contentDownloader = contentDownloader;
            _logger = logger;
            _authProvider = authProvider;
            _metadataDbService = metadataDbService;
            // Looked up once here rather than per request.
            _osVersion = WindowsSystemInformation.GetWindowsVersion();
            _appVersion = AppConst.VERSION_NUMBER;
        }

        /// <summary>
        /// Returns false on cancellation, on a missing endpoint or during maintenance, before any
        /// request is made. Otherwise it fetches the first data page with retries, then keeps
        /// requesting pages while the server returns a query locator. After that it builds the CLM
        /// helper tables and commits according to syncType. If an incremental commit fails, it runs
        /// a metadata refresh and then calls itself once with SYNC_REPLACE; the replace branch
        /// never recurses, so nesting is at most one level deep.
        /// </summary>
        public async Task<bool> DataReceive(SQLiteConnection conn, CancellationToken cancelToken, SyncType syncType, SyncProgressStatus syncProgressStatus)
        {
            // Only the emptiness of this setting is checked. The request URL itself is built from
            // _tortenexCommonProvider settings further down.
            var endpoint = _syncCommonProvider.Settings.Url;

            // A cancellation already requested before the call returns false without logging or
            // touching parse state.
            if (cancelToken.IsCancellationRequested) return false;

            // An empty URL setting is treated as having no connection: the user is notified, the
            // message catalog text is logged, and the method returns false.
            if (String.IsNullOrEmpty(endpoint)) {
                CommFunc.ReportNotConnect();
                ActivityLog.updateActionLog("SyncError", "Data Receive", MessageManager.getMessageCatalog(conn, MessageCatalogConstants.MSG_TABLET_SYNC_UNABLE_CONNECT, MessageCatalogConstants.MSG_CAT_TABLET), _syncGuid, "", "", "", "", ActivityLog.logid.CallService);
                return false;
            }

            // Maintenance mode is checked once, before any request, and is not checked again
            // between pages.
            if (CommFunc.IsSystemMaint)
            {
                CommFunc.ReportMaintenance();
                ActivityLog.updateActionLog(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_SYNC, MessageCatalogConstants.MSG_CAT_TABLET), "", MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_SERVER_MAINTENANCE, MessageCatalogConstants.MSG_CAT_TABLET), _syncGuid, "", "", "", "", ActivityLog.logid.ServerisinMaintenance2);
                return false;
            }

            // result stays true unless a commit step below changes it. A receive that commits
            // nothing would return true, but every path that reaches the commit code runs one of
            // the branches below.
            bool refresh = false;
            bool result = true;

            // The delay comes from a debug option read once per instance. For example, a value of
            // "3" waits 3 × 1000 = 3000 ms. A missing, non-numeric or negative value gives no
            // delay.
            if (WaitSecondsBeforeHpcrDataSync > 0)
            {
                await Task.Delay(WaitSecondsBeforeHpcrDataSync * 1000); // Wait before syncing HPCR site data as HPCR might take time to be propagated to all hosts
            }

            // Refresh and replace both count as a full receive here. The NoAccess set and the
            // ReceivedTimestamp flag are reset so that the later timestamp check reflects only
            // this receive.
            if ((syncType == SyncType.SYNC_REFRESH) || (syncType == SyncType.SYNC_REPLACE))
            {
                refresh = true;
                ParseUtils.NoAccess.Clear();
                ParseUtils.ReceivedTimestamp = false;
            }

            // Progress text is shown only when a status object is passed in: localized refreshing
            // text for a full receive, or catalog text with a "Receiving data..." fallback
            // otherwise.
            if (syncProgressStatus != null) {
                if (refresh) {
                    syncProgressStatus.Progress = ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.REFRESHING_DATA);
                } else {
                    syncProgressStatus.Progress = MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_TABLET_RECEIVING_DATA, MessageCatalogConstants.MSG_CAT_TABLET, "Receiving data...");
                }
                CommFunc.UpdateProgressUI(false);
            }

            CommFunc.GetTransFile("TransMetadataResponse.txt");

            // ParseQueryString over an empty string yields an empty collection whose ToString
            // produces a URL-encoded query, which is reused for every page request below.
            NameValueCollection queryString = System.Web.HttpUtility.ParseQueryString(String.Empty);

            // Only an incremental receive sends lastSyncTimestamp. Refresh and replace send no
            // parameter on the first page.
            if (refresh == false)
            {
                queryString.Add("lastSyncTimestamp", _metadataDbService.GetLastSyncTimestamp());
            }
            string endpointUrl = String.Empty, url = String.Empty;
            try
            {
                // If no Vault object is present, the null-conditional leaves endpointUrl null, and
                // that value goes into the X-Vault-Endpoint header of every data request.
                var vaultHost = _authProvider.Vault?.XVaultEndPoint;
                endpointUrl = vaultHost;

                // The sync id at the end comes from the last MetadataSendReceive call on this
                // instance.
                url = _tortenexCommonProvider.Settings.TortenexServerHostAndVersion + "/api/v1/sync-replication/data/" + _syncGuid;
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog("SyncError", "", ex.Message + " " + ex.StackTrace, _syncGuid, "", "", "", "", ActivityLog.logid.CommunicationError3);
                Logger.WriteException("MetadataSendReceive Build Url", ex);
                return false;
            }

            // Example: with a timestamp T, the first request goes to
            // ".../data/<id>?lastSyncTimestamp=T". For a refresh the collection is empty, so the
            // bare URL is used.
            string postData = queryString.Count > 0 ? url + "?" + queryString.ToString() : url;

            try
            {
                // queryLocator holds the paging token returned by the parser. waitBeforeNextQuery
                // is the negation of the parser's second result and adds a pause before the next
                // page is requested.
                string queryLocator = null;
                bool waitBeforeNextQuery = false;
                // Set once the page being requested has arrived and parsed.
                bool pageParsed = false;

                //setup retry logic in case the http get request fails
                bool retry = true;
                // Counts attempts for the first page. It is reset to 0 for each later page.
                int retryCount = 0;

                // At most RetryCount (5) attempts for the first page. The loop exits early through
                // break after any successful status, or when retry stays false.
                while (retry && retryCount < SyncClient.RetryCount)
                {
                    // Cleared at the start of every attempt. Only the catch blocks set it back to
                    // true, so an attempt that ends without an exception never loops again.
                    retry = false;
                    if (cancelToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    // A new request message is built inside the loop because a sent
                    // HttpRequestMessage cannot be sent again. This also means each attempt reads
                    // _authProvider.SessionId afresh, so a session renewed by DelayAndCheckSession
                    // is used on the next try.
                    using (HttpRequestMessage hrm = new HttpRequestMessage
                    {
                        Method = HttpMethod.Get,
                        RequestUri = new Uri(postData),
                        Headers =
                        {
                            {"device", "winmodern__v"},
                            {"X-Vault-Endpoint", endpointUrl},
                            {"X-Vault-Session", _authProvider.SessionId},
                            { SoftwareVersionHeader, _appVersion },
                            { WindowsOSVersionHeader, _osVersion },
                            { "capabilityLevel", "3" }
                        },
                        Content = new StringContent("{}", null, "application/json")
                    })
                    {
                        // gzip is requested explicitly, and the body is decompressed by hand below
                        // based on the Content-Encoding the server returns.
                        hrm.Headers.Add("Accept-Encoding", "gzip");

                        try
                        {
                            // ResponseHeadersRead lets the call complete once headers arrive; the
                            // body is streamed afterwards. The token passed here makes a user
                            // cancellation surface as TaskCanceledException.
                            HttpResponseMessage response = await Task.Run(() => _httpClient.SendAsync(hrm, HttpCompletionOption.ResponseHeadersRead, cancelToken));
                            // A non-success status throws HttpRequestException. The general catch
                            // below handles it, and it counts as a retryable failure.
                            response.EnsureSuccessStatusCode();

                            // Logs a recovery only when an earlier attempt for this page failed,
                            // together with how many attempts preceded it.
                            if (retryCount >= 1)
                            {
                                ActivityLog.updateActionLog("Sync", "DataReceive", "Retry successful.", _syncGuid, retryCount.ToString(), "", "", "", ActivityLog.logid.ReceiveMetadata);
                            }

                            try
                            {
                                // Cancellation requested while headers were arriving returns false
                                // before the body is read. The finally still disposes the
                                // response.
                                if (cancelToken.IsCancellationRequested)
                                {
                                    return false;
                                }

                                // The whole body is buffered in memory so the parser reads a
                                // complete, seekable UTF-8 stream, whichever of the two branches
                                // fills it.
                                using (MemoryStream stream = new MemoryStream())
                                {
                                    // Only a gzip Content-Encoding is decompressed. Any other
                                    // encoding is copied through unchanged.
                                    if (response.Content.Headers.ContentEncoding.Contains("gzip")) {
                                        using (Stream zippedStream = await response.Content.ReadAsStreamAsync()) {
                                            using (GZipStream gzipStream = new GZipStream(zippedStream, CompressionMode.Decompress)) {
                                                await gzipStream.CopyToAsync(stream);
                                            }
                                        }
                                    } else {
                                        using (Stream unencodedStream = await response.Content.ReadAsStreamAsync()) {
                                            await unencodedStream.CopyToAsync(stream);
                                        }
                                    }

                                    // The copy left the position at the end of the buffer, so it
                                    // is rewound before reading.
                                    stream.Seek(0, SeekOrigin.Begin);

                                    using (var writer = new StreamReader(stream, Encoding.UTF8))
                                    {
                                        // Only the first page clears the metadata provider and the
                                        // synced-object history. Later pages parse into the same
                                        // state, so results from all pages accumulate for the
                                        // commit step.
                                        _metadataProvider.Clear();
                                        ParseUtils.ClearSyncedObjectHistory();
                                        // The three false flags mean not refresh, not update and
                                        // not auto send. Item1 is the next query locator, which
                                        // may be DONE, RESPONSE_ERROR or null.
                                        var parseResult = await ParseUtils.parseMetadata(writer, false, false, false);
                                        queryLocator = parseResult.Item1;
                                        waitBeforeNextQuery = !parseResult.Item2;
                                        // Set only after parsing returns normally. The check after
                                        // the loop relies on this flag to tell a parsed page from
                                        // a failed one.
                                        pageParsed = true;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ActivityLog.updateActionLog("SyncError", "parsedata exception During DataReceive", ex.Message, _syncGuid, "", "", "", "", ActivityLog.logid.noId);
                            }
                            finally
                            {
                                // Disposed whether parsing succeeded or not, so the connection is
                                // released before the loop is left.
                                response.Dispose();
                            }
                            // Leaving here ends the retry loop once any response succeeded, even
                            // if parsing it threw. In that case the receive ends below with false.
                            break;
                        }
                        catch (System.Threading.Tasks.TaskCanceledException tce)
                        {
                            // A TaskCanceledException with the caller's token set is a user
                            // cancellation and stops retrying. Without the token set it is treated
                            // as a timeout and retried.
                            if (cancelToken.IsCancellationRequested)
                            {
                                retry = false;
                            }
                            else
                            {
                                string innerExceptionMsg = tce.InnerException == null ? String.Empty : String.Format("InnerExceptionMessage: {0}", tce.InnerException.Message);
                                // The logged URI has its "ses" query parameter removed before it
                                // is written.
                                ActivityLog.updateActionLog("SyncError", "Communication Error During DataReceive", tce.Message, _syncGuid, innerExceptionMsg, "URI: " + UrlQueryUtils.CleanQueryParameterFromUri(postData, "ses"), "", "", ActivityLog.logid.CommunicationErrorDuringReceiveMetadata3);
                                retry = true;
                            }
                        }
                        catch (Exception exc)
                        {
                            // Covers non-success statuses and network failures alike. Each is
                            // logged with its inner exception message and retried.
                            string innerExceptionMsg = exc.InnerException == null ? String.Empty : String.Format("InnerExceptionMessage: {0}", exc.InnerException.Message);
                            Logger.WriteException("Bad Session", exc);
                            ActivityLog.updateActionLog("SyncError", "Communication Error During DataReceive", exc.Message, _syncGuid, innerExceptionMsg, "URI: " + UrlQueryUtils.CleanQueryParameterFromUri(postData, "ses"), "", "", ActivityLog.logid.CommunicationError2);
                            retry = true;
                        }

                        // The wait is skipped after the last allowed attempt. With RetryCount 5,
                        // attempts 0 to 3 are each followed by a 5 s wait and a session check, and
                        // attempt 4 is not. An invalid session stops the retries at once.
                        if (retry && retryCount < SyncClient.RetryCount - 1)
                        {
                            var sessionIsValid = await DelayAndCheckSession();
                            if (!sessionIsValid)
                            {
                                retry = false;
                            }
                        }
                    }
                    // Counts every pass, including the one ended by a user cancellation, which
                    // leaves retry false and exits the loop.
                    retryCount++;
                }

                // A first page that never arrived or failed to parse leaves nothing to commit.
                if (!pageParsed || queryLocator == "RESPONSE_ERROR") return false;

                // lastQueryLocator is the locator actually sent for the current page.
                // queryLocatorUnknown allows exactly one re-request of that page when it comes
                // back with a null or RESPONSE_ERROR locator. A first page whose locator is null
                // or DONE skips paging and goes straight to the commit step.
                string lastQueryLocator = null;
                bool queryLocatorUnknown = false;
                // Paging continues while the server hands back a locator. It ends on DONE, on
                // RESPONSE_ERROR, or on null.
                while ((queryLocator != null) && !queryLocator.Equals(SyncClient.QueryDone) && !queryLocator.Equals("RESPONSE_ERROR"))
                {
                    // Saved before the request so that a bad reply can fall back to re-requesting
                    // this same locator.
                    lastQueryLocator = queryLocator;

                    if (cancelToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    // During a full receive, any sync warning collected so far aborts paging and
                    // reports the refresh as failed. Nothing is committed.
                    if (refresh && CommFunc.syncWarnings.Count > 0)
                    {
                        CommFunc.ReportRefreshFail();
                        return false;
                    }

                    // The pause comes from CommFunc.QueryLocatorResendDelay and is cancellable. A
                    // cancellation during the pause throws TaskCanceledException, which the outer
                    // generic catch turns into false.
                    if (waitBeforeNextQuery)
                    {
                        await Task.Delay(CommFunc.QueryLocatorResendDelay, cancelToken);
                    }

                    // Each page gets a fresh attempt budget of RetryCount and a fresh pageParsed
                    // flag.
                    retry = true;
                    retryCount = 0;
                    pageParsed = false;

                    while (retry && retryCount < SyncClient.RetryCount)
                    {
                        if (cancelToken.IsCancellationRequested)
                        {
                            return false;
                        }
                        retry = false;

                        // Rebuilt from the first page's query on every attempt so that parameters
                        // do not pile up. For example, "lastSyncTimestamp=T" becomes
                        // "?lastSyncTimestamp=T&queryLocator=L", while a refresh sends only
                        // "?queryLocator=L".
                        NameValueCollection queryStringQL = System.Web.HttpUtility.ParseQueryString((queryString == null) ? String.Empty : queryString.ToString());
                        queryStringQL.Add("queryLocator", lastQueryLocator);
                        string postDataQL = url + "?" + queryStringQL.ToString();

                        // Same headers as the first-page request, again rebuilt per attempt so
                        // that a renewed session id is picked up.
                        using (HttpRequestMessage hrm = new HttpRequestMessage
                        {
                            Method = HttpMethod.Get,
                            RequestUri = new Uri(postDataQL),
                            Headers =
                            {
                                {"device", "winmodern__v"},
                                {"X-Vault-Endpoint", endpointUrl},
                                {"X-Vault-Session", _authProvider.SessionId},
                                { SoftwareVersionHeader, _appVersion },
                                { WindowsOSVersionHeader, _osVersion },
                                { "capabilityLevel", "3" }
                            },
                            Content = new StringContent("{}", null, "application/json")
                        })
                        {
                            hrm.Headers.Add("Accept-Encoding", "gzip");

                            try
                            {
                                // Same send as the first page: headers first, body later, and
                                // cancellable through the caller's token.
                                HttpResponseMessage response = await Task.Run(() => _httpClient.SendAsync(hrm, HttpCompletionOption.ResponseHeadersRead, cancelToken));
                                response.EnsureSuccessStatusCode();

                                if (retryCount >= 1)
                                {
                                    // Uses a different log id from the first-page retry message,
                                    // so page retries can be told apart in the activity log.
                                    ActivityLog.updateActionLog("Sync", "DataReceive", "Retry successful.", _syncGuid, retryCount.ToString(), "", "", "", ActivityLog.logid.RetryReceiveSyncData3);
                                }

                                try
                                {
                                    if (cancelToken.IsCancellationRequested)
                                    {
                                        return false;
                                    }
                                    using (MemoryStream stream = new MemoryStream())
                                    {
                                        if (response.Content.Headers.ContentEncoding.Contains("gzip")) {
                                            using (Stream zippedStream = await response.Content.ReadAsStreamAsync()) {
                                                using (GZipStream gzipStream = new GZipStream(zippedStream, CompressionMode.Decompress)) {
                                                    await gzipStream.CopyToAsync(stream);
                                                }
                                            }
                                        } else {
                                            using (Stream unencodedStream = await response.Content.ReadAsStreamAsync()) {
                                                await unencodedStream.CopyToAsync(stream);
                                            }
                                        }

                                        stream.Seek(0, SeekOrigin.Begin);

                                        using (var writer = new StreamReader(stream, Encoding.UTF8))
                                        {
                                            // Unlike the first page, nothing is cleared before
                                            // parsing, so this page adds to what earlier pages
                                            // produced.
                                            var parseResult = await ParseUtils.parseMetadata(writer, false, false, false);
                                            queryLocator = parseResult.Item1;
                                            waitBeforeNextQuery = !parseResult.Item2;
                                            pageParsed = true;
                                            // A null or RESPONSE_ERROR locator restores the
                                            // previous locator so the outer loop asks for the same
                                            // page once more. A second consecutive bad reply
                                            // returns false. For example, L1 → null → L1 again →
                                            // L2 continues, whereas L1 → null → null fails.
                                            if (queryLocator == null || queryLocator.Equals("RESPONSE_ERROR"))
                                            {
                                                ActivityLog.updateActionLog("SyncError", "", "Query Locator is null or unknown response", lastQueryLocator == null ? "" : lastQueryLocator, _syncGuid, "", "", "", ActivityLog.logid.ReceiveSyncData3);
                                                if (queryLocatorUnknown == false)
                                                {
                                                    queryLocatorUnknown = true;
                                                    queryLocator = lastQueryLocator;
                                                }
                                                else
                                                {
                                                    return false;
                                                }
                                            }
                                            else
                                            {
                                                // Any good locator re-arms the single re-request for
                                                // later pages.
                                                queryLocatorUnknown = false;
                                            }
                                        }
                                    }
                                }
                                catch (ParseException parseEx)
                                {
                                    ActivityLog.updateActionLog("SyncError", "ParseException During DataReceive", parseEx.Message, _syncGuid, "", "", "", "", ActivityLog.logid.noId);
                                    CommFunc.ReportRefreshFail();
                                    return false;
                                }
                                catch (Exception ex)
                                {
                                    ActivityLog.updateActionLog("SyncError", "parsedata exception During DataReceive", ex.Message, _syncGuid, "", "", "", "", ActivityLog.logid.noId);
                                }
                                finally
                                {
                                    response.Dispose();
                                }
                                // Any successful status ends the attempts for this page, whether
                                // or not parsing worked.
                                break;
                            }
                            catch (System.Threading.Tasks.TaskCanceledException tce)
                            {
                                // Same cancellation-versus-timeout split as for the first page.
                                if (cancelToken.IsCancellationRequested)
                                {
                                    retry = false;
                                }
                                else
                                {
                                    string innerExceptionMsg = tce.InnerException == null ? String.Empty : String.Format("InnerExceptionMessage: {0}", tce.InnerException.Message);
                                    // The logged URI is the first-page URI rather than postDataQL,
                                    // again with "ses" removed.
                                    ActivityLog.updateActionLog("SyncError", "Communication Error During DataReceive", tce.Message, _syncGuid, innerExceptionMsg, "URI: " + UrlQueryUtils.CleanQueryParameterFromUri(postData, "ses"), "", "", ActivityLog.logid.CommunicationErrorDuringReceiveMetadata3);
                                    retry = true;
                                }
                            }
                            catch (Exception exc)
                            {
                                // Non-success statuses and network errors on a page are retried
                                // like on the first page.
                                string innerExceptionMsg = exc.InnerException == null ? String.Empty : String.Format("InnerExceptionMessage: {0}", exc.InnerException.Message);
                                Logger.WriteException("Bad Session", exc);
                                ActivityLog.updateActionLog("SyncError", "Communication Error During DataReceive", exc.Message, _syncGuid, innerExceptionMsg, "URI: " + UrlQueryUtils.CleanQueryParameterFromUri(postData, "ses"), "", "", ActivityLog.logid.CommunicationErrorDuringReceiveMetadata3);
                                retry = true;
                            }

                            // Same rule as for the first page: no wait after the fifth attempt,
                            // and an invalid session ends the retries.
                            if (retry && retryCount < SyncClient.RetryCount - 1)
                            {
                                var sessionIsValid = await DelayAndCheckSession();
                                if (!sessionIsValid)
                                {
                                    retry = false;
                                }
                            }
                        }
                        // Once attempts run out without a parsed page, pageParsed is still false
                        // and the check below returns false.
                        retryCount++;
                    }

                    // A page that never arrived or failed to parse ends the receive, rather than
                    // being requested again with the same locator.
                    if (!pageParsed) return false;
                }

                // Runs only after every page has been received. Its boolean result decides whether
                // SwapClmHelperTables and the media update run in whichever commit branch follows.
                bool wereClmHelpersSwapped = await RepoSync.BuildClmHelperTables(ParseUtils.Synced, ParseUtils.Refreshed, true);

                // A refresh commits only when the received configuration is valid and no sync
                // warnings were collected; otherwise it reports failure.
                if (syncType == SyncType.SYNC_REFRESH)
                {
                    if (this._metadataProvider.IsValidConfig() && CommFunc.syncWarnings.Count == 0)
                    {
                        try
                        {
                            // WaitOne blocks until the merge-availability event is signaled.
                            // DataMergeResetEvent is then held unsignaled during the commit, and
                            // the finally signals it again even when a step throws.
                            CommFunc.DataMergeAvailResetEvent.WaitOne();  //acquire exclusive access to the sqlite database
                            CommFunc.DataMergeResetEvent.Reset();

                            // Account deltas are recorded before the tables are swapped.
                            ParseUtils.addAccountDeltaNew();
                            ParseUtils.addAccountDeltaDeleted(null);

                            if (wereClmHelpersSwapped)
                            {
                                await RepoSync.SwapClmHelperTables(ParseUtils.Synced, ParseUtils.Refreshed);
                            }

                            // The B tables are swapped first, and only then is the logged-in
                            // user's id checked. A missing id turns the result false after the
                            // swap has already happened.
                            result = await _metadataDbService.SwapBTables();
                            if (result)
                            {
                                result = MUser.LoginUser.id.IsSomething();
                                if (!result)
                                {
                                    SeltaVo.Service.Logger.Critical("Config or Sync error", "User was missing.  Refresh failed.");
                                    ActivityLog.updateActionLog("SyncError", "", "User was missing.  Refresh failed.", _syncGuid, "", "", "", "", ActivityLog.logid.noId);
                                }
                            }
                            if (result)
                            {
                                // Media update, auto-sync merge data and stored error transactions
                                // are applied only after both the swap and the user check succeed.
                                TriggerMediaLibraryUpdate(wereClmHelpersSwapped);
                                CommFunc.UpdateAutoSyncMergeData();
                                ErrorTransactionUtils.ApplyErrorTransactions(conn, true);
                            }
                        }
                        finally
                        {
                            CommFunc.DataMergeResetEvent.Set();
                        }
                    }
                    else
                    {
                        // An invalid config or any warning skips the merge entirely and does not
                        // wait on the merge events.
                        CommFunc.ReportRefreshFail();
                        result = false;
                    }
                    // Cleared whether or not the refresh committed.
                    this._metadataProvider.Clear();
                }
                else if (syncType == SyncType.SYNC_REPLACE)
                {
                    // A replace needs a timestamp from this receive (ReceivedTimestamp is reset at
                    // the start) and no warnings. Either failure reports a refresh failure and
                    // skips the swap.
                    if (!ParseUtils.ReceivedTimestamp)
                    {
                        SeltaVo.Service.Logger.Critical("Config or Sync error", "Error. No timestamp received from server.  Refresh failed.");
                        ActivityLog.updateActionLog("SyncError", "", "Error. No timestamp received from server.  Refresh failed.", _syncGuid, "", "", "", "", ActivityLog.logid.SyncError4);
                        CommFunc.ReportRefreshFail();
                        result = false;
                    }
                    else if (CommFunc.syncWarnings.Count > 0)
                    {
                        SeltaVo.Service.Logger.Critical("Config or Sync error", "Error not all data was received.  Refresh failed.");
                        ActivityLog.updateActionLog("SyncError", "", "Error not all data was received.  Refresh failed.", _syncGuid, "", "", "", "", ActivityLog.logid.MetadataVersionError);
                        CommFunc.ReportRefreshFail();
                        result = false;
                    }
                    else
                    {
                        // Same locked commit sequence as the refresh branch, without the config
                        // validity check.
                        try
                        {
                            CommFunc.DataMergeAvailResetEvent.WaitOne();  //acquire exclusive access to the sqlite database
                            CommFunc.DataMergeResetEvent.Reset();

                            ParseUtils.addAccountDeltaNew();
                            ParseUtils.addAccountDeltaDeleted(null);

                            if (wereClmHelpersSwapped)
                            {
                                await RepoSync.SwapClmHelperTables(ParseUtils.Synced, ParseUtils.Refreshed);
                            }

                            result = await _metadataDbService.SwapBTables();
                            if (result)
                            {
                                result = MUser.LoginUser.id.IsSomething();
                                if (!result)
                                {
                                    SeltaVo.Service.Logger.Critical("Config or Sync error", "User was missing.  Refresh failed.");
                                    ActivityLog.updateActionLog("SyncError", "", "User was missing.  Refresh failed.", _syncGuid, "", "", "", "", ActivityLog.logid.noId);
                                }
                            }
                            if (result)
                            {
                                TriggerMediaLibraryUpdate(wereClmHelpersSwapped);
                                CommFunc.UpdateAutoSyncMergeData();
                                ErrorTransactionUtils.ApplyErrorTransactions(conn, true);
                            }
                        }
                        finally
                        {
                            CommFunc.DataMergeResetEvent.Set();
                        }
                    }
                }
                else
                {
                    // Incremental sync fails without any merge when the server sent no timestamp.
                    // Unlike the other branches, it does not report a refresh failure in that
                    // case.
                    if (!ParseUtils.ReceivedTimestamp)
                    {
                        SeltaVo.Service.Logger.Critical("Config or Sync error", "Error. No timestamp received from server.  Sync failed.");
                        ActivityLog.updateActionLog("Sync", "", "Error. No timestamp received from server.  Sync failed.", _syncGuid, "", "", "", "", ActivityLog.logid.SyncError5);
                        result = false;
                    }
                    else
                    {
                        // Filled by GetAccountChanges only when account__v was refreshed.
                        // Otherwise both stay empty and the account steps below do nothing.
                        List<String> accountIdUpdates = new List<String>();
                        List<String> accountIdDeletes = new List<String>();

                        // Stays false when account__v was not refreshed or no updates were found,
                        // and it is passed to CommitChanges2 as such.
                        bool accReceiveSuccess = false;

                        if (ParseUtils.Refreshed.Contains("account__v"))
                        {
                            ActivityLog.updateActionLog("Sync", "account__v", "Account Object referesh", _syncGuid, "", "", "", "", ActivityLog.logid.AccountObjectRefresh);
                            //get list of new accounts and other pertinent information
                            ParseUtils.GetAccountChanges(conn, ref accountIdUpdates, ref accountIdDeletes);
                            ActivityLog.updateActionLog("Sync Accounts Receive", "", "Get New Accounts Total", accountIdUpdates.Count.ToString(), _syncGuid, "", "", "", ActivityLog.logid.UploadDataDeltaMigration);

                            if (accountIdUpdates.Count > 0)
                            {
                                // Account details are fetched before the merge lock is taken, so
                                // the network call does not hold the database.
                                accReceiveSuccess = await CommFunc.AccountsReceive(conn, cancelToken, accountIdUpdates, false);
                                if (!accReceiveSuccess)
                                {
                                    ActivityLog.updateActionLog("Sync", "", "AccountsReceive returns false", _syncGuid, "", "", "", "", ActivityLog.logid.AccountsReceiveFailed);
                                }
                                else
                                {
                                    ActivityLog.updateActionLog("Sync", "", "AccountsReceive successful", _syncGuid, "", "", "", "", ActivityLog.logid.noId);
                                }
                            }
                        }

                        try
                        {
                            CommFunc.DataMergeAvailResetEvent.WaitOne();  //acquire exclusive access to the sqlite database
                            CommFunc.DataMergeResetEvent.Reset();

                            ParseUtils.addAccountDeltaNew();           //new account changes must be done after all adds and replaces.. we need the sfid from the timeline
                            ParseUtils.addAccountDeltaDeleted(null);

                            // May be null when no user info was parsed. It is handed to
                            // CommitChanges2 as is.
                            string messageCultureUserId = _metadataProvider.GetUserInfo()?.userId;

                            if (wereClmHelpersSwapped)
                            {
                                await RepoSync.SwapClmHelperTables(ParseUtils.Synced, ParseUtils.Refreshed);
                            }

                            // The first argument is true only when no sync warnings were
                            // collected. The result is then checked against the logged-in user's
                            // id, as in the other branches.
                            result = await DatabaseFunc.CommitChanges2(CommFunc.syncWarnings.Count == 0, true, ParseUtils.Synced, ParseUtils.Refreshed, ParseUtils.RefreshAttachmentObjects, accReceiveSuccess, messageCultureUserId);
                            if (result)
                            {
                                result = MUser.LoginUser.id.IsSomething();
                                if (!result)
                                {
                                    SeltaVo.Service.Logger.Critical("Config or Sync error", "User was missing.  Sync failed.");
                                    ActivityLog.updateActionLog("SyncError", "", "User was missing.  Sync failed.", _syncGuid, "", "", "", "", ActivityLog.logid.noId);
                                }
                            }
                            if (result)
                            {
                                TriggerMediaLibraryUpdate(wereClmHelpersSwapped);
                                // Accounts found missing are deleted only after a successful
                                // commit, and after the media update request.
                                if (accountIdDeletes.Count > 0)
                                {
                                    ActivityLog.updateActionLog("Sync", "", "Deleting " + accountIdDeletes.Count.ToString() + " accounts, based on differences between a and b tables.", _syncGuid, "", "", "", "", ActivityLog.logid.CacheDelete);
                                    DatabaseFunc.deleteAccounts(accountIdDeletes);
                                }
                                CommFunc.UpdateAutoSyncMergeData();
                                ErrorTransactionUtils.ApplyErrorTransactions(conn, true);
                            }
                        }
                        finally
                        {
                            CommFunc.DataMergeResetEvent.Set();
                        }

                        // On failure this branch clears IdSyncObjects, runs a metadata refresh,
                        // which assigns a new _syncGuid, and then does a full replace receive,
                        // whose result replaces this one. The nested call starts after the finally
                        // above has signaled DataMergeResetEvent.
                        if (!result)
                        {
                            ActivityLog.updateActionLog("Sync", "Send/Receive", "CommitChanges2 failed", _syncGuid, "", "", "", "", ActivityLog.logid.CommitChangesFailed);
                            CommFunc.IdSyncObjects.Clear();
                            await MetadataSendReceive(conn, cancelToken, SyncType.SYNC_REFRESH, false);
                            result = await DataReceive(conn, cancelToken, SyncType.SYNC_REPLACE, syncProgressStatus);
                        }
                    }
                }

                // Runs after every commit branch, including failed ones. The message cache is
                // rebuilt only when user info is present.
                GetUserInfoResult ui = _metadataProvider.GetUserInfo();
                if (ui != null)
                {
                    MessageManager.BuildMessagesCache(ui, conn);
                }

                LocalizationUtils.UpdateLocaleCultureLanguageWithUserInfo();

                // The pending-changes option is set to "false" whatever the result.
                SeltaVo.Settings.TortenexOptions.updateVodOption(SeltaVo.Settings.TortenexOptions.PENDINGCHANGES, "false", conn);

                return result;
            }
            catch (System.Net.Http.HttpRequestException exWC)
            {
                ActivityLog.updateActionLog("SyncError", "Data Receive", "Failed: " + exWC.Message + " " + exWC.StackTrace, _syncGuid, "", "", "", "", ActivityLog.logid.DataReceiveHttpRequestError);
                Logger.WriteException("DataReceive GetResponse", exWC);
                return false;
            }
            catch (System.Net.ProtocolViolationException exWC)
            {
                ActivityLog.updateActionLog("SyncError", "Data Receive", "Failed " + exWC.Message + " " + exWC.StackTrace, _syncGuid, "", "", "", "", ActivityLog.logid.DataReceiveProtocolError);
                Logger.WriteException("DataReceive GetResponse", exWC);
                return false;
            }
            catch (ParseException parseEx)
            {
                ActivityLog.updateActionLog("SyncError", "", parseEx.Message + " " + parseEx.StackTrace, _syncGuid, "", "", "", "", ActivityLog.logid.SyncParseError);
                CommFunc.ReportDetailedMessage(parseEx.Message, false);
                return false;
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog("SyncError", "Data Receive", "Failed: " + ex.Message + " " + ex.StackTrace, _syncGuid, "", "", "", "", ActivityLog.logid.DataReceiveError);
                Logger.WriteException("DataReceive GetResponse", ex);
                return false;
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a media update is requested when helper tables were
        /// swapped, or when Synced is non-null and contains content_preference__v. It returns
        /// whether the request was made.
        /// </summary>
        private bool TriggerMediaLibraryUpdate(bool wereClmHelpersSwapped)
        {
            if (wereClmHelpersSwapped || (ParseUtils.Synced != null) && ParseUtils.Synced.Contains("content_preference__v"))
            {
                SeltaVo.Sync.SyncMediaUpdateDeferral.RequestMediaUpdate();
                return true;
            }
            return false;
        }

        ///<summary>
        /// Sends metadata to Vault Server and then receives response
        ///</summary>
        public async Task<bool> MetadataSendReceive(SQLiteConnection conn, CancellationToken cancelToken, SyncType syncType, bool isAutoSend)
        {
            // Unlike DataReceive, this check happens before the cancellation check, so a missing
            // URL is reported even when the caller has already cancelled.
            if (string.IsNullOrEmpty(_syncCommonProvider.Settings.Url))
            {
                CommFunc.ReportNotConnect();
                ActivityLog.updateActionLog("SyncError", "", MessageManager.getMessageCatalog(conn, MessageCatalogConstants.MSG_TABLET_SYNC_UNABLE_CONNECT, MessageCatalogConstants.MSG_CAT_TABLET), _syncGuid, "", "", "", "", ActivityLog.logid.CallService2);
                return false;
            }

            // Only SYNC_REFRESH sets refresh and only SYNC_UPDATE sets update. SYNC_REPLACE and
            // the other types leave both false, so they send checksums and clear the whole
            // provider before parsing.
            bool refresh = false;
            bool update = false;

            if (syncType == SyncType.SYNC_REFRESH)
            {
                refresh = true;
            }
            else if (syncType == SyncType.SYNC_UPDATE)
            {
                update = true;
            }

            // Cleared before the cancellation and maintenance checks, so even an early return
            // leaves it empty.
            CommFunc.ShapeChangedObjects.Clear();

            if (cancelToken.IsCancellationRequested)
            {
                return false;
            }

            if (CommFunc.IsSystemMaint)
            {
                CommFunc.ReportMaintenance();
                ActivityLog.updateActionLog(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_SYNC, MessageCatalogConstants.MSG_CAT_TABLET), "", MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_SERVER_MAINTENANCE, MessageCatalogConstants.MSG_CAT_TABLET), _syncGuid, "", "", "", "", ActivityLog.logid.ServerisinMaintenance1);
                return false;
            }

            // Same call as at the start of DataReceive, made before the request body is built.
            CommFunc.GetTransFile("TransMetadataResponse.txt");

            // Create metadataRequestBody json.
            var describeCRCs = new Dictionary<string, string>();
            // Both maps go from object name to its stored CRC. A refresh leaves them empty, so a
            // refresh request carries no checksums.
            var layoutCRCs = new Dictionary<string, string>();
            if (refresh == false)
            {
                // A read error is logged and swallowed, and whatever rows were read before it are
                // still sent. A duplicate ObjectName makes Add throw, which stops reading at that
                // row.
                SQLiteCommand command = conn.CreateCommand();
                try
                {
                    command.CommandText = "SELECT ObjectName, CRC FROM DescribeObject";
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        int columnObjectName = reader.GetOrdinal("ObjectName");
                        int columnCrc = reader.GetOrdinal("CRC");

                        while (reader.Read())
                        {
                            describeCRCs.Add(reader.ValString(columnObjectName), reader.ValString(columnCrc));
                        }
                    }
                    command.CommandText = "SELECT ObjectName, CRC FROM DescribeLayout";
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        int columnObjectName = reader.GetOrdinal("ObjectName");
                        int columnCrc = reader.GetOrdinal("CRC");
                        while (reader.Read())
                        {
                            layoutCRCs.Add(reader.ValString(columnObjectName), reader.ValString(columnCrc));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException("CommFunc MetadataSendReceive", ex);
                }
            }

            // If building the JSON fails, the body stays "{}" and the request is still sent.
            string metadataRequestBody = "{}";
            try
            {

                // GetSyncType adds the metadata types to request explicitly. They are sent as
                // refreshList only when at least one was found.
                ISet<string> metadataTypes = new HashSet<string>();
                RefreshUtils.GetSyncType(conn, ref metadataTypes);

                // Names from both tables, each listed once. For example, describe {A:1} and layout
                // {A:2, B:3} give A:{object:"1", layout:"2"} and B:{object:"0", layout:"3"}, where
                // "0" stands in for a side that has no stored CRC.
                IEnumerable<string> metadataNames = describeCRCs.Keys.Union(layoutCRCs.Keys);

                var requestBody = new Newtonsoft.Json.Linq.JObject(
                        new Newtonsoft.Json.Linq.JProperty("lastSyncTimestamp", _metadataDbService.GetLastSyncTimestamp()),
                        new Newtonsoft.Json.Linq.JProperty("metadataChecksums", new Newtonsoft.Json.Linq.JObject(
                                metadataNames.Select(key => new Newtonsoft.Json.Linq.JProperty(key,
                                        new Newtonsoft.Json.Linq.JObject(
                                                new Newtonsoft.Json.Linq.JProperty("object", describeCRCs.GetValueOrDefault(key, "0")),
                                                new Newtonsoft.Json.Linq.JProperty("layout", layoutCRCs.GetValueOrDefault(key, "0"))
                                        )
                                ))
                        )),
                        new Newtonsoft.Json.Linq.JProperty("restrict", false)
                );
                // The AI agents checksum is added only when the stored option has a value.
                string aiChecksum = SeltaVo.Settings.TortenexOptions.getVodOption(SeltaVo.Settings.TortenexOptions.AIAGENTCRC);
                if (aiChecksum.IsSomething())
                {
                    requestBody.Add("aiAgentsChecksum", new Newtonsoft.Json.Linq.JValue(aiChecksum));
                }
                
                if (metadataTypes.Any())
                {
                    requestBody.Add("refreshList", new Newtonsoft.Json.Linq.JArray(metadataTypes));
                }

                metadataRequestBody = requestBody.ToString();
            }
            catch (Exception ex)
            {
                Logger.WriteException("Failed to construct metadataRequestBody, will perform full refresh", ex);
            }

            // A new id for every call. DataReceive and AcknowledgeSyncCompleted reuse it, so a
            // later call to this method moves the whole round onto a new id.
            this._syncGuid = Guid.NewGuid().ToString();

            string endpointUrl = String.Empty, url = String.Empty;
            try
            {

                var vaultHost = _authProvider.Vault?.XVaultEndPoint;
                endpointUrl = vaultHost;

                // The metadata endpoint and the data endpoint share the same id suffix.
                url = _tortenexCommonProvider.Settings.TortenexServerHostAndVersion + "/api/v1/sync-replication/metadata/" + this._syncGuid;
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog("SyncError", "", ex.Message + " " + ex.StackTrace, _syncGuid, "", "", "", "", ActivityLog.logid.CommunicationError3);
                Logger.WriteException("MetadataSendReceive Build Url", ex);
                return false;
            }

            //setup retry logic in case the http get request fails
            bool retry = true;
            // requestCompleted becomes true only after a successful status. response keeps the
            // last response received, which can be a failed one.
            bool requestCompleted = false;
            int retryCount = 0;
            HttpResponseMessage response = null;
            // The counter is incremented in the loop condition, so with RetryCount 5 there are at
            // most five sends. Unlike the data loops, a wait and session check also follow the
            // fifth failure.
            do
            {
                // Built fresh on each attempt, since a sent request message cannot be sent again.
                HttpRequestMessage hrm = new HttpRequestMessage();
                hrm.Method = HttpMethod.Post;
                hrm.RequestUri = new Uri(url);
                hrm.Headers.Add("device", "winmodern__v");
                hrm.Headers.Add("X-Vault-Endpoint", endpointUrl);
                hrm.Headers.Add("X-Vault-Session", _authProvider.SessionId);
                hrm.Headers.Add(SoftwareVersionHeader, _appVersion);
                hrm.Headers.Add(WindowsOSVersionHeader, _osVersion);
                hrm.Headers.Add("capabilityLevel", "3");
                hrm.Content = new StringContent(metadataRequestBody, null, "application/json");

                _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");

                try
                {
                    // No cancellation token is passed here, so a cancellation does not abort a
                    // send in progress. The token is only checked after the loop.
                    response = await _httpClient.SendAsync(hrm);
                    // A non-success status throws, which the catch below treats as a failed
                    // attempt.
                    response.EnsureSuccessStatusCode();
                    requestCompleted = true;
                }
                catch (Exception e)
                {
                    // Retrying stops only for a TaskCanceledException raised while the caller's
                    // token is cancelled. Every other exception keeps retry true.
                    retry = (!(e is System.Threading.Tasks.TaskCanceledException) || !cancelToken.IsCancellationRequested);
                    string innerExceptionMsg = e.InnerException == null ? String.Empty : String.Format("InnerExceptionMessage: {0}", e.InnerException.Message);
                    ActivityLog.updateActionLog("SyncError", "Communication Error During MetadataSendReceive", e.Message, _syncGuid, innerExceptionMsg, "URI: " + UrlQueryUtils.CleanQueryParameterFromUri(hrm.RequestUri?.AbsoluteUri, "ses"), "", "", ActivityLog.logid.MetadataSendReceiveError);
                }
                // An invalid session after the wait switches retry off, so the loop ends and
                // control falls through to the checks below.
                if (retry && !requestCompleted)
                {
                    // Delay and reset session
                    var sessionIsValid = await DelayAndCheckSession();
                    if (!sessionIsValid)
                    {
                        retry = false;
                    }
                }
            } while (retry && !requestCompleted && ++retryCount < SyncClient.RetryCount);

            // This return covers running out of attempts. When retry was switched off instead,
            // control continues to the check below, which also ends a request that never
            // completed, so a failed response is not parsed.
            if (retry && !requestCompleted)
            {
                // response is null when every attempt threw before any reply arrived, in which
                // case the logged status is empty.
                ActivityLog.updateActionLog("SyncError", "MetadataSendReceive Response Http response " + response?.StatusCode, "", _syncGuid, "", "", "", "", ActivityLog.logid.MetadataSendReceiveError);
                return false;
            }

            // Covers both a session that stopped the retries and a cancellation requested after a
            // successful send.
            if (!requestCompleted || cancelToken.IsCancellationRequested)
            {
                return false;
            }

            try
            {
                // The body is buffered and decompressed the same way as the data pages.
                using (MemoryStream ms1 = new MemoryStream())
                {
                    if (response.Content.Headers.ContentEncoding.Contains("gzip"))
                    {
                        using (Stream s = await response.Content.ReadAsStreamAsync())
                        {
                            using (GZipStream zip = new GZipStream(s, CompressionMode.Decompress))
                            {
                                await zip.CopyToAsync(ms1);
                            }
                        }
                    }
                    else
                    {
                        using (Stream s = await response.Content.ReadAsStreamAsync())
                        {
                            await s.CopyToAsync(ms1);
                        }
                    }
                    ms1.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(ms1, Encoding.UTF8))
                    {
                        // An update only clears the provider's new cache before parsing. Every
                        // other type clears the whole provider.
                        if (update)
                        {
                            this._metadataProvider.ClearNewCache();
                        }
                        else
                        {
                            this._metadataProvider.Clear();
                        }
                        // Unlike DataReceive, this parse gets the refresh, update and auto-send
                        // flags of this call.
                        var parseResult = await ParseUtils.parseMetadata(sr, refresh, update, isAutoSend);
                        string queryLocator = parseResult.Item1;

                        // Only RESPONSE_ERROR counts as failure here. Any other locator, including
                        // null, is accepted.
                        if (queryLocator != null && queryLocator.Equals("RESPONSE_ERROR"))
                        {
                            return false;
                        }
                    }
                }

                // After a successful parse, the provider is cleared again for a refresh and the
                // new cache for an update.
                if (refresh)
                {
                    this._metadataProvider.Clear();                            
                }

                if (update)
                {
                    this._metadataProvider.ClearNewCache();
                }
            }
            catch (System.Net.Http.HttpRequestException exWC)
            {
                ActivityLog.updateActionLog("SyncError", "", exWC.Message + " " + exWC.StackTrace, _syncGuid, "", "", "", "", ActivityLog.logid.CommunicationError3);
                Logger.WriteException("MetadataSendReceive GetResponse", exWC);
                return false;
            }
            catch (System.Net.ProtocolViolationException exWC)
            {
                ActivityLog.updateActionLog("SyncError", "", exWC.Message + " " + exWC.StackTrace, _syncGuid, "", "", "", "", ActivityLog.logid.ProtocolError);
                Logger.WriteException("MetadataSendReceive GetResponse", exWC);
                return false;
            }
            catch (ParseException parseEx)
            {
                ActivityLog.updateActionLog("SyncError", "", parseEx.Message + " " + parseEx.StackTrace, _syncGuid, "", "", "", "", ActivityLog.logid.SyncParseError);
                return false;
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog("SyncError", "", ex.Message + " " + ex.StackTrace, _syncGuid, "", "", "", "", ActivityLog.logid.SyncParseError);
                Logger.WriteException("MetadataSendReceive GetResponse", ex);
                return false;
            }
            finally
            {
                // Only the last response is disposed here, on success and on every failure that
                // gets past the retry loop.
                if (response != null)
                {
                    response.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// Sends a PUT to the data URL of the current _syncGuid with a body of {"status" :
        /// "SUCCESS"} or {"status" : "FAILURE"}, depending on isSuccessful. It returns true after a
        /// successful status and false when attempts run out or a non-retryable status comes back.
        /// </summary>
        public async Task<bool> AcknowledgeSyncCompleted(bool isSuccessful = true)
        {
            HttpResponseMessage response = null;
            var client = HttpClientInstance.Instance;

            try
            {
                int retryCount = 0;
                string vaultHost = string.Empty;
                string syncCompletedUrl = string.Empty;

                try
                {
                    // If no Vault object is present, vaultHost becomes null, and that value is
                    // sent as the X-Vault-Endpoint header.
                    vaultHost = _authProvider.Vault?.XVaultEndPoint;
                    syncCompletedUrl = _tortenexCommonProvider.Settings.TortenexServerHostAndVersion + "/api/v1/sync-replication/data/" + _syncGuid;
                }

                catch (Exception)
                {
                    ActivityLog.updateActionLog("SyncError", "Unable to find URL for AcknowledgeSyncCompleted()", "", _syncGuid, "", "", "", "", ActivityLog.logid.AcknowledgeSyncError);
                    return false;
                }

                // The check is <=, and the counter only moves on retryable failures. With
                // RetryCount 5, the counter runs from 0 to 5, which allows up to six sends.
                while (retryCount <= SyncClient.RetryCount)
                {
                    bool retry = false;
                    // Stays 0 when no response arrived, so IsStatusError reports nothing for an
                    // exception-only failure.
                    int statusCode = 0;

                    var acknowledgeStatus = isSuccessful ? "SUCCESS" : "FAILURE";
                    using (HttpRequestMessage hrm = new HttpRequestMessage
                    {
                        Method = HttpMethod.Put,
                        RequestUri = new Uri(syncCompletedUrl),
                        Headers =
                        {
                            {"device", "winmodern__v"},
                            {"X-Vault-Endpoint", vaultHost},
                            {"X-Vault-Session", _authProvider.SessionId},
                            { SoftwareVersionHeader, _appVersion },
                            { WindowsOSVersionHeader, _osVersion },
                            { "capabilityLevel", "3" }
                        },
                        Content = new StringContent("{\"status\" : \"" + acknowledgeStatus + "\"}", null, "application/json")
                    })
                    {
                        try
                        {
                            response = await client.SendAsync(hrm);
                            if (response != null)
                            {
                                statusCode = (int)response.StatusCode;
                                // Success ends the loop through break and reaches the final return
                                // true.
                                if (response.IsSuccessStatusCode)
                                {
                                    if (retryCount >= 1)
                                    {
                                        ActivityLog.updateActionLog("Sync", "AcknowledgeSyncCompleted", "Retry successful.", _syncGuid, retryCount.ToString(), "", "", "", ActivityLog.logid.AcknowledgeSyncRetrySuccessful);
                                    }
                                    break;
                                }
                                else if (IsRetryError(statusCode))
                                {
                                    ActivityLog.updateActionLog("SyncError", "AcknowledgeSyncCompleted Response Http response " + statusCode.ToString(), "", _syncGuid, "", "", "", "", ActivityLog.logid.AcknowledgeSyncError);
                                    retry = true;
                                }

                            }
                            else
                            {
                                // A null response is treated as retryable.
                                retry = true;
                            }
                        }
                        catch (Exception e)
                        {
                            var innerExceptionMsg = e.InnerException == null ? String.Empty : String.Format("InnerExceptionMessage: {0}", e.InnerException.Message);
                            Logger.WriteException("Bad Session", e);
                            ActivityLog.updateActionLog("SyncError", "Communication Error During AcknowledgeSyncCompleted", e.Message, _syncGuid, innerExceptionMsg, "URI: " + syncCompletedUrl, "", "", ActivityLog.logid.AcknowledgeSyncError);
                            retry = true;
                        }

                        // A retryable failure below the limit increments the counter and waits.
                        // Anything else ends the method with false, such as a 4xx, a 3xx, or a 5xx
                        // when retryCount has reached 5.
                        if (retry && retryCount < SyncClient.RetryCount)
                        {
                            retryCount++;
                            var sessionIsValid = await DelayAndCheckSession();
                            if (!sessionIsValid)
                            {
                                retry = false;
                            }
                        }
                        else
                        {
                            // For example, 404 is greater than 299, so it is logged before
                            // returning false. A status of 0 from an exception is not.
                            if (IsStatusError(statusCode))
                            {
                                ActivityLog.updateActionLog("SyncError", "AcknowledgeSyncCompleted Response Http response " + statusCode.ToString(), "", _syncGuid, "", "", "", "", ActivityLog.logid.AcknowledgeSyncError);
                            }
                            return false;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("SyncError", "Unexpected exception in AcknowledgeSyncCompleted()", e.Message, _syncGuid, "", "", "", "", ActivityLog.logid.AcknowledgeSyncError);
            }
            finally
            {
                if (response != null)
                {
                    response.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// Waits 5 seconds, then forces a network authentication check (the auth service checks
        /// the session over the network; no confirmation dialog in the background). A false result
        /// makes callers stop retrying.
        /// </summary>
        private async Task<bool> DelayAndCheckSession()
        {
            // The wait is fixed at WaitForRetryMillisecs (5000 ms), with no backoff and no
            // cancellation.
            await Task.Delay(WaitForRetryMillisecs);

            return await ServiceLocator.Current.GetInstance<IAuthService>().EnsureAuthenticated(false);
        }

        /// <summary>
        /// Inclusive 5xx range: 500 and 599 are true, while 499 and 600 are false.
        /// </summary>
        public bool IsRetryError(int statusCode) {
            return (statusCode >= 500) && (statusCode <= 599);
        }

        /// <summary>
        /// Any status above 299 counts as an error: 302 and 404 are true, 200 is false, and 0 (no
        /// response) is false.
        /// </summary>
        public bool IsStatusError(int statusCode) {
            return (statusCode > 299);
        }

        /// <summary>
        /// The debug option is read once per instance and cached in _waitSecondsBeforeHpcrDataSync.
        /// A value that does not parse as an integer becomes 0. For example, "10" makes DataReceive
        /// wait 10 s before it requests data.
        /// </summary>
        private int WaitSecondsBeforeHpcrDataSync
        {
            get {
                if (!_waitSecondsBeforeHpcrDataSync.HasValue) {
                    string optionValue = ServiceLocator.Current.GetInstance<IDebugOptionsProvider>().GetDebugOptionValue(OptionName.WaitSecondsBeforeHpcrDataSync);
                    _waitSecondsBeforeHpcrDataSync = int.TryParse(optionValue, out int setValue) ? setValue : 0;
                }

                return _waitSecondsBeforeHpcrDataSync.Value;
            }
        }

    }
}
