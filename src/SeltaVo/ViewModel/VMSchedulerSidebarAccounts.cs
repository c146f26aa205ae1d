/*
 * Scheduler sidebar view model that builds the list of account cards from one of four sources,
 * tried in order: MCCP targets passed in through SchedulerInfo.MCCPTargetSidebarInfo, a cached
 * item list keyed by view name, a cycle plan, or an account view. The result is stored in
 * OriginalDataList, then filtered by the search text and sorted by the selected bookmark's sort
 * criteria. The constructor reads DataBookmarks.SelectedBookmark, so a bookmark must be selected
 * before construction. When a new view key is added, SchedulerInfo.MCCPTargetSidebarItemAccounts
 * is cleared first, and UpdateFilter uses that cache to decide whether filters are shown. Card
 * commands open the account or child account page, open the account's multichannel calendar, or
 * show a modal with the account's call-channel plan details.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using PInvoke;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.Globalization;
using SeltaVo.Metadata;
using SeltaVo.mReport.CSVGenerator;
using SeltaVo.Model;
using SeltaVo.Model.MCCP;
using SeltaVo.Repository;
using SeltaVo.Services;
using SeltaVo.View.Controls.SchedulerSidebar;
using SeltaVo.View.MCCP;
using SeltaVo.View.MySchedule;
using SeltaVo.View.MySchedule.Calendar;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.MCCP;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.MySchedule.Calendar;
using SeltaVo.ViewModel.MySchedule.Calendar.Channel;
using Windows.Storage;

namespace SeltaVo.ViewModel;

public class VMSchedulerSidebarAccounts : VMSchedulerAccountsBase
{
    /// <summary>
    /// Backing field for IsAccountsViewVisible; SetProperty raises the change notification only
    /// when the value actually changes.
    /// </summary>
    private bool _isAccountsViewVisible = false;

    /// <summary>
    /// Command backing fields are filled on first access of their property through ??=, so each
    /// property returns the same command instance afterwards.
    /// </summary>
    private RelayCommand<SchedulerSidebarItem> _navigateToAcctCommand;

    private RelayCommand<SchedulerSidebarItem> _viewAccountCalendarCommand;

    private RelayCommand<SchedulerSidebarItem> _viewPlanDetailsCommand;

    /// <summary>
    /// Parent scheduler; supplies hospital field visibility, and its call-cycle visibility is saved
    /// and turned off before any navigation.
    /// </summary>
    public VMScheduler VMScheduler { get; private set; }

    public VMSchedulerSidebarAccounts(VMScheduler parentVM)
    {
        VMScheduler = parentVM;
        (string viewType, string viewName) = GetPreferredAcctViewFromPreferences();
        SetLastSelectedView(viewType, viewName);
        ReloadFilterItemsFromVodOptions();
        SortAccountCards(DataBookmarks.SelectedBookmark.SidebarSortCriteria);
    }

    public bool IsAccountsViewVisible
    {
        get { return _isAccountsViewVisible; }
        set { SetProperty(ref _isAccountsViewVisible, value); }
    }

    /// <summary>
    /// Forwards the parent's setting, so it only reflects VMScheduler at the moment it is read.
    /// </summary>
    public bool IsHospitalFieldVisible
    {
        get
        {
            return VMScheduler.IsSchedulerHospitalFieldVisible;
        }
    }

    public override bool IsSidebar
    {
        get { return true; }
    }

    /// <summary>
    /// Returns at most one item. MCCPTargetSidebarInfo wins when it and AccountViews are both set,
    /// and the count is the number of selected targets. Otherwise the first cached entry is used,
    /// with its list count. If neither applies, the list is empty.
    /// </summary>
    public override List<SchedulerViewSelectorItem> GetMCCPSendToSchedulerView()
    {
        List<SchedulerViewSelectorItem> dropdownItems = new List<SchedulerViewSelectorItem>();

        if (SchedulerInfo.MCCPTargetSidebarInfo != null && AccountViews != null)
        {
            // The display content serves as both the view's name and its label, and that name is
            // the key that LoadDataFromAcctView and UpdateFilter match against.
            MyAccountsView Accounts = new MyAccountsView(SchedulerInfo.MCCPTargetSidebarInfo.CyclePlanDisplayContent, SchedulerInfo.MCCPTargetSidebarInfo.CyclePlanDisplayContent, false);
            // The as cast leaves Background null if the "ColorE" resource is not a
            // SolidColorBrush.
            Accounts.Background = Application.Current.Resources["ColorE"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
            Accounts.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White);

            var item = new SchedulerViewSelectorItem(this, Accounts.ViewName, Accounts, SchedulerInfo.MCCPTargetSidebarInfo.SelectedVMMCCPTargets?.Count);
            dropdownItems.Add(item);
        }
        else if (SchedulerInfo.MCCPTargetSidebarItemAccounts != null)
        {
            if (SchedulerInfo.MCCPTargetSidebarItemAccounts.Count > 0)
            {
                // Count was checked above, so kvp is a real entry; with several entries it is
                // whichever the dictionary enumerates first.
                var kvp = SchedulerInfo.MCCPTargetSidebarItemAccounts.FirstOrDefault();

                MyAccountsView Accounts = new MyAccountsView(kvp.Key, kvp.Key, false);
                Accounts.Background = Application.Current.Resources["ColorE"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                Accounts.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White);

                var item = new SchedulerViewSelectorItem(this, Accounts.ViewName, Accounts, kvp.Value?.Count);
                dropdownItems.Add(item);
            }
        }


        return dropdownItems;
    }

    /// <summary>
    /// Needs MCCPTargetSidebarInfo and its SelectedVMMCCPTargets to be non-null. Targets whose
    /// Model is null are skipped, so the result can be shorter than the selection.
    /// </summary>
    public ObservableCollection<SchedulerSidebarItem> GetMCCPTargetsData()
    {
        ObservableCollection<SchedulerSidebarItem> data = new ObservableCollection<SchedulerSidebarItem>();

        // Computed once and shared by every item built in the loop below.
        Dictionary<string, string> mccpPostProcessedValues = SchedulerSidebarItem.GetMCCPDisplayValues(DataBookmarks.SelectedBookmark.SidebarDisplayConfiguration);

        // Clears the repository's target-by-account-and-plan cache before the items are rebuilt.
        RepoMCCP.ClearTargetByAccountAndPlanCache();

        foreach (VMMCCPTarget target in SchedulerInfo.MCCPTargetSidebarInfo.SelectedVMMCCPTargets)
        {
            if (target.Model != null)
            {
                SchedulerSidebarItem item = null;

                if (!target.Model.IsChildAccount)
                {
                    // Top-level accounts are converted to lookup data within the MCCP territory
                    // and are not added to _allAccounts here.
                    item = new SchedulerSidebarItem(LookupDataFetcher.DataFetcher.ToLookupData(target.Account, SchedulerInfo.MCCPTargetSidebarInfo.MCCPAccoutnsTerritory), isChildAccount: false);
                }
                else
                {
                    item = new SchedulerSidebarItem(target.ChildAccount, target.Account);

                    // Child items are registered by AccountId; an existing entry with the same id
                    // is overwritten.
                    _allAccounts[item.AccountId] = item;
                }

                item.UpdateUserSelectedField(DataBookmarks.SelectedBookmark.SidebarDisplayConfiguration, mccpPostProcessedValues);
                data.Add(item);
            }
        }

        return data;
    }

    /// <summary>
    /// Source priority is MCCP targets, then the cached list for view.ViewName, then the cycle
    /// plan, then the account view. Only the first two branches update UnFilteredViewDataCount and
    /// IsFilterApplied.
    /// </summary>
    public override async Task LoadDataFromAcctView(SchedulerViewSelectorItem view, string searchBoxText)
    {
        // Runs before the null check, so the refresh happens even when no view is given.
        RefreshDataIfNecessary();

        if (view == null)
        {
            return;
        }

        List<SchedulerSidebarItem> newDataList = new List<SchedulerSidebarItem>();

        if (SchedulerInfo.MCCPTargetSidebarInfo != null && view != null)
        {
            ObservableCollection<SchedulerSidebarItem> SidebarItemList = GetMCCPTargetsData();
            UnFilteredViewDataCount = SidebarItemList.Count;
            // A filter counts as applied whenever the bookmark holds at least one filter item.
            IsFilterApplied = DataBookmarks.SelectedBookmark.SidebarFilterItems.Count > 0;

            // Replaces the list for a known view name; for a new name, the cache is emptied first
            // so that it holds only this view.
            if (SchedulerInfo.MCCPTargetSidebarItemAccounts.ContainsKey(view.ViewName))
            {
                SchedulerInfo.MCCPTargetSidebarItemAccounts[view.ViewName] = SidebarItemList;
            }
            else
            {
                SchedulerInfo.MCCPTargetSidebarItemAccounts.Clear();
                SchedulerInfo.MCCPTargetSidebarItemAccounts.Add(view.ViewName, SidebarItemList);
            }

            // When the requested view is not the MCCP display view, the last selected view is
            // reset to the MCCP display content with no view name.
            if (SchedulerInfo.MCCPTargetSidebarInfo.CyclePlanDisplayContent != view.ViewName)
            {
                SetLastSelectedView(SchedulerInfo.MCCPTargetSidebarInfo.CyclePlanDisplayContent, null);
            }

            newDataList = SidebarItemList != null ? SidebarItemList.ToList() : null;
        }
        else if (SchedulerInfo.MCCPTargetSidebarItemAccounts != null && SchedulerInfo.MCCPTargetSidebarItemAccounts.ContainsKey(view.ViewName))
        {
            // ToList makes a new list of the same item objects, so later changes to
            // OriginalDataList do not alter the cached collection.
            newDataList = SchedulerInfo.MCCPTargetSidebarItemAccounts[view.ViewName].ToList();
            UnFilteredViewDataCount = newDataList.Count;
            IsFilterApplied = DataBookmarks.SelectedBookmark.SidebarFilterItems.Count > 0;
        }
        else if (view.IsCyclePlan)
        {
            newDataList = GetDataFromCyclePlan(view.CyclePlanId).Cast<SchedulerSidebarItem>().ToList();
        }
        else
        {
            newDataList = PrepareDataItems(view.AccountView).Cast<SchedulerSidebarItem>().ToList();
        }

        // Store one copy in the List collection expected by all the downstream call chains
        OriginalDataList = newDataList;

        // Use the same copy to sort the account items already placed in the List for UI rendering
        await FilterBySearchBoxText(searchBoxText);
        // Sorting runs after the search filter, on the data it left behind.
        SortAccountCards(DataBookmarks.SelectedBookmark.SidebarSortCriteria);
    }

    /// <summary>
    /// Filters stay hidden for the MCCP target view and for the single cached view that matches
    /// viewId. Otherwise ShowFilter becomes true when any filter fields are available; with none,
    /// it keeps its previous value.
    /// </summary>
    public override void UpdateFilter(MyAccountsView matched, String viewId)
    {
        if (SchedulerInfo.MCCPTargetSidebarInfo != null && SchedulerInfo.MCCPTargetSidebarItemAccounts != null && SchedulerInfo.MCCPTargetSidebarInfo.CyclePlanDisplayContent == viewId)
        {
            ShowFilter = false;
            if (SchedulerInfo.MCCPTargetSidebarItemAccounts.ContainsKey(viewId))
            {
                // Rebuilds the items from the current targets, which also refreshes the cached
                // list for this view.
                SchedulerInfo.MCCPTargetSidebarItemAccounts[viewId] = GetMCCPTargetsData();
            }
            else
            {
                SchedulerInfo.MCCPTargetSidebarItemAccounts.Clear();
                SchedulerInfo.MCCPTargetSidebarItemAccounts.Add(viewId, GetMCCPTargetsData());
            }
        }
        else if (SchedulerInfo.MCCPTargetSidebarItemAccounts != null && SchedulerInfo.MCCPTargetSidebarItemAccounts.Count == 1
            && SchedulerInfo.MCCPTargetSidebarItemAccounts.FirstOrDefault().Key == viewId)
        {
            ShowFilter = false;
        }
        else if (matched != null && matched.IsChildAccountView && AvailableFilterFields.Count > 0)
        {
            ShowFilter = true;
        }
        else if (AvailableFilterFields.Count > 0)
        {
            ShowFilter = true;
        }
    }

    /// <summary>
    /// Limits target-account queries to the record id, name and cycle plan account fields.
    /// </summary>
    protected override ISet<string> GetSelectFieldsForTargetAccounts()
    {
        return new HashSet<string>() { "id", "name__v", "cycle_plan_account__v" };
    }

    public override void createAccountListItems(List<LookupData> all)
    {
        // Clears both account and child entries. Calling this after createChildAccountListItems
        // would discard the child items, so parent accounts must be created first.
        _allAccounts.Clear();

        Dictionary<string, string> mccpPostProcessedValues = SchedulerSidebarItem.GetMCCPDisplayValues(DataBookmarks.SelectedBookmark.SidebarDisplayConfiguration);

        foreach (LookupData data in all)
        {
            SchedulerSidebarItem item = new SchedulerSidebarItem(data, isChildAccount: false);
            item.UpdateUserSelectedField(DataBookmarks.SelectedBookmark.SidebarDisplayConfiguration, mccpPostProcessedValues);
            _allAccounts[item.AccountId] = item;
        }
    }

    /// <summary>
    /// Adds to _allAccounts without clearing it. A child whose AccountId matches an existing entry
    /// replaces that entry.
    /// </summary>
    public override void createChildAccountListItems(List<LookupData> all)
    {
        Dictionary<string, string> mccpPostProcessedValues = SchedulerSidebarItem.GetMCCPDisplayValues(DataBookmarks.SelectedBookmark.SidebarDisplayConfiguration);
        foreach (LookupData data in all)
        {
            SchedulerSidebarItem item = new SchedulerSidebarItem(data, isChildAccount: true);
            item.UpdateUserSelectedField(DataBookmarks.SelectedBookmark.SidebarDisplayConfiguration, mccpPostProcessedValues);
            _allAccounts[item.AccountId] = item;
        }
    }

    #region MCCP
    /// <summary>
    /// Evaluates to false when no bookmark is selected. SidebarDisplayConfiguration itself is read
    /// without a null guard.
    /// </summary>
    public bool HasMCCP => DataBookmarks.SelectedBookmark?.SidebarDisplayConfiguration.HasMCCP ?? false;

    public RelayCommand<SchedulerSidebarItem> NavigateToAccountCommand
       => _navigateToAcctCommand ??= new RelayCommand<SchedulerSidebarItem>(OnNavigateToAccountCommand);

    void OnNavigateToAccountCommand(SchedulerSidebarItem item)
    {
        if (VMScheduler != null)
        {
            // Saves the current call-cycle visibility into SchedulerInfo before hiding it, so the
            // earlier state can be read back after navigation.
            SchedulerInfo.IsCallCyclesVisible = VMScheduler.IsCallCyclesVisible;
            VMScheduler.IsCallCyclesVisible = false;
        }

        if (item.IsChildAccount)
        {
            // Child accounts open by the child record's id with no record type. Regular accounts
            // below also pass the item's account record type.
            NavigationService.Navigate("child_account__v",
            ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(item.ChildAccount.id, "child_account__v",
            null, eObjectState.ReadOnly, null));
        }
        else
        {
            // Without an AccountId nothing is opened, but call cycles have already been hidden
            // above.
            if (string.IsNullOrEmpty(item?.AccountId))
            {
                return;
            }
            NavigationService.Navigate("account__v",
            ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(item.AccountId, "account__v",
            item.AccountRecordTypeId, eObjectState.ReadOnly, null));
        }
    }



    public RelayCommand<SchedulerSidebarItem> NavigateAccountCalendarCommand
   => _viewAccountCalendarCommand ??= new RelayCommand<SchedulerSidebarItem>(OnNavigateAccountCalendarCommand);

    /// <summary>
    /// Opens the multichannel calendar page with a read-only account view model. As with account
    /// navigation, call-cycle visibility is saved and hidden even when the method returns early.
    /// </summary>
    void OnNavigateAccountCalendarCommand(SchedulerSidebarItem item)
    {
        if (VMScheduler != null)
        {
            SchedulerInfo.IsCallCyclesVisible = VMScheduler.IsCallCyclesVisible;
            VMScheduler.IsCallCyclesVisible = false;
        }
        if (string.IsNullOrEmpty(item?.AccountId))
        {
            return;
        }
        NavigationService.Navigate("MultiChannelCalendar",
            ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(item.AccountId, "account__v",
            item.AccountRecordTypeId, eObjectState.ReadOnly, null));
        
    }
    #endregion






    #region PlanDetails
    /// <summary>
    /// The can-execute check runs the same repository lookups as the command itself, so the button
    /// is enabled only when the item has call channels.
    /// </summary>
    public RelayCommand<SchedulerSidebarItem> ViewPlanDetailsCommand
    => _viewPlanDetailsCommand ??= new RelayCommand<SchedulerSidebarItem>(OnViewPlanDetailsCommand, CanviewPlanDetails);

    /// <summary>
    /// Returns null when the item or its AccountId is empty, when the bookmark's MCCP configuration
    /// has no plan id, or when the account has no target in that plan. Otherwise it returns the
    /// target's plan channels whose parent cycle channel is the call channel. A channel whose
    /// parent is not an MMCCycleChannel compares as null and is left out.
    /// </summary>
    List<MMCCyclePlanChannel> GetCallChannelsForItem(SchedulerSidebarItem item)
    {
        if (string.IsNullOrEmpty(item?.AccountId))
        {
            return null;
        }
        string planId = DataBookmarks.SelectedBookmark?.SidebarDisplayConfiguration?.MCCPConfiguration?.PlanId;
        if (string.IsNullOrEmpty(planId))
        {
            return null;
        }
        var target = RepoMCCP.GetTargetByAccountAndPlan(item.AccountId, planId);
        if (target == null)
        {
            return null;
        }
        var planChannels = RepoMCCP.GetMCCPChannelsByTarget(target.id);
        var callChannels = planChannels.Where(c => (c.GetParent(MMCCyclePlanChannel.CYCLE_CHANNEL_TO_PLAN_CHANNEL_RELATION) as MMCCycleChannel)?.channel_object__v == MMCCycleChannel.CALL_CHANNEL).ToList();
        return callChannels;
    }

    void OnViewPlanDetailsCommand(SchedulerSidebarItem item)
    {
        var callChannels = GetCallChannelsForItem(item);
        if (callChannels == null || callChannels.Count <= 0)
        {
            return;
        }

        // Channels are ordered by product-and-channel label, so the fallback below picks the
        // alphabetically first one.
        var callChannelsViewModel = callChannels.Select(c => new VMMCCyclePlanChannel(c)).OrderBy(c => c.ProductNameAndChannelLabel).ToList();
        string selectedChannelId = DataBookmarks.SelectedBookmark?.SidebarDisplayConfiguration?.MCCPConfiguration?.ChannelId;
        // Matches the configured ChannelId against each channel's cycle channel. If the configured
        // id is missing or not among these channels, the first channel in label order is selected
        // instead.
        var selectedCallChannel = !string.IsNullOrEmpty(selectedChannelId) ? callChannelsViewModel.FirstOrDefault(x => x.Channel.cycle_channel__v == selectedChannelId) : null;

        if (selectedCallChannel == null)
        {
            selectedCallChannel = callChannelsViewModel.FirstOrDefault();
        }

        VMCyclePlanDetails vm = new VMCyclePlanDetails(callChannelsViewModel);
        vm.SelectedChannel = selectedCallChannel;
        // The details control is shown in a modal popup attached to the app's XAML root.
        var popup = new ModalPopup(App.XamlRoot);
        CyclePlanDetailsCtrl ctrl = new(vm, popup);
        popup.Show(ctrl);
    }

    bool CanviewPlanDetails(SchedulerSidebarItem item)
    {
        var callChannels = GetCallChannelsForItem(item);
        return callChannels?.Count > 0;
    }
    #endregion

    /// <summary>
    /// Adds no cleanup of its own; the cached commands and parent reference stay in place.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();
    }
}

/// <summary>
/// Carries the MCCP selection into the sidebar. The targets become cards, the territory is used
/// when converting top-level accounts to lookup data, and the display content serves as the view
/// name and cache key.
/// </summary>
public class MCCPTargetSidebarInfo
{
    public List<VMMCCPTarget> SelectedVMMCCPTargets { get; set; }

    public string MCCPAccoutnsTerritory { get; set; }

    public string CyclePlanDisplayContent { get; set; }
}
