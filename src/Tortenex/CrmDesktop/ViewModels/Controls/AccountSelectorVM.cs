/*
 * Runs an account picker for sharing presentations. Init loads recent accounts through
 * QueryAccounts, and a search of at least two characters replaces them with server results. The
 * list's selection fills SelectedAccounts and SelectedAccount and turns the Select button on.
 * SelectAccount then checks each chosen account against the key-message restrictions of the
 * presentations in _presProps, which may remove restricted ones, and either shows an alert or
 * closes the modal to open the share step. The spinner, account-list and zero-state flags exclude
 * one another, and _isClosed stops timer callbacks, late validation and server errors from
 * touching the UI after OnClose.
 */
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Models;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Models;
using System.Collections.ObjectModel;
using MelneDor.Common.Applications.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Infrastructure;
using SeltaVo.Settings;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.ViewModels.Controls;

/// <summary>
/// Registers itself in the constructor as the data service's error handler, so service failures
/// reach OnServerError, which shows an error and cancels the modal.
/// </summary>
public class AccountSelectorVM : BindableBaseThreadSafe, IAccountSelectorVM, IServerError {
    private readonly ISendPresentationContainer _container;
    private readonly IMessageService _messageService;
    /// <summary>
    /// Resolved from the service locator instead of the constructor, and exposed to derived classes
    /// through SendPresentationDataService.
    /// </summary>
    protected ISendPresentationDataService _sendPresDataService;
    private readonly ILogWrapper _logger;
    private bool _isRecentsVisible;
    private bool _isSelectEnabled;
    private ISendPresentationAccountVM _selectedAccount;
    private string _searchText;
    private bool _isAccountsVisible;
    private bool _isSpinnerVisible;
    private bool _isZeroStateVisible;
    /// <summary>
    /// One-shot timer that delays showing the spinner. It is non-null only while a delayed show is
    /// pending, and StartSpinner creates and clears it inside its UI dispatch.
    /// </summary>
    private Timer? _spinnerDelayTimer;
    /// <summary>
    /// Set by OnClose and reset by Init. Timer callbacks, StartSpinner's stop branch,
    /// ValidateAccount and OnServerError check it so that late completions do nothing visible.
    /// </summary>
    private bool _isClosed;
    /// <summary>
    /// One-shot watchdog around the recent-account load in Init; if it fires before Init's finally
    /// stops it, the server error path runs.
    /// </summary>
    private Timer? _timeoutTimer;
    /// <summary>
    /// Called in Init's finally, so it runs whether the recents load succeeded, threw or timed out.
    /// </summary>
    private readonly Action _onRecentAccountsInitiated;
    /// <summary>
    /// Holds the caller's list itself, not a copy, so presentations that ValidateAccount removes in
    /// multi-presentation mode are also gone from the caller's list.
    /// </summary>
    private List<IShareProperties> _presProps;
    private bool _isMultiSelect;
    private bool _showCancel = true;

    /// <summary>
    /// Emptied and refilled from scratch on every query, so results never merge across searches.
    /// </summary>
    public virtual ObservableCollection<ISendPresentationAccountVM> Accounts { get; } = new ObservableCollection<ISendPresentationAccountVM>();
    /// <summary>
    /// Mirrors the UI list's current selection. The Select button depends only on its count, and
    /// multi-select validation walks it in order.
    /// </summary>
    public ObservableCollection<ISendPresentationAccountVM> SelectedAccounts { get; } = new ObservableCollection<ISendPresentationAccountVM>();

    public AccountSelectorVM(
        ISendPresentationContainer container, 
        IMessageService messageService,
        ILogWrapper logger,
        Action onRecentAccountsInitiated) {
        _container = container;
        _messageService = messageService;
        _logger = logger;
        _onRecentAccountsInitiated = onRecentAccountsInitiated;

        // Registering this instance lets errors raised inside the data service's calls be routed
        // to OnServerError.
        _sendPresDataService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ISendPresentationDataService>();
        _sendPresDataService.SetErrorHandler(this);

        // The async methods' tasks are discarded by these lambdas, which is why SelectAccount,
        // SearchAccounts and ClearSearch each catch and log their own exceptions.
        SelectCommand = new RelayCommand(() => SelectAccount());
        CancelCommand = new RelayCommand(() => OnCancel());
        SearchAccountsCommand = new RelayCommand<string>((x) => SearchAccounts(x));
        ClearSearchCommand = new RelayCommand(() => ClearSearch());
        UpdateSelectedAccountsCommand = new RelayCommand<object>(OnAccountsSelectionChanged);
    }

