/*
 * Exposes the static CommFunc, MobileTransactionUtils and RealTimeSyncUtils helpers and a folder
 * path provider behind an instance interface, mostly by forwarding each call unchanged. Members
 * that touch the database pass the SqliteConn of an IDbConnectionProvider, which is resolved from
 * ServiceLocator when the instance is built, so the locator must be configured first. Properties
 * that read or write CommFunc values work on static state, so every instance sees the same values.
 * The two download flags are the only state kept per instance. SetSesssionRequestExceptionLog and
 * SetAuthError add their own logging and option updates on top of the forwarded call.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;

namespace SeltaVo.Auth
{

    /// <summary>
    ///  This class is designed to wrap around static class -> Commfunc, sicne Commfunc is access thru app side as is. 
    /// The app methods are a combination of API and non-Api methods.
    /// All API  methods declared in interface ICommFuncCaller have the same implementation as appName.
    /// since Commfunc is a static class, it cannot be directly declared as 'Implements'. hence this class is needed.
    /// </summary>
    public class CommFuncCaller : ICommFuncCallerEx
    {
        /// <summary>
        /// Resolved once per instance. SqliteConn is read again on every call, so each call uses
        /// whatever connection the provider returns at that moment.
        /// </summary>
        private readonly IDbConnectionProvider _dbConnectionProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
        private bool _stopDownloadDataFeed;
        private bool _pauseDownloadFromUploadError;

        /// <summary>
        /// Resolved from ServiceLocator on every access and not cached, so GetDataFolder and
        /// GetVTransFolder follow whatever provider is registered at call time.
        /// </summary>
        static ICommonFolderPathProvider CommonFolderPathProvider
        {
            get { return ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>(); }
        }

        public void ResetSessionId()
        {
            CommFunc.ResetSessionId();
        }

        /// <summary>
        /// Awaits CommFunc and returns its bool; any exception from CommFunc propagates to the
        /// caller.
        /// </summary>
        public async Task<bool> RefreshSessionForOnline()
        {
            return await CommFunc.RefreshSessionForOnline();
        }

        public async Task ClearSession()
        {
            await CommFunc.ClearSession();
        }

        public async Task SendActivityLogAsync(bool cleanupTextFileOnly)
        {
            await CommFunc.SendActivityLogAsync(cleanupTextFileOnly);
        }

        public string SyncId
        {
            get { return CommFunc.SyncId; }
        }

        /// <summary>
        /// The setter writes CommFunc's static counter, so a change made here is seen by every
        /// other user of CommFunc.
        /// </summary>
        public int DownloadCount
        {
            get { return CommFunc.DownloadCount; }
            set { CommFunc.DownloadCount = value; }
        }

        public void UpdateDownloadCount()
        {
            CommFunc.UpdateDownloadCount();
        }

        /// <summary>
        /// Hands back whatever collection CommFunc exposes; this wrapper makes no copy.
        /// </summary>
        public HashSet<string> IdSyncObjects
        {
            get
            {
                return CommFunc.IdSyncObjects;
            }
        }

        public List<string> ShapeChangedObjects
        {
            get
            {
                return CommFunc.ShapeChangedObjects;
            }
        }

        /// <summary>
        /// SyncStats and GetSyncStats both return CommFunc.syncStats, so the two give the same
        /// object.
        /// </summary>
        public SyncStats SyncStats => CommFunc.syncStats;

        public List<string> SyncWarnings => CommFunc.syncWarnings;

        /// <summary>
        /// Both account limit values live on CommFunc, so setting them here changes the shared
        /// static values.
        /// </summary>
        public bool IsOverAccountLimit
        {
            get { return CommFunc.IsOverAccountLimit; }
            set { CommFunc.IsOverAccountLimit = value; }
        }

        public string IsOverAccountErrorMessage
        {
            get { return CommFunc.IsOverAccountErrorMessage; }
            set { CommFunc.IsOverAccountErrorMessage = value; }
        }

        /// <summary>
        /// Splits failures by type. An HttpRequestException, or any subclass of it, is treated as a
        /// lost connection; every other exception is logged in full as a bad session. Both branches
        /// write the same SyncError entry to the activity log. The whole body sits in a try, so a
        /// failure while reading the message catalog or writing logs ends as a single warning and
        /// never reaches the caller. A null exception also ends there, because reading
        /// InnerException throws.
        /// </summary>
        public void SetSesssionRequestExceptionLog(Exception exception)
        {
            String innerExceptionMessage = String.Empty;

            try
            {
                if (exception.InnerException != null)
                {
                    innerExceptionMessage = $"InnerExceptionMessage: {exception.InnerException.Message}";
                }

                if (exception is HttpRequestException)
                {
                    // Looks up the connection message in the message catalog through the local
                    // database, falling back to the English text given here, and stores the result
                    // on CommFunc.
                    string connectError = MessageManager.getMessageCatalogWithDefault(_dbConnectionProvider.SqliteConn, 
                        MessageCatalogConstants.MSG_TABLET_NO_CONNECTION2, MessageCatalogConstants.MSG_CAT_TABLET,
                        "You are not connected to the internet or the server couldn't be reached.\r\nPlease try again when you are connected.");
                    CommFunc.SetConnectionErrorMessage(connectError);

                    // The note is the exception message prefixed with "Communication Error - ";
                    // the empty arguments leave the name, product and activity fields blank.
                    ActivityLog.updateActionLog("SyncError"/*entityType*/, "Authentication"/*entityId*/,
                       "Communication Error - " + exception.Message/*note*/, ""/*entityName*/, ""/*productName*/,
                       ""/*activityType*/, ""/*activitySubType*/, ""/*activityDistribution*/,
                       ActivityLog.logid.GET_LOGIN_SESSION/*logid*/);

                    Logger.Warn("GetLoginSessionId", exception.Message);
                }
                else
                {
                    Logger.WriteException("Bad Session", exception);

                    ActivityLog.updateActionLog("SyncError"/*entityType*/, "Authentication"/*entityId*/,
                       "Communication Error - " + exception.Message/*note*/, ""/*entityName*/, ""/*productName*/,
                       ""/*activityType*/, ""/*activitySubType*/, ""/*activityDistribution*/,
                       ActivityLog.logid.GET_LOGIN_SESSION/*logid*/);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("SetSesssionRequestExceptionLog", ex.Message);
            }
        }

        /// <summary>
        /// CommFunc.SetAuthError runs in every case. For a third-party auth error it then also sets
        /// the DISABLEAUTOSEND option to the string "true" and reports LoginFailed to the auto sync
        /// status manager, in that order.
        /// </summary>
        public void SetAuthError(bool isThirdPartyAuthError = false)
        {
            CommFunc.SetAuthError();

            if (isThirdPartyAuthError)
            {
                TortenexOptions.updateVodOption(TortenexOptions.DISABLEAUTOSEND, "true");
                AutoSyncStatusManager.Instance.UpdateSessionStatus(AuthStatusType.LoginFailed);
            }
        }

        public string GetOnlineCrmVersion()
        {
            return CommFunc.getCRMOnlineVerion;
        }

        public HttpRequestMessage ConstructRestApiRequestFromUrl(HttpMethod method, string url)
        {
            return CommFunc.ConstructRESTAPIRequestFromURL(method, url);
        }

        public string GetRestApiBaseUrl()
        {
            return CommFunc.GetRestAPIUrlBase();
        }

        public string GetSyncId()
        {
            return CommFunc.SyncId;
        }

        /// <summary>
        /// CommFunc decides which status codes count as retry or status errors; these two methods
        /// only pass the code along.
        /// </summary>
        public bool IsRetryError(int statusCode)
        {
            return CommFunc.isRetryError(statusCode);
        }

        public bool IsStatusError(int statusCode)
        {
            return CommFunc.isStatusError(statusCode);
        }

        public void ReportMessage(string message, bool hasError)
        {
            CommFunc.ReportMessage(message, hasError);
        }

        public void ReportNotConnect()
        {
            CommFunc.ReportNotConnect();
        }

        /// <summary>
        /// checkNewDescribe defaults to true and is passed straight through; the other Build
        /// methods take no such flag.
        /// </summary>
        public MobileTransactionContext BuildMobileTransactionObject(bool checkNewDescribe = true)
        {
            return CommFunc.BuildMobileTransactionObject(checkNewDescribe);
        }

        public MobileTransactionContext BuildRemoteMeetingMobileTransactionObject()
        {
            return CommFunc.BuildRemoteMeetingMobileTransactionObject();
        }

        public MobileTransactionContext BuildSentEmailMobileTransactionObject()
        {
            return CommFunc.BuildSentEmailMobileTransactionObject();
        }

        public MobileTransactionContext BuildPreferencesMobileTransactionObjet()
        {
            return CommFunc.BuildPreferencesMobileTransactionObjet();
        }

        public MobileTransactionContext BuildShadowAccountMobileTransactionObject(string masterDCRId)
        {
            return CommFunc.BuildShadowAccountMobileTransactionObject(masterDCRId);
        }

        /// <summary>
        /// Adds the current SQLite connection as the first argument; the stream, the context and
        /// the auto send flag are passed on unchanged.
        /// </summary>
        public MobileCommunication BuildMobileComm(Stream stream, MobileTransactionContext mobileTransactionObj,
            bool isAutoSend)
        {
            return CommFunc.BuildMobileComm(_dbConnectionProvider.SqliteConn, stream, mobileTransactionObj, isAutoSend);
        }

        public bool UpdateMobileTransactionObjects(MobileTransactionContext mobileTransactionObj, SyncType syncType)
        {
            return CommFunc.UpdateMobileTransactionObjects(mobileTransactionObj, syncType);
        }

        public bool UpdateSubmittedMobileTransactionObjects(MobileTransactionContext mobileTransactionObj)
        {
            return CommFunc.UpdateSubmittedMobileTransactionObjects(mobileTransactionObj);
        }

        /// <summary>
        /// Returns CommFunc's task as is. The tuple carries a success flag and an error text.
        /// </summary>
        public Task<(bool isSuccess, string error)> UploadObjectTransaction(string id, string objectType)
        {
           return CommFunc.UploadObjectTransaction(id, objectType);   
        }

        public Task MoveVTransToProcessed(MobileTransactionContext mobileTransactionObj)
        {
            return CommFunc.MoveVTransToProcessed(mobileTransactionObj);
        }

        /// <summary>
        /// The SQLite connection is inserted before session_id. The progress bounds, sync type,
        /// auto send flag and object type list follow in the order they were received.
        /// </summary>
        public Task<bool> MetadataSendReceive(string session_id, CancellationToken cancelToken, int startProgress, int endProgress,
            SyncType syncType, bool isAutoSend, List<string> sendObjectTypes)
        {
            return CommFunc.MetadataSendReceive(_dbConnectionProvider.SqliteConn, session_id, cancelToken, startProgress, endProgress, syncType,
                isAutoSend, sendObjectTypes);
        }

        public string GetDataFolder()
        {
            return CommonFolderPathProvider.UserDataFolder;
        }

        public string GetVTransFolder()
        {
            return CommonFolderPathProvider.VTransUserFolder;
        }

        /// <summary>
        /// Each transaction group helper here runs MobileTransactionUtils against the current
        /// connection and returns its bool result unchanged.
        /// </summary>
        public bool UpdateTransactionServerTime(string GroupId, DateTime ServerTimeStamp)
        {
            return MobileTransactionUtils.updateTransactionServerTime(_dbConnectionProvider.SqliteConn, GroupId, ServerTimeStamp);
        }

        public bool UpdateTransactionGroupJobId(string groupId, string jobId)
        {
            return MobileTransactionUtils.updateTransactionGroupJobId(_dbConnectionProvider.SqliteConn, groupId, jobId);
        }

        public bool ClearTransactionGroupJobId(string groupId)
        {
            return MobileTransactionUtils.clearTransactionGroupJobId(_dbConnectionProvider.SqliteConn, groupId);
        }

        public bool RemoveGroupFromUploadQueue(string groupId)
        {
            return MobileTransactionUtils.removeGroupFromUploadQueue(_dbConnectionProvider.SqliteConn, groupId);
        }

        /// <summary>
        /// Unlike the group helpers above, this takes no connection; RealTimeSyncUtils is called
        /// with no arguments.
        /// </summary>
        public MobileTransactionContext GetNextTransactionGroup()
        {
            return RealTimeSyncUtils.getNextTransactionGroup();
        }

        public void WritePauseActivityLogMessage()
        {
            RealTimeSyncUtils.writeUploadPausedActivityLog();
        }

        /// <summary>
        /// Base nitro-specific full metadata URL.
        /// </summary>
        /// <returns></returns>
        public string GetBaseNitroMetadataUrl()
        {
            // Starts with the session id value itself, with no host or path added here. It then
            // appends fixed query parameters, the app version and the current sync id. This
            // metadata form sets NODATA=true and NOMETA=false.
            return $"{CommFunc.SessionId}&oType=tbref2&NODATA=true&NOMETA=false&NODEL=true&DEVICE=winmodern__v&VDS=true&bd=true" +
                $"&tabver={AppConst.VERSION_NUMBER}&SyncId={CommFunc.SyncId}";
        }

        /// <summary>
        /// Base nitro-specific full data URL.
        /// </summary>
        /// <returns></returns>
        public string GetBaseNitroDataUrl()
        {
            // Same string as GetBaseNitroMetadataUrl, except the NODATA and NOMETA flags are
            // swapped: NODATA=false and NOMETA=true.
            return $"{CommFunc.SessionId}&oType=tbref2&NODATA=false&NOMETA=true&NODEL=true&DEVICE=winmodern__v&VDS=true&bd=true" +
                $"&tabver={AppConst.VERSION_NUMBER}&SyncId={CommFunc.SyncId}";
        }

        public SyncStats GetSyncStats()
        {
            return CommFunc.syncStats;
        }

        public Task SendSyncTracking(CancellationToken cancelToken, SyncStats syncStats)
        {
            return CommFunc.SendSyncTracking(cancelToken, _dbConnectionProvider.SqliteConn, syncStats);
        }

        /*
         * StopDownloadDataFeed: Flag different from PauseDownloadFromUploadError to handle
         *  auto sync disabling. StopDownloadDataFeed is always true while auto sync is
         *  disabled; otherwise it returns the value that was set.
         *
         * PauseDownloadFromUploadError: plain flag that controls an already enabled
         *  auto sync thread.
         */
        public bool StopDownloadDataFeed
        {
            get
            {
                // While auto sync is disabled this reads true, whatever was stored. The setter
                // still stores its value, so setting false while disabled still reads true. Once
                // auto sync is enabled again, it reads false.
                if (RealTimeSyncUtils.IsAutoSyncDisabled)
                    return true;

                return _stopDownloadDataFeed;
            }
            set
            {
                _stopDownloadDataFeed = value;
            }
        }

        public bool PauseDownloadFromUploadError
        {
            get
            {
                return _pauseDownloadFromUploadError;
            }
            set
            {
                _pauseDownloadFromUploadError = value;
            }
        }

        /// <summary>
        /// Both group queries read through the current SQLite connection.
        /// </summary>
        public List<string> GetAllTransactionGroupIds()
        {
            return RealTimeSyncUtils.GetAllTransactionGroupIds(_dbConnectionProvider.SqliteConn);
        }

        public Dictionary<string, int> GetTransactionGroupRecordCounts()
        {
            return RealTimeSyncUtils.GetTransactionGroupRecordCounts(_dbConnectionProvider.SqliteConn);
        }

        /// <summary>
        /// Max number of retries before declaring failed State.
        /// </summary>
        public int RetryCount => CommFunc.RETRYCOUNT;

        /// <summary>
        /// OrgId, UserId, IsSyncing, EnteringAutoSync and Version are read from CommFunc on each
        /// access; none of them is cached here.
        /// </summary>
        public string OrgId => CommFunc.OrgId;

        public string UserId => CommFunc.UserId;

        /// <summary>
        /// Check if Sync is in progress.
        /// </summary>
        public bool IsSyncing => CommFunc.IsSyncing;

        /// <summary>        
        /// Check if the sync is entering AutoSyncMode
        /// </summary>
        public bool EnteringAutoSync => CommFunc.EnteringAutoSync;

        /// <summary>
        /// Boolean that determines whether or not we have an internet connection.
        /// </summary>
        /// <returns></returns>
        public bool IsInternet()
        {
            return CommFunc.IsInternet();
        }

        /// <summary>
        /// App version
        /// </summary>
        public string Version => CommFunc.Version;

        /// <summary>
        /// Awaits CommFunc and returns its user type and country code tuple unchanged.
        /// </summary>
        public async Task<(string UserType, string CountryCode)> GetUserMetricsValuesAsync()
        {
            return await CommFunc.GetUserMetricsValuesAsync();
        }

    }
}
