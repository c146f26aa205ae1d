/*
 * Builds an account hierarchy view. One account is centered, its parents and children are gathered
 * into name-sorted tile lists, and two paging controls slice those lists into visible pages.
 * CenterAccount resets search and badge state and calls ReloadPage, which runs getParents and then
 * getChildren. Each of those reads the local database when the center is inside the territory, or
 * the results left by FetchGlobalAccountDataAsync when it is outside, and then appends link rows
 * whose related account is not stored locally. Search, paging and badge-count stamping all work on
 * the same full, filtered and badge-row collections, and two static toggles choose which groups
 * load.
 */
namespace SeltaVo.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using CommonServiceLocator;
    using Database;
    using Model;
    using Model.GlobalAccounts;
    using Repository;
    using Settings;
    using Service;
    using Sync.AutoSyncMerge;
    using Sync;
    using Utils;
    using SphereOfInfluence;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using Tortenex.CrmDesktop.Common.Interfaces.Providers;
    using Tortenex.CrmDesktop.Common.Features;
    using Tortenex.CrmDesktop.Common.Utilities;
    using Auth;

    /// <summary>
    /// Instances are created with the paging controls for both lists. CenterAccount must run before
    /// ReloadPage and before any property that reads the centered account, because those members
    /// dereference the centered view model without a null check.
    /// </summary>
    public class VMAccountHierarchy : TortenexObservableObject
    {
        /// <summary>
        /// Resolved once per instance. Its answers about which fields exist or are editable decide
        /// which queries, columns and search fields are used throughout the class.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Only CenterAccount sets this; it is null until then, and the loaders, the header
        /// properties and GetAccountRecordForCenteredAccount all read its Model.
        /// </summary>
        private VMBase _centeredAccountVM;
        private ObservableCollection<HierarchyTile> _visibleParents;
        private IAccountSunrisebar _accountSunrisebar;
        private ObservableCollection<HierarchyTile> _visibleChildren;
        private ObservableCollection<ITerritoryObject> _userTerritories;
        private VMPagingCtrl _childrenPagingVM;
        private VMPagingCtrl _parentsPagingVM;
        /// <summary>
        /// Link rows from child_account__v gathered during a load, used to attach link data to
        /// tiles and to stamp badge counts. Only CenterAccount clears it, so a plain ReloadPage
        /// adds to what the previous load collected.
        /// </summary>
        private HashSet<MChildAccountGAB> _childAccountRecordsFromDB = new HashSet<MChildAccountGAB>();
        /// <summary>
        /// Full, name-sorted tile lists for the current center. VisibleParents and VisibleChildren
        /// hold only the current page of these lists or of the filtered lists.
        /// </summary>
        private List<HierarchyTile> _allParents = new List<HierarchyTile>();
        private List<HierarchyTile> _allChildren = new List<HierarchyTile>();

        private IGlobalAccountsDataCache _globalAccountDataCache;
        private IJSONDataProvider<MChildAccountGAB> _jsonDataProvider;
        private IGlobalAccountsDataProvider<MChildAccountGAB> _globalAccountDataProvider;
        private IActivityLogWrapper _activityLogWrapper;
        /// <summary>
        /// Global and out-of-territory link rows mark their primary parent by having primary__v
        /// equal to this text.
        /// </summary>
        private const string YES_FORMULA_VALUE = "YES";
        /// <summary>
        /// Rows from the last fetch that ended with Success or Empty_Results.
        /// GetGlobalParentAccounts and GetGlobalChildAccounts read them, and a later fetch with any
        /// other status leaves them unchanged.
        /// </summary>
        private List<MChildAccountGAB> _globalDataFetchResults;

        private IFullTextSearch _fts;
        /// <summary>
        /// Last text passed to filter. While it is non-empty, the paging handlers show the filtered
        /// lists instead of the full ones.
        /// </summary>
        private string _searchText;
        /// <summary>
        /// Search results over the full lists. CenterAccount sets them to null, and while they are
        /// null the paging handlers fall back to the full lists even when search text is present.
        /// </summary>
        private List<HierarchyTile> _parentsFiltered;
        private List<HierarchyTile> _childrenFiltered;

        public VMBase MainAccount { get; private set; }

        /// <summary>
        /// Record cap handed to GlobalAccountsDataProvider in the constructor.
        /// </summary>
        public readonly int GLOBAL_ACCOUNTS_MAX_HIERARCHY_COUNT = 5000;

        private bool _isCenterAccountOutsideTerritory;
        private bool _isGlobalDataFetchPending;

        /// <summary>
        /// Only resets the two static toggles to checked. Because the toggles are static, the reset
        /// applies to every instance.
        /// </summary>
        public static void ClearCache()
        {
            IsInTerritoryToggleChecked = true;
            IsOutOfTerritoryToggleChecked = true;
        }

        /// <summary>
        /// Static, and rewritten by every constructor from metadata: true when child_account__v has
        /// a parent name or a child name field. When false, the loaders ignore the toggles for
        /// local accounts, add no out-of-territory rows, and filter searches tile names only.
        /// </summary>
        public static bool ShowTerritoryToggle { get; private set; }

        public bool IsMiniSyncSuccess { get; set; } = false;

        public ObservableCollection<HierarchyTile> VisibleParents
        {
            get => _visibleParents;
            set => SetProperty(ref _visibleParents, value);
        }

        /// <summary>
        /// Created on first read and then kept. Its type depends on MainAccount at that moment, so
        /// a read before MainAccount is set fixes the plain VMAccountSunrisebar for this instance.
        /// </summary>
        public IAccountSunrisebar AccountSunrisebar
        {
            get
            {
                if (_accountSunrisebar == null) 
                {
                    if (MainAccount is VMChildAccount childAccount)
                    {
                        _accountSunrisebar = new VMChildAccountSunrisebar(childAccount);
                    }
                    else
                    {
                        _accountSunrisebar = new VMAccountSunrisebar();
                    }
                }
                return _accountSunrisebar;
            }
        }

        public ObservableCollection<HierarchyTile> VisibleChildren
        {
            get => _visibleChildren;
            set => SetProperty(ref _visibleChildren, value);
        }

        /// <summary>
        /// Loaded on the first read and then reused for the lifetime of this instance.
        /// GetAccountRecordForCenteredAccount uses it to restrict TSF rows to these territory
        /// names.
        /// </summary>
        public ObservableCollection<ITerritoryObject> UserTerritories
        {
            get
            {
                if (_userTerritories == null)
                {
                    _userTerritories = new ObservableCollection<ITerritoryObject>(RepoTerritory.GetUserTerritories(false));
                }

                return _userTerritories;
            }
        }

        /// <summary>
        /// True only when metadata returns field definitions for both the parent and the child
        /// affiliation count fields on child_account__v. If either field is missing, the result is
        /// false.
        /// </summary>
        public bool HasReadAccessToAccountBadge
        {
            get
            {
                var parentBadge = _metadataProvider.GetObjectField(AppConst.SF_PARENTAFFILIATIONCOUNT_FLD, AppConst.SF_CHILDACCOUNT_OBJ, true);
                var childBadge = _metadataProvider.GetObjectField(AppConst.SF_CHILDAFFILIATIONCOUNT_FLD, AppConst.SF_CHILDACCOUNT_OBJ, true);
                if (parentBadge != null && childBadge != null)
                {
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Same lookup as the read check, but both fields must also report Editable.
        /// StampAffiliationCountFields writes counts only when this holds.
        /// </summary>
        public bool HasWriteAccessToAccountBadge
        {
            get
            {
                var parentBadge = _metadataProvider.GetObjectField(AppConst.SF_PARENTAFFILIATIONCOUNT_FLD, AppConst.SF_CHILDACCOUNT_OBJ, true);
                var childBadge = _metadataProvider.GetObjectField(AppConst.SF_CHILDAFFILIATIONCOUNT_FLD, AppConst.SF_CHILDACCOUNT_OBJ, true);
                if (parentBadge != null && parentBadge.Editable && childBadge != null && childBadge.Editable)
                {
                    return true;
                }

                return false;
            }
        }

        public string DataFetchError => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UNABLE_RETRIEVE_DATA, MessageCatalogConstants.MSG_CAT_COMMON, "Unable to retrieve data.");
        /// <summary>
        /// The default text carries a {0} placeholder that this class does not fill.
        /// </summary>
        public string DataTruncatedWarning => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_GAB_RESULTS_TRUNCATED, MessageCatalogConstants.MSG_CAT_COMMON, "Results truncated. More than {0} records related to this account.");

        /// <summary>
        /// Builds the global-data chain: a database cache named ChildAccounts, an online JSON
        /// provider, and the provider that combines them under the 5000-record cap. It then sets
        /// the static ShowTerritoryToggle and hooks both paging controls, so that page changes
        /// rebuild the visible lists.
        /// </summary>
        public VMAccountHierarchy(VMBase mainAccountVM, VMPagingCtrl childrenPagingVM, VMPagingCtrl parentsPagingVM)
        {
            ICommFuncCallerEx commFuncCaller = ServiceLocator.Current.GetInstance<ICommFuncCallerEx>();
            IAuthLogger authLogger = ServiceLocator.Current.GetInstance<IAuthLogger>();
            _activityLogWrapper = ServiceLocator.Current.GetInstance<IActivityLogWrapper>();

            _globalAccountDataCache = new GlobalAccountsDBCache("ChildAccounts", authLogger);
            _jsonDataProvider = new OnlineJsonDataProvider<MChildAccountGAB>(commFuncCaller, authLogger, _activityLogWrapper);
            _globalAccountDataProvider = new GlobalAccountsDataProvider<MChildAccountGAB>(_jsonDataProvider, _globalAccountDataCache, _activityLogWrapper, authLogger, GLOBAL_ACCOUNTS_MAX_HIERARCHY_COUNT);


            ShowTerritoryToggle = _metadataProvider.DoesFieldExist(AppConst.SF_CHILDACCOUNT_OBJ, AppConst.SF_PARENTNAME_FLD) || _metadataProvider.DoesFieldExist(AppConst.SF_CHILDACCOUNT_OBJ, AppConst.SF_CHILDNAME_FLD);
            _childrenPagingVM = childrenPagingVM;
            _childrenPagingVM.PropertyChanged += OnChildrenPagingVM_PropertyChanged;

            _parentsPagingVM = parentsPagingVM;
            parentsPagingVM.NumberOfItemsPerPage = 3; //Used to show 3 columns in parent data tiles
            // The parents handler reacts only to PageIndex, because the parent page size is fixed
            // at three just above. The children control keeps whatever page size the caller gave
            // it.
            parentsPagingVM.PropertyChanged += OnParentsPagingVM_PropertyChanged;

            // With a null mainAccountVM, MainAccount stays null and no sunrisebar is created here.
            // KOL_vod and RecordTypeID dereference MainAccount and need it to be set.
            if (mainAccountVM != null)
            {
                MainAccount = mainAccountVM;
                // Reading AccountSunrisebar here creates it after MainAccount is known, so a
                // VMChildAccount main account gets the child-account sunrisebar.
                AccountSunrisebar.AccountId = MainAccount.Model.id;
            }
        }

        /// <summary>
        /// Asks the global provider to cancel any fetch in progress before the base cleanup runs.
        /// </summary>
        public override void Cleanup()
        {
            _globalAccountDataProvider.CancelDataFetch();

            base.Cleanup();
        }

        /// <summary>
        /// Primary parent id of the centered account as read by GetParentAccounts. Out-of-territory
        /// parent tiles compare against it when the center is inside the territory. CenterAccount
        /// does not reset it.
        /// </summary>
        private string _primaryParentAccountID = string.Empty;

        /// <summary>
        /// Entry point for each new center. The center view model and the two outside-territory
        /// values are stored first, because CenteredAccountID reads them and both the log line and
        /// every query use it. Filtered lists and badge rows are dropped so the new load and the
        /// stamping see only this center's data. For an outside center, FetchGlobalAccountDataAsync
        /// must already have stored results, since the global loaders read them.
        /// </summary>
        public void CenterAccount(VMBase newCenterAccountVM, bool isOutsideTerritoryAccount, string outsideTerritoryAccountID)
        {
            _centeredAccountVM = newCenterAccountVM;
            IsCenterAccountOutsideTerritory = isOutsideTerritoryAccount;
            CenteredOutsideTerritoryAccountID = outsideTerritoryAccountID;

            string accountType = isOutsideTerritoryAccount ? "External" : "Internal";

            _activityLogWrapper.WriteToActivityLog("GlobalAccountBrowse", "AccountHierarchy", $"Centered {accountType} Acct {CenteredAccountID}", "", "", "", "", "", Service.ActivityLog.logid.NOT_LOGGED);

            _childrenFiltered = null;
            _parentsFiltered = null;
            _childAccountRecordsFromDB.Clear();

            // Passing true makes this load also write affiliation counts. Other ReloadPage callers
            // skip stamping by default.
            ReloadPage(true);
        }

        /// <summary>
        /// Several computed properties switch their data source on this flag, so a real change
        /// re-raises all of them. Setting the same value raises nothing.
        /// </summary>
        public bool IsCenterAccountOutsideTerritory
        {
            get => _isCenterAccountOutsideTerritory;
            private set
            {
                if (SetProperty(ref _isCenterAccountOutsideTerritory, value))
                {
                    RaisePropertyChanged(nameof(CenteredAccountID));
                    RaisePropertyChanged(nameof(CenteredAccountFormattedName));
                    RaisePropertyChanged(nameof(Identifier));
                    RaisePropertyChanged(nameof(Icon));
                    RaisePropertyChanged(nameof(HasRelatedAccounts));
                }
            }
        }

        public string CenteredOutsideTerritoryAccountID { get; private set; }

        /// <summary>
        /// Sets IsGlobalDataFetchPending around the provider fetch for accountID. Results are
        /// stored only for Success or Empty_Results. Any other status keeps the earlier results and
        /// is returned for the caller to act on.
        /// </summary>
        public async Task<DataFetchStatus> FetchGlobalAccountDataAsync(VMBase externalAccountVM, string accountID)
        {
            IsGlobalDataFetchPending = true;
            var (status, results) = await _globalAccountDataProvider.FetchAsync(accountID);
            if (status == DataFetchStatus.Success || status == DataFetchStatus.Empty_Results)
            {
                _globalDataFetchResults = results;
            }

            IsGlobalDataFetchPending = false;
            return status;
        }

        public bool IsGlobalDataFetchPending
        {
            get => _isGlobalDataFetchPending;
            set => SetProperty(ref _isGlobalDataFetchPending, value);
        }

        /// <summary>
        /// Does nothing when the selected account is already the centered account's primary parent.
        /// Otherwise it writes the new id to the model, saves it, and refreshes IsPrimary on every
        /// parent tile. Example: the primary is A and the user picks B; primary_parent__v becomes
        /// B, B's tile turns primary and A's tile turns off.
        /// </summary>
        public void MakePrimaryTile(MAccount mSelected)
        {
            MAccount centeredAccountModel = (_centeredAccountVM.Model as MAccount);
            if (centeredAccountModel?.primary_parent__v != mSelected?.id)
            {
                centeredAccountModel.primary_parent__v = mSelected.id;
                // Auto-sync merge is switched off for the save and the send. Afterwards it is set
                // back from CheckCurrentNavMergeStatus rather than to a fixed value.
                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = AppConst.SF_ACCOUNT_OBJ;
                // SelectFields names only the primary parent field of account__v for this save.
                dataService.SelectFields = new HashSet<string> { AppConst.SF_PRIMARYPARENT_FLD };

                dataService.Save(centeredAccountModel);
                RealTimeSyncUtils.TriggerAutoSend();
                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());

                RefreshPrimaryParent();
            }
        }

        /// <summary>
        /// Recomputes IsPrimary for every loaded parent tile from the centered model's
        /// primary_parent__v. Tiles with no Model always end up not primary.
        /// </summary>
        private void RefreshPrimaryParent()
        {
            foreach (var parent in _allParents)
            {
                if (parent.Model != null && parent.Model.id == (_centeredAccountVM.Model as MAccount).primary_parent__v)
                {
                    parent.IsPrimary = true;
                }
                else
                {
                    parent.IsPrimary = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds VisibleParents as one page slice whenever PageIndex changes; loads and searches
        /// also call it directly. StartIndex and LastIndex are inclusive, hence the +1: with
        /// StartIndex 3 and LastIndex 5 it takes tiles 3, 4 and 5. Near the end of the list, Skip
        /// and Take simply return fewer tiles.
        /// </summary>
        private void OnParentsPagingVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_parentsPagingVM.PageIndex))
            {
                var parentsToDisplay = _allParents;

                // The filtered list is used only while there is search text and filter has
                // produced results. Otherwise the full list is paged.
                if (!string.IsNullOrEmpty(_searchText) && _parentsFiltered != null)
                {
                    parentsToDisplay = _parentsFiltered;
                }

                VisibleParents = new ObservableCollection<HierarchyTile>(
                    parentsToDisplay.Skip(_parentsPagingVM.StartIndex).Take(_parentsPagingVM.LastIndex - _parentsPagingVM.StartIndex + 1));

                // The setter also re-raises the second- and third-column flags, which are computed
                // from the new VisibleParents count.
                IsParentsListVisible = VisibleParents.Count > 0;
            }
        }

        /// <summary>
        /// Same slicing as the parents handler. It also runs when NumberOfItemsPerPage changes,
        /// because the children page size is not fixed in this class.
        /// </summary>
        private void OnChildrenPagingVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_childrenPagingVM.PageIndex) || e.PropertyName == nameof(_childrenPagingVM.NumberOfItemsPerPage))
            {
                var childrenToDisplay = _allChildren;

                if (!string.IsNullOrEmpty(_searchText) && _childrenFiltered != null)
                {
                    childrenToDisplay = _childrenFiltered;
                }

                VisibleChildren = new ObservableCollection<HierarchyTile>(
                    childrenToDisplay.Skip(_childrenPagingVM.StartIndex).Take(_childrenPagingVM.LastIndex - _childrenPagingVM.StartIndex + 1));

                IsChildrenListVisible = VisibleChildren.Count > 0;
            }
        }

        /// <summary>
        /// Reloads both lists for the current center, parents first. Stamping runs last because it
        /// counts _allChildren, which getChildren has just rebuilt. Afterwards the header and
        /// visibility properties are re-raised so bindings pick up the new center.
        /// </summary>
        public void ReloadPage(bool stampAffiliationCount = false)
        {
            getParents();
            getChildren();
            if (stampAffiliationCount)
            {
                StampAffiliationCountFields();
            }

            RaisePropertyChanged(nameof(CenteredAccountFormattedName));
            RaisePropertyChanged(nameof(Identifier));
            RaisePropertyChanged(nameof(Icon));
            RaisePropertyChanged(nameof(HasRelatedAccounts));
            RaisePropertyChanged(nameof(IsChildrenListVisible));
            RaisePropertyChanged(nameof(IsParentsListVisible));
        }

        /// <summary>
        /// Populates the fields "child_affiliation_count__v" and "parent_affiliation_count__v" on the local child_account__v records of the centered account.
        /// These fields are used for the "Account Badge", which shows the number of relational affiliations between accounts.
        /// Only done when the badge fields are writable and the centered account is inside the territory.
        /// </summary>
        private void StampAffiliationCountFields()
        {
            // Counts are written only when the territory toggle fields exist, both badge fields
            // are editable and the center is inside the territory. An outside center is never
            // stamped.
            if (ShowTerritoryToggle && HasWriteAccessToAccountBadge && IsCenterAccountOutsideTerritory == false)
            {
                List<SObject> objectsToUpdate = new List<SObject>();
                // Each local link row that touches the center gets the number of tiles in
                // _allChildren, so the toggles in effect change the number written. Example: 4
                // child tiles; a row whose parent_account__v is the center and holds 3 is set to 4
                // and queued, while a row already holding 4 is left alone.
                foreach (MChildAccountGAB childAccount in _childAccountRecordsFromDB)
                {
                    if (childAccount.parent_account__v == CenteredAccountID)
                    {
                        int? currentCount = childAccount.parent_affiliation_count__v;
                        int totalCount = _allChildren.Count();

                        bool isUpdated = currentCount != totalCount;
                        if (isUpdated)
                        {
                            childAccount.parent_affiliation_count__v = _allChildren.Count();
                            // The Contains check keeps a row that matches the center on both sides
                            // from being queued twice.
                            if (!objectsToUpdate.Contains(childAccount) && isUpdated)
                            {
                                objectsToUpdate.Add(childAccount);
                            }
                        }

                    }

                    if (childAccount.child_account__v == CenteredAccountID)
                    {
                        int? currentCount = childAccount.child_affiliation_count__v;
                        int totalCount = _allChildren.Count();

                        bool isUpdated = currentCount != totalCount;
                        if (isUpdated)
                        {
                            childAccount.child_affiliation_count__v = _allChildren.Count();
                            if (!objectsToUpdate.Contains(childAccount) && isUpdated)
                            {
                                objectsToUpdate.Add(childAccount);
                            }
                        }
                    }
                }

                // Saves only the two count fields with merge off, triggers an auto send and
                // restores merge status from the navigation helper, the same pattern as
                // MakePrimaryTile. It runs even when no row was queued.
                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = AppConst.SF_CHILDACCOUNT_OBJ;
                dataService.SelectFields = new HashSet<string> { AppConst.SF_PARENTAFFILIATIONCOUNT_FLD,
                                                                 AppConst.SF_CHILDAFFILIATIONCOUNT_FLD };

                dataService.Save(objectsToUpdate);
                RealTimeSyncUtils.TriggerAutoSend();
                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Critical Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "Fixed before ESLINT change.")]
        private void getParents()
        {
            // A centered view model without a Model leaves the previous parent list and the
            // visible page as they were.
            if (_centeredAccountVM.Model == null)
            {
                return;
            }

            _allParents.Clear();

            // An outside center always uses the global results, and GetGlobalParentAccounts checks
            // the in- and out-of-territory toggles itself. An inside center loads local parents
            // only when the in-territory toggle is on, or always when the tenant has no toggle
            // fields.
            if (IsCenterAccountOutsideTerritory)
            {
                // Get Global parent accounts
                GetGlobalParentAccounts();
            }
            else
            {
                if (ShowTerritoryToggle)
                {
                    if (IsInTerritoryToggleChecked)
                    {
                        // Get internal parent accounts
                        GetParentAccounts();
                    }
                }
                else
                {
                    // Tenant does not have territory hierarchy enabled, therefore show all parent accounts
                    GetParentAccounts();
                }
            }

            // Out-of-territory link rows are appended after the main load, so the query can
            // exclude ids of out-of-territory tiles that the global load already added. It needs
            // the toggle fields, the out-of-territory toggle and a parent name field.
            if (ShowTerritoryToggle && IsOutOfTerritoryToggleChecked && _metadataProvider.GetObjectField(AppConst.SF_PARENTNAME_FLD, AppConst.SF_CHILDACCOUNT_OBJ, true) != null)
            {
                // Get all parents in local database that are out of territory
                GetAccountRecordsOutsideOfTerritory(CenteredAccountID, "parent_account__v");
            }

            // The sort by Name covers tiles from every source together. OrderBy is stable, so
            // tiles with equal names keep their load order.
            var sorted = _allParents.OrderBy(parent => parent.Name);
            _allParents = new List<HierarchyTile>(sorted);

            // The new total goes to the paging control first. The handler is then called with a
            // PageIndex change so VisibleParents is rebuilt even when the page index did not move.
            _parentsPagingVM.TotalItemCount = _allParents.Count();
            OnParentsPagingVM_PropertyChanged(null, new PropertyChangedEventArgs(nameof(_parentsPagingVM.PageIndex)));
        }

        /// <summary>
        /// Loads the parent accounts of the centered account from the local database,
        /// together with the child_account records needed for the badge counts.
        /// </summary>
        private void GetParentAccounts()
        {
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = AppConst.SF_ACCOUNT_OBJ;
            ISet<string> selectFields = new HashSet<string>();
            // Every property declared directly on MAccount becomes a selected field. Inherited
            // properties are not added by this loop.
            foreach (var prop in typeof(MAccount).GetTypeInfo().DeclaredProperties)
            {
                selectFields.Add(prop.Name);
            }

            dataService.SelectFields = selectFields;

            // The query returns the centered account as well as its parents, so the loop below can
            // read the center's primary parent from the same result. Ids go through
            // EscapeSqlLiteral before they are placed inside quotes.
            dataService.WhereClause = $" id = '{EscapeSqlLiteral(CenteredAccountID)}' OR id IN (SELECT parent_account__v FROM child_account__v WHERE child_account__v = '{EscapeSqlLiteral(CenteredAccountID)}') ORDER BY formatted_name__v ";
            // When account__v has a mobile id field, the center is also matched by mobile id, and
            // the link subquery accepts the center under either its id or its mobile id, so link
            // rows holding either value are found.
            if (_metadataProvider.DoesFieldExist(AppConst.SF_ACCOUNT_OBJ, AppConst.MOBILE_ID_FLD))
            {
                var commaSeparatedMobileIds = StringUtils.ToCommaSeperated(new HashSet<string>(){CenteredAccountID, CenteredAccountMobileID});
                dataService.WhereClause =  $" id = '{EscapeSqlLiteral(CenteredAccountID)}' OR mobile_id__v = '{EscapeSqlLiteral(CenteredAccountID)}' OR id IN (SELECT parent_account__v FROM child_account__v WHERE child_account__v IN {commaSeparatedMobileIds}) ORDER BY formatted_name__v ";
            }

            dataService.Execute(true);
            List<MAccount> accounts = new List<MAccount>();
            
            string primaryParentAccount = "";
            // Rows matching the center by id or by mobile id are kept out of the tile list. Their
            // primary_parent__v is copied to the shared field and to a local value used for the
            // tiles built here; if no row matches, no tile here is flagged primary.
            foreach(MAccount account in dataService.GetSObjects())
            {
                if (account.id == CenteredAccountID || account.mobile_id__v == CenteredAccountID)
                {
                    _primaryParentAccountID = primaryParentAccount = account.primary_parent__v;
                }
                else
                {
                    accounts.Add(account);
                }
            }

            // Badge rows are fetched for every parent, by id and also by mobile id when that field
            // exists. Passing true matches them on parent_account__v.
            var accountIdsToFetch = accounts.Select(x => x.id).ToHashSet();
            // Also fetch by mobile id when that field exists
            if (_metadataProvider.GetFieldDefn(AppConst.SF_ACCOUNT_OBJ, AppConst.MOBILE_ID_FLD, true) != null)
            {
                accountIdsToFetch.UnionWith(accounts.Select(x => x.mobile_id__v));
            }
            GetChildAccountRecordsRelatedToAllAccountsForBadgeCounting(accountIdsToFetch, true);

            foreach (var sobj in accounts)
            {
                // When the center is a VMChildAccount, only the parent named in its own link row
                // becomes a tile; for any other center, every parent does. Each tile gets the
                // first badge row whose parent is that account, or null.
                if (!(_centeredAccountVM is VMChildAccount) || sobj.id == (_centeredAccountVM.Model as MChildAccount).parent_account__v)
                {
                    MChildAccount childRecord = _childAccountRecordsFromDB.FirstOrDefault(x => x.parent_account__v == sobj.id);
                    _allParents.Add(new HierarchyTile(this, _centeredAccountVM, sobj, !string.IsNullOrEmpty(primaryParentAccount) && sobj.id.Equals(primaryParentAccount), childRecord, isParent: true));
                }
            }
        }

        /// <summary>
        /// Called only from getParents when the center is outside the territory, and it requires
        /// _globalDataFetchResults to be set. Global rows naming the center as the child are keyed
        /// by parent id, and ToDictionary throws if one parent appears twice.
        /// </summary>
        private void GetGlobalParentAccounts()
        {
            var childAccountGABRecords = _globalDataFetchResults.Where(x => x.child_account__v == CenteredAccountID)
                                                                .OrderBy(x => x.parent_name__v)
                                                                .ToDictionary(x => x.parent_account__v, x => x);

            //Retrieve the child_account records related to the centered account and add any mismatch child_account__v records to the childAccountGABRecords dictionary - to handle cases where the 5000 limit is overstepped:
            var alreadyParsedAccountIds = childAccountGABRecords.Values.Select(x => x.id);
            // Local link rows for the center are merged in when their id is not yet present, and
            // Add requires their parent id to be a new key. Every local row also goes into the
            // badge set.
            foreach (MChildAccountGAB childAccountGABRecord in GetRelatedChildAccountRecords(CenteredAccountID, true))
            {
                if (!alreadyParsedAccountIds.Contains(childAccountGABRecord.id))
                {
                    childAccountGABRecords.Add(childAccountGABRecord.parent_account__v, childAccountGABRecord);
                }

                _childAccountRecordsFromDB.Add(childAccountGABRecord);
            }

            // With no link rows at all, no account query runs, and only the later out-of-territory
            // rows can add parents.
            if (childAccountGABRecords.Count == 0)
            {
                return;
            }

            string dictionaryKeysString = StringUtils.ToCommaSeperated(childAccountGABRecords.Keys);

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = AppConst.SF_ACCOUNT_OBJ;
            ISet<string> selectFields = new HashSet<string>();
            foreach (var prop in typeof(MAccount).GetTypeInfo().DeclaredProperties)
            {
                selectFields.Add(prop.Name);
            }

            dataService.SelectFields = selectFields;

            // Loads local accounts for every key plus any local parent of the center. Keys found
            // here are stored locally; the remaining keys are not.
            dataService.WhereClause = $"id IN {dictionaryKeysString} OR id IN (SELECT parent_account__v FROM child_account__v "
                                    + $"WHERE child_account__v = '{EscapeSqlLiteral(CenteredAccountID)}') ORDER BY formatted_name__v ";
            dataService.Execute(true);

            var accountDataServiceRecords = dataService.GetSObjects().OfType<MAccount>()
                .ToDictionary(x => x.id, x => x);

            // Each key becomes at most one tile. A local account gives a full tile when the
            // in-territory toggle is on; a key with no local account gives a tile built from the
            // link row when the out-of-territory toggle is on.
            foreach (var key in childAccountGABRecords.Keys)
            {
                if (accountDataServiceRecords.ContainsKey(key))
                {
                    if (IsInTerritoryToggleChecked)
                    {
                        bool isPrimaryParent = false;
                        if (IsCenterAccountOutsideTerritory)
                        {
                            // This method runs only for outside centers, so the primary flag here
                            // always comes from primary__v equalling YES.
                            isPrimaryParent = childAccountGABRecords[key].primary__v == YES_FORMULA_VALUE;
                        }
                        _allParents.Add(new HierarchyTile(this, _centeredAccountVM, accountDataServiceRecords[key], isPrimaryParent, childAccountGABRecords[key], isParent: true));
                    }
                }
                else if (IsOutOfTerritoryToggleChecked)
                {
                    bool isPrimaryParent = IsCenterAccountOutsideTerritory ? childAccountGABRecords[key].primary__v == YES_FORMULA_VALUE : childAccountGABRecords[key].parent_account__v == _primaryParentAccountID;
                    _allParents.Add(new HierarchyTile(this, childAccountGABRecords[key], true, isPrimaryParent));
                }
            }
        }

        /// <summary>
        /// Mirrors getParents for children, with the same model guard, toggle rules,
        /// out-of-territory append, sort by Name, total update and direct handler call. ReloadPage
        /// runs it after getParents.
        /// </summary>
        private void getChildren()
        {
            if (_centeredAccountVM.Model == null)
            {
                return;
            }

            _allChildren.Clear();

            if (IsCenterAccountOutsideTerritory)
            {
                // Get Global child accounts
                GetGlobalChildAccounts();
            }
            else
            {
                if (ShowTerritoryToggle)
                {
                    if (IsInTerritoryToggleChecked)
                    {
                        // Get child accounts
                        GetChildAccounts();
                    }
                }
                else
                {
                    // Tenant does not have territory hierarchy enabled, therefore show all child accounts
                    GetChildAccounts();
                }
            }

            if (ShowTerritoryToggle && IsOutOfTerritoryToggleChecked && _metadataProvider.GetObjectField(AppConst.SF_CHILDNAME_FLD, AppConst.SF_CHILDACCOUNT_OBJ, true) != null)
            {
                // Get all children in local database that are out of territory
                GetAccountRecordsOutsideOfTerritory(CenteredAccountID, "child_account__v");
            }

            var sorted = _allChildren.OrderBy(child => child.Name);
            _allChildren = new List<HierarchyTile>(sorted);

            _childrenPagingVM.TotalItemCount = _allChildren.Count();
            OnChildrenPagingVM_PropertyChanged(null, new PropertyChangedEventArgs(nameof(_childrenPagingVM.PageIndex)));
        }

        /// <summary>
        /// Does nothing for a null or empty id set. IsAllParentAccounts chooses the column compared
        /// with the ids: parent_account__v for parent tiles, child_account__v for child tiles. Rows
        /// are added to the shared badge set on top of those gathered earlier.
        /// </summary>
        private void GetChildAccountRecordsRelatedToAllAccountsForBadgeCounting(HashSet<string> accountIds, bool IsAllParentAccounts)
        {
            // Fetch and collect all child_account records of the Account children,
            // so that we will know, what is the total number of accounts related to
            // the account children of the center population account.
            if (accountIds != null && accountIds.Count() > 0)
            {
                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = AppConst.SF_CHILDACCOUNT_OBJ;
                dataService.ResultType = typeof(MChildAccountGAB);
                dataService.SelectFields = _metadataProvider.GetQueryFields(AppConst.SF_CHILDACCOUNT_OBJ);
                // The id list from StringUtils.ToCommaSeperated is placed straight after "in", so
                // it has to be a complete list expression by itself.
                dataService.WhereClause = IsAllParentAccounts ? $"{AppConst.SF_PARENTACCOUNT_FLD} in {StringUtils.ToCommaSeperated(accountIds)}" : $"{AppConst.SF_CHILDACCOUNT_FLD} in {StringUtils.ToCommaSeperated(accountIds)}";
                dataService.Execute(true);

                foreach (MChildAccountGAB childAccount in dataService.GetSObjects())
                {
                    _childAccountRecordsFromDB.Add(childAccount);
                }
            }                 
        }

        /// <summary>
        /// Loads the local accounts that a child_account__v row lists as children of the center,
        /// and builds a child tile for each of them.
        /// </summary>
        private void GetChildAccounts()
        {
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = AppConst.SF_ACCOUNT_OBJ;
            ISet<string> selectFields = new HashSet<string>();
             foreach (var prop in typeof(MAccount).GetTypeInfo().DeclaredProperties)
            {
                selectFields.Add(prop.Name);
            }

            dataService.SelectFields = selectFields;
            dataService.WhereClause = $" id IN (SELECT child_account__v FROM child_account__v WHERE parent_account__v = '{EscapeSqlLiteral(CenteredAccountID)}')";
            // With a mobile id field, link rows that name the center as parent by its id or by its
            // mobile id both count.
            if (_metadataProvider.DoesFieldExist(AppConst.SF_ACCOUNT_OBJ, AppConst.MOBILE_ID_FLD))
            {
                var commaSeparatedMobileIds = StringUtils.ToCommaSeperated(new HashSet<string>(){CenteredAccountID, CenteredAccountMobileID});
                dataService.WhereClause =  $" id IN (SELECT child_account__v FROM child_account__v WHERE parent_account__v IN {commaSeparatedMobileIds})";
            }

            // Add the related child_account records as a child query when the object is described.
            if (_metadataProvider.GetDescribeObjectResult(AppConst.SF_CHILDACCOUNT_OBJ) != null && dataService.GetChild("parent_account__vr") == null)
            {
                // The child query returns only the ids of child_account__v rows under the
                // parent_account__vr relationship.
                var childService = DataServiceFactory.GetInstance();
                childService.ObjectName = AppConst.SF_CHILDACCOUNT_OBJ;
                childService.ResultType = typeof(MChildAccountGAB);
                childService.SelectFields = new HashSet<string>() {SObject.ID};
                dataService.AddChild("parent_account__vr", childService);               
            }

            dataService.Execute(true);
            IList<SObject> accounts = dataService.GetSObjects();
            var childrenAccounts = new List<MAccount>();

            foreach (MAccount account in accounts)
            {
                childrenAccounts.Add(account);
            }

            // Badge rows for the children are fetched by id and, when the field exists, by mobile
            // id. Passing false matches them on child_account__v.
            var accountIdsToFetch = childrenAccounts.Select(x => x.id).ToHashSet();
            // Also fetch by mobile id when that field exists
            if (_metadataProvider.GetFieldDefn(AppConst.SF_ACCOUNT_OBJ, AppConst.MOBILE_ID_FLD, true) != null)
            {
                accountIdsToFetch.UnionWith(childrenAccounts.Select(x => x.mobile_id__v));
            }
            GetChildAccountRecordsRelatedToAllAccountsForBadgeCounting(accountIdsToFetch, false);

            // Only link rows whose parent is the center, keyed by child id, are attached to the
            // tiles, and ToDictionary throws if two such rows share a child id. A child with no
            // such row gets a null link row. Child tiles are never primary.
            if (accounts.Count() > 0)
            {
                Dictionary<string, MChildAccountGAB> childAccountRecords = _childAccountRecordsFromDB.Where(x => x.parent_account__v == CenteredAccountID).ToDictionary(y => y.child_account__v, y => y);

                foreach (MAccount sobj in accounts)
                {
                    MChildAccountGAB childRecord = null;
                    childAccountRecords.TryGetValue(sobj.id, out childRecord);
                    _allChildren.Add(new HierarchyTile(this, _centeredAccountVM, sobj, false, childRecord, false));
                }                      
            }
        }

        /// <summary>
        /// Children counterpart of GetGlobalParentAccounts. Global rows with the center as parent
        /// are keyed by child id, local link rows for the center are merged in and added to the
        /// badge set, and a local account lookup decides which keys are stored locally.
        /// </summary>
        private void GetGlobalChildAccounts()
        {
            Dictionary<string, MChildAccountGAB> childAccountGABRecords = _globalDataFetchResults.Where(x => x.parent_account__v == CenteredAccountID)
                                                                                                    .OrderBy(x => x.child_name__v)
                                                                                                    .ToDictionary(x => x.child_account__v, x => x);

            //Retrieve the child_account records related to the centered account and add any mismatch child_account__v records to the childAccountGABRecords dictionary - to handle cases where the 5000 limit is overstepped:
            var alreadyParsedAccountIds = childAccountGABRecords.Values.Select(x => x.id);
            foreach (MChildAccountGAB childAccountGABRecord in GetRelatedChildAccountRecords(CenteredAccountID, false))
            {
                if (!alreadyParsedAccountIds.Contains(childAccountGABRecord.id))
                {
                    // Add requires the child id to be a new key. A row already seen under the same
                    // id is skipped by the check above.
                    childAccountGABRecords.Add(childAccountGABRecord.child_account__v, childAccountGABRecord);
                }

                _childAccountRecordsFromDB.Add(childAccountGABRecord);
            }

            if (childAccountGABRecords.Count == 0)
            {
                return;
            }

            string dictionaryKeysString = StringUtils.ToCommaSeperated(childAccountGABRecords.Keys);

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = AppConst.SF_ACCOUNT_OBJ;
            ISet<string> selectFields = new HashSet<string>();
            foreach (var prop in typeof(MAccount).GetTypeInfo().DeclaredProperties)
            {
                selectFields.Add(prop.Name);
            }

            dataService.SelectFields = selectFields;

            dataService.WhereClause = $"id IN {dictionaryKeysString} OR id IN (SELECT child_account__v FROM child_account__v "
                                    + $"WHERE parent_account__v = '{EscapeSqlLiteral(CenteredAccountID)}' )";
            dataService.Execute(true);

            var accountDataServiceRecords = dataService.GetSObjects().OfType<MAccount>()
                .ToDictionary(x => x.id, x => x);

            // A key with a local account becomes a full tile only when the in-territory toggle is
            // on. A key without one becomes a link-row tile only when the out-of-territory toggle
            // is on.
            foreach (var key in childAccountGABRecords.Keys)
            {
                if (accountDataServiceRecords.ContainsKey(key))
                {
                    var childGAB = childAccountGABRecords[key];
                    if (IsInTerritoryToggleChecked)
                    {
                        _allChildren.Add(new HierarchyTile(this, _centeredAccountVM, accountDataServiceRecords[key], false, childGAB, false));
                    }
                }
                else if (IsOutOfTerritoryToggleChecked)
                {
                    _allChildren.Add(new HierarchyTile(this, childAccountGABRecords[key], false, false));
                }
            }
        }

        /// <summary>
        /// Reads the local link rows for one account with all queryable fields. With getParents
        /// true it matches child_account__v, so the rows list the account's parents; with false it
        /// matches parent_account__v, listing its children.
        /// </summary>
        private List<MChildAccountGAB> GetRelatedChildAccountRecords(string accountID, bool getParents)
        {
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = AppConst.SF_CHILDACCOUNT_OBJ;
            dataService.ResultType = typeof(MChildAccountGAB);
            dataService.SelectFields = _metadataProvider.GetQueryFields(AppConst.SF_CHILDACCOUNT_OBJ);
            dataService.WhereClause = getParents ? $"{AppConst.SF_CHILDACCOUNT_FLD} = '{EscapeSqlLiteral(accountID)}'" : $"{AppConst.SF_PARENTACCOUNT_FLD} = '{EscapeSqlLiteral(accountID)}'";
            dataService.Execute(true);
            return dataService.GetSObjects().OfType<MChildAccountGAB>().ToList();
        }

        /// <summary>
        /// Finds local link rows that touch accountId but whose other account has no local
        /// account__v row, and turns them into tiles. tableColumnName names the side being loaded,
        /// parent_account__v or child_account__v. An empty accountId adds nothing. The query is
        /// built by hand and runs on a pooled connection held under its lock for the whole read.
        /// </summary>
        private void GetAccountRecordsOutsideOfTerritory(string accountId, string tableColumnName)
        {
            List<MChildAccountGAB> outOfTerritoryRecords = new List<MChildAccountGAB>();
            if (!string.IsNullOrEmpty(accountId))
            {
                var conn = DbFunc.NewPooledConn;
                using (conn.Lock(false))
                {
                    var cmd = conn.CreateCommand();

                    HashSet<String> wantedFields = new HashSet<string>(){
                                                                        AppConst.SF_PARENTACCOUNT_FLD,
                                                                        AppConst.SF_CHILDACCOUNT_FLD,
                                                                        AppConst.SF_PRIMARY_FLD,
                                                                        AppConst.SF_CHILDIDENTIFIER_FLD,
                                                                        AppConst.SF_CHILDAFFILIATIONCOUNT_FLD,
                                                                        AppConst.SF_CHILDNAME_FLD,
                                                                        AppConst.SF_CHILDRECORDTYPE_FLD,
                                                                        AppConst.SF_PARENTIDENTIFIER_FLD,
                                                                        AppConst.SF_PARENTAFFILIATIONCOUNT_FLD,
                                                                        AppConst.SF_PARENTNAME_FLD,
                                                                        AppConst.SF_PARENTRECORDTYPE_FLD,
                                                                        AppConst.SF_PARENTCHILDNAME_FLD
                                                                        };

                    // Ids of out-of-territory tiles already on this side are excluded, so the
                    // global load and this query do not add the same link row twice. When there
                    // are none, no NOT IN clause is added.
                    var outofTerritoryIds = tableColumnName == "parent_account__v" ? _allParents.Where(x => x.IsOutOfTerritory).Select(x => x.ChildAccountID) : _allChildren.Where(x => x.IsOutOfTerritory).Select(x => x.ChildAccountID);
                    string notIdInStrings = outofTerritoryIds.Count() > 0 ? StringUtils.ToCommaSeperated(outofTerritoryIds) : null;
                    StringBuilder queryFields = new StringBuilder("select t1.id");
                    HashSet<string> wantedFieldsThatExists = new HashSet<string>();
                    // Only fields that exist on child_account__v are selected, and
                    // wantedFieldsThatExists records which ones. The reads below move to the next
                    // column for each recorded field, so the selected columns and the reads must
                    // follow the same field order.
                    foreach (string fld in wantedFields)
                    {
                        if (_metadataProvider.DoesFieldExist(AppConst.SF_CHILDACCOUNT_OBJ, fld))
                        {
                            queryFields.Append($", t1.{fld}");
                            wantedFieldsThatExists.Add(fld);
                        }
                    }

                    queryFields.Append(" from child_account__v t1 where ");

                    // The opposite column is filtered to the account: when loading parents, the
                    // account is the child; when loading children, it is the parent.
                    if (tableColumnName.Equals("parent_account__v"))
                    {
                        queryFields.Append("child_account__v");
                    }
                    else if (tableColumnName.Equals("child_account__v"))
                    {
                        queryFields.Append("parent_account__v");
                    }

                    queryFields.Append($" = '{EscapeSqlLiteral(accountId)}' ");

                    if (!string.IsNullOrEmpty(notIdInStrings))
                    {
                        queryFields.Append($" and t1.id NOT IN {notIdInStrings} ");
                    }
                    
                    // Keeps only rows whose related account is absent from account__v. Example:
                    // for the parents of C, a row with child C and parent P is kept only when no
                    // account__v row has id P.
                    queryFields.Append($" and not exists (select t2.id from account__v t2 where t1.{tableColumnName} = t2.id)");
                    
                    cmd.CommandText = queryFields.ToString();
                    try
                    {
                        using (var reader = cmd.ExecuteReader(false))
                        {
                            while (reader.Read())
                            {
                                // Column 0 is t1.id. Each present field is read at the next
                                // offset, and a missing field keeps an empty string or null.
                                int initialFieldOffset = 0;
                                // The first column is the id of the out of territory record
                                string accountIdNotInTerritory = reader.ValString(initialFieldOffset);

                                string parent_account__v = string.Empty;
                                if (wantedFieldsThatExists.Contains(AppConst.SF_PARENTACCOUNT_FLD))
                                {
                                    parent_account__v = reader.ValString(++initialFieldOffset);
                                }

                                string child_account__v = string.Empty;
                                if (wantedFieldsThatExists.Contains(AppConst.SF_CHILDACCOUNT_FLD))
                                {
                                    child_account__v = reader.ValString(++initialFieldOffset);
                                }

                                string primary__v = string.Empty;
                                if (wantedFieldsThatExists.Contains(AppConst.SF_PRIMARY_FLD))
                                {
                                    primary__v = reader.ValString(++initialFieldOffset);
                                }

                                string child_account_identifier__v = string.Empty;
                                if (wantedFieldsThatExists.Contains(AppConst.SF_CHILDIDENTIFIER_FLD))
                                {
                                    child_account_identifier__v = reader.ValString(++initialFieldOffset);
                                }

                                int? child_affiliation_count__v = null;
                                if (wantedFieldsThatExists.Contains(AppConst.SF_CHILDAFFILIATIONCOUNT_FLD))
                                {
                                    child_affiliation_count__v = reader.VGetInt32(++initialFieldOffset);
                                }

                                string child_name__v = string.Empty;
                                if (wantedFieldsThatExists.Contains(AppConst.SF_CHILDNAME_FLD))
                                {
                                    child_name__v = reader.ValString(++initialFieldOffset);
                                }

                                string child_record_type__v = string.Empty;
                                if (wantedFieldsThatExists.Contains(AppConst.SF_CHILDRECORDTYPE_FLD))
                                {
                                    child_record_type__v = reader.ValString(++initialFieldOffset); ;
                                }

                                string parent_account_identifier__v = string.Empty;
                                if (wantedFieldsThatExists.Contains(AppConst.SF_PARENTIDENTIFIER_FLD))
                                {
                                    parent_account_identifier__v = reader.ValString(++initialFieldOffset);
                                }

                                int? parent_affiliation_count__v = null;
                                if (wantedFieldsThatExists.Contains(AppConst.SF_PARENTAFFILIATIONCOUNT_FLD))
                                {
                                    parent_affiliation_count__v = reader.VGetInt32(++initialFieldOffset);
                                }

                                string parent_name__v = string.Empty;
                                if (wantedFieldsThatExists.Contains(AppConst.SF_PARENTNAME_FLD))
                                {
                                    parent_name__v = reader.ValString(++initialFieldOffset);
                                }

                                string parent_record_type__v = string.Empty;
                                if (wantedFieldsThatExists.Contains(AppConst.SF_PARENTRECORDTYPE_FLD))
                                {
                                    parent_record_type__v = reader.ValString(++initialFieldOffset);
                                }

                                string parent_child_name__v = string.Empty;
                                if (wantedFieldsThatExists.Contains(AppConst.SF_PARENTCHILDNAME_FLD))
                                {
                                    parent_child_name__v = reader.ValString(++initialFieldOffset);
                                }

                                if (parent_account__v.IsSomething() && child_account__v.IsSomething()) // Filter remaining child_account__v records without parent_account__v and child_account__v
                                {
                                    var outOfTerritoryAccount = new MChildAccountGAB()
                                    {
                                        id = accountIdNotInTerritory,
                                        IsInsideTerritory = false, // Means it is outside territory
                                        parent_account__v = parent_account__v,
                                        child_account__v = child_account__v,
                                        primary__v = primary__v,
                                        child_account_identifier__v = child_account_identifier__v,
                                        child_affiliation_count__v = child_affiliation_count__v,
                                        child_name__v = child_name__v,
                                        child_record_type__v = child_record_type__v,
                                        parent_account_identifier__v = parent_account_identifier__v,
                                        parent_affiliation_count__v = parent_affiliation_count__v,
                                        parent_name__v = parent_name__v,
                                        parent_record_type__v = parent_record_type__v,
                                        parent_child_name__v = parent_child_name__v,
                                    };

                                    outOfTerritoryRecords.Add(outOfTerritoryAccount);
                                }
                            }
                        }

                        // Tiles are built after the reader is done, inside the same try. An
                        // exception while reading therefore adds no tile from this query and is
                        // logged at critical level instead of being thrown.
                        foreach (var mchildAcctAppGHost in outOfTerritoryRecords)
                        {
                            // Parents
                            if (tableColumnName.Equals("parent_account__v"))
                            {
                                // A VMChildAccount center keeps only the parent named in its own
                                // link row, as in GetParentAccounts.
                                if (!(_centeredAccountVM is VMChildAccount) || mchildAcctAppGHost.parent_account__v == (_centeredAccountVM.Model as MChildAccount).parent_account__v)
                                {
                                    // For an inside center, the primary parent is the id
                                    // GetParentAccounts read earlier in this reload when it ran,
                                    // otherwise the value left by an earlier load. For an outside
                                    // center, it is the row's primary__v value.
                                    bool isPrimaryParent = IsCenterAccountOutsideTerritory ? mchildAcctAppGHost.primary__v == YES_FORMULA_VALUE : mchildAcctAppGHost.parent_account__v == _primaryParentAccountID;
                                    _allParents.Add(new HierarchyTile(this, mchildAcctAppGHost, IsParent: true, isPrimaryParent));
                                }                        
                            }
                            // Children
                            else if (tableColumnName.Equals("child_account__v"))
                            {
                                // Out-of-territory child tiles are never marked primary.
                                _allChildren.Add(new HierarchyTile(this, mchildAcctAppGHost, IsParent: false, false));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Critical($"GetAccountRecordsOutsideOfTerritory, VMAccountHierarchy", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Doubles single quotes for values placed inside quoted SQL literals; for example, O'Neil
        /// becomes O''Neil. Null stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value) => value?.Replace("'", "''");

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Critical Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "Fixed before ESLINT change.")]
        internal async Task filter(string searchText)
        {
            _searchText = searchText;

            _fts = _fts ?? ServiceLocator.Current.GetInstance<IFullTextSearch>();
            if (TortenexSettings.IsAdvancedSearchEnabled && _fts.IsInitializationCompleted)
            {
                await FullTextSearchAsync(searchText);
            }
            else
            {
                // Uppercasing both sides makes the match case-insensitive. An empty search text is
                // contained in every name, so every tile matches.
                searchText = searchText.ToUpper();
                if (ShowTerritoryToggle)
                {
                    // When AppConst.CjkRegex matches, names, child identifiers and the last-first
                    // search field are checked. Furigana is added when that field exists and the
                    // user language starts with JA.
                    if (AppConst.CjkRegex.IsMatch(searchText))
                    {
                        if (_metadataProvider.GetObjectField(AppConst.SF_CHILD_FURIGANA_FLD, AppConst.SF_CHILDACCOUNT_OBJ, true) != null
                            && (_metadataProvider.GetUserInfo().userLanguage?.StartsWith("JA", StringComparison.OrdinalIgnoreCase) == true))
                        {
                            _parentsFiltered = _allParents.Where(d =>
                                d.Name.ToUpper().Contains(searchText)
                                || d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_identifier__v) && d.ChildAccountModel.child_account_identifier__v.ToUpper().Contains(searchText)
                                || (d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_search_lastfirst__v) && d.ChildAccountModel.child_account_search_lastfirst__v.ToUpper().Contains(searchText)
                                    || d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_furigana__v) && d.ChildAccountModel.child_furigana__v.ToUpper().Contains(searchText)))
                            .ToList();
                            _childrenFiltered = _allChildren.Where(d =>
                                d.Name.ToUpper().Contains(searchText)
                                || d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_identifier__v) && d.ChildAccountModel.child_account_identifier__v.ToUpper().Contains(searchText)
                               || (d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_search_lastfirst__v) && d.ChildAccountModel.child_account_search_lastfirst__v.ToUpper().Contains(searchText)
                                    || d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_furigana__v) && d.ChildAccountModel.child_furigana__v.ToUpper().Contains(searchText)))
                            .ToList();
                        }
                        else
                        {
                            _parentsFiltered = _allParents.Where(d =>
                                d.Name.ToUpper().Contains(searchText)
                                || d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_identifier__v) && d.ChildAccountModel.child_account_identifier__v.ToUpper().Contains(searchText)
                                || (d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_search_lastfirst__v) && d.ChildAccountModel.child_account_search_lastfirst__v.ToUpper().Contains(searchText)))
                            .ToList();
                            _childrenFiltered = _allChildren.Where(d =>
                                d.Name.ToUpper().Contains(searchText)
                                || d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_identifier__v) && d.ChildAccountModel.child_account_identifier__v.ToUpper().Contains(searchText)
                                || (d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_search_lastfirst__v) && d.ChildAccountModel.child_account_search_lastfirst__v.ToUpper().Contains(searchText)))
                            .ToList();
                        }
                    }
                    else
                    {
                        // Without a regex match, names, child identifiers from link rows and
                        // account identifiers from local accounts are checked.
                        _parentsFiltered = _allParents.Where(d =>
                            d.Name.ToUpper().Contains(searchText)
                            || d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_identifier__v) && d.ChildAccountModel.child_account_identifier__v.ToUpper().Contains(searchText)
                            || (d.Model != null && !string.IsNullOrEmpty(d.Model.account_identifier__v) && d.Model.account_identifier__v.ToUpper().Contains(searchText)))
                        .ToList();
                        _childrenFiltered = _allChildren.Where(d =>
                            d.Name.ToUpper().Contains(searchText)
                            || d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_identifier__v) && d.ChildAccountModel.child_account_identifier__v.ToUpper().Contains(searchText)
                            || (d.Model != null && !string.IsNullOrEmpty(d.Model.account_identifier__v) && d.Model.account_identifier__v.ToUpper().Contains(searchText)))
                        .ToList();
                    }
                }
                else
                {
                    // Without the toggle fields, only tile names are searched.
                    _parentsFiltered = _allParents.Where(d => d.Name.ToUpper().Contains(searchText)).ToList();
                    _childrenFiltered = _allChildren.Where(d => d.Name.ToUpper().Contains(searchText)).ToList();
                }

                // Paging totals follow the match counts, and the handlers are called directly so
                // both pages are rebuilt from the filtered lists.
                _parentsPagingVM.TotalItemCount = _parentsFiltered.Count;
                _childrenPagingVM.TotalItemCount = _childrenFiltered.Count;

                OnParentsPagingVM_PropertyChanged(null, new PropertyChangedEventArgs(nameof(_parentsPagingVM.PageIndex)));
                OnChildrenPagingVM_PropertyChanged(null, new PropertyChangedEventArgs(nameof(_childrenPagingVM.PageIndex)));
            }
        }

        /// <summary>
        /// For non-blank text, a tile matches when either item of a search result equals its link
        /// row's child_account__v or its local account id. With the out-of-territory toggle on,
        /// tiles can also match through IsMatchingChildAccount. Blank or whitespace text sets the
        /// totals back to the full list sizes.
        /// </summary>
        private async Task FullTextSearchAsync(string searchText)
        {
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                // A null result list leaves only the IsMatchingChildAccount path able to match,
                // and only while the out-of-territory toggle is on.
                var ftsResults = await _fts.FindMatchingAccountsAsync(searchText, false);
                _parentsFiltered = _allParents.Where(d =>
                        (ftsResults != null && d.ChildAccountModel != null && ftsResults.Any(x => x.Item1 == d.ChildAccountModel.child_account__v || x.Item2 == d.ChildAccountModel.child_account__v))
                        || (ftsResults != null && d.Model != null && ftsResults.Any(x => x.Item1 == d.Model.id || x.Item2 == d.Model.id))
                        || (IsOutOfTerritoryToggleChecked && IsMatchingChildAccount(searchText, d)) //append FTS results with out of territory include in search new hierarchy handling for out of territory considerations
                        ).ToList();
                _childrenFiltered = _allChildren.Where(d =>
                        (ftsResults != null && d.ChildAccountModel != null && ftsResults.Any(x => x.Item1 == d.ChildAccountModel.child_account__v || x.Item2 == d.ChildAccountModel.child_account__v))
                        || (ftsResults != null && d.Model != null && ftsResults.Any(x => x.Item1 == d.Model.id || x.Item2 == d.Model.id))
                        || (IsOutOfTerritoryToggleChecked && IsMatchingChildAccount(searchText, d)) //append FTS results with out of territory include in search new hierarchy handling for out of territory considerations
                        ).ToList();

                _parentsPagingVM.TotalItemCount = _parentsFiltered.Count;
                _childrenPagingVM.TotalItemCount = _childrenFiltered.Count;
            }
            else
            {
                _parentsPagingVM.TotalItemCount = _allParents.Count;
                _childrenPagingVM.TotalItemCount = _allChildren.Count;
            }

            OnParentsPagingVM_PropertyChanged(null, new PropertyChangedEventArgs(nameof(_parentsPagingVM.PageIndex)));
            OnChildrenPagingVM_PropertyChanged(null, new PropertyChangedEventArgs(nameof(_childrenPagingVM.PageIndex)));
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Critical Code Smell", "S1871:Two branches in a conditional structure should not have exactly the same implementation", Justification = "Fixed before ESLINT change.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Critical Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "Fixed before ESLINT change.")]
        private bool IsMatchingChildAccount(string searchText, HierarchyTile d)
        {
            searchText = searchText.ToUpper();
            if (AppConst.CjkRegex.IsMatch(searchText))
            {
                if (_metadataProvider.GetObjectField(AppConst.SF_CHILD_FURIGANA_FLD, AppConst.SF_CHILDACCOUNT_OBJ, true) != null
                    && (_metadataProvider.GetUserInfo()?.userLanguage?.StartsWith("JA", StringComparison.OrdinalIgnoreCase) ?? false))
                {
                    return d.Name.ToUpper().Contains(searchText)
                                || (d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_identifier__v) && d.ChildAccountModel.child_account_identifier__v.ToUpper().Contains(searchText))
                                || (d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_search_lastfirst__v) && d.ChildAccountModel.child_account_search_lastfirst__v.ToUpper().Contains(searchText))
                                || (d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_furigana__v) && d.ChildAccountModel.child_furigana__v.ToUpper().Contains(searchText));
                }
                else
                {
                    return d.Name.ToUpper().Contains(searchText)
                        || (d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_identifier__v) && d.ChildAccountModel.child_account_identifier__v.ToUpper().Contains(searchText))
                        || (d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_search_lastfirst__v) && d.ChildAccountModel.child_account_search_lastfirst__v.ToUpper().Contains(searchText));
                }
            }
            return d.Name.ToUpper().Contains(searchText)
                                || (d.ChildAccountModel != null && !string.IsNullOrEmpty(d.ChildAccountModel.child_account_identifier__v) && d.ChildAccountModel.child_account_identifier__v.ToUpper().Contains(searchText))
                                || (d.Model != null && !string.IsNullOrEmpty(d.Model.account_identifier__v) && d.Model.account_identifier__v.ToUpper().Contains(searchText));
        }

        /// <summary>
        /// For an inside center, this is the link row's child_account__v when the center is a
        /// VMChildAccount and the model id otherwise. For an outside center, it is the id passed to
        /// CenterAccount.
        /// </summary>
        public string CenteredAccountID => !IsCenterAccountOutsideTerritory ? _centeredAccountVM is VMChildAccount ? (_centeredAccountVM.Model as MChildAccount).child_account__v : _centeredAccountVM.Model.id : CenteredOutsideTerritoryAccountID;

        /// <summary>
        /// Reads under a lock on a pooled connection. For an outside center, the name comes from
        /// whichever side of the link model matches the outside id; otherwise AccountNameHelpers
        /// formats it from the database.
        /// </summary>
        public string CenteredAccountFormattedName
        {
            get
            {
                var centerAccountName = string.Empty;
                var conn = DbFunc.NewPooledConn;
                using (conn.Lock(false))
                {
                    if (IsCenterAccountOutsideTerritory)
                    {
                        var model = (_centeredAccountVM.Model as MChildAccount);
                        // When the outside id does not equal the parent id, the child name is
                        // returned.
                        centerAccountName = (CenteredOutsideTerritoryAccountID == model.parent_account__v) ? model.parent_name__v : model.child_name__v;
                    }
                    else
                    {
                        centerAccountName = AccountNameHelpers.GetFormattedName(_centeredAccountVM.Model.id, conn, _centeredAccountVM is VMChildAccount);
                    }
                }
                return centerAccountName;
            }
        }

        /// <summary>
        /// For a VMChildAccount center, the mobile id comes from the inner account object, or null
        /// when there is none. Otherwise it is the account model's own mobile id.
        /// </summary>
        public string CenteredAccountMobileID
        {
            get
            {
                if (_centeredAccountVM is VMChildAccount)
                {
                    var account = (_centeredAccountVM.Model as MChildAccount).GetInnerChildAccountObject();
                    if (account != null)
                    {
                        return account.mobile_id__v;
                    }
                }
                else
                {
                    return (_centeredAccountVM.Model as MAccount).mobile_id__v;
                }

                return null;
            }
        }

        /// <summary>
        /// Reads the main account, not the centered one. For a child-account main view, the
        /// account__v row of its child side is loaded, and the result is false when no such row
        /// exists.
        /// </summary>
        public bool KOL_vod
        {
            get
            {
                if (MainAccount is VMChildAccount)
                {
                    return DataServiceUtils.GetObjectFromId("account__v", (MainAccount.Model as MChildAccount).child_account__v) is MAccount account && account.kol_cda__v;
                }
                else
                {
                    return (MainAccount.Model as MAccount).kol_cda__v;
                }
            }
        }

        public string RecordTypeID => MainAccount.Model?.object_type__v;

        /// <summary>
        /// For an outside center, picks the parent or child identifier using the same side test as
        /// the name. A null identifier becomes an empty string.
        /// </summary>
        public string Identifier
        {
            get
            {
                string identifier = null;
                if (IsCenterAccountOutsideTerritory)
                {
                    var model = _centeredAccountVM.Model as MChildAccountGAB;
                    identifier = CenteredOutsideTerritoryAccountID == model.parent_account__v ? model.parent_account_identifier__v : model.child_account_identifier__v;
                }
                else
                {
                    identifier = _centeredAccountVM is VMChildAccount ? (_centeredAccountVM.Model as MChildAccount).child_account_identifier__v : (_centeredAccountVM.Model as MAccount).account_identifier__v;
                }

                return identifier ?? "";
            }
        }

        /// <summary>
        /// An outside center gets the out-of-territory icon for the matching side's record type. A
        /// local account uses its record type and kol_cda__v flag, and a child-account center uses
        /// GetRecordTypeForChildAccount without that flag.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Imaging.SvgImageSource Icon
        {
            get
            {
                if (IsCenterAccountOutsideTerritory)
                {
                    var gabHostModel = _centeredAccountVM.Model as MChildAccountGAB;
                    return MAccount.GetOutOfTerritoryAccountIconSource(CenteredOutsideTerritoryAccountID == gabHostModel.parent_account__v ? gabHostModel.parent_record_type__v : gabHostModel.child_record_type__v, false);
                }

                if (!(_centeredAccountVM is VMChildAccount))
                {
                    return MAccount.GetAccountIconSource((_centeredAccountVM.Model as MAccount).object_type__v, (_centeredAccountVM.Model as MAccount).kol_cda__v);
                }
                else
                {
                    return MAccount.GetAccountIconSource((_centeredAccountVM.Model as MChildAccount).GetRecordTypeForChildAccount(), false);
                }
            }
        }

        /// <summary>
        /// False for an outside center even when child tiles were loaded.
        /// </summary>
        public bool HasRelatedAccounts => _allChildren.Count() > 0 && IsCenterAccountOutsideTerritory == false;

        /// <summary>
        /// Loads the centered account with its TSF child rows for the user's territories and
        /// returns it together with the formatted name of a preferred location. A VMChildAccount
        /// center also attaches its link model.
        /// </summary>
        public SOI_AccountPersonLocation GetAccountRecordForCenteredAccount()
        {
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = AppConst.SF_ACCOUNT_OBJ;
            dataService.SelectFields = new HashSet<string>();
            foreach (var prop in typeof(MAccount).GetTypeInfo().DeclaredProperties)
            {
                dataService.SelectFields.Add(prop.Name);
            }

            // Ids longer than 20 characters are also matched against mobile_id__v when that field
            // exists. Shorter ids are matched on id alone.
            if (!string.IsNullOrEmpty(CenteredAccountID) && CenteredAccountID.Length > 20 && _metadataProvider.DoesFieldExist(AppConst.SF_ACCOUNT_OBJ, AppConst.MOBILE_ID_FLD))
            {
                dataService.WhereClause = $" id = '{EscapeSqlLiteral(CenteredAccountID)}' or mobile_id__v = '{EscapeSqlLiteral(CenteredAccountID)}'";
            }
            else
            {
                dataService.WhereClause = " id = '" + EscapeSqlLiteral(CenteredAccountID) + "'";
            }

            IDataService tsfDataService = DataServiceFactory.GetInstance();
            tsfDataService.ObjectName = AppConst.SF_TSF_OBJ;
            tsfDataService.SelectFields = new HashSet<string>() { AppConst.SF_PREFERREDACCOUNT_FLD, SObject.MODIFIED_DATE_FLD };
            dataService.AddChild(AppConst.SF_TSF_ALIAS, tsfDataService);
            var territoryNames = new HashSet<string>();
            foreach (ITerritoryObject territory in UserTerritories)
            {
                territoryNames.Add(territory.Name);
            }

            // One territory uses an equality test and several use an IN list. With no territories,
            // the TSF child query has no where clause.
            if (territoryNames.Count == 1)
            {
                tsfDataService.WhereClause = $"{AppConst.SF_TSF_TERRITORYNAME_FLD} = '{EscapeSqlLiteral(territoryNames.ElementAt(0))}'";
            }
            else if (territoryNames.Count > 1)
            {
                tsfDataService.WhereClause = $"{AppConst.SF_TSF_TERRITORYNAME_FLD} in {StringUtils.ToCommaSeperated(territoryNames)}";
            }

            dataService.Execute(true);

            string activeBusinessProfessionalRecordTypeId = _metadataProvider.GetActiveBusinessProfessionalObjectTypeId();
            var preferredLocationWhereDataAccountisFrom = new SOI_AccountPersonLocation();

            // If several account rows match, for example one by id and one by mobile id, the last
            // row processed sets Account.
            foreach (MAccount account in dataService.GetSObjects())
            {
                preferredLocationWhereDataAccountisFrom.Account = account;

                List<SObject> tsfRecords = account.GetChild(AppConst.SF_TSF_ALIAS);
                // The TSF rows are ordered with SObject.CompareByLastModifiedDate, so which row is
                // first depends on that comparer's order.
                tsfRecords.Sort(SObject.CompareByLastModifiedDate);

                // Get the TSF preferred account for HCPs only
                // We'll use the modified PRIMARY PARENT time for all other record types
                MTSF tsfRecord = null;
                if (account.object_type__v == activeBusinessProfessionalRecordTypeId)
                {
                    SObject chkForPrefAccount = tsfRecords.FirstOrDefault(x => (x as MTSF).preferred_account__v == account.primary_parent__v);
                    if (chkForPrefAccount != null)
                    {
                        tsfRecord = chkForPrefAccount as MTSF;
                    }
                }
                else if (tsfRecords.Count > 0)
                {
                    tsfRecord = tsfRecords[0] as MTSF;
                }

                // With no chosen TSF row, or when its preferred account is not found locally,
                // PreferredLocation is not set from this row.
                if (tsfRecord != null)
                {
                    SObject preferredAccountDetail = DataServiceUtils.GetObjectFromId(AppConst.SF_ACCOUNT_OBJ, tsfRecord.preferred_account__v, new string[] { AppConst.SF_FORMATTEDNAME_FLD });
                    if (preferredAccountDetail != null)
                    {
                        preferredLocationWhereDataAccountisFrom.PreferredLocation = (preferredAccountDetail as MAccount).formatted_name__v;
                    }
                }
            }

            if (_centeredAccountVM is VMChildAccount)
            {
                preferredLocationWhereDataAccountisFrom.ChildAccount = _centeredAccountVM.Model as MChildAccount;
            }

            return preferredLocationWhereDataAccountisFrom;
        }

        private bool _isBackButtonVisible;
        private bool _isParentsListVisible;
        private bool _isChildrenListVisible;

        public bool IsBackButtonVisible
        {
            get => _isBackButtonVisible;
            set => SetProperty(ref _isBackButtonVisible, value);
        }

        /// <summary>
        /// The setter re-raises both column flags even when the value is unchanged, because they
        /// follow the page count. Example: a page of 2 tiles shows the second column but not the
        /// third.
        /// </summary>
        public bool IsParentsListVisible
        {
            get => _isParentsListVisible;
            set
            {
                SetProperty(ref _isParentsListVisible, value);
                RaisePropertyChanged(nameof(IsParentsListSecondColumnVisible));
                RaisePropertyChanged(nameof(IsParentsListThirdColumnVisible));
            }
        }

        public bool IsParentsListSecondColumnVisible => VisibleParents.Count > 1;

        public bool IsParentsListThirdColumnVisible => VisibleParents.Count > 2;

        /// <summary>
        /// Same column rules as the parents list, applied to VisibleChildren.
        /// </summary>
        public bool IsChildrenListVisible
        {
            get => _isChildrenListVisible;
            set
            {
                SetProperty(ref _isChildrenListVisible, value);
                RaisePropertyChanged(nameof(IsChildrenListSecondColumnVisible));
                RaisePropertyChanged(nameof(IsChildrenListThirdColumnVisible));
            }
        }

        public bool IsChildrenListSecondColumnVisible => VisibleChildren.Count > 1;

        public bool IsChildrenListThirdColumnVisible => VisibleChildren.Count > 2;

        public string LabelBack => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Back");

        /// <summary>
        /// Shared by every instance and kept until ClearCache resets them. getParents, getChildren
        /// and the global loaders read them on each load.
        /// </summary>
        public static bool IsInTerritoryToggleChecked { get; set; } = true;

        public static bool IsOutOfTerritoryToggleChecked { get; set; } = true;

        public string SearchWaterMark => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");
    }
}
