/*
 * Contract for remote signature capture on a call. It requests a signature from an attendee either
 * live or asynchronously through a channel, then waits for or checks the captured result, renders,
 * validates and clears it. It also builds and saves sent-message records for share links. Two
 * events report when a capture finishes and when an async channel has been created.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Metadata.SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository.Core;
using SeltaVo.Resources;
using SeltaVo.Utils;
using SeltaVo.Utils.WebClient;

namespace SeltaVo.ViewModel.Call;

public interface IVMRemoteSignature
{
    /// <summary>
    /// Two completion events: one for signature capture and one for creation of an async signature
    /// channel.
    /// </summary>
    event EventHandler<SignatureCapturedEventArgs> SignatureCaptureFinished;
    event EventHandler<AsyncSignatureChannelCreationEventArgs> AsyncSignatureChannelCreationFinished;
    string SignatureValue { get; set; }
    /// <summary>
    /// Capture time is offered both as a nullable DateTime and as a string.
    /// </summary>
    DateTime? SignatureCaptureTimeValue { get; }
    string SignatureCaptureTime { get; }
    Microsoft.UI.Xaml.Media.ImageSource SignatureImg { get; set; }
    bool IsSignatureImgPopulated { get; }
    bool IsSignatureValid { get; }
    /// <summary>
    /// The signee is exposed both as an id and as a meeting user status record.
    /// </summary>
    string SigneeZoomUserId { get; }
    DataModelsShared.RemoteMeeting.UserStatus SigneeZoomUser { get; }
    bool IsSignatureCaptured { get; }
    bool IsUpdatingSignature { get; set; }
    DataModelsShared.RemoteSignature.CreateAsyncSignatureRequestChannelResult ChannelInfo { get; }
    Task<DataModelsShared.RemoteSignature.GetRemoteSignatureAttendeesResult> GetRemoteSignatureAttendees();
    Task<DataModelsShared.RemoteMeeting.UserStatus> GetRemoteAttendeeDetails(string attendeeEngageId);
    Task<bool> IsAttendeeInMeeting(string attendeeEngageId);
    /// <summary>
    /// Builds a modal from the attendee result; the delegate is called back when one option is
    /// selected.
    /// </summary>
    Task<VmTortenexMultiOptionSingleButtonModalControl> GetMultiAttendeeModal(DataModelsShared.RemoteSignature.GetRemoteSignatureAttendeesResult attendeeZoomUsers, string cancelabel, VmTortenexModalControl.MultiOptionSelectedDelegate onAttendeeSelected);
    
    /// <summary>
    /// RequestSignature targets one attendee by id and returns a bool, while RequestAsyncSignature
    /// takes the same document inputs without an attendee and returns a request result. The five
    /// trailing flags choose whether license, business location, ship-to distributor, Dea and Cds
    /// are included.
    /// </summary>
    Task<bool> RequestSignature(string attendeeZoomUserId, string signeeName, MAccount acct, MCall call, MAddress shipToAddr, string shipToAddressLocation, MAddress callAddr, string callLocation, IEnumerable<CallSample> brcSamples, string disclaimer, string imgPath, bool includeLicense, bool includeBusinessLocation, bool showShipToDistributor, bool includeDea, bool includeCds);
    Task<DataModelsShared.RemoteSignature.RequestSignatureResult> RequestAsyncSignature(string signeeName, MAccount acct, MCall call, MAddress shipToAddr, string shipToAddressLocation, MAddress callAddr, string callLocation, IEnumerable<CallSample> brcSamples, string disclaimer, string imgPath, bool includeLicense, bool includeBusinessLocation, bool showShipToDistributor, bool includeDea, bool includeCds);
    /// <summary>
    /// Updates an existing request, found by id, to the given status.
    /// </summary>
    Task<DataModelsShared.RemoteSignature.UpdateSignatureResult> UpdateSignatureRequest(string id, VMRemoteSignature.UpdateSignatureRequestStatus status);
    /// <summary>
    /// Building and saving a sent-message record are separate calls: create here, then pass the
    /// record to SaveSentMessageRecord, which returns a bool.
    /// </summary>
    MSentMessage CreateSentMessageRecord(MAccount acct, MCall call, string shortUrl, string longUrl, string sentVia, string user, string channelId);

    bool SaveSentMessageRecord(MSentMessage sentMessage);

    /// <summary>
    /// Variant that takes a list of medical inquiries instead of samples and has no include flags.
    /// </summary>
    Task<bool> RequestMISignature(string attendeeZoomUserId, string signeeName, MAccount acct, MCall call, string disclaimer,
        string imgPath, List<MMedicalInquiry> inquiries);

    Task<bool> CancelSignatureCapture();

    Task CheckForSignatureCapture();

    Task<bool> CreateAsyncSignatureRequestChannel(MCall call);

    Task CheckAsyncRemoteSignature();

    bool ValidateBRC(VMCallReport callReport);

    Task SetSignee(string attendeeEngageId);

    /// <summary>
    /// Attendee validation returns a VMRemoteSignature result type rather than a bool.
    /// </summary>
    VMRemoteSignature.ValidateAttendeesResult ValidateSignatureRequestAttendees(DataModelsShared.RemoteSignature.GetRemoteSignatureAttendeesResult attendeeZoomUsers);

    Task<VMRemoteSignature.ValidateSignatureRequestAgainResult> ValidateSignatureRequestAgain();

    void RenderSignature();

    void WaitForSignatureCaptureTimer();

    void WaitForAsyncChannelCreation();

    bool ValidateSignature();

    /// <summary>
    /// These helpers return bools of the kind the request methods take as include flags.
    /// </summary>
    bool IncludeLicenseInSignatureRequest(VMCallReport callReport);

    bool IncludeBusinessLocation(bool showBusinessLocation);

    bool HasDea(VMCallReport callReport);

    bool HasCds(VMCallReport callReport);

    bool ValidateCallSignable(MCall call);

    string GetSigneeZoomUserId(DataModelsShared.RemoteSignature.GetRemoteSignatureAttendeesResult attendees);

    void ClearSignature();

    void ClearSignee();

    /// <summary>
    /// StopWaitingForSignature has two overloads: one that takes the capture method and one that
    /// takes none.
    /// </summary>
    void StopWaitingForSignature(VMRemoteSignaturePage.SignatureCaptureMethod signatureCaptureMethod);

    int GetCallSignRequestExpiryPeriod();

    /// <summary>
    /// Three share-link getters: a default one plus explicit long and short forms.
    /// </summary>
    string GetShareLinkUrl();

    string GetLongShareLinkUrl();

    string GetShortShareLinkUrl();

    string GetChannelId();

    /// <summary>
    /// Takes the new connectivity state.
    /// </summary>
    void OnInternetConnectionChange(bool isConnected);
    void StopWaitingForSignature();

    /// <summary>
    /// Dispose is a plain member and the interface does not extend IDisposable, so a using
    /// statement on this type will not compile and callers must call Dispose directly.
    /// </summary>
    void Dispose();
}
