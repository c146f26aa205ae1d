/*
 * Manages the cycle plan targets list: applied filters (Filters) and filters being picked
 * (SelectedFilters), row selection, the Save As List and Send to Scheduler actions, and loading
 * targets from the current cycle plan. Filter edits go through Refilter, and the filter popup
 * resets the channel and product pick lists to their first entry. Button visibility comes from
 * multichannel settings and object metadata, and several static flags cache these checks once for
 * every instance. Loading reads the plan's target children, skips some child-account rows, sorts
 * the rest by display name (by furigana first for Japanese users), and shows or hides the targets
 * tab.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.View.Controls;
using Microsoft.UI.Xaml;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Metadata;
using SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Model.SharedData;
using SeltaVo.View.Controls.MCCP;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.View.MySchedule;
using SeltaVo.Repository;
using System;
using System.Collections.ObjectModel;
using SQLite;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.DataUtilities;
using SeltaVo.Model.MCCP;
using HtmlAgilityHTMLSanitizerExtension;
using Microsoft.UI.Private.Controls;
using CommunityToolkit.WinUI.Helpers;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Dispatching;
using Windows.ApplicationModel.Resources;

namespace SeltaVo.ViewModel.MCCP
{
    public partial class VMMCCPTargets : TortenexObservableObject
    {
        /// <summary>
        /// Key into the cycle plan's Children dictionary for target records; InitData and
        /// InitTargetData do nothing with the plan's children unless this key is present.
        /// </summary>
        private const string MCCP_BASE_OBJECT = "mc_cycle_plan_targets__vr";
        /// <summary>
        /// Static, so the localized text is read once when the type initializes, with "None" as the
        /// fallback.
        /// </summary>
        private static string noneText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NONE, MessageCatalogConstants.MSG_CAT_COMMON, "None");
        /// <summary>
        /// Static list, shared by every instance of this view model.
        /// </summary>
        public static IList<string> TargetGroupFields = new List<string>();

        /// <summary>
        /// Nullable caches: null means the flag has not been computed yet.
        /// </summary>
        private static bool? _hasFLSChannelStatus = null;
        private static bool? _hasFLProductStatus = null;
        /// <summary>
        /// Static list, shared by every instance.
        /// </summary>
        public static IList<MCCPTargetPullinField> PullingFields = new List<MCCPTargetPullinField>();

        /// <summary>
        /// Matches by FilterType and FilterText, not by reference, so a new item equal in both
        /// counts as present. isSelectedFilter picks which collection to search: false searches
        /// Filters, true searches SelectedFilters. A null item, or a null or empty collection,
        /// returns false.
        /// </summary>
        private bool FiltersContainsFilterItem(MCCPTargetFilterItem item, bool isSelectedFilter = false)
        {
            bool containsItem = false;
            if(!isSelectedFilter && Filters != null && Filters.Count > 0 && item != null)
            {
                var itemsFound = from x in Filters where x.FilterType == item.FilterType && x.FilterText == item.FilterText select x;
                if(itemsFound != null && itemsFound.Count() > 0)
                {
                    containsItem = true;
                }
            }
            else if(isSelectedFilter && SelectedFilters != null && SelectedFilters.Count > 0 && item != null)
            {
                var itemsFound = from x in SelectedFilters where x.FilterType == item.FilterType && x.FilterText == item.FilterText select x;
                if(itemsFound != null && itemsFound.Count() > 0) {
                    containsItem = true;
                }
            }
            return containsItem;
        }

        #region ClearCommand
        /// <summary>
        /// Read from the message catalog on every access, with an English fallback.
        /// </summary>
        public string MessageClearFilterConfirmation { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSC_COMMON_CLEAR_FILTER_CONFIRM, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure you want to clear the filter criteria?"); } }

        /// <summary>
        /// Only SelectedFilters is checked, so applied Filters with nothing selected still leave
        /// the clear action disabled.
        /// </summary>
        public bool CanClearCommand()
        {
            return (SelectedFilters != null) && SelectedFilters.Any();
        }

        /// <summary>
        /// Only shows the yes/no prompt; ClearCommandConfirmed does the clearing when the user
        /// confirms. Nothing is shown if no filters are selected.
        /// </summary>
        public async Task ClearFilterCriteria()
        {
            if(CanClearCommand())
            {
                TortenexWarningYesNo ynView = new TortenexWarningYesNo(MessageClearFilterConfirmation, ClearCommandConfirmed, null);
                await ynView.Show(null);
            }
        }

        /// <summary>
        /// Filters are emptied and Refilter runs before SelectedFilters is cleared, so the target
        /// list no longer uses any filter. The pick lists then go back to index 0 so the popup
        /// starts from its first entries.
        /// </summary>
        private void ClearCommandConfirmed(object sender, RoutedEventArgs args)
        {
            Filters.Clear();
            Refilter();
            SelectedFilters.Clear();

            // Filters changed without a setter, so bindings on IsZeroFilters are notified by hand.
            RaisePropertyChanged(nameof(IsZeroFilters));
            if(ChannelPickList != null && ChannelPickList.Count > 0)
            {
                // The channel index goes through ChangeSelectedChannelPickListIndex, while the
                // product index is set through its property directly.
                ChangeSelectedChannelPickListIndex(0);
            }
            if(ProductPickList != null && ProductPickList.Count > 0)
            {
                SelectedProductPickListIndex = 0;
            }
        }
        #endregion


        #region DeleteFilterCommand
        /// <summary>
        /// Created on first read and cached in _deleteFilterCommand, so every binding gets the same
        /// command instance.
        /// </summary>
        public RelayCommand<object> DeleteFilterCommand
        {
            get
            {
                return _deleteFilterCommand ?? (_deleteFilterCommand = new RelayCommand<object>(OnDeleteFilterCommand));
            }
        }

        /// <summary>
        /// Removes an applied filter. For a Field filter that also appears in SelectedFilters (type
        /// and text match), the selected copy is removed too, so deleting a field filter also
        /// removes its pending pick. Refilter runs only when something was removed, but
        /// IsZeroFilters is raised in every case.
        /// </summary>
        private void OnDeleteFilterCommand(object sender)
        {
            if(sender != null && sender is MCCPTargetFilterItem)
            {
                MCCPTargetFilterItem mccpTargetFilterItem = sender as MCCPTargetFilterItem;
                if(Filters.Contains(mccpTargetFilterItem))
                {
                    Filters.Remove(mccpTargetFilterItem);
                    if(mccpTargetFilterItem.FilterType == MCCPTargetFilterType.Field && FiltersContainsFilterItem(mccpTargetFilterItem, true))
                    {
                        // Matches on FilterText alone and takes the first hit, so only one entry
                        // with that text is removed even if there are duplicates.
                        var itemFound = (from x in SelectedFilters where x.FilterText == mccpTargetFilterItem.FilterText select x).FirstOrDefault();
                        if (itemFound != null)
                        {
                            SelectedFilters.Remove(itemFound);
                        }
                    }
                    Refilter();
                }
            }
            RaisePropertyChanged(nameof(IsZeroFilters));
        }
        #endregion


        #region DeleteSelectedFilterCommand
        public RelayCommand<object> DeleteSelectedFilterCommand
        {
            get
            {
                return _deleteSelectedFilterCommand ?? (_deleteSelectedFilterCommand = new RelayCommand<object>(OnDeleteSelectedFilterCommand));
            }
        }

        /// <summary>
        /// Removes from SelectedFilters only; applied Filters and the target list stay as they are,
        /// so Refilter is not called.
        /// </summary>
        private void OnDeleteSelectedFilterCommand(object sender)
        {
            if(sender != null && sender is MCCPTargetFilterItem)
            {
                MCCPTargetFilterItem mccpTargetFilterItem = sender as MCCPTargetFilterItem;
                if(SelectedFilters.Contains(mccpTargetFilterItem))
                {
                    SelectedFilters.Remove(mccpTargetFilterItem);
                }
            }
            RaisePropertyChanged(nameof(IsZeroFilters));
        }
        #endregion


        #region DisplayFilterPopup
        /// <summary>
        /// Opening the popup with no applied filters moves both pick lists back to index 0. The
        /// value input is hidden and emptied whenever SelectedFieldPickListIndex1 is 0, on opening
        /// and on closing alike.
        /// </summary>
        public bool DisplayFilterPopup {
            get
            {
                return _displayFilterPopup;
            }
            set
            {
                _displayFilterPopup = value;
                RaisePropertyChanged(nameof(DisplayFilterPopup));
                if(_displayFilterPopup && Filters != null && Filters.Count == 0)
                {
                    if(ChannelPickList != null && ChannelPickList.Count > 0)
                    {
                        ChangeSelectedChannelPickListIndex(0);
                    }
                    if(ProductPickList != null && ProductPickList.Count > 0)
                    {
                        SelectedProductPickListIndex = 0;
                    }
                }

                if(SelectedFieldPickListIndex1 == 0)
                {
                    ShowValue = false;
                    ValueText = string.Empty;
                }
            }
        }
        #endregion


        #region Select All / Deselect All Targets
        public RelayCommand<MCCPTargets> SelectAllCommand
        {
            get
            {
                return _selectAllCommand ?? (_selectAllCommand = new RelayCommand<MCCPTargets>(OnSelectAllCommand));
            }
        }

        /// <summary>
        /// Acts only when the list's ItemsSource is an ObservableCollection of VMMCCPTarget. Each
        /// row not yet selected is added, so rows that are already selected are not added twice.
        /// </summary>
        private void OnSelectAllCommand(MCCPTargets target)
        {
            if(target != null && target.TargetsListView != null && target.TargetsListView.ItemsSource != null && target.TargetsListView.ItemsSource is ObservableCollection<VMMCCPTarget>)
            {
                var targetsSource = target.TargetsListView.ItemsSource as ObservableCollection<VMMCCPTarget>;
                if(targetsSource != null && targetsSource.Count > 0)
                {
                    foreach(var item in targetsSource)
                    {
                        if(!target.TargetsListView.SelectedItems.Contains(item))
                        {
                            target.TargetsListView.SelectedItems.Add(item);
                        }
                    }
                }
            }
        }

        public RelayCommand<MCCPTargets> DeselectAllCommand
        {
            get
            {
                return _deselectAllCommand ?? (_deselectAllCommand = new RelayCommand<MCCPTargets>(OnDeselectAllCommand));
            }
        }

        /// <summary>
        /// Removes index 0 until SelectedItems is empty, so the selection is emptied one row at a
        /// time.
        /// </summary>
        private void OnDeselectAllCommand(MCCPTargets target)
        {
            if(target != null && target.TargetsListView != null && target.TargetsListView.SelectedItems != null && target.TargetsListView.SelectedItems.Count > 0)
            {
                while(target.TargetsListView.SelectedItems.Count > 0)
                {
                    target.TargetsListView.SelectedItems.RemoveAt(0);
                }
            }
        }
        #endregion


        #region Add to List button
        /// <summary>
        /// The setter cannot turn the button on when SupportShowAddToListButton is false: setting
        /// true then stores false and still raises the change.
        /// </summary>
        public bool ShowAddToListButton
        {
            get
            {
                return _showAddToListButton;
            }
            set
            {
                if (!SupportShowAddToListButton)
                {
                    _showAddToListButton = false;
                }
                else
                {
                    _showAddToListButton = value;
                }
                RaisePropertyChanged(nameof(ShowAddToListButton));
            }
        }

        public bool EnableAddToListButton
        {
            get
            {
                return _enableAddToListButton;
            }
            set
            {
                _enableAddToListButton = value;
                RaisePropertyChanged(nameof(EnableAddToListButton));
            }
        }

        /// <summary>
        /// Uses SetProperty instead of the field-and-RaisePropertyChanged pattern of the other
        /// setters here.
        /// </summary>
        public bool EnableSendToSchedulerButton {
            get
            {
                return _enableSendToSchedulerButton;
            }
            set
            {
                SetProperty(ref _enableSendToSchedulerButton, value);
            }
        }

        /// <summary>
        /// Cached once for the whole process; setting or metadata changes after the first read are
        /// not seen.
        /// </summary>
        private static bool? _supportShowAddToListButton = null;
        /// <summary>
        /// True only if the mccp_enable_actions_my_plan__v setting names account_list__v and the
        /// account_list__v object describes as creatable. This uses the static MetadataProvider,
        /// not the instance _metadataProvider.
        /// </summary>
        public static bool SupportShowAddToListButton
        {
            get
            {
                if (!_supportShowAddToListButton.HasValue)
                {
                    // Starts as true and is lowered to false by either failed check.
                    _supportShowAddToListButton = true;
                    string mccp_enable_actions_my_plan = TortenexSettings.GetSetting("mccp_enable_actions_my_plan__v", "multichannel_settings__v");
                    // Contains is a substring test on the raw setting text, so account_list__v can
                    // appear anywhere in it.
                    if (string.IsNullOrEmpty(mccp_enable_actions_my_plan) || !mccp_enable_actions_my_plan.Contains("account_list__v"))
                    {
                        _supportShowAddToListButton = false;
                    }
                    else
                    {
                        DescribeObjectResult result = MetadataProvider.GetDescribeObjectResult("account_list__v");
                        if (result == null || result.Creatable == false)
                        {
                            _supportShowAddToListButton = false;
                        }
                    }
                }
                return _supportShowAddToListButton.Value;
            }
        }

        /// <summary>
        /// Holds the rows picked for Save As List; OnCreateListCreateCommand reads the backing
        /// field and clears the list afterwards.
        /// </summary>
        public IList<object> SelectedTargets
        {
            get
            {
                return _selectedTargets;
            }
            set
            {
                _selectedTargets = value;
                RaisePropertyChanged(nameof(SelectedTargets));
            }
        }

        /// <summary>
        /// The label is looked up once and cached in _accountListNameLabel; "Account List Name" is
        /// the fallback.
        /// </summary>
        public string AccountListNameLabel
        {
            get
            {
                if (_accountListNameLabel != null)
                {
                    return _accountListNameLabel;
                }
                else {
                    string nameLabel = _metadataProvider.GetObjectFieldLabel("name__v", "account_list__v", "Account List Name");
                    _accountListNameLabel = nameLabel;
                    return nameLabel;
                }
            }
        }

        public string SelectAllButtonLabel { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_SELECTALL, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "Select All"); } }

        public string DeselectAllButtonLabel { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DESELECT_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "Deselect All"); } }

        public string AddToListButtonLabel { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAVE_AS_LIST, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Save As List"); } }

        public string SendToSchedulerButtonLabel { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SEND_TO_SCHEDULER, MessageCatalogConstants.MSG_CAT_COMMON, "Send to Scheduler"); } }
        public string AddFilterButtonLabel { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ADD_FILTERS, MessageCatalogConstants.MSG_CAT_TABLET, "Add Filter"); } }

        /// <summary>
        /// Computed on each read from the two show flags, so it is true if either action button can
        /// show.
        /// </summary>
        public bool EnableSelectButton
        {
            get
            {
                return ShowAddToListButton || ShowSendToSchedulerButton;
            }
        }
        #endregion
        #region Send to Scheduler button
        /// <summary>
        /// Recomputed on every read, with no cache. It returns false if the plan owner is not the
        /// current user, if the setting does not name call2__v, if call2__v is not creatable, if
        /// the plan is not in_progress__v or today is outside its dates, or if
        /// mccp_send_to_sched_type__v has neither "0" nor "1". For example, a plan in progress that
        /// starts tomorrow gives false.
        /// </summary>
        public bool ShowSendToSchedulerButton
        {
            get
            {
                GetUserInfoResult user = _metadataProvider.GetUserInfo();
                // The owner check is skipped when the plan model or user info is missing, so
                // missing data does not hide the button.
                if(VMMCCP != null && VMMCCP.CurrentMCCyclePlan != null && VMMCCP.CurrentMCCyclePlan.Model != null
                    && user != null && VMMCCP.CurrentMCCyclePlan.Model.ownerid__v != user.userId)
                {
                    return false;
                }

                string mccpEnableActionsMyPlan = TortenexSettings.GetSetting("mccp_enable_actions_my_plan__v", "multichannel_settings__v");
                if (string.IsNullOrEmpty(mccpEnableActionsMyPlan) || !mccpEnableActionsMyPlan.Contains("call2__v"))
                {
                    return false;
                }
                DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult("call2__v");
                if (result == null || result.Creatable == false)
                {
                    return false;
                }
                if (VMMCCP != null && VMMCCP.CurrentMCCyclePlan != null && VMMCCP.CurrentMCCyclePlan.CyclePlan != null)
                {
                    MMCCyclePlan currentPlanObject = VMMCCP.CurrentMCCyclePlan.CyclePlan;
                    // Dates are compared with today's date, so a plan that ends today still
                    // passes; a start date after the end date always fails.
                    if (currentPlanObject.mc_cycle_plan_status__v != "in_progress__v" || (currentPlanObject.start_date__v > System.DateTime.Today)
                        || (currentPlanObject.end_date__v < System.DateTime.Today) || (currentPlanObject.start_date__v > currentPlanObject.end_date__v))
                    {
                        return false;
                    }
                }
                string mccp_send_to_sched_type = TortenexSettings.GetSetting("mccp_send_to_sched_type__v", "multichannel_settings__v");
                // A substring test: any value containing "0" or "1" passes here, while
                // OnSendToSchedulerCommand compares with "1" exactly.
                if(string.IsNullOrEmpty(mccp_send_to_sched_type) || !((mccp_send_to_sched_type.Contains("0")) || mccp_send_to_sched_type.Contains("1")))
                {
                    return false;
                }
                return true;
            }
        }

        public RelayCommand SendToSchedulerCommand
        {
            get
            {
                return _sendToSchedulerCommand ?? (_sendToSchedulerCommand = new RelayCommand(OnSendToSchedulerCommand));
            }
        }

        /// <summary>
        /// Uses the IsSelected flag on each Targets row, not the list view's selection. The
        /// selected rows, the plan's territory and the plan's name go into the sidebar info handed
        /// to the schedule view.
        /// </summary>
        private void OnSendToSchedulerCommand()
        {
            if(Targets != null)
            {
                var selectedTargets = from x in Targets where x.IsSelected == true select x;
                if(selectedTargets.Count() > 0)
                {
                    if(VMMCCP != null && VMMCCP.CurrentMCCyclePlan != null && VMMCCP.CurrentMCCyclePlan.CyclePlan != null)
                    {
                        var sidebarInfo = new MCCPTargetSidebarInfo
                        {
                            SelectedVMMCCPTargets = (from x in Targets where x.IsSelected == true select x).ToList<VMMCCPTarget>(),
                            MCCPAccoutnsTerritory = VMMCCP.CurrentMCCyclePlan.CyclePlan.territory__v,
                            CyclePlanDisplayContent = VMMCCP.CurrentMCCyclePlan.CyclePlan.name__v,
                        };
                        string mccp_send_to_sched_type = TortenexSettings.GetSetting("mccp_send_to_sched_type__v", "multichannel_settings__v");
                        // The Scheduler view opens only when the type is exactly "1" and
                        // enable_list_scheduler__v is true; "0", or "1" with that flag off, opens
                        // the Week view on today.
                        if(mccp_send_to_sched_type == "1" && TortenexSettings.GetBooleanWithDefault("enable_list_scheduler__v", false))
                        {
                            MyScheduleView.OpenMySchedule(CalendarViewType.Scheduler, DateTime.Today, this, null, sidebarInfo);
                        }
                        else
                        {
                            MyScheduleView.OpenMySchedule(CalendarViewType.Week, DateTime.Today, this, null, sidebarInfo);
                        }
                    }
                }
            }
        }
        #endregion
        #region Create List
        public RelayCommand CreateListCreateCommand
        {
            get => _createListCreateCommand ?? (_createListCreateCommand = new RelayCommand(OnCreateListCreateCommand));
        }

        /// <summary>
        /// Stops on a blank name or an empty selection. Otherwise it creates the list record and
        /// then adds the account ids of selected VMMCCPTarget rows that have an Account; other rows
        /// are skipped. The selection is cleared at the end.
        /// </summary>
        private void OnCreateListCreateCommand()
        {
            if (string.IsNullOrWhiteSpace(CreateListName) || _selectedTargets == null || _selectedTargets.Count == 0)
            {
                return;
            }
            // The owner is the current user's id, or null when there is no user info.
            var accountList = new AccountList(null, CreateListName, CreateListIcon, _metadataProvider.GetUserInfo()?.userId, 0);
            accountList.create();
            List<string> accountIds = new List<string>();
            foreach(var item in _selectedTargets)
            {
                if(item != null && item is VMMCCPTarget && (item as VMMCCPTarget).Account != null)
                {
                    accountIds.Add((item as VMMCCPTarget).Account.id);
                }
            }
            accountList.addAccounts(accountIds);
            // Clears through the property, which returns the same list as _selectedTargets.
            SelectedTargets.Clear();
        }
        #endregion

        #region ChildAccountSupport
        /// <summary>
        /// Null until IsChildAccountSupportedInCall first computes it; kept for the whole process.
        /// </summary>
        private static bool? _isChildAccountSupportedInCall = null;
        public static bool IsChildAccountSupported
        {
            get
            {
                return MMCCyclePlanTarget.IsChildAccountSupported;
            }
        }
        /// <summary>
        /// True only if child accounts are supported for plan targets and call2__v has a
        /// location_name__v field; the result is cached after the first read.
        /// </summary>
        public static bool IsChildAccountSupportedInCall
        {
            get
            {
                if(!_isChildAccountSupportedInCall.HasValue)
                {
                    _isChildAccountSupportedInCall = false;
                    if (VMMCCPTargets.IsChildAccountSupported && MetadataProvider.DoesFieldExist("call2__v", "location_name__v"))
                    {
                        _isChildAccountSupportedInCall = true;
                    }
                }
                return _isChildAccountSupportedInCall.Value;
            }
        }
        #endregion


        /// <summary>
        /// Can be set only from within the same assembly.
        /// </summary>
        public bool PersistSortAction {get; internal set;}

        #region Load data
        /// <summary>
        /// Loads targets first. Then, if the plan has target children, it loads the channel pick
        /// list for the plan id, selects its first entry, clears both filter collections and sets
        /// RelatedListType back to Target.
        /// </summary>
        private void InitData() 
        {
            InitTargetData();
            if (VMCyclePlan != null && VMCyclePlan.CyclePlan != null && VMCyclePlan.CyclePlan.Children != null 
                && VMCyclePlan.CyclePlan.Children.Count > 0 && VMCyclePlan.CyclePlan.Children.ContainsKey(MCCP_BASE_OBJECT))
            {
                ChannelPickList = RepoMCCP.GetChannelPickList(VMCyclePlan.CyclePlan.id);
                if (ChannelPickList != null && ChannelPickList.Count > 0)
                {
                    ChangeSelectedChannelPickListIndex(0);
                }
                if (Filters != null)
                {
                    Filters.Clear();
                    if (SelectedFilters != null)
                    {
                        SelectedFilters.Clear();
                    }
                    RelatedListType = MCCPTargetRelatedListType.Target;
                }
            }
        }

        /// <summary>
        /// Builds VMMCCPTarget rows from the plan's target children, sorts them and refills
        /// Targets. When rows remain, the targets tab is shown; in every other case Targets is
        /// emptied and the tab is hidden. UpdateTargetsSelected runs on both paths.
        /// </summary>
        private void InitTargetData()
        {
            if (VMCyclePlan != null && VMCyclePlan.CyclePlan != null && VMCyclePlan.CyclePlan.Children != null 
                && VMCyclePlan.CyclePlan.Children.Count > 0 && VMCyclePlan.CyclePlan.Children.ContainsKey(MCCP_BASE_OBJECT))
            {
                IList<SObject> children = VMCyclePlan.CyclePlan.Children[MCCP_BASE_OBJECT];
                if (children != null && children.Count > 0)
                {
                    // Cleared only once children exist; the empty path below clears it again, so
                    // stale rows never remain.
                    Targets.Clear();
                    IList<VMMCCPTarget> interactionList = new List<VMMCCPTarget>();
                    foreach (var item in children)
                    {
                        MMCCyclePlanTarget planTarget = item as MMCCyclePlanTarget;
                        if (planTarget != null)
                        {
                            // A child-account row without a child_account__v id is skipped.
                            if (planTarget.IsChildAccount && string.IsNullOrEmpty(planTarget.child_account__v))
                            {
                                continue;
                            }
                            // Each row gets a back reference to this view model.
                            interactionList.Add(new VMMCCPTarget(planTarget) { VMMCCPTargets = this });
                        }
                    }

                    // For a user language starting with "JA" (any case) while child accounts are
                    // supported, rows sort by furigana, then by display name. A null language
                    // makes the comparison false and uses the other branch. Rows without a Model
                    // are dropped in both branches.
                    if(_metadataProvider.GetUserInfo().userLanguage?.StartsWith("JA", System.StringComparison.OrdinalIgnoreCase) == true && VMMCCPTargets.IsChildAccountSupported)
                    {
                        // Sort given the furigana and the display name
                        interactionList = interactionList.Where(x => x.Model != null && ((x.Account != null && !string.IsNullOrEmpty(x.Account.formatted_name__v)) || (!string.IsNullOrEmpty(x.Model.location__v) && !string.IsNullOrEmpty(x.Model.parent_child_name__v))))
                            .OrderBy(x => x.Model.furigana__v)
                            .ThenBy(x => x.Model.IsChildAccount ? x.Model.parent_child_name__v : x.Account.formatted_name__v).ToList();
                    } else
                    {
                        // Sort given the display name
                        interactionList = interactionList.Where(x => x.Account != null && !string.IsNullOrEmpty(x.Account.formatted_name__v) && x.Model != null).OrderBy(x => x.Model.IsChildAccount ? x.Model.parent_child_name__v : x.Account.formatted_name__v).ToList();
                    }

                    // Filtering may leave nothing, for example when every row lacks a formatted
                    // account name, and then the empty path runs.
                    if (interactionList != null && interactionList.Count > 0)
                    {
                        foreach (var item in interactionList)
                        {
                            Targets.Add(item);
                        }

                        RaisePropertyChanged(nameof(Targets));
                        // The return skips the empty path below, which would clear Targets and
                        // hide the tab.
                        VMMCCP.ShowTargetsTab = true;
                        UpdateTargetsSelected();
                        return;
                    }
                }
            }
            // Reached when the plan, its target children or the sorted rows are missing or empty.
            if (Targets != null)
            {
                Targets.Clear();
            }
            RaisePropertyChanged(nameof(Targets));
            VMMCCP.ShowTargetsTab = false;
            UpdateTargetsSelected();
        }
        #endregion
    }
}
