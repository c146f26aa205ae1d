/*
 * Backs the account plan list screen. The full plan set is loaded from RepoAccountPlans once, at
 * construction, into _results. The bound AccountPlansData collection is the visible subset, and it
 * is rebuilt from _results by text search, by filter changes and by deletion. Status and active
 * filter options come from metadata, and every change to them re-runs the filter pass. A row's
 * "more" button builds action items that bind to the View, Edit and Open Account commands, and
 * each command navigates to a view model built through IViewModelBuilder. The constructor runs in
 * a fixed order: commands, then filter options, then data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.AccountPlan
{
    internal class VMAccountPlanList: TortenexObservableObject
    {
        /// <summary>
        /// Resolved once from the service locator when the object is created; the visibility flags,
        /// labels and filter options all read metadata through it.
        /// </summary>
        readonly IMetadataProvider _metadataProvider          = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// yesText and noText serve as both key and label of the two active filter options, and
        /// each plan's active__v is turned into one of these strings so it can be matched against
        /// the selected keys.
        /// </summary>
        readonly string yesText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes");
        readonly string noText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "No");

        /// <summary>
        /// Rows the view shows. It is cleared and refilled in place and never replaced, so bindings
        /// keep pointing at the same instance.
        /// </summary>
        private ObservableCollection<MAccountPlan> _accountPlansData = new ObservableCollection<MAccountPlan>();
        /// <summary>
        /// Every plan loaded from the repository, minus deleted ones; each search and filter pass
        /// starts from this list.
        /// </summary>
        private IList<MAccountPlan> _results = new List<MAccountPlan>();

        /// <summary>
        /// Parallel copies of the status and active filter items, with the same keys but separate
        /// instances; after each filter pass their Selected flags are copied from the live options.
        /// </summary>
        private IList<AccountPlanFilterItem> _previousStatus = new List<AccountPlanFilterItem>();
        private IList<AccountPlanFilterItem> _previousActive = new List<AccountPlanFilterItem>();
        private bool _openAccountEnabled = true;
        private bool _viewAccountPlanEnabled = true;
        private bool _editAccountPlanEnabled = true;
        private ObservableCollection<AccountPlanFilterItem> _statusAllFilters = new ObservableCollection<AccountPlanFilterItem>();
        private ObservableCollection<AccountPlanFilterItem> _activeAllFilters = new ObservableCollection<AccountPlanFilterItem>();

        public RelayCommand GoBack { get; set; }
        public RelayCommand<MAccountPlan> ViewAccountPlanLinkCommand { get; set; }
        public RelayCommand<object> ViewAccountPlanCommand { get; set; }
        public RelayCommand<object> EditAccountPlanCommand { get; set; }
        public RelayCommand<object> OpenAccountCommand { get; set; }

        /// <summary>
        /// Created lazily on first read of NewAccountPlanCommand, and then reused.
        /// </summary>
        private RelayCommand<Button> _newAccountPlanCommand;
        public RelayCommand<Button> NewAccountPlanCommand
        {
            get => _newAccountPlanCommand ?? (_newAccountPlanCommand = new RelayCommand<Button>(OnNewAccountPlanCommand));
        }
        private readonly INavigationService _navigationService;
        private int _count;
        private bool _isFilterApplied;
        /// <summary>
        /// Builds a flyout placed below the pressed button and sets its content to a
        /// RecordTypeSelector that receives the flyout, an object name map for account_plan__v and
        /// the Editing filter.
        /// </summary>
        public void OnNewAccountPlanCommand(Button btn)
        {
            var recordTypeMap = new Dictionary<string, object>
            {
                {"SObjName",  "account_plan__v"}
            };
            TortenexFlyout recordTypeSelectFull = new TortenexFlyout
            {
                IsOpen = false,
                PlacementTarget = btn,
                Placement = PlacementMode.Bottom
            };
            recordTypeSelectFull.Content = new RecordTypeSelector(recordTypeSelectFull,
                 recordTypeMap, ObjectTypeFilter.Editing);
        }

        /// <summary>
        /// Read-only, so the view always binds to the same collection that the search, filter and
        /// delete methods mutate.
        /// </summary>
        public ObservableCollection<MAccountPlan> AccountPlansData
        {
            get
            {
                return _accountPlansData;
            }
        }

        public int Count
        {
            get
            {
                return _count;
            }

            // RowCountText is computed from Count, so both change notifications are raised;
            // without the second one the row label would keep showing the old number.
            private set
            {
                _count = value;
                RaisePropertyChanged("Count");
                RaisePropertyChanged("RowCountText");
            }
        }
        public string RowCountText
        {
            get
            {
                // Count is passed as the argument for the {0} placeholder, so with the default
                // template and 12 rows the text reads "12 rows".
                return MessageManager.getMessageCatalogWithDefault("NUMBER_OF_ROWS", MessageCatalogConstants.MSG_CAT_TABLET, "{0} rows", Count.ToString());
            }
        }
       
        public bool ShowTacticProgress
        {
            get
            {
                // True as soon as any one of the three progress related fields exists on
                // account_plan__v.
                return _metadataProvider.DoesFieldExist("account_plan__v", "progress__v")
                    || _metadataProvider.DoesFieldExist("account_plan__v", "plan_tactic_progress__v")
                    || _metadataProvider.DoesFieldExist("account_plan__v", "percent_complete__v");
            }
        }
        public bool IsFilterApplied
        {
            get
            {
                return _isFilterApplied;
            }
            set
            {
                _isFilterApplied = value;
                RaisePropertyChanged("IsFilterApplied");
            }
        }

        // If  we show the progress, then do not show the percentage.
        // If the percent_complete__v does not exist, then do not show any
        // percentage on this V2 plan dialog
        public bool ShowCompletePercent
        {
            get
            {
                var completePercentField = _metadataProvider.GetFieldDefn("account_plan__v", "percent_complete__v");
                // Example: if both progress__v and percent_complete__v exist, ShowTacticProgress
                // is true and this returns false; if percent_complete__v is the only one of the
                // three, this returns true.
                return !ShowTacticProgress && completePercentField != null;
            }
        }

        public bool AddButtonEnabled
        {
            get
            {
                var describeObjectResult = _metadataProvider.GetDescribeObjectResult("account_plan__v");
                var objectField = _metadataProvider.GetObjectField("mobile_id__v", "account_plan__v");
                // Every part must hold: the object describe exists and is creatable, and
                // mobile_id__v exists and is editable. Any missing piece of metadata gives false.
                return describeObjectResult != null && describeObjectResult.Creatable && objectField != null && objectField.Editable;
            }
        }

        public bool OpenAccountEnabled
        {
            get
            {
                return _openAccountEnabled;
            }

            set
            {
                _openAccountEnabled = value;
                RaisePropertyChanged("OpenAccountEnabled");
            }
        }
        public bool ViewAccountPlanEnabled
        {
            get
            {
                 return _viewAccountPlanEnabled;
            }
            set
            {
                _viewAccountPlanEnabled = value;
                RaisePropertyChanged("ViewAccountPlanEnabled");
            }
        }
        public bool EditAccountPlanEnabled
        {
            get
            {
                return _editAccountPlanEnabled;
            }
            set
            {
                _editAccountPlanEnabled = value;
                RaisePropertyChanged("EditAccountPlanEnabled");
            }
        }

        /// <summary>
        /// The navigation service is resolved before the commands that use it. Filter options are
        /// built before rows are loaded, but Initialize shows every plan without consulting the
        /// filter selection.
        /// </summary>
        public VMAccountPlanList()
        {
            _navigationService =  ServiceLocator.Current.GetInstance<INavigationService>();
            InitializeCommands();
            InitializeFilters();
            Initialize();
        }
        /// <summary>
        /// The label properties read localized catalog text each time they are accessed, falling
        /// back to the given English default.
        /// </summary>
        public string CancelLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }
        public string AddFilterLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ADD_FILTERS, MessageCatalogConstants.MSG_CAT_TABLET, "Add Filter");
            }
        }
        public string ApplyLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply");
            }
        }
        public string FilterLabel
        {
            get
            {
                return TabletMessageManager.GetFilterMessage();
            }
        }
        public string NewLabel
        {
            get
            {
                return CommonMessageManager.GetNewMessage();
            }
        }
        private RelayCommand<Button> _moreButtonClassicCommand;
        public RelayCommand<Button> MoreButtonClassicCommand
        {
            // Created lazily; each click is passed the button, whose Tag carries the row's plan.
            get => _moreButtonClassicCommand ?? (_moreButtonClassicCommand = new RelayCommand<Button>(OnMoreButtonClassicClicked));
        }

        private RelayCommand<object> _filterItemChangedCommand;
        public RelayCommand<object> FilterItemChangedCommand
        {
            get => _filterItemChangedCommand ?? (_filterItemChangedCommand = new RelayCommand<object>(OnFilterItemChanged));
        }
        /// <summary>
        /// The parameter is ignored, and any option change re-runs the whole filter pass over
        /// _results.
        /// </summary>
        public void OnFilterItemChanged(object param)
        {
            UpdateAccountPlanListByFilter();
        }
        /// <summary>
        /// When Tag is set, the action list is rebuilt for that row. A new Flyout is created on
        /// every click. When Tag is null or not a plan, InitVMActionFlyout leaves VMActionFlyout
        /// unchanged, so the previous action list is used as DataContext.
        /// </summary>
        private void OnMoreButtonClassicClicked(Button btn)
        {
            if (btn.Tag != null)
                InitVMActionFlyout(btn.Tag);
            Flyout moreFlyout = new Flyout()
            {
                AreOpenCloseAnimationsEnabled = false,
                FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style,
                Placement = FlyoutPlacementMode.Left,
                Content = new ActionItemListCtrl
                {
                    PlacementTargetButton = btn,
                    DataContext = VMActionFlyout,
                },
            };
            // Attaching replaces whatever flyout the button had from an earlier click, and showing
            // opens it next to the button.
            FlyoutBase.SetAttachedFlyout(btn, moreFlyout);
            FlyoutBase.ShowAttachedFlyout(btn);
        }
        private bool _isAccountsPlanFlyoutOpen = false;
        public bool IsAccountsPlanFlyoutOpen
        {
            get
            {
                return _isAccountsPlanFlyoutOpen;
            }
            set
            {
                _isAccountsPlanFlyoutOpen = value;
                RaisePropertyChanged("IsAccountsPlanFlyoutOpen");
            }
        }
        public string FilterText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_FILTER, MessageCatalogConstants.MSG_CAT_TABLET, "Filter");
            }
        }
        public string StatusLabel
        {
            get
            {
                // Column labels come from field metadata, so they follow the field labels defined
                // for account_plan__v.
                return _metadataProvider.GetObjectFieldLabel("account_plan_status__v", "account_plan__v");
            }
        }
        public string ActiveLabel
        {
            get
            {
                return _metadataProvider.GetObjectFieldLabel("active__v", "account_plan__v");
            }
        }
        /// <summary>
        /// The setters raise no change notification; the filter pass always reads whichever
        /// instance is current.
        /// </summary>
        public ObservableCollection<AccountPlanFilterItem> StatusAllFilters
        {
            get => _statusAllFilters;
            set { _statusAllFilters = value; }
        }
        public ObservableCollection<AccountPlanFilterItem> ActiveAllFilters
        {
            get => _activeAllFilters;
            set { _activeAllFilters = value; }
        }
        VMActionItems _vmActionFlyout;
        public VMActionItems VMActionFlyout { get => _vmActionFlyout; set { _vmActionFlyout = value; RaisePropertyChanged("VMActionFlyout"); } }

        /// <summary>
        /// Builds up to three actions for one plan. View is offered when account_plan__v has a
        /// describe result, View Account when the plan's account id is set and RepoAccounts finds
        /// it, and Edit when IsEditable returns true. The CommandPath strings name command
        /// properties of this class, and each binding uses the plan as Source, so the command is
        /// given that plan.
        /// </summary>
        private void InitVMActionFlyout(object obj)
        {
            MAccountPlan accountPlan = null;

            if (obj is MAccountPlan)
            {
                accountPlan = obj as MAccountPlan;
            }

            if (accountPlan == null)
            {
                return;
            }
            //Build action sheet

            var describeObjectResult = _metadataProvider.GetDescribeObjectResult("account_plan__v");
            var actionItems = new List<ActionItem>();
            if (describeObjectResult != null)
            {
                //Create action item for viewing an account plan
                var viewPlanAction = new ActionItem
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ACCOUNTPLAN_VIEW_ACCOUNT_PLAN, MessageCatalogConstants.MSG_CAT_ACCOUNT_PLAN, "View Account Plan"),
                    CommandPath = "ViewAccountPlanCommand",
                    CommandParameterBinding = new Binding
                    {
                        Source = accountPlan
                    },
                    DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Flyout,
                    DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Icon,
                };

                actionItems.Add(viewPlanAction);
            }

            //Create action item for open account
            if (accountPlan != null && !string.IsNullOrEmpty(accountPlan.account__v) && RepoAccounts.AccountExists(accountPlan.account__v))
            {
                var viewAccountAction = new ActionItem
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW_ACCOUNT, MessageCatalogConstants.MSG_CAT_IPAD, "View Account"),
                    CommandPath = "OpenAccountCommand",
                    CommandParameterBinding = new Binding
                    {
                        Source = accountPlan
                    },
                    DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Flyout,
                    DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Icon,
                };

                actionItems.Add(viewAccountAction);
            }
            if (accountPlan.IsEditable())
            {
                //Create action item for edit account plan
                var editAccountPlanAction = new ActionItem
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "Edit"),
                    CommandPath = "EditAccountPlanCommand",
                    CommandParameterBinding = new Binding
                    {
                        Source = accountPlan
                    },
                    DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Flyout,
                    DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Icon,
                };

                actionItems.Add(editAccountPlanAction);
            }
            // ActionObject keeps the original argument alongside the items.
            VMActionFlyout = new VMActionItems(this, actionItems) { ActionObject = obj };

        }

        /// <summary>
        /// Creates the three commands that the action items name through CommandPath.
        /// </summary>
        private void InitializeCommands()
        {
            ViewAccountPlanCommand = new RelayCommand<object>(OnViewAccountPlanCommand);
            EditAccountPlanCommand = new RelayCommand<object>(OnEditAccountPlanCommand);
            OpenAccountCommand = new RelayCommand<object>(OnOpenAccountCommand);
        }

        /// <summary>
        /// Like the View action, but it opens without a DefaultTab entry. It does nothing when the
        /// plan or its id is missing.
        /// </summary>
        public void OnViewAccountPlanLinkCommand(MAccountPlan selected)
        {
            if (selected == null)
            {
                return;
            }
            string accountPlanId = selected.id;
            if (!string.IsNullOrEmpty(accountPlanId))
            {
                var param = new Dictionary<string, object>();
                param.Add("DisplayObjectName", selected.name__v);

                var modalVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(accountPlanId, "account_plan__v", selected.object_type__v, eObjectState.EX, param);
                _navigationService.Navigate("account_plan__v", modalVM);
            }
        }

        /// <summary>
        /// EX state with DefaultTab "Detail", so the plan opens on its detail tab.
        /// </summary>
        private void OnViewAccountPlanCommand(object item)
        {
            var accountPlan = item as MAccountPlan;
            if (item == null)
            {
                return;
            }
            var param = new Dictionary<string, object>();
            param.Add("DisplayObjectName", accountPlan.name__v);
            param.Add("DefaultTab", "Detail");
            var modalVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(accountPlan.id, "account_plan__v", accountPlan.object_type__v, eObjectState.EX, param);
            _navigationService.Navigate("account_plan__v", modalVM);
        }
        /// <summary>
        /// Same call as View, but in EC state and without a default tab.
        /// </summary>
        private void OnEditAccountPlanCommand(object item)
        {

            var accountPlan = item as MAccountPlan;
            if (item == null)
            {
                return;
            }
            var param = new Dictionary<string, object>();
            param.Add("DisplayObjectName", accountPlan.name__v);
            var modalVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(accountPlan.id, "account_plan__v", accountPlan.object_type__v, eObjectState.EC, param);
            _navigationService.Navigate("account_plan__v", modalVM);
        }
        /// <summary>
        /// Opens the related account in EX state, with no object type and no parameters; nothing
        /// happens when the plan has no account id.
        /// </summary>
        private void OnOpenAccountCommand(object item)
        {
            var accountPlan = item as MAccountPlan;
            if (item == null)
            {
                return;
            }
            string accountId = accountPlan.account__v;
            if (!string.IsNullOrEmpty(accountId))
            {
                var modalVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(accountId, "account__v", null, eObjectState.EX, null);
                _navigationService.Navigate("account__v", modalVM);
            }
        }
        /// <summary>
        /// Rebuilds the visible rows from _results, not from the last search result. statusFilters
        /// and activeFilters are deferred LINQ queries, so they are evaluated again on each
        /// Contains call. When both groups have options, a plan must match both. When only one
        /// group has options, it must match that group. When neither has options, every plan is
        /// kept. Example: if only status "A" and active "Yes" are selected, a plan with status A
        /// and active__v true is shown, and the same plan with active__v false is skipped.
        /// </summary>
        void UpdateAccountPlanListByFilter()
        {
            AccountPlansData.Clear();
            var statusFilters = StatusAllFilters.Where(x => x.Selected).Select(x => x.Key);
            var activeFilters = ActiveAllFilters.Where(x => x.Selected).Select(x => x.Key);
            foreach (var accountPlan in _results)
            {
                if (StatusAllFilters.Count > 0 && ActiveAllFilters.Count > 0)
                {
                    // Any active__v value other than true maps to noText, so an unset value is
                    // filtered as "No".
                    if (!statusFilters.Contains(accountPlan.account_plan_status__v) || !activeFilters.Contains(accountPlan.active__v == true ? yesText : noText))
                    {
                        continue;
                    }
                }
                else if (StatusAllFilters.Count == 0 && ActiveAllFilters.Count > 0)
                {
                    if (!activeFilters.Contains(accountPlan.active__v == true ? yesText : noText))
                    {
                        continue;
                    }
                }
                else if (StatusAllFilters.Count > 0 && ActiveAllFilters.Count == 0)
                {
                    if (!statusFilters.Contains(accountPlan.account_plan_status__v))
                    {
                        continue;
                    }
                }
                AccountPlansData.Add(accountPlan);
            }
            Count = AccountPlansData.Count;
            // The flag is set when at least one option in either group is deselected. It is
            // cleared when every option is selected, including when both groups are empty.
            if (activeFilters.Count() != ActiveAllFilters.Count || statusFilters.Count() != StatusAllFilters.Count)
            {
                IsFilterApplied = true;
            }
            else
            {
                IsFilterApplied = false;
            }
            // Keys match because InitializeFilters creates each live item and its copy from the
            // same value.
            foreach (var item in _previousStatus)
            {
                item.Selected = StatusAllFilters.FirstOrDefault(x => x.Key == item.Key).Selected;
            }
            foreach (var item in _previousActive)
            {
                item.Selected = ActiveAllFilters.FirstOrDefault(x => x.Key == item.Key).Selected;
            }
        }
        /// <summary>
        /// Status options come from the account_plan_status__v picklist for the default object
        /// type, with the entry Name as key and Label as text. Active options are Yes and No, and
        /// only when active__v exists. Each option gets a separate copy in the matching previous
        /// list.
        /// </summary>
        void InitializeFilters()
        {
            string objectTypeId = _metadataProvider.GetDefaultObjectTypeId("account_plan__v");
            var statusValues = _metadataProvider.GetPicklistEntries("account_plan__v", "account_plan_status__v", objectTypeId);
            var activeValues = _metadataProvider.DoesFieldExist("account_plan__v", "active__v") ? new List<string>() { yesText, noText } : new List<string>();
            foreach (var item in statusValues)
            {
                var filterItem = new AccountPlanFilterItem(item.Name, item.Label);
                _statusAllFilters.Add(filterItem);
                var previousFilterItem = new AccountPlanFilterItem(item.Name, item.Label);
                _previousStatus.Add(previousFilterItem);
            }
            foreach (var item in activeValues)
            {
                var filterItem = new AccountPlanFilterItem(item, item);
                _activeAllFilters.Add(filterItem);
                var previousFilterItem = new AccountPlanFilterItem(item, item);
                _previousActive.Add(previousFilterItem);
            }
        }
        /// <summary>
        /// The one repository load. All plans are shown at first, and Count matches the full list.
        /// </summary>
        void Initialize()
        {
            _accountPlansData.Clear();
            _results = RepoAccountPlans.getAccountPlans();
            foreach (var accountPlan in _results)
            {
                _accountPlansData.Add(accountPlan);
            }
            Count = _accountPlansData.Count;
        }

        /// <summary>
        /// Case-insensitive substring match on name__v, starting from _results, so any filter
        /// selection is not applied to the result. Example: "north" matches "Northeast Plan". An
        /// empty or null string shows every plan.
        /// </summary>
        internal void SearchText(string searchString)
        {
            AccountPlansData.Clear();

            if (string.IsNullOrEmpty(searchString))
            {
                foreach (var accountPlan in _results)
                {
                    AccountPlansData.Add(accountPlan);
                }
            }
            else
            {
                foreach (var accountPlan in _results.Where(x => x.name__v.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0).ToList())
                {
                    AccountPlansData.Add(accountPlan);
                }
            }
            Count = AccountPlansData.Count;
        }

        /// <summary>
        /// Removes the plan from the shown rows and from _results, so it does not come back on the
        /// next search or filter pass.
        /// </summary>
        internal void Delete(MAccountPlan data)
        {
            if (data != null)
            {
                AccountPlansData.Remove(data);
                // The static Equals removes every entry equal to data. The list is rebuilt with
                // ToList rather than changed in place.
                _results = _results.Where(x => !Equals(x, data)).ToList();
                Count = AccountPlansData.Count;
            }
        }
    }
}