    public bool ShowCancel {
        get => _showCancel;
        set => SetProperty(ref _showCancel, value);
    }
    
    public void CleanUp() { }

    /// <summary>
    /// Resets selection, search text, the closed flag and the list, then loads recents. Any
    /// exception is logged and not rethrown to the caller.
    /// </summary>
    public async Task Init(List<IShareProperties> presProps) {
        try {
            _presProps = presProps;
            _selectedAccount = null;
            // Writing the field and raising the change explicitly makes the notification fire even
            // when the value was already null.
            RaisePropertyChanged(nameof(SelectedAccount));
            _searchText = null;
            RaisePropertyChanged(nameof(SearchText));
            _isClosed = false;
            Accounts.Clear();
            // Setting this true also hides the spinner and zero state, giving a clean starting
            // view before the load.
            IsAccountsVisible = true;

            try {
                // The 15000 ms watchdog covers only the recents load and is stopped in finally. If
                // it fires first, the error dialog and cancel happen while the load may still
                // finish in the background.
                StartTimeout(true);
                await PopulateRecents();
            } finally {
                StartTimeout(false);
                _onRecentAccountsInitiated?.Invoke();
            }
        } catch (Exception e) {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// Clears the search box and enters recents mode, which makes the zero-state caption read as
    /// "No recent searches". It then loads recents with a 2000 ms spinner delay and raises
    /// FocusSearchBar with null event args.
    /// </summary>
    private async Task PopulateRecents(int limit = 5) {
        SearchText = "";
        IsRecentsVisible = true;

        await QueryAccounts(string.Empty, true, 2000);

        FocusSearchBar?.Invoke(this, null);
    }

    /// <summary>
    /// Trims the text first. Empty or whitespace text reloads recents, and one character shows an
    /// error with no query. For example, " a " becomes "a" and only shows the error, while " ab"
    /// searches for "ab". A null argument makes Trim throw, and the catch only logs it.
    /// </summary>
    public async Task SearchAccounts(string text) {
        try {
            text = text.Trim();

            if (string.IsNullOrWhiteSpace(text))
            {
                await PopulateRecents();
            }
            else if (text.Length < 2)
            {
                _container.ShowError(
                    _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_INVALID_SEARCH_TITLE,
                        MessageCatalogConstants.MSG_CAT_CLM, "Invalid Search"),
                    _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_INVALID_SEARCH_MESSAGE,
                        MessageCatalogConstants.MSG_CAT_CLM, "Your search must have 2 or more characters."),
                    _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK,
                        MessageCatalogConstants.MSG_CAT_COMMON, "OK"));
            }
            else
            {
                // Leaving recents mode before the query makes an empty result show "No accounts to
                // display".
                IsRecentsVisible = false;
                // A delay of 0 shows the spinner at once, since StartSpinner treats any delay
                // below 1 as immediate.
                await QueryAccounts(text, false, 0);
            }
        } catch (Exception e) {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// All work is dispatched to the UI thread. Start first runs the stop branch, then either shows
    /// the spinner now or arms a one-shot delay timer. Stop hides the spinner unless closed and
    /// disposes any pending timer. For example, with a 2000 ms delay and a query that finishes in
    /// 500 ms, the stop nulls the timer before it fires, so the spinner never appears.
    /// </summary>
    private void StartSpinner(bool isStart, int delay = 1000) {
        DispatcherHelper.CheckBeginInvokeOnUi(() => {
            if (isStart) {
                // Runs the stop branch first so an earlier pending delay timer is discarded before
                // a new one is armed.
                StartSpinner(false);
                if (delay < 1) {
                    IsSpinnerVisible = true;
                } else {
                    _spinnerDelayTimer = new Timer(delay) { AutoReset = false };
                    // Elapsed runs on a thread-pool thread. The null check skips showing if a stop
                    // already cleared the field, and IsSpinnerVisible marshals back to the UI
                    // itself.
                    _spinnerDelayTimer.Elapsed += (x, y) => {
                        if (_spinnerDelayTimer != null && !_isClosed) {
                            IsSpinnerVisible = true;
                        }
                    };
                    _spinnerDelayTimer.Start();
                }
            } else {
                if (!_isClosed) {
                    IsSpinnerVisible = false;
                }

                if (_spinnerDelayTimer != null) {
                    _spinnerDelayTimer.Stop();
                    _spinnerDelayTimer.Dispose();
                    _spinnerDelayTimer = null;
                }
            }
        });
    }

    /// <summary>
    /// Fires on a timer thread. It tears the watchdog down before reporting so the error is raised
    /// once for this timer.
    /// </summary>
    private void OnTimeoutTimer(object sender, ElapsedEventArgs e) {
        if (_timeoutTimer != null && !_isClosed) {
            StartTimeout(false);
            OnServerError();
        }
    }
    
    /// <summary>
    /// Start always makes a fresh one-shot timer. Stop unhooks the handler, disposes the timer and
    /// nulls the field, and does nothing when no timer exists.
    /// </summary>
    private void StartTimeout(bool isStart, int timeout = 15000) {
        if (isStart) {
            _timeoutTimer = new Timer(timeout) { AutoReset = false };
            _timeoutTimer.Elapsed += OnTimeoutTimer;
            _timeoutTimer.Start();
        } else {
            if (_timeoutTimer != null) {
                _timeoutTimer.Stop();
                _timeoutTimer.Elapsed -= OnTimeoutTimer;
                _timeoutTimer.Dispose();
                _timeoutTimer = null;
            }
        }
    }

    /// <summary>
    /// Has no catch, so service exceptions propagate to the callers, which log them. The finally
    /// still stops the spinner and chooses the zero state whenever Accounts is empty, which is also
    /// the case after an exception because the list was cleared before the await.
    /// </summary>
    protected async Task QueryAccounts(string searchText, bool isRecent, int spinnerDelay = 1000) {
        try {
            StartSpinner(true, spinnerDelay);
            // Clearing before the await removes old results while the new ones load.
            Accounts.Clear();

            IEnumerable<Account> accounts = new List<Account>().AsEnumerable();
            if (isRecent) {
                accounts = await _sendPresDataService.RecentProfessionalAccounts();
            } else {
                accounts = await _sendPresDataService.SearchProfessionalAccounts(searchText);
            }

            foreach (Account account in accounts) {
                // Each account is wrapped in a view model that shares the same data service.
                Accounts.Add(new SendPresentationAccountVM(_sendPresDataService, account));
            }
        } finally {
            StartSpinner(false);

            if (Accounts.Count == 0) {
                IsZeroStateVisible = true;
            } else {
                IsAccountsVisible = true;
            }
        }
    }
    
    public event EventHandler FocusFirstAccount;
    /// <summary>
    /// Raised after every recents load, including loads started by ClearSearch or an emptied
    /// search.
    /// </summary>
    public event EventHandler FocusSearchBar;

    protected ISendPresentationDataService SendPresentationDataService => _sendPresDataService;

    public virtual bool IsRecentsVisible {
        get => _isRecentsVisible;
        private set => SetProperty(ref _isRecentsVisible, value);
    }

    /// <summary>
    /// True also clears the spinner and zero state, keeping the three views exclusive. False leaves
    /// the other flags unchanged.
    /// </summary>
    public bool IsAccountsVisible {
        get => _isAccountsVisible;
        private set {
            if (value) {
                IsSpinnerVisible = false;
                IsZeroStateVisible = false;
            }

            SetProperty(ref _isAccountsVisible, value);
        }
    }

    /// <summary>
    /// Dispatches to the UI thread so that timer threads can set it. True hides the account list
    /// and zero state.
    /// </summary>
    public bool IsSpinnerVisible {
        get => _isSpinnerVisible;
        private set {
            DispatcherHelper.CheckBeginInvokeOnUi(() => {
                if (value) {
                    IsAccountsVisible = false;
                    IsZeroStateVisible = false;
                }

                SetProperty(ref _isSpinnerVisible, value);
            });
        }
    }

    /// <summary>
    /// True hides the other two views and refreshes ZeroStateCaption, whose text depends on
    /// IsRecentsVisible at that moment.
    /// </summary>
    public bool IsZeroStateVisible {
        get => _isZeroStateVisible;
        private set {
            if (value) {
                IsAccountsVisible = false;
                IsSpinnerVisible = false;
                OnPropertyChanged(nameof(ZeroStateCaption));
            }
            
            SetProperty(ref _isZeroStateVisible, value);
        }
    }

    /// <summary>
    /// Cleared at the start of ValidateAccount and recomputed from SelectedAccounts in its finally.
    /// </summary>
    public bool IsSelectEnabled {
        get => _isSelectEnabled;
        private set => SetProperty(ref _isSelectEnabled, value);
    }
    
    public ICommand SelectCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand SearchAccountsCommand { get; }
    public ICommand ClearSearchCommand { get; }
    public ICommand UpdateSelectedAccountsCommand { get; }

    /// <summary>
    /// Set by OnAccountsSelectionChanged only when exactly one item is selected, and null
    /// otherwise.
    /// </summary>
    public ISendPresentationAccountVM SelectedAccount {
        get => _selectedAccount;
        set => SetProperty(ref _selectedAccount, value);
    }

    public virtual string SelectAccountLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SELECT_ACCOUNT,
        MessageCatalogConstants.MSG_CAT_CLM, "Select Account");

