using CommonServiceLocator;
using DataModelsShared.RemoteMeeting;
using DataModelsShared.RemoteSignature;
using global::Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using MelneDor.Common.Extensions;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Service.Log;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Call;
using SeltaVo.View.MedicalInquiry;
using SeltaVo.ViewModel;
using Windows.Storage.Streams;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Drives a remote signature request for a call: choosing the signee, sending sample or medical
    /// inquiry requests in a meeting or as an async share link, polling until the request is
    /// signed, and rendering the returned image.
    /// </summary>
    public class VMRemoteSignature : TortenexObservableObject, IVMRemoteSignature
    {
        private const string NAME = "name";
        private const string PLATFORMID = "platformId";
        private const string PLATFORMMOBILEID = "platformMobileId";
        private const string PLATFORMOBJECTID = "platformObjectId";
        private const string OBJECTTYPEID = "objectTypeId";
        private const string OBJECTTYPELABEL = "objectTypeLabel";
        private const string TRANSACTIONDATE = "transactionDate";
        private const string SAMPLETYPE = "sampleType";
        private const string DISTRIBUTOR = "distributor";
        private const string MANUFACTURER = "manufacturer";
        private const string ADDRESS = "address";
        private const string CITY = "city";
        private const string COUNTRY = "country";
        private const string LOCATION = "location";
        private const string ZIP = "zip";
        private const string LABEL = "label";
        private const string VALUE = "value";
        private const string KEY = "key";
        private const string STATE = "state";
        private const string ADDRESS_LINE_2 = "address-line-2";
        private const string ZOOMUSERID = "zoomUserId";
        private const string CONNECTIONTYPE = "connectionType";
        private const string ENGAGEID = "engageId";
        private const string CHANNELID = "channelId";
        private const string METHOD = "method";
        private const string SIGNEE = "signee";
        private const string SIGNINTYPE = "signinType";
        private const string SIGNININFO = "signinInfo";
        private const string TRANSACTIONOBJECT = "transactionObject";
        private const string SAMPLES = "samples";
        private const string SHIPTOADDRESS = "shipToAddress";
        private const string DISCLAIMER = "disclaimer";
        private const string TARGETACCOUNT = "targetAccount";
        private const string MESSAGEINVALIDSIGNATURE = "messageInvalidSignature";
        private const string DETAILEDPRODUCTS = "detailedProducts";
        private const string LICENSE = "license";
        private const string SHIPTOLICENSE = "shipToLicense";
        private const string SHIPTODEA = "shipToDea";
        private const string EXPIRYDAYS = "expiryDays";
        private const string PRODUCT = "product";
        private const string INQUIRYTEXT = "inquiryText";
        private const string DELIVERYMETHOD = "deliveryMethod";
        private const string DESCRIPTION = "description";
        private const string DELIVERYINFORMATION = "deliveryInformation";
        private const string INQUIRIES = "inquiries";
        private const string EXTERNALINFO = "externalInfo";
        private const string TRANSACTIONTYPE = "transactionType";
        /// <summary>
        /// The expiry in days used when no setting is given or the setting lies outside 1..15.
        /// </summary>
        private const int _defaultExpiryPeriod = 7;
        private readonly IRemoteSignatureController _remoteSignatureController;
        private readonly IMetadataProvider _metadataProvider;
        private string _signatureValue;
        private DispatcherTimer _checkSignatureCaptureTimer;
        private object _checkSignatureCaptureLock = new object();
        private VmTortenexModalControl.MultiOptionSelectedDelegate _onAttendeeSelected;
        private List<TortenexModalMultiOptionItem> _attendeeList;
        private CreateAsyncSignatureRequestChannelResult _channelInfo;
        private bool _isUpdatingSignature;
        private UserStatus _signeeZoomUser;
        private DateTime? _signatureCaptureTime;
        private ImageSource _signatureImg;
        private string _marketingBannerUrl;
        private bool _isInternetConnected = true; // Technically, we should check this on init, but we will assume for now that there is an internet connection on init
        public VMRemoteSignature(IRemoteSignatureController remoteSignatureController)
        {
            _remoteSignatureController = remoteSignatureController;
            _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        }
        public event EventHandler<SignatureCapturedEventArgs> SignatureCaptureFinished;
        public event EventHandler<AsyncSignatureChannelCreationEventArgs> AsyncSignatureChannelCreationFinished;
        /// <summary>
        /// The Base 64 string of the signature image
        /// </summary>
        public string SignatureValue
        {
            get
            {
                return _signatureValue;
            }
            set
            {
                _signatureValue = value;
            }
        }
        /// <summary>
        /// If a signature is available (when the request is finished)
        /// </summary>
        public bool IsSignatureCaptured
        {
            get
            {
                return !String.IsNullOrEmpty(_signatureValue);
            }
        }
        /// <summary>
        /// The Zoom user id of the person that is signing
        /// </summary>
        public string SigneeZoomUserId
        {
            get
            {
                return _signeeZoomUser?.userid;
            }
        }
        /// <summary>
        /// The user object of the person that is signing
        /// </summary>
        public UserStatus SigneeZoomUser
        {
            get
            {
                return _signeeZoomUser;
            }
        }
        /// <summary>
        /// When the signature was captured
        /// </summary>
        public DateTime? SignatureCaptureTimeValue
        { 
            get
            {
                return _signatureCaptureTime;
            }
        }

        public
        String SignatureCaptureTime
        {
            get
            {
                if (!_signatureCaptureTime.HasValue)
                {
                    return string.Empty;
                }
                // The "f" format gives the full date with a short time in the localization
                // culture.
                return _signatureCaptureTime.Value.ToString("f", LocalizationUtils.Culture);
            }
        }
        /// <summary>
        /// The Image source of the signature
        /// </summary>
        public ImageSource SignatureImg
        {
            get
            {
                return _signatureImg;
            }
            set
            {
                _signatureImg = value;
                // Also raised for IsSignatureImgPopulated and IsSignatureValid, which depend on
                // the image and the signature state.
                RaisePropertyChanged("SignatureImg");
                RaisePropertyChanged("IsSignatureImgPopulated");
                RaisePropertyChanged("IsSignatureValid");
            }
        }
        /// <summary>
        /// The marketing banner URL of the signature
        /// </summary>
        public string MarketingBannerUrl
        {
            get
            {
                return _marketingBannerUrl;
            }
            set
            {
                _marketingBannerUrl = value;
                RaisePropertyChanged("MarketingBannerUrl");
            }
        }
        /// <summary>
        /// If the signature image source is populated
        /// </summary>
        public bool IsSignatureImgPopulated
        {
            get
            {
                return _signatureImg != null;
            }
        }
        /// <summary>
        /// If the signature is valid
        /// </summary>
        public bool IsSignatureValid
        {
            get
            {
                return ValidateSignature();
            }
        }
        /// <summary>
        /// If async sig flag is enabled this will be a URL for a new signature request
        /// </summary>
        public CreateAsyncSignatureRequestChannelResult ChannelInfo
        {
            get
            {
                return _channelInfo;
            }
        }

        public bool IsUpdatingSignature
        {
            get
            {
                return _isUpdatingSignature;
            }
            set
            {
                _isUpdatingSignature = value;
                // Also raised for IsSignatureValid, because an update in progress makes the
                // signature invalid.
                RaisePropertyChanged("IsUpdatingSignature");
                RaisePropertyChanged("IsSignatureValid");
            }
        }

        public enum UpdateSignatureRequestStatus
        {
            Cancelled,
            Accepted,
            Declined
        }
        public enum ValidateSignatureRequestAgainResult
        {
            InValid,
            SigneeLeftMeeting,
            ConfirmRequestAgain,
            Resend
        }
        public enum ValidateAttendeesResult
        {
            Valid,
            NoAttendees,
            MultipleAttendees,
            AttendeeCantSign
        }
        

        /// <summary>
        /// Gets the attendees list
        /// </summary>
        public async Task<GetRemoteSignatureAttendeesResult> GetRemoteSignatureAttendees()
        {
            return await _remoteSignatureController.GetRemoteSignatureAttendees();
        }


        /// <summary>
        /// Gets remote attendee details
        /// </summary>
        /// <param name="attendeeEngageId">The zoom user id</param>
        /// <returns>The attendee details</returns>
        public async Task<UserStatus> GetRemoteAttendeeDetails(string attendeeEngageId)
        {
            return await _remoteSignatureController.GetRemoteAttendeeDetails(attendeeEngageId);
        }

        /// <summary>
        /// Sets the signee that will signin
        /// </summary>
        /// <param name="attendeeEngageId">The zoom user id</param>
        /// <returns></returns>
        public async Task SetSignee(string attendeeEngageId)
        {
            _signeeZoomUser = await _remoteSignatureController.GetRemoteAttendeeDetails(attendeeEngageId);
        }

        /// <summary>
        /// Checks if an attendee Id is in the meeting
        /// </summary>
        /// <param name="attendeeEngageId">The attendee Id</param>
        /// <returns>If this attendee is in the meeting</returns>
        public async Task<bool> IsAttendeeInMeeting(string attendeeEngageId)
        {
            if (string.IsNullOrEmpty(attendeeEngageId))
            {
                return false;
            }
            UserStatus userInMeeting = await GetRemoteAttendeeDetails(attendeeEngageId);
            return userInMeeting != null;
        }
        public async Task<VmTortenexMultiOptionSingleButtonModalControl> GetMultiAttendeeModal(GetRemoteSignatureAttendeesResult attendeeZoomUsers, String cancelabel, VmTortenexModalControl.MultiOptionSelectedDelegate onAttendeeSelected)
        {
            if(attendeeZoomUsers == null || attendeeZoomUsers.Attendees == null)
            {
                return null;
            }
            // Add multi-option modal items
            _onAttendeeSelected = onAttendeeSelected;
            _attendeeList = new List<TortenexModalMultiOptionItem>();
            foreach (var attendee in attendeeZoomUsers.Attendees)
            {
                // Details are fetched one attendee at a time. Attendees without a user name or id
                // are left out of the choices.
                var attendeeDetails = await GetRemoteAttendeeDetails(attendee.ZoomUserId);
                if (attendeeDetails != null && !string.IsNullOrEmpty(attendeeDetails.username) && !string.IsNullOrEmpty(attendeeDetails.userid))
                {
                    _attendeeList.Add(new TortenexModalMultiOptionItem(attendeeDetails.username, attendeeDetails.userid));
                }
            }
            // Returns null when no attendee has usable details, as well as when no attendees are
            // given.
            if (_attendeeList.Count() == 0)
            {
                return null;
            }
            VmTortenexMultiOptionSingleButtonModalControl modalVm = new VmTortenexMultiOptionSingleButtonModalControl(
                MessageManager.getMessageCatalogWithDefault(
                "MULTIPLE_DEVICES_FOUND", 
                MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, 
                "Multiple Devices Found"),
                MessageManager.getMessageCatalogWithDefault(
                "SELECT_ATTENDEE_DEVICE", 
                MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, 
                "Select attendee's device to send signature request to."
                ),
                MessageManager.getMessageCatalogWithDefault(
                    "CONTINUE", 
                    MessageCatalogConstants.MSG_CAT_COMMON, 
                    "Continue"),
                cancelabel, 
                _attendeeList.OrderBy(x => x.Label), 
                attendeeSelected
                );
            return modalVm;
        }
        /// <summary>
        /// Callback for attendee selected
        /// </summary>
        private void attendeeSelected()
        {
            try
            {
                if (_onAttendeeSelected == null)
                {
                    return;
                }

                // Passes null to the callback when no item is selected.
                _onAttendeeSelected(_attendeeList?.FirstOrDefault(x => x.IsSelected));
            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("attendeeSelected", "call2__v", e.Message + " \n " + e.StackTrace);
            }
        }

        /// <summary>
        /// Checks if we can continue with the request, If the person we are requesting the signature from left the meeting
        /// </summary>
        /// <returns></returns>
        public async Task<ValidateSignatureRequestAgainResult> ValidateSignatureRequestAgain()
        {
            // No zoom user
            if (String.IsNullOrEmpty(SigneeZoomUser?.userid)) 
            {
                return ValidateSignatureRequestAgainResult.InValid;
            }
            var attendeeZoomUsers = await GetRemoteSignatureAttendees();
            // No zoom user or attendees
            if (attendeeZoomUsers?.Attendees == null)
            {
                return ValidateSignatureRequestAgainResult.InValid;
            }
            // signee not in meeting
            if (!attendeeZoomUsers.Attendees.Any(x => SigneeZoomUser.userid.Equals(x.ZoomUserId)))
            {
                //show you need to make sure adapter is still in video call message
                return ValidateSignatureRequestAgainResult.SigneeLeftMeeting;
            }
            // If the signee is present but nothing has been captured yet, the request is simply
            // resent; an existing signature needs confirmation before it is replaced.
            if (!IsSignatureCaptured)
            {
                return ValidateSignatureRequestAgainResult.Resend;
            }
            //show re-request confirm modal
            return ValidateSignatureRequestAgainResult.ConfirmRequestAgain;
        }
        /// <summary>
        /// Validate if we can send a signature request based on the attendees available
        /// </summary>
        /// <param name="attendeeZoomUsers">The attendees list</param>
        /// <returns>The status of validation</returns>
        public ValidateAttendeesResult ValidateSignatureRequestAttendees(GetRemoteSignatureAttendeesResult attendeeZoomUsers)
        {
            if (attendeeZoomUsers?.Attendees == null || attendeeZoomUsers.Attendees.Count() == 0)
            {
                return ValidateAttendeesResult.NoAttendees;
            }
            // With several attendees, a request is allowed once a signee has been chosen. The
            // "SAMPLE" sign-in check below applies only when there is exactly one attendee.
            if (attendeeZoomUsers.Attendees.Count() > 1 && SigneeZoomUser == null)
            {
                return ValidateAttendeesResult.MultipleAttendees;
            }
            if (attendeeZoomUsers.Attendees.Count() == 1)
            {
                if (attendeeZoomUsers.Attendees.FirstOrDefault().SupportedSigninTypes == null || !attendeeZoomUsers.Attendees.FirstOrDefault().SupportedSigninTypes.Contains("SAMPLE"))
                {
                    return ValidateAttendeesResult.AttendeeCantSign;
                }
            }
            return ValidateAttendeesResult.Valid;
        }

        /// <summary>
        /// Checks if we can send the signature request
        /// </summary>
        /// <param name="call">The call</param>
        /// <returns>If we can send the call</returns>
        public bool ValidateCallSignable(MCall call)
        {
            // A call that already has a signature cannot be sent for signing again.
            if (call == null || !String.IsNullOrEmpty(call?.signature__v))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Get thet attendee zoom UserId
        /// </summary>
        /// <param name="attendees">The attendees list</param>
        /// <returns>The attendee zoom User Id</returns>
        public string GetSigneeZoomUserId(GetRemoteSignatureAttendeesResult attendees)
        {
            if(attendees == null)
            {
                return null;
            }
            if (SigneeZoomUser == null)
            {
                if (attendees.Attendees == null)
                {
                    return null;
                }
                // Without a chosen signee, the first attendee is used; this returns null when the
                // list is empty.
                return attendees.Attendees.FirstOrDefault()?.ZoomUserId;
            }
            return SigneeZoomUser.userid;
        }

        /// <summary>
        /// Sends a request to the attendee to sign
        /// </summary>
        /// <param name="attendeeZoomUserId">The attendee zoom user Id</param>
        /// <param name="signeeName">The signee name (name of the person that is signing)</param>
        /// <param name="acct">The potentially related account</param>
        /// <param name="call">The call</param>
        /// <param name="shipToAddr">The ship to address</param>
        /// <param name="callAddr">The call address</param>
        /// <param name="brcSamples">The selected brc samples</param>
        /// <param name="disclaimer">The disclaimer</param>
        /// <param name="imgPath">The marketing banner image</param>
        /// <param name="includeLicense">If we have a license to include on the screen</param>
        /// <param name="includeBusinessLocation">If we have a business location to include on the screen</param>
        ///<param name="showShipToDistributor">If Ship to distributor should be shown on the screen</param>
        ///<param name="includeDea">If we have a dea to include on the screen</param>
        ///<param name="includeCds">If we have a dea to include on the screen </param>
        /// <returns>If a request was successfully sent</returns>
        public async Task<bool> RequestSignature(
            string attendeeZoomUserId,
            string signeeName, 
            MAccount acct,
            MCall call,
            MAddress shipToAddr,
            string shipToAddressLocation,
            MAddress callAddr,
            string callLocation,
            IEnumerable<CallSample> brcSamples,
            string disclaimer,
            string imgPath,
            bool includeLicense,
            bool includeBusinessLocation,
            bool showShipToDistributor,
            bool includeDea,
            bool includeCds)
        {
            if(string.IsNullOrEmpty(attendeeZoomUserId) 
                || string.IsNullOrEmpty(signeeName) 
                || acct == null 
                || call == null)
            {
                return false;
            }
            string requestBodyString = buildSignatureRequestPayload(attendeeZoomUserId, signeeName, acct, call, shipToAddr, shipToAddressLocation, callAddr, callLocation, brcSamples, disclaimer, includeLicense, includeBusinessLocation, showShipToDistributor, includeDea, includeCds, _remoteSignatureController.ChannelId);
            RequestSignatureResult requestSignatureResult = await _remoteSignatureController.RequestSignature(requestBodyString, imgPath);
            if (requestSignatureResult != null && requestSignatureResult.IsSuccess)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends a medical inquiry remote signature request
        /// </summary>
        /// <param name="attendeeZoomUserId">The attendee zoom user id</param>
        /// <param name="signeeName">The signee name</param>
        /// <param name="acct">The account</param>
        /// <param name="call">The call</param>
        /// <param name="disclaimer">The disclaimer</param>
        /// <param name="imgPath">The banner path</param>
        /// <param name="inquiries">The inquiries</param>
        /// <returns>If the request was successfully sent</returns>
        public async Task<bool> RequestMISignature(
            string attendeeZoomUserId,
            string signeeName,
            MAccount acct,
            MCall call,
            string disclaimer,
            string imgPath,
            List<MMedicalInquiry> inquiries)
        {
            if (string.IsNullOrEmpty(attendeeZoomUserId)
                || string.IsNullOrEmpty(signeeName)
                || acct == null
                || call == null)
            {
                return false;
            }
            string requestBodyString = buildMISignatureRequestPayload(attendeeZoomUserId, signeeName, acct, call, disclaimer, inquiries);
            RequestSignatureResult requestSignatureResult = await _remoteSignatureController.RequestSignature(requestBodyString, imgPath);
            if (requestSignatureResult != null && requestSignatureResult.IsSuccess)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends a request to the attendee to sign (Async Signature Request)
        /// </summary>
        /// <param name="signeeName">The signee name (name of the person that is signing)</param>
        /// <param name="acct">The potentially related account</param>
        /// <param name="call">The call</param>
        /// <param name="shipToAddr">The ship to address</param>
        /// <param name="callAddr">The call address</param>
        /// <param name="brcSamples">The selected brc samples</param>
        /// <param name="disclaimer">The disclaimer</param>
        /// <param name="imgPath">The marketing banner image</param>
        /// <param name="includeLicense">If we have a license to include on the screen</param>
        /// <param name="includeBusinessLocation">If we have a business location to include on the screen</param>
        ///<param name="showShipToDistributor">If Ship to distributor should be shown on the screen</param>
        ///<param name="includeDea">If we have a dea to include on the screen</param>
        ///<param name="includeCds">If we have a dea to include on the screen </param>
        /// <returns>If a request was successfully sent</returns>
        public async Task<RequestSignatureResult> RequestAsyncSignature(
            string signeeName,
            MAccount acct,
            MCall call,
            MAddress shipToAddr,
            string shipToAddressLocation,
            MAddress callAddr,
            string callLocation,
            IEnumerable<CallSample> brcSamples,
            string disclaimer,
            string imgPath,
            bool includeLicense,
            bool includeBusinessLocation,
            bool showShipToDistributor,
            bool includeDea,
            bool includeCds)
        {
            if (string.IsNullOrEmpty(signeeName)
                || acct == null
                || call == null)
            {
                return new RequestSignatureResult() { IsSuccess = false};
            }
            string requestBodyString = buildSignatureRequestPayload(null, signeeName, acct, call, shipToAddr, shipToAddressLocation, callAddr, callLocation, brcSamples, disclaimer, includeLicense, includeBusinessLocation, showShipToDistributor, includeDea, includeCds, _remoteSignatureController.ChannelId, GetCallSignRequestExpiryPeriod());
            return await _remoteSignatureController.RequestAsyncSignature(requestBodyString, imgPath);
        }

        /// <summary>
        /// Updates a signature request
        /// </summary>
        /// <param name="id">The id of the request you want to update</param>
        /// <param name="status">The update status</param>
        /// <returns></returns>
        public async Task<UpdateSignatureResult> UpdateSignatureRequest(string id, UpdateSignatureRequestStatus status)
        {
            return await _remoteSignatureController.UpdateSignatureRequest(id, status);
        }

        /// <summary>
        /// Creates an engage_link_sent_message__v record
        /// </summary>
        /// <param name="acct">The account</param>
        /// <param name="call">The call</param>
        /// <param name="shortUrl">The short url</param>
        /// <param name="longUrl">The long url</param>
        /// <param name="sentVia">The channel name (e.g., Webex)</param>
        /// <param name="user">The user</param>
        /// <param name="channelId">For async, the channel id</param>
        /// <returns></returns>
        public MSentMessage CreateSentMessageRecord(MAccount acct, MCall call, string shortUrl, string longUrl, string sentVia, string user, string channelId)
        {
            try
            {
                if (_metadataProvider.GetDescribeObjectResult("sent_message__v") == null || acct == null || call == null)
                {
                    return null;
                }
                string edlCallSampleObjectType = _metadataProvider.GetObjectTypeByApiName("call_sample__v", "sent_message__v")?.id;
                if (String.IsNullOrEmpty(edlCallSampleObjectType))
                {
                    ActivityLog.updateActionLog("CreateSentMessageRecord", "call2__v", "Error creating sent_message__v record, no Call_Sample_vod record type");
                    return null;
                }
                else
                {
                    MSentMessage sentMessage = SObjectBuilder.CreateNewInstance("sent_message__v") as MSentMessage;
                    sentMessage.object_type__v = edlCallSampleObjectType;

                    sentMessage.account__v = acct.id;
                    sentMessage.user__v = user;
                    sentMessage.shortened_engage_link__v = shortUrl ?? string.Empty;
                    sentMessage.engage_link__v = longUrl ?? string.Empty;
                    sentMessage.capture_datetime__v = System.DateTime.Now;
                    sentMessage.sent_via__v = sentVia ?? String.Empty;
                    sentMessage.sent_from_platform__v = "crm_desktop_windows__v";
                    sentMessage.call__v = call.id;
                    if (shortUrl.TrySplit("/", out string[] splitString))
                    {
                        sentMessage.vexternal_id__v = splitString[splitString.Length - 1];
                    }
                    //Set transaction type for async
                    Field transactionTypeFieldDefn = _metadataProvider.GetFieldDefn("sent_message__v", "transaction_type__v", true);
                    if (transactionTypeFieldDefn != null && transactionTypeFieldDefn.ActivePicklistValues != null)
                    {
                        // The transaction type is set only if "call_sign_async__v" is an active
                        // picklist value; otherwise it is left unset.
                        if(transactionTypeFieldDefn.ActivePicklistValues.Any(x => "call_sign_async__v".Equals(x.Name)))
                        
                        {
                            sentMessage.transaction_type__v = "call_sign_async__v";
                        }
                    }


                    return sentMessage;
                }
            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("CreateSentMessageRecord", "call2__v", e.Message + " \n " + e.StackTrace);
            }
            return null;
        }
        /// <summary>
        /// Saves a SentMessage Record
        /// </summary>
        /// <param name="sentMessage">The sent message to save</param>
        /// <returns>If we were able to save the message</returns>
        public bool SaveSentMessageRecord(MSentMessage sentMessage)
        {
            try
            {
                IDataService ds = DataServiceFactory.GetInstance();
                ds.ObjectName = "sent_message__v";
                // Only these fields are written by the save.
                ds.SelectFields = new HashSet<String> {
                        "account__v",
                        "user__v",
                        "engage_link__v",
                        "shortened_engage_link__v",
                        "capture_datetime__v",
                        "sent_from_platform__v",
                        "sent_via__v",
                        "transaction_type__v", // for async, we want to save the transaction type
                        "call__v",
                        "vexternal_id__v"
                    };
                return ds.Save(sentMessage);
            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("SaveSentMessageRecord", "call2__v", e.Message + " \n " + e.StackTrace);
            }
            return false;
        }
        /// <summary>
        /// Cancel a signature capture session
        /// </summary>
        /// <returns>If we could cancel the signature capture</returns>
        public async Task<bool> CancelSignatureCapture()
        {
            stopSignatureCaptureTimer();
            return await _remoteSignatureController.CancelSignatureCapture();
        }
        /// <summary>
        /// Stops the timer waiting for the signature capture
        /// </summary>
        /// <param name="signatureCaptureMethod">The signature capture method (async or Remote Meeting)</param>
        public void StopWaitingForSignature(VMRemoteSignaturePage.SignatureCaptureMethod signatureCaptureMethod)
        {
            switch (signatureCaptureMethod)
            {
                case VMRemoteSignaturePage.SignatureCaptureMethod.AsyncRemoteSignature:
                    stopAsyncChannelCreationTimer();
                    break;
                case VMRemoteSignaturePage.SignatureCaptureMethod.RemoteMeeting:
                    stopSignatureCaptureTimer();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Stops the timer waiting for the signature capture
        /// </summary>
        public void StopWaitingForSignature()
        {
            stopSignatureCaptureTimer();
        }

        /// <summary>
        /// Builds a request (Remote Meeting or Async)
        /// </summary>
        /// <param name="attendeeZoomUserId">The attendee zoom user Id (Remote Meeting)</param>
        /// <param name="signeeName">The signee name</param>
        /// <param name="acct">The account</param>
        /// <param name="call">The call</param>
        /// <param name="shipToAddr">The ship to address</param>
        /// <param name="callAddr">The call address</param>
        /// <param name="brcSamples">The brc samples</param>
        /// <param name="disclaimer">The disclaimer</param>
        /// <param name="showLicense">If a license is to be shown</param>
        /// <param name="showBusinessLocation">If a business location is to be shown</param>
        /// <param name="includeDea">If a dea is to be shown</param>
        /// <param name="includeCds">If a CDS is to be shown</param>
        /// <param name="channelId">The channel id for async</param>
        /// <param name="expiryPeriod">The number of days the async request is active for</param>
        /// <returns>The built request</returns>
        private string buildSignatureRequestPayload(
            string attendeeZoomUserId,
            string signeeName, 
            MAccount acct,
            MCall call,
            MAddress shipToAddr,
            string shipToAddressLocation,
            MAddress callAddr,
            string callLocation,
            IEnumerable<CallSample> brcSamples,
            string disclaimer,
            bool includeLicense,
            bool includeBusinessLocation,
            bool showShipToDistributor,
            bool includeDea,
            bool includeCds,
            string channelId = null,
            int? expiryPeriod = null)
        {
            // Async mode is decided only by whether a channel id is present, not by which public
            // method called this. RequestSignature also passes the controller's ChannelId, so it
            // builds an async payload whenever that id is set.
            bool isAsync = !String.IsNullOrEmpty(channelId);

            //Start Transaction Object
            //Call
            string objectId = call?.id;
            if (!String.IsNullOrEmpty(objectId))
            {
                // Call ids longer than 18 characters are sent as a null platformId, so the call is
                // then identified only by its mobile id. For example, a 20-character id becomes
                // null, while an 18-character id is sent unchanged.
                objectId = objectId.Length > 18 ? null : objectId;
            }
            Dictionary<string, object> transactionObject = new Dictionary<string, object>{
                {NAME, "call2__v" },
                {PLATFORMID, objectId },
                {PLATFORMMOBILEID, call.mobile_id__v},
            };
            if (isAsync)
            {
                transactionObject.Add(TRANSACTIONDATE, DateTime.Now.Date.ToString("yyyy-MM-dd"));
            }
            //Samples
            List<object> samples = new List<object>();
            Field manufacturerFieldDefn = _metadataProvider.GetObjectField("manufacturer__v", "product__v", true);
            if (brcSamples != null)
            {
                foreach (CallSample brcSample in brcSamples)
                {
                    Dictionary<string, object> sample = new Dictionary<string, object>() {
                        { SAMPLETYPE, "BRC"},
                        {NAME, brcSample.Product.Product.name__v + (brcSample.SelectedQty == null ? string.Empty : $" ({brcSample.SelectedQty.Value}{(string.IsNullOrEmpty(brcSample.UMText) ? string.Empty : $", {brcSample.UMText}")})")}
                    };
                    string distributor = brcSample.Product?.Product?.distributor__v;
                    string manufacturer = _metadataProvider.GetPicklistLabel(brcSample?.Product?.Product?.manufacturer__v, "product__v", "manufacturer__v");
                    if (!String.IsNullOrEmpty(distributor))
                    {
                        sample.Add(DISTRIBUTOR, new Dictionary<string, string>()
                    {
                        { LABEL, MessageManager.getMessageCatalogWithDefault("DISTRIBUTED_BY", MessageCatalogConstants.MSG_CAT_TABLET, "Distributed by") },
                        { VALUE, distributor}
                    });
                    }
                    if (!String.IsNullOrEmpty(manufacturer))
                    {
                        sample.Add(MANUFACTURER, new Dictionary<string, string>()
                    {
                        { LABEL, manufacturerFieldDefn?.Label ?? "Manufacturer" },
                        { VALUE, manufacturer}
                    });
                    }
                    samples.Add(sample);
                }
            }
            //Ship To
            string detailedProducts = null;
            if (!String.IsNullOrEmpty(call.detailed_products__v))
            {
                // Double spaces in the detailed products list become ", ". For example, "A  B"
                // becomes "A, B".
                detailedProducts = call.detailed_products__v.Replace("  ", ", ");
            }
            Field shipToAddressFieldDefn = _metadataProvider.GetObjectField("ship_to_address__v", "call2__v", true);
            Dictionary<string, string> shipToDetails = new Dictionary<string, string>
            {
                { NAME, shipToAddr?.name__v ?? string.Empty},
                { CITY, shipToAddr?.city_cda__v ?? string.Empty },
                { COUNTRY, MAddress.GetCountryLabel(shipToAddr) ?? string.Empty},
                { LOCATION, shipToAddressLocation ?? string.Empty},
                { ZIP, shipToAddr?.postal_code_cda__v ?? string.Empty},
                { LABEL, shipToAddressFieldDefn?.Label ?? "Ship To Address" },
                { STATE, shipToAddr?.StateProvinceLabel ?? string.Empty},
                {ADDRESS_LINE_2, shipToAddr?.street_address_2_cda__v ?? string.Empty}
            };
            //Call Address
            Dictionary<string, string> callAddress = new Dictionary<string, string>();
            // An address with an empty id or the "--None--" placeholder name leaves the call
            // address empty apart from the location added below.
            if (callAddr != null && callAddr.id.IsSomething() && callAddr.name__v != "--None--")
            {
                callAddress.Add(NAME, callAddr.name__v ?? string.Empty);
                callAddress.Add(CITY, callAddr.city_cda__v ?? string.Empty);
                callAddress.Add(COUNTRY, MAddress.GetCountryLabel(callAddr) ?? string.Empty);
                callAddress.Add(ZIP, callAddr.postal_code_cda__v ?? string.Empty);
                callAddress.Add(LABEL, callAddr.name__v ?? string.Empty);
                callAddress.Add(STATE, callAddr.StateProvinceLabel ?? string.Empty);
                callAddress.Add(ADDRESS_LINE_2, callAddr.street_address_2_cda__v ?? string.Empty);
            }
            //If business location is set and the setting is enabled
            if (!String.IsNullOrEmpty(callLocation) & includeBusinessLocation)
            {
                callAddress.Add(LOCATION, callLocation);
            }
            //Disclaimer
            Field disclaimerFieldDefn = _metadataProvider.GetObjectField("disclaimer__v", "call2__v", true);
            Dictionary<string, string> disclaimerDetails = new Dictionary<string, string>()
            {
                { LABEL, disclaimerFieldDefn?.Label ?? "Disclaimer"},
                { VALUE, disclaimer ?? string.Empty}
            };
            //Target Account
            Dictionary<string, object> targetAccount = new Dictionary<string, object>{{PLATFORMID, acct?.id ?? string.Empty }};
            if (isAsync)
            {
                targetAccount.Add(NAME, acct.DisplayName);
                targetAccount.Add(PLATFORMMOBILEID, acct.mobile_id__v);
            }
            //Signin Info
            Dictionary<string, object> signinInfo = new Dictionary<string, object>() {
                { ZOOMUSERID, attendeeZoomUserId ?? string.Empty},
                { CONNECTIONTYPE, isAsync ? "ASYNC_SIGNATURE" : "REMOTE_MEETING"}, //ASYNC_SIGNATURE or REMOTE_MEETING.
                { ENGAGEID, call.tortenex_remote_meeting_id__v},
            };
            //If async, add channel Id and method
            if (isAsync)
            {
                signinInfo.Add(CHANNELID, channelId);
                signinInfo.Add(METHOD, "SHARE_LINK");
            }
            //Build the request
            Dictionary<string, Object> signatureRequestBody = new Dictionary<string, Object>() {
                {SIGNEE, signeeName },
                {ADDRESS, callAddress},
                {SIGNINTYPE, "SAMPLE" },
                {TRANSACTIONOBJECT, transactionObject },
                {SAMPLES, samples },
                {SHIPTOADDRESS, shipToDetails},
                {DISCLAIMER, disclaimerDetails},
                {TARGETACCOUNT, targetAccount },
                {SIGNININFO, signinInfo},
                {MESSAGEINVALIDSIGNATURE, MessageManager.getMessageCatalogWithDefault("PLEASE_SIGN_AGAIN", MessageCatalogConstants.MSG_CAT_COMMON, "Oops, something is not quite right. Please sign again.")}
            };
            //If we have detailed products, use it
            if (!String.IsNullOrEmpty(detailedProducts))
            {
                signatureRequestBody.Add(DETAILEDPRODUCTS, detailedProducts);
            }
            //License
            if (includeLicense)
            {
                //License
                Dictionary<string, string> licenseDetails = new Dictionary<string, string>(){
                        { LABEL, string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_LICENSE, MessageCatalogConstants.MSG_CAT_TABLET, "License: {0}"), String.Empty)},
                        { VALUE, call.license__v ?? string.Empty}
                    };
                // The call license block is sent only when a license value exists, but the ship-to
                // license below is added whenever includeLicense is true.
                if (!string.IsNullOrEmpty(call.license__v))
                {
                    signatureRequestBody.Add(LICENSE, licenseDetails);
                }
                signatureRequestBody.Add(SHIPTOLICENSE, BuildShipToLicenseStateDistributorValue(shipToAddr, showShipToDistributor));
                //DEA, CDS has the same structure so add them as one string
                if (includeDea || includeCds)
                {
                    signatureRequestBody.Add(SHIPTODEA, BuildShipToDeaCdsValue(includeDea, includeCds, shipToAddr, call));
                }
            }
            //If isAsync, add expiry days
            if (isAsync)
            {
                // GetCallSignRequestExpiryPeriod already clamps the value; a null expiryPeriod
                // gives the 7-day default.
                signatureRequestBody.Add(EXPIRYDAYS, expiryPeriod ?? _defaultExpiryPeriod);
                //Submission Data
                signatureRequestBody.Add(OBJECTTYPEID, call.object_type__v);
                if (!string.IsNullOrEmpty(call.object_type__v))
                {
                    var callObjectTypeInfo = _metadataProvider.GetObjectTypeById(call.object_type__v, "call2__v");
                    if (!string.IsNullOrEmpty(callObjectTypeInfo?.Label))
                    {
                        signatureRequestBody.Add(OBJECTTYPELABEL, callObjectTypeInfo?.Label);
                    }
                }
            }
            return JsonConvert.SerializeObject(signatureRequestBody);
        }
        /// <summary>
        /// Start the timer if the channel has been created and we need to wait for a user to signin
        /// </summary>
        public void WaitForAsyncChannelCreation()
        {
            lock (_checkSignatureCaptureLock)
            {
                stopAsyncChannelCreationTimer();
                // Both polling modes share this one timer field. Starting a new poll stops the
                // previous timer first, so only one timer ticks at a time.
                _checkSignatureCaptureTimer = new DispatcherTimer();
                // On a fresh timer this removal does nothing; the += that follows attaches exactly
                // one handler.
                _checkSignatureCaptureTimer.Tick -= checkAsyncChannelCreationTimer_Tick;
                _checkSignatureCaptureTimer.Tick += checkAsyncChannelCreationTimer_Tick;
                // Each tick makes one status request. A result is reported through
                // AsyncSignatureChannelCreationFinished, and the timer stops once the status is no
                // longer PENDING.
                _checkSignatureCaptureTimer.Interval = new TimeSpan(0, 0, 5); // call the api every 5 seconds, notify when we have a response
                _checkSignatureCaptureTimer.Start();
            }
        }


        /// <summary>
        /// Builds a request
        /// </summary>
        /// <param name="signeeName">The signee name</param>
        /// <param name="acct">The account</param>
        /// <param name="call">The call</param>
        /// <param name="disclaimer">The disclaimer</param>
        /// <param name="inquiries">The inquiries</param>
        /// <returns>The built request</returns>
        private string buildMISignatureRequestPayload(
            string attendeeZoomUserId,
            string signeeName,
            MAccount acct,
            MCall call,
            string disclaimer,
            List<MMedicalInquiry> inquiries)
        {
            //Start Transaction Object
            //Call
            string objectId = call?.id;
            if (!String.IsNullOrEmpty(objectId))
            {
                objectId = objectId.Length > 18 ? null : objectId;
            }
            Dictionary<string, object> transactionObject = new Dictionary<string, object>{
                {NAME, "call2__v" },
                {PLATFORMID, objectId },
                {PLATFORMMOBILEID, call.mobile_id__v},
            };
            //Disclaimer
            Field disclaimerFieldDefn = _metadataProvider.GetObjectField("disclaimer__v", "call2__v", true);
            Dictionary<string, string> disclaimerDetails = new Dictionary<string, string>()
            {
                { LABEL, disclaimerFieldDefn?.Label ?? "Disclaimer"},
                { VALUE, disclaimer ?? string.Empty}
            };
            //Target Account
            Dictionary<string, object> targetAccount = new Dictionary<string, object> { { PLATFORMID, acct?.id ?? string.Empty } };
            //Signin Info
            Dictionary<string, object> signinInfo = new Dictionary<string, object>() {
                { ZOOMUSERID, attendeeZoomUserId },
                { CONNECTIONTYPE, "REMOTE_MEETING"},
                { ENGAGEID, call.tortenex_remote_meeting_id__v},
            };

            List<object> inquiriesList = new List<object>();
            foreach (MMedicalInquiry inq in inquiries)
            {
                Dictionary<string, object> inquiryObj = new Dictionary<string, object>();
                string productName = _metadataProvider.GetPicklistLabel(inq.product__v, "medical_inquiry__v", "product__v");
                inquiryObj.Add(PRODUCT, new Dictionary<string, string>() {
                        { LABEL, productName},
                        { INQUIRYTEXT, inq.inquiry_text__v ?? string.Empty}
                    });

                Dictionary<string, string> deliveryInfo = new Dictionary<string, string>();
                // An unrecognised delivery method keeps its raw value as the description and sends
                // empty delivery information.
                string deliveryMethodDescription = inq.delivery_method__v ?? string.Empty;
                MAddress defaultEmptyAddress = new MAddress()
                {
                    id = string.Empty,
                    name__v = MessageManager.StringNone
                };
                // Mail and urgent mail use the inquiry's own address record unless it is absent or
                // carries the "none" placeholder name. In that case the address fields stored on
                // the inquiry itself are sent.
                if (inq.delivery_method__v == DeliveryMethod.urgent_mail__v.ToString() || inq.delivery_method__v == DeliveryMethod.mail__v.ToString())
                {
                    if (inq.delivery_method__v == DeliveryMethod.urgent_mail__v.ToString())
                    {
                        deliveryMethodDescription = "Urgent Mail";
                    }
                    else
                    {
                        deliveryMethodDescription = "Mail";
                    }
                    deliveryInfo.Add(LABEL, "Address");
                    deliveryInfo.Add(KEY, "mail");
                    if (inq.address__v != null && !inq.address__v.name__v.Equals(defaultEmptyAddress.name__v))
                    {
                        deliveryInfo.Add(COUNTRY, MAddress.GetCountryLabel(inq.address__v) ?? string.Empty);
                        deliveryInfo.Add(STATE, inq.address__v.StateProvinceLabel);
                        deliveryInfo.Add(ADDRESS_LINE_2, inq.address__v.street_address_2_cda__v);
                        deliveryInfo.Add(NAME, inq.address__v.AddrLine);
                        deliveryInfo.Add(CITY, inq.address__v.city_cda__v);
                        deliveryInfo.Add(ZIP, inq.address__v.postal_code_cda__v);
                    }
                    else
                    {
                        deliveryInfo.Add(COUNTRY, MAddress.GetCountryLabel(new MAddress() { country__v = inq.country__v }));
                        deliveryInfo.Add(STATE, inq.StateProvinceLabel);
                        deliveryInfo.Add(ADDRESS_LINE_2, inq.address_line_2__v);
                        deliveryInfo.Add(NAME, inq.address_line_1__v);
                        deliveryInfo.Add(CITY, inq.city__v);
                        deliveryInfo.Add(ZIP, inq.zip__v);
                    }
                }
                else if (inq.delivery_method__v == DeliveryMethod.email__v.ToString())
                {
                    deliveryMethodDescription = "Email";
                    deliveryInfo.Add(LABEL, "Email Address");
                    deliveryInfo.Add(KEY, "email");
                    deliveryInfo.Add(VALUE, inq.email__v);
                }
                else if (inq.delivery_method__v == DeliveryMethod.fax__v.ToString())
                {
                    deliveryMethodDescription = "Fax";
                    deliveryInfo.Add(LABEL, "Fax");
                    deliveryInfo.Add(KEY, "fax");
                    deliveryInfo.Add(VALUE, inq.fax_number__v);
                }
                else if (inq.delivery_method__v == DeliveryMethod.phone__v.ToString())
                {
                    deliveryMethodDescription = "Phone";
                    deliveryInfo.Add(LABEL, "Phone Number");
                    deliveryInfo.Add(KEY, "phone");
                    deliveryInfo.Add(VALUE, inq.phone_number__v);
                }

                inquiryObj.Add(DELIVERYMETHOD, new Dictionary<string, string>()
                {
                    { LABEL, "Delivery Method"},
                    { DESCRIPTION, deliveryMethodDescription}
                });
                inquiryObj.Add(DELIVERYINFORMATION, deliveryInfo);

                inquiriesList.Add(inquiryObj);
            }

            //Build the request
            Dictionary<string, Object> signatureRequestBody = new Dictionary<string, Object>() {
                {SIGNEE, signeeName },
                {SIGNINTYPE, "MEDICAL_INQUIRY" },
                {TRANSACTIONOBJECT, transactionObject },
                {DISCLAIMER, disclaimerDetails},
                {TARGETACCOUNT, targetAccount },
                {SIGNININFO, signinInfo},
                {INQUIRIES, inquiriesList },
                {MESSAGEINVALIDSIGNATURE, MessageManager.getMessageCatalogWithDefault("PLEASE_SIGN_AGAIN", MessageCatalogConstants.MSG_CAT_COMMON, "Oops, something is not quite right. Please sign again.")}
            };
            return JsonConvert.SerializeObject(signatureRequestBody);
        }


        /// <summary>
        /// Start the timer if we are registering a signature request and need to be notified when the person has signed
        /// </summary>
        public void WaitForSignatureCaptureTimer()
        {
            lock (_checkSignatureCaptureLock)
            {
                stopSignatureCaptureTimer();
                // The timer is shared with the async channel poll; the previous timer is stopped
                // before it is replaced.
                _checkSignatureCaptureTimer = new DispatcherTimer();
                _checkSignatureCaptureTimer.Tick -= checkSignatureCaptureTimer_Tick;
                _checkSignatureCaptureTimer.Tick += checkSignatureCaptureTimer_Tick;
                _checkSignatureCaptureTimer.Interval = new TimeSpan(0, 0, 5); // call the api every 5 seconds, notify when we have a response
                _checkSignatureCaptureTimer.Start();
            }
        }


        /// <summary>
        /// Async Channel Creation Timer Tick Callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkAsyncChannelCreationTimer_Tick(object sender, object e)
        {
            // This uses the flag set by OnInternetConnectionChange rather than querying the
            // network. The timer is not stopped, so while offline the LostInternet event is raised
            // again on every 5-second tick.
            if (_isInternetConnected == false)
            {
                AsyncSignatureChannelCreationFinished?.Invoke(this, new AsyncSignatureChannelCreationEventArgs(CheckAsyncChannelStatusResult.ChannelStatus.UNKNOWNERROR, SignatureCapturedEventArgs.SignatureError.LostInternet));
            }
            else
            {
                CheckAsyncRemoteSignature();
            }
        }
        /// <summary>
        /// Signature Capture Timer Timer Tick Callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkSignatureCaptureTimer_Tick(object sender, object e)
        {
            // Here connectivity is queried on each tick. A null HasInternetAccess counts as
            // offline, and the timer keeps running, raising the Fail event on every tick until
            // connectivity returns or the timer is stopped.
            if (NetworkLog.GetNetworkStatus().HasInternetAccess != true)
            {
                SignatureCaptureFinished?.Invoke(this, new SignatureCapturedEventArgs(SignatureCapturedEventArgs.SignatureStatus.Fail, SignatureCapturedEventArgs.SignatureError.LostInternet));
            }
            else
            {
                CheckForSignatureCapture();
            }
        }

        /// <summary>
        /// Check if the async signature has been captured
        /// </summary>
        /// <param name="signId">The signature id</param>
        /// <returns>The result of the check</returns>
        public async Task<CheckForSignatureCaptureResult> CheckForAsyncSignatureCapture(string signId)
        {
            try
            {
                var result = await _remoteSignatureController.CheckForAsyncSignatureCapture(signId);
                if (result != null && result.IsSuccess)
                {
                    if (result.SignStatus == CheckForSignatureCaptureResult.SignatureStatus.Captured)
                    {
                        // Timestamp from api will be empty if the signature was captured but the timestamp was recorded from the client device
                        if (String.IsNullOrEmpty(result?.CapturedTimestamp) || !DateTime.TryParse(result?.CapturedTimestamp, out DateTime timestampParts))
                        {
                            timestampParts = System.DateTime.Now;
                        }

                        // Drops the "data:image/png;base64," prefix so that only raw base64 is
                        // kept, which is what SignatureValue and Convert.FromBase64String expect.
                        // A value shorter than the prefix makes Substring throw, and the catch
                        // below logs it and returns null.
                        _signatureValue = result.Signature?.Substring("data:image/png;base64,".Length);
                        _signatureCaptureTime = timestampParts;
                        // The signature value and time are stored before rendering, because
                        // RenderSignature reads SignatureValue and does nothing while no signature
                        // is captured.
                        SignatureUtils.MarkSignatureRequestCaptured(signId);
                        RenderSignature();
                        RaisePropertyChanged("SignatureCaptureTime");
                    }
                }
                return result;
            }
            catch(Exception e)
            {
                ActivityLog.updateActionLog("CheckForAsyncSignatureCapture", "call2__v", "Exception: " + e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Check for a signature capture
        /// </summary>
        /// <returns></returns>
        public async Task CheckForSignatureCapture()
        {
            try
            {
                var result = await _remoteSignatureController.CheckForSignatureCapture();
                if (result != null && result.IsSuccess)
                {
                    switch (result.SignStatus)
                    {
                        case CheckForSignatureCaptureResult.SignatureStatus.Accepted:
                            // The meeting flow stamps the local time of the poll that saw the
                            // acceptance, not a server time. This path does not render the image;
                            // callers handle that after SignatureCaptureFinished.
                            _signatureCaptureTime = System.DateTime.Now;
                            RaisePropertyChanged("SignatureCaptureTime");
                            _signatureValue = result.Signature?.Substring("data:image/png;base64,".Length);
                            stopSignatureCaptureTimer();
                            SignatureCaptureFinished?.Invoke(this, new SignatureCapturedEventArgs(SignatureCapturedEventArgs.SignatureStatus.Success, SignatureCapturedEventArgs.SignatureError.None));
                            break;
                        case CheckForSignatureCaptureResult.SignatureStatus.Declined:
                            stopSignatureCaptureTimer();
                            SignatureCaptureFinished?.Invoke(this, new SignatureCapturedEventArgs(SignatureCapturedEventArgs.SignatureStatus.Fail, SignatureCapturedEventArgs.SignatureError.Declined));
                            break;
                        // Any other status, such as still pending, returns without stopping the
                        // timer, so polling continues on the next tick.
                        default:
                            return;
                    }
                }
            }
            catch(Exception e)
            {
                ActivityLog.updateActionLog("CheckForSignatureCapture", "call2__v", e.Message + " \n " + e.StackTrace);
            }
        }

        /// <summary>
        /// Creates the async signature channel ID
        /// </summary>
        /// <param name="call">The call</param>
        /// <returns>If a channel was created successfully</returns>
        public async Task<bool> CreateAsyncSignatureRequestChannel(MCall call)
        {
            try
            {
                if (call == null)
                {
                    return false;
                }
                string objectId = call?.id;
                if (!String.IsNullOrEmpty(objectId))
                {
                    objectId = objectId.Length > 18 ? null : objectId;
                }

                Dictionary<string, object> channelParameters = new Dictionary<string, object>{
                    {EXTERNALINFO, new Dictionary<string, string> {
                        {PLATFORMOBJECTID, objectId },
                        {PLATFORMMOBILEID, call?.mobile_id__v}
                    }},
                    {TRANSACTIONTYPE, "call_sign_async__v"}
                };
                string channelParametersJson = JsonConvert.SerializeObject(channelParameters);
                _channelInfo = await _remoteSignatureController.CreateAsyncSignatureRequestChannel(channelParametersJson);
                // A null result counts as failure. _channelInfo keeps whatever the controller
                // returned, including a failed result.
                return _channelInfo?.IsSuccess ?? false;
            }
            catch(Exception e)
            {
                ActivityLog.updateActionLog("CreateAsyncSignatureRequestChannel", "call2__v", e.Message + " \n " + e.StackTrace);
            }
            return false;
        }
        /// <summary>
        /// Checks the status of the async request (so, once the channel has been created, either the signature registered with the signature info or the request expired)
        /// </summary>
        /// <returns>The Status of the request</returns>
        public async Task CheckAsyncRemoteSignature()
        {
            try
            {
                var result = await _remoteSignatureController.CheckAsyncChannelStatus();
                if (result != null && result.IsSuccess)
                {
                    // PENDING keeps the timer polling. Any other status ends the wait and is
                    // passed on to listeners.
                    if (result.Status != CheckAsyncChannelStatusResult.ChannelStatus.PENDING)
                    {
                        stopAsyncChannelCreationTimer();
                        AsyncSignatureChannelCreationFinished?.Invoke(this, new AsyncSignatureChannelCreationEventArgs(result.Status, SignatureCapturedEventArgs.SignatureError.None));
                    }
                }
                else
                {
                    // A failed or null status response also ends the wait, reported as
                    // UNKNOWNERROR.
                    stopAsyncChannelCreationTimer();
                    AsyncSignatureChannelCreationFinished?.Invoke(this, new AsyncSignatureChannelCreationEventArgs(CheckAsyncChannelStatusResult.ChannelStatus.UNKNOWNERROR, SignatureCapturedEventArgs.SignatureError.None));
                }
            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("CheckAsyncRemoteSignature", "call2__v", e.Message + " \n " + e.StackTrace);
            }
        }
        /// <summary>
        /// Stops the async channel check timers
        /// </summary>
        private void stopAsyncChannelCreationTimer()
        {
            lock (_checkSignatureCaptureLock)
            {
                if (_checkSignatureCaptureTimer != null)
                {
                    _checkSignatureCaptureTimer.Stop();
                    _checkSignatureCaptureTimer.Tick -= checkAsyncChannelCreationTimer_Tick;
                }
            }
        }
        /// <summary>
        /// Stops the signature capture timers
        /// </summary>
        private void stopSignatureCaptureTimer()
        {
            lock (_checkSignatureCaptureLock)
            {
                if (_checkSignatureCaptureTimer != null)
                {
                    _checkSignatureCaptureTimer.Stop();
                    _checkSignatureCaptureTimer.Tick -= checkSignatureCaptureTimer_Tick;
                }
            }
        }
        /// <summary>
        /// Gets the call sign request expiry period from settings
        /// </summary>
        /// <returns>The call sign request expirty period</returns>
        public int GetCallSignRequestExpiryPeriod()
        {
            int expiryPeriod = SettingsManager.Instance.GetIntegerWithDefault("call_sign_request_expiry_period__v", string.Empty, string.Empty, _defaultExpiryPeriod, "engage_link_settings__v");
            // Anything outside 1..15 days falls back to the 7-day default. For example, a setting
            // of 0 or 20 gives 7, and 15 stays 15.
            if (expiryPeriod <= 0 || expiryPeriod > 15)
            {
                expiryPeriod = _defaultExpiryPeriod;
            }
            return expiryPeriod;
        }
        /// <summary>
        /// Gets the share link to display in the long url get
        /// </summary>
        /// <returns>The share link</returns>
        public string GetShareLinkUrl()
        {
            if (_channelInfo == null)
            {
                return null;
            }
            // The short link is preferred. The long link is built from the channel domain and id
            // only when no short link exists.
            string shareLinkUrl = GetShortShareLinkUrl();
            if (shareLinkUrl != null)
            {
                return shareLinkUrl;
            }
            shareLinkUrl = GetLongShareLinkUrl();
            return shareLinkUrl;
        }
        /// <summary>
        /// Gets the short share link
        /// </summary>
        /// <returns>The short share link</returns>
        public string GetShortShareLinkUrl()
        {
            if (!String.IsNullOrEmpty(_channelInfo?.ShortUrl))
            {
                return _channelInfo?.ShortUrl;
            }
            return null;
        }
        /// <summary>
        /// Gets the long share link
        /// </summary>
        /// <returns>The long share link</returns>
        public string GetLongShareLinkUrl()
        {
            if (!string.IsNullOrEmpty(_channelInfo?.ChannelDomain))
            {
                if (!string.IsNullOrEmpty(_channelInfo?.ChannelId))
                {
                    return $"{_channelInfo.ChannelDomain}/sign/#/share-link/{_channelInfo?.ChannelId}";
                }
            }
            return null;
        }
        /// <summary>
        /// Gets the channel id
        /// </summary>
        /// <returns>The channel id</returns>
        public string GetChannelId()
        {
            return _channelInfo?.ChannelId;
        }

        /// <summary>
        /// If the signature is ok to be submitted (has value but not outside the limits)
        /// </summary>
        /// <returns>If the signature can be submitted</returns>
        public bool ValidateSignature()
        {
            if (!IsSignatureCaptured || _isUpdatingSignature)
            {
                return false;
            }
            // A captured signature is rejected while it is being updated or when its base64 text
            // is longer than the API limit.
            return SignatureValue.Length <= ConstantsAPI.MAXIMUM_SIGNATURE_STRING_LENGTH;
        }
        /// <summary>
        /// Processes reasons to show or not show the license
        /// </summary>
        /// <param name="callReport">The call report</param>
        /// <returns>If we can show the license</returns>
        public bool IncludeLicenseInSignatureRequest(VMCallReport callReport)
        {
            if (callReport == null)
            {
                return false;
            }
            // Any one of the three sample flags suppresses the license.
            return !(callReport.Samples_nsl || callReport.Samples_nslns || callReport.Samples_npdma);
        }
        /// <summary>
        /// Checks if we can include business location in the message
        /// </summary>
        /// <param name="showBusinessLocation">If we want to show business location</param>
        /// <returns>If the business location is to be shown</returns>
        public bool IncludeBusinessLocation(bool showBusinessLocation)
        {
            // The call location is shown either when the caller asks for it or when the setting is
            // on.
            return showBusinessLocation || TortenexSettings.GetBooleanWithDefault("enable_myschedule_call_location__v", false, "tortenex_settings__v", null);
        }
        /// <summary>
        /// Checks if the user has a dea to include on the screen
        /// </summary>
        /// <param name="callReport">The call report</param>
        /// <returns>If we have a dea</returns>
        public bool HasDea(VMCallReport callReport)
        {
            if (callReport == null)
            {
                return false;
            }
            Field shipDeaFieldDefn = _metadataProvider.GetObjectField("ship_dea__v", "call2__v", true);
            bool hasControlledBrcSample = callReport.HasControlledCallBRCSample();
            //We should show dea if the settings to not include license is off and the parent record has dea and one of the brc products is controlled
            return shipDeaFieldDefn != null && IncludeLicenseInSignatureRequest(callReport) && hasControlledBrcSample;
        }
        /// <summary>
        /// Checks if the user has a CDS to include on the screen
        /// </summary>
        /// <param name="callReport">The call report</param>
        /// <returns>If we have a CDS</returns>
        public bool HasCds(VMCallReport callReport)
        {
            if (callReport == null)
            {
                return false;
            }
            bool stateControlledSubstanceCDSSetting = VMCallUtils.GetStateControlledSubstanceCDSSetting(callReport?.ShipToAddress?.state_province__v);
            Field shipDeaFieldDefn = _metadataProvider.GetObjectField("ship_dea__v", "call2__v", true);
            bool hasNonControlledBrcSample = callReport.HasNonControlledCallBRCSample(callReport.ShipToAddress);
            // CDS applies to non-controlled BRC samples, or to controlled ones only when the
            // ship-to state's CDS setting is on.
            return shipDeaFieldDefn != null 
                && IncludeLicenseInSignatureRequest(callReport) 
                && (hasNonControlledBrcSample || (callReport.HasControlledCallBRCSample() && stateControlledSubstanceCDSSetting));
        }
        /// <summary>
        /// Converts a Base 64 signature to an image source
        /// </summary>
        public async void RenderSignature()
        {
            try
            {
                if (IsSignatureCaptured)
                {
                    byte[] imgBytes = Convert.FromBase64String(SignatureValue);
                    IRandomAccessStream ms = imgBytes.AsBuffer().AsStream().AsRandomAccessStream();
                    var bitmapDecoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(ms);

                    // The decoder has already read from the stream, so it is rewound to 0 so that
                    // SetSourceAsync reads the image from its first byte.
                    ms.Seek(0);
                    // The decoder is used only to learn the pixel size that the WriteableBitmap
                    // needs before its source can be set.
                    WriteableBitmap bmp = new WriteableBitmap((int)bitmapDecoder.PixelWidth, (int)bitmapDecoder.PixelHeight);
                    await bmp.SetSourceAsync(ms);

                    SignatureImg = bmp;
                }
            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("RenderSignature", "call2__v", e.Message + " \n " + e.StackTrace);
            }
        }
        /// <summary>
        /// Builds the Ship to Dea and CDS value that we send to engage
        /// </summary>
        /// <param name="hasDea">If we have a DEA</param>
        /// <param name="hasCDS">If we have a CDS</param>
        /// <param name="shipToAddr">The ship to address</param>
        /// <param name="call">The call</param>
        /// <returns></returns>
        public Dictionary<string, string> BuildShipToDeaCdsValue(bool hasDea, bool hasCDS, MAddress shipToAddr, MCall call)
        {
            List<String> shipToDeaCdsLabels = new List<string>();
            List<String> shipToDeaCdsValues = new List<String>();
            if (hasDea)
            {
                shipToDeaCdsLabels.Add(string.Format(
                MessageManager.getMessageCatalogWithDefault(
                    "SHIP_TO_DEA",
                    MessageCatalogConstants.MSG_CAT_TABLET,
                    "DEA #: {0}"
                    ),
                String.Empty));
                shipToDeaCdsValues.Add(shipToAddr?.dea__v ?? string.Empty);
            }
            if (hasCDS)
            {
                shipToDeaCdsLabels.Add(MessageManager.getMessageCatalogWithDefault(
                     "SHIP_TO_CDS",
                     MessageCatalogConstants.MSG_CAT_TABLET,
                     "Ship to CDS #:"
                     ));
                shipToDeaCdsValues.Add(shipToAddr?.cds__v ?? string.Empty);
            }
            return new Dictionary<string, string>()
            {
                { LABEL, String.Join(" / ", shipToDeaCdsLabels.ToArray())},
                { VALUE, String.Join(" / ", shipToDeaCdsValues.ToArray())}
            };
        }
        /// <summary>
        /// Builds the Ship To License/Distributor value that we send to engage
        /// </summary>
        /// <param name="shipToAddr">The ship to address</param>
        /// <param name="showShipToDistributor">If the Ship To Distributor should be shown</param>
        /// <returns>The ship to license value</returns>
        public Dictionary<string, string> BuildShipToLicenseStateDistributorValue(MAddress shipToAddr, bool showShipToDistributor)
        {
            // The first entry is always the license. The distributor is added to both lists
            // together so that labels and values stay paired.
            List<String> shipToLicDistLabels = new List<string>() { string.Format(
                MessageManager.getMessageCatalogWithDefault(
                    "SHIP_TO_LICENSE",
                    MessageCatalogConstants.MSG_CAT_TABLET,
                    "Ship to License: {0}"), String.Empty) };

            if (showShipToDistributor)
            {
                shipToLicDistLabels.Add(MessageManager.getMessageCatalogWithDefault("SHIP_TO_STATE_DISTRIBUTOR", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Ship State Distributor#"));
            }
            List<string> shipToLicDistValues = new List<string>() { shipToAddr?.license__v ?? string.Empty };
            if (showShipToDistributor)
            {
                shipToLicDistValues.Add(shipToAddr?.state_distributor__v ?? string.Empty);
            }
            return new Dictionary<string, string>()
            {
                { LABEL, String.Join(" / ", shipToLicDistLabels.ToArray())},
                { VALUE, String.Join(" / ", shipToLicDistValues.ToArray())}
            };
        }
        /// <summary>
        /// Resets the signature
        /// </summary>
        public void ClearSignature()
        {
            // The SignatureValue setter raises no change notification; setting SignatureImg raises
            // IsSignatureValid and IsSignatureImgPopulated for both changes.
            SignatureValue = null;
            SignatureImg = null;
        }
        /// <summary>
        /// Clears the signee
        /// </summary>
        public void ClearSignee()
        {
            _signeeZoomUser = null;
        }
        /// <summary>
        /// Tells the Remote signature VM when there is a change in connectivity
        /// </summary>
        /// <param name="isConnected">If we have internet access</param>
        public void OnInternetConnectionChange(bool isConnected) 
        {
            _isInternetConnected = isConnected;
        }
        /// <summary>
        /// Stops the timer if the page is disposed
        /// </summary>
        public void Dispose()
        {
            // Stops the shared timer whichever mode started it; only the capture tick handler is
            // detached.
            stopSignatureCaptureTimer();
        }
        /// <summary>
        /// Validates BRC requirements
        /// </summary>
        /// <param name="callReport">The call report</param>
        /// <returns>If the BRC is valid</returns>
        public bool ValidateBRC(VMCallReport callReport)
        {
            if (callReport == null)
            {
                return false;
            }
            // Call is already in an edit state before this is called, doing it anyway to ensure we show the right error messages for each kind of BRC inventory.
            KnownCommand tempCommandName = callReport.CommandName;
            // The command is temporarily switched to Sign so that the BRC validation produces the
            // sign-time messages, then restored.
            callReport.CommandName = KnownCommand.Sign;


            bool isValid = callReport.ValidateBRC(clearRecordErrors: true);

            callReport.CommandName = tempCommandName;

            // Inventory is validated only when the BRC check passes, because && short-circuits.
            return isValid && callReport.CallDataSamples.ValidateInventory(true);
        }
    }
}
