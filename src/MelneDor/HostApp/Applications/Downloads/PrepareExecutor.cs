/*
 * Moves download records from the initial queue to the prepared queue once each has a CDN
 * authorization key. Execute holds a one-slot semaphore, so only one batch is handled at a time.
 * It tops the prepared queue up to a threshold and sends already-downloaded records straight to
 * the finalizer queue. GetCdnAuths then encodes every path, asks for all keys in one POST through
 * sendCDNRequest, and moves records without a matched key to the error queue. The initial queue's
 * arrival event, the prepared queue's low event and Kick all trigger Execute, while Cancel trips a
 * shared token that is checked between steps, empties the initial queue and installs a fresh
 * token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelneDor.Common.Applications.CommunicationContracts;
using SeltaVo.Service;
using System.Net.Http;
using Newtonsoft.Json;
using MelneDor.Common.Applications.Utils;
using SeltaVo.Metadata;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Interfaces;
using CommonServiceLocator;
using MelneDor.Common.Wrappers;

namespace MelneDor.HostApp.Applications.Downloads
{
    public class PrepareExecutor : IPrepareExecutor
    {
        private ILogWrapper _logger;
        /// <summary>
        /// The send loop runs while retryCount &lt;= MAX_RETRYS, so it makes up to six attempts,
        /// with a one-second pause after each failed one.
        /// </summary>
        private const int MAX_RETRYS = 5;
        /// <summary>
        /// This is a single-slot gate around a batch. CurrentCount 0 means Execute or Cancel's
        /// drain holds it, and IsActive and Kick read that.
        /// </summary>
        private SemaphoreSlim _executeSemafore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Cancel replaces this source and the token below, so every check reads the fields again
        /// instead of keeping a copy.
        /// </summary>
        private CancellationTokenSource _source;
        private CancellationToken _cancelToken;

        private const string CDN_AUTH_URL_FORMAT = "{0}/{1}/api/v4/mcservice/token/cdn";

        public PrepareExecutor(InitialQueue initQueue, PreparedQueue prepQueue, ErrorQueue errorQueue, FinializerQueue finalQueue, ILogWrapper logger)
        {
            this.InitialQueue = initQueue;
            this.PreparedQueue = prepQueue;
            this.ErrorQueue = errorQueue;
            this.FinializerQueue = finalQueue;
            _logger = logger; 

            _source = new CancellationTokenSource();
            _cancelToken = _source.Token;

            // The executor has no loop of its own; these two queue events, along with Kick, are
            // what start Execute.
            this.InitialQueue.WorkArrived += InitialQueue_WorkArrived;
            this.PreparedQueue.PreparedQueueLow += PreparedQueue_PreparedQueueLow;
        }

        /// <summary>
        /// Exceptions from Execute are caught and logged inside it, so this async void handler does
        /// not throw. It refills only when records are waiting in the initial queue.
        /// </summary>
        private async void PreparedQueue_PreparedQueueLow(object sender, EventArgs e)
        {
            if (_cancelToken.IsCancellationRequested)
                return;
            if (this.InitialQueue.Count == 0)
                return;

            await Execute();
        }

        /// <summary>
        /// New work is handled here only when the prepared queue is empty. Otherwise the prepared
        /// queue's low event does the refill.
        /// </summary>
        private async void InitialQueue_WorkArrived(object sender, EventArgs e)
        {
            if (_cancelToken.IsCancellationRequested)
                return;
            if (this.PreparedQueue.Count > 0)
                return;

            await Execute();
        }

        public InitialQueue InitialQueue { get; }

        public PreparedQueue PreparedQueue { get; }

        public ErrorQueue ErrorQueue { get; }

        public FinializerQueue FinializerQueue { get; }

        /// <summary>
        /// Cancellation is requested before waiting on the semaphore, so a running Execute leaves
        /// at its next token check and frees the gate for the drain below.
        /// </summary>
        public async Task Cancel()
        {
            _source.Cancel();

            try
            {
                await _executeSemafore.WaitAsync();
                // Every queued record is dequeued and discarded. If TryDequeue fails while Count
                // is still above zero, it waits 20 ms and tries again.
                while (InitialQueue.Count > 0)
                {
                    KeyMessageDownloadInfo keyInfo;
                    if (InitialQueue.TryDequeue(out keyInfo) == false)
                        await Task.Delay(20);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception in Prepare Cancel {ex}");
            }
            finally
            {
                _executeSemafore.Release();
            }

            // A fresh source is needed because the old token stays cancelled, and every later
            // Execute would return at once without it.
            _source.Dispose();
            _source = new CancellationTokenSource();
            _cancelToken = _source.Token;
        }

        /// <summary>
        /// Queue counts alone are not enough, because a batch taken from the initial queue is not
        /// yet in the prepared queue while its request is in flight.
        /// </summary>
        public bool IsActive()
        {
            if (this.InitialQueue.Count > 0)
                return true;

            // If semaphore count is zero, then Execute is in process
            // Queue counts change while Execute is stuck somewhere doing async
            if (_executeSemafore.CurrentCount == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Execute is started without being awaited. Errors are logged inside it, and a call that
        /// arrives while a batch runs still waits its turn on the semaphore.
        /// </summary>
        public void Kick()
        {
            // if it's already doing something then don't poke it
            if (_executeSemafore.CurrentCount == 0)
                return;

            Execute();
        }

        public async Task Execute()
        {
            try
            {
                await _executeSemafore.WaitAsync();
                if (_cancelToken.IsCancellationRequested)
                    return;

                // The batch only fills the gap below the threshold. When the prepared count is at
                // or above it, numberToGrab is zero or less and nothing is taken.
                int numberToGrab = DownloadConstants.KEY_MESSAGE_DOWNLOAD_TOP_THRESHOLD - this.PreparedQueue.Count;
                if (numberToGrab <= 0 || InitialQueue.Count == 0)
                    return;

                List<KeyMessageDownloadInfo> cdnKeyInfos = new List<KeyMessageDownloadInfo>();
                while (cdnKeyInfos.Count < numberToGrab && this.InitialQueue.Count > 0)
                {
                    if (_cancelToken.IsCancellationRequested)
                        return;

                    KeyMessageDownloadInfo keyInfo = null;
                    if (InitialQueue.TryDequeue(out keyInfo) == true)
                    {
                        // Records that are already downloaded do not count toward numberToGrab, so
                        // the loop can dequeue more records than numberToGrab.
                        if (keyInfo.IsDownloaded())
                        {
                            // put in finializer queue
                            FinializerQueue.Enqueue(keyInfo);
                            continue;
                        }

                        cdnKeyInfos.Add(keyInfo);
                    }
                    else
                    {
                        await Task.Delay(20);
                    }
                }

                _logger.Info($"Download Operation: GettingAuthKeys for {cdnKeyInfos.Count} key messages");

                // A batch that ends up empty, because every record was finalized, still goes
                // through GetCdnAuths. No request is sent in that case.
                await GetCdnAuths(cdnKeyInfos);
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception in Prepare {ex}");
            }
            finally
            {
                _executeSemafore.Release();
            }
        }

        /// <summary>
        /// Both passes encode each path in the same way, so a path sent in the request matches its
        /// key in the response dictionary.
        /// </summary>
        private async Task GetCdnAuths(IEnumerable<KeyMessageDownloadInfo> keyMessageDownloads)
        {
            GetCDNAuthRequest cdnRequest = new GetCDNAuthRequest();
            
            if (_cancelToken.IsCancellationRequested)
                return;

            // get list of paths
            foreach (KeyMessageDownloadInfo km in keyMessageDownloads)
            {
                if (_cancelToken.IsCancellationRequested)
                    return;

                // Records with an empty CDN_Path are neither sent nor flagged, so they reach the
                // prepared queue without a key unless they already carry the auth-key error.
                if (!string.IsNullOrEmpty(km.CDN_Path))
                {
                    string encodedCDNPath = CDNContentFilePathHelper.ProperlyEncodeHttpFileUrl(km.CDN_Path);
                    if (!string.IsNullOrEmpty(encodedCDNPath))
                        cdnRequest.Paths.Add(encodedCDNPath);
                }
            }

            if (_cancelToken.IsCancellationRequested)
                return;

            // get cdn auth keys for paths
            Dictionary<string, string> cdnAuths = new Dictionary<string, string>();
            if (cdnRequest.Paths.Count > 0)
                cdnAuths = (await sendCDNRequest(cdnRequest)).Data;

            if (_cancelToken.IsCancellationRequested)
                return;

            // match up the keys and add to the km
            foreach (KeyMessageDownloadInfo km in keyMessageDownloads)
            {
                if (_cancelToken.IsCancellationRequested)
                    return;

                if (!string.IsNullOrEmpty(km.CDN_Path))
                {
                    string encodedCDNPath = CDNContentFilePathHelper.ProperlyEncodeHttpFileUrl(km.CDN_Path);
                    string cdnKey = null;
                    if (!string.IsNullOrEmpty(encodedCDNPath) && cdnAuths.TryGetValue(encodedCDNPath, out cdnKey))
                    {
                        km.Cdn_Auth_Key = cdnKey;
                    }
                    else
                    {
                        // Each unmatched path is logged remotely together with its key message id,
                        // then marked so the split below sends it to the error queue.
                        CommonServiceLocator.ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog("CLM Content Download", "Failed to fetch CDN Auth Token", string.Empty, km.KeyMessageId, km.CDN_Path, null, null, null);
                        km.ErrorState = ErrorState.ErrorGettingCDNAuthKey;
                    }
                }
            }

            // These are deferred LINQ queries, so each Count() and EnqueueRange runs the filter
            // again over the batch.
            var preparedKeyMessages = keyMessageDownloads.Where(x => x.ErrorState != ErrorState.ErrorGettingCDNAuthKey);
            var errorKeyMessages = keyMessageDownloads.Where(x => x.ErrorState == ErrorState.ErrorGettingCDNAuthKey);

            if (_cancelToken.IsCancellationRequested)
                return;

            if (preparedKeyMessages.Count() > 0)
            {
                this.PreparedQueue.EnqueueRange(preparedKeyMessages);
                _logger.Info($"{preparedKeyMessages.Count()} key messages passed to prepare queue");
            }
            if (errorKeyMessages.Count() > 0)
            {
                this.ErrorQueue.EnqueueRange(errorKeyMessages);
                _logger.Info($"{errorKeyMessages.Count()} key messages to error queue");
            }
        }

        /// <summary>
        /// Returns a new, empty GetCDNAuthResponse when the request has no paths, a session field
        /// is missing, all attempts fail, or the reply cannot be parsed.
        /// </summary>
        private async Task<GetCDNAuthResponse> sendCDNRequest(GetCDNAuthRequest request)
        {
            if (request == null || request.Paths.Count == 0)
                return new GetCDNAuthResponse();

            SessionContextProvider sessionContextProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<SessionContextProvider>();
            if (sessionContextProvider == null ||
                sessionContextProvider.AuthContext == null ||
                sessionContextProvider.AuthContext.RestApiParams == null ||
                string.IsNullOrEmpty(sessionContextProvider.AuthContext.MCServerURL) ||
                string.IsNullOrEmpty(sessionContextProvider.AuthContext.MCContextRoot) ||
                string.IsNullOrEmpty(sessionContextProvider.AuthContext.RestApiParams.EndPoint) ||
                string.IsNullOrEmpty(sessionContextProvider.AuthContext.RestApiParams.SecurityToken))
                return new GetCDNAuthResponse();

            // Build URL
            string url = string.Format(CDN_AUTH_URL_FORMAT, sessionContextProvider.AuthContext.MCServerURL, sessionContextProvider.AuthContext.MCContextRoot);

            // With an alternate CDN enabled, the request is changed before it is serialized, and
            // the reply must then carry a StaticBaseURL, which becomes altCDN.CName.
            IAlternateCdnUtils altCDN = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAlternateCdnUtils>();
            if (altCDN.IsAlternateCdnEnabled)
                altCDN.BuildAlternateCdnTokenAuthReqBody(request);

            HttpClientWithProxyCredentials client = new HttpClientWithProxyCredentials();
            // This is a 30-second limit for each attempt.
            client.Timeout = new TimeSpan(0, 0, 30);

            try
            {
                HttpResponseMessage response = null;


                // Create request body
                string body = JsonConvert.SerializeObject(request, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                int retryCount = 0;

                while (retryCount <= MAX_RETRYS)
                {
                    using (var hrm = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        /* Headers for the request */
                        hrm.Headers.Add("X-Vault-Session", sessionContextProvider.AuthContext.RestApiParams.SecurityToken);
                        hrm.Headers.Add("X-Vault-Endpoint", sessionContextProvider.AuthContext.RestApiParams.XVaultEndPoint);
                        hrm.Headers.Add("capabilityLevel", "3");
                        /* Add the body to the request */
                        hrm.Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");

                        bool retry = false;
                        try
                        {
                            response = await client.SendAsync(hrm);
                            // A null response or a non-success status schedules a retry. A
                            // successful response ends the loop, with an extra log line if it came
                            // after a failure.
                            if (response == null || !response.IsSuccessStatusCode)
                            {
                                if (response != null)
                                    this._logger.Error($"retry {retryCount} for connection error", false);
                                retry = true;
                            }
                            else if (retryCount >= 1)
                            {
                                _logger.Info("Retry successful.");
                                break;
                            }
                            else
                                break;
                        }
                        catch (Exception ex)
                        {
                            string innerExceptionMessage = ex.InnerException == null ?
                                string.Empty : string.Format("InnerExceptionMessage: {0}", ex.InnerException.Message);
                            _logger.Error($"Communication Error During getCDNAuth. {innerExceptionMessage}");
                            retry = true;
                        }

                        if (retry)
                        {
                            // After the sixth failed attempt retryCount reaches 6 and the loop
                            // ends, and the check below then handles the failure.
                            retryCount++;
                            client.CancelPendingRequests();
                            await Task.Delay(1000);
                        }
                    }
                }

                if (response == null || !response.IsSuccessStatusCode)
                {
                    var errorResponse = response == null ? "No response received" : $"Response status code: {(int)response.StatusCode}";
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog("CLM Content Download", "Failed to fetch CDN Auth Token", string.Empty, errorResponse , null, null, null, null);
                    return new GetCDNAuthResponse();
                }

                try
                {
                    using (var dataStream = await response.Content.ReadAsStreamAsync())
                    {
                        using (StreamReader dataReader = new StreamReader(dataStream, System.Text.Encoding.UTF8))
                        {
                            string responseContent = await dataReader.ReadToEndAsync();

                            var authResponse = JsonConvert.DeserializeObject<GetCDNAuthResponse>(responseContent);

                            if (altCDN.IsAlternateCdnEnabled)
                            {
                                // A missing static base URL clears CName and throws away the whole
                                // reply, so none of its keys are applied.
                                if (string.IsNullOrEmpty(authResponse?.BaseUrlParamMap?.StaticBaseURL))
                                {
                                    altCDN.CName = null;
                                    _logger.Error($"Error getting CDN Auth tokens - {ConstantsAPI.FLD_USER_ALTERNATE_CDN}: {altCDN.AlternateCDN}");
                                    return new GetCDNAuthResponse();
                                }
                                else
                                {
                                    altCDN.CName = authResponse.BaseUrlParamMap.StaticBaseURL;
                                }
                            }
                            return authResponse;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Read or parse errors end up at the empty response returned at the end.
                    _logger.Error("ErrorProcessing CDN auth JSON");
                    _logger.Error(ex);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("ErrorProcessing CDN auth JSON");
                _logger.Error(ex);
            }

            return new GetCDNAuthResponse();
        }
    }
}
