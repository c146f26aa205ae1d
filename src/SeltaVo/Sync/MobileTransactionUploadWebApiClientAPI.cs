/*
 * Sends buffered transaction data to the sync server's REST upload endpoint and polls the status
 * of the resulting job, turning each outcome into a MobileTransactionUploadResponse. Both public
 * methods get a device ID through the service locator and build requests through the injected
 * comm-function caller. Each then runs the same loop: send, read the DataFeedAvailable and Date
 * headers, then succeed, fail or retry depending on the status code, the sync type and the
 * exception type. Response bodies pass through the gzip-aware reader at the bottom before JSON
 * deserialization, and both methods write the caller's shared StopDownloadDataFeed flag.
 */
using Tortenex.CrmDesktop.SynoTor;
using CommonServiceLocator;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using SeltaVo.Auth;
using SeltaVo.Service;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Net;
using SeltaVo.Settings;

namespace SeltaVo.Sync
{    
    public class MobileTransactionUploadWebApiClientAPI : IMobileTransactionUploadWebApiClientAPI
    {
        /// <summary>
        /// Receives exception details from the per-attempt catch blocks; activity-log entries go
        /// through _activityLogWrapper instead.
        /// </summary>
        private readonly IAuthLogger _logger;
        /// <summary>
        /// Supplies the base URL, the prepared request messages, the version header and the
        /// status-code classification, and owns the StopDownloadDataFeed flag that both methods
        /// write.
        /// </summary>
        private readonly ICommFuncCallerEx _commFuncCaller;
        private readonly IActivityLogWrapper _activityLogWrapper;
        /// <summary>
        /// Optional factory for the message handler. When it is set, each attempt builds its own
        /// HttpClient around a fresh handler and retries run without the delay; when it is null,
        /// the shared client instances are used.
        /// </summary>
        private readonly Func<HttpMessageHandler> _httpMessageHandlerFunc;
        private readonly ITortenexMessageManager _messageManager;
        /// <summary>
        /// Caps 404 retries in GetJobStatus: retries happen only while retryCount is 0, 1 or 2, so
        /// a status query that keeps returning 404 is sent four times before it fails.
        /// </summary>
        private const int RetryCountFor404s = 3;
        /// <summary>
        /// The general retry limit. The retry check requires retryCount below 5 before it
        /// increments, so a request is sent at most six times (retryCount 0 through 5).
        /// </summary>
        private const int Retrycount = 5;
        /// <summary>
        /// Wait between attempts, about 5 seconds, applied only when no handler factory is set; the
        /// worst case on the default path adds about 25 seconds of waiting across five retries.
        /// </summary>
        private const int RetryDelayInMs = 5000;

        /// <summary>
        /// Passes a null handler factory, so this instance uses the shared HttpClient instances and
        /// the real retry delay.
        /// </summary>
        public MobileTransactionUploadWebApiClientAPI(IAuthLogger logger, ICommFuncCallerEx commFuncCaller,
            IActivityLogWrapper activityLogWrapper, ITortenexMessageManager messageManager)
            : this(logger, commFuncCaller, activityLogWrapper, messageManager, null)
        {    }

        public MobileTransactionUploadWebApiClientAPI(IAuthLogger logger, ICommFuncCallerEx commFuncCaller,
            IActivityLogWrapper activityLogWrapper, ITortenexMessageManager messageManager, Func<HttpMessageHandler> httpMessageHandlerFunc)
        {
            // The four services are required and checked here so that a missing dependency fails
            // at construction rather than partway through a sync; only the handler factory may be
            // null.
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if (commFuncCaller == null)
            {
                throw new ArgumentNullException("commFuncCaller");
            }
            if (activityLogWrapper == null)
            {
                throw new ArgumentNullException("activityLogWrapper");
            }
            if (messageManager == null)
            {
                throw new ArgumentNullException("messageManager");
            }

            _logger = logger;
            _commFuncCaller = commFuncCaller;
            _activityLogWrapper = activityLogWrapper;
            _messageManager = messageManager;
            _httpMessageHandlerFunc = httpMessageHandlerFunc;
        }
        

