/*
 * Sends GET and POST requests for sync. Each returns a tuple of response stream and error text,
 * and takes optional query parameters, a retry count defaulting to 5, a caller-supplied client and
 * a cancellation token.
 */
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using SeltaVo.Service;

namespace MelneDor.Common.Applications.Interfaces.Core;

public interface ISyncHttpService
{
    /// <summary>
    /// Returns the response stream, or null with the error text.
    /// </summary>
    Task<(Stream response, string error)> Get(
        string url,
        NameValueCollection queryParameters = null,
        int retryCount = 5,
        HttpClientWithProxyCredentials httpClient = null,
        CancellationToken token = default);

    /// <summary>
    /// Same shape as Get, with optional HttpContent for the request body.
    /// </summary>
    Task<(Stream response, string error)> Post(
        string url,
        NameValueCollection queryParameters = null,
        HttpContent content = null,
        int retryCount = 5,
        HttpClientWithProxyCredentials httpClient = null,
        CancellationToken token = default);
}
