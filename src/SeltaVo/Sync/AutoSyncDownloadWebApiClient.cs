/*
 * Fetches auto-sync data-feed records from the sync REST service and manages the device id that
 * every feed request must carry. GetDataFeedAsync first gets the id through GetDeviceIDAsync. That
 * method returns the in-memory _deviceId, else the id stored in the metadata DB for the current
 * org and user, else a new id from RegisterAndGetDeviceIDAsync, which can retry. Id lookups and
 * registrations are serialized by _registrationLock. When the feed answers 400 with the
 * re-registration message, the client forces a fresh registration so that later feed calls use the
 * new id.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SeltaVo.Auth;
using SeltaVo.Service;
using CommonServiceLocator;
using System.Net.Http.Headers;

namespace SeltaVo.Sync
{
    public class AutoSyncDownloadWebApiClient: IAutoSyncDownloadWebApiClient
    {
        /// <summary>
        /// Matched against the "message" field of a 400 response body, after trimming and ignoring
        /// case; a match triggers a forced device re-registration.
        /// </summary>
        public const string ReregistrationRequiredResponse = "Re-registration required.";

        readonly ICommFuncCallerEx _commFuncCaller;
        readonly IAuthLogger _logger;
        readonly IActivityLogWrapper _activityLogWrapper;

        /// <summary>
        /// Cached device id. Empty or whitespace means no id is known, so GetDeviceIDAsync consults
        /// the DB and then the registration endpoint.
        /// </summary>
        private string _deviceId = "";
        /// <summary>
        /// Held for the whole of GetDeviceIDAsync, including any network registration. A second
        /// caller waits and then finds the id already cached instead of registering again.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Features.AsyncLock _registrationLock = new Tortenex.CrmDesktop.Common.Features.AsyncLock();

        /// <summary>
        /// Optional handler factory. When it is set, each request builds a new HttpClient over a
        /// fresh handler; when it is null, the shared HttpClientInstanceAuto.Instance is used.
        /// </summary>
        readonly Func<HttpMessageHandler>? _httpMessageHandlerFunc;

        public AutoSyncDownloadWebApiClient(ICommFuncCallerEx commFuncCaller,
            IAuthLogger logger, IActivityLogWrapper activityLogWrapper)
            : this(commFuncCaller, logger, activityLogWrapper, null!)
        {
        }

        public AutoSyncDownloadWebApiClient(ICommFuncCallerEx commFuncCaller,
            IAuthLogger logger, IActivityLogWrapper activityLogWrapper, Func<HttpMessageHandler> httpMessageHandlerFunc)
        {
            _commFuncCaller = commFuncCaller;
            _logger = logger;
            _activityLogWrapper = activityLogWrapper;

            _httpMessageHandlerFunc = httpMessageHandlerFunc;
        }

        /// <summary>
        /// Returns the server's JSON body deserialized, with StatusCode set, even for non-success
        /// statuses. Without a device id it returns a fail response and sends nothing. If any step
        /// throws, it returns a fail response that carries the status when one was received.
        /// </summary>
        public async Task<AutoSyncDownloadResponse> GetDataFeedAsync(long? lastEventId = null, CancellationToken cancelToken = default)
        {
            var baseUrl = _commFuncCaller.GetRestApiBaseUrl();
            // Without lastEventId the whole feed is requested; with lastEventId = 42 the URI ends
            // in /api/v1/transactions/records?lastEventId=42.
            var requestUri = lastEventId == null ? $"{baseUrl}/api/v1/transactions/records" : $"{baseUrl}/api/v1/transactions/records?lastEventId={lastEventId.Value}";
            // forceRefresh is false here, so a cached or stored id is reused and a registration
            // happens only if neither exists.
            var deviceId = await GetDeviceIDAsync(true, true, false, cancelToken);
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return AutoSyncDownloadResponse.CreateFail();
            }

            AutoSyncDownloadResponse retValue = null!;
            HttpStatusCode? httpStatusCode = null;
            string? jsonText = null;
            try
            {
                using (HttpRequestMessage hrm = new HttpRequestMessage(HttpMethod.Get, requestUri))
                {
                    var authProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Auth.IAuthProvider>();

                    hrm.Headers.Add("X-Vault-Session", authProvider.SessionId);
                    hrm.Headers.Add("X-Vault-Endpoint", authProvider.Vault?.XVaultEndPoint);
                    hrm.Headers.Add("device", "winmodern__v");
                    hrm.Headers.Add("deviceId", deviceId);
                    hrm.Headers.Add("softwareVersion", _commFuncCaller.Version);
                    hrm.Headers.Add("capabilityLevel", "3");

                    var content = new StringContent(string.Empty);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    hrm.Content = content;

                    HttpClient httpClient = _httpMessageHandlerFunc != null ? new HttpClient(_httpMessageHandlerFunc()) : HttpClientInstanceAuto.Instance;

                    using (HttpResponseMessage response = await httpClient.SendAsync(hrm, cancelToken))
                    {
                        if (response != null)
                        {
                            httpStatusCode = response.StatusCode;
                            using (System.IO.Stream dataStream = await response.Content.ReadAsStreamAsync())
                            using (System.IO.StreamReader dataReader = new System.IO.StreamReader(dataStream, Encoding.UTF8))
                            {
                                jsonText = await dataReader.ReadToEndAsync();

                                // The body is parsed before the status is checked. A non-JSON body
                                // on any status throws here and ends in the catch, where the
                                // captured status is kept.
                                var json = JObject.Parse(jsonText);
                                retValue = json.ToObject<AutoSyncDownloadResponse>();
                                retValue.StatusCode = httpStatusCode;

                                if (!response.IsSuccessStatusCode)
                                {
                                    if (response.StatusCode == HttpStatusCode.BadRequest)
                                    {
                                        // Only a 400 whose body message matches
                                        // ReregistrationRequiredResponse re-registers. This call
                                        // still logs and returns the failed response, and the new
                                        // id is cached for later calls.
                                        if (await ResponseIndicatesRegistrationRequired(response))
                                        {
                                            ActivityLog.updateActionLog("SyncError", nameof(AutoSyncDownloadWebApiClient), "Sync server requires device ID re-registration. Requesting new device ID...");
                                            // forceRefresh clears the cache and skips the DB read,
                                            // so the server issues a new id, and writeToDB true
                                            // makes it replace the stored one.
                                            deviceId = await GetDeviceIDAsync(true, true, true);
                                        }
                                    }

                                    _logger.Critical("GET from Data Feed failed", jsonText);
                                    _activityLogWrapper.WriteToActivityLog("SyncError", nameof(AutoSyncDownloadWebApiClient), "GET from Data Feed failed. Server response: " + jsonText);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If the failure came before any response arrived, httpStatusCode is still null
                // and the fail response carries no status.
                retValue = httpStatusCode == null ? AutoSyncDownloadResponse.CreateFail() : AutoSyncDownloadResponse.CreateFail(httpStatusCode.Value);
                _logger.WriteException(nameof(GetDataFeedAsync), ex);
                _activityLogWrapper.WriteToActivityLog("SyncError", nameof(AutoSyncDownloadWebApiClient), "GET from Data Feed failed. Server response: " + jsonText);
            }
            return retValue;
        }

        /// <summary>
        /// This method will get the auto sync device id either from db if its already there or server if requested. for performance pupose once we have it we would set it in the _deviceId.
        /// </summary> 
        /// <param name="writeToDB"> Specify false to fetch new device ID without overwriting the current one stored in DB. </param>
        public async Task<string> GetDeviceIDAsync(bool writeToDB = true, bool retryOnFailure = true, bool forceRefresh = false, CancellationToken cancelToken = default)
        {
            // Lookup order is cached id, then the DB value for OrgId and UserId, then a new
            // registration. forceRefresh skips both the cache and the DB. writeToDB only decides
            // whether a newly registered id is saved; it is cached either way.
            using var releaser = await _registrationLock.LockAsync();
            if (forceRefresh)
            {
                ClearCache();
            }
            if (string.IsNullOrWhiteSpace(_deviceId))
            {
                var metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();
                if (!forceRefresh)
                {
                    _deviceId = metadataDbService.GetAutoSyncDeviceId(_commFuncCaller.OrgId, _commFuncCaller.UserId);
                }
                if (string.IsNullOrWhiteSpace(_deviceId))
                {
                    // If registration yields no id, nothing is saved and the empty string is
                    // returned, which GetDataFeedAsync treats as failure.
                    await RegisterAndGetDeviceIDAsync(cancelToken, retryOnFailure).ConfigureAwait(false);
                    if (!string.IsNullOrWhiteSpace(_deviceId))
                    {
                        if (writeToDB)
                        {
                            metadataDbService.SaveAutoSyncDeviceId(_commFuncCaller.OrgId, _commFuncCaller.UserId, _deviceId);
                        }
                    }
                }
            }
            return _deviceId;
        }

        /// <summary>
        /// Sets _deviceId from the registration response instead of returning it, so callers read
        /// the field afterwards.
        /// </summary>
        private async Task RegisterAndGetDeviceIDAsync(CancellationToken cancelToken, bool retryOnFailure = true)
        {
            string requestUri = CommFunc.GetRestAPIUrlBase() + "/api/v1/transactions/devices";
            int retryCount = 0;
            bool retryNeeded = retryOnFailure;
            // Attempts run with retryCount from 0 to numberOfRetries inclusive, and a failed
            // attempt is followed by a 5 second wait. With RetryCount 3 that allows up to four
            // attempts. With retryOnFailure false, retryNeeded starts false and the loop stops
            // after one attempt.
            var numberOfRetries = retryOnFailure ? _commFuncCaller.RetryCount : 0;
            while (retryCount <= numberOfRetries)
            {
                try
                {
                    using (HttpRequestMessage hrm = new HttpRequestMessage(HttpMethod.Post, requestUri))
                    {

                        var authProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Auth.IAuthProvider>();

                        hrm.Headers.Add("X-Vault-Session", authProvider.SessionId);
                        hrm.Headers.Add("X-Vault-Endpoint", authProvider.Vault?.XVaultEndPoint);
                        hrm.Headers.Add("softwareVersion", _commFuncCaller.Version);
                        hrm.Headers.Add("device", "winmodern__v");
                        hrm.Headers.Add("capabilityLevel", "3");
                        // The body names the device type, and a successful response is accepted
                        // only if its data echoes that same type.
                        JObject requestBody = new JObject
                        {
                            { "deviceType", "winmodern__v" }
                        };
                        var content = new StringContent(requestBody.ToString());
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        hrm.Content = content;

                        HttpClient httpClient = _httpMessageHandlerFunc != null ? new HttpClient(_httpMessageHandlerFunc()) : HttpClientInstanceAuto.Instance;

                        using (HttpResponseMessage response = await httpClient.SendAsync(hrm, cancelToken))
                        {
                            if (response != null)
                            {
                                using (System.IO.Stream dataStream = await response.Content.ReadAsStreamAsync())
                                using (System.IO.StreamReader dataReader = new System.IO.StreamReader(dataStream, Encoding.UTF8))
                                {

                                    var jsonText = await dataReader.ReadToEndAsync();
                                    if (response.IsSuccessStatusCode)
                                    {
                                        var json = JObject.Parse(jsonText);
                                        // Any success status ends the retries. If the data has no
                                        // matching id, _deviceId stays empty.
                                        retryNeeded = false;
                                        if (retryCount >= 1)
                                        {
                                            _activityLogWrapper.WriteToActivityLog("AutoSync", nameof(AutoSyncDownloadWebApiClient), "Retry successful for DeviceID registration", retryCount.ToString());
                                        }

                                        var data = json["data"];
                                        if (data is not null && data.HasValues)
                                        {
                                            if (data["deviceType"]?.ToString() == "winmodern__v")
                                            {
                                                _deviceId = data["id"]!.ToString();
                                                _activityLogWrapper.WriteToActivityLog("AutoSync", nameof(AutoSyncDownloadWebApiClient), "Device Registration Successful. Device ID = " + _deviceId);
                                                break;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        if (response.StatusCode == HttpStatusCode.NotFound)
                                        {
                                            // A 404 sets the caller's StopDownloadDataFeed flag,
                                            // but the attempt still counts as failed and is
                                            // retried while retries remain.
                                            _commFuncCaller.StopDownloadDataFeed = true;
                                        }
                                        _logger.Critical("Failed to get deviceID from Sync server", jsonText);
                                        _activityLogWrapper.WriteToActivityLog("SyncError", nameof(AutoSyncDownloadWebApiClient), "Failed to get deviceID from Sync server. Server response: " + jsonText);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.WriteException(nameof(RegisterAndGetDeviceIDAsync), ex);
                    // An exception after cancellation ends the loop. Any other exception falls
                    // through to the retry check, like a failed status.
                    if (cancelToken.IsCancellationRequested)
                    {
                        break;
                    }
                }
                if (!retryNeeded)
                {
                    break;
                }
                else
                {
                    await Task.Delay(5000);
                    retryCount++;
                }
            }
        }

        /// <summary>
        /// Returns true only when the body is a JSON object whose trimmed "message" equals
        /// ReregistrationRequiredResponse, ignoring case. A body that is not a JSON object makes
        /// JObject.Parse throw, which GetDataFeedAsync's catch absorbs.
        /// </summary>
        public static async Task<bool> ResponseIndicatesRegistrationRequired(HttpResponseMessage response)
        {
            var content = await response.Content.ReadAsStringAsync();
            var json = JObject.Parse(content);
            return json.TryGetValue("message", out var message)
                && string.Equals(message.ToString()?.Trim(),
                                 ReregistrationRequiredResponse,
                                 StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Clears only the in-memory id. The DB copy stays, so the next GetDeviceIDAsync without
        /// forceRefresh reloads it from there.
        /// </summary>
        public void ClearCache()
        {
            _deviceId = string.Empty;
        }
    }
}
