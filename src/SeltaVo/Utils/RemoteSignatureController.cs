/*
 * Coordinates remote signature capture during a meeting, sending live requests through the
 * injected desktop service and asynchronous requests and channels through the located remote
 * signature service. A successful signature request stores its sign-in id, which later status
 * checks and cancellation reuse, so a request must succeed before those calls mean anything.
 * Likewise a successful channel creation stores the channel id that channel status checks read.
 * Server replies are accepted only when their Status is SUCCESS, and their text states are mapped
 * onto result enums. Calls on the located service inside try blocks catch any exception and report
 * it as a failed result.
 */
using DataModelsShared.RemoteMeeting;
using DataModelsShared.RemoteSignature;
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism;
using SeltaVo.ViewModel.Call;
using static SeltaVo.ViewModel.Call.VMRemoteSignature;

using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Enums;
using SeltaVo.Service.RemoteMeeing;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models;


namespace SeltaVo.Utils
{
    public class RemoteSignatureController : IRemoteSignatureController
    {
        /// <summary>
        /// Sign-in id from the last successful RequestSignature or RequestAsyncSignature; null
        /// until one succeeds, and a failed request keeps the previous value.
        /// </summary>
        string _signId;

        private readonly ICrmDesktopRemoteSignatureService _crmDesktopApp;
        private readonly IRemoteMeetingServiceAPI _remoteMeetingService;
        /// <summary>
        /// Meeting id given at construction, used only to fetch the attendees who can sign.
        /// </summary>
        private string _tortenexRemoteMeetingId;

        /// <summary>
        /// Channel id from the last successful channel creation; read by CheckAsyncChannelStatus.
        /// </summary>
        private string _channelId;
        public string ChannelId
        {
            get { return _channelId; }
        }

        /// <summary>
        /// Stores both services and the meeting id; no service call is made until a method is used.
        /// </summary>
        public RemoteSignatureController( 
            ICrmDesktopRemoteSignatureService crmDesktopApp,
            IRemoteMeetingServiceAPI remoteMeetingService,
            string tortenexRemoteMeetingId
            ) {
            _crmDesktopApp = crmDesktopApp;
            _remoteMeetingService = remoteMeetingService;
            _tortenexRemoteMeetingId = tortenexRemoteMeetingId;
        }

        /// <summary>
        /// Polls the async capture state for the given id rather than the stored one. Only a
        /// SUCCESS reply sets IsSuccess; the signature is copied for CAPTURED and ACCEPTED, and the
        /// timestamp and banner only for CAPTURED.
        /// </summary>
        public async Task<CheckForSignatureCaptureResult> CheckForAsyncSignatureCapture(string signId)
        {
            CheckForSignatureCaptureResult result = new CheckForSignatureCaptureResult();
            // The async service is resolved from the service locator on each call rather than
            // injected.
            var remoteSigService = ServiceLocator.Current.GetInstance<IRemoteSignatureService>();
            
            RemoteSignatureCaptureResponse payloadResult = await remoteSigService.CheckForAsyncSignatureCapture(signId);

            if (payloadResult?.Status == "SUCCESS")
            {
                result.IsSuccess = true;
                switch (payloadResult.Data?.AsyncSigStatus)
                {
                    case "REQUESTED":
                        result.SignStatus = CheckForSignatureCaptureResult.SignatureStatus.Requested;
                        break;
                    case "CAPTURED":
                        result.SignStatus = CheckForSignatureCaptureResult.SignatureStatus.Captured;
                        result.Signature = payloadResult.Data?.Signature;
                        result.CapturedTimestamp = payloadResult.Data?.CapturedTimestamp;
                        result.MarketingBannerURL = payloadResult.Data?.MarketingBannerURL;
                        break;
                    case "ACCEPTED":
                        result.SignStatus = CheckForSignatureCaptureResult.SignatureStatus.Accepted;
                        result.Signature = payloadResult.Data?.Signature;
                        break;
                    case "DECLINED":
                        result.SignStatus = CheckForSignatureCaptureResult.SignatureStatus.Declined;
                        break;
                    case "EXPIRED":
                        result.SignStatus = CheckForSignatureCaptureResult.SignatureStatus.Expired;
                        break;
                    case "CANCELLED":
                        result.SignStatus = CheckForSignatureCaptureResult.SignatureStatus.Cancelled;
                        break;
                    // An unknown or missing AsyncSigStatus still counts as a successful call, with
                    // status None.
                    default:
                        result.SignStatus = CheckForSignatureCaptureResult.SignatureStatus.None;
                        break;
                }
            }
            else
            {
                // A null reply or any non-SUCCESS status leaves IsSuccess unassigned and the
                // status None.
                result.SignStatus = CheckForSignatureCaptureResult.SignatureStatus.None;
            }
            

            return result;
        }

