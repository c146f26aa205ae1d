/*
 * Runs the sync round trips of the desktop client: first-time refresh, metadata and data receive,
 * object-id syncs, transaction uploads and post-sync cleanup. FirstRefresh chains the steps in a
 * fixed order: session refresh, metadata pass, a tracking upload, data receive, optional analytics
 * and Nitro downloads, then a second tracking upload. Most methods only resolve a service from the
 * service locator (SyncClient, IObjectIdSyncService, BuildTransactionContext,
 * IMobileTransactionUploaderAPI) and forward to it. Sync tracking writes a one-row XML transaction
 * file and uploads it through SendCommunication, which retries the HTTP post. The methods share
 * static state of the partial class, such as syncStats, syncId, SessionId, _syncProgressStatus,
 * forced and IsSystemMaint, so values set in one step are read by later ones.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using HtmlAgilityPack;
using Microsoft.UI.Xaml;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync.Nitro;
using SeltaVo.Sync.Vault;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Services.Interfaces;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Models.Settings;
using MelneDor.Common.Applications.Services;

namespace SeltaVo.Sync
{
    public static partial class CommFunc
    {
        /// <summary>
        /// Returns false when the session can't be refreshed, when the metadata or data pass fails,
        /// when analytics download fails, or when anything throws. A failed Nitro refresh only sets
        /// the error status, and the method still goes on to return true. The metadata pass must
        /// succeed before the first tracking upload and the data pass run.
        /// </summary>
        public static async Task<bool> FirstRefresh(SQLiteConnection conn, CancellationToken cancelToken)
        {
            // only used for initial Setup refresh
            try
            {
                // Resets the shared download counter so counts from an earlier run don't carry
                // into this refresh.
                DownloadCount = 0;
                // On failure the status gets the connection error text and the common "Error"
                // title, the UI is refreshed and an activity log entry is written before
                // returning. No metadata or data request is made.
                bool isConnected = await RefreshSessionForOnline();
                Logger.Debug("session id", string.IsNullOrEmpty(SessionId) ? "<none>" : "<redacted>");
                if (!isConnected)
                {
                    _syncProgressStatus.Progress = connectionErrorMsg;
                    _syncProgressStatus.Status = MessageManager.getMessageCatalogWithDefault(DbConnectionProvider.SqliteConn, MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error");
                    _syncProgressStatus.Error = true;
                    // Copies the shared authError flag onto the status, so whoever reads the
                    // status can tell an auth failure apart from a plain connection failure.
                    _syncProgressStatus.IsAuthError = authError;
                    UpdateProgressUI(false);
                    ActivityLog.updateActionLog("SyncError", "", connectionErrorMsg, syncId, "", "", "", "", ActivityLog.logid.FirstRefreshConnectionError);
                    // redundant to metadatasendreceive error logging
                    return false;
                }

                _syncProgressStatus.Progress = ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.SYNC_ONLINE_MSG);
                UpdateProgressUI(false);
                // This is the metadata pass of a full sync, reported in the 0 to 50 progress
                // range. It uses the shared SqliteConn rather than the conn argument, which is
                // only handed to AnalyticsSync below.
                if (!await MetadataSendReceive(DbConnectionProvider.SqliteConn, SessionId, cancelToken, 0, 50, SyncType.FullSync, false))
                {
                    return (false);
                }
                // Clears the shared forced flag after the metadata pass, so the AnalyticsSync
                // built below is always constructed with forced set to false.
                forced = false;

                await sendSyncTracking(cancelToken, DbConnectionProvider.SqliteConn);

                if (!await DataReceive(DbConnectionProvider.SqliteConn, SessionId, cancelToken, SyncType.FullSync))
                {
                    return (false);
                }

                // Sets the flag that the final tracking upload at the end of the method reports as
                // download_processed__v = "true".
                syncStats.DownloadSuccessful = true;

                if (AnalyticsSync.IsAnalyticsEnabled())
                {
                    // Set analytics sync period to end today (i.e., 23:59:59).
                    ParseUtils.updateAnalyticsTimestamp(DbConnectionProvider.SqliteConn3);

                    // A new AnalyticsSync is created for each run, so its session, cancel token
                    // and sync id come from this run.
                    analyticsSync = new AnalyticsSync(conn, SessionId, cancelToken, RETRYCOUNT, syncId, forced, IsSystemMaint, _syncProgressStatus);

                    // On an analytics failure the method shows the error and returns false, which
                    // also skips the Nitro refresh and the final tracking upload.
                    bool analyticsSuccess = await analyticsSync.DownloadAnalytics();
                    if (!analyticsSuccess)
                    {
                        _syncProgressStatus.Progress = MessageManager.getMessageCatalogWithDefault(DbConnectionProvider.SqliteConn, "UNABLE_DOWNLOAD_VINSIGHTS", MessageCatalogConstants.MSG_CAT_TABLET, "Unable to download VInsights data.  Please check your network connection and try again.");
                        _syncProgressStatus.Error = true;
                        UpdateProgressUI(false);
                        return false;
                    }
                }
                else if (syncStats != null)
                {
                    // With analytics turned off, VInsights is marked successful so that the
                    // tracking record reports vinsights_processed__v as "true" instead of "false".
                    syncStats.VInsightsSuccessful = true;
                }

                // Refresh NITRO and if local data source dependencies have changed, regenerate.
                if (NitroSync.Instance.IsEnabled())
                {
                    // Nitro refreshes only when ConfirmNitroSync returns true. A failed refresh
                    // shows an error but doesn't change the return value.
                    bool shouldSync = await NitroSync.Instance.ConfirmNitroSync();
                    if (shouldSync)
                    {
                        bool refreshSuccess = await NitroSync.Instance.Refresh(cancelToken);
                        if (!refreshSuccess)
                        {
                            _syncProgressStatus.Progress = MessageManager.getMessageCatalogWithDefault(DbConnectionProvider.SqliteConn, "UNABLE_DOWNLOAD_NITRO", MessageCatalogConstants.MSG_CAT_TABLET, "Unable to download Nitro data.  Please check your network connection and try again.");
                            _syncProgressStatus.Error = true;
                            UpdateProgressUI(false);
                        }
                    }
                }

                // The second tracking upload carries the download, VInsights and Nitro flags as
                // they stand at the end of this run.
                await sendSyncTracking(cancelToken, DbConnectionProvider.SqliteConn);
            }
            catch (Exception ex)
            {
                // Any exception is logged under "FullRefresh" and turned into false. No tracking
                // record is sent for that run.
                Logger.WriteException("FullRefresh", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves SyncClient on each call and forwards the connection, token, sync type and
        /// auto-send flag to it. Its boolean result is returned as is.
        /// </summary>
        public static async Task<bool> MetadataSendReceive(SQLiteConnection conn, string session_id, CancellationToken cancelToken, int startProgress, int endProgress, SyncType syncType, bool isAutoSend, List<string> sendObjectTypes)
        {
            try
            {
                // Resolving inside the try means a missing SyncClient registration is logged and
                // becomes false instead of an exception for the caller.
                var syncClient = ServiceLocator.Current.GetInstance<SyncClient>();
                return await syncClient.MetadataSendReceive(conn, cancelToken, syncType, isAutoSend);
            }
            catch (Exception ex)
            {
                Logger.WriteException("SyncClient Service not located.", ex);
                return false;
            }
        }

        /// <summary>
        /// Overload for callers with no object type filter; passes an empty list. Without a range and
        /// type it is the metadata pass of an incremental sync (0 to 100).
        /// </summary>
        public static Task<bool> MetadataSendReceive(SQLiteConnection conn, string session_id, CancellationToken cancelToken = default, int startProgress = 0, int endProgress = 100, SyncType syncType = SyncType.INCREMENTAL, bool isAutoSend = false)
        {
            return MetadataSendReceive(conn, session_id, cancelToken, startProgress, endProgress, syncType, isAutoSend, new List<string>());
        }

        /// <summary>
        /// Passes the shared _syncProgressStatus, so SyncClient reports data progress on the same
        /// status object that FirstRefresh updates.
        /// </summary>
        public static async Task<bool> DataReceive(SQLiteConnection conn, string session_id, System.Threading.CancellationToken cancelToken, SyncType syncType)
        {
            try
            {
                var syncClient = ServiceLocator.Current.GetInstance<SyncClient>();
                return await syncClient.DataReceive(conn, cancelToken, syncType, _syncProgressStatus);
            }
            catch (Exception ex)
            {
                Logger.WriteException("SyncClient Service not located.", ex);
                return false;
            }
        }

        public static void UpdateAutoSyncMergeData()
        {
            // Opens a separate connection just for the column migration. The using block disposes
            // it when the migration returns or throws.
            using (var conn = DbFunc.NewDbConn)
            {
                DatabaseFunc.MigrateInjectedColumns(conn);
            }
        }

        /// <summary>
        /// During system maintenance it logs a maintenance entry and returns a completed false task
        /// without calling the service. Otherwise it receives the listed account__v ids, and
        /// commitChanges is passed through unchanged.
        /// </summary>
        public static Task<bool> AccountsReceive(SQLiteConnection conn, CancellationToken cancelToken, List<string> accounts, bool commitChanges)
        {
            if (IsSystemMaint)
            {
                ActivityLog.updateActionLog(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_SYNC, MessageCatalogConstants.MSG_CAT_TABLET), "", MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_SERVER_MAINTENANCE, MessageCatalogConstants.MSG_CAT_TABLET), syncId, "", "", "", "", ActivityLog.logid.ServerMaintenance);
                return Task.FromResult(false);
            }
            else
            {
                return ServiceLocator.Current.GetInstance<IObjectIdSyncService>().Receive("account__v", accounts, cancelToken, null, commitChanges);
            }
        }

        /// <summary>
        /// The range is inclusive at both ends. For example, 500 and 503 return true, while 404,
        /// 499 and 600 return false.
        /// </summary>
        public static bool isRetryError(int statusCode)
        {
            // return true on any 500 level error code
            if (statusCode >= 500 && statusCode <= 599)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Any code above 299 counts, including 3xx and 4xx. A code of 0, which SendCommunication
        /// keeps when no response arrived, doesn't count, so such attempts are not logged again as
        /// HTTP errors.
        /// </summary>
        public static bool isStatusError(int statusCode)
        {
            // return true on any none 200 error code
            if (statusCode > 299)
            {
                return true;
            }
            return false;
        }

        internal static async Task<bool> getLoginSessionId()
        {
            // This is a plain alias that returns the session refresh result unchanged.
            return await RefreshSessionForOnline();
        }
        public static FileInfo GetTransFile(string file_name)
        {
            // Builds the target path inside the user's transaction folder from the given file
            // name.
            string finalOutTransFilePath = Path.Combine(CommonFolderPathProvider.VTransUserFolder, file_name);
            // FileMode.Create creates the file or empties an existing one with the same name. The
            // empty using block closes the handle at once so the caller can reopen the file.
            using (FileStream fs = new FileStream(finalOutTransFilePath, FileMode.Create, FileAccess.ReadWrite)) { }
            FileInfo file_out = null;
            // The result is null only when the file is missing right after creation. Callers such
            // as SendSyncTracking treat null as "nothing to send".
            if (File.Exists(finalOutTransFilePath))
            {
                file_out = new FileInfo(finalOutTransFilePath);
            }
            return file_out;
        }

        internal static async Task<bool> DoesAccountDeltaRequireRefresh(SQLiteConnection conn, string session_id, CancellationToken cancelToken)
        {
            IObjectIdSyncService objectIdSyncService = ServiceLocator.Current.GetInstance<IObjectIdSyncService>();
            // The account cap comes from the analytic_account_cap__v setting, falling back to
            // 50000 when the setting is not present.
            int cap = TortenexSettings.GetIntegerWithDefault("analytic_account_cap__v", "ANALYTIC_ACCOUNT_CAP", MessageCatalogConstants.MSG_CAT_TABLET, 50000);
            // Only the account__v type, the fixed value 10000 and the cap reach the service. The
            // result is the service's answer, returned unchanged.
            return await objectIdSyncService.DoesIdDeltaRequireRefresh("account__v", 10000, cap);
        }

        internal static async Task<bool> SyncObjectIds(IEnumerable<string> objectTypes)
        {
            // Uses the same maintenance guard and log entry as AccountsReceive, so no object types
            // are synced while the server is in maintenance.
            if (IsSystemMaint)
            {
                ActivityLog.updateActionLog(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_SYNC, MessageCatalogConstants.MSG_CAT_TABLET), "", MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_SERVER_MAINTENANCE, MessageCatalogConstants.MSG_CAT_TABLET), syncId, "", "", "", "", ActivityLog.logid.ServerMaintenance);
                return false;
            }

            return await ServiceLocator.Current.GetInstance<IObjectIdSyncService>().SyncObjectTypes(objectTypes);
        }

        static Task sendSyncTracking(CancellationToken cancelToken, SQLiteConnection conn)
        {
            // Shortcut that sends the tracking record for the class-wide syncStats.
            return SendSyncTracking(cancelToken, conn, syncStats);
        }

        public static async Task SendSyncTracking(CancellationToken cancelToken, SQLiteConnection conn, SyncStats syncStats)
        {
            // The tracking record is only built when sync_tracking__v is described, is creatable
            // and stats were passed. Otherwise one of the two log entries below is written.
            DescribeObjectResult trackingObj = MetadataProvider.GetDescribeObjectResult("sync_tracking__v");
            if (trackingObj != null && trackingObj.Creatable && syncStats != null)
            {
                // do a sync tracking object row
                var trackingId = syncStats is NitroSyncStats ? "VDS" + syncId : syncId;
                var dbValuesMap = new Dictionary<String, String>();
                // MobileId and OwnerId are written back onto the passed stats object, so the field
                // loop below reads them from there.
                syncStats.MobileId = trackingId;
                SeltaVo.Metadata.GetUserInfoResult userInfo;
                userInfo = MetadataProvider.GetUserInfo();
                if (userInfo != null)
                {
                    syncStats.OwnerId = userInfo.userId;
                }
                // Only fields listed in the describe are written, and names are matched with
                // case-sensitive Equals. A tracking field the describe lacks is simply left out of
                // the row.
                foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field field in trackingObj.Fields)
                {
                    if (field.Name.Equals("id"))
                    {
                        dbValuesMap.Add(field.Name, trackingId);
                    }
                    else if (field.Name.Equals("ownerid__v"))
                    {
                        dbValuesMap.Add(field.Name, syncStats.OwnerId);
                    }
                    else if (field.Name.Equals("mobile_id__v"))
                    {
                        dbValuesMap.Add(field.Name, syncStats.MobileId);
                    }
                    else if (field.Name.Equals("sync_type__v"))
                    {
                        dbValuesMap.Add(field.Name, syncStats.SyncType);
                    }
                    else if (field.Name.Equals("sync_start_datetime__v"))
                    {
                        // The start and end timestamps are omitted from the row when they have no
                        // value, instead of being written as empty strings.
                        if (syncStats.StartTimestamp.HasValue)
                        {
                            dbValuesMap.Add(field.Name, LocalizationUtils.convertSourceDatetimeToDBString(syncStats.StartTimestamp));
                        }
                    }
                    else if (field.Name.Equals("sync_completed_datetime__v"))
                    {
                        if (syncStats.EndTimestamp.HasValue)
                        {
                            dbValuesMap.Add(field.Name, LocalizationUtils.convertSourceDatetimeToDBString(syncStats.EndTimestamp));
                        }
                    }
                    else if (field.Name.Equals("upload_processed__v"))
                    {
                        // Boolean flags are written as the lowercase strings "true" or "false",
                        // the same form used for every flag in this loop.
                        dbValuesMap.Add(field.Name, syncStats.UploadSuccessful ? "true" : "false");
                    }
                    else if (field.Name.Equals("download_processed__v"))
                    {
                        dbValuesMap.Add(field.Name, syncStats.DownloadSuccessful ? "true" : "false");
                    }
                    else if (field.Name.Equals("vinsights_processed__v"))
                    {
                        dbValuesMap.Add(field.Name, syncStats.VInsightsSuccessful ? "true" : "false");
                    }
                    else if (field.Name.Equals("version__v"))
                    {
                        dbValuesMap.Add(field.Name, "Desktop Transactions Win " + AppConst.VERSION_NUMBER);
                    }
                    else if (field.Name.Equals("canceled__v"))
                    {
                        dbValuesMap.Add(field.Name, syncStats.Canceled ? "true" : "false");
                    }
                    else if (field.Name.Equals("media_processed__v"))
                    {
                        dbValuesMap.Add(field.Name, syncStats.MediaProcessed ? "true" : "false");
                    }
                    else if (field.Name.Equals("vds_processed__v"))
                    {
                        dbValuesMap.Add(field.Name, syncStats.NitroSuccessful ? "true" : "false");
                    }
                }


                // These two flags go to the XML writer along with the field values, so the row is
                // sent as changed rather than new.
                dbValuesMap.Add("IsNew_vod", "false");
                dbValuesMap.Add("IsChanged_vod", "true");

                HashSet<string> dbKeyFields = new HashSet<string>();
                // "id" is the only key field passed to the XML writer for this row.
                dbKeyFields.Add("id");
                // The file name is "s" plus the local time down to milliseconds plus ".xml". Two
                // calls within the same millisecond get the same name, and the second call empties
                // the first file.
                FileInfo file_out = GetTransFile("s" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xml");
                if (file_out != null)
                {
                    // The file is opened with FileMode.Open because GetTransFile has already
                    // created it and closed its handle.
                    using (System.IO.Stream stream = new FileStream(file_out.FullName, FileMode.Open, FileAccess.Write))
                    {
                        XmlWriterSettings settings = new XmlWriterSettings();
                        settings.Encoding = Encoding.UTF8;
                        // The writer isn't wrapped in a using block, so the Flush at the end is
                        // what pushes its buffered output into the file before the stream is
                        // closed.
                        XmlWriter xmlWriter = XmlWriter.Create(stream, settings);
                        HashSet<string> updatedRow = new HashSet<string>(); // adding and updating a row sets the treatment of updates.  since there is only one update, going to do some optimization
                        xmlWriter.WriteStartDocument();
                        xmlWriter.WriteStartElement("MOBILE_COMMUNICATION");
                        // The root element carries the last sync timestamp from the metadata
                        // database and the type "SyncTracking".
                        string mobLastSyncTs = MetadataDbService.GetLastSyncTimestamp();
                        xmlWriter.WriteAttributeString("LastSyncTs", mobLastSyncTs);
                        xmlWriter.WriteAttributeString("Type", "SyncTracking");
                        // Writes a newline text node between the root start tag and the
                        // transactions element.
                        xmlWriter.WriteValue("\n");
                        xmlWriter.WriteStartElement("MOBILE_TRANSACTIONS");
                        xmlWriter.WriteAttributeString("type", "sync_tracking__v");
                        xmlWriter.WriteAttributeString("id", trackingId);
                        MobileXMLHelpers.WriteMobileCommObject(conn, xmlWriter, "sync_tracking__v", dbValuesMap, updatedRow, dbKeyFields);
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndDocument();
                        xmlWriter.Flush();
                    }
                    // The communication object mirrors the single transaction written to the file,
                    // and both use trackingId as their id.
                    MobileCommunication comm = new MobileCommunication();
                    MobileTransactions transactions = new MobileTransactions();
                    transactions.TransactionId = trackingId;
                    MobileTransaction transaction = new MobileTransaction();
                    transaction.TransactionId = trackingId;
                    transactions.Transactions.Add(transaction);
                    comm.TransactionGroups.Add(transactions);
                    // The upload's boolean result is not checked. The file is deleted afterwards
                    // whether the upload succeeded or not.
                    await SendCommunication(SessionId, comm, file_out);
                }
                // Deletion errors are swallowed so a locked file can't fail the sync. In that case
                // the file stays in the transaction folder.
                try
                {
                    if (file_out != null)
                    {
                        file_out.Delete();
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                if (trackingObj == null)
                {
                    ActivityLog.updateActionLog("Sync", "", "sync_tracking__v does not exist.  No tracking data sent.", syncId, "", "", "", "", ActivityLog.logid.SyncTrackingMissing);
                }
                else
                {
                    ActivityLog.updateActionLog("Sync", "", "sync_tracking__v is not creatable.  No tracking data sent.", syncId, "", "", "", "", ActivityLog.logid.SyncTrackingNotCreatable);
                }
            }
        }

        /// <summary>
        /// Returns true only when the server answers with a success status. It returns false for a
        /// null file, a read error, an exhausted retry budget, a non-retryable status or an outer
        /// exception.
        /// </summary>
        internal static async Task<bool> SendCommunication(string session_id, MobileCommunication comm, FileInfo file_out)
        {
            if (file_out == null)
            {
                return false;
            }
            Logger.Info("SendCommunication file_out name", file_out.Name);
            HttpResponseMessage response = null;
            try
            {
                bool isAutoSend = false;
                // Auto-send syncs, recognised by the "autosend__v" sync type on the shared stats,
                // post through a separate HttpClient instance.
                if (syncStats != null && syncStats.SyncType == "autosend__v")
                {
                    isAutoSend = true;
                }
                var client = isAutoSend ? HttpClientInstanceAuto.Instance : HttpClientInstance.Instance;
                var rtsDownloader = ServiceLocator.Current.GetInstance<IAutoSyncDownloadWebApiClient>();
                // The device ID is fetched once before the attempts. It is replaced only when a
                // 400 response asks for re-registration.
                string deviceID = await rtsDownloader.GetDeviceIDAsync(true, true);
                try
                {
                    int retryCount = 0;
                    //Open the file and OPEN the stream
                    using (Stream stream = file_out.OpenRead())
                    {
                        using (StreamReader rdr = new StreamReader(stream))
                        {
                            using (Stream reqStream = new MemoryStream())
                            {
                                using (StreamWriter wrtr = new StreamWriter(reqStream))
                                {
                                    try
                                    {
                                        // copy the input ot a memory stream
                                        if (rdr != null)
                                        {
                                            // Copies the file into memory line by line. The
                                            // StreamWriter rewrites every line ending with its own
                                            // newline and adds one after the last line.
                                            string line = rdr.ReadLine();

                                            while (line != null)
                                            {
                                                wrtr.WriteLine(line);
                                                line = rdr.ReadLine();
                                            }
                                        }
                                        wrtr.Flush();
                                    }
                                    catch (IOException ex)
                                    {
                                        Logger.WriteException("TransactionSend", ex);
                                        return false;
                                    }

                                    // The loop allows up to RETRYCOUNT + 1 tries. With RETRYCOUNT
                                    // 3, four failed auth checks raise retryCount to 4, the loop
                                    // ends, and control reaches the final return false.
                                    while (retryCount <= RETRYCOUNT)
                                    {
                                        if (!await _authService.EnsureAuthenticated(true))
                                        {
                                            // A failed auth check uses up one retry and waits 5
                                            // seconds. No request is sent for that round.
                                            ActivityLog.updateActionLog("Sync", "SendCommnication", "Auth error: failed to ReconnectOn401or403 in SendCommunication()", syncId, (++retryCount).ToString(), "", "", "", ActivityLog.logid.SendCommunicationInfo);
                                            await Task.Delay(5000);
                                            continue;
                                        }

                                        int statusCode = 0;
                                        bool retry = false;
                                        // Rewinds the shared in-memory body so each attempt sends
                                        // the whole content from the start.
                                        reqStream.Seek(0, SeekOrigin.Begin);
                                        string requestURL = GetRestAPIUrlBase() + "/api/v1/transactions/upload";

                                        // A fresh content stream and request message are built on
                                        // every attempt, because HttpClient refuses to send the
                                        // same request message twice.
                                        using (MemoryStream contentStream = new MemoryStream())
                                        {
                                            using (var requestMessage = ConstructRESTAPIRequestFromURL(HttpMethod.Post, requestURL))
                                            {
                                                try
                                                {
                                                    requestMessage.Headers.Add("device", "winmodern__v");
                                                    if (!string.IsNullOrWhiteSpace(deviceID))
                                                        requestMessage.Headers.Add("deviceId", deviceID);
                                                    requestMessage.Headers.Add("softwareVersion", Version);

                                                    reqStream.CopyTo(contentStream);
                                                    contentStream.Seek(0, SeekOrigin.Begin);

                                                    requestMessage.Content = new StreamContent(contentStream);
                                                    requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("text/xml");
                                                    // Content length is set from the in-memory copy,
                                                    // which already holds the full body.
                                                    requestMessage.Content.Headers.ContentLength = contentStream.Length;
                                                    //XSYNC headers
                                                    requestMessage.Content.Headers.Add("X-SYNC-Device", "winmodern__v");
                                                    requestMessage.Content.Headers.Add("X-SYNC-SyncId", syncId);
                                                    requestMessage.Headers.Add("Accept-Encoding", "gzip");
                                                    response = await client.SendAsync(requestMessage);
                                                    if (response != null)
                                                    {
                                                        statusCode = (int)response.StatusCode;
                                                        if (response.IsSuccessStatusCode)
                                                        {
                                                            if (retryCount >= 1)
                                                            {
                                                                ActivityLog.updateActionLog("Sync", "SendCommnication", "Retry successful.", syncId, retryCount.ToString(), "", "", "", ActivityLog.logid.SendCommunicationInfo);
                                                            }
                                                            return true;
                                                        }
                                                        else
                                                        {
                                                            // A 400 is retried only when the response body asks
                                                            // for re-registration, and then only after a new
                                                            // device ID has been forced. Any other 400 ends up
                                                            // in the error log and returns false.
                                                            if (response.StatusCode == HttpStatusCode.BadRequest)
                                                            {
                                                                if (await AutoSyncDownloadWebApiClient.ResponseIndicatesRegistrationRequired(response))
                                                                {
                                                                    ActivityLog.updateActionLog("SyncError", "CommFunc", "Sync server requires device ID re-registration. Requesting new device ID...");
                                                                    deviceID = await rtsDownloader.GetDeviceIDAsync(true, true, forceRefresh: true);
                                                                    retry = true;
                                                                }
                                                            }
                                                            else if (isRetryError(statusCode))
                                                            {
                                                                // A 5xx status is logged as a retry entry before the
                                                                // next attempt.
                                                                ActivityLog.updateActionLog("SyncError", "SendCommnication Response Http response " + statusCode.ToString(), "", syncId, "", "", "", "", ActivityLog.logid.SendCommunicationRetry);
                                                                retry = true;
                                                            }
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // A null response is treated like a retryable server
                                                        // error.
                                                        retry = true;
                                                    }


                                                }
                                                catch (Exception ex)
                                                {
                                                    // Exceptions such as timeouts or network failures
                                                    // are logged with the inner exception message and
                                                    // the request URL, then retried.
                                                    string innerExceptionMessage = ex.InnerException == null ? string.Empty : string.Format("InnerExceptionMessage: {0}", ex.InnerException.Message);
                                                    Logger.WriteException("Bad Session", ex);
                                                    ActivityLog.updateActionLog("SyncError", "Communication Error During SendCommnication", ex.Message, syncId, innerExceptionMessage, "URI: " + requestURL, "", "", ActivityLog.logid.SendCommunicationError);
                                                    retry = true;
                                                }

                                                // Retries continue only while retryCount is below
                                                // RETRYCOUNT, and auth failures draw from the same
                                                // budget. After that a status above 299 is logged,
                                                // while a status of 0 left by an exception is not
                                                // logged again.
                                                if (retry && retryCount < RETRYCOUNT)
                                                {
                                                    retryCount++;
                                                    await Task.Delay(5000);
                                                    continue;
                                                }
                                                else if (isStatusError(statusCode))
                                                {
                                                    ActivityLog.updateActionLog("SyncError", "SendCommnication Response Http response " + statusCode.ToString(), "", syncId, "", "", "", "", ActivityLog.logid.SendCommunicationError);
                                                }

                                                return false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("SendCommunication", e);
                    return false;
                }
            }
            finally
            {
                // Disposes the response held in the shared variable after the attempts end,
                // whether they returned or threw.
                response?.Dispose();
            }

            // Reached only when every attempt failed authentication, so nothing was uploaded.
            return false;

        }

        public static Task<int> TransactionSend(CancellationToken cancellationToken, SyncType syncType = SyncType.Sync)
        {
            // The uploader is resolved once and cached in a static field, and later calls reuse
            // it.
            if (_mobileTransactionUploader == null)
            {
                _mobileTransactionUploader = ServiceLocator.Current.GetInstance<IMobileTransactionUploaderAPI>();
            }
            return _mobileTransactionUploader.Send(cancellationToken, syncType);
        }

        public static async Task<UploadAndParseShadowAccountResult> TransactionShadowAccount(string masterDCRId)
        {
            if (_mobileTransactionUploader == null)
            {
                _mobileTransactionUploader = ServiceLocator.Current.GetInstance<IMobileTransactionUploaderAPI>();
            }
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            return await _mobileTransactionUploader.SendShadowAccount(masterDCRId).ConfigureAwait(false);
        }

        internal static MobileTransactionContext BuildMobileTransactionObject(bool checkNewDescribe = true)
        {
            // This and the Build and Update helpers below forward to BuildTransactionContext. All
            // but Phase2 use the shared SqliteConn.
            return ServiceLocator.Current.GetInstance<BuildTransactionContext>().BuildMobileTransactionObject(DbConnectionProvider.SqliteConn, checkNewDescribe);
        }
        internal static MobileTransactionContext BuildRemoteMeetingMobileTransactionObject()
        {
            return ServiceLocator.Current.GetInstance<BuildTransactionContext>().BuildRemoteMeetingMobileTransactionObject(DbConnectionProvider.SqliteConn);
        }

        internal static MobileTransactionContext BuildSentEmailMobileTransactionObject()
        {
            return ServiceLocator.Current.GetInstance<BuildTransactionContext>().BuildSentEmailMobileTransactionObject(DbConnectionProvider.SqliteConn);
        }

        internal static MobileTransactionContext BuildPreferencesMobileTransactionObjet()
        {
            return ServiceLocator.Current.GetInstance<BuildTransactionContext>().BuildPreferencesMobileTransactionObjet(DbConnectionProvider.SqliteConn);
        }

        public static void BuildMobileTransactionObjectPhase2(SQLiteConnection conn, MobileTransactionContext ctx)
        {
            ServiceLocator.Current.GetInstance<BuildTransactionContext>().BuildMobileTransactionObjectPhase2(conn, ctx);
        }

        internal static MobileTransactionContext BuildShadowAccountMobileTransactionObject(string masterDCRId)
        {
            return ServiceLocator.Current.GetInstance<BuildTransactionContext>().BuildShadowAccountMobileTransactionObject(DbConnectionProvider.SqliteConn, masterDCRId);
        }

        internal static bool UpdateMobileTransactionObjects(MobileTransactionContext mobileTransactionObject, SyncType syncType)
        {
            return ServiceLocator.Current.GetInstance<BuildTransactionContext>().UpdateMobileTransactionObjects(mobileTransactionObject, syncType);
        }
        internal static bool UpdateSubmittedMobileTransactionObjects(MobileTransactionContext mobileTransactionObject)
        {
            return ServiceLocator.Current.GetInstance<BuildTransactionContext>().UpdateSubmittedMobileTransactionObjects(mobileTransactionObject);
        }

        private static async Task<bool> CheckForRefresh()
        {
            // Item1 holds the fetched config, and Item2 holds the error text when fetching failed.
            var syncConfig = await ServiceLocator.Current.GetInstance<ISyncConfigService>().GetSyncConfig();
            if (syncConfig.Item1 == null)
            {
                // If the config can't be fetched, the error is logged and false is returned, so a
                // fetch failure never forces a full sync.
                ActivityLog.updateActionLog("SyncError", "Check forceFullSync error: " + syncConfig.Item2, "", syncId, "", "", "", "", ActivityLog.logid.ForceFullSyncCheckError);
                return false;
            }
            return syncConfig.Item1.ForceFullSync;
        }

        /// <summary>
        /// Collects call reports whose ErrorCode is "501V". During an Upload sync, only submitted
        /// reports among them are kept.
        /// </summary>
        internal static void checkForResend(SQLiteConnection conn, List<CallReport> reports, SyncType syncType)
        {
            List<CallReport> errorReports = new List<CallReport>();
            foreach (CallReport CallReport in reports)
            {
                if (CallReport.ErrorCode != null && CallReport.ErrorCode.Equals("501V"))
                {
                    if (syncType == SyncType.Upload && !CallReport.IsSubmit)
                        continue;
                    errorReports.Add(CallReport);
                }
            }
            // Returns early when nothing matched, so the update queue is rebuilt only when a
            // report was duplicated.
            if (errorReports.Count == 0)
                return;

            foreach (CallReport CallReport in errorReports)
            {
                // Each matching report is duplicated using its own "id" value from Data.
                var newCr = MobileTransactionUtils.duplicateCall(conn, CallReport, CallReport.Data["id"], "");
            }
            // The update queue is rebuilt once, after all duplicates are written.
            RealTimeSyncUtils.SyncBuildUpdateQueue(conn);
        }

        private static async Task doPostSyncProcessing(CancellationToken cancelToken, bool syncSuccess)
        {
            // Clears the OBJECTSTOREFRESH option as the first post-sync step.
            TortenexOptions.updateVodOption(TortenexOptions.OBJECTSTOREFRESH, "");
            // Territories are read before taking the merge lock, so only the database write runs
            // inside the locked section.
            Dictionary<string, string> accountTerritories = RepoTerritory.getAccountTerritories();
            try
            {
                // Waits until a merge is allowed, then resets DataMergeResetEvent so code waiting
                // on it blocks during the territory update. The finally block signals it again
                // even if the update throws.
                CommFunc.DataMergeAvailResetEvent.WaitOne();
                CommFunc.DataMergeResetEvent.Reset();
                DatabaseFunc.updateAccountTerritories(accountTerritories);
            }
            finally
            {
                CommFunc.DataMergeResetEvent.Set();
            }

            await GetWhitelistUserCountry(cancelToken);

            // Clears the data, metadata, preference and navigation caches so that later screens
            // read what the sync just stored.
            DataServiceFactory.ClearCache();
            IMetadataProvider metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            metadataProvider.Clear();
            ServiceLocator.Current.GetInstance<IPreferencesProvider>().Reload();
            RepoScheduler.ResetStaticRefetchFlags();
            ServiceLocator.Current.GetInstance<INavigationService>().ClearHistory();
            // Image extraction and the content preference migration run only after a successful
            // sync.
            if (syncSuccess)
            {
                await ParseUtils.ExtractTortenexImages();
                // The migration also needs both external id fields in the metadata and the CLM
                // document model enabled.
                if (metadataProvider.GetFieldDefn("content_preference__v", "presentation_vexternal_id__v") != null
                    && metadataProvider.GetFieldDefn("documents", "vexternal_id__v") != null
                    && ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled())
                {
                    ServiceLocator.Current.GetInstance<IContentPreferenceService>().MigrateContentPreferencesToDocumentModel();
                }
            }

            // Accounts are re-initialised after the caches are cleared, so they load against the
            // new data.
            MAccount.Init();

            // Loading the media agent rules and initialising the bottom bar are both forced onto
            // the UI thread.
            ThreadingUtil.ForceOnUI(() =>
            {
                ServiceLocator.Current.GetInstance<IMediaAgentService>().LoadAgentRules();
            });
            ThreadingUtil.ForceOnUI(VmTortenexSunriseBottomBar.GetInstance().Init);
        }

        /// <summary>
        /// If attachment fields are enabled, clear out row that have been fully migrated and start the migration process for new attachment fields
        /// </summary>
        private static async Task ProcessAttachmentFields()
        {
            // Shortcut if we don't know attachment fields exist
            if (MetadataProvider.GetDescribeObjectResult("attachment_field__sys") == null)
            {
                // Skips the attachment service entirely when attachment_field__sys isn't in the
                // metadata.
                return;
            }
            // The service handles both the cleanup of fully migrated rows and the download of new
            // attachment fields.
            await ServiceLocator.Current.GetInstance<IAttachmentFieldService>().TriggerCleanupAndDownloadNewAttachmentFields();
        }
    }
}
