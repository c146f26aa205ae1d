/*
 * Keeps the state behind an accounts list screen: the chosen view, territory, account-type filter
 * and search text. It rebuilds the bound Accounts collection from DataAccounts or
 * DataChildAccounts whenever one of them changes. The data constructor sets _getAccountsMode,
 * loads field definitions and territories, runs InitAccountViews to completion, then applies the
 * last-used view preference. Selecting a view clears the search and calls InitAccountData(true);
 * selecting a territory saves it as a preference and calls InitAccountData(false) unless a guard
 * flag is set. Refresh routes each filter change to the parent or child list rebuild; when
 * advanced full-text search applies, the parent list is filled asynchronously on the UI
 * synchronization context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Microsoft.UI.Xaml.Media.Imaging;
using Metadata;
using CommonServiceLocator;
using Prism.Commands;
using ReactiveUI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Dispatching;

using MelneDor.Common.Commands;
using MelneDor.Common.Applications.Data.Model.Metadata;
using MelneDor.Common.Applications.Styling;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Wrappers.Analytics;
using Tortenex.CrmDesktop.Services.Analytics;
using Tortenex.CrmDesktop.Views.Modals;
using Tortenex.CrmDesktop.Views.Dialogs;
using Tortenex.CrmDesktop.Views.Calls;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.Services.Sync;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

using SeltaVo.Language.Model;
using SeltaVo.Model;
using SeltaVo.Model.EAdV2;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.ToolTips;
using SeltaVo.View.Utility;
using SeltaVoData;
using Tortenex.CrmDesktop.VqlAnalyzer.CriteriaConstructs;
using SeltaVo.ViewModel.ModalViewModels;
using SeltaVo.ViewModel.MyAccounts;
using SeltaVo.Controller;

namespace SeltaVo.ViewModel
{
    /// <summary>
    ///  Class to handle all communication between View and Model for the MyAccounts feature.
    /// </summary>
    public partial class VMAccounts : ViewModelBase
    {
        /// <summary>
        /// Resolved from the service locator as a field initializer, so it is fetched for both
        /// constructors before either constructor body runs.
        /// </summary>
        readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();

        /// <summary>
        /// While true, the territory setter only raises notifications and applies the navigation
        /// filter; it neither saves a preference nor reloads data.
        /// </summary>
        private bool _isUpdateTerAllKeyValue;
        /// <summary>
        /// Set in the data constructor; while true, SelectedDataTerritory only stores the value and
        /// does no saving, reloading, notifying or filtering.
        /// </summary>
        private bool _getAccountsMode;
        /// <summary>
        /// Resolved lazily on the first parent-list refresh and reused afterwards.
        /// </summary>
        private IFullTextSearch _fts;
        private AccountViewDefn _viewDefn;
        private MyAccountsData _acctData;
        private SeltaVo.Service.INavigationService _navigationService;
        private const int IconWidth = 89;
        private const int DefaultColumnWidth = 280;
        private MyAccountsView _selectedDataView;
        private string _allAccountTypesText;
        private string _businessAccountsText;
        private string _personAccountsText;
        private int _count;
        private CommunityToolkit.Mvvm.Input.RelayCommand<TextBox> _SearchTextChangedCommand;
        private PageStateCache _pageStateCache;
        private IMetadataProvider _metadataProvider;
        private ITortenexAccountSettingsProvider _tortenexSettingsProvider;
        private CommunityToolkit.Mvvm.Input.RelayCommand _registerCallButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _editAccountButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _viewAccountButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _accountHierarchyButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _newOrderButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _newInvMonButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand<Button> _addToListButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand<Button> _medInqButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand<Button> _medInsightButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand<Button> _removeFromListButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand<Button> _scheduleCallButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand<Button> _sendEmailButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _emailOptInButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand<Button> _addAccountButtonCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _exportAccountListButtonCommand;
        private bool _isShowingModalContent;
        private Tortenex.CrmDesktop.Common.Interfaces.IViewModel _modalContent;
        private IDisposable _modalSubscription;
        private string _searchText;
        private CommunityToolkit.Mvvm.Input.RelayCommand _addToListCtrlAddCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _cancelCommand;
        private Flyout _callChannelFlyout;
        private Button _moreBtn;
        private CommunityToolkit.Mvvm.Input.RelayCommand<Button> _moreButtonClassicCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand<Button> _registerCallButtonClassicOnMoreBtnCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand<object> _CLMButtonClassicCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand<Button> _registerCallButtonClassicCommand;
        private Call.CallChannelActionItem _callChannelVM;
        private CommunityToolkit.Mvvm.Input.RelayCommand<object> _viewRelatedAccountsCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _applyAcctTypeFilterCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _selectClassicTabCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _selectTableTabCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand<ItemClickEventArgs> _onAccountItemClickCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _editListsCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _createAccountListCommand;

         /// <summary>
         /// Localized labels for parent and child accounts; the last argument is the text used when
         /// the catalog has no entry.
         /// </summary>
         string _parentText = MessageManager.getMessageCatalogWithDefault(

            MessageCatalogConstants.MSG_COMMON_PARENT, MessageCatalogConstants.MSG_CAT_COMMON, "Parent");
        string _childText = MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_COMMON_CHILD, MessageCatalogConstants.MSG_CAT_COMMON, "Child");

        private string _childAccountDefaultSortCol = string.Empty;

        /// <summary>
        /// Localized labels for the all-territories and all-locations entries, with English
        /// fallbacks.
        /// </summary>
        private string _allTerrValue = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_ALLACCOUNTS, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "All Accounts");
        private string _allLocValue = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ALL_LOCATIONS, MessageCatalogConstants.MSG_CAT_COMMON, "All Locations");
        private string _currTerrId = "";

        private List<KeyValuePair<string, string>> _userOwnedTerritories = new List<KeyValuePair<string, string>>();
        private Dictionary<string, string> _userTerritories = new Dictionary<string, string>();
        private Dictionary<string, Boolean> _mapHierarchyIndicator = new Dictionary<string, Boolean>();
        private HashSet<string> _acctsInTerritory = new HashSet<string>();
        /// <summary>
        /// Wraps the full-text search call in RefreshDataAccountsList.
        /// </summary>
        private SynchronizedAsync _synchronizedAsync = new SynchronizedAsync();

        private bool _createNewListCreateBtnClicked = false;

        private bool _isAccountsViewFlyoutOpen = false;
 	 	private bool _isTerritoryListFlyoutOpen = false;

        public VMSunrisebar VMSunrisebar { get; } = new VMSunrisebar();

        public ObservableCollection<MyAccountsView> DataViews { get; } = new ObservableCollection<MyAccountsView>();
        public ObservableCollection<MyKeyValue> DataTerritories { get; } = new ObservableCollection<MyKeyValue>();
        public ObservableCollection<object> Accounts { get; } = new ObservableCollection<object>();

        /// <summary>
        /// Starts at 0.1 rather than 1; the setter raises a change only through
        /// RaiseAndSetIfChangedTS.
        /// </summary>
        private double _accountListOpacity = 0.1;
        public double AccountListOpacity
        {
            get => _accountListOpacity;
            set => this.RaiseAndSetIfChangedTS(ref _accountListOpacity, value);
        }

        /// <summary>
        /// Builds a new collection on every read, so binding targets must re-read it to see
        /// changes. Example: list views L1 and L2 with L1 selected gives only L2; with a non-list
        /// view selected it gives both.
        /// </summary>
        public ObservableCollection<MyAccountsView> AccountListViews
        {
            get
            {
                if (DataViews == null || DataViews.Count == 0)
                {
                    return new ObservableCollection<MyAccountsView>();
                }

                if (_selectedDataView?.IsList == true)
                {
                    return new ObservableCollection<MyAccountsView>(DataViews.Where(x => x.IsList && x.ViewId != _selectedDataView.ViewId).ToList());
                }
                else
                {
                    return new ObservableCollection<MyAccountsView>(DataViews.Where(x => x.IsList).ToList());
                }
            }
        }

        /// <summary>
        /// Every list-type view, including the selected one, returned as a fresh snapshot.
        /// </summary>
        public List<MyAccountsView> DataAcctList
        {
            get { return DataViews.Where(x => x.IsList).ToList(); }
        }

        private bool _displayAddToListCtrl = false;

        bool _isSelectAllAccounts = false;

        private List<AccountDetail> _dataAccounts = new List<AccountDetail>();
        private List<ChildAccountDetail> _dataChildAccounts = new List<ChildAccountDetail>();
        private DataListViewHeader _headerData = new DataListViewHeader();
        /// <summary>
        /// Nullable so the select-all state can be checked, unchecked or indeterminate.
        /// </summary>
        private bool? _currentSelectAllState = false;

        #region Properties

        /// <summary>
        /// Starts empty and is replaced by the caller.
        /// </summary>
        public IList<AccountDetail> ItemListViewSelectedItems { get; set; } = new List<AccountDetail>();

        VMActionItems _vmActionFlyout = null;

        bool _isTableTabChecked = false;

        /// <summary>
        /// Property to determine if the SearchBox control should be visible in the Macro MyAccounts View
        /// </summary>
        private bool _isSearchBoxVisible;
        public bool IsSearchBoxVisible
        {
            get { return _isSearchBoxVisible; }
            set { this.RaiseAndSetIfChangedTS(ref _isSearchBoxVisible, value); }
        }

        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private bool _personAcctFilterApplied = true;
        private bool _busienssAcctFilterApplied = true;
        private bool _personAcctFilter = true;
        private bool _busienssAcctFilter = true;

        /// <summary>
        /// Classic tab starts checked; ShouldShowAll and the address filter in
        /// RefreshDataAccountsList both depend on the tab state.
        /// </summary>
        private bool _isClassicTabChecked = true;
        #endregion

        #region AccountControle

        /// <summary>
        /// Constructor
        /// </summary>
        public VMAccounts(MyAccountsView inputView)
        {
            // Raised before the territory and view setup so SelectedDataTerritory does no saving
            // or reloading while the constructor runs.
            _getAccountsMode = true;
            AccountUtility.InitAccountFieldDefinition();
            this._selectedDataView = inputView;
            InitUserTerritories();
            // Blocks the constructor until InitAccountViews completes, so the last-used view
            // preference is applied only afterwards.
            AsyncHelpers.RunSync(InitAccountViews);

            InitializePreferencesLastUsedView();
        }

        /// <summary>
        /// Runs none of the initialization above; only the field initializers apply.
        /// </summary>
        public VMAccounts()
        {
        }

        /// <summary>
        /// For the SelectedDataView
        /// </summary>
        public MyAccountsView SelectedDataView
        {
            get { return _selectedDataView; }
            set
            {
                // A disabled view is ignored outright: no field change, no notification, no
                // reload.
                if (value != null && !value.Enabled)
                {
                    return;
                }
                _selectedDataView = value;
                // RECAP - Sorting and Searching - FTS Changes
                SearchText = string.Empty;
                if (value != null)
                {
                    // Loads data, raises the change and applies the navigation filter only for a
                    // non-null view; null skips all three.
                    InitAccountData(true);
                    this.RaisePropertyChanged(nameof(SelectedDataView));

                    _navigationService.ApplyFilter("View", value);
                    IsAccountsViewFlyoutOpen = false;
                }

                // check if this is a Child Account View
                if (_selectedDataView?.ViewDefn != null && _selectedDataView.ViewDefn.IsChildAccountView)
                {
                    IsChildAccount = true;
                }
                else
                {
                    IsChildAccount = false;
                }

                IsAccountsViewFlyoutOpen = false;
                this.RaisePropertyChanged(nameof(ViewSubtitle));
                this.RaisePropertyChanged(nameof(ShowAddAccountBtn));
            }
        }

        private MyAccountsView _selectedAcctListInAddToListCtrl = null;

        public MyAccountsView SelectedAcctListInAddToListCtrl
        {
            get { return _selectedAcctListInAddToListCtrl; }
            set
            {
                // Disabled lists are ignored like in SelectedDataView; an accepted value refreshes
                // whether the add command can execute.
                if (value != null && !value.Enabled)
                {
                    return;
                }
                _selectedAcctListInAddToListCtrl = value;
                this.RaisePropertyChanged(nameof(SelectedAcctListInAddToListCtrl));
                AddToListCtrlAddCommand.NotifyCanExecuteChanged();
            }
        }

        private bool _isChildAccount = false;

        public bool IsChildAccount
        {
            get { return _isChildAccount; }
            // Raises and calls UpdateTerritoryAllKeyValue on every set, even when the value is
            // unchanged.
            set
            {
                _isChildAccount = value;
                this.RaisePropertyChanged(nameof(IsChildAccount));
                UpdateTerritoryAllKeyValue();
            }
        }

        private MyKeyValue _selectedDataTerritory = null;

        /// <summary>
        /// For the SelectedDataTerritory
        /// </summary>
        public MyKeyValue SelectedDataTerritory
        {
            get { return _selectedDataTerritory; }
            set
            {
                _selectedDataTerritory = value;
                // Choose the default MyKeyValue if none is selected

                if (_selectedDataTerritory == null && DataTerritories.Count > 0)
                {
                    _selectedDataTerritory = GetLastTerritoryPreference();
                }

                if (_selectedDataTerritory != null)
                {
                    // this is to prevent a tripple call to InitAccountData 
                    if (!_getAccountsMode)
                    {
                        if (!_isUpdateTerAllKeyValue)
                        {
                            var pref = CommonServiceLocator.ServiceLocator.Current.GetInstance<IPreferencesProvider>();
                            // The territory key is saved as the last territory; the last view is saved again as it is.
                            pref.Save(pref.LastViewId, _selectedDataTerritory.Key);
                            InitAccountData(false);
                        }

                        this.RaisePropertyChanged(nameof(SelectedDataTerritory));
                        _navigationService.ApplyFilter("Territory", value);
                    }
                }
            }
        }

        public string ModuleName
        {
            get { return "account__v"; }
        }

        object _selectedItem = null;

        /// <summary>
        /// Returns the parent AccountDetail for a parent row and the child_account__vr for a
        /// ChildAccountDetail row; any other object gives null. The setter stores the raw row
        /// object.
        /// </summary>
        public object SelectedAccount
        {
            get
            {
                if (_selectedItem == null)
                {
                    return null;
                }

                if (_selectedItem is AccountDetail)
                {
                    return _selectedItem as AccountDetail;
                }
                else if (_selectedItem is ChildAccountDetail)
                {
                    return (_selectedItem as ChildAccountDetail).child_account__vr;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                _selectedItem = value;
                this.RaisePropertyChanged(nameof(SelectedAccount));
            }
        }

        /// <summary>
        /// Getter for DataAccounts
        /// </summary>
        public List<AccountDetail> DataAccounts
        {
            get { return _dataAccounts; }
            // Private setter; each assignment rebuilds the bound Accounts collection through
            // RefreshDataAccountsList.
            private set
            {
                _dataAccounts = value;
                RefreshDataAccountsList();
            }
        }

        /// <summary>
        /// Getter and Setter for DataChildAccounts
        /// </summary>
        public List<ChildAccountDetail> DataChildAccounts
        {
            get { return _dataChildAccounts; }
            // Each assignment rebuilds Accounts from the child rows through
            // RefreshDataChildAccountsList.
            set
            {
                _dataChildAccounts = value;
                RefreshDataChildAccountsList();
            }
        }

        /// <summary>
        /// Each label is looked up once and then cached in its backing field.
        /// </summary>
        public string AllAccountTypesText =>
            _allAccountTypesText ??
                (_allAccountTypesText = MessageManager.getMessageCatalogWithDefault(
                    "ALL_ACCOUNT_TYPES", "iPad", "All Account Types")
                );

        public string BusinessAccountsText =>
            _businessAccountsText ??
                (_businessAccountsText = MessageManager.getMessageCatalogWithDefault(
                    "ALL_BUSINESS_ACCOUNTS", "iPad", "All Business Accounts")
                );

        public string PersonAccountsText =>
            _personAccountsText ??
                (_personAccountsText = MessageManager.getMessageCatalogWithDefault(
                    "ALL_PERSON_ACCOUNTS", "iPad", "All Person Accounts")
                );

        List<string> _accountFilterTypes;

        /// <summary>
        /// False when DISABLE_ALL_ACCOUNTS is set, true when no view definition is loaded.
        /// Otherwise true on the classic tab or when the view uses no TSF criteria or columns.
        /// Example: a view with a column starting "tsf__v" on the table tab gives false.
        /// </summary>
        bool ShouldShowAll
        {
            get
            {
                if (DISABLE_ALL_ACCOUNTS)
                {
                    return false;
                }
                if (_viewDefn == null)
                {
                    return true;
                }
                var hasTSF =
                    _viewDefn.HasCriteriaTSF ||
                        _viewDefn.QueryColumns.Any(col => col.StartsWith("tsf__v") || col.StartsWith("childaccount_tsf__v"));

                return IsClassicTabChecked || !hasTSF;
            }
        }

        /// <summary>
        /// Built once, in the order all, business, person, from the cached labels.
        /// </summary>
        public List<string> AccountFilterTypes => _accountFilterTypes ??
                (_accountFilterTypes = [AllAccountTypesText, BusinessAccountsText, PersonAccountsText]);

        public string SelectedAccountFilterType
        {
            // An empty selection is replaced with the all-types label and stored, so the first
            // read always returns a value.
            get =>  string.IsNullOrEmpty(_selectedAccountFilterType) 
                ? (_selectedAccountFilterType = AllAccountTypesText) 
                : _selectedAccountFilterType;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _selectedAccountFilterType, value);
                // Refresh runs after every assignment, whether or not RaiseAndSetIfChangedTS saw a
                // change.
                Refresh();
            }
        }
        
        /// <summary>
        /// Refresh the account list based after account type filter is changed.
        /// </summary>
        private void Refresh()
        {
            // The related accounts page and child account views rebuild from child rows; a missing
            // view definition is treated as a parent-account view.
            if (IsForRelatedAccountsPage)
            {
                RefreshDataChildAccountsList();
            }
            else if (_viewDefn == null || !_viewDefn.IsChildAccountView)
            {
                RefreshDataAccountsList();
            }
            else
            {
                RefreshDataChildAccountsList();
            }
        }

        /// <summary>
        /// Helper method to check if person or business filter is checked.
        /// </summary>
        bool IsMatchingAccountType(AccountDetail d)
        {
            // Truth table: both filters on keeps every account; only person keeps person accounts;
            // only business keeps the rest; neither keeps none.
            if (IsForRelatedAccountsPage)
            {
                // Relationship Lookup page always shows both types of Accounts 
                return true;
            }
            else if (PersonAcctFilter && BusinessAcctFilter)
            {
                return true;
            }
            else if (PersonAcctFilter)
            {
                return d.Account.ispersonaccount__v;
            } 
            else if (BusinessAcctFilter)
            {
                return !d.Account.ispersonaccount__v;
            }

            return false;
        }

        private void RefreshDataAccountsList()
        {
            string searchTerm = SearchText;
            _fts = _fts ?? CommonServiceLocator.ServiceLocator.Current.GetInstance<IFullTextSearch>();

            //For the Table Header Filters
            var tableHeader = _viewDefn;
            // Limits rows to preferred address records only when the view scopes all addresses,
            // has an address column and the table tab is not checked.
            bool showAllAddressesInTable = tableHeader != null && tableHeader.AddressScopeAll && tableHeader.HasColumnAddress && !IsTableTabChecked;

            // The full-text path needs a non-blank term, advanced search enabled and a completed
            // search index; otherwise the local filter below is used.
            if (!string.IsNullOrWhiteSpace(searchTerm) && TortenexSettings.IsAdvancedSearchEnabled && _fts.IsInitializationCompleted)
            {
                _synchronizedAsync.Execute(() =>
                {
                    return _fts.FindMatchingAccountsAsync(searchTerm, true);
                }).ContinueWith(t =>
                {
                    var accounts = t.Result;
                    var newAccounts = new List<object>();
                    try
                    {
                        // With all addresses shown, the search criteria are not applied here,
                        // since the full-text results do the matching. ToDictionary throws on
                        // duplicate account ids, which sends control to the catch block.
                        var accountsDict = showAllAddressesInTable ?
                            DataAccounts.Where(d => IsMatchingAccountType(d) && d.PreferredAddressRecord).ToHashSet().ToDictionary(x => x.Account.id) : DataAccounts.Where(d => IsMatchingAccountType(d) && IsMatchingSearchCriteria(d)).ToDictionary(x => x.Account.id);
                        // Keeps the order of the search results. Each result is matched on its
                        // first id, then on its second. Example: result (A, B) with only B loaded
                        // adds B's row.
                        foreach (var id in accounts)
                        {
                            if (accountsDict.ContainsKey(id.Item1))
                            {
                                newAccounts.Add(accountsDict[id.Item1]);
                            }
                            else if (accountsDict.ContainsKey(id.Item2))
                            {
                                newAccounts.Add(accountsDict[id.Item2]);
                            }
                        }
                    }
                    catch
                    {
                        newAccounts.Clear();
                        foreach (var data in DataAccounts.Where(d => IsMatchingAccountType(d)))
                        {
                            if (accounts.Any(x => x.Item1 == data.Account.id || x.Item2 == data.Account.id))
                            {
                                newAccounts.Add(data);
                            }
                        }
                    }
                    Accounts.ReplaceDumblogic(newAccounts);
                    // Count follows the collection after replacement, so it reflects the filtered
                    // rows, not DataAccounts.
                    Count = Accounts.Count;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                var newAccounts = new List<object>();

                // The local path applies both the type filter and IsMatchingSearchCriteria, plus
                // the preferred address filter when enabled.
                newAccounts.AddRange(showAllAddressesInTable ?
                    DataAccounts.Where(d => IsMatchingAccountType(d) && IsMatchingSearchCriteria(d) && d.PreferredAddressRecord).ToHashSet() : DataAccounts.Where(d => IsMatchingAccountType(d) && IsMatchingSearchCriteria(d)));

                Accounts.ReplaceDumblogic(newAccounts);
                Count = Accounts.Count;
            }
            // Runs as soon as the refresh starts; in the full-text path that is before the
            // continuation fills Accounts.
            UpdateCurrentSelectAllState();
        }

        private void RefreshDataChildAccountsList()
        {
            List<object> newAccounts = new List<object>();
            // Child rows are typed by their child_account__vr, so the person and business filters
            // act on the child account.
            newAccounts.AddRange(DataChildAccounts.Where(d => IsMatchingAccountType(d.child_account__vr) && IsMatchingSearchCriteria(d)));
            Accounts.ReplaceDumblogic(newAccounts);
            // Raised explicitly even though the collection instance is unchanged.
            this.RaisePropertyChanged(nameof(Accounts));
            Count = Accounts.Count;
        }

        #endregion        
    }
}