    public string SelectLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SELECT,
        MessageCatalogConstants.MSG_CAT_COMMON, "Select");

    public string CancelLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL,
        MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

    public string RecentsLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_RECENTS,
        MessageCatalogConstants.MSG_CAT_COMMON, "Recents");

    /// <summary>
    /// Recents mode gives "No recent searches", and search mode gives "No accounts to display".
    /// </summary>
    public string ZeroStateCaption {
        get {
            if (!IsRecentsVisible) {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NO_ACCOUNTS_TO_DISPLAY,
                    MessageCatalogConstants.MSG_CAT_CLM, "No accounts to display");
            }

            return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NO_RECENT_SEARCHES,
                MessageCatalogConstants.MSG_CAT_CLM, "No recent searches");
        }
    }

    public string SearchWatermarkCaption => _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SEARCH,
        MessageCatalogConstants.MSG_CAT_COMMON, "Search");

    public string SearchText {
        get => _searchText;
        set => SetProperty(ref _searchText, value);
    }

    /// <summary>
    /// Also raises SelectAccountLabel, which is virtual, so an override can vary the label with the
    /// mode.
    /// </summary>
    public bool IsMultiSelect {
        get => _isMultiSelect;
        set {
            SetProperty(ref _isMultiSelect, value);
            RaisePropertyChanged(nameof(SelectAccountLabel));
        }
    }

    /// <summary>
    /// In multi-select mode each selected account is validated in order, stopping at the first
    /// failure, and the modal closes only if all pass. An empty SelectedAccounts leaves isValid
    /// true and closes with no check. Because validation can remove presentations from _presProps,
    /// later accounts are checked against the reduced list.
    /// </summary>
    public async Task SelectAccount() {
        try {
            if (IsMultiSelect) {
                bool isValid = true;
                foreach (var account in SelectedAccounts) {
                    isValid = await ValidateAccount(account);
                    if (!isValid)
                    {
                        break;
                    }
                }

                if (isValid)
                {
                    await _container.OnModalClose(SendPresentationOpenNext.ShareModal);
                }
            }
            else if (await ValidateAccount(SelectedAccount)) {
                await _container.OnModalClose(SendPresentationOpenNext.ShareModal);
            }
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// Shows the spinner at once and merges the key messages of all presentations into one set. It
    /// then makes a single service call: one presentation gets a single restriction verdict, and
    /// several get a per-key-message map from which restricted presentations are found. The finally
    /// always recomputes the Select button.
    /// </summary>
    private async Task<bool> ValidateAccount(ISendPresentationAccountVM account) {
        try {
            IsSelectEnabled = false;
            // "Single" here means one presentation, not one account. An empty _presProps counts as
            // zero and takes the multi-presentation path.
            bool isSingleSelection = _presProps.Count == 1;
            KeyMessageRestriction isAllowed = KeyMessageRestriction.NotRestricted;
            HashSet<string> restrictedPresentations = new HashSet<string>();

            Dictionary<string, LogicalKeyMessage> propsKeyMessages = new Dictionary<string, LogicalKeyMessage>();
            
            try
            {
                StartSpinner(true, 0);
                foreach (LogicalKeyMessage logicalKeyMessage in
                         _presProps.SelectMany(presProp => presProp.AllKeyMessages))
                {
                    // TryAdd keeps the first occurrence of each KeyMessageId, so a key message
                    // shared by two presentations is sent once.
                    propsKeyMessages.TryAdd(logicalKeyMessage.KeyMessageId, logicalKeyMessage);
                }

                if (isSingleSelection)
                {
                    isAllowed = await _sendPresDataService.AreKeyMessagesAllowed(account.Id,
                        propsKeyMessages.Values.ToList());
                }
                else
                {
                    var result = await _sendPresDataService.CheckKeyMessagesRestrictions(account.Id,
                        [..propsKeyMessages.Values]);

                    foreach (var presentation in _presProps) {
                        foreach (var logicalKeyMessage in presentation.AllKeyMessages) {
                            // Key messages missing from the result map count as not restricted.
                            if (
                                result.TryGetValue(logicalKeyMessage.KeyMessageId, out var restrictionStatus) &&
                                restrictionStatus != KeyMessageRestriction.NotRestricted
                            ){
                                restrictedPresentations.Add(presentation.Presentation.Id);
                                // One restricted key message is enough to mark its presentation,
                                // so the rest of that presentation's messages are skipped.
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                StartSpinner(false);
                // Restores the account list that the immediate spinner hid.
                IsAccountsVisible = true;
            }

            // If the modal closed during the await, no alert is shown and the modal is not closed
            // again.
            if (_isClosed) {
                return false;
            }

            if (isSingleSelection)
            {
                if (isAllowed != KeyMessageRestriction.NotRestricted)
                {
                    switch (isAllowed)
                    {
                        // Lists the distinct non-empty product names involved. If the allowed list
                        // is non-empty, it keeps names not in it; else if the restricted list is
                        // non-empty, it keeps names in it; else it keeps all. For example,
                        // products A, B and C with only A allowed give "B, C".
                        case KeyMessageRestriction.ProductRestricted:
                            var allProductsInvolved = propsKeyMessages.Values.SelectMany(km => km.GetProductNames())
                                .Where(n => !string.IsNullOrEmpty(n))
                                .Distinct();
                            var allowed = _sendPresDataService.AllowedProducts;
                            var restricted = _sendPresDataService.RestrictedProducts;
                            var restrictedProducts = string.Join(", ",
                                allowed.Count > 0
                                    ? allProductsInvolved.Where(p => !allowed.Contains(p))
                                    : restricted.Count > 0 ? allProductsInvolved.Where(p => restricted.Contains(p)) : allProductsInvolved
                            );
                            // Falls back to the first call key message's presentation name. On an
                            // empty collection FirstOrDefault yields a default tuple, and the
                            // null-conditional makes the name null.
                            var presentationName = _presProps.First().Presentation.Name;
                            if (string.IsNullOrEmpty(presentationName))
                            {
                                presentationName = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>().CallKeyMessages.FirstOrDefault().Item1?.clm_presentation_name__v;
                            }

                            ShowProductRestrictionAlert(account.FormattedName, restrictedProducts,
                                presentationName, _messageService, _container);
                            break;
                        case KeyMessageRestriction.SegmentRestricted:
                            ShowSegmentRestrictionAlert(account.FormattedName, _messageService,
                                _container);
                            break;
                    }

                    // Any result other than NotRestricted fails validation, including values that
                    // have no matching alert case.
                    return false;
                }
            }
            else if (restrictedPresentations.Any()) {
                // When only some presentations are restricted, the user is asked whether to share
                // the rest; for example, one restricted out of three prompts. When all are
                // restricted, an error is shown and validation fails.
                if (restrictedPresentations.Count < _presProps.Count)
                {
                    if (await ShowProceedWithoutRestrictedPresentationsAlert(_presProps
                            .Where(x => restrictedPresentations.Contains(x.Presentation.Id)).Select(x => x.Presentation.Name).ToHashSet(),
                            account.FormattedName, _messageService, _container))
                    {
                        foreach (var restrictedPresentationId in restrictedPresentations)
                        {
                            // Ids are matched case-insensitively, and removal shrinks the shared
                            // _presProps before the modal closes.
                            _presProps.RemoveAt(_presProps.FindIndex(x => string.Equals(x.Presentation.Id, restrictedPresentationId, StringComparison.OrdinalIgnoreCase)));
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    ShowAllSelectedPresentationsRestrictedAlert(_messageService, _container);
                    return false;
                }
            }
        }
        finally {
            CheckSelectAccountButtonState();
        }

        return true;
    }
    
    /// <summary>
    /// Formats the text only if the catalog text contains all three placeholders, and otherwise
    /// shows it unchanged. It returns the container's prompt result, and ValidateAccount treats
    /// true as consent to drop the restricted presentations.
    /// </summary>
    public static async Task<bool> ShowProceedWithoutRestrictedPresentationsAlert(HashSet<string> restrictedPresentationNames, string accountName, IMessageService messageService, ISendPresentationContainer container) {
        var messageText = messageService.GetMessageText(
            MessageCatalogConstants.MSG_CLM_CANNOT_SHARE_PARTIAL_RESTRICTED,
            MessageCatalogConstants.MSG_CAT_CLM,
            "{0} of your selected presentations cannot be shared with {1} due to product or segment restrictions. You can still share the other presentations. The presentations that cannot be shared are: {2}"
        );

        var formattedMessage = messageText;
        if (messageText.Contains("{0}") && messageText.Contains("{1}") && messageText.Contains("{2}")) {
            formattedMessage = string.Format(messageText, restrictedPresentationNames.Count, accountName, string.Join(", ", restrictedPresentationNames));
        }

        return await container.ShowPrompt(
            messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CANNOT_SHARE_TITLE,
                MessageCatalogConstants.MSG_CAT_CLM, "Cannot Share"),
            formattedMessage,
            messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SHARE,
                MessageCatalogConstants.MSG_CAT_COMMON, "Share"),
            messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL,
                MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
            DialogSize.Default700Width
        );
    }

    /// <summary>
    /// Plain error with a fixed catalog message; no names are filled in.
    /// </summary>
    public static void ShowAllSelectedPresentationsRestrictedAlert(IMessageService messageService, ISendPresentationContainer container) {
        var message = messageService.GetMessageText(
            MessageCatalogConstants.MSG_CLM_CANNOT_SHARE_ALL_RESTRICTED,
            MessageCatalogConstants.MSG_CAT_CLM,
            "The selected presentations cannot be shared due to product or segment restrictions."
        );

        container.ShowError(
            messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CANNOT_SHARE_TITLE,
                MessageCatalogConstants.MSG_CAT_CLM, "Cannot Share"),
            message,
            messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK,
                MessageCatalogConstants.MSG_CAT_COMMON, "OK")
        );
    }

    /// <summary>
    /// productName receives the comma-joined list built in ValidateAccount, and the text is
    /// formatted only when all three placeholders are present.
    /// </summary>
    public static void ShowProductRestrictionAlert(string accountName, string productName,
        string presentationName, IMessageService messageService, ISendPresentationContainer container) {
        var messageText = messageService.GetMessageText(
            MessageCatalogConstants.MSG_CALLREPORT_RESTRICT_PRESENTATION,
            MessageCatalogConstants.MSG_CAT_CALLREPORT,
            "{0} is unable to be presented the product {1} in presentation {2}"
        );

        var formattedMessage = messageText.Contains("{0}") && messageText.Contains("{1}") && messageText.Contains("{2}")
            ? string.Format(messageText, accountName, productName, presentationName)
            : messageText;

        container.ShowError(
            messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CANNOT_SHARE_TITLE,
                MessageCatalogConstants.MSG_CAT_CLM, "Cannot Share"),
            formattedMessage,
            messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK,
                MessageCatalogConstants.MSG_CAT_COMMON, "OK")
        );
    }

    /// <summary>
    /// Only the account name is filled in, and only when the text contains {0}.
    /// </summary>
    public static void ShowSegmentRestrictionAlert(string accountName, IMessageService messageService,
        ISendPresentationContainer container) {
        var messageText = messageService.GetMessageText(
            MessageCatalogConstants.MSG_CLM_RESTRICTED_SEGMENT_PRESENTATION,
            MessageCatalogConstants.MSG_CAT_CLM,
            "{0} is not in the appropriate segment(s) and therefore cannot view this presentation."
        );

        var formattedMessage = messageText;

        if (messageText.Contains("{0}"))
        {
            formattedMessage = string.Format(messageText, accountName);
        }

        container.ShowError(
            messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CANNOT_SHARE_TITLE,
                MessageCatalogConstants.MSG_CAT_CLM, "Cannot Share"),
            formattedMessage,
            messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK,
                MessageCatalogConstants.MSG_CAT_COMMON, "OK")
        );
    }

    /// <summary>
    /// The returned task is not awaited, so the catch covers only exceptions thrown before the call
    /// returns.
    /// </summary>
    private void OnCancel() {
        try {
            _container.OnModalClose(SendPresentationOpenNext.Cancel);
        } catch (Exception e) {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// Expects the UI's selection as IList&lt;object&gt;; any other argument yields null and clears
    /// both selection properties. For example, one item sets SelectedAccount and adds one entry,
    /// while three items leave SelectedAccount null and add three.
    /// </summary>
    private void OnAccountsSelectionChanged(object objList) {
        SelectedAccounts.Clear();

        // Single select updates VM current values
        IList<object> accountsIList = objList as IList<object>;
        if (accountsIList != null && accountsIList.Count == 1) {
            SelectedAccount = accountsIList[0] as ISendPresentationAccountVM;
        } else {
            SelectedAccount = null;
        }

        // Multiple select updates in another container
        if (accountsIList != null) {
            foreach (var obj in accountsIList) {
                if (obj is ISendPresentationAccountVM vm) {
                    SelectedAccounts.Add(vm);
                }
            }
        }

        OnSelectedAccountChanged();
    }

    private void OnSelectedAccountChanged() {
        CheckSelectAccountButtonState();
    }

    /// <summary>
    /// Enabled whenever anything is selected, in single- and multi-select mode alike; dispatched so
    /// that the async validation's finally can call it.
    /// </summary>
    private void CheckSelectAccountButtonState() {
        DispatcherHelper.CheckBeginInvokeOnUi(() => {
            IsSelectEnabled = SelectedAccounts.Count > 0;
        });
    }

    /// <summary>
    /// Clearing the search reloads recents, the same as submitting empty text.
    /// </summary>
    public async Task ClearSearch()
    {
        try
        {
            await PopulateRecents();
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// Stops any spinner or pending delay first, then marks the view closed so timers, late
    /// validation results and server errors do nothing visible.
    /// </summary>
    public void OnClose() {
        StartSpinner(false);
        _isClosed = true;
    }

    /// <summary>
    /// Ignored once closed. Otherwise it shows the server error on the UI thread and then closes
    /// the modal with Cancel.
    /// </summary>
    public void OnServerError() {
        if (_isClosed) {
            return;
        }

        DispatcherHelper.CheckBeginInvokeOnUi(() => {
            _container.ShowError(_messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SERVER_ERROR_TITLE,
                    MessageCatalogConstants.MSG_CAT_CLM, "Server Error"),
                _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SERVER_ERROR_MESAGE,
                    MessageCatalogConstants.MSG_CAT_CLM, "Failed to establish connection with the server. Please try again."),
                _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK,
                    MessageCatalogConstants.MSG_CAT_COMMON, "OK"));
        });

        OnCancel();
    }
}
