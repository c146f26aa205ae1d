/*
 * Runs an account search dialog that queries the local store and one remote service, then shows
 * both result lists side by side. The remote service is the network search service or the global
 * search service, chosen by two settings flags. SearchCmd runs Search, which collects both lists;
 * SearchComplete, subscribed on the UI thread in Activated, moves remote hits that already exist
 * locally into the local list and fills the bound collections. Adding a remote account goes
 * through a parent and territory selector, an import call, a local save, a mini-sync and
 * navigation to the new account. The remaining members drive the location box: saved history,
 * current position and the country whitelist check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DynamicData.Binding;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Logging;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;
using Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Features;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Common;
using SeltaVo.ViewModel.Interfaces;
using static SeltaVo.Utils.GeolocatorUtils;

namespace SeltaVo.ViewModel.Network
{
    /// <inheritdoc cref="VMAccountsLookup" />
    public class VMNASResults : VMAccountsLookup, IModalVM
    {
        /// <summary>
        /// Resolved from the service locator in the constructor. Its two flags pick the remote
        /// search mode, and they are read on every access of _isNAS and _isGAS.
        /// </summary>
        private readonly ITortenexAccountSettingsProvider TortenexSettingsProvider;
        /// <summary>
        /// The constructor fills this with three localized entries in a fixed order: the "all"
        /// option, then the HCP label, then the HCO label. Search compares SelectedAccountType with
        /// the last two to choose the person-account filter.
        /// </summary>
        public ObservableCollectionExtended<string> AccountTypes { get; } = new ObservableCollectionExtended<string>();
        /// <summary>
        /// Remote hits that have no local copy, sorted by FormattedName and capped in
        /// SearchComplete at the limit of the active mode.
        /// </summary>
        public ObservableCollectionExtended<NASAccountDto> NetworkAccounts { get; } = new ObservableCollectionExtended<NASAccountDto>();
        /// <summary>
        /// Local search matches plus local copies of remote hits, wrapped for display by
        /// ToVMNetworkAccountLookup and capped at _searchLimitNAS.
        /// </summary>
        public ObservableCollectionExtended<VMNASAccountLookup> LocalAccounts { get; } = new ObservableCollectionExtended<VMNASAccountLookup>();

        /// <summary>
        /// Most branches test _isNAS before _isGAS, so with both settings on they take the NAS
        /// path. UpdateLocalAccountsParentsFromGAS and ToVMNetworkAccountLookup test _isGAS on its
        /// own.
        /// </summary>
        private bool _isNAS => TortenexSettingsProvider.IsNetworkAccountSearchEnabled;
        private bool _isGAS => TortenexSettingsProvider.IsGlobalAccountSearchEnabled;

        /// <summary>
        /// Set to true at the end of SearchComplete. Set to false by ClearSearchResults, and kept
        /// false when SearchComplete sees that the term was too short.
        /// </summary>
        private bool _isShowingResults;
        public bool IsShowingResults { get => _isShowingResults; set => this.RaiseAndSetIfChangedTS(ref _isShowingResults, value); }

        /// <summary>
        /// Cleared by ClearSearchResults and set again once Search has passed the length check and
        /// both searches have returned.
        /// </summary>
        private bool _isNewAccountEnabled;
        public bool IsNewAccountEnabled { get => _isNewAccountEnabled; set => this.RaiseAndSetIfChangedTS(ref _isNewAccountEnabled, value); }

        /// <summary>
        /// Only CancelCmd sets this, always to true, and nothing in this class sets it back.
        /// </summary>
        private bool _isCloseRequested;
        public bool IsCloseRequested { get => _isCloseRequested; set => this.RaiseAndSetIfChangedTS(ref _isCloseRequested, value); }

        /// <summary>
        /// Works with Error and UserMessageSeverity. ShowErrorInfoBarAndLog sets all three, and
        /// ClearError resets them to hidden, empty and Info.
        /// </summary>
        private bool _isShowingUserMessage;
        public bool IsShowingUserMessage { get => _isShowingUserMessage; set => this.RaiseAndSetIfChangedTS(ref _isShowingUserMessage, value); }

        private UserMessageSeverity _userMessageSeverity;
        public UserMessageSeverity UserMessageSeverity { get => _userMessageSeverity; set => this.RaiseAndSetIfChangedTS(ref _userMessageSeverity, value); }

        /// <summary>
        /// Watched with a two-second throttle in Activated, so the too-short message is cleared
        /// once the user pauses on a valid term.
        /// </summary>
        private string _searchTerm = string.Empty;
        public string SearchTerm { get => _searchTerm; set => this.RaiseAndSetIfChangedTS(ref _searchTerm, value); }

        private string _searchTermHint = string.Empty;
        public string SearchTermHint { get => _searchTermHint; set => this.RaiseAndSetIfChangedTS(ref _searchTermHint, value); }

        private string _locationQuery = string.Empty;
        public string LocationQuery { get => _locationQuery; set => this.RaiseAndSetIfChangedTS(ref _locationQuery, value); }

        private string _locationQueryHint = string.Empty;
        public string LocationQueryHint { get => _locationQueryHint; set => this.RaiseAndSetIfChangedTS(ref _locationQueryHint, value); }

        /// <summary>
        /// Starts at the first AccountTypes entry, the "all" option, which leaves isPersonAccount
        /// null in Search so no account-type filter is applied.
        /// </summary>
        private string _selectedAccountType;
        public string SelectedAccountType { get => _selectedAccountType; set => this.RaiseAndSetIfChangedTS(ref _selectedAccountType, value); }

        private string _cancelLabel = string.Empty;
        public string CancelLabel { get => _cancelLabel; set => this.RaiseAndSetIfChangedTS(ref _cancelLabel, value); }

        //Breakout properties for Account Detail commands
        /// <summary>
        /// The display text for the View Account button
        /// </summary>
        [Reactive]
        public string ViewAccountLabel { get; set; }
        /// <summary>
        /// The display text for the Add Account button
        /// </summary>
        [Reactive]
        public string AddAccountLabel { get; set; }
        /// <summary>
        /// The display text for the New Account button
        /// </summary>
        [Reactive]
        public string NewAccountLabel { get; set; }

        private string _searchLabel = string.Empty;
        public string SearchLabel { get => _searchLabel; set => this.RaiseAndSetIfChangedTS(ref _searchLabel, value); }

        private string _noSearchResults = string.Empty;
        public string NoSearchResults { get => _noSearchResults; set => this.RaiseAndSetIfChangedTS(ref _noSearchResults, value); }

        private string _localAccountMessage = string.Empty;
        /// <summary>
        /// The setter also raises a change for LocalAccountsCountPlus, because the "+" suffix
        /// depends on whether this message is blank.
        /// </summary>
        public string LocalAccountMessage
        {
            get => _localAccountMessage;
            set =>
                this.RaiseAndSetIfChangedTS(ref _localAccountMessage, value).Do(_ =>
                    this.RaisePropertyChanged(nameof(LocalAccountsCountPlus)));
        }

        /// <summary>
        /// Example: 20 local rows with the limit message set gives "20+". Three rows with an empty
        /// message gives "3". Zero rows gives "0" even though the "no results" message is set then.
        /// </summary>
        public string LocalAccountsCountPlus => $"{LocalAccounts.Count}" + ((LocalAccounts.Count > 0 && !String.IsNullOrWhiteSpace(LocalAccountMessage)) ? "+" : "");

        private string _networkAccountMessage = string.Empty;
        /// <summary>
        /// Same pattern as LocalAccountMessage: a change here also refreshes
        /// NetworkAccountsCountPlus.
        /// </summary>
        public string NetworkAccountMessage
        {
            get => _networkAccountMessage;
            set =>
                this.RaiseAndSetIfChangedTS(ref _networkAccountMessage, value).Do(_ =>
                    this.RaisePropertyChanged(nameof(NetworkAccountsCountPlus)));
        }

        /// <summary>
        /// Example: 15 rows shown while the limit message is set gives "15+". The suffix needs at
        /// least one row and a non-blank message.
        /// </summary>
        public string NetworkAccountsCountPlus => $"{NetworkAccounts.Count}" + ((NetworkAccounts.Count > 0 && !String.IsNullOrWhiteSpace(NetworkAccountMessage)) ? "+" : "");

        private string _searchingMessage = string.Empty;
        /// <summary>
        /// The constructor writes the backing field directly, so the localized text is in place
        /// before any binding reads it and no change event fires.
        /// </summary>
        public string SearchingMessage { get => _searchingMessage; set => this.RaiseAndSetIfChangedTS(ref _searchingMessage, value); }

        private string _labelInsideTerritory = string.Empty;
        /// <summary>
        /// The constructor assigns both territory labels through their backing fields.
        /// </summary>
        public string LabelInsideTerritory { get => _labelInsideTerritory; set => this.RaiseAndSetIfChangedTS(ref _labelInsideTerritory, value); }
        private string _labelOutsideTerritory = string.Empty;
        public string LabelOutsideTerritory { get => _labelOutsideTerritory; set => this.RaiseAndSetIfChangedTS(ref _labelOutsideTerritory, value); }

        private NASAccountDto _selectedNetworkAccount;
        /// <summary>
        /// Apart from driving the detail panel, this is the account that ImportAccounts sends and
        /// that ImportAccountsComplete looks for among the saved records.
        /// </summary>
        public NASAccountDto SelectedNetworkAccount
        {
            get => _selectedNetworkAccount;
            set => this.RaiseAndSetIfChangedTS(ref _selectedNetworkAccount, value);
        }

        private VMNASAccountLookup _selectedLocalAccount;
        public VMNASAccountLookup SelectedLocalAccount
        {
            get => _selectedLocalAccount;
            set => this.RaiseAndSetIfChangedTS(ref _selectedLocalAccount, value);
        }

        private VMNASAccountLookup _selectedAccountDetail;
        /// <summary>
        /// Set from whichever list was clicked last. A network row is converted through
        /// ToVMNASAccountLookup, a local row is used as it is.
        /// </summary>
        public VMNASAccountLookup SelectedAccountDetail
        {
            get => _selectedAccountDetail;
            set => this.RaiseAndSetIfChangedTS(ref _selectedAccountDetail, value);
        }

        /// <summary>
        /// Becomes true as soon as either the local or the network selection is non-null, and false
        /// when both are null.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isShowingAccountDetail;
        public bool IsShowingAccountDetail => _isShowingAccountDetail.Value;

        private readonly INetworkAccountSearchService _networkAccountSearchService;
        private readonly IGlobalAccountSearchService _globalAccountSearchService;
        private readonly IGlobalAccountImportService _globalAccountImportService;
        private readonly IAccountImportService _accountImportService;
        private readonly IAuthProvider _authProvider;
        private readonly AccountDataService _accountDataService;
        /// <summary>
        /// The two lists in the output tuple are the raw remote hits and the raw local matches.
        /// SearchComplete splits and caps them.
        /// </summary>
        public ReactiveCommand<Unit, (List<NASAccountDto> NASResults, List<MAccount> LocalResults)> SearchCmd { get; private set; }
        public ReactiveCommand<Unit, Unit> AddAccountCmd { get; private set; }
        /// <summary>
        /// Input is the territory API names and the parents chosen in the selector. The output is
        /// the import response, or null when no network account is selected.
        /// </summary>
        public ReactiveCommand<(IList<string> Territories, IList<MNetworkAccountParent> Parents), NASImportResultDto> ImportAccountsCmd { get; set; }
        /// <summary>
        /// Returns true after setting IsCloseRequested, because the lambda's value is that of the
        /// assignment.
        /// </summary>
        public ReactiveCommand<Unit, bool> CancelCmd { get; private set; }

        /// <summary>
        /// 20 caps network-service requests, local searches and most per-list display limits. 50
        /// caps global-service requests and, in that mode, the network list.
        /// </summary>
        private readonly int _searchLimitNAS = 20;
        private readonly int _searchLimitGAS = 50;
        /// <summary>
        /// Built in the constructor from two catalog messages joined with a space. It is shown when
        /// a list reaches its limit.
        /// </summary>
        private readonly string _searchLimitMsg = string.Empty;
        private readonly string _networkSessionGuid = Guid.Empty.ToString();
        /// <summary>
        /// Localized labels that SelectedAccountType is compared with, so the comparison works in
        /// any language.
        /// </summary>
        private readonly string _hcpAccountType = string.Empty;
        private readonly string _error = string.Empty;
        /// <summary>
        /// This block of messages is only filled in the global-search branch of the constructor. In
        /// the other mode they stay empty strings.
        /// </summary>
        private readonly string _errorInSync = string.Empty;
        private readonly string _errorSyncFailedTitle = string.Empty;
        private readonly string _errorInMiniSync = string.Empty;
        private readonly string _gasPartialSync = string.Empty;
        private readonly string _errorNoTerritoryAligned = string.Empty;
        private readonly string _errorNoInternet = string.Empty;
        private readonly string _errorNoConnection = string.Empty;
        /// <summary>
        /// Used as the catalog fallback for the HCP label, in the external-id lookup, and as a type
        /// code against NWAccountType.
        /// </summary>
        private const string HCP = "HCP";
        private readonly string _hcoAccountType = string.Empty;
        private const string HCO = "HCO";
        /// <summary>
        /// Compared through IsSameAs against the ResponseStatus of both import responses.
        /// </summary>
        private const string _success = "success";
        private readonly string _noNetworkResultsMsg = string.Empty;
        private readonly string _noLocalResultsMsg = string.Empty;
        /// <summary>
        /// Resolved for the login user's country. When it is set, network-mode matching between
        /// remote hits and local records uses the external id instead of "id".
        /// </summary>
        private readonly string _externalIdFieldName = string.Empty;
        private readonly string _searchErrorMessage = string.Empty;
        /// <summary>
        /// Besides being shown to the user, this value marks a length failure. SearchComplete and
        /// CheckSearchTermLength compare Error against it to tell this error apart from others.
        /// </summary>
        private readonly string _searchInputErrorMessage = string.Empty;
        private readonly string _accountAddConfirmationLabel = string.Empty;
        private readonly string _yesLabel = string.Empty;
        private readonly string _noLabel = string.Empty;
        private readonly string _okLabel = string.Empty;
        #region search inputs
        public VMAccountDetail ParentAccountDetail { get; set; }
        public Boolean EntryPointAccountDetail { get; set; } = false;
        #endregion

        public VMNASResults(
            INetworkAccountSearchService networkAccountSearchService,
            IGlobalAccountSearchService globalAccountSearchService,
            IGlobalAccountImportService globalAccountImportService,
            IAuthProvider authProvider,
            AccountDataService accountDataService,
            IAccountImportService accountImportService)
        {
            // Must come first in the constructor: _isNAS and _isGAS read this provider, and the
            // mode-specific messages below depend on them.
            TortenexSettingsProvider = ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>();
            _networkAccountSearchService = networkAccountSearchService;
            _globalAccountSearchService = globalAccountSearchService;
            _globalAccountImportService = globalAccountImportService;
            _authProvider = authProvider;
            _accountDataService = accountDataService;
            _accountImportService = accountImportService;
            // Reads MUser.LoginUser, so a user has to be logged in before this view model is
            // built.
            _externalIdFieldName = RepoNetwork.GetCRMExternalIdAPIName("account__v", HCP, MUser.LoginUser.country_code__v);
            _searchLimitMsg = $"{MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_SEARCH_WARNING_LIMIT, MessageCatalogConstants.MSG_CAT_NETWORK, "Too many rows match your search criteria.")} {MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_SEACH_WARNING_REFINE, MessageCatalogConstants.MSG_CAT_NETWORK, "Please refine your search.")}";
            // The order of these three Adds matters: the First() call below selects the "all"
            // entry, and Search relies on the HCP and HCO labels stored in the fields.
            AccountTypes.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "ALL"));
            _hcpAccountType = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_HCP, MessageCatalogConstants.MSG_CAT_NETWORK, HCP);
            AccountTypes.Add(_hcpAccountType);
            _hcoAccountType = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_HCO, MessageCatalogConstants.MSG_CAT_NETWORK, HCO);
            AccountTypes.Add(_hcoAccountType);

            SelectedAccountType = AccountTypes.First();

            // The empty-result and connection messages differ per mode. If neither setting is on,
            // they all stay empty strings.
            if (_isNAS)
            {
                _noNetworkResultsMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_NO_NETWORK_RESULTS, MessageCatalogConstants.MSG_CAT_NETWORK, "No Network Results");
                _noLocalResultsMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_NO_LOCAL_RESULTS, MessageCatalogConstants.MSG_CAT_NETWORK, "No Local Results");
                _searchErrorMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_CONN_ERROR, MessageCatalogConstants.MSG_CAT_NETWORK, "Unable to connect to Tortenex Network. The list of matches may not be complete.");
            }
            else if (_isGAS)
            {
                _noNetworkResultsMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.GAS_NO_OUTSIDE_RESULTS, MessageCatalogConstants.MSG_CAT_GAS, "No outside territory results.");
                _noLocalResultsMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.GAS_NO_INSIDE_RESULTS, MessageCatalogConstants.MSG_CAT_GAS, "No inside territory results.");
                _searchErrorMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.GAS_CONNECT_ERROR, MessageCatalogConstants.MSG_CAT_GAS, "Unable to connect to Tortenex CRM. The list of matches may not be complete.");
                _errorInSync = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.GAS_SYNC_ERROR, MessageCatalogConstants.MSG_CAT_GAS, "An error occurred during the sync.");
                _errorSyncFailedTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SYNC_FAILED, MessageCatalogConstants.MSG_CAT_TABLET, "Sync Failed");
                _gasPartialSync = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.GAS_PARTIAL_SYNC, MessageCatalogConstants.MSG_CAT_GAS, "Not all child account records were successfully synced down for the account. Perform an incremental sync to download the rest of the account's related records.");
                _errorNoInternet = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NO_CONNECTION3, MessageCatalogConstants.MSG_CAT_TABLET, "You are not connected to the internet or the server couldn't be reached.\nPlease try again when you are connected.");
                _errorNoConnection = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONNECTION_REQUIRED_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Connection Required");
                _errorNoTerritoryAligned = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.GAS_NO_TERRITORY_ALIGNED_ERROR, MessageCatalogConstants.MSG_CAT_GAS, "Unable to assign to a territory because the user is not aligned to any territories.");
            }

            CancelLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            SearchLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");
            ViewAccountLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW_ACCOUNT, MessageCatalogConstants.MSG_CAT_COMMON, "View Account");
            AddAccountLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_ADD_ACCOUNT, MessageCatalogConstants.MSG_CAT_NETWORK, "Add Account");
            NewAccountLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ACCTSOUNDEX_NEWACCT_SUBTITLE, MessageCatalogConstants.MSG_CAT_ACCOUNTSOUNDEX, "New Account");
            SearchTermHint = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_SEARCH_TERMS_HINT, "Network", "Search Terms:");
            LocationQueryHint = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_SEARCH_LOCATION_HINT, MessageCatalogConstants.MSG_CAT_NETWORK, "City, State or Address of HCP/HCO");
            _accountAddConfirmationLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_CONFIRM_ADD_ACCOUNT, MessageCatalogConstants.MSG_CAT_NETWORK, "Add this account to your territory?");
            _yesLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes");
            _noLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "No");
            _okLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "Ok");
            // Uses a catalog key from another message category with a two-character default, which
            // matches the length rule in Search and CheckSearchTermLength.
            _searchInputErrorMessage = MessageManager.getMessageCatalogWithDefault("MIN_CHARS", MessageCatalogConstants.MSG_CAT_SPHEREOFINFLUENCE, "Enter at least 2 characters");

            _searchingMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCHING, MessageCatalogConstants.MSG_CAT_COMMON, "Searching...");
            _error = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error");
            _errorInMiniSync = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MINISYNC_FAILED, MessageCatalogConstants.MSG_CAT_NETWORK, "Cannot perform the mini-sync.  Please try a normal sync.");
            _labelInsideTerritory = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_INSIDE_TERRITORY, MessageCatalogConstants.MSG_CAT_NETWORK, "Inside Territory");
            _labelOutsideTerritory = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_OUTSIDE_TERRITORY, MessageCatalogConstants.MSG_CAT_NETWORK, "Outside Territory");

            // SearchCmd only produces the result tuple. Showing it is left to SearchComplete,
            // which is subscribed in Activated.
            SearchCmd = ReactiveCommand.CreateFromTask< (List<NASAccountDto>, List<MAccount>)>(Search);
            CancelCmd = ReactiveCommand.Create<bool>(() => IsCloseRequested = true);
            // AddAccountCmd is not among the busy commands. The NAS import is tracked through
            // ImportAccountsCmd, and the GAS import calls StartBusy itself.
            AddAccountCmd = ReactiveCommand.Create(AddAccount);

            // Merges both selections into one flag, so the detail panel stays open while either
            // list has a selected row.
            IObservable<bool> selectedChanged = this.WhenAnyValue(
                vm => vm.SelectedLocalAccount,
                vm => vm.SelectedNetworkAccount,
                (VMNASAccountLookup x, NASAccountDto y) => x != null || y != null);
            // Starts as false so the panel is hidden before anything is selected.
            _isShowingAccountDetail = selectedChanged.ToProperty(this, vm => vm.IsShowingAccountDetail, initialValue: false);
            // Wraps ImportAccounts so that its execution counts toward the busy state and its
            // result reaches ImportAccountsComplete.
            ImportAccountsCmd = ReactiveCommand.CreateFromTask<(IList<string> territories, IList<MNetworkAccountParent> parents), NASImportResultDto>(x => ImportAccounts(x));
        }

        /// <summary>
        /// Each subscription is tied to the activation's disposable, so all of them end when the
        /// view deactivates. Results are moved to the UI thread because they update bound
        /// collections.
        /// </summary>
        protected override bool Activated(CompositeDisposable disposable)
        {
            SearchCmd.ObserveOn(RxApp.MainThreadScheduler).Subscribe(SearchComplete).DisposeWith(disposable);
            // ImportAccountsComplete wraps its own body in a try/catch, so the async lambda does
            // not leave an exception unobserved on this subscription.
            ImportAccountsCmd.ObserveOn(RxApp.MainThreadScheduler).Subscribe(async r => await ImportAccountsComplete(r)).DisposeWith(disposable);

            // Selecting a local row clears the network selection, and the reverse is done below.
            // The null filters keep the clearing from feeding back into the other handler.
            this.WhenAnyValue(vm => vm.SelectedLocalAccount)
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    SelectedNetworkAccount = null;
                    SelectedAccountDetail = x;
                }).DisposeWith(disposable);
            this.WhenAnyValue(vm => vm.SelectedNetworkAccount)
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    SelectedLocalAccount = null;
                    // Network rows are DTOs, so they are converted into the same lookup type as
                    // local rows before being shown as the detail.
                    SelectedAccountDetail = ToVMNASAccountLookup(x);
                }).DisposeWith(disposable);
            // After the term has been still for two seconds, CheckSearchTermLength removes the
            // too-short error if the term is now valid. It never adds the error.
            this.WhenAnyValue(vm => vm.SearchTerm)
                .Throttle(TimeSpan.FromSeconds(2))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => CheckSearchTermLength())
                .DisposeWith(disposable);

            // The base activation runs after the subscriptions above are in place.
            return base.Activated(disposable);
        }

        /// <summary>
        /// Adds both search and import execution to the base class's busy sources, so either one
        /// shows the busy state.
        /// </summary>
        protected override IList<IObservable<bool>> GetBusyCommands() =>
            base.GetBusyCommands().AddAll(SearchCmd.IsExecuting, ImportAccountsCmd.IsExecuting);

        /// <summary>
        /// Maps the combined busy flag onto the base spinner calls, with no message text.
        /// </summary>
        protected override void BusyCommandsChanged(bool isBusy)
        {
            if (isBusy)
                base.StartBusy(null);
            else
                base.StopBusy();
        }

        /// <summary>
        /// Returns the preview field set for the active mode: the NAS business or person set
        /// depending on the flag, the GAS set otherwise, or a new empty set when neither mode is
        /// on.
        /// </summary>
        public ISet<string> GetCustomizableFields(bool isPersonAccount)
        {
            if (_isNAS)
            {
                if(!isPersonAccount)
                    return TortenexSettings.NASBusinessResultFields;
                else
                    return TortenexSettings.NASPersonResultFields;
            }
            else if (_isGAS)
            {
                return TortenexSettings.GASPreviewFields;
            }

            return new HashSet<string>();
        }

        /// <summary>
        /// The location history is saved and the old results are cleared first. Then the local
        /// query runs, and one remote search is awaited depending on the mode. Both lists are
        /// returned even when empty, so SearchComplete always gets a result.
        /// </summary>
        public async Task<(List<NASAccountDto>, List<MAccount>)> Search()
        {
          var networkResults = new List<NASAccountDto>();
          var localResults   = new List<MAccount>();

          // Saves the location text before the search, so it is in the history even if the search
          // finds nothing.
          ReserveLocationHistory();
          // Also clears any earlier error, so a stale message does not survive a new search.
          ClearSearchResults();

          // A term matching the CJK regex is accepted even with one character.
          var isSearchTermCJK = AppConst.CjkRegex.IsMatch(SearchTerm);
          // Example: "a" is rejected and "ab" passes. A single character that matches the regex
          // also passes.
          if (SearchTerm.Length < 2 && !isSearchTermCJK)
          {
            // Sets Error to the input message. When SearchComplete later receives the two empty
            // lists, it uses that value to keep results hidden.
            ShowErrorInfoBarAndLog(_searchInputErrorMessage, $"Search term is too short: '{SearchTerm}'");
            return (networkResults, localResults);
          }

          // HCP gives true, HCO gives false, and the "all" entry gives null, which means no filter
          // on person accounts.
          var isPersonAccount = SelectedAccountType == _hcpAccountType ? true : (SelectedAccountType == _hcoAccountType ? (Boolean?)false : null);

          // SearchLocalAccounts contains no await, so it runs to the end inside this call. The
          // await below only takes its result.
          var localTask = SearchLocalAccounts(SearchTerm, isSearchTermCJK, isPersonAccount);

          if (_isNAS)
          {
            // In network mode, the remote search runs only after the cache has been cleared. If
            // clearing returns false, networkResults stays empty.
            var cleared = await _networkAccountSearchService.InvalidateCache(_authProvider.SessionId, _networkSessionGuid);
            if (cleared)
            {
              var response = await _networkAccountSearchService.SearchNetwork(_authProvider.SessionId, _networkSessionGuid, SearchTerm, LocationQuery, isPersonAccount, _searchLimitNAS);
              // A null response or a null array makes the lifted comparison false, so the empty
              // list is kept.
              if (response?.SearchResults?.Length > 0)
                networkResults = response.SearchResults.ToList();
            }
          }
          else if (_isGAS)
          {
            var searchResult = await _globalAccountSearchService.GlobalAccountSearchAsync(_authProvider.SessionId, _networkSessionGuid, SearchTerm, LocationQuery, isPersonAccount, _searchLimitGAS);
            if ( searchResult?.AccountDetails?.Length > 0)
            {
              // Global results are converted into the network DTO shape, so SearchComplete handles
              // both modes with one type.
              networkResults = GAStoNASAccountDataUtils.ToNASAccountDtoList(searchResult);
            }
          }

          localResults = await localTask;
          // Reached only after a search that passed the length check. A failing remote call throws
          // out of the command before this line.
          IsNewAccountEnabled = true;

          return (networkResults, localResults);
        }

        /// <summary>
        /// Rebuilds both bound lists. Remote hits that already exist locally are shown in the local
        /// list with their local record, and the status message under each list is set.
        /// </summary>
        void SearchComplete((List<NASAccountDto> NASResults, List<MAccount> LocalResults) searchResults)
        {
            LocalAccounts.Clear();
            NetworkAccounts.Clear();

            // The input-error case: Search returned two empty lists after setting Error to the
            // length message, so the result area stays hidden and no "no results" text appears.
            if (searchResults.LocalResults.Count == 0 && searchResults.NASResults.Count == 0 && Error == _searchInputErrorMessage)
            {
              IsShowingResults = false;
              return;
            }

            // Network mode with a configured external id field matches on that field. Otherwise
            // matching uses "id". Example: in global mode idFieldName is always "id".
            string idFieldName = _isNAS && _externalIdFieldName?.IsSomething() == true ? _externalIdFieldName : "id";

            // Finds local accounts whose id field holds any remote hit's key: Id when matching on
            // "id", ExternalId otherwise.
            var localAccounts = RepoAccounts.SearchLocalMatchingAccounts(idFieldName == "id" ? searchResults.NASResults.Select(x => x.Id).ToHashSet() : searchResults.NASResults.Select(x => x.ExternalId).ToHashSet(), idFieldName);
            // Keys in the same form as the remote hits, so the filter below can drop the hits that
            // already exist locally.
            var matchingLocalAccountIds = localAccounts.Select(x => idFieldName == "id" ? x.Id : x.NetworkId).ToList();
            var matchingLocalRecordIds = localAccounts.Select(x => x.Id).ToList();

            // Keeps only the remote hits without a local copy. Example: 20 hits of which 5 are
            // local leaves 15 here.
            var nasResults = idFieldName == "id" ? searchResults.NASResults.Where(x => !matchingLocalAccountIds.Contains(x.Id)).ToList() : searchResults.NASResults.Where(x => !matchingLocalAccountIds.Contains(x.ExternalId)).ToList();

            // Reloads the matched local records through the data service and skips the query when
            // nothing matched.
            IList<MAccount> localResults = matchingLocalRecordIds.Count == 0 ? new List<MAccount>() : _accountDataService.ExecuteQuery(x => matchingLocalRecordIds.Contains(x.id));

            // Local search results come first, then the reloaded copies of remote hits, capped at
            // 20 in both modes.
            LocalAccounts.AddRange(searchResults.LocalResults.Union(localResults).Take(_searchLimitNAS).Select(ToVMNetworkAccountLookup));
            UpdateLocalAccountsParentsFromGAS(searchResults.NASResults);

            // 20 in network mode and 50 in global mode, matching the request limits sent in
            // Search.
            int lookupLimit = _isNAS ? _searchLimitNAS : _searchLimitGAS;
            NetworkAccounts.AddRange(nasResults.OrderBy(x => x.FormattedName).Take(lookupLimit));

            // An empty network list shows the "no results" text when the internet is reachable and
            // the connection warning otherwise. It is also empty when every remote hit was already
            // local.
            if (NetworkAccounts.Count == 0)
            {
              NetworkAccountMessage = CommFunc.IsInternet() ? _noNetworkResultsMsg : _searchErrorMessage;
            }
            else if (searchResults.NASResults.Count >= lookupLimit)
            {
              NetworkAccountMessage = _searchLimitMsg;
            }
            else
            {
              NetworkAccountMessage = string.Empty;
            }

            // The local list uses the 20 cap in both modes, so a full list of 20 rows shows the
            // limit message.
            if (LocalAccounts.Count == 0)
            {
              LocalAccountMessage = _noLocalResultsMsg;
            }
            else if (LocalAccounts.Count >= _searchLimitNAS)
            {
              LocalAccountMessage = _searchLimitMsg;
            }
            else
            {
              LocalAccountMessage = string.Empty;
            }

            IsShowingResults = true;
        }

        /// <summary>
        /// In global mode, copies parent names from each remote hit onto the local row with the
        /// same account id. Remote Ids must be unique here, since ToDictionary throws on a repeated
        /// key.
        /// </summary>
        private void UpdateLocalAccountsParentsFromGAS(List<NASAccountDto> networkAccounts)
        {
            if (_isGAS)
            {
                var accountsByID = networkAccounts.ToDictionary(n => n.Id, n => n);
                foreach (var local in LocalAccounts)
                {
                    if (accountsByID.TryGetValue(local.Account.id, out var network))
                    {
                        if (network.Details?.ParentAccounts?.Length > 0)
                        {
                            // Takes the first 20 parents by name and then skips names already on
                            // the row. Example: 25 parents with 3 of the first 20 already shown
                            // adds 17.
                            var gasParents = network.Details.ParentAccounts
                                .OrderBy(x => x.FormattedName)
                                .Take(_searchLimitNAS)
                                .Where(p => !local.ParentNameData.Any(existing => existing.AdrressOrNameDisplay == p.FormattedName))
                                .Select(p => new AddressOrParentNameData { AdrressOrNameDisplay = p.FormattedName });
                            local.ParentNameData.AddRange(gasParents);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up matching ids with a cap of 21 and loads each account with the display fields
        /// and the configured external id. It then filters by account type, sorts by LookupSortName
        /// and finally applies the location filter.
        /// </summary>
        internal async Task<List<MAccount>> SearchLocalAccounts(string searchString, bool isSearchTermCJK, bool? isPersonAccount = null)
        {
            List<MAccount> matchingAccounts = new List<MAccount>();
            // search for local accounts that match ...
            HashSet<string> matchingAccountIds = MAccount.SearchAccount(searchString, isSearchTermCJK, 
                                              PersonOnly,      // ispersonaccount__v
                                              _searchLimitNAS + 1,    // maxResults
                                              false,           // patientonly
                                              null);           // slsetup__v

            // The base display fields. Detail fields from the two local network-account
            // definitions are added to them, cleaned first by AccountFieldsCleanup.
            var accountFields = new HashSet<string>() { "name__v", "ispersonaccount__v", "object_type__v", "formatted_name__v", "primary_parent__v", "account_identifier__v" };
            accountFields.UnionWith(GAStoNASAccountDataUtils.AccountFieldsCleanup(MNetworkAccount.LocalGroupDetails));
            accountFields.UnionWith(GAStoNASAccountDataUtils.AccountFieldsCleanup(MNetworkAccount.LocalPersonDetails));
            // Skipped when no external id field is configured for the user's country.
            if (_externalIdFieldName.IsSomething())
            {
                accountFields.Add(_externalIdFieldName);
            }

            List<MAccount> accountsWithAddress = FetchAccountObjects(matchingAccountIds, accountFields);
            if (accountsWithAddress.Count > 0)
            {
                // Filtering happens after loading, so the returned list can be shorter than the 21
                // ids found. A null filter keeps every account.
                if (isPersonAccount == true) // filter only person accounts
                    accountsWithAddress = accountsWithAddress.Where(x => x.ispersonaccount__v == true).ToList();
                else if (isPersonAccount == false)
                    accountsWithAddress = accountsWithAddress.Where(x => x.ispersonaccount__v == false).ToList();

                // Skipped when nothing was loaded, which leaves the empty list created at the
                // start.
                matchingAccounts = accountsWithAddress.OrderBy(x => x.LookupSortName).ToList();
            }

            // The location filter runs on the sorted list and keeps its order.
            return FilterByLocation(matchingAccounts, LocationQuery);
        }

        /// <summary>
        /// Keeps an account only if at least one of its child addresses reports a hit for the
        /// query. An empty query or an empty list is returned unchanged.
        /// </summary>
        private List<MAccount> FilterByLocation(List<MAccount> accounts, string locationQuery)
        {
            if (string.IsNullOrEmpty(locationQuery) || accounts.Count == 0)
            {
                return accounts;
            }

            List<MAccount> filtered = new List<MAccount>();
            foreach (MAccount account in accounts)
            {
                // Reads the "address__vr" child records, so the addresses must be loaded on each
                // account for it to pass.
                List<MAddress> address = account.GetChild("address__vr").Cast<MAddress>().ToList();
                if (address.Any(addr => addr.IsSearchHit(locationQuery)))
                {
                    filtered.Add(account);
                }
            }

            return filtered;
        }

        /// <summary>
        /// Hands off to the import flow of the active mode. With neither mode on, it does nothing.
        /// </summary>
        private async void AddAccount()
        {
            if (_isNAS)
            {
                AddNetworkAccount();
            }
            else if (_isGAS)
            {
                AddGlobalAccount(SelectedNetworkAccount);
            }
        }

        /// <summary>
        /// The network-mode add flow. It fills the parent and territory selector according to three
        /// settings, asks for confirmation, and then runs ImportAccountsCmd with the chosen
        /// territories and parents.
        /// </summary>
        private async void AddNetworkAccount()
        {
          var vmAccountSelector = ServiceLocator.Current.GetInstance<VMAccountParentSelector>();
          // Parents are offered only when this setting equals 1. The other two settings decide
          // whether territories are picked by the user or all assigned.
          bool addParentsToTerritory = TortenexSettings.AddParentsToTerritory == 1;
          bool userAssignedTerritory = TortenexSettings.IsEnableUserAssignedTerr();
          bool assignAll = TortenexSettings.IsNetworkAssigningAllTerrs();
          var territories = new List<ITerritoryObject>();

          if (addParentsToTerritory)
          {
            if (SelectedNetworkAccount?.Details?.ParentAccounts != null)
            {
              // Each remote parent carries its network ids. The primary parent added below carries
              // only a name, so it has no ids to send with an import.
              var parents = SelectedNetworkAccount.Details.ParentAccounts.Select(NASParentAccountDtoToMNetworkAccountParent).ToList();
              var primaryParent = SelectedNetworkAccount.Details.Fields.FirstOrDefault(x => x.FieldName.IsSameAs("PrimaryParent"));
              if(primaryParent != null)
                parents.Add(new MNetworkAccountParent { Name = primaryParent.Value.ToString() });

              // Parents with an empty name are not offered in the selector.
              vmAccountSelector.Accounts.AddRange(parents.Where(x => x.Name.IsSomething()));
            }
          }

          // The user's territories are loaded, and sorted, only when either territory setting is
          // on. Otherwise the empty list from the start is kept.
          if(userAssignedTerritory || assignAll)
          {
            territories = RepoTerritory.GetUserTerritories(true);
            territories?.Sort();
          }

          // The selector lists territories only in user-assigned mode. In assign-all mode they are
          // sent without being shown.
          if(userAssignedTerritory)
            vmAccountSelector.Territories.AddRange(territories);

          var mainVm = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();

          // Read as (!parents && !userAssigned) || modal. Example: with both settings off, the
          // modal is skipped by short-circuit and confirm starts as true. With either setting on,
          // the modal must return Success.
          var confirm = !addParentsToTerritory
            && !userAssignedTerritory
            || await mainVm.ShowModal(vmAccountSelector) == ExecResult.Success;

          if (confirm)
          {
            // The yes/no prompt is skipped in user-assigned mode, since picking territories in the
            // selector already served as confirmation.
            if (!userAssignedTerritory) //No need to display an additional dialog when the user can already select the territories to use
              confirm = await ServiceLocator.Current.GetInstance<IDialogService>().ShowDialogAsync(new UserPromptInfo(AddAccountLabel, _accountAddConfirmationLabel, _noLabel, _yesLabel)) == ContentDialogResult.Primary;
            if (confirm)
            {
              // Territories are the selector's picks in user-assigned mode, all user territories
              // in assign-all mode, and an empty list when neither mode is on.
              ImportAccountsCmd.ExecuteSafe((userAssignedTerritory? vmAccountSelector.SelectedTerritories.Select(x=>x.ApiName).ToList():territories.Select(x => x.ApiName).ToList(), vmAccountSelector.SelectedAccounts.ToList()));
            }
          }
        }

        /// <summary>
        /// Keeps the parent name for display along with both network ids that ImportAccounts needs.
        /// </summary>
        private MNetworkAccountParent NASParentAccountDtoToMNetworkAccountParent(NASParentAccountDto parent)
        {
            return new MNetworkAccountParent() { Name = parent.FormattedName, NetworkID = parent.ParentAccountExternalId, RelationshipNetworkId = parent.ParentRelExternalId };
        }

        /// <summary>
        /// Sends the selected network account's external id together with the chosen parents and
        /// territories, the current search inputs and the 20 limit. It returns null when nothing is
        /// selected, and ImportAccountsComplete reports that as a network or server error.
        /// </summary>
        private async Task<NASImportResultDto> ImportAccounts((IList<string> Territories, IList<MNetworkAccountParent> Parents) importData)
        {
            NASImportResultDto networkImportResultDto = null;
            // Clears an earlier error before the call, so only this import's outcome is shown.
            ClearError();
            if (SelectedNetworkAccount is not null)
            {
                networkImportResultDto = await _networkAccountSearchService.ImportAccounts(
                  _authProvider.SessionId,
                  _networkSessionGuid,
                  new NASAccountImportDto(
                      SelectedNetworkAccount.ExternalId,
                      importData.Parents.Select(x => new NASParentAccountImportDto(x.NetworkID, x.RelationshipNetworkId)).ToArray(),
                      importData.Territories.ToArray(),
                      SearchTerm,
                      LocationQuery,
                      _searchLimitNAS));
            }
            return networkImportResultDto;
        }

        /// <summary>
        /// The global-mode add flow. It lists parents with the primary parent first and loads the
        /// user's territories, refusing when there are none. It then asks through a plain prompt or
        /// the selector before calling ImportGlobalAccounts.
        /// </summary>
        private async void AddGlobalAccount(NASAccountDto account)
        {
            string primaryParentName;
            var vmAccountSelector = ServiceLocator.Current.GetInstance<VMAccountParentSelector>();
            List<ITerritoryObject> territories = new();
            if (account is null)
                return;

            // A null parent array is treated as empty. account.Details itself is assumed to be
            // non-null here.
            var parents = (account.Details.ParentAccounts ?? Array.Empty<NASParentAccountDto>()).Select(NASParentAccountDtoToMNetworkAccountParent).ToList();

            // Looks up "primary_parent__v", unlike the "PrimaryParent" field used in network mode.
            // Only a string value is used.
            var primaryParent = account.Details.Fields.FirstOrDefault(x => x.FieldName.IsSameAs("primary_parent__v"));
            if(primaryParent is not null)
            {
              switch (primaryParent.Value)
              {
                  case string name:
                      primaryParentName = name;
                      // Moves the primary parent to the front by name. Example: [A, P, B] with
                      // primary P becomes [P, A, B], where the new P entry has no ids.
                      parents.RemoveAll(x => x.Name == primaryParentName);
                      parents.Insert(0, new MNetworkAccountParent { Name = primaryParentName });
                      break;
              }
            }

            vmAccountSelector.Accounts.AddRange(parents.Where(x => x.Name.IsSomething()));

            // Territories are always loaded in this mode, unlike the network flow, which depends
            // on settings.
            territories = RepoTerritory.GetUserTerritories(true);
            territories?.Sort();
            
            // No aligned territory stops the flow with a dialog. A single territory is used
            // without asking, and two or more go into the selector.
            if (territories == null || territories.Count == 0)
            {
              await ShowGasErrorMessage(_errorNoTerritoryAligned);
              return;
            }
            else if (territories.Count > 1)
            {
              vmAccountSelector.Territories.AddRange(territories);
            }

            bool showAddDialog = false;

            // With neither parents nor territories to pick, a plain yes/no prompt is used.
            // Otherwise the selector modal decides.
            if (vmAccountSelector.Accounts.Count == 0 && vmAccountSelector.Territories.Count == 0)
              showAddDialog = await ServiceLocator.Current.GetInstance<IDialogService>().ShowDialogAsync(new UserPromptInfo(AddAccountLabel, _accountAddConfirmationLabel, _noLabel, _yesLabel))== ContentDialogResult.Primary;
            else
              showAddDialog = await ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().ShowModal(vmAccountSelector) == ExecResult.Success;

            // A single territory is sent directly. Otherwise the selector's picks are used.
            // Parents are passed by name and turned back into ids in ImportGlobalAccounts.
            if (showAddDialog)
              ImportGlobalAccounts(account, territories.Count != 1 ? vmAccountSelector.SelectedTerritories.Select(x => x.ApiName).ToList() : new List<string> { territories[0].ApiName }, vmAccountSelector.SelectedAccounts.Select(x => x.Name).ToList());
        }

        /// <summary>
        /// Imports the account through the global import service, saves the returned records,
        /// mini-syncs every saved account and opens the imported one. Each failure step shows a
        /// dialog and writes to the activity log.
        /// </summary>
        private async void ImportGlobalAccounts(NASAccountDto account, List<string> territoryNames, List<string> parents)
        {
            ClearError();

            // Checked before any request is built, so an offline user gets a message instead of a
            // failing call.
            if (!CommFunc.IsInternet())
            {
                ShowErrorInfoBarAndLog(_errorNoInternet, "ImportGlobalAccounts: no internet connection.");
                return;
            }

            // Parent names are mapped back to their AccountIdentifier values. Two parents with the
            // same name are both included when that name was chosen.
            var accountImportRequestDto = new GlobalAccountImportRequestDto
            {
                AccountId = account.Id,
                ParentAccountIds = (account.Details.ParentAccounts ?? Array.Empty<NASParentAccountDto>()).Where(x => parents.Contains(x.FormattedName)).Select(x => x.AccountIdentifier).ToList(),
                TerritoryToAdd = territoryNames
            };

            try
            {
                // Busy is set by hand because this path does not run through a ReactiveCommand.
                // The finally block below always clears it.
                StartBusy(null);
                var globalAccountImportResponseDto = await _globalAccountImportService.ImportAccountAsync(accountImportRequestDto, GlobalAccountImportSource.Global_Account_Search_vod);
                // Success needs a non-null response, a status equal to the success text and
                // non-null data. Everything else goes to the error branch below.
                if (globalAccountImportResponseDto is { ResponseStatus: var a } && a.IsSameAs(_success) && globalAccountImportResponseDto.Data is not null)
                {
                    var mAccounts = _accountImportService.SaveImportedAccounts(globalAccountImportResponseDto.Data);
                    // The saved records are searched for the account that was imported, by its id.
                    // If it is missing, the save is reported as failed.
                    var importedAccount = mAccounts.FirstOrDefault(a => a.id == account.Id);

                    if (importedAccount != null)
                    {
                        var choices = new Dictionary<string, List<string>>();
                        var accountIds = new List<string>();

                        // Syncs every saved account record, not only the one that was imported.
                        accountIds.AddRange(mAccounts.Select(acc => acc.id));
                        choices.Add("account__v", accountIds);

                        if (await CommFunc.MiniSync(choices))
                        {
                            // A result with 1000 or more child account records shows the
                            // partial-sync notice before navigating.
                            if (globalAccountImportResponseDto.Data.Where(x => x.ObjectName == "child_account__v") is {  } childAccounts && childAccounts.Count() >= 1000)
                            {
                                await ShowGasErrorMessage(_gasPartialSync);
                            }
                            // Opens the imported account in detail state once the sync has
                            // succeeded.
                            ServiceLocator.Current.GetInstance<INavigationService>().Navigate("account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(importedAccount.id, "account__v", importedAccount.object_type__v, eObjectState.eSTATE_DETAIL, null));
                        }
                        else
                        {
                            //Mini-sync of child accounts failed. Please perform a normal sync.
                            await ShowGasErrorMessage(_errorInMiniSync, _errorSyncFailedTitle, $"MiniSync({account.FormattedName}) failed");
                        }
                    }
                    else
                    {
                        await ShowGasErrorMessage(_errorInSync, _errorSyncFailedTitle, $"SaveImportedAccounts({account.FormattedName}) failed");
                    }
                }
                else
                {
                    await ShowGasErrorMessage(_errorInSync, _errorSyncFailedTitle, $"ImportAccountAsync failed: {globalAccountImportResponseDto?.Error?.Message}");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed save, leads to the same sync-failed dialog.
                // The exception text goes to the log message.
                await ShowGasErrorMessage(_errorInSync, _errorSyncFailedTitle, $"ImportAccountAsync({account.FormattedName}) failed: {ex.Message}");
            }
            finally
            {
                StopBusy(false);
            }
        }

        /// <summary>
        /// Writes to the activity log only when a log message is given, under a category chosen by
        /// the mode, and then waits for a dialog that has only an OK button.
        /// </summary>
        private async Task ShowGasErrorMessage(string message, string title = "", string logMessage = "")
        {
            if (logMessage.IsSomething())
            {
                ActivityLog.updateActionLog(_isNAS ? "NAS-Import" : "GAS-Import", "account__v", logMessage);
            }
            await ServiceLocator.Current.GetInstance<IDialogService>().ShowDialogAsync(new UserPromptInfo(title, message, _okLabel));
        }

        /// <summary>
        /// Handles the network import result on the UI thread. It saves the returned records, finds
        /// the selected account among them, saves its addresses, mini-syncs and navigates to it.
        /// Failures are shown in the info bar.
        /// </summary>
        private async Task ImportAccountsComplete(NASImportResultDto nasImportResultDto)
        {
            try
            {
              // A null result, from ImportAccounts with no selection, fails this pattern and lands
              // in the network error branch.
              if (nasImportResultDto is { ResponseStatus: var a } && a.IsSameAs(_success) && nasImportResultDto.NASImportResultDataDto is not null)
              {
                  // Missing ids or object names become empty strings, and a missing field map
                  // becomes an empty dictionary, so every record can be converted.
                  var mAccounts = _accountImportService.SaveImportedAccounts(nasImportResultDto.NASImportResultDataDto.Select(x => new ImportedRecordDto
                  {
                      Id = x.Id ?? String.Empty,
                      ObjectName = x.ObjectName ?? String.Empty,
                      FieldValueMap = x.FieldValueMap?.ToObject<Dictionary<string, object>>() ?? new Dictionary<string, object>()
                  }));

                  // A record matches if its network id equals either the selected account's Id or
                  // its ExternalId. The last such record is taken.
                  var importedAccount = mAccounts.LastOrDefault(account => IsAccountIdMatch(account, SelectedNetworkAccount?.Id) || IsAccountIdMatch(account, SelectedNetworkAccount?.ExternalId));
                  if (importedAccount != null)
                  {
                      // Address records are saved separately through VMAddress after the account
                      // records.
                      var addressesDataDto = nasImportResultDto.NASImportResultDataDto.Where(x => x.ObjectName.IsSameAs("address__v")).ToList();
                      SaveImportedAddresses(importedAccount, addressesDataDto);
                      // Syncs all saved account records. MiniSync handles its own busy state and
                      // exceptions.
                      if (await MiniSync(mAccounts))
                      {
                          ServiceLocator.Current.GetInstance<INavigationService>().Navigate("account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(importedAccount.id, "account__v", importedAccount.object_type__v, eObjectState.eSTATE_DETAIL, null));
                      }
                      else
                      {
                          ShowErrorInfoBarAndLog(_error, "MiniSync() failed");
                      }
                  }
                  else
                  {
                      ShowErrorInfoBarAndLog(_error, "Selected account NULL");
                  }
                  importedAccount = null;
              }
              else
              {
                  ShowErrorInfoBarAndLog(_searchErrorMessage, "Network or Server error");
              }
            }
            catch (Exception ex)
            {
                ShowErrorInfoBarAndLog(_error, $"ImportAccountsComplete - unexpected error: {ex.Message}");
                // Writes a critical log entry in addition to the activity log entry made by
                // ShowErrorInfoBarAndLog.
                Logger.Critical("Exception", $"Error during display of Account Detail for newly Imported Account: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the network id field and falls back to the configured external id field when the
        /// first is blank. A blank result never matches.
        /// </summary>
        private bool IsAccountIdMatch(MAccount importResultDto, string selectedAccountId)
        {
            string? networkId = importResultDto.GetValue("tortenex_network_id__v")?.ToString();
            if (String.IsNullOrWhiteSpace(networkId)
                && _externalIdFieldName is not null && _externalIdFieldName.IsSomething())
            {
                networkId = importResultDto.GetValue(_externalIdFieldName)?.ToString();
            }
            return !String.IsNullOrWhiteSpace(networkId)
                && networkId.IsSameAs(selectedAccountId);
        }
        /// <summary>
        /// Null or empty input does nothing. Otherwise each address is saved on its own, and the
        /// result of each save is not checked here.
        /// </summary>
        private void SaveImportedAddresses(MAccount mAccount, List<NASImportResultDataDto>? addressesDataDto)
        {
            if (addressesDataDto == null || addressesDataDto.Count == 0)
            {
                return;
            }

            foreach (NASImportResultDataDto addressDataDto in addressesDataDto)
            {
                SaveImportedAddress(mAccount, addressDataDto);
            }
        }

        /// <summary>
        /// Builds a new address flagged as new, fills it from the field map and saves it through an
        /// address view model. It returns true only when the view model could be built and its save
        /// returned true.
        /// </summary>
        private bool SaveImportedAddress(MAccount mAccount, NASImportResultDataDto addressDataDto)
        {
            MAddress mNetworkAddress = new MAddress
            {
                id = addressDataDto.Id,
                IsNew_vod = true,
                IsShadowNew_vod = true
            };

            Dictionary<string, object> fieldValueMap = addressDataDto.FieldValueMap.ToObject<Dictionary<string, object>>();

            foreach (var key in fieldValueMap.Keys)
            {
                // Array values are joined with spaces. Example: ["12 Main St", "Suite 4"] becomes
                // "12 Main St Suite 4".
                if (fieldValueMap[key] is JArray jArray)
                {
                    fieldValueMap[key] = string.Join(" ", jArray.ToObject<string[]>());
                }
            }

            mNetworkAddress.InitInstance(fieldValueMap);

            VMAddress networkAddress = GetVMAddress(mNetworkAddress, mAccount);

            return networkAddress != null && networkAddress.DoSave(true);
        }

        /// <summary>
        /// Builds a new address view model that already knows the account, country and record type.
        /// It then swaps in the given model and returns null when the builder returns something
        /// other than a VMAddress.
        /// </summary>
        public VMAddress GetVMAddress(MAddress mAddress, MAccount mAccount)
        {
            Dictionary<string, object> initPropertyValues = new Dictionary<string, object>();
            // A null account leaves the account and record type entries unset, while the country
            // entry is always set.
            if (mAccount != null)
                initPropertyValues["account__v"] = mAccount.id;
            initPropertyValues["DCRCountryCode"] = mAddress.country__v;
            if (mAccount != null)
                initPropertyValues["AccountRecordTypeId"] = mAccount.object_type__v;

            VMAddress vmAddress =
                ServiceLocator.Current
                    .GetInstance<IViewModelBuilder>()
                    .CreateInstance(null, "address__v", null,
                      eObjectState.eSTATE_NEW, initPropertyValues)
                          as VMAddress;

            if (vmAddress == null)
                return null;

            // Replaces the model the builder created with the imported one, then finishes
            // initialization on it.
            vmAddress.Model = mAddress;
            vmAddress.PostInitInstance();
            return vmAddress;
        }

        /// <summary>
        /// Syncs the given account ids with busy text shown. Any exception is written to the
        /// activity log and turned into false, and busy is cleared in all cases.
        /// </summary>
        private async Task<bool> MiniSync(List<MAccount> accounts)
        {
            Dictionary<string, List<string>> choices = new Dictionary<string, List<string>>();
            List<string> accountIds = new List<string>();

            try
            {
                accountIds.AddRange(accounts.Select(acc => acc.id));
                choices.Add("account__v", accountIds);
                StartBusy("Sync Accounts..");
                return await CommFunc.MiniSync(choices);
            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("NAS-MiniSync", "account__v", "MiniSync() Error: " + e.Message);
                return false;
            }
            finally
            {
                StopBusy(true);
            }
        }

        /// <summary>
        /// Adds the account to the given territories it does not have yet, using a territory loader
        /// record. Example: wanted A and B with A already present saves ";B;". It then triggers an
        /// automatic send.
        /// </summary>
        private void AssignTerritories(IList<string> territoriesNames, string accountId)
        {
            var accountTerritories = RepoTerritory.getAccountTerritories(accountId);
            var territoriesToAdd = territoriesNames.Except(accountTerritories).ToList();

            // Nothing is saved or sent when every territory is already present.
            if (territoriesToAdd.Count > 0)
            {
                var accountterritoryloader = SObjectBuilder.CreateNewInstance("account_territory_loader__v", null) as MATL;
                accountterritoryloader.account__v = accountId;
                accountterritoryloader.territory__v = ";" + string.Join(';', territoriesToAdd) + ";";

                IDataService infoSvc = DataServiceFactory.GetInstance();
                infoSvc.ObjectName = "account_territory_loader__v";
                infoSvc.SelectFields = new HashSet<string> { "name__v", "account__v", "territory__v" };
                infoSvc.Save(accountterritoryloader, null);

                RealTimeSyncUtils.TriggerAutoSend();
            }
        }

        /// <summary>
        /// Builds a display row from a remote DTO. The name, object type, icon, addresses and up to
        /// 20 parents sorted by name are copied into a new network-account model.
        /// </summary>
        private VMNASAccountLookup ToVMNASAccountLookup(NASAccountDto nasAccountDto)
        {
            // Details may be null. Every read below uses null-conditional access, so a DTO without
            // details gives a row with empty name and type.
            var networkAcct = nasAccountDto.Details;
            VMNASAccountLookup lookup = new VMNASAccountLookup()
            {
                Account = new MNetworkAccount() { NASDisplayName = networkAcct?.FormattedName ?? string.Empty, object_type__v = networkAcct?.ObjectType?.ObjectTypeName ?? string.Empty },
                NetworkAccountIconUri = nasAccountDto.IconUri
            };
            if (networkAcct?.Addresses?.Length > 0)
            {
              foreach (var addr in networkAcct.Addresses)
              {
                  //Note: no distance coming back from NAS search
                  if (lookup.AddressesData.Count <= _searchLimitNAS)
                  {
                      lookup.AddressesData.Add(new AddressOrParentNameData
                      {
                          AdrressOrNameDisplay = addr
                      });
                  }
              }
            }

            if (networkAcct?.ParentAccounts?.Length > 0)
            {
              foreach (var parent in networkAcct.ParentAccounts.OrderBy(x => x.FormattedName).Take(_searchLimitNAS))
              {
                  lookup.ParentNameData.Add(new AddressOrParentNameData { AdrressOrNameDisplay = parent.FormattedName });
              }
            }

            // call Init so that we can use the CommonFields column mapping to populate the account image (and any other display fields)
            lookup.Account.InitInstance(new Dictionary<string, object>());
            return lookup;
        }

        /// <summary>
        /// Builds a display row from an account. Network-account models get their display name,
        /// type flag, parents and addresses ordered by distance. Plain local accounts get a name
        /// with an optional parent suffix and active addresses ordered by the address strategy.
        /// </summary>
        private VMNASAccountLookup ToVMNetworkAccountLookup(MAccount account)
        {
            var lookup = new VMNASAccountLookup { Account = account };
            if (account is MNetworkAccount networkAcct)
            {
                // HCO rows are shown by name and marked as not a person. Every other type is
                // marked as a person.
                if (networkAcct.NWAccountType == HCO)
                {
                    networkAcct.NASDisplayName = networkAcct.name__v;
                    networkAcct.ispersonaccount__v = false;
                }
                else
                {
                    networkAcct.ispersonaccount__v = true;
                    if (!String.IsNullOrWhiteSpace(networkAcct.name__v))
                    {
                      networkAcct.NASDisplayName = networkAcct.name__v;
                    }
                    else
                    {
                      // Used when name__v is blank. Example: last "Smith" with first "Ann" gives
                      // "Smith, Ann", and last "Smith" with no first name gives "Smith".
                      string?[] displayParts = new string?[]{networkAcct.last_name_cda__v, networkAcct.first_name_cda__v};
                      networkAcct.NASDisplayName = string.Join(", ", displayParts.Where(s => !string.IsNullOrWhiteSpace(s)));
                    }

                }

                // Parent HCO names are shown in global mode or when either parent setting is on.
                // They are sorted in place, so the account's own list is reordered.
                if (_isGAS || TortenexSettings.IsNASDisplayParentHCO || TortenexSettings.AddParentsToTerritory == 1)
                {
                    if (networkAcct.ParentHCOs?.Count > 0)
                    {
                        networkAcct.ParentHCOs.Sort();
                        foreach (var parent in networkAcct.ParentHCOs.Take(_searchLimitNAS))
                        {
                            lookup.ParentNameData.Add(new AddressOrParentNameData { AdrressOrNameDisplay = parent });
                        }
                    }
                }

                foreach (var parent in networkAcct.AccountParents)
                {
                    lookup.AccountParents.Add(parent);
                }

                // Addresses without a distance are placed after all those with one, because a null
                // distance sorts as Double.MaxValue.
                var orderedResults = networkAcct.Addresses.OrderBy(x => x.GeoDistance ?? Double.MaxValue).ToList();
                foreach (var addr in orderedResults)
                {
                    lookup.AddressesData.Add(new AddressOrParentNameData
                    {
                        AdrressOrNameDisplay = addr.Address
                        , DisplayGeoDistance = addr.DisplayGeoDistance
                        , GeoDistance = addr.GeoDistance
                    });
                }
                // The first address shown is the nearest one with a distance, else the first
                // address, else the parent of an HCP. In that last case the parent is also added
                // to the parent names if it is missing.
                var nearestWithGps = orderedResults.FirstOrDefault(x => x.GeoDistance != null);
                if (nearestWithGps != null)
                {
                    lookup.FirstAddress = nearestWithGps.Address;
                    lookup.DisplayGeoDistance = nearestWithGps.DisplayGeoDistance;
                    lookup.GeoDistance = nearestWithGps.GeoDistance;
                }
                else if (lookup.AddressesData.Count > 0)
                {
                    lookup.FirstAddress = lookup.AddressesData[0].AdrressOrNameDisplay;
                }
                else if (networkAcct.NWAccountType == HCP && networkAcct.Parent is not null)
                {
                    lookup.FirstAddress = networkAcct.Parent;
                    if (lookup.ParentNameData.All(x => x.AdrressOrNameDisplay != networkAcct.Parent))
                        lookup.ParentNameData.Add(new AddressOrParentNameData() { AdrressOrNameDisplay = networkAcct.Parent });
                }
            }
            else
            {
                // Plain local account: the preferred address comes from the TSF record of the
                // user's first territory on this account.
                var addresses = account.GetChild("address__vr");
                var tsfs = account.GetChild("tsf__vr");
                var userTerrs = RepoTerritory.GetAccountUserTerrs(account.id);
                string preferredAddressId = null;
                // Needs at least one user territory and one TSF child. Otherwise no address is
                // marked as preferred.
                if (userTerrs.Count > 0 && tsfs.Count > 0)
                {
                    string terr = userTerrs[0].Name;
                    preferredAddressId = tsfs.Cast<MTSF>().FirstOrDefault(t => t.territory_name__v == terr)?.address__v;
                }

                // A missing primary parent gives an empty string. When present, it is placed first
                // among the parent names.
                string? primaryParent = account.GetParent("primary_parent__vr")?.name__v ?? String.Empty;
                if (!String.IsNullOrEmpty(primaryParent))
                {
                    lookup.ParentNameData.Insert(0, new AddressOrParentNameData() { AdrressOrNameDisplay = primaryParent });
                }
                // Example: formatted name "Clinic A" with primary parent "Group B" and parent
                // display enabled gives "Clinic A@Group B".
                account.NASDisplayName = account.formatted_name__v;
                if (TortenexSettings.EnableAccountParentDisplay() && !String.IsNullOrWhiteSpace(primaryParent))
                {
                    account.NASDisplayName = account.NASDisplayName + '@' + primaryParent;
                }

                // Inactive addresses are left out before the preferred flag and the ordering are
                // applied.
                var activeAddresses = addresses.Cast<MAddress>().Where(a => a.status__v != "inactive__v").ToList();
                if (!String.IsNullOrEmpty(preferredAddressId))
                {
                    var preferredAddr = activeAddresses.FirstOrDefault(x => x.id == preferredAddressId);
                    if (preferredAddr != null)
                        preferredAddr.TSFPreferred = true;
                }
                // At most 20 addresses are shown, in the order from OrderByAddressStrategy, so the
                // TSF-preferred address comes first.
                foreach (var addr in OrderByAddressStrategy(activeAddresses).Take(_searchLimitNAS))
                {
                    lookup.AddressesData.Add(new AddressOrParentNameData() { AdrressOrNameDisplay = addr.ToString() });
                }
                if (lookup.AddressesData.Count > 0)
                {
                    lookup.FirstAddress = lookup.AddressesData[0].AdrressOrNameDisplay;
                }
            }

            return lookup;
        }

        public string CurrentLocationString => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_CURRENT_LOCATION, MessageCatalogConstants.MSG_CAT_NETWORK, "Current Location");

        public string AcquireLocationString => $"{MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_GPS_ACQUIRE_LOCATION, MessageCatalogConstants.MSG_CAT_NETWORK, "Acquiring Location")}...";

        public string CurrentLocationNotAvailableString => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_NETWORK_GPS_NO_LOCATION, MessageCatalogConstants.MSG_CAT_NETWORK, "Current Location is not available");

        private string _locationQueryString = string.Empty;
        /// <summary>
        /// Raises a change on every assignment. Any text other than the current-location label
        /// hides the location icon.
        /// </summary>
        public string LocationQueryString
        {
            get => _locationQueryString;
            set
            {
                _locationQueryString = value;
                this.RaisePropertyChangedTS(nameof(LocationQueryString));
                if (_locationQueryString != CurrentLocationString)
                {
                    this.ShowLocationIcon = false;
                }
            }
        }

        /// <summary>
        /// Set only when the location service read succeeded and returned both values. Otherwise
        /// they keep their earlier values.
        /// </summary>
        public decimal? CurrentLocationLongitude { get; private set; }
        public decimal? CurrentLocationLatitude { get; private set; }

        private bool _showLocationProgressBar;
        public bool ShowLocationProgressBar
        {
            get => _showLocationProgressBar;
            set
            {
                _showLocationProgressBar = value;
                this.RaisePropertyChangedTS(nameof(ShowLocationProgressBar));
            }
        }

        private bool _startLocationProgressbar;
        public bool StartLocationProgressbar
        {
            get => _startLocationProgressbar;
            set
            {
                _startLocationProgressbar = value;
                this.RaisePropertyChangedTS(nameof(StartLocationProgressbar));
            }
        }

        private bool _showLocationIcon;
        public bool ShowLocationIcon
        {
            get => _showLocationIcon;
            set
            {
                _showLocationIcon = value;
                this.RaisePropertyChangedTS(nameof(ShowLocationIcon));
            }
        }

        private bool _showLocationHollowIcon;
        public bool ShowLocationHollowIcon
        {
            get => _showLocationHollowIcon;
            set
            {
                _showLocationHollowIcon = value;
                this.RaisePropertyChangedTS(nameof(ShowLocationHollowIcon));
            }
        }

        private bool _showLocationWarningPopup;
        public bool ShowLocationWarningPopup
        {
            get => _showLocationWarningPopup;
            set
            {
                _showLocationWarningPopup = value;
                this.RaisePropertyChanged(nameof(ShowLocationWarningPopup));
            }
        }
        public string ErrorString => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error");
        public string OKLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK");

        private RelayCommand _okCommand;
        /// <summary>
        /// Created on first access and reused after that. It only closes the location warning
        /// popup.
        /// </summary>
        public RelayCommand OKCommand
        {
            get
            {
                if (_okCommand is null)
                {
                    _okCommand = new RelayCommand(OnOKCommand);
                }
                return _okCommand;
            }
        }
        private void OnOKCommand()
        {
            ShowLocationWarningPopup = false;
        }

        /// <summary>
        /// History entries are stored in one stored option, separated by ";;" with the newest
        /// first. Every read and write goes straight to that store.
        /// </summary>
        public string LocationSearchHistoryConcatenatedString
        {
            get => TortenexOptions.getVodOption(TortenexOptions.LOCATIONSEARCHHISTORY);
            private set => TortenexOptions.updateVodOption(TortenexOptions.LOCATIONSEARCHHISTORY, value);
        }

        private ObservableCollection<LocationSearchHistoryItem> _locationSearchHistoryData = new ObservableCollection<LocationSearchHistoryItem>();
        public ObservableCollection<LocationSearchHistoryItem> LocationSearchHistoryData
        {
            get => _locationSearchHistoryData;
            set
            {
                _locationSearchHistoryData = value;
                this.RaisePropertyChangedTS(nameof(LocationSearchHistoryData));
            }
        }

        /// <summary>
        /// -1 means nothing is selected in the history list.
        /// </summary>
        private int _locationHistryListBoxSelectedIndex = -1;
        public int LocationHistryListBoxSelectedIndex
        {
            get => _locationHistryListBoxSelectedIndex;
            set
            {
                _locationHistryListBoxSelectedIndex = value;
                this.RaisePropertyChangedTS(nameof(LocationHistryListBoxSelectedIndex));
            }
        }

        /// <summary>
        /// Moves the trimmed location text to the front of the stored history. It is skipped when
        /// proximity search is off, the text is empty, or the text is the current-location label.
        /// Example: history "B;;C" with query "B" becomes "B;;C", and query "A" gives "A;;B;;C".
        /// </summary>
        public void ReserveLocationHistory()
        {
            if (TortenexSettings.IsNetworkProximitySearchEnabled // proximity search is completely disabled unless enabled by config
                && !String.IsNullOrEmpty(LocationQueryString))
            {
                LocationQueryString = LocationQueryString.Trim();

                if (LocationQueryString == CurrentLocationString.Trim())
                {
                    return;
                }

                string historyLocationDataString = LocationSearchHistoryConcatenatedString;
                if (!string.IsNullOrEmpty(historyLocationDataString))
                {
                    // Removes an earlier copy of the query, with or without its separator, so each
                    // location is stored once.
                    if (historyLocationDataString.Contains(LocationQueryString))
                    {
                        historyLocationDataString = historyLocationDataString.Replace(LocationQueryString + ";;", string.Empty).Replace(LocationQueryString, string.Empty);
                    }

                    string[] history = historyLocationDataString.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);
                    // With between one and nine remaining entries, the query is put in front.
                    // Example: nine remaining entries become ten.
                    if (history is not null && history.Length > 0 && history.Length < 10)
                    {
                        LocationSearchHistoryConcatenatedString = LocationQueryString + ";;" + historyLocationDataString;
                    }
                    else if (history is not null && history.Length >= 10)
                    {
                        // With ten or more remaining entries, the last one is cut at its separator
                        // before the query is put in front, so the list stays the same size.
                        var lastIndex = historyLocationDataString.LastIndexOf(";;");
                        if (lastIndex > 0)
                        {
                            LocationSearchHistoryConcatenatedString = LocationQueryString + ";;" + historyLocationDataString.Substring(0, lastIndex);
                        }
                    }
                    else if (history is not null && history.Length == 0)
                    {
                        LocationSearchHistoryConcatenatedString = LocationQueryString;
                    }
                }
                else
                {
                    LocationSearchHistoryConcatenatedString = LocationQueryString;
                }
            }
        }


        /// <summary>
        /// The TSF-preferred address comes first, then primary addresses, then the oldest created.
        /// The id breaks ties so the order is stable.
        /// </summary>
        protected override IEnumerable<MAddress> OrderByAddressStrategy(IEnumerable<MAddress> addresses) => addresses
          .OrderByDescending(a => a.TSFPreferred)
          .ThenByDescending(a => a.primary_cda__v)
          .ThenBy(a => a.created_date__v)
          .ThenBy(a => a.id);

        /// <summary>
        /// Resets all location flags and reloads the history list, then fills the location box.
        /// Auto-population from the user's city and state takes precedence. Otherwise, with
        /// proximity search on, the current position is used for whitelisted countries, with the
        /// city and state as a fallback.
        /// </summary>
        public async Task PopulateInitLocation()
        {
            ShowLocationProgressBar = false;
            StartLocationProgressbar = false;
            ShowLocationIcon = false;
            ShowLocationHollowIcon = false;
            ShowLocationWarningPopup = false;

            InitLocationHistoryData();

            if (TortenexSettings.IsNASLocationAutoPopulation)
            {
                LocationQueryString = PopulateInitLocationWithSettingValueOne();
            }
            else if (TortenexSettings.IsNetworkProximitySearchEnabled) // Only one of Location SearchBox AutoPopulation and Current Position will take effect for Proximity Search.
            {
                ShowLocationProgressBar = true;
                StartLocationProgressbar = true;

                LocationQueryString = AcquireLocationString;
                // The country whitelist is fetched only when the stored option is empty. A
                // successful fetch is saved, so later calls skip the request.
                string countryString = TortenexOptions.getVodOption(TortenexOptions.WHITELISTUSERCOUNTRY);

                if (String.IsNullOrEmpty(countryString))
                {
                    WhitelistUserCountryData country = await CommFunc.GetWhitelistUserCountryData();

                    if (country is not null && country.Success)
                    {
                        countryString = country.configurationValue;
                        TortenexOptions.updateVodOption(TortenexOptions.WHITELISTUSERCOUNTRY, countryString);
                    }
                }

                if (IsUserInWhitelistCountry(countryString))
                {
                    await GeolocatorUtils.getLocationUpdate();
                    // If the position could not be read, the box falls back to city and state with
                    // the hollow icon. The warning popup is shown unless location services are
                    // turned off.
                    if (!GeolocatorUtils.IsLocationServiceRead)
                    {
                        LocationQueryString = PopulateInitLocationWithSettingValueOne();
                        this.ShowLocationHollowIcon = true;
                        if (!GeolocatorUtils.IsLocationServiceDisabled)
                        {
                            ShowLocationWarningPopup = true;
                        }
                    }
                    else
                    {
                        if (GeolocatorUtils.LocationServiceLongitude.HasValue && GeolocatorUtils.LocationServiceLatitude.HasValue)
                        {
                            this.CurrentLocationLongitude = GeolocatorUtils.LocationServiceLongitude.Value;
                            this.CurrentLocationLatitude = GeolocatorUtils.LocationServiceLatitude.Value;
                        }
                        // Coordinates are copied only when both are present, but the label and
                        // icon are shown whenever the read succeeded.
                        LocationQueryString = CurrentLocationString;
                        this.ShowLocationIcon = true;
                    }
                }
                else
                {
                    LocationQueryString = PopulateInitLocationWithSettingValueOne();
                }

                // Both progress flags are cleared at the end of the proximity branch, whichever
                // path was taken.
                ShowLocationProgressBar = false;
                StartLocationProgressbar = false;
            }
        }

        /// <summary>
        /// Splits the comma list and looks for an exact match with the login user's country code.
        /// Example: "US,CA" with "CA" gives true, but "US, CA" does not, because the entry keeps
        /// its leading space.
        /// </summary>
        public bool IsUserInWhitelistCountry(string whitelistCountryString)
        {
            bool isUserInWhitelistCounty = false;

            if (!string.IsNullOrEmpty(whitelistCountryString))
            {
                string[] whitelistCountrys = whitelistCountryString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (whitelistCountrys is not null && whitelistCountrys.Length > 0 && MUser.LoginUser is not null && !String.IsNullOrEmpty(MUser.LoginUser.country_code__v) && whitelistCountrys.Contains(MUser.LoginUser.country_code__v))
                {
                    isUserInWhitelistCounty = true;
                }
            }

            return isUserInWhitelistCounty;
        }

        /// <summary>
        /// Rebuilds the dropdown items with the current-location entry first, followed by at most
        /// 10 stored entries, so there are 11 items at most.
        /// </summary>
        public void InitLocationHistoryData()
        {
            LocationSearchHistoryData.Clear();

            LocationSearchHistoryItem currentLocationItem = new LocationSearchHistoryItem();
            currentLocationItem.IsCurrentLocation = true;
            currentLocationItem.LocationText = CurrentLocationString;
            LocationSearchHistoryData.Add(currentLocationItem);

            string historyLocationDataString = LocationSearchHistoryConcatenatedString;
            if (!string.IsNullOrEmpty(historyLocationDataString) && historyLocationDataString.Length > 0)
            {
                string[] history = historyLocationDataString.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);
                if (history is not null && history.Length > 0)
                {
                    int counter = 0;
                    foreach (string historyItem in history)
                    {
                        if (counter > 9) // just display max 10 item
                            break;

                        LocationSearchHistoryItem furtherLocationItem = new LocationSearchHistoryItem();
                        furtherLocationItem.IsCurrentLocation = false;
                        furtherLocationItem.LocationText = historyItem;
                        LocationSearchHistoryData.Add(furtherLocationItem);

                        counter++;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the current user's city and state as "City, State" with stray commas removed.
        /// Example: city "Paris" with no state gives "Paris", and only "CA" gives "CA". It returns
        /// empty when user info, the record or both values are missing.
        /// </summary>
        private string PopulateInitLocationWithSettingValueOne()
        {
            GetUserInfoResult userInfoResult = MetadataProvider.GetUserInfo();
            if (userInfoResult is not null && !String.IsNullOrEmpty(userInfoResult.userId))
            {
                HashSet<string> userObjectFields = new HashSet<string>();
                var fields = MetadataProvider.GetObjectFields("user__sys");
                foreach (var fld in fields)
                {
                    userObjectFields.Add(fld.Name);
                }

                // Loads just the City and State fields of the user record for the id from the user
                // info.
                MUser? userData = DataServiceUtils.GetObjectFromId("user__sys", userInfoResult.userId, new HashSet<string> { "City", "State" }) as MUser;

                if (userData is not null)
                {
                    string cityString = userData.GetValue("City") is null ? string.Empty : userData.GetValue("City").ToString();
                    string stateString = userData.GetValue("State") is null ? string.Empty : userData.GetValue("State").ToString();
                    if (!String.IsNullOrEmpty(cityString) || !String.IsNullOrEmpty(stateString))
                    {
                        return string.Format("{0}, {1}", cityString, stateString).Trim().TrimStart(',').TrimEnd(',').Trim();
                    }
                }
            }

            return string.Empty;
        }



        /// <summary>
        /// Both modal hooks return completed tasks without doing any work.
        /// </summary>
        public Task<ExecResult> StartModal() => Task.FromResult(ExecResult.Success);
        public Task FinishModal(ExecResult execResult) => Task.FromResult(ExecResult.Success);

        public void Close()
        {
        }

        /// <summary>
        /// Hides the message and resets severity to Info, so the next ShowErrorInfoBarAndLog starts
        /// from a clean state.
        /// </summary>
        private void ClearError()
        {
          IsShowingUserMessage = false;
          Error = string.Empty;
          UserMessageSeverity = UserMessageSeverity.Info;
        }

        /// <summary>
        /// Clears earlier results first, which also clears the old error, and then shows the new
        /// message. The detail text goes to the activity log under a category chosen by the mode.
        /// </summary>
        private void ShowErrorInfoBarAndLog(string errorMessage, string logMessage, UserMessageSeverity userMessageSeverity = UserMessageSeverity.Medium)
        {
          ClearSearchResults();
          Error = errorMessage;
          UserMessageSeverity = userMessageSeverity;
          IsShowingUserMessage = true;
          ActivityLog.updateActionLog(_isNAS ? "NAS-Import" : "GAS-Import", "account__v", logMessage);
        }
        /// <summary>
        /// Resets the list messages, the base Accounts collection and NetworkAccounts, and turns
        /// off new-account creation. LocalAccounts is emptied at the start of SearchComplete.
        /// </summary>
        private void ClearSearchResults()
        {
          IsShowingResults = false;
          LocalAccountMessage = string.Empty;
          NetworkAccountMessage = string.Empty;
          NoSearchResults = string.Empty;
          Accounts.Clear();
          NetworkAccounts.Clear();
          IsNewAccountEnabled = false;
          ClearError();
        }
        /// <summary>
        /// Clears the error only if it is the length error and the term now has two characters or
        /// matches the CJK regex. Other errors stay visible.
        /// </summary>
        private void CheckSearchTermLength()
        {
          if ((SearchTerm.Length >= 2) || AppConst.CjkRegex.IsMatch(SearchTerm))
          {
              if (Error == _searchInputErrorMessage)
                  ClearError();
          }
        }
    }
}
