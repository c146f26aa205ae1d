/*
 * Sends authenticated GET and POST requests to the Vault sync server and returns each response
 * body as an in-memory stream. Get and Post share one path: check that a Vault session exists,
 * build the URI from the configured host plus query parameters, add the session and endpoint
 * headers, and call Send. Send retries server errors after a pause, and after a 401 or 403 it
 * signs in again and resends with the new session id. On success the body, gunzipped when the
 * server compressed it, is copied into a MemoryStream left at its end, and the response is
 * disposed.
 */
using CommonServiceLocator;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using SeltaVo.Service;

namespace SeltaVo.Sync.Vault
{
    public class SyncHttpService : ISyncHttpService
    {
        private ITortenexCommonProvider _commonProvider;
        private IAuthProvider _authProvider;
        private IAuthService _authService;
        /// <summary>
        /// Each dependency is resolved from the service locator on first use and then kept in its
        /// backing field.
        /// </summary>
        public ITortenexCommonProvider CommonProvider => _commonProvider ??= ServiceLocator.Current.GetInstance<ITortenexCommonProvider>();
        public IAuthProvider AuthProvider => _authProvider ??= ServiceLocator.Current.GetInstance<IAuthProvider>();
        public IAuthService AuthService => _authService ??= ServiceLocator.Current.GetInstance<IAuthService>();

        /// <summary>
        /// Returns (stream, string.Empty) on success and (null, message) otherwise. Exceptions from
        /// URI building, header setup, sending or copying are caught and turned into a message that
        /// names the URI, or the raw url if the URI was never built.
        /// </summary>
        public async Task<(Stream? response, string? error)> Get(string url, NameValueCollection? queryParameters = null, int retryCount = 5, HttpClientWithProxyCredentials? httpClient = null, CancellationToken token = default)
        {
            Uri? requestUri = null;

            if (!AuthProvider.IsVaultAuthenticated)
            {
                return new(null, "null authentication data");
            }

            try
            {
                // A caller-supplied client is used when given, otherwise the shared instance.
                httpClient ??= HttpClientInstance.Instance;

                requestUri = CreateUri(url, queryParameters);

                var request = CreateHttpRequestMessage(HttpMethod.Get, requestUri);

                var response = await Send(httpClient, request, retryCount, token);
                if (response.response is not null)
                {
                    // The body is fully buffered before the response is disposed by the using
                    // declaration below, so the returned stream is still valid after the HTTP
                    // response is gone.
                    var stream = await CopyDataStreamFromResponse(response.response, token);
                    using var httpResponse = response.response;
                    return new(stream, string.Empty);
                }

                return new(null, $"Error requesting {requestUri}: {response.error}");
            }
            catch (Exception ex)
            {
                var requestUriMessage = requestUri?.ToString() ?? url;

                return new(null, $"Error requesting {requestUriMessage}: {ex}");
            }
        }

        /// <summary>
        /// Behaves like Get, except that an optional body is attached before sending.
        /// </summary>
        public async Task<(Stream? response, string? error)> Post(string url, NameValueCollection? queryParameters = null, HttpContent? httpContent = null, int retryCount = 5, HttpClientWithProxyCredentials? httpClient = null, CancellationToken token = default)
        {
            Uri? requestUri = null;

            if (!AuthProvider.IsVaultAuthenticated)
            {
                return new(null, "null authentication data");
            }

            try
            {
                httpClient ??= HttpClientInstance.Instance;

                requestUri = CreateUri(url, queryParameters);

                var request = CreateHttpRequestMessage(HttpMethod.Post, requestUri);
                if (httpContent != null)
                {
                    request.Content = httpContent;
                }

                var response = await Send(httpClient, request, retryCount, token);
                if (response.response is not null)
                {
                    var stream = await CopyDataStreamFromResponse(response.response, token);
                    using var httpResponse = response.response;
                    return new(stream, string.Empty);
                }

                return new(null, $"Error requesting {requestUri}: {response.error}");

            }
            catch (Exception ex)
            {
                var requestUriMessage = requestUri?.ToString() ?? url;

                return new(null, $"Error requesting {requestUriMessage}: {ex}");
            }
        }
        /// <summary>
        /// Retries only 5xx responses and a 401 or 403 that a forced re-sign-in fixes; any other
        /// failure stops at once. Example: with retryCount 5 and five 503 replies, five sends are
        /// made, each followed by a 5 s wait, and the collected messages are returned. A retryCount
        /// of zero or less sends nothing and returns a null response with an empty message.
        /// </summary>
        public async Task<(HttpResponseMessage? response, string? error)> Send(HttpClientWithProxyCredentials httpClient, HttpRequestMessage request, int retryCount, CancellationToken token)
        {
            var errorStringBuilder = new StringBuilder();

            int retry = 0;

            while (retry < retryCount)
            {
                // A request message can be sent only once, so each retry sends a copy of it.
                var response = await httpClient.SendAsync(retry == 0 ? request : CopyRequest(request), HttpCompletionOption.ResponseHeadersRead, token);
                if (response.IsSuccessStatusCode)
                    return new(response, string.Empty);

                var statusCode = (int)response.StatusCode;

                errorStringBuilder.AppendLine($"Received error Http response {statusCode}");

                // After a new sign-in the request being resent carries the new session id.
                if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                {
                    // Passing true forces a fresh sign-in. On success the old session header is
                    // replaced on the original request, so the copy made on the next pass carries
                    // the new id, and the loop restarts without a delay.
                    if (await AuthService.EnsureAuthenticated(true))
                    {
                        request.Headers.Remove("X-Vault-Session");
                        request.Headers.Add("X-Vault-Session", AuthProvider.SessionId);
                        retry++;
                        continue;
                    }
                    else
                    {
                        // A failed re-sign-in falls through to the status check below, where 401
                        // and 403 are not in the 5xx range, so the loop ends.
                        errorStringBuilder.AppendLine("Reauthenticate error after 401/403.");
                    }
                }

                if (statusCode >= 500 && statusCode <= 599) //server error try again
                {
                    // Waits a fixed 5000 ms before each retry of a server error. Cancelling the
                    // token during the wait throws out of Send.
                    var waitMS = 5000;
                    await Task.Delay(waitMS, token);
                }
                else
                    break;

                retry++;
            }

            // Reached when attempts run out or a non-retryable status ends the loop. The text
            // holds one line per failed response.
            return new(null, errorStringBuilder.ToString());
        }

