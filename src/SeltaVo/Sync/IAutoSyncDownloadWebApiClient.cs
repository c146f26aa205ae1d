/*
 * Declares async fetches of a device id and of data feed pages, plus a cache reset.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SeltaVo.Sync
{
    using Model;

    public interface IAutoSyncDownloadWebApiClient
    {
        /// <summary>
        /// Every parameter is optional: writeToDB and retryOnFailure default to true, and
        /// forceRefresh defaults to false.
        /// </summary>
        Task<string> GetDeviceIDAsync(bool writeToDB = true, bool retryOnFailure = true, bool forceRefresh = false, CancellationToken cancelToken = default);
        /// <summary>
        /// lastEventId defaults to null.
        /// </summary>
        Task<AutoSyncDownloadResponse> GetDataFeedAsync(long? lastEventId = null, CancellationToken cancelToken = default);
        void ClearCache();
    }
}
