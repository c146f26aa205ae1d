/*
 * Runs a call's signature page. The user picks face to face, remote meeting or share-link capture,
 * then requests, reviews, accepts, cancels or re-requests the signature. The request command
 * enters requestSignature. For face to face it navigates to the capture page. For the remote
 * methods it checks connectivity, sets Connecting and hands the work to the remote signature
 * helper. The helper reports back through its SignatureCaptureFinished and
 * AsyncSignatureChannelCreationFinished events, whose handlers move SignatureStatus to Success,
 * Fail or None. SignatureStatus is the shared gate: while it is InProgress, Connecting or Fail,
 * the method cannot change and the remote options are disabled. Accepting validates the signature,
 * stamps the call fields and saves through the call report before navigating back. A connection
 * check service and property-change subscriptions on the call report feed network and meeting
 * changes into the page, and Dispose detaches them again.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DataModelsShared.RemoteSignature;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using static SeltaVo.Settings.MessageCatalogConstants;
using static SeltaVo.ViewModel.VmTortenexModalControl;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Shows one instance of each modal kind at a time. Every show assigns a new view model to the
    /// matching modal property, which raises a change so the view rebinds to it.
    /// </summary>
    public class VMRemoteSignaturePage : VMSignaturePage, IModal
    {
        /// <summary>
        /// Resolved from the service locator when the instance is built. It is used only by
        /// stampFields, to check that the display-name field exists on both the account and the
        /// call object.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Each label property reads the message catalog on every get and falls back to the English
        /// default when the key is absent. None of them cache.
        /// </summary>
        public string DisplayImgLabel => MessageManager.getMessageCatalogWithDefault("DISPLAY_IMAGE", MSG_CAT_COMMON, "Display Image");

        public string LanguageLabel => MessageManager.getMessageCatalogWithDefault("LANGUAGE", MSG_CAT_COMMON, "Language");

        public string SignatureSetupLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_SET_UP", MSG_CAT_COMMON, "Signature Set up");

        public string SignatureReviewLabel => MessageManager.getMessageCatalogWithDefault("REVIEW_SIGNATURE_ENGAGE", MSG_CAT_REMOTE_MEETING, "Review Signature");

        public string AcctDetailsLabel => MessageManager.getMessageCatalogWithDefault("ACCOUNT_DETAILS", MSG_CAT_IPAD, "Account Details");

        public string ReceiptLabel => MessageManager.getMessageCatalogWithDefault("SAMPLE_RECEIPT_GROUP_TYPE", MSG_CAT_SAMPLES_MGMT, "Receipt");

        public string CancelRequestLabel => MessageManager.getMessageCatalogWithDefault("CANCEL_REQUEST_TITLE_ENGAGE", MSG_CAT_REMOTE_MEETING, "Cancel Request");

        public string GoBackLabel => MessageManager.getMessageCatalogWithDefault("GO_BACK", MSG_CAT_REMOTE_MEETING, "Go back");

        public string AcceptLabel => MessageManager.getMessageCatalogWithDefault("ACCEPT_ENGAGE", MSG_CAT_REMOTE_MEETING, "Accept");

        public string RequestAgainLabel => MessageManager.getMessageCatalogWithDefault("REQUEST_AGAIN_ENGAGE", MSG_CAT_REMOTE_MEETING, "Request again");

        public string CancelConfirmLabel => MessageManager.getMessageCatalogWithDefault("CONFIRM_CANCEL_SIGNATURE_ENGAGE", MSG_CAT_REMOTE_MEETING, "Are you sure you want to cancel?");

        public string SignatureMethodLabel => MessageManager.getMessageCatalogWithDefault("TITLE_SIGNATURE_METHOD", MSG_CAT_REMOTE_MEETING, "Signature Method");

        /// <summary>
        /// The request button reads the generic NEXT key, so by default it shows "Next" rather than
        /// a request-specific text.
        /// </summary>
        public string RequestSignatureLabel => MessageManager.getMessageCatalogWithDefault("NEXT", MSG_CAT_COMMON, "Next");

        public string SigneeLabel => MessageManager.getMessageCatalogWithDefault("PDA_GEN_SIGNEE", MSG_CAT_PDA, "Signee");

        public string FaceToFaceMethodLabel => MessageManager.getMessageCatalogWithDefault("FACE_TO_FACE_SIGNATURE_METHOD", MSG_CAT_REMOTE_MEETING, "Face to Face");

        public string RemoteMeetingMethodLabel => MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_SIGNATURE_METHOD", MSG_CAT_REMOTE_MEETING, "Remote Meeting");

        public string AsyncRemoteSignatureMethodLabel => MessageManager.getMessageCatalogWithDefault("SHARE_LINK_SIGNATURE_METHOD", MSG_CAT_REMOTE_MEETING, "Share Link");

        /// <summary>
        /// The IsSignatureReview setter raises a change for this title, so the header follows the
        /// switch between setup and review.
        /// </summary>
        public string SignatureSetupTitle => IsSignatureReview ? SignatureReviewLabel : SignatureSetupLabel;

        /// <summary>
        /// Back appears only while reviewing a signature that is not an async share-link review.
        /// Example: IsSignatureReview true and IsReviewingAsyncSignature false gives Back. Both
        /// true gives Cancel, and not reviewing gives Cancel.
        /// </summary>
        public string CancelBackBtnLabel => !IsReviewingAsyncSignature && IsSignatureReview ? BackLabel : CancelLabel;

        /// <summary>
        /// A null SigneeName is formatted as an empty string, so the sentence still renders, just
        /// without a name.
        /// </summary>
        public string RequestSentLabel => string.Format(MessageManager.getMessageCatalogWithDefault("WAITING_FOR_SIGNATURE_ENGAGE", MSG_CAT_REMOTE_MEETING, "A signature request is being sent to {0}."), SigneeName ?? string.Empty);

        public string SigneeSignedLabel => string.Format(MessageManager.getMessageCatalogWithDefault("SIGNEE_HAS_SIGNED_ENGAGE", MSG_CAT_REMOTE_MEETING, "{0} has reviewed and signed."), (SigneeName ?? string.Empty));

        public string SignatureNeededLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_NEEDED", MSG_CAT_CALLREPORT, "Signature Needed");

        public string RequestAgainTitleLabel => MessageManager.getMessageCatalogWithDefault("REQUEST_AGAIN_ENGAGE", MSG_CAT_REMOTE_MEETING, "Request Again");

        public string RequestAgainMsgLabel => MessageManager.getMessageCatalogWithDefault("REQUEST_AGAIN_CONFIRM_ENGAGE", MSG_CAT_REMOTE_MEETING, "If you request again, the captured signature will be lost.");

        public string CancelLabel => MessageManager.getMessageCatalogWithDefault(MSG_COMMON_CANCEL, MSG_CAT_COMMON, "Cancel");

        public string ReviewLaterLabel => MessageManager.getMessageCatalogWithDefault("REVIEW_LATER", MSG_CAT_REMOTE_MEETING, "Review Later");

        public string BackLabel => MessageManager.getMessageCatalogWithDefault(MSG_COMMON_BACK, MSG_CAT_COMMON, "Back");
        /// <summary>
        /// The private labels below feed only the modals and status texts this class builds itself.
        /// </summary>
        private string _warningLabel => MessageManager.getMessageCatalogWithDefault("WARNING_ENGAGE", MSG_CAT_REMOTE_MEETING, "Warning");

        private string _backSignatureLostLabel => MessageManager.getMessageCatalogWithDefault("BACK_SIGNATURE_LOST_ENGAGE", MSG_CAT_REMOTE_MEETING, "If you go back, the captured signature will be lost.");

        private string _cancelSignatureLostLabel => MessageManager.getMessageCatalogWithDefault("CANCEL_SIGNATURE_LOST_ENGAGE", MSG_CAT_REMOTE_MEETING, "If you cancel, the captured signature will be lost.");

        private string _goAnywayLabel => MessageManager.getMessageCatalogWithDefault("GO_ANYWAY", MSG_CAT_COMMON, "Go Anyway");

        private string _deviceLeftMeetingLabel => MessageManager.getMessageCatalogWithDefault("DEVICE_LEFT_MEETING", MSG_CAT_REMOTE_MEETING, "Device No Longer Available");

        private string _requestAgainLabel => MessageManager.getMessageCatalogWithDefault("REQUEST_AGAIN_WITH_SIGNATURE", MSG_CAT_REMOTE_MEETING, "Start over to request a new signature. The captured signature will be lost.");

        private string _startOverLabel => MessageManager.getMessageCatalogWithDefault("START_OVER_TITLE", MSG_CAT_REMOTE_MEETING, "Start Over");

        private string _requestingLabel => MessageManager.getMessageCatalogWithDefault("REQUESTING_ENGAGE", MSG_CAT_REMOTE_MEETING, "Requesting...");

        private string _signatureCapturedLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_CAPTURED_ENGAGE", MSG_CAT_REMOTE_MEETING, "Signature Captured!");

        private string _signatureCaptureFailedLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_CAPTURE_FAILED_ENGAGE", MSG_CAT_REMOTE_MEETING, "Signature Capture Failed");

        private string _unableToRetriveSignatureLabel => MessageManager.getMessageCatalogWithDefault("UNABLE_RECEIVE_SIGNATURE_ENGAGE", MSG_CAT_REMOTE_MEETING, "Unable to retrieve a signature. Please try again.");

        private string _errorLabel => MessageManager.getMessageCatalogWithDefault("ERROR", MSG_CAT_CALLREPORT, "Error");

        private string _lostConnectionLabel => MessageManager.getMessageCatalogWithDefault("ERROR_LOST_CONNECTION", MSG_CAT_REMOTE_MEETING, "Your internet connection was lost. Connect and try again.");
        public string OkLabel => MessageManager.getMessageCatalogWithDefault(MSG_COMMON_OK, MSG_CAT_COMMON, "OK");

        private string _cannotRequestRemoteSignLabel => MessageManager.getMessageCatalogWithDefault("CANNOT_REQUEST_REMOTE_SIG_ENGAGE", MSG_CAT_REMOTE_MEETING, "Cannot request remote signature");

        private string _connectionLostLabel => MessageManager.getMessageCatalogWithDefault("CONNECTION_LOST_ENGAGE", MSG_CAT_REMOTE_MEETING, "No Internet Connection");

        private string _signatureMethodUnavailableTitleLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_METHOD_UNAVAILABLE_TITLE", MSG_CAT_REMOTE_MEETING, "Signature Method Unavailable");
        private string _signatureMethodUnavailableLabel => MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_SIGNATURE_METHOD_UNAVAILABLE", MSG_CAT_REMOTE_MEETING, "The attendee must join via the Engage App to receive a signature request using this method.");

        private string _signatureRequestFailedLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_REQUEST_FAILED_ENGAGE", MSG_CAT_REMOTE_MEETING, "Signature Request Failed");
        private string _signeeCannotReceiveSignatureLabel => MessageManager.getMessageCatalogWithDefault("SIGNEE_CANNOT_RECEIVE_SIGNATURE", MSG_CAT_REMOTE_MEETING, "Your signee cannot receive the signature page, ensure that their Engage App is updated.");

        private string _cancelSignatureLabel => MessageManager.getMessageCatalogWithDefault("CANCEL_SIGNATURE", MSG_CAT_REMOTE_MEETING, "Cancel Signature");
        private string _cancelSignatureRequestLabel => MessageManager.getMessageCatalogWithDefault("CANCELING_SIGN_REQUEST", MSG_CAT_REMOTE_MEETING, "Cancel Signature Request");
        private string _contactingServerLabel => MessageManager.getMessageCatalogWithDefault("CONTACTING_SERVER", MSG_CAT_COMMON, "Contacting server.");
        private string _errorSyncSignatureRequestLabel => MessageManager.getMessageCatalogWithDefault("ERROR_SYNC_SIGNATURE_REQUEST", MSG_CAT_REMOTE_MEETING, "Signature request information is out of date. Please sync to update.");

        private string _okLabel => MessageManager.getMessageCatalogWithDefault(MSG_COMMON_OK, MSG_CAT_COMMON, "OK");

        private string _signatureRequestCanceledTitleLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_REQUEST_CANCELED_TITLE", MSG_CAT_REMOTE_MEETING, "Request Canceled");

        private string _signatureRequestCanceledTextLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_REQUEST_CANCELED_TEXT", MSG_CAT_REMOTE_MEETING, "Signature request was canceled. Start a new signature request.");
        private string _tryAgainLabel => MessageManager.getMessageCatalogWithDefault("TRY_AGAIN", MSG_CAT_COMMON, "Try Again");
        private string _tryAgainErrorLabel => MessageManager.getMessageCatalogWithDefault("TRY_AGAIN_ERROR", MSG_CAT_COMMON, "Looks like something went wrong. Please try again in a moment.");

        private string _licenseErrorTitleLabel => MessageManager.getMessageCatalogWithDefault("LICENSE_ERROR_TITLE", MSG_CAT_REMOTE_MEETING, "Cannot Request New Signature");
        /// <summary>
        /// The {0} placeholder receives the comma-joined account names collected from the call
        /// report's RecordErrors when the license check fails.
        /// </summary>
        private string _licenseErrorTextLabel => MessageManager.getMessageCatalogWithDefault("LICENSE_ERROR_TEXT", MSG_CAT_REMOTE_MEETING, "{0} Go back to keep the current signature or cancel to clear it.");
        private string _invalidLicenseLabel => MessageManager.getMessageCatalogWithDefault("INVALID_LICENSE2", MSG_CAT_TABLET, "{0} does not have a valid license to receive samples.");

        /// <summary>
        /// Non-null exactly while the offline banner is open. handleInternetChange uses a null
        /// value to recognise the first offline event.
        /// </summary>
        private SeltaVo.View.Controls.ErrorRedPillPopup _redPillPopup;
        /// <summary>
        /// Set when the offline banner opens and cleared when the connection returns. Both timeout
        /// checks measure elapsed offline time from this value.
        /// </summary>
        private DateTime? _internetLostTime;
        /// <summary>
        /// Offline time after which a waiting request is given up. Both comparisons use a strict
        /// greater-than, so exactly 60 seconds does not trigger it.
        /// </summary>
        private const int _internetLostTimeout = 60; // In seconds
        private InternetConnectionCheckService _internetConnectionCheckService;
        /// <summary>
        /// Becomes true after an async request is sent successfully. The next channel-created event
        /// then cancels that earlier request before sending a new one.
        /// CancelSignatureWithNoConfirmation resets it.
        /// </summary>
        private bool _isAsyncSignatureRequestSent;
        private IVMRemoteSignature _vmRemoteSignature;
        private SignatureCaptureStatus _signatureStatus;
        private bool _isRequestActive;
        private bool _isRemoteMeetingEnabled;
        private bool _isRemoteMeetingOptionVisible;
        private bool _isAsyncSignatureOptionVisible;
        private bool _isAsyncRemoteSignatureEnabled;
        private bool _isSignatureReview;
        private VmTortenexModalControl _vmTortenexModalControl;
        private VMTortenexProgressModalControl _vmTortenexProgressModalControl;
        private VmShareLinkShareSelectionModallControl _vmShareLinkModalControl;
        private VMShareLinkQRCodeModal _vMShareLinkQRCodeModal;
        /// <summary>
        /// This default is overwritten in the constructor, which picks RemoteMeeting or FaceToFace.
        /// </summary>
        private SignatureCaptureMethod _signatureMethod = SignatureCaptureMethod.RemoteMeeting;

        /// <summary>
        /// Order matters. initConnectionChecks reads VMCallReport, so the base constructor must
        /// already have set it. The SignatureMethod assignment at the end goes through a setter
        /// gated by IsEditEnabled. It takes effect here because the status is still None.
        /// </summary>
        public VMRemoteSignaturePage(VMCallReport vmCallReport, IRemoteMeetingTranslationService crmDesktopCommincationService, IVMRemoteSignature vmRemoteSignature) : base(vmCallReport)
        {
            initLogoImage();
            VmRemoteSignature = vmRemoteSignature;
            initConnectionChecks();
            // One computed value feeds both the visible flag and the backing enabled flag. Neither
            // changes again in this class, so share-link availability is fixed for the page's
            // lifetime.
            IsAsyncSignatureOptionVisible = _isAsyncRemoteSignatureEnabled = SignatureUtils.IsAsyncRemoteSignatureEnabled(VMCallReport?.Account, VMCallReport.Call);
            // The remote-meeting backing flag starts equal to the visible flag. Only the backing
            // flag is later toggled by handleRemoteMeetingChange when the meeting starts or ends.
            _isRemoteMeetingEnabled = IsRemoteMeetingOptionVisible = SignatureUtils.IsRemoteSignatureEnabled(VMCallReport?.Account, SignatureUtils.IsRemoteMeetingActive(this.VMCallReport), VMCallReport.Call);
            // AsyncRemoteSignature is never the starting method. The user must select it
            // explicitly.
            SignatureMethod = IsRemoteMeetingOptionVisible ? SignatureCaptureMethod.RemoteMeeting : SignatureCaptureMethod.FaceToFace;
        }

        public IVMRemoteSignature VmRemoteSignature
        {
            get => _vmRemoteSignature;
            set => SetProperty(ref _vmRemoteSignature, value);
        }

        /// <summary>
        /// Header text for the request popup. None and Connecting both map to an empty string, so
        /// nothing shows until the request is actually waiting.
        /// </summary>
        public string SignatureRequestStatus
        {
            get
            {
                switch (SignatureStatus)
                {
                    case SignatureCaptureStatus.InProgress:
                        return _requestingLabel;
                    case SignatureCaptureStatus.Success:
                        return _signatureCapturedLabel;
                    case SignatureCaptureStatus.Fail:
                        return _signatureCaptureFailedLabel;        
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Signee-facing line matching SignatureRequestStatus. The SignatureStatus setter raises
        /// changes for both, so they always update together.
        /// </summary>
        public string SigneeStatus
        {
            get
            {
                switch (SignatureStatus)
                {
                    case SignatureCaptureStatus.InProgress:
                        return RequestSentLabel;
                    case SignatureCaptureStatus.Success:
                        return SigneeSignedLabel;
                    case SignatureCaptureStatus.Fail:
                        return _unableToRetriveSignatureLabel;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Swapping the page image needs both the base permission and the graphic picklist setting,
        /// which defaults to false when unset.
        /// </summary>
        public override bool CanSwapImage => base.CanSwapImage && IsGraphicPicklistEnabled;

        public bool IsGraphicPicklistEnabled => TortenexSettings.GetBooleanWithDefault("enable_signature_graphic_picklist__v", "Enable_Signature_Graphic_Picklist", MSG_CAT_TABLET, false);

        /// <summary>
        /// All three conditions must hold: the call carries a request uuid, the helper holds a
        /// captured signature, and share link is the chosen method. Example: a uuid with
        /// RemoteMeeting selected gives false.
        /// </summary>
        public bool IsReviewingAsyncSignature => !string.IsNullOrWhiteSpace(this.VMCallReport.Call.signature_request_uuid__v) && _vmRemoteSignature.IsSignatureCaptured && SignatureMethod == SignatureCaptureMethod.AsyncRemoteSignature;

        /// <summary>
        /// Each of the two properties it combines already includes IsEditEnabled, so request-again
        /// is off during InProgress, Connecting and Fail.
        /// </summary>
        public bool IsRequestAgainEnabled => IsRemoteMeetingEnabled || IsAsyncRemoteSignatureEnabled;


        /// <summary>
        /// Dependent properties are re-announced only when the value actually changes. Assigning
        /// the same status twice raises nothing extra.
        /// </summary>
        public SignatureCaptureStatus SignatureStatus
        {
            get => _signatureStatus;
            set
            {
                if (SetProperty(ref _signatureStatus, value))
                {
                    RaisePropertyChanged(nameof(SignatureRequestStatus));
                    RaisePropertyChanged(nameof(SigneeStatus));
                    RaisePropertyChanged(nameof(IsEditEnabled));
                    RaisePropertyChanged(nameof(IsRemoteMeetingEnabled));
                    RaisePropertyChanged(nameof(IsAsyncRemoteSignatureEnabled));
                    RaisePropertyChanged(nameof(IsRequestReceiptEnabled));
                }
            }
        }

        /// <summary>
        /// Assignments are silently dropped unless IsEditEnabled. Example: while a request is
        /// InProgress, choosing FaceToFace leaves the method unchanged. When editing is allowed,
        /// the three selection flags are re-announced even if the value did not change.
        /// </summary>
        public SignatureCaptureMethod SignatureMethod
        {
            get => _signatureMethod;
            set
            {
                if (IsEditEnabled)
                {
                    SetProperty(ref _signatureMethod, value);
                    RaisePropertyChanged(nameof(IsFaceToFaceSelected));
                    RaisePropertyChanged(nameof(IsAsyncRemoteSignatureSelected));
                    RaisePropertyChanged(nameof(IsRemoteMeetingSelected));
                }
            }
        }

        public bool IsFaceToFaceSelected => SignatureMethod == SignatureCaptureMethod.FaceToFace;

        public bool IsAsyncRemoteSignatureSelected => SignatureMethod == SignatureCaptureMethod.AsyncRemoteSignature;

        public bool IsRemoteMeetingSelected => SignatureMethod == SignatureCaptureMethod.RemoteMeeting;

        /// <summary>
        /// Shown only with two or more languages. A null Languages counts as zero.
        /// </summary>
        public bool IsLanguageSectionShown => (Languages?.Count() ?? 0) > 1;

        /// <summary>
        /// Editing is allowed when idle or after success. Fail, InProgress and Connecting all lock
        /// the method choice and the remote options.
        /// </summary>
        public bool IsEditEnabled => SignatureStatus == SignatureCaptureStatus.None || SignatureStatus == SignatureCaptureStatus.Success;
        public bool IsRequestReceiptEnabled => IsEditEnabled && !IsReviewingAsyncSignature;

        public bool IsRequestActive
        {
            get => _isRequestActive;
            set => SetProperty(ref _isRequestActive, value);
        }

        /// <summary>
        /// Combines the meeting-active flag kept by handleRemoteMeetingChange with the edit lock
        /// from SignatureStatus.
        /// </summary>
        public bool IsRemoteMeetingEnabled => _isRemoteMeetingEnabled && IsEditEnabled;

        public bool IsRemoteMeetingOptionVisible
        {
            get => _isRemoteMeetingOptionVisible;
            set => SetProperty(ref _isRemoteMeetingOptionVisible, value);
        }

        public bool IsAsyncSignatureOptionVisible
        {
            get => _isAsyncSignatureOptionVisible;
            set => SetProperty(ref _isAsyncSignatureOptionVisible, value);
        }

        public bool IsAsyncRemoteSignatureEnabled => _isAsyncRemoteSignatureEnabled && IsEditEnabled;

        /// <summary>
        /// Set true by onSuccessSignatureCapture and cleared by back. The setter re-announces the
        /// title and the cancel/back label.
        /// </summary>
        public bool IsSignatureReview
        {
            get => _isSignatureReview;
            set
            {
                if (SetProperty(ref _isSignatureReview, value))
                {
                    RaisePropertyChanged(nameof(SignatureSetupTitle));
                    RaisePropertyChanged(nameof(CancelBackBtnLabel));
                }
            }
        }

        /// <summary>
        /// Created lazily on first read, so the getter never returns null. The show methods replace
        /// the instance rather than reuse it.
        /// </summary>
        public VmTortenexModalControl VmTortenexModalControl
        {
            get => _vmTortenexModalControl ?? (_vmTortenexModalControl = new VmTortenexModalControl());
            set => SetProperty(ref _vmTortenexModalControl, value);
        }

        public VMTortenexProgressModalControl VmTortenexProgressModalControl
        {
            get => _vmTortenexProgressModalControl ?? (_vmTortenexProgressModalControl = new VMTortenexProgressModalControl());
            set => SetProperty(ref _vmTortenexProgressModalControl, value);
        }

        public VmShareLinkShareSelectionModallControl VmShareLinkModalControl
        {
            get => _vmShareLinkModalControl ?? (_vmShareLinkModalControl = new VmShareLinkShareSelectionModallControl());
            set => SetProperty(ref _vmShareLinkModalControl, value);
        }

        public VMShareLinkQRCodeModal VmShareLinkQRCodeModal
        {
            get => _vMShareLinkQRCodeModal ?? (_vMShareLinkQRCodeModal = new VMShareLinkQRCodeModal());
            set => SetProperty(ref _vMShareLinkQRCodeModal, value);
        }

        /// <summary>
        /// Every read of a command property builds a new RelayCommand around the same private
        /// method. The commands carry no can-execute state of their own.
        /// </summary>
        public RelayCommand RequestSignatureCmd => new RelayCommand(requestSignature);

        public RelayCommand CancelSignatureCmd => new RelayCommand(cancelSignatureAction);

        /// <summary>
        /// The bool parameter decides whether the selected signee is cleared when the popup closes.
        /// </summary>
        public RelayCommand<bool> CloseSignatureRequestPopupCmd => new RelayCommand<bool>(closeSignaturePopup);

        public RelayCommand AcceptSignatureCmd => new RelayCommand(acceptSignature);

        public RelayCommand RequestSignatureAgainCmd => new RelayCommand(requestSignatureAgain);

        /// <summary>
        /// The string parameter is matched against method names in selectSignatureMethod.
        /// </summary>
        public RelayCommand<string> SelectSignatureMethodCmd => new RelayCommand<string>(selectSignatureMethod);

        public RelayCommand CancelBackCmd => new RelayCommand(cancelBack);

        public RelayCommand ReviewLaterCmd => new RelayCommand(reviewLater);

        public bool ShowAddress => false;

        #region Events

        /// <summary>
        /// Only opens a confirmation. The primary button runs cancelSignatureRequest, and the
        /// secondary button just dismisses the modal.
        /// </summary>
        private void cancelSignatureAction()
        {
            showTwoButtonModal(CancelRequestLabel, CancelConfirmLabel, CancelRequestLabel, GoBackLabel, cancelSignatureRequest);
        }

        /// <summary>
        /// Offline, it only stops waiting locally for the remote-meeting capture and makes no
        /// server call. Online, a false result from the helper's cancel sets Fail and returns,
        /// leaving the popup open. On either successful path the popup closes, and the signee is
        /// cleared only when not in review.
        /// </summary>
        private async void cancelSignatureRequest()
        {
            if (!IsInternetConnected())
            {
                _vmRemoteSignature.StopWaitingForSignature(SignatureCaptureMethod.RemoteMeeting);
            }
            else if (!await _vmRemoteSignature.CancelSignatureCapture())
            {
                onFailSignatureCapture();
                return;
            }
            closeSignaturePopup(!IsSignatureReview);
        }

        /// <summary>
        /// Connectivity is required before anything happens. On success it declines the request on
        /// the server by uuid, clears the captured signature and lets the call report drop its
        /// async signing. RefreshUI then interprets the returned server status as a Cancel action.
        /// A failed or null response only shows the try-again modal.
        /// </summary>
        private async void cancelAsyncSignatureRequest()
        {
            if (!IsInternetConnected())
            {
                ShowErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
                return;
            }
            var response = await _vmRemoteSignature.UpdateSignatureRequest(VMCallReport.Call.signature_request_uuid__v, VMRemoteSignature.UpdateSignatureRequestStatus.Declined);
            if (response?.IsSuccess == true)
            {
                _vmRemoteSignature.ClearSignature();
                VMCallReport.CancelAsyncSignRemote();
                RefreshUI(SignatureUtils.ParseStringToEnum(response?.SignatureStatus), ActionType.Cancel);
            }
            else
            {
                ShowTryAgainError();
            }
        }

        /// <summary>
        /// Resetting to None re-enables editing and blanks both status texts, which hides the
        /// waiting state.
        /// </summary>
        private void closeSignaturePopup(bool clearSignee)
        {
            if (clearSignee)
            {
                _vmRemoteSignature.ClearSignee();
            }
            IsRequestActive = false;
            SignatureStatus = SignatureCaptureStatus.None;
        }

        /// <summary>
        /// Validation comes first, and an invalid signature shows the tablet's invalid-signature
        /// modal. For an async review, a connection and a true result from the banner's
        /// TryAcceptSignature are both required before stamping. Any other case goes straight to
        /// stampFields.
        /// </summary>
        private async void acceptSignature()
        {
            if (!_vmRemoteSignature.ValidateSignature())
            {
                ShowErrorModal(MessageManager.getMessageCatalogWithDefault(MSG_TABLET_INVALID_SIGNATURE, MSG_CAT_TABLET, MSG_DEF_TABLET_INVALID_SIGNATURE),
                    MessageManager.getMessageCatalogWithDefault(MSG_TABLET_INVALID_SIGNATURE2, MSG_CAT_TABLET, MSG_DEF_TABLET_INVALID_SIGNATURE2));
                return;
            }

            if (IsReviewingAsyncSignature)
            {
                if (!IsInternetConnected())
                {
                    ShowErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
                    return;
                }
                else if (!await VmCallAsyncSignatureRequestBanner.TryAcceptSignature(this, this.VMCallReport))
                {
                    return; 
                }     
            }

            stampFields();
        }

        /// <summary>
        /// The disclaimer is written only when non-empty, so an existing call disclaimer survives
        /// an empty page value. The display name is stamped only when the metadata defines that
        /// field on both the account and the call object.
        /// </summary>
        private void stampFields()
        {
            if (!string.IsNullOrEmpty(Disclaimer)) this.VMCallReport.Call.disclaimer__v = Disclaimer;
            Field accountObjectSigPageDisplayNameField = _metadataProvider.GetObjectField("signature_page_display_name__v", "account__v", true);
            Field callObjectSigPageDisplayNameField = _metadataProvider.GetObjectField("signature_page_display_name__v", "call2__v", true);
            if (accountObjectSigPageDisplayNameField != null && callObjectSigPageDisplayNameField != null) this.VMCallReport.Call.signature_page_display_name__v = SigneeName;
            // The ship-to address is replaced only when the page's address has an id that differs
            // from the call's current ship-to id. An empty id leaves the call untouched.
            if (!string.IsNullOrEmpty(ShipToAddress.id) && !ShipToAddress.id.Equals(VMCallReport.Call.ship_to_address__v))
            {
                this.VMCallReport.ShipToAddress = ShipToAddress;
            }
            // The signature and logo are written to the call before saving, so SignRemote sees the
            // final values.
            this.VMCallReport.Call.signature__v = _vmRemoteSignature.SignatureValue;
            this.VMCallReport.Call.signature_page_image__v = LogoImage;
            // saveSign navigates back to the call only when SignRemote does not throw.
            saveSign();
        }

        /// <summary>
        /// Passes the capture time, the signee's username (empty when there is none) and whether
        /// this was an async review to SignRemote. Navigation goes to the parent call when
        /// ReturnToParentCallAfterSign is set, otherwise to this call. Any exception from either
        /// step is swallowed and the page stays where it is.
        /// </summary>
        private void saveSign()
        {
            try
            {
                VMCallReport.SignRemote(_vmRemoteSignature.SignatureCaptureTimeValue.Value, _vmRemoteSignature.SigneeZoomUser?.username ?? string.Empty, IsReviewingAsyncSignature);
                VMCallReport.NavigationService.Navigate("VCallReportPage", VMCallReport.ReturnToParentCallAfterSign ? VMCallReport.ParentVM : VMCallReport);
            }
            catch (Exception)
            {
                //Do not navigate, something went wrong
            }
        }

        /// <summary>
        /// Records the sign-in id returned by the share-link request on the call. Exceptions are
        /// swallowed, so the caller still goes on to open the share modal.
        /// </summary>
        private void stampAsyncSign(string signinId)
        {
            try
            {
                VMCallReport.StampAsyncSign(signinId);
            }
            catch (Exception)
            {
                //Do not navigate, something went wrong
            }
        }

        /// <summary>
        /// Connectivity is checked first for every path. An async review asks for confirmation
        /// because the captured signature will be lost. Share link without a review re-requests at
        /// once. For a remote meeting, the helper decides between start over, confirm and resend.
        /// Any other result does nothing.
        /// </summary>
        private async void requestSignatureAgain()
        {
            if (!IsInternetConnected())
            {
                ShowErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
                return;
            }

            if (IsReviewingAsyncSignature)
            {
                VmTortenexModalControl = new VmTortenexTwoButtonModalControl(RequestAgainTitleLabel, RequestAgainMsgLabel, RequestAgainLabel, CancelLabel, requestSignatureAgainConfirmed);
                VmTortenexModalControl.IsOpen = true;
            }
            else if (SignatureMethod == SignatureCaptureMethod.AsyncRemoteSignature)
            {
                requestSignatureAgainConfirmed();
            }
            else
            {
                switch (await _vmRemoteSignature.ValidateSignatureRequestAgain())
                {
                    case VMRemoteSignature.ValidateSignatureRequestAgainResult.SigneeLeftMeeting:
                        // Here the primary Start Over button runs back(), which returns to setup
                        // and clears signee and signature rather than sending a new request.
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
        }

        /// <summary>
        /// For share link, ValidateBRC must pass first. The updating flag and Connecting lock the
        /// page. If the client status is Declined, the old request is declined on the server before
        /// a new one is sent. A failed decline unlocks the page and shows the lost-connection
        /// modal.
        /// </summary>
        private async void requestSignatureAgainConfirmed()
        {
            if (SignatureMethod == SignatureCaptureMethod.AsyncRemoteSignature)
            {
                if(_vmRemoteSignature.ValidateBRC(VMCallReport))
                {
                    // update UI
                    _vmRemoteSignature.IsUpdatingSignature = true;
                    SignatureStatus = SignatureCaptureStatus.Connecting;
                    if (VMCallReport.ClientSignatureStatus == CheckForSignatureCaptureResult.SignatureStatus.Declined)
                    {
                        var response = await _vmRemoteSignature.UpdateSignatureRequest(VMCallReport.Call.signature_request_uuid__v, VMRemoteSignature.UpdateSignatureRequestStatus.Declined);
                        if (response?.IsSuccess == true)
                        {
                            ActivityLog.updateActionLog("requestSignatureAgainConfirmed", "call2__v", $"Signature request cancelled Successfully");
                            requestSignature();
                        }
                        else
                        {
                            _vmRemoteSignature.IsUpdatingSignature = false;
                            ActivityLog.updateActionLog("requestSignatureAgainConfirmed", "call2__v", $"Error cancelling existing signature request. Status: {(response?.Status ?? String.Empty)}");
                            ShowErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
                            SignatureStatus = SignatureCaptureStatus.None;
                        }
                    }
                    else
                    {
                        requestSignature();
                    }
                }
                else //license verification has failed
                {
                    // Non-empty record errors are joined into the message, and the list is cleared
                    // so the same names do not reappear next time. The modal's primary button
                    // cancels the async request through cancelAsyncSignatureRequest.
                    var errorAccounts = string.Empty;
                    if(VMCallReport.RecordErrors != null && VMCallReport.RecordErrors.Count() > 0)
                    {
                        errorAccounts = string.Join(", ", VMCallReport.RecordErrors.Where(x => !string.IsNullOrEmpty(x)));
                        VMCallReport.RecordErrors.Clear();
                    }

                    showTwoButtonModal(_licenseErrorTitleLabel, string.Format(_licenseErrorTextLabel, errorAccounts), CancelRequestLabel, GoBackLabel, cancelAsyncSignatureRequest);
                }
            }
            else
            {
                // For the other methods, the old signature is cleared before the new request so a
                // stale capture cannot be accepted.
                _vmRemoteSignature.ClearSignature();
                requestSignature();
            }
        }

        /// <summary>
        /// Face to face navigates to the capture page with this view model. Each remote method
        /// needs a connection, sets Connecting and starts its async work without awaiting it. The
        /// catch only logs failures from navigation, the connection check or the status change. The
        /// called methods are async void, so their own exceptions never reach it.
        /// </summary>
        public async void requestSignature()
        {
            try
            {
                switch (SignatureMethod)
                {
                    case SignatureCaptureMethod.FaceToFace:
                        VMCallReport.NavigationService.Navigate("CallSignaturePage", this);
                        break;
                    case SignatureCaptureMethod.RemoteMeeting:
                        if (!IsInternetConnected())
                        {
                            ShowErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
                            return;
                        }
                        SignatureStatus = SignatureCaptureStatus.Connecting;
                        remoteMeetingSignatureRequest();
                        break;
                    case SignatureCaptureMethod.AsyncRemoteSignature:
                        if (!IsInternetConnected())
                        {
                            ShowErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
                            return;
                        }
                        SignatureStatus = SignatureCaptureStatus.Connecting;
                        asyncSignatureRequest();
                        break;
                }
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog("requestSignature", "call2__v", $"{ex.Message} \n {ex.StackTrace}");                
            }
        }

        /// <summary>
        /// A failed channel creation shows the failure modal, logs it and unlocks the page. On
        /// success, the handler is removed and then re-added, so repeated requests keep one
        /// subscription. The outcome then arrives in asyncSignatureChannelCreated.
        /// </summary>
        private async void asyncSignatureRequest()
        {
            if (!(await _vmRemoteSignature.CreateAsyncSignatureRequestChannel(VMCallReport?.Call)))
            {
                ShowRequestFailedError();
                ActivityLog.updateActionLog("asyncSignatureRequest", "call2__v", "Error creating async signature request channel");
                SignatureStatus = SignatureCaptureStatus.None;
            }
            else
            {
                _vmRemoteSignature.AsyncSignatureChannelCreationFinished -= asyncSignatureChannelCreated;
                _vmRemoteSignature.AsyncSignatureChannelCreationFinished += asyncSignatureChannelCreated;
                _vmRemoteSignature.WaitForAsyncChannelCreation();
            }
        }

        /// <summary>
        /// Fetches the meeting attendees and validates them. A valid, signable call goes to
        /// sendSignatureRequest with the chosen signee's id. Every other outcome unlocks the page
        /// with status None, and the multiple-attendee case opens a picker whose choice goes to
        /// signeeSelected.
        /// </summary>
        private async void remoteMeetingSignatureRequest()
        {
            GetRemoteSignatureAttendeesResult attendeeZoomUsers = await _vmRemoteSignature.GetRemoteSignatureAttendees();
            if (_vmRemoteSignature.ValidateSignatureRequestAttendees(attendeeZoomUsers) == VMRemoteSignature.ValidateAttendeesResult.Valid)
            {
                // If the call is not signable, the status is reset to None.
                if (_vmRemoteSignature.ValidateCallSignable(VMCallReport?.Call))
                {
                    sendSignatureRequest(_vmRemoteSignature.GetSigneeZoomUserId(attendeeZoomUsers));
                }
                else
                {
                    SignatureStatus = SignatureCaptureStatus.None;
                }
            }
            else
            {
                // The attendees are validated a second time to choose the modal. An unlisted
                // result shows no modal but still resets the status.
                switch (_vmRemoteSignature.ValidateSignatureRequestAttendees(attendeeZoomUsers))
                {
                    case VMRemoteSignature.ValidateAttendeesResult.NoAttendees:
                        ShowErrorModal(_signatureMethodUnavailableTitleLabel, _signatureMethodUnavailableLabel);
                        break;
                    case VMRemoteSignature.ValidateAttendeesResult.MultipleAttendees:
                        VmTortenexModalControl = await _vmRemoteSignature.GetMultiAttendeeModal(attendeeZoomUsers, CancelLabel, signeeSelected);
                        if (VmTortenexModalControl != null)
                        {
                            VmTortenexModalControl.IsOpen = true;
                        }
                        break;
                    case VMRemoteSignature.ValidateAttendeesResult.AttendeeCantSign:
                        ShowErrorModal(_signatureRequestFailedLabel, _signeeCannotReceiveSignatureLabel);
                        break;
                }
                SignatureStatus = SignatureCaptureStatus.None;
            }
        }

        /// <summary>
        /// Performs the attendee checks locally. Null or empty means unavailable, more than one
        /// opens the picker, and a single attendee whose SupportedSigninTypes lacks "SAMPLE" cannot
        /// receive the page. Each failure resets the status to None and returns false.
        /// </summary>
        private async Task<bool> validateSignatureRequestAttendees(GetRemoteSignatureAttendeesResult attendeeZoomUsers)
        {
            if (attendeeZoomUsers?.Attendees == null || attendeeZoomUsers.Attendees.Count() == 0)
            {
                ShowErrorModal(_signatureMethodUnavailableTitleLabel, _signatureMethodUnavailableLabel);
                SignatureStatus = SignatureCaptureStatus.None;
                return false;
            }
            else if (attendeeZoomUsers.Attendees.Count() > 1)
            {
                VmTortenexModalControl = await _vmRemoteSignature.GetMultiAttendeeModal(attendeeZoomUsers, CancelLabel, signeeSelected);
                if (VmTortenexModalControl != null)
                {
                    VmTortenexModalControl.IsOpen = true;
                }
                SignatureStatus = SignatureCaptureStatus.None;
                return false;
            }
            else if (attendeeZoomUsers.Attendees.Count() == 1 && !attendeeZoomUsers.Attendees.FirstOrDefault().SupportedSigninTypes.Contains("SAMPLE"))
            {
                ShowErrorModal(_signatureRequestFailedLabel, _signeeCannotReceiveSignatureLabel);
                SignatureStatus = SignatureCaptureStatus.None;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Connectivity is re-checked here because the picker path reaches this method later.
        /// Setting IsRequestActive and InProgress opens the waiting popup and locks editing.
        /// License fields are set on the entity before the request is built. A false result sets
        /// Fail. Otherwise the handler is attached once and the helper's wait timer starts.
        /// </summary>
        private async void sendSignatureRequest(string attendeeZoomUserId)
        {
            if (!IsInternetConnected())
            {
                ShowErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
                SignatureStatus = SignatureCaptureStatus.None;
                return;
            }
            IsRequestActive = true;
            SignatureStatus = SignatureCaptureStatus.InProgress;
            await _vmRemoteSignature.SetSignee(attendeeZoomUserId);

            VMCallReport.Entity.SetLicenseFields();

            if (!(await _vmRemoteSignature.RequestSignature(attendeeZoomUserId, SigneeName, VMCallReport.Account, VMCallReport.Call,
                VMCallReport.ShipToAddress, VMCallReport.ShipToLocation?.DisplayName, CallAddress, VMCallReport.CallLocation?.DisplayName,
                VMCallReport.CallBRCSamples, Disclaimer, LogoImage, _vmRemoteSignature.IncludeLicenseInSignatureRequest(VMCallReport), _vmRemoteSignature.IncludeBusinessLocation(getShowBusinessLocation(VMCallReport)), ShowTDDDShipToAddressDistributor, _vmRemoteSignature.HasDea(VMCallReport), _vmRemoteSignature.HasCds(VMCallReport))))
            {
                onFailSignatureCapture();
            }
            else
            {
                _vmRemoteSignature.SignatureCaptureFinished -= signatureCaptureFinished;
                _vmRemoteSignature.SignatureCaptureFinished += signatureCaptureFinished;
                _vmRemoteSignature.WaitForSignatureCaptureTimer();
            }
        }

        /// <summary>
        /// The current modal closes first. On success, the signature goes to
        /// onSuccessSignatureCapture. LostInternet returns early, which keeps both the status and
        /// the subscription so a later event can still finish the capture. Declined and every other
        /// error clear the signee unless in review, then set Fail. Every path except LostInternet
        /// detaches the handler at the end.
        /// </summary>
        private void signatureCaptureFinished(object sender, SignatureCapturedEventArgs e)
        {
            closeModal();
            if (SignatureCapturedEventArgs.SignatureStatus.Success == e.Status)
            {
                onSuccessSignatureCapture();
            }
            else
            {
                switch (e.Error)
                {
                    case SignatureCapturedEventArgs.SignatureError.LostInternet:
                        //Do not proceed, it has to retry
                        return;
                    case SignatureCapturedEventArgs.SignatureError.Declined:
                        //Keep signee for New signature (Start Over)
                        break;
                }
                if (!IsSignatureReview)
                {
                    _vmRemoteSignature.ClearSignee();
                }
                onFailSignatureCapture();
            }
            _vmRemoteSignature.SignatureCaptureFinished -= signatureCaptureFinished;
        }

        /// <summary>
        /// On Created, a previously sent request is cancelled first, and a failed cancel stops with
        /// the try-again modal. A successful send clears the old capture, records the sign-in id,
        /// marks the request as sent and opens the share modal. The handler is not detached here,
        /// so later channel events still arrive.
        /// </summary>
        private async void asyncSignatureChannelCreated(object sender, AsyncSignatureChannelCreationEventArgs e)
        {
            try
            {
                if (e.Status == CheckAsyncChannelStatusResult.ChannelStatus.Created)
                {
                    ActivityLog.updateActionLog("asyncSignatureChannelCreated", "call2__v", $"Channel created");
                    
                    if (_isAsyncSignatureRequestSent)
                    {
                        if (!((await sendRequestTocancelExistingSignatureRequest())?.IsSuccess ?? false))
                        {
                            ShowTryAgainError();
                            SignatureStatus = SignatureCaptureStatus.None;
                            return;
                        }
                    }
                    
                    var response = await sendAsyncSignatureRequest();
                    
                    if (response?.IsSuccess == true)
                    {
                        _vmRemoteSignature.ClearSignature();
                        _vmRemoteSignature.IsUpdatingSignature = false;

                        stampAsyncSign(response.SigninId);
                        _isAsyncSignatureRequestSent = true;
                        showShareModal();
                    }
                    else
                    {     
                        ShowRequestFailedError();
                        ActivityLog.updateActionLog("asyncSignatureChannelCreated", "call2__v", "Error sending async signature request");
                        SignatureStatus = SignatureCaptureStatus.None;
                    }
                }
                else
                {
                    // Every non-created outcome ends with status None, whether or not a modal was
                    // shown.
                    if (SignatureCapturedEventArgs.SignatureError.LostInternet == e.Error)
                    {
                        // A lost connection is reported only after the offline banner has been up
                        // longer than the timeout. Example: lost 45 seconds ago gives no modal,
                        // while lost 65 seconds ago stops the wait and shows the lost-connection
                        // modal.
                        if (_internetLostTime != null && (DateTime.Now - _internetLostTime.Value).TotalSeconds > _internetLostTimeout)
                        {
                            _vmRemoteSignature.StopWaitingForSignature(SignatureCaptureMethod.AsyncRemoteSignature);
                            ActivityLog.updateActionLog("asyncSignatureChannelCreated", "call2__v", $"Error creating async signature channel, lost internet connection, status: {e.Status}");
                            ShowErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
                        }
                    }
                    else
                    {
                        ActivityLog.updateActionLog("asyncSignatureChannelCreated", "call2__v", $"Error creating async signature channel, status: {e.Status}");
                        ShowRequestFailedError();
                    }
                    SignatureStatus = SignatureCaptureStatus.None;
                }
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog("asyncSignatureChannelCreated", "call2__v", $"{ex.Message} \n {ex.StackTrace}");
                return;
            }
        }

        /// <summary>
        /// Marks the call's current request uuid as Cancelled on the server and logs the outcome
        /// under the sendAsyncSignatureRequest action name. It serves both the pre-send cancel and
        /// the 409 retry path.
        /// </summary>
        private async Task<UpdateSignatureResult> sendRequestTocancelExistingSignatureRequest()
        {
            ActivityLog.updateActionLog("sendAsyncSignatureRequest", "call2__v", $"Updating existing signature request status to cancelled");
            var response = await _vmRemoteSignature.UpdateSignatureRequest(VMCallReport?.Call?.signature_request_uuid__v, VMRemoteSignature.UpdateSignatureRequestStatus.Cancelled);
            // A null response is logged as a failure and returned as it is; callers treat null as
            // failure.
            if (response?.IsSuccess == true)
            {
                ActivityLog.updateActionLog("sendAsyncSignatureRequest", "call2__v", $"Signature request cancelled Successfully");
            }
            else
            {
                ActivityLog.updateActionLog("sendAsyncSignatureRequest", "call2__v", $"Error cancelling existing signature request. Status: {(response?.Status ?? String.Empty)}");
            }
            return response;
        }

        /// <summary>
        /// License fields are set before every attempt. Success returns the response. A "409"
        /// status cancels the existing request and, if that succeeds, retries the whole method
        /// recursively. Every other failure, a failed cancel or an exception returns null. A null
        /// response also ends in the catch, because reading IsSuccess throws.
        /// </summary>
        private async Task<RequestSignatureResult> sendAsyncSignatureRequest()
        {
            try
            {
                VMCallReport.Entity.SetLicenseFields();
                
                var requestResponse = (await _vmRemoteSignature.RequestAsyncSignature(SigneeName, VMCallReport.Account, VMCallReport.Call,
                    VMCallReport.ShipToAddress, VMCallReport.ShipToLocation?.DisplayName, CallAddress, VMCallReport.CallLocation?.DisplayName,
                    VMCallReport.CallBRCSamples, Disclaimer, LogoImage, _vmRemoteSignature.IncludeLicenseInSignatureRequest(VMCallReport), _vmRemoteSignature.IncludeBusinessLocation(getShowBusinessLocation(VMCallReport)), ShowTDDDShipToAddressDistributor, _vmRemoteSignature.HasDea(VMCallReport), _vmRemoteSignature.HasCds(VMCallReport)));

                if (!requestResponse.IsSuccess)
                {
                    if (!string.IsNullOrEmpty(requestResponse.StatusCodeInt))
                    {
                        ActivityLog.updateActionLog("sendAsyncSignatureRequest", "call2__v", $"Error sending async signature request: error code: {requestResponse.StatusCodeInt}");
                        // The status code is compared as a string, so only the exact text "409"
                        // triggers the cancel-and-retry path.
                        if ("409".Equals(requestResponse.StatusCodeInt))
                        {
                            //Conflict, a request is in progress, cancel any request in progress
                            var cancelSignatureResult = await sendRequestTocancelExistingSignatureRequest();
                            
                            return (cancelSignatureResult?.IsSuccess ?? false) ? await sendAsyncSignatureRequest() : null;
                        }
                    }
                } else
                {
                    return requestResponse;
                }
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog("sendAsyncSignatureRequest", "call2__v", $"{ex.Message} \n {ex.StackTrace}");
            }
            
            return null;
        }

        /// <summary>
        /// Fail locks editing and makes SigneeStatus show the unable-to-retrieve text.
        /// </summary>
        private void onFailSignatureCapture()
        {
            SignatureStatus = SignatureCaptureStatus.Fail;
        }

        /// <summary>
        /// Shows the captured state for two seconds before switching to review. Rendering happens
        /// before the popup closes. closeSignaturePopup(false) then keeps the signee for the review
        /// screen and resets the status to None.
        /// </summary>
        private async void onSuccessSignatureCapture()
        {
            SignatureStatus = SignatureCaptureStatus.Success;
            await Task.Delay(2000);
            IsSignatureReview = true;
            _vmRemoteSignature.RenderSignature();
            closeSignaturePopup(false);
        }

        /// <summary>
        /// Unknown or empty strings are ignored. A recognised one can still be dropped by the
        /// SignatureMethod setter while editing is locked.
        /// </summary>
        private void selectSignatureMethod(string selection)
        {
            if (string.IsNullOrEmpty(selection))
            {
                return;
            }
            switch (selection)
            {
                case "FaceToFace":
                    SignatureMethod = SignatureCaptureMethod.FaceToFace;
                    break;
                case "RemoteMeeting":
                    SignatureMethod = SignatureCaptureMethod.RemoteMeeting;
                    break;
                case "AsyncRemoteSignature":
                    SignatureMethod = SignatureCaptureMethod.AsyncRemoteSignature;
                    break;
            }
        }

        /// <summary>
        /// A null selection, such as dismissing the picker, does nothing. If the chosen attendee
        /// has left the meeting, the popup opens in the Fail state instead of sending a request.
        /// </summary>
        private async void signeeSelected(TortenexModalMultiOptionItem selectedItem)
        {
            if (selectedItem?.Value != null)
            {
                if (!(await _vmRemoteSignature.IsAttendeeInMeeting(selectedItem.Value)))
                {
                    IsRequestActive = true;
                    onFailSignatureCapture();
                    return;
                }
                sendSignatureRequest(selectedItem.Value);
            }
        }

        /// <summary>
        /// The call's async banner, if there is one, refreshes its status before navigating, so the
        /// call page shows the current request state.
        /// </summary>
        private void reviewLater()
        {
            VMCallReport.CallAsyncSignatureBanner?.UpdateSignatureStatus();
            navigateBackToCall();
        }

        /// <summary>
        /// In review without a captured signature, back() runs at once. An async review needs a
        /// connection and then confirms with cancelAsyncSignature. Any other review warns that the
        /// signature will be lost, and Go Anyway runs back(). Outside review, the call's original
        /// values are restored before navigating back.
        /// </summary>
        private void cancelBack()
        {
            if (IsSignatureReview)
            {
                if (!_vmRemoteSignature.IsSignatureCaptured)
                {
                    back();
                    return;
                }
                if (IsReviewingAsyncSignature)
                {
                    //Offline → require connectivity
                    if (!IsInternetConnected())
                    {
                        ShowErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
                        return;
                    }

                    VmTortenexModalControl = new VmTortenexTwoButtonModalControl(_warningLabel, _cancelSignatureLostLabel, _cancelSignatureLabel, GoBackLabel, cancelAsyncSignature);
                    VmTortenexModalControl.IsOpen = true;
                    return;
                }

                VmTortenexModalControl = new VmTortenexTwoButtonModalControl(_warningLabel, _backSignatureLostLabel, _goAnywayLabel, CancelLabel, back);
                VmTortenexModalControl.IsOpen = true;
                return;
            }

            RestoreOriginalValues();
            navigateBackToCall();
        }
        
        /// <summary>
        /// Only hides the share selection modal and leaves the instance in place. The lazy getter
        /// means the property always has a value here.
        /// </summary>
        private void closehareLinkModal()
        {
           
                if (VmShareLinkModalControl != null)
                {
                    
                    VmShareLinkModalControl.IsOpen = false;

                }
        }

        /// <summary>
        /// Shared by the share selection modal and the QR modal as their finish callback. It builds
        /// a sent-message record with the short and long links, user id and channel id. A failed
        /// save is only logged. Any exception is logged and skips the close and navigation.
        /// </summary>
        private void onSharelinkFinished(string sentVia)
        {
            try
            {
                ActivityLog.updateActionLog(nameof(onSharelinkFinished), "call2__v", $"Sharelink finished, link copied using: {sentVia}");
                var messageRecord = _vmRemoteSignature.CreateSentMessageRecord(VMCallReport?.Account, VMCallReport?.Call, _vmRemoteSignature.GetShortShareLinkUrl(), _vmRemoteSignature.GetLongShareLinkUrl(), sentVia, VMCallReport?.User?.id, _vmRemoteSignature.GetChannelId());
                if (!_vmRemoteSignature.SaveSentMessageRecord(messageRecord))
                {
                    ActivityLog.updateActionLog(nameof(onSharelinkFinished), "call2__v", $"Error creating Sent Message record");
                }
                closehareLinkModal();
                navigateBackToCall();
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog(nameof(onSharelinkFinished), "call2__v", $"{ex.Message} \n {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Order of preference: the saved return state when returning to a parent call, then the
        /// original call report view model, then the parent or current call report depending on
        /// ReturnToParentCallAfterSign.
        /// </summary>
        private void navigateBackToCall()
        {
            if (VMCallReport.ReturnState != null && VMCallReport.ReturnToParentcall)
            {
                VMCallReport.NavigationService.NavigateTo(VMCallReport.ReturnState);
            }
            else if (OriginalVMCallReport != null)
            {
                VMCallReport.NavigationService.Navigate("VCallReportPage", OriginalVMCallReport);
            }
            else
            {
                VMCallReport.NavigationService.Navigate("VCallReportPage", VMCallReport.ReturnToParentCallAfterSign ? VMCallReport.ParentVM : VMCallReport);
            }
        }

        /// <summary>
        /// Leaves review and clears signee and signature, so the page returns to setup. It does not
        /// navigate.
        /// </summary>
        private void back()
        {
            IsSignatureReview = false;
            _vmRemoteSignature.ClearSignee();
            _vmRemoteSignature.ClearSignature();
        }

        /// <summary>
        /// A progress modal covers the banner's TryCancelSignature. The finally block closes it on
        /// success and on exception alike.
        /// </summary>
        private async void cancelAsyncSignature()
        {
            try
            {
                VmTortenexProgressModalControl = new VMTortenexProgressModalControl(_cancelSignatureRequestLabel, _contactingServerLabel) { IsOpen = true };
                await VmCallAsyncSignatureRequestBanner.TryCancelSignature(this, VMCallReport, VMCallReport.ReturnToParentCallAfterSign ? VMCallReport.ParentVM : VMCallReport);
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog("cancelAsyncSignature", "call2__v", $"Exception: {ex.ToString()}");
            }
            finally
            {
                VmTortenexProgressModalControl.IsOpen = false;
            }
        }

        /// <summary>
        /// Runs when the share modal is cancelled. It reads the request's current server status by
        /// uuid and hands it to the banner's cancel handling. The sent flag is reset only on
        /// success. On an exception, the progress modal is closed and the try-again modal shown.
        /// </summary>
        private async void CancelSignatureWithNoConfirmation()
        {
            try
            {
                var uuId = VMCallReport.Call.signature_request_uuid__v;
                var status = await VMCallReport.VmRemoteSignature!.Value.CheckForAsyncSignatureCapture(uuId);
                await VmCallAsyncSignatureRequestBanner.CancelConfirmationAction(this, VMCallReport, VMCallReport.ReturnToParentCallAfterSign ? VMCallReport.ParentVM : VMCallReport, uuId, status, false);
                _isAsyncSignatureRequestSent = false; //Reset since the share link modal was closed
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog(nameof(CancelSignatureWithNoConfirmation), "call2__v", $"Exception: {ex}");
                closeProgressModal();
                ShowTryAgainError();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Maps the server status returned after a user action to a modal. Expired and Error show
        /// the out-of-date sync message for Cancel, RequestAgain or Accept. Signed shows it only
        /// for Cancel or RequestAgain. Cancelled and ReadyForUser clear the async request and show
        /// the canceled modal. Declined does the same for Cancel or RequestAgain only. Any other
        /// status or action shows nothing.
        /// </summary>
        private void RefreshUI(CheckForSignatureCaptureResult.SignatureStatus status, ActionType actionType)
        {
            switch (status)
            {
                case CheckForSignatureCaptureResult.SignatureStatus.Expired:
                    if(actionType == ActionType.Cancel || actionType == ActionType.RequestAgain || actionType == ActionType.Accept)
                    {
                        OpenSingleButtonModal(string.Empty, _errorSyncSignatureRequestLabel, _okLabel);
                    }
                    break;
                case CheckForSignatureCaptureResult.SignatureStatus.Cancelled:
                    if (actionType == ActionType.Cancel || actionType == ActionType.RequestAgain || actionType == ActionType.Accept)
                    {
                        VMCallReport.ClearAsyncSignatureRequest();
                        OpenSingleButtonModal(_signatureRequestCanceledTitleLabel, _signatureRequestCanceledTextLabel, _okLabel);
                        // Navigation happens right after the modal opens, without waiting for the
                        // OK button.
                        VMCallReport.NavigationService.Navigate("VCallReportPage", VMCallReport);
                    }
                    break;
                case CheckForSignatureCaptureResult.SignatureStatus.Error:
                    if (actionType == ActionType.Cancel || actionType == ActionType.RequestAgain || actionType == ActionType.Accept)
                    {
                        OpenSingleButtonModal(string.Empty, _errorSyncSignatureRequestLabel, _okLabel);
                    }
                    break;
                case CheckForSignatureCaptureResult.SignatureStatus.ReadyForUser:
                    if(actionType == ActionType.Cancel || actionType == ActionType.RequestAgain || actionType == ActionType.Accept)
                    {
                        VMCallReport.ClearAsyncSignatureRequest();
                        // Unlike the Cancelled case, here navigation waits until the user presses
                        // OK.
                        OpenSingleButtonModal(_signatureRequestCanceledTitleLabel, _signatureRequestCanceledTextLabel, _okLabel, () => 
                        {
                            VMCallReport.NavigationService.Navigate("VCallReportPage", VMCallReport);
                        });
                    }
                    break;
                case CheckForSignatureCaptureResult.SignatureStatus.Declined:
                    if (actionType == ActionType.Cancel || actionType == ActionType.RequestAgain)
                    {
                        VMCallReport.ClearAsyncSignatureRequest();
                        OpenSingleButtonModal(_signatureRequestCanceledTitleLabel, _signatureRequestCanceledTextLabel, _okLabel);
                        VMCallReport.NavigationService.Navigate("VCallReportPage", VMCallReport);
                    }
                    break;
                case CheckForSignatureCaptureResult.SignatureStatus.Signed:
                    if (actionType == ActionType.Cancel || actionType == ActionType.RequestAgain)
                    {
                        OpenSingleButtonModal(string.Empty, _errorSyncSignatureRequestLabel, _okLabel);
                    }
                    break;
            }
        }

        /// <summary>
        /// A null action is replaced with an empty delegate, so the button always has a handler to
        /// call.
        /// </summary>
        private void OpenSingleButtonModal(string title, string body, string primaryBtnText, PrimaryActionDelegate primaryAction = null)
        {
            VmTortenexModalControl = new VmTortenexSingleButtonModalControl(title, body, primaryBtnText, primaryAction ?? delegate { }) { IsOpen = true };
        }

        /// <summary>
        /// The service is started here and stopped in Dispose. Each subscription removes the
        /// handler before adding it, so it is attached only once. In child call mode, the page
        /// listens to the parent view model's property changes instead of the call's own.
        /// </summary>
        private void initConnectionChecks()
        {
            _internetConnectionCheckService = new InternetConnectionCheckService();
            _internetConnectionCheckService.NetworkStatusChanged -= networkStatusChanged;
            _internetConnectionCheckService.NetworkStatusChanged += networkStatusChanged;
            _internetConnectionCheckService.Start();

            if (VMCallReport.IsChildCallMode && VMCallReport.ParentVM != null)
            {
                VMCallReport.ParentVM.PropertyChanged -= VMCallReport_PropertyChanged;
                VMCallReport.ParentVM.PropertyChanged += VMCallReport_PropertyChanged;
            }
            else
            {
                VMCallReport.PropertyChanged -= VMCallReport_PropertyChanged;
                VMCallReport.PropertyChanged += VMCallReport_PropertyChanged;
            }
        }

        private void networkStatusChanged(object sender, NetworkStatusChangedEventArgs e)
        {
            handleInternetChange();
        }

        /// <summary>
        /// Only changes to IsRemoteMeetingActive are acted on. Exceptions are logged and not
        /// rethrown into the notifying object.
        /// </summary>
        private void VMCallReport_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (nameof(VMCallReport.IsRemoteMeetingActive).Equals(e.PropertyName))
                {
                    handleRemoteMeetingChange();
                } 
            }
            catch (Exception ex)
            {
               ActivityLog.updateActionLog(nameof(VMCallReport_PropertyChanged), "call2__v", $"{ex.Message} \n {ex.StackTrace}");
               return;
            }
        }

        /// <summary>
        /// Offline, the helper is told, and the first event opens the banner and records the loss
        /// time. A later offline event past the timeout fails a request that is still InProgress.
        /// Online, the helper is told, and the banner is closed with the loss time cleared.
        /// </summary>
        private async void handleInternetChange()
        {
            try
            {
                if (!IsInternetConnected())
                {
                    _vmRemoteSignature.OnInternetConnectionChange(false);

                    if (_redPillPopup == null)
                    {
                        // The popup and time are assigned inside the queued UI action, so both
                        // stay null until that action runs.
                        ThreadingUtil.RunOnUILow(() =>
                        {
                            _redPillPopup = new SeltaVo.View.Controls.ErrorRedPillPopup(_connectionLostLabel, null);
                            _redPillPopup.Open();
                            _internetLostTime = DateTime.Now;
                            ActivityLog.updateActionLog(nameof(handleInternetChange), "call2__v", $"Internet connection lost at: {_internetLostTime}");
                        });
                    }
                    else if (_internetLostTime != null)
                    {
                        // Only an in-progress request is failed, so repeated offline events do not
                        // stop the wait and fail the request more than once.
                        if ((DateTime.Now - _internetLostTime.Value).TotalSeconds > _internetLostTimeout && SignatureStatus == SignatureCaptureStatus.InProgress)
                        {
                            ThreadingUtil.RunOnUILow(() =>
                            {
                                _vmRemoteSignature.StopWaitingForSignature(SignatureCaptureMethod.RemoteMeeting);
                            });
                            onFailSignatureCapture();
                        }
                    }
                }
                else
                {
                    _vmRemoteSignature.OnInternetConnectionChange(true);

                    if (_redPillPopup != null)
                    {
                        ThreadingUtil.RunOnUILow(() => 
                        {
                            _redPillPopup.Close();
                            _redPillPopup = null;
                            _internetLostTime = null;
                            ActivityLog.updateActionLog(nameof(handleInternetChange), "call2__v", $"Internet connection restored at: {DateTime.Now}");
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog(nameof(handleInternetChange), "call2__v", $"{ex.Message} \n {ex.StackTrace}");
            }
        }

        /// <summary>
        /// When the meeting ends, remote meeting is disabled and the method falls back to face to
        /// face. An open request popup is stopped and closed, clearing the signee unless in review.
        /// When the meeting becomes active again, the option is re-enabled only if it had been
        /// disabled. The visible flag is never changed here.
        /// </summary>
        private void handleRemoteMeetingChange()
        {
            if (!isRemoteMeetingActive())
            {
                _isRemoteMeetingEnabled = false;
                RaisePropertyChanged(nameof(IsRemoteMeetingEnabled));
                // The setter drops this while editing is locked. Example: during InProgress the
                // method stays RemoteMeeting, and the popup is then closed below, which resets the
                // status.
                SignatureMethod = SignatureCaptureMethod.FaceToFace;
                if (IsRequestActive)
                {
                    _vmRemoteSignature.StopWaitingForSignature(SignatureCaptureMethod.RemoteMeeting);
                    closeSignaturePopup(!IsSignatureReview);
                }
            }
            else if (!_isRemoteMeetingEnabled)
            {
                _isRemoteMeetingEnabled = true;
                RaisePropertyChanged(nameof(IsRemoteMeetingEnabled));
            }
        }

        /// <summary>
        /// Each call asks the service for a fresh check rather than using a cached value from the
        /// network events.
        /// </summary>
        private bool IsInternetConnected()
        {
            return _internetConnectionCheckService.CheckInternet();
        }

        private bool isRemoteMeetingActive()
        {
            return SignatureUtils.IsRemoteMeetingActive(VMCallReport);
        }

        /// <summary>
        /// Both call report subscriptions are removed regardless of mode, which is harmless for the
        /// one never attached. The helper is disposed, the connection service stopped and the
        /// banner closed. An exception is logged and skips the steps after it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (VMCallReport != null)
                {
                    VMCallReport.PropertyChanged -= VMCallReport_PropertyChanged;
                    if (VMCallReport.ParentVM != null)
                    {
                        VMCallReport.ParentVM.PropertyChanged -= VMCallReport_PropertyChanged;
                    }
                }
                if (_vmRemoteSignature != null)
                {
                    _vmRemoteSignature.AsyncSignatureChannelCreationFinished -= asyncSignatureChannelCreated;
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
                ActivityLog.updateActionLog("Dispose", "call2__v", $"{ex.Message} \n {ex.StackTrace}");
                return;
            }
        }

        #endregion

        #region Modals Methods
        /// <summary>
        /// When no button text is given, the button uses the catalog's OK text.
        /// </summary>
        private void ShowErrorModal(string title, string body, string primaryBtnText = null)
        {
            VmTortenexModalControl = new VmTortenexSingleButtonModalControl(title, body, primaryBtnText ?? MessageManager.getMessageCatalogWithDefault(MSG_COMMON_OK, MSG_CAT_COMMON, "OK"));
            VmTortenexModalControl.IsOpen = true;
        }

        private void ShowTryAgainError()
        {
            ShowErrorModal(_tryAgainLabel, _tryAgainErrorLabel);
        }

        /// <summary>
        /// Chooses the message from the connection state at display time: lost connection when
        /// offline, otherwise the generic try-again text.
        /// </summary>
        private void ShowRequestFailedError()
        {
            if (!IsInternetConnected())
            {
                ShowErrorModal(_errorLabel, _lostConnectionLabel, OkLabel);
            } 
            else
            {
                ShowTryAgainError();
            }
        }

        private void showTwoButtonModal(string title, string body, string primaryBtnText, string secondaryBtnText, PrimaryActionDelegate primaryAction)
        {
            VmTortenexModalControl = new VmTortenexTwoButtonModalControl(title, body, primaryBtnText, secondaryBtnText, primaryAction);
            VmTortenexModalControl.IsOpen = true;
        }

        /// <summary>
        /// Resets the status to None first, which unlocks the page before the share choices appear.
        /// An empty share URL is only logged and no modal opens.
        /// </summary>
        private void showShareModal()
        {
            SignatureStatus = SignatureCaptureStatus.None;
            var shareLinkUrl = _vmRemoteSignature.GetShareLinkUrl();
            if (!string.IsNullOrEmpty(shareLinkUrl))
            {
                // The modal's cancel leads to CancelSignatureWithNoConfirmation, the QR option to
                // showQrCode, and completion to onSharelinkFinished.
                VmShareLinkModalControl = new VmShareLinkShareSelectionModallControl(AsyncRemoteSignatureMethodLabel, CancelLabel, shareLinkUrl, onSharelinkFinished, showQrCode, CancelSignatureWithNoConfirmation);
                VmShareLinkModalControl.IsOpen = true;
            }
            else
            {
                ActivityLog.updateActionLog(nameof(showShareModal), "call2__v", "Error: No Share Link Url was generated");
            }
        }

        /// <summary>
        /// The QR modal carries the current setup or review title. Finishing it runs the same
        /// onSharelinkFinished path as the share selection modal.
        /// </summary>
        private void showQrCode()
        {
            VmShareLinkQRCodeModal = new VMShareLinkQRCodeModal(_vmRemoteSignature.GetShareLinkUrl(), onSharelinkFinished)
            {
                Title = SignatureSetupTitle,
                IsOpen = true
            };
        }

        /// <summary>
        /// Hides only the current single- or two-button modal. Progress and share modals are closed
        /// elsewhere.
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
                ActivityLog.updateActionLog("closeModal", "call2__v", $"{ex.Message} \n {ex.StackTrace}");
                return;
            }
        }

        private void closeProgressModal()
        {
            try
            {
                if (VmTortenexProgressModalControl != null)
                {
                    VmTortenexProgressModalControl.IsOpen = false;
                }
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog("closeProgressModal", "call2__v", $"{ex.Message} \n {ex.StackTrace}");
                return;
            }
        }

        private void openProgressModal(string title, string body)
        {
            VmTortenexProgressModalControl = new VMTortenexProgressModalControl(title, body) { IsOpen = true };
        }
      #endregion

        /// <summary>
        /// The user action that led to RefreshUI. It decides which server statuses show a modal.
        /// </summary>
        private enum ActionType
        {
            None = 0,
            Cancel = 1,
            RequestAgain = 2,
            Accept = 3,
        }

        /// <summary>
        /// The numeric values are not in display order: FaceToFace is 0, AsyncRemoteSignature is 1
        /// and RemoteMeeting is 2.
        /// </summary>
        public enum SignatureCaptureMethod
        {
            None = -1,
            FaceToFace = 0,
            RemoteMeeting = 2,
            AsyncRemoteSignature = 1,
        }

        /// <summary>
        /// None is idle, Connecting covers the setup before the helper waits, InProgress is the
        /// wait for the signee, and Success and Fail are the outcomes. Only None and Success allow
        /// editing.
        /// </summary>
        public enum SignatureCaptureStatus
        {
            None = 0,
            Fail = 1,
            Success = 2,
            InProgress = 3,
            Connecting = 4,
        }
    }
}
