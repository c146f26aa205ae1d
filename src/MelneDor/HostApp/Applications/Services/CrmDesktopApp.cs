/*
 * Adapts a remote-signature REST client to the desktop signature service contract by turning each
 * raw response into a small result object with an IsSuccess flag. All four methods follow the same
 * pattern. Each awaits the client and accepts the response only when it is non-null and its Status
 * equals "SUCCESS" with an exact, case-sensitive match. It then copies the fields it needs;
 * otherwise it logs any exception and returns a result marked unsuccessful. No exception leaves
 * these methods, so callers learn about failures only through IsSuccess.
 */
using CommonServiceLocator;
using DataModelsShared.RemoteSignature;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models;
using MelneDor.Common.Wrappers;

namespace MelneDor.HostApp.Applications.Services
{
    public class CrmDesktopApp : ICrmDesktopRemoteSignatureService
    {
        /// <summary>
        /// Both fields are resolved from the service locator when an instance is created, so the
        /// locator must already hold these registrations at that point.
        /// </summary>
        readonly IRemoteSignatureService _remoteSignatureRestApiClient = ServiceLocator.Current.GetInstance<IRemoteSignatureService>();
        readonly ILogWrapper _logger = ServiceLocator.Current.GetInstance<ILogWrapper>();

        public async Task<RequestSignatureResult> RequestSignature(string jsonPayload, string imgPath)
        {
            var response = new RequestSignatureResult();
            try
            {
                RemoteSignaturePostResponse requestSignatureResponse = await _remoteSignatureRestApiClient.RequestSignature(jsonPayload, imgPath);
                // A null Status or a different casing such as "Success" counts as failure; a
                // successful response with null Data still gives IsSuccess true with a null
                // SigninId.
                if (requestSignatureResponse != null && "SUCCESS".Equals(requestSignatureResponse.Status))
                {
                    response.IsSuccess = true;
                    response.SigninId = requestSignatureResponse.Data?.SigninId;
                    return response;
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
            // Reached on a failed status, a null response or a caught exception, and all three
            // look the same to the caller.
            response.IsSuccess = false;
            return response;
        }

        public async Task<CheckForSignatureCaptureResult> CheckForSignatureCapture(string signId)
        {
            var checkForSignatureCaptureResult = new CheckForSignatureCaptureResult();
            try
            {
                RemoteSignatureCaptureResponse remoteSignatureCaptureResponse =
                    await _remoteSignatureRestApiClient.CheckForSignatureCapture(signId);
                if (remoteSignatureCaptureResponse != null && "SUCCESS".Equals(remoteSignatureCaptureResponse.Status))
                {
                    // This true value only survives when the status below is RECEIVED or DECLINED;
                    // every other case overwrites it with false after the switch.
                    checkForSignatureCaptureResult.IsSuccess = true;
                    // signature status
                    switch (remoteSignatureCaptureResponse.Data?.SigStatus)
                    {
                        case "RECEIVED":
                            checkForSignatureCaptureResult.SignStatus = CheckForSignatureCaptureResult.SignatureStatus.Received;
                            // Only the received case copies the signature; a declined result
                            // leaves Signature unset.
                            checkForSignatureCaptureResult.Signature = remoteSignatureCaptureResponse.Data?.Signature;
                            return checkForSignatureCaptureResult;
                        case "DECLINED":
                            checkForSignatureCaptureResult.SignStatus = CheckForSignatureCaptureResult.SignatureStatus.Declined;
                            return checkForSignatureCaptureResult;
                        // Any other SigStatus, including null when Data is null, drops to the
                        // failure path, so a capture that is neither received nor declined reports
                        // IsSuccess false and leaves SignStatus at its default.
                        default:
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
            checkForSignatureCaptureResult.IsSuccess = false;
            return checkForSignatureCaptureResult;
        }

        public async Task<CancelSignatureCaptureResult> CancelSignatureCapture(string signId)
        {
            var cancelSignatureCaptureResult = new CancelSignatureCaptureResult();
            try
            {
                RemoteSignatureCancelResponse cancelRequestSignatureResponse =
                    await _remoteSignatureRestApiClient.CancelSignatureCapture(signId);
                if (cancelRequestSignatureResponse != null &&
                    "SUCCESS".Equals(cancelRequestSignatureResponse.Status))
                {
                    cancelSignatureCaptureResult.IsSuccess = true;
                    // As with RequestSignature, a successful response without Data gives IsSuccess
                    // true with a null SigninId.
                    cancelSignatureCaptureResult.SigninId = cancelRequestSignatureResponse.Data?.SigninId;
                    return cancelSignatureCaptureResult;
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
            cancelSignatureCaptureResult.IsSuccess = false;
            return cancelSignatureCaptureResult;
        }

        public async Task<GetRemoteSignatureAttendeesResult> GetRemoteSignatureAttendees(string tortenexRemoteMeetingId)
        {
            try
            {
                var remoteSignatureAttendeesResponse = await _remoteSignatureRestApiClient.GetRemoteSignatureAttendees(tortenexRemoteMeetingId);
                // Unlike the other methods, a success status with null Data counts as failure
                // here; an empty Data list still succeeds, with an empty Attendees list.
                if (remoteSignatureAttendeesResponse != null && "SUCCESS".Equals(remoteSignatureAttendeesResponse.Status) && remoteSignatureAttendeesResponse.Data != null)
                {
                    var result = new GetRemoteSignatureAttendeesResult() { IsSuccess = true, Attendees = new() };

                    foreach (var item in remoteSignatureAttendeesResponse.Data)
                    {
                        // Only the user id and the supported signin types are copied from each
                        // item, and the order of the response is kept.
                        result.Attendees.Add(new RemoteSignatureAttendee()
                        {
                            ZoomUserId = item.ZoomUserId,
                            SupportedSigninTypes = item.SupportedSigninTypes
                        });
                    }

                    return result;
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }

            // Attendees is not assigned on this path, so callers should read it only when
            // IsSuccess is true.
            return new GetRemoteSignatureAttendeesResult() { IsSuccess = false };
        }
    }
}