        /// <summary>
        /// Posts the whole of requestStream as text/xml and returns the deserialized server reply
        /// on success. A 409, 411 or 413, or a 400 that does not ask for re-registration, also
        /// returns the server's deserialized body without a retry. Every other failure returns
        /// CreateFail, with the last status code when one was received. requestStream must be
        /// seekable and readable, because each attempt rewinds it to the start.
        /// </summary>
        public async Task<MobileTransactionUploadResponse> UploadStream(Stream requestStream, SyncType syncType, string syncId)
        {
            int retryCount = 0;
            string requestUrl = _commFuncCaller.GetRestApiBaseUrl() + "/api/v1/transactions/upload";
            string deviceID = string.Empty;

            // The device ID is fetched before the try block, so an exception thrown here reaches
            // the caller instead of becoming a CreateFail result.
            var rtsDownloader = ServiceLocator.Current.GetInstance<IAutoSyncDownloadWebApiClient>();
            deviceID = await rtsDownloader.GetDeviceIDAsync(true, true);
            try
            {
                // The condition always holds when it is reached. The loop is left only through a
                // return, or through continue after a retry increment, so the retry check below is
                // what bounds the number of attempts.
                while (retryCount <= Retrycount)
                {
                    HttpClient requestClient;
                    // A new client is built only when a factory is injected. Otherwise
                    // auto-download syncs share HttpClientInstanceAuto and every other sync type
                    // shares HttpClientInstance, so those clients are never disposed here.
                    if (_httpMessageHandlerFunc != null)
                    {
                        requestClient = new HttpClient(_httpMessageHandlerFunc());
                    }
                    else if (syncType == SyncType.AutoSyncDownload)
                    {
                        requestClient = HttpClientInstanceAuto.Instance;
                    }
                    else
                    {
                        requestClient = HttpClientInstance.Instance;
                    }

                    int statusCode = 0;
                    bool retry = false;
                    // Rewinds the source on every pass so that a retry sends the full payload
                    // again, not whatever is left after the previous CopyTo.
                    requestStream.Seek(0, SeekOrigin.Begin);

                    // A fresh buffer for each attempt, because disposing the request message also
                    // disposes its StreamContent and the stream inside it.
                    using (var contentStream = new MemoryStream())
                    {
                        using (var requestMessage = _commFuncCaller.ConstructRestApiRequestFromUrl(HttpMethod.Post, requestUrl))
                        {
                            requestMessage.Headers.Add("device", "winmodern__v");
                            // The deviceId header is added only when an ID was obtained. In that
                            // case the caller's StopDownloadDataFeed flag is cleared before
                            // sending, and a DataFeedAvailable header in the response may then set
                            // it again.
                            if (!string.IsNullOrWhiteSpace(deviceID)){
                                requestMessage.Headers.Add("deviceId", deviceID);
                                _commFuncCaller.StopDownloadDataFeed = false;
                            }
                            requestMessage.Headers.Add("softwareVersion", _commFuncCaller.Version);
                            // Buffering into memory gives an exact length, so ContentLength can be
                            // set explicitly from the copy.
                            requestStream.CopyTo(contentStream);
                            contentStream.Seek(0, SeekOrigin.Begin);
                            requestMessage.Content = new StreamContent(contentStream);
                            requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("text/xml");
                            requestMessage.Content.Headers.ContentLength = contentStream.Length;                            
                            requestMessage.Content.Headers.Add("X-SYNC-Device", "winmodern__v");
                            // The sync ID travels on the content headers, so it is tied to this
                            // payload.
                            requestMessage.Content.Headers.Add("X-SYNC-SyncId", syncId);
                            requestMessage.Headers.Add("Accept-Encoding", "gzip");

                            try
                            {
                                // ConfigureAwait(false) means the rest of the method may continue
                                // on a thread-pool thread rather than the caller's context.
                                using (var response = await requestClient.SendAsync(requestMessage).ConfigureAwait(false))
                                {
                                    if (response != null)
                                    {
                                        statusCode = (int)response.StatusCode;

                                        if (response.Headers.Contains("DataFeedAvailable"))
                                        {
                                            var headerValues = response.Headers.GetValues("DataFeedAvailable");
                                            // The flag becomes true unless at least one header
                                            // value equals TRUE, ignoring case. For example, the
                                            // value "true" clears it, while "no" or "0" sets it.
                                            _commFuncCaller.StopDownloadDataFeed = headerValues.All(x => string.Compare(x, "TRUE", ignoreCase: true) != 0);
                                        }
                                        // serverTime stays DateTime.MinValue and validDate stays
                                        // false unless a Date header value parses, so ServerTime
                                        // on the result is left untouched when the server sends no
                                        // date.
                                        var serverTime = DateTime.MinValue;
                                        bool validDate = false;
                                        if (response.Headers.Contains("Date"))
                                        {
                                            var responseHeaderDateValues = response.Headers.GetValues("Date");
                                            foreach (var dateValue in responseHeaderDateValues)
                                            {
                                                // The "r" format is RFC 1123. AssumeUniversal treats
                                                // the value as UTC, and the loop stops at the first
                                                // value that parses.
                                                validDate = DateTime.TryParseExact(dateValue, "r", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out serverTime);
                                                if (validDate) break;
                                            }
                                        }

                                        if (response.IsSuccessStatusCode)
                                        {
                                            // A retry-success entry is written only when an
                                            // earlier attempt in this call failed; retryCount
                                            // holds how many retries were used.
                                            if (retryCount >= 1)
                                                _activityLogWrapper.WriteToActivityLog("AutoSend", "TransactionSend", "Retry successful.", syncId, retryCount.ToString(), "", "", "", ActivityLog.logid.weblogid179V213p5);
                                            string responseContent = await ExtractIfResponseContentZipped(response).ConfigureAwait(false);
                                            // The body is decompressed first if the server gzipped
                                            // it; a body that is not valid JSON throws and is
                                            // caught by the general catch below, which schedules a
                                            // retry.
                                            var responseObj = JsonConvert.DeserializeObject<MobileTransactionUploadResponse>(responseContent);

                                            if (validDate)
                                            {
                                                responseObj.ServerTime = serverTime;
                                            }
                                            return responseObj;
                                        }

                                        // A 400 is checked before the general status rules because
                                        // the server may use it to signal that the device ID must
                                        // be registered again.
                                        if (response.StatusCode == HttpStatusCode.BadRequest)
                                        {
                                            if (await AutoSyncDownloadWebApiClient.ResponseIndicatesRegistrationRequired(response))
                                            {
                                                ActivityLog.updateActionLog("SyncError", "MobileTransactionUploadWebApiClientAPI", "Sync server requires device ID re-registration. Requesting new device ID...", "", "", "", "", "", ActivityLog.logid.appError);
                                                // Forces a new device ID, which the next attempt
                                                // sends in its deviceId header. This retry still
                                                // counts toward the five-retry limit.
                                                deviceID = await rtsDownloader.GetDeviceIDAsync(true, true, forceRefresh: true);
                                                retry = true;
                                            }
                                            else
                                            {
                                                // For any other 400 the server's body is returned to
                                                // the caller as the result, with no retry and no
                                                // Send Failed message.
                                                _activityLogWrapper.WriteToActivityLog("SyncError", "TransactionSend", "SendCommunication Http response " + statusCode, syncId, "", "", "", "", ActivityLog.logid.weblogid180V213p5);
                                                string responseContent = await ExtractIfResponseContentZipped(response).ConfigureAwait(false);
                                                return JsonConvert.DeserializeObject<MobileTransactionUploadResponse>(responseContent);
                                            }
                                        }
                                        else if (statusCode == 400 || statusCode == 409 || statusCode == 411 || statusCode == 413)
                                        {
                                            _activityLogWrapper.WriteToActivityLog("SyncError", "TransactionSend", "SendCommunication Http response " + statusCode, syncId, "", "", "", "", ActivityLog.logid.weblogid180V213p5);
                                            string responseContent = await ExtractIfResponseContentZipped(response).ConfigureAwait(false);
                                            return JsonConvert.DeserializeObject<MobileTransactionUploadResponse>(responseContent);
                                        }
                                        else if (syncType == SyncType.AutoSyncDownload && _commFuncCaller.IsStatusError(statusCode))
                                        {
                                            if (_commFuncCaller.IsRetryError(statusCode))
                                            {
                                                _activityLogWrapper.WriteToActivityLog("SyncError", "TransactionSend", "SendCommunication Http response " + statusCode, syncId, "", "", "", "", ActivityLog.logid.weblogid180V213p5);
                                            }
                                            else
                                            {
                                                _activityLogWrapper.WriteToActivityLog("SyncError", "TransactionSend", $"Http response: {statusCode}", syncId, "", "", "", "", ActivityLog.logid.weblogid178V213p5);
                                            }
                                            _commFuncCaller.ReportMessage(_messageManager.GetMessageCatalogWithDefault("SEND_FAILED", MessageCatalogConstants.MSG_CAT_TABLET, "Send Failed."), true); // Send Failed. - Message Catalog
                                            return MobileTransactionUploadResponse.CreateFail(statusCode);
                                        }
                                        else
                                        {
                                            // For other sync types only statuses that IsRetryError
                                            // accepts are retried; any other status leaves retry
                                            // false and falls through to the final failure path
                                            // below.
                                            if (_commFuncCaller.IsRetryError(statusCode))
                                            {
                                                _activityLogWrapper.WriteToActivityLog("SyncError", "TransactionSend", "SendCommunication Http response " + statusCode, syncId, "", "", "", "", ActivityLog.logid.weblogid180V213p5);
                                                retry = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A null response is treated as transient and retried.
                                        retry = true;
                                    }
                                }
                            }
                            catch (HttpRequestException ex)
                            {
                                // The inner exception message is logged alongside the outer one
                                // because it often holds the socket or TLS cause.
                                string innerHttpException = ex.InnerException == null ? string.Empty : $"InnerExceptionMessage: {ex.InnerException.Message}";
                                _logger.WriteException("Bad Session", ex);
                                // For auto-download syncs a transport failure is not retried;
                                // every other sync type retries it.
                                _activityLogWrapper.WriteToActivityLog("SyncError", "TransactionSend", "Communication Error", ex.Message, syncId, innerHttpException, "URI: " + requestUrl, "", ActivityLog.logid.weblogid176V213p5);
                                // Only retry http exceptions if it is not a download session
                                if (syncType == SyncType.AutoSyncDownload) { retry = false; }
                                else{retry = true;}
                            }
                            catch (Exception ex)
                            {
                                string innerHttpException = ex.InnerException == null ? string.Empty : $"InnerExceptionMessage: {ex.InnerException.Message}";
                                _logger.WriteException("Bad Session", ex);
                                _activityLogWrapper.WriteToActivityLog("SyncError", "TransactionSend", "Communication Error", ex.Message, syncId, innerHttpException, "URI: " + requestUrl, "", ActivityLog.logid.weblogid176V213p5);
                                // Any other exception during the send or the response handling,
                                // including a deserialization error, is always retried.
                                retry = true;
                            }

                            // Example: after the sixth failed attempt retryCount is 5, the check
                            // fails, and control drops to the failure report below instead of
                            // looping.
                            if (retry && retryCount < Retrycount)
                            {
                                retryCount++;
                                // With a handler factory injected, retries run back-to-back with
                                // no wait.
                                if (_httpMessageHandlerFunc == null)
                                {
                                    await Task.Delay(RetryDelayInMs).ConfigureAwait(false);
                                }
                                continue;
                            }

                            // statusCode stays 0 when no response was received, so the
                            // status-error entry is written only when an actual HTTP status was
                            // seen.
                            if (_commFuncCaller.IsStatusError(statusCode))
                            {
                                _activityLogWrapper.WriteToActivityLog("SyncError", "TransactionSend", $"Http response: {statusCode}", syncId, "", "", "", "", ActivityLog.logid.weblogid178V213p5);
                            }
                            // Reaching this point means retries ran out or the error was not
                            // retryable. The user gets the Send Failed message and the result
                            // carries the last status code, or 0.
                            _commFuncCaller.ReportMessage(_messageManager.GetMessageCatalogWithDefault("SEND_FAILED", MessageCatalogConstants.MSG_CAT_TABLET, "Send Failed."), true); // Send Failed. - Message Catalog
                            return MobileTransactionUploadResponse.CreateFail(statusCode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions outside the per-attempt handler, such as a failed Seek or
                // CopyTo on requestStream or a failure while building the request. These end with
                // a CreateFail that carries no status code.
                _activityLogWrapper.WriteToActivityLog("SyncError", "TransactionSend", ex.Message, syncId, "", "", "", "", ActivityLog.logid.appError);
                return MobileTransactionUploadResponse.CreateFail();
            }

            return MobileTransactionUploadResponse.CreateFail();
        }


        /// <summary>
        /// Queries the state of an upload job by its ID with a GET, using the same retry loop as
        /// UploadStream. The differences are that 404 is retried up to a separate limit, a 400 that
        /// is not a re-registration request ends in failure instead of returning the body, and no
        /// Send Failed message is shown to the user.
        /// </summary>
        public async Task<MobileTransactionUploadResponse> GetJobStatus(string jobId, SyncType syncType, string syncId)
        {
            int retryCount = 0;
            // jobId is appended to the path as-is, with no encoding, so it must already be a valid
            // path segment.
            string requestUrl = _commFuncCaller.GetRestApiBaseUrl() + "/api/v1/transactions/upload/" + jobId;
            string deviceID = string.Empty;

            var rtsDownloader = ServiceLocator.Current.GetInstance<IAutoSyncDownloadWebApiClient>();
            deviceID = await rtsDownloader.GetDeviceIDAsync(true, true);
            try
            {
                while (retryCount <= Retrycount)
                {
                    // Uses the shared HttpClientInstanceAuth for every sync type unless a handler
                    // factory is injected.
                    HttpClient requestClient = _httpMessageHandlerFunc != null ? new HttpClient(_httpMessageHandlerFunc()) : HttpClientInstanceAuth.Instance;
                    int statusCode = 0;
                    bool retry = false;

                    // No body is sent, so unlike UploadStream there is no stream to rewind and the
                    // sync device header goes on the request headers.
                    using (var requestMessage = _commFuncCaller.ConstructRestApiRequestFromUrl(HttpMethod.Get, requestUrl))
                    {
                        requestMessage.Headers.Add("device", "winmodern__v");
                        if (!string.IsNullOrWhiteSpace(deviceID))
                        {
                            requestMessage.Headers.Add("deviceId", deviceID);
                            _commFuncCaller.StopDownloadDataFeed = false;
                        }
                        requestMessage.Headers.Add("softwareVersion", _commFuncCaller.Version);
                        requestMessage.Headers.Add("Accept-Encoding", "gzip");
                        requestMessage.Headers.Add("X-SYNC-Device", "winmodern__v");

                        try
                        {
                            // Success, DataFeedAvailable and Date handling match UploadStream; the
                            // server time is copied onto the result only when a Date value parsed.
                            using (var response = await requestClient.SendAsync(requestMessage).ConfigureAwait(false))
                            {
                                if (response != null)
                                {
                                    statusCode = (int)response.StatusCode;

                                    if (response.Headers.Contains("DataFeedAvailable"))
                                    {
                                        var headerValues = response.Headers.GetValues("DataFeedAvailable");
                                        _commFuncCaller.StopDownloadDataFeed = headerValues.All(x => string.Compare(x, "TRUE", ignoreCase: true) != 0);
                                    }

                                    var serverTime = DateTime.MinValue;
                                    bool validDate = false;
                                    if (response.Headers.Contains("Date"))
                                    {
                                        var responseHeaderDateValues = response.Headers.GetValues("Date");
                                        foreach (var dateValue in responseHeaderDateValues)
                                        {
                                            validDate = DateTime.TryParseExact(dateValue, "r", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out serverTime);
                                            if (validDate) break;
                                        }
                                    }

                                    if (response.IsSuccessStatusCode)
                                    {
                                        if (retryCount >= 1)
                                            _activityLogWrapper.WriteToActivityLog("AutoSync", "GetJobStatus", "Retry successful.", syncId, retryCount.ToString(), "", "", "", ActivityLog.logid.weblogid179V213p5);
                                        string responseContent = await ExtractIfResponseContentZipped(response).ConfigureAwait(false);
                                        var responseObj = JsonConvert.DeserializeObject<MobileTransactionUploadResponse>(responseContent);

                                        if (validDate)
                                        {
                                            responseObj.ServerTime = serverTime;
                                        }
                                        return responseObj;
                                    }
                                    else if (response.StatusCode == HttpStatusCode.BadRequest)
                                    {
                                        // Only a re-registration 400 is retried. Any other 400
                                        // leaves retry false and reaches the final CreateFail with
                                        // status 400.
                                        if (await AutoSyncDownloadWebApiClient.ResponseIndicatesRegistrationRequired(response))
                                        {
                                            ActivityLog.updateActionLog("SyncError", "MobileTransactionUploadWebApiClientAPI", "Sync server requires device ID re-registration. Requesting new device ID...", "", "", "", "", "", ActivityLog.logid.appError);
                                            deviceID = await rtsDownloader.GetDeviceIDAsync(true, true, forceRefresh: true);
                                            retry = true;
                                        }
                                    }
                                    else if (statusCode == 404)
                                    {
                                        // A 404 can mean the job is not visible yet, so it is
                                        // logged and retried a limited number of times instead of
                                        // failing at once.
                                        _activityLogWrapper.WriteToActivityLog("SyncError", "SendCommnication Response Http response " + statusCode, "", syncId, "", "", "", "", ActivityLog.logid.weblogid180V213p5);
                                        // Example: retryCount is 0, 1 or 2, so the query is
                                        // retried; on the fourth 404, with retryCount at 3, it
                                        // returns CreateFail(404) without waiting.
                                        if (retryCount < RetryCountFor404s)
                                        {
                                            retry = true;
                                        }
                                        else
                                        {
                                            return MobileTransactionUploadResponse.CreateFail(statusCode);
                                        }
                                    }
                                    else if (syncType == SyncType.AutoSyncDownload && _commFuncCaller.IsStatusError(statusCode))
                                    {
                                        // For auto-download syncs an error status returns a
                                        // failure at once; IsRetryError only selects which log
                                        // entry is written.
                                        if (_commFuncCaller.IsRetryError(statusCode))
                                        {
                                            _activityLogWrapper.WriteToActivityLog("SyncError", "SendCommnication Response Http response " + statusCode, "", syncId, "", "", "", "", ActivityLog.logid.weblogid180V213p5);
                                        }
                                        else
                                        {
                                            _activityLogWrapper.WriteToActivityLog("SyncError", "GetJobStatus Response Http response " + statusCode, "", syncId, "", "", "", "", ActivityLog.logid.weblogid178V213p5);
                                        }
                                        // No user-facing message is reported here, unlike the
                                        // matching branch in UploadStream.
                                        return MobileTransactionUploadResponse.CreateFail(statusCode);
                                    }
                                    else
                                    {
                                        // Non-auto syncs retry only statuses that IsRetryError
                                        // accepts; other statuses go straight to the final
                                        // failure.
                                        if (_commFuncCaller.IsRetryError(statusCode))
                                        {
                                            _activityLogWrapper.WriteToActivityLog("SyncError", "SendCommnication Response Http response " + statusCode, "", syncId, "", "", "", "", ActivityLog.logid.weblogid180V213p5);
                                            retry = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // A missing response object is retried like a transient
                                    // failure.
                                    retry = true;
                                }
                            }
                        }
                        catch (HttpRequestException ex)
                        {
                            string innerHttpException = ex.InnerException == null ? string.Empty : $"InnerExceptionMessage: {ex.InnerException.Message }";
                            _logger.WriteException("Bad Session", ex);
                            _activityLogWrapper.WriteToActivityLog("SyncError", "Communication Error During GetJobStatus", ex.Message, syncId, innerHttpException, "URI: " + requestUrl, "", "", ActivityLog.logid.weblogid176V213p5);
                            // Only retry http exceptions if it is not a download session
                            if (syncType == SyncType.AutoSyncDownload) { retry = false; }
                            else{retry = true;}
                        }
                        catch (Exception ex)
                        {
                            string innerHttpException = ex.InnerException == null ? string.Empty : $"InnerExceptionMessage: {ex.InnerException.Message }";
                            _logger.WriteException("Bad Session", ex);
                            _activityLogWrapper.WriteToActivityLog("SyncError", "Communication Error During GetJobStatus", ex.Message, syncId, innerHttpException, "URI: " + requestUrl, "", "", ActivityLog.logid.weblogid176V213p5);
                            // Unexpected exceptions, including JSON parse failures on a success
                            // body, always trigger a retry, whatever the sync type.
                            retry = true;
                        }

                        // The general limit is shared with 404 and re-registration retries, so
                        // mixed failures together still allow at most six sends.
                        if (retry && retryCount < Retrycount)
                        {
                            retryCount++;
                            if (_httpMessageHandlerFunc == null)
                            {
                                await Task.Delay(RetryDelayInMs).ConfigureAwait(false);
                            }
                            continue;
                        }

                        // No log entry is written when no HTTP status was received, for example
                        // after transport exceptions; the result then carries status 0.
                        if (_commFuncCaller.IsStatusError(statusCode))
                        {
                            _activityLogWrapper.WriteToActivityLog("SyncError", "GetJobStatus Response Http response " + statusCode, "", syncId, "", "", "", "", ActivityLog.logid.weblogid178V213p5);
                        }
                        // Returns the last status code without any user-facing Send Failed
                        // message.
                        return MobileTransactionUploadResponse.CreateFail(statusCode);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-attempt handler, such as a failure while
                // building the request; the result carries no status code.
                _activityLogWrapper.WriteToActivityLog("SyncError", "GetJobStatus ", ex.Message, syncId, "", "", "", "", ActivityLog.logid.appError);
                return MobileTransactionUploadResponse.CreateFail();
            }

            return MobileTransactionUploadResponse.CreateFail();
        }

        /// <summary>
        /// Utility method to parse the json response content - unzip if required
        /// </summary>
        /// <param name="response">Web API response</param>
        /// <returns>Response as string</returns>
        private async Task<string> ExtractIfResponseContentZipped(HttpResponseMessage response)
        {
            // The raw content stream is read first; whether it needs decompressing is decided by
            // the Content-Encoding header, not by inspecting the bytes.
            var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            // Only an explicit gzip encoding is decompressed; any other encoding is read as plain
            // text.
            if (response.Content.Headers.ContentEncoding.Contains("gzip"))
            {
                // leaveOpen is true, so disposing the GZipStream leaves the underlying content
                // stream open; the response's own disposal in the callers releases it.
                responseStream = new System.IO.Compression.GZipStream(responseStream, System.IO.Compression.CompressionMode.Decompress, true);
            }

            // StreamReader detects the encoding from a byte-order mark and otherwise reads the
            // body as UTF-8. It reads the whole body into memory, so a large reply is fully
            // buffered before deserialization.
            using (var streamReader = new StreamReader(responseStream))
            {
                return streamReader.ReadToEnd();
            }
        }
    }
}
