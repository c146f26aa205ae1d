/*
 * Send takes its cancellation token first and yields an int, UploadAndParse reads a stream the
 * caller supplies, and SendShadowAccount is keyed by a single id string.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SeltaVo.Sync
{
    public interface IMobileTransactionUploaderAPI
    {
        Task<int> Send(CancellationToken cancellationToken, SyncType syncType);
        Task<UploadAndParseResult> UploadAndParse(Stream mobileTransactionStream, MobileCommunication comm, SyncType syncType, string syncId);
        Task<UploadAndParseShadowAccountResult> SendShadowAccount(string masterDCRId);
    }
}
