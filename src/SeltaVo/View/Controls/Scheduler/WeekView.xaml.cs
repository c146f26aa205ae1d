/*
 * Draws and drives a seven-column week calendar: timed items are drawn by seven WeekDay child
 * controls, and all-day items are laid out here as buttons on a shared canvas. UserControl_Loaded
 * binds the control to a VMScheduler, subscribes to its navigation, settings and calendar events
 * and builds the per-day control table. ReloadData then pulls items into per-day DayViewData rows
 * through InitData, and RefreshDisplay redraws the columns. A three-page flip view, GoToDate and
 * the flip requests move DateStart by whole weeks and reload. Dropping sidebar accounts schedules
 * calls, dragging all-day buttons moves calls and call cycle entries, and tapping an all-day panel
 * offers a new time_off_territory__v item. Static members carry state between instances: the
 * remembered scroll offset and the suggestion-call and MCCP-targets flags.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.View.MySchedule;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.MySchedule;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Controls;
using Tortenex.CrmDesktop.Views.Features;
using DrawingBase = System.Drawing;
using Windows.Foundation;
using CommonServiceLocator;
using ReactiveUI;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI.Popups;
using System.ComponentModel;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class WeekView : UserControl, IWeekView, ISchedulerView
    {
        /// <summary>
        /// Set from DataContext in UserControl_Loaded. UpdateActiveDate and most handlers
        /// dereference it, so they assume Loaded has already run.
        /// </summary>
        public VMScheduler VMScheduler { get; private set; }

        /// <summary>
        /// Number of drawn day columns: 7 when the weekend is shown, 5 otherwise. It divides the
        /// all-day canvas width into cells.
        /// </summary>
        private int NumWeekCalendarDays
        {
            get
            {
                return SchedulerInfo.EnabledWeekend ? 7 : 5;
            }
        }

        /// <summary>
        /// First listUIControls index that is drawn. With the weekend shown it is 0; otherwise the
        /// locale decides where the working week starts, so drawing loops run from ColIndBegin to
        /// ColIndEnd rather than from 0.
        /// </summary>
        private int ColIndBegin
        {
            get
            {
                return SchedulerInfo.EnabledWeekend ? 0 : LocalizationUtils.LocaleFirstWeekdayOffset();
            }
        }

        /// <summary>
        /// Last listUIControls index that is drawn, inclusive, paired with ColIndBegin. It also
        /// bounds how far GetSetIndexRow marks a multi-day item to the right.
        /// </summary>
        private int ColIndEnd
        {
            get
            {
                return SchedulerInfo.EnabledWeekend ? 6 : LocalizationUtils.LocaleLastWeekdayOffset();
            }
        }

        /// <summary>
        /// Gap subtracted from each all-day cell; at 0 an all-day button is exactly as wide as its
        /// share of the canvas.
        /// </summary>
        private const double AllDayCellSingleSpace = 0;

        private const double AllDayCellMargin = 20;

        private const double AllDayScrollerExtraHeight = 20;

        private const double DayViewCalendarItemWidth = 100;

        private const double AllDayLinkButtonWidth = 100;

        /// <summary>
        /// Number of all-day items per day that get a position. CalculateAllDayLayout keeps
        /// counting past this limit but places nothing more.
        /// </summary>
        private const int DefaultAllDayVisibleChildren = 5;

        /// <summary>
        /// Row capacity of allDayCellsFilled; GetSetIndexRow never returns a row at or above this
        /// value.
        /// </summary>
        private const int MaxRowAllDayEvent = 6;

        private double AllDayCanvasWidth => allDayCanvas.ActualWidth;

        private double AllDayCanvasHeight => allDayCanvas.ActualHeight;

        private double AllDayPanelMaxHeight => 140;

        /// <summary>
        /// Width of one day in the all-day canvas. Example: a 700-pixel canvas with the weekend
        /// shown gives 700 / 7 = 100; with 5 columns it gives 140. It is read from ActualWidth, so
        /// it is 0 until layout has run.
        /// </summary>
        private double AllDayCellWidthFull => AllDayCanvasWidth / NumWeekCalendarDays;

        private double AllDayCellWidth => AllDayCellWidthFull - AllDayCellSingleSpace;

        private double AllDayCellHeight => 40;

        /// <summary>
        /// Static, so every WeekView instance locks on the same object around the MCCP-targets
        /// check in RefreshDisplay.
        /// </summary>
        private static object _lock = new();

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// One DayViewData per loaded day, rebuilt by InitData and set to null on unload.
        /// </summary>
        private ObservableCollection<DayViewData> data = [];
        /// <summary>
        /// Seven entries, index 0 to 6, filled by InitializeCalendar. Index i ties weekDay i to its
        /// grid columns and its all-day panel.
        /// </summary>
        private List<WeekViewUIControls> listUIControls = [];

        /// <summary>
        /// Static and shared by all instances. GetAllDayItem stores here the button of the call
        /// whose id equals CallIdToLaunchOnScheduler, and LaunchSuggestionCall invokes it.
        /// </summary>
        public static Button SuggestionCallButton { get; set; }

        public static bool IsFromSuggestionBlock {get; set;}

        public static string CallIdToLaunchOnScheduler {get; set;}

        public static bool IsFromMCCPTargets { get; set; }

        public static bool OpenSidebarFromMCCPTargetsHandled { get; set; }

        /// <summary>
        /// First day of the displayed week per locale. Only UpdateActiveDate sets it, together with
        /// DateEnd six days later.
        /// </summary>
        DateTime DateStart = DateTime.Now;

        DateTime DateEnd = DateTime.Now;

        /// <summary>
        /// Static, so the last vertical scroll position survives into a new WeekView.
        /// ScrollViewer_ViewChanged updates it and scrollViewer_Loaded restores it.
        /// </summary>
        private static double _timeScrollOffset = 640;

        /// <summary>
        /// Date of the all-day panel last tapped; flyOut_Closed reads it when it creates the new
        /// item.
        /// </summary>
        DateTime _selectedDateTime = DateTime.Today;

        public bool IsBestTimesVisible { get; set; } = false;

        /// <summary>
        /// Keyed by "{day}bestTimesPanel{slot}", 7 days by 96 slots, and filled by
        /// InitializeCalendar.
        /// </summary>
        private Dictionary<string, StackPanel> _bestTimePanels = new Dictionary<string, StackPanel>();

        public Canvas ProxyWeekCanvas { get { return weekCanvas; } } //used for the copy function

        /// <summary>
        /// All-day buttons placed by the last CalculateAllDayLayout pass, in placement order.
        /// IsItemProcessed also searches this list so that a multi-day item is placed only once.
        /// </summary>
        private List<AllDayItemHolder> listHandledItems = [];

        private VMWeekView _vm;

        /// <summary>
        /// Maps each all-day StackPanel to the WeekDay of the same column, so that a drop-target
        /// panel can be turned into a date.
        /// </summary>
        private Dictionary<StackPanel, WeekDay> _panelToWeekDay;

        private INavigationService _navigationService;

        /// <summary>
        /// Ticks every minute while today lies in the loaded range (InitData starts it) and calls
        /// UpdateTimerIndicator through timer_Tick.
        /// </summary>
        private DispatcherTimer _timer;

        private IAutoSyncMergeManager _autoSyncMergeManager;
        /// <summary>
        /// Set when a sync merge touched calendar object types. The next ReloadData then refetches
        /// items even without clearCache.
        /// </summary>
        private bool _isAutoSyncDataRefreshNeeded;

        /// <summary>
        /// The flyout last opened by ShowPopup, kept so that HidePopup can close it.
        /// </summary>
        private Flyout _flyout;

        /// <summary>
        /// Brushes captured from linkDOW0 the first time a day header is styled.
        /// </summary>
        private Brush origBackground;
        private Brush origForeground;

        /// <summary>
        /// Created when an all-day drag starts and cleared when it ends. It holds the allowed
        /// rectangle and the cumulative drag offset.
        /// </summary>
        private DragWithinArea _dragRestriction;

        /// <summary>
        /// Set at the end of a drag so that the Click raised by releasing the button is ignored;
        /// AllDayItem_Click resets it.
        /// </summary>
        private bool skipButtonClick;

        public WeekView()
        {
            this._navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            this.InitializeComponent();

            // Each WeekDay gets a back reference to this view before any data is assigned.
            weekDay0.ProxyWeekView = this;
            weekDay1.ProxyWeekView = this;
            weekDay2.ProxyWeekView = this;
            weekDay3.ProxyWeekView = this;
            weekDay4.ProxyWeekView = this;
            weekDay5.ProxyWeekView = this;
            weekDay6.ProxyWeekView = this;

            myFlipView.SelectionChanged += myFlipView_SelectionChanged;

            // Created here but started only by InitData; its Tick handler is attached in Loaded.
            _timer = new DispatcherTimer();
            _timer.Interval = new TimeSpan(0,1,0); // 60 seconds
        }

        /// <summary>
        /// Runs on each load, and the order matters. UpdateActiveDate sets DateStart,
        /// InitializeCalendar fills listUIControls, and only then can ReloadData hand items to the
        /// day controls. The DataContext must be a VMScheduler, because VMScheduler is dereferenced
        /// right away.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.VMScheduler = this.DataContext as VMScheduler;
            // Each subscription made here is removed again in UserControl_Unloaded.
            this.VMScheduler.GoToDate += GoToDate;
            this.VMScheduler.FlipForwardRequested += OnFlipForwardRequested;
            this.VMScheduler.FlipBackwardRequested += OnFlipBackwardRequested;
            this.VMScheduler.SettingsUpdated += OnSettingsUpdated;
            // The scheduler pulls the week's timed calls through this delegate when copying.
            this.VMScheduler.GetWeekViewDataForCopying = new(this.GetCurrentWeekCallsToCopy);
            this.VMScheduler.ApplyCallCycle += ApplyCallCycle;
            this.VMScheduler.PropertyChanged += VMScheduler_PropertyChanged;
            this.VMScheduler.CalendarUpdated += VMScheduler_CalendarUpdated;
            _vm = this.VMScheduler.WeekViewVM;
            // Sets DateStart and DateEnd from the scheduler's active date before any data is
            // built.
            UpdateActiveDate(VMScheduler.ActiveDate);

            if (_timer != null)
            {
                _timer.Tick += timer_Tick;
            }
            InitializeCalendar();
            // clearCache makes the scheduler fetch items before the first draw.
            ReloadData(clearCache: true);
            // Reopens the sidebar when arriving from MCCP targets, or when it was open last time
            // and the user may add calls.
            if (VMScheduler.IsFromMCCPTargets || (VMWeekView.IsSidebarOpenedPreviously && VMScheduler.CanAddCall))
            {
                await ShowSideBarAsync();
            }

            // Merge notifications are subscribed only after the first reload, so they affect later
            // reloads.
            _autoSyncMergeManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            if (_autoSyncMergeManager != null)
            {
                _autoSyncMergeManager.OnDataMergeOccurred += OnDataMergeOccurred;
            }
        }

        /// <summary>
        /// Rebuilds the day rows from the items the scheduler already holds and redraws, without
        /// asking the scheduler to reload. It is ignored when the scheduler is not in week mode.
        /// </summary>
        private void VMScheduler_CalendarUpdated(object sender, EventArgs e)
        {
            if (sender is VMScheduler scheduler && scheduler.IsWeekViewMode)
            {
                InitData();
                RefreshDisplay();
            }
        }

        /// <summary>
        /// Only records that a refresh is needed, and only when the merged types overlap the
        /// calendar's object types; the reload itself waits for the next ReloadData call.
        /// </summary>
        private void OnDataMergeOccurred(HashSet<string> mergedObjectTypes)
        {
            if (mergedObjectTypes.Overlaps(SchedulerInfo.CalendarObjectTypes))
            {
                _isAutoSyncDataRefreshNeeded = true;
            }
        }

        GenProgress _cProgress;
        GenLookupData _callCycleToApply;
        DateTime? _callCycleTargetDate;
        /// <summary>
        /// Entry point for applying a cycle or an account's scheduling. The choice and target date
        /// are stored in fields, and back-dated cycle data ends the call early. Otherwise a
        /// progress indicator is shown and a one-second timer defers the real work to
        /// OnApplyCallCycleTimer_Tick. Objects that are not GenLookupData are ignored.
        /// </summary>
        private void ApplyCallCycle(DateTime? targetDate, object obj)
        {
            if (obj is GenLookupData genLookupData)
            {
                _callCycleToApply = genLookupData;
                _callCycleTargetDate = targetDate;
                if (SchedulerViewInfo.BackDateInCycleDataOccurs(genLookupData.Cycle, WeekViewGridMain))
                {
                    return;
                }

                // The work runs on the UI thread after the tick, so the indicator is on screen
                // before it begins.
                _cProgress = GenProgress.ShowProgress(SchedulerInfo.LABEL_ADDING_DATA_PLEASE_WAIT);
                _applyCallCycleTimer = new DispatcherTimer();
                _applyCallCycleTimer.Tick += OnApplyCallCycleTimer_Tick;
                _applyCallCycleTimer.Interval = new TimeSpan(0, 0, 0, 1);
                _applyCallCycleTimer.Start();
            }
        }

        DispatcherTimer _applyCallCycleTimer;
        /// <summary>
        /// One-shot: the timer stops and detaches itself before closing the progress indicator and
        /// running ProcessCallAdds.
        /// </summary>
        private void OnApplyCallCycleTimer_Tick(object sender, object e)
        {
            _applyCallCycleTimer.Stop();
            _applyCallCycleTimer.Tick -= OnApplyCallCycleTimer_Tick;
            _cProgress.CloseProgressBar();
            ProcessCallAdds();
        }

        /// <summary>
        /// Schedules calls for the stored choice, moves the view to the scheduled period and
        /// reloads with a cleared cache. A cycle starts on the first day of the active week if it
        /// holds week data, otherwise on the target date or the active date. Without a cycle, the
        /// account's calls are scheduled from the active date and the view jumps to the date
        /// scheduleCalls returns.
        /// </summary>
        private void ProcessCallAdds()
        {
            if (_callCycleToApply == null)
            {
                return;
            }

            DateTime applyStartDate;
            if (_callCycleToApply.Cycle != null)
            {
                if (_callCycleToApply.Cycle.IsWeekData)
                {
                    // Week data always starts on the first day of the active week, whatever target
                    // date was given.
                    applyStartDate = LocalizationUtils.LocaleGetFirstDayOfWeekDate(this.VMScheduler.ActiveDate).Date;
                }
                else
                {
                    applyStartDate = _callCycleTargetDate ?? this.VMScheduler.ActiveDate;
                }
                MCallPlanning.scheduleCallsFromCycle(_callCycleToApply.Cycle, applyStartDate);
                UpdateActiveDate(applyStartDate);
            }
            else
            {
                // A child account passes its parent account id; otherwise an empty string is
                // passed.
                string parentAccount = _callCycleToApply.ChildAccount != null ? _callCycleToApply.ChildAccount.parent_account__v : "";
                DateTime next = MCallPlanning.scheduleCalls(_callCycleToApply.Account.id, this.VMScheduler.ActiveDate, 8, CallScheduleCallerType.CST_TERRITORY, 30, parentAccount);
                UpdateActiveDate(next);
            }

            ReloadData(true);
        }
        
        /// <summary>
        /// Switching the selected employee reloads the current week from cached items.
        /// </summary>
        private void VMScheduler_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VMScheduler.LastSelectedEmp))
            {
                ReloadData();
            }
        }

        /// <summary>
        /// Acts only while the scheduler is in week mode; a null VMScheduler also fails the
        /// property pattern and returns.
        /// </summary>
        private void OnSettingsUpdated()
        {
            if (this.VMScheduler is not { CurrentViewMode: CalendarViewType.Week })
            {
                return;
            }

            ReloadData(true);
        }

        /// <summary>
        /// Undoes the Loaded subscriptions and the timer tick, then drops the day data.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_autoSyncMergeManager != null)
            {
                _autoSyncMergeManager.OnDataMergeOccurred -= OnDataMergeOccurred;
            }

            if (this.VMScheduler != null)
            {
                this.VMScheduler.GoToDate -= GoToDate;
                this.VMScheduler.FlipForwardRequested -= OnFlipForwardRequested;
                this.VMScheduler.FlipBackwardRequested -= OnFlipBackwardRequested;
                this.VMScheduler.SettingsUpdated -= OnSettingsUpdated;
                this.VMScheduler.PropertyChanged -= VMScheduler_PropertyChanged;
                this.VMScheduler.ApplyCallCycle -= ApplyCallCycle;
                this.VMScheduler.CalendarUpdated -= VMScheduler_CalendarUpdated;
            }

            if (_timer != null)
            {
                _timer.Tick -= timer_Tick;
            }

            myFlipView.SelectionChanged -= myFlipView_SelectionChanged;

            if (data != null)
            {
                data.Clear();
                data = null;
            }
        }

        /// <summary>
        /// Redraws the time indicator only while week is the saved view mode and the view is bound.
        /// </summary>
        private void timer_Tick(object sender, object e)
        {
            if (SchedulerInfo.SaveViewMode == CalendarViewType.Week && this.VMScheduler != null)
            {
                UpdateTimerIndicator();
            }
        }

        /// <summary>
        /// Removes the first Grid tagged "Timer" from weekCanvas, then calls TimerUpdate on each
        /// drawn day. i indexes listUIControls while ind is the position among drawn columns: if
        /// ColIndBegin were 1 and ColIndEnd 5, days 1 to 5 would get ind 0 to 4.
        /// </summary>
        public void UpdateTimerIndicator()
        {
            int indStart = ColIndBegin;
            int indEnd = ColIndEnd;
            int ind = 0;
            for (int i = 0; i < weekCanvas.Children.Count; i ++)
            {
                var timerLine = weekCanvas.Children[i] as Grid;
                if (timerLine != null && timerLine.Tag as string == "Timer")
                {
                    weekCanvas.Children.RemoveAt(i);
                    break;
                }
            }
            // The day updates go through ThreadingUtil.ForceOnUI, while the removal above runs on
            // the calling thread.
            ThreadingUtil.ForceOnUI(() =>
            {
                for (int i = indStart; i <= indEnd; i ++)
                {
                    listUIControls[i].uiWeekDay.TimerUpdate(ind);
                    ind ++;
                }
            });
        }

        /// <summary>
        /// Raising SelectedIndex fires myFlipView_SelectionChanged, which performs the week move
        /// and resets the index to 1.
        /// </summary>
        public void OnFlipForwardRequested(object sender, EventArgs e)
        {
            if(VMScheduler?.CurrentViewMode != CalendarViewType.Week)
            {
                return;
            }
            var flipView = myFlipView;
            flipView.SelectedIndex = flipView.SelectedIndex + 1;
        }

        public void OnFlipBackwardRequested(object sender, EventArgs e)
        {
            if(VMScheduler?.CurrentViewMode != CalendarViewType.Week)
            {
                return;
            }
            // Going back works only from index 1 or 2; at index 0 the request is dropped.
            if (myFlipView.SelectedIndex > 0)
            {
                var flipView = myFlipView;
                flipView.SelectedIndex = flipView.SelectedIndex - 1;
            }
        }

        /// <summary>
        /// Keeps the displayed week and the scheduler's active date in step. DateStart is the
        /// locale's first day of the week containing date, and DateEnd is six days later.
        /// </summary>
        private void UpdateActiveDate(DateTime date)
        {
            this.DateStart = LocalizationUtils.LocaleGetFirstDayOfWeekDate(date);
            this.DateEnd = this.DateStart.AddDays(6);
            this.VMScheduler.ActiveDate = date;
        }

        /// <summary>
        /// Rectangle, in the coordinates GetElementRect returns, where a timed item may be dragged.
        /// It lies right of the time-slot column and below the all-day section, reaches the main
        /// grid's edges and is shrunk by the 1-pixel margin. Example: a 1000-wide grid with a
        /// 60-wide time column gives a width of 940 - 1 = 939.
        /// </summary>
        public Rect CalculateAreaAllowedToDrag()
        {
            double margin = 1.0f; // to leave a gap between the calendar item and the day row header

            // get area allowed to drag (Passing to Move Function)
            Rect rectWeekDay = ViewUtils.GetElementRect(weekDayTimeSlotColumn);
            Rect rectAllDaySection = ViewUtils.GetElementRect(AllDaySectionBorder);
            Rect rectWeekViewGridMain = ViewUtils.GetElementRect(WeekViewGridMain);
            double areaAllowedToDragWidth = rectWeekViewGridMain.Width - rectWeekDay.Width;
            double areaAllowedToDragHeight = rectWeekViewGridMain.Bottom - rectAllDaySection.Bottom;
            var rect = new Rect(rectWeekDay.Right + margin, rectAllDaySection.Bottom + margin, areaAllowedToDragWidth - margin, areaAllowedToDragHeight - margin);

            return rect;
        }

        /// <summary>
        /// Area for dragging all-day items. It runs from the left edge of panelAllDay0 to the right
        /// edge of panelAllDay6, is as tall as panelAllDay0 and is inset by 1 pixel.
        /// </summary>
        public Rect CalculateAllDaysAreaAllowedToDrag()
        {
            double margin = 1.0f; // to leave a gap between the calendar item and the day row header
            Rect rectPanelAllDay0 = ViewUtils.GetElementRect(panelAllDay0);
            Rect rectPanelAllDay6 = ViewUtils.GetElementRect(panelAllDay6);
            ViewUtils.GetElementRect(allDayCanvas);
            double areaAllowedToDragWidth = rectPanelAllDay6.Right - rectPanelAllDay0.Left;
            double areaAllowedToDragHeight = rectPanelAllDay0.Height;
            var rect = new Rect(rectPanelAllDay0.X + margin, rectPanelAllDay0.Y + margin, areaAllowedToDragWidth - margin, areaAllowedToDragHeight - margin);

            return rect;
        }

        /// <summary>
        /// Central reload path. Items are refetched from the scheduler only when clearCache is set
        /// or a sync merge was flagged, and InitData then rebuilds the per-day rows. If calls
        /// cannot be added, the sidebar is hidden and its smooth refresh redraws the view;
        /// otherwise RefreshDisplay redraws directly, so both branches end in a redraw. startDate
        /// and endDate widen the fetch window.
        /// </summary>
        public void ReloadData(bool clearCache = false, DateTime? startDate = null, DateTime? endDate = null)
        {
            if (clearCache || _isAutoSyncDataRefreshNeeded)
            {
                VMScheduler.LoadCalendarItems(true, startDate, endDate);
                _isAutoSyncDataRefreshNeeded = false;
            }

            InitData();

            if (!VMScheduler.CanAddCall)
            {
                ThreadingUtil.ForceOnUI(async () =>
                {
                    await HideSidebarAsync();
                });
            }
            else
            {
                RefreshDisplay();
            }
        }

        /// <summary>
        /// Builds the day table. Entry i links weekDay i with column i + 1 of WeekGrid and gridDOW
        /// and with column i of gridAllDay, so column 0 of the first two grids is not a day. It
        /// also creates the best-time overlays.
        /// </summary>
        private void InitializeCalendar()
        {
            listUIControls.Clear();
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(0), weekDay0, WeekGrid.ColumnDefinitions[1], gridDOW.ColumnDefinitions[1], gridAllDay.ColumnDefinitions[0], panelAllDay0));
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(1), weekDay1, WeekGrid.ColumnDefinitions[2], gridDOW.ColumnDefinitions[2], gridAllDay.ColumnDefinitions[1], panelAllDay1));
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(2), weekDay2, WeekGrid.ColumnDefinitions[3], gridDOW.ColumnDefinitions[3], gridAllDay.ColumnDefinitions[2], panelAllDay2));
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(3), weekDay3, WeekGrid.ColumnDefinitions[4], gridDOW.ColumnDefinitions[4], gridAllDay.ColumnDefinitions[3], panelAllDay3));
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(4), weekDay4, WeekGrid.ColumnDefinitions[5], gridDOW.ColumnDefinitions[5], gridAllDay.ColumnDefinitions[4], panelAllDay4));
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(5), weekDay5, WeekGrid.ColumnDefinitions[6], gridDOW.ColumnDefinitions[6], gridAllDay.ColumnDefinitions[5], panelAllDay5));
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(6), weekDay6, WeekGrid.ColumnDefinitions[7], gridDOW.ColumnDefinitions[7], gridAllDay.ColumnDefinitions[6], panelAllDay6));
            
            // Recreated on each call, so panel-to-day lookups match the current table.
            _panelToWeekDay = new Dictionary<StackPanel, WeekDay>();
            _panelToWeekDay.Add(panelAllDay0, weekDay0);
            _panelToWeekDay.Add(panelAllDay1, weekDay1);
            _panelToWeekDay.Add(panelAllDay2, weekDay2);
            _panelToWeekDay.Add(panelAllDay3, weekDay3);
            _panelToWeekDay.Add(panelAllDay4, weekDay4);
            _panelToWeekDay.Add(panelAllDay5, weekDay5);
            _panelToWeekDay.Add(panelAllDay6, weekDay6);

            // For each day, a vertical stack of 96 collapsed, 20-pixel-high, dark,
            // semi-transparent panels is placed in the day's WeekGrid column. The panels ignore
            // hit tests, so clicks fall through to the day beneath.
            for (int i=0; i < 7; i++)
            {
                StackPanel wholeDayAvaillability = new StackPanel();
                wholeDayAvaillability.VerticalAlignment = VerticalAlignment.Stretch;
                wholeDayAvaillability.HorizontalAlignment = HorizontalAlignment.Stretch;
                for (int j = 0; j < 96; j++)
                {
                    StackPanel availabilityPanel = new StackPanel();
                    availabilityPanel.VerticalAlignment = VerticalAlignment.Stretch;
                    availabilityPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                    availabilityPanel.Opacity = 0.25;
                    availabilityPanel.Height = 20;
                    availabilityPanel.Background = ColorUtils.ColorBlack;
                    // The name doubles as the lookup key in _bestTimePanels; for example, day 3
                    // slot 10 is "3bestTimesPanel10".
                    availabilityPanel.Name = i.ToString() + "bestTimesPanel" + j.ToString();
                    availabilityPanel.Visibility = Visibility.Collapsed;
                    availabilityPanel.IsHitTestVisible = false;
                    this._bestTimePanels.Add(availabilityPanel.Name, availabilityPanel);
                    wholeDayAvaillability.Children.Add(availabilityPanel);
                }
                Grid.SetColumn(wholeDayAvaillability, i + 1);
                this.WeekGrid.Children.Add(wholeDayAvaillability);
            }
        }

        /// <summary>
        /// Shades all 7 by 96 slots dark, then clears the shade on the slots listed in
        /// bestTimeString, so only the listed times stay uncovered. A null string leaves every slot
        /// dark. Day prefixes are mapped to columns through the locale's day order, so the column
        /// for Monday depends on which day the locale starts with.
        /// </summary>
        public void ShowBestTimes(string bestTimeString)
        {
            this.IsBestTimesVisible = true;
            //first set all panels to hidden
            for (int day = 0; day < 7; day++)
            {
                for (int time = 0; time < 96; time++)
                {
                    var stackpanel = this._bestTimePanels[day.ToString() + "bestTimesPanel" + time.ToString()];
                    stackpanel.Visibility = Visibility.Visible;
                    stackpanel.Background = ColorUtils.ColorBlack;
                }
            }

            if (bestTimeString != null)
            {
                //string formated as: m=900,1200;1300,1500&tu=800,1200;1400,1600,w=..th..f.. etc.
                string[] dayTimes = bestTimeString.Split('&');
                // The position in this array is the column index. The keys are DayOfWeek names,
                // which is why the lookups below use English day names.
                DayOfWeek[] daysofWeek = LocalizationUtils.LocaleGetArrayDayOfWeek();
                Dictionary<string, int> dicDaysOfWeek = new Dictionary<string, int>();
                int dayIndex = 0;
                foreach (DayOfWeek dow in daysofWeek)
                {
                    dicDaysOfWeek.Add(dow.ToString(), dayIndex);
                    dayIndex++;
                }

                // Each prefix is tested on its own, so a part that matches none of them is
                // skipped.
                foreach (string dayTime in dayTimes)
                {
                    if (dayTime.StartsWith("m="))
                    {
                        showBestTimesForDOW(dicDaysOfWeek["Monday"], dayTime);
                    }
                    if (dayTime.StartsWith("tu="))
                    {
                        showBestTimesForDOW(dicDaysOfWeek["Tuesday"], dayTime);
                    }
                    if (dayTime.StartsWith("w="))
                    {
                        showBestTimesForDOW(dicDaysOfWeek["Wednesday"], dayTime);
                    }
                    if (dayTime.StartsWith("th="))
                    {
                        showBestTimesForDOW(dicDaysOfWeek["Thursday"], dayTime);
                    }
                    if (dayTime.StartsWith("f="))
                    {
                        showBestTimesForDOW(dicDaysOfWeek["Friday"], dayTime);
                    }
                    if (dayTime.StartsWith("sa="))
                    {
                        showBestTimesForDOW(dicDaysOfWeek["Saturday"], dayTime);
                    }
                    if (dayTime.StartsWith("su="))
                    {
                        showBestTimesForDOW(dicDaysOfWeek["Sunday"], dayTime);
                    }
                }
            }
        }

        /// <summary>
        /// Marks one day column: every slot becomes visible, the slots produced by the segments get
        /// a transparent background and the rest stay dark. Everything after the first '=' is
        /// parsed as ';'-separated segments.
        /// </summary>
        private void showBestTimesForDOW(int dow, string daySegments)
        {
            List<int> slots = new List<int>();
            daySegments = daySegments.Split('=')[1]; //remove day prefix (e.g tu=900,1200)
            string[] segments = daySegments.Split(';');
            foreach (string segment in segments)
            {
                string[] timePair = segment.Split(',');
                // Each segment must have at least two comma-separated parts for
                // mapBestTimeSegmentsToIndexes to read.
                slots.AddRange(this.mapBestTimeSegmentsToIndexes(timePair));
            }

            // mark all available 
            for (int time = 0; time < 96; time++)
            {
                var stackpanel = this._bestTimePanels[dow.ToString() + "bestTimesPanel" + time.ToString()];
                stackpanel.Visibility = Visibility.Visible;
                if (slots.Contains(time))
                {
                    stackpanel.Background = ColorUtils.ColorTransparent;
                }  
                else
                {
                    stackpanel.Background = ColorUtils.ColorBlack;
                }
            }
        }
        // convert a segment string to index
        // only handle segment starts and end on multiple of 15
        private List<int> mapBestTimeSegmentsToIndexes(string[] bestTimeSegment)
        {
            // Integer division by 15 gives a start index (inclusive) and an end index (exclusive).
            // Example: "900,1200" gives 60 and 80, so slots 60 to 79. A part that does not parse
            // becomes 0, and an end not above the start yields no slots.
            List<int> indexes = new List<int>();
            string startTimeStr = bestTimeSegment[0];
            string endTimeStr = bestTimeSegment[1];
            int startTime = 0;
            int endTime = 0;
            Int32.TryParse(startTimeStr, out startTime);
            Int32.TryParse(endTimeStr, out endTime);

            int startIndex = startTime / 15;
            int endIndex = endTime / 15;

            for (int i = startIndex; i < endIndex; i ++)
            {
                indexes.Add(i);
            }

            return indexes;
        }

        /// <summary>
        /// Collapses every overlay. RefreshDisplay calls this at its end, so any redraw removes the
        /// best times.
        /// </summary>
        public void HideBestTimes()
        {
            for (int day = 0; day < 7; day++)
            {
                for (int time = 0; time < 96; time++)
                {
                    this._bestTimePanels[day.ToString() + "bestTimesPanel" + time.ToString()].Visibility = Visibility.Collapsed;
                }
            }
            this.IsBestTimesVisible = false;
        }

        /// <summary>
        /// Only weekend columns are touched. They are shown at one star width, or collapsed to zero
        /// width in the day, header and all-day grids; weekday columns keep their widths from
        /// markup.
        /// </summary>
        public void UpdateWeekendUI()
        {
            foreach(var control in listUIControls)
            {
                if (control.isWeekend)
                {
                    GridLength colWidth;
                    Visibility uiVisibility;

                    if (SchedulerInfo.EnabledWeekend)
                    {
                        colWidth = new GridLength(1, GridUnitType.Star);
                        uiVisibility = Visibility.Visible;
                    }
                    else
                    {
                        colWidth = new GridLength(0);
                        uiVisibility = Visibility.Collapsed;
                    }

                    control.uiWeekDay.Visibility = uiVisibility;
                    control.uiColumnDefAllDay.Width = colWidth;
                    control.uiColumnDefDay.Width = colWidth;
                    control.uiColumnDefDOW.Width = colWidth;
                }
            }
        }

        /// <summary>
        /// Returns the this-week, last-week or next-week label when DateStart falls in the week
        /// containing today or in the week before or after it. Otherwise it returns the month and
        /// year of DateStart, extended with DateEnd's when the week crosses a month boundary.
        /// </summary>
        string GetWeekTitle()
        {
            string title;
            DateTime currentWeekFirstDay = LocalizationUtils.LocaleGetFirstDayOfWeekDate(DateTime.Today.Date);
            DateTime currentWeekLastDay = currentWeekFirstDay.AddDays(6);
            DateTime priorWeekFirstDay = currentWeekFirstDay.AddDays(-7);
            DateTime priorWeekLastDay = currentWeekLastDay.AddDays(-7);
            DateTime nextWeekFirstDay = currentWeekFirstDay.AddDays(7);
            DateTime nextWeekLastDay = currentWeekLastDay.AddDays(7);

            if (currentWeekFirstDay <= DateStart && DateStart <= currentWeekLastDay)
            {
                title = SchedulerInfo.WEEKVIEW_THIS_WEEK;
            }
            else if (priorWeekFirstDay <= DateStart && DateStart <= priorWeekLastDay)
            {
                title = SchedulerInfo.WEEKVIEW_LAST_WEEK;
            }
            else if (nextWeekFirstDay <= DateStart && DateStart <= nextWeekLastDay)
            {
                title = SchedulerInfo.WEEKVIEW_NEXT_WEEK;
            }
            else
            {
                title = LocalizationUtils.getMonthYearOrYearMonth(DateStart);
                if (DateStart.Month != DateEnd.Month)
                {
                    title += " - " + LocalizationUtils.getMonthYearOrYearMonth(DateEnd);
                }
            }

            return title;
        }

        /// <summary>
        /// Styles one day header. Today gets a dedicated style with the day name, the day number in
        /// an accent circle and the call count; other days get the formatted date and the count.
        /// The header panel is reset to white every time.
        /// </summary>
        private void UpdateCalendarLabelAttributes(HyperlinkButton link, StackPanel panel, DateTime date)
        {
            bool isToday = date.Date == DateTime.Today.Date;

            // Captured once, from the first header, the first time any header is styled.
            if (origBackground == null)
            {
                origBackground = linkDOW0.Background;
                origForeground = linkDOW0.Foreground;
            }

            var origPanelBrush = ColorUtils.ColorWhite;

            panel.Background = origPanelBrush;
             
            // We need to change the style of the button for today.
            Style linkStyle;
            if (isToday)
            {

                // Today's style comes from this control's resources; other days' style comes from
                // application resources.
                linkStyle = Resources["HyperlinkButton_TodayStyle"] as Style;

                var dayText = new TextBlock
                {
                    Foreground = Microsoft.UI.Xaml.Application.Current.Resources["TextGrey"] as SolidColorBrush,
                    FontSize = (double)Microsoft.UI.Xaml.Application.Current.Resources["Sunrise14"],
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Text = LocalizationUtils.DateToString(date, SchedulerInfo.TortenexSunriseDayName)
                };

                var stackPanelDay = new StackPanel
                {
                    Orientation = Orientation.Horizontal                    
                };

                stackPanelDay.Children.Add(dayText);
                 

                var boxText = new TextBlock
                {
                    Foreground = Microsoft.UI.Xaml.Application.Current.Resources["White"] as SolidColorBrush,
                    FontSize = (double)Microsoft.UI.Xaml.Application.Current.Resources["Sunrise14"],
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Text = date.Day.ToString(LocalizationUtils.Culture),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };

                var border = new Border
                {
                    Background = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.AccentColor),
                    CornerRadius = new CornerRadius(20),
                    MinWidth = 26,
                    MinHeight = 26,
                    Child = boxText,
                    Margin = new Thickness(8, -4, 3, 0)
                };

                stackPanelDay.Children.Add(border);
                stackPanelDay.Children.Add(GetCallCountText(date));

                link.Content = stackPanelDay;             
            }
            else
            {
                linkStyle = Microsoft.UI.Xaml.Application.Current.Resources["SunriseHyperlinkButtonStyle"] as Style;
                var dayText = new TextBlock
                {                    
                    Foreground = Microsoft.UI.Xaml.Application.Current.Resources["TextGrey"] as SolidColorBrush,
                    FontSize = (double)Microsoft.UI.Xaml.Application.Current.Resources["Sunrise14"],
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Text = LocalizationUtils.DateToString(date, SchedulerInfo.TortenexSunriseDateFormat)
                };

                var stackPanelDay = new StackPanel
                {
                    Orientation = Orientation.Horizontal
                };

                stackPanelDay.Children.Add(dayText);
                stackPanelDay.Children.Add(GetCallCountText(date));

                link.Content = stackPanelDay;
            }

            link.Style = linkStyle;
        }

        /// <summary>
        /// Dimmed " (n)" suffix showing the number of calls on the date, for example " (3)".
        /// </summary>
        private TextBlock GetCallCountText(DateTime date)
        {
            return new TextBlock
            {
                Foreground = Microsoft.UI.Xaml.Application.Current.Resources["TextGrey"] as SolidColorBrush,
                FontSize = (double)Microsoft.UI.Xaml.Application.Current.Resources["Sunrise14"],
                TextTrimming = TextTrimming.CharacterEllipsis,
                Text = $" ({GetCallCountForDate(date)})",
                FontWeight = FontWeights.Light,
                Opacity = 0.6
            };
        }

        /// <summary>
        /// Counts the items marked IsDataCall in the loaded row for date, all-day calls included.
        /// It returns 0 when the date is not loaded.
        /// </summary>
        private int GetCallCountForDate(DateTime date)
        {
            var mDayViewData = DayViewData.FindByDate(this.data, date);

            var callCount = 0;

            if (mDayViewData is not null && mDayViewData.DayData is not null)
            {                
                foreach (var item in mDayViewData.DayData)
                {
                    if (item.IsDataCall)
                    {
                        callCount++;
                    }
                }
            }

            return callCount;
        }

        /// <summary>
        /// Rewrites all seven headers, DateStart through DateStart + 6, including hidden weekend
        /// columns.
        /// </summary>
        public void UpdateCalendarLabels()
        {
            SetPageTitle(null);
            UpdateCalendarLabelAttributes(linkDOW0, dowPanel0, this.DateStart);
            UpdateCalendarLabelAttributes(linkDOW1, dowPanel1, this.DateStart.AddDays(1));
            UpdateCalendarLabelAttributes(linkDOW2, dowPanel2, this.DateStart.AddDays(2));
            UpdateCalendarLabelAttributes(linkDOW3, dowPanel3, this.DateStart.AddDays(3));
            UpdateCalendarLabelAttributes(linkDOW4, dowPanel4, this.DateStart.AddDays(4));
            UpdateCalendarLabelAttributes(linkDOW5, dowPanel5, this.DateStart.AddDays(5));
            UpdateCalendarLabelAttributes(linkDOW6, dowPanel6, this.DateStart.AddDays(6));
        }

        private void SetPageTitle(string title)
        {
        }

        /// <summary>
        /// Rebuilds data from VMScheduler.Items and hands each day control its row. One DayViewData
        /// is made per day from DataDateStart up to but not including DataDateEnd. Items are filed
        /// by CurrentDate.Date and left out when no row matches. The timer runs only when today
        /// lies in the range. A day outside the loaded range gets an empty row, so Data is never
        /// null afterwards. Headers are refreshed even when no scheduler is bound.
        /// </summary>
        private void InitData()
        {
            this._timer.Stop();
            if (this.VMScheduler != null)
            {
                this.data.Clear();
                DateTime dateStart = this.VMScheduler.DataDateStart;
                DateTime dateEnd = this.VMScheduler.DataDateEnd;
                DateTime today = DateTime.Now.Date;
                if (this.VMScheduler.DataDateStart.Date <= today && this.VMScheduler.DataDateEnd >= today)
                {
                    this._timer.Start();
                }
                // Example: DataDateStart to DataDateStart plus 7 days, both at midnight, gives
                // seven rows.
                while (dateStart < dateEnd)
                {
                    this.data.Add(new DayViewData(dateStart));
                    dateStart = dateStart.AddDays(1);
                }
                DayViewData row = null;
                // complete day views with data info
                foreach (VMCalendarItem item in this.VMScheduler.Items)
                {
                    row = DayViewData.FindByDate(this.data, item.CurrentDate.Date);
                    row?.DayData.Add(item);
                }

                // setup the week day views
                DateTime start = this.DateStart;

                foreach (var control in listUIControls)
                {
                    // start walks DateStart, DateStart + 1 and so on in step with listUIControls,
                    // so entry i always shows DateStart + i.
                    DayViewData dataByDate = DayViewData.FindByDate(this.data, start);

                    control.uiWeekDay.Data = dataByDate ?? new DayViewData(start);
                    control.uiWeekDay.Date = start;

                    start = start.AddDays(1);
                }
            }

            UpdateCalendarLabels();
        }

        /// <summary>
        /// Asks for confirmation and deletes only on yes. The answer is returned so callers know
        /// whether anything changed.
        /// </summary>
        public async Task<bool> DeleteCalendarItemAsync(VMCalendarItem item)
        {
            bool result = await ServiceLocator.Current.GetInstance<IDialogServiceMySchedule>().ShowDeleteCallReportConfirmationDialog();
            if (result)
            {
                this.DeleteCalendarItem(item);
            }
            return result;
        }

        /// <summary>
        /// Deletes through the scheduler, recomputes conflicts for the item's account across the
        /// week, then reloads from cache.
        /// </summary>
        public void DeleteCalendarItem(VMCalendarItem item, bool deleteFromDB = true)
        {
            if (this.VMScheduler != null)
            {
                this.VMScheduler.Delete(item, deleteFromDB, true);
                recalculateCallConflictsForCalendarItem(item);
                ReloadData();
            }
        }

        /// <summary>
        /// Moves the item between the loaded day rows only; nothing is saved here. When the old
        /// date has no row, the item is left where it is. Calls then get their account's conflict
        /// flags recomputed.
        /// </summary>
        public void MoveCalendarItem(DateTime oldDate, DateTime newDate, VMCalendarItem item)
        {
            var src = DayViewData.FindByDate(this.data, oldDate);
            if (src is not null)
            {
                src.DayData.Remove(item);
                var dst = DayViewData.FindByDate(this.data, newDate);
                dst.DayData.Add(item);
            }
            if (item.IsDataCall)
            {
                recalculateCallConflictsForCalendarItem(item);
            }
        }

        /// <summary>
        /// For calls, recomputes the account's conflict flags after a resize.
        /// </summary>
        public void ResizeCalendarItem(VMCalendarItem item, int newDuration)
        {
            // update call conflicts
            if (item.IsDataCall)
            {
                recalculateCallConflictsForCalendarItem(item);
            }
        }

        /// <summary>
        /// For every item in the seven day controls that shares item's account, sets
        /// HasCallConflict from MCallPlanning. It uses that item's own id and date as yyyy-MM-dd,
        /// taking call_datetime__v first, then call_date__v, else an empty string. Items without
        /// call data are skipped, and nothing happens when item itself has none.
        /// </summary>
        public void recalculateCallConflictsForCalendarItem(VMCalendarItem item)
        {
            if(item.CallData == null)
            {
                return;
            }
            foreach (var control in listUIControls)
            {
                foreach (var vmItem in control.uiWeekDay.Data.DayData)
                {
                    if( vmItem.CallData != null && vmItem.CallData.account__v == item.CallData.account__v)
                    {
                        string targetDate = "";
                        if (vmItem.CallData.call_datetime__v.HasValue)
                        {
                            targetDate = vmItem.CallData.call_datetime__v.Value.ToString("yyyy-MM-dd");
                        }
                        else if (vmItem.CallData.call_date__v.HasValue)
                        {
                            targetDate = vmItem.CallData.call_date__v.Value.ToString("yyyy-MM-dd");
                        }

                        vmItem.HasCallConflict = MCallPlanning.getConflictedCallsForAccount(vmItem.CallData.account__v, targetDate, vmItem.CallData.id);
                    }
                }
            }
        }

        /// <summary>
        /// Empties both canvases, waits 100 ms, then forces a full redraw. The layout is therefore
        /// measured from the sizes after any pending layout pass, not from the old drawing.
        /// </summary>
        private async Task SmoothRefreshDisplayAsync()
        {
            weekCanvas.Children.Clear();
            allDayCanvas.Children.Clear();
            await Task.Delay(100);
            RefreshDisplay(forceRefresh: true);
        }

        // Force = true to force redraw regardless of whether model is changed
        public void RefreshDisplay(bool forceRefresh = false)
        {
            UpdateWeekendUI();

            if (this.VMScheduler == null)
            {
                return;
            }

            int indStart = ColIndBegin;
            int indEnd = ColIndEnd;
            // if this week view hasn't refreshed since BD, allow a one time refresh.
            if (IsRefreshNeeded(indStart, indEnd, forceRefresh))
            {
                // ok, we need to regenerate... let's do it!
                int ind = 0;
                // weekCanvas is cleared once here because each day's RefreshDisplay adds to the
                // shared canvas; ind tells each day which drawn position it occupies.
                weekCanvas.Children.Clear();
                for (int i = indStart; i <= indEnd; i ++)
                {
                    listUIControls[i].uiWeekDay.RefreshDisplay(ind);
                    ind ++;
                }

                RefreshAllDayDisplay();
            }
            // True when any timed call is loaded for the week; hidden weekend days count too.
            VMScheduler.IsDataAvailableInWeekView = GetCurrentWeekCallsToCopy().Count > 0;

            // A launch needs both static values plus a captured button, which GetAllDayItem sets
            // while building all-day buttons.
            if (IsFromSuggestionBlock && !string.IsNullOrEmpty(CallIdToLaunchOnScheduler) && SuggestionCallButton != null)
            {
                LaunchSuggestionCall();
            }

            lock (_lock)
            {
                // Before handling the case of IsCalledFromMCCPTargets, we need to trigger OnRefresh() with more complete
                // information (call date and time), which is achievable at the end of RefreshDisplay(). Otherwise there's a
                // race condition where an incomplete CallTargetAfterSave object may be produced.
                if (IsFromMCCPTargets && !OpenSidebarFromMCCPTargetsHandled)
                {
                    OpenSchedulerSideBar();
                }
            }
            HideBestTimes();
        }

        /// <summary>
        /// Stops at the first drawn day that needs a redraw; forceRefresh skips the scan.
        /// </summary>
        private bool IsRefreshNeeded(int indStart, int indEnd, bool forceRefresh = false)
        {
            if (forceRefresh)
            {
                return true;
            }

            int ind = 0;
            for (int i = indStart; i <= indEnd; i++)
            {
                if (listUIControls[i].uiWeekDay.IsRefreshNeeded(ind))
                {
                    return true;
                }
                ind++;
            }

            return false;
        }

        private void OpenSchedulerSideBar() {

        }
        /// <summary>
        /// Waits 400 ms, then clicks SuggestionCallButton through its automation peer. That raises
        /// Click as a user press would, so AllDayItem_Click runs. Failures are logged, not thrown.
        /// </summary>
        private async void LaunchSuggestionCall()
        {
            await Task.Delay(400);
            try {
                var peer = new ButtonAutomationPeer(SuggestionCallButton);
                var invokeProvider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                invokeProvider.Invoke();
            } catch(Exception exp) {
                Logger.Critical("LauchSuggestionCall in WeekView.xaml.cs", exp.Message);
            }
        }

        /// <summary>
        /// Collects timed calls (IsDataCall and not AllDay) from all seven day controls, hidden
        /// weekend days included. Null links are skipped, and an exception returns what was
        /// gathered so far.
        /// </summary>
        public List<VMCalendarItem> GetCurrentWeekCallsToCopy()
        {
            var calendarItems = new List<VMCalendarItem>();
            try
            {
                for (var index = 0; index < listUIControls.Count; index++)
                {
                    var data = listUIControls[index]?.uiWeekDay?.Data?.DayData;
                    if (data != null) { 
                        foreach (var row in data)
                        {
                            if (row.IsDataCall && !row.AllDay)
                            {
                                calendarItems.Add(row);
                            }
                        }
                    }
                }
            }
            catch (Exception xcp)
            {
                Logger.WriteException("GetCurrentWeekCallsToCopy", xcp);
            }

            return calendarItems;
        }

        /// <summary>
        /// Lays out the all-day buttons and sizes their area. The scroll viewer shows at most 5
        /// rows, while gridAllDay gets the full height. Example: 6 rows give a viewer of 5 * 40 +
        /// 20 + 20 = 240 and a grid of 6 * 40 + 40 = 280; 2 rows give 120 for both.
        /// </summary>
        private void RefreshAllDayDisplay()
        {
            if (this.VMScheduler == null)
            {
                return;
            }
            // This must run before the row count and the canvas fill below, because both read
            // listHandledItems.
            CalculateAllDayLayout();

            int rowCount = CalculateMaxAllDayRows();
            var maxRowCount = rowCount > 5 ? 5 : rowCount;
            this.allDayScrollViewer.Height = maxRowCount * this.AllDayCellHeight
                                            + AllDayCellMargin + AllDayScrollerExtraHeight;
            this.gridAllDay.Height = rowCount * this.AllDayCellHeight 
                                        + AllDayCellMargin + AllDayScrollerExtraHeight;

            // The canvas is emptied and refilled from listHandledItems, so only buttons placed by
            // the layout pass appear.
            this.allDayCanvas.Children.Clear();
            foreach (AllDayItemHolder holder in listHandledItems)
            {
                this.allDayCanvas.Children.Add(holder.GetItem());
            }

            // This resolves the problem where the allDayItemButton becomes squished (its height shrinks towards zero) when the WeekView is presented under certain conditions: SchedulerContainer, WeekOverview, SchedulerSidebar. This issue is introduced by the fix that enabled the width-of-right-panel adjustment when the window/container is resized.
            allDayCanvas.VerticalAlignment = VerticalAlignment.Stretch;
            allDayCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;

            // UpdateLayout runs only when the viewer is already loaded, so the new height is
            // applied at once.
            if (allDayScrollViewer.IsLoaded)
            {
                allDayScrollViewer.UpdateLayout();
            }
        }

        /// <summary>
        /// Linear search of listHandledItems for a holder whose item's ItemData equals item; a
        /// holder with null ItemData never matches. Every holder's Tag must be a VMCalendarItem for
        /// the cast to succeed.
        /// </summary>
        private bool IsItemProcessed(object item)
        {
            bool result = false;
            foreach (AllDayItemHolder holder in listHandledItems)
            {
                object holderItem = ((VMCalendarItem)holder.Item.Tag).ItemData;
                if (holderItem != null && holderItem.Equals(item))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Rows in use: one more than the highest IndexRow, or 0 when nothing is placed. Example:
        /// rows 0 and 2 in use give 3.
        /// </summary>
        private int CalculateMaxAllDayRows()
        {
            int max = 0;
            foreach (AllDayItemHolder holder in this.listHandledItems)
            {
                if (holder.IndexRow + 1 > max)
                {
                    max = holder.IndexRow + 1;
                }
            }
            return max;
        }


        // could be over 5 days all day span, and they must count once as day value
        private void CalculateAllDayLayout()
        {
            this.listHandledItems.Clear();
            this.allDayCellsFilled = new bool[7, MaxRowAllDayEvent];
            int colOffset = 0;
            for (int indDay = ColIndBegin; indDay <= ColIndEnd; indDay++)
            {
                int count = 0;
                var dayData = this.listUIControls[indDay].uiWeekDay.Data;
                if (dayData != null)
                {
                    foreach (VMCalendarItem item in dayData.DayData)
                    {
                        if (item.AllDay)
                        {
                            // An item spanning several days appears in each of those days' rows.
                            // IsItemProcessed keeps it to one button, placed at the first drawn
                            // day it reaches under the limit.
                            int span = item.DaySpan;
                            if (span > 1 && !this.IsItemProcessed(item.ItemData))
                            {
                                // set span based on current date (relative to the scheduler view) and realign with (== 0) isn't allowed
                                // This resolve the issue where if intersection happens in the middle of the items, the previous cell wasn't reset
                                // and new cell began where the previous one left.
                                span = item.DaySpanFromCurrentDate;

                                // insert into sorted list
                                AllDayItemHolder holder = GetAllDayItem(item);
                                if (count < DefaultAllDayVisibleChildren)
                                {
                                    holder.IndexColumn = indDay;
                                    holder.IndexRow = this.GetSetIndexRow(indDay, span);
                                    holder.SpanColumn = span;
                                    // need to set this up in case we scroll past 5 items -- we can't set these in code-behind Grid.Col/Row/ColumnSpan properties
                                    Canvas.SetLeft(holder.Item, colOffset * this.AllDayCellWidthFull);
                                    Canvas.SetTop(holder.Item, holder.IndexRow * this.AllDayCellHeight);
                                    holder.Item.Width = holder.SpanColumn * this.AllDayCellWidthFull - AllDayCellSingleSpace;
                                    this.listHandledItems.Add(holder);
                                }
                                count++;
                            }
                            // It is possible to have an item which is with and without Multi-day to be placed in one day.
                            // Since we skip the items with Multi-day, the counter of count is not correct.
                            // Such a day (contained multi-Day item) is counted as 1
                            // But we still need to add counter to add up the count if there are other single-day items.
                            else if (span > 1 && this.IsItemProcessed(item.ItemData))
                            {
                                count++;
                            }
                        }
                    }

                    // Single-day items are placed after the multi-day ones, so they take the first
                    // row still free in their column.
                    foreach (VMCalendarItem item in dayData.DayData)
                    {
                        if (item.AllDay)
                        {
                            int span = item.DaySpan;
                            if (span <= 1 && !this.IsItemProcessed(item.ItemData))
                            {
                                // insert into sorted list
                                AllDayItemHolder holder = GetAllDayItem(item);
                                if (count < DefaultAllDayVisibleChildren)
                                {
                                    holder.IndexColumn = indDay;
                                    holder.IndexRow = this.GetSetIndexRow(indDay, span);
                                    holder.SpanColumn = span;
                                    // need to set this up in case we scroll past 5 items -- we can't set these in code-behind Grid.Col/Row/ColumnSpan properties
                                    Canvas.SetLeft(holder.Item, colOffset * this.AllDayCellWidthFull);
                                    Canvas.SetTop(holder.Item, holder.IndexRow * this.AllDayCellHeight);
                                    holder.Item.Width = holder.SpanColumn * this.AllDayCellWidthFull - AllDayCellSingleSpace;
                                    this.listHandledItems.Add(holder);
                                }
                                count++;
                            }
                        }
                    }
                }
                colOffset++;
            }
        }

        /// <summary>
        /// Builds a "more" button for a day column whose count exceeds the visible limit. The label
        /// shows count - 5, for example 3 for a count of 8.
        /// </summary>
        private AllDayItemHolder GetHyperLinkItem(int dayofweek, int count, int colOffset)
        {
            AllDayItemHolder holder = new AllDayItemHolder();
            // create the button
            Button button = new Button();
            button.Width = AllDayLinkButtonWidth;

            // create the hyperlink
            HyperlinkButton link = new HyperlinkButton();
            int numExtraChildren = count - DefaultAllDayVisibleChildren;
            link.Content = string.Format(SchedulerInfo.LABEL_MORE_ACTIVITIES_LINK, numExtraChildren);
            link.Style = Microsoft.UI.Xaml.Application.Current.Resources["HyperlinkButtonStyle3"] as Style;

            button.Content = link;

            // finish common holder properties
            holder.Item = button;
            // An empty VMCalendarItem tag keeps the cast in IsItemProcessed valid for this holder.
            button.Tag = new VMCalendarItem();
            holder.IndexColumn = dayofweek;
            // Like placed items, it takes the first free row in its column.
            holder.IndexRow = this.GetSetIndexRow(dayofweek, 1);
            holder.SpanColumn = 1;
            //need to set this up in case we scroll past 5 items -- we can't set these in code-behind Grid.Col/Row/ColumnSpan properties
            Canvas.SetLeft(holder.Item, colOffset * this.AllDayCellWidthFull);
            Canvas.SetTop(holder.Item, holder.IndexRow * this.AllDayCellHeight);
            holder.Item.Width = holder.SpanColumn * this.AllDayCellWidthFull - AllDayCellSingleSpace;

            return holder;
        }

        /// <summary>
        /// Occupancy grid indexed by listUIControls day index and row; each CalculateAllDayLayout
        /// resets it.
        /// </summary>
        bool[,] allDayCellsFilled;
        /// <summary>
        /// Picks the first free row in column colInd, then marks that row as taken in colInd and
        /// the following daySpan - 1 columns, stopping after ColIndEnd. Only column colInd is
        /// checked for a free row. Example: colInd 2, span 3 and row 0 free give row 0 and mark
        /// columns 2, 3 and 4. With all 6 rows taken it returns -1 and marks nothing.
        /// </summary>
        private int GetSetIndexRow(int colInd, int daySpan)
        {
            int indRow = -1;
            for (int i=0; i<MaxRowAllDayEvent; i++)
            {
                if (!allDayCellsFilled[colInd, i])
                {
                    indRow = i;
                    break;
                }
            }

            if (indRow >= 0)
            {
                for (int i = 0; i < daySpan; i ++)
                {
                    int ind = colInd + i;
                    if (ind > ColIndEnd)
                    {
                        break;
                    }
                    else
                    {
                        allDayCellsFilled[ind, indRow] = true;
                    }
                }
            }
            return indRow;
        }

        /// <summary>
        /// The clicked header's name must end in its day digit: linkDOW3 gives offset 3 and opens
        /// the day view for DateStart + 3. A final character below '0' gives a negative offset and
        /// is ignored.
        /// </summary>
        private void linkDOW_Click(object sender, RoutedEventArgs e)
        {
            HyperlinkButton linkButton = sender as HyperlinkButton;
            if (linkButton != null && !string.IsNullOrEmpty(linkButton.Name))
            {
                int offset = linkButton.Name[linkButton.Name.Length - 1] - '0';
                if (offset >= 0)
                {
                    Tortenex.CrmDesktop.Views.Features.VisualTreeExtensions.GetFirstAncestorOfType<MyScheduleView>(sender as FrameworkElement).ShowDayViewWithTargetDate(DateStart.AddDays(offset));
                }
            }
        }

        /// <summary>
        /// The flip view holds three pages and is kept on the middle one: page 0 moves back a week,
        /// page 2 moves forward, and any other index keeps the week. The handler detaches itself
        /// while it resets SelectedIndex to 1, so the reset does not re-enter. The finally block
        /// reattaches it even when an exception is swallowed.
        /// </summary>
        private void myFlipView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var myFlipView = sender as FlipView;
            if (myFlipView != null)
            {
                try
                {
                    myFlipView.SelectionChanged -= myFlipView_SelectionChanged;
                    var newDate = this.DateStart;
                    switch (myFlipView.SelectedIndex)
                    {
                        case 0:
                            newDate = this.DateStart.AddDays(-7);
                            break;
                        case 2:
                            newDate = this.DateStart.AddDays(7);
                            break;
                    }

                    UpdateActiveDate(newDate);
                    myFlipView.SelectedIndex = 1;
                    // Near either end of the scheduler's loaded range, items are refetched for
                    // three months on each side of the new date; otherwise cached items are
                    // reused.
                    if (this.OverTheDateRange(this.DateStart, false) || this.OverTheDateRange(this.DateStart, true))
                    {
                        ReloadData(clearCache: true, startDate: newDate.AddMonths(-3), endDate: newDate.AddMonths(3));
                    }
                    else
                    {
                        ReloadData(clearCache: false);
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
                finally
                {
                    myFlipView.SelectionChanged += myFlipView_SelectionChanged;
                }
            }
        }

        /// <summary>
        /// Ignored unless the view is bound and in week mode. It always reloads with a cleared
        /// cache, then refreshes the sidebar header when the sidebar is showing.
        /// </summary>
        public void GoToDate(DateTime date)
        {
            if (this.VMScheduler == null || this.VMScheduler.CurrentViewMode != CalendarViewType.Week)
            {
                return;
            }
            
            UpdateActiveDate(date);
            ReloadData(clearCache: true);

            if (_vm.IsSideBarVisible)
            {
                this.SchedulerSidebar.SetHeaderIndex();
            }
        }

        /// <summary>
        /// True if any of the 7 days after date (when add is set) or before it lies outside the
        /// scheduler's date range.
        /// </summary>
        private bool OverTheDateRange(DateTime date, bool add)
        {
            var newDate = date;
            int offset = add ? 1 : - 1;
            for (int i = 0; i < 7; i++)
            {
                newDate = newDate.AddDays(offset);
                if (SchedulerInfo.IsOverDateRangeInSchedulerMode(newDate))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ViewChanged is detached while scrolling to the saved offset, so the programmatic scroll
        /// cannot overwrite the value; it is then reattached.
        /// </summary>
        private void scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            scrollViewer.ViewChanged -= ScrollViewer_ViewChanged;
            scrollViewer.ScrollToVerticalOffset(_timeScrollOffset);
            scrollViewer.ViewChanged += ScrollViewer_ViewChanged;
        }


        /// <summary>
        /// Only positive offsets are stored, so scrolling back to the very top keeps the previous
        /// value.
        /// </summary>
        private void ScrollViewer_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
        {
            if (scrollViewer.VerticalOffset > 0)
            {
                _timeScrollOffset = scrollViewer.VerticalOffset;
            }
        }

        // we got a click when we're not scrolling
        private async void AllDayItem_Click(object sender, RoutedEventArgs e)
        {
            // skipButtonClick is cleared on every click, so only the single Click that follows a
            // drag is ignored. Invalid items stop before the popup opens.
            Button btn = sender as Button;
            if (btn != null && !skipButtonClick)
            {
                VMCalendarItem item = btn.Tag as VMCalendarItem;

                if (item != null)
                {
                    bool isItemValid = await SchedulerInfo.ValidateCalendarItemAsync(item);

                    if (!isItemValid)
                    {
                        return;
                    }
                   this.ShowCalendarPopup(btn);
                }
            }

            this.skipButtonClick = false;
        }

        /// <summary>
        /// Builds the button for one all-day item, with the item as Tag and DataContext. Its
        /// content layers a 4-pixel colored strip on the left under a grid that holds the title, an
        /// optional address line and, when needed, a left column of conflict and attendee
        /// indicators.
        /// </summary>
        private AllDayItemHolder GetAllDayItem(VMCalendarItem item)
        {
            AllDayItemHolder holder = new AllDayItemHolder();
            // create the button
            Button button = new Button();
            button.Tag = item;
            // need both Style and Background or we lose visual cues of press state, etc.
            button.Style = Resources["AllDayButtonStyle"] as Style;
            button.Background = item.CategoryColorBrush;
            button.Foreground = item.CategoryFontColor;
            // Initial width only; CalculateAllDayLayout overrides it with the span width when the
            // item is placed.
            button.Width = DayViewCalendarItemWidth;
            button.Height = this.AllDayCellHeight;
            button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            button.VerticalContentAlignment = VerticalAlignment.Stretch;
            button.DataContext = item;
            button.Click += AllDayItem_Click;

            // Remembers this button when it belongs to the call the suggestion flow is waiting to
            // open.
            if (IsFromSuggestionBlock && !string.IsNullOrEmpty(CallIdToLaunchOnScheduler) && item != null && 
                    item.CallData != null && item.CallData.id == CallIdToLaunchOnScheduler)
            {
                SuggestionCallButton = button;
            }

            // set the font color based on call status
            // Use default black for multi - channel activities.
            Windows.UI.Color backColor = item.CallStatus == CallStatus.Saved ? Colors.White : Colors.Black;
            
            TextBlock text = new TextBlock();
            text.Foreground = new SolidColorBrush(backColor);
            text.FontFamily = SchedulerViewInfo.DefaultFontFamily;
            text.HorizontalAlignment = HorizontalAlignment.Left;
            text.VerticalAlignment = VerticalAlignment.Top;
            text.TextTrimming = TextTrimming.CharacterEllipsis;
            text.Margin = new Thickness(6, 0, 0, 0);

            Run name = new Run();
            name.FontSize = (double)Microsoft.UI.Xaml.Application.Current.Resources["Sunrise13"];
            name.FontWeight = FontWeights.SemiBold;
            name.Text = item.Title;
            text.Inlines.Add(name);

            // The address line appears only when there is address text and the call is not a child
            // account call.
            if (!string.IsNullOrWhiteSpace(item.CallAddressText) && !item.IsChildAccountCall)
            {
                Run address = new Run();
                address.FontSize = (double)Microsoft.UI.Xaml.Application.Current.Resources["Sunrise11"];
                address.FontWeight = FontWeights.Normal;
                address.Text = item.CallAddressText;                    
                text.Inlines.Add(new LineBreak());
                text.Inlines.Add(address);
            }

            // Missing Call Plan background tile when call planned
            var gridCallWrapper = new Grid
            {
                Background = new TiledBackgroundControl.TiledBrush() { ImageSourceUri = item.CallStatus == CallStatus.Planned ? new Uri("ms-appx:///CRMDesktopResources/Assets/PlannedCallBackgroundTile.png") : null },
                BorderThickness = item.ItemType == EnumCalendarDataType.external_calendar_event__v ? new Thickness(5, 1, 1, 1) : new Thickness(0, 0, 0, 0),
                BorderBrush = item.CategoryBorderColor
            };

            var wrapperSP = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(6, 2, 0, 0)
            };

            // Any indicator switches the grid to two columns: an auto-width column of at least 20
            // pixels for the indicators and a star column for the text.
            if ((item.HasCallConflict || item.IsRemoteMeetingScheduledError || item.HasCallAttendeesAndEnableAttendeeDisplay))
            {
                gridCallWrapper.HorizontalAlignment = HorizontalAlignment.Stretch;
                gridCallWrapper.ColumnDefinitions.Add(new ColumnDefinition());
                gridCallWrapper.ColumnDefinitions.Add(new ColumnDefinition());

                gridCallWrapper.ColumnDefinitions[0].Width = new GridLength(1.0, GridUnitType.Auto);
                gridCallWrapper.ColumnDefinitions[0].MinWidth = 20;

                gridCallWrapper.ColumnDefinitions[1].Width = new GridLength(1.0, GridUnitType.Star);

                Grid.SetColumn(text, 1);
                text.Margin = new Thickness(3, 0, 0, 0);
            }

            // A call conflict and a remote meeting scheduling error share the same conflict icon.
            if (item.HasCallConflict || item.IsRemoteMeetingScheduledError)
            {
                var imageCategoryIcon = new Microsoft.UI.Xaml.Controls.Image
                {
                    Height = 12,
                    Width = 12,
                    Source = new Microsoft.UI.Xaml.Media.Imaging.SvgImageSource { UriSource = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-ios-ico-agenda-call-conflict.svg") },
                    HorizontalAlignment = HorizontalAlignment.Center
                };
 
                wrapperSP.Children.Add(imageCategoryIcon);
            }

            if ( item.HasCallAttendeesAndEnableAttendeeDisplay)
            {
               
                // The attendee count is shown in compact form below any conflict icon.
                var attendeeContainer = new CallAttendeeCount(item)
                {
                    UseCompactMode = true,   
                    Margin = new Thickness(0, 2, 0, 0)
                };
                wrapperSP.Children.Add(attendeeContainer);
            }

            // wrapperSP stays in column 0 by default and is added only when it holds an indicator.
            if (wrapperSP.Children.Count > 0)
            {
                gridCallWrapper.Children.Add(wrapperSP);
                text.Margin = new Thickness(2, 0, 0, 0);
            }

            gridCallWrapper.Children.Add(text);

            // for call icon
            var callStackPanel = new Border()
            {
                BorderThickness = new Thickness(4, 0, 0, 0),
                BorderBrush = item.CategoryBorderColor,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            var gridCallStackPanelWrapper = new Grid();
            gridCallStackPanelWrapper.Children.Add(callStackPanel);
            gridCallStackPanelWrapper.Children.Add(gridCallWrapper);

            button.Content = gridCallStackPanelWrapper;

            holder.Item = button;
            return holder;
        }

        /* Popup Windows */
        // Just copy all the show popup from Daydview
        public void ShowCalendarPopup(Button btn)
        {
            // Opens the item's details flyout on btn. The day view is first synced to the item's
            // date, then a popup is chosen by item type. Types without a case, such as call cycle
            // entries, open nothing. Errors are logged.
            try
            {
                VMCalendarItem item = btn.Tag as VMCalendarItem;

                if (item != null)
                {
                    SchedulerInfo.SyncViewsInScheduler(item.CurrentDate.Date, CalendarViewType.Day);
                    TailContainer tailContainer = new()
                    {
                        Radius = 8,
                    };
                    TailedFlyout tailedFlyout = new()
                    {
                        Content = tailContainer
                    };

                    switch (item.ItemType)
                    {
                        case EnumCalendarDataType.call2__v:
                            tailContainer.Content = new PopupInfoCall(btn.Tag as VMCalendarItem, this, btn, tailedFlyout);
                            break;
                        case EnumCalendarDataType.time_off_territory__v:
                            tailContainer.Content = new PopupInfoToT(btn.Tag as VMCalendarItem, tailedFlyout, this, btn);
                            break;
                        case EnumCalendarDataType.external_calendar_event__v:
                            tailContainer.Content = new PopupInfoExternal(btn.Tag as VMCalendarItem, tailedFlyout, this, btn);
                            break;
                        case EnumCalendarDataType.medical_event__v:
                            tailContainer.Content = new PopupInfoMedicalEvent(btn.Tag as VMCalendarItem, tailedFlyout, this, btn);
                            break;
                        case EnumCalendarDataType.multichannel_activity__v:
                            tailContainer.Content = new PopupInfoMultiChannelActivity(btn.Tag as VMCalendarItem, tailedFlyout, this, btn);
                            break;
                    }

                    if (tailContainer.Content != null)
                    {
                        FlyoutBase.SetAttachedFlyout(btn, tailedFlyout);
                        FlyoutBase.ShowAttachedFlyout(btn);
                    }
                }
            }
            catch (Exception xcp)
            {
                Logger.Critical("ShowCalendarPopup in WeekView.xaml.cs", xcp.Message);
            }
        }

        /// <summary>
        /// Opens popup in a fresh flyout on placementTarget and keeps that flyout in _flyout; a
        /// null popup does nothing.
        /// </summary>
        public void ShowPopup(FrameworkElement placementTarget, UserControl popup, FlyoutPlacementMode flyoutPlacementMode = FlyoutPlacementMode.Right)
        {
            if (popup == null)
                return;

            _flyout = ViewUtils.GetTortenexFlyout();

            _flyout.Content = popup;
            _flyout.Placement = flyoutPlacementMode;
            _flyout.Closing += FlyoutClosing;
            FlyoutBase.SetAttachedFlyout(placementTarget, _flyout);
            FlyoutBase.ShowAttachedFlyout(placementTarget);
        }

        /// <summary>
        /// Detaches itself, and clears _flyout only when the closing flyout is still the current
        /// one, so an older flyout closing after a newer one opened leaves the newer reference
        /// intact.
        /// </summary>
        private void FlyoutClosing(FlyoutBase sender, FlyoutBaseClosingEventArgs args)
        {
            sender.Closing -= FlyoutClosing;
            if (ReferenceEquals(_flyout, sender))
            {
                _flyout = null;
            }
        }

        /// <summary>
        /// Closes the current flyout, if any, and forgets it.
        /// </summary>
        void ISchedulerView.HidePopup()
        {
            _flyout?.Hide();
            _flyout = null;
        }

        // Create a new activity on the right day
        private void AllDayPanel_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The tapped panel's gridAllDay column gives the date, DateStart + column. The only
            // menu entry offered is the time_off_territory__v item, and only when adding one is
            // permitted. The panel is highlighted and its old brush stored in the flyout's Tag so
            // flyOut_Closed can restore it.
            StackPanel currentStackPanel = sender as StackPanel;
            VMScheduler vm = base.DataContext as VMScheduler;

            if (currentStackPanel != null && vm.EnableNewButton)
            {
                int column = Grid.GetColumn(currentStackPanel);
                _selectedDateTime = DateStart.Date.AddDays(column);
                List<TortenexMenuFlyoutItem> menuItems = new List<TortenexMenuFlyoutItem>();

                if (SchedulerInfo.GetOperations(EnumCalendarDataType.time_off_territory__v, EnumOperationType.Add))
                {
                    // New Time Off Territory
                    menuItems.Add(SchedulerViewInfo.CalendarMenuItemToT);
                }

                if (menuItems.Count > 0)
                {
                    Brush holder = currentStackPanel.Background;
                    currentStackPanel.Background = ColorUtils.AppColorY;

                    TortenexFlyout flyOut = MenuFlyout.GetMenuFlyout(currentStackPanel, menuItems);
                    flyOut.Tag = new Tuple<StackPanel, Brush>(currentStackPanel, holder);
                    flyOut.Closed += flyOut_Closed;
                    flyOut.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Restores the tapped panel's brush. If the time_off_territory__v entry was chosen, it
        /// creates a new view model for that type with date__v set to _selectedDateTime and
        /// navigates to it.
        /// </summary>
        private void flyOut_Closed(object sender, object e)
        {
            var flyout = sender as TortenexFlyout;

            // Reset the highlight.
            if (flyout != null)
            {
                if (flyout.Tag is Tuple<StackPanel, Brush>)
                {
                    var tuple = flyout.Tag as Tuple<StackPanel, Brush>;
                    if (tuple.Item1 != null && tuple.Item2 != null)
                    {
                        tuple.Item1.Background = tuple.Item2;
                    }
                }
            
                var menu = flyout.Content as MenuFlyout;
                if (menu != null && menu.SelectedItem >= 0)
                {
                    INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                    if (menu.ListMenuItems[menu.SelectedItem].Equals(SchedulerViewInfo.CalendarMenuItemToT))
                    {
                        Dictionary<string, object> fields = new Dictionary<string, object>();
                        fields.Add("date__v", _selectedDateTime.Date);
                        VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, EnumCalendarDataType.time_off_territory__v.ToString(), null, eObjectState.New, fields);
                        navigationService.Navigate(EnumCalendarDataType.time_off_territory__v.ToString(), vm);
                    }
                }
            }
        }

        private void AllDaySlot_Drop(object sender, DragEventArgs e)
        {
            // Schedules a dragged sidebar account on the dropped day; the payload must carry a
            // SchedulerSidebarItem under "Item". The drop is abandoned when a do-not-call warning
            // is shown, when the panel maps to no day, or when IsInputBackDate rejects the date.
            // After scheduling, the day view is synced and the week reloads with a cleared cache.
            if (e.DataView.Properties.TryGetValue("Item", out var item) && item is SchedulerSidebarItem schedulerSidebarItem)
            {
                // Warn to Delete DoNotCall but not restrict
                if (this.ShowDoNotCallWarningIfNecessary(item as SchedulerSidebarItem))
                {
                    return;
                }
        
                DateTime? droppedDate = this.FindDroppedDateTime(sender);
                if(droppedDate is not null)
                {
                    SchedulerSidebarItem dropped = item as SchedulerSidebarItem;
                    // verify whether drop partform is allowed or not
                    if (SchedulerViewInfo.IsInputBackDate(droppedDate, sender as UIElement))
                    { 
                        return;
                    }

                    // Child accounts pass their parent account id as the last argument.
                    if (dropped.ChildAccount != null)
                    {
                        MCallPlanning.scheduleCalls(dropped.AccountId, (DateTime)droppedDate, 8, CallScheduleCallerType.CST_TERRITORY, 1440, dropped.ChildAccount.parent_account__v);
                    }
                    else
                    {
                        MCallPlanning.scheduleCalls(dropped.AccountId, (DateTime)droppedDate, 8, CallScheduleCallerType.CST_TERRITORY, 1440);
                    }
                    SchedulerInfo.SyncViewsInScheduler(((DateTime)droppedDate).Date, CalendarViewType.Day);
                    ReloadData(true);
                }
            }
        }

        /// <summary>
        /// Date of the WeekDay paired with the dropped panel in _panelToWeekDay; null for any other
        /// sender.
        /// </summary>
        private DateTime? FindDroppedDateTime(object sender)
        {
            StackPanel droppedPanel = sender as StackPanel;
            if (droppedPanel != null && this._panelToWeekDay != null && this._panelToWeekDay.ContainsKey(droppedPanel))
            {
                return this._panelToWeekDay[droppedPanel].Date.Date;
            }
            return null;
        }

        /// <summary>
        /// Returns true, after showing the warning, when the account check yields a message. Child
        /// accounts are checked by their child_account__v id.
        /// </summary>
        private bool ShowDoNotCallWarningIfNecessary(SchedulerSidebarItem item)
        {
            // If the account is Do Not Call, warn about removing Do Not Call
            MessageDialog message;
            if (item.ChildAccount != null)
            {
                message = AccountUtils.CheckAndGetDoNotCallAccountMessage(item.ChildAccount.child_account__v);
            }
            else
            {
                message = AccountUtils.CheckAndGetDoNotCallAccountMessage(item.AccountId);
            }
            if (message is not null)
            {
                var dialog = new ScrollableDialogBox(message.Title, message.Content);
                dialog.ShowWarning();
                return true;
            }  
            return false;
        }

        /// <summary>
        /// Shows the sidebar, gives its account list this view, redraws through
        /// SmoothRefreshDisplayAsync and records that the sidebar is open, which UserControl_Loaded
        /// reads to reopen it next time.
        /// </summary>
        public async Task ShowSideBarAsync()
        {
            var sideBarGrid = FindName("SideBarGrid");
            await Task.Delay(100);
            this._vm.IsSideBarVisible = true;
            this.SchedulerSidebar.SidebarAccounts.CalendarView = this;
            await SmoothRefreshDisplayAsync();
            VMWeekView.IsSidebarOpenedPreviously = true;
        }

        /// <summary>
        /// Hides the sidebar, redraws and clears the flag, so the next load leaves the sidebar
        /// closed.
        /// </summary>
        private async Task HideSidebarAsync()
        {
            this._vm.IsSideBarVisible = false;

            await SmoothRefreshDisplayAsync();
            VMWeekView.IsSidebarOpenedPreviously = false;
        }

        /// <summary>
        /// Enables dragging of an all-day button when IsAllowToUpdate allows it; the
        /// TranslateTransform is what the delta handler moves.
        /// </summary>
        private void SetupDragForMoveItem(VMCalendarItem item, Button allDayItemButton)
        {
            if (allDayItemButton is null || !this.IsAllowToUpdate(item))
            {
                return;
            }

            allDayItemButton.ManipulationMode = ManipulationModes.TranslateX | ManipulationModes.TranslateY;
            allDayItemButton.ManipulationDelta += allDayItemButton_ManipulationDelta;
            allDayItemButton.ManipulationStarted += allDayItemButton_ManipulationStarted;
            allDayItemButton.ManipulationCompleted += allDayItemButton_ManipulationCompleted;
            allDayItemButton.RenderTransform = new TranslateTransform();
        }

        /// <summary>
        /// Adds each delta to the button's translation unless _dragRestriction rejects it, so the
        /// button stops at the edges of the allowed area.
        /// </summary>
        private void allDayItemButton_ManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs e)
        {
            Button allDayItemButton = sender as Button;
            if (allDayItemButton != null)
            {
                TranslateTransform transform = allDayItemButton.RenderTransform as TranslateTransform;
                if (transform != null)
                {
                    if (_dragRestriction != null && !_dragRestriction.IsWithinTheArea(e.Delta.Translation))
                    {
                        return;
                    }

                    transform.X = transform.X + e.Delta.Translation.X;
                    transform.Y = transform.Y + e.Delta.Translation.Y;
                }
            }
        }

        /// <summary>
        /// Ends a drag: takes the cumulative offset, drops the restriction, restores the z-order
        /// and flags the next Click to be skipped. The move is then applied on the UI thread, the
        /// day view is synced to the new date unless the saved mode is Cycle, and the week is
        /// redrawn.
        /// </summary>
        private void allDayItemButton_ManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
        {
            var deltaPoint = _dragRestriction is not null ? _dragRestriction.DragCulumativePoint : new Point(0, 0);
            _dragRestriction = null;
            var btn = sender as Button;

            if (btn is null)
            {
                return;
            }
            // the button tag is the callitem...
            Canvas.SetZIndex(btn, 0);
            skipButtonClick = true; // button is triggered by Manipulation so tell the button to do nothing.

            ThreadingUtil.ForceOnUI(() =>
            {
                DateTime? moveToDate;
                ProcessDragMoveResult(btn, out moveToDate, deltaPoint);
                if (moveToDate.HasValue && SchedulerInfo.SaveViewMode != CalendarViewType.Cycle)
                {
                    SchedulerInfo.SyncViewsInScheduler((DateTime)moveToDate, CalendarViewType.Day);
                }
                RefreshDisplay();
            });
        }

        /// <summary>
        /// Turns horizontal drag distance into whole days and applies the move by item type.
        /// Example: with 100-pixel cells, 230 pixels rounds to 2 days later and 40 pixels to 0, so
        /// nothing moves; vertical movement is ignored. Calls move only when the new date passes
        /// IsInputBackDate, cycle entries always move, and time-off, medical event and medical
        /// inquiry items stay put.
        /// </summary>
        private void ProcessDragMoveResult(Button btn, out DateTime? moveToDate, Point deltaPoint)
        {
            int offsetCol = (int)Math.Round(deltaPoint.X / AllDayCellWidthFull);
            moveToDate = null;

            if (offsetCol == 0)
            {
                return;
            }

            var item = btn.Tag as VMCalendarItem;

            if (item is not null)
            {
                DateTime currentDate = item.CurrentDate;
                moveToDate = currentDate.AddDays(offsetCol).Date;

                switch (item.ItemType)
                {
                    case EnumCalendarDataType.call2__v:
                        if (!SchedulerViewInfo.IsInputBackDate(moveToDate, btn))
                        {
                            this.MoveCalendarItemCallReport(item, offsetCol, offsetRow: 0, offsetMinutes: 0, btn);
                        }
                        break;

                    case EnumCalendarDataType.call_cycle_entry__v:
                        this.MoveCalendarItemCallCycle(item, offsetCol, offsetRow: 0, offsetMinutes: 0, btn);
                        break;

                    case EnumCalendarDataType.time_off_territory__v:
                    case EnumCalendarDataType.medical_event__v:
                    case EnumCalendarDataType.medical_inquiry__v:
                        //do nothing                 
                        break;
                }
            }
        }

        /// <summary>
        /// Raises the button above the others and limits the drag to the all-day area calculated at
        /// this moment.
        /// </summary>
        private void allDayItemButton_ManipulationStarted(object sender, ManipulationStartedRoutedEventArgs e)
        {
            var allDayItemButton = sender as Button;
            if (allDayItemButton is null)
            {
                return;
            }
            // the button tag is the callitem...
            Canvas.SetZIndex(allDayItemButton, 999);

            // only applicable for All Day events. (not weekView
            Rect allowedRect = CalculateAllDaysAreaAllowedToDrag();

            _dragRestriction = new DragWithinArea(allDayItemButton, allowedRect);
        }

        /// <summary>
        /// Editing needs update rights on call2__v, an unlocked item, and the selected employee
        /// being the viewed user. Call cycle entries also need update rights on
        /// call_cycle_entry__v.
        /// </summary>
        private bool IsAllowToUpdate(VMCalendarItem item)
        {
            if (!_metadataProvider.CanUpdate("call2__v", true) || item.IsLocked)
            {
                return false;
            }

            VMScheduler vm = base.DataContext as VMScheduler;
            if (vm is not null && vm.LastSelectedEmp.id != vm.ViewUserId)
            {
                return false;
            }

            var isAllowed = true;
            if (item.ItemType == EnumCalendarDataType.call_cycle_entry__v)
            {
                isAllowed = _metadataProvider.CanUpdate("call_cycle_entry__v", true);
            }

            return isAllowed;
        }

        /// <summary>
        /// Moves a call by whole days plus minutes. disAssoc holds what
        /// CallObjectivesNotCompletedExcept returns for the objectives on the old date and the new
        /// date. When it is not empty, the user is asked first, and No only redraws. Header counts
        /// are updated right away, before the dialog is answered.
        /// </summary>
        private void MoveCalendarItemCallReport(VMCalendarItem item, int offsetCol, int offsetRow, int offsetMinutes, UIElement button)
        {
            DateTime? dtVal = GetConcreteDateTime(item.CallData);
            if (dtVal == null)
            {
                return;
            }

            DateTime curDate = item.CurrentDate;
            DateTime dtTime = ((DateTime)dtVal).AddDays(offsetCol);
            var dtNew = dtTime.AddMinutes(offsetMinutes);
            var old = CallObjectiveUtils.CallObjectivesWithinDateRange(item.CallData, curDate, eObjectState.eObjStateNone);
            var newx = CallObjectiveUtils.CallObjectivesWithinDateRange(item.CallData, dtNew, eObjectState.eObjStateNone);
            var disAssoc = CallObjectiveUtils.CallObjectivesNotCompletedExcept(old, newx);

            if (disAssoc.Count > 0)
            {
                string message = "Selected Call Objectives will be removed from this Call Report.  Would you like to continue?";

                new TortenexWarningYesNo(
                    msg: MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ALERT_TO_REMOVE_CALLOBJECTIVE, MessageCatalogConstants.MSG_CAT_CALLREPORT, message),
                    action: (obj, arg) =>
                        {
                            this.MoveCallReportItem(item, offsetCol, offsetRow, offsetMinutes, disAssoc);
                            RefreshDisplay();
                        },
                    noAction: (obj, arg) =>
                        {
                            RefreshDisplay();
                        }
                ).Show(button);
            }
            else
            {
                this.MoveCallReportItem(item, offsetCol, offsetRow, offsetMinutes, disAssoc);
                RefreshDisplay();
            }
            this.UpdateCalendarLabels();
        }

        /// <summary>
        /// Moves a cycle entry in the loaded rows only, from its StartTime to its cycle date
        /// (relative to BaseCycleDate) plus the offset.
        /// </summary>
        private void MoveCalendarItemCallCycle(VMCalendarItem item, int offsetCol, int offsetRow, int offsetMinutes, UIElement button)
        {
            DateTime curDate = item.StartTime;
            var dtDate = item.CallCycleData.GetCycleDate(SchedulerInfo.BaseCycleDate);
            DateTime dtTime = dtDate.AddDays(offsetCol);
            var dtNew = dtTime.AddMinutes(offsetMinutes);

            this.MoveCalendarItem(curDate, dtNew, item);
        }

        /// <summary>
        /// Saves a moved call. The objectives in disAssoc are detached first, while the call still
        /// has its old values. Then CurrentDate, StartTime and both call date fields shift
        /// together, the conflict flag is recomputed, only the two date fields are saved, attendee
        /// calls get the new date and an auto send is triggered. The loaded rows are updated last.
        /// </summary>
        private void MoveCallReportItem(VMCalendarItem item, int offsetCol, int offsetRow, int offsetMinutes, List<MCallObjective> disAssoc)
        {
            DateTime? dtVal = GetConcreteDateTime(item.CallData);
            if (dtVal == null)
            {
                return;
            }

            // order is important. We need to disassociate based on old values,
            // then update the values and setup and save to get an updated list of added associations..

            // Disassociate the old ones.
            CallObjectiveUtils.DisassociateCallObjectives(disAssoc);

            DateTime curDate = item.CurrentDate;

            DateTime dtTime = ((DateTime)dtVal).AddDays(offsetCol);
            var dtNew = dtTime.AddMinutes(offsetMinutes);
            // need to handle changes to:
            // MCall.StartTime - VMCalendarItem.StartTime
            // item.CurrentDate
            item.CurrentDate = item.CurrentDate.AddDays(offsetCol);
            item.CallData.call_datetime__v = dtNew;
            item.CallData.call_date__v = dtNew.Date;
            item.StartTime = item.StartTime.AddDays(offsetCol).AddMinutes(offsetMinutes);
            item.CallData.IsChanged_vod = true;
            item.HasCallConflict = MCallPlanning.getConflictedCallsForAccount(item.CallData.account__v, dtNew.ToString("yyyy-MM-dd"), item.CallData.id);

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "call2__v";
            ds.SelectFields = new HashSet<string>()
            {
                "call_datetime__v",
                "call_date__v"
            };

            ds.Save(item.CallData, null);

            // Attendee call updates built for the new date are saved in a second batch, only when
            // there are any.
            List<SObject> updatedAttendeeCalls = MyScheduleCallFunc.BuildAttendeeCallDateUpdates(item, dtNew);
            if (updatedAttendeeCalls.Count > 0)
            {
                ds.Save(updatedAttendeeCalls, null);
            }

            RealTimeSyncUtils.TriggerAutoSend();
            // Uses curDate, captured before CurrentDate was shifted, to find the old row.
            this.MoveCalendarItem(curDate, item.CurrentDate, item);
        }

        /// <summary>
        /// call_datetime__v wins over call_date__v; the result is null when neither is set or call
        /// is null.
        /// </summary>
        private DateTime? GetConcreteDateTime(MCall call)
        {
            if(call != null)
            {
                var d = call.call_datetime__v;
                if (d != null) {
                    return (DateTime)call.call_datetime__v;
                }

                d = call.call_date__v;
                if (d != null) {
                    return (DateTime)call.call_date__v;
                }
            }

            return null;
        }

        /// <summary>
        /// The first size change (previous size 0) is skipped. Later resizes redraw, because cell
        /// widths come from ActualWidth.
        /// </summary>
        private async void MyWeekView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.PreviousSize.Height > 0 && e.PreviousSize.Width > 0)
            {
                await SmoothRefreshDisplayAsync();
            }
        }
    }
}
