/*
 * Sends REST calls to the vault service with retries and turns the replies into typed models, JSON
 * arrays, temp files or strings with headers. Each public-facing retry method follows the same
 * loop. It checks the session token and tries to re-authenticate if the token is empty. It builds
 * a fresh HttpClient from the session's RestApiParams, runs the caller's request delegate, and
 * decodes gzip bodies when needed. On failure it asks CanRetry whether to try again. Failed
 * attempts wait 10 seconds, and the loop stops after maxRetryCount failed attempts. Subclasses
 * supply the request delegate and share the session provider, logger, handler, feature flags and
 * MeetingUUID across all calls.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Infrastructure.Helpers;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Parameters;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Threading;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Service;


namespace MelneDor.HostApp.Applications.Services {
    /// <summary>
    /// Base for REST clients: subclasses pass a delegate that issues the actual GET/POST on a
    /// client this class configures, and pick the retry method that matches how they want the body
    /// returned.
    /// </summary>
    public abstract class BaseRestApiClient {
        /// <summary>
        /// Read on every attempt, so a token refreshed by re-authentication between attempts is
        /// picked up by the next client built.
        /// </summary>
        protected readonly SessionContextProvider _SessionContextProvider;
        protected readonly ILogWrapper _logWrapper;
        /// <summary>
        /// When null, CreateHttpClient falls back to HttpClientWithProxyCredentials; otherwise
        /// every client created shares this handler.
        /// </summary>
        private readonly HttpMessageHandler _httpMessageHandler;
        protected readonly IFeatureFlags _featureFlags;
        /// <summary>
        /// Sent as the client-uuid header, but only on requests that go to the v2/v3/v4 path; v1
        /// requests never carry it.
        /// </summary>
        public string MeetingUUID { get; set; }

        /// <summary>
        /// Added to every client's Accept header.
        /// </summary>
        protected readonly string jsonMediaType = "application/json";
        protected const string GZIP = "gzip";

        // For failure case only
        private const string htmlTag = "<html>";
        /// <summary>
        /// Used only by GetErrorMessageFromResponse to pull the title text out of an HTML error
        /// page.
        /// </summary>
        private const string titleTag = "<title>";
        private const string titleEndTag = "</title>";

        /// <summary>
        /// Milliseconds to wait after each failed attempt (10 s), including the last one before the
        /// loop gives up.
        /// </summary>
        private const int RETRY_DELAY = 10000;

        /// <summary>
        /// Only the logger is required; the session provider, handler and feature flags may be null
        /// here, but CreateHttpClient reads the feature flags for v21 and the retry methods read
        /// the session provider.
        /// </summary>
        protected BaseRestApiClient(SessionContextProvider sessionContextProvider, ILogWrapper logWrapper, HttpMessageHandler httpMessageHandler, IFeatureFlags featureFlags) {
            if (logWrapper == null) {
                throw new ArgumentNullException(nameof(logWrapper));
            }

            _SessionContextProvider = sessionContextProvider;
            _logWrapper = logWrapper;
            _httpMessageHandler = httpMessageHandler;
            _featureFlags = featureFlags;
        }

        /// <summary>
        /// Reports only success or failure and ignores the body except for logging. With the
        /// default maxRetryCount of 2, there are at most two attempts, each followed by a 10 s wait
        /// on failure. Unlike the other retry methods, this one neither asks for gzip nor
        /// decompresses the error text.
        /// </summary>
        protected virtual async Task<bool> RetryRequest(RestApiVersion restApiVersion, Func<HttpClient, Task<HttpResponseMessage>> func, int maxRetryCount = 2) {
            int retryCount = 0;
            // retryCount rises only on a retryable failure or an exception; a non-retryable status
            // exits at once, so the loop ends either through a return or after maxRetryCount
            // counted failures.
            do {
                try {
                    // An empty token triggers re-authentication; if that fails, the request is
                    // never sent.
                    if (!await CheckForNullToken(_SessionContextProvider)) {
                        return false;
                    }

                    // A new client is built on each attempt so headers use the current token and
                    // username from the session.
                    var httpClient = CreateHttpClient(_SessionContextProvider.AuthContext.RestApiParams, restApiVersion);
                    var responseMessage = await func(httpClient).ConfigureAwait(false);

                    if (responseMessage.IsSuccessStatusCode) {
                        return true;
                    }

                    // Error bodies are read as plain text only for the log line; the result stays
                    // false.
                    var errorMessage = string.Empty;
                    if (responseMessage.Content != null) {
                        errorMessage = await responseMessage.Content.ReadAsStringAsync();
                    }

                    _logWrapper.Error($"ErrorCode: {responseMessage.StatusCode} ErrorMessage: {errorMessage}");

                    // CanRetry may re-authenticate as a side effect, which is why a 401 is worth
                    // repeating.
                    if (!await CanRetry(responseMessage.StatusCode)) {
                        return false;
                    }

                    retryCount++;
                }
                catch (Exception ex) {
                    retryCount++;
                    _logWrapper.Error($"Retry Count: {retryCount} Error: {ex}");
                }

                // Runs after every counted failure, so with maxRetryCount 2 and two 503 replies
                // the caller waits about 20 s before getting false.
                await Tortenex.CrmDesktop.Common.Threading.TaskEx.Delay(RETRY_DELAY);
            } while (retryCount < maxRetryCount);

            return false;
        }

        /// <summary>
        /// Reads the Json Response (with or without compression) as string and returns a model object.
        /// Useful when the response needs to be read, and single model object needs to be returned.
        /// </summary>
        /// <typeparam name="T">Return type</typeparam>
        /// <param name="restApiVersion">Determines the end point version</param>
        /// <param name="func">The method that is used to fetch Http response</param>
        /// <param name="useBaseApiAddressOnly">default value is false. The full base address must be provided</param>
        /// <param name="maxRetryCount">default value is 2. Determines the maximum attempts in case of error.</param>
        /// <returns>Model object. If there is any exception, then null is returned.</returns>
        protected virtual async Task<T> RetryRequestAsync<T>(RestApiVersion restApiVersion, Func<HttpClient, Task<HttpResponseMessage>> func, bool useBaseApiAddressOnly = false, int maxRetryCount = 2, int timeoutInSeconds = 120, bool useSecurityToken = false, bool includeSoftwareVersionHeader = false) where T : class, new() {
            // A successful non-empty body is deserialized into T, and member errors there are
            // logged and skipped by GetJsonErrorHandler. A failed reply can still yield a T in two
            // cases: it is an async-signature payload, or it is not retryable and produced an
            // error message. That message is synthetic JSON with statusCode fields, deserialized
            // into T, so callers may get a model object that describes an error rather than null.
            int retryCount = 0;
            do {
                try {
                    if (!await CheckForNullToken(_SessionContextProvider)) {
                        return null;
                    }

                    // useSecurityToken switches the Authorization header from Basic credentials to
                    // the raw token, and timeoutInSeconds replaces the 120 s default.
                    var httpClient = CreateHttpClientWithGZipHeader(_SessionContextProvider.AuthContext.RestApiParams, restApiVersion, useBaseApiAddressOnly, timeoutInSeconds, useSecurityToken);

                    // Added per attempt because each attempt gets its own client.
                    if (includeSoftwareVersionHeader) {
                        httpClient.DefaultRequestHeaders.Add("softwareVersion", RunTimeInfo.FormattedVersion);
                    }

                    // Disposed at the end of each attempt, so the response cannot be used after
                    // the loop moves on.
                    using (var responseMessage = await func(httpClient).ConfigureAwait(false)) {
                        if (responseMessage.IsSuccessStatusCode) {
                            string responseJson;
                            if (IsContentCompressed(responseMessage)) {
                                responseJson = await DecompressContentAsStringAsync(responseMessage);
                            }
                            else {
                                responseJson = await responseMessage.Content.ReadAsStringAsync();
                            }

                            // A success status with an empty body is not returned here; it falls
                            // through to the error handling below, where it may be retried or
                            // return null.
                            if (!string.IsNullOrEmpty(responseJson)) {
                                return JsonConvert.DeserializeObject<T>(responseJson, GetJsonErrorHandler<T>());
                            }
                        }

                        // Bodies are decoded the same way as for success, so gzip-encoded error
                        // pages are read as text, not raw bytes.
                        string errorMessage = string.Empty;
                        if (responseMessage.Content != null) {
                            string contentResult;
                            if (IsContentCompressed(responseMessage)) {
                                contentResult = await DecompressContentAsStringAsync(responseMessage);
                            } else {
                                contentResult = await responseMessage.Content.ReadAsStringAsync();
                            }

                            // A reply carrying data.status, data.signinId and data.async is passed
                            // to the caller as a normal result even though the status is not a
                            // success. It is deserialized without the lenient error settings.
                            if (IsAsyncSignatureResponse(contentResult)) {
                                return JsonConvert.DeserializeObject<T>(contentResult);
                            }

                            errorMessage = GetErrorMessageFromResponse(contentResult, responseMessage);
                        }
                        else {
                            _logWrapper.Error($"ErrorCode: {responseMessage.StatusCode} ");
                        }

                        // For a non-retryable status such as 400 or 404, the built error JSON
                        // becomes the return value; only an empty message gives null.
                        if (!await CanRetry(responseMessage.StatusCode)) {
                            if (string.IsNullOrEmpty(errorMessage)) {
                                return null;
                            }
                            else {
                                // Deserializes the built error JSON, for example
                                // {"statusCode":"NotFound","statusCodeInt":"404",...}, into T, so
                                // T must accept or ignore those fields.
                                return JsonConvert.DeserializeObject<T>(errorMessage);
                            }
                        }

                        retryCount++;
                    }
                }
                catch (Exception ex) {
                    retryCount++;
                    _logWrapper.Error($"Retry Count: {retryCount} Error: {ex}");
                }

                // Reached after exceptions as well as retryable statuses, so a timeout also costs
                // a further 10 s before the next attempt.
                await Tortenex.CrmDesktop.Common.Threading.TaskEx.Delay(RETRY_DELAY);
            } while (retryCount < maxRetryCount);

            return null;
        }

        /// <summary>
        /// Reads the Json Response (with or without compression) as string and returns it together with the response headers.
        /// </summary>
        /// <typeparam name="T">Return type</typeparam>
        /// <param name="restApiVersion">Determines the end point version</param>
        /// <param name="func">The method that is used to fetch Http response</param>
        /// <param name="maxRetryCount">default value is 2. Determines the maximum attempts in case of error.</param>
        /// <returns>Response with headers. If there is any exception, then null is returned.</returns>
        protected virtual async Task<ResponseWithHeaders> RetryRequestWithHeadersAsync<T>(RestApiVersion restApiVersion, Func<HttpClient, Task<HttpResponseMessage>> func, int maxRetryCount = 2) where T : class, new() {
            // Unlike RetryRequestAsync, this method returns the body as a raw string rather than a
            // model, and it uses the default timeout and Basic authorization. The response headers
            // are copied into a dictionary before the body is read, so they can be returned on
            // both success and non-retryable failure.
            int retryCount = 0;
            do {
                try {
                    if (!await CheckForNullToken(_SessionContextProvider)) {
                        return null;
                    }

                    var httpClient = CreateHttpClientWithGZipHeader(_SessionContextProvider.AuthContext.RestApiParams, restApiVersion);

                    using (var responseMessage = await func(httpClient).ConfigureAwait(false)) {
                        // A failure while copying headers is only logged; the result then carries
                        // null Headers instead of failing the attempt.
                        Dictionary<string, IEnumerable<string>> headers = null;
                        try {
                            headers = responseMessage.Headers?.ToDictionary(x => x.Key, x => x.Value);
                        } catch(Exception ex) {
                            _logWrapper.Error(ex);
                        }

                        // On success the response string is returned even when it is empty; there
                        // is no fall-through to error handling here.
                        if (responseMessage.IsSuccessStatusCode) {
                            var responseWithHeaders = new ResponseWithHeaders() {
                                Headers = headers,
                                response = string.Empty
                            };
                            if (IsContentCompressed(responseMessage)) {
                                responseWithHeaders.response = await DecompressContentAsStringAsync(responseMessage);
                            } else {
                                responseWithHeaders.response = await responseMessage.Content.ReadAsStringAsync();
                            }

                            return responseWithHeaders;
                        }

                        string errorMessage = string.Empty;
                        if (responseMessage.Content != null) {
                            if (IsContentCompressed(responseMessage)) {
                                errorMessage = await DecompressContentAsStringAsync(responseMessage);
                            } else {
                                errorMessage = await responseMessage.Content.ReadAsStringAsync();
                            }
                            _logWrapper.Error($"ErrorCode: {responseMessage.StatusCode} ErrorMessage: {errorMessage}");
                        }
                        else {
                            _logWrapper.Error($"ErrorCode: {responseMessage.StatusCode} ");
                        }

                        // A non-retryable failure with a body returns that body rewritten by
                        // GetErrorMessageFromResponse; an empty body returns null.
                        if (!await CanRetry(responseMessage.StatusCode)) {
                            if (string.IsNullOrEmpty(errorMessage)) {
                                return null;
                            }
                            else {
                                return new ResponseWithHeaders() {
                                    Headers = headers,
                                    response = GetErrorMessageFromResponse(errorMessage, responseMessage)
                                };
                            }
                        }

                        // Headers are cleared before the next attempt so the returned dictionary
                        // always belongs to the response that produced the result.
                        retryCount++;
                        headers = null;
                    }
                }
                catch (Exception ex) {
                    retryCount++;
                    _logWrapper.Error($"Retry Count: {retryCount} Error: {ex}");
                }

                await Tortenex.CrmDesktop.Common.Threading.TaskEx.Delay(RETRY_DELAY);
            } while (retryCount < maxRetryCount);

            return null;
        }

        /// <summary>
        /// Loads a JArray into memory from the stream and then returns it. Note that this function should only be used
        /// to read JSON responses which has a list of objects enclosed in a data element i.e. {"data": [ ... ] }.
        /// </summary>
        /// <param name="restApiVersion">Determines the end point version</param>
        /// <param name="func">The method that is used to fetch Http response</param>
        /// <param name="useBaseApiAddressOnly">default value is false. The full base address must be provided</param>
        /// <param name="maxRetryCount">default value is 2. Determines the maximum attempts in case of error.</param>
        /// <returns>A JArray object. If there is any exception, then null is returned.</returns>
        protected virtual async Task<JArray> RetryRequestDataArrayStreamAsync(RestApiVersion restApiVersion, Func<HttpClient, Task<HttpResponseMessage>> func, bool useBaseApiAddressOnly = false, int maxRetryCount = 2) {
            // Only the success path reads the body; failures are not logged here except through
            // exceptions.
            int retryCount = 0;
            do {
                try {
                    if (!await CheckForNullToken(_SessionContextProvider)) {
                        return null;
                    }
                    var httpClient = CreateHttpClientWithGZipHeader(_SessionContextProvider.AuthContext.RestApiParams, restApiVersion, useBaseApiAddressOnly);

                    using (var responseMessage = await func(httpClient).ConfigureAwait(false)) {
                        if (responseMessage.IsSuccessStatusCode) {
                            // The body is streamed, and gzip content is first decompressed fully
                            // into a MemoryStream before parsing, so the whole decoded payload is
                            // held in memory.
                            using (var streamReadFromResponse = await responseMessage.Content.ReadAsStreamAsync()) {
                                if (IsContentCompressed(responseMessage)) {
                                    using (var decompressed = await DecompressStream(streamReadFromResponse)) {
                                        return await ReadJArrayFromStream(decompressed);
                                    }
                                }
                                return await ReadJArrayFromStream(streamReadFromResponse);
                            }
                        }
                        else {
                            // Non-retryable statuses return null immediately, with no error body
                            // read.
                            if (!await CanRetry(responseMessage.StatusCode)) {
                                return null;
                            }
                            retryCount++;
                        }
                    }
                }
                catch (Exception ex) {
                    retryCount++;
                    _logWrapper.Error($"Retry Count: {retryCount} Error: {ex}");
                }
                await Tortenex.CrmDesktop.Common.Threading.TaskEx.Delay(RETRY_DELAY);
            } while (retryCount < maxRetryCount);

            return null;
        }

        /// <summary>
        /// Reads the Json Response (with or without compression) and then stores it to the file
        /// Useful when large amount of data has to be read.
        /// </summary>
        /// <param name="restApiVersion">Determines the end point version</param>
        /// <param name="func">The method that is used to fetch Http response</param>
        /// <param name="useBaseApiAddressOnly">default value is false. The full base address must be provided</param>
        /// <param name="maxRetryCount">default value is 2. Determines the maximum attempts in case of error.</param>
        /// <returns>File path for decompressed JSON. If there is any exception, then null is returned.</returns>
        protected virtual async Task<string> RetryRequestToFileAsync(RestApiVersion restApiVersion, Func<HttpClient, Task<HttpResponseMessage>> func, bool useBaseApiAddressOnly = false, int maxRetryCount = 2) {
            // The caller gets back a temp file path holding the decoded JSON and is left with that
            // file once the method returns.
            int retryCount = 0;
            do {
                try {
                    // Path.GetTempFileName creates a new empty file on disk for each attempt,
                    // before the token check and before the request is sent.
                    string fileToWriteTo = Path.GetTempFileName();
                    if (!await CheckForNullToken(_SessionContextProvider)) {
                        return null;
                    }
                    var httpClient = CreateHttpClientWithGZipHeader(_SessionContextProvider.AuthContext.RestApiParams, restApiVersion, useBaseApiAddressOnly);

                    using (var responseMessage = await func(httpClient).ConfigureAwait(false)) {
                        if (responseMessage.IsSuccessStatusCode) {
                            using (var streamReadFromResponse = await responseMessage.Content.ReadAsStreamAsync()) {
                                if (IsContentCompressed(responseMessage)) {
                                    // FileMode.Create truncates the temp file, and the
                                    // decompressed bytes are written straight to it without an
                                    // in-memory copy.
                                    using (var streamToWriteTo = File.Open(fileToWriteTo, FileMode.Create)) {
                                        await DecompressStream(streamReadFromResponse, streamToWriteTo);
                                    }
                                }
                                else {
                                    await WriteToFileAsync(streamReadFromResponse, fileToWriteTo);
                                }
                                // Returned only after the using blocks finish writing, so the file
                                // is complete when the caller opens it.
                                return fileToWriteTo;
                            }
                        }
                        else {
                            if (!await CanRetry(responseMessage.StatusCode)) {
                                return null;
                            }
                            retryCount++;
                        }
                    }
                }
                catch (Exception ex) {
                    retryCount++;
                    _logWrapper.Error($"Retry Count: {retryCount} Error: {ex}");
                }
                await Tortenex.CrmDesktop.Common.Threading.TaskEx.Delay(RETRY_DELAY);
            } while (retryCount < maxRetryCount);

            return null;
        }

        /// <summary>
        /// Asks the server for gzip; every retry method except RetryRequest builds its client this
        /// way and checks Content-Encoding on the reply to decide whether to decompress.
        /// </summary>
        protected HttpClient CreateHttpClientWithGZipHeader(IRestApiRequestContext restapiRequestContext, RestApiVersion restApiVersion, bool useBaseApiAddressOnly = false, int timeoutInSeconds = 120, bool useSecurityToken = false) {
            var client = CreateHttpClient(restapiRequestContext, restApiVersion, useBaseApiAddressOnly, timeoutInSeconds, useSecurityToken);
            client.DefaultRequestHeaders.Add("Accept-Encoding", GZIP);
            return client;
        }

        /// <summary>
        /// Builds a new client per call. The base address, version path, Accept type, timeout,
        /// vault session and endpoint headers, authorization and user agent are all set here, so
        /// the caller's delegate only supplies a relative URI and method.
        /// </summary>
        protected HttpClient CreateHttpClient(IRestApiRequestContext restapiRequestContext, RestApiVersion restApiVersion, bool useBaseApiAddressOnly = false, int timeoutInSeconds = 120, bool useSecurityToken = false) {
            // With an injected handler the client uses it; otherwise the proxy-aware client type
            // is created.
            var client = _httpMessageHandler == null ? new HttpClientWithProxyCredentials() : new HttpClient(_httpMessageHandler);
            // Trailing slashes are trimmed and exactly one is added, so an address ending in
            // "svc//" becomes "svc/", and relative URIs combine correctly.
            var baseAddress = restapiRequestContext.BaseApiAddress.TrimEnd(new char[] { '/' }) + '/';

            // v22 and v23 always use the newer path scheme, while v21 uses it only when the
            // IsVersion2RestApis flag is on; every other version goes to api/v1/.
            if (restApiVersion == RestApiVersion.v22 ||
                restApiVersion == RestApiVersion.v23 ||
                (_featureFlags.IsVersion2RestApis && restApiVersion == RestApiVersion.v21)) {

                var restApiVersionString = "v2";
                switch (restApiVersion) {
                    case RestApiVersion.v21:
                        restApiVersionString = "v2";
                        break;
                    case RestApiVersion.v22:
                        restApiVersionString = "v3";
                        break;
                    case RestApiVersion.v23:
                        restApiVersionString = "v4";
                        break;
                }

                // With useBaseApiAddressOnly the version segment is dropped and the delegate must
                // supply the full path after the base; otherwise v22 maps to api/v3/ and v23 to
                // api/v4/.
                client.BaseAddress = new Uri(useBaseApiAddressOnly ? baseAddress : baseAddress + "api/"+ restApiVersionString +"/");
                // Only set on this newer-version path; a null MeetingUUID sends no client-uuid
                // header.
                if (this.MeetingUUID != null)
                {
                    client.DefaultRequestHeaders.Add("client-uuid", this.MeetingUUID);
                }
            }
            else {
                client.BaseAddress = new Uri(useBaseApiAddressOnly ? baseAddress : baseAddress + "api/v1/");
            }

            client.DefaultRequestHeaders.Accept.Add(MediaTypeWithQualityHeaderValue.Parse(jsonMediaType));
            client.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);
            // The session token is sent on every request, whichever Authorization form is chosen
            // below.
            client.DefaultRequestHeaders.Add("X-Vault-Session", restapiRequestContext.SecurityToken);
            client.DefaultRequestHeaders.Add("X-Vault-Endpoint", restapiRequestContext.XVaultEndPoint);
            client.DefaultRequestHeaders.Add("capabilityLevel", "3");
            client.DefaultRequestHeaders.Add("device", "crm_engage");

            // The username may arrive with "@" percent-encoded as "%40". It is restored before
            // being paired with a fixed password part to form the Basic credentials.
            var credentials = restapiRequestContext.VaultUsername.Replace("%40", "@") + ":pwDoesntMatter";

            // With useSecurityToken the token itself is the Authorization value, without a scheme
            // prefix; otherwise the Base64 of "username:..." is sent as Basic.
            if (useSecurityToken) {
                client.DefaultRequestHeaders.Add("Authorization", restapiRequestContext.SecurityToken);
            }
            else {
                client.DefaultRequestHeaders.Add("Authorization", "Basic " + StringUtils.Base64Encode(credentials));
            }

            // Fixed product name and version; it does not follow the application version sent in
            // the optional softwareVersion header.
            client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(new ProductHeaderValue("MelneDor_Host", "1.0")));

            return client;
        }

        /// <summary>
        /// Returns true unless the token is empty and re-authentication fails. If the provider,
        /// AuthContext or RestApiParams is null, it also returns true and no re-authentication
        /// happens.
        /// </summary>
        private async Task<bool> CheckForNullToken(SessionContextProvider sessionContextProvider) {
            // Only an empty or null SecurityToken on a fully populated context triggers the login
            // view model's re-authentication.
            if (sessionContextProvider != null && sessionContextProvider.AuthContext != null &&
                        sessionContextProvider.AuthContext.RestApiParams != null &&
                        string.IsNullOrEmpty(sessionContextProvider.AuthContext.RestApiParams.SecurityToken)) {
                return await CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogInVM>().AttemptReauthenticate();
            }
            return true;
        }

        /// <summary>
        /// Decides whether the retry loops should try again after a non-success status, possibly
        /// refreshing the login first.
        /// </summary>
        private async Task<bool> CanRetry(HttpStatusCode statusCode) {
            // On 401 or 403 re-authentication is attempted first, and if it reports failure no
            // retry happens. An exception from it is only logged, and the status list below still
            // decides.
            if (statusCode == HttpStatusCode.Forbidden || statusCode == HttpStatusCode.Unauthorized) {
                try {
                    if (!await CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogInVM>().AttemptReauthenticate()) {
                        return false;
                    }
                }
                catch (Exception ex) {
                    _logWrapper.Error("Error refreshing token");
                    _logWrapper.Error(ex);
                }
            }
            // Only 500, 502, 503 and 401 are retried. A 403 triggers re-authentication above but
            // still returns false here, and 4xx errors other than 401 are never retried.
            return statusCode == HttpStatusCode.InternalServerError ||
                            statusCode == HttpStatusCode.BadGateway ||
                            statusCode == HttpStatusCode.ServiceUnavailable ||
                            statusCode == HttpStatusCode.Unauthorized;
        }

        /// <summary>
        /// Lenient settings used only for successful bodies in RetryRequestAsync. Enum fields of
        /// FieldType and ControlSectionType go through converters constructed with Unknown as their
        /// fallback.
        /// </summary>
        private JsonSerializerSettings GetJsonErrorHandler<T>() where T : class, new() {
            return new JsonSerializerSettings() {
                Error = (object se, Newtonsoft.Json.Serialization.ErrorEventArgs ev) => {
                    // Marking the error handled lets Json.NET skip the failing member and keep
                    // deserializing the rest of the object instead of throwing.
                    ev.ErrorContext.Handled = true;
                    _logWrapper.Error(ev.ErrorContext.Error);
                },
                Converters = new List<Newtonsoft.Json.JsonConverter>() {
                                        new EnumWithErrorHandlingJsonConverter<FieldType>(FieldType.Unknown),
                                        new EnumWithErrorHandlingJsonConverter<ControlSectionType>(ControlSectionType.Unknown)
                                    }
            };
        }

        /// <summary>
        /// Checks whether a failed reply is the async signature payload that RetryRequestAsync
        /// passes through as a result.
        /// </summary>
        private bool IsAsyncSignatureResponse(string json) {
            if (json.IsSomething()) {

                try {
                    JObject jsonData = JObject.Parse(json);
                    // All four checks are needed: a JSON object with a data object holding status,
                    // signinId and async. Invalid JSON, or a non-object root, is swallowed by the
                    // catch and gives false.
                    return jsonData["data"] != null
                        && jsonData["data"]["status"] != null
                        && jsonData["data"]["signinId"] != null
                        && jsonData["data"]["async"] != null;
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Rewrites an error body into a JSON object that starts with statusCode (the enum name)
        /// and statusCodeInt (the number), both as strings. The result is also logged before it is
        /// returned.
        /// </summary>
        private string GetErrorMessageFromResponse(string json, HttpResponseMessage responseMessage) {
            var errorCode = "\"statusCode\":\"" + responseMessage.StatusCode.ToString() + "\",";
            var errorCodeStatus = "\"statusCodeInt\":\"" + ((int)responseMessage.StatusCode).ToString() + "\",";
            var errorMessage = string.Empty;
            // An HTML error page is detected only when the text starts with the exact lowercase
            // "<html>" tag; the page title then becomes the Message field.
            if (json.Length > htmlTag.Length && json.Substring(0, htmlTag.Length) == htmlTag) {
                // The title text runs from just after "<title>" up to "</title>". For example,
                // "<html><title>Bad Gateway</title>" gives Message "Bad Gateway" and status
                // "Server Error".
                int indexOfTitleStart = json.IndexOf(titleTag) + titleTag.Length;
                int indexOfTitleEnd = json.IndexOf(titleEndTag);
                string formattedErrorStatus = string.Empty;
                string strErrorMessage = string.Empty;
                if (indexOfTitleStart > 0 && indexOfTitleEnd > 0) {
                    formattedErrorStatus = "Server Error";
                    strErrorMessage = json.Substring(indexOfTitleStart, indexOfTitleEnd - indexOfTitleStart);
                }
                formattedErrorStatus = "\"" + formattedErrorStatus + "\"";
                strErrorMessage = "\"" + strErrorMessage + "\"";

                errorMessage = "{" + errorCode + errorCodeStatus + "\"status\":" + formattedErrorStatus + ",\"Message\":" + strErrorMessage + "}";
            }
            else if (json.Length > 1) {
                errorMessage = json;
                errorMessage = errorMessage.Insert(1, errorCode + errorCodeStatus);
                // Cuts the body from the comma before the first "data" through to its last
                // character, keeping only that final character. For example,
                // {...,"statusCodeInt":"400","x":1,"data":{...}} loses ,"data":{...} and keeps its
                // closing brace.
                var indexOfData = errorMessage.IndexOf("data");
                if (indexOfData >= 0) {
                    errorMessage = errorMessage.Remove(indexOfData - 2, errorMessage.Length - indexOfData + 1);
                }
            }
            else {
                // Empty or one-character bodies produce an object holding only the two status
                // fields.
                errorMessage = "{" + errorCode + errorCodeStatus + "}";
            }

            _logWrapper.Error($"ErrorCode: {responseMessage.StatusCode} ErrorMessage: {errorMessage}");
            return errorMessage;
        }

        /// <summary>
        /// Copies an uncompressed response stream to the file, replacing anything already there.
        /// </summary>
        private async Task WriteToFileAsync(Stream memoryStream, string fileToWriteTo) {
            using (var streamToWriteTo = File.Open(fileToWriteTo, FileMode.Create)) {
                await memoryStream.CopyToAsync(streamToWriteTo);
            }
        }

        /// <summary>
        /// Without a target, the output goes to a new MemoryStream that the caller must dispose;
        /// with a target, such as the temp file stream, the output is written there and that same
        /// stream is returned.
        /// </summary>
        private async Task<Stream> DecompressStream(Stream streamToReadFrom, Stream streamToWriteTo = null) {
            Stream decompressed;
            if (streamToWriteTo == null) {
                decompressed = new MemoryStream();
            }
            else {
                decompressed = streamToWriteTo;
            }

            // Disposing this GZipStream also closes the source response stream, since it is not
            // told to leave it open.
            using (var gZipStream = new System.IO.Compression.GZipStream(streamToReadFrom,
                System.IO.Compression.CompressionMode.Decompress)) {
                await gZipStream.CopyToAsync(decompressed);
                // Rewinding lets the returned MemoryStream be read from the start by
                // ReadJArrayFromStream or the StreamReader in DecompressContentAsStringAsync.
                decompressed.Position = 0;
            }
            return decompressed;
        }

        /// <summary>
        /// A reply with no content is treated as uncompressed.
        /// </summary>
        private bool IsContentCompressed(HttpResponseMessage httpResponseMessage) {
            if (httpResponseMessage.Content == null) {
                return false;
            }

            // Matches only a Content-Encoding entry equal to "gzip".
            return httpResponseMessage.Content.Headers.ContentEncoding.Contains(GZIP);
        }

        /// <summary>
        /// Collects each top-level element of the root "data" array into a JArray without parsing
        /// the rest of the document into objects; other root properties are read past and ignored.
        /// </summary>
        private Task<JArray> ReadJArrayFromStream(Stream stream) {
            using (var sr = new StreamReader(stream))
            using (var jsonReader = new JsonTextReader(sr)) {
                // Dates stay as their original strings instead of being turned into DateTime
                // values.
                jsonReader.DateParseHandling = DateParseHandling.None;

                var jsonSerializer = new JsonSerializer();
                // Matches paths such as "data[0]" or "data[12]" but not nested ones like
                // "data[0].name", so only direct array elements are picked up.
                var regex = new Regex(@"^data\[\d+\]$");

                var items = new JArray();
                while (jsonReader.Read()) {
                    if (regex.IsMatch(jsonReader.Path)) {
                        if (jsonReader.TokenType != JsonToken.Null) {
                            // Deserializing the element moves the reader past it, so its inner
                            // tokens are not visited again by the loop. Null entries are skipped,
                            // so the result can be shorter than the source array.
                            items.Add(jsonSerializer.Deserialize<JToken>(jsonReader));
                        }
                    }
                }
                // Parsing is synchronous; the finished array is wrapped in an already-completed
                // task.
                return Task.FromResult(items);
            }
        }

        /// <summary>
        /// Reads the whole gzip body into memory, decompresses it, and returns it as text with
        /// StreamReader's default encoding detection; all three streams are disposed before the
        /// string is returned.
        /// </summary>
        private async Task<string> DecompressContentAsStringAsync(HttpResponseMessage responseMessage) {
            using (var streamReadFromResponse = await responseMessage.Content.ReadAsStreamAsync()) {
                using (var decompressed = await DecompressStream(streamReadFromResponse)) {
                    using (var reader = new StreamReader(decompressed)) {
                        return await reader.ReadToEndAsync();
                    }
                }
            }
        }
    }
}
