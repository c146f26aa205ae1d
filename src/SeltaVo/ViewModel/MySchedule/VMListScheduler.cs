/*
 * Builds a list-style call scheduler where each row is an account or child account and each column
 * is a day. Rows come from one of four sources: a live MCCP target selection, a stored MCCP target
 * list, a cycle plan, or an account view. Each row then receives the calls from VMScheduler.Items
 * that fall inside the displayed date range, and the rows are filtered and can be sorted by the
 * two header columns. Calls are shared through VMScheduler.Items, per-day buckets in _dayViewdata,
 * and per-row CalenderItemsWithinDateRange lists. InitDayViewData must fill the buckets before
 * RetrieveCall can find calls, and LoadCallSchedulerItems must fill the row lists before
 * FindMatchingCalendarItemByDate can match them.
 */
#pragma warning disable 1587
/// This file LOCATION: %CURRENT_PATH%\ViewModel\MySchedule\VMListScheduler.cs
#pragma warning restore 1587

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.CrossPlatform;
using SeltaVo.Localization;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.MCCP;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.Repository;
using SeltaVo.Model;
using System.Linq;
using SeltaVo.Service;
using SeltaVo.WindowsPorts;
using Windows.UI.Popups;
using SeltaVo.Resources;

namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// Row-per-account scheduler view model built on the sidebar accounts base, whose inherited
    /// members (_allAccounts, OriginalDataList, FilteredDataList, SchedulerInfo) carry the row data
    /// used throughout.
    /// </summary>
    public class VMListScheduler : VMSchedulerSidebarAccounts
    {
        #region ---------------------- [ LIST COLUMNS CONSTANTS ] ---------------------- 

        /// <summary>
        /// These strings are both shown in the header and used as sort state, because SortList
        /// decides the next direction by comparing a column's current SortIndicators text with
        /// them.
        /// </summary>
        private const String ASC_INDICATOR = "▲ ";
        private const String DEC_INDICATOR = "▼ ";

        /// <summary>
        /// Filled by Initialize from the account object description, falling back to the raw object
        /// name when no description is returned.
        /// </summary>
        private String ACCOUNT_LABEL;
        private String PRIMARY_PARENT_LABEL;
        /// <summary>
        /// The third argument is the fallback text used when the cycle-plan message catalog has no
        /// entry for the key.
        /// </summary>
        private String ACTUAL_LABEL = MessageManager.getMessageCatalogWithDefault("ABBR_ACTUAL", MessageCatalogConstants.MSG_CAT_CYCLEPLAN, "A");
        private String PLANNED_LABEL = MessageManager.getMessageCatalogWithDefault("ABBR_PLANED", MessageCatalogConstants.MSG_CAT_CYCLEPLAN, "P");
        private String REMAINING_LABEL = MessageManager.getMessageCatalogWithDefault("ABBR_REMAINING", MessageCatalogConstants.MSG_CAT_CYCLEPLAN, "R");
        private String REMAINING_SCHEDULE_LABEL = MessageManager.getMessageCatalogWithDefault("ABBR_REMAINING_SCHEDULE", MessageCatalogConstants.MSG_CAT_CYCLEPLAN, "Rs");
        private String SCHEDULED_CALLS_LABEL = MessageManager.getMessageCatalogWithDefault("ABBR_SCHEDULED", MessageCatalogConstants.MSG_CAT_CYCLEPLAN, "S");

        #endregion ---------------------- [ LIST COLUMNS CONSTANTS ] ---------------------- 

        private List<String> CyclePlanFieldOrder = new List<string>();
        private HashSet<MUser> employees = new HashSet<MUser>();

        /// <summary>
        /// Taken from the service locator once per instance, and used both for the business
        /// professional check in the constructor and for the call-object permission check before
        /// scheduling.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        #region ---------------------- [ CONSTRUCTOR.../CLEANUP ] ---------------------- 
        /// <summary>
        /// The constructor's order matters: VMScheduler must be set before ActiveDate is read, both
        /// range bounds start at the first day of the active date's locale week, the mode comes
        /// from SchedulerInfo settings, and the labels are filled last.
        /// </summary>
        public VMListScheduler(VMScheduler vmScheduler) : base(vmScheduler)
        {
            VMScheduler = vmScheduler;
            // The flag is true when metadata returns a non-empty business professional object type
            // id, and createAccountListItems reads it to decide whether to resolve parent account
            // names.
            IsBusinessProfessionalRecordTypeActive = !string.IsNullOrEmpty(_metadataProvider.GetActiveBusinessProfessionalObjectTypeId());

            this.DateStartFirstOfWeek = LocalizationUtils.LocaleGetFirstDayOfWeekDate(VMScheduler.ActiveDate);
            this.DateEnd = LocalizationUtils.LocaleGetFirstDayOfWeekDate(VMScheduler.ActiveDate);
            SchedulerDisplayMode = GetAssociatedListSchedulerMode();
            Initialize();
        }

        /// <summary>
        /// Holds one bucket per day from VMScheduler.DataDateStart up to, but not including,
        /// DataDateEnd; InitDayViewData rebuilds it in place and RetrieveCall searches it.
        /// </summary>
        private ObservableCollection<DayViewData> _dayViewdata = new ObservableCollection<DayViewData>();
        public ObservableCollection<DayViewData> DayViewdata
        {
            get
            {
                return _dayViewdata;
            }
        }

        public VMScheduler VMScheduler { get; set; }

        private bool IsBusinessProfessionalRecordTypeActive;

        #endregion ---------------------- [ CONSTRUCTOR ] ---------------------- 

        #region ---------------------- [ DATA MEMBER/PROPERTIES ] ---------------------- 

        private ListSchedulerMode _schedulerDisplayMode;

        public DateTime DateStartFirstOfWeek;
        public DateTime DateEnd;

        private bool _needReloadData;
        private string _accountLabel;
        private string _hospitalLabel;

        /// <summary>
        /// Returns the instance itself, so bindings that expect the sidebar accounts view model can
        /// target this list view model.
        /// </summary>
        public VMSchedulerSidebarAccounts SideBarAccountsVM => this;
        public bool IsFiltering { get; set; }
        public override bool IsSidebar => false;

        public ListSchedulerMode SchedulerDisplayMode
        {
            get => _schedulerDisplayMode;
            set => SetProperty(ref _schedulerDisplayMode, value);
        }
        /// <summary>
        /// A fixed cap that equals the day count of the largest mode, Days14.
        /// </summary>
        public int MaxSchedulerColumns
        {
            get
            {
                return 14;
            }
        }


        /// <summary>
        /// Within this class the flag is only ever set to true, after CreateCallIfNotAlreadyExist
        /// schedules a call successfully; SetProperty raises the change so bound views can react.
        /// </summary>
        public bool NeedReloadData
        {
            get
            {
                return _needReloadData;
            }
            set
            {
                SetProperty(ref _needReloadData, value);
            }
        }

        public string AccountLabel
        {
            get
            {
                return _accountLabel;
            }
            set
            {
                SetProperty(ref _accountLabel, value);
            }
        }
        public string HospitalLabel
        {
            get
            {
                return _hospitalLabel;
            }
            set
            {
                SetProperty(ref _hospitalLabel, value);
            }
        }

        /// <summary>
        /// These three collections run in parallel, and index i in each describes header column i
        /// (0 for account, 1 for parent); SetIndicators always rebuilds all three together.
        /// </summary>
        private ObservableCollection<bool> _showUpIndicators = new ObservableCollection<bool>();
        private ObservableCollection<bool> _showDownIndicators = new ObservableCollection<bool>();
        private ObservableCollection<String> _sortIndicators = new ObservableCollection<String>();



        public ObservableCollection<bool> ShowUpIndicators
        {
            get
            {
                return _showUpIndicators;
            }
        }

        public ObservableCollection<bool> ShowDownIndicators
        {
            get
            {
                return _showDownIndicators;
            }
        }

        public ObservableCollection<string> SortIndicators
        {
            get
            {
                return _sortIndicators;
            }
        }

        /// <summary>
        /// The collection is created on first read; the setter assigns the field directly, so it
        /// raises the change notification by name itself.
        /// </summary>
        private ObservableCollection<Microsoft.UI.Xaml.GridLength> _colWidths;
        public ObservableCollection<Microsoft.UI.Xaml.GridLength> ColWidths
        {
            get
            {
                if (_colWidths == null)
                {
                    _colWidths = new ObservableCollection<Microsoft.UI.Xaml.GridLength>();
                }
                return _colWidths;
            }
            set
            {
                _colWidths = value;
                RaisePropertyChanged("ColWidths");
            }
        }
        #endregion ---------------------- [ DATA MEMBER/PROPERTIES ] ----------------------

        /// <summary>
        /// Initialize the column labels of the list
        /// </summary>
        private void Initialize()
        {
            // When the metadata has no description for the account object, the header shows the
            // raw object name instead.
            var accountDescribe = MetadataProvider.GetDescribeObjectResult("account__v");
            ACCOUNT_LABEL = accountDescribe == null ? "account__v" : accountDescribe.Label;
            AccountLabel = ACCOUNT_LABEL;

            // The parent field label falls back to the literal text Primary Parent when the field
            // is not described.
            var primaryParentField = MetadataProvider.GetObjectField("primary_parent__v", "account__v", true);
            PRIMARY_PARENT_LABEL = primaryParentField == null ? "Primary Parent" : primaryParentField.Label;

            HospitalLabel = MessageManager.getMessageCatalogWithDefault("HOSPITAL", MessageCatalogConstants.MSG_CAT_COMMON, "Hospital");
        }


        /// <summary>
        /// Clears and rebuilds the indicator state for the two header columns: the column colNum
        /// gets value and one true arrow flag, and the other column gets empty text and two false
        /// flags. For example, SetIndicators(1, DEC_INDICATOR) yields SortIndicators ["", "▼ "],
        /// ShowUpIndicators [false, false] and ShowDownIndicators [false, true].
        /// </summary>
        public void SetIndicators(int colNum, String value)
        {
            SortIndicators.Clear();
            ShowUpIndicators.Clear();
            ShowDownIndicators.Clear();

            // always two column in the column header
            for (int count = 0; count < 2; count++)
            {
                if (count == colNum)
                {
                    if (ASC_INDICATOR == value)
                    {
                        SortIndicators.Add(value);
                        ShowUpIndicators.Add(true);
                        ShowDownIndicators.Add(false);
                    }
                    else if (DEC_INDICATOR == value)
                    {
                        SortIndicators.Add(value);
                        ShowUpIndicators.Add(false);
                        ShowDownIndicators.Add(true);
                    }
                }
                else
                {
                    SortIndicators.Add(String.Empty);
                    ShowUpIndicators.Add(false);
                    ShowDownIndicators.Add(false);
                }


            }
        }

        /// <summary>
        /// A new command instance is built on each read. The tag arrives as text, and int.TryParse
        /// sets colNum to 0 when parsing fails, so a missing or non-numeric tag sorts by the first
        /// column. Exceptions are logged and not rethrown.
        /// </summary>
        public RelayCommand<object> ColBtnTapped
        {
            get
            {
                return new RelayCommand<object>((tag) =>
                {
                    try
                    {
                        int colNum = -1;
                        int.TryParse(tag as String, out colNum);
                        this.SortList(colNum);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteException("ColBtnTapped", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Sorting the list. Rotate through the available columns, first it sorts:
        /// by Account Name, then by Parent. It reverses the list based on the previous value.
        /// </summary>
        /// <param name="colNum">the column in which the sorting take place</param>
        /// <param name="keepExistingSortOrder">a flag to specify whether the existing sort order (based on the provided column) should be persist instead of reversing it</param>
        private void SortList(int colNum, bool keepExistingSortOrder = false)
        {
            // A negative column number leaves the list and the indicators unchanged.
            if (colNum >= 0)
            {
                //***
                // If the selected column does not match the first column or that the header
                // matches the first row than set asc order
                //***
                bool IsAscOrder = true;

                // Direction rule: with keepExistingSortOrder, the sort stays ascending only when
                // the column currently shows ▲. Otherwise ▲ flips to descending and ▼ or empty
                // flips to ascending. If SortIndicators has no entry at colNum yet, as before the
                // first SetIndicators call, the index throws, the exception is logged and the sort
                // stays ascending.
                try
                {
                    if (keepExistingSortOrder)
                    {
                        IsAscOrder = ASC_INDICATOR.Equals(SortIndicators[colNum]);
                    }
                    else if (ASC_INDICATOR.Equals(SortIndicators[colNum]))
                    {
                        IsAscOrder = false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException("Sort in Scheduler", ex);
                }

                // OrderBy and OrderByDescending are stable, so rows with equal names or parent
                // texts keep their previous relative order.
                IEnumerable<SchedulerSidebarItem> sortData = null;
                if (IsAscOrder)
                {
                    if (colNum == 0)
                    {
                        // Sort By by Account Name
                        sortData = FilteredDataList.OrderBy(data => data.AccountNameContent);
                    }
                    else if (colNum == 1)
                    {
                        // Sort By by Primary Parent
                        sortData = FilteredDataList.OrderBy(data => data.ParentFieldText);
                    }

                }
                else
                {
                    if (colNum == 0)
                    {
                        // Sort By by Account Name
                        sortData = FilteredDataList.OrderByDescending(data => data.AccountNameContent);
                    }
                    else if (colNum == 1)
                    {
                        // Sort By by Primary Parent
                        sortData = FilteredDataList.OrderByDescending(data => data.ParentFieldText);
                    }
                }

                // The sorted rows are copied into a new collection, which replaces
                // FilteredDataList, so bindings receive a new instance rather than individual
                // moves.
                ObservableCollection<SchedulerSidebarItem> sortcol = new ObservableCollection<SchedulerSidebarItem>(sortData);

                // The indicators are updated before the list is replaced, so the next call to
                // SortList reads the direction just applied.
                SetIndicators(colNum, IsAscOrder ? ASC_INDICATOR : DEC_INDICATOR);

                FilteredDataList = sortcol;
            }

        }

        /// <summary>
        /// Returns the call of the account on the given date; if there is none yet, a new call is scheduled.
        /// </summary>
        public VMCalendarItem CreateCallIfNotAlreadyExist(ListSchedulerItem item, DateTime whichDate, out bool callAlradyExisted)
        {
            // The out flag is set before any early return so that callers always receive a value,
            // including when item is null.
            callAlradyExisted = false;

            if (item == null)
            {
                return null;
            }

            //***
            // 1- Try to find an existing call on this account + date
            // 2- If not, check object permissions
            // 3- If call not existing and create call allowed, then schedule call and return it
            //***

            VMCalendarItem existingCall = this.FindMatchingCalendarItemByDate(item, whichDate);
            // An existing call on that day is returned as is, and nothing is created.
            if (existingCall != null)
            {
                callAlradyExisted = true;
                return existingCall;
            }

            // A missing call object description, or a Creatable value that is not true, returns
            // null without scheduling anything.
            var callObjType = _metadataProvider.GetDescribeObjectResult("call2__v");
            if (callObjType?.Creatable != true)
            {
                return null;
            }

            // ScheduleCall can refuse after showing a do-not-call or back-dating warning, in which
            // case it returns false.
            bool wasScheduleCallSuccesful = this.ScheduleCall(item, whichDate);

            // The lookup runs again after scheduling, and its result is whatever matching call the
            // row's date-range list now holds, which may be null.
            VMCalendarItem ret = this.FindMatchingCalendarItemByDate(item, whichDate);

            // NeedReloadData is raised whenever scheduling went through, whether or not the new
            // call was found in the row's list.
            if (wasScheduleCallSuccesful)
            {
                NeedReloadData = true;
            }

            if (ret != null)
            {
                callAlradyExisted = false;
            }

            return ret;

        }

        /// <summary>
        /// Searches the row's CalenderItemsWithinDateRange, which LoadCallSchedulerItems fills, for
        /// the first call whose date part equals whichDate's date part. Time is ignored, so a call
        /// at 14:30 matches whichDate at 00:00 of the same day.
        /// </summary>
        public VMCalendarItem FindMatchingCalendarItemByDate(ListSchedulerItem item, DateTime whichDate)
        {
            //***
            // Get all calls between the specified date range
            //***
            RetrieveCall(0, whichDate, item, _dayViewdata);

            if (item == null)
            {
                return null;
            }

            var allCalendarItems = item.CalenderItemsWithinDateRange;
            if (allCalendarItems == null)
            {
                return null;
            }
            VMCalendarItem found = allCalendarItems.FirstOrDefault(x => x.CallData?.call_date__v.HasValue == true
                                                                        && x.CallData.call_date__v.Value.Date == whichDate.Date);
            return found;
        }


        /// <summary>
        /// Rebuilds the per-day buckets over the whole data range of VMScheduler and then
        /// distributes VMScheduler.Items into them by date.
        /// </summary>
        public void InitDayViewData()
        {
            _dayViewdata.Clear();

            /*We will add the rest of the days it assumes th emoption was 5 or 7 and user changes to 10 or 14.
            This is to prevent, instead of scrolling create the datasource every time user clicks a given account row.*/
            var inc_Date = VMScheduler.DataDateStart;
            var end_Time = VMScheduler.DataDateEnd;

            // The end bound is exclusive: a start on a Monday and an end on the following Monday
            // produce seven buckets, Monday through Sunday.
            while (inc_Date < end_Time)
            {
                _dayViewdata.Add(new DayViewData(inc_Date));
                inc_Date = inc_Date.AddDays(1);
            }

            DayViewData availableColumn = null;
            // Each item goes into the bucket matching the date part of its CurrentDate; an item
            // whose date has no bucket is skipped.
            foreach (var vmCallItem in VMScheduler.Items)
            {
                availableColumn = DayViewData.FindByDate(_dayViewdata, vmCallItem.CurrentDate.Date);
                if (availableColumn != null)
                {
                    availableColumn.DayData.Add(vmCallItem);
                }
            }
        }

        /// <summary>
        /// Returns at most one selector item for MCCP targets. It prefers the live sidebar
        /// selection, which also requires AccountViews to be set, and otherwise uses the first
        /// stored target list. The view name and id are both the cycle plan display text or the
        /// stored key, and the count comes from the matching list (null when that list is null).
        /// When neither source is present the list is empty.
        /// </summary>
        public override List<SchedulerViewSelectorItem> GetMCCPSendToSchedulerView()
        {
            var selectorItems = new List<SchedulerViewSelectorItem>();

            if (SchedulerInfo.MCCPTargetSidebarInfo != null && AccountViews != null)
            {
                var mccpTargetsAccountsView = new MyAccountsView(SchedulerInfo.MCCPTargetSidebarInfo.CyclePlanDisplayContent, SchedulerInfo.MCCPTargetSidebarInfo.CyclePlanDisplayContent, false);
                // The background comes from the application resource ColorE and the text is white,
                // which gives the MCCP entry a look distinct from the other views.
                mccpTargetsAccountsView.Background = Microsoft.UI.Xaml.Application.Current.Resources["ColorE"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                mccpTargetsAccountsView.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White);

                var selectorItem = new SchedulerViewSelectorItem(this, mccpTargetsAccountsView.ViewName, mccpTargetsAccountsView, SchedulerInfo.MCCPTargetSidebarInfo.SelectedVMMCCPTargets?.Count);
                selectorItems.Add(selectorItem);
            }
            else if (SchedulerInfo.MCCPTargetListSchedulerItemAccounts != null && SchedulerInfo.MCCPTargetListSchedulerItemAccounts.Count > 0)
            {
                var mccpTargetsAccountsView = new MyAccountsView(SchedulerInfo.MCCPTargetListSchedulerItemAccounts.FirstOrDefault().Key, SchedulerInfo.MCCPTargetListSchedulerItemAccounts.FirstOrDefault().Key, false);
                mccpTargetsAccountsView.Background = Microsoft.UI.Xaml.Application.Current.Resources["ColorE"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                mccpTargetsAccountsView.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White);

                var selectorItem = new SchedulerViewSelectorItem(this, mccpTargetsAccountsView.ViewName, mccpTargetsAccountsView, SchedulerInfo.MCCPTargetListSchedulerItemAccounts.FirstOrDefault().Value?.Count);
                selectorItems.Add(selectorItem);
            }

            return selectorItems;
        }

        /// <summary>
        /// For each row in OriginalDataList, collects the calls from VMScheduler.Items that belong
        /// to the row's child account or account, keeps those inside the displayed range, and adds
        /// at most one call per exact call_date__v value. For example, if two calls share the same
        /// call_date__v and A was modified later than B, only A is added: when the loop reaches B,
        /// GetLastModifiedCall still returns A.
        /// </summary>
        public void LoadCallSchedulerItems()
        {
            if (OriginalDataList == null || OriginalDataList.Count == 0)
            {
                return;
            }
            foreach (SchedulerSidebarItem listSchedulerItem in OriginalDataList)
            {
                //***
                // To cover all cases, a fresh list is needed here because some left over calls
                // may stay in the CalenderItemsWithinDateRange and the sorting order may corrupt
                //***
                listSchedulerItem.CalenderItemsWithinDateRange.Clear();

                // Child rows match on child_account_id__v and all other rows on account__v; calls
                // with no call_date__v are excluded by both queries.
                var vmListSchedulerItemCalls = (listSchedulerItem.ChildAccount != null) 
                ? this.VMScheduler.Items.Where(x => x.CallData?.child_account_id__v == listSchedulerItem.ChildAccount.id && x.CallData.call_date__v.HasValue)
                : this.VMScheduler.Items.Where(x => x.CallData?.account__v == listSchedulerItem.AccountId && x.CallData.call_date__v.HasValue);

                if (vmListSchedulerItemCalls == null)
                {
                    continue;
                }

                // The query is materialized for the outer loop, while the inner Where queries
                // re-run it against the current VMScheduler.Items.
                foreach (var vmListSchedulerItemCall in vmListSchedulerItemCalls.ToList())
                {
                    var call = vmListSchedulerItemCall.CallData;

                    DateTime callDateTimeOnly = call.call_date__v.Value;
                    // Both bounds are inclusive and the comparison includes the time of day, so a
                    // call later in the day than DateEnd's time falls outside the range.
                    if ((callDateTimeOnly.CompareTo(this.DateStartFirstOfWeek) < 0) || (callDateTimeOnly.CompareTo(this.DateEnd) > 0))
                    {
                        // Skipping calls outside of the displayed date range
                        continue;
                    }

                    VMCalendarItem newItem = null;

                    if (listSchedulerItem.ChildAccount != null)
                    {
                        // Calls are grouped by full DateTime equality, so two calls on the same
                        // day at different times are treated as separate and both can be added.
                        newItem = GetLastModifiedCall(vmListSchedulerItemCalls.Where(x => x.CallData.call_date__v == call.call_date__v &&
                                                                                          (x.CallData.child_account_id__v == listSchedulerItem.ChildAccount.id)).ToList());
                    }
                    else
                    {
                        newItem = GetLastModifiedCall(vmListSchedulerItemCalls.Where(x => x.CallData.call_date__v == call.call_date__v &&
                                                                                          (x.CallData.account__v == listSchedulerItem.AccountId)).ToList());
                    }

                    //***
                    // In this component, GetLastModifiedCall() will return one call that matches both the account ID and the call date as it loops through the date filtered list
                    // If the returned call ID matches the loop's call ID we can add it. Else, we can continue to the next loop.
                    //***
                    if (newItem == vmListSchedulerItemCall)
                    {
                        listSchedulerItem.CalenderItemsWithinDateRange.Add(newItem);
                    }
                }

            }

        }

        /// <summary>
        /// Finds the bucket for date in data and collects the calls whose account__v or
        /// child_account_id__v equals the row's AccountId. It returns the single match, or the
        /// GetLastModifiedCall choice when there are several, or null when there are none or the
        /// bucket is missing or empty.
        /// </summary>
        public VMCalendarItem RetrieveCall(int columnIndex, DateTime date, ListSchedulerItem lsi, ObservableCollection<DayViewData> data)
        {
            DateTime dateAtColumnIndex = date;
            var vmListSchedulerItemCalls = DayViewData.FindByDate(data, dateAtColumnIndex);

            if (vmListSchedulerItemCalls?.DayData == null || vmListSchedulerItemCalls.DayData.Count == 0)
            {
                return null;
            }

            //***
            // This list should contain ~ 0 to 3 items, so no sorting would typically be needed since the loop checks all values
            // when calling GetLastModifiedCall()
            //***
            List<VMCalendarItem> sameAccountsOnSameDay = new List<VMCalendarItem>();

            foreach (var vmListSchedulerItemCall in vmListSchedulerItemCalls.DayData)
            {
                // Calls without call data or without a call date cannot be attributed to a row, so
                // they are ignored.
                if (vmListSchedulerItemCall.CallData == null)
                {
                    continue;
                }

                var call = vmListSchedulerItemCall.CallData;
                if (!call.call_date__v.HasValue)
                {
                    continue;
                }

                // A call matches the row through either its parent account field or its child
                // account field, so one call can match rows for both accounts.
                if (call.account__v == lsi.AccountId || call.child_account_id__v == lsi.AccountId)
                {
                    sameAccountsOnSameDay.Add(vmListSchedulerItemCall);
                }
            }

            VMCalendarItem ret = null;
            if (sameAccountsOnSameDay.Count > 1)
            {
                ret = GetLastModifiedCall(sameAccountsOnSameDay);
            }
            else if (sameAccountsOnSameDay.Count == 1)
            {
                ret = sameAccountsOnSameDay.First();
            }

            return ret;
        }

        /// <summary>
        /// Distinguishing between calls that are allocated to the same account and date:
        /// 1) By an unsaved `mobile_last_modified_datetime__v` value, we infer that this call was recently created on the device
        /// 2) By an unsaved `modified_date__v` value, we infer that this call was created on vault and has been synced to the 
        /// device through anonymous synchronization.
        /// 3) If both fields has values, we order the calls by comparing the dates of both fields (mobile_last_modified_datetime__v and modified_date__v)
        /// 
        /// Possible cases:
        ///  - mobile_last_modified_datetime__v = NULL, modified_date__v = NULL (create a call and schedule, perhaps at the moment of creation, this call doesn't have firm values in either of these fields)
        ///  - mobile_last_modified_datetime__v != NULL, modified_date__v = NULL (call created on MyCalls, not synced to vault yet)
        ///  - mobile_last_modified_datetime__v = NULL, modified_date__v != NULL (call created on vault, not yet updated and synced to device by anonymous sync)
        ///  - mobile_last_modified_datetime__v != NULL, modified_date__v != NULL (call created/updated and synced to vault, perhaps, and also updated on device (with Call Report, etc)
        /// </summary>
        private VMCalendarItem GetLastModifiedCall(List<VMCalendarItem> sameAccountsOnSameDay)
        {
            // Requires a non-empty list whose items all have CallData, because First() is taken
            // directly. OrderByDescending on nullable dates puts nulls last, so a first element
            // with a null value means every call has null in that field. For example, X (mobile
            // 10:00, modified none) and Y (mobile none, modified 11:00) reach the final branch,
            // and since 10:00 is earlier than 11:00, Y is returned. When the two times are equal,
            // the mobile-ordered call wins.
            VMCalendarItem ret;

            var callsOrderedByMobileLastModifiedDatetimeDesc = sameAccountsOnSameDay.OrderByDescending(x => x.CallData.mobile_last_modified_datetime__v);
            var callsOrderedByModifiedDateDesc = sameAccountsOnSameDay.OrderByDescending(x => x.CallData.modified_date__v);

            if (callsOrderedByMobileLastModifiedDatetimeDesc.First().CallData.mobile_last_modified_datetime__v == null &&
                callsOrderedByModifiedDateDesc.First().CallData.modified_date__v.HasValue)
            {
                ret = callsOrderedByModifiedDateDesc.First();
            }
            else if (callsOrderedByMobileLastModifiedDatetimeDesc.First().CallData.mobile_last_modified_datetime__v.HasValue &&
                     callsOrderedByModifiedDateDesc.First().CallData.modified_date__v == null)
            {
                ret = callsOrderedByMobileLastModifiedDatetimeDesc.First();
            }
            else if (callsOrderedByMobileLastModifiedDatetimeDesc.First().CallData.mobile_last_modified_datetime__v == null)
            {
                // neither field has a value on any of the calls
                ret = callsOrderedByMobileLastModifiedDatetimeDesc.First();
            }
            else
            {
                var mobileLastModifiedTime = callsOrderedByMobileLastModifiedDatetimeDesc.First().CallData.mobile_last_modified_datetime__v.Value;
                if (mobileLastModifiedTime.CompareTo(callsOrderedByModifiedDateDesc.First().CallData.modified_date__v.Value) < 0)
                {
                    ret = callsOrderedByModifiedDateDesc.First();
                }
                else
                {
                    ret = callsOrderedByMobileLastModifiedDatetimeDesc.First();
                }
            }

            return ret;
        }

        /// <summary>
        /// Passes to Delete with its default, so the call is also removed from the database.
        /// </summary>
        public void DeleteCall(VMCalendarItem toDelete)
        {
            if (toDelete != null)
            {
                Delete(toDelete);
            }
        }

        /// <summary>
        /// Returns true only when no do-not-call warning was shown and the back-dating check
        /// passed. The date is cut to midnight before both the check and the scheduling. Child rows
        /// are scheduled for the child account with its parent account passed along, and other rows
        /// for AccountId with no parent.
        /// </summary>
        private bool ScheduleCall(ListSchedulerItem lsi, DateTime whichDate)
        {
            bool isScheduleSuccessful = false;

            DateTime selectedDate = whichDate.Date;
            if (!ShowDoNotCallWarningIfNecessary(lsi))
            {
                if (VMCallUtils.IsCallBackDatingValid(selectedDate))
                {
                    if (lsi.ChildAccount != null)
                    {
                        MCallPlanning.scheduleCalls(lsi.ChildAccount.child_account__v, selectedDate, 99999, CallScheduleCallerType.None, 30, lsi.ChildAccount.parent_account__v);
                    }
                    else
                    {
                        MCallPlanning.scheduleCalls(lsi.AccountId, selectedDate, 99999, CallScheduleCallerType.None, 30, null);
                    }
                    // The flag records that the checks passed and scheduleCalls returned without
                    // throwing; the call's own result is not examined.
                    isScheduleSuccessful = true;
                }
                else
                {
                    // CALL_BACKDATE_THRESHOLD fills the {0} placeholder in the catalog text or in
                    // the fallback.
                    String content = String.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CALL_BACKDATE_WARNING, MessageCatalogConstants.MSG_CAT_CALLREPORT, "You may not save a call more than {0} days in the past."), VMCallUtils.CALL_BACKDATE_THRESHOLD);
                    ScrollableDialogBox callScheduleBackDateWarning = new ScrollableDialogBox("", content);
                    callScheduleBackDateWarning.ShowWarning();
                }
            }

            return isScheduleSuccessful;
        }

        /// <summary>
        /// Returns true after showing a warning dialog, which tells ScheduleCall to stop. Child
        /// rows are checked against the child account id and other rows against AccountId.
        /// </summary>
        private bool ShowDoNotCallWarningIfNecessary(ListSchedulerItem item)
        {
            MessageDialog alertMessage;
            if (item.ChildAccount != null)
                alertMessage = AccountUtils.CheckAndGetDoNotCallAccountMessage(item.ChildAccount.child_account__v);
            else
                alertMessage = AccountUtils.CheckAndGetDoNotCallAccountMessage(item.AccountId);

            if (alertMessage != null)
            {
                ScrollableDialogBox callScheduleDoNotCallAccountWarning = new ScrollableDialogBox(alertMessage.Title, alertMessage.Content);
                callScheduleDoNotCallAccountWarning.ShowWarning();
                return true;
            }

            return false;
        }

        #region ---------------------- [ Save/Delete ACTIONS ] ---------------------- 
        /// <summary>
        /// Any status other than planned__v, including a null status, asks for confirmation.
        /// </summary>
        public bool IsDeleteConfirmationNeeded(VMCalendarItem item)
        {
            return item.CallData.call2_status__v != "planned__v";
        }
        /// <summary>
        /// With deleteFromDb false, only the in-memory entries are removed. Every entry in
        /// VMScheduler.Items with the same Id and ItemType is removed, so duplicates of the same
        /// call also go.
        /// </summary>
        public void Delete(VMCalendarItem item, bool deleteFromDb = true)
        {
            if (item == null)
            {
                return;
            }

            //***
            // Mainly to handle newly created calls, otherwise keep the the row in the DB and mark it voided
            //***
            if (deleteFromDb)
            {
                item.DeleteCalendarItem(true);
            }

            // Matches are collected first and removed afterwards, because removing from a
            // collection while foreach enumerates it throws InvalidOperationException.
            List<VMCalendarItem> removeList = new List<VMCalendarItem>();

            var calendarItems = VMScheduler.Items;

            foreach (var calendarItem in calendarItems)
            {
                if (calendarItem.Id.Equals(item.Id))
                {
                    if (calendarItem.ItemType.Equals(item.ItemType))
                    {
                        removeList.Add(calendarItem);
                    }
                }
            }

            foreach (var calendarItem in removeList)
            {
                calendarItems.Remove(calendarItem);
            }
        }

        #endregion

        /// <summary>
        /// Sets ShowFilter for the selected view. A view that matches the live MCCP selection hides
        /// the filter, stores fresh target rows under viewId, and then clears the live selection so
        /// it is used only once. A view that matches the single stored MCCP list also hides the
        /// filter. Any other view shows the filter when filter fields exist, and otherwise leaves
        /// ShowFilter unchanged.
        /// </summary>
        public override void UpdateFilter(MyAccountsView matched, string viewId)
        {
            if (SchedulerInfo.MCCPTargetSidebarInfo != null && SchedulerInfo.MCCPTargetListSchedulerItemAccounts != null &&
               SchedulerInfo.MCCPTargetSidebarInfo.CyclePlanDisplayContent == viewId)
            {
                ShowFilter = false;

                if (SchedulerInfo.MCCPTargetListSchedulerItemAccounts.ContainsKey(viewId))
                {
                    SchedulerInfo.MCCPTargetListSchedulerItemAccounts[viewId] = GetMCCPTargetsData();
                }
                else
                {
                    // Clearing before adding keeps the dictionary at one entry, which is the
                    // condition the second branch and GetMCCPSendToSchedulerView rely on.
                    SchedulerInfo.MCCPTargetListSchedulerItemAccounts.Clear();
                    SchedulerInfo.MCCPTargetListSchedulerItemAccounts.Add(viewId, GetMCCPTargetsData());
                }

                SchedulerInfo.MCCPTargetSidebarInfo = null;
            }
            else if (SchedulerInfo.MCCPTargetListSchedulerItemAccounts != null && SchedulerInfo.MCCPTargetListSchedulerItemAccounts.Count == 1 &&
                    SchedulerInfo.MCCPTargetListSchedulerItemAccounts.FirstOrDefault().Key == viewId)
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
        /// Maps each selected MCCP target to the row already in _allAccounts, looking it up by
        /// account id or child account id. Targets without a model, or without a loaded row, are
        /// skipped, so the result can be shorter than the selection.
        /// </summary>
        private ObservableCollection<ListSchedulerItem> GetMCCPTargetsData()
        {
            var MCCPTargetsData = new ObservableCollection<ListSchedulerItem>();

            foreach (var target in SchedulerInfo.MCCPTargetSidebarInfo.SelectedVMMCCPTargets)
            {
                if (target.Model == null)
                {
                    continue;
                }

                SchedulerItemBase current = null;
                if (!target.Model.IsChildAccount)
                {
                    _allAccounts.TryGetValue(target.Account.id, out current);
                }
                else
                {
                    _allAccounts.TryGetValue(target.ChildAccount.id, out current);
                }

                if (current != null)
                {
                    MCCPTargetsData.Add(current as ListSchedulerItem);
                }
            }

            return MCCPTargetsData;
        }

        #region "[ Loading Data for the List: MyAccount, Target, Outside ]

        /// <summary>
        /// When the repository flag is set, the cached rows are dropped and rebuilt, and the flag
        /// is reset so later loads reuse the cache until it is set again.
        /// </summary>
        protected override void RefreshDataIfNecessary()
        {
            if (RepoScheduler.ListSchedulerNeedsRefetch)
            {
                if (_allAccounts != null)
                {
                    _allAccounts.Clear();
                }

                GetAllAccountSummary();

                RepoScheduler.ListSchedulerNeedsRefetch = false;
            }
        }

        #region ---------------------- [ LOAD DATA ] -----------------------
        /// <summary>
        /// Source priority is the live MCCP selection, then the stored MCCP list for this view
        /// name, then the cycle plan, then the account view. After the source is chosen, rows are
        /// stored, calls attached and the search text applied, in that order.
        /// </summary>
        public override async Task LoadDataFromAcctView(SchedulerViewSelectorItem view, string searchedText)
        {
            RefreshDataIfNecessary();

            if (view == null)
            {
                return;
            }

            List<ListSchedulerItem> dataList = new List<ListSchedulerItem>();

            if (SchedulerInfo.MCCPTargetSidebarInfo != null && view != null)
            {
                var target = GetMCCPTargetsData();
                UnFilteredViewDataCount = target.Count;
                if (SchedulerInfo.MCCPTargetListSchedulerItemAccounts.ContainsKey(view.ViewName))
                {
                    SchedulerInfo.MCCPTargetListSchedulerItemAccounts[view.ViewName] = target;
                }
                else
                {
                    SchedulerInfo.MCCPTargetListSchedulerItemAccounts.Clear();
                    SchedulerInfo.MCCPTargetListSchedulerItemAccounts.Add(view.ViewName, target);
                }

                // When the live selection belongs to a different cycle plan name than the chosen
                // view, that cycle plan is remembered as the last selected view.
                if (SchedulerInfo.MCCPTargetSidebarInfo.CyclePlanDisplayContent != view.ViewName)
                {
                    SetLastSelectedView(SchedulerInfo.MCCPTargetSidebarInfo.CyclePlanDisplayContent, null);
                }

                dataList = target.ToList();
            }
            else if (SchedulerInfo.MCCPTargetListSchedulerItemAccounts != null && SchedulerInfo.MCCPTargetListSchedulerItemAccounts.ContainsKey(view.ViewName))
            {
                dataList = SchedulerInfo.MCCPTargetListSchedulerItemAccounts[view.ViewName].ToList();
                UnFilteredViewDataCount = dataList.Count;
            }
            else if (view.IsCyclePlan)
            {
                dataList = GetDataFromCyclePlan(view.CyclePlanId).Cast<ListSchedulerItem>().ToList();
            }
            else
            {
                dataList = PrepareDataItems(view.AccountView).Cast<ListSchedulerItem>().ToList();
            }

            OriginalDataList =  dataList.Cast<SchedulerSidebarItem>().ToList();
            LoadCallSchedulerItems();
            await FilterBySearchBoxText(searchedText);

            // Re-sorting by the first column with keepExistingSortOrder keeps the direction shown
            // in the header, so a reload does not flip the order.
            if (IsHospitalFieldVisible)
            {
                this.SortList(0, keepExistingSortOrder: true);
            }
        }

        /// <summary>
        /// The field set is a HashSet, so a name added twice is selected only once.
        /// </summary>
        protected override ISet<string> GetSelectFieldsForTargetAccounts()
        {
            return new HashSet<string>()
                            {
                                "id", 
                                "name__v", 
                                "cycle_plan_account__v", 
                                "actual_calls__v", 
                                "remaining__v", 
                                "remaining_schedule__v", 
                                "planned_calls__v", 
                                "scheduled_calls__v", 
                                "attainment__v"
                            };
        }
        #endregion ---------------------- [ LOAD DATA ] ----------------------- 
        #endregion

        /// <summary>
        /// Adds child rows without clearing, and an existing entry with the same AccountId is
        /// overwritten. Because createAccountListItems clears _allAccounts, it has to run before
        /// this method or the child rows are lost.
        /// </summary>
        public override void createChildAccountListItems(List<LookupData> all)
        {
            foreach (LookupData lookupData in all)
            {
                SchedulerSidebarItem schedulerSidebarItem = this.ProxyListSchedulerItem(lookupData, true);
                schedulerSidebarItem.ParentFieldText = string.Empty;
                _allAccounts[schedulerSidebarItem.AccountId] = schedulerSidebarItem;
            }
        }

        public override void createAccountListItems(List<LookupData> all)
        {
            _allAccounts.Clear();

            // ToDictionary throws ArgumentException if two lookups share an account id. The parent
            // is resolved only within this batch, so a parent that is not in all leaves both
            // parent texts empty.
            var lookupDataIds = all.ToDictionary(y => y.MAcct.id);
            foreach (LookupData ld in all)
            {
                SchedulerSidebarItem schedulerSidebarItem = ProxyListSchedulerItem(ld, false);
                if (IsBusinessProfessionalRecordTypeActive)
                {
                    LookupData parentLd = null;
                    if (ld.MAcct.primary_parent__v != null)
                    {
                        lookupDataIds.TryGetValue(ld.MAcct.primary_parent__v, out parentLd);
                    }
                    schedulerSidebarItem.ParentAccountName = parentLd == null ? String.Empty : parentLd.MAcct.name__v;
                    schedulerSidebarItem.ParentFieldText = parentLd == null ? String.Empty : parentLd.AcctFormattedName;
                }
                else
                {
                    schedulerSidebarItem.ParentFieldText = string.Empty;
                }
                _allAccounts[schedulerSidebarItem.AccountId] = schedulerSidebarItem;
            }
        }

        /// <summary>
        /// In the 5 and 10 day modes, which leave out the weekend, a week starting on Sunday is
        /// moved to Monday; the 7 and 14 day modes keep Sunday. The date is returned at midnight,
        /// and the day count is passed out.
        /// </summary>
        public DateTime GetAbsoluteFirstDayInScheduler(out int numberOfDaysInScheduler)
        {
            DateTime dateStartFirstOfWeek = this.DateStartFirstOfWeek;
            if (this.SchedulerDisplayMode == ListSchedulerMode.Days5 && dateStartFirstOfWeek.DayOfWeek == DayOfWeek.Sunday)
            {
                dateStartFirstOfWeek = dateStartFirstOfWeek.AddDays(1);
            }
            else if (this.SchedulerDisplayMode == ListSchedulerMode.Days10 && dateStartFirstOfWeek.DayOfWeek == DayOfWeek.Sunday)
            {
                dateStartFirstOfWeek = dateStartFirstOfWeek.AddDays(1);
            }

            numberOfDaysInScheduler = GetNumberOfDaysInTheScheduler();
            return dateStartFirstOfWeek.Date;

        }
        /// <summary>
        /// Days5, LastActivityDates and any unlisted mode end at 7, while Days10 and Days14 end at
        /// 14. For example, Days10 first gives 10, which the remapping below turns into 14.
        /// </summary>
        public int GetNumberOfDaysInTheScheduler()
        {
            int numberOfDaysInScheduler = 5;
            if (this.SchedulerDisplayMode == ListSchedulerMode.Days5)
            {
                numberOfDaysInScheduler = 5;
            }
            else if (this.SchedulerDisplayMode == ListSchedulerMode.Days7)
            {
                numberOfDaysInScheduler = 7;
            }
            else if (this.SchedulerDisplayMode == ListSchedulerMode.Days10)
            {
                numberOfDaysInScheduler = 10;
            }
            else if (this.SchedulerDisplayMode == ListSchedulerMode.Days14)
            {
                numberOfDaysInScheduler = 14;
            }
            else if (this.SchedulerDisplayMode == ListSchedulerMode.LastActivityDates)
            {
                numberOfDaysInScheduler = 5;
            }

            // Please be aware that this logic will fail if adequate Resources are added for these modes
            if (numberOfDaysInScheduler == 5)
            {
                numberOfDaysInScheduler = 7;
            }
            else if (numberOfDaysInScheduler == 10)
            {
                numberOfDaysInScheduler = 14;
            }
            return numberOfDaysInScheduler;

        }       

        /// <summary>
        /// Every row built here is a ListSchedulerItem, which lets GetMCCPTargetsData and
        /// LoadDataFromAcctView cast rows from _allAccounts back to that type.
        /// </summary>
        private SchedulerSidebarItem ProxyListSchedulerItem(LookupData data, bool isChildAccount)
        {
            return new ListSchedulerItem(data, isChildAccount);
        }

        #region ---------------------- [ ClEANUP ] ---------------------- 

        /// <summary>
        /// The base cleanup runs first. The filtered list is emptied before being dropped, so any
        /// binding still holding that instance sees it empty. The day buckets are only cleared,
        /// because DayViewdata keeps returning the same instance.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            if (FilteredDataList != null)
            {
                FilteredDataList.Clear();
                FilteredDataList = null;
            }

            if(_dayViewdata != null)
            {
                _dayViewdata.Clear();
            }
        }
        #endregion ---------------------- [ ClEANUP ] ---------------------- 

        /// <summary>
        /// Two weeks with weekend gives Days14, two weeks without weekend gives Days10, one week
        /// with weekend gives Days7, and one week without weekend gives Days5.
        /// </summary>
        public ListSchedulerMode GetAssociatedListSchedulerMode()
        {
            if(SchedulerInfo.SchedulerDisplayTwoWeeks)
            {
                if(SchedulerInfo.EnabledWeekend)
                {
                    return ListSchedulerMode.Days14;
                }
                else
                {
                    return ListSchedulerMode.Days10;
                }
            }
            else if(SchedulerInfo.EnabledWeekend)
            {
                return ListSchedulerMode.Days7;
            }
            else
            {
                return ListSchedulerMode.Days5;
            }
        }
    }
}
