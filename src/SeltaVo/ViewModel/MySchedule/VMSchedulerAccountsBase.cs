using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using SQLite;
using System.Text;
using System.Threading.Tasks;
using CommonServiceLocator;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.Localization;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Controls.Scheduler;
using SeltaVo.View.Utility;
using ICD.ViewModels.Shared.Services.Search;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.ViewModel.MyTerritory;
using SeltaVo.Model;
using SeltaVo.Model.MCCP;
using SeltaVo.ViewModel.MyAccounts;
using SeltaVo.ViewModel.MyCallReports;
using Windows.Foundation;
using Newtonsoft.Json;
using ReactiveUI;
using SeltaVo.ViewModel.MyActions;
using Tortenex.CrmDesktop.Common.Models.VaultObject;
using SeltaVo.Communication;
using SeltaVo.ViewModel.MySchedule.SchedulerSidebar;


namespace SeltaVo.ViewModel.MySchedule
{
  public abstract class VMSchedulerAccountsBase : VMBase
  {
    /// <summary>
    /// Used to cache the account summaries retrieved from the database - key is the account id
    /// </summary>
    protected Dictionary<string, SchedulerItemBase> _allAccounts = new Dictionary<string, SchedulerItemBase>();

    /// <summary>
    /// Checks whether the child account object is described in the metadata.
    /// This value is set once.
    /// </summary>
    public bool IsAccountHierarchyActive = VMBase.GetMetadataProvider().GetDescribeObjectResult("child_account__v", null) != null;

    /// <summary>
    /// Localized label for 'All'.
    /// </summary>
    public string ALL_LABEL = MessageManager.getMessageCatalogWithDefault("ALL", MessageCatalogConstants.MSG_CAT_COMMON, "All");

    /// <summary>
    /// Localized label for 'All' Business accounts.
    /// </summary>
    public string ALL_BUSINESS_LABEL = MessageManager.getMessageCatalogWithDefault("ALL_BUSINESS_ACCOUNTS", MessageCatalogConstants.MSG_CAT_IPAD, "All Business Accounts");

    /// <summary>
    /// Localized label for 'All' Person accounts.
    /// </summary>
    public string ALL_PERSON_LABEL = MessageManager.getMessageCatalogWithDefault("ALL_PERSON_ACCOUNTS", MessageCatalogConstants.MSG_CAT_IPAD, "All Person Accounts");

    /// <summary>
    /// Sidebar data listing, which is potentially filtered/search resutls of the full datalist (OriginalDataList).
    /// </summary>
    private ObservableCollection<SchedulerSidebarItem> _filteredDataList = new ObservableCollection<SchedulerSidebarItem>();

    /// <summary>
    /// A list of SchedulerViewSelectorItem, grouping saved list scheduler views (e.g., My Saved Views, My Accounts, etc).
    /// Can be filtered - see DataViews.
    /// Contains the views The first element is always "ALL" Account, ALl Person Account, All Business Account
    /// </summary>
    private ObservableCollection<SchedulerViewSelectorItem> _AccountViews = new ObservableCollection<SchedulerViewSelectorItem>();

    public string LabelBookmark = string.Empty;

    private List<string> _availableOperators = new List<string>();
    private string _searchTextInput = string.Empty;
    private readonly SynchronizedAsync _synchronizedAsync = new SynchronizedAsync();

    public VMSchedulerAccountsBase() :base()
    {
      // The refetch flags are set before any data is loaded, so both screens reload on their next
      // refresh.
      if (LookupDataFetcher.DataFetcher.IsNeedRefetch())
      {
        // Refetch in case there were primary blank records changed to original secondary account during the last save call
        RepoScheduler.SidebarNeedsRefetch = true;
        RepoScheduler.ListSchedulerNeedsRefetch = true;
      }

      // Bookmarks are set up before the data loads, because filtering reads
      // DataBookmarks.SelectedBookmark.
      DataBookmarks = new VMSchedulerSidebarBookmarks(this);
      InitializeBookmarks();

      OriginalDataList = new List<SchedulerSidebarItem>();

      // Account views are built after the summaries, because the "All" view counts and the cycle
      // plan target counts read _allAccounts.
      GetAllAccountSummary();

      LoadAccountViews();
    }

    /// <summary>
    /// Caches the last selected view.
    /// </summary>
    public SchedulerViewSelectorItem LastSelectedViewProvider { get; set; }

    public abstract bool IsSidebar { get; }

    /// <summary>
    /// Label used on the cancel button of the account hierarchy view.
    /// </summary>
    public string CancelLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

    /// <summary>
    /// Label used on the done button (or similar button) on certain views where the selection was made from a full-page view (e.g., Saved Views in Sidebar)
    /// </summary>
    public string DoneLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done");

    public string AccountObjectLabel { get { return SidebarFilterConstants.GetLocalizedTableName("account__v"); } }
    public string AddressObjectLabel { get { return SidebarFilterConstants.GetLocalizedTableName("address__v"); } }
    public string TSFObjectLabel { get { return SidebarFilterConstants.GetLocalizedTableName("tsf__v"); } }
    public string ChildAccObjectLabel { get { return SidebarFilterConstants.GetLocalizedTableName("child_account__v"); } }
    public string ChildAccTSFObjectLabel { get { return SidebarFilterConstants.GetLocalizedTableName("childaccount_tsf__v"); } }
    //Cycle plan label
    public string CyclePlanText { get { return MessageManager.getMessageCatalogWithDefault("CYCLE_PLANS", MessageCatalogConstants.MSG_CAT_IPAD, "Cycle Plans"); } }

    /// <summary>
    /// Gets/sets the last selected cycle plan view (serialized string)
    /// </summary>
    public string LastSelectedAcctViewOrCyclePlanView
    {
      get { return _lastSelectedAcctViewOrCyclePlanView; }
      set
      {
        _lastSelectedAcctViewOrCyclePlanView = value;
        // The match uses _lastSelectedViewId when it is set, so saved lists with the same name
        // resolve to the right one.
        var matched = MatchingViews(value, _lastSelectedViewId);
        string viewId = matched == null ? string.Empty : matched.ViewId;
        UpdateFilter(matched, viewId);

        // The "All" views have no id, so their localized label is saved in place of the id;
        // GetMatchingViewNameFromViewId reads it back the same way.
        if (matched == null && ((value == ALL_LABEL) || (value == ALL_BUSINESS_LABEL) || (value == ALL_PERSON_LABEL)))
        {
          viewId = value;
        }
              
        // The sidebar and the list scheduler keep their own last selection.
        if (IsSidebar)
        {
          SchedulerInfo.LastSidebarAccountListSelected = viewId;
        }
        else
        {
          SchedulerInfo.LastListSchedulerAccountListSelected = viewId;
        }

        RaisePropertyChanged("LastSelectedAcctViewOrCyclePlanView");
      }
    }

    private string _lastSelectedViewId;
    /// <summary>
    /// Stores last selected account view - in case of hierarchy change back to last selected value.
    /// </summary>
    public string LastSelectedViewForHierarchy { get; set; }

    private string _lastSelectedAcctViewOrCyclePlanView;
    private bool _isFilterApplied = false;
    private bool _showFilter = false;

    private List<SidebarFilterItem> _availableMccpFields;
    private List<SidebarFilterItem> _availableFields;

    private string _lastSelectedCount;
    private int _unFilteredViewDataCount;
    private MyAccountsView _selectedView;

    protected List<SchedulerSidebarItem> OriginalDataList { get; set; }

    protected HierarchyNavigationHelper _hierarchyNavigationHelper;

    /// <summary>
    /// Just for reference, menu navigation's refresh event is raised through <see cref="HierarchyNavigationHelper"/>
    /// When the account's datamodel is changed from filtering on the sidebar level, <see cref="RaiseDatalistChanged"/> is called
    /// - this takes care of refreshing view w/ paging control.
    /// </summary>
    public HierarchyNavigationHelper HierarchyNavigationHelper
    {
      get { return _hierarchyNavigationHelper; }
      set { _hierarchyNavigationHelper = value; }
    }

    /// <summary>
    /// Filtered data source. This can be considered the "default" or consumer for the data.
    /// Raising updates to this source should result in changes being reflected in various views (additional account summaries, activity count items, hierarchy views etc. etc.)
    /// </summary>
    public ObservableCollection<SchedulerSidebarItem> FilteredDataList
    {
      get { return _filteredDataList; }
      set
      {
        SetProperty(ref _filteredDataList, value);
        // Setting a new list updates the count shown in the header.
        LastSelectedAcctViewOrCyclePlanViewCount = (_filteredDataList?.Count ?? 0).ToString();
      }
    }

    void FilteredDataList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      LastSelectedAcctViewOrCyclePlanViewCount = (FilteredDataList?.Count ?? 0).ToString();
    }
    public VMSchedulerSidebarBookmarks DataBookmarks { get; }

    public void RaiseDatalistChanged()
    {
      // Each visible item raises its own change event so the views redraw; an empty list does
      // nothing.
      if (FilteredDataList == null || FilteredDataList.Count == 0)
      {
        return;
      }

      foreach (SchedulerSidebarItem item in FilteredDataList)
      {
        item.RaiseOwnItemChanged();
      }
    }

    /// <summary>
    /// Collection of account views. Observable in case views are added/removed from the collection at runtime
    /// (e.g., sidebar will add the hierarchy view, and removed the hierarchy views when a different account is selected)
    /// </summary>
    public ObservableCollection<SchedulerViewSelectorItem> AccountViews
    {
      get { return _AccountViews; }
      set
      {
        SetProperty(ref _AccountViews, value);
      }
    }

    /// <summary>
    /// Filtered set of data views for the current scheduler member/surrogate. Contains all account views,
    /// but the saved lists "By Team" and "By Me" lists are depending on current member/surrogates.
    /// Note "Hierachy" view will not be included - done through special processing.
    /// </summary>
    public List<SchedulerViewSelectorItem> DataViews => AccountViews.ToList() ?? new List<SchedulerViewSelectorItem>();

    /// <summary>
    /// Returns all account summaries, with non-cypclic (no parent account) filter applied.
    /// Only these records should be displayed in 'All' view.
    /// </summary>
    /// <returns>Filter enumeration with applied filter.</returns>
    protected IEnumerable<SchedulerItemBase> GetDataForAllAccountTypesView()
    {
      // "All" views leave out child link items, so each account is listed only once.
      return _allAccounts.Values.Where(c => !c.IsChildAccount);
    }

    /// <summary>
    /// <see cref="GetDataForAllAccountTypesView"/>
    /// </summary>
    protected IEnumerable<SchedulerItemBase> GetDataForAllPersonAccountsView()
    {
      return GetDataForAllAccountTypesView().Where(c => c.IsPersonAccount);
    }

    /// <summary>
    /// <see cref="GetDataForAllAccountTypesView"/> 
    /// </summary>
    protected IEnumerable<SchedulerItemBase> GetDataForAllBusinessAccountsView()
    {
      return GetDataForAllAccountTypesView().Where(c => !c.IsPersonAccount);
    }

