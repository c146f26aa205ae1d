/*
 * Posts sync requests to a metadata endpoint and a data endpoint, running each send inside a retry
 * loop. The optional request body comes from a dictionary: per-object CRCs written as XML for
 * metadata, and effective last-modified dates written as JSON for data. Both bodies carry device
 * and sync-id headers. Each response is read as soon as its headers arrive, is decompressed if it
 * is gzip-encoded, and is copied into ResponseData.MemStream. An exception during a send is logged
 * and produces a null response, which the retry loop treats as retryable.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using SeltaVo.Auth;
using SeltaVo.Service;
using System.Collections.Generic;
using static SeltaVo.Service.ActivityLog;
using SeltaVo.Localization;
using Newtonsoft.Json;

namespace SeltaVo.Sync.Nitro
{
    public class NitroSyncWebApiClient : INitroSyncWebApiClient
    {
        /// <summary>
        /// Pause between retries in milliseconds, so 5000 is five seconds.
        /// </summary>
        private const int RETRY_WAIT_TIME = 5000;

        private readonly ICommFuncCallerEx _commFuncCaller;
        private readonly IActivityLogWrapper _activityLogWrapper;

        public NitroSyncWebApiClient(ICommFuncCallerEx commFuncCaller, IActivityLogWrapper activityLogWrapper)
        {
            _commFuncCaller = commFuncCaller;
            _activityLogWrapper = activityLogWrapper;
        }

        /// <summary>
        /// The lambda runs again on every attempt, so each try builds a new request and body; an
        /// HttpRequestMessage cannot be sent twice.
        /// </summary>
        public Task<ResponseData> SendReceiveMetadata(string lastSyncTimestamp, CancellationToken cancellationToken, Dictionary<string, string> crc = null) =>
            DoWithRetryAsync(async () =>
            {
                ResponseData responseData = null;
                using (HttpRequestMessage hrm =
                    new HttpRequestMessage(HttpMethod.Post, GetMetadataRequestUrl(lastSyncTimestamp)))
                using (HttpContent httpContent = CreateMetadataHttpContent(crc))
                {
                    hrm.Content = httpContent;
                    // Asks the server for a compressed body; CopyResponseContentToMemoryStream
                    // checks Content-Encoding and decompresses when needed.
                    hrm.Headers.Add("Accept-Encoding", "gzip");

                    try
                    {
                        // ResponseHeadersRead returns as soon as the headers arrive, so the body
                        // streams straight into MemStream instead of being buffered by HttpClient
                        // first.
                        using (HttpResponseMessage response =
                            await HttpClientInstance.Instance.SendAsync(hrm, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                        {
                            // The result is set before the body is read, so if the copy throws,
                            // the status code and any partial body are still returned.
                            responseData = new ResponseData {StatusCode = response.StatusCode};

                            await CopyResponseContentToMemoryStream(response, responseData.MemStream);
                        }
                    }
                    catch (Exception e)
                    {
                        // Every failure, cancellation included, leaves responseData null, and
                        // DoWithRetryAsync retries on null unless cancellation was requested.
                        Logger.WriteException("Nitro.SendReceiveMetadata", e);
                    }
                }
                return responseData;
            }, cancellationToken);

        /// <summary>
        /// Passes null dates, so CreateDataHttpContent returns null and the POST has no body.
        /// </summary>
        public async Task<ResponseData> GetData(string lastSyncTimeStamp, CancellationToken cancellationToken, string queryLocator) =>
            await GetData(lastSyncTimeStamp, cancellationToken, queryLocator, null);

        /// <summary>
        /// An empty locator leaves the QLOC parameter out of the URL.
        /// </summary>
        public async Task<ResponseData> GetData(string lastSyncTimeStamp, CancellationToken cancellationToken, Dictionary<string, string> effectiveLastModifiedDates = null) =>
            await GetData(lastSyncTimeStamp, cancellationToken, string.Empty, effectiveLastModifiedDates);

        private Task<ResponseData> GetData(string lastSyncTimestamp, CancellationToken cancellationToken, string queryLocator, Dictionary<string, string> effectiveLastModifiedDates) =>
            DoWithRetryAsync(async () =>
            {
                ResponseData responseData = null;
                using (HttpRequestMessage hrm =
                    new HttpRequestMessage(HttpMethod.Post, GetDataRequestUrl(lastSyncTimestamp, queryLocator)))
                using (HttpContent httpContent = CreateDataHttpContent(effectiveLastModifiedDates))
                {
                    hrm.Content = httpContent;
                    hrm.Headers.Add("Accept-Encoding", "gzip");

                    try
                    {
                        using (HttpResponseMessage response =
                            await HttpClientInstance.Instance.SendAsync(hrm, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                        {
                            responseData = new ResponseData { StatusCode = response.StatusCode };
                            await CopyResponseContentToMemoryStream(response, responseData.MemStream);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("Nitro.GetData", e);
                    }
                }
                return responseData;
            }, cancellationToken);

        /// <summary>
        /// With the default tryCount of 5, retryCount runs from 0 to 5, which allows six attempts.
        /// If all six fail with retryable errors, the loop ends and the last failed response is
        /// returned rather than null.
        /// </summary>
        private async Task<ResponseData> DoWithRetryAsync(Func<Task<ResponseData>> action, CancellationToken cancellationToken,
            int tryCount = 5)
        {
            int retryCount = 0;
            var syncRequestStopWatch = new System.Diagnostics.Stopwatch();
            syncRequestStopWatch.Start();
            ResponseData responseData = null;
            try
            {
                while (retryCount <= tryCount)
                {
                    responseData = await action.Invoke();
                    // The elapsed time logged on success covers all attempts and the retry delays.
                    if (IsRequestSuccessful(responseData))
                    {
                        if (retryCount >= 1)
                        {
                            _activityLogWrapper.WriteToActivityLog("Sync", "","Retry successful." , _commFuncCaller.GetSyncId(), "", "", "", "", logid.INFORMATION);
                        }

                        syncRequestStopWatch.Stop();

                        Logger.Info(
                            "Nitro Sync",
                            $"Time to receive response: {syncRequestStopWatch.Elapsed.TotalMilliseconds} ms.");
                        break;
                    }
                    if (IsRetryError(responseData) && !cancellationToken.IsCancellationRequested)
                    {
                        _activityLogWrapper.WriteToActivityLog("Sync", string.Empty, "Sync error. Retrying.", _commFuncCaller.GetSyncId(), logid.CANCEL);
                        // If cancellation comes during this wait, Task.Delay throws, the catch
                        // below logs the error, and the last attempt's response is returned.
                        await Task.Delay(RETRY_WAIT_TIME, cancellationToken);
                        ++retryCount;
                    }
                    else
                    {
                        // A non-retryable status, or cancellation, throws away any response and
                        // returns null.
                        return null;
                    }
                }
            }
            catch(Exception ex)
            {
                 _activityLogWrapper.WriteToActivityLog("SyncError", string.Empty, "Nitro Sync error. " + ex.Message, _commFuncCaller.GetSyncId(), logid.INVALID);
            }
            return responseData;
        }

        private string GetMetadataRequestUrl(string lastSyncTimestamp) =>
            BuildRequestUrl(lastSyncTimestamp, string.Empty, _commFuncCaller.GetBaseNitroMetadataUrl());

        private string GetDataRequestUrl(string lastSyncTimestamp, string queryLocator) =>
            BuildRequestUrl(lastSyncTimestamp, queryLocator, _commFuncCaller.GetBaseNitroDataUrl());

        /// <summary>
        /// A null dictionary gives null content, so the POST has no body. For example, {Account:
        /// "123"} becomes a METADATA element holding a newline and one OBJECT element with
        /// NM="Account" and OCRC="123".
        /// </summary>
        private HttpContent CreateMetadataHttpContent(Dictionary<string, string> content)
        {
            HttpContent httpContent = null;
            if (content != null)
            {
                MemoryStream stream = new MemoryStream();
                using (XmlWriter writer = XmlWriter.Create(stream))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("METADATA");
                    writer.WriteValue("\n");

                    foreach (var (objectName, objectCrc) in content)
                    {
                        writer.WriteStartElement("OBJECT");

                        writer.WriteAttributeString("NM", objectName);
                        writer.WriteAttributeString("OCRC", objectCrc);

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.Flush();
                }

                // The stream is rewound so StreamContent sends it from the start; ContentLength is
                // then its full length.
                stream.Seek(0, SeekOrigin.Begin);

                httpContent = new StreamContent(stream);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("text/xml");
                httpContent.Headers.ContentLength = stream.Length;
                httpContent.Headers.Add("X-SYNC-Device", "winmodern__v");
                httpContent.Headers.Add("X-SYNC-SyncId", _commFuncCaller.GetSyncId());
            }

            return httpContent;
        }

        /// <summary>
        /// Serializes the dictionary as one compact JSON object, e.g. {"Account":"x"}; a null
        /// dictionary gives null content.
        /// </summary>
        private HttpContent CreateDataHttpContent(Dictionary<string, string> content)
        {
            if (content == null)
                return null;

            var stream = new MemoryStream();
            // leaveOpen keeps the MemoryStream open after the writers are disposed, and
            // UTF8Encoding(false) writes no byte-order mark.
            using (var streamWriter = new StreamWriter(stream, new UTF8Encoding(false), 1024, leaveOpen: true))
            using (var writer = new JsonTextWriter(streamWriter))
            {
                writer.Formatting = Newtonsoft.Json.Formatting.None;
                var serializer = new JsonSerializer();
                serializer.Serialize(writer, content);
                writer.Flush();
            }

            stream.Seek(0, SeekOrigin.Begin);

            var httpContent = new StreamContent(stream);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            httpContent.Headers.ContentLength = stream.Length;
            httpContent.Headers.Add("X-SYNC-Device", "winmodern__v");
            httpContent.Headers.Add("X-SYNC-SyncId", _commFuncCaller.GetSyncId());

            return httpContent;
        }

        public static bool IsRequestSuccessful(ResponseData response)
        {
            if (response == null)
                return false;
            // Only 2xx status codes count as success, e.g. 204 passes and 304 fails.
            return (int)response.StatusCode >= 200 && (int)response.StatusCode <= 299;
        }

        public bool IsRetryError(ResponseData response)
        {
            // A null response, caused by an exception or cancellation during the send, counts as
            // retryable; any other status code is checked by the caller-supplied rule.
            if (response == null)
                return true;
            return _commFuncCaller.IsRetryError((int)response.StatusCode);
        }

        /// <summary>
        /// Decompresses only when the server declares gzip encoding. The MemoryStream's position is
        /// left at the end of the copied data, so readers must seek back to the start.
        /// </summary>
        private static async Task CopyResponseContentToMemoryStream(HttpResponseMessage response, MemoryStream ms)
        {
            if (response == null || ms == null)
                return;

            if (response.Content.Headers.ContentEncoding.Contains("gzip"))
            {
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var zip = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress))
                {
                    zip.CopyTo(ms);
                }
            }
            else
            {
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    stream.CopyTo(ms);
                }
            }
        }

        /// <summary>
        /// Parameters are added with "&amp;" as given, so baseUrl must already contain a query
        /// string. For example, base "X?a=1", timestamp "T" and locator "Q" give
        /// "X?a=1&amp;LastSyncTs=T&amp;QLOC=Q".
        /// </summary>
        private static string BuildRequestUrl(string lastSyncTimestamp, string queryLocator, string baseUrl)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.IsNullOrEmpty(lastSyncTimestamp)
                ? baseUrl
                : baseUrl + "&LastSyncTs=" + lastSyncTimestamp);
            sb.Append(string.IsNullOrEmpty(queryLocator)
                ? String.Empty
                : "&QLOC=" + queryLocator);

            return sb.ToString();
        }
    }
}
