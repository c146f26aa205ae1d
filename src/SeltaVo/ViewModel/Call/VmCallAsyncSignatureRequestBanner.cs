/*
 * Drives the call-report banner for an asynchronous remote signature request, and holds the static
 * flows that check, review, cancel, request and accept such a request. The constructor derives the
 * banner's pending and review flags from the call's signature request id and signature date. The
 * three relay commands check network access and offline validation before handing off to the
 * static Try methods. Each server-backed Try method first asks the call report's remote signature
 * view model for the request's current server status, then picks a modal, a server update, a local
 * clear or a navigation from that status, and writes an activity log line describing the outcome.
 * Modals are shown by replacing the host IModal's modal control, and the cancel and accept flows
 * close the shared progress modal in their finally blocks.
 */
using CommunityToolkit.Mvvm.Input;
using DataModelsShared.RemoteSignature;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Service.Log;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.Call;

/// <summary>
/// Holds three separate in-progress flags (checking, canceling, reviewing) so each banner button
/// can show its own busy state. It also holds two status flags whose OR is exposed as
/// HasSignatureOrRequestPending.
/// </summary>
public class VmCallAsyncSignatureRequestBanner : TortenexObservableObject
{
    /// <summary>
    /// The call report is both the source of the Call fields read here and the IModal host for
    /// every modal opened by the banner's own commands.
    /// </summary>
    private readonly VMCallReport            _vmCallReport;
    private readonly VMRemoteSignature       _vmRemoteSignature;
    /// <summary>
    /// True while a request id exists on the call but no signature date is stamped and no capture
    /// has been detected; set only through IsRequestPendingSignature by UpdateSignatureStatus.
    /// </summary>
    private          bool                    _isRequestPendingSignature;
    private          bool                    _isCheckingInProgress;
    private          bool                    _isCancelingInProgress;
    private          bool                    _isReviewingInProgress;
    private          bool                    _isInternetConnected = true;