        /// <summary>
        /// Checks the live capture started by RequestSignature, using the stored sign-in id.
        /// </summary>
        public async Task<CheckForSignatureCaptureResult> CheckForSignatureCapture()
        {
            return await _crmDesktopApp.CheckForSignatureCapture(_signId);

        }

        /// <summary>
        /// Only a successful result replaces the stored channel id, so a failed attempt keeps any
        /// earlier channel.
        /// </summary>
        public async Task<CreateAsyncSignatureRequestChannelResult> CreateAsyncSignatureRequestChannel(string jsonPayload)
        {
            CreateAsyncSignatureRequestChannelResult createSignatureRequestChannelResult = 
                await CreateAsyncSigRequestChannel(jsonPayload);
            if (createSignatureRequestChannelResult != null && createSignatureRequestChannelResult.IsSuccess) {
                _channelId = createSignatureRequestChannelResult.ChannelId;
            }

            return createSignatureRequestChannelResult;
        }

        /// <summary>
        /// Returns the reply's channel details on SUCCESS; a null reply, another status or any
        /// exception yields a bare result with IsSuccess false.
        /// </summary>
        private async Task<CreateAsyncSignatureRequestChannelResult> CreateAsyncSigRequestChannel(string jsonPayload)
        {
            try
            {
                CreateAsyncSignatureRequestChannelResponse response = 
                    await ServiceLocator.Current.GetInstance<IRemoteSignatureService>()
                        .CreateAsyncSignatureRequestChannel(jsonPayload);
                // The comparison is case-sensitive, so only the exact text SUCCESS counts.
                if (response != null && "SUCCESS".Equals(response.Status))
                {
                    return new CreateAsyncSignatureRequestChannelResult
                    {
                        IsSuccess = true,
                        ChannelId = response.Data?.ChannelId,
                        ChannelStatus = response.Data?.ChannelStatus,
                        ChannelDomain = response.Data?.ChannelDomain,
                        ShortUrl = response.Data?.ShortUrl
                    };
                }
            }
            catch (Exception)
            {
            }

            return new CreateAsyncSignatureRequestChannelResult
            {
                IsSuccess = false
            };
        }

        /// <summary>
        /// Queries the channel stored by CreateAsyncSignatureRequestChannel, so it needs a prior
        /// successful creation; until then it passes a null id.
        /// </summary>
        public async Task<CheckAsyncChannelStatusResult> CheckAsyncChannelStatus()
        {
            try
            {
                CheckAsyncChannelStatusResponse response =
                    await ServiceLocator.Current.GetInstance<IRemoteSignatureService>()
                        .CheckAsyncChannelStatus(_channelId);
                if (response != null && "SUCCESS".Equals(response.Status))
                {
                    CheckAsyncChannelStatusResult.ChannelStatus channelStatus = CheckAsyncChannelStatusResult.ChannelStatus.NONE;
                    // An empty or missing state is reported as INVALID, while the call itself
                    // still counts as successful.
                    if (String.IsNullOrEmpty(response.Data?.ChannelStatus))
                    {
                        channelStatus = CheckAsyncChannelStatusResult.ChannelStatus.INVALID;
                    }
                    else
                    {
                        // A non-empty state not listed here keeps NONE; ERROR is folded into
                        // INVALID.
                        switch (response.Data?.ChannelStatus)
                        {
                            case "INITIALIZED":
                                channelStatus = CheckAsyncChannelStatusResult.ChannelStatus.INITIALIZED;
                                break;
                            case "CREATED":
                                channelStatus = CheckAsyncChannelStatusResult.ChannelStatus.CREATED;
                                break;
                            case "CONNECTED":
                                channelStatus = CheckAsyncChannelStatusResult.ChannelStatus.CONNECTED;
                                break;
                            case "DISCONNECTED":
                                channelStatus = CheckAsyncChannelStatusResult.ChannelStatus.DISCONNECTED;
                                break;
                            case "CLOSED":
                                channelStatus = CheckAsyncChannelStatusResult.ChannelStatus.CLOSED;
                                break;
                            case "ERROR":
                                channelStatus = CheckAsyncChannelStatusResult.ChannelStatus.INVALID;
                                break;
                        }
                    }
                    // ChannelId comes from the reply, not from the stored field.
                    return new CheckAsyncChannelStatusResult
                    {
                        IsSuccess = true,
                        ChannelId = response.Data?.ChannelId,
                        Status = channelStatus
                    };
                }
            }
            catch (Exception)
            {
            }

            // Reached on a null reply, a non-SUCCESS status or any exception.
            return new CheckAsyncChannelStatusResult
            {
                IsSuccess = false
            };
        }

