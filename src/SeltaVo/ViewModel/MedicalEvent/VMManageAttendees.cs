/*
 * Runs a screen for managing the attendees of one medical event. It loads the event's existing
 * attendees and builds lists of accounts, contacts and users in a cache keyed by view id. Picking
 * a view loads that list into DataAccounts and puts the existing attendees into a pending list.
 * The user then toggles items into that pending list, and each new item gets a validated, unsaved
 * attendee record. BulkAddAttendeesToEvent then saves them. The constructor taking the event must
 * run first, then DoInitializations. PendingAddCount, the select and deselect methods, and the
 * save all depend on _alreadyEventAttendees.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.ConnectedMode;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utility;
using SeltaVo.ViewModel.EM.AttendeeHub;
using SeltaVo.ViewModel.EM.ManageAttendeePg;
using SeltaVo.ViewModel.EM.WalkIn;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Validation;

using EM = SeltaVo.ViewModel.EM.Event;

namespace SeltaVo.ViewModel.MedicalEvent
{
    class VMManageAttendees : TortenexObservableObject
    {
        /// <summary>
        /// Both services are resolved once per instance from the global service locator during
        /// field initialization, before either constructor body runs.
        /// </summary>
        private readonly INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
       
        /// <summary>
        /// The event being managed. Its id goes into each new attendee's medical_event__v and its
        /// name feeds EventNameLabel. It stays null only when the parameterless constructor is
        /// used, which is why several reads go through ?.
        /// </summary>
        private MMedicalEvent _mMedEvent;
        /// <summary>
        /// Backing list for the event's attendee records, filled sorted by
        /// InitializeEventAttendeeData. IsAlreadyAnAttendeeInTheEvent reads it for membership and
        /// hasSignature reads it for signed status.
        /// </summary>
        private ObservableCollection<SObject> _eventAttendeesSource;

        /// <summary>
        /// Pending list shown in the "Add Selected" area. It starts with the existing attendees
        /// found in the current DataAccounts and grows as the user toggles new items on.
        /// </summary>
        private ObservableCollection<AccountViewItem> _toBeAddedAttendees;
        private ObservableCollection<AccountViewItem> _dataAccounts;
        /// <summary>
        /// Every account from the summaries, except business accounts when neither business
        /// attendee mode nor child account read permission is on. It is cached under "All
        /// Accounts", and the hierarchy pass and AcctViewListCache.Setup read it.
        /// </summary>
        private ObservableCollection<AccountViewItem> _allAccounts = new ObservableCollection<AccountViewItem>();
        private ObservableCollection<AccountViewItem> _allPersonAccounts = new ObservableCollection<AccountViewItem>();
        private ObservableCollection<AccountViewItem> _allBusinessAccounts = new ObservableCollection<AccountViewItem>();

        /// <summary>
        /// Lists of items keyed by view id: "All Accounts", "All Contacts", "All Users", metadata
        /// view ids, and account ids of drilled-into hierarchy levels. Some views are registered
        /// with a null list.
        /// </summary>
        public AccountViewListCache AcctViewListCache { get; } = new AccountViewListCache();

        private MyAccountsData _accountsData;
        private MyAccountsView _selectedDataView;
        private string _dispErrorMessage;
        /// <summary>
        /// Items of the current DataAccounts that already attend the event. It is rebuilt each time
        /// DataAccounts changes, and these items are kept out of adding, deselecting and saving.
        /// </summary>
        private List<AccountViewItem> _alreadyEventAttendees = new List<AccountViewItem>();
        private ObservableCollection<MyAccountsView> _views = new ObservableCollection<MyAccountsView>();

        /// <summary>
        /// Public field that ReinitializeDataInConnectedMode replaces with a new instance, so a
        /// reference taken before a reinitialize points at the earlier operation object.
        /// </summary>
        public ManageAttendeeOperation AttendeeOperation;
        /// <summary>
        /// Cap on the number of new items SelectAllAsAttendees may add in one call. For example, 51
        /// unselected candidates make it refuse and show OverLimitForAdd.
        /// </summary>
        private const int _maxLimitForAdded = 50;
        /// <summary>
        /// Backing field of JumpListLetters. Writing it directly skips the change notification the
        /// property raises.
        /// </summary>
        public List<string> _jumpListLetters;

        public RelayCommand<AccountViewItem> ViewAccountCommand { get; set; }


        /// <summary>
        /// Pending list and attendee list both report their counts through labels, so their setters
        /// also keep the collection change subscription on the current instance.
        /// </summary>
        public ObservableCollection<SObject> EventAttendeesSource
        {
            get => _eventAttendeesSource;

            set
            {
                if (_eventAttendeesSource != value)
                {
                    // The subscription moves before the field changes, so in-place adds and
                    // removes on the new collection keep updating EventAttendeesWithCountLabel.
                    HandleCollectionChanged(_eventAttendeesSource, value);
                    _eventAttendeesSource = value;
                    RaisePropertyChanged(nameof(EventAttendeesSource));
                    RaisePropertyChanged(nameof(EventAttendeesWithCountLabel));
                }
            }
        }

        /// <summary>
        /// Moves the DataCollectionChanged handler from the old collection to the new one. Removing
        /// before adding on newObj keeps exactly one subscription even if that collection was wired
        /// before, so labels are not raised twice. A null newObj, as Cleanup passes, only detaches.
        /// </summary>
        private void HandleCollectionChanged(INotifyCollectionChanged oldObj, INotifyCollectionChanged newObj)
        {
            if (oldObj != null)
            {
                oldObj.CollectionChanged -= DataCollectionChanged;
            }

            if (newObj != null)
            {
                newObj.CollectionChanged -= DataCollectionChanged;
                newObj.CollectionChanged += DataCollectionChanged;
            }
        }

        /// <summary>
        /// Tells the collections apart by comparing the sender's reference with the current
        /// property values, so a collection that is no longer assigned raises nothing here.
        /// </summary>
        private void DataCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender == ToBeAddedAttendees)
            {
                RaisePropertyChanged(nameof(PendingAddCount));
                RaisePropertyChanged(nameof(ToBeAddedWithCountLabel));
            }
            if (sender == EventAttendeesSource)
            {
                RaisePropertyChanged(nameof(EventAttendeesWithCountLabel));
            }
        }

        /// <summary>
        /// The setter raises PendingAddCount and its label as well, because swapping the instance
        /// changes the count without any CollectionChanged event.
        /// </summary>
        public ObservableCollection<AccountViewItem> ToBeAddedAttendees
        {
            get => _toBeAddedAttendees;
            set
            {
                if (_toBeAddedAttendees != value)
                {
                    HandleCollectionChanged(_toBeAddedAttendees, value);
                    _toBeAddedAttendees = value;
                    RaisePropertyChanged(nameof(ToBeAddedAttendees));
                    RaisePropertyChanged(nameof(PendingAddCount));
                    RaisePropertyChanged(nameof(ToBeAddedWithCountLabel));
                }
            }
        }

        /// <summary>
        /// Every time a different list is assigned, the pending list is rebuilt from scratch, so
        /// toggles made in the previous view are dropped.
        /// </summary>
        public ObservableCollection<AccountViewItem> DataAccounts
        {
            get => _dataAccounts;
            set
            {
                // Reference equality: assigning the same instance again does nothing, so no reset
                // and no label refresh happen.
                if (_dataAccounts == value) return;

                _dataAccounts = value;
                PrepareAlreadyEventAttendeesList(_dataAccounts);
                RaisePropertyChanged(nameof(DataAccounts));
               RaisePropertyChanged(nameof(SearchResultWithCountLabel));
                // The letters are the distinct IndexLetter values in ascending order. For example,
                // names "Brown", "Adams" and "Baker" give ["A", "B"]. A null list gives an empty
                // list.
                JumpListLetters = _dataAccounts == null
                    ? new List<string>()
                    : _dataAccounts.Select(x => x.IndexLetter).Distinct().OrderBy(y => y).ToList();
            }
        }

        /// <summary>
        /// Rebuilds the pending list for a new set of data accounts. The flags on every item are
        /// cleared first, because the same item objects are shared between cached views and may
        /// still be flagged from an earlier view. A null input counts as empty, which leaves both
        /// the pending list and _alreadyEventAttendees empty.
        /// </summary>
        private void PrepareAlreadyEventAttendeesList(ObservableCollection<AccountViewItem> dataAccountsInput)
        {
            var dataAccounts = dataAccountsInput ?? new ObservableCollection<AccountViewItem>();

            // Creating the list through the property, not the field, wires the change handler so
            // the count labels stay live.
            if (ToBeAddedAttendees == null)
            {
                ToBeAddedAttendees = new ObservableCollection<AccountViewItem>();
            }

            ToBeAddedAttendees.Clear();

            foreach (var a in dataAccounts)
            {
                a.IsAlreadyAnAttendee = false;
                a.IsItemSelected = false;
            }

            // 1 Step: Find out existing event attendees in this dataAccounts
            //         because we can't delete the ones the user had already
            _alreadyEventAttendees = dataAccounts.Where(x => IsAlreadyAnAttendeeInTheEvent(x))?.ToList() ?? new List<AccountViewItem>();

            // 2 Step: Place the existing event attendees in the "to-be-added" area
            //         and make them have topmost order

            foreach (var i in _alreadyEventAttendees)
            {
                // _alreadyEventAttendees is assigned before this loop, so while items are added
                // the pending count is below the existing count. PendingAddCount then clamps at 0.
                // For example, the first of 3 existing attendees gives 1 − 3, which is shown as 0.
                ToBeAddedAttendees.Add(i);
                i.IsAlreadyAnAttendee = true;
                i.IsItemSelected = true;
            }
        }


        /// <summary>
        /// Created lazily on first read. The discarded read of Data makes whatever work that getter
        /// does happen here, before callers use the views.
        /// </summary>
        public MyAccountsData AccountsData
        {
            get
            {
                if (_accountsData == null)
                {
                    _accountsData = new MyAccountsData();
                    _ = _accountsData.Data;
                }
                return _accountsData;
            }
        }

        public ObservableCollection<MyAccountsView> Views
        {
            get => _views;
            set => SetProperty(ref _views, value);
        }

        /// <summary>
        /// Hierarchy levels are always inserted at index 0 when drilling down, so the first view
        /// decides whether an "up" level exists.
        /// </summary>
        public bool ShowHierarchyUpButton
        {
            get
            {
                bool result = false;

                if (Views.Count > 0)
                {
                    result = Views[0].IsHierarchy;
                }

                return result;
            }
        }

        /// <summary>
        /// New selections equal the pending count minus the existing attendees placed there. For
        /// example, 3 existing attendees plus 2 toggled items give 5 pending, so this returns 2.
        /// </summary>
        public int PendingAddCount
        {
            get
            {
                int cnt = (ToBeAddedAttendees?.Count ?? 0) - _alreadyEventAttendees.Count;
                
                if (cnt < 0)
                {
                    // This should never happen
                    // The user can only add or subtract, so total_toggled_on can never diminish
                    cnt = 0;  
                }
                return cnt;
            }
        }

        /// <summary>
        /// The catalog text carries a {0} placeholder for the count, for example "Add Selected
        /// (2)". The default text is used when the catalog lacks the entry.
        /// </summary>
        public string ToBeAddedWithCountLabel => string.Format(
            MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_MA_ADD_SELECTED,
                    MessageCatalogConstants.MSG_CAT_IPAD,
                    "Add Selected ({0})"),
                PendingAddCount);

        public string SearchResultWithCountLabel => string.Format(
            MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_IPAD_SEARCH_RESULTS_WITH_COUNT,
                    MessageCatalogConstants.MSG_CAT_IPAD,
                    "Search Results ({0})"),
                DataAccounts?.Count ?? 0);


        /// <summary>
        /// Counts every entry of EventAttendeesSource, and reads 0 while it is null during
        /// construction.
        /// </summary>
        public string EventAttendeesWithCountLabel => string.Format(
            MessageManager.getMessageCatalogWithDefault(
                    "EVENT_ATTENDEES_COUNT", 
                    MessageCatalogConstants.MSG_CAT_MANAGE_ATTENDEES, 
                    "Event Attendees ({0})"),
                EventAttendeesSource?.Count ?? 0);

        /// <summary>
        /// The number in this default text and _maxLimitForAdded are separate values, so changing
        /// the limit means changing both.
        /// </summary>
        public string OverLimitForAdd => MessageManager.getMessageCatalogWithDefault("MAXIMUM_TOGGLE_LIMIT", MessageCatalogConstants.MSG_CAT_MANAGE_ATTENDEES, "You can only toggle a maximum of 50 results. Please refine your search criteria");
        public string DoneLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done");
        public string ApplyLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply");
        public string ClearLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CLEAR, MessageCatalogConstants.MSG_CAT_TABLET, "Clear");
        public string SearchLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");
        public string SelectAllLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_SELECTALL, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "Select All");
        public string DeselectAllLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DESELECT_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "Deselect All");
        public string CancelLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
        public string WarningLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_WARNING, MessageCatalogConstants.MSG_CAT_COMMON, "Warning");
        public string AccountViewsLabel => MessageManager.getMessageCatalogWithDefault("ACCOUNT_VIEWS", MessageCatalogConstants.MSG_CAT_COMMON, "Account Views");
        /// <summary>
        /// Empty when no event was given.
        /// </summary>
        public string EventNameLabel => _mMedEvent?.name__v ?? string.Empty;


        /// <summary>
        /// A non-null view loads its cached list, applies the child account filter and assigns
        /// DataAccounts, which resets the pending list. Then updateHierarchyViews trims stale
        /// hierarchy levels. The field is set before those calls because updateHierarchyViews reads
        /// _selectedDataView.
        /// </summary>
        public MyAccountsView SelectedDataView
        {
            get => _selectedDataView;

            set
            {
                // Selecting the view that is already selected returns early, so its data is not
                // reloaded and the pending list keeps its toggles.
                if (Equals(_selectedDataView, value))
                    return;

                if (value != null)
                {
                    _selectedDataView = value;
                    // The list registered for this view id in the cache. For a drilled-into level
                    // it is the parent account's ChildList.
                    var accts = AcctViewListCache[value.ViewId];
                    DataAccounts = GetAttendeesWithChildAccountFilter(accts, value);
                    updateHierarchyViews();
                    RaisePropertyChanged(nameof(SelectedDataView));
                    RaisePropertyChanged(nameof(ShowHierarchyUpButton));
                    RaisePropertyChanged(nameof(HierarchyPreviousLevelName));
                }
                else
                {
                    // A null selection empties the visible list and the pending list.
                    DataAccounts = new ObservableCollection<AccountViewItem>();
                    ToBeAddedAttendees.Clear();
                }
            }
        }

        /// <summary>
        /// Returns the input unchanged unless the event child account feature is on, a view is
        /// given and it is not "All Users". In a hierarchy view it keeps only non-business items
        /// and renames them for the parent account whose id is the view id. In any other view it
        /// keeps only business accounts, so top-level views list only businesses and people appear
        /// after drilling in. Null data gives an empty collection.
        /// </summary>
        public ObservableCollection<AccountViewItem> GetAttendeesWithChildAccountFilter(
            ObservableCollection<AccountViewItem> data, MyAccountsView view)
        {
            if (data == null)
            {
                return new ObservableCollection<AccountViewItem>();
            }
            if (!EMSwitches.IsEventChildAccountEnabled())
            {
                // In the unchanged cases the cached instance itself becomes DataAccounts, so flags
                // set on its items persist in the cache.
                return data;
            }
            if (view == null)
            {
                return data;
            }
            // The users list is returned whole because user items are never flagged as business
            // accounts.
            if (view.ViewId == "All Users")
            {
                return data;
            }
            List<AccountViewItem> items;
            if (view.IsHierarchy)
            {
                items = data.Where(x => x.IsBusinessAccount == false).ToList();
                // The drilled-into account's id is passed as the parent id, so person items can be
                // renamed for that parent.
                PrepareParentChildData(items, view.ViewId);
            }
            else
            {
                items = data.Where(x => x.IsBusinessAccount == true).ToList();
                // An empty parent id stops PrepareParentChildData after the business account pass.
                PrepareParentChildData(items, string.Empty);
            }
            // The filtered result is a new collection that holds the same item objects as the
            // cache.
            return new ObservableCollection<AccountViewItem>(items);
        }

        /// <summary>
        /// Renames items using child account records. First pass: each business account takes
        /// parent_name__v from the first record whose parent is that account. Second pass, only
        /// when a parent id is given: each person linked to that parent takes parent_child_name__v
        /// as DisplayName and child_name__v as Name. The shared item objects are changed, so the
        /// new names also show in other views holding them. An empty list returns before any query.
        /// </summary>
        private void PrepareParentChildData(List<AccountViewItem> items, string parentAccoutId)
        {
            if (items.Count == 0)
            {
                return;
            }
            var businessAccts = items.Where(x => x.IsBusinessAccount == true).ToList();
            var personAccts = items.Where(x => x.IsBusinessAccount == false).ToList();

            var businessAccountIds = businessAccts.Select(x => x.AccountId).ToCommaSeperated();
            var personAccountIds = personAccts.Select(x => x.AccountId).ToCommaSeperated();

            // The query selects every field the metadata reports for the child account object.
            var fields = new HashSet<string>(_metadataProvider.GetObjectFields(MChildAccount.SObjectTypeName).Select(x => x.Name));
            var where = $"{nameof(MChildAccount.parent_account__v)} in {businessAccountIds}";
            var childAccts = DataServiceUtils.GetObjectsByQuery(MChildAccount.SObjectTypeName, fields, where).Cast<MChildAccount>().ToList();
            if (childAccts.Count > 0)
            {
                foreach (var acct in businessAccts)
                {
                    var item = childAccts.FirstOrDefault(x => x.parent_account__v == acct.AccountId);
                    if (item != null)
                    {
                        // Setting DisplayName also resets IndexLetter, so the jump list follows
                        // the new names.
                        acct.DisplayName = item.parent_name__v;
                    }
                }
            }
            if (string.IsNullOrEmpty(parentAccoutId))
            {
                return;
            }
            // Single quotes in the parent id are doubled so the id stays inside its quoted
            // literal.
            var where2 = $"{nameof(MChildAccount.child_account__v)} in {personAccountIds} and {nameof(MChildAccount.parent_account__v)} = '{parentAccoutId.Replace("'", "''")}'";
            var childAccts2 = DataServiceUtils.GetObjectsByQuery(MChildAccount.SObjectTypeName, fields, where2).Cast<MChildAccount>().ToList();
            if (childAccts2.Count > 0)
            {
                foreach (var acct in personAccts)
                {
                    // When a person has several links to the same parent, the first one returned
                    // wins.
                    var item = childAccts2.FirstOrDefault(x => x.child_account__v == acct.AccountId);
                    if (item != null)
                    {
                        acct.DisplayName = item.parent_child_name__v;
                        acct.Name = item.child_name__v;
                    }
                }
            }
        }
        /// <summary>
        /// Holds the non-hierarchy view the user left when first drilling down, so
        /// HierarchyUpCommand can return to it after the last level is popped.
        /// </summary>
        public string LastSelectedDataViewId { get; set; }

        /// <summary>
        /// Set in DoInitializations when the account object has an account_identifier__v field.
        /// </summary>
        public bool ShowAccountIdentifierColumn { get; set; }

        public bool ShowAccountLocationColumn { get; set; }

        /// <summary>
        /// On when the integer setting business_account_attendee_mode__v equals 1. Together with
        /// HasReadPermissionToChildAccountObject it decides whether business accounts join "All
        /// Accounts" and get their own cached views.
        /// </summary>
        public bool HasBusinessAccountAttendeeModeON { get; set; }

        public bool HasReadPermissionToChildAccountObject { get; set; }

        /// <summary>
        /// Error text for the screen, set when the select-all limit is exceeded, when validation
        /// fails, or when an internet connection is required.
        /// </summary>
        public string DispErrorMessage
        {
            get { return _dispErrorMessage; }
            set { SetProperty(ref _dispErrorMessage, value); }
        }

        /// <summary>
        /// Leaves the collections and AttendeeOperation unset, so DoInitializations and the toggle
        /// methods need the constructor that takes the event.
        /// </summary>
        public VMManageAttendees() { }

        /// <summary>
        /// ToBeAddedAttendees is set before DataAccounts so the first pending list gets its change
        /// handler. DataAccounts is assigned while EventAttendeesSource is still null, which works
        /// only because the new list is empty, so IsAlreadyAnAttendeeInTheEvent is never reached.
        /// </summary>
        public VMManageAttendees(MMedicalEvent mMedEvent)
        {
            _mMedEvent = mMedEvent;

            ToBeAddedAttendees = new ObservableCollection<AccountViewItem>();
            DataAccounts = new ObservableCollection<AccountViewItem>();
            AttendeeOperation = new ManageAttendeeOperation(_mMedEvent, true);
            EventAttendeesSource = new ObservableCollection<SObject>();
        }

        /// <summary>
        /// Order matters. The flags come first because InitializeAccountData reads them. Attendees
        /// load before accounts because hasSignature scans them. Account data must exist before the
        /// hierarchy pass reads the "All Accounts" entry. Views come last because choosing the
        /// default view pulls from the filled cache and checks attendee membership.
        /// </summary>
        public async Task DoInitializations()
        {
            ShowAccountIdentifierColumn = _metadataProvider.DoesFieldExist(MAccount.SObjectTypeName, "account_identifier__v");
            ShowAccountLocationColumn = TortenexSettings.GetBooleanWithDefault("enable_account_parent_display__v", false, "tortenex_settings__v");
            // Only the value 1 turns the mode on. A missing setting falls back to 0, which leaves
            // it off.
            HasBusinessAccountAttendeeModeON = TortenexSettings.GetIntegerWithDefault("business_account_attendee_mode__v", string.Empty, string.Empty, 0, "tortenex_settings__v") == 1;
            // A non-null describe result for the child account object counts as read permission.
            HasReadPermissionToChildAccountObject = _metadataProvider.GetDescribeObjectResult(MChildAccount.SObjectTypeName) != null;

            // IsConnectedEMAttendeeMode is false here, so the local database branch supplies the
            // attendees.
            if (IsConnectedEMAttendeeMode)
            {
                var attendees = await AttendeeOperation.GetEventAttendeesThruEmAttendees();
                InitializeEventAttendeeData(attendees);
            }
            else
            {
                var attendees = AttendeeOperation.GetEventAttendessFromLocalDB();
                InitializeEventAttendeeData(attendees);
            }

            InitializeAccountData();
            // With the child account feature on, business children are left out of each ChildList,
            // so hierarchies stay one level deep.
            InitializeAccountHierarchyData(EMSwitches.IsEventChildAccountEnabled());
            InitializePersonData();
            InitializeUserData();
            if (EMSwitches.IsEventChildAccountEnabled())
            {
                InitializeAccountViewsForEventChildAccountEnabled();
            }
            else
            {
                InitializeAccountViews();
            }
        }

        /// <summary>
        /// Removes every pending item that is not an existing attendee and clears its selection
        /// flag, so greyed-out existing attendees stay at the top of the pending list.
        /// </summary>
        internal void DeselectAllAsAttendees()
        {
            // Matching is by AccountId, not by object reference.
            var existingEventAttendee = _alreadyEventAttendees.Select(x => x.AccountId).ToList();

            // we avoid modifying the collection as we are iterating through it, by taking a copy with ToList 
            foreach (var item in ToBeAddedAttendees.ToList())
            {
                if (!existingEventAttendee.Contains(item.AccountId)) //data to be added cannot contain this item that was greyed out as it is a pre-existing attendee 
                {
                    ToBeAddedAttendees.Remove(item);
                    item.IsItemSelected = false;
                }
            }
        }

        /// <summary>
        /// Candidates are DataAccounts items that are neither pending nor existing attendees. Above
        /// 50 candidates, nothing is added and false is returned. For example, with 60 items, 5 of
        /// them existing and 10 new ones pending, 45 candidates remain and all go on to
        /// TempAddOneAttendeeToEvent. That call can still reject an item through validation, so a
        /// true result does not mean every candidate was added.
        /// </summary>
        internal bool SelectAllAsAttendees()
        {
            var ids = ToBeAddedAttendees.Select(x => x.AccountId).ToList();
            // The pending ids already include existing attendees, and the second test also covers
            // existing attendees that are not pending.
            var items = DataAccounts.Where(x => !ids.Contains(x.AccountId) && _alreadyEventAttendees.All(y => y.AccountId != x.AccountId)).ToList();
            if (items.Count > _maxLimitForAdded)
            {
                DispErrorMessage = OverLimitForAdd;
                return false;
            }

            foreach (var item in items)
            {
                // Temporarily adding these attendees to the event.
                // Actually the change will be saved when the 'Done' button is pressed
                TempAddOneAttendeeToEvent(item);
            }
            return true;
        }


        /// <summary>
        /// An item matches attendee records whose account, person or user field equals its
        /// AccountId. Without the child account feature, any match counts. Person and user items
        /// also count on any match. An account item counts only if one of its records is a child
        /// account type whose referenced child account has the selected view's id as parent, so the
        /// same account can be added again under another parent. An empty id gives false.
        /// </summary>
        private bool IsAlreadyAnAttendeeInTheEvent(AccountViewItem item)
        {
            if (string.IsNullOrEmpty(item?.AccountId))
            {
                return false;
            }
            // Entries that are not MEventAttendee are ignored.
            var items = EventAttendeesSource.Where(x => x is MEventAttendee en && (en.account__v == item.AccountId || en.person__v == item.AccountId || en.user__v == item.AccountId)).Cast<MEventAttendee>().ToList();
            if (items.Count == 0)
            {
                return false;
            }
            if (!EMSwitches.IsEventChildAccountEnabled())
            {
                return true;
            }
            if (item.AccountType == "person__v" ||
                item.AccountType == "user__sys")
            {
                return true;
            }
            foreach (var ea in items)
            {
                if (ea.IsChildAccountType)
                {
                    // The reference has to be loaded on the attendee record under
                    // "child_account__vr". Without it the record never counts here.
                    if (!string.IsNullOrEmpty(SelectedDataView?.ViewId) && ea.References.ContainsKey("child_account__vr"))
                    {
                        var reference = ea.References["child_account__vr"] as MChildAccount;
                        if (reference != null)
                        {
                            var vid = reference.parent_account__v ?? string.Empty;
                            if (vid == SelectedDataView.ViewId)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Rebuilds data for the existing Views without recreating them. The list is cleared first,
        /// which empties the pending list before attendees change. A fresh operation object then
        /// reloads attendees from the local database or through the attendee service. Account
        /// caches are refilled, and if a view is selected its list is loaded again, which rebuilds
        /// the pending list against the new attendees.
        /// </summary>
        public async Task<bool> ReinitializeDataInConnectedMode(bool directFromLocalDb)
        {
            DataAccounts = new ObservableCollection<AccountViewItem>();
            EventAttendeesSource.Clear();

            AttendeeOperation = new ManageAttendeeOperation(_mMedEvent, true);

            List<MEventAttendee> attendees;

            if (directFromLocalDb)
            {
                attendees = AttendeeOperation.GetEventAttendessFromLocalDB();
            }
            else
            {
                attendees = await AttendeeOperation.GetEventAttendeesThruEmAttendees();
            }

            InitializeEventAttendeeData(attendees);

            InitializeAccountData();
            InitializeAccountHierarchyData(EMSwitches.IsEventChildAccountEnabled());
            InitializePersonData();
            InitializeUserData();
            if (SelectedDataView != null)
            {
                var accts = AcctViewListCache[SelectedDataView.ViewId];
                DataAccounts = GetAttendeesWithChildAccountFilter(accts, SelectedDataView);
            }
            return true;
        }

        private string GetMedicalEventId()
        {
            return _mMedEvent?.id ?? string.Empty;
        }

        /// <summary>
        /// Sorts the caller's list in place, then copies it into the bound collection. A null or
        /// empty list leaves the collection empty.
        /// </summary>
        private void InitializeEventAttendeeData(List<MEventAttendee> attendees)
        {
            EventAttendeesSource.Clear();

            if (attendees == null || attendees.Count == 0)
                return;

            attendees.Sort(CompareByAttendeeName);

            foreach (MEventAttendee attendee in attendees)
                EventAttendeesSource.Add(attendee);
        }


        /// <summary>
        /// Builds one item per account summary. Person accounts get an icon when unsigned and, with
        /// parent display on, the name "Name @ Parent". Business accounts are flagged and left out
        /// of "All Accounts" unless mode or permission allows them. The address joins name and
        /// second line, then city and state-zip, then the country label. For example "Clinic",
        /// "Suite 4", "Town", "ST", "12345" give "Clinic, Suite 4, Town, ST 12345" plus the
        /// country.
        /// </summary>
        private void InitializeAccountData()
        {
            _allAccounts.Clear();
            _allPersonAccounts.Clear();
            _allBusinessAccounts.Clear();

            var allAccts = LookupDataFetcher.DataFetcher.GetAccountsSummaries();

            foreach (LookupData data in allAccts)
            {
                var acctInfo = new AccountViewItem();
                acctInfo.AccountId = data.MAcct.id;
                acctInfo.AccountType = "account__v";
                acctInfo.Name = data.MAcct.name__v;
                acctInfo.DisplayName = data.AcctFormattedName;
                acctInfo.Location = data.PreferredLocation;
                acctInfo.AccountIdentifier = data.MAcct.account_identifier__v ?? string.Empty;
                acctInfo.Address = JoinStringsBetweenComma(GetAddrNameAndLine2(data.MAddr), GetAddrCityStateZip(data.MAddr));
                acctInfo.Address = AddCountryInfo(acctInfo.Address, data.MAddr);

                // hasSignature scans EventAttendeesSource, so attendees must already be loaded.
                acctInfo.HasSignature = hasSignature(data.MAcct.id);
                // Account types
                acctInfo.IsBusinessAccount = false;
                if (data.MAcct.ispersonaccount__v)
                {
                    if (!acctInfo.HasSignature)
                    {
                        acctInfo.AccountIcon = getAccountIcon(data.MAcct.id, acctInfo.IsBusinessAccount);
                    }

                    if (EMSwitches.IsAccountParentDisplayEnabled() && !string.IsNullOrEmpty(data.MAcct.primary_parent__v))
                    {
                        // The parent is looked up among all summaries by primary_parent__v, and
                        // used only when found with a non-empty account display name.
                        var primaryParent = allAccts.FirstOrDefault(x => x.MAcct.id == data.MAcct.primary_parent__v);
                        if (!string.IsNullOrEmpty(primaryParent?.MAcct?.DisplayName))
                        {
                            acctInfo.DisplayName = $"{data.AcctFormattedName} @ {primaryParent.AcctFormattedName}";
                        }
                    }
                    _allPersonAccounts.Add(acctInfo);
                }
                else
                {
                    acctInfo.IsBusinessAccount = true;
                    acctInfo.AccountIcon = getAccountIcon(acctInfo.AccountId, acctInfo.IsBusinessAccount);

                    _allBusinessAccounts.Add(acctInfo);
                    if (!HasBusinessAccountAttendeeModeON && !HasReadPermissionToChildAccountObject)
                    {
                        // Skipping the add keeps business accounts out of "All Accounts" while
                        // they stay in the business list.
                        continue;
                    }
                }
                _allAccounts.Add(acctInfo);                
            }

            // "All Accounts" is always cached. The person and business splits are cached only when
            // mode or permission is on.
            AcctViewListCache.Add("All Accounts", _allAccounts);

            if (HasBusinessAccountAttendeeModeON || HasReadPermissionToChildAccountObject)
            {
                AcctViewListCache.Add("All Person Accounts", _allPersonAccounts);
                AcctViewListCache.Add("All Business Accounts", _allBusinessAccounts);
            }
        }
        /// <summary>
        /// When the child account object is described, it reads every link's parent and child ids.
        /// For each link whose parent and child are both in "All Accounts", it adds the child to
        /// the parent's ChildList once. Links with either side missing, for example business
        /// accounts that were excluded, are ignored. Afterwards, with read permission, each
        /// business account gets its icon and HasBusinessHierarchy.
        /// </summary>
        private void InitializeAccountHierarchyData(bool eventChildAccountEnabled)
        {
            if (_metadataProvider.GetDescribeObjectResult(MChildAccount.SObjectTypeName) != null)
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = MChildAccount.SObjectTypeName;
                dataService.SelectFields = new HashSet<string>
                {
                    "child_account__v",
                    "parent_account__v",
                };

                dataService.Execute();
                var acctDic = new Dictionary<string,AccountViewItem>();
                foreach (var account in AcctViewListCache["All Accounts"])
                {
                    // Indexer assignment lets duplicate ids overwrite each other instead of
                    // throwing.
                    acctDic[account.AccountId] = account;
                }

                foreach (MChildAccount item in dataService.GetSObjects())
                {
                    if (acctDic.ContainsKey(item.parent_account__v) && acctDic.ContainsKey(item.child_account__v))
                    {
                        var parentAccount = acctDic[item.parent_account__v];
                        var childAccount = acctDic[item.child_account__v];
                        if ((parentAccount != null) && (childAccount != null))
                        {
                            if (parentAccount.ChildList == null)
                            {
                                parentAccount.ChildList = new ObservableCollection<AccountViewItem>();
                            }
                            // Skips a child already in the list, so duplicate link records add it
                            // only once.
                            if (parentAccount.ChildList.FirstOrDefault(x => x.AccountId == item.child_account__v) == null)
                            {
                                // for person accounts, the hierarchy only has one level
                                if (!eventChildAccountEnabled || !childAccount.IsBusinessAccount)
                                {
                                    parentAccount.ChildList.Add(childAccount);
                                }
                            }
                        }
                    }
                }
            }

            foreach (AccountViewItem item in AcctViewListCache["All Accounts"])
            {
                if (item.IsBusinessAccount && HasReadPermissionToChildAccountObject)
                {
                    if (!item.HasSignature)
                    {
                        item.AccountIcon = getAccountIcon(item.AccountId, item.IsBusinessAccount);
                    }

                    item.HasBusinessHierarchy = HasBusinessHierarchyBehavior(item);
                }
            }
        }

        /// <summary>
        /// True only for a business account with at least one child. A null item or a person
        /// account gives false.
        /// </summary>
        private bool HasBusinessHierarchyBehavior(AccountViewItem item)
        {
            // This is only applicable to business accounts
            if (item != null && item.IsBusinessAccount)
            {
                if (item.ChildList == null || item.ChildList.Count == 0)
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads every contact, selecting each property declared on MPerson as a field, and orders
        /// them by last name. Each becomes a "person__v" item with IsBusinessAccount left false.
        /// The list is cached under "All Contacts".
        /// </summary>
        private void InitializePersonData()
        {
            ObservableCollection<AccountViewItem> allPersons = new ObservableCollection<AccountViewItem>();

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = MPerson.SObjectTypeName;
            dataService.SelectFields = new HashSet<string>();
            // DeclaredProperties lists only properties declared on MPerson itself, not inherited
            // ones.
            var personInfo = typeof(MPerson).GetTypeInfo();
            foreach (var p in personInfo.DeclaredProperties)
            {
                dataService.SelectFields.Add(p.Name);
            }
            dataService.Execute();

            foreach (SObject sobject in dataService.GetSObjects().OrderBy(x => (x as MPerson)?.last_name__sys))
            {
                if (sobject is MPerson item)
                {
                    // The display name is "Last, First"; when one part is empty, only the other
                    // part is used.
                    var acctInfo = new AccountViewItem
                    {
                        AccountId = item.id,
                        Name = item.name__v,
                        DisplayName = JoinStringsBetweenComma(item.last_name__sys, item.first_name__sys),
                        HasSignature = hasSignature(item.id),
                        AccountType = "person__v",
                        Location = string.Empty
                    };
                    if (!acctInfo.HasSignature)
                    {
                        acctInfo.AccountIcon = getAccountIcon(item.id, acctInfo.IsBusinessAccount);
                    }
                    allPersons.Add(acctInfo);
                }
            }

            AcctViewListCache.Add("All Contacts", allPersons);
        }

        /// <summary>
        /// Same pattern as contacts, but only active users are kept, and each keeps its company and
        /// email. The list is cached under "All Users".
        /// </summary>
        private void InitializeUserData()
        {
            ObservableCollection<AccountViewItem> allUsers = new ObservableCollection<AccountViewItem>();

            var dataService = DataServiceFactory.GetInstance();

            dataService.ObjectName = MUser.SObjectTypeName;
            dataService.SelectFields = new HashSet<string>();
            var userInfo = typeof(MUser).GetTypeInfo();
            foreach (var p in userInfo.DeclaredProperties)
            {
                dataService.SelectFields.Add(p.Name);
            }
            dataService.Execute();

            foreach (SObject sobject in dataService.GetSObjects().OrderBy(x => (x as MUser).last_name__sys))
            {
                if (sobject is MUser item)
                {
                    if (item.isactive__v)
                    {
                        var acctInfo = new AccountViewItem();
                        acctInfo.AccountId = item.id;
                        acctInfo.Name = item.name__v;
                        acctInfo.DisplayName = JoinStringsBetweenComma(item.last_name__sys, item.first_name__sys);
                        acctInfo.CompanyName = item.company__sys;
                        acctInfo.AccountType = "user__sys";
                        acctInfo.HasSignature = hasSignature(item.id);
                        acctInfo.Email = item.email__sys;

                        if (!acctInfo.HasSignature)
                        {
                            acctInfo.AccountIcon = getAccountIcon(item.id, acctInfo.IsBusinessAccount);
                        }

                        allUsers.Add(acctInfo);
                    }
                }
            }

            AcctViewListCache.Add("All Users", allUsers);
        }

        /// <summary>
        /// Runs only when user info is available. It clears Views, adds the metadata child account
        /// views with null cache entries, and puts "All Users" and then "All Locations" in front if
        /// absent. The resulting order starts "All Locations", "All Users", then the metadata
        /// views. The "All Users" list itself comes from InitializeUserData. The default selection
        /// then comes from the stored preference.
        /// </summary>
        private void InitializeAccountViewsForEventChildAccountEnabled()
        {
            var userinfo = _metadataProvider.GetUserInfo();
            if (userinfo != null)
            {
                Views.Clear();
                // load views from metadata
                var metadataViews = GetMyAccountsViewList.GetChildAccountViewList(userinfo);
                foreach (var view in metadataViews)
                {
                    if (view.IsChildAccountView)
                    {
                        Views.Add(view);
                        AcctViewListCache.Add(view.ViewId, null);
                    }
                }

                // Add All User Account Item
                var allUsersId = "All Users";
                if (Views.All(x => x.ViewId != allUsersId))
                {
                    // The catalog text may carry a " ({0})" count placeholder, which is removed
                    // because this name is shown without a count.
                    var viewName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALL_USERS_FILTER, MessageCatalogConstants.MSG_CAT_MANAGE_ATTENDEES, "All Users Accounts").Replace(" ({0})", "");
                    var allUsers = new MyAccountsView(allUsersId, viewName, false);
                    allUsers.IsChildAccountView = true;
                    Views.Insert(0, allUsers);
                }


                // Add All locations
                var allLocationsId = "All Locations";
                if (Views.All(x => x.ViewId != allLocationsId))
                {
                    var viewName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ALL_LOCATIONS, MessageCatalogConstants.MSG_CAT_COMMON, "All Locations");
                    var allLocations = new MyAccountsView(allLocationsId, viewName, false);
                    allLocations.IsChildAccountView = true;
                    Views.Insert(0, allLocations);
                    AcctViewListCache.Add(allLocations.ViewId, null);
                }

                AcctViewListCache.Setup(Views, _allAccounts);
                GetPerferredAcctViewFromProfile();
            }
        }
        /// <summary>
        /// Populate the different views of accounts using data type, filters(person vs business) or
        /// hierarchy data.
        /// </summary>
        private void InitializeAccountViews()
        {
            foreach (var acctView in AccountsData.Views)
            {
                if (!acctView.IsChildAccountView)
                {
                    Views.Add(acctView);
                }
            }

            AcctViewListCache.Setup(Views, _allAccounts);

            populateAccountListViews();

            createNewAccountsView(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALL_CONTACTS_FILTER, MessageCatalogConstants.MSG_CAT_MANAGE_ATTENDEES, "All Contacts").Replace(" ({0})", ""), "All Contacts", false);
            createNewAccountsView(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALL_USERS_FILTER, MessageCatalogConstants.MSG_CAT_MANAGE_ATTENDEES, "All Users Accounts").Replace(" ({0})", ""), "All Users", false);
            if (HasReadPermissionToChildAccountObject)
            {
                createNewAccountsView(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALL_BUSINESS_ACCOUNTS_FILTER, MessageCatalogConstants.MSG_CAT_MANAGE_ATTENDEES, "All Business Accounts").Replace(" ({0})", ""), "All Business Accounts", false);
            }
            createNewAccountsView(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALL_PERSON_ACCOUNTS_FILTER, MessageCatalogConstants.MSG_CAT_MANAGE_ATTENDEES, "All Person Accounts").Replace(" ({0})", ""), "All Person Accounts", false);
            createNewAccountsView(GetAllAccountViewName(), "All Accounts", false);

            GetAllAccountsAsDefaultView();
        }

        private string GetAllAccountViewName()
        {
            return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALL_ACCOUNTS_FILTER, MessageCatalogConstants.MSG_CAT_MANAGE_ATTENDEES, "All Accounts").Replace(" ({0})", "");
        }

        /// <summary>
        /// The match is by localized view name, not id, so it depends on the same catalog text used
        /// when the view was created.
        /// </summary>
        private void GetAllAccountsAsDefaultView()
        {
            // The "All Accounts" view is the default when present, otherwise the first entry
            if (Views.Count > 0)
            {
                var allAcctName = GetAllAccountViewName();
                MyAccountsView defaultView = Views[0];
                var allAcctView = Views.FirstOrDefault(d => d.ViewName == allAcctName);
                if (allAcctView != null)
                {
                    defaultView = allAcctView;
                }
                SelectedDataView = defaultView;
            }
        }

        /// <summary>
        /// Fixed false. Initialization reads attendees from the local database,
        /// UpdatePendingChangesToOnline returns true without calling the operation, and
        /// BulkAddAttendeesToEvent skips the internet check.
        /// </summary>
        public bool IsConnectedEMAttendeeMode => false;

        /// <summary>
        /// Views in front of a selected hierarchy level are deeper levels and are popped with their
        /// cache entries. For example [H2, H1, All Accounts] with H1 selected becomes [H1, All
        /// Accounts]. Selecting a non-hierarchy view pops every leading hierarchy level.
        /// </summary>
        private void updateHierarchyViews()
        {
            // remove extra hierarchy views from ObservableCollection when user presses down arrow
            if ((Views == null) || (Views.Count == 0))
                return;

            if (_selectedDataView.IsHierarchy)
            {
                while (Views[0] != _selectedDataView)
                {
                    AcctViewListCache.Remove(Views[0].ViewId);
                    Views.RemoveAt(0);
                }
                return;
            }

            while (Views[0].IsHierarchy)
            {
                AcctViewListCache.Remove(Views[0].ViewId);
                Views.RemoveAt(0);
            }
        }
        /// <summary>
        /// Null or "none" names sort first. When both x and y have such names, they compare as
        /// equal.
        /// </summary>
        internal int CompareByAttendeeName(MEventAttendee x, MEventAttendee y)
        {
            bool yNone = y == null || y.attendee_name__v == MessageManager.StringNone || y.attendee_name__v == null;
            if (x == null || x.attendee_name__v == MessageManager.StringNone || x.attendee_name__v == null)
            {
                return yNone ? 0 : -1;
            }
            else if (yNone)
            {
                return 1;
            }
            else
            {
                // Named entries compare with string.CompareTo, which is culture-sensitive. For
                // example, null against "Smith" gives −1, so entries without a name lead the
                // sorted list.
                return x.attendee_name__v.CompareTo(y.attendee_name__v);
            }
        }

        /// <summary>
        /// True when any attendee record for this id has status "Signed_vod". Signed items then
        /// become disabled through IsDisabled.
        /// </summary>
        private bool hasSignature(string accountId)
        {
            foreach(MEventAttendee attendee in EventAttendeesSource)
            {
                if (attendee.account__v == accountId || attendee.person__v == accountId || attendee.user__v == accountId)
                {
                    if (attendee.event_attendee_status__v == "Signed_vod")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Names the level the up button returns to, which is the front hierarchy view, or empty
        /// when the front view is not a hierarchy level.
        /// </summary>
        public string HierarchyPreviousLevelName
        {
            get
            {
                string name = string.Empty;

                // go 1 level up, not the entire hierarchy
                if (Views != null && Views.Count > 0)
                {
                    // this will capture event child account hierarchy request from "Person Accounts" level
                    if (Views[0].IsHierarchy)
                    {
                        name = Views[0].ViewName;
                    }
                }

                return name;
            }
        }

        /// <summary>
        /// A new command is created on every read. It pops the front hierarchy level and its cache
        /// entry. If another level then leads, that level is selected. Otherwise the view stored in
        /// LastSelectedDataViewId is restored, and an id matching no view selects null, which
        /// clears the lists.
        /// </summary>
        public RelayCommand HierarchyUpCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // prevent 'Up' from showing when 'All Accounts' view is selected
                    if (Views[0].IsHierarchy)
                    {
                        AcctViewListCache.Remove(Views[0].ViewId);
                        Views.RemoveAt(0);

                        // clicking 'up' arrow re-set to the 2nd topmost
                        if (Views[0].IsHierarchy)
                        {
                            SelectedDataView = Views[0];
                        }
                        else
                        {
                            // Reset it to where it likes when it arrived
                            SelectedDataView = Views.FirstOrDefault(x => x.ViewId == LastSelectedDataViewId);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Raises a change on every assignment, even when the same list is assigned again.
        /// </summary>
        public List<string> JumpListLetters
        {
            get => _jumpListLetters;
            set
            {
                _jumpListLetters = value;
                RaisePropertyChanged(nameof(JumpListLetters));
            }
        }

        /// <summary>
        /// The view always goes to the front of Views. Hierarchy levels get the "ColorW" brush from
        /// application resources and the hierarchy flag. The cache entry is not added here, so
        /// UpdateHierarchy adds it.
        /// </summary>
        public void createNewAccountsView(string viewName, string viewId, bool isHierarchy)
        {
            MyAccountsView acctsView = null;

            // views that didn't exist in MyAcctsData, will only get stored locally (eg. "All Accounts")
            acctsView = new MyAccountsView(viewId, viewName, false);

            if (isHierarchy)
            {
                // MyAcctsData doesn't (cannot) store our date for account hierarchy views (yet),
                // we still gotta set the viewbackground and mark it as an isHierarchy
                acctsView.Background = Microsoft.UI.Xaml.Application.Current.Resources["ColorW"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                acctsView.IsHierarchy = true;
            }

            Views.Insert(0, acctsView);
        }

        /// <summary>
        /// Registers a null cache entry for each view that is not a child account view, keyed by
        /// view id.
        /// </summary>
        private void populateAccountListViews()
        {
            foreach (var view in Views)
            {
                if (view.IsChildAccountView)
                {
                    continue;
                }
                AcctViewListCache.Add(view.ViewId, null);
            }
        }

        public object getAccountIcon(string accountId, bool isBusinessAccount)
        {
            return null;
        }

        /// <summary>
        /// Detaches the change handlers from both collections so they stop raising label changes on
        /// this view model.
        /// </summary>
        public override void Cleanup()
        {
            HandleCollectionChanged(ToBeAddedAttendees, null);
            HandleCollectionChanged(EventAttendeesSource, null);
        }

        /// <summary>
        /// Uses the view whose id equals the stored LastViewId, or the first view when none
        /// matches.
        /// </summary>
        private void GetPerferredAcctViewFromProfile()
        {
            // The last view stored in the preferences is the default when present, otherwise the first entry
            if (Views.Count > 0)
            {
                MyAccountsView defaultView = Views[0];
                var viewId = AccountsData.Data.Preference.LastViewId;
                var perfView = Views.FirstOrDefault(d => d.ViewId == viewId);
                if (perfView != null)
                {
                    defaultView = perfView;
                }
                SelectedDataView = defaultView;
            }
        }

        /// <summary>
        /// Joins two parts with ", " when both are non-empty. For example ("A", "B") gives "A, B",
        /// ("", "B") gives "B" and ("A", "") gives "A".
        /// </summary>
        private string JoinStringsBetweenComma(string addrNameAndLine2, string addrCityStateZip)
        {
            if (addrNameAndLine2 != string.Empty && addrCityStateZip != string.Empty)
            {
                return string.Format("{0}, {1}", addrNameAndLine2, addrCityStateZip);
            }
            else if (string.IsNullOrEmpty(addrNameAndLine2))
            {
                return addrCityStateZip;
            }
            else
            {
                return addrNameAndLine2;
            }
        }

        /// <summary>
        /// The country code is turned into its picklist label, or kept as the raw code when no
        /// label is found, then appended with a comma.
        /// </summary>
        private string AddCountryInfo(string address, MAddress maddr)
        {
            if (maddr == null || string.IsNullOrEmpty(maddr.country__v))
            {
                return address;
            }
            var countryLabel = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToPicklistLabel(
                maddr.country__v, 
                _metadataProvider.GetFieldDefn(MAddress.objectName, "country__v", true));
            if (string.IsNullOrEmpty(countryLabel))
            {
                countryLabel = maddr.country__v;
            }
            return JoinStringsBetweenComma(address, countryLabel);
        }


        private string GetAddrNameAndLine2(MAddress addr)
        {
            if (addr == null)
            {
                return string.Empty;
            }

            string name = (addr.name__v ?? string.Empty);
            string street = (addr.street_address_2_cda__v ?? string.Empty);

            if (name != string.Empty && street != string.Empty)
            {
                return string.Format("{0}, {1}", name, street);
            }
            else if (string.IsNullOrEmpty(name))
            {
                return street;
            }
            else
            {
                return name;
            }
        }

        private string GetAddrCityStateZip(MAddress addr)
        {
            if (addr == null)
            {
                return string.Empty;
            }

            string city = (addr.city_cda__v ?? string.Empty);
            // Trim removes the space left by a missing part. For example state "ST" with no postal
            // code gives "ST", and both missing give "".
            string stateZip = string.Format("{0} {1}", (addr.state_province__v ?? string.Empty), (addr.postal_code_cda__v ?? string.Empty)).Trim();

            if (city != string.Empty && !string.IsNullOrWhiteSpace(stateZip))
            {
                return string.Format("{0}, {1}", city, stateZip);
            }
            else if (string.IsNullOrEmpty(city))
            {
                return stateZip;
            }
            else
            {
                return city;
            }
        }

        /// <summary>
        /// Only with the child account feature on and for an account attendee. It looks for a child
        /// account link whose child is this account and whose parent is the selected view's id. On
        /// a match, the attendee becomes a "Child Account" attendee pointing at that link, uses the
        /// item's DisplayName (or Name) as its names, and copies first and last name from the
        /// account. Without a match, the attendee stays a plain account attendee.
        /// </summary>
        public void AdjustAttendeeDataForChildAccountIfNeeded(MEventAttendee ea, AccountViewItem item)
        {
            if (EMSwitches.IsEventChildAccountEnabled() && ea.attendee_type__v == "account__v")
            {
                if (!string.IsNullOrEmpty(item.AccountId))
                {
                    if (!string.IsNullOrEmpty(SelectedDataView?.ViewId))
                    {
                        // Quotes in both ids are doubled so each stays inside its quoted literal.
                        var childWhere = $"{nameof(MChildAccount.child_account__v)} = '{item.AccountId.Replace("'", "''")}' AND {nameof(MChildAccount.parent_account__v)} = '{SelectedDataView.ViewId.Replace("'", "''")}'";
                        var fields = new List<string> { "id" };
                        var childAccts = DataServiceUtils.GetObjectsByQuery(MChildAccount.SObjectTypeName, fields, childWhere).Cast<MChildAccount>().ToList();
                        if (childAccts.Count > 0)
                        {
                            ea.SetValue("child_account__v", childAccts[0].id);
                            ea.attendee_type__v = "Child Account";
                            var name = string.IsNullOrEmpty(item.DisplayName) ? item.Name : item.DisplayName;
                            ea.attendee__v = name;
                            ea.attendee_name__v = name;
                            // child account need to have reference to account as well
                            var acctFields = new List<string> { 
                                "first_name_cda__v", 
                                "last_name_cda__v"
                            };
                            var acct = DataServiceUtils.GetObjectFromId(MAccount.SObjectTypeName, item.AccountId, acctFields) as MAccount;
                            if (acct != null)
                            {
                                ea.first_name__v = acct.first_name_cda__v;
                                ea.last_name__v = acct.last_name_cda__v;
                            }
                        }
                    }
                }
            }
        }

        public async Task<bool> UpdatePendingChangesToOnline()
        {
            if (IsConnectedEMAttendeeMode)
            {
                return await AttendeeOperation.UpdatePendingChangesToOnline();
            }

            return true;
        }

        public void UpdateHierarchy(AccountViewItem item)
        {
            if (item != null)
            {
                // Drilling down needs a business hierarchy with children, so other items do
                // nothing.
                if (item.HasBusinessHierarchy && item.ChildList?.Count > 0)
                {
                    // The view is remembered only when leaving a non-hierarchy view, so after
                    // several drill-downs the up command still returns to where the user started.
                    if (!SelectedDataView.IsHierarchy)
                    {
                        LastSelectedDataViewId = SelectedDataView.ViewId;
                    }
                    createNewAccountsView(item.Name, item.AccountId, true);
                    // The new level's list is the account's ChildList. Selecting it then runs the
                    // child account filter, which renames the people for this parent.
                    AcctViewListCache.Add(item.AccountId, item.ChildList);
                    SelectedDataView = Views[0];
                }
            }
        }

        /// <summary>
        /// Builds an edit view model for the attendee's id, object name and object type, and
        /// navigates to the page registered for that object name.
        /// </summary>
        public void EditEventAttendeePage(MEventAttendee attd)
        {
            if (attd == null)
                return;

            // Supported ObjectTypes:  MEventAttendee, MEventAttendeeWalkIn and MEventAttendeeGuest (Exclude MEventAttendeeAdverseEvent)
            _navigationService.Navigate(attd.SObjName, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(attd.id, attd.SObjName, attd.object_type__v, eObjectState.Edit));
        }

        /// <summary>
        /// Add the attendee locally without comparing with database and preserve the change in the event attendee, 
        /// and user's selection as well. 
        /// 
        /// We respect the selections that the user has made. but just do not preserve that change into database.
        ///  The selections will be updated into database only if Done button is pressed
        /// </summary>
        /// <param name="item">AccountViewItem</param>
        /// <returns>true if added; false if not</returns>
        private bool TempAddOneAttendeeToEvent(AccountViewItem item)
        {
            if (string.IsNullOrEmpty(item?.AccountId))
            {
                return false;
            }

            // skip the ones that are already in collection.
            if (IsAlreadyAnAttendeeInTheEvent(item))
            {
                return false;
            }

            // The object type id comes from the event's record type mapping, or is empty when the
            // mapping gives nothing.
            var objectType = EM.Event.EvtAttendeeRecordtypeHelper.ApplyObjectTypeMappingToEventAttendee(_mMedEvent)?.id ?? string.Empty;

            // build a new one
            var addedItem = (ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, MEventAttendee.SObjectTypeName, objectType, eObjectState.Insert))?.Model;

            var eventAttendee = addedItem as MEventAttendee;
            if (eventAttendee == null)
            {
                return false; // fail to build
            }

            eventAttendee.medical_event__v = _mMedEvent?.id;
            eventAttendee.IsNew_vod = true;

            if (string.IsNullOrEmpty(eventAttendee.ownerid__v))
            {
                // When the builder leaves the owner empty, the current user becomes the owner.
                eventAttendee.ownerid__v = _metadataProvider.GetUserInfo().userId;
            }

            // In new EmAttendees API, we must not set the status at all
            // Server logic will handle it.
            //
            if (IsConnectedEMAttendeeMode || EMSwitches.IsEventManagementBehavior())
            {
                eventAttendee.event_attendee_status__v = string.Empty;
            }

            // We update the names as not to put the burden onto the event attendee page
            eventAttendee.attendee__v = item.DisplayName;
            eventAttendee.attendee_name__v = item.DisplayName;

            // Setup reference
            Dictionary<string, SObject> references = new Dictionary<string, SObject>();
            // References are built only so validation rules can be evaluated. The related records
            // are stubs that carry only an id.
            references["medical_event__vr"] = _mMedEvent;

            // decides what attendee type to use and fill it in
            if (item.AccountType == "account__v")
            {
                eventAttendee.account__v = item.AccountId;
                eventAttendee.attendee_type__v = "account__v";
            }
            else if (item.AccountType == "user__sys")
            {
                eventAttendee.user__v = item.AccountId;
                eventAttendee.attendee_type__v = "user__sys";
            }

            // Prepare references for validation
            // Current supported attendee types are "account","person", and "user".
            if (item.AccountType == "account__v")
            {
                references["account__vr"] = new MAccount { id = item.AccountId };
            }
            else if (item.AccountType == "user__sys")
            {
                references["user__vr"] = new MUser { id = item.AccountId };
            }
            else if (item.AccountType == "person__v")
            {
                references["person__vr"] = new MPerson { id = item.AccountId };
            }

            // Outside the modes above, the status comes from PopuplateStatus.
            if (!(IsConnectedEMAttendeeMode || EMSwitches.IsEventManagementBehavior()))
            {
                eventAttendee.event_attendee_status__v = EMUtils.PopuplateStatus();
            }

            // child account only handles accounts.
            AdjustAttendeeDataForChildAccountIfNeeded(eventAttendee, item);

            // Ensure that the only validation rules that fire are those configured for the object which executed the Validate action.
            List<ValidationRule> validationRules = RepoValidationRules.GetValidationRules(eventAttendee.SObjName, string.Empty);

            // Runs every rule returned for this object name. Each non-blank message is trimmed and
            // collected, and any message rejects the item.
            ObservableCollection<string> errors = new ObservableCollection<string>();
            foreach(ValidationRule rule in validationRules)
            {
                var err = ValidationHelpers.RunValidationRule(rule, eventAttendee, references);
                if (!string.IsNullOrWhiteSpace(err))
                {
                    errors.Add(err.Trim());
                }
            }

            //Display errors on the screen - the error area uses newline input
            if (errors.Count > 0)
            {
                // All messages are shown at once, one per line. The item is also taken out of the
                // pending list in case it was already there.
                DispErrorMessage = String.Join(Environment.NewLine, errors).Trim();

                // unselect the item and remove the item
                if (ToBeAddedAttendees.Contains(item))
                {
                    ToBeAddedAttendees.Remove(item);
                    item.IsItemSelected = false;
                }
                return false;
            }

            // The built record is kept on the item. BulkAddAttendeesToEvent reads it from there
            // when saving.
            item.EventAttendeeToBeAddedDeleted = eventAttendee;

            // add the item
            if (!ToBeAddedAttendees.Contains(item))
            {
                ToBeAddedAttendees.Add(item);
                item.IsItemSelected = true;
            }

            return true;
        }

        /// <summary>
        /// Bulk Add the selections into the database. (do not unselect and remove the ones that are unselected)
        /// 
        /// Only removes one at a time when the user toggles off the switch (see HandleChangedItem)
        /// </summary>
        /// <returns>true if executed ok; otherwise no change</returns>
        public async Task<bool> BulkAddAttendeesToEvent()
        {
            // Returns false when nothing new is pending. For example, 3 existing attendees and 3
            // pending items mean no additions.
            if (ToBeAddedAttendees.Count == 0 || ToBeAddedAttendees.Count <= _alreadyEventAttendees.Count)
            {
                return false;
            }

            if (IsConnectedEMAttendeeMode && !CommFunc.IsInternet())
            {
                DispErrorMessage = EMUtils.InternetConnectionRequiredMsg();
                return false;
            }


            // Existing attendees are skipped by AccountId. Each new item's stored record is handed
            // to the operation one at a time, then pending changes are pushed. The result is true
            // whatever each call returned.
            List<string> alreadyAdded = _alreadyEventAttendees.Select(x => x.AccountId).ToList();

            foreach (var item in ToBeAddedAttendees)
            {
                // skip the ones that are already in collection, this is to prevent duplicate event attendees
                if (!alreadyAdded.Contains(item.AccountId))
                {
                    await AttendeeOperation.HandleAddedAttendee(item.EventAttendeeToBeAddedDeleted, AttendeeHubTerritorySearchMode.NotUsingTerritory);
                }
            }

            await UpdatePendingChangesToOnline();
            return true;
        }

        /// <summary>
        /// Delete the attendee from database (or mark it deleted)
        ///  
        /// </summary>
        /// <param name="eventAttendee"></param>
        /// <returns></returns>
        public async Task<bool> DeleteOneAttendeeFromEvent(MEventAttendee eventAttendee)
        {
            // Needs a saved record id. The attendee leaves the bound list only when the operation
            // reports success. The return value only reports that an id was present.
            if (string.IsNullOrEmpty(eventAttendee?.id))
            {
                return false;
            }

            var isOk = await AttendeeOperation.HandleDeletedAttendee(eventAttendee);

            await UpdatePendingChangesToOnline();

            // removes it from the list view so that the user sees the record is deleted
            if (isOk)
            {
                var found = EventAttendeesSource.FirstOrDefault(x => x.id == eventAttendee.id);
                if (found != null)
                {
                    EventAttendeesSource.Remove(found);
                }
            }

            return true;
        }

        /// <summary>
        /// Handle what to do with the toggle button and is called when the user presses it
        /// </summary>
        /// <param name="item"></param>
        public void HandleChangedItem(AccountViewItem item)
        {
            if (item == null || item.IsDisabled)
            {
                return;
            }

            if (ToBeAddedAttendees.IndexOf(item) >= 0)
            {
                // remove them (no need to delete from database because this attendee was not added yet into database)
                ToBeAddedAttendees.Remove(item);
                item.IsItemSelected = false;
            }
            else
            {
                // Adding a new records
                TempAddOneAttendeeToEvent(item);
            }
        }

        /// <summary>
        /// One row of a list. The same object can sit in several cached lists and in the pending
        /// list at once, so flags and names set in one place show everywhere it appears.
        /// </summary>
        public class AccountViewItem : TortenexObservableObject, INameCardIndex
        {
            public AccountViewItem()
            {
                IsIndexCard = false;
                IndexLetter = string.Empty;
            }

            private string _displayName = string.Empty;
            /// <summary>
            /// The value is trimmed and null becomes empty. IndexLetter is its first character; for
            /// example "  Smith, J" becomes "Smith, J" with letter "S".
            /// </summary>
            public string DisplayName
            {
                get
                {
                    return _displayName;
                }
                set
                {
                    _displayName = (value ?? string.Empty).Trim();
                    IndexLetter = _displayName.Length > 0 ? _displayName.Substring(0, 1) : string.Empty;
                }
            }

            public string AccountId { get; set; }

            public string Name { get; set; }

            public string Location { get; set; }

            public string AccountIdentifier { get; set; }

            public string Address { get; set; }

            public string CompanyName { get; set; }
            public string Email { get; set; }

            public string AccountType { get; set; }

            public bool HasSignature { get; set; }

            public bool IsBusinessAccount { get; set; }

            public string Specialty { get; set; }

            public ObservableCollection<AccountViewItem> ChildList { get; set; }

            public string PreferredAddrNameAndLine2 { get; set; }

            public string PreferredAddrCitySateZip { get; set; }

            private MEventAttendee _eventAttendeeToBeAddedDeleted;

            /// <summary>
            /// Holds the unsaved attendee built for this row when it was toggled on.
            /// </summary>
            public MEventAttendee EventAttendeeToBeAddedDeleted
            {
                get => _eventAttendeeToBeAddedDeleted;
                set
                {
                    _eventAttendeeToBeAddedDeleted = value;
                    RaisePropertyChanged(nameof(EventAttendeeToBeAddedDeleted));
                }
            }



            public object AccountIcon { get; set; }

            private bool _hasBusinessHierarchy;

            public bool HasBusinessHierarchy
            {
                get => _hasBusinessHierarchy;
                set
                {
                    _hasBusinessHierarchy = value;
                    RaisePropertyChanged(nameof(HasBusinessHierarchy));
                }
            }

            /// <summary>
            /// Computed on every read, including a settings lookup. An item is disabled when it
            /// already attends or is signed, when it is a business account without business
            /// attendee mode, or, with the child account feature on, when it is a business account
            /// without children. For example, a business account with two children, mode on and the
            /// feature on stays enabled.
            /// </summary>
            public bool IsDisabled
            {
                get
                {
                    bool result = false;
                    bool disabled = true;
                    if (IsAlreadyAnAttendee || HasSignature)
                    {
                        return disabled;
                    }
                    var businessAcctAttendeeMode = TortenexSettings.GetIntegerWithDefault("business_account_attendee_mode__v", string.Empty, string.Empty, 0, "tortenex_settings__v") == 1;
                    if (IsBusinessAccount && !businessAcctAttendeeMode)
                    {
                        return disabled;
                    }
                    if (EMSwitches.IsEventChildAccountEnabled())
                    {
                        if ((ChildList == null || ChildList.Count == 0) && IsBusinessAccount)
                        {
                            return disabled;
                        }
                    }
                    return result;
                }
            }

            private bool _isAlreadyAnAttendee;

            /// <summary>
            /// Also raises IsItemSelected and IsDisabled, because bindings depend on the
            /// combination of these flags.
            /// </summary>
            public bool IsAlreadyAnAttendee
            {
                get { return _isAlreadyAnAttendee; }

                set
                {
                    if (_isAlreadyAnAttendee != value)
                    {
                        _isAlreadyAnAttendee = value;
                        RaisePropertyChanged(nameof(IsAlreadyAnAttendee));
                        RaisePropertyChanged(nameof(IsItemSelected));
                        RaisePropertyChanged(nameof(IsDisabled));
                    }
                }
            }

            private bool _isItemSelected;
            //double check if the accounts is the added group
            //and also added to attendees controrl
            public bool IsItemSelected
            {
                get { return _isItemSelected; }

                // Raises the same three properties as IsAlreadyAnAttendee, so bindings that
                // combine them refresh together.
                set
                {
                    if (_isItemSelected != value)
                    {
                        _isItemSelected = value;
                        RaisePropertyChanged(nameof(IsItemSelected));
                        RaisePropertyChanged(nameof(IsAlreadyAnAttendee));
                        RaisePropertyChanged(nameof(IsDisabled));
                    }
                }
            }

            /// <summary>
            /// The constructor sets this false, and nothing shown here changes it.
            /// </summary>
            public bool IsIndexCard { get; set; }

            public string IndexLetter { get; set; }
        }

    }
}
