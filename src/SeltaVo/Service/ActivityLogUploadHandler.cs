/*
 * Uploads the activity log text to the server's REST endpoint and, when the server's reply
 * contains SUCCESS, asks the wrapper to clean up the log. Upload holds an async upload lock for
 * the whole run and builds the body once into a memory stream. A request factory copies that
 * stream into a fresh content stream on each attempt. Retryable statuses, null responses and send
 * exceptions are retried after a delay, counted in _retryCount, which GetRetryCount exposes
 * afterwards. Other failures are written to the activity log and end the call with false.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml;
using SeltaVo.Auth;
using SeltaVo.Utils;
using SeltaVo.Settings;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using System.Net.Http.Headers;

namespace SeltaVo.Service
{
  public class ActivityLogUploadHandler : LogUploadHandlerBase, IActivityLogUploadHandler
  {
    /// <summary>
    /// Maximum number of retries after the first attempt, so one call sends at most six requests
    /// (retry counts 0 through 5).
    /// </summary>
    private const int RetryCount = 5;
    private string _requestUrl;
    /// <summary>
    /// Retries used by the most recent Upload call; it is reset to 0 when Upload starts and read
    /// back through GetRetryCount.
    /// </summary>
    private int _retryCount;
    private readonly IActivityLogWrapper _activityLogWrapper;
    /// <summary>
    /// Optional handler, null by default; when it is set, each Upload builds its own HttpClient
    /// over it instead of using the shared instance.
    /// </summary>
    private HttpMessageHandler _httpMessageHandler;

    public ActivityLogUploadHandler(ICommFuncCallerEx commFuncCaller, IAuthLogger logger, ITortenexMessageManager messageManager, IActivityLogWrapper activityLogWrapper, HttpMessageHandler httpMessageHandler = null) : base(commFuncCaller, logger, messageManager)
    {
      if (activityLogWrapper == null)
      {
        throw new ArgumentNullException(nameof(activityLogWrapper));
      }
      _activityLogWrapper = activityLogWrapper;
      _httpMessageHandler = httpMessageHandler;
    }

    /// <summary>
    /// Returns true only when a request succeeded, the reply body contains SUCCESS and
    /// CleanUpActivityLog then returns true; every other path returns false. cleanupTextFileOnly is
    /// passed straight to CleanUpActivityLog.
    /// </summary>
    public async Task<bool> Upload(bool cleanupTextFileOnly = false)
    {
      _retryCount = 0;
      var syncId = _commFuncCaller.GetSyncId();
      HttpResponseMessage response = null;
      bool hasSuccessResponse = false;
      // A supplied handler gets a fresh client; otherwise the shared instance is used, and
      // CancelPendingRequests below is called only on a fresh client.
      var client = _httpMessageHandler != null ? new HttpClient(_httpMessageHandler) : HttpClientInstanceAuth.Instance;
      
      // The lock handle is disposed only at the end of this block, after cleanup. Reading, sending
      // and cleanup therefore all run while it is held, and the early returns release it too.
      using (var uploadLock = await ActivityLog.ActivityLog_UploadLock.LockAsync())
      {
        try
        {
          using (Stream reqStream = new MemoryStream())
          {
            using (var streamWriter = new StreamWriter(reqStream))
            {
              // The log text is read before the URL is checked, so a missing URL still costs one
              // read of the log.
              var activityLog = await BuildActivityLog();
              var vaultUrl = _commFuncCaller.GetRestApiBaseUrl();
              if (string.IsNullOrEmpty(vaultUrl))
              {
                _activityLogWrapper.WriteToActivityLog("SyncError", "", "Activity Log Failed - URL not available. ", "", "", "", "", "", ActivityLog.logid.SYNCERR_Activity_Log_GetResponse_Failed);
                _logger.Info("ActivityLogSendReceive GetResponse", "Activity Log Failed - URL not available.");
                return false;
              }

              _requestUrl = vaultUrl + "/api/v2/transactions/log/activity";
              // Writes the log into reqStream once; the returned factory is then called once per
              // attempt.
              var requestMessageFunc = CreateRequestMessageAsPlainText(activityLog, reqStream, streamWriter);

              // The loop ends only through break on a success status or through return false, so
              // response is non-null once control gets past the loop. Trace with every attempt
              // failing retryably: _retryCount goes from 0 to 5 over five retries. The sixth
              // failure finds _retryCount equal to RetryCount and returns false.
              while (_retryCount <= RetryCount)
              {
                // The previous attempt's CopyTo left reqStream at its end; rewinding lets the
                // factory copy the full body again.
                reqStream.Seek(0, SeekOrigin.Begin);
                var  statusCode = 0;
                var retry = false;
                // A new content stream is needed for each attempt because disposing the request
                // message also disposes its StreamContent and the stream under it.
                using (var contentStream = new MemoryStream())
                {
                  using (var hrm = requestMessageFunc(contentStream))
                  {
                    try
                    {
                      hrm.Headers.Add("device", "winmodern__v");
                      
                      // The response is kept outside the loop: after break, the code below the
                      // loop reads its body, and the outer finally disposes it.
                      response = await client.SendAsync(hrm);
                      if (response != null)
                      {
                        statusCode = (int) response.StatusCode;
                        if (response.IsSuccessStatusCode)
                        {
                          if (_retryCount >= 1)
                          {
                            _activityLogWrapper.WriteToActivityLog("Sync",
                              "ActivityLogSendReceive", "Retry successful.",
                              syncId, _retryCount.ToString(), "", "", "", ActivityLog.logid.REST_API_RETRY);
                          }
                          break;
                        }

                        // A failing status that IsRetryError rejects leaves retry false, so the
                        // code below ends the call.
                        if (_commFuncCaller.IsRetryError(statusCode))
                        {
                          _activityLogWrapper.WriteToActivityLog("SyncError",
                            "ActivityLogSendReceive Response Http response " + statusCode, "", syncId,
                            "", "", "", "", ActivityLog.logid.SYNCERR_Http_Response_Error);
                          retry = true;
                        }
                      }
                      else
                      {
                        retry = true;
                      }
                    }
                    catch (Exception ex)
                    {
                      // Any exception from adding the header or sending counts as retryable. The
                      // ses query parameter is stripped from the URL before it goes into the
                      // activity log.
                      var innerExceptionMessage = ex.InnerException == null
                        ? string.Empty
                        : string.Format("InnerExceptionMessage: {0}", ex.InnerException.Message);

                      _logger.WriteException("Bad Session", ex);
                      _activityLogWrapper.WriteToActivityLog("SyncError",
                        "Communication Error During ActivityLogSendReceive", ex.Message + " " + innerExceptionMessage + " URI: " +
                        UrlQueryUtils.CleanQueryParameterFromUri(_requestUrl, new[] { "ses" }), syncId,
                        "", "", "", "", ActivityLog.logid.SYNCERR_Failed_Communication_Error_During_Cmd);
                      retry = true;
                    }

                    // Reached with retry true while retries remain: count the retry, wait five
                    // seconds (no wait once TaskExt.SetUnitTest was called) and send again.
                    if (retry && _retryCount < RetryCount)
                    {
                      _retryCount++;
                      if (client != HttpClientInstanceAuth.Instance)
                      {
                        client.CancelPendingRequests();
                      }
                      await TaskExt.Delay(5000);
                      continue;
                    }

                    // Reached on a non-retryable status or when retries are used up. statusCode is
                    // still 0 if the last attempt threw, and IsStatusError decides whether that
                    // gets logged.
                    if (_commFuncCaller.IsStatusError(statusCode))
                    {
                      _activityLogWrapper.WriteToActivityLog("SyncError",
                        "ActivityLogSendReceive Response Http response " + statusCode, "", syncId,
                        "", "", "", "", ActivityLog.logid.SYNCERR_Failed_Communication_Error_During_Cmd);
                    }
                    return false;
                  }
                }
              }
            }
          }

          //Decompress the response if encoded in GZip
          Stream dataStream = null;
          try
          {
            // Any failure while reading or decompressing the body is caught here. It leaves
            // hasSuccessResponse false, so Upload returns false without cleanup.
            dataStream = await response.Content.ReadAsStreamAsync();
            if (response.Content.Headers.ContentEncoding.Contains("gzip"))
            {
              // leaveOpen true means disposing the GZipStream does not close the response stream
              // under it; dataStream then refers to the wrapper.
              dataStream = new GZipStream(dataStream, CompressionMode.Decompress, true);
            }

            using (StreamReader responseReader = new StreamReader(dataStream))
            {
              // A plain, case-sensitive substring match on the whole body: a 200 reply without
              // SUCCESS still gives false.
              if (responseReader.ReadToEnd().IndexOf("SUCCESS") != -1)
              {
                hasSuccessResponse = true;
              }
            }
          }
          catch (Exception)
          {
          }
          finally
          {
            dataStream?.Dispose();
          }
        }
        catch (HttpRequestException ex)
        {
          // These handlers see failures outside the per-attempt try, such as reading the log,
          // getting the URL or building the request. Each one logs to both sinks with its own log
          // id and returns false.
          _activityLogWrapper.WriteToActivityLog("SyncError","", "Activity Log Failed. " + ex.Message, syncId, "", "", "", "",
            ActivityLog.logid.SYNCERR_Activity_Log_HttpRequest_Failed);
          _logger.WriteException("ActivityLogSendReceive GetResponse", ex);
          return false;
        }
        catch (ProtocolViolationException ex)
        {
          _activityLogWrapper.WriteToActivityLog("SyncError", "", "Activity Log Failed. " + ex.Message, syncId, "", "", "", "",
            ActivityLog.logid.SYNCERR_Activity_Log_Not_Send);
          _logger.WriteException("ActivityLogSendReceive GetResponse", ex);
          return false;
        }
        catch (Exception ex)
        {
          _activityLogWrapper.WriteToActivityLog("SyncError", "", "Activity Log Failed. " + ex.Message, syncId, "", "", "", "",
            ActivityLog.logid.SYNCERR_Activity_Log_GetResponse_Failed);
          _logger.WriteException("ActivityLogSendReceive GetResponse", ex);
          return false;
        }
        finally
        {
          response?.Dispose();
        }

        // The && short-circuits, so the log is cleaned up only after a SUCCESS reply, and the
        // result is then whatever cleanup returns.
        return hasSuccessResponse && await _activityLogWrapper.CleanUpActivityLog(cleanupTextFileOnly);
      }
    }

    /// <summary>
    /// Meaningful after Upload finishes; for example, 2 means the request was resent twice after
    /// the first attempt.
    /// </summary>
    public int GetRetryCount()
    {
      return _retryCount;
    }

    /// <summary>
    /// Flushes the writer so the log bytes are in reqStream before any copy is made. The returned
    /// lambda builds the POST from the current _requestUrl with a text/plain body, and takes
    /// Content-Length from the copied stream.
    /// </summary>
    private Func<MemoryStream, HttpRequestMessage> CreateRequestMessageAsPlainText(string logContent, Stream reqStream, StreamWriter streamWriter)
    {
      streamWriter.Write(logContent);
      streamWriter.Flush();

      return contentStream =>
      {
        var httpRequestMessage = _commFuncCaller.ConstructRestApiRequestFromUrl(HttpMethod.Post, _requestUrl);
        reqStream.CopyTo(contentStream);
        contentStream.Seek(0, SeekOrigin.Begin);
        httpRequestMessage.Content = new StreamContent(contentStream);
        httpRequestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
        httpRequestMessage.Content.Headers.ContentLength = contentStream.Length;
        return httpRequestMessage;
      };
    }

    private Func<MemoryStream, HttpRequestMessage> CreateRequestMessageAsXml(string logContent, Stream reqStream)
    {
      var settings = new XmlWriterSettings();
      settings.Encoding = Encoding.UTF8;

      using (var xw = System.Xml.XmlWriter.Create(reqStream, settings))
      {
        xw.WriteStartDocument();
        xw.WriteStartElement("MOBILE_COMMUNICATION");
        xw.WriteStartElement("MOBILE_TRANSACTIONS");
        xw.WriteAttributeString("type", "ACTIVITYLOG");
        xw.WriteAttributeString("id", Guid.NewGuid().ToString());
        xw.WriteStartElement("MOBILE_TRANSACTION");
        xw.WriteAttributeString("action", "U");
        xw.WriteAttributeString("id", "NONE");
        xw.WriteStartElement("OBJECT");
        xw.WriteAttributeString("name", "LOG");
        xw.WriteStartElement("FIELD");
        xw.WriteAttributeString("name", "MESSAGE");
        xw.WriteAttributeString("value", logContent);
        xw.WriteEndElement();
        xw.WriteEndElement();
        xw.WriteEndElement();
        xw.WriteEndElement();
        xw.WriteEndElement();
        xw.Flush();
      }

      return (contentStream) =>
      {
        var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, _requestUrl);
        reqStream.CopyTo(contentStream);
        contentStream.Seek(0, SeekOrigin.Begin);
        httpRequestMessage.Content = new StreamContent(contentStream);
        httpRequestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("text/xml");
        return httpRequestMessage;
      };
    }

    /// <summary>
    /// Strips at most one leading line feed; a text starting with two line feeds keeps the second
    /// one.
    /// </summary>
    private async Task<string> BuildActivityLog()
    {
      var activityLogs = await _activityLogWrapper.GetActivityLogsFromTxtFile();
      if (activityLogs.StartsWith("\n"))
      {
        activityLogs = activityLogs.Substring(1);
      }
      return activityLogs; 
    }
  }
}
