/*
 * Loads the multichannel cycle plans that apply to a call's account and shows the products of the
 * chosen plan as sortable table rows grouped by channel. InitializeData queries plans for the
 * call's territory. It keeps those active today that have a target row for the account, or for a
 * child account at a location, and selects the first one. Assigning CurrentMCCyclePlan then runs
 * GetMCCyclePlanProducts, which walks target, channel, cycle product, plan channel and plan
 * product records into ProductData. SortProductTableData turns ProductData into ProductTableData
 * groups and sets one pair of sort-arrow flags. The owner must call RegisterLocationChangeMessage
 * so a location change clears and reloads everything, and Cleanup to stop listening.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;
using SeltaVo.Model.MCCP;
using SeltaVo.Repository;
using SeltaVo.Utils.Devices;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using static SeltaVo.Utils.AppMessage;

namespace SeltaVo.ViewModel.Call
{
    public class VMMCCPCallDetailSubSection : TortenexObservableObject
    {
        /// <summary>
        /// Resolved once per instance from the service locator; it supplies the object describes,
        /// object types and field labels used for the guard checks and column headers.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Plans offered in the change-plan flyout. The instance is never replaced, only cleared
        /// and refilled, so bindings to MCCPListData stay attached across reloads.
        /// </summary>
        private ObservableCollection<MMCCyclePlan> _MCCPListData = new ObservableCollection<MMCCyclePlan>();
        /// <summary>
        /// Starts as an empty list, so the first SortProductTableData call can clear it.
        /// </summary>
        private List<ProductTableData> _ProductTableData = new List<ProductTableData>();
        /// <summary>
        /// Account id used as the location when matching child-account targets; written only by
        /// GetParentAcctId and read by both query builders.
        /// </summary>
        private string _parentAcctId;
        /// <summary>
        /// True until InitializeData finds exactly one plan.
        /// </summary>
        private bool _ShowMoreCyclePlans = true;
        private Visibility _NoDataMessage = Visibility.Collapsed;
        private bool _isChangeCyclePlanFlyoutOpen;
        /// <summary>
        /// Raw plan product records of the current plan, the input to every sort.
        /// </summary>
        private IList<SObject> _ProductData;
        /// <summary>
        /// Cycle product records keyed by id, each carrying detail_group__vr and product__vr
        /// references used to build row names.
        /// </summary>
        private Dictionary<string, SObject> _MCCycleProducts;
        private MMCCyclePlan _currentMCCyclePlan;
        /// <summary>
        /// Left at the enum default, Visible, until InitializeData decides; only NoDataMessage
        /// starts collapsed.
        /// </summary>
        private Visibility _ShowDataGrid;
        /// <summary>
        /// Eight flags, two per column, bound to the sort arrows; SetSortIndicatorText keeps at
        /// most one of them true.
        /// </summary>
        private bool isSortDescendingPriority = false;
        private bool isSortAscendingPriority = false;
        private bool isSortDescendingProduct = false;
        private bool isSortAscendingProduct = false;
        private bool isSortDescendingActivityGoal = false;
        private bool isSortAscendingActivityGoal = false;
        private bool isSortDescendingRemaining = false;
        private bool isSortAscendingRemaining = false;

        #region Public Properties

        /// <summary>
        /// Subsection Detail Call Data
        /// </summary>
        public VMCallReport CallData { get; set; }

        /// <summary>
        /// Determines whether the detail priority column should be shown or not
        /// </summary>
        public bool EnableDetailPriority { get; set; }

        /// <summary>
        /// Determines whether the goal remainig column should be shown or not
        /// </summary>
        public bool EnableGoalsRemaining { get; set; }

        //indicate MCCP select data change flyout 
        public bool IsChangePlanButtonFlyoutOpen
        {
            get
            {
                return _isChangeCyclePlanFlyoutOpen;
            }

            set
            {
                // Notification fires only on an actual change. OnChangeCyclePlan flips the value
                // and OnPlanItemClicked forces it closed.
                if (_isChangeCyclePlanFlyoutOpen != value)
                {
                    SetProperty(ref _isChangeCyclePlanFlyoutOpen, value);
                }
            }
        }

        // MCCP change plan button text
        public string ChangeCyclePlanText
        {
            get
            {
                // Looks up the localized label in the multichannel catalog, with "Change Plan" as
                // the fallback.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CHANGE_PLAN, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Change Plan");
            }

        }

        /// <summary>
        /// Exposed read-only; callers change the collection's contents rather than swapping the
        /// collection.
        /// </summary>
        public ObservableCollection<MMCCyclePlan> MCCPListData => _MCCPListData;
        public List<ProductTableData> ProductTableData
        {
            get => _ProductTableData;
            set
            {
                // Reference comparison only. SortProductTableData first sets null and then a fresh
                // list, so each sort raises two notifications.
                if (_ProductTableData != value)
                {
                    _ProductTableData = value;
                    // Notification names are plain strings, so a renamed property needs its string
                    // changed too.
                    RaisePropertyChanged("ProductTableData");
                }

            }
        }

        public IList<SObject> ProductData
        {
            get => _ProductData;
            set
            {
                if (_ProductData != value)
                {
                    _ProductData = value;
                    RaisePropertyChanged("ProductData");
                }

            }
        }

        public Dictionary<string, SObject> MCCycleProducts
        {
            get => _MCCycleProducts;
            set
            {
                if (_MCCycleProducts != value)
                {
                    _MCCycleProducts = value;
                    RaisePropertyChanged("MCCycleProducts");
                }
            }
        }

        public MMCCyclePlan CurrentMCCyclePlan
        {
            get => _currentMCCyclePlan;
            set
            {
                // No equality check: assigning the same plan again still raises the notification
                // and reloads its products.
                _currentMCCyclePlan = value;
                RaisePropertyChanged("CurrentMCCyclePlan");
                // Products load only when the plan carries its cycle__vr parent reference, and the
                // cycle's id, not the plan's, is passed on. A null assignment leaves the previous
                // product table in place.
                if (CurrentMCCyclePlan != null && CurrentMCCyclePlan.References != null && CurrentMCCyclePlan.References.ContainsKey("cycle__vr"))
                {
                    GetMCCyclePlanProducts(CurrentMCCyclePlan.References["cycle__vr"].id);
                }
            }
        }

        public bool ShowMoreCyclePlans
        {
            get => _ShowMoreCyclePlans;
            set
            {
                _ShowMoreCyclePlans = value;
                RaisePropertyChanged("ShowMoreCyclePlans");
            }
        }

        public Visibility NoDataMessage
        {
            get => _NoDataMessage;
            set
            {
                _NoDataMessage = value;
                RaisePropertyChanged("NoDataMessage");
            }
        }

        public Visibility ShowDataGrid
        {
            get => _ShowDataGrid;
            set
            {
                _ShowDataGrid = value;
                RaisePropertyChanged("ShowDataGrid");
            }
        }

        /// <summary>
        /// First column width of DataGrid table
        /// </summary>
        public GridLength ColumnHeaderWidth1
        {
            get
            {
                // Width to be shown only if detail priority checkbox is true and goals remaining checkbox is true
                // Or if detail priority checkbox is true and goals remaining checkbox is false
                if ((this.EnableDetailPriority && this.EnableGoalsRemaining) || (this.EnableDetailPriority && !this.EnableGoalsRemaining))
                {
                    // The condition reduces to EnableDetailPriority alone; with it off, the column
                    // gets zero width. With all four columns on, the stars are 0.2 + 0.4 + 0.2 +
                    // 0.2, so the product column takes 40% of the width.
                    return new GridLength(0.2, GridUnitType.Star);
                }
                else
                {
                    return new GridLength(0);
                }
            }
        }

        /// <summary>
        /// Second column width of DataGrid table
        /// </summary>
        public GridLength ColumnHeaderWidth2
        {
            get
            {
                // The product column is always shown. When both optional flags are off, it is the
                // only star column and fills the whole width.
                return new GridLength(0.4, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Third column width of DataGrid table
        /// </summary>
        public GridLength ColumnHeaderWidth3
        {
            get
            {
                // Width to be shown only if detail priority checkbox is false and goals remaining checkbox is true
                // Or if detail priority checkbox is true and goals remaining checkbox is true
                if ((!this.EnableDetailPriority && this.EnableGoalsRemaining) || (this.EnableDetailPriority && this.EnableGoalsRemaining))
                {
                    // Like the fourth column, this reduces to EnableGoalsRemaining alone, so the
                    // goal and remaining columns appear or hide together. With priority off and
                    // goals on, the stars are 0.4 + 0.2 + 0.2, giving the product column half the
                    // width.
                    return new GridLength(0.2, GridUnitType.Star);
                }
                else
                {
                    return new GridLength(0);
                }
            }
        }

        /// <summary>
        /// Fourth column width of DataGrid table
        /// </summary>
        public GridLength ColumnHeaderWidth4
        {
            get
            {
                // Width to be shown only if detail priority checkbox is false and goals remaining checkbox is true
                // Or if detail priority checkbox is true and goals remaining checkbox is true
                if ((!this.EnableDetailPriority && this.EnableGoalsRemaining) || (this.EnableDetailPriority && this.EnableGoalsRemaining))
                {
                    // Same rule as the third column, so both always share the same width.
                    return new GridLength(0.2, GridUnitType.Star);
                }
                else
                {
                    return new GridLength(0);
                }
            }
        }

        /// <summary>
        /// Label of the first column of DataGrid table 
        /// </summary>
        public string ColumnHeaderText1
        {
            get
            {
                // Header labels come from the field metadata of mc_cycle_plan_product__v, so they
                // follow whatever labels the metadata provider holds for that object.
                return _metadataProvider.GetObjectFieldLabel("detail_priority__v", "mc_cycle_plan_product__v");
            }
        }

        /// <summary>
        /// Label of the second column of DataGrid table 
        /// </summary>
        public string ColumnHeaderText2
        {
            get
            {
                return _metadataProvider.GetObjectFieldLabel("product_name__v", "mc_cycle_plan_product__v");
            }
        }

        /// <summary>
        /// Lable of the third column of DataGrid table 
        /// </summary>
        public string ColumnHeaderText3
        {
            get
            {
                return _metadataProvider.GetObjectFieldLabel("product_activity_goal__v", "mc_cycle_plan_product__v");
            }
        }

        /// <summary>
        /// Lable of the fourth column of DataGrid table
        /// </summary>
        public string ColumnHeaderText4
        {
            get
            {
                return _metadataProvider.GetObjectFieldLabel("product_activity_remaining__v", "mc_cycle_plan_product__v");
            }
        }

        /// <summary>
        /// No data message 
        /// </summary>
        public string NoDataMessageText
        {
            // Uses the tablet catalog, unlike ChangeCyclePlanText, which uses the multichannel
            // one.
            get
            {
                //No Active Cycle Plan
                return MessageManager.getMessageCatalogWithDefault("CYCLE_PLAN_NO_DATA_MESSAGE", MessageCatalogConstants.MSG_CAT_TABLET, "No Active Cycle Plan");
            }
        }

        /// <summary>
        /// Determines whether the priority column sorting has descending arrow or not
        /// </summary>
        public bool IsSortDescendingPriority
        {
            get { return isSortDescendingPriority; }
            set
            {
                // These setters raise a notification on every assignment, changed or not, so
                // ClearIndicator raises one for each of the eight flags.
                isSortDescendingPriority = value;
                RaisePropertyChanged("IsSortDescendingPriority");
            }
        }

        /// <summary>
        /// Determines whether the priority column sorting has ascending arrow or not
        /// </summary>
        public bool IsSortAscendingPriority
        {
            get { return isSortAscendingPriority; }
            set
            {
                isSortAscendingPriority = value;
                RaisePropertyChanged("IsSortAscendingPriority");
            }
        }

        /// <summary>
        /// Determines whether the product column sorting has descending arrow or not
        /// </summary>
        public bool IsSortDescendingProduct
        {
            get { return isSortDescendingProduct; }
            set
            {
                isSortDescendingProduct = value;
                RaisePropertyChanged("IsSortDescendingProduct");
            }
        }

        /// <summary>
        /// Determines whether the product column sorting has ascending arrow or not
        /// </summary>
        public bool IsSortAscendingProduct
        {
            get { return isSortAscendingProduct; }
            set
            {
                isSortAscendingProduct = value;
                RaisePropertyChanged("IsSortAscendingProduct");
            }
        }

        /// <summary>
        /// Determines whether the Activity goal column sorting has descending arrow or not
        /// </summary>
        public bool IsSortDescendingActivityGoal
        {
            get { return isSortDescendingActivityGoal; }
            set
            {
                isSortDescendingActivityGoal = value;
                RaisePropertyChanged("IsSortDescendingActivityGoal");
            }
        }

        /// <summary>
        /// Determines whether the Activity goal column sorting has ascending arrow or not
        /// </summary>
        public bool IsSortAscendingActivityGoal
        {
            get { return isSortAscendingActivityGoal; }
            set
            {
                isSortAscendingActivityGoal = value;
                RaisePropertyChanged("IsSortAscendingActivityGoal");
            }
        }

        /// <summary>
        /// Determines whether the Remaining column sorting has descending arrow or not
        /// </summary>
        public bool IsSortDescendingRemaining
        {
            get { return isSortDescendingRemaining; }
            set
            {
                isSortDescendingRemaining = value;
                RaisePropertyChanged("IsSortDescendingRemaining");
            }
        }

        /// <summary>
        /// Determines whether the Remaining column sorting has ascending arrow or not
        /// </summary>
        public bool IsSortAscendingRemaining
        {
            get { return isSortAscendingRemaining; }
            set
            {
                isSortAscendingRemaining = value;
                RaisePropertyChanged("IsSortAscendingRemaining");
            }
        }

        RelayCommand<ItemClickEventArgs> _onPlanItemClickCommand;
        /// <summary>
        /// Command to item click on flyout
        /// </summary>
        public RelayCommand<ItemClickEventArgs> OnPlanItemClickCommand
        {
            get
            {                
                // Created on first read and reused afterwards.
                if (_onPlanItemClickCommand == null)
                {
                    _onPlanItemClickCommand = new RelayCommand<ItemClickEventArgs>(OnPlanItemClicked);
                }
                return _onPlanItemClickCommand;
            }
        }

        private void OnPlanItemClicked(ItemClickEventArgs e)
        {
            // Only a clicked MMCCyclePlan changes the selection, which reloads the product table
            // through the CurrentMCCyclePlan setter; any other item is ignored.
            if (e != null && e.ClickedItem != null && e.ClickedItem is MMCCyclePlan)
            {
                CurrentMCCyclePlan = e.ClickedItem as MMCCyclePlan;
            }

            // The flyout closes on every click, whether or not a plan was chosen.
            IsChangePlanButtonFlyoutOpen = false;
        }

        #endregion

        /// <summary>
        /// Loads nothing and leaves CallData null.
        /// </summary>
        public VMMCCPCallDetailSubSection()
        {
        }

        public VMMCCPCallDetailSubSection(VMCallReport callData, bool enableDetailPriority, bool enableGoalsRemaining)
        {
            CallData = callData;
            // EnableDetailPriority and EnableGoalsRemaining are plain auto-properties without
            // change notification, so the column widths derived from them reflect only the values
            // set here.
            this.EnableDetailPriority = enableDetailPriority;
            this.EnableGoalsRemaining = enableGoalsRemaining;
            // Loads plans and products synchronously inside the constructor. Location changes are
            // not observed until RegisterLocationChangeMessage is called.
            InitializeData();
        }

        /// <summary>
        /// Clean up resources
        /// </summary>
        public override void Cleanup()
        {        
            // Pairs with RegisterLocationChangeMessage; after this, location changes no longer
            // reload the plans.
            CallLocationChangedMessage.UnRegister(this, OnCallLocationChangedMessage);            
        }


        private void OnCallLocationChangedMessage(bool changed)
        {
            try
            {
                if (MCCPListData != null)
                {
                    // Emptied here, and again inside InitializeData before refilling.
                    MCCPListData.Clear();
                }
                // The message value becomes the locationChanged flag, which makes GetParentAcctId
                // drop the earlier parent account before resolving it again. Any exception
                // escaping the reload is discarded here.
                InitializeData(changed);
            }
            catch { }
        }


        /// <summary>
        /// Sets _parentAcctId
        /// </summary>
        /// <param name="locationChanged">Set to true if call location changed</param>
        private void GetParentAcctId(bool locationChanged)
        {
            // _parentAcctId is only written here and is cleared only after a location change. If no branch applies, the
            // value from an earlier call stays in place.
            if (SeltaVo.ViewModel.MCCP.VMMCCPTargets.IsChildAccountSupportedInCall)
            {
                // Nothing is written unless child-account support is on. In child call mode, the
                // parent is taken from the child account record instead of the call's locations.
                if (!CallData.IsChildCallMode)
                {
                    // On the first load the parent comes from the call's default location, or from
                    // the call's own location name when that default is empty. After a location
                    // change the parent is cleared, and only the CallLocation entity below can set
                    // the parent.
                    if (!locationChanged)
                    {
                        _parentAcctId = string.IsNullOrEmpty(CallData.DefaultLocationFromCA) ? CallData.Call.location_name__v : CallData.DefaultLocationFromCA;
                    }
                    else
                    {
                        _parentAcctId = null;
                    }

                    // When the call has a CallLocation entity, its id wins over both the default
                    // and the cleared value. Example: default location "L1" and CallLocation
                    // entity "L2" give "L2"; after a location change with no entity, the value
                    // stays null.
                    if (CallData != null && CallData.CallLocation != null && CallData.CallLocation.Entity != null)
                    {
                        _parentAcctId = CallData.CallLocation.Entity.id;
                    }
                }
                else
                {
                    if (CallData.Entity != null && CallData.Entity.ChildAccount != null)
                    {
                        // If the entity or its child account is missing, the previous value is
                        // kept.
                        _parentAcctId = CallData.Entity.ChildAccount.parent_account__v;
                    }
                }
            }
        }


        /// <summary>
        /// Register call location change message event when call detail is created
        /// </summary>
        internal void RegisterLocationChangeMessage()
        {
            // Must be called by the owner after construction for location changes to trigger a
            // reload; Cleanup undoes it.
            CallLocationChangedMessage.Register(this, OnCallLocationChangedMessage);
        }

        /// <summary>
        /// Escapes single quotes in a value used inside a quoted query literal
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            // Doubling quotes keeps a value such as ab'c inside its literal: territory__v='ab''c'.
            // A null input returns null, and concatenating null yields an empty literal ''.
            return value?.Replace("'", "''");
        }

        private void InitializeData(bool locationChanged = false)
        {
            try
            {
                // Without metadata for mc_cycle_plan__v, the whole section is hidden and
                // NoDataMessage is left as it was.
                if (_metadataProvider.GetDescribeObjectResult("mc_cycle_plan__v") == null)
                {
                    ShowDataGrid = Visibility.Collapsed;
                    return;
                }

                // Each IDataService from the factory is configured with an object, fields and a
                // where clause, then executed; results are read back with GetSObjects.
                IDataService mChannelDataService = DataServiceFactory.GetInstance();
                mChannelDataService.ObjectName = "mc_cycle_plan__v";
                mChannelDataService.SelectFields = new HashSet<string>()
                {
                    "id",
                    "object_type__v",
                    "start_date__v",
                    "end_date__v",
                    "territory__v",
                    "cycle__v"
                };
                // In child call mode, the territory comes from the parent call's record, not the
                // child call's.
                if (!CallData.IsChildCallMode)
                {
                    mChannelDataService.WhereClause = "territory__v='" + EscapeQueryValue(CallData.Call.territory__v) + "'";
                }
                else
                {
                    mChannelDataService.WhereClause = "territory__v='" + EscapeQueryValue(CallData.ParentVM.Call.territory__v) + "'";
                }


                IDataService cycleDataService = DataServiceFactory.GetInstance();
                cycleDataService.ObjectName = "mc_cycle__v";
                cycleDataService.SelectFields = new HashSet<string>()
                {
                    "id",
                    "name__v",
                    "object_type__v"
                };

                // Attaching the mc_cycle__v service as the cycle__vr parent makes each plan carry
                // References["cycle__vr"]. CurrentMCCyclePlan and GetMCCyclePlanProducts need that
                // reference to find the cycle id.
                mChannelDataService.AddParent("cycle__vr", cycleDataService);
                mChannelDataService.Execute();

                IDataService targetDataService = DataServiceFactory.GetInstance();
                targetDataService.ObjectName = "mc_cycle_plan_target__v";
                targetDataService.SelectFields = new HashSet<string>()
                {
                    "id",
                    "cycle_plan__v"
                };

                if (!SeltaVo.ViewModel.MCCP.VMMCCPTargets.IsChildAccountSupportedInCall)
                {
                    // Without child-account support, targets match the account directly, with no
                    // location condition.
                    targetDataService.WhereClause = "target__v='" + EscapeQueryValue(CallData.Account.id) + "'";
                }
                else
                {
                    // Refreshes _parentAcctId; the location flag decides whether the previous
                    // parent is discarded first.
                    GetParentAcctId(locationChanged);

                    // Group calls outside child mode always use account-level targets with no
                    // location. Otherwise, a child account found for the parent and the call's
                    // account selects targets at that location; with no child account, or no
                    // parent id, the account-level no-location clause is used.
                    if (!CallData.IsGroupCall() || CallData.IsChildCallMode)
                    {
                        if (!string.IsNullOrEmpty(_parentAcctId))
                        {
                            var ca = SeltaVo.Model.MChildAccount.GetChildAccount(_parentAcctId, CallData.Account.id);
                            // The ?. lets a null lookup result fall through to the account-level
                            // clause.
                            var childAcctId = ca?.id;

                            if (!string.IsNullOrEmpty(childAcctId))
                            {
                                targetDataService.WhereClause = "(location__v is not null or length(location__v) > 0) and child_account__v = '" + EscapeQueryValue(childAcctId) + "' and location__v = '" + EscapeQueryValue(_parentAcctId) + "'";
                            }
                            else
                            {
                                targetDataService.WhereClause = "target__v='" + EscapeQueryValue(CallData.Account.id) + "' and (location__v is null or length(location__v) = 0)";
                            }
                        }
                        else
                        {
                            targetDataService.WhereClause = "target__v='" + EscapeQueryValue(CallData.Account.id) + "' and (location__v is null or length(location__v) = 0)";
                        }
                    }
                    else
                    {
                        targetDataService.WhereClause = "target__v='" + EscapeQueryValue(CallData.Account.id) + "' and (location__v is null or length(location__v) = 0)";
                    }
                }

                // Targets are fetched for the account regardless of plan; matching them to plans
                // happens in memory below.
                targetDataService.Execute();

                var MCCPTargetsData = targetDataService.GetSObjects();

                // Cleared before filling, so repeated loads do not accumulate plans.
                MCCPListData.Clear();

                if (MCCPTargetsData != null && MCCPTargetsData.Count > 0)
                {
                    // DateTime.Today is the local date at midnight, compared against the Date part
                    // of each plan date.
                    DateTime today = DateTime.Today;
                    // Plans are ordered by territory, then latest end date first. Since the query
                    // limits plans to one territory, the plan later chosen as current is the one
                    // ending last.
                    foreach (MMCCyclePlan plan in mChannelDataService.GetSObjects().OrderBy(hd => (hd as MMCCyclePlan).territory__v).ThenByDescending(hd => (hd as MMCCyclePlan).end_date__v))
                    {
                        // A plan qualifies only if today lies within its start and end dates, both
                        // inclusive and compared by date only; a plan missing either date is
                        // skipped. It must also have at least one fetched target pointing to it.
                        if (plan.start_date__v.HasValue && today.CompareTo(plan.start_date__v.Value.Date) >= 0)
                        {
                            if (plan.end_date__v.HasValue && today.CompareTo(plan.end_date__v.Value.Date) <= 0)
                            {
                                if (MCCPTargetsData.FirstOrDefault(hd => (hd as MMCCyclePlanTarget).cycle_plan__v == plan.id) != null)
                                {
                                    MCCPListData.Add(plan);
                                }
                            }
                        }
                    }
                }
                else if (SeltaVo.ViewModel.MCCP.VMMCCPTargets.IsChildAccountSupportedInCall && !string.IsNullOrEmpty(_parentAcctId))
                {
                    // Fallback when the location-specific target search found nothing: retry with
                    // account-level targets that have no location, then apply the same date and
                    // target filter.
                    targetDataService.WhereClause = "target__v='" + EscapeQueryValue(CallData.Account.id) + "' and (location__v is null or length(location__v) = 0) ";
                    targetDataService.Execute();

                    MCCPTargetsData = targetDataService.GetSObjects();

                    if (MCCPTargetsData != null && MCCPTargetsData.Count > 0)
                    {
                        DateTime today = DateTime.Today;
                        foreach (MMCCyclePlan plan in mChannelDataService.GetSObjects().OrderBy(hd => (hd as MMCCyclePlan).territory__v).ThenByDescending(hd => (hd as MMCCyclePlan).end_date__v))
                        {
                            if (plan.start_date__v.HasValue && today.CompareTo(plan.start_date__v.Value.Date) >= 0)
                            {
                                if (plan.end_date__v.HasValue && today.CompareTo(plan.end_date__v.Value.Date) <= 0)
                                {
                                    if (MCCPTargetsData.FirstOrDefault(hd => (hd as MMCCyclePlanTarget).cycle_plan__v == plan.id) != null)
                                    {
                                        MCCPListData.Add(plan);
                                    }
                                }
                            }
                        }
                    }
                }

                if (MCCPListData.Count > 0)
                {
                    // The first plan in the ordered list becomes current; assigning it triggers a
                    // product load through the setter.
                    CurrentMCCyclePlan = MCCPListData[0];

                    // The more-plans control is offered only when there is a choice, that is, two
                    // or more plans.
                    if (MCCPListData.Count == 1)
                    {
                        ShowMoreCyclePlans = false;
                    }
                    else
                    {
                        ShowMoreCyclePlans = true;
                    }

                    NoDataMessage = Visibility.Collapsed;
                    ShowDataGrid = Visibility.Visible;
                }
                else
                {
                    // No plan: show the message, hide the grid and skip product loading.
                    // ProductTableData keeps whatever it held before.
                    NoDataMessage = Visibility.Visible;
                    ShowDataGrid = Visibility.Collapsed;
                    return;
                }

                if (CurrentMCCyclePlan != null && CurrentMCCyclePlan.References != null && CurrentMCCyclePlan.References.ContainsKey("cycle__vr"))
                {
                    // The setter above already loaded products with the location flag false. This
                    // call loads them again with the actual flag, so GetParentAcctId runs with it
                    // too.
                    GetMCCyclePlanProducts(CurrentMCCyclePlan.References["cycle__vr"].id, locationChanged);
                }
            }
            catch (Exception exp)
            {
                // Only the message is logged; the view stays in whatever state the failed step
                // reached.
                Logger.Error("InitializeData method, VMMCCPCallDetailSubSection",exp.Message);
            }
        }

        /// <summary>
        /// Load MCCP Product Data
        /// </summary>
        /// <param name="CurrentMCCyclePlanId">MCCycle Plan ID</param>
        private void GetMCCyclePlanProducts(string CurrentMCCyclePlanId, bool isLocationChanged = false)
        {
            try
            {
                // Finds this account's target record for the current plan, using the same
                // branching as InitializeData with an added cycle_plan__v filter.
                // CurrentMCCyclePlan.id filters targets here, while the CurrentMCCyclePlanId
                // argument, the cycle id, filters channels below.
                IDataService mTargetDataService = DataServiceFactory.GetInstance();
                mTargetDataService.ObjectName = "mc_cycle_plan_target__v";
                mTargetDataService.SelectFields = new HashSet<string>()
                {
                    "id"
                };

                if (!SeltaVo.ViewModel.MCCP.VMMCCPTargets.IsChildAccountSupportedInCall)
                {
                    mTargetDataService.WhereClause = "target__v='" + EscapeQueryValue(CallData.Account.id) + "' AND cycle_plan__v='" + EscapeQueryValue(CurrentMCCyclePlan.id) + "'";
                }
                else
                {
                    // Runs GetParentAcctId again. When called from the CurrentMCCyclePlan setter
                    // the flag is false, so the default location is restored before the
                    // CallLocation entity can override it.
                    GetParentAcctId(isLocationChanged);

                    if (!CallData.IsGroupCall() || CallData.IsChildCallMode)
                    {
                        if (!string.IsNullOrEmpty(_parentAcctId))
                        {
                            var ca = SeltaVo.Model.MChildAccount.GetChildAccount(_parentAcctId, CallData.Account.id);
                            var childAcctId = ca?.id;

                            if (!string.IsNullOrEmpty(childAcctId))
                            {
                                mTargetDataService.WhereClause = "(location__v is not null or length(location__v) > 0) and child_account__v = '" + EscapeQueryValue(childAcctId) + "' and location__v = '" + EscapeQueryValue(_parentAcctId) + "' and cycle_plan__v='" + EscapeQueryValue(CurrentMCCyclePlan.id) + "'";
                            }
                            else
                            {
                                mTargetDataService.WhereClause = "target__v='" + EscapeQueryValue(CallData.Account.id) + "' and (location__v is null or length(location__v) = 0) and cycle_plan__v='" + EscapeQueryValue(CurrentMCCyclePlan.id) + "'";
                            }
                        }
                        else
                        {
                            mTargetDataService.WhereClause = "target__v='" + EscapeQueryValue(CallData.Account.id) + "' and (location__v is null or length(location__v) = 0) and cycle_plan__v='" + EscapeQueryValue(CurrentMCCyclePlan.id) + "'";
                        }
                    }
                    else
                    {
                        mTargetDataService.WhereClause = "target__v='" + EscapeQueryValue(CallData.Account.id) + "' and (location__v is null or length(location__v) = 0) and cycle_plan__v='" + EscapeQueryValue(CurrentMCCyclePlan.id) + "'";
                    }
                }


                mTargetDataService.Execute();

                var targetData = mTargetDataService.GetSObjects();

                string targetId = null;
                // If the location-specific lookup fails, retry at account level without location.
                // With still no target, the method returns and the previous ProductData and table
                // stay.
                if (targetData == null || targetData.Count == 0)
                {
                    if (SeltaVo.ViewModel.MCCP.VMMCCPTargets.IsChildAccountSupportedInCall
                        && !string.IsNullOrEmpty(_parentAcctId)
                        && CurrentMCCyclePlan != null)
                    {
                        mTargetDataService.WhereClause = "target__v='" + EscapeQueryValue(CallData.Account.id) + "' and (location__v is null or length(location__v) = 0) and cycle_plan__v='" + EscapeQueryValue(CurrentMCCyclePlan.id) + "'";
                        mTargetDataService.Execute();

                        targetData = mTargetDataService.GetSObjects();
                    }

                    if (targetData == null || targetData.Count == 0)
                    {
                        return;
                    }
                }

                // Only the first target is used when several match.
                targetId = targetData.First().id;


                // The channel_product__v record type of mc_cycle_channel__v must exist; otherwise
                // no products are loaded.
                var channelType = _metadataProvider.GetObjectTypeByApiName("channel_product__v", "mc_cycle_channel__v");

                if (channelType == null)
                    return;


                // The indexer assumes the cycle__vr key exists, which both callers check before
                // calling.
                if (CurrentMCCyclePlan.References["cycle__vr"] == null)
                    return;

                IDataService mChannelDataService = DataServiceFactory.GetInstance();
                mChannelDataService.ObjectName = "mc_cycle_channel__v";
                mChannelDataService.SelectFields = new HashSet<string>()
                {
                    "id",
                    "object_type__v",
                    "channel_object__v"
                };
                // Channels are the call2__v channels of the cycle whose id was passed in.
                mChannelDataService.WhereClause = "channel_object__v='call2__v' and cycle__v='" + EscapeQueryValue(CurrentMCCyclePlanId) + "'";
                mChannelDataService.Execute();

                var channelData = mChannelDataService.GetSObjects();
                // Only a null result stops here.
                if (channelData == null)
                    return;

                // Deferred LINQ query, enumerated again each time it is passed to
                // StringUtils.ToCommaSeperated.
                var channelIds = channelData.Select(x => x.id);

                IDataService mProductDataService = DataServiceFactory.GetInstance();
                mProductDataService.ObjectName = "mc_cycle_product__v";
                mProductDataService.SelectFields = new HashSet<string>()
                {
                    "id"
                };
                // Cycle products belonging to those channels. Two product__v parents are joined,
                // one as the detail group and one as the product, giving each record both names.
                mProductDataService.WhereClause = "cycle_channel__v in " + StringUtils.ToCommaSeperated(channelIds);

                IDataService groupDataService = DataServiceFactory.GetInstance();
                groupDataService.ObjectName = "product__v";
                groupDataService.SelectFields = new HashSet<string>()
                {
                    "id",
                    "name__v"
                };

                mProductDataService.AddParent("detail_group__vr", groupDataService);

                IDataService productDataService = DataServiceFactory.GetInstance();
                productDataService.ObjectName = "product__v";
                productDataService.SelectFields = new HashSet<string>()
                {
                    "id",
                    "name__v"
                };

                mProductDataService.AddParent("product__vr", productDataService);

                mProductDataService.Execute();

                var productData = mProductDataService.GetSObjects();
                if (productData == null)
                    return;

                // Keyed by record id; duplicate ids would make ToDictionary throw, and the catch
                // below logs that.
                MCCycleProducts = productData.ToDictionary(x => x.id);


                IDataService mDataServicePlanChannel = DataServiceFactory.GetInstance();
                mDataServicePlanChannel.ObjectName = "mc_cycle_plan_channel__v";
                mDataServicePlanChannel.SelectFields = new HashSet<string>()
                {
                    "id"
                };
                // Plan channels tie the cycle's channels to this account's target.
                mDataServicePlanChannel.WhereClause = "cycle_channel__v in " + StringUtils.ToCommaSeperated(channelIds) + " AND cycle_plan_target__v='" + EscapeQueryValue(targetId) + "'";
                mDataServicePlanChannel.Execute();

                var planChannelData = mDataServicePlanChannel.GetSObjects();

                if (planChannelData == null)
                    return;

                var planChannelIds = planChannelData.Select(x => x.id);

                IDataService mProductDataService2 = DataServiceFactory.GetInstance();
                mProductDataService2.ObjectName = "mc_cycle_plan_product__v";
                mProductDataService2.SelectFields = new HashSet<string>()
                {
                    "id",
                    "object_type__v",
                    "channel__v",
                    "detail_priority__v",
                    "product_name__v",
                    "product_activity_goal__v",
                    "product_activity_remaining__v",
                    "cycle_plan_channel__v",
                    "cycle_product__v"
                };
                // Plan products must belong both to a loaded cycle product and to one of this
                // target's plan channels.
                mProductDataService2.WhereClause = "cycle_product__v in " + StringUtils.ToCommaSeperated(MCCycleProducts.Keys.ToList())
                    + " AND cycle_plan_channel__v in " + StringUtils.ToCommaSeperated(planChannelIds);

                mProductDataService2.Execute();
                // Must be set before sorting, since SortProductTableData reads ProductData.
                ProductData = mProductDataService2.GetSObjects();

                // Each load resets to the default order: priority column, ascending.
                SortProductTableData(true, "ColumnHeader1");
            }
            catch (Exception exp)
            {
                // Errors are logged by message only and leave earlier data in place.
                Logger.Error("GetMCCyclePlanProducts method, VMMCCPCallDetailSubSection", exp.Message);
            }
        }

        /// <summary>
        /// Clears the sorting indicator for all the columns of DataGrid table
        /// </summary>
        private void ClearIndicator()
        {
            // Resets all eight arrow flags; each assignment raises its own notification.
            this.IsSortDescendingPriority = this.IsSortAscendingPriority =
            this.IsSortDescendingProduct = this.IsSortAscendingProduct =
            this.IsSortDescendingActivityGoal = this.IsSortAscendingActivityGoal =
            this.IsSortDescendingRemaining = this.IsSortAscendingRemaining = false;
        }

        /// <summary>
        /// Sets the sorting indicator on the respective column based on true/false value    
        /// </summary>
        /// <param name="tag">The name of the respective column</param>
        /// <param name="isAscending">Value to determine if ascending/descending indicator needs to be shown or not</param>
        public void SetSortIndicatorText(string tag, bool isAscending)
        {
            // Clears first, so at most one column shows an arrow; an unknown tag leaves all arrows
            // off.
            this.ClearIndicator();
            
            switch (tag)
            {
                case "ColumnHeader1":
                    // Exactly one of the pair is true for the chosen column.
                    this.IsSortDescendingPriority = !isAscending;
                    this.IsSortAscendingPriority = isAscending;
                    break;
                case "ColumnHeader2":
                    this.IsSortDescendingProduct = !isAscending;
                    this.IsSortAscendingProduct = isAscending;
                    break;
                case "ColumnHeader3":
                    this.IsSortDescendingActivityGoal = !isAscending;
                    this.IsSortAscendingActivityGoal = isAscending;
                    break;
                case "ColumnHeader4":
                    this.IsSortDescendingRemaining = !isAscending;
                    this.IsSortAscendingRemaining = isAscending;
                    break;
            }
        }

        /// <summary>
        /// Sorts the DataGrid table 
        /// </summary>
        /// <param name="isAscending">Whether the sorting is in which order</param>
        /// <param name="columnName">The name of the respective column which needs to be sorted</param>
        public void SortProductTableData(bool isAscending, string columnName)
        {
            // Preconditions: ProductTableData and ProductData are non-null. An unknown columnName
            // matches no case, so productList stays empty and the table becomes empty with no
            // arrow shown.
            this.SetSortIndicatorText(columnName, isAscending);

            // The old list is emptied and the property passes through null before the new list is
            // assigned, so bound views see two change notifications per sort.
            this.ProductTableData.Clear();
            this.ProductTableData = null;

            List<ProductTableData> productListData = new List<ProductTableData>();
            IEnumerable<SObject> productList = new List<SObject>();

            switch (columnName)
            {
                case "ColumnHeader1":
                    if (isAscending)
                    {
                        // Every ordering sorts by channel__v first, so the chosen column orders
                        // rows only within a channel. A missing detail priority counts as
                        // int.MinValue: priorities 2, none, 1 sort as none, 1, 2 ascending and as
                        // 2, 1, none descending. Product name breaks ties.
                        productList = ProductData.OrderBy(x => (x as MMCCyclePlanProduct).channel__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).detail_priority__v.HasValue ? (x as MMCCyclePlanProduct).detail_priority__v : int.MinValue).
                            ThenBy(x => (x as MMCCyclePlanProduct).product_name__v);
                    }
                    else
                    {
                        productList = ProductData.OrderBy(x => (x as MMCCyclePlanProduct).channel__v).
                            ThenByDescending(x => (x as MMCCyclePlanProduct).detail_priority__v.HasValue ? (x as MMCCyclePlanProduct).detail_priority__v : int.MinValue).
                            ThenBy(x => (x as MMCCyclePlanProduct).product_name__v);
                    }

                    break;
                case "ColumnHeader2":
                    if (isAscending)
                    {
                        // Product column: the name is the key, with priority (missing priorities
                        // lowest) as tie-breaker; the descending branch flips only the name.
                        productList = ProductData.OrderBy(x => (x as MMCCyclePlanProduct).channel__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).product_name__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).detail_priority__v.HasValue ? (x as MMCCyclePlanProduct).detail_priority__v : int.MinValue);
                    }
                    else
                    {
                        productList = ProductData.OrderBy(x => (x as MMCCyclePlanProduct).channel__v).
                             ThenByDescending(x => (x as MMCCyclePlanProduct).product_name__v).
                             ThenBy(x => (x as MMCCyclePlanProduct).detail_priority__v.HasValue ? (x as MMCCyclePlanProduct).detail_priority__v : int.MinValue);
                    }

                    break;
                case "ColumnHeader3":
                    if (isAscending)
                    {
                        // Goal and remaining columns sort by their value, then name, then
                        // priority; only the first of these flips for descending.
                        productList = ProductData.OrderBy(x => (x as MMCCyclePlanProduct).channel__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).product_activity_goal__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).product_name__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).detail_priority__v.HasValue ? (x as MMCCyclePlanProduct).detail_priority__v : int.MinValue);
                    }
                    else
                    {
                        productList = ProductData.OrderBy(x => (x as MMCCyclePlanProduct).channel__v).
                            ThenByDescending(x => (x as MMCCyclePlanProduct).product_activity_goal__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).product_name__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).detail_priority__v.HasValue ? (x as MMCCyclePlanProduct).detail_priority__v : int.MinValue);
                    }

                    break;
                case "ColumnHeader4":
                    if (isAscending)
                    {
                        productList = ProductData.OrderBy(x => (x as MMCCyclePlanProduct).channel__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).product_activity_remaining__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).product_name__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).detail_priority__v.HasValue ? (x as MMCCyclePlanProduct).detail_priority__v : int.MinValue);
                    }
                    else
                    {
                        productList = ProductData.OrderBy(x => (x as MMCCyclePlanProduct).channel__v).
                            ThenByDescending(x => (x as MMCCyclePlanProduct).product_activity_remaining__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).product_name__v).
                            ThenBy(x => (x as MMCCyclePlanProduct).detail_priority__v.HasValue ? (x as MMCCyclePlanProduct).detail_priority__v : int.MinValue);
                    }

                    break;
            }

            // Groups the sorted rows by plan channel; each list keeps the sorted order because
            // rows are appended in sequence.
            Dictionary<string, List<MMCCyclePlanProduct>> dicPlanProduct = new Dictionary<string, List<MMCCyclePlanProduct>>();
            foreach (MMCCyclePlanProduct productResult in productList)
            {
                if (dicPlanProduct.ContainsKey(productResult.cycle_plan_channel__v))
                {
                    dicPlanProduct[productResult.cycle_plan_channel__v].Add(productResult);
                }
                else
                {
                    dicPlanProduct.Add(productResult.cycle_plan_channel__v, new List<MMCCyclePlanProduct> { productResult });
                }
            }

            // Read once and shown in place of a product name when a cycle product has no
            // product__vr name.
            string anyProductMessage = MCCPProductPickListItem.AnyProductMessage;
            Dictionary<string, List<RowData>> dicProductPlanProduct = new Dictionary<string, List<RowData>>();
            foreach (KeyValuePair<string, List<MMCCyclePlanProduct>> planProductRow in dicPlanProduct)
            {
                // Row stripes restart in each channel group: rows 0, 1 and 2 get white, AppColorC,
                // white.
                int rowIndex = 0;
                foreach (MMCCyclePlanProduct planProduct in planProductRow.Value)
                {
                    RowData tableProductResult = new RowData();
                    if (rowIndex % 2 == 0)
                    {
                        tableProductResult.BackgroundColor = ColorUtils.ColorWhite;
                    }
                    else
                    {
                        tableProductResult.BackgroundColor = ColorUtils.AppColorC;
                    }

                    // Plan products whose cycle product was loaded take their name from it; others
                    // fall back to their own product_name__v.
                    if (MCCycleProducts.ContainsKey(planProduct.cycle_product__v))
                    {
                        SObject sobj = MCCycleProducts[planProduct.cycle_product__v];

                        // The as casts with ?. give null when a reference is null or not an
                        // MProduct.
                        var detailGroup = (sobj.References["detail_group__vr"] as MProduct)?.name__v;
                        var product = (sobj.References["product__vr"] as MProduct)?.name__v;

                        if (string.IsNullOrEmpty(product))
                        {
                            product = anyProductMessage;
                        }

                        // Examples: product "P" with group "G" gives "P | G"; no product name with
                        // group "G" gives the any-product message followed by " | G"; product "P"
                        // with no group gives "P".
                        tableProductResult.ProductName = string.IsNullOrEmpty(detailGroup) ? product : product + " | " + detailGroup;
                    }
                    else
                    {
                        tableProductResult.ProductName = planProduct.product_name__v;
                    }

                    // The original record stays attached to the row and supplies the channel
                    // header below.
                    tableProductResult.Data = planProduct;

                    if (dicProductPlanProduct.ContainsKey(planProductRow.Key))
                    {
                        dicProductPlanProduct[planProductRow.Key].Add(tableProductResult);
                    }
                    else
                    {
                        dicProductPlanProduct.Add(planProductRow.Key, new List<RowData> { tableProductResult });
                    }
                    rowIndex++;
                }
            }



            bool showHeader = false;
            // Channel headers appear only when rows span two or more plan channels; a single group
            // shows none.
            if (dicProductPlanProduct.Count > 1)
            {
                showHeader = true;
            }
            foreach (KeyValuePair<string, List<RowData>> productData in dicProductPlanProduct)
            {
                // Each group's header name is the channel__v of its first row. Groups are never
                // empty, because each is created with a row.
                ProductTableData productTableResult = new ProductTableData()
                {
                    ChannelHeaderName = productData.Value[0].Data.channel__v,
                    ListData = productData.Value,
                    ShowHeader = showHeader
                };
                productListData.Add(productTableResult);
            }

            // Assigning the new list raises the ProductTableData notification that redraws the
            // table.
            this.ProductTableData = productListData;
        }
        

        RelayCommand _commandChangeCyclePlan;
        /// <summary>
        /// Command to change cycle plan
        /// </summary>
        public RelayCommand CommandChangeCyclePlan
        {
            get
            {
                // Created lazily on first read and reused.
                return _commandChangeCyclePlan ?? (_commandChangeCyclePlan = new RelayCommand(OnChangeCyclePlan));
            }
        }

        private void OnChangeCyclePlan()
        {
            // Each button press toggles the flyout; OnPlanItemClicked also closes it.
            IsChangePlanButtonFlyoutOpen = !IsChangePlanButtonFlyoutOpen;
        }
    }
}
