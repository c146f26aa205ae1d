/*
 * Posts URL-shortening requests as JSON to the server named in the session's auth context and
 * returns the parsed reply. Both public SendShortUrlsRequest overloads hand an endpoint and body
 * to SendRequest. SendRequest serializes the body, builds the URL, has
 * CreateRequestMessageAsPlainText and ConstructRestApiRequestFromUrl assemble an authenticated
 * POST, sends it on a shared client, and reads the possibly gzip-compressed body into a private
 * ShorteningResult. Errors are logged rather than thrown, and callers get null when no body came
 * back.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

using MelneDor.Common.Wrappers;


namespace MelneDor.Common.Applications.Services;

using SeltaVo.Service;

public class HttpClientWrapper : IHttpClientWrapper
{
    private SessionContextProvider  _SessionContextProvider;
    private ILogWrapper             _logger;

    public HttpClientWrapper(
            SessionContextProvider sessionContextProvider,
            ILogWrapper logger)
    {
        _SessionContextProvider = sessionContextProvider;
        _logger = logger;
    }
    private async Task<ShorteningResult> SendRequest(
        string endpoint,
        object requestBody)
    {
            // Starts as 400 so that a send which throws or returns nothing still counts as a
            // failure in the check below.
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            HttpResponseMessage response = null;
            var httpClient = HttpClientInstanceAuto.Instance;
            string payload = string.Empty;
            string requestUrl = string.Empty;
            try
        {
            // Null-valued properties are left out of the JSON entirely.
            payload = JsonConvert.SerializeObject(
                requestBody,
                Formatting.None,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            // Example: server S, root R and endpoint /api/v1/shorturl give S/R/api/v1/shorturl, so
            // each endpoint must begin with a slash.
            requestUrl = _SessionContextProvider.AuthContext.MCServerURL + "/" + _SessionContextProvider.AuthContext.MCContextRoot + endpoint;
            using (var reqStream = new MemoryStream())
            {
                using (var streamWriter = new StreamWriter(reqStream))
                {
                    var createRequestMessageAsPlainText = CreateRequestMessageAsPlainText(payload, reqStream, streamWriter, requestUrl);
                    // Rewinds after the payload was written so the factory's CopyTo copies all of
                    // it; without this the request body would be empty.
                    reqStream.Seek(0, SeekOrigin.Begin);
                    using (var contentStream = new MemoryStream())
                    {
                        using (var hrm = createRequestMessageAsPlainText(contentStream))
                        {
                            try
                            {
                                response = await httpClient.SendAsync(hrm);
                                if (response != null)
                                {
                                    statusCode = response.StatusCode;
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Error("url shortening Error: " + ex, false);
                            }
                            // Any status above 299 is logged, including the 400 default when the
                            // send failed; the body is still read afterwards.
                            if ((int)statusCode > 299)
                            {
                                _logger.Error("url shortening  Response Http response " + statusCode, false);
                            }
                        }
                    }
                    
                }
            }

            Stream dataStream = null;
            try
            {
                // If no response arrived, this line throws and the inner catch logs it, so control
                // reaches the body-less result at the end.
                dataStream = await response.Content.ReadAsStreamAsync();
                if (response.Content.Headers.ContentEncoding.Contains("gzip"))
                {
                    // Wraps the stream so the reader sees decompressed text; dataStream now points
                    // at the wrapper, which the finally disposes.
                    dataStream = new GZipStream(dataStream, CompressionMode.Decompress, leaveOpen: true);
                }

                using (var dataReader = new StreamReader(dataStream))
                {
                    // Returning here still runs both finally blocks, disposing the stream and the
                    // response.
                    return new ShorteningResult()
                    {
                        RequestUrl = requestUrl,
                        StatusCode = statusCode,
                        Response = await dataReader.ReadToEndAsync(),
                        Payload = payload
                    };
                }
            }
            catch (Exception ex)
            {
                _logger.Error("url shortening Error: " + ex, false);
            }
            finally
            {
                dataStream?.Dispose();
            }
        }
        catch (HttpRequestException ex)
        {
            _logger.Error("url shortening Error: " + ex, false);
        }
        catch (ProtocolViolationException ex)
        {
            _logger.Error("url shortening Error: " + ex, false);
        }
        catch (Exception ex)
        {
            _logger.Error("url shortening Error: " + ex, false);
        }
        finally
        {
            response?.Dispose();
        }

        // Reached only when reading the body failed or an outer exception was caught; Response
        // stays null, which both callers treat as no result.
        return new ShorteningResult()
        {
            StatusCode = statusCode,
            Payload = payload,
            RequestUrl = requestUrl
        };
    }
    public async Task<PresentationShortUrlResult> SendShortUrlsRequest(PresentationShortUrlRequest requestBody)
    {
        string endpoint = "/api/v1/shorturl/presentationurls";
        // Website requests use the presentation request type but go to their own endpoint.
        if (requestBody is WebsiteShortUrlRequest)
        {
            endpoint = "/api/v1/shorturl/websitecontenturls";
        }

        var result = await SendRequest(endpoint, requestBody);
        // A non-success status that still has a body is deserialized; only a missing or empty body
        // yields null.
        if (result != null && !string.IsNullOrEmpty(result.Response))
        {
            return new PresentationShortUrlResult()
            {
                HttpStatusCode = result.StatusCode,
                Response = JsonConvert.DeserializeObject<PresentationShortUrlResponse>(result.Response),
                RequestInfo = new PresentationShortUrlResult.ShortUrlRequestInfo()
                {
                    Payload = result.Payload,
                    RequestUrl = result.RequestUrl,
                }
            };
        }

        return null;
    }
    public async Task<LinkShortUrlResult> SendShortUrlsRequest(LinkShortUrlRequest requestBody)
    {
        var result = await SendRequest("/api/v1/shorturl", requestBody);
        if (result != null && !string.IsNullOrEmpty(result.Response))
        {
            // The whole body is deserialized straight into the result type, so the status code and
            // request details are not kept.
            return JsonConvert.DeserializeObject<LinkShortUrlResult>(result.Response);
        }

        return null;
    }
    /// <summary>
    /// logContent is the JSON payload, written to reqStream at once; the caller must rewind
    /// reqStream before invoking the returned function.
    /// </summary>
    private Func<MemoryStream, HttpRequestMessage> CreateRequestMessageAsPlainText(string logContent, Stream reqStream, StreamWriter streamWriter, string requestUrl)
    {
        streamWriter.Write(logContent);
        streamWriter.Flush();
        return (contentStream)=>
        {
            var restApiRequestFromRecord = ConstructRestApiRequestFromUrl(HttpMethod.Post, requestUrl);
            reqStream.CopyTo(contentStream);
            contentStream.Seek(0, SeekOrigin.Begin);
            restApiRequestFromRecord.Content = new StreamContent(contentStream);
            restApiRequestFromRecord.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            // Length is read after the copy and rewind, so it equals the payload's byte count.
            restApiRequestFromRecord.Content.Headers.ContentLength = contentStream.Length;
            return restApiRequestFromRecord;
        };
    }
    /// <summary>
    /// Adds the session token, vault endpoint, a fixed capabilityLevel header and a Basic header
    /// built from the username with %40 turned back into @ plus a fixed password part,
    /// Base64-encoded as UTF-8.
    /// </summary>
    private HttpRequestMessage ConstructRestApiRequestFromUrl(HttpMethod method, string url)
    {
        string session_id = _SessionContextProvider.AuthContext.RestApiParams.SecurityToken;
        var hrm = new HttpRequestMessage(method, url);
        string xVaultEndPoint = _SessionContextProvider.AuthContext.RestApiParams.XVaultEndPoint;

        StringBuilder sb = new StringBuilder();
        string encodedUserPass = _SessionContextProvider.AuthContext.RestApiParams.VaultUsername;
        sb.Append(encodedUserPass.Replace("%40", "@")).Append(":pwDoesntMatter");
        string authorizationHeader = System.Convert.ToBase64String(new System.Text.UTF8Encoding().GetBytes(sb.ToString()));
        hrm.Headers.Add("X-Vault-Session", session_id);
        hrm.Headers.Add("X-Vault-Endpoint", xVaultEndPoint);
        hrm.Headers.Add("Authorization", "Basic " + authorizationHeader);
        hrm.Headers.Add("capabilityLevel", "3");
        return hrm;
    }
    /// <summary>
    /// Carries what SendRequest saw back to the public methods; Response is null when no body was
    /// read.
    /// </summary>
    private class ShorteningResult
    {
        public string RequestUrl { get; set; }
        public string Payload { get; set; }
        public string Response { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