    //=========Labels=================
    private static string _tryAgainLabel => MessageManager.getMessageCatalogWithDefault("TRY_AGAIN", MessageCatalogConstants.MSG_CAT_COMMON, "Try Again");
    /// <summary>
    /// These label properties are expression-bodied, so every read calls MessageManager again
    /// instead of caching the text.
    /// </summary>
    private static string _tryAgainErrorLabel => MessageManager.getMessageCatalogWithDefault("TRY_AGAIN_ERROR", MessageCatalogConstants.MSG_CAT_COMMON, "Looks like something went wrong. Please try again in a moment.");
    private static string _signatureUnavailableLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_UNAVAILABLE_TITLE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,"Signature Unavailable");
    private static string _noSignatureReceivedLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_UNAVAILABLE_TEXT", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,"No signature received yet.");
    /// <summary>
    /// Unlike the neighbouring labels, the expired title and text are read with getMessageCatalog
    /// and no fallback string, so what the user sees depends entirely on the catalog entry.
    /// </summary>
    private static string _signatureExpiredTitleLabel => MessageManager.getMessageCatalog("SIGNATURE_REQUEST_EXPIRED_TITLE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING);
    private static string _signatureExpiredTextLabel  => MessageManager.getMessageCatalog("SIGNATURE_REQUEST_EXPIRED_TEXT", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING);
    /// <summary>
    /// Title of the two-button confirmation modal opened before a pending request is canceled.
    /// </summary>
    private static string _signatureRequestActiveLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_ACTIVE_ALERT_TITLE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Signature Request Active");
    /// <summary>
    /// Body text of the same confirmation modal; the next two labels are its two button captions.
    /// </summary>
    private static string _confirmSignatureRequestCancelLabel => MessageManager.getMessageCatalogWithDefault("CONFIRM_CANCEL_SIGNATURE_REQUEST", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Cancel current signature request?");
    private static string _cancelRequestLabel => MessageManager.getMessageCatalogWithDefault("CANCEL_REQUEST_TITLE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Cancel Request");
    private static string _goBackLabel => MessageManager.getMessageCatalogWithDefault("GO_BACK", MessageCatalogConstants.MSG_CAT_COMMON, "Go Back");
    /// <summary>
    /// Title and body of the progress modal that CancelConfirmationAction keeps open while the
    /// Cancelled update is in flight.
    /// </summary>
    private static string _cancelSignatureRequestLabel => MessageManager.getMessageCatalogWithDefault("CANCELING_SIGN_REQUEST", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Cancel Signature Request");
    private static string _contactingServerLabel => MessageManager.getMessageCatalogWithDefault("CONTACTING_SERVER", MessageCatalogConstants.MSG_CAT_COMMON, "Contacting server.");
    /// <summary>
    /// Shown with an empty title whenever the server's status contradicts what the client believes,
    /// for example the server reporting Signed while the client still thinks the request is open.
    /// </summary>
    private static string _errorSyncSignatureRequestLabel => MessageManager.getMessageCatalogWithDefault("ERROR_SYNC_SIGNATURE_REQUEST", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Signature request information is out of date. Please sync to update.");
    /// <summary>
    /// Title and text shown after a request ends as canceled, whether the client canceled it or the
    /// server was already in that state.
    /// </summary>
    private static string _signatureRequestCanceledTitleLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_REQUEST_CANCELED_TITLE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Request Canceled");
    private static string _signatureRequestCanceledTextLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_REQUEST_CANCELED_TEXT", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Signature request was canceled. Start a new signature request.");
    //========================================

    public string CheckForSignatureText => MessageManager.getMessageCatalogWithDefault("SIGNATURE_WAITING_RESPONSE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Waiting for signature response");
    /// <summary>
    /// Instance label properties, unlike the private static ones above, so a view can bind to them
    /// through the banner instance.
    /// </summary>
    public string CheckForSignatureLabel => MessageManager.getMessageCatalogWithDefault("SIGNATURE_CHECK_BUTTON", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Check for Signature");
    /// <summary>
    /// Reads the same catalog key as _cancelRequestLabel, so the banner button and the confirmation
    /// modal button share one caption.
    /// </summary>
    public string CancelSignatureLabel => MessageManager.getMessageCatalogWithDefault("CANCEL_REQUEST_TITLE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Cancel Request");
    public string CancelSignatureText => MessageManager.getMessageCatalogWithDefault("SIGNATURE_PENDING_TEXT", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Parts of the section cannot be edited while an active signature request is in place");
    public string ReviewSignatureText => MessageManager.getMessageCatalogWithDefault("REVIEW_SIGNATURE_TEXT", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Signature received from signee");
    public string ReviewSignatureLabel => MessageManager.getMessageCatalogWithDefault("REVIEW_SIGNATURE_TITLE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Review Signature");

    /// <summary>
    /// Assigned once in the constructor; each command wraps an async void action that handles and
    /// logs its own exceptions.
    /// </summary>
    public RelayCommand CheckForSignatureCommand { get; }
    public RelayCommand CancelSignatureCommand { get; }
    public RelayCommand ReviewSignatureCommand { get; }

    public bool IsRequestPendingSignature
    {
        get => _isRequestPendingSignature;
        set
        {
            // Notification for the combined property is raised only when SetProperty reports a
            // change, because HasSignatureOrRequestPending is computed and has no setter of its
            // own to notify.
            if (SetProperty(ref _isRequestPendingSignature, value))
            {
                RaisePropertyChanged("HasSignatureOrRequestPending");
            }
        }
    }

    /// <summary>
    /// Becomes true once the request is known to be captured; UpdateSignatureStatus switches it on
    /// and clears IsRequestPendingSignature in the same step.
    /// </summary>
    private          bool _isSignaturePendingReview;
    public bool IsSignaturePendingReview
    {
        get => _isSignaturePendingReview;
        set
        {
            // Same pattern as IsRequestPendingSignature: a real change to either flag re-announces
            // the combined value.
            if (SetProperty(ref _isSignaturePendingReview, value))
            {
                RaisePropertyChanged("HasSignatureOrRequestPending");
            }
        }
    }

    /// <summary>
    /// Example: pending true and review false gives true; after a capture is detected, review is
    /// turned on before pending is turned off, so this value stays true through the switch instead
    /// of briefly reading false.
    /// </summary>
    public bool HasSignatureOrRequestPending => IsRequestPendingSignature || IsSignaturePendingReview;

    /// <summary>
    /// Asks NetworkLog each time it is read, so every command sees the current connection state
    /// rather than a value cached at construction.
    /// </summary>
    public bool IsInternetConnected => NetworkLog.GetNetworkStatus().HasInternetAccess;

    /// <summary>
    /// Set true only after the network check passes and cleared in the action's finally, so the
    /// busy state covers offline validation and the server round trip.
    /// </summary>
    public bool IsCheckingInProgress
    {
        get => _isCheckingInProgress;
        set => SetProperty(ref _isCheckingInProgress, value);
    }

    public bool IsCancelingInProgress
    {
        get => _isCancelingInProgress;
        set => SetProperty(ref _isCancelingInProgress, value);
    }

    public bool IsReviewingInProgress
    {
        get => _isReviewingInProgress;
        set => SetProperty(ref _isReviewingInProgress, value);
    }

    /// <summary>
    /// Registers itself on the call report, derives the flags from the call, and assigns the
    /// commands last, so change notifications raised by UpdateSignatureStatus fire before any
    /// command exists.
    /// </summary>
    public VmCallAsyncSignatureRequestBanner(VMCallReport vmCallReport)
    {
        _vmCallReport = vmCallReport;
        // Gives the call report a reference back to this banner, set before the status flags are
        // computed.
        _vmCallReport.CallAsyncSignatureBanner = this;
        _vmRemoteSignature = vmCallReport.VmRemoteSignature.Value;
        UpdateSignatureStatus();
        CheckForSignatureCommand = new RelayCommand(CheckForSignatureAction);
        CancelSignatureCommand = new RelayCommand(CancelSignatureAction);
        ReviewSignatureCommand = new RelayCommand(ReviewSignatureAction);
    }

    /// <summary>
    /// async void because it is a RelayCommand target; the catch keeps an exception from escaping
    /// into the UI synchronization context and records it in the activity log instead.
    /// </summary>
    private async void ReviewSignatureAction()
    {
        try
        {
            // Checked before the busy flag is set, so a tap while offline only shows the
            // lost-connection modal and never shows a spinner.
            if (!IsInternetConnected)
            {
                TryShowErrorModal(_vmCallReport, ErrorLabel, LostConnectionLabel, OkLabel);
                return;
            }

            IsReviewingInProgress = true;
            // Offline validation runs with the argument false; if it fails, the action ends here
            // and the server is not contacted.
            if (!_vmCallReport.RunOfflineValidationRules(false))
            {
                IsReviewingInProgress = false;
                return;
            }

            // The call report is passed as modal host, requesting call and return target, so any
            // navigation from the review flow comes back to this same call report.
            await TryReviewSignature(_vmCallReport, _vmCallReport, _vmCallReport);
        }
        catch (Exception e)
        {
            ActivityLog.updateActionLog(nameof(ReviewSignatureAction), nameof(VmCallAsyncSignatureRequestBanner), e.ToString());
        }
        finally
        {
            // Clears the flag on every exit path, including the offline-validation return and a
            // logged exception.
            IsReviewingInProgress = false;
        }
    }

    private async void CancelSignatureAction()
    {
        try
        {
            // Same offline gate as the review action: show the lost-connection modal and stop
            // before any busy state appears.
            if (!IsInternetConnected)
            {
                TryShowErrorModal(_vmCallReport, ErrorLabel, LostConnectionLabel, OkLabel);
                return;
            }

            IsCancelingInProgress = true;
            // A failed offline validation ends the cancel before the server status is fetched.
            if (!_vmCallReport.RunOfflineValidationRules(false))
            {
                IsCancelingInProgress = false;
                return;
            }

            // TryCancelSignature can return while its confirmation modal is still open, so
            // IsCancelingInProgress may drop back to false before the user has chosen to cancel or
            // go back.
            await TryCancelSignature(_vmCallReport, _vmCallReport, _vmCallReport);
        }
        catch (Exception e)
        {
            ActivityLog.updateActionLog(nameof(CancelSignatureAction), nameof(VmCallAsyncSignatureRequestBanner), e.ToString());
        }
        finally
        {
            IsCancelingInProgress = false;
        }
    }

    /// <summary>
    /// Same structure as the other two actions; the check delegates to TryCheckForAsyncSignature
    /// with review mode off.
    /// </summary>
    private async void CheckForSignatureAction()
    {
        try
        {
            if (!IsInternetConnected)
            {
                TryShowErrorModal(_vmCallReport, ErrorLabel, LostConnectionLabel, OkLabel);
                return;
            }

            IsCheckingInProgress = true;
            if (!_vmCallReport.RunOfflineValidationRules(false))
            {
                IsCheckingInProgress = false;
                return;
            }

            // backToCallReport is left at its default of null, and TryCheckForAsyncSignature then
            // falls back to the requesting call report as the review screen's return target.
            await TryCheckForAsyncSignature(_vmCallReport, _vmCallReport);
        }
        catch (Exception e)
        {
            // The log entry uses the command's name as its action label, not the method's name.
            ActivityLog.updateActionLog(nameof(CheckForSignatureCommand), nameof(VmCallAsyncSignatureRequestBanner), e.ToString());
        }
        finally
        {
            IsCheckingInProgress = false;
        }
    }

    /// <summary>
    /// Recomputes the two banner flags from the call record and from stored or in-memory capture
    /// state; it is called from the constructor and is public so the flags can be refreshed later.
    /// </summary>
    public void UpdateSignatureStatus()
    {
        // Pending needs both a non-blank request id and a null signature date. Example: id set and
        // date null gives pending; id set and date stamped falls to the else branch; a
        // whitespace-only id also falls to the else branch.
        if
        (
            !string.IsNullOrWhiteSpace(_vmCallReport.Call.signature_request_uuid__v) 
            && _vmCallReport.Call.signature_date__v == null
        )
        {
            // Set first as the default pending state; the capture check below may move it to the
            // review state.
            IsRequestPendingSignature = true;

            // have the request status been changed to captured in the remote meeting signature view
            var callSignatureRequestUUID = _vmCallReport.Call.signature_request_uuid__v;
            // Any of three sources counts as captured: the remote signature view model's own flag,
            // SignatureUtils' captured check for this id, or a stored request whose status equals
            // signature_captured__v. The ?. makes a request that cannot be found count as not
            // captured rather than throwing.
            if (
                _vmCallReport.VmRemoteSignature.Value.IsSignatureCaptured ||
                SignatureUtils.IsSignatureRequestCaptured(callSignatureRequestUUID) ||
                SignatureUtils.GetSignatureRequest(callSignatureRequestUUID)?.signature_request_status__v == "signature_captured__v")
            {
                // Review is set before pending is cleared, so HasSignatureOrRequestPending goes
                // true→true and never flickers false during the switch.
                IsSignaturePendingReview = true;
                IsRequestPendingSignature = false;
            }
        }
        else
        {
            // A blank id or a stamped signature date clears both flags, which makes
            // HasSignatureOrRequestPending false.
            IsRequestPendingSignature = IsSignaturePendingReview = false;
        }
    }

    //--------------- Async Signature Action Handling Methods-------------------

    //------------------ To the modal
    private static void OpenTryAgainModal(IModal modalVm, string title, string body)
    {
        // Thin wrapper that always uses OkLabel as the button text; like TryShowErrorModal it
        // returns without waiting for the modal to close.
        TryShowErrorModal(modalVm, title, body, OkLabel);
    }

    /// <summary>
    /// Cancels the call's signature request based on two statuses: what the client believes
    /// (ClientSignatureStatus) and what the server reports now. A client status of Requested leads
    /// to a confirmation and a Cancelled update. A client status of SignatureReceived leads to a
    /// Declined update or a review screen, depending on which screen hosts the modal.
    /// </summary>
    public static async Task TryCancelSignature(IModal modalVm, VMCallReport requestingCallReport, VMCallReport backtoCallReport)
    {
        // Declared outside the try so the confirmation lambda can capture them; result ends up as
        // the same object as serverResult and is passed on only for logging.
        string uuId = null;
        CheckForSignatureCaptureResult result = null;
        try
        {
            uuId = requestingCallReport.Call.signature_request_uuid__v;
            // The server status is always fetched first, even when the client status later matches
            // neither branch and nothing else happens.
            var serverResult = await requestingCallReport.VmRemoteSignature.Value.CheckForAsyncSignatureCapture(uuId);
            result = serverResult;

            // Single flow for cancel from CallReport screen
            if (requestingCallReport.ClientSignatureStatus == CheckForSignatureCaptureResult.SignatureStatus.Requested)
            {
                // The client still believes the request is open, so each server status below is
                // compared against that belief.
                switch (serverResult.SignStatus)
                {
                    case CheckForSignatureCaptureResult.SignatureStatus.Requested:
                        // The confirmation modal opens and this method carries on at once. The
                        // cancel itself runs in the lambda only when the modal invokes its primary
                        // action, which happens after this method's finally has already run.
                        OpenCancelConfirmationModal
                        (
                            modalVm,
                            async () =>
                            {
                                // The lambda runs after the outer try has ended, so it needs its
                                // own catch. On failure it closes the progress modal that
                                // CancelConfirmationAction opened and offers a retry.
                                try
                                {
                                    await CancelConfirmationAction
                                    (
                                        modalVm, requestingCallReport, backtoCallReport, uuId, result, true
                                    );
                                }
                                catch (Exception e)
                                {
                                    ActivityLog.updateActionLog(nameof(TryCancelSignature), nameof(VmCallAsyncSignatureRequestBanner), e.ToString());
                                    modalVm.VmTortenexProgressModalControl.IsOpen = false;
                                    OpenTryAgainModal(modalVm, _tryAgainLabel, _tryAgainErrorLabel);
                                }
                            }
                        );
                        break;
                    // The server has already reached an end state, so no update is sent. The user
                    // sees either the expired message or the canceled message, and only after they
                    // dismiss it is the local request cleared and the app sent back to the call
                    // report.
                    case CheckForSignatureCaptureResult.SignatureStatus.Captured:
                    case CheckForSignatureCaptureResult.SignatureStatus.RequestCanceled:
                    case CheckForSignatureCaptureResult.SignatureStatus.RequestExpired:
                        if (result.SignStatus == CheckForSignatureCaptureResult.SignatureStatus.RequestExpired)
                        {
                            await OpenSingleButtonModal
                            (
                                modalVm,
                                _signatureExpiredTitleLabel,
                                _signatureExpiredTextLabel,
                                OkLabel
                            );
                        }
                        else
                        {
                            await OpenSingleButtonModal
                            (
                                modalVm,
                                _signatureRequestCanceledTitleLabel,
                                _signatureRequestCanceledTextLabel,
                                OkLabel
                            );
                        }
                        // Runs only after the modal above is dismissed, because
                        // OpenSingleButtonModal awaits WaitForClose.
                        requestingCallReport.ClearAsyncSignatureRequest();

                        ActivityLog.updateActionLog
                        (
                            nameof(TryCancelSignature),
                            nameof(VmCallAsyncSignatureRequestBanner),
                            $"Signature cancelling - Succeeded without updating server because the server is in end state. Client status = Requested, Server status = {serverResult.SignStatus}, Result to end user = Request is canceled, Request UUID ={uuId}"
                        );
                        requestingCallReport.NavigationService.Navigate("VCallReportPage", backtoCallReport);
                        break;
                    // A signature already arrived on the server, so the cancel is abandoned and
                    // the user is taken to the review screen instead.
                    case CheckForSignatureCaptureResult.SignatureStatus.SignatureReceived:
                        ActivityLog.updateActionLog
                        (
                            nameof(TryCancelSignature),
                            nameof(VmCallAsyncSignatureRequestBanner),
                            $"Signature cancelling - Aborted because the server is in end state. Client status = Requested, Server status = {serverResult.SignStatus}, Result to end user = Display signature screen, Request UUID ={uuId}"
                        );
                        DisplaySignatureReviewScreen(requestingCallReport, backtoCallReport);

                        break;
                    // The server says the request is already signed, which the client did not
                    // expect; a sync error is shown and nothing local is changed.
                    case CheckForSignatureCaptureResult.SignatureStatus.Signed:
                        ActivityLog.updateActionLog
                        (
                            nameof(TryCancelSignature),
                            nameof(VmCallAsyncSignatureRequestBanner),
                            $"Signature cancelling - Aborted because the server is in end state. Client status = Requested, Server status = {serverResult.SignStatus}, Result to end user = Display ERROR_SYNC_SIGNATURE_REQUEST message, Request UUID ={uuId}"
                        );
                        await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
                        (
                            modalVm, string.Empty, _errorSyncSignatureRequestLabel, OkLabel
                        );
                        break;
                    // Any status not listed above is reported to the user as a lost connection;
                    // the request stays as it is.
                    default:
                        ActivityLog.updateActionLog
                        (
                            nameof(TryCancelSignature),
                            nameof(VmCallAsyncSignatureRequestBanner),
                            $"Signature cancelling - Aborted because the server is down. Client status = Requested, Server status = {serverResult.SignStatus}, Result to end user = Display TRY_AGAIN message, Request UUID ={uuId}"
                        );
                        OpenTryAgainModal(modalVm, VmCallAsyncSignatureRequestBanner.ErrorLabel, VmCallAsyncSignatureRequestBanner.LostConnectionLabel);
                        break;
                }
            }

            // Single flow for cancel on confirmation signature
            if (requestingCallReport.ClientSignatureStatus == CheckForSignatureCaptureResult.SignatureStatus.SignatureReceived)
            {
                // When the client already holds a received signature, the outcome depends on the
                // host's runtime type; an IModal that is neither a remote signature page nor a
                // call report gets no action.
                switch (modalVm)
                {
                    case VMRemoteSignaturePage remoteSignatureVm:
                        // Hosted by the remote signature page: cancelling here means declining the
                        // received signature.
                        switch (serverResult.SignStatus)
                        {
                            // The server has already ended the request. The local request is
                            // cleared before the modal, unlike the Requested branch, which clears
                            // it after the modal is dismissed.
                            case CheckForSignatureCaptureResult.SignatureStatus.Captured:
                            case CheckForSignatureCaptureResult.SignatureStatus.RequestCanceled:
                                requestingCallReport.ClearAsyncSignatureRequest();
                                ActivityLog.updateActionLog
                                (
                                    nameof(TryCancelSignature),
                                    nameof(VmCallAsyncSignatureRequestBanner),
                                    $"Signature cancelling from VMRemoteSignaturePage - Succeeded without updating server because the server is in end state. Client status = Captured, Server status = {serverResult.SignStatus}, Result to end user = Request is canceled and display SIGNATURE_REQUEST_CANCELED_TITLE message , Request UUID ={uuId}"
                                );
                                await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
                                (
                                    modalVm,
                                    _signatureRequestCanceledTitleLabel,
                                    _signatureRequestCanceledTextLabel,
                                    OkLabel
                                );
                                requestingCallReport.NavigationService.Navigate("VCallReportPage", backtoCallReport);
                                break;
                            case CheckForSignatureCaptureResult.SignatureStatus.SignatureReceived:
                                // Sends Declined, not Cancelled. Success is judged by the returned
                                // status string mapping to Captured, not to RequestCanceled.
                                var updateResult = await requestingCallReport.VmRemoteSignature.Value.UpdateSignatureRequest(uuId, VMRemoteSignature.UpdateSignatureRequestStatus.Declined);
                                // The progress modal is closed before either the success modal or
                                // the retry modal is opened.
                                modalVm.VmTortenexProgressModalControl.IsOpen = false;
                                if (SignatureUtils.StringToSignatureStatus(updateResult.SignatureStatus) == CheckForSignatureCaptureResult.SignatureStatus.Captured)
                                {
                                    requestingCallReport.ClearAsyncSignatureRequest();
                                    ActivityLog.updateActionLog
                                    (
                                        nameof(TryCancelSignature),
                                        nameof(VmCallAsyncSignatureRequestBanner),
                                        $"Signature cancelling from VMRemoteSignaturePage - Succeeded. Client status = Captured, Server status = {serverResult.SignStatus}, Server updated = {updateResult.SignatureStatus}, Result to end user = Request is canceled and display SIGNATURE_REQUEST_CANCELED_TITLE message , Request UUID ={uuId}"
                                    );

                                    await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
                                    (
                                        modalVm,
                                        _signatureRequestCanceledTitleLabel,
                                        _signatureRequestCanceledTextLabel,
                                        OkLabel
                                    );

                                    requestingCallReport.NavigationService.Navigate("VCallReportPage", backtoCallReport);
                                    // This break leaves the switch, so the failure log and retry
                                    // modal below run only when the update did not map to
                                    // Captured.
                                    break;
                                }

                                ActivityLog.updateActionLog
                                (
                                    nameof(TryCancelSignature),
                                    nameof(VmCallAsyncSignatureRequestBanner),
                                    $"Signature canceling from VMRemoteSignaturePage - Failed. Client status = Captured, Server status = {serverResult.SignStatus}, Server updated = {updateResult.SignatureStatus}, Result to end user = Display TRY_AGAIN message,  Request UUID ={uuId}"
                                );
                                OpenTryAgainModal(modalVm, _tryAgainLabel, _tryAgainErrorLabel);
                                break;
                            // Any of these statuses contradicts a client that holds a received
                            // signature, so a sync error is shown and nothing is sent or cleared.
                            case CheckForSignatureCaptureResult.SignatureStatus.Requested:
                            case CheckForSignatureCaptureResult.SignatureStatus.Signed:
                            case CheckForSignatureCaptureResult.SignatureStatus.RequestExpired:
                                ActivityLog.updateActionLog
                                (
                                    nameof(TryCancelSignature),
                                    nameof(VmCallAsyncSignatureRequestBanner),
                                    $"Signature cancelling from VMRemoteSignaturePage - Aborted because of sync error. Client status = Captured, Server status = {serverResult.SignStatus}, Result to end user = Display ERROR_SYNC_SIGNATURE_REQUEST message, Request UUID ={uuId}"
                                );
                                await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
                                (
                                    modalVm, string.Empty, _errorSyncSignatureRequestLabel, OkLabel
                                );
                                break;
                            // Any status not listed is shown as a lost connection.
                            default:
                                ActivityLog.updateActionLog
                                (
                                    nameof(TryCancelSignature),
                                    nameof(VmCallAsyncSignatureRequestBanner),
                                    $"Signature cancelling from VMRemoteSignaturePage - Aborted because the server is down. Client status = Captured, Server status = {serverResult.SignStatus}, Result to end user = Display TRY_AGAIN message, Request UUID ={uuId}"
                                );
                                OpenTryAgainModal(modalVm, VmCallAsyncSignatureRequestBanner.ErrorLabel, VmCallAsyncSignatureRequestBanner.LostConnectionLabel);
                                break;
                        }

                        break;
                    // Hosted by the call report: a received signature is routed to review rather
                    // than declined from here.
                    case VMCallReport callReportVm:
                        switch (serverResult.SignStatus)
                        {
                            // The server still holds the received signature, so the user is sent
                            // to review it instead of cancelling.
                            case CheckForSignatureCaptureResult.SignatureStatus.SignatureReceived:
                                ActivityLog.updateActionLog
                                (
                                    nameof(TryCancelSignature),
                                    nameof(VmCallAsyncSignatureRequestBanner),
                                    $"Signature cancelling - Aborted because the server is in end state. Client status = Captured, Server status = {serverResult.SignStatus}, Result to end user = Display signature review screen, Request UUID ={uuId}"
                                );
                                DisplaySignatureReviewScreen(requestingCallReport, backtoCallReport);
                                break;
                            // The server has already ended the request, so it is cleared locally
                            // and the canceled message is shown before returning to the call
                            // report.
                            case CheckForSignatureCaptureResult.SignatureStatus.Captured:
                            case CheckForSignatureCaptureResult.SignatureStatus.RequestCanceled:
                                requestingCallReport.ClearAsyncSignatureRequest();
                                ActivityLog.updateActionLog
                                (
                                    nameof(TryCancelSignature),
                                    nameof(VmCallAsyncSignatureRequestBanner),
                                    $"Signature cancelling - Succeeded without updating server because the server is in end state. Client status = Captured, Server status = {serverResult.SignStatus}, Result to end user = Request is canceled and display SIGNATURE_REQUEST_CANCELED_TITLE message , Request UUID ={uuId}"
                                );

                                await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
                                (
                                    modalVm,
                                    _signatureRequestCanceledTitleLabel,
                                    _signatureRequestCanceledTextLabel,
                                    OkLabel
                                );

                                requestingCallReport.NavigationService.Navigate("VCallReportPage", backtoCallReport);
                                break;
                            // These statuses contradict the client's belief, so the sync error is
                            // shown with no local change.
                            case CheckForSignatureCaptureResult.SignatureStatus.Requested:
                            case CheckForSignatureCaptureResult.SignatureStatus.Signed:
                            case CheckForSignatureCaptureResult.SignatureStatus.RequestExpired:
                                ActivityLog.updateActionLog
                                (
                                    nameof(TryCancelSignature),
                                    nameof(VmCallAsyncSignatureRequestBanner),
                                    $"Signature cancelling - Aborted because of sync error. Client status = Captured, Server status = {serverResult.SignStatus}, Result to end user = Display ERROR_SYNC_SIGNATURE_REQUEST message, Request UUID ={uuId}"
                                );
                                await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
                                (
                                    modalVm,
                                    string.Empty,
                                    _errorSyncSignatureRequestLabel,
                                    OkLabel
                                );
                                break;
                            // Any status not listed is shown as a lost connection.
                            default:
                                ActivityLog.updateActionLog
                                (
                                    nameof(TryCancelSignature),
                                    nameof(VmCallAsyncSignatureRequestBanner),
                                    $"Signature cancelling - Aborted because the server is down. Client status = Captured, Server status = {serverResult.SignStatus}, Result to end user = Display TRY_AGAIN message, Request UUID ={uuId}"
                                );
                                OpenTryAgainModal(modalVm, VmCallAsyncSignatureRequestBanner.ErrorLabel, VmCallAsyncSignatureRequestBanner.LostConnectionLabel);
                                break;
                        }

                        break;
                    // An IModal of any other type gets no modal and no navigation here.
                    default:
                        break;
                }
            }
        }
        catch (Exception e)
        {
            ActivityLog.updateActionLog(nameof(TryCancelSignature), nameof(VmCallAsyncSignatureRequestBanner), e.ToString());
        }
        finally
        {
            // Runs once this method's own awaits are done, which for the Requested case is right
            // after the confirmation modal has opened and before the user answers.
            modalVm.VmTortenexProgressModalControl.IsOpen = false;
        }
    }

    /// <summary>
    /// Reports where the request stands and acts on it: no change while still requested, a local
    /// clear on cancel or expiry, and the review screen when a signature has arrived. It has no
    /// finally and does not touch the progress modal, and an exception is only logged, with no
    /// modal shown.
    /// </summary>
    public static async Task TryCheckForAsyncSignature(IModal modalVm, VMCallReport requestingCallReport, VMCallReport backToCallReport = null, bool isSignatureReview = false)
    {
        try
        {
            // The id is read from the requesting call, which is also used as the navigation target
            // for the cancel and expiry outcomes below.
            string uuId = requestingCallReport.Call.signature_request_uuid__v;
            var result = await requestingCallReport.VmRemoteSignature.Value.CheckForAsyncSignatureCapture(uuId);
            switch (result.SignStatus)
            {
                // Still waiting: tell the user no signature has arrived yet; nothing is cleared or
                // navigated.
                case CheckForSignatureCaptureResult.SignatureStatus.Requested:
                    ActivityLog.updateActionLog
                    (
                        nameof(TryCheckForAsyncSignature),
                        nameof(VmCallAsyncSignatureRequestBanner),
                        $"Signature checking - Succeeded. Server status = {result.SignStatus}, Result to end user = Display SIGNATURE_UNAVAILABLE_TITLE message , Request UUID ={uuId}"
                    );

                    await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
                    (
                        modalVm,
                        _signatureUnavailableLabel,
                        _noSignatureReceivedLabel,
                        OkLabel
                    );
                    break;
                // The request is over on the server, so it is cleared locally before the modal
                // opens; navigation goes to requestingCallReport, not backToCallReport.
                case CheckForSignatureCaptureResult.SignatureStatus.Captured:
                case CheckForSignatureCaptureResult.SignatureStatus.RequestCanceled:
                    requestingCallReport.ClearAsyncSignatureRequest();
                    ActivityLog.updateActionLog
                    (
                        nameof(TryCheckForAsyncSignature),
                        nameof(VmCallAsyncSignatureRequestBanner),
                        $"Signature checking - Succeeded. Server status = {result.SignStatus}, Result to end user = Display SIGNATURE_REQUEST_CANCELED_TITLE message , Request UUID ={uuId}"
                    );

                    await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
                    (
                        modalVm,
                        _signatureRequestCanceledTitleLabel,
                        _signatureRequestCanceledTextLabel,
                        OkLabel
                    );

                    requestingCallReport.NavigationService.Navigate("VCallReportPage", requestingCallReport);
                    break;
                // An expired request is cleared locally as well; the user sees the expired texts
                // and then returns to the requesting call report.
                case CheckForSignatureCaptureResult.SignatureStatus.RequestExpired:
                    requestingCallReport.ClearAsyncSignatureRequest();
                    ActivityLog.updateActionLog
                    (
                        nameof(TryCheckForAsyncSignature),
                        nameof(VmCallAsyncSignatureRequestBanner),
                        $"Signature checking - Succeeded. Server status = {result.SignStatus}, Result to end user = Request is canceled and display SIGNATURE_REQUEST_EXPIRED_TITLE message , Request UUID ={uuId}"
                    );

                    await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
                    (
                        modalVm,
                        _signatureExpiredTitleLabel,
                        _signatureExpiredTextLabel,
                        OkLabel
                    );
                    requestingCallReport.NavigationService.Navigate("VCallReportPage", requestingCallReport);
                    break;
                // A signature is waiting on the server; the user is routed to the review screen,
                // returning to backToCallReport when one is given.
                case CheckForSignatureCaptureResult.SignatureStatus.SignatureReceived:
                    ActivityLog.updateActionLog
                    (
                        nameof(TryCheckForAsyncSignature),
                        nameof(VmCallAsyncSignatureRequestBanner),
                        $"Signature checking - Succeeded. Server status = {result.SignStatus}, Result to end user = Display signature review screen, Request UUID ={uuId}"
                    );

                    // to show marketing picture
                    requestingCallReport.VmRemoteSignature.Value.MarketingBannerUrl = result.MarketingBannerURL;

                    // The marketing banner URL is copied onto the shared remote signature view
                    // model just before this, because DisplaySignatureReviewScreen hands that same
                    // view model to the review page.
                    DisplaySignatureReviewScreen(requestingCallReport, backToCallReport ?? requestingCallReport);
                    break;
                // Signed on the server but still open on the client is treated as out of sync; the
                // message is shown with an empty title.
                case CheckForSignatureCaptureResult.SignatureStatus.Signed:
                    ActivityLog.updateActionLog
                    (
                        nameof(TryCheckForAsyncSignature),
                        nameof(VmCallAsyncSignatureRequestBanner),
                        $"Signature checking - Succeeded. Server status = {result.SignStatus}, Result to end user = Display ERROR_SYNC_SIGNATURE_REQUEST message, Request UUID ={uuId}"
                    );

                    await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
                    (
                        modalVm,
                        string.Empty,
                        _errorSyncSignatureRequestLabel,
                        OkLabel
                    );
                    break;
                default:
                    ActivityLog.updateActionLog
                    (
                        nameof(TryCheckForAsyncSignature),
                        nameof(VmCallAsyncSignatureRequestBanner),
                        $"Signature checking - Aborted because the server is down. Client status = Captured, Server status = {result.SignStatus}, Result to end user = Display TRY_AGAIN message, Request UUID ={uuId}"
                    );

                    // The label pair depends on the entry point. With isSignatureReview true (the
                    // review command), the user sees the Error title with the lost-connection
                    // text; from the check command, the user sees the try-again title and body.
                    OpenTryAgainModal(modalVm, isSignatureReview ? ErrorLabel : _tryAgainLabel, isSignatureReview ? LostConnectionLabel : _tryAgainErrorLabel);
                    break;
            }
        }
        catch (Exception e)
        {
            ActivityLog.updateActionLog(nameof(TryCheckForAsyncSignature), nameof(VmCallAsyncSignatureRequestBanner), e.ToString());
        }
    }

    //request   
    public static void TryRequestSignature(IModal modalVm, VMCallReport requestingCallReport, VMCallReport backtoCallReport)
    {
        // Nothing happens at all when signing is not enabled on the requesting call.
        if (requestingCallReport.IsSignEnabled)
        {
            // An existing request id blocks a new request. The modal's task is not awaited, so
            // this method returns while the modal is still open.
            if (!string.IsNullOrWhiteSpace(requestingCallReport.Call.signature_request_uuid__v))
            {
                OpenSingleButtonModal(modalVm, SignatureRequestActiveTitleLabel, SignatureRequestActiveTextLabel, "OK");
                return;
            }

            // CommandName and the signature type are set before the group and validation checks,
            // so they stay changed even when an early return follows.
            requestingCallReport.CommandName = KnownCommand.Sign;
            requestingCallReport.InitSignatureType();
            if (requestingCallReport.IsGroupUnique)
                return;

            // When the call cannot be signed, its record errors are copied to the parent call
            // report when the host is one, and the flow stops.
            if (!requestingCallReport.ValidateCallSignable())
            {
                VmCallAsyncSignatureRequestBanner.GetRecordErrorsToParent(requestingCallReport, modalVm);
                return;
            }

            // Only sample signatures go on to a signature page; any other type stops here after
            // passing validation.
            if (requestingCallReport.SignatureType != eCallSignatureType.SampleSignature)
                return;

            // The remote page is chosen when either remote signature or async remote signature is
            // enabled and the call passes ValidateCallRemoteSignable. Because of &&, that
            // validation runs only when at least one of the two is on.
            var localMeetingOn = SignatureUtils.IsRemoteSignatureEnabled(requestingCallReport.Account, SignatureUtils.IsRemoteMeetingActive(requestingCallReport), requestingCallReport.Call);
            var asyncMeetingOn = SignatureUtils.IsAsyncRemoteSignatureEnabled(requestingCallReport.Account, requestingCallReport.Call);
            var isRemoteMeetingOn =  (localMeetingOn || asyncMeetingOn) && requestingCallReport.ValidateCallRemoteSignable();
            // True only when the parent's Call.Name equals the return target's. With no ParentVM
            // the left side is null, so the result is false unless the target's name is also null.
            requestingCallReport.ReturnToParentCallAfterSign = requestingCallReport.ParentVM?.Call.Name == backtoCallReport.Call.Name;

            // The remote page gets a newly built remote signature view model, with its own
            // controller, services from the service locator and the call's remote meeting id,
            // instead of the call report's existing VmRemoteSignature.Value.
            if (isRemoteMeetingOn)
                requestingCallReport.NavigationService.Navigate("CallRemoteSignaturePage",
                    new VMRemoteSignaturePage( requestingCallReport, CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IRemoteMeetingTranslationService>(), new VMRemoteSignature(new RemoteSignatureController(CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.ICrmDesktopRemoteSignatureService>(), CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI>(), requestingCallReport.Call.tortenex_remote_meeting_id__v))));
            else
                requestingCallReport.NavigationService.Navigate("CallSignaturePage", new VMSignaturePage( requestingCallReport));
        }
    }

    // review
    public static async Task TryReviewSignature(IModal modalVm, VMCallReport requestingCallReport, VMCallReport backtoCallReport) => await TryCheckForAsyncSignature(modalVm, requestingCallReport, backtoCallReport, true);

    // accept
    public static async Task<bool> TryAcceptSignature(IModal modalVm, VMCallReport requestingCallReport)
    {
        // Returns true only when the server still reports SignatureReceived and the Accepted
        // update returns a status that maps to Signed. Every other path returns false, including
        // exceptions.
        try
        {
            string uuId = requestingCallReport.Call.signature_request_uuid__v;
            var serverResult = await requestingCallReport.VmRemoteSignature.Value.CheckForAsyncSignatureCapture(uuId);
            // The client status is checked after the server call, so a client not holding a
            // received signature still costs a round trip and returns false without any modal.
            if (requestingCallReport.ClientSignatureStatus != CheckForSignatureCaptureResult.SignatureStatus.SignatureReceived)
            {
                return false;
            }

            switch (serverResult.SignStatus)
            {
                case CheckForSignatureCaptureResult.SignatureStatus.SignatureReceived:
                    var updateResult = await requestingCallReport.VmRemoteSignature.Value.UpdateSignatureRequest(requestingCallReport.Call.signature_request_uuid__v, VMRemoteSignature.UpdateSignatureRequestStatus.Accepted);
                    // Success means the server moved the request to Signed; any other returned
                    // status leaves the request unsigned and logs a failure.
                    bool result = SignatureUtils.StringToSignatureStatus(updateResult.SignatureStatus) == CheckForSignatureCaptureResult.SignatureStatus.Signed;
                    ActivityLog.updateActionLog
                    (
                        nameof(TryAcceptSignature),
                        nameof(VmCallAsyncSignatureRequestBanner),
                        result
                            ? $"Signature accepting - Succeeded. Client status = Captured, Server status = {serverResult.SignStatus}, Server updated = {updateResult.SignatureStatus}, Result to end user = Everything is stamped on the call, Request UUID ={uuId}"
                            : $"Signature accepting - Failed. Client status = Captured, Server status = {serverResult.SignStatus}, Server updated = {updateResult.SignatureStatus}, Result to end user = Stay on the page, Request UUID ={uuId}"
                    );
                    return result;
                // The server has already ended the request, so it is cleared locally and the
                // canceled message is shown; no navigation happens here, and the method returns
                // false.
                case CheckForSignatureCaptureResult.SignatureStatus.Captured:
                case CheckForSignatureCaptureResult.SignatureStatus.RequestCanceled:
                    requestingCallReport.ClearAsyncSignatureRequest();
                    ActivityLog.updateActionLog
                    (
                        nameof(TryAcceptSignature),
                        nameof(VmCallAsyncSignatureRequestBanner),
                        $"Signature accepting - Aborted because the server is in end state. Client status = Captured, Server status = {serverResult.SignStatus}, Result to end user = Display SIGNATURE_REQUEST_CANCELED_TITLE message, Request UUID ={uuId}"
                    );
                    await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
                    (
                        modalVm,
                        _signatureRequestCanceledTitleLabel,
                        _signatureRequestCanceledTextLabel, 
                        OkLabel
                    );
                    break;
                // These statuses contradict a received signature on the client, so the sync error
                // is shown and nothing is changed.
                case CheckForSignatureCaptureResult.SignatureStatus.Requested:
                case CheckForSignatureCaptureResult.SignatureStatus.Signed:
                case CheckForSignatureCaptureResult.SignatureStatus.RequestExpired:
                    ActivityLog.updateActionLog
                    (
                        nameof(TryAcceptSignature),
                        nameof(VmCallAsyncSignatureRequestBanner),
                        $"Signature accepting - Aborted because of sync error. Client status = Captured, Server status = {serverResult.SignStatus}, Result to end user = Display ERROR_SYNC_SIGNATURE_REQUEST message, Request UUID ={uuId}"
                    );
                    await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
                    (
                        modalVm,
                        string.Empty,
                        _errorSyncSignatureRequestLabel, 
                        OkLabel
                    );
                    break;
                // Any status not listed is shown as a lost connection and the method returns
                // false.
                default:
                    ActivityLog.updateActionLog
                    (
                        nameof(TryAcceptSignature),
                        nameof(VmCallAsyncSignatureRequestBanner),
                        $"Signature accepting - Aborted because the server is down. Client status = Captured, Server status = {serverResult.SignStatus}, Result to end user = Display TRY_AGAIN message, Request UUID ={uuId}"
                    );
                    OpenTryAgainModal(modalVm, VmCallAsyncSignatureRequestBanner.ErrorLabel,
                        VmCallAsyncSignatureRequestBanner.LostConnectionLabel);
                    break;
            }
        }
        catch (Exception e)
        {
            ActivityLog.updateActionLog(nameof(TryAcceptSignature), nameof(VmCallAsyncSignatureRequestBanner), e.ToString());
            return false;
        }
        finally
        {
            // Closes the progress modal on every path, including the early false return and the
            // true return.
            modalVm.VmTortenexProgressModalControl.IsOpen = false;
        }

        // Reached after any switch case that breaks instead of returning.
        return false;
    }

    //--------------- Shared Code and Verbiages -----------------------
    public static string SignatureRequestActiveTitleLabel =>
        MessageManager.getMessageCatalogWithDefault("SIGNATURE_ACTIVE_ALERT_TITLE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Signature Request Active");

    /// <summary>
    /// Public static verbiage for call-submission alerts while a request is active; it is not read
    /// inside this class.
    /// </summary>
    public static string SubmitActiveAlertTextLabel =>
        MessageManager.getMessageCatalogWithDefault("SUBMIT_ACTIVE_ALERT_TEXT",
            MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
            "Cannot submit call while signature request is active."
        );

    /// <summary>
    /// Paired with SignatureRequestActiveTitleLabel in TryRequestSignature when a request id
    /// already exists.
    /// </summary>
    public static string SignatureRequestActiveTextLabel =>
        MessageManager.getMessageCatalogWithDefault("SIGNATURE_ACTIVE_REQUEST", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
            "Cannot start a new signature request");

    /// <summary>
    /// ErrorLabel and LostConnectionLabel are the title and body shown for offline taps and for
    /// server statuses that no case handles.
    /// </summary>
    public static string ErrorLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ERROR,
        MessageCatalogConstants.MSG_CAT_CALLREPORT, "Error");

    public static string LostConnectionLabel => MessageManager.getMessageCatalogWithDefault("ERROR_LOST_CONNECTION", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
        "Your internet connection was lost. Connect and try again.");

    public static string OkLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK");

    /// <summary>
    /// Replaces whatever modal control the host has with a single-button one whose action does
    /// nothing, and opens it without waiting, so callers carry on at once.
    /// </summary>
    public static void TryShowErrorModal(IModal modal, string title, string body, string primaryBtnText)
    {
        modal.VmTortenexModalControl = new VmTortenexSingleButtonModalControl(title, body, primaryBtnText, () => { });
        modal.VmTortenexModalControl.IsOpen = true;
    }

    /// <summary>
    /// Completes only when the modal closes, which lets callers clear the request or navigate after
    /// the user dismisses the message; a null primaryAction becomes a no-op.
    /// </summary>
    public static async Task OpenSingleButtonModal
        (IModal tortenexModal, string title, string body, string primaryBtnText,
            VmTortenexModalControl.PrimaryActionDelegate primaryAction = null)
    {
        tortenexModal.VmTortenexModalControl =
            new VmTortenexSingleButtonModalControl(title, body, primaryBtnText, primaryAction ?? (() => { })) { IsOpen = true };
        await tortenexModal.VmTortenexModalControl.WaitForClose();
    }

    public static void OpenCancelConfirmationModal(IModal modalVm, VmTortenexModalControl.PrimaryActionDelegate primaryAction)
    {
        // Returns as soon as the modal is open; the passed action carries the cancel work, and no
        // action is given here for the go-back choice.
        modalVm.VmTortenexModalControl = new VmTortenexTwoButtonModalControl(
            _signatureRequestActiveLabel, _confirmSignatureRequestCancelLabel,
            _cancelRequestLabel, _goBackLabel,
            primaryAction
        ){ IsOpen = true };
    }

    /// <summary>
    /// Copies validation errors from a child call into the host when the host is a call report; the
    /// host's list is cleared first, so only the child's errors remain, and any other host type is
    /// left alone.
    /// </summary>
    public static void GetRecordErrorsToParent(VMCallReport requestingCallReport, IModal parentModalVm)
    {
        if (parentModalVm is VMCallReport parentCallReport)
        {
            parentCallReport.RecordErrors.Clear();
            foreach (var error in requestingCallReport.RecordErrors)
                parentCallReport.RecordErrors.Add(error);
        }
    }

    private static void DisplaySignatureReviewScreen(VMCallReport requestingCallReport, VMCallReport navigateToCallReport)
    {
        // Compares name__v of the return target and the parent; with no ParentVM the right side is
        // null and the flag is false unless the target's name is also null.
        requestingCallReport.ReturnToParentCallAfterSign = navigateToCallReport.Call.name__v == requestingCallReport.ParentVM?.Call.name__v;

        // Reuses the call report's existing remote signature view model, so values set on it
        // earlier, such as the marketing banner URL, reach the review page, which opens in review
        // mode for the async method.
        requestingCallReport.NavigationService.Navigate("CallRemoteSignaturePage", new VMRemoteSignaturePage( requestingCallReport, CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IRemoteMeetingTranslationService>(), requestingCallReport.VmRemoteSignature.Value)
        {
           IsSignatureReview = true, SignatureMethod = VMRemoteSignaturePage.SignatureCaptureMethod.AsyncRemoteSignature
        });
    }

    /// <summary>
    /// Sends the Cancelled update behind a progress modal. On success it clears the local request,
    /// shows the canceled message and, when asked, returns to the call report; on failure it offers
    /// a retry. Exceptions are not caught here and reach the caller's lambda. serverResult is used
    /// only in the log text.
    /// </summary>
    public static async Task CancelConfirmationAction(IModal modalVm, VMCallReport requestingCallReport, VMCallReport backtoCallReport, string uuId, CheckForSignatureCaptureResult serverResult, bool navigateBackToCall)
    {
        // The progress modal is opened before the server call and closed right after it, before
        // either result modal is shown.
        modalVm.VmTortenexProgressModalControl = new VMTortenexProgressModalControl(_cancelSignatureRequestLabel, _contactingServerLabel)
        {
            IsOpen = true
        };

        var result = await requestingCallReport.VmRemoteSignature.Value.UpdateSignatureRequest(uuId, VMRemoteSignature.UpdateSignatureRequestStatus.Cancelled);

        modalVm.VmTortenexProgressModalControl.IsOpen = false;
        // Success requires the returned status to map exactly to RequestCanceled; any other value,
        // including one that does not map, counts as failure.
        if (SignatureUtils.StringToSignatureStatus(result.SignatureStatus) != CheckForSignatureCaptureResult.SignatureStatus.RequestCanceled)
        {
            ActivityLog.updateActionLog
            (
                nameof(TryCancelSignature),
                nameof(VmCallAsyncSignatureRequestBanner),
                $"Signature cancelling - Failed. Client status = Requested, Server status = {serverResult.SignStatus}, Server updated = {result.SignatureStatus}, Result to end user = Display TRY_AGAIN message, Request UUID ={uuId}"
            );
            // On failure nothing local is cleared, so the request stays pending and the user can
            // try again.
            OpenTryAgainModal(modalVm, _tryAgainLabel, _tryAgainErrorLabel);            
        }
        else
        {
            // The local request is cleared before the confirmation modal, so the call no longer
            // carries the request even if the user never dismisses it.
            requestingCallReport.ClearAsyncSignatureRequest();
            ActivityLog.updateActionLog
            (
                nameof(TryCancelSignature),
                nameof(VmCallAsyncSignatureRequestBanner),
                $"Signature cancelling - Succeeded. Client status = Requested, Server status = {serverResult.SignStatus}, Server updated = {result.SignatureStatus}, Result to end user = Request is canceled, Request UUID ={uuId}"
            );

            await VmCallAsyncSignatureRequestBanner.OpenSingleButtonModal
            (
                modalVm, 
                _signatureRequestCanceledTitleLabel,
                _signatureRequestCanceledTextLabel,
                OkLabel
            );

            // When the flag is false, the user stays on the current screen after the canceled
            // message; the only caller in this class passes true.
            if (navigateBackToCall)
            {
                requestingCallReport.NavigationService.Navigate("VCallReportPage", backtoCallReport);
            }
        }
    }
}
