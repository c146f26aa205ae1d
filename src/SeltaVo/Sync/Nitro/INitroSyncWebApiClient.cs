/*
 * Three calls, each taking the last sync timestamp and a token and returning ResponseData.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SeltaVo.Sync.Nitro
{
    public interface INitroSyncWebApiClient
    {
        Task<ResponseData> SendReceiveMetadata(string lastSyncTimestamp, CancellationToken cancellationToken, Dictionary<string, string> crc = null);

        /// <summary>
        /// A literal null as the third argument matches both GetData overloads and will not
        /// compile. A two-argument call binds to the dictionary overload.
        /// </summary>
        Task<ResponseData> GetData(string lastSyncTimestamp, CancellationToken cancellationToken, string queryLocator);

        Task<ResponseData> GetData(string lastSyncTimestamp, CancellationToken cancellationToken, Dictionary<string, string> effectiveLastModifiedDates = null);
    }
}
