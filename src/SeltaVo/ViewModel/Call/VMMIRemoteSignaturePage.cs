/*
 * View model for signing a medical inquiry, either face to face or by sending a request to an
 * attendee of a remote meeting. On the remote path, requestSignature sets Connecting, and
 * remoteMeetingSignatureRequest fetches and validates attendees, either sending at once or opening
 * a picker whose choice reaches signeeSelected. sendSignatureRequest then sets InProgress, asks
 * the shared IVMRemoteSignature object to request the signature for this inquiry and its siblings,
 * and waits for its SignatureCaptureFinished event, which moves the page into review or failure.
 * SignatureStatus drives every status label and whether editing is allowed. The constructor starts
 * an internet check service and listens for IsRemoteMeetingActive changes, and Unload detaches
 * those handlers, stops the service and disposes the remote-signature object.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.ViewModel;
using SeltaVo.Service;
using SeltaVo.Metadata;
using SeltaVo.Utils;
using SeltaVo.Settings;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.MedicalInquiry;
using DataModelsShared.RemoteSignature;
using SeltaVo.View.MedicalInquiry;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.Call
{
    public class VMMIRemoteSignaturePage : VMMISignaturePage
    {
        #region Class Members

        /// <summary>
        /// Lost-connection popup; when not null it is open, and it also marks that the current
        /// outage has already been noticed, so later offline notifications go to the timeout check
        /// instead of opening another popup.
        /// </summary>
        private ErrorRedPillPopup? _redPillPopup = null;
        /// <summary>
        /// Moment the outage was first seen; it is set inside the UI-thread callback that opens the
        /// popup and cleared when the connection returns.
        /// </summary>
        private DateTime? _internetLostTime = null;
        /// <summary>
        /// Seconds an outage may last before an active request is failed; the check runs only when
        /// another network status event arrives, not on a timer.
        /// </summary>
        private const int _internetLostTimeout = 60;
        private InternetConnectionCheckService? _internetConnectionCheckService;
        readonly private IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Call report whose account goes into the request and whose IsRemoteMeetingActive change
        /// (or its parent's, in child call mode) is watched.
        /// </summary>
        private VMCallReport CallReport;
        private MCall Call;

        private IVMRemoteSignature? _vmRemoteSignature;

        /// <summary>
        /// Every label is re-read from the message catalog on each get, falling back to the English
        /// text when the key is missing.
        /// </summary>
        public string DisplayImgLabel => MessageManager.getMessageCatalogWithDefault("DISPLAY_IMAGE", MessageCatalogConstants.MSG_CAT_COMMON, "Display Image");
        public string LanguageLabel => MessageManager.getMessageCatalogWithDefault("LANGUAGE", MessageCatalogConstants.MSG_CAT_COMMON, "Language");
        public string SignatureSetupLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_SET_UP", MessageCatalogConstants.MSG_CAT_COMMON, "Signature Set up");
        public string SignatureReviewLabel => MessageManager.getMessageCatalogWithDefault("REVIEW_SIGNATURE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Review Signature");
        public string AcctDetailsLabel => MessageManager.getMessageCatalogWithDefault("ACCOUNT_DETAILS", MessageCatalogConstants.MSG_CAT_IPAD, "Account Details");
        public string ReceiptLabel => MessageManager.getMessageCatalogWithDefault("SAMPLE_RECEIPT_GROUP_TYPE", MessageCatalogConstants.MSG_CAT_SAMPLES_MGMT, "Receipt");
        public string CancelRequestLabel => MessageManager.getMessageCatalogWithDefault("CANCEL_REQUEST_TITLE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Cancel Request");
        public string GoBackLabel => MessageManager.getMessageCatalogWithDefault("GO_BACK", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Go back");
        public string AcceptLabel => MessageManager.getMessageCatalogWithDefault("ACCEPT_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Accept");
        public string RequestAgainLabel => MessageManager.getMessageCatalogWithDefault("REQUEST_AGAIN_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Request again");
        public string CancelConfirmLabel => MessageManager.getMessageCatalogWithDefault("CONFIRM_CANCEL_SIGNATURE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Are you sure you want to cancel?");
        public string SignatureMethodLabel => MessageManager.getMessageCatalogWithDefault("TITLE_SIGNATURE_METHOD", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Signature Method");
        public string RequestSignatureLabel => MessageManager.getMessageCatalogWithDefault("NEXT", MessageCatalogConstants.MSG_CAT_COMMON, "Next");
        public string SigneeLabel => MessageManager.getMessageCatalogWithDefault("PDA_GEN_SIGNEE", MessageCatalogConstants.MSG_CAT_PDA, "Signee");
        public string FaceToFaceMethodLabel => MessageManager.getMessageCatalogWithDefault("FACE_TO_FACE_SIGNATURE_METHOD", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Face to Face");
        public string RemoteMeetingMethodLabel => MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_SIGNATURE_METHOD", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Remote Meeting");
        public string SignatureNeededLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_NEEDED", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Signature Needed");
        public string RequestAgainTitleLabel => MessageManager.getMessageCatalogWithDefault("REQUEST_AGAIN_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Request Again");
        public string RequestAgainMsgLabel => MessageManager.getMessageCatalogWithDefault("REQUEST_AGAIN_CONFIRM_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "If you request again, the captured signature will be lost.");
        public string CancelLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
        public string BackLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Back");
        /// <summary>
        /// Private labels feed only the modals and the status text built below.
        /// </summary>
        private string _warningLabel => MessageManager.getMessageCatalogWithDefault("WARNING_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Warning");
        private string _backSignatureLostLabel => MessageManager.getMessageCatalogWithDefault("BACK_SIGNATURE_LOST_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "If you go back, the captured signature will be lost.");
        private string _goAnywayLabel => MessageManager.getMessageCatalogWithDefault("GO_ANYWAY", MessageCatalogConstants.MSG_CAT_COMMON, "Go Anyway");
        private string _deviceLeftMeetingLabel => MessageManager.getMessageCatalogWithDefault("DEVICE_LEFT_MEETING", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Device No Longer Available");
        private string _requestAgainLabel => MessageManager.getMessageCatalogWithDefault("REQUEST_AGAIN_WITH_SIGNATURE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Start over to request a new signature. The captured signature will be lost.");
        private string _startOverLabel => MessageManager.getMessageCatalogWithDefault("START_OVER_TITLE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Start Over");
        private string _requestingLabel => MessageManager.getMessageCatalogWithDefault("REQUESTING_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Requesting...");
        private string _signatureCapturedLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_CAPTURED_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Signature Captured!");
        private string _signatureCaptureFailedLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_CAPTURE_FAILED_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Signature Capture Failed");
        private string _unableToRetriveSignatureLabel => MessageManager.getMessageCatalogWithDefault("UNABLE_RECEIVE_SIGNATURE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Unable to retrieve a signature. Please try again.");
        private string _errorLabel => MessageManager.getMessageCatalogWithDefault("ERROR", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Error");
        private string _lostConnectionLabel => MessageManager.getMessageCatalogWithDefault("ERROR_LOST_CONNECTION", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Your internet connection was lost. Connect and try again.");
        public string OkLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK");
        private string _cannotRequestRemoteSignLabel => MessageManager.getMessageCatalogWithDefault("CANNOT_REQUEST_REMOTE_SIG_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Cannot request remote signature");
        private string _connectionLostLabel => MessageManager.getMessageCatalogWithDefault("CONNECTION_LOST_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "No Internet Connection");
        private string _signatureMethodUnavailableTitleLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_METHOD_UNAVAILABLE_TITLE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Signature Method Unavailable");
        private string _signatureMethodUnavailableLabel => MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_SIGNATURE_METHOD_UNAVAILABLE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "The attendee must join via the Engage App to receive a signature request using this method.");
        private string _signatureRequestFailedLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_REQUEST_FAILED_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Signature Request Failed");
        private string _signeeCannotReceiveSignatureLabel => MessageManager.getMessageCatalogWithDefault("SIGNEE_CANNOT_RECEIVE_SIGNATURE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Your signee cannot receive the signature page, ensure that their Engage App is updated.");

        /// <summary>
        /// Both values depend on IsSignatureReview, whose setter raises change notifications for
        /// them.
        /// </summary>
        public string SignatureSetupTitle => (IsSignatureReview ? SignatureReviewLabel : SignatureSetupLabel);
        public string CancelBackBtnLabel => (IsSignatureReview ? BackLabel : CancelLabel);

        /// <summary>
        /// Starts on RemoteMeeting; handleRemoteMeetingChange forces FaceToFace when the meeting
        /// ends.
        /// </summary>
        private VMRemoteSignaturePage.SignatureCaptureMethod _signatureMethod = VMRemoteSignaturePage.SignatureCaptureMethod.RemoteMeeting;
        /// <summary>
        /// A null SigneeName becomes an empty string, so the sentence is still formatted with an
        /// empty {0}; bindings refresh it through the SigneeStatus notification raised whenever
        /// SignatureStatus changes.
        /// </summary>
        public string RequestSentLabel => string.Format(MessageManager.getMessageCatalogWithDefault("WAITING_FOR_SIGNATURE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "A signature request is being sent to {0}."), SigneeName ?? string.Empty);
        public string SigneeSignedLabel => string.Format(MessageManager.getMessageCatalogWithDefault("SIGNEE_HAS_SIGNED_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "{0} has reviewed and signed."), SigneeName ?? string.Empty);
        #endregion

        #region Commands

        /// <summary>
        /// Each read builds a new command with no can-execute check, so all commands on this page
        /// are always enabled.
        /// </summary>
        public RelayCommand RequestSignatureCmd
        {
            get { return new RelayCommand(requestSignature); }
        }

        public RelayCommand CancelSignatureCmd
        {
            get { return new RelayCommand(cancelSignatureAction); }
        }

        /// <summary>
        /// The bool parameter is passed straight on as clearSignee.
        /// </summary>
        public RelayCommand<bool> CloseSignatureRequestPopupCmd
        {
            get { return new RelayCommand<bool>(closeSignaturePopup); }
        }

        public RelayCommand AcceptSignatureCmd
        {
            get { return new RelayCommand(acceptSignature); }
        }

        public RelayCommand RequestSignatureAgainCmd
        {
            get { return new RelayCommand(requestSignatureAgain); }
        }

        /// <summary>
        /// Expects "FaceToFace" or "RemoteMeeting"; any other string leaves the method unchanged.
        /// </summary>
        public RelayCommand<string> SelectSignatureMethodCmd
        {
            get { return new RelayCommand<string>(selectSignatureMethod); }
        }

        public RelayCommand CancelBackCmd
        {
            get { return new RelayCommand(cancelBack); }
        }

        #endregion

        #region Class Constructors

        /// <summary>
        /// CallReport must be assigned before isRemoteMeetingActive and initConnectionChecks run,
        /// since both read it; the remote-signature object is set before the connection service
        /// starts, so its handlers already find it.
        /// </summary>
        public VMMIRemoteSignaturePage(VMMedicalInquiry vmMedicalInquiry, VMCallReport vmCallReport, MCall call, IRemoteMeetingTranslationService crmDesktopCommincationService, IVMRemoteSignature vmRemoteSignature) : base(vmMedicalInquiry)
        {
            CallReport = vmCallReport;
            Call = call;

            initLogoImage();

            VmRemoteSignature = vmRemoteSignature;
            _isRemoteMeetingEnabled = isRemoteMeetingActive();
            initConnectionChecks();
        }

        #endregion

        #region Class Properties

        /// <summary>
        /// Headline for the request popup; Connecting and None have no text, so the popup shows
        /// nothing during attendee lookup.
        /// </summary>
        public string SignatureRequestStatus
        {
            get
            {
                return SignatureStatus switch
                {
                    VMRemoteSignaturePage.SignatureCaptureStatus.InProgress => _requestingLabel,
                    VMRemoteSignaturePage.SignatureCaptureStatus.Success => _signatureCapturedLabel,
                    VMRemoteSignaturePage.SignatureCaptureStatus.Fail => _signatureCaptureFailedLabel,
                    _ => string.Empty,
                };
            }
        }

        /// <summary>
        /// Detail line under the headline; InProgress and Success name the signee through the
        /// formatted labels.
        /// </summary>
        public string SigneeStatus
        {
            get
            {
                return SignatureStatus switch
                {
                    VMRemoteSignaturePage.SignatureCaptureStatus.InProgress => RequestSentLabel,
                    VMRemoteSignaturePage.SignatureCaptureStatus.Success => SigneeSignedLabel,
                    VMRemoteSignaturePage.SignatureCaptureStatus.Fail => _unableToRetriveSignatureLabel,
                    _ => string.Empty,
                };
            }
        }

        public IVMRemoteSignature VmRemoteSignature
        {
            get { return _vmRemoteSignature; }
            set
            {
                _vmRemoteSignature = value;
                OnPropertyChanged(nameof(VmRemoteSignature));
            }
        }

        private VMRemoteSignaturePage.SignatureCaptureStatus _signatureStatus;
        /// <summary>
        /// The setter has no equality check and raises notifications for every property derived
        /// from the status, so bindings refresh even when the same value is set again.
        /// </summary>
        public VMRemoteSignaturePage.SignatureCaptureStatus SignatureStatus
        {
            get { return _signatureStatus; }
            set
            {
                _signatureStatus = value;
                OnPropertyChanged(nameof(SignatureStatus));
                OnPropertyChanged(nameof(SignatureRequestStatus));
                OnPropertyChanged(nameof(SigneeStatus));
                OnPropertyChanged(nameof(IsEditEnabled));
                OnPropertyChanged(nameof(IsRemoteMeetingEnabled));
            }
        }

        public VMRemoteSignaturePage.SignatureCaptureMethod SignatureMethod
        {
            get { return _signatureMethod; }
            set
            {
                _signatureMethod = value;
                OnPropertyChanged(nameof(SignatureMethod));
            }
        }

        public string? _signeeNameTooltip;
        /// <summary>
        /// Raises a change notification only when the text really changes.
        /// </summary>
        public string? SigneeNameTooltip
        {
            get { return _signeeNameTooltip; }
            set
            {
                if (_signeeNameTooltip != value)
                {
                    _signeeNameTooltip = value;

                    OnPropertyChanged(nameof(SigneeNameTooltip));
                }
            }
        }

        /// <summary>
        /// True only when Languages is non-null and has at least one entry.
        /// </summary>
        public bool IsLanguageSectionShown
        {
            get { return Languages?.Any() == true; }
        }

        /// <summary>
        /// Editing is allowed only in None; Connecting, InProgress, Success and Fail all lock the
        /// setup fields.
        /// </summary>
        public bool IsEditEnabled
        {
            get { return SignatureStatus == VMRemoteSignaturePage.SignatureCaptureStatus.None; }
        }

        private bool _isRequestActive;
        /// <summary>
        /// Marks that a request popup is showing; it also gates the outage timeout in
        /// handleInternetChange and the stop in handleRemoteMeetingChange.
        /// </summary>
        public bool IsRequestActive
        {
            get { return _isRequestActive; }
            set
            {
                _isRequestActive = value;
                OnPropertyChanged(nameof(IsRequestActive));
            }
        }

        private bool _isRemoteMeetingEnabled = false;
        /// <summary>
        /// Combines the meeting flag with IsEditEnabled, so remote selection is disabled while any
        /// request is underway; changes to the field are announced by hand in
        /// handleRemoteMeetingChange.
        /// </summary>
        public bool IsRemoteMeetingEnabled
        {
            get
            {
                return _isRemoteMeetingEnabled && IsEditEnabled;
            }
        }

        private bool _isSignatureReview;
        public bool IsSignatureReview
        {
            get { return _isSignatureReview; }
            set
            {
                _isSignatureReview = value;
                OnPropertyChanged(nameof(IsSignatureReview));
                OnPropertyChanged(nameof(SignatureSetupTitle));
                OnPropertyChanged(nameof(CancelBackBtnLabel));
            }
        }


        private VmTortenexModalControl? _vmTortenexModalControl;
        /// <summary>
        /// The getter never returns null: assigning null makes the next read create a fresh default
        /// control.
        /// </summary>
        public VmTortenexModalControl VmTortenexModalControl
        {
            get
            {
                if (_vmTortenexModalControl == null)
                {
                    _vmTortenexModalControl = new VmTortenexModalControl();
                }

                return _vmTortenexModalControl;
            }

            set
            {
                _vmTortenexModalControl = value;
                OnPropertyChanged(nameof(VmTortenexModalControl));
            }
        }

        #endregion

        #region Class Methods

        /// <summary>
        /// Asks for confirmation; cancelSignatureRequest runs only if the primary button is chosen.
        /// </summary>
        private void cancelSignatureAction()
        {
            showTwoButtonModal(CancelRequestLabel, CancelConfirmLabel, CancelRequestLabel, GoBackLabel, cancelSignatureRequest);
        }

        /// <summary>
        /// Offline, the remote service can't be reached, so only local waiting stops and the popup
        /// closes. Online, a false result from the remote cancel sets Fail and leaves the popup
        /// open. The signee is cleared only outside review, so a reviewed signature keeps its
        /// signee.
        /// </summary>
        private async void cancelSignatureRequest()
        {
            if (!isInternetConnected())
            {
                _vmRemoteSignature!.StopWaitingForSignature();
            }
            else if (!await _vmRemoteSignature!.CancelSignatureCapture())
            {
                onFailSignatureCapture();
                return;
            }

            closeSignaturePopup(!IsSignatureReview);
        }

        /// <summary>
        /// Returning to None unlocks editing and re-enables remote selection through the
        /// SignatureStatus notifications.
        /// </summary>
        private void closeSignaturePopup(bool clearSignee)
        {
            if (clearSignee)
            {
                _vmRemoteSignature!.ClearSignee();
            }

            IsRequestActive = false;
            SignatureStatus = VMRemoteSignaturePage.SignatureCaptureStatus.None;
        }

        /// <summary>
        /// An invalid signature shows the tablet error and stays on the page. The disclaimer is
        /// copied only when non-empty, so an empty one never overwrites what the inquiry already
        /// holds. Navigation back to the inquiry happens only after saveSign succeeds; any
        /// exception is logged and shown instead.
        /// </summary>
        private void acceptSignature()
        {
            if (!_vmRemoteSignature!.ValidateSignature())
            {
                showErrorModal(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE),
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE2, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE2));
                return;
            }

            if (!string.IsNullOrEmpty(Disclaimer))
                VMMI.MedicalInquiry.disclaimer__v = Disclaimer;

            try
            {
                saveSign();
            }
            catch (Exception e)
            {
                Logger.WriteException(nameof(acceptSignature), e);
                showErrorModal(_errorLabel, _signatureCaptureFailedLabel);
                return;
            }
            VMMI.NavigationService.Navigate("medical_inquiry__v", VMMI);
        }

        private void saveSign()
        {
            // The cast on the nullable capture time throws when no time was recorded; that
            // exception is caught in acceptSignature and shown as a failed capture.
            VMMI.SignRemote(signValue: _vmRemoteSignature!.SignatureValue,
                          disclaimer: Disclaimer,
                          signTime: (DateTime)_vmRemoteSignature!.SignatureCaptureTimeValue!,
                          signeeName: SigneeName
                          );
        }

        /// <summary>
        /// Needs a connection first. ValidateSignatureRequestAgain then chooses: signee left offers
        /// Start Over, whose action is back; ConfirmRequestAgain warns that the captured signature
        /// will be lost; Resend requests at once; any other result does nothing.
        /// </summary>
        private async void requestSignatureAgain()
        {
            if (!isInternetConnected())
            {
                showErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
                return;
            }

            VMRemoteSignature.ValidateSignatureRequestAgainResult signatureCaptureRequestResult = await _vmRemoteSignature!.ValidateSignatureRequestAgain();
            switch (signatureCaptureRequestResult)
            {
                case VMRemoteSignature.ValidateSignatureRequestAgainResult.SigneeLeftMeeting:
                    VmTortenexModalControl = new VmTortenexTwoButtonModalControl(_deviceLeftMeetingLabel, _requestAgainLabel, _startOverLabel, CancelLabel, back);
                    VmTortenexModalControl.IsOpen = true;
                    break;
                case VMRemoteSignature.ValidateSignatureRequestAgainResult.ConfirmRequestAgain:
                    VmTortenexModalControl = new VmTortenexTwoButtonModalControl(RequestAgainTitleLabel, RequestAgainMsgLabel, RequestAgainLabel, CancelLabel, requestSignatureAgainConfirmed);
                    VmTortenexModalControl.IsOpen = true;
                    break;
                case VMRemoteSignature.ValidateSignatureRequestAgainResult.Resend:
                    requestSignatureAgainConfirmed();
                    break;
            }
        }

        /// <summary>
        /// The old signature is cleared before the new request so it can't be accepted by mistake.
        /// </summary>
        private void requestSignatureAgainConfirmed()
        {
            _vmRemoteSignature!.ClearSignature();
            requestSignature();
        }

        /// <summary>
        /// FaceToFace reuses the base signature page by navigating to it with this view model.
        /// RemoteMeeting checks the connection, then sets Connecting so editing locks while
        /// attendees are fetched.
        /// </summary>
        private async void requestSignature()
        {
            try
            {
                switch (SignatureMethod)
                {
                    case VMRemoteSignaturePage.SignatureCaptureMethod.FaceToFace:
                        VMMI.NavigationService.Navigate("MISignaturePage", this);
                        break;
                    case VMRemoteSignaturePage.SignatureCaptureMethod.RemoteMeeting:
                        if (!isInternetConnected())
                        {
                            showErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
                        }
                        else
                        {
                            SignatureStatus = VMRemoteSignaturePage.SignatureCaptureStatus.Connecting;

                            remoteMeetingSignatureRequest();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.WriteException(nameof(requestSignature), e);
            }
        }

        /// <summary>
        /// True only for an existing inquiry whose signature__v is null or empty.
        /// </summary>
        bool ValidateMISignable(MMedicalInquiry? mi)
        {
            if (mi is not null && string.IsNullOrEmpty(mi?.signature__v))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Valid attendees lead straight to sendSignatureRequest with the id chosen by
        /// GetSigneeZoomUserId. Every other result shows a modal and resets the status to None; for
        /// MultipleAttendees the picker's choice later reaches signeeSelected, which sends the
        /// request from there.
        /// </summary>
        private async void remoteMeetingSignatureRequest()
        {
            GetRemoteSignatureAttendeesResult attendeeZoomUsers = await _vmRemoteSignature!.GetRemoteSignatureAttendees();
            VMRemoteSignature.ValidateAttendeesResult retVal = _vmRemoteSignature!.ValidateSignatureRequestAttendees(attendeeZoomUsers);
            if (retVal == VMRemoteSignature.ValidateAttendeesResult.Valid)
            {
                // A request is sent only for an inquiry that exists and has no signature yet.
                // Otherwise nothing is sent and the status returns to None.
                if (ValidateMISignable(VMMI.MedicalInquiry))
                {
                    sendSignatureRequest(_vmRemoteSignature!.GetSigneeZoomUserId(attendeeZoomUsers));
                }
                else
                {
                    SignatureStatus = VMRemoteSignaturePage.SignatureCaptureStatus.None;
                }
            }
            else
            {
                switch (retVal)
                {
                    case VMRemoteSignature.ValidateAttendeesResult.NoAttendees:
                        showErrorModal(_signatureMethodUnavailableTitleLabel, _signatureMethodUnavailableLabel);
                        break;
                    case VMRemoteSignature.ValidateAttendeesResult.MultipleAttendees:
                        // The picker replaces any modal currently shown; its cancel button uses
                        // CancelLabel.
                        VmTortenexModalControl = await _vmRemoteSignature!.GetMultiAttendeeModal(attendeeZoomUsers, CancelLabel, signeeSelected);

                        if (VmTortenexModalControl != null)
                        {
                            VmTortenexModalControl.IsOpen = true;
                        }
                        break;
                    case VMRemoteSignature.ValidateAttendeesResult.AttendeeCantSign:
                        showErrorModal(_signatureRequestFailedLabel, _signeeCannotReceiveSignatureLabel);
                        break;
                }

                SignatureStatus = VMRemoteSignaturePage.SignatureCaptureStatus.None;
            }
        }

        /// <summary>
        /// Applies the attendee rules directly: none or a null list shows the unavailable message,
        /// more than one opens the picker, and a single attendee without "SAMPLE" among
        /// SupportedSigninTypes can't receive the page. Every false path resets the status to None.
        /// </summary>
        private async Task<bool> validateSignatureRequestAttendees(GetRemoteSignatureAttendeesResult? attendeeZoomUsers)
        {
            if (attendeeZoomUsers?.Attendees == null || attendeeZoomUsers.Attendees.Count() == 0)
            {
                showErrorModal(_signatureMethodUnavailableTitleLabel, _signatureMethodUnavailableLabel);
                SignatureStatus = VMRemoteSignaturePage.SignatureCaptureStatus.None;
                return false;
            }

            if (attendeeZoomUsers.Attendees.Count() > 1)
            {
                VmTortenexModalControl = await _vmRemoteSignature!.GetMultiAttendeeModal(attendeeZoomUsers, CancelLabel, signeeSelected);

                if (VmTortenexModalControl != null)
                {
                    VmTortenexModalControl.IsOpen = true;
                }

                SignatureStatus = VMRemoteSignaturePage.SignatureCaptureStatus.None;

                return false;
            }

            if (attendeeZoomUsers.Attendees.Count() == 1 && !attendeeZoomUsers.Attendees.FirstOrDefault()!.SupportedSigninTypes.Contains("SAMPLE"))
            {
                showErrorModal(_signatureRequestFailedLabel, _signeeCannotReceiveSignatureLabel);
                SignatureStatus = VMRemoteSignaturePage.SignatureCaptureStatus.None;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The connection is checked again because the picker may have stayed open for some time.
        /// InProgress is set before awaiting SetSignee so the popup already reads "Requesting..."
        /// while the signee is stored.
        /// </summary>
        private async void sendSignatureRequest(string attendeeZoomUserId)
        {
            if (!isInternetConnected())
            {
                showErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
                SignatureStatus = VMRemoteSignaturePage.SignatureCaptureStatus.None;
                return;
            }

            IsRequestActive = true;
            SignatureStatus = VMRemoteSignaturePage.SignatureCaptureStatus.InProgress;
            await _vmRemoteSignature!.SetSignee(attendeeZoomUserId);
            // Drops everything from the first '?', so "logo.png?size=2" becomes "logo.png"; an
            // empty or null logo becomes an empty string.
            string? decodedLogoImage = string.IsNullOrEmpty(LogoImage) ? string.Empty : LogoImage.Split('?')[0];

            // The current inquiry goes first, followed by every sibling, so one request carries
            // all related inquiries.
            List<MMedicalInquiry>? relatedMis = new List<MMedicalInquiry>();
            relatedMis.Add(VMMI.MedicalInquiry);
            foreach (VMMedicalInquiry vmmiSibling in VMMI.SilbingMIs)
            {
                relatedMis.Add(vmmiSibling.MedicalInquiry);
            }

            var requestResult = await _vmRemoteSignature!.RequestMISignature(
                    attendeeZoomUserId: attendeeZoomUserId,
                    signeeName: SigneeName,
                    acct: CallReport.Account,
                    call: this.Call,
                    disclaimer: Disclaimer,
                    imgPath: decodedLogoImage,
                    inquiries: relatedMis);
            // A refused request shows the failure text in the still-open popup; no capture handler
            // is attached.
            if (!requestResult)
            {
                onFailSignatureCapture();
            }
            else
            {
                // Removing before adding keeps exactly one subscription when requests are
                // repeated; the handler removes itself once the capture ends.
                _vmRemoteSignature.SignatureCaptureFinished -= signatureCaptureFinished;
                _vmRemoteSignature.SignatureCaptureFinished += signatureCaptureFinished;

                // The wait timer starts only after the handler is attached, so a finished capture
                // can't be missed.
                _vmRemoteSignature.WaitForSignatureCaptureTimer();
            }
        }

        /// <summary>
        /// Any open modal, such as a cancel confirmation, is closed first. Success enters review;
        /// any other status clears the signee outside review and shows the failure. The handler
        /// then unsubscribes, so each request needs its own subscription from sendSignatureRequest.
        /// </summary>
        private void signatureCaptureFinished(object? sender, SignatureCapturedEventArgs e)
        {
            closeModal();

            if (SignatureCapturedEventArgs.SignatureStatus.Success == e.Status)
            {
                onSuccessSignatureCapture();
            }
            else
            {
                if (!IsSignatureReview)
                {
                    _vmRemoteSignature!.ClearSignee();
                }

                onFailSignatureCapture();
            }

            _vmRemoteSignature!.SignatureCaptureFinished -= signatureCaptureFinished;
        }

        private void onFailSignatureCapture()
        {
            SignatureStatus = VMRemoteSignaturePage.SignatureCaptureStatus.Fail;
        }

        /// <summary>
        /// IsSignatureReview is set before closeSignaturePopup(false), so the signee is kept. The
        /// Success status is replaced by None at once, so editing unlocks and review mode alone
        /// marks the captured signature.
        /// </summary>
        private void onSuccessSignatureCapture()
        {
            SignatureStatus = VMRemoteSignaturePage.SignatureCaptureStatus.Success;
            IsSignatureReview = true;
            _vmRemoteSignature?.RenderSignature();
            closeSignaturePopup(false);
        }

        /// <summary>
        /// A null or empty selection is ignored.
        /// </summary>
        private void selectSignatureMethod(string selection)
        {
            if (string.IsNullOrEmpty(selection))
            {
                return;
            }
            else if (selection == "FaceToFace")
            {
                SignatureMethod = VMRemoteSignaturePage.SignatureCaptureMethod.FaceToFace;
            }
            else if (selection == "RemoteMeeting")
            {
                SignatureMethod = VMRemoteSignaturePage.SignatureCaptureMethod.RemoteMeeting;
            }
        }

        /// <summary>
        /// A null item or value is ignored. If the chosen attendee has already left, the popup is
        /// shown in its failure state without sending anything.
        /// </summary>
        private async void signeeSelected(TortenexModalMultiOptionItem selectedItem)
        {
            if (selectedItem != null && selectedItem.Value != null)
            {
                if (!await _vmRemoteSignature!.IsAttendeeInMeeting(selectedItem.Value))
                {
                    IsRequestActive = true;
                    onFailSignatureCapture();
                    return;
                }

                sendSignatureRequest(selectedItem.Value);
            }
        }

        /// <summary>
        /// In review, going back without a captured signature happens at once, while a captured one
        /// first triggers a warning that it will be lost. Outside review the page is left: email
        /// receipt data is cleared, a Locked or ViewOnly inquiry returns to ViewMode, and the
        /// inquiry page opens.
        /// </summary>
        private void cancelBack()
        {
            if (IsSignatureReview)
            {
                if (!_vmRemoteSignature!.IsSignatureCaptured)
                {
                    back();
                }
                else
                {
                    VmTortenexModalControl = new VmTortenexTwoButtonModalControl(_warningLabel, _backSignatureLostLabel, _goAnywayLabel, CancelLabel, back);
                    VmTortenexModalControl.IsOpen = true;
                }
            }
            else
            {
                VMMI.ClearEmailReceiptInfo();
                if ((VMMI.VMState == eObjectState.Locked) || (VMMI.VMState == eObjectState.ViewOnly))
                {
                    VMMI.VMState = eObjectState.ViewMode;
                }
                VMMI.NavigationService.Navigate("VMedicalInqPage", VMMI);
            }
        }

        /// <summary>
        /// Leaves review and clears both signee and signature, returning the page to setup.
        /// </summary>
        private void back()
        {
            IsSignatureReview = false;
            _vmRemoteSignature!.ClearSignee();
            _vmRemoteSignature!.ClearSignature();
        }

        /// <summary>
        /// A new service is created here, so the removal before adding only guards against a double
        /// subscription. In child call mode the parent's change events are watched instead of this
        /// report's.
        /// </summary>
        private void initConnectionChecks()
        {
            _internetConnectionCheckService = new InternetConnectionCheckService();
            _internetConnectionCheckService.NetworkStatusChanged -= networkStatusChanged;
            _internetConnectionCheckService.NetworkStatusChanged += networkStatusChanged;
            _internetConnectionCheckService.Start();

            if (CallReport.IsChildCallMode && CallReport.ParentVM != null)
            {
                CallReport.ParentVM.PropertyChanged -= VMCallReport_PropertyChanged;
                CallReport.ParentVM.PropertyChanged += VMCallReport_PropertyChanged;
            }
            else
            {
                CallReport.PropertyChanged -= VMCallReport_PropertyChanged;
                CallReport.PropertyChanged += VMCallReport_PropertyChanged;
            }
        }

        /// <summary>
        /// The event arguments are ignored; the current state is read again from the service.
        /// </summary>
        private void networkStatusChanged(object? sender, NetworkStatusChangedEventArgs e)
        {
            handleInternetChange();
        }

        /// <summary>
        /// Reacts only to IsRemoteMeetingActive; exceptions are logged so they don't reach the
        /// object raising the event.
        /// </summary>
        private void VMCallReport_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if ("IsRemoteMeetingActive".Equals(e.PropertyName))
                {
                    handleRemoteMeetingChange();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(nameof(VMCallReport_PropertyChanged), ex);
            }
        }

        /// <summary>
        /// The first offline notification opens the popup and records the time on the UI thread.
        /// Later offline notifications fail an active request once the outage is long enough and it
        /// hasn't already failed. When the connection returns, the popup closes and the timestamp
        /// resets.
        /// </summary>
        private async void handleInternetChange()
        {
            try
            {
                if (!isInternetConnected())
                {
                    if (_redPillPopup == null)
                    {
                        ThreadingUtil.RunOnUILow(() =>
                        {
                            _redPillPopup = new ErrorRedPillPopup(_connectionLostLabel, null);
                            _redPillPopup.Open();

                            _internetLostTime = DateTime.Now;

                            Logger.Error("Remote Signature", $"Internet connection lost at: {_internetLostTime}");
                        });
                    }
                    else if (_internetLostTime != null)
                    {
                        // Lost 45 seconds ago: nothing happens; lost 75 seconds ago with a request
                        // active: waiting stops and the status becomes Fail.
                        var timeDiff = DateTime.Now - _internetLostTime.Value;
                        if (timeDiff.TotalSeconds > _internetLostTimeout && IsRequestActive && SignatureStatus != VMRemoteSignaturePage.SignatureCaptureStatus.Fail)
                        {
                            ThreadingUtil.RunOnUILow(() =>
                            {
                                _vmRemoteSignature?.StopWaitingForSignature();
                            });
                            onFailSignatureCapture();

                        }
                    }
                }
                else
                {
                    if (_redPillPopup != null)
                    {
                        ThreadingUtil.RunOnUILow(() =>
                        {
                            _redPillPopup!.Close();
                            _redPillPopup = null;
                            _internetLostTime = null;

                            Logger.Error("Remote Signature", $"Internet connection restored at: {DateTime.Now}");
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(nameof(handleInternetChange), ex);
            }
        }

        /// <summary>
        /// When the meeting ends, remote capture is disabled, the method switches to FaceToFace,
        /// and any active request stops, with its popup closed and the signee cleared unless in
        /// review. When it starts, the flag is raised only if it was off, so repeated events send
        /// no extra notification.
        /// </summary>
        private void handleRemoteMeetingChange()
        {
            if (!isRemoteMeetingActive())
            {
                _isRemoteMeetingEnabled = false;
                OnPropertyChanged(nameof(IsRemoteMeetingEnabled));

                SignatureMethod = VMRemoteSignaturePage.SignatureCaptureMethod.FaceToFace;

                if (IsRequestActive)
                {
                    _vmRemoteSignature!.StopWaitingForSignature();
                    closeSignaturePopup(!IsSignatureReview);
                }
            }
            else if (!_isRemoteMeetingEnabled)
            {
                _isRemoteMeetingEnabled = true;
                OnPropertyChanged(nameof(IsRemoteMeetingEnabled));
            }
        }

        /// <summary>
        /// Relies on the service created by initConnectionChecks in the constructor.
        /// </summary>
        private bool isInternetConnected()
        {
            return _internetConnectionCheckService!.IsInternetConnected;
        }

        private bool isRemoteMeetingActive()
        {
            return SignatureUtils.IsRemoteMeetingActive(CallReport);
        }

        /// <summary>
        /// Detaches from both the report and its parent whatever was subscribed; removing a handler
        /// that was never added has no effect on a standard event. Failures are logged under
        /// "Dispose" so cleanup never throws.
        /// </summary>
        public void Unload()
        {
            try
            {
                if (CallReport != null)
                {
                    CallReport.PropertyChanged -= VMCallReport_PropertyChanged;
                    if (CallReport.ParentVM != null)
                    {
                        CallReport.ParentVM.PropertyChanged -= VMCallReport_PropertyChanged;
                    }
                }

                if (_vmRemoteSignature != null)
                {
                    _vmRemoteSignature.SignatureCaptureFinished -= signatureCaptureFinished;
                    _vmRemoteSignature.Dispose();
                }

                if (_internetConnectionCheckService != null)
                {
                    _internetConnectionCheckService.NetworkStatusChanged -= networkStatusChanged;
                    _internetConnectionCheckService.Stop();
                }

                if (_redPillPopup != null)
                {
                    _redPillPopup.Close();
                    _redPillPopup = null;
                }

            }
            catch (Exception ex)
            {
                Logger.WriteException("Dispose", ex);
            }
        }

        #endregion

        #region Modal methods

        /// <summary>
        /// Replaces whatever modal is current; without primaryBtnText the button reads "OK".
        /// </summary>
        private void showErrorModal(string title, string body, string? primaryBtnText = null)
        {
            VmTortenexModalControl = new VmTortenexSingleButtonModalControl(title, body, primaryBtnText ?? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK"));
            VmTortenexModalControl.IsOpen = true;
        }

        /// <summary>
        /// The primary action runs only when the primary button is chosen.
        /// </summary>
        private void showTwoButtonModal(string title, string body, string primaryBtnText, string secondaryBtnText, VmTortenexModalControl.PrimaryActionDelegate primaryAction)
        {
            VmTortenexModalControl = new VmTortenexTwoButtonModalControl(title, body, primaryBtnText, secondaryBtnText, primaryAction);
            VmTortenexModalControl.IsOpen = true;
        }

        /// <summary>
        /// Closing only clears IsOpen, so the control stays assigned; exceptions are logged rather
        /// than thrown.
        /// </summary>
        private void closeModal()
        {
            try
            {
                if (VmTortenexModalControl != null)
                {
                    VmTortenexModalControl.IsOpen = false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(nameof(closeModal), ex);
            }
        }

        #endregion
    }
}
