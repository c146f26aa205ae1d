/*
 * Backs the scheduler screen. It loads calendar entries for the selected calendars over a date
 * window around the active date, merges them into one day-sorted Items list, and exposes view
 * modes, labels, permissions and navigation commands to the bound views. The constructor creates
 * lazy child view models that each receive this instance, seeds the shared calendar selection and
 * syncs the views. It then sets LastSelectedEmp, whose setter triggers the first load.
 * Per-calendar lists live in SourceCalendarItems keyed by calendar id, and every per-calendar load
 * or unload rebuilds Items from them and raises CalendarUpdated. The active date, view mode and
 * chosen employee are kept in SchedulerInfo, so they outlive this instance, while the layout
 * choice is persisted through the preferences provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SeltaVo.Model;
using SeltaVo.Model.MySchedule;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule.SchedulerSidebar;
using SeltaVo.ViewModel.Features;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Infrastructure;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using ServiceLocator = CommonServiceLocator.ServiceLocator;
using CommunityToolkit.Mvvm.Input;
using MelneDor.Common;

using System.Diagnostics.CodeAnalysis;

namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// Child view models share state with this scheduler because it passes itself to their
    /// constructors. Much of the state lives in the static SchedulerInfo and SelectedCalendarIds,
    /// so several instances see the same active date, view mode and calendar selection.
    /// </summary>
    public class VMScheduler : TortenexObservableObject
    {
        #region Members and Properties

        /// <summary>
        /// Resolved from the service locator as a field initializer, so a locator must be
        /// configured before any instance is constructed.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Static, so it is resolved once when the type is first used and is shared by every
        /// instance and by the static GetFirstValidCalendarType.
        /// </summary>
        private static readonly IPreferencesProvider PreferencesProvider = ServiceLocator.Current.GetInstance<IPreferencesProvider>();

        /// <summary>
        /// Starts at 1 and changes only through CycleWeekNumber.
        /// </summary>
        private int _cycleWeekNumber = 1;

        /// <summary>
        /// Keyed by calendar id. Each value is the whole list last loaded for that calendar over
        /// DataDateStart to DataDateEnd. RecomposeItemsCollection rebuilds Items only from these
        /// lists, so edits here show up only after the next recomposition.
        /// </summary>
        public readonly Dictionary<string, List<VMCalendarItem>> SourceCalendarItems = new Dictionary<string, List<VMCalendarItem>>();

        /// <summary>
        /// Holds the merged entries of all loaded calendars. Delete looks here for every item type
        /// except call cycle entries, which it looks for in DataCycle.
        /// </summary>
        public ObservableCollection<VMCalendarItem> Items { get; private set; } = new ObservableCollection<VMCalendarItem>();

        /// <summary>
        /// Filled only when the cycle view is enabled, and sorted with the items' default
        /// comparison.
        /// </summary>
        public ObservableCollection<VMCalendarItem> DataCycle { get; private set; } = new ObservableCollection<VMCalendarItem>();

        /// <summary>
        /// Each of these hooks defaults to a no-op, so they can be invoked without a null check
        /// until a view replaces them. SettingsUpdated is called from OnSettingsChanged.
        /// </summary>
        public Action SyncDayViewInScheduler = () => { };
        public Action SettingsUpdated = () => { };
        public Action<CallCycleModel> CopyToCallCycle = (CallCycleModel a) => { };
        public Action<DateTime?, object> ApplyCallCycle = (DateTime? a, object b) => { };

        /// <summary>
        /// Unlike the actions above it has no initializer, so it stays null until something assigns
        /// it.
        /// </summary>
        public Func<List<VMCalendarItem>> GetWeekViewDataForCopying;

        #region LazyProperties

        /// <summary>
        /// Each child view model is built on the first read of its property and receives this
        /// scheduler. Later reads return that same instance.
        /// </summary>
        private Lazy<VMDayView> _dayViewVM;
        public VMDayView DayViewVM
        {
            get { return _dayViewVM.Value; }
        }

        private Lazy<VMWeekView> _weekViewVM;
        public VMWeekView WeekViewVM
        {
            get { return _weekViewVM.Value; }
        }

        private Lazy<VMListScheduler> _listSchedulerVM;
        public VMListScheduler ListSchedulerVM
        {
            get { return _listSchedulerVM.Value; }
        }

        private Lazy<VMMonthView> _monthViewVM;
        public VMMonthView MonthViewVM
        {
            get { return _monthViewVM.Value; }
        }

        private Lazy<VMSchedulerSidebarAccounts> _sideBarAccountsVM;
        public VMSchedulerSidebarAccounts SideBarAccountsVM
        {
            get { return _sideBarAccountsVM.Value; }
        }

        private Lazy<VMSchedulerSidebarCalendars> _sideBarCalendarsVM;
        public VMSchedulerSidebarCalendars SideBarCalendarsVM
        {
            get { return _sideBarCalendarsVM.Value; }
        }

        private Lazy<VMSchedulerSidebar> _sideBarVM;
        public VMSchedulerSidebar SideBarVM
        {
            get { return _sideBarVM.Value; }
        }

        private Lazy<VMCycleView> _cycleViewVM;
        public VMCycleView CycleViewVM
        {
            get { return _cycleViewVM.Value; }
        }

        private Lazy<VMCalendarListPopup> _employeeCalendarList;
        public VMCalendarListPopup EmployeeCalendarList
        {
            get { return _employeeCalendarList.Value; }
        }

        #endregion

        #region StaticMembers

        /// <summary>
        /// Static, so its value is shared by every instance. No logic here reads or writes it.
        /// </summary>
        public static bool DoNotRebuildMyScheduleView { get; set; }

        /// <summary>
        /// Maps each calendar id to the source type to load for it, shared by all instances. The
        /// per-calendar LoadCalendarItems adds an entry on select and removes it on deselect, and
        /// the full load iterates over it.
        /// </summary>
        public static Dictionary<string, CalendarType> SelectedCalendarIds = new Dictionary<string, CalendarType>();

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters: the lazies come first so that children can be built on demand, then the
        /// user data, selection seeding, view sync and heading text, and last LastSelectedEmp,
        /// whose setter performs the first load.
        /// </summary>
        public VMScheduler()
        {

            // The factories capture this, and no child is created until its property is read.
            _dayViewVM = new Lazy<VMDayView>(() => { return new VMDayView(this); });
            _weekViewVM = new Lazy<VMWeekView>(() => { return new VMWeekView(this); });
            _listSchedulerVM = new Lazy<VMListScheduler>(() => { return new VMListScheduler(this); });
            _monthViewVM = new Lazy<VMMonthView>(() => { return new VMMonthView(this); });
            _sideBarAccountsVM = new Lazy<VMSchedulerSidebarAccounts>(() => { return new VMSchedulerSidebarAccounts(this); });
            _sideBarCalendarsVM = new Lazy<VMSchedulerSidebarCalendars>(() => { return new VMSchedulerSidebarCalendars(this); });
            _sideBarVM = new Lazy<VMSchedulerSidebar>(() => { return new VMSchedulerSidebar(this); });
            _cycleViewVM = new Lazy<VMCycleView>(() => { return new VMCycleView(this); });
            _employeeCalendarList = new Lazy<VMCalendarListPopup>(() => { return new VMCalendarListPopup(this); });

            // Fixed for the lifetime of the instance; IsSchedulerHospitalFieldVisible combines it
            // with the scheduler view mode.
            _isBusinessProfessionalRecordTypeActive = !string.IsNullOrEmpty(_metadataProvider.GetActiveBusinessProfessionalObjectTypeId());

            // Written to the field directly rather than through ViewUserId, so no property change
            // is raised during construction.
            _viewUser = _metadataProvider.GetUserInfo().userId;
            string userid = _metadataProvider.GetUserInfo().userId;

            // SelectedCalendarIds is static and shared across instances; it is seeded with the
            // login user's CRM calendar only when empty.
            if (SelectedCalendarIds.Count == 0)
                SelectedCalendarIds[ViewUserId] = CalendarType.Crm;

            // Must run after _viewUser is set and before LastSelectedEmp, whose setter loads items
            // for the current view and date.
            SchedulerInfo.SyncViewsInScheduler(ActiveDate, CurrentViewMode);

            // The constructor never assigns CurrentViewMode, so at this point the heading is built
            // for the enum's default value.
            RefreshActiveDateDescriptionText();
            // Restores the employee chosen earlier; otherwise falls back to the login user in
            // EmployeeViews. The setter also loads calendar items.
            if (SchedulerInfo.SaveSelectedEmployee == null)
            {
                // Yields null if the login user is not in EmployeeViews. The setter then still
                // loads items, passing a null employee to the cycle load.
                LastSelectedEmp = EmployeeViews.Where(x => x.id == userid).FirstOrDefault();
            }
            else
            {
                LastSelectedEmp = SchedulerInfo.SaveSelectedEmployee;
            }
            
            // Goes through the property, so bindings are notified when the restored value differs
            // from the field's initial false.
            IsCallCyclesVisible = SchedulerInfo.IsCallCyclesVisible;
        }

        
        /// <summary>
        /// Built once on first read from the users under the view user and then cached.
        /// </summary>
        private HashSet<MUser> _employeevw;
        /// <summary>
        /// Built once per instance; a later change of ViewUserId does not rebuild the set.
        /// </summary>
        public HashSet<MUser> EmployeeViews
        {
            get
            {
                if (_employeevw == null)
                {
                    // The view user's id is first looked up as a user record. The as cast gives
                    // null if the lookup returns anything other than MUser.
                    _employeevw = RepoTerritory.getUsersUnderCurrentUser(DataServiceUtils.GetObjectFromId("user__sys", _viewUser, null) as MUser);
                }
                return _employeevw;
            }
        }

        /// <summary>
        /// Feeds CanCreateCalendarEntries. The LastSelectedEmp setter raises change notification
        /// for both properties.
        /// </summary>
        public bool EnableNewButton
        {
            get
            {
                if (LastSelectedEmp == null)
	            {
		            return true;
	            }
                // New entries are allowed only on the view user's own calendar or when no employee
                // is chosen.
                return _viewUser == _lastSelectedEmp.id;
            }
        }

        /// <summary>
        /// More than one entry means the user has reports besides themselves.
        /// </summary>
        public bool HasEmployeeReports
        {
            // No notification is raised for this property, and the count cannot change once
            // EmployeeViews is cached.
            get
            {
                return EmployeeViews.Count > 1;
            }
        }

        public List<MExternalCalendar> OutlookCalendars
        {
            get
            {
                // Fetched anew on every read; nothing is cached here.
                return MyScheduleExternalCalendarFunc.GetExternalCalendars(_viewUser);
            }
        }

        /// <summary>
        /// Setting the property reloads data, so even assigning the same employee again costs a
        /// full load.
        /// </summary>
        private MUser _lastSelectedEmp;
        public MUser LastSelectedEmp
        {
            get
            {
                return _lastSelectedEmp;
            }
            set
            {
                // The field is written before LoadCalendarItems(true) so that the cycle load reads
                // the new employee.
                _lastSelectedEmp = value;
                // Reloads every selected calendar and, with useLastEmp true, the cycle entries for
                // this employee.
                LoadCalendarItems(true);
                // Kept in SchedulerInfo so that the constructor of a later instance can restore
                // the same employee.
                SchedulerInfo.SaveSelectedEmployee = _lastSelectedEmp;
                // The dependent properties are raised by name because each of their getters reads
                // LastSelectedEmp.
                RaisePropertyChanged("LastSelectedEmp");
                RaisePropertyChanged("EnableNewButton");
                RaisePropertyChanged("IsLastSelectedSameAsLoginUser");
                RaisePropertyChanged("CanAddCall");
                RaisePropertyChanged("CanCreateCalendarEntries");
            }
        }

        public bool IsLastSelectedSameAsLoginUser
        {
            get
            {
                // False when no employee is selected, which in turn makes CanAddCall false.
                bool result = false;
                if (LastSelectedEmp != null)
                {
                   result = this.ViewUserId == LastSelectedEmp.id; 
                }

                return result;
            }
        }        

        /// <summary>
        /// All label texts are read from SchedulerInfo on each access; no change notification is
        /// raised for them.
        /// </summary>
        public string Label_Agenda { get { return SchedulerInfo.LABEL_AgendaView; } }
        public string Label_Week { get { return SchedulerInfo.LABEL_WeekView; } }
        public string Label_Month { get { return SchedulerInfo.LABEL_MonthView; } }
        public string Label_Cycle { get { return SchedulerInfo.LABEL_CycleView; } }
        public string Label_Scheduler { get { return SchedulerInfo.LABEL_SchedulerView; } }
        public string Label_Copy { get { return SchedulerInfo.LABEL_COPY; } }

        
        public string Label_SchedulerSidebar { get { return SchedulerInfo.LABEL_SchedulerSidebarView; } }

        public string Label_CallCycles { get { return SchedulerInfo.LABEL_CALL_CYCLES; } }
        public string Label_WorkWeek { get { return SchedulerInfo.LABEL_WorkWeek; } }
        public string Label_Today { get { return SchedulerInfo.LABEL_Today; } }
        public string Label_Close { get { return SchedulerInfo.LABEL_Close; } }

        public string Label_View { get { return SchedulerInfo.LABEL_View; } }
        public string Label_Edit { get { return SchedulerInfo.LABEL_Edit; } }
        public string Label_Delete { get { return SchedulerInfo.LABEL_DELETE; } }
        public string Label_Media { get { return SchedulerInfo.LABEL_Media; } }
        public string Label_SelectAcct { get { return SchedulerInfo.Label_SelectAcct; } }
        public string Label_SelectCall { get { return SchedulerInfo.Label_SelectCall; } }
        public string Label_Discard { get { return SchedulerInfo.Label_Discard; } }
        public string Label_AllDay { get { return SchedulerInfo.TEXT_ALL_DAY; } }
        
        public string LABEL_NEW { get { return SchedulerInfo.TEXT_NEW; } }

        public string CalendarMenuItemCall { 
            get
            {
                // Reads the ADD_CALLS entry from the scheduler message catalog, passing "Add
                // Calls" as the default text.
                return MessageManager.getMessageCatalogWithDefault("ADD_CALLS", MessageCatalogConstants.MSG_CAT_SCHEDULER, "Add Calls");
            }
        }
        public string CalendarMenuItemToT 
        { 
            get
            {
                // Same lookup pattern as CalendarMenuItemCall, with its own key and default text.
                return MessageManager.getMessageCatalogWithDefault("ADD_TIME_OFF_TERRITORY", MessageCatalogConstants.MSG_CAT_SCHEDULER, "Add Time Off Territory");
            }
        }

        public bool CanCreateTOT
        {
            // Checked on each read against the add permission for time_off_territory__v. Unlike
            // CanAddCall, it does not depend on the selected employee.
            get { return SchedulerInfo.GetOperations(EnumCalendarDataType.time_off_territory__v, EnumOperationType.Add); }
        }

        public bool CanAddCall
        {
            get
            {
                // Calls can be added only on the login user's own calendar and only when the add
                // operation is permitted.
                return SchedulerInfo.GetOperations(EnumCalendarDataType.call2__v, EnumOperationType.Add) && this.IsLastSelectedSameAsLoginUser;
            }
        }

        public bool CanCreateCalendarEntries
        {
            get
            {
                // Example: when another employee's calendar is shown, EnableNewButton is false, so
                // the result is false even if CanCreateTOT is true.
                bool value = EnableNewButton;
                return value && (CanCreateTOT || CanAddCall);
            }
        }

        #region UIVisibilities

        /// <summary>
        /// Each visibility reads a SchedulerInfo flag. The same flags decide the fallback order in
        /// GetFirstValidCalendarType.
        /// </summary>
        public bool IsVisibleDayView { get { return SchedulerInfo.enable_calendar_agenda_view__v; } }
        public bool IsVisibleWeekView { get { return SchedulerInfo.enable_calendar_week_view__v; } }
        public bool IsVisibleMonthView { get { return SchedulerInfo.enable_calendar_month_view__v; } }
        public bool IsVisibleCycleView { get { return SchedulerInfo.ENABLE_CALENDAR_CYCLE_VIEW_vod__c; } }
        public bool IsVisibleSchedulerView { get { return SchedulerInfo.ENABLE_CALENDAR_SCHEDULER_VIEW_vod__c; } }

        #endregion

        /// <summary>
        /// Seeded from SchedulerInfo in the constructor; setting it here does not write back to
        /// SchedulerInfo.
        /// </summary>
        private bool _isCallCyclesVisible;
        public bool IsCallCyclesVisible
        {
            get { return _isCallCyclesVisible; }
            set { SetProperty(ref this._isCallCyclesVisible, value); }
        }

        private CalendarViewType _currentViewMode;
        public CalendarViewType CurrentViewMode
        {
            get
            {
                return _currentViewMode;
            }
            // Every assignment stores the mode in SchedulerInfo and persists its layout string,
            // even when the value is unchanged.
            set
            {
                // SetProperty returns true only on a real change, so the dependent mode
                // notifications are raised only then.
                if (SetProperty(ref _currentViewMode, value))
                {
                    RaisePropertyChanged("IsDayViewMode");
                    RaisePropertyChanged("IsWeekViewMode");
                    RaisePropertyChanged("IsSchedulerViewMode");
                    RaisePropertyChanged("IsMonthViewMode");
                    RaisePropertyChanged("IsSchedulerHospitalFieldVisible");
                }
                // Stored even when nothing changed, because the startup flags and
                // IsDateNotYetInitialized read this saved mode.
                SchedulerInfo.SaveViewMode = _currentViewMode;

                string calendarLayoutTypeStr;
                switch (_currentViewMode)
                {
                    case CalendarViewType.Day:
                        calendarLayoutTypeStr = "day__v";
                        break;
                    case CalendarViewType.Week:
                        calendarLayoutTypeStr = "week__v";
                        break;
                    case CalendarViewType.Month:
                        calendarLayoutTypeStr = "month__v";
                        break;
                    case CalendarViewType.Scheduler:
                        calendarLayoutTypeStr = "scheduler__v";
                        break;
                    // Modes without a layout string keep the stored preference unchanged.
                    default:
                        calendarLayoutTypeStr = PreferencesProvider.SchedulerLayout;
                        break;
                }
                // Example: switching to Week writes "week__v", which GetFirstValidCalendarType
                // maps back to Week on a later start if the week view is still enabled.
                PreferencesProvider.SchedulerLayout = calendarLayoutTypeStr;
            }
        }

        public bool IsDayViewMode
        {
            get
            {
                return CurrentViewMode == CalendarViewType.Day;
            }
            set
            {
                // Setting false is ignored. A mode is left only by setting another mode's flag to
                // true.
                if (value && CurrentViewMode != CalendarViewType.Day)
                {
                    CurrentViewMode = CalendarViewType.Day;
                    RaisePropertyChanged("IsDayViewMode");
                    RaisePropertyChanged("IsWeekViewMode");
                    RaisePropertyChanged("IsSchedulerViewMode");
                    RaisePropertyChanged("IsMonthViewMode");
                }
            }
        }

        public bool IsWeekViewMode
        {
            get
            {
                return CurrentViewMode == CalendarViewType.Week;
            }
            set
            {
                if (value && CurrentViewMode != CalendarViewType.Week)
                {
                    CurrentViewMode = CalendarViewType.Week;
                    RaisePropertyChanged("IsDayViewMode");
                    RaisePropertyChanged("IsWeekViewMode");
                    RaisePropertyChanged("IsSchedulerViewMode");
                    RaisePropertyChanged("IsMonthViewMode");
                }
            }
        }

        public bool IsSchedulerViewMode
        {
            get
            {
                return CurrentViewMode == CalendarViewType.Scheduler;
            }
            set
            {
                if (value && CurrentViewMode != CalendarViewType.Scheduler)
                {
                    CurrentViewMode = CalendarViewType.Scheduler;
                    RaisePropertyChanged("IsDayViewMode");
                    RaisePropertyChanged("IsWeekViewMode");
                    RaisePropertyChanged("IsSchedulerViewMode");
                    RaisePropertyChanged("IsMonthViewMode");
                }
            }
        }

        public bool IsMonthViewMode
        {
            get
            {
                return CurrentViewMode == CalendarViewType.Month;
            }
            set
            {
                if (value && CurrentViewMode != CalendarViewType.Month)
                {
                    CurrentViewMode = CalendarViewType.Month;
                    RaisePropertyChanged("IsDayViewMode");
                    RaisePropertyChanged("IsWeekViewMode");
                    RaisePropertyChanged("IsSchedulerViewMode");
                    RaisePropertyChanged("IsMonthViewMode");
                }
            }
        }


        /// <summary>
        /// Both Default and None count as the day view at startup. The cycle mode has no startup
        /// flag here.
        /// </summary>
        public bool IsDayViewLoadedAtStartup { get { return SchedulerInfo.SaveViewMode == CalendarViewType.Default || SchedulerInfo.SaveViewMode == CalendarViewType.None; } }
        public bool IsWeekViewLoadedAtStartup { get { return SchedulerInfo.SaveViewMode == CalendarViewType.Week; } }
        public bool IsSchedulerLoadedAtStartup { get { return SchedulerInfo.SaveViewMode == CalendarViewType.Scheduler; } }
        public bool IsMonthViewLoadedAtStartup { get { return SchedulerInfo.SaveViewMode == CalendarViewType.Month; } }

        public void LoadCalendarItems()
        {
            // Uses the window logic in the overload below and loads cycle entries from the default
            // source rather than from the selected employee.
            LoadCalendarItems(false);
        }

        public void LoadCalendarItems(bool useLastEmp, DateTime? startDate = null, DateTime? endDate = null)
        {
            // A caller-supplied range is used only when both startDate and endDate are given;
            // otherwise the window is seven whole months around ActiveDate, cached in
            // SchedulerInfo. Example: ActiveDate 15 May gives 1 Feb to 31 Aug.
            if (startDate != null && endDate != null && SchedulerInfo.VMLoadedDataStartDate != null && SchedulerInfo.VMLoadedDataEndDate != null)
            {
                DataDateStart = (DateTime)SchedulerInfo.VMLoadedDataStartDate;
                DataDateEnd = (DateTime)SchedulerInfo.VMLoadedDataEndDate;
            }
            else
            {
                // Three whole months on each side of the active date's month are included, so the
                // window always starts on a 1st and ends on a month's last day.
                DataDateStart = GetMonthOffsetFirstDay(ActiveDate, -3);
                DataDateEnd = GetMonthOffsetLastDay(ActiveDate, 3);
                // Stored in SchedulerInfo so that the window outlives this instance.
                SchedulerInfo.VMLoadedDataStartDate = DataDateStart;
                SchedulerInfo.VMLoadedDataEndDate = DataDateEnd;
            }

            // An explicit range always overrides the cached one and becomes the new cached window
            // for later loads.
            if (startDate != null && endDate != null)
            {
                DataDateStart = (DateTime)startDate;
                DataDateEnd = (DateTime)endDate;
                SchedulerInfo.VMLoadedDataStartDate = DataDateStart;
                SchedulerInfo.VMLoadedDataEndDate = DataDateEnd;
            }

            // Every selected calendar is reloaded for the window just set, so DataDateStart and
            // DataDateEnd must be assigned before this loop.
            foreach (var kv in SelectedCalendarIds)
            {
                // Each call replaces that calendar's list in SourceCalendarItems and also
                // recomposes Items, so with n selected calendars Items is rebuilt n times before
                // the final pass below.
                LoadCalendarItems(kv.Key, true, kv.Value);
            }

            // Runs again after the per-calendar loads so Items reflects all of them even when
            // SelectedCalendarIds is empty.
            RecomposeItemsCollection();

            // When the cycle view is disabled, DataCycle keeps its previous contents.
            if (SchedulerInfo.ENABLE_CALENDAR_CYCLE_VIEW_vod__c)
            {
                var pListCycleList = new List<VMCalendarItem>();
                // Without useLastEmp the cycle entries come from the default source; with it they
                // come from the employee chosen in LastSelectedEmp, which may be null.
                if (!useLastEmp)
                {
                    MyScheduleCallCycleFunc.AddScheduleItemsToList(pListCycleList);
                }
                else
                {
                    MyScheduleCallCycleFunc.AddScheduleItemsToList(pListCycleList, _lastSelectedEmp);
                }
                // Uses VMCalendarItem's default ordering, not the WithAllDayCompare used for
                // Items.
                pListCycleList.Sort();
                DataCycle.Clear();
                // A new collection instance replaces DataCycle, so bindings holding the old
                // instance only see it cleared.
                DataCycle = new ObservableCollection<VMCalendarItem>(pListCycleList);
            }
        }
        /// <summary>
        /// Loads or drops one calendar. Selecting reloads its items for the current data window and
        /// records its type; deselecting removes it only if it was loaded.
        /// </summary>
        public void LoadCalendarItems(string calendarId, bool isSelected, CalendarType type)
        {
            if (isSelected)
            {
                // A fresh list is built on each call, so nothing from a previous load of this
                // calendar is carried over.
                var pListLoadedItems = new List<VMCalendarItem>();

                // Team and Crm calendars share the same four CRM sources; Outlook calendars use
                // only the external source. Any other type stores an empty list.
                if (type == CalendarType.Team || type == CalendarType.Crm)
                {
                    MyScheduleCallFunc.AddScheduleItemsToList(DataDateStart, DataDateEnd, calendarId, pListLoadedItems);
                    MyScheduleTotFunc.AddScheduleItemsToList(DataDateStart, DataDateEnd, calendarId, pListLoadedItems);
                    // Only the medical event loader receives the extra true argument.
                    MyScheduleMedicalEventFunc.AddScheduleItemsToList(DataDateStart, DataDateEnd, calendarId, true, pListLoadedItems);
                    MyScheduleMultichannelActivityFunc.AddScheduleItemsToList(DataDateStart, DataDateEnd, calendarId, pListLoadedItems);
                }

                if (type == CalendarType.Outlook)
                    MyScheduleExternalCalendarFunc.AddScheduleItemsToList(DataDateStart, DataDateEnd, calendarId, pListLoadedItems);

                // Assignment by key replaces a calendar's previous items, so reloading the same id
                // does not duplicate entries.
                SourceCalendarItems[calendarId] = pListLoadedItems;
                // Recording the type lets the next full LoadCalendarItems reload this calendar
                // from the same sources.
                SelectedCalendarIds[calendarId] = type;
            }
            else if (SourceCalendarItems.ContainsKey(calendarId))
            {
                // A calendar that is in SelectedCalendarIds but was never loaded into
                // SourceCalendarItems is not removed by deselecting it.
                SourceCalendarItems.Remove(calendarId);
                SelectedCalendarIds.Remove(calendarId);
            }

            // Runs in both branches, including a deselect of an unknown id that changed nothing.
            RecomposeItemsCollection();
        }

        /// <summary>
        /// Flattens all loaded calendars into Items ordered by day, then by WithAllDayCompare
        /// within each day, and raises CalendarUpdated.
        /// </summary>
        private void RecomposeItemsCollection()
        {
            // The lists of all calendars are concatenated before sorting, so an entry present in
            // two calendars appears twice.
            var masterItemsList = new List<VMCalendarItem>();

            foreach (var itemList in SourceCalendarItems.Values)
                masterItemsList.AddRange(itemList);

            //we want to sort the items, but preserve the overall grouping 
            var tempSortedByDateItemsList = masterItemsList.GroupBy(x => x.StartTime.Date, (x => x),
                (a, b) => new { dateKey = a, items = b.ToList() }).ToList();

            // Groups are keyed by the date part of StartTime, so an entry spanning several days
            // appears only under its start day. Each day's list is then sorted in place.
            foreach (var outerTmpItem in tempSortedByDateItemsList)
            {
                outerTmpItem.items.Sort(VMCalendarItem.WithAllDayCompare);
            }

            var tempSortedByDateAndTime = new List<VMCalendarItem>();

            // GroupBy keeps groups in order of first appearance, so this OrderBy is what puts the
            // days in chronological order.
            foreach (var outerTmpItem in tempSortedByDateItemsList.OrderBy(x => x.dateKey).ToList())
            {
                foreach (var innerTmpItem in outerTmpItem.items)
                {
                    tempSortedByDateAndTime.Add(innerTmpItem);
                }
            }

            Items.Clear();
            // Items is replaced rather than refilled, so views must rebind on CalendarUpdated to
            // see the new list.
            Items = new ObservableCollection<VMCalendarItem>(tempSortedByDateAndTime);
            // Raised only after Items holds the new collection, so handlers that read Items see
            // the merged result.
            CalendarUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes the item from the in-memory list; the database delete runs first and only when
        /// deleteFromDb is true. A null item is ignored.
        /// </summary>
        public void Delete(VMCalendarItem item, bool deleteFromDb = true, bool triggerAutoSend = true)
        {
            if (item == null)
                return;

            // The triggerAutoSend flag is passed through unchanged. With deleteFromDb false, only
            // the in-memory removal below happens.
            if (deleteFromDb)
                item.DeleteCalendarItem(triggerAutoSend);

            var objList = new List<VMCalendarItem>();
            ObservableCollection<VMCalendarItem> items;
            // Call cycle entries live in DataCycle, all other item types in Items.
            if (item.ItemType == EnumCalendarDataType.call_cycle_entry__v)
            {
                items = DataCycle;
            }
            else
            {
                items = Items;
            }
            // Matches are collected first and removed afterwards because removing while
            // enumerating an ObservableCollection throws. Both Id and ItemType must match, since
            // ids can repeat across types.
            foreach (var i in items)
            {
                if (i.Id.Equals(item.Id))
                {
                    if (i.ItemType.Equals(item.ItemType))
                    {
                        objList.Add(i);
                    }
                }
            }
            // Only the visible collection is changed. SourceCalendarItems still holds the entry,
            // so a later RecomposeItemsCollection shows it again until that calendar is reloaded.
            foreach (VMCalendarItem obj in objList)
            {
                items.Remove(obj);
            }
        }

        #endregion

        #region DateMethods

        /// <summary>
        /// Returns the first day of the month offset months from date. Example: 15 May with offset
        /// -3 gives 1 Feb.
        /// </summary>
        private DateTime GetMonthOffsetFirstDay(DateTime date, int offset)
        {
            // The time of day is dropped and the date moved back to day 1 before shifting months,
            // so AddMonths never has to clamp a day such as the 31st.
            date = date.Date;
            date = date.AddDays(-(date.Day - 1));
            date = date.AddMonths(offset);
            return date;
        }

        /// <summary>
        /// Returns the last day of the month offset months from date, as the day before the next
        /// month's first day. Example: 15 May with offset 3 gives 31 Aug.
        /// </summary>
        private DateTime GetMonthOffsetLastDay(DateTime date, int offset)
        {
            // Going through the next month's first day handles months of any length. Example: 10
            // Jan with offset 1 gives 1 Mar, and one day earlier is the last day of February.
            date = GetMonthOffsetFirstDay(date, offset + 1);
            date = date.AddDays(-1);
            return date;
        }

        #endregion

        #region CallSelection for MCA

        /// <summary>
        /// Returns the planned or saved calls on the same day as a multichannel activity, only in
        /// the default, week or month saved view; otherwise the list is empty.
        /// </summary>
        public List<VMCalendarItem> GetCallsForMCASelectCall(VMCalendarItem item)
        {
            var selectCallCollection = new List<VMCalendarItem>();
            if (SchedulerInfo.SaveViewMode == CalendarViewType.Default || SchedulerInfo.SaveViewMode == CalendarViewType.Week || SchedulerInfo.SaveViewMode == CalendarViewType.Month)
            {
                // Only multichannel activities get candidates; a null item or any other type gives
                // an empty list.
                if (item != null && item.ItemType == (EnumCalendarDataType.multichannel_activity__v))
                {
                    // Only Items is scanned, so candidates are limited to the currently loaded
                    // data window.
                    foreach (var c in Items)
                    {
                        if (c.ItemType == (EnumCalendarDataType.call2__v))
                        {
                            // Only DayOfYear is compared, so calls on the same day number in
                            // different years also match.
                            if (item.CurrentDate.Date.DayOfYear.Equals(c.CurrentDate.Date.DayOfYear))
                            {
                                if ((c.ItemData as MCall).call2_status__v == "planned__v")
                                    selectCallCollection.Add(c);
                                else if ((c.ItemData as MCall).call2_status__v == "saved__v")
                                    selectCallCollection.Add(c);
                            }

                        }
                    }
                }
            }
            return selectCallCollection;
        }

        #endregion

        #region UIBindings

        public int CycleWeekNumber
        {
            get { return _cycleWeekNumber; }
            set
            {
                // Notifies only on a real change.
                if (_cycleWeekNumber != value)
                {
                    _cycleWeekNumber = value;
                    RaisePropertyChanged("CycleWeekNumber");
                }
            }
        }

        #region Date
        
        /// <summary>
        /// Set only by the full LoadCalendarItems and read by the per-calendar overload, which
        /// reuses whatever window the last full load chose.
        /// </summary>
        public DateTime DataDateStart { get; private set; }
        public DateTime DataDateEnd { get; private set; }

        private string _activeDateDescriptionText;
        public string ActiveDateDescriptionText
        {
            get { return _activeDateDescriptionText; }
            set { SetProperty(ref this._activeDateDescriptionText, value); }
        }

        private void ActiveDateChanged()
        {
            DateTime dt;
            // In week mode the date passed on is the locale's first day of the week containing
            // ActiveDate; every other mode passes ActiveDate itself.
            switch (CurrentViewMode)
            {
                case CalendarViewType.Day:
                    dt = ActiveDate;
                    break;

                case CalendarViewType.Week:
                    dt = LocalizationUtils.LocaleGetFirstDayOfWeekDate(ActiveDate);
                    dt.AddDays(6);
                    break;

                case CalendarViewType.Scheduler:
                default:
                    dt = ActiveDate;
                    break;
            }
            RefreshActiveDateDescriptionText();

            // Hands the chosen date and the current mode to SchedulerInfo, as the constructor does
            // at start-up.
            SchedulerInfo.SyncViewsInScheduler(dt, CurrentViewMode);
        }

        private void RefreshActiveDateDescriptionText()
        {
            DateTime dtBefore;
            DateTime dtAfter;
            // Only week mode produces two different dates. Example: a Wednesday gives the locale's
            // week start and the day six days after it. Every other mode uses ActiveDate for both
            // ends.
            switch (CurrentViewMode)
            {
                case CalendarViewType.Day:
                    dtBefore = ActiveDate;
                    dtAfter = ActiveDate;
                    break;

                case CalendarViewType.Week:
                    dtBefore = LocalizationUtils.LocaleGetFirstDayOfWeekDate(ActiveDate);
                    dtAfter = dtBefore.AddDays(6);
                    break;

                case CalendarViewType.Month:
                    dtBefore = ActiveDate;
                    dtAfter = ActiveDate;
                    break;
                
                case CalendarViewType.Scheduler:
                default:
                    dtBefore = ActiveDate;
                    dtAfter = ActiveDate;
                    break;
            }

            // With weekends hidden, a multi-day range is trimmed inward to the first and last
            // weekday. Single-day ranges are left untouched.
            if (false == SchedulerInfo.EnabledWeekend)
            {
                if (dtBefore.Date != dtAfter.Date)
                {
                    bool bWeekend = true;
                    // Example: a week stored as Sunday to Saturday becomes Monday to Friday when
                    // the locale treats both ends as weekend days.
                    while (bWeekend)
                    {
                        if (LocalizationUtils.LocaleIsWeekend(dtBefore))
                            dtBefore = dtBefore.AddDays(+1);
                        else
                            bWeekend = false;
                    }

                    bWeekend = true;
                    while (bWeekend)
                    {
                        if (LocalizationUtils.LocaleIsWeekend(dtAfter))
                            dtAfter = dtAfter.AddDays(-1);
                        else
                            bWeekend = false;
                    }
                }
            }

            // Week headings show both ends of the range. Example: 3 to 7 March gives "March 3-7,
            // yyyy"; 28 Feb to 4 Mar gives "February 28 - March 4, yyyy".
            if (IsWeekViewMode)
            {
                if (dtBefore.Month == dtAfter.Month)
                {
                    ActiveDateDescriptionText = LocalizationUtils.DateToString(dtBefore, "MMMM d") + LocalizationUtils.DateToString(dtAfter, "-d, yyyy");
                }
                else if (dtBefore.Year == dtAfter.Year)
                {

                    ActiveDateDescriptionText = LocalizationUtils.DateToString(dtBefore, "MMMM d") + " " + LocalizationUtils.DateToString(dtAfter, "- MMMM d, yyyy");
                }
                else
                {
                    ActiveDateDescriptionText = LocalizationUtils.DateToString(dtBefore, "MMMM d, yyyy") + " - " + LocalizationUtils.DateToString(dtAfter, "MMMM d, yyyy");
                }
            }
            else
            {
                // Other modes show month and year, spanning two months only when the range crosses
                // a month boundary.
                if (dtBefore.Month == dtAfter.Month)
                {
                    // Outside week mode both ends are the same date, so only this branch is
                    // reached there.
                    ActiveDateDescriptionText = LocalizationUtils.getMonthYearOrYearMonth(dtBefore);
                }
                else if (dtBefore.Year == dtAfter.Year)
                {
                    ActiveDateDescriptionText = LocalizationUtils.DateToString(dtBefore, "MMMM") + " - " + LocalizationUtils.getMonthYearOrYearMonth(dtAfter);
                }
                else
                {
                    ActiveDateDescriptionText = LocalizationUtils.getMonthYearOrYearMonth(dtBefore) + " - " + LocalizationUtils.getMonthYearOrYearMonth(dtAfter);
                }
            }
        }

        public DateTime ActiveDate
        {
            get
            {
                // The date is kept in SchedulerInfo, so every instance shares it and it outlives
                // this instance.
                return SchedulerInfo.ActiveDate;
            }
            set
            {
                // ActiveDateChanged runs even when the date is unchanged, so the heading and
                // synced views refresh on every assignment.
                if (SchedulerInfo.ActiveDate != value)
                {
                    SchedulerInfo.ActiveDate = value;
                    RaisePropertyChanged("ActiveDate");
                }
                ActiveDateChanged();
            }
        }

        private string _viewUser;
        public string ViewUserId
        {
            get
            {
                return _viewUser;
            }
            set
            {
                // Setting it does not reload items, rebuild EmployeeViews or raise the permission
                // properties that read it.
                SetProperty(ref this._viewUser, value);
            }
        }
        
        private bool _isSearchPanelVisible;
        public bool IsSearchPanelVisible
        {
            get { return _isSearchPanelVisible; }
            set { SetProperty(ref this._isSearchPanelVisible, value); }
        }

        private readonly bool _isBusinessProfessionalRecordTypeActive;

        public bool IsSchedulerHospitalFieldVisible
        {
            // The flag is readonly, so only a mode change alters the result; the CurrentViewMode
            // setter raises this property for that reason.
            get { return _isBusinessProfessionalRecordTypeActive && IsSchedulerViewMode; }
        }


        #endregion


        public RelayCommand GoToTodayCommand
        {
            get
            {
                // Each read of the property creates a new command instance.
                return new RelayCommand(() =>
                {
                    // Goes through GoToDate, which does nothing until a view assigns it.
                    GoToDate(DateTime.Today.Date);
                });
            }
        }

        public RelayCommand GobackCommand
        {
            get
            {

                return new RelayCommand(() => OnGobackCommand());
            }
        }

        /// <summary>
        /// Defaults to a no-op; a view must replace it for the Today command to have any effect.
        /// </summary>
        public Action<DateTime> GoToDate = (DateTime t) => { };

        /// <summary>
        /// Subscribers receive this scheduler as the sender and empty event arguments.
        /// </summary>
        public event EventHandler FlipForwardRequested;

        public RelayCommand FlipForwardCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Throws if no handler is subscribed, because the event is invoked without a
                    // null check.
                    FlipForwardRequested(
                      this, EventArgs.Empty);
                });
            }
        }

        public event EventHandler FlipBackwardRequested;

        public RelayCommand FlipBackwardCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    FlipBackwardRequested(
                      this, EventArgs.Empty);
                });
            }
        }

        #endregion

        #region Methods

        private void OnGobackCommand()
        {
            // Resolved at call time rather than stored, so the navigation service registered when
            // the command runs is the one used.
            var service = ServiceLocator.Current.GetInstance<INavigationService>();
            service.GoBack();
        }

        #region Check If Date is Not Yet Initialized

        /// <summary>
        /// True when no view was saved or the saved view is not a valid type.
        /// </summary>
        public bool IsDateNotYetInitialized()
        {
            // None is treated as uninitialized before IsValidCalendarType is consulted.
            if (SchedulerInfo.SaveViewMode == CalendarViewType.None)
            {
                return true;
            }
            return !SchedulerInfo.IsValidCalendarType(SchedulerInfo.SaveViewMode);
        }

        /// <summary>
        /// Returns the stored layout if its view is enabled; otherwise the first enabled view in a
        /// fixed order, falling back to Day.
        /// </summary>
        public static CalendarViewType GetFirstValidCalendarType()
        {
            // Reads the same preference that the CurrentViewMode setter writes.
            string calendarLayoutTypeStr = PreferencesProvider.SchedulerLayout;
            // A stored layout whose view is now disabled falls through to the fixed order below.
            if (calendarLayoutTypeStr.IsSomething())
            {
                switch (calendarLayoutTypeStr)
                {
                    case "day__v":
                        if (SchedulerInfo.enable_calendar_agenda_view__v)
                            return CalendarViewType.Day;
                        break;
                    case "week__v":
                        if (SchedulerInfo.enable_calendar_week_view__v)
                            return CalendarViewType.Week;
                        break;
                    case "month__v":
                        if (SchedulerInfo.enable_calendar_month_view__v)
                            return CalendarViewType.Month;
                        break;
                    case "scheduler__v":
                        if (SchedulerInfo.ENABLE_CALENDAR_SCHEDULER_VIEW_vod__c)
                            return CalendarViewType.Scheduler;
                        break;
                }
            }

            //If PreferencesProvider.SchedulerLayout was not found or not yet set, then return the first enabled calendar type.
            if (SchedulerInfo.enable_calendar_agenda_view__v)
                return CalendarViewType.Day;
            if (SchedulerInfo.enable_calendar_week_view__v)
                return CalendarViewType.Week;
            if (SchedulerInfo.enable_calendar_month_view__v)
                return CalendarViewType.Month;
            // Cycle can be reached only here, since no stored layout string maps to it.
            if (SchedulerInfo.ENABLE_CALENDAR_CYCLE_VIEW_vod__c)
                return CalendarViewType.Cycle;
            if (SchedulerInfo.ENABLE_CALENDAR_SCHEDULER_VIEW_vod__c)
                return CalendarViewType.Scheduler;

            // Day is returned even when every view is disabled.
            return CalendarViewType.Day;
        }

        #endregion

        #region SettingsFlyout

        private bool _isSettingsFlyoutOpen;
        public bool IsSettingsFlyoutOpen
        {
            get { return _isSettingsFlyoutOpen; }
            set { SetProperty(ref this._isSettingsFlyoutOpen, value); }
        }

        public void OnSettingsChanged(VMSchedulerSettings settingsVM)
        {
            // settingsVM is not read. Refreshing the heading picks up any change to
            // SchedulerInfo.EnabledWeekend, which decides whether the range is trimmed, and then
            // SettingsUpdated notifies the views.
            RefreshActiveDateDescriptionText();
            SettingsUpdated();
        }

        #endregion

        #region CalendarUpdated

        /// <summary>
        /// Raised after each recomposition of Items, with this scheduler as the sender.
        /// </summary>
        public event EventHandler CalendarUpdated;

        #endregion

        #region DisableCurrentViewLocal

        /// <summary>
        /// Plain auto-property; no change notification is raised.
        /// </summary>
        public bool IsDataAvailableInWeekView { get; set; }

        #endregion

        private bool _isFromMCCPTargets;
        public bool IsFromMCCPTargets
        {
            get { return _isFromMCCPTargets; }
            // Internal setter. Each assignment raises DisplayCloseButton, even when the value is
            // unchanged.
            internal set
            {
                _isFromMCCPTargets = value;
                RaisePropertyChanged(nameof(DisplayCloseButton));
            }
        }


        private bool _isFromSuggestion;
        public bool IsFromSuggestion
        {
            get { return _isFromSuggestion; }
            internal set
            {
                _isFromSuggestion = value;
                RaisePropertyChanged(nameof(DisplayCloseButton));
            }
        }

        /// <summary>
        /// True if either entry flag is set; both setters raise this property.
        /// </summary>
        public bool DisplayCloseButton => IsFromMCCPTargets ||
                                          IsFromSuggestion;
        
        public VMCalendarItem SelectedCalendarItem
        {
            // Backed by AgendaViewHelper, so the selection is stored outside this instance and no
            // change notification is raised here.
            get { return AgendaViewHelper.SelectedCalendarItem; }
            set { AgendaViewHelper.SelectedCalendarItem = value; }
        }

        /// <summary>
        /// Reselects the item whose Id matches the stored selection in the day view, taking the
        /// first match only.
        /// </summary>
        public void RestoreSelectedCalendarItem()
        {
            if (SelectedCalendarItem == null)
                return;

            // Reading DayViewVM creates the day view model on first access if it does not exist
            // yet.
            foreach (var dayGroups in DayViewVM.GroupedDayViewData)
            {
                // Matches on Id only, not ItemType, so an entry of another type with the same id
                // can be selected.
                foreach (var item in dayGroups.Key.DayData.Where(d => d.Id == SelectedCalendarItem.Id).ToList())
                {
                    DayViewVM.AgendaSelectedItem = item;
                    return;
                }
            }
        }

        #endregion
    }
}
