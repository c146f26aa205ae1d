/*
 * Shows a twelve-week call cycle one week at a time and lets the user edit its entries. The data
 * context supplies a cycle view model and its scheduler; the scheduler's cycle items are grouped
 * into 84 day buckets, and seven day columns are bound to the week that starts at DateStart. Week
 * changes go through GoToDate or the flip view into SetCycleWeekSelection, which sets the date
 * range and calls ReloadData. ReloadData rebuilds the buckets, updates the labels and redraws the
 * columns. Moves, resizes, title edits, deletes and copies save through the data service, trigger
 * an auto send and then reload.
 */
using Metadata.SeltaVo.Metadata.Utilities;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.MySchedule;
using Swift = global::System;
using Windows.Foundation;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class CycleView:UserControl, IWeekView, ISchedulerView
    {
        /// <summary>
        /// Scheduler view model taken from VM when the data context changes; its CopyToCallCycle
        /// event is hooked to OnCopyToCallCycle.
        /// </summary>
        VMScheduler _vmScheduler;
        /// <summary>
        /// Set to the flip view's first item on each data context change and compared against in
        /// GetCurrentValidTemplateIndex.
        /// </summary>
        FlipViewItem validFlipViewItem;

        readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        IAutoSyncMergeManager _autoSyncMergeManager;
        /// <summary>
        /// Set when an auto-sync merge touches call_cycle_entry__v, so the next ReloadData reloads
        /// the scheduler items even when clearCache is false.
        /// </summary>
        bool _isAutoSyncDataRefreshNeeded = false;
        /// <summary>
        /// Flyout opened through ISchedulerView.ShowPopup; cleared when that flyout closes or
        /// HidePopup runs.
        /// </summary>
        Flyout _flyout;
        public VMCycleView VM { get; private set; }
        #region Local Variables
        private const double AllDayCanvasTopMargin = 20d;
        private const double AllDayCanvasBottomMargin = 20d;
        private const double AllDayItemMargin = 0d;

        /// <summary>
        /// Number of visible day columns, used to divide the all-day canvas width.
        /// </summary>
        private int NumWeekCalendarDays
        {
            get
            {
                return SchedulerInfo.EnabledWeekend ? 7 : 5;
            }
        }
        /// <summary>
        /// First listUIControls index to draw: 0 with weekends on, otherwise the locale's first
        /// weekday offset.
        /// </summary>
        private int ColIndBegin
        {
            get
            {
                if (SchedulerInfo.EnabledWeekend)
                    return 0;
                else
                    return LocalizationUtils.LocaleFirstWeekdayOffset();
            }
        }
        /// <summary>
        /// Last listUIControls index to draw, inclusive: 6 with weekends on, otherwise the locale's
        /// last weekday offset.
        /// </summary>
        private int ColIndEnd
        {
            get
            {
                if (SchedulerInfo.EnabledWeekend)
                    return 6;
                else
                    return LocalizationUtils.LocaleLastWeekdayOffset();
            }
        }

        private double AllDayCanvasWidth
        {
            get
            {
                return allDayCanvas.ActualWidth;
            }
        }

        private double AllDayCanvasHeight
        {
            get
            {
                return allDayCanvas.ActualHeight;
            }
        }

        /// <summary>
        /// Width of one visible day on the all-day canvas; for example a 700-pixel canvas gives 100
        /// with seven days and 140 with five.
        /// </summary>
        private double AllDayCellWidthFull
        {
            get
            {
                return AllDayCanvasWidth / NumWeekCalendarDays;
            }
        }

        private double AllDayCellWidth
        {
            get
            {
                return AllDayCellWidthFull - AllDayItemMargin;
            }
        }

        private double AllDayCellHeight
        {
            get
            {
                return 40d;
            }
        }

        public Canvas ProxyWeekCanvas
        {
            get
            {
                return weekCanvas;
            }
        }

        /// <summary>
        /// First day of the shown week; SetDateRange keeps it on a week start inside the cycle, and
        /// SchedulerInfo.CycleViewDate mirrors it.
        /// </summary>
        DateTime DateStart = SchedulerInfo.BaseCycleDate;
        DateTime DateEnd = SchedulerInfo.BaseCycleDate;
        DateTime selectedDateTime = DateTime.Today;
        /// <summary>
        /// Day buckets for the whole cycle, 84 entries from BaseCycleDate, rebuilt by InitData; set
        /// to null on unload and recreated on load.
        /// </summary>
        ObservableCollection<DayViewData> data = new ObservableCollection<DayViewData>();

        /// <summary>
        /// One entry per weekday offset 0 to 6 in InitializeCalendar order, so an index here is
        /// also a day offset from DateStart.
        /// </summary>
        List<WeekViewUIControls> listUIControls = new List<WeekViewUIControls>();

        List<IDisposable> _rxDisposables = new List<IDisposable>();

        bool controlLoaded;
        /// <summary>
        /// Occupancy grid for all-day rows, seven day columns by six rows, reset at the start of
        /// each CalculateAllDayLayout.
        /// </summary>
        bool[,] allDayCellsFilled;

        /// <summary>
        /// One shared flyout reused for every cycle title edit popup.
        /// </summary>
        Flyout myFlyout2 = ViewUtils.GetTortenexFlyout();

        #endregion

        public CycleView()
        {
            InitializeComponent();
        }

        #region Control Events

        /// <summary>
        /// All-day buttons placed by the last CalculateAllDayLayout, in placement order.
        /// </summary>
        List<AllDayItemHolder> listHandledItems = new List<AllDayItemHolder>();

        SeltaVo.Model.MySchedule.CallCycleModel _targetCallCycle;
        List<VMCalendarItem> _weekViewData;
        DispatcherTimer _copyTimer;
        GenProgress _cProgress;

        /// <summary>
        /// Starts a copy of the scheduler's current week into the given cycle week. Nothing happens
        /// when that week has no calls. If the target week already has calls, the user confirms
        /// first; otherwise the copy starts straight away.
        /// </summary>
        private void OnCopyToCallCycle(SeltaVo.Model.MySchedule.CallCycleModel callCycle)
        {
            _targetCallCycle = callCycle;
            _weekViewData = _vmScheduler.GetWeekViewDataForCopying();

            if (_weekViewData.Count > 0)
            {
                if (callCycle.CallCount > 0)
                {
                    string message = SchedulerInfo.LABEL_CONFIRM_COPY_TO_CYCLE;
                    try
                    {
                        // Fills the label with the one-based cycle week number, its current call
                        // count and the number of calls to copy; if formatting throws, the
                        // unformatted label is shown.
                        message = String.Format(SchedulerInfo.LABEL_CONFIRM_COPY_TO_CYCLE, callCycle.Index + 1, callCycle.CallCount, _weekViewData.Count);
                    }
                    catch (Exception)
                    {
                    }

                    new TortenexWarningOKCancel(message, processOkAction).Show();
                }
                else
                {
                    processOkAction(null, new RoutedEventArgs());
                }
            }
        }

        /// <summary>
        /// Shows a progress bar and defers the copy to a one-second DispatcherTimer, so the copy
        /// runs on the UI thread at the first tick.
        /// </summary>
        private void processOkAction(object sender, RoutedEventArgs e)
        {
            _cProgress = GenProgress.ShowProgress(SchedulerInfo.LABEL_ADDING_DATA_PLEASE_WAIT);
            _copyTimer = new DispatcherTimer();
            _copyTimer.Tick += new EventHandler<object>(OnCopyTimer_Tick);
            _copyTimer.Interval = new TimeSpan(0, 0, 0, 1);
            _copyTimer.Start();
        }

        private void OnCopyTimer_Tick(object sender, object e)
        {
            // The timer is stopped before the copy so it fires only once; the progress bar is
            // closed before the copy starts.
            _copyTimer.Stop();
            _cProgress.CloseProgressBar();

            CopyWeekCallsToCycle();
        }

        /// <summary>
        /// Maps each call of the source week onto the same weekday of the target cycle week. Calls
        /// whose reference account is missing or flagged DoNotCall are skipped. Each entry is saved
        /// without its own auto send, and one send follows the loop.
        /// </summary>
        private void CopyWeekCallsToCycle()
        {
            DateTime dtFirst = LocalizationUtils.LocaleGetFirstDayOfWeekDate(_weekViewData[0].CurrentDate).Date;
            DateTime dtInitial = SchedulerInfo.BaseCycleDate.AddDays(_targetCallCycle.Index * 7).Date;

            foreach (VMCalendarItem weekItem in _weekViewData)
            {
                DateTime curDate = weekItem.CurrentDate.Date;
                // Offset in days from the start of the source week; for example, a Wednesday call
                // in a week starting Monday gives 2, so it lands on the target week start plus two
                // days.
                int curDiff = (int)curDate.Subtract(dtFirst).TotalDays;
                DateTime targetDate = dtInitial.AddDays(curDiff);
                int minute = weekItem.StartTime.Minute;
                // Start time is rounded down to the half hour: 9:47 becomes 9:30 and 9:15 becomes
                // 9:00.
                targetDate = new DateTime(targetDate.Year, targetDate.Month, targetDate.Day, weekItem.StartTime.Hour, minute - (minute % 30), 0);

                if (weekItem.CallReferenceAccount != null && !weekItem.CallReferenceAccount.DoNotCall())
                {
                    AddNewCycleData(weekItem.CallData.account__v, targetDate, weekItem.Duration, weekItem.CallData.child_account_id__v, false);
                }
            }

            RealTimeSyncUtils.TriggerAutoSend();
            ReloadData(true);
            // Moves the view to the target cycle week so the copied calls are shown.
            GoToDate(dtInitial);
        }

        /// <summary>
        /// Follows the cycle picker. The week is changed only when the selected index differs from
        /// the shown week, so a change that came from the flip view, which already moved DateStart,
        /// causes no second reload.
        /// </summary>
        private void OnVMCycleView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedCallCycle")
            {
                if (SchedulerInfo.GetCycleWeekIndex(DateStart) != VM.SelectedCallCycleIndex)
                {
                    SetCycleWeekSelection(VM.SelectedCallCycleIndex);
                }
            }
        }

        public void OnClose()
        {
            // Turns cycle visibility off both in the shared SchedulerInfo state and on the
            // scheduler view model.
            SchedulerInfo.IsCallCyclesVisible = false;
            _vmScheduler.IsCallCyclesVisible = false;
        }

        #endregion

        /// <summary>
        /// Sets DateStart to the clamped week start and DateEnd six days later, and stores
        /// DateStart as SchedulerInfo.CycleViewDate so a later data context change reopens the same
        /// week.
        /// </summary>
        private void SetDateRange(DateTime date)
        {
            date = CheckValidCycleStartDate(date);

            DateStart = LocalizationUtils.LocaleGetFirstDayOfWeekDate(date);
            DateEnd = DateStart.AddDays(6);
            SchedulerInfo.CycleViewDate = DateStart;
        }

        /// <summary>
        /// Moves the date to its locale week start and clamps it between BaseCycleDate and 83 days
        /// after it, the last day of the 84-day cycle; SetDateRange then takes the week start of
        /// the result again.
        /// </summary>
        private DateTime CheckValidCycleStartDate(DateTime date)
        {
            date = LocalizationUtils.LocaleGetFirstDayOfWeekDate(date);

            if (date < SchedulerInfo.BaseCycleDate)
                date = SchedulerInfo.BaseCycleDate;
            else if (date > SchedulerInfo.BaseCycleDate.AddDays(83))
                date = SchedulerInfo.BaseCycleDate.AddDays(83);

            return date;
        }

        #region Standard Calendar Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters here: controlLoaded must be true before ReloadData, because ReloadData
            // returns early while it is false.
            VM.PropertyChanged += new PropertyChangedEventHandler(OnVMCycleView_PropertyChanged);

            // data is set to null on unload, so a control that is loaded again needs a new
            // collection.
            if (data == null)
            {
                data = new ObservableCollection<DayViewData>();
            }

            InitializeCalendar();
            controlLoaded = true;

            ReloadData(true);

            _autoSyncMergeManager = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            if (_autoSyncMergeManager != null)
            {
                _autoSyncMergeManager.OnDataMergeOccurred += OnDataMergeOccurred;
            }

            // Reloads whenever Visibility changes, on the main thread; ReloadData itself returns
            // early while collapsed. The subscription is disposed on unload.
            AddRxDisposable(this.WhenAnyValue(x => x.Visibility)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    ReloadData(true);
                }));
        }

        /// <summary>
        /// Only merges that include call_cycle_entry__v mark the data stale; nothing reloads until
        /// ReloadData is called next.
        /// </summary>
        private void OnDataMergeOccurred(HashSet<string> mergedObjectTypes)
        {
            if (mergedObjectTypes.Contains("call_cycle_entry__v"))
            {
                _isAutoSyncDataRefreshNeeded = true;
            }
        }
        #endregion

        #region Refresh Data

        /// <summary>
        /// Does nothing until the control has loaded or while it is collapsed. Items are reloaded
        /// from the scheduler only when clearCache is set or a merge flagged them. The day buckets
        /// are rebuilt, and the redraw is started without being awaited, so it finishes after this
        /// method returns.
        /// </summary>
        public void ReloadData(bool clearCache = false, DateTime? startDate = null, DateTime? endDate = null)
        {
            if (!controlLoaded || Visibility == Visibility.Collapsed)
            {
                return;
            }

            if (clearCache || _isAutoSyncDataRefreshNeeded)
            {
                _vmScheduler.LoadCalendarItems(true);
                _isAutoSyncDataRefreshNeeded = false;
            }

            InitData();

            _ = SmoothRefreshDisplayAsync();


        }
        #endregion

        #region Initialize and Layout

        /// <summary>
        /// Binds each weekday offset to its controls. Week grid and day-of-week header columns are
        /// shifted by one, so day i uses column i+1, while the all-day grid uses column i. Panel
        /// lookups elsewhere depend on these column numbers.
        /// </summary>
        private void InitializeCalendar()
        {
            listUIControls.Clear();
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(0), weekDay0, WeekGrid.ColumnDefinitions[1], gridDOW.ColumnDefinitions[1], gridAllDay.ColumnDefinitions[0], panelAllDay0, labelTitle0, imageEdit0, panelDelete0));
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(1), weekDay1, WeekGrid.ColumnDefinitions[2], gridDOW.ColumnDefinitions[2], gridAllDay.ColumnDefinitions[1], panelAllDay1, labelTitle1, imageEdit1, panelDelete1));
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(2), weekDay2, WeekGrid.ColumnDefinitions[3], gridDOW.ColumnDefinitions[3], gridAllDay.ColumnDefinitions[2], panelAllDay2, labelTitle2, imageEdit2, panelDelete2));
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(3), weekDay3, WeekGrid.ColumnDefinitions[4], gridDOW.ColumnDefinitions[4], gridAllDay.ColumnDefinitions[3], panelAllDay3, labelTitle3, imageEdit3, panelDelete3));
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(4), weekDay4, WeekGrid.ColumnDefinitions[5], gridDOW.ColumnDefinitions[5], gridAllDay.ColumnDefinitions[4], panelAllDay4, labelTitle4, imageEdit4, panelDelete4));
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(5), weekDay5, WeekGrid.ColumnDefinitions[6], gridDOW.ColumnDefinitions[6], gridAllDay.ColumnDefinitions[5], panelAllDay5, labelTitle5, imageEdit5, panelDelete5));
            listUIControls.Add(new WeekViewUIControls(LocalizationUtils.LocaleIsWeekend(6), weekDay6, WeekGrid.ColumnDefinitions[7], gridDOW.ColumnDefinitions[7], gridAllDay.ColumnDefinitions[6], panelAllDay6, labelTitle6, imageEdit6, panelDelete6));
        }

        public void ShowBestTimes(string bestTimeString)
        {
            // Not relevant for Cycles
        }

        public void HideBestTimes()
        {
            // Not relevant for Cycles
        }

        /// <summary>
        /// Only columns flagged as weekend by the locale change: with weekends on they get a
        /// one-star width and become visible, otherwise a zero-pixel width and collapsed. Swift is
        /// an alias for System here.
        /// </summary>
        public void UpdateWeekendUI()
        {
            // Get the stored weekend visibility from the settings
            // Apply the visibility change to the week and all day panels for Sat/Sun
            // Apply a column definition width to the Week, DayOfWeek, and AllDay headers for Sat/Sun
            foreach (WeekViewUIControls item in listUIControls)
            {
                if (item.isWeekend)
                {
                    Swift.Tuple<GridLength, Visibility> widthVisibility;

                    if (SchedulerInfo.EnabledWeekend)
                    {
                        widthVisibility =
                            new Swift.Tuple<GridLength, Visibility>(new GridLength(1, GridUnitType.Star),
                                Visibility.Visible);
                    }
                    else
                    {
                        widthVisibility =
                            new Swift.Tuple<GridLength, Visibility>(new GridLength(0, GridUnitType.Pixel),
                                Visibility.Collapsed);
                    }

                    item.uiWeekDay.Visibility = widthVisibility.Item2;
                    item.uiColumnDefAllDay.Width = widthVisibility.Item1;
                    item.uiColumnDefDay.Width = widthVisibility.Item1;
                    item.uiColumnDefDOW.Width = widthVisibility.Item1;
                }
            }
        }

        /// <summary>
        /// Label text is the abbreviated day name followed by the day's item count in parentheses.
        /// </summary>
        private void UpdateCalendarLabelAttributes(TextBlock textBlock, Panel panel, DateTime date)
        {
            textBlock.Text = LocalizationUtils.DateToString(date, "ddd") +
                String.Format(" ({0})", GetCallCountForDate(date));
        }

        /// <summary>
        /// Counts the items in the day's bucket; gives 0 when the date is outside the cycle or the
        /// bucket has no item list.
        /// </summary>
        private int GetCallCountForDate(DateTime date)
        {
            DayViewData itemData = DayViewData.FindByDate(data, date);
            int count = 0;

            if (itemData != null)
            {
                if (itemData.DayData != null)
                {
                    foreach (VMCalendarItem item in itemData.DayData)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Sets the page title from DateStart and the seven header labels from DateStart to
        /// DateStart plus six. It then passes each column a flag that is true when the viewed user
        /// record equals LastSelectedEmp, and copies the resolved title into columns that have
        /// data.
        /// </summary>
        public void UpdateCalendarLabels()
        {
            SetPageTitle(null);

            UpdateCalendarLabelAttributes(labelDOW0, dowPanel0, DateStart.AddDays(0));
            UpdateCalendarLabelAttributes(labelDOW1, dowPanel1, DateStart.AddDays(1));
            UpdateCalendarLabelAttributes(labelDOW2, dowPanel2, DateStart.AddDays(2));
            UpdateCalendarLabelAttributes(labelDOW3, dowPanel3, DateStart.AddDays(3));
            UpdateCalendarLabelAttributes(labelDOW4, dowPanel4, DateStart.AddDays(4));
            UpdateCalendarLabelAttributes(labelDOW5, dowPanel5, DateStart.AddDays(5));
            UpdateCalendarLabelAttributes(labelDOW6, dowPanel6, DateStart.AddDays(6));

            foreach (WeekViewUIControls uiControl in listUIControls)
            {
                var userData =
                    DataServiceUtils.GetObjectFromId("user__sys", _vmScheduler.ViewUserId, null);
                bool readOnly = userData.Equals(_vmScheduler.LastSelectedEmp);
                uiControl.UpdateCycleHeaderVisibility(readOnly);
                if (uiControl.HasData)
                    uiControl.uiCycleTitle.Text = uiControl.uiWeekDay.Data.CycleHeaderResolved;
            }
        }

        /// <summary>
        /// Returns the area where items may be dragged: right of the time slot column and below the
        /// header, down to the bottom of the week grid, inset by one pixel. For example, a header
        /// from x 0 to 800 ending at y 100, a 60-wide slot column and a grid bottom at 700 give a
        /// rect at (60, 101) sized 739 by 599.
        /// </summary>
        public Rect CalculateAreaAllowedToDrag()
        {
            double draggableMargin = 1d;
            Rect rectColTimeSlot = CycleTimeSlotColumn.GetElementRect();
            Rect rectHeader = CycleHeaderSectionBorder.GetElementRect();
            Rect rectWeekView = WeekViewGridMain.GetElementRect();

            double width = rectHeader.Width - rectColTimeSlot.Width;
            double height = rectWeekView.Bottom - rectHeader.Bottom;
            return new Rect(rectHeader.Left + rectColTimeSlot.Width, rectHeader.Bottom + draggableMargin, width - draggableMargin, height - draggableMargin);
        }

        /// <summary>
        /// A null or empty title falls back to the cycle week title of DateStart.
        /// </summary>
        private void SetPageTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                pageTitle.Text = SchedulerInfo.GetCycleWeekTitle(DateStart);
            }
            else
            {
                pageTitle.Text = title;
            }
        }

        #endregion

        /// <summary>
        /// Builds one bucket per cycle day, attaches each scheduler cycle item to the bucket of its
        /// date and binds the seven columns to DateStart onward. Items dated outside the 84 days
        /// are left out. When the scheduler is not set yet the buckets are kept as they are, but
        /// the labels are still updated.
        /// </summary>
        private void InitData()
        {
            if (_vmScheduler != null)
            {
                data.Clear();

                DateTime curDate = SchedulerInfo.BaseCycleDate;
                DateTime maxDate = SchedulerInfo.BaseCycleDate.AddDays(84);

                while (curDate < maxDate)
                {
                    data.Add(new DayViewData(curDate));
                    curDate = curDate.AddDays(1);
                }

                DayViewData itemData = null;

                foreach (VMCalendarItem item in _vmScheduler.DataCycle)
                {
                    itemData = DayViewData.FindByDate(data, item.CurrentDate.Date);

                    if (itemData != null)
                    {
                        // add the item to the list itself by reference
                        itemData.DayData.Add(item);
                    }
                }

                DateTime dayOfWeek = DateStart;

                foreach (WeekViewUIControls uiControl in listUIControls)
                {
                    DayViewData viewData = DayViewData.FindByDate(data, dayOfWeek);

                    // A date outside the cycle gets an empty bucket that is not added to data.
                    uiControl.uiWeekDay.Data = viewData == null ? new DayViewData(dayOfWeek) : viewData;
                    uiControl.uiWeekDay.Date = dayOfWeek;
                    uiControl.uiWeekDay.Data.UpdateCycleHeader();

                    dayOfWeek = dayOfWeek.AddDays(1d);
                }
            }

            UpdateCalendarLabels();
        }

        #region Data Layer Interface Methods

        /// <summary>
        /// Deletes through the scheduler and reloads with the cached items, without clearing the
        /// cache.
        /// </summary>
        public void DeleteCalendarItem(VMCalendarItem item)
        {
            _vmScheduler.Delete(item);
            ReloadData();
        }

        #endregion


        #region UI Layer Interface Methods

        /// <summary>
        /// Moves an entry to the drop time, rounded down to the half hour; for example 10:47
        /// becomes 10:30. Day of week, start time, end time and the change flag are updated on the
        /// entry, the target day's title is taken when the day is in the cycle, and only those
        /// fields are saved.
        /// </summary>
        public void MoveCalendarItem(DateTime oldDate, DateTime newDate, VMCalendarItem item)
        {
            DateTime movedDate = newDate.AddMinutes((-1) * (newDate.Minute % 30));
            item.CurrentDate = movedDate;
            item.CallCycleData.day_of_week__v = DateTimeMetadataTranslator.ConvertDayOfWeekToPicklistEntry(movedDate.DayOfWeek);
            item.CallCycleData.start_time__v = DateTimeMetadataTranslator.ConvertTimeToPicklistEntry(movedDate);
            item.StartTime = movedDate;
            // The end time is derived again from the stored duration, so the entry keeps its
            // length after the move.
            item.EndTime = item.CallCycleData.ApplyDuration(item.StartTime);
            item.CallCycleData.IsChanged_vod = true;

            DayViewData itemData = DayViewData.FindByDate(data, movedDate);

            if (itemData != null)
            {
                item.CallCycleData.day_title__v = itemData.CycleHeader;
            }

            IDataService mService = DataServiceFactory.GetInstance();
            mService.ObjectName = "call_cycle_entry__v";
            mService.SelectFields = new HashSet<String> { "day_of_week__v", "start_time__v", "IsChanged_vod", "day_title__v" };

            mService.Save(item.CallCycleData);

            RealTimeSyncUtils.TriggerAutoSend();
            ReloadData();
        }

        /// <summary>
        /// Stores the new duration on both the view item and the entry, derives the end time from
        /// the unchanged start time, then saves and auto-sends.
        /// </summary>
        public void ResizeCalendarItem(VMCalendarItem item, int newDuration)
        {
            item.Duration = newDuration;
            item.CallCycleData.duration__v = newDuration;
            item.EndTime = item.CallCycleData.ApplyDuration(item.StartTime);
            item.CallCycleData.IsChanged_vod = true;

            IDataService mService = DataServiceFactory.GetInstance();
            mService.ObjectName = "call_cycle_entry__v";
            // Only duration__v and IsChanged_vod are listed, so other columns of the entry are
            // left untouched by the save.
            mService.SelectFields = new HashSet<String>() { "duration__v", "IsChanged_vod" };

            mService.Save(item.CallCycleData);

            RealTimeSyncUtils.TriggerAutoSend();
            ReloadData();
        }


        /// <summary>
        /// The interface version completes with false at once and changes nothing; deletes in this
        /// view go through DeleteCalendarItem and the popup handlers.
        /// </summary>
        Task<bool> ISchedulerView.DeleteCalendarItemAsync(VMCalendarItem calendarItem)
        {
            return Task.FromResult(false);
        }


        /// <summary>
        /// Empties both canvases before the delay, so stale items disappear at once; only the day
        /// columns are redrawn afterwards.
        /// </summary>
        private async Task SmoothRefreshDisplayAsync()
        {
            this.weekCanvas.Children.Clear();
            this.allDayCanvas.Children.Clear();

            // Give the layout pass time to finish before the canvas is measured.
            await Task.Delay(30);

            RefreshDisplay();
        }

        /// <summary>
        /// Redraws the visible day columns. The weekend layout is applied even when the view is
        /// collapsed or has no scheduler. The forceRefresh argument is not read here.
        /// </summary>
        public void RefreshDisplay(bool forceRefresh = false)
        {
            UpdateWeekendUI();

            if (_vmScheduler == null || Visibility == Visibility.Collapsed)
            {
                return;
            }
            
            int colIndBegin = ColIndBegin;
            int colIndEnd = ColIndEnd;

            this.weekCanvas.Children.Clear();

            // The event is never set, so WaitOne returns after its 100 ms timeout, pausing the
            // calling thread before the columns are drawn.
            ManualResetEvent mEvent = new ManualResetEvent(false);
            mEvent.WaitOne(100);

            int ind = 0;

            // ind counts visible columns from 0. For example, if the begin and end offsets are 1
            // and 5, columns 1 to 5 are drawn as positions 0 to 4.
            for(int i = colIndBegin; i <= colIndEnd; i++)
            {
                listUIControls[i].uiWeekDay.RefreshDisplay(ind);
                listUIControls[i].uiWeekDay.WeekCanvas.UpdateLayout();

                // A column still showing the add-label prompt is blanked when the viewed user
                // record does not equal LastSelectedEmp.
                if (listUIControls[i].uiCycleTitle.Text.Equals(SchedulerInfo.LABEL_AddLabel) &&
                        !DataServiceUtils.GetObjectFromId("user__sys", _vmScheduler.ViewUserId, null).Equals(_vmScheduler.LastSelectedEmp))
                {
                    listUIControls[i].uiCycleTitle.Text = "";
                }
                ind++;
            }
        }

        /// <summary>
        /// Lays out the all-day buttons and sizes the strip. At most five rows are visible and the
        /// inner grid holds all rows, so the scroll viewer scrolls when there are more; for example
        /// six rows give a 240-pixel viewer over a 280-pixel grid.
        /// </summary>
        private void RefreshAllDayDisplay()
        {
            if (_vmScheduler == null)
            {
                return;
            }

            CalculateAllDayLayout();

            int maxRows = CalculateMaxAllDayRows();

            int maxVisRows = maxRows > 5 ? 5 : maxRows;
            this.allDayScrollViewer.Height = (maxVisRows * AllDayCellHeight) + AllDayCanvasTopMargin + AllDayCanvasBottomMargin;
            this.gridAllDay.Height = (maxRows * AllDayCellHeight) + AllDayCanvasTopMargin + AllDayCanvasBottomMargin;

            this.allDayCanvas.Children.Clear();

            foreach (AllDayItemHolder holder in listHandledItems)
            {
                this.allDayCanvas.Children.Add(holder.GetItem());
            }

            this.allDayCanvas.VerticalAlignment = VerticalAlignment.Stretch;
            this.allDayCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;

            this.allDayScrollViewer.UpdateLayout();
        }

        /// <summary>
        /// True when a placed button already holds a view item whose ItemData equals the given
        /// value, so a multi-day item found under several days is placed only once.
        /// </summary>
        private bool IsItemProcessed(Object item)
        {
            bool processed = false;

            foreach (AllDayItemHolder holder in listHandledItems)
            {
                if (((VMCalendarItem)holder.Item.Tag).ItemData.Equals(item))
                {
                    processed = true;
                    break;
                }
            }

            return processed;
        }

        /// <summary>
        /// Returns the highest row index plus one among placed buttons, or 0 when none are placed.
        /// </summary>
        private int CalculateMaxAllDayRows()
        {
            int maxRows = 0;

            foreach (AllDayItemHolder holder in listHandledItems)
            {
                if (holder.IndexRow + 1 > maxRows)
                {
                    maxRows = holder.IndexRow + 1;
                }
            }

            return maxRows;
        }

        /// <summary>
        /// Places all-day items in two passes over the visible columns. Multi-day items go first,
        /// so they take the lowest free rows; single-day items then fill the gaps. count is the
        /// visible position that sets the left edge, while colInd indexes the controls and the
        /// occupancy grid.
        /// </summary>
        private void CalculateAllDayLayout()
        {
            listHandledItems.Clear();

            allDayCellsFilled = new bool[7, 6];

            int count = 0;
            int colInd = ColIndBegin;
            AllDayItemHolder holder;
            WeekDay weekDay;

            int colIndEnd = ColIndEnd;
            while (colInd <= colIndEnd)
            {
                weekDay = listUIControls[colInd].uiWeekDay;

                if (weekDay.Data != null)
                {
                    foreach (VMCalendarItem item in weekDay.Data.DayData)
                    {
                        /*
                        * This section looks for calendar items that
                        * are all day events and initializes only
                        * those on the proper day they start
                        * 
                        */

                        if (item.AllDay == true)
                        {
                            int daySpan = item.DaySpan;

                            if (daySpan > 1)
                            {
                                if (!IsItemProcessed(item.ItemData))
                                {
                                    // Calendar item still shows to week limits
                                    daySpan = item.DaySpanFromCurrentDate;

                                    holder = GetAllDayItem(item);
                                    holder.IndexColumn = colInd;
                                    holder.IndexRow = GetSetIndexRow(colInd, daySpan);
                                    holder.SpanColumn = daySpan;

                                    Canvas.SetLeft(holder.Item, count * AllDayCellWidthFull);
                                    Canvas.SetTop(holder.Item, (holder.IndexRow * AllDayCellHeight) + AllDayCanvasTopMargin);
                                    holder.Item.Width = (holder.SpanColumn * AllDayCellWidthFull) - AllDayItemMargin;

                                    listHandledItems.Add(holder);
                                }
                            }
                        }
                    }
                }

                count++;
                colInd++;
            }

            count = 0;
            colInd = ColIndBegin;

            while (colInd <= colIndEnd)
            {
                weekDay = listUIControls[colInd].uiWeekDay;

                if (weekDay.Data != null)
                {
                    foreach (VMCalendarItem item in weekDay.Data.DayData)
                    {
                        if (item.AllDay == true)
                        {
                            if (item.DaySpan <= 1)
                            {
                                if (!IsItemProcessed(item.ItemData))
                                {
                                    holder = GetAllDayItem(item);
                                    holder.IndexColumn = colInd;
                                    holder.IndexRow = GetSetIndexRow(colInd, 1);
                                    holder.SpanColumn = 1;

                                    Canvas.SetLeft(holder.Item, count * AllDayCellWidthFull);
                                    Canvas.SetTop(holder.Item, (holder.IndexRow * AllDayCellHeight) + AllDayCanvasTopMargin);
                                    holder.Item.Width = (holder.SpanColumn * AllDayCellWidthFull) - AllDayItemMargin;

                                    listHandledItems.Add(holder);
                                }
                            }
                        }
                    }
                }

                count++;
                colInd++;
            }
        }

        /// <summary>
        /// Returns the first free row of six in the column and marks that row as taken in daySpan
        /// columns, stopping at ColIndEnd. For example, at column 2 with row 0 taken and a span of
        /// 3, it returns 1 and fills cells [2,1], [3,1] and [4,1]. When all six rows are taken it
        /// returns -1 and marks nothing.
        /// </summary>
        private int GetSetIndexRow(int colInd, int daySpan)
        {
            int outVal = -1;

            for (int i = 0; i < 6; i++)
            {
                if (allDayCellsFilled[colInd, i] == false)
                {
                    outVal = i;
                    break;
                }
            }

            if (outVal >= 0)
            {
                for (int i = 0; i < daySpan; i++)
                {
                    int curIndex = colInd + i;

                    if (curIndex > ColIndEnd)
                    {
                        break;
                    }
                    else
                    {
                        allDayCellsFilled[curIndex, outVal] = true;
                    }
                }
            }

            return outVal;
        }

        #endregion

        /// <summary>
        /// The flip view has three items and is reset to the middle one after every move: index 0
        /// means previous week and index 2 means next. The week is clamped to the range 0 to 11, so
        /// pressing next on week 11 stays on week 11. Exceptions are swallowed.
        /// </summary>
        private void myFlipView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (VM == null) return;
            FlipView flipView = sender as FlipView;
            if (flipView != null)
            {
                try
                {
                    var curSelectedInx = SchedulerInfo.GetCycleWeekIndex(DateStart);
                    var newSelectedIndex = curSelectedInx;
                    switch (flipView.SelectedIndex)
                    {
                        // Pressed Previous week button
                        case 0:
                            if (curSelectedInx > 0)
                                newSelectedIndex = curSelectedInx - 1;
                            break;
                        // Pressed Next Week button
                        case 2:
                            if (curSelectedInx < 11)
                                newSelectedIndex = curSelectedInx + 1;
                            break;
                    }
                    GoToDate(SchedulerInfo.BaseCycleDate.AddDays(newSelectedIndex * 7));
                    VM.SelectedCallCycleIndex = newSelectedIndex;
                }
                catch (Exception)
                {
                    
                }
            }
        }

        /// <summary>
        /// Returns the position of validFlipViewItem among the flip view items, or 0 when it is not
        /// found.
        /// </summary>
        private int GetCurrentValidTemplateIndex()
        {
            int foundIndex = 0;

            for (var i = 0; i < myFlipView.Items.Count; i++)
            {
                if (myFlipView.Items[i].Equals(validFlipViewItem))
                {
                    foundIndex = i;
                    break;
                }
            }

            return foundIndex;
        }

        /// <summary>
        /// The selection handler is detached while SelectedIndex is reset to 1, so the reset is not
        /// read as a previous or next press; the finally block attaches it again even if the reload
        /// throws. The reload keeps the cached items.
        /// </summary>
        private void SetCycleWeekSelection(int ind)
        {
            try
            {
                myFlipView.SelectionChanged -= myFlipView_SelectionChanged;
                SetDateRange(SchedulerInfo.BaseCycleDate.AddDays(ind * 7));
                myFlipView.SelectedIndex = 1;
                ReloadData();
            }
            catch (Exception)
            {
                
            }
            finally
            {
                myFlipView.SelectionChanged += myFlipView_SelectionChanged;
            }
        }

        /// <summary>
        /// Converts any date to its cycle week index and shows that week.
        /// </summary>
        public void GoToDate(DateTime date)
        {
            var weekInd = SchedulerInfo.GetCycleWeekIndex(date);
            SetCycleWeekSelection(weekInd);
        }

        private void scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // The time grid starts scrolled 640 pixels down instead of at the top.
            scrollViewer.ScrollToVerticalOffset(640);
        }

        #region All-Day Event Processing

        /// <summary>
        /// The popup opens only after the async validation of the clicked item succeeds; invalid
        /// items do nothing more.
        /// </summary>
        private async void AllDayItem_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            if (btn != null)
            {
                VMCalendarItem item = btn.Tag as VMCalendarItem;

                if (item != null)
                {
                    var isValid = await SchedulerInfo.ValidateCalendarItemAsync(item);

                    if (!isValid)
                    {
                        return;
                    }

                    ShowCalendarPopup(btn);
                }
            }
        }

        /// <summary>
        /// Builds the button for one all-day item, sized to a single cell and carrying the view
        /// item in Tag so that click handling and IsItemProcessed can reach it.
        /// </summary>
        private AllDayItemHolder GetAllDayItem(VMCalendarItem item)
        {
            AllDayItemHolder holder = new AllDayItemHolder();

            Button btn = new Button();
            btn.Tag = item;
            btn.Click += AllDayItem_Click;
            btn.Margin = new Thickness(1);
            btn.BorderThickness = new Thickness(3, 0, 0, 0);
            btn.BorderBrush = Application.Current.Resources["CalendarItemBlueBorder"] as SolidColorBrush;
            btn.Background = Application.Current.Resources["CallCycleBrush"] as SolidColorBrush;
            btn.Foreground = Application.Current.Resources["TextGrey"] as SolidColorBrush;
            btn.Width = AllDayCellWidth;
            btn.Height = AllDayCellHeight;
            btn.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            btn.VerticalContentAlignment = VerticalAlignment.Stretch;

            TextBlock txtBlock = new TextBlock();
            txtBlock.Style = Application.Current.Resources["SFProTextMedium13"] as Style;
            txtBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
            txtBlock.Text = item.Title;
            txtBlock.VerticalAlignment = VerticalAlignment.Top;
            txtBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            txtBlock.Margin = new Thickness(0);

            Grid grid = new Grid();
            // With a conflict, the content grid gets two columns: text and a 20-pixel icon. For
            // example, a 150-pixel cell gives a 115-pixel grid with 95 pixels for the text.
            if (item.HasCallConflict)
            {
                grid.Width = AllDayCellWidth - 35;

                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());

                grid.ColumnDefinitions[0].Width = new GridLength(grid.Width - 20);
                grid.ColumnDefinitions[1].Width = new GridLength(20);

                Image conflictImage = new Image
                {
                    Height = 12,
                    Width = 12,
                    Source = new SvgImageSource { UriSource = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-ios-ico-agenda-call-conflict.svg") },
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                };

                Grid.SetColumn(conflictImage, 1);

                grid.Children.Add(conflictImage);
            }

            // The text block has no column set, so it stays in column 0 next to the icon.
            grid.Children.Add(txtBlock);

            btn.Content = grid;
            holder.Item = btn;

            return holder;
        }

        /// <summary>
        /// Builds a new tailed flyout for each call, attaches it to the button and opens it;
        /// deletes from the popup go back to processPopupDelete.
        /// </summary>
        public void ShowCalendarPopup(Button btn)
        {
            VMCalendarItem item = btn.Tag as VMCalendarItem;

            if (item != null)
            {
                TailContainer tailContainer = new TailContainer() { Radius = 8, TailWidth = 14, TailHeight = 7 };

                TailedFlyout tailFlyout = new TailedFlyout()
                { 
                  Content = tailContainer
                };
                tailContainer.Content = new PopupInfoCallCycle(item, this, btn, tailFlyout, processPopupDelete);
                FlyoutBase.SetAttachedFlyout(btn, tailFlyout);
                FlyoutBase.ShowAttachedFlyout(btn);



            }
        }

        /// <summary>
        /// Ignored unless the sender is the info popup; its item is deleted and the view reloads
        /// with the cached items.
        /// </summary>
        private void processPopupDelete(object sender, RoutedEventArgs e)
        {
            PopupInfoCallCycle popup = sender as PopupInfoCallCycle;

            if (popup == null)
            {
                return;
            }

            VMCalendarItem item = popup.Data;

            _vmScheduler.Delete(item);
            ReloadData();
        }

        /// <summary>
        /// The panel's grid column is used as the weekday index, which works because all-day column
        /// i belongs to day i in InitializeCalendar. The title editor opens only for days that have
        /// items and when the viewed user record equals LastSelectedEmp.
        /// </summary>
        private void AllDayPanel_Tapped(object sender, TappedRoutedEventArgs e)
        {
            Panel panel = sender as Panel;

            if (panel == null)
            {
                return;
            }

            int ind = Grid.GetColumn(panel);

            if (listUIControls[ind].uiWeekDay.Data.DayData.Count > 0 && 
                DataServiceUtils.GetObjectFromId("user__sys", _vmScheduler.ViewUserId, null).Equals(_vmScheduler.LastSelectedEmp))
            {
                myFlyout2.Content = new PopupCycleTitleEdit(listUIControls[ind].uiWeekDay.Data, myFlyout2, processNewCycleTitle);
                FlyoutBase.SetAttachedFlyout(panel, myFlyout2);
                FlyoutBase.ShowAttachedFlyout(panel);
            }
        }

        /// <summary>
        /// Applies a trimmed new title to the day and to each of its entries, saving only the
        /// change flag and the title field for each one. A null current title counts as empty, so
        /// an unchanged or cleared-again title saves nothing. One auto send follows all saves.
        /// </summary>
        private void processNewCycleTitle(object sender, RoutedEventArgs e)
        {
            PopupCycleTitleEdit control = sender as PopupCycleTitleEdit;

            if (control == null)
            {
                return;
            }

            DayViewData data = control.Data;
            String curTitle = data.CycleHeader == null ? "" : data.CycleHeader;
            String newTitle = control.NewCycleTitle.Trim();
            
            if (!newTitle.Equals(curTitle))
            {
                // The column index comes from the bucket's date, not from the tapped panel.
                int ind =  SchedulerInfo.GetCycleWeekDowIndex(data.Date);
                data.CycleHeader = newTitle;
                listUIControls[ind].uiCycleTitle.Text = data.CycleHeaderResolved;

                foreach (VMCalendarItem item in listUIControls[ind].uiWeekDay.Data.DayData)
                {
                    item.CallCycleData.IsChanged_vod = true;
                    item.CallCycleData.day_title__v = newTitle;

                    IDataService mService = DataServiceFactory.GetInstance();
                    mService.ObjectName = "call_cycle_entry__v";
                    mService.SelectFields = new HashSet<String>() { "IsChanged_vod", "day_title__v" };
                    mService.Save(item.CallCycleData);
                }

                RealTimeSyncUtils.TriggerAutoSend();
                ReloadData();
            }
        }

        private int saveDeleteIndex;

        /// <summary>
        /// The panel Tag must parse to a non-negative day index. The index is kept in
        /// saveDeleteIndex because the confirmation callback gets no arguments of its own; the
        /// message shows how many entries the day holds.
        /// </summary>
        private async void btnDelete_Tapped(object sender, TappedRoutedEventArgs e)
        {
            Panel panel = sender as Panel;

            if (panel == null || panel.Tag == null)
            {
                return;
            }

            int ind = 0;

            if (int.TryParse(panel.Tag.ToString(), out ind))
            {
                if (ind >= 0)
                {
                    int count = listUIControls[ind].uiWeekDay.Data.DayData.Count;
                    saveDeleteIndex = ind;

                    await new TortenexWarning(String.Format(SchedulerInfo.LABEL_CYCLE_DELETE_MESSAGE, count), SchedulerInfo.LABEL_OK,
                        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), processDelete)
                        .Show();
                }
            }
        }

        /// <summary>
        /// Deletes every entry of the day chosen in btnDelete_Tapped, then sends once and reloads.
        /// </summary>
        private void processDelete(object sender, RoutedEventArgs e)
        {
            foreach (VMCalendarItem item in listUIControls[saveDeleteIndex].uiWeekDay.Data.DayData)
            {
                _vmScheduler.Delete(item, true, false);
            }

            RealTimeSyncUtils.TriggerAutoSend();
            ReloadData();
        }

        #endregion


        #region Add Cycle Data

        /// <summary>
        /// Creates and saves a new call cycle entry for the given account and date
        /// </summary>
        public void AddNewCycleData(String acctId, DateTime date, int duration = 30, String childAccountId = null, bool triggerAutoSend = true)
        {
            // Dates outside the 84-day cycle have no bucket, and nothing is created for them.
            DayViewData dayCycle = DayViewData.FindByDate(data, date);

            if (dayCycle == null)
            {
                return;
            }

            MCallCycleEntry callCycle =
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                    .CreateInstance(null, "call_cycle_entry__v", null, SeltaVo.Metadata.eObjectState.New)
                    .Model as MCallCycleEntry;

            callCycle.IsNew_vod = true;
            callCycle.name__v = DatabaseNewNameHelpers.getNewName("CCEN");
            callCycle.MayEdit = true;

            // Creator and owner are both set to the current user.
            callCycle.created_by__v = _metadataProvider.GetUserInfo().userId;
            callCycle.ownerid__v = callCycle.created_by__v;
            callCycle.account__v = acctId;
            // duration cannot be less than 30
            callCycle.duration__v = duration < 30 ? 30 : duration;
            callCycle.day_of_week__v = DateTimeMetadataTranslator.ConvertDayOfWeekToPicklistEntry(date.DayOfWeek);
            callCycle.day_title__v = dayCycle.CycleHeader;
            callCycle.week__v = SchedulerInfo.GetCycleWeek(date);
            callCycle.start_time__v = DateTimeMetadataTranslator.ConvertTimeToPicklistEntry(date);

            callCycle.child_account__v = childAccountId;

            IDataService mService = DataServiceFactory.GetInstance();
            mService.ObjectName = "call_cycle_entry__v";
            // Only the fields listed here are part of the save for the new entry.
            mService.SelectFields = new HashSet<String>() { "name__v", "MayEdit", "account__v", "day_title__v", "day_of_week__v", "duration__v", "week__v", "start_time__v", "child_account__v" };

            mService.Save(callCycle);

            // Callers adding many entries pass false and send once afterwards, as
            // CopyWeekCallsToCycle does.
            if (triggerAutoSend)
            {
                RealTimeSyncUtils.TriggerAutoSend();
            }
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Undoes what Loaded and DataContextChanged attached: disposes the Rx subscriptions and
        /// detaches the merge, view model and copy handlers. It also drops the day buckets, which
        /// Loaded recreates if the control is shown again.
        /// </summary>
        private void UserControl_UnLoaded(object sender, RoutedEventArgs e)
        {
            CleanupRxDisposables();

            if (_autoSyncMergeManager != null)
            {
                _autoSyncMergeManager.OnDataMergeOccurred -= OnDataMergeOccurred;
            }

            // Remove all event listeners
            if (VM != null)
            {
                VM.PropertyChanged -= new PropertyChangedEventHandler(OnVMCycleView_PropertyChanged);
            }

            if (_vmScheduler != null)
            {
                _vmScheduler.CopyToCallCycle -= OnCopyToCallCycle;
            }

            if (data != null)
            {
                data.Clear();
                data = null;
            }
        }

        #endregion

        #region ISchedulerView

        /// <summary>
        /// Calls made through ISchedulerView do nothing; the public RefreshDisplay is the one that
        /// draws.
        /// </summary>
        void ISchedulerView.RefreshDisplay(bool forceRefresh)
        {
        }

        /// <summary>
        /// Opens the popup in a new flyout on the target; a null popup is ignored. Only the latest
        /// flyout is kept in _flyout for HidePopup.
        /// </summary>
        void ISchedulerView.ShowPopup(FrameworkElement placementTarget, UserControl popup, FlyoutPlacementMode flyoutPlacementMode)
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
        /// Each flyout unhooks itself on closing, and it clears _flyout only if it is still the
        /// current one, so closing an older flyout does not forget a newer one.
        /// </summary>
        private void FlyoutClosing(FlyoutBase sender, FlyoutBaseClosingEventArgs args)
        {
            sender.Closing -= FlyoutClosing;
            if (ReferenceEquals(_flyout, sender))
            {
                _flyout = null;
            }
        }

        void ISchedulerView.HidePopup()
        {
            _flyout?.Hide();
            _flyout = null;
        }
        #endregion

        #region IRxDispatcher
        private void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }

        private void CleanupRxDisposables()
        {
            _rxDisposables.ForEach(x => x.Dispose());
            _rxDisposables.Clear();
        }
        #endregion

        void CallCycleTitlePanel_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            VM.IsCycleViewSelectionFlyoutVisible = true;
        }

        /// <summary>
        /// Skips the first sizing, when the previous size is zero, and redraws on later resizes.
        /// </summary>
        async void CycleView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.PreviousSize.Height > 0 && e.PreviousSize.Width > 0)
            {
                await SmoothRefreshDisplayAsync();
            }
        }

        /// <summary>
        /// Takes the view model and its scheduler from the new data context. The copy handler is
        /// removed from the previous scheduler before it is added to the new one, so it is never
        /// attached twice. The week is restored from SchedulerInfo.CycleViewDate, and each day
        /// column gets this view as its proxy.
        /// </summary>
        void CycleView_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            VM = this.DataContext as VMCycleView;
            if (VM != null)
            {
                if (_vmScheduler != null)
                {
                    _vmScheduler.CopyToCallCycle -= OnCopyToCallCycle;
                }

                _vmScheduler = VM.VMScheduler;
                _vmScheduler.CopyToCallCycle += OnCopyToCallCycle;

                SetDateRange(SchedulerInfo.CycleViewDate);
                weekDay0.ProxyWeekView = this;
                weekDay1.ProxyWeekView = this;
                weekDay2.ProxyWeekView = this;
                weekDay3.ProxyWeekView = this;
                weekDay4.ProxyWeekView = this;
                weekDay5.ProxyWeekView = this;
                weekDay6.ProxyWeekView = this;
                validFlipViewItem = myFlipView.Items[0] as FlipViewItem;
            }
        }
    }
}
