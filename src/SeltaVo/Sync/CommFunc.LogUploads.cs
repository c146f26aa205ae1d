/*
 * CommFunc uploads activity logs, crash logs and zipped vtrans files to the server, fetches the
 * whitelist user country option, runs a network account request, and reports sync progress. The
 * log upload handlers are fetched from the service locator on first use and kept in static fields
 * for later calls. Vtrans files are zipped into one archive and posted with retries. The zipped
 * source files move to the sent folder only when the reply body contains "SUCCESS". The Report
 * helpers write into the shared _syncProgressStatus object and then call UpdateProgressUI, and
 * errors in the upload paths are written to ActivityLog.updateActionLog rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using MelneDor.Common.Applications.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Network;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.SynoTor;

namespace SeltaVo.Sync
{
    public static partial class CommFunc
    {
        #region PublicMethods
        /// <summary>
        /// The token is checked once, before any work starts, and is not passed to the fetch below,
        /// so a cancel after this point does not stop the request.
        /// </summary>
        public static async Task GetWhitelistUserCountry(System.Threading.CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested)
            {
                return;
            }

            // The whitelist data is fetched only when proximity search is enabled. A null result
            // or one whose Success is not true leaves the stored option as it was.
            if (TortenexSettings.IsNetworkProximitySearchEnabled == true)
            {
                WhitelistUserCountryData whitelistData = await GetWhitelistUserCountryData();
                if (whitelistData != null && whitelistData.Success == true )
                {
                    TortenexOptions.updateVodOption(TortenexOptions.WHITELISTUSERCOUNTRY, whitelistData.configurationValue);
                }
            }
        }

        /// <summary>
        /// Returns whatever the activity log handler's Upload reports, passing cleanupTextFileOnly
        /// straight through. A false result is also written to the action log under
        /// ERROR_SENDING_LOG with the current syncId. Exceptions thrown by Upload reach the caller.
        /// </summary>
        public static async Task<bool> ActivityLogSendReceive(bool cleanupTextFileOnly = false)
        {
            // The handler is resolved from the service locator once and cached in the static
            // field, so later calls reuse the same instance.
            if (_activityLogUploadHandler == null)
            {
                _activityLogUploadHandler = CommonServiceLocator.ServiceLocator.Current.GetInstance<IActivityLogUploadHandler>();
            }
            var resultUploadLogFromText = await _activityLogUploadHandler.Upload(cleanupTextFileOnly);

            if (!resultUploadLogFromText)
            {
                ActivityLog.updateActionLog(ActivityLogConstants.SYNC_ERROR,
                    string.Empty,
                    ActivityLogConstants.DESCRIPTION_ERROR_SENDING_LOG,
                    syncId,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    ActivityLog.logid.ERROR_SENDING_LOG);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves and caches the crash log handler the same way, then runs its Upload through
        /// RunOnUIAsync and awaits it.
        /// </summary>
        public static async Task SendCrashLog()
        {
            if (_crashLogUploadHandler == null)
            {
                _crashLogUploadHandler = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICrashLogUploadHandler>();
            }
            await ThreadingUtil.RunOnUIAsync(async () => await _crashLogUploadHandler.Upload());
        }

        /// <summary>
        /// Returns true when there was nothing to zip, or when the final server reply body contains
        /// "SUCCESS". Any other outcome returns false and leaves the vtrans files where they are
        /// for a later send. The temporary archive is deleted in every case that reaches the end.
        /// </summary>
        public static async Task<bool> SendVTransZipFiles(SQLiteConnection conn, string session_id, bool isAutoSend)
        {
            int retryCount = 0;
            HttpResponseMessage response = null;
            bool success = false;
            // The shared HttpClient instance is only used here and is not disposed by this method.
            var client = HttpClientInstanceAuth.Instance; // using the singleton instance of HttpClient. 

            // zip vtrans files;
            string zipFile = Path.Combine(CommonFolderPathProvider.VTransUserFolder, "vtrans.zip");
            // The returned list holds the source files that went into the archive. It is what gets
            // moved to SentToServer after a successful upload, and an empty list skips the upload
            // entirely.
            IList<FileInfo> filesZipped = ZipUtils.ZipFiles(zipFile);

            if (filesZipped.Count > 0)
            {
                try
                {
                    // send vtrans zip file
                    string type = isAutoSend ? VtransAutoType : VtransFullType;

                    // The type query value is the auto-send type when isAutoSend is true and the
                    // full type otherwise.
                    string requestUrl = GetRestAPIUrlBase() + "/api/v2/transactions/log/vtrans?type=" + type;
                    // The archive is opened once for all attempts and rewound at the start of each
                    // one.
                    using (var reqStream = new FileStream(zipFile, FileMode.Open, FileAccess.Read))
                    {
                        // retryCount starts at 0 and only grows on a retryable failure, so there
                        // are at most RETRYCOUNT + 1 sends. For example, if RETRYCOUNT were 3, the
                        // sends would run with retryCount 0, 1, 2 and 3, with a 5-second wait
                        // between each.
                        while (retryCount <= RETRYCOUNT)
                        {
                            int statusCode = 0;
                            bool retry = false;
                            // The previous attempt's CopyTo left the position at the end of the
                            // file. Without this rewind, every retry would post an empty body.
                            reqStream.Seek(0, SeekOrigin.Begin);
                            // A fresh request and content stream are built for each attempt
                            // because HttpClient refuses to send the same HttpRequestMessage
                            // twice.
                            using (MemoryStream contentStream = new MemoryStream())
                            using (HttpRequestMessage hrm = new HttpRequestMessage(HttpMethod.Post, requestUrl))
                            {
                                // The auth provider is read on every attempt, so each send uses
                                // the session id and endpoint current at that moment.
                                var authProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAuthProvider>();
                                hrm.Headers.Add(HttpConstants.XVaultSession, authProvider.SessionId);
                                hrm.Headers.Add(HttpConstants.XVaultEndpoint, authProvider.Vault?.XVaultEndPoint);
                                hrm.Headers.Add(HttpConstants.CapabilityLevel, "3");
                                reqStream.CopyTo(contentStream);
                                contentStream.Seek(0, SeekOrigin.Begin);
                                hrm.Content = new StreamContent(contentStream);
                                hrm.Content.Headers.ContentType = new MediaTypeHeaderValue(HttpConstants.ApplicationZip);

                                try
                                {
                                    // After the loop ends, the response from the last attempt is
                                    // the one whose body is read below.
                                    response = await client.SendAsync(hrm);
                                    if (response != null)
                                    {
                                        statusCode = (int) response.StatusCode;
                                        if (response.IsSuccessStatusCode)
                                        {
                                            // The retry-success entry is logged only when the
                                            // success came after at least one retry.
                                            if (retryCount >= 1)
                                            {
                                                // log this retry was successful
                                                ActivityLog.updateActionLog(ActivityLogConstants.SYNC, nameof(SendVTransZipFiles),
                                                    ActivityLogConstants.DESCRIPTION_RETRY_SUCCESSFUL,
                                                    syncId, retryCount.ToString(), string.Empty, string.Empty, string.Empty,
                                                    ActivityLog.logid.SYNC_RETRY_RESULT);
                                            }
                                            break;
                                        }
                                        // Only codes that isRetryError accepts cause a retry. Any
                                        // other non-success code leaves retry false, and the loop
                                        // stops at the else branch below.
                                        if (isRetryError(statusCode))
                                        {
                                            ActivityLog.updateActionLog(ActivityLogConstants.SYNC_ERROR,
                                                "SendVTransZipFiles Response Http response " + statusCode,
                                                string.Empty, syncId,
                                                "SendVTransZipFiles Response Http response " + statusCode,
                                                "SendVTransZipFiles Response Http response " + statusCode,
                                                "SendVTransZipFiles Response Http response " + statusCode,
                                                "SendVTransZipFiles Response Http response " + statusCode,
                                                ActivityLog.logid.SYNC_RETRY_HTTP_ERROR);
                                            retry = true; //retry should only happened when there is an error
                                        }
                                    }
                                    else //null response
                                    {
                                        // A null response is treated as retryable.
                                        retry = true;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // The inner exception text is added to the log only when an
                                    // inner exception exists.
                                    string innerExceptionMessage = e.InnerException == null
                                        ? string.Empty
                                        : string.Format(ActivityLogConstants.INNER_EXCEPTION_MESSAGE,
                                            e.InnerException.Message);
                                    Logger.WriteException("Bad Session", e);
                                    ActivityLog.updateActionLog(ActivityLogConstants.SYNC_ERROR,
                                        "Communication Error During SendVTransZipFiles", e.Message, syncId,
                                        innerExceptionMessage, ActivityLogConstants.URI + requestUrl, string.Empty,
                                        string.Empty, ActivityLog.logid.SYNC_COMMUNICATION_ERROR);
                                    // Any exception thrown by the send is also retried, until the
                                    // retry budget runs out.
                                    retry = true;
                                }

                                // Once retryCount has reached RETRYCOUNT, a retryable failure
                                // falls through to the final branch instead of waiting again.
                                if (retry && retryCount < RETRYCOUNT)
                                {
                                    retryCount++;

                                    // wait to retry
                                    await Task.Delay(5000);
                                    continue;
                                }
                                else
                                {
                                    // statusCode is still 0 when the last attempt threw an
                                    // exception or got a null response, so whether a final entry
                                    // is logged then depends on what isStatusError returns for 0.
                                    if (isStatusError(statusCode))
                                    {
                                        ActivityLog.updateActionLog(ActivityLogConstants.SYNC_ERROR,
                                            "SendVTransZipFiles Response Http response " + statusCode,
                                            string.Empty, syncId, string.Empty, string.Empty, string.Empty,
                                            string.Empty, ActivityLog.logid.SYNC_COMMUNICATION_ERROR);
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // The body is read even when the last status was not a success. The result
                    // depends only on the body text, not on the status code.
                    if (response is not null)
                    {
                        Stream dataStream = null;
                        try
                        {
                            dataStream = await response.Content.ReadAsStreamAsync();
                            // The body is decompressed by hand when the Content-Encoding header
                            // lists gzip. The leaveOpen flag keeps the underlying content stream
                            // open; it is released when the response is disposed in the outer
                            // finally.
                            if (response.Content.Headers.ContentEncoding.Contains(HttpConstants.GZip))
                            {
                                dataStream = new GZipStream(dataStream,CompressionMode.Decompress,true);
                            }
                            using (var dataReader = new StreamReader(dataStream))
                            {
                                // SUCCESS is for DAPI
                                var responseString = dataReader.ReadToEnd();
                                // This is a substring test, so "SUCCESS" anywhere in the body
                                // counts. The test is case-sensitive, so "success" in lower case
                                // does not match.
                                if (responseString.IndexOf("SUCCESS") != -1)
                                {
                                    success = true;
                                    ActivityLog.updateActionLog(ActivityLogConstants.SYNC, string.Empty,
                                        nameof(SendVTransZipFiles), filesZipped.Count.ToString(),
                                        syncId, string.Empty, string.Empty, string.Empty,
                                        ActivityLog.logid.noId);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            ActivityLog.updateActionLog(ActivityLogConstants.SYNC_ERROR, string.Empty,
                                ActivityLogConstants.TITLE_SEND_VTRANS_ZIP_FILES + e.Message, syncId, string.Empty,
                                string.Empty, string.Empty, string.Empty,
                                ActivityLog.logid.noId);
                        }
                        finally
                        {
                            if (dataStream != null)
                                dataStream.Dispose();
                        }
                    }
                }
                catch (Exception e)
                {
                    ActivityLog.updateActionLog(ActivityLogConstants.SYNC_ERROR, string.Empty,
                        ActivityLogConstants.TITLE_SEND_VTRANS_ZIP_FILES + e.Message, syncId, string.Empty,
                        string.Empty, string.Empty, string.Empty,
                        ActivityLog.logid.ERROR_RECORD);
                }
                finally
                {
                    // The response is disposed only here, after its body has been consumed.
                    if (response != null)
                        response.Dispose();
                }

                // Files are moved only after a confirmed success. After a failure they stay in
                // place and will be zipped again on the next call.
                if (success == true)
                {
                    //move vtrans files to SentToServer
                    moveVTransToSent(filesZipped);
                }
            }
            else
            {
                success = true;
            }

            // The archive is deleted after both success and failure, so every call builds a fresh
            // vtrans.zip.
            if (zipFile != null && File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }

            return success;
        }

        /// <summary>
        /// Holds _syncLock for the whole call, so this request cannot overlap other code that takes
        /// the same lock. It returns the body of a 2xx response. In every other case it returns
        /// null, because result is never assigned.
        /// </summary>
        public static async Task<string> doNetworkAccountRequest(string importLink)
        {
            string result = null;
            using (await _syncLock.LockAsync())
            {
                string url = importLink;
                ActivityLog.updateActionLog("Start Network Account Request", null, importLink, ActivityLog.logid.noId);
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // The request is sent only if authentication succeeds or is not needed. Otherwise
                // an "Auth fail" entry is logged and null is returned.
                if (await AuthenticateIfNecessary())
                {
                    sw.Stop();
                    var client = HttpClientInstanceAuth.Instance;
                    using (HttpRequestMessage hrm = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        var authProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAuthProvider>();
                        hrm.Headers.Add(HttpConstants.XVaultSession, authProvider.SessionId);
                        hrm.Headers.Add(HttpConstants.XVaultEndpoint, authProvider.Vault?.XVaultEndPoint);
                        hrm.Headers.Add(HttpConstants.CapabilityLevel, "3");
                        StringBuilder credentials = new StringBuilder();
                        // The login id may be stored URL-encoded, so "%40" is turned back into "@"
                        // before the Basic credentials are built. For example, "a%40b" becomes
                        // "a@b", which is then joined with a fixed password literal and
                        // Base64-encoded.
                        credentials.Append(UserLoginId.Replace("%40", "@")).Append(":pwDoesntMatter");
                        string encodedCredentials = Convert.ToBase64String(new UTF8Encoding().GetBytes(credentials.ToString()));
                        hrm.Headers.Add("Authorization", "Basic " + encodedCredentials);

                        try
                        {
                            sw.Restart();
                            using (HttpResponseMessage response = await client.SendAsync(hrm))
                            {
                                sw.Stop();
                                int statusCode = 0;
                                if (response != null)
                                {
                                    using (Stream dataStream = await response.Content.ReadAsStreamAsync())
                                    using (StreamReader dataReader = new StreamReader(dataStream, Encoding.UTF8))
                                    {
                                        string responseString = await dataReader.ReadToEndAsync();
                                        statusCode = (int)response.StatusCode;
                                        // Any status from 200 to 299 counts as success here.
                                        if (statusCode >= 200 && statusCode <= 299)
                                        {
                                            if (responseString != null)
                                            {
                                                ActivityLog.updateActionLog(ActivityLogConstants.SYNC, "NetworkAccountRequest",
                                                    responseString, string.Empty, syncId, string.Empty, string.Empty, string.Empty,
                                                    ActivityLog.logid.noId);
                                                return responseString;
                                            }
                                            ActivityLog.updateActionLog(ActivityLogConstants.SYNC_ERROR, "NetworkAccountRequest",
                                                responseString, string.Empty, syncId, string.Empty, string.Empty, string.Empty,
                                                ActivityLog.logid.noId);
                                        }
                                        else if (!string.IsNullOrEmpty(responseString))
                                        {
                                            // Any non-2xx body is parsed as JSON, and its
                                            // "message" field is logged when present. A body that
                                            // is not valid JSON makes DeserializeObject throw.
                                            // That exception goes to the catch below and is logged
                                            // as a communication error, and null is returned.
                                            dynamic errorResponse = JsonConvert.DeserializeObject<object>(responseString);
                                            if (errorResponse != null && errorResponse["message"] != null)
                                            {
                                                string message = (string)errorResponse["message"];
                                                ActivityLog.updateActionLog(ActivityLogConstants.SYNC_ERROR, "NetworkAccountRequest",
                                                    message, syncId, string.Empty, string.Empty, string.Empty, string.Empty,
                                                    ActivityLog.logid.noId);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            string innerExceptionMessage = e.InnerException == null
                                ? string.Empty
                                : string.Format(ActivityLogConstants.INNER_EXCEPTION_MESSAGE,
                                    e.InnerException.Message);
                            // The "ses" query parameter is removed from the URL before it is
                            // written to the log.
                            ActivityLog.updateActionLog(ActivityLogConstants.SYNC_ERROR,
                                "Communication error during NetworkAccountRequest", e.Message, syncId,
                                innerExceptionMessage,
                                ActivityLogConstants.URI + UrlQueryUtils.CleanQueryParameterFromUri(url, new string[] { "ses" }),
                                string.Empty, string.Empty, ActivityLog.logid.noId);
                        }
                    }
                }
                else
                {
                    ActivityLog.updateActionLog(ActivityLogConstants.SYNC_ERROR,
                        "Communication error during Network account request", "Auth fail", syncId,
                        string.Empty, string.Empty, string.Empty, string.Empty, ActivityLog.logid.noId);
                }
            }
            return result;
        }

        #endregion

        #region PrivateMethods

        /// <summary>
        /// Asks the server to clear the user's force-refresh flag. A failure is only logged,
        /// together with the server's message, and is not thrown to the caller.
        /// </summary>
        private static async Task ClearForceFullRefreshFlag()
        {
            var syncConfigService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ISyncConfigService>();
            var (result, message) =  await syncConfigService.ClearUserFlagOnServer(ConstantsAPI.FLD_USER_FORCE_REFRESH);
            if (!result)
            {
                ActivityLog.updateActionLog(ActivityLogConstants.SYNC_ERROR, nameof(ClearForceFullRefreshFlag),
                    $"Error clearing {ConstantsAPI.FLD_USER_FORCE_REFRESH} on server: {message}",
                    ActivityLog.logid.noId);
            }
        }

        /// <summary>
        /// Fills the localized "records downloaded" template with DownloadCount and shows it as the
        /// detail line. Nothing happens when no progress status object is set.
        /// </summary>
        internal static void UpdateDownloadCount()
        {
            if (_syncProgressStatus != null)
            {
                _syncProgressStatus.DetailStatus = string.Format(CommonServiceLocator.ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.RecordsDownloaded), DownloadCount);
                UpdateProgressUI(false);
            }
        }
        /// <summary>
        /// Shows the localized "Failed" text and marks the status as an error.
        /// </summary>
        internal static void ReportRefreshFail()
        {
            ReportMessage(CommonServiceLocator.ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.Failed), true);
        }

        /// <summary>
        /// Sets both the main line and the detail line, and both calls mark the status as an error.
        /// </summary>
        internal static void ReportMaintenance()
        {
            ReportMessage(MessageManager.getMessageCatalogWithDefault("SYNC_FAILED", MessageCatalogConstants.MSG_CAT_IPAD, "Sync Failed"), true);
            ReportDetailedMessage(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SYSTEM_MAINTENANCE, MessageCatalogConstants.MSG_CAT_TABLET, "The system is undergoing maintenance, please try again later."), true);
        }
        internal static void ReportNotConnect()
        {
            ReportMessage(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_UNABLE_TO_CONNECT, MessageCatalogConstants.MSG_CAT_TABLET, "Failed. Unable to connect.  Please ensure you are connected to the network, and your user name and password are correct."), true);
        }

        /// <summary>
        /// Unlike ReportMessage, this method has no null check, so callers must make sure
        /// _syncProgressStatus is set before calling it. It also overwrites Status with the
        /// catalog's generic error text.
        /// </summary>
        internal static void ReportError(string message)
        {
            _syncProgressStatus.Progress  = message;
            _syncProgressStatus.Status = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error");
            _syncProgressStatus.Error = true;
            UpdateProgressUI(false);
        }

        /// <summary>
        /// Does nothing when no status object exists. hasError only ever sets Error to true; none
        /// of these helpers sets it back to false.
        /// </summary>
        internal static void ReportMessage(string message, bool hasError = false)
        {
            if (_syncProgressStatus != null)
            {
                _syncProgressStatus.Progress = message;

                if (hasError)
                {
                    _syncProgressStatus.Error = true;
                }
                UpdateProgressUI(false);
            }
        }
        //This is used for more detailed message
        internal static void ReportDetailedMessage(string message, bool hasError = false)
        {
            // Works like ReportMessage but writes to DetailStatus, the secondary line, instead of
            // Progress.
            if (_syncProgressStatus != null)
            {
                _syncProgressStatus.DetailStatus = message;

                if (hasError)
                {
                    _syncProgressStatus.Error = true;
                }
                UpdateProgressUI(false);
            }
        }

        /// <summary>
        /// Unpacks the context's reports, other objects, update transactions and delete
        /// transactions, and returns the task from moveVTransToProcessed.
        /// </summary>
        public static Task MoveVTransToProcessed(MobileTransactionContext mobileTransactionObject)
        {
            return moveVTransToProcessed(
                mobileTransactionObject.Reports,
                mobileTransactionObject.OtherObjects,
                mobileTransactionObject.UpdateTransactions,
                mobileTransactionObject.DeleteTransactions);
        }

        /// <summary>
        /// Moves each sent file into the SentToServer folder, creating the folder when needed. If
        /// the folder cannot be obtained, nothing moves.
        /// </summary>
        private static void moveVTransToSent(IEnumerable<FileInfo> sentFiles)
        {
            var nSentToServer = DirectoryHelpers.CreateDirectory(CommonFolderPathProvider.SentToServerFolder);
            if (nSentToServer is not null)
            {
                try
                {
                    foreach (var file in sentFiles)
                    {
                        // The overwrite flag replaces any earlier file with the same name in
                        // SentToServer.
                        file.MoveTo(Path.Combine(nSentToServer.FullName, file.Name), true);
                    }
                }
                catch (Exception e)
                {
                    // An exception stops the loop at the failing file. Files moved before it stay
                    // moved, the rest stay where they were, and the error is only logged.
                    ActivityLog.updateActionLog($"{nameof(moveVTransToSent)}",null,e.Message,ActivityLog.logid.noId);
                }
            }
        }

        private static async Task DeleteMultiProductKMFolder()
        {
        }

        #endregion
    }
}