        /// <summary>
        /// The copy reuses the same content object and copies the headers without validation, so
        /// the updated session header is carried over.
        /// </summary>
        private static HttpRequestMessage CopyRequest(HttpRequestMessage request)
        {
            var copy = new HttpRequestMessage(request.Method, request.RequestUri) { Content = request.Content };
            foreach (var header in request.Headers)
                copy.Headers.TryAddWithoutValidation(header.Key, header.Value);
            return copy;
        }

        /// <summary>
        /// Throws when no Vault endpoint is known. Get and Post catch that exception and report it
        /// as an error.
        /// </summary>
        private HttpRequestMessage CreateHttpRequestMessage(HttpMethod httpMethod, Uri uri)
        {
            var endPoint = AuthProvider.Vault?.XVaultEndPoint;
            if (string.IsNullOrEmpty(endPoint))
                throw new InvalidOperationException("AuthProvider.Vault.Url is null");

            // Asking for gzip here is why CopyDataStreamFromResponse checks the Content-Encoding
            // header and decompresses.
            var request = new HttpRequestMessage(httpMethod, uri)
            {
                Headers =
                {
                    { "device", "winmodern__v" },
                    { "X-Vault-Endpoint", endPoint },
                    { "X-Vault-Session", AuthProvider.SessionId },
                    { "Accept-Encoding", "gzip" },
                    { "capabilityLevel", "3" }
                }
            };

            return request;
        }
        /// <summary>
        /// Returns a MemoryStream positioned at its end, so readers must seek to 0 first. If the
        /// copy fails, the buffer is disposed and the exception is rethrown to the caller.
        /// </summary>
        private async Task<Stream> CopyDataStreamFromResponse(HttpResponseMessage response, CancellationToken token)
        {
            var ms = new MemoryStream();

            try
            {
                // Decompresses only when the response declares gzip; any other encoding is copied
                // as received.
                if (response.Content.Headers.ContentEncoding.Contains("gzip"))
                {
                    var dataStream = await response.Content.ReadAsStreamAsync(token);
                    await using (dataStream)
                    await using (var outStream = new System.IO.Compression.GZipStream(dataStream, System.IO.Compression.CompressionMode.Decompress))
                    {
                        await outStream.CopyToAsync(ms, token);
                    }
                }
                else
                {
                    var dataStream = await response.Content.ReadAsStreamAsync(token);
                    await using (dataStream)
                    {
                        await dataStream.CopyToAsync(ms, token);
                    }
                }
                return ms;
            }
            catch
            {
                await ms.DisposeAsync();
                throw;
            }
        }
        /// <summary>
        /// The host and version string from settings is joined directly to url, so url must begin
        /// with the separator the base expects, such as "/api/...". Existing query parameters in
        /// url are kept and the given ones are appended.
        /// </summary>
        public Uri CreateUri(string url, NameValueCollection? queryParameters = null)
        {
            UriBuilder uriBuilder = new UriBuilder(CommonProvider.Settings.TortenexServerHostAndVersion + url);

            // Parses any query already present in the combined address, so parameters written
            // directly in url survive the rebuild.
            NameValueCollection nameValueCollection = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);

            if (queryParameters != null)
            {
                foreach (string key in queryParameters.AllKeys)
                {
                    nameValueCollection.Add(key, queryParameters[key]);
                }
            }

            // The collection's ToString produces the URL-encoded key=value&key=value form, so a
            // key such as a with value 1 yields ?a=1 on the final URI.
            uriBuilder.Query = nameValueCollection.ToString();

            return uriBuilder.Uri;
        }
    }
}
