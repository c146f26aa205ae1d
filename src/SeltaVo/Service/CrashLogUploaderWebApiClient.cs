/*
 * Sends one crash log file to the REST crash log endpoint as a text/plain POST and returns whether
 * the server accepted it. The file is read into memory again on each attempt, and
 * ConstructRestApiRequestFromUrl builds the request. Retryable statuses, null responses and
 * exceptions are retried, up to five attempts in all. A success status counts only when the body
 * contains SUCCESS.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using SeltaVo.Auth;

namespace SeltaVo.Service
{
  public class CrashLogUploaderWebApiClient : ICrashLogUploaderWebApiClient
  {
    private string _requestUrl;
    private const int RetryCount = 5;
    private const string UploadCrashLog = "UploadCrashLog";
    private const string Sync = "Sync";
    private const string SyncError = nameof(SyncError);
    private readonly ICommFuncCallerEx _commFuncCaller;
    private readonly IAuthLogger _logger;
    private readonly IActivityLogWrapper _activityLogWrapper;
    /// <summary>
    /// Optional factory; when it is set, each attempt gets a new HttpClient over a new handler, and
    /// the five second wait between retries is skipped.
    /// </summary>
    private readonly Func<HttpMessageHandler> _httpMessageHandlerFunc;

    public CrashLogUploaderWebApiClient(IAuthLogger logger, ICommFuncCallerEx commFuncCaller, IActivityLogWrapper activityLogWrapper, Func<HttpMessageHandler> httpMessageHandlerFunc = null)
    {
      if (commFuncCaller == null)
      {
        throw new ArgumentNullException(nameof(commFuncCaller));
      }
      if (logger == null)
      {
        throw new ArgumentNullException(nameof(logger));
      }
      if (activityLogWrapper == null)
      {
        throw new ArgumentNullException(nameof(activityLogWrapper));
      }
      _commFuncCaller = commFuncCaller;
      _logger = logger;
      _activityLogWrapper = activityLogWrapper;
      _httpMessageHandlerFunc = httpMessageHandlerFunc;
    }

    /// <summary>
    /// Returns false on every failure, including a missing or unreadable file, which throws when
    /// the FileStream opens and ends in the outer catch.
    /// </summary>
    public async Task<bool> UploadStorageFile(string storageFile)
    {
      var retryCount = 0;
      _requestUrl = _commFuncCaller.GetRestApiBaseUrl() + "/api/v2/transactions/log/crash";
      var syncId = _commFuncCaller.GetSyncId();
      try
      {
        // Trace when every failure is retryable: attempts run at retryCount 0 through 4. The fifth
        // raises it to 5, this test then fails, and the final return false runs without the
        // IsStatusError log.
        while (retryCount < RetryCount)
        {
          var statusCode = 0;
          var retry = false;
          var client = _httpMessageHandlerFunc != null ? new HttpClient(_httpMessageHandlerFunc()) : HttpClientInstanceAuth.Instance;
          using (var contentStream = new MemoryStream())
          {
            using (var stream = new FileStream(storageFile, FileMode.Open, FileAccess.Read))
            {
              using (var requestMessage = _commFuncCaller.ConstructRestApiRequestFromUrl(HttpMethod.Post, _requestUrl))
              {
                stream.CopyTo(contentStream);
                contentStream.Seek(0, SeekOrigin.Begin);
                requestMessage.Content = new StreamContent(contentStream);
                // The buffer was rewound before wrapping, so StreamContent sends it from the
                // start, and ContentLength matches the whole copied file.
                requestMessage.Content.Headers.ContentLength = contentStream.Length;
                requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                try
                {
                  using (var response = await client.SendAsync(requestMessage))
                  {
                    if (response != null)
                    {
                      statusCode = (int)response.StatusCode;
                      if (response.IsSuccessStatusCode)
                      {
                        if (retryCount >= 1)
                        {
                          _activityLogWrapper.WriteToActivityLog(Sync, UploadCrashLog + " Retry successful.", syncId, retryCount.ToString());
                        }
                        // A success status whose body lacks SUCCESS returns false at once, with no
                        // retry.
                        if ((await response.Content.ReadAsStringAsync()).IndexOf("SUCCESS") < 0)
                        {
                          return false;
                        }
                        return true;
                      }
                      else
                      {
                        if (_commFuncCaller.IsRetryError(statusCode))
                        {
                          _activityLogWrapper.WriteToActivityLog(SyncError, $"{UploadCrashLog} SendCommnication Response Http response {statusCode}", syncId);
                          retry = true;
                        }
                        else
                        {
                          retry = false;
                        }
                      }
                    }
                    else
                    {
                      retry = true;
                    }
                  }
                }
                catch (Exception ex)
                {
                  var innerExceptionMessage = ex.InnerException == null
                    ? string.Empty
                    : string.Format("InnerExceptionMessage: {0}", ex.InnerException.Message);

                  _logger.WriteException("Bad Session", ex);
                  _activityLogWrapper.WriteToActivityLog(SyncError, $"Communication Error During {UploadCrashLog}. Message:{ex.Message} URI: { SeltaVo.Utils.UrlQueryUtils.CleanQueryParameterFromUri(_requestUrl, new [] { "ses" })} {innerExceptionMessage}", syncId);
                  retry = true;
                }
                // Inside the loop retryCount is always below RetryCount, so any retryable failure
                // continues to the next attempt.
                if (retry && retryCount < RetryCount)
                {
                  retryCount++;
                  if (_httpMessageHandlerFunc == null)
                  {
                    await Task.Delay(5000).ConfigureAwait(false);
                  }
                  continue;
                }
                // Reached only for a non-retryable failing status; it is logged when IsStatusError
                // accepts the code.
                if (_commFuncCaller.IsStatusError(statusCode))
                {
                   _activityLogWrapper.WriteToActivityLog(SyncError, $"{UploadCrashLog} Http response {statusCode}", syncId);

                }
                return false;
              }
            }
          }
        }
      }
      catch(Exception ex)
      {
        // Catches what the per-attempt try does not cover, such as opening the file or building
        // the request.
        _activityLogWrapper.WriteToActivityLog(SyncError, UploadCrashLog + " " + ex.Message, syncId);
        return false;
      }
      return false;
    }
  }
}
