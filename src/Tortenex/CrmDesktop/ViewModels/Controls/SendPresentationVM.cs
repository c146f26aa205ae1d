/*
 * Runs the send-presentation flow. A share request is checked for an already-open dialog, network
 * availability and a consistent send type. For presentations started from a parent call, it is
 * also checked against the account's key-message restrictions, and then either the share dialog or
 * the account selector opens. The three Is...Open flags hold the flow's state: each change is
 * reported to the parent container, and OnModalClose moves from one dialog to the next until
 * ShareFinishedNotify tells the log service, the window container and the caller. Errors and
 * prompts go to the parent container when there is one, otherwise to the window container, and
 * CleanUp detaches the closing handler and releases the dialog view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Settings;

namespace Tortenex.CrmDesktop.ViewModels.Controls
{
    public class SendPresentationVM
        : BindableBaseThreadSafe, ISendPresentationVM, ISendPresentationContainer
    {
        private IMessageService? _messageService;
        private ISettingsService? _settingsService;
        private ILogWrapper? _logger;
        private IFileSystemService? _fileSystemService;
        /// <summary>
        /// Set only by the constructor; CleanUp unsubscribes from its closing event and clears it,
        /// after which errors and prompts fall back to the window container.
        /// </summary>
        private ISendPresentationParentContainer? _sendPresentationParentContainer;
        /// <summary>
        /// Set by InitParentWindowContainer; it is the fallback target for errors and prompts and
        /// is closed by ShareFinishedNotify.
        /// </summary>
        private ISendPresentationWindowContainer? _sendPresentationWindowContainer;
        private ISendPresentationLogService? _sendPresentationLogService;
        private readonly ISendPresentationDataService _sendPresDataService;
        private readonly ICallReportService _callReportService;
        private ISharePresentationVM? _sharePresentationControlVM;
        private IAccountSelectorVM? _accountSelectorControlVM;
        private bool _isAccountSelectorOpen;
        private bool _isSharePresentationOpen;
        /// <summary>
        /// Working copy of the shares being sent; VerifyAccount may remove restricted entries, so
        /// the dialogs receive the filtered list.
        /// </summary>
        private List<IShareProperties>? _presProps;
        private IQRCodeVM? _qrCodeControlVM;
        private bool _isQRCodeOpen;
        /// <summary>
        /// Caller of the current share; it is told once when the share finishes and then cleared.
        /// </summary>
        private IShareCaller? _shareCaller;
        public IAccountSelectorVM? AccountSelectorControlVM
        {
            get => _accountSelectorControlVM;
            private set => SetProperty(ref _accountSelectorControlVM, value);
        }
        public ISharePresentationVM? SharePresentationControlVM
        {
            get => _sharePresentationControlVM;
            private set => SetProperty(ref _sharePresentationControlVM, value);
        }
        public IQRCodeVM? QRCodeControlVM
        {
            get => _qrCodeControlVM;
            private set => SetProperty(ref _qrCodeControlVM, value);
        }
        public bool IsAccountSelectorOpen
        {
            get { return _isAccountSelectorOpen; }
            // The parent container is told on every assignment, even when the value does not
            // change, so moving between dialogs reports false and then true.
            set
            {
                SetProperty(ref _isAccountSelectorOpen, value);
                _sendPresentationParentContainer?.OnSendPresentationOpen(value);
            }
        }
        public bool IsSharePresentationOpen
        {
            get { return _isSharePresentationOpen; }
            set
            {
                SetProperty(ref _isSharePresentationOpen, value);
                _sendPresentationParentContainer?.OnSendPresentationOpen(value);
            }
        }
        public bool IsQRCodeOpen
        {
            get { return _isQRCodeOpen; }
            set
            {
                SetProperty(ref _isQRCodeOpen, value);
                _sendPresentationParentContainer?.OnSendPresentationOpen(value);
            }
        }
        /// <summary>
        /// A share window passes no parent container; it is joined later through
        /// InitParentWindowContainer.
        /// </summary>
        public SendPresentationVM(IMessageService messageService, ISettingsService settingsService, ILogWrapper logger,
            IFileSystemService fileSystemService, ISendPresentationParentContainer? sendPresentationParentContainer = null)
        {
            _messageService = messageService;
            _settingsService = settingsService;
            _logger = logger;
            _fileSystemService = fileSystemService;
            // These three services come from the service locator rather than from the constructor
            // arguments.
            _sendPresentationLogService = ServiceLocator.Current.GetInstance<ISendPresentationLogService>();
            _sendPresDataService = ServiceLocator.Current.GetInstance<ISendPresentationDataService>();
            _callReportService = ServiceLocator.Current.GetInstance<ICallReportService>();
            _sendPresentationParentContainer = sendPresentationParentContainer;
            if (_sendPresentationParentContainer != null)
            {
                _sendPresentationParentContainer.SendPresentationParentContainer_UserTriggeredClosingEvent += OnParentContainer_UserTriggeredClosingEvent;
            }
        }
        /// <summary>
        /// A user closing the parent container ends the caller's share as cancelled with no link
        /// info; it does not close the dialogs or log completion.
        /// </summary>
        private void OnParentContainer_UserTriggeredClosingEvent(object? sender, EventArgs e)
        {
            _shareCaller?.OnShareFinished(true, null);
        }
        public void InitParentWindowContainer(ISendPresentationWindowContainer sendPresentationWindowContainer)
        {
            _sendPresentationWindowContainer = sendPresentationWindowContainer;
        }
        public void CleanUp()
        {
            // Runs before anything is cleared because the event is published only while _presProps
            // still shows a RemoteClm share.
            NotifyPresentRemotelyShareIsOpen(false); 
            if (_sendPresentationParentContainer != null)
            {
                _sendPresentationParentContainer.SendPresentationParentContainer_UserTriggeredClosingEvent -= OnParentContainer_UserTriggeredClosingEvent;
                _sendPresentationParentContainer = null;
            }
            _sendPresentationWindowContainer = null;
            _shareCaller = null;
            AccountSelectorControlVM?.CleanUp();
            AccountSelectorControlVM = null;
            SharePresentationControlVM?.CleanUp();
            SharePresentationControlVM = null;
        }
        /// <summary>
        /// While any dialog is open, a new Share call returns without doing anything.
        /// </summary>
        private bool CheckShareState()
        {
            if (IsAccountSelectorOpen || IsSharePresentationOpen || IsQRCodeOpen)
            { 
                return false;
            }
            return true;
        }
        public virtual async Task Share(IShareProperties presProps, IShareCaller? caller = null)
        {
            // Wraps the single share in a one-element collection so both overloads follow the same
            // path.
            await Share([presProps], caller);
        }

        public virtual async Task Share(IEnumerable<IShareProperties> presProps, IShareCaller? caller = null)
        {
            if (!CheckShareState())
                return;

            // The dialogs' view models are made as the first share begins, and again after CleanUp has let them go;
            // a share window reads them as soon as Share returns, also when the share stops at a check below.
            SharePresentationControlVM ??= new SharePresentationVM(this, _messageService!, _logger!, _fileSystemService!,
                isRequestStarted => _sendPresentationLogService?.OnGenerateShortLink(isRequestStarted));
            QRCodeControlVM ??= new QRCodeVM(this, _messageService!, _logger!);
            AccountSelectorControlVM ??= new AccountSelectorVM(this, _messageService!, _logger!,
                () => _sendPresentationLogService?.OnRecentAccountsInitiated());

            // Copied into a list so that VerifyAccount can remove entries without touching the
            // caller's sequence.
            _presProps = presProps?.ToList();
            _shareCaller = caller;
            var networkWrapper = ServiceLocator.Current.GetInstance<INetworkWrapper>();
            // A missing network wrapper counts as no network, because a null result is not equal
            // to true.
            if (networkWrapper?.IsNetworkAvailable() != true)
            {
                var title = _messageService.GetMessageText(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_NO_INTERNET_CONNECTION_TITLE,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM,
                    "No Internet Connection");
                var message = _messageService.GetMessageText(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_NO_INTERNET_CONNECTION_MESSAGE,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM,
                    "Make sure your device is connected to the internet.");
                var okButton = _messageService.GetMessageText(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_OK,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON,
                    "OK");
                // The share ends here, with no dialog opened and no log initialised.
                ShowError(title, message, okButton, DialogSize.Small);
                return;
            }

            if (!VerifySendType())
                return;

            // Published only after the send type passes, and only for RemoteClm (present remotely) shares.
            // ShareFinishedNotify and CleanUp publish the matching false.
            NotifyPresentRemotelyShareIsOpen(true);

            Account? account = null;
            // This setting later decides whether the account selector is skipped.
            string engageLinkAccountSelection = _settingsService.GetSetting("engage_link_account_selection__v", "engage_link_settings__v");
            switch (FirstPresProps.SendType)
            {
                case SendPresentationType.Presentation:
                    {
                        // The account is known in advance only when a parent call is active; if
                        // VerifyAccount refuses it, Share returns with every dialog flag still
                        // false.
                        if (_callReportService?.ParentCall is { } parentCall)
                        {
                            account = _sendPresDataService.GetAccount(parentCall.account__v);
                            if (account is not null && !await VerifyAccount(account))
                                return;
                        }
                    }                   
                    break;
               
                case SendPresentationType.Link:
                    {
                        engageLinkAccountSelection = "1"; //always show account selection dialog for Links
                    }
                    break;
            }
            
            // The log is initialised with the final setting value, so Link shares are logged with
            // "1".
            _sendPresentationLogService?.InitSendPresentationLog(engageLinkAccountSelection);
            
            //if opening from account we know the account, otherwise need to check account selection setting and open proper dialogs
            if (!string.IsNullOrWhiteSpace(engageLinkAccountSelection) 
                && Int32.TryParse(engageLinkAccountSelection.Trim(), out var i1)
                && Int32.TryParse("1".Trim(), out var i2)
                && i1 == i2 || account is not null)
            {
                // Reached when the trimmed setting parses to 1 or when an account was found,
                // because && binds before ||. For example, setting "0" with a parent-call account
                // still opens the share dialog, while a blank setting with no account opens the
                // selector.
                await OpenSharePresentation(account);
            }
            else
            {
                await OpenAccountSelector();
            }
        }

        /// <summary>
        /// Returns true when the selected shares may go to the account; for several shares it may
        /// first drop the restricted ones after the user agrees.
        /// </summary>
        private async Task<bool> VerifyAccount(Account account)
        {
            if (account is null)
                return false;

            // A single share gets one combined verdict, while several shares get a map for each
            // key message so that a restriction can be traced to its presentation.
            var isSingleSelection = _presProps!.Count == 1;
            KeyMessageRestriction isAllowed = KeyMessageRestriction.None;
            var restrictedPresentations = new HashSet<string>();

            var propsKeyMessages = new Dictionary<string, LogicalKeyMessage>();
            // Key messages shared by several presentations are checked once; TryAdd keeps the
            // first occurrence of each id.
            foreach (var kvPair in _presProps.SelectMany(presProp => presProp.AllKeyMessages))
                propsKeyMessages.TryAdd(kvPair.KeyMessageId, kvPair);

            if (isSingleSelection)
                isAllowed = await _sendPresDataService.AreKeyMessagesAllowed(account.Id, propsKeyMessages.Values.ToList());
            else
            {
                var keyMessageRestrictions = await _sendPresDataService.CheckKeyMessagesRestrictions(account.Id, propsKeyMessages.Values.ToList());
                foreach (var presProps in _presProps)
                    foreach(var km in presProps.AllKeyMessages)
                        if (keyMessageRestrictions.TryGetValue(km.KeyMessageId, out KeyMessageRestriction restriction) && restriction != KeyMessageRestriction.None)
                        {
                            restrictedPresentations.Add(presProps.Presentation.Id);
                            // One restricted key message is enough to mark its presentation, so
                            // the rest of that presentation's key messages are skipped.
                            break;
                        }
            }

            if (isSingleSelection)
            {
                if (isAllowed != KeyMessageRestriction.None)
                {
                    switch (isAllowed)
                    {
                        case KeyMessageRestriction.ProductRestricted:
                            // Product names of all key messages, with blanks and duplicates
                            // removed and joined with commas.
                            var km_products_names = string.Join(", ", propsKeyMessages.Values.SelectMany(km => km.GetProductNames()).Where(n => !string.IsNullOrEmpty(n)).Distinct());
                            AccountSelectorVM.ShowProductRestrictionAlert(account.FormattedName, km_products_names, _presProps.First().Presentation.Name, _messageService!, this);
                            break;

                        case KeyMessageRestriction.SegmentRestricted:
                            AccountSelectorVM.ShowSegmentRestrictionAlert(account.FormattedName, _messageService!, this);
                            break;
                    }
                    // Any restriction blocks a single share; a restriction value other than the
                    // two handled cases returns false without an alert.
                    return false;
                }
            }
            else if (restrictedPresentations.Any())
            {
                // Example: with 3 presentations selected and 1 restricted, the user is asked, and
                // on agreement 2 remain; with all 3 restricted, an alert is shown and the share is
                // refused.
                if (restrictedPresentations.Count < _presProps.Count)
                {
                    var userDecision = await AccountSelectorVM.ShowProceedWithoutRestrictedPresentationsAlert(
                        [.. _presProps.Where(x => restrictedPresentations.Contains(x.Presentation.Id)).Select(x => x.Presentation.Name)], account.FormattedName, _messageService!, this);

                    if (userDecision)
                    {
                        // Each restricted id is removed by a case-insensitive match on
                        // presentation id.
                        foreach (var restrictedPresentationId in restrictedPresentations)
                            _presProps.RemoveAt(_presProps.FindIndex(x => string.Equals(x.Presentation.Id, restrictedPresentationId, StringComparison.OrdinalIgnoreCase)));
                    }
                    else
                        return false;
                }
                else
                {
                    AccountSelectorVM.ShowAllSelectedPresentationsRestrictedAlert(_messageService!, this);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Null when no shares are held; the send type and QR code are taken from this first entry.
        /// </summary>
        private IShareProperties? FirstPresProps
        {
            get { return _presProps?.FirstOrDefault(); }
        }

        /// <summary>
        /// Passes only if the list is non-empty and every entry has the first entry's send type.
        /// Presentation shares are limited to AEShareMaxPresentations and other types to one share.
        /// Presentation, ePresence and RemoteClm need a presentation, and Link needs a non-blank
        /// link.
        /// </summary>
        private bool VerifySendType()
        {
            if (_presProps!.Count == 0)
                return false;

            var sendType = _presProps[0].SendType;

            if (sendType == SendPresentationType.Presentation)
            {
                if (_presProps.Count > ISendPresentationDataService.AEShareMaxPresentations)
                    return false;
            }
            else
            {
                if (_presProps.Count > 1)
                    return false;
            }

            foreach (var props in _presProps)
            {
                if (props.SendType != sendType)
                    return false;

                switch (props.SendType)
                {
                    case SendPresentationType.Presentation:
                        if (props.Presentation is null)
                            return false;
                        break;

                    case SendPresentationType.ePresence:
                    case SendPresentationType.RemoteClm:
                        if (props.Presentation is null)
                            return false;
                        break;

                    case SendPresentationType.Link:
                        if (string.IsNullOrWhiteSpace(props.Link))
                            return false;
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Published through the Prism event aggregator, and only when the first share is
        /// RemoteClm; other send types publish nothing.
        /// </summary>
        private void NotifyPresentRemotelyShareIsOpen(bool isOpen)
        {
            var firstPresProps = FirstPresProps;
            if (firstPresProps?.SendType == SendPresentationType.RemoteClm)
            {
                var eventAggregator = ServiceLocator.Current.GetInstance<Prism.Events.IEventAggregator>();
                var presentRemotelyShareModalEvent = eventAggregator.GetEvent<PresentRemotelyShareModalEvent>();
                presentRemotelyShareModalEvent.Publish(isOpen);
            }
        }

        private async Task OpenSharePresentation(Account? account)
        {
            // The flag is set before Init so that the parent is told the dialog is open while it
            // loads.
            IsSharePresentationOpen = true;
            await SharePresentationControlVM!.Init(_presProps!, account);
        }

        private async Task OpenAccountSelector()
        {
            IsAccountSelectorOpen = true;
            await AccountSelectorControlVM!.Init(_presProps!);
        }

        /// <summary>
        /// Closes whichever dialog is open, checked in the order selector, share, then QR code, and
        /// may open the next one. The finally block ends the share as cancelled for Cancel or Close
        /// and as completed for Nothing; other values leave the flow running.
        /// </summary>
        public async Task OnModalClose(SendPresentationOpenNext openNext)
        {
            try
            {
                if (IsAccountSelectorOpen)
                {
                    Account? account = null;
                    // The selected account is read before the selector's OnClose runs.
                    if (openNext == SendPresentationOpenNext.ShareModal && AccountSelectorControlVM!.SelectedAccount != null)
                        account = AccountSelectorControlVM.SelectedAccount!.Account;

                    IsAccountSelectorOpen = false;
                    if (AccountSelectorControlVM != null)
                        AccountSelectorControlVM.OnClose();

                    // When no account was selected, no dialog opens next.
                    if (openNext == SendPresentationOpenNext.ShareModal && account != null)
                        await OpenSharePresentation(account);
                }
                else if (IsSharePresentationOpen)
                {
                    var shortLink = string.Empty;
                    IsSharePresentationOpen = false;
                    if (SharePresentationControlVM != null)
                    {
                        // The link is read before OnClose, and the long link is used when the
                        // short link is empty.
                        shortLink = SharePresentationControlVM.ShortLinkInfo.ShortLink;
                        if (shortLink.IsNothing(true))
                            shortLink = SharePresentationControlVM.ShortLinkInfo.LongLink;
                        SharePresentationControlVM.OnClose();
                    }

                    if (openNext == SendPresentationOpenNext.QRCodeModal)
                        OpenQRCode(shortLink!);
                }
                else if (IsQRCodeOpen)
                {
                    IsQRCodeOpen = false;
                    if (QRCodeControlVM != null)
                        QRCodeControlVM.OnClose();
                }
            }
            finally
            {
                switch (openNext)
                {
                    case SendPresentationOpenNext.Cancel:
                    case SendPresentationOpenNext.Close:
                        ShareFinishedNotify(true);
                        break;

                    case SendPresentationOpenNext.Nothing:
                        ShareFinishedNotify(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Order: log completion, close the share window, notify and release the caller, then
        /// publish the RemoteClm close event.
        /// </summary>
        private void ShareFinishedNotify(bool wasCancelled)
        {
            _sendPresentationLogService!.OnSendPresentationCompleted(wasCancelled);

            if (_sendPresentationWindowContainer is not null)
                _sendPresentationWindowContainer.CloseSendPresentationWindow(wasCancelled);

            if (_shareCaller is not null)
                _shareCaller.OnShareFinished(wasCancelled, _sharePresentationControlVM?.ShortLinkInfo);
            // Cleared so that a later parent-closing event cannot notify a caller whose share has
            // already finished.
            _shareCaller = null;

            NotifyPresentRemotelyShareIsOpen(false);
        }

        private void OpenQRCode(string shortLink)
        {
            // Unlike the other dialogs, Init runs before the open flag is set.
            QRCodeControlVM!.Init(FirstPresProps!, shortLink);
            IsQRCodeOpen = true;
        }

        /// <summary>
        /// With neither container set, the error is not shown.
        /// </summary>
        public void ShowError(string title, string message, string okButton, DialogSize dialogSize = DialogSize.Small)
        {
            if (_sendPresentationParentContainer is not null)
                _sendPresentationParentContainer.ShowError(title, message, okButton, dialogSize);
            else if (_sendPresentationWindowContainer is not null)
                _sendPresentationWindowContainer.ShowError(title, message, okButton, dialogSize);
        }

        public async Task<bool> ShowPrompt(string title, string message, string okButton, string cancelButton, 
            DialogSize dialogSize = DialogSize.Small)
        {
            if (_sendPresentationParentContainer is not null)
                return await _sendPresentationParentContainer.ShowPrompt(title, message, okButton, cancelButton, dialogSize);
            
            // With neither container set, the prompt is treated as declined and false is returned.
            return (_sendPresentationWindowContainer is not null) && await _sendPresentationWindowContainer.ShowPrompt(title, message, okButton, cancelButton, dialogSize);
        }
    }
}