    public SchedulerViewSelectorItem SetLastSelectedView(string selectedView, string selectedViewId = null)
    {
      if (string.IsNullOrEmpty(selectedViewId))
      {
        // Without an id, the match is by display name and the first entry wins.
        LastSelectedViewProvider = AccountViews.FirstOrDefault(x => x.ViewName == selectedView);
      }
      else
      {
        LastSelectedViewProvider = AccountViews.FirstOrDefault(x => x.AccountView.ViewId == selectedViewId);
      }

      // The id is stored before the setter below runs, because that setter reads
      // _lastSelectedViewId.
      _lastSelectedViewId = selectedViewId;
      LastSelectedAcctViewOrCyclePlanView = selectedView;

      return LastSelectedViewProvider;
    }

    private void LoadAccountViews()
    {
      List<SchedulerViewSelectorItem> finalViews = new List<SchedulerViewSelectorItem>();

      List<SchedulerViewSelectorItem> defaultViews = GetDefaultViews();
      VMAccounts vmAccts = new VMAccounts(null);
      List<SchedulerViewSelectorItem> accountsViews = this.GetAccountViewSelectorList(vmAccts);

      List<SchedulerViewSelectorItem> combinedAccountViews = this.AddDefaultViewsToAccountView(defaultViews, accountsViews);

      // The order here sets the list layout: hierarchy, MCCP, account views with the "All" views,
      // cycle plans, then saved lists.
      finalViews.AddRange(GetHierarchyViews());
      finalViews.AddRange(GetMCCPSendToSchedulerView());
      finalViews.AddRange(combinedAccountViews);
      finalViews.AddRange(GetCyclePlanList());
      finalViews.AddRange(GetAccountListsSelectorList(vmAccts));

      // The handler is detached while the list is refilled, so the refill raises no handler
      // notifications.
      AccountViews.CollectionChanged -= AccountViews_CollectionChanged;
      AccountViews.Clear();

      // WinUi Reduce duplicate update for Same Content
      foreach (var view in finalViews)
      {
        AccountViews.Add(view);
      }

      AccountViews.CollectionChanged += AccountViews_CollectionChanged;
    }

    private List<SchedulerViewSelectorItem> AddDefaultViewsToAccountView(List<SchedulerViewSelectorItem> defaultViews, List<SchedulerViewSelectorItem> acctViews)
    {
      if (defaultViews == null || defaultViews.Count == 0)
      {
        return acctViews ?? new List<SchedulerViewSelectorItem>();
      }

      if (acctViews == null || acctViews.Count == 0)
      {
        return defaultViews;
      }

      List<SchedulerViewSelectorItem> combinedViews = new List<SchedulerViewSelectorItem>();
      // default view is acctView title
      SchedulerViewSelectorItem accountTitleView = acctViews.FirstOrDefault(x => string.IsNullOrEmpty(x.ViewName) && (x.AccountView.IsTitle));

      if (accountTitleView != null)
      {
        combinedViews.Add(accountTitleView);
        // This removes an item from the caller's list.
        acctViews.Remove(accountTitleView);
      }

      // Add all default views
      foreach (var maView in defaultViews)
      {
        combinedViews.Add(maView);
      }
      // Add all acctView
      foreach (var acctView in acctViews)
      {
        combinedViews.Add(acctView);
      }


      return combinedViews;
    }

