/*
 * Two web calls share the SyncType and syncId parameters and one response type. GetJobStatus also
 * takes a jobId.
 */
using System.IO;
using System.Threading.Tasks;

namespace SeltaVo.Sync
{
    public interface IMobileTransactionUploadWebApiClientAPI
    {
        Task<MobileTransactionUploadResponse> UploadStream(Stream ms, SyncType syncType, string syncId);
        Task<MobileTransactionUploadResponse> GetJobStatus(string jobId, SyncType syncType, string syncId);
    }
}
