/*
 * Declares asynchronous calls for remote signatures: a request is sent as a JSON payload with an
 * image path, and later calls take a sign id to check for the capture or cancel it.
 */
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Models;

namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

public interface IRemoteSignatureService : IService
{
    Task<RemoteSignaturePostResponse> RequestSignature(string jsonPayload, string imgPath);
    Task<AsyncSignaturePostResponse> RequestAsyncSignature(string jsonPayload, string imgPath);
    Task<RemoteSignatureCaptureResponse> CheckForSignatureCapture(string signId);
    Task<RemoteSignatureCancelResponse> CancelSignatureCapture(string signId);
    Task<RemoteSignatureAttendeesResponse> GetRemoteSignatureAttendees(string tortenexRemoteMeetingId);
    /// <summary>
    /// Builds an async signature request channel from a JSON payload; CheckAsyncChannelStatus takes
    /// that channel's id.
    /// </summary>
    Task<CreateAsyncSignatureRequestChannelResponse> CreateAsyncSignatureRequestChannel(string jsonPayload);
    Task<CheckAsyncChannelStatusResponse> CheckAsyncChannelStatus(string channelId);
    Task<UpdateSignatureRequest> UpdateSignatureRequest(string id, string status);
    Task<RemoteSignatureCaptureResponse> CheckForAsyncSignatureCapture(string signId);
}