    private void AccountViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      RaisePropertyChanged(nameof(AccountViews_CollectionChanged));
    }

    /// <summary>
    /// Returns the views sent to the scheduler from MCCP.
    /// </summary>
    public abstract List<SchedulerViewSelectorItem> GetMCCPSendToSchedulerView();

    /// <summary>
    /// Updates the filter for the matched account view.
    /// </summary>
    /// <param name="matched">Matched account view, or null.</param>
    /// <param name="viewId">Id of the matched view.</param>
    public abstract void UpdateFilter(MyAccountsView matched, string viewId);

    /// <summary>
    /// Loads the data for the given account view, applying the search text.
    /// </summary>
    /// <param name="view">Account view to load data for.</param>
    /// <param name="searchBoxText">Search text to apply.</param>
    public abstract Task LoadDataFromAcctView(SchedulerViewSelectorItem view, string searchBoxText);

    /// <summary>
    /// Adds hierarchy view(s) to datasource.
    /// <remarks>
    /// There is a separate processing path for hierarchy items because due to the structure of this object (e.g., <see cref="AccountViews"/> is a sptlit list with Headers/default account views - saved list scheduler views, alliance always needing to maintain position etc.)
    /// </remarks>
    /// </summary>
    /// <returns>Views to add to hierarchy.</returns>
    private List<SchedulerViewSelectorItem> GetHierarchyViews()
    {
      List<SchedulerViewSelectorItem> views = new List<SchedulerViewSelectorItem>();

      // Add hierarchy stack
      if (IsAccountHierarchyActive)
      {
        foreach (SchedulerSidebarItem item in RepoScheduler.SidebarHierarchyParentItemStack)
        {
          views.Add(CreateNewAccountsView(item.AccountNameContent, item.AccountId, true));
        }
      }

      return views;
    }

    private List<SchedulerViewSelectorItem> GetDefaultViews()
    {
      return new List<SchedulerViewSelectorItem>()
      {
        new SchedulerViewSelectorItem(this, ALL_LABEL, new MyAccountsView(ALL_LABEL, ALL_LABEL, false), GetDataForAllAccountTypesView().Count()),
        new SchedulerViewSelectorItem(this, ALL_BUSINESS_LABEL, new MyAccountsView(ALL_BUSINESS_LABEL, ALL_BUSINESS_LABEL, false), GetDataForAllBusinessAccountsView().Count()),
        new SchedulerViewSelectorItem(this, ALL_PERSON_LABEL, new MyAccountsView(ALL_PERSON_LABEL, ALL_PERSON_LABEL, false), GetDataForAllPersonAccountsView().Count())
      };
    }

    private List<SchedulerViewSelectorItem> GetAccountViewSelectorList(VMAccounts vmAccts)
    {
      List<SchedulerViewSelectorItem> finalViews = new List<SchedulerViewSelectorItem>();

      if (vmAccts?.DataViews == null)
      {
        return finalViews;
      }

      string listHeader = MessageManager.getMessageCatalogWithDefault("LISTS", MessageCatalogConstants.MSG_CAT_COMMON, "LISTS");

      foreach (MyAccountsView item in vmAccts?.DataViews)
      {
        // No interest in account's by team --- so skip past this header
        if (item.IsTitle && item.Title == listHeader)
        {
          break;
        }

        finalViews.Add(new SchedulerViewSelectorItem(this, item.ViewName, item));
      }

      // Safeguard in cyclic mode if child account is enabled and the schema is missing to remove child account views
      if (SchedulerInfo.SaveViewMode == CalendarViewType.Cycle && TortenexSettings.EnableChildAccount && !MetadataProvider.DoesFieldExist("call_cycle_entry__v", "child_account__v"))
      {
        String allLocationsView = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ALL_LOCATIONS, MessageCatalogConstants.MSG_CAT_COMMON, "All Locations");
        finalViews.RemoveAll(x => x.AccountView.IsChildAccountView || x.AccountView.ViewName == allLocationsView);
      }

      return finalViews;
    }

    private List<SchedulerViewSelectorItem> GetAccountListsSelectorList(VMAccounts vmAccts)
    {
      List<SchedulerViewSelectorItem> finalViews = new List<SchedulerViewSelectorItem>();

      if (vmAccts?.DataViews == null)
      {
        return finalViews;
      }

      string listHeader = MessageManager.getMessageCatalogWithDefault("LISTS", MessageCatalogConstants.MSG_CAT_COMMON, "LISTS");

      foreach (MyAccountsView item in vmAccts?.DataViews)
      {
        // This takes the "LISTS" header and each list entry.
        if ((item.IsTitle && item.Title == listHeader) || item.IsList)
        {
          finalViews.Add(new SchedulerViewSelectorItem(this, item.ViewName, item));
        }

      }
      return finalViews;
    }

    /// <summary>
    /// Returns true if either newView or isCyclePlan are different from currentlyselected crietria.
    /// </summary>
    /// <param name="newView">New view name.</param>
    /// <param name="isCyclePlan">New view is a cycle plan.</param>
    /// <returns>True if choices are different from currently selected values</returns>
    public bool IsDifferentSelectedView(string newView, bool isCyclePlan)
    {
      if (LastSelectedViewProvider == null)
      {
        return true;
      }

      return newView != LastSelectedViewProvider.ViewName || isCyclePlan != LastSelectedViewProvider.IsCyclePlan;
    }

    /// <summary>
    /// Adds an hierarchy view.
    /// view name (display header in the view selector control) uses account's name using appropriate locale.
    /// </summary>
    /// <param name="item">Item (account) to create an account view from.</param>
    public void LoadNewHierarchyAccountView(SchedulerItemBase item)
    {
      // Hierarchy views go in at index 0, so the newest level comes first;
      // RemoveHierarchyAccountView and SelectedViewChangedAction depend on this order.
      AccountViews.Insert(0, CreateNewAccountsView(item.AccountNameContent, item.AccountId, true));

      SetLastSelectedView(AccountViews[0].ViewName);
    }

    /// <summary>
    /// Removes the account view from the available account views data source.
    /// If the selected view is the 'hierarchy view', the new latest selected view will be the "previously
    /// selected view"
    /// </summary>
    /// <param name="item">Item to remove the account view for.</param>
    public MyAccountsView RemoveHierarchyAccountView(SchedulerItemBase item)
    {
      MyAccountsView view = null;
      SchedulerViewSelectorItem selectedItem = AccountViews.FirstOrDefault(x => x.AccountView.ViewId == item.AccountId);

      if (selectedItem != null)
      {
        // After the removal, the item at the old index is the next one, the older level. If it is
        // not a hierarchy view, selection goes back to the view saved before the hierarchy
        // started. If the removed item was last in the list, this index is out of range.
        int idx = AccountViews.IndexOf(selectedItem);
        AccountViews.Remove(selectedItem);
        view = AccountViews[idx].AccountView;

        if (!view.IsHierarchy)
        {
          SetLastSelectedView(LastSelectedViewForHierarchy);
          view = null;
        }
        else
        {
          SetLastSelectedView(view.ViewName);
        }

      }

      return view;
    }

    /// <summary>
    /// Removes all hierarchy account views.
    /// </summary>
    public void ClearHierarchyData()
    {
      List<SchedulerViewSelectorItem> removedItems = new List<SchedulerViewSelectorItem>();

      foreach (SchedulerViewSelectorItem account in AccountViews)
      {
        if (account.AccountView.IsHierarchy)
        {
          removedItems.Add(account);
        }
      }

      foreach (SchedulerViewSelectorItem acctItem in removedItems)
      {
        AccountViews.Remove(acctItem);
      }
        
      // The stack is emptied so that GetHierarchyViews rebuilds no hierarchy views and each parent
      // can be expanded again.
      while (RepoScheduler.SidebarHierarchyParentItemStack.Count > 0)
      {
        var sidebarItem = RepoScheduler.SidebarHierarchyParentItemStack.Pop();
        sidebarItem.IsHierarchyExpandable = true;
      }
    }

    /// <summary>
    /// Creates new account view for header and Id.
    /// </summary>
    /// <param name="viewName">Account name displayed in header.</param>
    /// <param name="viewId">Account Id.</param>
    /// <param name="isHierarchy">Account view is hierarchy.</param>
    /// <returns>Account view item.</returns>
    public SchedulerViewSelectorItem CreateNewAccountsView(string viewName, string viewId, bool isHierarchy)
    {
      MyAccountsView view = null;

      view = new MyAccountsView(viewId, viewName);

      if (isHierarchy)
      {
        // Hierarchy views use the "ColorW" resource so they stand out; the cast gives null if that
        // resource is not a SolidColorBrush.
        view.Background = Application.Current.Resources["ColorW"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
        view.IsHierarchy = true;

      }

        return new SchedulerViewSelectorItem(this, viewName, view);
    }

    /// <summary>
    /// Initialize filter and bookmarks if necessary.
    /// </summary>
    private void InitializeBookmarks()
    {
      bool isChildAccView = false;
      // The view name is still unset when this runs in the constructor, so no match is found and
      // the child account view check is false.
      var matched = MatchingViews(LastSelectedAcctViewOrCyclePlanView);

      if (matched != null)
      {
        isChildAccView = matched.IsChildAccountView;
      }

      DescribeObjectResult bookmarkDescribe = MetadataProvider.GetDescribeObjectResult("bookmark__v");
      bool ShowBookmark = false;
      if (bookmarkDescribe != null)
      {
        ShowBookmark = bookmarkDescribe.Queryable;
      }

      // Default creteria for hiding bookmark section is child account has selected or Bookmark is not queryable on sfdc metadata.
      DataBookmarks.ShowBookmark = !isChildAccView && ShowBookmark;

      if (DataBookmarks.ShowBookmark)
      {
        LabelBookmark = bookmarkDescribe.Label;
        DataBookmarks.InitializeBookmarks();
      }

    }

    /// <summary>
    /// Matches the view to a corresponding lis item or null if no match.
    /// </summary>
    /// <param name="view">Account view to match a selector item for.</param>
    /// <param name="viewID">Account view to match a selector item for ID.</param>
    public MyAccountsView MatchingViews(string view, string viewID = null)
    {
        MyAccountsView matchedView = null;
      SchedulerViewSelectorItem matchedItem = null;

      // if the ViewId is not empty, search by using ViewId instead
      if (string.IsNullOrEmpty(viewID))

      {
        // Title entries are never matched, by name or by id.
        matchedItem = AccountViews.FirstOrDefault(x => x.ViewName == view && (!x.AccountView.IsTitle));
      }
      else
      {
        matchedItem = AccountViews.FirstOrDefault(x => x.AccountView.ViewId == viewID && (!x.AccountView.IsTitle));
      }

      if (matchedItem != null)
      {
        matchedView = matchedItem.AccountView;
      }

      return matchedView;
    }

    /// <summary>
    /// Returns a matching account view name based on viewId.
    /// </summary>
    /// <param name="viewId">View Id to get the name for.</param>
    public string GetMatchingViewNameFromViewId(string viewId)
    {
      if (!string.IsNullOrEmpty(viewId))
      {
        SchedulerViewSelectorItem viewItem = AccountViews.FirstOrDefault(x => x.AccountView.ViewId == viewId);

        if (viewItem != null)
        {
          return viewItem.ViewName;
        }

        // The "All" views are stored under their label and have no id, so the label is returned as
        // is.
        if (viewId == ALL_LABEL || viewId == ALL_BUSINESS_LABEL || viewId == ALL_PERSON_LABEL)
        {
          return viewId;
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Gets the preferred account view from scheduler preferences.
    /// </summary>
    public (string, string) GetPreferredAcctViewFromPreferences()
    {
      if (SchedulerInfo.MCCPTargetSidebarInfo != null)
      {
        // A pending MCCP target selection takes priority over the saved view; its id is null, so
        // the match is by name only.
        return (SchedulerInfo.MCCPTargetSidebarInfo.CyclePlanDisplayContent, null);
      }

      string viewId = string.Empty;

      if (IsSidebar)
      {
        viewId = SchedulerInfo.LastSidebarAccountListSelected;
      }
      else
      {
        viewId = SchedulerInfo.LastListSchedulerAccountListSelected;
      }


      // When this screen has no saved choice, the shared preference for the last account list is
      // used.
      if (string.IsNullOrEmpty(viewId))
      {
        viewId = ServiceLocator.Current.GetInstance<IPreferencesProvider>().LastSchedulerAccountList;
      }

      string viewName = GetMatchingViewNameFromViewId(viewId);

      // A saved id whose view no longer exists falls back to "My Accounts", then to a saved "All"
      // label, then to the first named view.
      if (MatchingViews(viewName) != null)
      {
        // We found a matching view
        return (viewName, viewId);

      }

      // Fallback view
      string defaultViewName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_ALLACCOUNTS, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "My Accounts");

      if (MatchingViews(defaultViewName) != null)
      {
        return (defaultViewName, null);
      }

      if (viewId == ALL_LABEL || viewId == ALL_BUSINESS_LABEL || viewId == ALL_PERSON_LABEL)
      {
        return (viewId, null);
      }

      // We couldn't find "My Accounts". Now pick the first view in the list.
      if (AccountViews.Count > 0)
      {
        SchedulerViewSelectorItem selectedItem = AccountViews.FirstOrDefault(x => !string.IsNullOrEmpty(x.ViewName));

        if (selectedItem != null)
        {
          return (selectedItem.ViewName, null);
        }
      }

      return (defaultViewName, null);
    }

    public void GetExistingAccountSummaryByTerritory(string territory)
    {
      List<LookupData> summaries = LookupDataFetcher.DataFetcher.GatherAccountSummariesByTerritory(territory);
      CreateAccountListItemsAndAccountHierarchy(summaries);
    }

    public void GetAllAccountSummary()
    {
      // MCCP data is refreshed before the summaries are loaded.
      VMSchedulerSidebarMCCP.Instance.RefreshMCCPData();

      List<LookupData> summaries = LookupDataFetcher.DataFetcher.GetAccountsSummaries();
      CreateAccountListItemsAndAccountHierarchy(summaries);
    }

    private void CreateAccountListItemsAndAccountHierarchy(List<LookupData> all)
    {
      createAccountListItems(all);

      // Child links are built when child accounts are enabled or the hierarchy is active, but the
      // hierarchy flags are set only when the hierarchy is active.
      if (TortenexSettings.EnableChildAccount || IsAccountHierarchyActive )
      {
        GetChildAccounts(all);
      }

      if (IsAccountHierarchyActive)
      {
        LoadAccountHierarchyData();
      }
    }

    /// <summary>
    /// Creates a dictionary of account summaries, which is used throughout this class to match data a bit more simply (by
    /// account lookup) rather than continually iterating through local datasource.
    /// </summary>
    /// <param name="all">Datasource for account summaries.</param>
    public abstract void createAccountListItems(List<LookupData> all);

    /// <summary>
    /// Sets account hierarchy buttons as appropriate.
    /// </summary>
    public virtual void LoadAccountHierarchyData()
    {
      // Parents are the accounts named by any child link; only those get the hierarchy icon and
      // are made expandable.
      HashSet<string> parentIds = new HashSet<string>(_allAccounts.Values
               .Where(x => x.IsChildAccount)
               .Select(k => k.ChildAccount.parent_account__v));

      foreach (SchedulerItemBase account in _allAccounts.Values)
      {
        bool hasChildAccount = parentIds.Contains(account.AccountId);
        account.ShowHierarchyIcon = hasChildAccount;
        account.IsHierarchyExpandable = hasChildAccount;
      }
    }

    /// <summary>
    /// Creates a dictionary from child account id to corresponding account summary items.
    /// If a match can be found for a child account id, the associated account summary is the 'summary' for the parent account.
    /// The purpose of this type is to allow 1 account summary per display item. Currently, a child account has only 1 parent, thus,
    /// this can happen since there is a 1-to-1 mapping (i.e., child -> parent). This may change in the future.
    /// </summary>
    /// <param name="all">Datasource - a dictionary, auto-grouped on key (child account id).</param>
    public void GetChildAccounts(List<LookupData> all)
    {
      Dictionary<string, List<MChildAccount>> childAccounts = new Dictionary<string, List<MChildAccount>>();


      List<LookupData> linkedchildAccountall = new List<LookupData>();

      // Both server ids and mobile ids go into the search, so links that still refer to a mobile
      // id are found.
      var allIdSet = new HashSet<string>(all.Select(x => x.MAcct.id).ToList());
      var allMobileIdSet = new HashSet<string>(all.Select(x => x.MAcct.mobile_id__v).ToList());

      
      allIdSet.UnionWith(allMobileIdSet);

      childAccounts = MChildAccount.SearchChildAccounts(allIdSet);
      
      // ToDictionary throws if two summaries share the same id.
      Dictionary<string, LookupData> lookupLists = all.ToDictionary(k => k.MAcct.id);
      // Iterate parent accts to be returned
      foreach (var item in all)
      {
        // Lookup child account id in temp childAccounts (i.e., if there is a child account for the current account id)
        if (childAccounts.ContainsKey(item.MAcct.id))
        {
          foreach (MChildAccount childAcctObject in childAccounts[item.MAcct.id])
          {
            LookupData lookupDataChild;
            // A link is used only when both the child and the parent are among the loaded
            // summaries.
            lookupLists.TryGetValue(childAcctObject.child_account__v, out lookupDataChild);
            if (lookupDataChild != null)
            {
              LookupData lookupDataParent;
              lookupLists.TryGetValue(childAcctObject.parent_account__v, out lookupDataParent);
              if (lookupDataParent != null)
              {
                // The linked item uses the child's account, location and TSF with the parent's
                // address, and carries the link record.
                LookupData linkedChildAcct = new LookupData(lookupDataChild.MAcct, lookupDataParent.MAddr, lookupDataChild.PreferredLocation,
                  lookupDataChild.MAcct.object_type__v, MetadataProvider.GetObjectField("account_identifier__v", "account__v") != null, childAcctObject, lookupDataChild.MTSF);
                linkedchildAccountall.Add(linkedChildAcct);
              }
            }
          }
        }
      }

      createChildAccountListItems(linkedchildAccountall);
    }

    /// <summary>
    /// <see cref="createAccountListItems(List<LookupData>)"/>
    /// </summary>
    public abstract void createChildAccountListItems(List<LookupData> lookupData);

    /// <summary>
    /// Gets the accounts associated with the view (based on vmAccounts.DataList - i.e., the saved list).
    /// <remarks>
    /// This allows us to avoid querying into the account objects - the account "identifiers" are all that are needed for this view.
    /// </remarks>
    /// </summary>
    /// <param name="view">Objec to match the account IDs to.</param>
    /// <param name="loadDependencies">Whether all dependent data (addresses,account plan targets etc.) should be fetched from query.</param>
    /// <param name="cancelToken">Cancellation token - optional (necessary for sidebar usage - saved list account selector item).</param>
    public virtual List<AccountDetail> GetAccountsFromVMAccounts(MyAccountsView view, bool loadDependencies, CancellationToken? cancelToken = null)
    {
      VMAccounts vmAccounts = new VMAccounts(view);
      vmAccounts.SkipSavePreferences = true;

      // SkipSavePreferences is turned on so this query does not overwrite the user's saved
      // preferences; an exception would leave it on for that instance.
      List<AccountDetail> vmAccountsData = vmAccounts.GetAccounts(loadDependencies, cancelToken);
      vmAccounts.SkipSavePreferences = false;

      return vmAccountsData;
    }

    /// <summary>
    /// Gets the child accounts associated with the view (based on vmAccounts.DataList - i.e., the saved list).
    /// <remarks>
    /// This allows us to avoid querying into the account objects - the account "identifiers" are all that are needed for this view.
    /// (Could speed things up if we need the data - keep in mind, the display on this view does not use the account objects)
    /// </remarks>
    /// </summary>
    /// <param name="view">Objec to match the account IDs to.</param>
    public virtual ObservableCollection<ChildAccountDetail> GetChildAccountsFromVMAccounts(MyAccountsView view, CancellationToken? cancelToken = null)
    {
      VMAccounts vmAccounts = new VMAccounts(view);
      vmAccounts.SkipSavePreferences = true;

      ObservableCollection<ChildAccountDetail> childAccts =
        new ObservableCollection<ChildAccountDetail>(vmAccounts.GetChildAccountsData(true, null, cancelToken));
      vmAccounts.SkipSavePreferences = false;
      
      return childAccts;
    }

    /// <summary>
    /// Gets localized/ ui binding value for Add string.
    /// </summary>
    public string AddString => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ADD, MessageCatalogConstants.MSG_CAT_COMMON, "Add");

    /// <summary>
    /// Gets localized/ ui binding value for Filter string.
    /// </summary>
    public string FilterString => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_FILTER, MessageCatalogConstants.MSG_CAT_TABLET, "Filter");

    /// <summary>
    /// Gets localized/ ui binding value for mccp Filter string.
    /// </summary>
    public string MccpFilterString => MessageManager.getMessageCatalogWithDefault("mccp_filter__v", MessageCatalogConstants.MSG_CAT_CORE3, "MCCP Filter");

    /// <summary>
    /// Gets localized/ ui binding value for  Add Filter string.
    /// </summary>
    public string AddFilterString => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ADD_FILTERS, MessageCatalogConstants.MSG_CAT_TABLET, "Add Filter");

    public string FieldString => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_VIEW_FIELD, MessageCatalogConstants.MSG_CAT_VIEW, "Field");
    public string OperatorString => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_VIEW_OPERATOR, MessageCatalogConstants.MSG_CAT_VIEW, "Operator");
    public string ValueString => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_VIEW_VALUE, MessageCatalogConstants.MSG_CAT_VIEW, "Value");

    public string ClearLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLEAR, MessageCatalogConstants.MSG_CAT_COMMON, "Clear");
    public string ApplyLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply");
    public string SavedFilterLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVED_FILTER, MessageCatalogConstants.MSG_CAT_COMMON, "Saved Filter");
    public string NameLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NAME, MessageCatalogConstants.MSG_CAT_COMMON, "Name");
    public string NoneLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NONE, MessageCatalogConstants.MSG_CAT_TABLET, "None");

    public bool IsBookmarkModified
    {
      get { return DataBookmarks.SelectedBookmark.IsBookmarkModified; }
      set
      {
        DataBookmarks.SelectedBookmark.IsBookmarkModified = value;
        OnPropertyChanged(nameof(IsBookmarkModified));
      }
    }

    public bool IsBookmarkSelected
    {
      get { return DataBookmarks.SelectedBookmark.IsSelected; }
      set
      {
        DataBookmarks.SelectedBookmark.IsSelected = value;
        OnPropertyChanged(nameof(IsBookmarkSelected));
      }
    }


    public bool IsFilterButtonEnabled
    {
      get
      {
        // AvailableFilterFields and AvailableMccpFilterFields load lazily here the first time,
        // which reads settings and metadata.
        return AvailableFilterFields.Count + AvailableMccpFilterFields.Count > 0;
      }
    }

    public bool IsMccpFilterEnabled
    {
      get
      {
        // Only the text "true" turns this on; any other text leaves the MCCP filter off.
        return TortenexSettings.GetTextWithDefault("enable_adv_cycpln_scheduling__v", "false", "tortenex_settings__v") == "true" && AvailableMccpFilterFields.Count > 0;
      }
    }

    public bool IsFilterApplied
    {
      get { return _isFilterApplied; }
      set
      {
        SetProperty(ref _isFilterApplied, value);
      }
    }

    public bool ShowFilter
    {
      get
      {
        return _showFilter;
      }
      set
      {
        _showFilter = value;
        RaisePropertyChanged(nameof(ShowFilter));
        RaisePropertyChanged(nameof(IsFilterButtonEnabled));
      }
    }

    public string NumberOfFilters
    {
      get
      {
        int numOfFilters = DataBookmarks.SelectedBookmark.SidebarFilterItems != null ? DataBookmarks.SelectedBookmark.SidebarFilterItems.Count : 0;
        string filterString = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SELECTED_FILTERS, MessageCatalogConstants.MSG_CAT_TABLET, "Selected Filters");
        return string.Format("{0} ({1})", filterString, numOfFilters);
      }
    }

    public string NumberOfFiltersInNumber => (DataBookmarks.SelectedBookmark.SidebarFilterItems != null ? DataBookmarks.SelectedBookmark.SidebarFilterItems.Count : 0).ToString();

    public List<string> AvailableOperators
    {
      get { return _availableOperators; }
      set
      {
        if (_availableOperators != value)
        {
          _availableOperators = value;
          RaisePropertyChanged(nameof(AvailableOperators));
        }
      }
    }

    public void ReloadFilterItemsFromVodOptions()
    {
      // Clearing first means the bookmark holds exactly the stored filters and nothing left over
      // from earlier.
      DataBookmarks.SelectedBookmark.SidebarFilterItems.Clear();

      foreach (SidebarFilterItem item in VMSchedulerSidebarFilter.ConvertSerializableObjectsToSideBarFilterItems(IsSidebar, AvailableFilterFields, AvailableMccpFilterFields))
      {
        // Dedup the filter (team__v shows up twice)
        if (!DataBookmarks.SelectedBookmark.SidebarFilterItems.Any(x => x.EqualsTableAndProperty(item) && x.TablePropertyOperData == item.TablePropertyOperData))
        {
          DataBookmarks.SelectedBookmark.SidebarFilterItems.Add(item);
        }
        
      }

      // false avoids serializing the filters back to options and saving bookmarks, because they
      // were just loaded from there.
      ApplySelectedBookmark(false);
    }

    public bool DoesSobjMeetAllFiltersConditions(SObject sobj, IEnumerable<SidebarFilterItem> filters)
    {
      if (sobj == null)
      {
        return false;
      }

      foreach (SidebarFilterItem item in filters)
      {
        if (!item.Filter(sobj))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Loads the available MCCP filter fields on first use.
    /// </summary>
    public List<SidebarFilterItem> AvailableMccpFilterFields
    {
      get
      {
        if (_availableMccpFields == null)
        {
          _availableMccpFields = LoadAvailableMccpFields();
        }

        return _availableMccpFields;
      }
    }

    private List<SidebarFilterItem> LoadAvailableMccpFields()
    {
      List<SidebarFilterItem> fields = new List<SidebarFilterItem>();

      string allSTOption = TortenexSettings.GetTextWithDefault("scheduler_filter__v", "", "tortenex_settings__v");
      if (!string.IsNullOrEmpty(allSTOption) && VMSchedulerSidebarMCCP.IsMCCPEnabled)
      {
        List<string> allowedTargetFields = GetAllowedFields(allSTOption, "MCCP_Target.");
        foreach (var item in CreateFilterItemFromRaw("mc_cycle_plan_target__v", allowedTargetFields))
        {
          fields.Add(item);
        }

        List<string> allowedChannelFields = GetAllowedFields(allSTOption, "MCCP_Channel.");
        foreach (var item in CreateFilterItemFromRaw("mc_cycle_plan_channel__v", allowedChannelFields))
        {
          fields.Add(item);
        }

        List<string> allowedProductFields = GetAllowedFields(allSTOption, "MCCP_Product.");
        foreach (var item in CreateFilterItemFromRaw("mc_cycle_plan_product__v", allowedProductFields))
        {
          fields.Add(item);
        }
      }

      return fields;
    }

    public List<SidebarFilterItem> AvailableFilterFields
    {
      get
      {
        if (_availableFields == null)
        {
          _availableFields = LoadAvailableFields();

          // The section visibility values are raised only when the fields first load, because they
          // derive from this list.
          RaisePropertyChanged(nameof(IsAccountFilterSectionVisible));
          RaisePropertyChanged(nameof(IsAddressFilterSectionVisible));
          RaisePropertyChanged(nameof(IsTSFFilterSectionVisible));
        }

        return _availableFields;
      }
    }

    public bool IsAccountFilterSectionVisible => AvailableFilterFields.Any(x => x.TableName == "account__v");
    public bool IsAddressFilterSectionVisible => AvailableFilterFields.Any(x => x.TableName == "address__v");
    public bool IsTSFFilterSectionVisible => AvailableFilterFields.Any(x => x.TableName == "tsf__v");
    public bool IsChildAccSectionVisible => AvailableFilterFields.Any(x => x.TableName == "child_account__v");
    public bool IsChildAccTSFVisible => AvailableFilterFields.Any(x => x.TableName == "childaccount_tsf__v");

    private List<SidebarFilterItem> LoadAvailableFields()
    {
      List<SidebarFilterItem> fields = new List<SidebarFilterItem>();
      string allSTOption = TortenexSettings.GetTextWithDefault("scheduler_filter__v", string.Empty, "tortenex_settings__v");

      if (!string.IsNullOrEmpty(allSTOption))
      {
        List<string> allowedAccountFields = GetAllowedFields(allSTOption, "ACC.");
        foreach (var item in CreateFilterItemFromRaw("account__v", allowedAccountFields))
        {
          fields.Add(item);
        }

        List<string> allowedAddressFields = GetAllowedFields(allSTOption, "ADD.");
        foreach (var item in CreateFilterItemFromRaw("address__v", allowedAddressFields))
        {
          fields.Add(item);
        }

        List<string> allowedTSFFields = GetAllowedFields(allSTOption, "TSF.");
        foreach (var item in CreateFilterItemFromRaw("tsf__v", allowedTSFFields))
        {
          fields.Add(item);
        }

        // Child account filter sections are included only when child accounts are enabled for the
        // scheduler.
        if (SchedulerInfo.enable_child_account__v)
        {
          List<string> allowedChildAccFields = GetAllowedFields(allSTOption, "CHILD_ACC.");
          foreach (var item in CreateFilterItemFromRaw("child_account__v", allowedChildAccFields))
          {
            fields.Add(item);
          }

          List<string> allowedChildAccTSFFields = GetAllowedFields(allSTOption, "CHILD_ACC_TSF.");
          foreach (var item in CreateFilterItemFromRaw("childaccount_tsf__v", allowedChildAccTSFFields))
          {
            fields.Add(item);
          }
        }
      }

      return fields;
    }

    /// <summary>
    /// Checks to see if an account item is valid given a certain criteria and tablename
    /// </summary>
    /// <param name="item"></param>
    /// <param name="objName"></param>
    /// <param name="allFilters"></param>
    /// <returns></returns>
    public bool DoFiltersOnItem(
        SchedulerItemBase item, 
        string objName,
        IEnumerable<SidebarFilterItem> allFilters,
      List<MChildAccountTSF> childTSFs = null)
    {
      List<SObject> allObjs = new List<SObject>();

      // Only the filters for this table are applied to this item; the rest are handled by the
      // other DoFiltersOnItem calls.
      List<SidebarFilterItem> filters = allFilters.Where(x => x.TableName == objName).Select(y => y).ToList();

      if (filters.Count == 0)
      {
        return true;
      }

      if (objName == "account__v")
      {
        if (item.IsChildAccount)
        {
          var acct = LookupDataFetcher.DataFetcher.GetMAccount(item.ChildAccount.child_account__v);
          if (acct != null) 
            allObjs.Add(acct);
        }
        else
        {
          var acct2 = LookupDataFetcher.DataFetcher.GetMAccount(item.AccountId);
          if (acct2 != null) 
            allObjs.Add(acct2);
        }
      }

      if (objName == "address__v")
      {
        if (item.IsChildAccount)
        {
          // A child account item is filtered on its parent's addresses, matching how
          // GetChildAccounts builds the linked item from the parent's address.
          allObjs.AddRange(LookupDataFetcher.DataFetcher.GetMAddress(item.ChildAccount.parent_account__v));
        }
        else
        {
          allObjs.AddRange(LookupDataFetcher.DataFetcher.GetMAddress(item.AccountId));
        }
      }

      if (objName == "tsf__v")
      {
        if (item.IsChildAccount)
        {
          allObjs.AddRange(LookupDataFetcher.DataFetcher.GetMTSF(item.ChildAccount.child_account__v));
        }
        else
        {
          allObjs.AddRange(LookupDataFetcher.DataFetcher.GetMTSF(item.AccountId));
        }
      }

      if (objName == "child_account__v" && item.IsChildAccount)
      {
        allObjs.Add(item.ChildAccount);
      }

      if ((objName == "childaccount_tsf__v") && item.IsChildAccount)
      {
        // childTSFs is enumerated with no null check, so this table needs the list passed in
        // whenever it has filters.
        allObjs.AddRange(childTSFs.Where(x => x.child_account__v == item.ChildAccount.id));
      }

      // A table that has filters but no record to check fails the item. For example, an account
      // with no address fails any address filter.
      if (allObjs.Count == 0)
      {
        return false;
      }

      // Within one table the records are OR-ed: the item passes if any single record meets all of
      // that table's filters. Across tables, FilterTheData AND-s the results.
      foreach (SObject sobj in allObjs)
      {
        if (DoesSobjMeetAllFiltersConditions(sobj, filters))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Get the list of child account tsf to generate the data for child_account percent of time.
    /// </summary>
    /// <returns></returns>
    public List<MChildAccountTSF> GetChildAccountTSFs(List<string> childAccountIDs)
    {
      List<MChildAccountTSF> lst = new List<MChildAccountTSF>();

      IDataService svc = DataServiceFactory.GetInstance();
      svc.ObjectName = "childaccount_tsf__v";
      svc.SelectFields = MetadataProvider.GetQueryFields("childaccount_tsf__v");
      // The ids are put straight into an IN clause, and an empty list depends on how
      // ToCommaSeperated handles it.
      svc.WhereClause = $"child_account__v in {childAccountIDs.ToCommaSeperated()}";
      svc.Execute();

      foreach (MChildAccountTSF item in svc.GetSObjects())
      {
        lst.Add(item);
      }

      return lst;
    }

    public List<string> GetAllowedFields(string input, string tableName, string fieldSeparator = ",")
    {
      List<string> allowedFields = new List<string>();

      // Entries are split, duplicates are removed and each entry is trimmed, and the prefix is
      // then removed. For example, with prefix "ACC." the input "ACC.name__v, ADD.city__v" gives
      // ["name__v"]. Replace removes every occurrence of the prefix, not just the leading one. The
      // Distinct check runs before trimming, so entries that differ only by spaces can both be
      // kept.
      foreach (string item in input.Split(new string[] { fieldSeparator }, StringSplitOptions.RemoveEmptyEntries).Distinct())
      {
        string tempItem = item.Trim();
        if (tempItem.StartsWith(tableName))
        {
          allowedFields.Add(tempItem.Replace(tableName, string.Empty));
        }
      }

      return allowedFields;
    }

    public List<SidebarFilterItem> CreateFilterItemFromRaw(string tableName, List<string> allowedFields)
    {
      List<SidebarFilterItem> filterItems = new List<SidebarFilterItem>();

      // The table must be in SupportedTypes and at least one field must be allowed; otherwise the
      // result is an empty list, never null.
      if (tableName == null || !SidebarFilterConstants.SupportedTypes.ContainsKey(tableName) || allowedFields.Count == 0)
      {
        return filterItems;
      }

      List<Field> fields = MetadataProvider.GetDescribeObjectResult(tableName)?.Fields.ToList();
      if (fields != null)
      {
        foreach (string fd in allowedFields)
        {
          Field matchingField = fields.FirstOrDefault(x => x.Name == fd);
          if (matchingField != null && SidebarFilterConstants.SupportedFieldTypes.Contains(matchingField.Type))
          {
            // The new item is created with empty operator and value strings and -1; the matching
            // "team_" field, if present, is added right after its base field.
            filterItems.Add(new SidebarFilterItem(tableName, matchingField.Name, string.Empty, string.Empty, -1));

            // Find matching team field if any
            SidebarFilterItem matchedTeamField = FindMatchingTeamField(matchingField, fields, tableName);
            if (matchedTeamField != null)
            {
              filterItems.Add(matchedTeamField);
            }
                
          }
        }
      }

      return filterItems;
    }

    /// <summary>
    /// Finds an associated "team" field, given a field name.
    /// </summary>
    /// <param name="field">Field to seek for.</param>
    /// <param name="fields">Field list to search in.</param>
    private SidebarFilterItem FindMatchingTeamField(Field field, List<Field> fields, string tableName)
    {
      // For example, a field "specialty__v" pairs with "team_specialty__v" when that field exists
      // and its type is supported.
      string teamFieldName = "team_" + field.Name;
      Field matchingField = fields.FirstOrDefault(x => x.Name == teamFieldName);

      if (matchingField == null || !SidebarFilterConstants.SupportedFieldTypes.Contains(matchingField.Type))
      {
        return null;
      }

      return new SidebarFilterItem(tableName, matchingField.Name, string.Empty, string.Empty, -1);
    }

    /// <summary>
    /// Change the selected display data configuration.
    /// </summary>
    /// <param name="config">Display configuration (i.e., what data item to be shown).</param>
    public void ChangeDisplayConfiguration(SidebarDisplayConfiguration config)
    {
      DataBookmarks.SelectedBookmark.UpdateDisplayConfiguration(config);
      IsBookmarkModified = DataBookmarks.CheckIfSelectedBookmarkModified();

      Dictionary<string, string> mccpDisplayValues = SchedulerSidebarItem.GetMCCPDisplayValues(DataBookmarks.SelectedBookmark.SidebarDisplayConfiguration);
      foreach (SchedulerItemBase summary in _allAccounts.Values)
      {
        var schSummary = summary as SchedulerSidebarItem;
        // Every cached summary is updated, not just the visible ones, so items come back with
        // current display fields when a later filter shows them.
        schSummary?.UpdateUserSelectedField(config, mccpDisplayValues);
      }

      // The sort runs again because the new display field may be the sort key.
      SortAccountCards(DataBookmarks.SelectedBookmark.SidebarSortCriteria);
    }

    /// <summary>
    /// Sorts account cards by field name and direction.
    /// </summary>
    /// <param name="sortByItem">Display configuration (mainly for sort direction).</param>
    /// <param name="direction">Sort direction.</param>
    public void SortAccountCards(SidebarDisplayConfiguration sortByItem, SidebarSortOrder direction)
    {
      // The criteria are updated in place with CopyFrom, so other places that hold
      // SidebarSortCriteria see the change.
      DataBookmarks.SelectedBookmark.SidebarSortCriteria.CopyFrom(new SidebarSortCriteria(
        sortByItem.ObjectApiName, 
        sortByItem.FieldApiName, 
        direction));

      SidebarSortCriteria.SaveToVodOptions(DataBookmarks.SelectedBookmark.SidebarSortCriteria);
      IsBookmarkModified = DataBookmarks.CheckIfSelectedBookmarkModified();

      SortAccountCards(DataBookmarks.SelectedBookmark.SidebarSortCriteria);
    }

    /// <summary>
    /// Sorts the account cards.
    /// </summary>
    /// <param name="sortCriteria">Sort criteria (i.e., field to sort on and how - asc/desc).</param>
    public void SortAccountCards(SidebarSortCriteria sortCriteria)
    {
      if (FilteredDataList == null || !FilteredDataList.Any())
      {
        return;
      }

      // formatted_name__v sorts by the formatted name; any other field sorts by the first
      // user-selected display field.
      Func<SchedulerSidebarItem, string> keySelector = (x) => {
        return sortCriteria.FieldName == "formatted_name__v" ? x.AccountFormattedName : x.UserSelectedField1;
      };

      IOrderedEnumerable<SchedulerSidebarItem> result;

      if (IsNumeric(sortCriteria))
      {
        // For numeric sorting, convert string to double
        Func<SchedulerSidebarItem, double> numericKeySelector = (x) =>
        {
          // A value that does not parse sorts as 0. For example, "12.5%" becomes 12.5 and an empty
          // string becomes 0.
          TryParseNumeric(keySelector(x), out double value);
          return value;
        };

        result = sortCriteria.SortDirection == SidebarSortOrder.ASC
          ? FilteredDataList.OrderBy(numericKeySelector)
          : FilteredDataList.OrderByDescending(numericKeySelector);
      }
      else
      {
        // For string sorting (default behavior)
        result = sortCriteria.SortDirection == SidebarSortOrder.ASC
          ? FilteredDataList.OrderBy(keySelector)
          : FilteredDataList.OrderByDescending(keySelector);
      }

      // To prevent duplications by Observable Binding
      FilteredDataList = new ObservableCollection<SchedulerSidebarItem>(result);
    }

    private bool IsNumeric(SidebarSortCriteria sortCriteria)
    {
      Field field = MetadataProvider.GetObjectField(sortCriteria.FieldName, sortCriteria.ObjectName);

      if (field == null)
      {
        return false;
      }

      return field.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Number;
    }

    private bool TryParseNumeric(string input, out double value)
    {
      value = 0;
      if (string.IsNullOrWhiteSpace(input))
      {
        return false;
      }
      // Only one trailing set of '%' is removed, after trimming, so "45 %" still fails to parse on
      // the space unless NumberStyles.Any allows it; parsing uses the app's localization culture.
      var trimmedInput = input.Trim().TrimEnd('%');
      return double.TryParse(trimmedInput, System.Globalization.NumberStyles.Any, LocalizationUtils.Culture, out value);
    }

    /// <summary>
    /// Applying the selected bookmark is refering to renewing the User selected field(s) for dispay (e.g., picklist label display) and also the Sort direction setting.
    /// These items are currently persisted as a string into the corresponding bookmark, unlike filters which are immediately persisted.
    /// </summary>
    public void ApplySelectedBookmark(bool saveFitersInVodOptions = true)
    {
      if (saveFitersInVodOptions)
      {
        // Serialize selected filters for the selected bookmark and save them to a TortenexOptions setting
        string filters = VMSchedulerSidebarFilter.SerializeFilters(DataBookmarks.SelectedBookmark.SidebarFilterItems);

        // Sidebar and list scheduler keep their filters under separate option keys.
        TortenexOptions.updateVodOption(IsSidebar ? TortenexOptions.SIDEBARFILTERS : TortenexOptions.LISTSCHEDULERFILTERS, filters);

        // When selecting/creating a new filter set (bookmark), save it to the database as a bookmark object
        DataBookmarks.SaveBookmarksToDB(true);
      }

      Dictionary<string, string> mccpDisplayValues = SchedulerSidebarItem.GetMCCPDisplayValues(DataBookmarks.SelectedBookmark.SidebarDisplayConfiguration);

      if (FilteredDataList != null)
      {
        foreach (SchedulerSidebarItem item in FilteredDataList)
        {
          item.UpdateUserSelectedField(DataBookmarks.SelectedBookmark.SidebarDisplayConfiguration, mccpDisplayValues);
        }

        if (_hierarchyNavigationHelper != null)
        {

          // ApplyFilterAsync is started on the current synchronization context so it runs on the
          // UI thread. The call is not awaited, so the sort and bookmark checks below run before
          // it finishes.
          Task.Factory.StartNew(
              async () =>
              {
                await _hierarchyNavigationHelper?.ApplyFilterAsync();
              },
              CancellationToken.None,
              TaskCreationOptions.None,
            TaskScheduler.FromCurrentSynchronizationContext());


        }

        // The sort runs after the display fields are updated, because the sort key can be
        // UserSelectedField1.
        SortAccountCards(DataBookmarks.SelectedBookmark.SidebarSortCriteria);
        IsBookmarkModified = DataBookmarks.CheckIfSelectedBookmarkModified();
      }

      RaisePropertyChanged(nameof(NumberOfFilters));
      RaisePropertyChanged(nameof(NumberOfFiltersInNumber));
      RaisePropertyChanged(nameof(IsBookmarkSelected));
    }

    /// <summary>
    /// Gets a datasource of cycle plans for the current sales rep using the app.
    /// </summary>
    public List<SchedulerViewSelectorItem> GetCyclePlanList()
    {
      List<SchedulerViewSelectorItem> cyclePlanCollection = new List<SchedulerViewSelectorItem>();

      IDataService svc = DataServiceFactory.GetInstance();
      svc.ObjectName = "cycle_plan__v";
      svc.SelectFields = new HashSet<string>()
      {
        "id", "name__v", "territory__v", "start_date__v", "end_date__v", "planned_calls__v", "actual_calls__v",
        "attainment_difference__v", "expected_attainment__v"
      };

      // ORDER BY is added to the where clause, so plans come grouped by territory.
      svc.WhereClause = "active__v = 'true' AND IsDeleted = 'false' ORDER BY territory__v";
      svc.Execute();

      bool hasAddedTitle = false;

      foreach (MCyclePlan item in svc.GetSObjects())
      {
        // Don't add if it is out of date or there aren't any accounts that have IDs matching the cycle plan targets. To determine the latter,
          // fetch the matching accounts for the cycle plans.
          if (item.start_date__v.HasValue && item.start_date__v.Value.Date <= DateTime.Today && item.end_date__v.HasValue && item.end_date__v.Value.Date >= DateTime.Today)
          {
            // A full target query runs for each active plan just to count it; a plan with zero
            // accounts in the cache is left out.
            int numAccounts = GetTargetAccountsCount(item.id);
            if (numAccounts > 0)
            {
              // The title is added just before the first plan that qualifies, so no header appears
              // when there are no plans.
              if (!hasAddedTitle)
              {
                cyclePlanCollection.Add(new SchedulerViewSelectorItem(this, CyclePlanText, MyAccountsView.CreateTitleView(CyclePlanText), 0));
                hasAddedTitle = true;
              }
              cyclePlanCollection.Add(new SchedulerViewSelectorItem(this, item.name__v, item.id, item.territory__v, numAccounts, item.attainment_difference__v));
            }
          }
      }

      return cyclePlanCollection;
    }

    /// <summary>
    /// Comparison routine, which will sort first by "furigana" (child account second name) if present - else use AccountNameContent
    /// as a secondary method of sorting.
    /// </summary>
    /// <param name="x">Object to compare.</param>
    /// <param name="y">Object comparison target.</param>
    /// <returns>Sign (+ - 0) indicating comparison results of x to y.</returns>
    protected static int CompareByChildAccountFurigana(SchedulerItemBase x, SchedulerItemBase y)
      {
      // Furigana uses the second/extended name of a child account, so this comparison should be done first.
        int compareResult = MChildAccount.CompareByFurigana(x.ChildAccount, y.ChildAccount);

        // Fall back to the account display names
        if (compareResult == 0)
        {
        // A null name sorts after everything, even when both names are null, so comparing two null
        // names is not symmetric.
        compareResult = x.AccountNameContent == null ? 1 : x.AccountNameContent.CompareTo(y.AccountNameContent);
        }

        return compareResult;
    }

    /// <summary>
    /// Gets/sets the number of accounts in the current account/cycle view.
    /// </summary>
    public string LastSelectedAcctViewOrCyclePlanViewCount
    {
      get
      {
        if (string.IsNullOrEmpty(_lastSelectedCount))
        {
          return string.Empty;
        }

        // The count shows as " (filtered/unfiltered)", for example " (12/40)"; an empty count
        // shows nothing at all.
        return $" ({_lastSelectedCount}/{UnFilteredViewDataCount})";
      }

      set
      {
        SetProperty(ref _lastSelectedCount, value);
      }
    }

    /// <summary>
    /// Gets the total count (subject to filter) of the items.
    /// </summary>
    public int UnFilteredViewDataCount
    {
      get {  return _unFilteredViewDataCount; }
      protected set
      {
        SetProperty(ref _unFilteredViewDataCount, value);
        // The header count depends on this total, so a change here refreshes it as well.
        OnPropertyChanged("LastSelectedAcctViewOrCyclePlanViewCount");
      }
    }

      /// <summary>
      /// Gets a value indicating whether preferences need to be loaded.
      /// </summary>
      public bool SkipSavePreferences { get; private set; }

      /// <summary>
    /// Prepares the account datasource to be applied against. The datasource is the entire list of accounts (from a local variable,
    /// which only carries the account properties that are "relevant"), and the view that is applied.
    /// This prepare step is appropriate to prepare only a subset of the accounts? (e.g., only those that are hierarchial, or the select children account(s) when a hierarchico link is followed.
    /// <remarks>
    /// This yields the base collection - the result sizes are counted unfiltered, and filter is then applied on subsequent calls.
    /// </remarks>
    /// </summary>
    /// <param name="view">View to apply to the saved data source - target account ids are in it.</param>
    protected List<SchedulerItemBase> PrepareDataItems(MyAccountsView view)
    {
      List<SchedulerItemBase> data = null;

      // The three "All" views are recognised by their localized label; any other view name is
      // resolved through MatchingViews by name and id.
      if (view.ViewName == ALL_LABEL)
      {
        data = GetDataForAllAccountTypesView().ToList();
        data.Sort(CompareByChildAccountFurigana);
      }
      else if (view.ViewName == ALL_PERSON_LABEL)
      {
        data = GetDataForAllPersonAccountsView().ToList();
        data.Sort(CompareByChildAccountFurigana);
      }
      else if (view.ViewName == ALL_BUSINESS_LABEL)
      {
        data = GetDataForAllBusinessAccountsView().ToList();
        data.Sort(CompareByChildAccountFurigana);
      }
      else
      {
        // An unmatched view gives null, which makes DoAccountViewFilter return every cached
        // summary.
        data = DoAccountViewFilter(MatchingViews(view.ViewName, view.ViewId));
      }

      // The unfiltered count is recorded before filters run, so the header reads
      // "(filtered/unfiltered)".
      UnFilteredViewDataCount = data.Count;
      IsFilterApplied = DataBookmarks.SelectedBookmark.SidebarFilterItems.Count > 0;
      return FilterTheData(data, DataBookmarks.SelectedBookmark.SidebarFilterItems);
    }

    /// <summary>
    /// This method fills the data source with the account items matching the view.
    /// <remarks>
    /// These set the initial stage for the data source to be ready for filtering/displaying operations. The steps are:
    /// (A) Associate the matching account objects with the current "view" (e.g., cycle plan targets, my saved accounts, etc.)
    /// (B) Special processing for child account selection on a lookup field (e.g., secondary account on cycle plan targets)
    /// (C) Deal with the primary of secondary/primary and child account issue - child accounts should display on both types, primary/secondary accounts logically should be event displayed once - either parent or child account!
    /// 
    /// For a primary/secondary account we want to show the primary account in all cases.
    /// If hierarchy is turned on and a child account is selected, that should be used as the account display
    /// If child account is enabled and child account is selected, thne we use the child account only (do not use the primary account)
    /// </remarks>
    /// </summary>
    /// <param name="view">Source data view.</param>
    public List<SchedulerItemBase> DoAccountViewFilter(MyAccountsView view, CancellationToken? cancellationToken = null)
    {
      List<SchedulerItemBase> data = new List<SchedulerItemBase>();

      if (view == null)
      {
        // A null view returns all cached summaries, children included, and no sort is applied.
        return _allAccounts.Values.ToList();
      }
      try
      {
        HashSet<string> targetIds = new HashSet<string>();
        List<SchedulerItemBase> childData = null;
        Dictionary<string, SchedulerItemBase> personAccountDictionary = new Dictionary<string, SchedulerItemBase>();

        // For hierarchy connection - just find relevant children
        if (view.IsHierarchy)
        {
          // For a hierarchy view, ViewId is the parent account id, so this selects that parent's
          // child link items.
          childData = _allAccounts.Values.Where(x => x.ChildAccount != null && x.ChildAccount.parent_account__v == view.ViewId).ToList();

          foreach (SchedulerItemBase child in childData)
          {
            targetIds.Add(child.ChildAccount.child_account__v);
          }

          if (TortenexSettings.EnableChildAccount)
          {
            foreach (SchedulerItemBase child in childData)
            {
              if (child.IsPersonAccount)
              {
                // With child accounts enabled, a person account child replaces its plain summary
                // below, so it is shown with its link to the parent.
                personAccountDictionary[child.ChildAccount.child_account__v] = child;
              }

            }
          }
        }
        // Selection after an hierarchy element was selected. For person accounts, set the child account as relevant
        // For NPAs, just add the child itself
        else
        {
          if (view.IsChildAccountView)
          {
            foreach (ChildAccountDetail item in GetChildAccountsFromVMAccounts(view, cancellationToken))
            {
              targetIds.Add(item.child_account__v.id);
            }
          }
          else
          {
            // For Sidebar performance - only fetch summaries - busines/physcian accounts are the only saved list types needing details at this time
            foreach (AccountDetail acct in GetAccountsFromVMAccounts(view, false, cancellationToken))
            {
              targetIds.Add(acct.Account.id);
            }
          }
        }


        // Cancellation can be requested between needing account data, and needing account summaries below. Cehck cancellation token here and return
          // an empty datalist if a cancellation has beenrequested.
        if (cancellationToken != null && cancellationToken.Value.IsCancellationRequested)
          return data;
        

        List<SchedulerItemBase> allTargetSummaries = new List<SchedulerItemBase>();
        foreach (string target in targetIds)
        {
          SchedulerItemBase summary;

          // Ids missing from the cache are skipped without notice.
          if (_allAccounts?.TryGetValue(target, out summary) == true)
          {
            allTargetSummaries.Add(summary);
          }
        }

        // Child account case (list data objects are all child accounts - data = list of child account.
        if (view.IsChildAccountView)
        {
          allTargetSummaries.Sort(CompareByChildAccountFurigana);
          return allTargetSummaries;
        }

        foreach (SchedulerItemBase parent in allTargetSummaries)
        {
          if (personAccountDictionary.ContainsKey(parent.AccountId))
          {
            data.Add(personAccountDictionary[parent.AccountId]);
          }
          else
          {
            data.Add(parent);
          }
        }

        data.Sort(CompareByChildAccountFurigana);

        return data;
      }
      catch (Exception)
      {
        return data;

      }
    }

    /// <summary>
    /// Filters the data using currently applied filter + a pre-existing datasource.
    /// <remarks>
    /// First apply MCCP related filters (which make a call similar to the RPC call, returning only account summaries that match the associated cycle plan target data)
    /// Then all of the remaining filters are applied. Note the team filters actually apply directly to the account values as well (e.g., team_xxx) if the associated matching team variable.
    /// </remarks>
    /// </summary>
    /// <param name="input">Datasource to apply the filter against.</param>
    /// <param name="allFilters">List of filters to apply subsequently along with the datasource.</param>
    protected List<SchedulerItemBase> FilterTheData(
      List<SchedulerItemBase> input,
      IEnumerable<SidebarFilterItem> allFilters)
    {
      List<SchedulerItemBase> data = new List<SchedulerItemBase>();

      if (input == null)
      {
        return data;
      }

      // With no filters, the input list itself is returned, not a copy, so callers share the same
      // list instance.
      if (allFilters == null || allFilters.Count() == 0)
      {
        return input;
      }

      // Collect All Childaccount tsf's for all child accounts
      List<MChildAccountTSF> childTSFs = new List<MChildAccountTSF>();
      // Child account TSFs are fetched only when a childaccount_tsf__v filter exists and the
      // current view is a child account view. This reads LastSelectedViewProvider.AccountView, so
      // a null provider throws here. Otherwise childTSFs stays empty and every child item fails
      // that filter table.
      if (allFilters.FirstOrDefault(x => x.TableName == "childaccount_tsf__v") != null && LastSelectedViewProvider.AccountView.IsChildAccountView)
      {
        HashSet<string> childAccountIDs = new HashSet<string>();
        foreach (SchedulerItemBase acc in input)
        {
          if (acc.ChildAccount != null)
          {
            // Both the server id and the mobile id are collected, because a TSF record may refer
            // to either of them.
            childAccountIDs.Add(acc.ChildAccount.id);
              if (!string.IsNullOrEmpty(acc.ChildAccount.mobile_id__v))
              {
              childAccountIDs.Add(acc.ChildAccount.mobile_id__v);
            }
          }
        }

        childTSFs = GetChildAccountTSFs(childAccountIDs.ToList());
      }

      // MCCP filters run first and narrow the list; each item must then pass every table's
      // filters. A table with no filters passes automatically.
      foreach (var item in FilterTheDataMCCP(input, allFilters))
      {
        if (DoFiltersOnItem(item, "account__v", allFilters) &&
            DoFiltersOnItem(item, "address__v", allFilters) &&
            DoFiltersOnItem(item, "tsf__v", allFilters) &&
            DoFiltersOnItem(item, "child_account__v", allFilters) &&
            DoFiltersOnItem(item, "childaccount_tsf__v", allFilters, childTSFs))
        {
          data.Add(item);
        }
      }
      return data;
    }

    /// <summary>
    /// Filters the data based off of MCCP filters.
    /// </summary>
    /// <param name="input">Datasource to apply the filter against.</param>
    /// <param name="allFilters">List of filters to apply subsequently along with the datasource.</param>
    /// <returns>Applied filter records.</returns>
    protected List<SchedulerItemBase> FilterTheDataMCCP(
        List<SchedulerItemBase> input,
        IEnumerable<SidebarFilterItem> allFilters)
    {
      List<SchedulerItemBase> data = new List<SchedulerItemBase>(input);

      // MCCP filters are chained: each pass narrows the previous result, so an account must
      // satisfy every MCCP filter. A filter whose plan has no targets empties the list.
      foreach (var item in allFilters.Where(x => x.HasValidMccpTableName).ToList())
      {
        data = FilterTheDataMCCP(data, item);
      }

      // Removing duplicate summaries
      HashSet<string> seen = new HashSet<string>();
      // HashSet.Add returns false for an id already seen, so only the first summary for each
      // AccountId is kept and its order is preserved; an account that passes through several MCCP
      // filters therefore appears once.
      data.RemoveAll(item => !seen.Add(item.AccountId));

      return data;
    }

    /// <summary>
    /// Filters the data using a single MCCP-supported filter.
    /// <remarks>
    /// First apply mccp related filters; the mccp filter works in a similar way to the RPC call, by returning only account summaries
    /// that match any associated cycle/product channel/target filters.
    /// </remarks>
    /// </summary>
    /// <param name="input">Input data.</param>
    /// <param name="mccpFilter">MCCP filter to apply on the data.</param>
    /// <returns>Matching filter objects for the mccp filter.</returns>
    protected List<SchedulerItemBase> FilterTheDataMCCP(
      List<SchedulerItemBase> input,
      SidebarFilterItem mccpFilter)
    {
      var data = new List<SchedulerItemBase>();

      List<McCyclePlanTarget> targets = VMSchedulerSidebarMCCP.Instance.GetTargets(mccpFilter.MCCP.PlanId);

      if (targets == null || targets.Count == 0)
      {
        return data;
      }

      HashSet<string> targetAccountIds = targets.Select(t => t.AccountId).ToHashSet();
      List<SchedulerItemBase> itemsMatchingAccounts = input.Where(x => targetAccountIds.Contains(x.AccountId)).ToList();
      if (itemsMatchingAccounts.Count == 0)
      {
        return data;
      }

      // An empty product id and "mc_cycle_product_all" are treated the same; in that case the
      // product filter is checked against the channel record rather than a product record.
      bool isProductAll = string.IsNullOrEmpty(mccpFilter.MCCP.ProductId) || mccpFilter.MCCP.ProductId == "mc_cycle_product_all";

      foreach (SchedulerItemBase account in itemsMatchingAccounts)
      {
        // Only the first target found for the account is used, so a second target for the same
        // account in this plan is never checked.
        var target = targets.FirstOrDefault(t => t.AccountId == account.AccountId);
        var channel = target?.Channels.FirstOrDefault(c => c.Model.cycle_channel__v == mccpFilter.MCCP.ChannelId);

        bool matchesCriteria = false;
        // A table name that matches no case leaves matchesCriteria false, so the account is
        // dropped.
        switch (mccpFilter.TableName)
        {
          case "mc_cycle_plan_target__v":
            // A null target, channel or product model makes DoesSobjMeetAllFiltersConditions
            // return false, so the account is dropped rather than kept.
            matchesCriteria = DoesSobjMeetAllFiltersConditions(target?.Model, new List<SidebarFilterItem> { mccpFilter });
            break;
          case "mc_cycle_plan_channel__v":
            matchesCriteria = DoesSobjMeetAllFiltersConditions(channel?.Model, new List<SidebarFilterItem> { mccpFilter });
            break;
          case "mc_cycle_plan_product__v":
            if (isProductAll)
            {
              matchesCriteria = DoesSobjMeetAllFiltersConditions(channel?.Model, new List<SidebarFilterItem> { mccpFilter });
            }
            else
            {
              var cycleProduct = GetCyclePlanProductForCyclePlanChannelAndProductId(channel, mccpFilter.MCCP.ProductId);
              matchesCriteria = DoesSobjMeetAllFiltersConditions(cycleProduct?.Model, new List<SidebarFilterItem> { mccpFilter });
            }
            break;
        }

        if (matchesCriteria)
        {
          data.Add(account);
        }
      }

      return data;
    }

    private McCyclePlanProduct GetCyclePlanProductForCyclePlanChannelAndProductId(McCyclePlanChannel cyclePlanChannel, string productId)
    {
      if (cyclePlanChannel != null)
      {
        if (cyclePlanChannel.Products?.Any() == true)
        {
          // Cycle products are loaded by id so the filter's product id can be mapped to the
          // channel's product entry; only the first product whose product__v matches is used.
          List<MMCCycleProduct> cps = RepoMCCP.GetCycleProductsByCycleProductIds(cyclePlanChannel.Products.Select(x => x.Model.cycle_product__v).ToList());
          if (cps != null && cps.Any())
          {
            MMCCycleProduct cycleProduct = cps.FirstOrDefault(x => x.product__v == productId);
            if (cycleProduct != null)
            {
              return cyclePlanChannel.Products.FirstOrDefault(p => p.Model.cycle_product__v == cycleProduct.id);
            }
          }
        }
      }

      return null;
    }
    /// <summary>
    /// Loads the cycle plan account data for a given cycle plan id.
    /// Calls the common method <see cref="FilterTheData"/>, which will apply the filter for the account items.
    /// </summary>
    /// <param name="cyclePlanId">Cycle plan id to load account datasource for.</param>
    /// <returns>Data loaded from the cycle plan corresponding to its target accounts.</returns>
    protected List<SchedulerItemBase> GetDataFromCyclePlan(string cyclePlanId)
    {
      List<SchedulerItemBase> data = new List<SchedulerItemBase>();

      if (string.IsNullOrEmpty(cyclePlanId))
      {
        return data;
      }

      List<SchedulerItemBase> filteredItems = GetTargetAccounts(cyclePlanId);

      foreach (SchedulerItemBase item in filteredItems)
      {
        data.Add(item);
      }

      UnFilteredViewDataCount = filteredItems.Count;
      IsFilterApplied = DataBookmarks.SelectedBookmark.SidebarFilterItems.Count > 0;

      return FilterTheData(data, DataBookmarks.SelectedBookmark.SidebarFilterItems);
    }

    /// <summary>
    /// Generates target accounts from the cycle plan targets.
    /// </summary>
    /// <param name="cyclePlanId">Source cycle plan to extract target data from.</param>
    /// <returns>Data Source (List) of the target accounts.</returns>
    protected List<SchedulerItemBase> GetTargetAccounts(string cyclePlanId)
    {
      List<SchedulerItemBase> data = new List<SchedulerItemBase>();

      if (string.IsNullOrEmpty(cyclePlanId))
      {
        return data;
      }

      IDataService svc = DataServiceFactory.GetInstance();
      svc.ObjectName = "cycle_plan_target__v";

      // The account summary has all of the fields we need, so this is appropriate - no need to hit the account tables since that is a fairly expensive query.
      svc.SelectFields = GetSelectFieldsForTargetAccounts();
      // Single quotes are doubled so a quote inside the cycle plan id cannot end the string
      // literal in the where clause.
      svc.WhereClause = $"cycle_plan__v = '{cyclePlanId.Replace("'", "''")}'";
      svc.Execute();

      StringBuilder idListBuilder = new StringBuilder();

      // Concatenate the account ids together to avoid the quadratic cost of delegating to the LINQ Contains method
      foreach (MCyclePlanTarget target in svc.GetSObjects())
      {
        string cycle_plan_account__v = target.cycle_plan_account__v;
        if (!string.IsNullOrEmpty(cycle_plan_account__v))
        {
          idListBuilder.Append("[" + cycle_plan_account__v + "]");
        }
      }
      string ids = idListBuilder.ToString();

      // Cycle plan target ids are joined as "[id]" tokens, so each summary costs one substring
      // scan instead of a scan of a list; the brackets stop "123" from matching inside "[41234]".
      // An id holding "[" or "]" could still match across token edges.
      foreach (SchedulerItemBase summary in _allAccounts.Values.Where(summary => ids.Contains("[" + summary.AccountId + "]")))
      {
        data.Add(summary);
      }

      return data;
    }


    /// <summary>
    /// Retrieves a list of select fields to fetch when loading the target accounts for a cycle plan.
    /// </summary>
    /// <returns>A collection of select fields.</returns>
    protected abstract ISet<string> GetSelectFieldsForTargetAccounts();

    /// <summary>
    /// Gets the number of target accounts that available for display in a Cycle Plan.
    /// </summary>
    /// <param name="cyclePlanId">Source cycle plan id.</param>
    private int GetTargetAccountsCount(string cyclePlanId)
    {
      return GetTargetAccounts(cyclePlanId).Count;
    }


    /// <summary>
    /// Gets/sets user selection of the selected account view.
    /// </summary>
    public MyAccountsView SelectedView
    {
      get
      {
        return _selectedView;
      }

      set
      {
        _selectedView = value;
        RaisePropertyChanged(nameof(SelectedView));
      }
    }

    public virtual async Task SelectedViewChangedAction(MyAccountsView changedView)
    {
      if (string.IsNullOrEmpty(changedView?.ViewName))
      {
        return;
      }

      string selectedViewName = LastSelectedViewProvider?.AccountView?.ViewName;
      string selectedViewId = LastSelectedViewProvider?.AccountView?.ViewId;

      // Choosing the view that is already selected, same name and same id, does nothing and loads
      // nothing.
      if (selectedViewName == changedView.ViewName && selectedViewId == changedView.ViewId)
      {
        return;
      }

      // The selection is recorded before the hierarchy entries are pruned, because pruning raises
      // change events on AccountViews.
      SetLastSelectedView(changedView.ViewName, changedView.ViewId);
      var hierachyViewSelectorItems = AccountViews.Where(x => x.AccountView.IsHierarchy).ToList();

      if (changedView.IsHierarchy)
      {

        // Hierarchy entries sit at the front with the newest first, so entries are removed until
        // the chosen level is reached, which keeps it and all older levels.
        foreach (var deleteHierarchyItem in hierachyViewSelectorItems)
        {
          if (deleteHierarchyItem.ViewName == changedView.ViewName)
          {
            break;
          }
          else
          {
            AccountViews.Remove(deleteHierarchyItem);
          }
        }
      }
      else
      {
        foreach (var deleteHierarchyItem in hierachyViewSelectorItems)
        {
          AccountViews.Remove(deleteHierarchyItem);
        }


        // Leaving the hierarchy empties the parent stack and makes each of those parents
        // expandable again.
        while (RepoScheduler.SidebarHierarchyParentItemStack.Count > 0)
        {
          var sidebarItem = RepoScheduler.SidebarHierarchyParentItemStack.Pop();
          sidebarItem.IsHierarchyExpandable = true;
        }
      }

      SelectedView = changedView;
      await LoadDataFromAcctView(LastSelectedViewProvider, SearchTextInput);
    }

    /// <summary>
    /// Loads the data for the current view and returns the filtered data list.
    /// </summary>
    public virtual async Task<ObservableCollection<SchedulerSidebarItem>> GetDataItemsForAccountHierarchyAsync()
    {
      await LoadData(SearchTextInput);
      return FilteredDataList;
    }

    public virtual async Task<ObservableCollection<SchedulerSidebarItem>> GetDataItemsForAccountHierarchyAsync(SchedulerViewSelectorItem view)
    {
      await LoadDataFromAcctView(view, SearchTextInput);
      return FilteredDataList;
    }

    /// <summary>
    /// Loads the page of data for the last selected view via <see cref="LoadDataFromAcctView"/>.
    /// </summary>
    public virtual async Task LoadData(string searchBoxText)
    {
      if (IsAccountHierarchyActive)
      {
        var hierarchyViewItem = AccountViews.FirstOrDefault(x => x.AccountView.IsHierarchy);

        // During Initial Retrieve view cache LastSelectedViewProvider can be ignored if Hierarchy exists
        // For PlanRetrieve changes during the latter that's not applicable and resetting will incorrectly
        // revert the currently selected view.
        if (hierarchyViewItem == null)
        {
          var (name, viewId) = GetPreferredAcctViewFromPreferences();
          SetLastSelectedView(name, viewId);
        }
      }
      await LoadDataFromAcctView(LastSelectedViewProvider, searchBoxText);
    }

    /// <summary>
    /// Check for any resync that changed calculated accounts (bookmarks, MCCP, etc.) during resync,
    /// if so refresh the data.
    /// </summary>
    protected virtual void RefreshDataIfNecessary()
    {
      if (RepoScheduler.SidebarNeedsRefetch)
      {
        if (_allAccounts != null)
        {
          // The cache is cleared before reloading, so accounts that were removed do not stay in
          // it.
          _allAccounts.Clear();
        }

        GetAllAccountSummary();
        // The flag is reset only after the reload finishes; an exception leaves it set, so the
        // next call tries again.
        RepoScheduler.SidebarNeedsRefetch = false;
      }
    }

    public async Task FilterBySearchBoxText(string searchedTxt)
    {
      bool isAscending = true;
      // The search results are always in ascending name order, which replaces any sort order set
      // earlier.
      List<SchedulerSidebarItem> sortedList = isAscending
          ? OriginalDataList.OrderBy(x => x.AccountNameContent).ToList()
          : OriginalDataList.OrderByDescending(x => x.AccountNameContent).ToList();

      if (string.IsNullOrWhiteSpace(searchedTxt))
      {
        FilteredDataList = new ObservableCollection<SchedulerSidebarItem>(sortedList);

      }
      else
      {
        // Clear can throw on this collection; in that case an empty collection is used instead.
        try
        {
        FilteredDataList.Clear();
      }
        catch (Exception)
      {
        FilteredDataList = new ObservableCollection<SchedulerSidebarItem>();
      }

      bool isChildAccountView = LastSelectedViewProvider != null && LastSelectedViewProvider.AccountView.IsChildAccountView;

      IFullTextSearch fts = ServiceLocator.Current.GetInstance<IFullTextSearch>();

      // Full text search is used only when it is enabled, has finished initializing, and the view
      // is not a child account view; otherwise a substring match is done in memory.
      if (TortenexSettings.IsAdvancedSearchEnabled && !isChildAccountView && fts.IsInitializationCompleted)
      {
        // Advanced search on Accounts uses the full text search service, which returns
        // tuples of ids; an item matches when either id equals the account id.
        var results = await fts.FindMatchingAccountsAsync(searchedTxt);

        foreach (var item in sortedList)
        {
          // An item matches when either id in a result pair equals its account id.
          if (results.Any(x => x.Item1 == item.AccountId || x.Item2 == item.AccountId))
          {
            FilteredDataList.Add(item);
          }
        }
      }
      else
      {
        string matchListItemSearchText = searchedTxt.Trim();

        foreach (var item in sortedList)
        {
          if (IsMatchingSearchCriteria(isChildAccountView, item, matchListItemSearchText))
          {
            FilteredDataList.Add(item);
          }
        }
      }
      }

      LastSelectedAcctViewOrCyclePlanViewCount = (FilteredDataList?.Count ?? 0).ToString();
    }

    /// <summary>
    /// Determines if matching search criteria is true.
    /// </summary>
    /// <param name="isChildAccountView">Determines if the view to add items for is a child account view.</param>
    /// <param name="item">Item to check for.</param>
    /// <param name="searchText">Display text to search for.</param>
    private bool IsMatchingSearchCriteria(bool isChildAccountView, SchedulerSidebarItem item, string searchText)
    {
      bool hierarchicalItemFound = (item.AccountNameContent?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0) ||
                                      (item.ParentAccountName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0) ||
                                      (item.ParentFieldText?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0) ||
                                      (item.AccountIdentifier?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0);

      // Account view, match the account name
      if (!isChildAccountView)
      {
        // AccountName has no null check here, unlike the fields above.
        return hierarchicalItemFound || item.AccountName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
      }

      // Child account view for search:
      // 1. Match the account name
      // 2. Match the parent account name or its formatted name
      // 3. Match the hierarchical items or format name(child/parent person account).
      return hierarchicalItemFound ||
        (item.ChildAccount.name__v.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0) ||
        IsMatchingSearchCriteria(item.ChildAccount.child_account__v, searchText) ||
        IsMatchingSearchCriteria(item.ChildAccount.parent_account__v, searchText);
    }

    /// <summary>
    /// Determines if matching search criteria is true.
    /// </summary>
    /// <param name="accountID">Id of the item to check for.</param>
    /// <param name="searchText">Display text to search for.</param>
    private bool IsMatchingSearchCriteria(string accountID, string searchText)
    {
      SchedulerItemBase parentAccount;
      _allAccounts.TryGetValue(accountID, out parentAccount);

      // The lookup uses the cache; an id that is not in it gives no match.
      if (parentAccount != null &&
          (parentAccount.AccountName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
          parentAccount.AccountFormattedName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
          parentAccount.AccountFurigana?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
          parentAccount.AccountIdentifier?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
          parentAccount.AccountSearch_FirstLast?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
          parentAccount.AccountSearch_LastFirst?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0))
      {
        return true;
      }

      return false;
    }

    public string SearchWaterMark => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");
    public string SearchTextInput
    {
      get { return _searchTextInput; }
      // Input is trimmed and null becomes an empty string, so the search always gets text without
      // outer spaces.
      set { SetProperty(ref _searchTextInput, value?.Trim() ?? string.Empty); }
    }

    public async Task ExecuteSearchAsync(string searchText)
    {
      SearchTextInput = searchText;
      // Searches are run one at a time through SynchronizedAsync, so a fast second search does not
      // interleave with the first one on FilteredDataList.
      await _synchronizedAsync.Execute(() => FilterBySearchBoxText(SearchTextInput));
    }

    /// <summary>
    /// Cleanup account views and system resources used by this instance.
    /// In this call we unregister event handling for collection change notifications to <see cref="AccountViews"/>.
    /// </summary>
    public override void Cleanup()
    {
      base.Cleanup();

      if (AccountViews != null)
      {
        // The handler is detached so the collection no longer holds a reference to this instance.
        AccountViews.CollectionChanged -= AccountViews_CollectionChanged;
      }

      if (OriginalDataList != null)
      {
        OriginalDataList.Clear();
        OriginalDataList = null;
      }

      if (FilteredDataList != null)
      {
        // This detaches FilteredDataList_CollectionChanged, which is never attached in the code
        // shown.
        FilteredDataList.CollectionChanged -= FilteredDataList_CollectionChanged;

        FilteredDataList.Clear();
      }

      if (_availableFields != null)
      {
        _availableFields.Clear();
        _availableFields = null;
      }

      if (_availableMccpFields != null)
      {
        _availableMccpFields.Clear();
        _availableMccpFields = null;
      }
    }
  }
}
