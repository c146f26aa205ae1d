/*
 * Signature capture comes in two flows, plain and Async-named, and every call returns a Task
 * either way. Calls without an id argument, such as CheckForSignatureCapture and
 * CheckAsyncChannelStatus, must work from state the implementation keeps, such as ChannelId.
 */
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Services;
using SeltaVo.ViewModel.Call;
using System.Net.Http;
using DataModelsShared.RemoteSignature;
using DataModelsShared.RemoteMeeting;

namespace SeltaVo.Utils
{
    public interface IRemoteSignatureController
    {
        Task<RequestSignatureResult> RequestSignature(string jsonPayload, string imgPath);

        /// <summary>
        /// Takes the same inputs as RequestSignature; the Async in the name marks the second flow,
        /// not the Task return.
        /// </summary>
        Task<RequestSignatureResult> RequestAsyncSignature(string jsonPayload, string imgPath);

        Task<CheckForSignatureCaptureResult> CheckForSignatureCapture();

        Task<CheckForSignatureCaptureResult> CheckForAsyncSignatureCapture(string signId);

        Task<CreateAsyncSignatureRequestChannelResult> CreateAsyncSignatureRequestChannel(string jsonPayload);

        Task<CheckAsyncChannelStatusResult> CheckAsyncChannelStatus();

        Task<bool> CancelSignatureCapture();

        Task<GetRemoteSignatureAttendeesResult> GetRemoteSignatureAttendees();

        string ChannelId { get; }

        Task<UserStatus> GetRemoteAttendeeDetails(string attendeeEngageId);
        
        /// <summary>
        /// status uses the nested VMRemoteSignature.UpdateSignatureRequestStatus type.
        /// </summary>
        Task<UpdateSignatureResult> UpdateSignatureRequest(
            string id, VMRemoteSignature.UpdateSignatureRequestStatus status);
    }
}
