/*
 * Handles remote signatures. A request sends a JSON payload with an image path, the check and
 * cancel calls take a sign id, and the attendees are read for a remote meeting id.
 */
using System.Threading.Tasks;
using DataModelsShared.RemoteSignature;

namespace Tortenex.CrmDesktop.Common.Interfaces
{
    public interface ICrmDesktopRemoteSignatureService
    {
        Task<RequestSignatureResult> RequestSignature(string json, string imgPath);
        Task<CheckForSignatureCaptureResult> CheckForSignatureCapture(string signId);
        Task<CancelSignatureCaptureResult> CancelSignatureCapture(string signId);
        Task<GetRemoteSignatureAttendeesResult> GetRemoteSignatureAttendees(string tortenexRemoteMeetingId);
    }
}
