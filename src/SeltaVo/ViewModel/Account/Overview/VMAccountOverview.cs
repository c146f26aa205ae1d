/*
 * Drives an account's overview screen: it picks a layout for the account's object type, keeps a
 * month-by-month timeline of the account's activity records, and builds a product filter over
 * them. Initialize must run first; it loads the account, the layout settings and five month slots,
 * then starts a background load in which each month's records are queried into per-type caches
 * keyed by the month's first day. As each month finishes, SettingsChange reads those caches on the
 * UI thread, applies owner and product filters, hands the result to that month's VMDetailsForMonth
 * and rebuilds the product filter list. PopulateTimelineItems then flattens months, days and
 * activities into TimelineItems, and LoadFuture and LoadPast add three months at either end of the
 * range.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Model;
using System.Collections.Concurrent;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.Account.Overview
{
    /// <summary>
    /// One instance serves one account at a time; AccountId can be changed and Initialize called
    /// again, which keeps the current month range and layout unless the new account has a different
    /// object type.
    /// </summary>
    public class VMAccountOverview : TortenexObservableObject, IAccountBasedVM
    {
        /// <summary>
        /// Id of the overview layout handed to VMOverviewLayoutControl. It starts as the fixed
        /// fallback id, is replaced by the layout matching the account's object type when one
        /// exists, and falls back again when no describe layout is found for it.
        /// </summary>
        internal string _RecID;
        private string _AccountId;
        private IAccountSunrisebar _AccountSunrisebar;
        /// <summary>
        /// The loaded account record. Besides supplying the id, its mobile_id__v widens every
        /// timeline query to a second account id when it is set.
        /// </summary>
        internal Model.MAccount Account;
        /// <summary>
        /// Null until Initialize runs. Its Has* flags and the timeline switches on its Model decide
        /// which record types are queried in PopulateCacheData and shown in SettingsChange.
        /// </summary>
        private VMOverviewLayoutControl _Settings = null;
        private VMTimelineProductFilter _Filter = null;
        private DateTime _StartDate;
        /// <summary>
        /// Month starts covered by the timeline, kept newest first: LoadFuture inserts at the front
        /// and LoadPast appends at the end. SettingsChange walks the months in this order.
        /// </summary>
        private List<DateTime> _Dates;
        /// <summary>
        /// Set once the first full initialization has run; later Initialize calls take the lighter
        /// path that only refreshes the account.
        /// </summary>
        internal bool _Initialized = false;
        /// <summary>
        /// Items for loading more months; both are created fresh on every Initialize call and stay
        /// null before the first one.
        /// </summary>
        private VMTimelineLoadAdditionalDates _LoadFutureDates;
        private VMTimelineLoadAdditionalDates _LoadPastDates;
        /// <summary>
        /// Product id to product, built on the first SettingsChange call and kept for the life of
        /// the instance; neither FlushCaches nor Cleanup resets it.
        /// </summary>
        private Dictionary<string, Model.MProduct> _productData;
        /// <summary>
        /// Maps a display name to (product id, catalog id or empty). Inquiries and medical events
        /// carry product names rather than ids, so their filter items are resolved through this
        /// map.
        /// </summary>
        private Dictionary<string, Tuple<string, string>> _nameLookup;

        public string AccountId
        {
            get { return _AccountId; }
            set { _AccountId = value; }
        }

        /// <summary>
        /// Created lazily; the constructor's first access creates it so the account id can be
        /// pushed into it.
        /// </summary>
        public IAccountSunrisebar AccountSunrisebar => _AccountSunrisebar ?? (_AccountSunrisebar = new VMAccountSunrisebar());

        /// <summary>
        /// Resolved from the service locator when the instance is constructed, so a provider must
        /// be registered before any overview is created.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        /// <summary>
        /// The flat list the view binds to: a month header, then, for expanded months that are not
        /// loading, each day followed by its activities. PopulateTimelineItems updates it in place
        /// rather than replacing it.
        /// </summary>
        public BatchObservableCollection<object> TimelineItems { get; } = new BatchObservableCollection<object>();

        private ObservableCollection<View.Controls.AccountOverview.SectionNavigatorIndicator> _sections = new ObservableCollection<View.Controls.AccountOverview.SectionNavigatorIndicator>();
        private ObservableCollection<VMDetailsForMonth> _expanderItems = new ObservableCollection<VMDetailsForMonth>();

        /// <summary>
        /// Guards PopulateCacheData so that, although each month is loaded on its own Task.Run,
        /// only one month's queries run at a time.
        /// </summary>
        private object _lockObject = new object();

        /// <summary>
        /// Per-type record caches keyed by the first day of a month. Load* methods fill them from
        /// worker threads under _lockObject while SettingsChange reads them through the Get*
        /// methods; ConcurrentDictionary allows those reads while another month is being written.
        /// An entry, once present, is reused until FlushCaches clears everything.
        /// </summary>
        private ConcurrentDictionary<DateTime, List<Model.SObject>> _CallCache = new ConcurrentDictionary<DateTime, List<Model.SObject>>();
        private ConcurrentDictionary<DateTime, List<Model.SObject>> _SendEmailsCache = new ConcurrentDictionary<DateTime, List<Model.SObject>>();
        private ConcurrentDictionary<DateTime, List<Model.SObject>> _MICache = new ConcurrentDictionary<DateTime, List<Model.SObject>>();
        private ConcurrentDictionary<DateTime, List<Model.SObject>> _MECache = new ConcurrentDictionary<DateTime, List<Model.SObject>>();
        private ConcurrentDictionary<DateTime, List<Model.SObject>> _EventCache = new ConcurrentDictionary<DateTime, List<Model.SObject>>();
        private ConcurrentDictionary<DateTime, List<Model.SObject>> _OrderCache = new ConcurrentDictionary<DateTime, List<Model.SObject>>();
        private ConcurrentDictionary<DateTime, List<Model.SObject>> _IMCache = new ConcurrentDictionary<DateTime, List<Model.SObject>>();
        private ConcurrentDictionary<DateTime, List<Model.SObject>> _MCCache = new ConcurrentDictionary<DateTime, List<Model.SObject>>();
        private ConcurrentDictionary<DateTime, List<Model.SObject>> _PubCache = new ConcurrentDictionary<DateTime, List<Model.SObject>>();
        private ConcurrentDictionary<DateTime, List<Model.SObject>> _TrialCache = new ConcurrentDictionary<DateTime, List<Model.SObject>>();
        private ConcurrentDictionary<DateTime, List<Model.SObject>> _caseCache = new ConcurrentDictionary<DateTime, List<Model.SObject>>();
        private ConcurrentDictionary<DateTime, List<Model.SObject>> _outboundTargetActivitiesCache = new ConcurrentDictionary<DateTime, List<Model.SObject>>();

        /// <summary>
        /// Assigning through AccountSunrisebar creates the sunrise bar and sets its account id
        /// along with _AccountId. The filter is created here and never replaced, so _Filter is not
        /// null after construction; Initialize only deselects its items.
        /// </summary>
        public VMAccountOverview(string accountID)
    	{
            _AccountId = AccountSunrisebar.AccountId = accountID;
            _Filter = new VMTimelineProductFilter();			
    	}

        public VMTimelineLoadAdditionalDates LoadFutureDates
        {
            get { return _LoadFutureDates; }
        }

        public VMTimelineLoadAdditionalDates LoadPastDates
        {
            get { return _LoadPastDates; }
        }

        public string JumpToLabel => SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("JUMP_TO", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Jump to");

        public ObservableCollection<View.Controls.AccountOverview.SectionNavigatorIndicator> Sections
        {
            get { return _sections; }
            set { SetProperty(ref (_sections), value); }
        }

        public Action<View.Controls.AccountOverview.SectionNavigatorIndicator> JumpToSectionAction { get; set; }

        private View.Controls.AccountOverview.SectionNavigatorIndicator _selectedSection;
        public View.Controls.AccountOverview.SectionNavigatorIndicator SelectedSection
        {
            get { return _selectedSection; }
            set
            {
                // The jump action runs on every assignment, including one that sets the same
                // section again, because the result of SetProperty is not checked.
                SetProperty(ref _selectedSection, value);
                if (JumpToSectionAction != null)
                {
                    JumpToSectionAction.Invoke(_selectedSection);
                }
            }
        }

     
        /// <summary>
        /// Runs in two phases. On a repeat call it reloads the account by AccountId and only redoes
        /// the full setup when the account's object type changed; otherwise it keeps the layout and
        /// the current _Dates. In both cases it then rebuilds the load-more items, empties the
        /// timeline and all caches, clears filter selections, creates month expanders and starts an
        /// asynchronous reload of every month.
        /// </summary>
        public void Initialize()
        {
            bool reinitialize = true;
            if (_Initialized)
            {
                reinitialize = false;
                // Fetched by the current AccountId, so a caller who changed AccountId before
                // calling sees the new record here.
                MAccount account = Repository.DataServiceUtils.GetObjectFromId("account__v", AccountId) as MAccount;
                if (account != null && this.Account != null)
                {
                    // A different id means AccountId now points at another account; the id and
                    // name are taken from it. The name is written to the backing field, so no
                    // FormattedName change notification is raised.
                    if (account.id != this.Account.id)
                    {
                        _AccountId = account.id;
                        _formattedName = account.formatted_name__v;
                    }
                    // The layout is chosen by object type, so a change of type falls through to
                    // the full setup below, which also resets the month range.
                    if (account.object_type__v != this.Account.object_type__v)
                    {
                        reinitialize = true;
                    }
                    // Replaces the held account once the ids differ, so queries built later use
                    // the new record and its mobile_id__v.
                    if (_AccountId != this.Account.id)
                    {
                        this.Account = account;
                    }
                }
            }

            if (reinitialize)
            {
                // TOGGLE is static on VMDetailsForMonth, so this reset affects every month item,
                // not only those of this overview.
                VMDetailsForMonth.TOGGLE = false;
                _RecID = "012000000000000AAA"; // default recid

                // AccountId must resolve to an account__v record; a null result makes the
                // following line throw.
                Account = Repository.DataServiceUtils.GetObjectFromId("account__v", AccountId) as MAccount;
                _formattedName = Account.formatted_name__v;

                // get overview layout
                 var apiObjectName =_metadataProvider.GetObjectTypeApiNameById(Account.object_type__v, "account__v", ObjectTypeFilter.None);

                // The account's object type id is turned into its api name, and an object type
                // with that same api name is looked up on account_overview_layout__v. An empty
                // result keeps the fallback id.
                var layoutId = _metadataProvider.GetObjectTypeIdByApi(apiObjectName, "account_overview_layout__v", ObjectTypeFilter.None);

                if (!string.IsNullOrEmpty(layoutId))
                {
                    _RecID = layoutId;
                }
                // A layout id that has no describe layout is discarded, so VMOverviewLayoutControl
                // is only ever built with an id that either describes or is the fallback.
                var describeLayout = _metadataProvider.GetDescribeLayout("account_overview_layout__v", _RecID);
                if (describeLayout == null)
                {
                    _RecID = "012000000000000AAA"; // default recid
                }
                _Settings = new VMOverviewLayoutControl(_RecID);
                
                // get 5 months of data to show
                DateTime now = DateTime.Now;
                // The range starts at the first day of next month. If today falls in month M,
                // _StartDate is the first of M+1.
                _StartDate = new DateTime(now.Year, now.Month, 1).AddMonths(1);
                // Five month starts, newest first: M+1, M, M-1, M-2 and M-3 for a current month M.
                _Dates = new List<DateTime>() { _StartDate, _StartDate.AddMonths(-1), _StartDate.AddMonths(-2), _StartDate.AddMonths(-3), _StartDate.AddMonths(-4)};
                _Initialized = true;
            }

            // The callbacks start LoadFuture or LoadPast without awaiting them; their tasks are
            // discarded, so nothing here observes a failure.
            _LoadFutureDates = new VMTimelineLoadAdditionalDates(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_LOAD_DATA_SWIPE_DOWN, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, $"Swipe down to load more events."), () =>
            {
               _ = LoadFuture();
            }, false);

            _LoadPastDates = new VMTimelineLoadAdditionalDates(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_LOAD_DATA_SWIPE_UP, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, $"Swipe up to load more events."), () =>
              {
                  _ = LoadPast();
              }, true);

          

            // The timeline and every record cache are emptied so the months below are queried
            // again rather than served from earlier results.
            this.TimelineItems.Clear();
            // Clearing the selection here means the filter list rebuilt by the following
            // SettingsChange(true, ...) calls starts with nothing selected.
            FlushCaches();
            // and reset the filter...
            foreach (var filter in _Filter.ActiveFilters)
            {
                filter.IsSelected = false;
            }

            // CreateNewExpander returns an existing month item when one already exists, so
            // repeated calls do not duplicate months. Marking each as loading makes
            // PopulateTimelineItems show only its header until its data arrives.
            foreach (var m in _Dates)
            {
                var expander = CreateNewExpander(m, null);
                expander.LoadingData = true;
            }

            // Runs against the just-emptied caches, so each month gets an empty activity list and
            // the filter list is reduced to the undefined item until data arrives.
            this.SettingsChange(true, false);
            // Loads every month currently in _expanderItems, not only those in _Dates; months
            // added earlier by LoadFuture or LoadPast stay in that collection across Initialize
            // calls.
            _ = LoadMonthData(_expanderItems);

        }
        /// <summary>
        /// Raised on the UI thread with null sender and arguments after a whole batch from
        /// LoadMonthData has finished.
        /// </summary>
        public event EventHandler DataLoadComplete;
        /// <summary>
        /// Starts one task per month and waits for all of them. Each task finishes its own month
        /// through ExpanderLoadingCompleted; once the whole batch is done, a final SettingsChange
        /// without filter rebuilding runs, followed by DataLoadComplete.
        /// </summary>
        private async Task LoadMonthData(IEnumerable<VMDetailsForMonth> expanders)
        {
            var load = new List<Task>();
            foreach (var expander in expanders)
            {
                // Each month runs on the thread pool, but LoadExpanderData takes _lockObject for
                // its queries, so the tasks mainly overlap in waiting and in posting results to
                // the UI thread.
                load.Add(Task.Run(() => LoadExpanderData(expander)));
            }

            await Task.WhenAll(load);

            // Runs after every month of the batch has loaded. Passing closeMissingActivities true
            // lets each month item close activities that no longer appear in its data.
            SeltaVo.Utils.ThreadingUtil.RunOnUI(() => 
            {
                SettingsChange(false, true);
                DataLoadComplete?.Invoke(null, null);
                
            });
        }

        /// <summary>
        /// Adds the three months after the current newest month. With a newest month N, the loop
        /// inserts N+1, then N+2, then N+3 at index 0, leaving _Dates as N+3, N+2, N+1, N and so
        /// keeping it newest first. _Dates must be set by Initialize first.
        /// </summary>
        public async Task LoadFuture()
        {
            var previousDate = _Dates[0];
            var expanders = new List<VMDetailsForMonth>();
            for (int i = 1; i < 4; i++)
            {
                var nextdate = previousDate.AddMonths(i);
                _Dates.Insert(0, nextdate);
                VMDetailsForMonth expander = CreateNewExpander(nextdate, null);
                expander.LoadingData = true;
                expanders.Add(expander);
            }
            // Refreshes the timeline before the load so the new month headers appear at once in
            // their loading state, then the three months are queried in the background.
            SettingsChange(false, false);
            await LoadMonthData(expanders);
        }

        public async Task LoadPast()
        {
            // Adds the three months before the current oldest month. With an oldest month O, O-1,
            // O-2 and O-3 are appended in that order, keeping _Dates newest first.
            var previousDate = _Dates.Last();
            var expanders = new List<VMDetailsForMonth>();

            for (int i = 1; i < 4; i++)
            {
                var nextdate = previousDate.AddMonths(i * -1);
                _Dates.Add(nextdate);
                VMDetailsForMonth expander = CreateNewExpander(nextdate, null);
                expander.LoadingData = true;
                expanders.Add(expander);
            }
            SettingsChange(false, false);
            await LoadMonthData(expanders);
        }

        public VMOverviewLayoutControl Settings => _Settings;

        public VMTimelineProductFilter Filter
        {
            get { return _Filter; }
        }

        public ObservableCollection<VMDetailsForMonth> ExpanderItems => _expanderItems;

        /// <summary>
        /// Backing field that Initialize writes directly, bypassing the change notification raised
        /// by the setter.
        /// </summary>
        private string _formattedName;
        public string FormattedName
        {
            get { return _formattedName; }
            set
            {
                if (_formattedName != value)
                {
                    _formattedName = value;
                    RaisePropertyChanged("FormattedName");
                }
            }
        }

        public VMActivityDetails SelectedActivity { get; set; }

        public double ScrollPosition { get; set; }

        public double OffsetPosition { get; set; }

        public string Title => SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_ACCOUNT_OVERVIEW, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Account Overview");

        public string TimelineTitle => SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_ACCOUNT_TIMELINE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Timeline");

        public bool AllowCleanUp { get; set; }

       

        private int _timelineSectionIndex;
        public int TimelineSectionIndex
        {
            get { return _timelineSectionIndex; }
            set
            {
                _timelineSectionIndex = value;
                this.RaisePropertyChanged("TimelineSectionIndex");
            }
        }

        private bool _setTimelineActivityScrollPos = false;

        public bool SetTimelineActivityScrollPos
        {
            get { return _setTimelineActivityScrollPos; }
            set
            {
                _setTimelineActivityScrollPos = value;
                this.RaisePropertyChanged("SetTimelineActivityScrollPos");
            }
        }

        /// <summary>
        /// Caches the timeline_filter__v setting (default true) on first read. While false,
        /// SettingsChange shows records of the enabled types without owner or product filtering.
        /// </summary>
        private bool? _showfilter = null;
        public bool HasShowFilterSetting
        {
            get
            {
                if (!_showfilter.HasValue)
                {
                    _showfilter = SeltaVo.Settings.TortenexSettings.GetBooleanWithDefault("timeline_filter__v", true);
                }
                return _showfilter.Value;
            }
        }

        public bool ShowFilter
        {
            // After a filter rebuild the first item in ActiveFilters is always the undefined item,
            // so more than one item means at least one product filter exists.
            get { return this.HasShowFilterSetting && _Filter.ActiveFilters.Count > 1; }
        }

        public string FilterLabel
        {
            get { return Localization.TabletMessageManager.GetFilterMessage(); }
        }

        

        /// <summary>
        /// Releases the month items, every cached record, the layout settings and both load-more
        /// items. The expander collection is emptied, while _productData, _nameLookup and _Dates
        /// are left as they are.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            foreach (var expander in _expanderItems)
            {
                expander.Cleanup();
            }
            _expanderItems.Clear();
            FlushCaches();
            if (_Settings != null)
            {
                _Settings.Cleanup();
            }
            _LoadFutureDates.Cleanup();
            _LoadPastDates.Cleanup();
        }

        /// <summary>
        /// For each of the twelve caches, calls Cleanup on every cached record, then empties each
        /// list and finally the dictionary itself.
        /// </summary>
        private void FlushCaches()
        {
            foreach (var cache in new List<ConcurrentDictionary<DateTime, List<Model.SObject>>>() { _CallCache, _EventCache, _IMCache, _MECache, _MICache, _OrderCache, _SendEmailsCache, _MCCache, _PubCache, _TrialCache, _caseCache, _outboundTargetActivitiesCache })
            {
                foreach (var item in cache.Values)
                {
                    foreach (var sobj in item)
                    {
                        sobj.Cleanup();
                    }
                    item.Clear();
                }
                cache.Clear();
            }
        }

        /// <summary>
        /// Returns the month item for dt, creating and inserting it when missing, so a month is
        /// never represented twice. The collection stays sorted newest first.
        /// </summary>
        private VMDetailsForMonth CreateNewExpander(DateTime dt, List<Model.SObject> events)
        {
            VMDetailsForMonth details = null;
            details = _expanderItems.FirstOrDefault(x => x.MonthInfo == dt);
            if (details != null)
            {
                return details; // already exists
            }

            // With no events the light constructor is used; otherwise the item is built with its
            // activities and the account.
            if (events == null || events.Count == 0)
            {
                details = new VMDetailsForMonth(dt, () => { this.PopulateTimelineItems(); });
            }
            else
            {
                details = new VMDetailsForMonth(dt, events, () => { this.PopulateTimelineItems(); }, this.Account);
            }

            if (_expanderItems.Count == 0)
            {
                _expanderItems.Add(details);
            }
            else
            {
                bool inserted = false;
                // Inserts before the first month older than dt. With months M+1, M, M-1 present,
                // adding M+2 lands at index 0, adding M-2 finds no older month and is appended,
                // and adding M between M+1 and M-1 is prevented earlier because M already exists.
                for (int i = 0; i < _expanderItems.Count; i++)
                {
                    if (_expanderItems[i].MonthInfo < dt)
                    {
                        _expanderItems.Insert(i, details);
                        inserted = true;
                        break;
                    }
                }
                if (!inserted)
                {
                    _expanderItems.Add(details);
                }
            }

            return details;
        }

        /// <summary>
        /// Fills the caches for one month. Calls, sent emails, inquiries, medical events, orders,
        /// inventory monitoring and the LoadMCs records are always queried; publications, trials,
        /// cases and outbound target activities are queried only when the layout enables them.
        /// Trials are loaded through GetTrials, which queries on a cache miss.
        /// </summary>
        private void PopulateCacheData(VMDetailsForMonth detailsForMonth)
        {
            LoadCalls(detailsForMonth.MonthInfo);
            LoadSentEmails(detailsForMonth.MonthInfo);
            LoadMIs(detailsForMonth.MonthInfo);
            LoadMEs(detailsForMonth.MonthInfo);
            LoadOrders(detailsForMonth.MonthInfo);
            LoadIMs(detailsForMonth.MonthInfo);
            LoadMCs(detailsForMonth.MonthInfo);
            if (this._Settings.HasPub)
            {
                LoadPubs(detailsForMonth.MonthInfo);
            }
            if (this._Settings.HasTrial)
            {
                GetTrials(detailsForMonth.MonthInfo);
            }
            if (this._Settings.HasCases)
            {
                LoadCases(detailsForMonth.MonthInfo);
            }
            if (this._Settings.HasOutboundTargetActivities)
            {
                LoadOutboundTargetActivities(detailsForMonth.MonthInfo);
            }
        }
        /// <summary>
        /// Worker-thread body for one month: it queries under _lockObject, then posts completion to
        /// the UI thread so the month item and timeline are only touched there.
        /// </summary>
        private void LoadExpanderData(VMDetailsForMonth detailsForMonth)
        {
            lock (_lockObject)
            {
                PopulateCacheData(detailsForMonth);
            }

            SeltaVo.Utils.ThreadingUtil.RunOnUI(() =>
           {
               ExpanderLoadingCompleted(detailsForMonth);
           });
        }

        

        /// <summary>
        /// Clears the month's loading flag and reruns SettingsChange with filter rebuilding, so the
        /// product filter list grows as each month arrives. Selections made in the meantime survive
        /// because existing filter items are reused.
        /// </summary>
        private void ExpanderLoadingCompleted(VMDetailsForMonth detailsForMonth)
        {
            detailsForMonth.LoadingData = false;
            SettingsChange(true, false);
        }

        /// <summary>
        /// Builds each month's activity list from the caches. For every month in _Dates and every
        /// record type it takes the cached records when the type is enabled in the layout or when
        /// Init is true. With the filter setting on, it drops records owned by others, collects
        /// product filter candidates on Init, and keeps only records matching the selected filters.
        /// The list is then handed to the month item, and on Init the filter list is rebuilt before
        /// the timeline is refreshed.
        /// </summary>
        public void SettingsChange(bool Init = false, bool closeMissingActivities = true)
        {
            // Snapshot of the selected items; an empty list means no product filtering for the
            // types that support it.
            var selectedFilters = Filter.ActiveFilters.Where(x => x.IsSelected).ToList();
            // True when some product is selected and the undefined item is not; cases and outbound
            // target activities carry no product and are hidden while it holds.
            bool productFilterActive = selectedFilters.Count > 0 && !Filter.UndefinedFilter.IsSelected;
            // Used by FilterObjectByOwner; MUser.LoginUser must be set before this method runs.
            string userId = Model.MUser.LoginUser.id;

            // Both lookups are built once from non-deleted product__v and product_group__v records
            // and reused by every later call.
            if (_productData == null)
            {
                var products = Repository.DataServiceUtils.GetObjectsByQuery("product__v", new HashSet<string>() { "id", "name__v", "product_type__v", "parent_product__v" }, "IsDeleted = 'false'").Cast<Model.MProduct>();
                _productData = products.ToDictionary(x => x.id);

                var productGroups = Repository.DataServiceUtils.GetObjectsByQuery("product_group__v", new HashSet<string>() { "id", "name__v", "product__v", "product_catalog__v" }, "IsDeleted = 'false'").Cast<Model.MProductGroup>().ToList();
                _nameLookup = new Dictionary<string, Tuple<string, string>>();
                foreach (var productGroup in productGroups)
                {
                    // Only groups whose product and catalog are both known are indexed. The
                    // catalog id is looked up in the same product dictionary to build the name.
                    if (productGroup?.product__v != null && _productData.ContainsKey(productGroup.product__v) && !string.IsNullOrEmpty(productGroup?.product_catalog__v) && _productData.ContainsKey(productGroup.product_catalog__v))
                    {
                        // Keyed by the display name "product | catalog", where both ids are
                        // resolved to names through _productData. A group for product P named
                        // Alpha in catalog C named Beta yields key "Alpha | Beta" mapping to (P,
                        // C). A later group with the same two names overwrites the earlier entry.
                        _nameLookup[string.Format("{0} | {1}", _productData[productGroup.product__v].name__v, _productData[productGroup.product_catalog__v].name__v)] = new Tuple<string, string>(productGroup.product__v, productGroup.product_catalog__v);
                    }
                }

                // Products of type detail__v are also keyed by their bare name, with an empty
                // catalog part.
                foreach (var product in _productData)
                {
                    if (product.Value.product_type__v == "detail__v")
                    {
                        _nameLookup[product.Value.name__v] = new Tuple<string, string>(product.Key, string.Empty);
                    }
                }
            }

            // A HashSet, so candidates that VMProductFilterItem's own equality treats as equal
            // collapse into one entry.
            var newFilters = new HashSet<VMProductFilterItem>();
            foreach (var date in _Dates)
            {
                var activities = new List<Model.SObject>();

                // Init bypasses the layout switch so that filter candidates are collected for
                // calls even when they are not shown.
                if ((_Settings.HasCalls && _Settings.Model.zvod_Timeline_Calls_vod__c) || Init)
                {
                    if (!HasShowFilterSetting)
                    {
                        activities.AddRange(GetCalls(date));
                    }
                    else
                    {
                        var filteredCalls = new List<Model.SObject>();
                        // A call owned by someone else is skipped entirely, neither contributing
                        // filter candidates nor being shown.
                        foreach (var call in GetCalls(date).Cast<Model.MCall>().ToList())
                        {
                            if (FilterObjectByOwner(call, userId))
                            {
                                continue;
                            }

                            // pairs of detail group and product
                            var details = new List<Tuple<string, string>>();
                            // Each call yields (detail group, product) pairs. Without
                            // add_detail__v, they come from the call2_detail__vr child records
                            // loaded with the call; a missing or null child list gives no pairs.
                            if (string.IsNullOrEmpty(call.add_detail__v))
                            {
                                if (call.Children.ContainsKey("call2_detail__vr") && call.Children["call2_detail__vr"] != null)
                                {
                                    foreach (var callDetail in call.Children["call2_detail__vr"].Cast<Model.MCallDetail>().ToList())
                                    {
                                        details.Add(new Tuple<string, string>(callDetail.detail_group__v, callDetail.product__v));
                                    }
                                }
                            }
                            else
                            {
                                // add_detail__v is a comma-separated list; the HashSet drops
                                // repeated entries before parsing.
                                var addDetails = new HashSet<string>(call.add_detail__v.Split(','));
                                foreach (var addDetail in addDetails)
                                {
                                    // Text after the first ";;" is ignored, and the rest is split
                                    // on MProduct.KeySeparator. An entry of the form
                                    // "G<sep>P;;extra" gives group G and product P, a bare "P"
                                    // gives an empty group and product P, and any parts beyond the
                                    // second are ignored.
                                    var parts = addDetail.Split(new string[] { ";;" }, StringSplitOptions.None)[0].Split(Model.MProduct.KeySeparator, StringSplitOptions.None);
                                    if (parts.Length == 1)
                                    {
                                        details.Add(new Tuple<string, string>(string.Empty, parts[0]));
                                    }
                                    else if (parts.Length > 1)
                                    {
                                        details.Add(new Tuple<string, string>(parts[0], parts[1]));
                                    }
                                }
                            }

                            // A pair without a group becomes a product-only candidate named after
                            // the product; a pair with a group becomes a "product | group"
                            // candidate. Pairs whose ids are not in _productData produce nothing.
                            if (Init)
                            {
                                foreach (var detail in details)
                                {
                                    if (string.IsNullOrEmpty(detail?.Item1))
                                    {
                                        if (detail?.Item2 != null && _productData.ContainsKey(detail.Item2))
                                        {
                                            newFilters.Add(new VMProductFilterItem() { Product = detail.Item2, Parent = Filter, Name = _productData[detail.Item2].name__v });
                                        }
                                    }
                                    else if (detail?.Item2 != null && _productData.ContainsKey(detail.Item2) && detail?.Item1 != null && _productData.ContainsKey(detail.Item1))
                                    {
                                        newFilters.Add(new VMProductFilterItem() { Group = detail.Item1, Product = detail.Item2, Parent = Filter, Name = string.Format("{0} | {1}", _productData[detail.Item2].name__v, _productData[detail.Item1].name__v) });
                                    }
                                }
                            }

                            // Product filtering applies only when calls are enabled in the layout,
                            // so on an Init pass with calls switched off, candidates are collected
                            // but no call is shown.
                            if (_Settings.HasCalls && _Settings.Model.zvod_Timeline_Calls_vod__c)
                            {
                                if (selectedFilters.Count > 0)
                                {
                                    bool matched = false;
                                    if (details.Count > 0)
                                    {
                                        foreach (var detail in details)
                                        {
                                            foreach (var filter in selectedFilters)
                                            {
                                                // A filter without a group matches on product alone;
                                                // one with a group needs both to match. A call with
                                                // no pairs can only be kept through the undefined
                                                // item.
                                                if (string.IsNullOrEmpty(filter.Group) ? filter.Product == detail.Item2 : (filter.Product == detail.Item2 && filter.Group == detail.Item1))
                                                {
                                                    matched = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else if (Filter.UndefinedFilter.IsSelected)
                                    {
                                        matched = true;
                                    }
                                    if (matched)
                                    {
                                        filteredCalls.Add(call);
                                    }
                                }
                                else
                                {
                                    filteredCalls.Add(call);
                                }
                            }
                        }
                        activities.AddRange(filteredCalls);
                    }
                }

                // Same pattern as calls, except that an email carries a single product and detail
                // group of its own instead of child lines.
                if ((_Settings.HasEmails && _Settings.Model.zvod_Timeline_Email_vod__c) || Init)
                {
                    if (!HasShowFilterSetting)
                    {
                        activities.AddRange(GetSentEmails(date));
                    }
                    else
                    {
                        var filteredEmails = new List<Model.SObject>();
                        foreach (var email in GetSentEmails(date).Cast<Model.MSentEmail>().ToList())
                        {
                            if (FilterObjectByOwner(email, userId))
                            {
                                continue;
                            }

                            if (Init)
                            {
                                // An email with an empty detail group gives a product-only
                                // candidate; otherwise both ids must be known products to give a
                                // "product | group" candidate.
                                if (string.IsNullOrEmpty(email?.detail_group__v))
                                {
                                    if (email?.product__v != null && _productData.ContainsKey(email.product__v))
                                    {
                                        newFilters.Add(new VMProductFilterItem() { Product = email.product__v, Parent = Filter, Name = _productData[email.product__v].name__v });
                                    }
                                }
                                else if (email?.product__v != null && _productData.ContainsKey(email.product__v) && email?.detail_group__v != null && _productData.ContainsKey(email.detail_group__v))
                                {
                                    newFilters.Add(new VMProductFilterItem() { Group = email.detail_group__v, Product = email.product__v, Parent = Filter, Name = string.Format("{0} | {1}", _productData[email.product__v].name__v, _productData[email.detail_group__v].name__v) });
                                }
                            }

                            if (_Settings.HasEmails && _Settings.Model.zvod_Timeline_Email_vod__c)
                            {
                                if (selectedFilters.Count > 0)
                                {
                                    bool matched = false;
                                    foreach (var filter in selectedFilters)
                                    {
                                        // Emails have no undefined-item branch; an email is kept
                                        // only when some selected filter matches its product, and
                                        // its group too when the filter has one.
                                        if (string.IsNullOrEmpty(filter.Group) ? filter.Product == email.product__v : (filter.Product == email.product__v && filter.Group == email.detail_group__v))
                                        {
                                            matched = true;
                                            break;
                                        }
                                    }
                                    if (matched)
                                    {
                                        filteredEmails.Add(email);
                                    }
                                }
                                else
                                {
                                    filteredEmails.Add(email);
                                }
                            }
                        }
                        activities.AddRange(filteredEmails);
                    }
                }

                // LoadMIs reads medical_inquiry__v. These records carry the product as a display
                // name, so candidates and matching work on names rather than ids.
                if ((_Settings.HasMI && _Settings.Model.zvod_Timeline_MI_vod__c) || Init)
                {
                    if (!HasShowFilterSetting)
                    {
                        activities.AddRange(GetMIs(date));
                    }
                    else
                    {
                        var filteredInquiries = new List<Model.SObject>();
                        foreach (var inquiry in GetMIs(date).Cast<Model.MMedicalInquiry>().ToList())
                        {
                            if (FilterObjectByOwner(inquiry, userId))
                            {
                                continue;
                            }

                            if (Init)
                            {
                                // A name found in _nameLookup gets its product and catalog ids
                                // attached, while the candidate keeps the inquiry's text as its
                                // Name; unknown names still become name-only candidates.
                                if (inquiry?.product__v != null && _nameLookup.ContainsKey(inquiry.product__v))
                                {
                                    var lookup = _nameLookup[inquiry.product__v];
                                    newFilters.Add(new VMProductFilterItem() { Product = lookup.Item1, Group = lookup.Item2, Parent = Filter, Name = inquiry.product__v });
                                }
                                else if (!string.IsNullOrEmpty(inquiry.product__v))
                                {
                                    newFilters.Add(new VMProductFilterItem() { Parent = Filter, Name = inquiry.product__v });
                                }
                            }

                            if (_Settings.HasMI && _Settings.Model.zvod_Timeline_MI_vod__c)
                            {
                                if (selectedFilters.Count > 0)
                                {
                                    bool matched = false;
                                    if (string.IsNullOrEmpty(inquiry.product__v))
                                    {
                                        if (Filter.UndefinedFilter.IsSelected)
                                        {
                                            matched = true;
                                        }
                                    }
                                    else
                                    {
                                        foreach (var filter in selectedFilters)
                                        {
                                            // Matched by comparing the inquiry's product text with
                                            // the filter's Name, ignoring case under the current
                                            // culture, so a filter built from a product group's
                                            // name matches inquiries naming that group.
                                            if (string.Compare(inquiry.product__v, filter.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                            {
                                                matched = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (matched)
                                    {
                                        filteredInquiries.Add(inquiry);
                                    }
                                }
                                else
                                {
                                    filteredInquiries.Add(inquiry);
                                }
                            }
                        }
                        activities.AddRange(filteredInquiries);
                    }
                }

                // LoadMEs reads medical_event__v. Primary and secondary products are both display
                // names, and each non-empty one becomes its own candidate, resolved through
                // _nameLookup where possible.
                if ((_Settings.HasME && _Settings.Model.zvod_Timeline_ME_vod__c) || Init)
                {
                    if (!HasShowFilterSetting)
                    {
                        activities.AddRange(GetMEs(date));
                    }
                    else
                    {
                        var filteredEvents = new List<Model.SObject>();
                        foreach (var medicalEvent in GetMEs(date).Cast<Model.MMedicalEvent>().ToList())
                        {
                            if (FilterObjectByOwner(medicalEvent, userId))
                            {
                                continue;
                            }

                            if (Init)
                            {
                                if (!string.IsNullOrEmpty(medicalEvent?.primary_product__v))
                                {
                                    if (_nameLookup.ContainsKey(medicalEvent.primary_product__v))
                                    {
                                        var lookup = _nameLookup[medicalEvent.primary_product__v];
                                        newFilters.Add(new VMProductFilterItem() { Product = lookup.Item1, Group = lookup.Item2, Parent = Filter, Name = medicalEvent.primary_product__v });
                                    }
                                    else
                                    {
                                        newFilters.Add(new VMProductFilterItem() { Parent = Filter, Name = medicalEvent.primary_product__v });
                                    }
                                }
                                if (!string.IsNullOrEmpty(medicalEvent?.secondary_product__v))
                                {
                                    if (_nameLookup.ContainsKey(medicalEvent.secondary_product__v))
                                    {
                                        var lookup = _nameLookup[medicalEvent.secondary_product__v];
                                        newFilters.Add(new VMProductFilterItem() { Product = lookup.Item1, Group = lookup.Item2, Parent = Filter, Name = medicalEvent.secondary_product__v });
                                    }
                                    else
                                    {
                                        newFilters.Add(new VMProductFilterItem() { Parent = Filter, Name = medicalEvent.secondary_product__v });
                                    }
                                }
                            }

                            if (_Settings.HasME && _Settings.Model.zvod_Timeline_ME_vod__c)
                            {
                                if (selectedFilters.Count > 0)
                                {
                                    bool matched = false;
                                    // An event with neither product is kept only through the
                                    // undefined item; otherwise a case-insensitive name match on
                                    // either product keeps it.
                                    if (string.IsNullOrEmpty(medicalEvent.primary_product__v) && string.IsNullOrEmpty(medicalEvent.secondary_product__v))
                                    {
                                        if (Filter.UndefinedFilter.IsSelected)
                                        {
                                            matched = true;
                                        }
                                    }
                                    else
                                    {
                                        foreach (var filter in selectedFilters)
                                        {
                                            if (string.Compare(medicalEvent.primary_product__v, filter.Name, StringComparison.CurrentCultureIgnoreCase) == 0
                                                || string.Compare(medicalEvent.secondary_product__v, filter.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                            {
                                                matched = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (matched)
                                    {
                                        filteredEvents.Add(medicalEvent);
                                    }
                                }
                                else
                                {
                                    filteredEvents.Add(medicalEvent);
                                }
                            }
                        }
                        activities.AddRange(filteredEvents);
                    }
                }

                // Orders are filtered through the products on their order_lines__vr children, each
                // loaded with its product__vr parent carrying parent_product__v.
                if ((_Settings.HasOrders && _Settings.Model.zvod_Timeline_Orders_vod__c) || Init)
                {
                    if (!HasShowFilterSetting)
                    {
                        activities.AddRange(GetOrders(date));
                    }
                    else
                    {
                        var filteredOrders = new List<Model.SObject>();
                        foreach (var order in GetOrders(date).Cast<Model.OrderManagement.MOrder>().ToList())
                        {
                            if (FilterObjectByOwner(order, userId))
                            {
                                continue;
                            }

                            // Checked once and reused below, so a missing or null child list
                            // counts as no lines for both candidates and matching.
                            bool hasLines = order.Children.ContainsKey("order_lines__vr") && order.Children["order_lines__vr"] != null;
                            if (Init && hasLines)
                            {
                                foreach (var line in order.Children["order_lines__vr"].Cast<Model.OrderManagement.MOrderLine>().ToList())
                                {
                                    // Lines without a loaded product are skipped.
                                    var product = line.GetParent("product__vr") as Model.MProduct;
                                    if (product == null)
                                    {
                                        continue;
                                    }
                                    // kit items are shown under their kit
                                    if (product.id != null && _productData.ContainsKey(product.id))
                                    {
                                        // A kit item is replaced by its kit: when the full product
                                        // record has type kit_item__v and a known parent, the
                                        // parent product is used from here on.
                                        var fullProduct = _productData[product.id];
                                        if (fullProduct?.product_type__v == "kit_item__v" && fullProduct?.parent_product__v != null && _productData.ContainsKey(fullProduct.parent_product__v))
                                        {
                                            product = _productData[fullProduct.parent_product__v];
                                        }
                                    }
                                    // The candidate is the product's parent, not the product
                                    // itself. A kit item K in kit P whose parent is F gives a
                                    // filter for F; a line whose product has no known parent gives
                                    // none.
                                    if (product.parent_product__v != null && _productData.ContainsKey(product.parent_product__v))
                                    {
                                        var parentProduct = _productData[product.parent_product__v];
                                        newFilters.Add(new VMProductFilterItem() { Product = parentProduct.id, Parent = Filter, Name = parentProduct.name__v });
                                    }
                                }
                            }

                            if (_Settings.HasOrders && _Settings.Model.zvod_Timeline_Orders_vod__c)
                            {
                                if (selectedFilters.Count > 0)
                                {
                                    bool matched = false;
                                    // Matching repeats the same kit substitution and compares only
                                    // group-less filters with the line product's parent, stopping
                                    // at the first matching line.
                                    var lines = hasLines ? order.Children["order_lines__vr"].Cast<Model.OrderManagement.MOrderLine>().ToList() : null;
                                    if (lines != null && lines.Count > 0)
                                    {
                                        foreach (var line in lines)
                                        {
                                            var product = line.GetParent("product__vr") as Model.MProduct;
                                            if (product == null)
                                            {
                                                continue;
                                            }
                                            if (product.id != null && _productData.ContainsKey(product.id))
                                            {
                                                var fullProduct = _productData[product.id];
                                                if (fullProduct?.product_type__v == "kit_item__v" && fullProduct?.parent_product__v != null && _productData.ContainsKey(fullProduct.parent_product__v))
                                                {
                                                    product = _productData[fullProduct.parent_product__v];
                                                }
                                            }
                                            foreach (var filter in selectedFilters)
                                            {
                                                if (string.IsNullOrEmpty(filter.Group) && filter.Product == product.parent_product__v)
                                                {
                                                    matched = true;
                                                    break;
                                                }
                                            }
                                            if (matched)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else if (Filter.UndefinedFilter.IsSelected)
                                    {
                                        matched = true;
                                    }
                                    if (matched)
                                    {
                                        filteredOrders.Add(order);
                                    }
                                }
                                else
                                {
                                    filteredOrders.Add(order);
                                }
                            }
                        }
                        activities.AddRange(filteredOrders);
                    }
                }

                // Inventory monitoring follows the order pattern over
                // inventory_monitoring_lines__vr, but without the kit-item substitution.
                if ((_Settings.HasIM && _Settings.Model.zvod_Timeline_IM_vod__c) || Init)
                {
                    if (!HasShowFilterSetting)
                    {
                        activities.AddRange(GetIMs(date));
                    }
                    else
                    {
                        var filteredIMs = new List<Model.SObject>();
                        foreach (var inventoryMonitoring in GetIMs(date).Cast<Model.MInventoryMonitoring>().ToList())
                        {
                            if (FilterObjectByOwner(inventoryMonitoring, userId))
                            {
                                continue;
                            }

                            bool hasLines = inventoryMonitoring.Children.ContainsKey("inventory_monitoring_lines__vr") && inventoryMonitoring.Children["inventory_monitoring_lines__vr"] != null;
                            if (Init && hasLines)
                            {
                                foreach (var line in inventoryMonitoring.Children["inventory_monitoring_lines__vr"].Cast<Model.MInventoryMonitoringLine>().ToList())
                                {
                                    var product = line.GetParent("product__vr") as Model.MProduct;
                                    // Only lines whose product has a parent found in _productData
                                    // add a candidate, which is that parent.
                                    if (product != null && product.parent_product__v != null && _productData.ContainsKey(product.parent_product__v))
                                    {
                                        var parentProduct = _productData[product.parent_product__v];
                                        newFilters.Add(new VMProductFilterItem() { Product = parentProduct.id, Parent = Filter, Name = parentProduct.name__v });
                                    }
                                }
                            }

                            if (_Settings.HasIM && _Settings.Model.zvod_Timeline_IM_vod__c)
                            {
                                if (selectedFilters.Count > 0)
                                {
                                    bool matched = false;
                                    var lines = hasLines ? inventoryMonitoring.Children["inventory_monitoring_lines__vr"].Cast<Model.MInventoryMonitoringLine>().ToList() : null;
                                    if (lines != null && lines.Count > 0)
                                    {
                                        foreach (var line in lines)
                                        {
                                            var product = line.GetParent("product__vr") as Model.MProduct;
                                            if (product == null)
                                            {
                                                continue;
                                            }
                                            foreach (var filter in selectedFilters)
                                            {
                                                if (string.IsNullOrEmpty(filter.Group) && filter.Product == product.parent_product__v)
                                                {
                                                    matched = true;
                                                    break;
                                                }
                                            }
                                            if (matched)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else if (Filter.UndefinedFilter.IsSelected)
                                    {
                                        matched = true;
                                    }
                                    if (matched)
                                    {
                                        filteredIMs.Add(inventoryMonitoring);
                                    }
                                }
                                else
                                {
                                    filteredIMs.Add(inventoryMonitoring);
                                }
                            }
                        }
                        activities.AddRange(filteredIMs);
                    }
                }

                // Gated by the timeline switch named zvod_Timeline_Engage_vod__c on the layout
                // model.
                if ((_Settings.HasMC && _Settings.Model.zvod_Timeline_Engage_vod__c) || Init)
                {
                    if (!HasShowFilterSetting)
                    {
                        activities.AddRange(GetMCs(date));
                    }
                    else
                    {
                        var filteredMCs = new List<Model.SObject>();
                        foreach (var activity in GetMCs(date).Cast<Model.MMultiChannelActivity>().ToList())
                        {
                            // These records get no per-owner check: when owner filtering is on,
                            // every one of them is skipped.
                            if (_Settings.Model.FilterByOwner)
                            {
                                continue;
                            }

                            bool hasLines = activity.Children.ContainsKey("multichannel_activity_line__vr") && activity.Children["multichannel_activity_line__vr"] != null;
                            if (Init)
                            {
                                // The activity's own product gives a product-only candidate, and
                                // each line with a known product and detail group adds a "product
                                // | group" candidate.
                                if (!string.IsNullOrEmpty(activity?.product__v) && _productData.ContainsKey(activity.product__v))
                                {
                                    var product = _productData[activity.product__v];
                                    newFilters.Add(new VMProductFilterItem() { Product = product.id, Parent = Filter, Name = product.name__v });
                                }
                                if (hasLines)
                                {
                                    foreach (var line in activity.Children["multichannel_activity_line__vr"].Cast<Model.MMultiChannelActivityLine>().ToList())
                                    {
                                        if (line.product__v != null && _productData.ContainsKey(line.product__v) && line.detail_group__v != null && _productData.ContainsKey(line.detail_group__v))
                                        {
                                            newFilters.Add(new VMProductFilterItem() { Group = line.detail_group__v, Product = line.product__v, Parent = Filter, Name = string.Format("{0} | {1}", _productData[line.product__v].name__v, _productData[line.detail_group__v].name__v) });
                                        }
                                    }
                                }
                            }

                            if (_Settings.HasMC && _Settings.Model.zvod_Timeline_Engage_vod__c)
                            {
                                if (selectedFilters.Count > 0)
                                {
                                    // Starts as matched when a group-less filter names the
                                    // activity's own product; the lines can then add a match.
                                    // Without lines, the undefined item can also keep it.
                                    bool matched = selectedFilters.Any(x => string.IsNullOrEmpty(x.Group) && x.Product == activity.product__v);
                                    var lines = hasLines ? activity.Children["multichannel_activity_line__vr"].Cast<Model.MMultiChannelActivityLine>().ToList() : null;
                                    if (lines != null && lines.Count > 0)
                                    {
                                        foreach (var line in lines)
                                        {
                                            foreach (var filter in selectedFilters)
                                            {
                                                if (string.IsNullOrEmpty(filter.Group) ? filter.Product == line.product__v : (filter.Product == line.product__v && filter.Group == line.detail_group__v))
                                                {
                                                    matched = true;
                                                    break;
                                                }
                                            }
                                            if (matched)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else if (Filter.UndefinedFilter.IsSelected)
                                    {
                                        matched = true;
                                    }
                                    if (matched)
                                    {
                                        filteredMCs.Add(activity);
                                    }
                                }
                                else
                                {
                                    filteredMCs.Add(activity);
                                }
                            }
                        }
                        activities.AddRange(filteredMCs);
                    }
                }

                // Publications are included only when enabled in the layout, with no Init bypass,
                // and never add filter candidates.
                if (_Settings.HasPub && _Settings.Model.zvod_Timeline_Publication_vod__c)
                {
                    if (!HasShowFilterSetting)
                    {
                        activities.AddRange(GetPubs(date));
                    }
                    else
                    {
                        var filteredPubs = new List<Model.SObject>();
                        foreach (var publication in GetPubs(date).Cast<Model.MPublication>().ToList())
                        {
                            // Publications carry no product or owner check: with owner filtering
                            // on none are shown, otherwise all are shown unless a product is
                            // selected without the undefined item.
                            if (!_Settings.Model.FilterByOwner && (selectedFilters.Count <= 0 || Filter.UndefinedFilter.IsSelected))
                            {
                                filteredPubs.Add(publication);
                            }
                        }
                        activities.AddRange(filteredPubs);
                    }
                }

                // Trials follow the same rule as publications: none while owner filtering is on,
                // otherwise all unless a product filter excludes them.
                if (_Settings.HasTrial && _Settings.Model.zvod_Timeline_CT_vod__c)
                {
                    if (!HasShowFilterSetting)
                    {
                        activities.AddRange(GetTrials(date));
                    }
                    else
                    {
                        var filteredTrials = new List<Model.SObject>();
                        foreach (var trial in GetTrials(date).Cast<Model.MClinicalTrial>().ToList())
                        {
                            if (!_Settings.Model.FilterByOwner && (selectedFilters.Count <= 0 || Filter.UndefinedFilter.IsSelected))
                            {
                                filteredTrials.Add(trial);
                            }
                        }
                        activities.AddRange(filteredTrials);
                    }
                }

                // Cases are shown only while no product filter is active, and then only those
                // passing the owner check.
                if (_Settings.HasCases && _Settings.Model.zvod_Timeline_Cases_vod__c)
                {
                    if (!HasShowFilterSetting)
                    {
                        activities.AddRange(GetCases(date));
                    }
                    else if (!productFilterActive)
                    {
                        var filteredCases = new List<Model.SObject>();
                        foreach (var caseItem in GetCases(date).Cast<Model.MCase>().ToList())
                        {
                            if (!FilterObjectByOwner(caseItem, userId))
                            {
                                filteredCases.Add(caseItem);
                            }
                        }
                        activities.AddRange(filteredCases);
                    }
                }

                // Outbound target activities follow the same rule as cases.
                if (_Settings.HasOutboundTargetActivities && _Settings.Model.zvod_Timeline_OutboundAttempts_vod__c)
                {
                    if (!HasShowFilterSetting)
                    {
                        activities.AddRange(GetOutboundTargetActivities(date));
                    }
                    else if (!productFilterActive)
                    {
                        var filteredOutbound = new List<Model.SObject>();
                        foreach (var outbound in GetOutboundTargetActivities(date).ToList())
                        {
                            if (!FilterObjectByOwner(outbound, userId))
                            {
                                filteredOutbound.Add(outbound);
                            }
                        }
                        activities.AddRange(filteredOutbound);
                    }
                }

                // A month in _Dates that has no item yet gets one appended at the end, not
                // inserted by date as CreateNewExpander would do.
                var expander = _expanderItems.FirstOrDefault(x => x.MonthInfo == date);
                if (expander == null)
                {
                    _expanderItems.Add(new VMDetailsForMonth(date, activities, () => { this.PopulateTimelineItems(); }, this.Account));
                }
                else
                {
                    // Existing items receive the new list. CloseMissingActivities is only asked
                    // for on the final pass after a batch, not on the passes run as each month
                    // completes.
                    expander.PopulateActivities(activities, this.Account);
                    if (closeMissingActivities)
                    {
                        expander.CloseMissingActivities();
                    }
                }
            }

            // Rebuilds the filter list with the undefined item first and the candidates after it,
            // sorted by Name.
            if (Init)
            {
                var sortedFilters = newFilters.OrderBy(x => x.Name);
                var previousFilters = Filter.ActiveFilters.ToList();
                Filter.ActiveFilters.Clear();
                Filter.ActiveFilters.Add(Filter.UndefinedFilter);
                foreach (var filter in sortedFilters)
                {
                    // The undefined item is already in the list; this keeps it from being added
                    // twice.
                    if (ReferenceEquals(filter, Filter.UndefinedFilter))
                    {
                        continue;
                    }
                    // keep the existing item so its selection survives
                    var existing = previousFilters.FirstOrDefault(x => x.Equals(filter));
                    // Reusing an equal existing item keeps its IsSelected state, so a selection
                    // made before a month finishes loading survives the rebuild.
                    Filter.ActiveFilters.Add(existing ?? filter);
                }
                Filter.RaiseSelectAllChanged();
            }

            // Refreshes the flat list and notifies ShowFilter, whose value depends on the rebuilt
            // filter count.
            PopulateTimelineItems();
            RaisePropertyChanged("ShowFilter");
        }

        /// <summary>
        /// Computes the desired flat sequence and reconciles TimelineItems toward it in place, so
        /// the view receives individual changes rather than a full reset. Also passed to every
        /// month item as its callback, so expanding or collapsing a month reruns it.
        /// </summary>
        private void PopulateTimelineItems()
        {
            var items = new List<object>();
            foreach (var month in _expanderItems)
            {
                items.Add(month);
                // Collapsed months and months still loading contribute only their header.
                if (month.IsChecked && !month.LoadingData)
                {
                    foreach (var day in month.DayDetails)
                    {
                        items.Add(day);
                        foreach (var activity in day.DayActivities)
                        {
                            items.Add(activity);
                        }
                    }
                }
            }

            // Both load-more items are taken out so the reconciliation below sees only month, day
            // and activity entries; this method does not add them back.
            if (TimelineItems.Contains(_LoadFutureDates))
            {
                TimelineItems.Remove(_LoadFutureDates);
            }
            if (TimelineItems.Contains(_LoadPastDates))
            {
                TimelineItems.Remove(_LoadPastDates);
            }

            // Walks backward so removals do not shift indexes still to be visited.
            for (int i = TimelineItems.Count - 1; i > 0; i--)
            {
                if (!items.Contains(TimelineItems[i]))
                {
                    TimelineItems.RemoveAt(i);
                }
            }

            // Walks the desired order: past the end it appends; on a mismatch, it drops the
            // current occupant when the wanted item already sits elsewhere in the list, then
            // places the wanted item at this index.
            for (int i = 0; i < items.Count; i++)
            {
                if (i >= TimelineItems.Count)
                {
                    TimelineItems.Add(items[i]);
                }
                else if (TimelineItems[i] != items[i])
                {
                    if (TimelineItems.IndexOf(items[i]) > 0)
                    {
                        TimelineItems.RemoveAt(i);
                    }
                    if (i >= TimelineItems.Count)
                    {
                        TimelineItems.Add(items[i]);
                    }
                    else
                    {
                        TimelineItems.Insert(i, items[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the record should be hidden because it belongs to another user. Only
        /// active when the layout's FilterByOwner is set. Cases are judged by case_owner__v and
        /// other records by ownerid__v, each falling back to created_by__v; a record with neither
        /// field set is kept.
        /// </summary>
        private bool FilterObjectByOwner(SObject sobj, string ownerId)
        {
            if (_Settings.Model.FilterByOwner)
            {
                if (sobj is MCase)
                {
                    var _case = sobj as MCase;
                    if (!string.IsNullOrEmpty(_case.case_owner__v))
                    {
                        return (_case.case_owner__v != ownerId);
                    }
                    else
                    {
                        return (!string.IsNullOrEmpty(sobj.created_by__v) ? sobj.created_by__v != ownerId : false);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(sobj.ownerid__v))
                    {
                        return sobj.ownerid__v != ownerId;
                    }
                    else
                    {
                        return (!string.IsNullOrEmpty(sobj.created_by__v) ? sobj.created_by__v != ownerId : false);
                    }
                }
            }
            return false;
        }

        private void NavigateToOrder()
        {
            var navService = CommonServiceLocator.ServiceLocator.Current.GetInstance<Service.INavigationService>();
            var dict = this.Account.GetNewOrderParameters();
            object typeObj = null;
            string type = null;
            if (dict.TryGetValue("object_type__v", out typeObj))
            {
                type = typeObj as string;
            }
            var viewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "order__v", type, SeltaVo.Metadata.eObjectState.New, dict);
            navService.Navigate("order__v", viewModel);
        }

        private void NavigateToIM()
        {
            var navService = CommonServiceLocator.ServiceLocator.Current.GetInstance<Service.INavigationService>();
            var dict = this.Account.GetNewIMParameters();
            object typeObj = null;
            string type = null;
            if (dict.TryGetValue("object_type__v", out typeObj))
            {
                type = typeObj as string;
            }
            navService.Navigate("inventory_monitoring__v", CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "inventory_monitoring__v", type, SeltaVo.Metadata.eObjectState.New, dict));
        }

        private void NavigateToContract()
        {
            var accountLookup = new View.Controls.Lookup(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("SELECT_CONTRACT_TEMPLATE", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CONTRACTS, "Select Contract Template"), "contract__v", true);
            accountLookup.SearchCompleted += accountLookup_SearchCompleted;
            accountLookup.VMLinkLabel = new VMLinkLabel("contract__v", this.AccountId, null, null);
            accountLookup.open();
        }

        private void accountLookup_SearchCompleted(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var item = e.AddedItems[0] as GenericObjectSummary;
                if (item != null)
                {
                    var dict = new Dictionary<string, object>();
                    dict.Add("SObjName", "contract__v");

                    var refs = new Dictionary<string, Model.SObject>();
                    dict.Add("account__v", this.Account.id);
                    refs.Add("account__vr", this.Account);
                    dict.Add("References", refs);

                    var type = item.Column5.DisplayString;
                    dict.Add("ContractId", item.Id);

                    var viewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(item.Id, "contract__v", type, SeltaVo.Metadata.eObjectState.New, dict);
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<Service.INavigationService>().Navigate("contract__v", viewModel);
                }
            }
            if (sender != null && sender is View.Controls.Lookup)
            {
                ((View.Controls.Lookup)sender).SearchCompleted -= accountLookup_SearchCompleted;
            }
        }

        #region Timeline

        /// <summary>
        /// Returns the cached list itself, so callers share it. A month never loaded yields a new
        /// empty list that is not stored.
        /// </summary>
        private List<Model.SObject> GetCalls(DateTime date)
        {
            if (_CallCache.ContainsKey(date))
            {
                return _CallCache[date];
            }
            // empty datalist
            return new List<Model.SObject>();
        }

        /// <summary>
        /// Queries call2__v records for one month with their call2_detail__vr children and stores
        /// them in _CallCache. A month already present returns its cached list without querying.
        /// </summary>
        private List<Model.SObject> LoadCalls(DateTime date)
        {
            if (_CallCache.ContainsKey(date))
            {
                return _CallCache[date];
            }

            //do not fetch anything unless there is call_date__v or call_datetime__v on call2__v object
            string callObjName = "call2__v";
            // The describe result decides which date fields exist; with neither, an empty list is
            // cached so the describe lookup is not repeated for that month.
            var objectDef = _metadataProvider.GetDescribeObjectResult(callObjName, null);
            bool callDatetimeFieldExists = objectDef.Fields.Any(x => x.Name == "call_datetime__v");
            bool callDateFieldExists = objectDef.Fields.Any(x => x.Name == "call_date__v");
            if (!callDateFieldExists && !callDatetimeFieldExists)
            {
                _CallCache[date] = new List<Model.SObject>();
                return _CallCache[date];
            }

            //call
            var _callds = Repository.DataServiceFactory.GetInstance();
            _callds.ObjectName = callObjName;
            var callDataFields = new HashSet<string>() { "call2_status__v", "name__v", "address__v", "call_type__v", "detailed_products__v", "attendee_list__v", "attendees__v", "account__v", "ownerid__v", "object_type__v", "created_by__v", "cobrowse_url_presenter__v", "cobrowse_presentation__v" , "parent_call__v", "add_detail__v" };

            // Each date field is selected only when it exists, since selecting a missing field
            // would not match the object's describe.
            if (callDateFieldExists)
                callDataFields.Add("call_date__v");

            if (callDatetimeFieldExists)
                callDataFields.Add("call_datetime__v");

            _callds.SelectFields = callDataFields;

            //date range field is call_datetime__v only in case it present in call object
            //call_date__v allows very confusing time zones processing on mobaile side
            //do not use it if not needed

            string startDateCondition = Localization.LocalizationUtils.convertDatetimeToDB(date.ToString(SeltaVo.Localization.LocalizationUtils.TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture));
            // The end bound is one millisecond before the next month begins, so for a month M the
            // range ends at the last instant of M's final day, and the date-only bound below is
            // formatted from that same instant.
            string endDateCondition = Localization.LocalizationUtils.convertDatetimeToDB(date.AddMonths(1).AddMilliseconds(-1).ToString(SeltaVo.Localization.LocalizationUtils.TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture));

            var dateOnly_startDateCondition = date.ToString(Localization.LocalizationUtils.DBDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
            var dateOnly_endDateCondition = date.AddMonths(1).AddMilliseconds(-1).ToString(Localization.LocalizationUtils.DBDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);

            string clause = "account__v = ? AND ";

            var parms = new List<object>() { _AccountId };

            //add previous account id to fetch everything attached to the account during engage tracking
            if (!string.IsNullOrEmpty(this.Account?.mobile_id__v))
            {
                // With a mobile id, both account ids are bound, in the order of the two
                // placeholders.
                clause = "(account__v = ? OR account__v = ?) AND ";
                parms.Add(this.Account.mobile_id__v);
            }
            //is call have datetime and date, go in loose match
            //if call have only datetim or only date - static condition
            if (callDatetimeFieldExists && callDateFieldExists)
            {
                // With both fields, a call matches on call_datetime__v when it has one and falls
                // back to call_date__v only when the datetime is null or empty; the four bound
                // values follow that placeholder order.
                clause += "((call_datetime__v >= ? and call_datetime__v <= ?) OR ((call_datetime__v IS NULL OR call_datetime__v = '') AND (call_date__v >= ? AND call_date__v <= ?)))";
                parms.AddRange(new List<object>() { startDateCondition, endDateCondition, dateOnly_startDateCondition, dateOnly_endDateCondition });
            }
            else if (callDatetimeFieldExists)
            {
                clause += "(call_datetime__v >= ? and call_datetime__v <= ?)";
                parms.AddRange(new List<object>() { startDateCondition, endDateCondition });
            }
            else 
            {
                clause += "(call_date__v >= ? AND call_date__v <= ?)";
                parms.AddRange(new List<object>() { dateOnly_startDateCondition, dateOnly_endDateCondition });
            }
            _callds.SetBindVariables(parms);
            _callds.WhereClause = clause;

            var _cds = Repository.DataServiceFactory.GetInstance();
            _cds.ObjectName = "call2_detail__v";
            _cds.SelectFields = new HashSet<string>() { "id", "name__v", "type__v", "product__v", "detail_priority__v" };
            // detail_group__v is selected only when detail groups are enabled; otherwise the call
            // pairs built in SettingsChange carry no group.
            if (_metadataProvider.IsDetailGroupEnabled())
            {
                _cds.SelectFields.Add("detail_group__v");
            }

            _callds.AddChild("call2_detail__vr", _cds);
            _callds.Execute();
            // Results are materialized into a list so the cache holds a stable snapshot rather
            // than a deferred query.
            _CallCache[date] = _callds.GetSObjects().ToList();
            return _CallCache[date];
        }

        private List<Model.SObject> GetSentEmails(DateTime date)
        {
            if (_SendEmailsCache.ContainsKey(date))
            {
                return _SendEmailsCache[date];
            }
            // empty datalist
            return new List<Model.SObject>();
        }

        /// <summary>
        /// Queries sent_email__v records for one month into _SendEmailsCache, skipping records of
        /// the email receipt object type.
        /// </summary>
        private List<Model.SObject> LoadSentEmails(DateTime date)
        {
            if (_SendEmailsCache.ContainsKey(date))
            {
                return _SendEmailsCache[date];
            }

            // exclude email receipt records
            var sdsObjTypeObjds = Repository.DataServiceFactory.GetInstance();
            // Finds the id of the active email_receipt__v object type so it can be excluded
            // through object_type__v <> ?.
            sdsObjTypeObjds.ObjectName = "object_type__v";
            sdsObjTypeObjds.SelectFields = new HashSet<string>() { "id" };
            sdsObjTypeObjds.WhereClause = "status__v = 'active__v' AND object_name__v = 'sent_email__v' AND api_name__v = 'email_receipt__v'";
            sdsObjTypeObjds.Execute();
            var objType = sdsObjTypeObjds.GetSObjects().FirstOrDefault();
            string emailObjType = string.Empty;
            if (objType != null)
            {
                emailObjType = objType.id;
            }

            //get data	            
            var sds = Repository.DataServiceFactory.GetInstance();
            sds.ObjectName = "sent_email__v";
            var sentEmailFields = new HashSet<string>() { "email_sent_date__v", "approved_email_template__v", "product__v", "account_email__v", "sent_email_status__v", "ownerid__v", "created_by__v", "object_type__v", "parent_email__v", "created_date__v", "product_display__v", "email_config_values__v", "email_fragments__v", "detail_group__v" };

            sds.SelectFields = sentEmailFields;

            string startDateCondition = Localization.LocalizationUtils.convertDatetimeToDB(date.ToString(SeltaVo.Localization.LocalizationUtils.TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture));
            string endDateCondition = Localization.LocalizationUtils.convertDatetimeToDB(date.AddMonths(1).AddMilliseconds(-1).ToString(SeltaVo.Localization.LocalizationUtils.TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture));
            if (string.IsNullOrEmpty(this.Account?.mobile_id__v))
            {
                // A record matches by email_sent_date__v within the month, or, when its status is
                // Group_vod, by created_date__v instead. The same start and end values are bound
                // twice, once for each range.
                sds.WhereClause = "account__v = ? AND object_type__v <> ? AND ((email_sent_date__v >= ? AND email_sent_date__v <= ?) OR (sent_email_status__v = 'Group_vod' AND (created_date__v >= ? AND created_date__v <= ?)))";
                sds.SetBindVariables(new List<object>() { _AccountId, emailObjType, startDateCondition, endDateCondition, startDateCondition, endDateCondition });
            }
            else
            {
                sds.WhereClause = "(account__v = ? OR account__v = ?) AND object_type__v <> ? AND ((email_sent_date__v >= ? AND email_sent_date__v <= ?) OR (sent_email_status__v = 'Group_vod' AND (created_date__v >= ? AND created_date__v <= ?)))";
                sds.SetBindVariables(new List<object>() { _AccountId, this.Account.mobile_id__v, emailObjType, startDateCondition, endDateCondition, startDateCondition, endDateCondition });
            }
            sds.Execute();
            _SendEmailsCache[date] = sds.GetSObjects().ToList();
            return _SendEmailsCache[date];
        }

        private List<Model.SObject> GetMIs(DateTime date)
        {
            if (_MICache.ContainsKey(date))
            {
                return _MICache[date];
            }
            // empty datalist
            return new List<Model.SObject>();
        }

        /// <summary>
        /// Queries medical_inquiry__v records created within the month for the account, or for
        /// either account id when a mobile id exists.
        /// </summary>
        private List<Model.SObject> LoadMIs(DateTime date)
        {
            if (_MICache.ContainsKey(date))
            {
                return _MICache[date];
            }

            var sds = Repository.DataServiceFactory.GetInstance();
            sds.ObjectName = "medical_inquiry__v";
            var miDataFields = new HashSet<string>() { "created_date__v", "product__v", "address_line_1__v", "address_line_2__v", "city__v", "state_province__v", "zip__v", "country__v", "email__v", "fax_number__v", "phone_number__v", "ownerid__v", "medical_inquiry_status__v", "created_by__v", "object_type__v" };

            sds.SelectFields = miDataFields;

            string startDateCondition = Localization.LocalizationUtils.convertDatetimeToDB(date.ToString(SeltaVo.Localization.LocalizationUtils.TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture));
            string endDateCondition = Localization.LocalizationUtils.convertDatetimeToDB(date.AddMonths(1).AddMilliseconds(-1).ToString(SeltaVo.Localization.LocalizationUtils.TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture));
            if (string.IsNullOrEmpty(this.Account?.mobile_id__v))
            {
                sds.WhereClause = "account__v = ? AND (created_date__v >= ? AND created_date__v <= ?)";
                sds.SetBindVariables(new List<object>() { _AccountId, startDateCondition, endDateCondition });
            }
            else
            {
                sds.WhereClause = "(account__v = ? OR account__v = ?) AND (created_date__v >= ? AND created_date__v <= ?)";
                sds.SetBindVariables(new List<object>() { _AccountId, this.Account.mobile_id__v, startDateCondition, endDateCondition });
            }
            sds.Execute();
            _MICache[date] = sds.GetSObjects().ToList();
            return _MICache[date];
        }

        private List<Model.SObject> GetMEs(DateTime date)
        {
            if (_MECache.ContainsKey(date))
            {
                return _MECache[date];
            }
            // empty datalist
            return new List<Model.SObject>();
        }

        /// <summary>
        /// Finds medical events linked to the account in two ways, as an attendee or as the event's
        /// own account, then loads those events by id and keeps the ones dated within the month.
        /// Both id queries run again for every month; only the final date check differs.
        /// </summary>
        private List<Model.SObject> LoadMEs(DateTime date)
        {
            if (_MECache.ContainsKey(date))
            {
                return _MECache[date];
            }

            HashSet<string> meIds = new HashSet<string>();

            // load list of MEs from event attendee object
            var sdsa = Repository.DataServiceFactory.GetInstance();
            sdsa.ObjectName = "event_attendee__v";
            sdsa.SelectFields = new HashSet<string>() { "medical_event__v" };
            if (string.IsNullOrEmpty(this.Account?.mobile_id__v))
            {

                sdsa.WhereClause = "account__v = ?";
                sdsa.SetBindVariables(new List<object>() { _AccountId });
            }
            else
            {
                sdsa.WhereClause = "(account__v = ? OR account__v = ?)";
                sdsa.SetBindVariables(new List<object>() { _AccountId, this.Account.mobile_id__v });

            }
            sdsa.Execute();
            // The foreach cast requires every returned record to be an MEventAttendee.
            foreach (Model.MEventAttendee item in sdsa.GetSObjects().ToList())
            {
                if (!string.IsNullOrEmpty(item.medical_event__v))
                {
                    meIds.Add(item.medical_event__v);
                }
            }

            // load list of MEs from medical event object
            var smeds = Repository.DataServiceFactory.GetInstance();
            smeds.ObjectName = "medical_event__v";
            smeds.SelectFields = new HashSet<string>() { "id" };
            if (string.IsNullOrEmpty(this.Account?.mobile_id__v))
            {
                smeds.WhereClause = "account__v = ?";
                smeds.SetBindVariables(new List<object>() { _AccountId });
            }
            else
            {
                smeds.WhereClause = "(account__v = ? OR account__v = ?)";
                smeds.SetBindVariables(new List<object>() { _AccountId, this.Account.mobile_id__v });
            }

            smeds.Execute();
            foreach (Model.SObject item in smeds.GetSObjects().ToList())
            {
                meIds.Add(item.id);
            }

            var sds = Repository.DataServiceFactory.GetInstance();
            sds.ObjectName = "medical_event__v";

            var meeDataFields = new HashSet<string>()
                {
                    "name__v", "start_date__v", "start_time__v", "end_date__v", "end_time__v", "ownerid__v",
                    "location__v", "account__v", "address__v", "created_by__v", "object_type__v",
                    "primary_product__v", "secondary_product__v", "status__v"
                };

            sds.SelectFields = meeDataFields;

            string whereClause;
            // When medical_event__v defines the mobile id field and some collected ids are longer
            // than 20 characters, those longer ids are also matched against that field.
            if(_metadataProvider.GetFieldDefn("medical_event__v", Model.SObject.kMobileId, true) != null)
            {
                var hasLongIds = meIds.Any(x => x != null && x.Length > 20);
                if(hasLongIds)
                {
                    var idClause = StringUtils.ToCommaSeperated(meIds);
                    var mobileIdClause = StringUtils.ToCommaSeperated(meIds.Where(x => x != null && x.Length > 20));
                    whereClause = $"id IN {idClause} OR {Model.SObject.kMobileId} IN {mobileIdClause}";
                }
                else
                {
                    whereClause = $"id IN {StringUtils.ToCommaSeperated(meIds)}";
                }
                
            }
            else
            {
                whereClause = $"id IN {StringUtils.ToCommaSeperated(meIds)}";
            }
            
            sds.WhereClause = whereClause;
            sds.Execute();
            // The id query has no date condition, so the month range is applied in code by
            // FilterMEItems.
            _MECache[date] = FilterMEItems(sds.GetSObjects().ToList(), date, date.AddMonths(1).AddMilliseconds(-1));
            return _MECache[date];
        }

        /// <summary>
        /// Keeps medical events whose chosen date falls between startDate and endDate inclusive;
        /// records of any other type are dropped, and a null list gives an empty one.
        /// </summary>
        private List<Model.SObject> FilterMEItems(IList<Model.SObject> items, DateTime startDate, DateTime endDate)
        {
            List<Model.SObject> filteredItems = new List<Model.SObject>();
            if (items != null)
            {
                foreach (Model.SObject item in items)
                {
                    if (item is Model.MMedicalEvent)
                    {
                        Model.MMedicalEvent me = item as Model.MMedicalEvent;
                        DateTime dt = default(DateTime);
                        // The first set value is used, in the order start_time__v, start_date__v,
                        // end_time__v, end_date__v.
                        if (me.start_time__v != null)
                        {
                            dt = me.start_time__v.Value;
                        }
                        else if (me.start_date__v != null)
                        {
                            dt = me.start_date__v.Value;
                        }
                        else if (me.end_time__v != null)
                        {
                            dt = me.end_time__v.Value;
                        }
                        else if (me.end_date__v != null)
                        {
                            dt = me.end_date__v.Value;
                        }
                        // With none of the four set, dt stays default(DateTime), which lies before
                        // any month start, so the event is excluded.
                        if (dt >= startDate && dt <= endDate)
                        {
                            filteredItems.Add(me);
                        }
                    }
                }
            }
            return filteredItems;
        }

        private List<Model.SObject> GetEvents(DateTime date)
        {
            if (_EventCache.ContainsKey(date))
            {
                return _EventCache[date];
            }
            // empty datalist
            return new List<Model.SObject>();
        }

        private List<Model.SObject> GetOrders(DateTime date)
        {
            if (_OrderCache.ContainsKey(date))
            {
                return _OrderCache[date];
            }
            // empty datalist
            return new List<Model.SObject>();
        }

        /// <summary>
        /// Queries order__v records whose order_date__v falls in the month, with their lines and
        /// each line's product, so SettingsChange can filter by parent product.
        /// </summary>
        private List<Model.SObject> LoadOrders(DateTime date)
        {
            if (_OrderCache.ContainsKey(date))
            {
                return _OrderCache[date];
            }

            var sdsOrder = Repository.DataServiceFactory.GetInstance();
            sdsOrder.ObjectName = "order__v";
            var orderFields = new HashSet<string>()
                { "account__v", "order_date__v", "name__v", "ship_to_address__v", "ownerid__v", "order_total_quantity__v", "order_list_amount__v", "order_total_discount__v", "order_net_amount__v", "order_status__v", "created_by__v","local_currency__sys", "lock__v" };

            sdsOrder.SelectFields = orderFields;

            // order_date__v is compared against date-only strings, unlike the datetime bounds used
            // for calls and emails.
            string startDateCondition = date.ToString(Localization.LocalizationUtils.DBDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
            string endDateCondition = date.AddMonths(1).AddMilliseconds(-1).ToString(Localization.LocalizationUtils.DBDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(this.Account?.mobile_id__v))
            {
                sdsOrder.WhereClause = "account__v = ? AND (order_date__v >= ? AND order_date__v <= ?)";
                sdsOrder.SetBindVariables(new List<object>() { _AccountId, startDateCondition, endDateCondition });
            }
            else
            {
                sdsOrder.WhereClause = "(account__v = ? OR account__v = ?) AND (order_date__v >= ? AND order_date__v <= ?)";
                sdsOrder.SetBindVariables(new List<object>() { _AccountId, this.Account.mobile_id__v, startDateCondition, endDateCondition });
            }
            var sdsOrderLine = Repository.DataServiceFactory.GetInstance();
            sdsOrderLine.ObjectName = "order_line__v";
            sdsOrderLine.SelectFields = new HashSet<string>() { "id", "name__v", "product__v" };

            var sdsProduct = Repository.DataServiceFactory.GetInstance();
            sdsProduct.ObjectName = "product__v";
            sdsProduct.SelectFields = new HashSet<string>() { "id", "name__v", "parent_product__v" };
            // The product parent on each line provides parent_product__v, which both candidate
            // building and matching rely on.
            sdsOrderLine.AddParent("product__vr", sdsProduct);
            sdsOrder.AddChild("order_lines__vr", sdsOrderLine);
            sdsOrder.Execute();
            _OrderCache[date] = sdsOrder.GetSObjects().ToList();
            return _OrderCache[date];
        }

        private List<Model.SObject> GetIMs(DateTime date)
        {
            if (_IMCache.ContainsKey(date))
            {
                return _IMCache[date];
            }
            // empty datalist
            return new List<Model.SObject>();
        }

        /// <summary>
        /// Queries inventory_monitoring__v records for the month with their lines and line
        /// products. The where clause is assembled in steps so it and the bound values stay in the
        /// same order.
        /// </summary>
        private List<Model.SObject> LoadIMs(DateTime date)
        {
            if (_IMCache.ContainsKey(date))
            {
                return _IMCache[date];
            }

            var sdsIM = Repository.DataServiceFactory.GetInstance();
            sdsIM.ObjectName = "inventory_monitoring__v";
            var imDataFields = new HashSet<string>() { "datetime__v", "inventory_monitoring_date__v", "ownerid__v", "name__v", "inventory_monitoring_status__v", "created_by__v", "object_type__v", "created_date__v" };

            sdsIM.SelectFields = imDataFields;

            string startDateCondition = Localization.LocalizationUtils.convertDatetimeToDB(date.ToString(SeltaVo.Localization.LocalizationUtils.TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture));
            string endDateCondition = Localization.LocalizationUtils.convertDatetimeToDB(date.AddMonths(1).AddMilliseconds(-1).ToString(SeltaVo.Localization.LocalizationUtils.TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture));
            string whereClause = "account__v = ?";
            List<object> severalParameters = new List<object>() { _AccountId };
            if (!string.IsNullOrEmpty(this.Account?.mobile_id__v))
            {
                whereClause = "(account__v = ? OR account__v = ?) ";
                severalParameters.Add(this.Account.mobile_id__v);
            }

            // When the parent id field exists, only records without a parent are taken.
            if(_metadataProvider.GetFieldDefn("inventory_monitoring__v","parent_inventory_monitoring_id__v", true) != null)
            {
                whereClause += " AND (parent_inventory_monitoring_id__v = '' OR parent_inventory_monitoring_id__v IS NULL)";
            }

            var dateTimeField = _metadataProvider.GetFieldDefn("inventory_monitoring__v", "datetime__v", true);
            var imDateFieldtExists = _metadataProvider.DoesFieldExist("inventory_monitoring__v", "inventory_monitoring_date__v");
            // With datetime__v present, the first range matches on inventory_monitoring_date__v
            // and falls back to datetime__v when that date is empty; without
            // inventory_monitoring_date__v, it matches on datetime__v and falls back to
            // created_date__v. Both forms bind the same start and end pair twice.
            if (dateTimeField != null)
            {
                whereClause += imDateFieldtExists
                    ?
                    " AND ((inventory_monitoring_date__v >= ? AND inventory_monitoring_date__v <=?) OR(inventory_monitoring_date__v = '' AND datetime__v >= ? AND datetime__v <= ?))"
                    :
                    " AND ((datetime__v >= ? AND datetime__v <= ?) OR ((datetime__v = '' OR datetime__v IS NULL) AND (created_date__v >= ? AND created_date__v <= ?)))";

                sdsIM.WhereClause = whereClause;
                severalParameters.AddRange(new List<object>() { startDateCondition, endDateCondition, startDateCondition, endDateCondition });
            }
            else
            {
                whereClause += imDateFieldtExists
                    ?
                    " AND (inventory_monitoring_date__v >= ? AND inventory_monitoring_date__v <=?)"
                    :
                    " AND (created_date__v >= ? AND created_date__v <=?)";
                sdsIM.WhereClause = whereClause;
                severalParameters.AddRange(new List<object>() { startDateCondition, endDateCondition });
            }
            sdsIM.SetBindVariables(severalParameters);

            var imLineDs = Repository.DataServiceFactory.GetInstance();
            imLineDs.ObjectName = "inventory_monitoring_line__v";
            imLineDs.SelectFields = new HashSet<string>() { "id", "name__v", "product__v" };

            var sdsProduct = Repository.DataServiceFactory.GetInstance();
            sdsProduct.ObjectName = "product__v";
            sdsProduct.SelectFields = new HashSet<string>() { "id", "name__v", "parent_product__v" };
            imLineDs.AddParent("product__vr", sdsProduct);
            sdsIM.AddChild("inventory_monitoring_lines__vr", imLineDs);
            sdsIM.Execute();
            _IMCache[date] = sdsIM.GetSObjects().ToList();
            return _IMCache[date];
        }

        private List<Model.SObject> GetMCs(DateTime date)
        {
            if (_MCCache.ContainsKey(date))
            {
                return _MCCache[date];
            }
            // empty datalist
            return new List<Model.SObject>();
        }

        /// <summary>
        /// Queries multichannel_activity__v records starting within the month, with their lines,
        /// excluding the cobrowse__v object type.
        /// </summary>
        private List<Model.SObject> LoadMCs(DateTime date)
        {
            if (_MCCache.ContainsKey(date))
            {
                return _MCCache[date];
            }

            //exclude Cobrowse MCs
            var engageObjType = _metadataProvider.GetObjectTypeByApiName("cobrowse__v", "multichannel_activity__v");
            string cobrowseObjType = string.Empty;
            // The cobrowse type id is only used when that object type exists and is active.
            if (engageObjType?.Active == true)
            {
                cobrowseObjType = engageObjType.Id;
            }
            var sds = Repository.DataServiceFactory.GetInstance();
            sds.ObjectName = "multichannel_activity__v";
            var mcDataFields = new HashSet<string>() { "object_type__v", "site__v", "start_datetime__v", "product__v", "color__v", "icon__v", "url__v" };

            sds.SelectFields = mcDataFields;

            string startDateCondition = Localization.LocalizationUtils.convertDatetimeToDB(date.ToString(SeltaVo.Localization.LocalizationUtils.TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture));
            string endDateCondition = Localization.LocalizationUtils.convertDatetimeToDB(date.AddMonths(1).AddMilliseconds(-1).ToString(SeltaVo.Localization.LocalizationUtils.TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture));
            if (string.IsNullOrEmpty(this.Account?.mobile_id__v))
            {
                sds.WhereClause = "account__v = ? AND object_type__v <> ? AND (start_datetime__v >= ? AND start_datetime__v <= ?)";
                sds.SetBindVariables(new List<object>() { _AccountId, cobrowseObjType, startDateCondition, endDateCondition });
            }
            else
            {
                sds.WhereClause = "(account__v = ? OR account__v = ?) AND object_type__v <> ? AND (start_datetime__v >= ? AND start_datetime__v <= ?)";
                sds.SetBindVariables(new List<object>() { _AccountId, this.Account.mobile_id__v, cobrowseObjType, startDateCondition, endDateCondition });
            }
            var mcds = Repository.DataServiceFactory.GetInstance();
            mcds.ObjectName = "multichannel_activity_line__v";
            mcds.SelectFields = new HashSet<string>() { "id", "name__v", "product__v", "detail_group__v" };
            sds.AddChild("multichannel_activity_line__vr", mcds);
            sds.Execute();
            _MCCache[date] = sds.GetSObjects().ToList();
            return _MCCache[date];
        }

        private List<Model.SObject> GetPubs(DateTime date)
        {
            if (_PubCache.ContainsKey(date))
            {
                return _PubCache[date];
            }
            // empty datalist
            return new List<Model.SObject>();
        }

        /// <summary>
        /// Publications are not tied to the account directly: all publications dated within the
        /// month are queried first, then kept only if a stakeholder_publication__v row links them
        /// to the account.
        /// </summary>
        private List<Model.SObject> LoadPubs(DateTime date)
        {
            if (_PubCache.ContainsKey(date))
            {
                return _PubCache[date];
            }

            var sds = Repository.DataServiceFactory.GetInstance();
            sds.ObjectName = "publication__v";
            var pubDataFields = new HashSet<string>() { "date__v", "account__v", "publication_type__v", "pubmed_id_name__v", "pubmed_url__v", "object_type__v", "title__v" };

            sds.SelectFields = pubDataFields;

            string startDateCondition = date.ToString(Localization.LocalizationUtils.DBDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
            string endDateCondition = date.AddMonths(1).AddMilliseconds(-1).ToString(Localization.LocalizationUtils.DBDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
            // This query has no account condition; the account is applied in the stakeholder query
            // below.
            var whereClause = "(date__v >= ? AND date__v <= ?)";

            sds.WhereClause = whereClause;
            sds.SetBindVariables(new List<object>() { startDateCondition, endDateCondition });
            sds.Execute();

            var pubs = sds.GetSObjects().ToList();

            // With no publications in the month the empty result is cached directly and the
            // stakeholder query is skipped.
            if (pubs.Count > 0)
            {
                var pubIds = pubs.Select(x => x.id).ToList();
                var sdsStakeholder = Repository.DataServiceFactory.GetInstance();
                sdsStakeholder.ObjectName = "stakeholder_publication__v";

                var peopleDataFields = new HashSet<string>() { "publication_id__v" };

                sdsStakeholder.SelectFields = peopleDataFields;
                if (string.IsNullOrEmpty(this.Account?.mobile_id__v))
                {
                    sdsStakeholder.WhereClause = $"account_id__v = ? AND publication_id__v in {StringUtils.ToCommaSeperated(pubIds)}";
                    sdsStakeholder.SetBindVariables(new List<object>() { _AccountId });
                }
                else
                {
                    sdsStakeholder.WhereClause = $" (account_id__v = ? OR account_id__v = ?) AND publication_id__v in {Tortenex.CrmDesktop.Common.Utilities.StringUtils.ToCommaSeperated(pubIds)}";
                    sdsStakeholder.SetBindVariables(new List<object>() { _AccountId, this.Account.mobile_id__v });
                }
                sdsStakeholder.Execute();
                var stakeholderPubs = sdsStakeholder.GetSObjects().Cast<Model.MStakeHolderPublication>().ToList();
                // No link for this account means none of the month's publications belong to it.
                if (stakeholderPubs.Count == 0)
                {
                    _PubCache[date] = new List<Model.SObject>();
                }
                else
                {
                    //Publication objects are confirmed to be the joined between account__v and human_care_professional__v via stakeholder_publication__v object relationship = filter them in code
                    var foundIds = stakeholderPubs.Select(x => x.publication_id__v);
                    // Keeps publications whose id appears among the linked publication ids.
                    var myPubs = pubs.Where(x => foundIds.Contains(x.id)).ToList();
                    _PubCache[date] = myPubs;
                }
            }
            else
            {
                _PubCache[date] = pubs;
            }
            return _PubCache[date];
        }

        /// <summary>
        /// Unlike the other Get* methods, this one queries on a cache miss and caches the result,
        /// so it also acts as the loader. It matches date__v within the month against date-only
        /// bounds.
        /// </summary>
        private List<Model.SObject> GetTrials(DateTime date)
        {
            if (_TrialCache.ContainsKey(date))
            {
                return _TrialCache[date];
            }
          
            //get data	            
            var sds = Repository.DataServiceFactory.GetInstance();
            sds.ObjectName = "clinical_trial__v";
            var trialDataFields = new HashSet<string>() 
            { 
                "date__v", "account__v", "phase__v", "role__v", "status__v", "clinical_trial_status__v", "name__v", "object_type__v" };

            sds.SelectFields = trialDataFields;
            string startDateCondition = date.ToString(Localization.LocalizationUtils.DBDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
            string endDateCondition = date.AddMonths(1).AddMilliseconds(-1).ToString(Localization.LocalizationUtils.DBDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(this.Account?.mobile_id__v))
            {
                sds.WhereClause = "account__v = ? AND (date__v >= ? AND date__v <= ?)";
                sds.SetBindVariables(new List<object>() { _AccountId, startDateCondition, endDateCondition });
            }
            else
            {
                sds.WhereClause = "(account__v = ? OR account__v = ?) AND (date__v >= ? AND date__v <= ?)";
                sds.SetBindVariables(new List<object>() { _AccountId, this.Account.mobile_id__v, startDateCondition, endDateCondition });
            }
            sds.Execute();
            _TrialCache[date] = sds.GetSObjects().ToList();
            return _TrialCache[date];
        }

        /// <summary>
        /// Returns the cached case list for the month, or a new empty list that is not stored.
        /// </summary>
        private List<Model.SObject> GetCases(System.DateTime date)
        {
            if (_caseCache.TryGetValue(date, out var cases))
            {
                return cases;
            }
            if (_caseCache.ContainsKey(date))
            {
                return _caseCache[date];
            }
            // empty datalist
            return new List<Model.SObject>();
        }

        /// <summary>
        /// Queries case__v records created within the month for the account or its mobile id.
        /// </summary>
        private List<Model.SObject> LoadCases(System.DateTime date)
        {
            if (_caseCache.TryGetValue(date, out var cases))
            {
                return cases;
            }

            //account field doesn't exist in S2
            if (!_metadataProvider.DoesFieldExist("case__v", "created_date__v") || !_metadataProvider.DoesFieldExist("case__v", "account__v"))
            {
                // Caching an empty list keeps later calls for the month from checking field
                // existence again.
                _caseCache[date] = new List<Model.SObject>();
                return _caseCache[date];
            }

            var caseDs = Repository.DataServiceFactory.GetInstance();
            caseDs.ObjectName = "case__v";
            var caseDataFields = new HashSet<string>()
                {
                    "created_date__v", "account__v", "case_subject__v", "case_owner__v", "stage__sys", "is_escalated__v", "ownerid__v", "created_by__v", "object_type__v", "state__v"
                };

            caseDs.SelectFields = caseDataFields;
            string startDateCondition = Localization.LocalizationUtils.convertDatetimeToDB(date.ToString(SeltaVo.Localization.LocalizationUtils.TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture));
            string endDateCondition = Localization.LocalizationUtils.convertDatetimeToDB(date.AddMonths(1).AddMilliseconds(-1).ToString(SeltaVo.Localization.LocalizationUtils.TODBDATETIMEFORMAT, System.Globalization.CultureInfo.InvariantCulture));
            if (string.IsNullOrEmpty(this.Account?.mobile_id__v))
            {
                caseDs.WhereClause = "account__v = ? AND (created_date__v >= ? AND created_date__v <= ?)";
                caseDs.SetBindVariables(new List<object>() { _AccountId, startDateCondition, endDateCondition });
            }
            else
            {
                caseDs.WhereClause = "(account__v = ? OR account__v = ?) AND (created_date__v >= ? AND created_date__v <= ?)";
                caseDs.SetBindVariables(new List<object>() { _AccountId, this.Account.mobile_id__v, startDateCondition, endDateCondition });
            }
            caseDs.Execute();
            _caseCache[date] = caseDs.GetSObjects().ToList();
            return _caseCache[date];
        }

        /// <summary>
        /// Returns the cached list for the month or a new empty list that is not stored.
        /// </summary>
        private List<Model.SObject> GetOutboundTargetActivities(DateTime date)
        {
            if (_outboundTargetActivitiesCache.TryGetValue(date, out var outboundTargets))
            {
                return outboundTargets;
            }

            return new List<Model.SObject>();
        }

        private List<Model.SObject> LoadOutboundTargetActivities(DateTime date)
        {
            if (_outboundTargetActivitiesCache.TryGetValue(date, out var outboundTargets))
            {
                return outboundTargets;
            }

            // The repository receives the account id and the month's first instant and last
            // millisecond; only _AccountId is passed, not the mobile id.
            var atts = Repository.RepoOutboundTargetActivities.GetOutboundTargetActivities(_AccountId, date, date.AddMonths(1).AddMilliseconds(-1));

            _outboundTargetActivitiesCache[date] = atts;
            return _outboundTargetActivitiesCache[date];
        }

        #endregion
    }
}
