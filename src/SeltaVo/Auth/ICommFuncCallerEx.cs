using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.Sync;

namespace SeltaVo.Auth
{
    /// <summary>
    /// This interface
    /// 1. used to communicate with outbox (VTRANS)
    /// 2. inbox (metadata and data) and
    /// 3. session manager.
    /// 
    /// It abstracts away the details of *how* we send data. 
    /// It also re-implements some permission functions.
    /// Keep in mind that it does not reflect the desktop iPad WebAPI interacations because the local
    /// database is the Home2 database (simulating "offline") and does not use the iPad permission functions.
    /// </summary>
    public interface ICommFuncCallerEx: ICommFuncCaller
    {
        /// <summary>
        /// Open the log if necessary. 
        /// Create a reasonably minimal mobile transaction with everything necessary to dump to file.
        /// </summary>
        /// <param name="checkNewDescribe"></param>

        MobileTransactionContext BuildMobileTransactionObject(bool checkNewDescribe = true);
        /// <summary>
        /// Each Build method creates a transaction context for one kind of upload, ready to be
        /// written to file.
        /// </summary>
        MobileTransactionContext BuildSentEmailMobileTransactionObject();
        MobileTransactionContext BuildRemoteMeetingMobileTransactionObject();
        MobileTransactionContext BuildPreferencesMobileTransactionObjet();
        /// <summary>
        /// Links a transaction group to a server job id so its upload result can be followed up;
        /// ClearTransactionGroupJobId removes the link.
        /// </summary>
        bool UpdateTransactionGroupJobId(string groupId, string jobId);
        bool UpdateTransactionServerTime(string GroupId, System.DateTime ServerTimeStamp);
        bool ClearTransactionGroupJobId(string groupId);
        /// <summary>
        /// A group removed from the upload queue will no longer be picked by
        /// GetNextTransactionGroup.
        /// </summary>
        bool RemoveGroupFromUploadQueue(string groupId);
        MobileTransactionContext GetNextTransactionGroup();
        void WritePauseActivityLogMessage();
        MobileTransactionContext BuildShadowAccountMobileTransactionObject(string masterDCRId);
        /// <summary>
        /// Wraps an open stream and a transaction context into the payload sent to the server;
        /// isAutoSend marks automatic sync.
        /// </summary>
        MobileCommunication BuildMobileComm(System.IO.Stream stream, MobileTransactionContext mobileTransactionObj, bool isAutoSend);
        bool UpdateMobileTransactionObjects(MobileTransactionContext mobileTransactionObj, SyncType syncType);
        bool UpdateSubmittedMobileTransactionObjects(MobileTransactionContext mobileTransactionObj);
        /// <summary>
        /// Moves the written transaction files to the processed folder once sending is done.
        /// </summary>
        Task MoveVTransToProcessed(MobileTransactionContext mobileTransactionObj);

        /// <summary>
        /// This method is used to get metadata 
        /// </summary>
        /// <param name="session_id">this is required in each Web API call, only when session has expired, this id will be updated</param>
        /// <param name="cancelToken">Cancellation Token Source object</param>
        /// <param name="startProgress"></param>
        /// <param name="endProgress"></param>
        /// <param name="syncType">Sync type</param>
        /// <param name="isAutoSend">if this is triggered by autosync, pass this parameter as true, otherwise false</param>
        /// <returns>true if get metadata properly, false if fail to get metadata</returns>
        Task<bool> MetadataSendReceive(string session_id, CancellationToken cancelToken, int startProgress,
            int endProgress, SyncType syncType, bool isAutoSend, List<string> sendObjectTypes);

        string GetDataFolder();
        string GetVTransFolder();
        Task<bool> RefreshSessionForOnline();
        Task ClearSession();
        HttpRequestMessage ConstructRestApiRequestFromUrl(HttpMethod method, string url);
        string GetRestApiBaseUrl();
        string GetSyncId();
        /// <summary>
        /// Tells retryable HTTP status codes apart from ones reported as errors.
        /// </summary>
        bool IsRetryError(int statusCode);
        bool IsStatusError(int statusCode);
        void ReportMessage(string message, bool hasError);
        void ReportNotConnect();
        List<string> GetAllTransactionGroupIds();
        Dictionary<string, int> GetTransactionGroupRecordCounts();
        string GetBaseNitroMetadataUrl();
        string GetBaseNitroDataUrl();
        SyncStats GetSyncStats();
        Task SendSyncTracking(CancellationToken cancelToken, SyncStats syncStats);
        /// <summary>
        /// Flags checked during sync to stop or pause the data feed download, for example after an
        /// upload error.
        /// </summary>
        bool StopDownloadDataFeed { get; set; }
        bool PauseDownloadFromUploadError { get; set; }
        int RetryCount { get; }
        string OrgId { get; }
        string UserId { get; }
        string Version { get; }
        Task<(string UserType, string CountryCode)> GetUserMetricsValuesAsync();
    }
}
