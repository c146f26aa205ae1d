using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using SeltaVo.Service;

namespace MelneDor.Common.Applications.Interfaces.Core;

/// <summary>
/// HTTP for sync with retries; by default each request retries 5 times.
/// </summary>
public interface ISyncHttpService
{
    /// <summary>
    /// Returns both the stream and the content string; callers read whichever they need.
    /// </summary>
    Task<(Stream stream, string content)> Get(
        string url,
        NameValueCollection queryParameters = null,
        int retryCount = 5,
        HttpClientWithProxyCredentials httpClient = null,
        CancellationToken token = default);

    Task<(Stream stream, string content)> Post(
        string url,
        NameValueCollection queryParameters = null,
        HttpContent httpContent = null,
        int retryCount = 5,
        HttpClientWithProxyCredentials httpClient = null,
        CancellationToken token = default);
}
