/*
 * Sends one activity-log line per call as a plain-text POST to the session's REST API, retrying on
 * failure. The public UploadLog overloads build a ;;-delimited record from session, user-settings
 * and caller values. Inside Task.Run, a request factory then builds a fresh authenticated request
 * for each attempt from one buffered copy of that record. Server errors, null responses and send
 * exceptions are retried after a fixed pause, while any other non-success status ends the upload.
 * The result is true only when a success status arrives and the body contains SUCCESS; the request
 * URL and retry counter are instance fields that each upload resets.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Constants.Net;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.ValroNor.Contracts;
using Tortenex.CrmDesktop.ValroNor.Entities;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using SeltaVo.Helpers;
using SeltaVo.Repository;
using SeltaVo.Service;

namespace MelneDor.Common.Applications.Services
{
    public class EngageLogUploadService : IEngageLogUploadService
    {
        /// <summary>
        /// Maximum number of retries after the first send, so one upload makes at most 6 attempts
        /// (counter values 0 through 5).
        /// </summary>
        private const int RetryCount = 5;
        /// <summary>
        /// Set in UploadLog before the request factory runs, because the factory reads it when it
        /// builds each attempt's request.
        /// </summary>
        private string _requestUrl;
        /// <summary>
        /// Reset to 0 at the start of every upload and incremented once per retried attempt; the
        /// retry loop's exit depends on it.
        /// </summary>
        private int _retryCount;

        private readonly SessionContextProvider _SessionContextProvider;
        private readonly ILogWrapper _logger;
        private readonly IUserInfoProvider _userInfoProvider;

        public EngageLogUploadService(ILogWrapper logger, SessionContextProvider sessionContextProvider, IUserInfoProvider userInfoProvider)
        {
            _logger = logger.ThrowIfNull();
            _SessionContextProvider = sessionContextProvider.ThrowIfNull();
            _userInfoProvider = userInfoProvider.ThrowIfNull();
        }

        /// <summary>
        /// Builds an authenticated request from the current session's REST parameters with no null
        /// checks, so callers must first confirm that an auth context and security token exist, as
        /// UploadLog does.
        /// </summary>
        private HttpRequestMessage ConstructRestApiRequestFromUrl(HttpMethod method, string url)
        {
            string securityToken = _SessionContextProvider.AuthContext.RestApiParams.SecurityToken;
            HttpRequestMessage restApiRequest = new HttpRequestMessage(method, url);

            string xvaultEndpoint = _SessionContextProvider.AuthContext.RestApiParams.XVaultEndPoint;

            StringBuilder authString = new StringBuilder();
            string restApiUsername = _SessionContextProvider.AuthContext.RestApiParams.VaultUsername;
            // Turns a URL-encoded at sign back into '@' before building the Basic credential, e.g.
            // "user%40host" becomes "user@host", followed by a fixed password part.
            authString.Append(restApiUsername.Replace("%40", "@")).Append(":pwDoesntMatter");
            // Base64 of the UTF-8 "username:password" string, as the HTTP Basic scheme expects.
            string authorization = Convert.ToBase64String(new UTF8Encoding().GetBytes(authString.ToString()));

            restApiRequest.Headers.Add("X-Vault-Session", securityToken);
            restApiRequest.Headers.Add("X-Vault-Endpoint", xvaultEndpoint);
            restApiRequest.Headers.Add("Authorization", "Basic " + authorization);
            restApiRequest.Headers.Add("capabilityLevel", "3");
            
            return restApiRequest;
        }

        /// <summary>
        /// Writes the record into reqStream once and flushes it, so the bytes are in the buffer
        /// before any attempt copies them.
        /// </summary>
        private Func<MemoryStream, HttpRequestMessage> CreateRequestMessageAsPlainText(string logContent, Stream reqStream, StreamWriter streamWriter)
        {
            streamWriter.Write(logContent);
            streamWriter.Flush();

            // Returns a factory rather than a single request because HttpClient refuses to send
            // the same request message twice, so each retry needs a new one.
            return (contentStream) =>
            {
                var hrm = ConstructRestApiRequestFromUrl(HttpMethod.Post, _requestUrl);
                // CopyTo reads from reqStream's current position, which is why the caller rewinds
                // reqStream before every attempt.
                reqStream.CopyTo(contentStream);
                // Rewinds the fresh copy so that StreamContent sends it from the first byte and
                // Length gives the full size.
                contentStream.Seek(0, SeekOrigin.Begin);
                hrm.Content = new StreamContent(contentStream);
                hrm.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                hrm.Content.Headers.ContentLength = contentStream.Length;

                return hrm;
            };
        }

        /// <summary>
        /// Treats only 5xx statuses as retryable: 503 gives true, while 429 or 404 give false and
        /// end the upload.
        /// </summary>
        private bool IsRetryError(int statusCode)
        {
            if (statusCode >= (int)HttpStatusCode.InternalServerError && statusCode <= 599)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Any status from 300 upward counts as an error, e.g. 302 or 404; a status of 0 (no
        /// response) does not.
        /// </summary>
        private bool IsStatusError(int statusCode)
        {
            if (statusCode > 299)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Upload log to the hosted engage vault
        /// </summary>
        public async Task<bool> UploadLog(EngageLogMessageType logMessageType, string param1 = null, string param2 = null,
            string param3 = null, string param4 = null, string param5 = null, string callId = null)
        {
            // The process field is the run's execution Guid and the description is the enum
            // member's name; callId is passed on in the objectName position.
            var process = RunTimeInfo.ExecutionGuid.ToString();
            var description = logMessageType.ToString();

            return await UploadLog(process, description, param1, param2, param3, param4, param5, callId);
        }

        /// <summary>
        /// overload that takes two string params to be added as the description. Called from legacy/3rd party functions.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UploadLog(string process, string description, string param1 = null, string param2 = null, string param3 = null, string param4 = null, string param5 = null, string objectName = null)
        {
            // Runs on a pool thread; every path inside the lambda, including exceptions, returns a
            // bool instead of throwing.
            return await Task.Run(async () =>
            {
                // Without an auth context or security token no request can be built, so the upload
                // is skipped and false is returned.
                if (_SessionContextProvider == null || _SessionContextProvider.AuthContext is null || string.IsNullOrEmpty(_SessionContextProvider.AuthContext.RestApiParams?.SecurityToken))
                {
                    return false;
                }

                _retryCount = 0;//Reset
                HttpResponseMessage response = null;
                bool hasSuccessResponse = false;
                // Shared client instance, which this method never disposes; only each attempt's
                // response is released.
                HttpClientWithProxyCredentials client = HttpClientInstanceAuto.Instance;
                try
                {
                    var messageStringBuilder = new StringBuilder();
                    string delimiter = ";;";

                    var currentDateTime = DateTime.Now;
                    var currentDateTimeInUtc = currentDateTime.ToUniversalTime();

                    //Calculating System.DateTime.Ticks by converting to Unix Epoch timestamp in milliseconds as it is easier to handle in our log file
                    var epoochTimeStampInMillisecs = ((currentDateTimeInUtc.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond);

                    var vaultUserName = _SessionContextProvider.AuthContext?.RestApiParams?.VaultUsername;
                    string vaultUserId = _SessionContextProvider.AuthContext?.VaultUserId;
                    string appVersion = $"{Assembly.GetEntryAssembly().GetName().Name} {Assembly.GetEntryAssembly().GetName().Version}";
                    string hostedVaultId = _SessionContextProvider.AuthContext?.VaultId;
                    string tenantId = _userInfoProvider.Settings?.TenantId;
                    
                    // Record layout is a newline followed by 14 fields, each ended by ";;":
                    // timestamp, vault id, tenant, user id, user name, app version, process,
                    // object name, description and param1 through param5. Null values add nothing,
                    // which leaves an empty field between delimiters.
                    messageStringBuilder.Append("\n");
                    // Milliseconds since the Unix epoch in UTC, e.g. one second after the epoch
                    // gives 1000.
                    messageStringBuilder.Append(epoochTimeStampInMillisecs).Append(delimiter);
                    messageStringBuilder.Append(hostedVaultId).Append(delimiter);
                    messageStringBuilder.Append(tenantId).Append(delimiter);
                    messageStringBuilder.Append(vaultUserId).Append(delimiter);
                    messageStringBuilder.Append(vaultUserName).Append(delimiter);
                    messageStringBuilder.Append(appVersion).Append(delimiter);
                    messageStringBuilder.Append(process).Append(delimiter);
                    messageStringBuilder.Append(objectName).Append(delimiter);
                    messageStringBuilder.Append(description).Append(delimiter);
                    messageStringBuilder.Append(param1).Append(delimiter);
                    messageStringBuilder.Append(param2).Append(delimiter);
                    messageStringBuilder.Append(param3).Append(delimiter);
                    messageStringBuilder.Append(param4).Append(delimiter);
                    messageStringBuilder.Append(param5).Append(delimiter);

                    var message = messageStringBuilder.ToString();

                    using (var reqStream = new MemoryStream())
                    using (var streamWriter = new StreamWriter(reqStream))
                    {
                        // Must be assigned before requestMessageFunc is first invoked, because the
                        // factory builds each request from this field.
                        _requestUrl = string.Concat(_SessionContextProvider.AuthContext.RestApiParams.BaseApiAddress, "/api/v2/transactions/log/activity");

                        var requestMessageFunc = CreateRequestMessageAsPlainText(message, reqStream, streamWriter);
                        while (_retryCount <= RetryCount)
                        {
                            // Rewinds the buffered record; otherwise the second attempt's CopyTo
                            // would start at the end of the buffer and send an empty body.
                            reqStream.Seek(0, SeekOrigin.Begin);

                            var statusCode = 0;
                            var retry = false;
                            // A new content stream per attempt is disposed together with that
                            // attempt's request at the end of the using block.
                            using (var contentStream = new MemoryStream())
                            using (var hrm = requestMessageFunc(contentStream))
                            {
                                try
                                {
                                    hrm.Headers.Add("device", "winmodern");
                                    response = await client.SendAsync(hrm);
                                    if (response != null)
                                    {
                                        statusCode = (int)response.StatusCode;
                                        if (response.IsSuccessStatusCode)
                                        {
                                            // A success is logged only when it needed at least one
                                            // retry; first-try successes stay silent.
                                            if (_retryCount >= 1)
                                            {
                                                _logger.Info("Upload Engage Host Log Successfully!");
                                            }
                                            // Leaves the loop with response still alive so that
                                            // its body can be read below.
                                            break;
                                        }//handle retry error
                                        else if (IsRetryError(statusCode))
                                        {
                                            _logger.Error("Upload Enagage Host Log Response Http response " + statusCode, false);
                                            retry = true;
                                        }
                                    }
                                    else
                                    {
                                        // A null response is treated as retryable, and statusCode
                                        // stays 0.
                                        retry = true;
                                    }
                                }
                                catch (Exception ex)//handle exception from server
                                {
                                    // Send failures such as timeouts or connection errors are
                                    // logged and retried, with statusCode left at 0.
                                    _logger.Error("Bad Session:" + ex?.ToString(), false);
                                    retry = true;
                                }
                                // Retries while the counter is below 5. With a failure on every
                                // attempt, the counter runs 0 to 5 and the sixth failure falls
                                // through to the else branch.
                                if (retry && _retryCount < RetryCount)
                                {
                                    _retryCount++;
                                    // Releases only this attempt's response; other requests on
                                    // the shared client are left running.
                                    response?.Dispose();
                                    // Pauses the worker thread for 5 seconds, so a fully failing
                                    // upload sleeps for 25 seconds in total across its five
                                    // retries.
                                    System.Threading.Thread.Sleep(5000);
                                    continue;
                                }
                                else
                                {
                                    // statusCode 0 from an exception or a null response is not
                                    // logged again here; 4xx statuses and exhausted 5xx retries
                                    // are.
                                    if (IsStatusError(statusCode))
                                    {
                                        _logger.Error("Upload Engage Host Log Response Http response " + statusCode, false);
                                    }

                                    // Reached only without a success status, so this always
                                    // returns false; the outer finally still disposes the last
                                    // response.
                                    return hasSuccessResponse;
                                }
                            }
                        }
                    }
                    // Reached only after a success status broke the loop, so response is non-null
                    // here.
                    Stream dataStream = null;
                    try
                    {
                        //read the response
                        dataStream = await response.Content.ReadAsStreamAsync();

                        // A gzip-encoded body is wrapped for decompression, and leaveOpen keeps
                        // the underlying response stream for the response's own disposal in the
                        // outer finally.
                        if (response.Content.Headers.ContentEncoding.Contains("gzip"))
                        {
                            dataStream = new GZipStream(dataStream, CompressionMode.Decompress, leaveOpen: true);
                        }

                        using (var sr = new StreamReader(dataStream))
                        {
                            string responseString = await sr.ReadToEndAsync();

                            // A 2xx response counts as success only if the body contains "SUCCESS"
                            // somewhere (case-sensitive); otherwise the upload returns false.
                            if (responseString.IndexOf("SUCCESS") != -1)
                                hasSuccessResponse = true;
                        }
                    }
                    catch (Exception ex)//handle exception from server
                    {
                        _logger.Error("Upload Engage Host Activity Log Error: " + ex?.ToString(), false);
                    }
                    finally
                    {
                        if (dataStream != null)
                        {
                            dataStream.Dispose();
                        }
                    }
                }
                catch (HttpRequestException ex)
                {
                    // Every exception type ends the upload with false after logging; the separate
                    // catches differ only in which type they match.
                    _logger.Error("Upload Engage Host Activity Log Error: " + ex?.ToString(), false);
                    return false;
                }
                catch (ProtocolViolationException ex)
                {
                    _logger.Error("Upload Engage Host Activity Log Error: " + ex?.ToString(), false);
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.Error("Upload Engage Host Activity Log Error: " + ex?.ToString(), false);
                    return false;
                }
                finally
                {
                    // Runs on every exit path, including the early return from the retry loop, so
                    // the last response is always released here.
                    if (response != null)
                    {
                        response.Dispose();//release resource as soon as possible
                    }
                }
                // True only when a 2xx status was received and its body held "SUCCESS"; a body
                // read failure leaves it false.
                return hasSuccessResponse;
            });
        }
    }
}