        /// <summary>
        /// Cancels the capture for the stored sign-in id and turns a null reply into false.
        /// </summary>
        public async Task<bool> CancelSignatureCapture()
        {
            CancelSignatureCaptureResult result = await _crmDesktopApp.CancelSignatureCapture(_signId);

            return result != null && result.IsSuccess;
        }

        /// <summary>
        /// Lists the signers for the meeting id given at construction.
        /// </summary>
        public async Task<GetRemoteSignatureAttendeesResult> GetRemoteSignatureAttendees()
        {
            return await _crmDesktopApp.GetRemoteSignatureAttendees(_tortenexRemoteMeetingId);
        }

        /// <summary>
        /// Returns the first meeting participant whose userid equals the given id, or null when the
        /// list is null or nothing matches.
        /// </summary>
        public async Task<UserStatus> GetRemoteAttendeeDetails(string attendeeEngageId)
        {
            var result = await _remoteMeetingService.GetParticipants();
            if (result == null)
                return null;

            return result.FirstOrDefault(x => attendeeEngageId.Equals(x.userid));
        }

        /// <summary>
        /// Sends a live request through the desktop service; on success the returned sign-in id
        /// becomes the one later checks and cancellation use.
        /// </summary>
        public async Task<RequestSignatureResult> RequestSignature(string jsonPayload, string imgPath)
        {
            RequestSignatureResult result = await _crmDesktopApp.RequestSignature(jsonPayload, imgPath);
            if (result != null && result.IsSuccess) 
            {   
                _signId = result.SigninId;
            }

            return result;
        }

        /// <summary>
        /// Same bookkeeping as RequestSignature, but the request goes through the async service
        /// path.
        /// </summary>
        public async Task<RequestSignatureResult> RequestAsyncSignature(string jsonPayload, string imgPath)
        {
            RequestSignatureResult result = await RequestAsyncSig(jsonPayload, imgPath);
            if (result != null && result.IsSuccess)
            {
                _signId = result.SigninId;
            }

            return result;
        }

        /// <summary>
        /// On a non-SUCCESS reply the status codes are passed back, null when no reply came; an
        /// exception gives a result with only IsSuccess false.
        /// </summary>
        private async Task<RequestSignatureResult> RequestAsyncSig(string json, string imgPath)
        {
            try
            {
                AsyncSignaturePostResponse response = await ServiceLocator.Current.GetInstance<IRemoteSignatureService>().RequestAsyncSignature(json, imgPath);
                if (response != null && "SUCCESS".Equals(response.Status))
                {
                    return new RequestSignatureResult
                    {
                        IsSuccess = true,
                        SigninId = response.Data?.SigninId
                    };
                }
                else
                {
                    return new RequestSignatureResult
                    {
                        IsSuccess = false,
                        StatusCode = response?.StatusCode,
                        StatusCodeInt = response?.StatusCodeInt
                    };
                }
            }
            catch (Exception)
            {
            }

            // Reached only when the service call throws, since both branches above return.
            return new RequestSignatureResult
            {
                IsSuccess = false
            };
        }

        /// <summary>
        /// Maps the enum to the server's status text, e.g. Accepted becomes ACCEPTED; any other
        /// value sends a null status.
        /// </summary>
        public async Task<UpdateSignatureResult> UpdateSignatureRequest(string id, UpdateSignatureRequestStatus status)
        {
            string requestStatus = null;
            
            switch (status)
            {
                case UpdateSignatureRequestStatus.Cancelled:
                    requestStatus = "CANCELLED";
                    break;
                case UpdateSignatureRequestStatus.Accepted:
                    requestStatus = "ACCEPTED";
                    break;
                case UpdateSignatureRequestStatus.Declined:
                    requestStatus = "DECLINED";
                    break;
            }

            // Delegates to the string overload, which makes the call and maps the result.
            return await UpdateSignatureRequest(id, requestStatus);
        }

        /// <summary>
        /// Sends the status change for the given request id; on success and on failure the reply
        /// status and the signature status it carries are copied back, and an exception gives a
        /// bare failure.
        /// </summary>
        public async Task<UpdateSignatureResult> UpdateSignatureRequest(string id, string status)
        {
            try
            {
                UpdateSignatureRequest response = await ServiceLocator.Current.GetInstance<IRemoteSignatureService>().UpdateSignatureRequest(id, status);
                if (response != null && "SUCCESS".Equals(response.Status))
                {
                    return new UpdateSignatureResult
                    {
                        IsSuccess = true,
                        Status = response?.Status,
                        SignatureStatus = response?.Data.Status
                    };
                }
                else
                {
                    return new UpdateSignatureResult
                    {
                        IsSuccess = false,
                        Status = response?.Status,
                        SignatureStatus = response?.Data?.Status
                    };
                }
            }
            catch (Exception)
            {
            }

            return new UpdateSignatureResult
            {
                IsSuccess = false
            };
        }
    }
}
