/*
 * Lays out a month as a fixed 6×7 grid of day cells under a row of weekday headers, filling each
 * cell with calendar items from either a VMScheduler or a VMMultiChannelCalendar data context. On
 * load the grid is built once, or its drop handlers are registered again, and then the bound view
 * model is reloaded. ReloadData loads items when asked or when an auto-sync merge has flagged it,
 * then runs RefreshVisuals for row heights, headers and cell dates, InitData to place items into
 * cells by date, and RefreshDisplay to redraw every cell. A sidebar item dropped on a cell turns
 * the cell's index into a day offset from SchedulerInfo.MonthViewDateStart, schedules a call after
 * that day's last call and reloads. Item popups, deletes and call-conflict recalculation all go
 * back through the same view model and ReloadData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.Localization;
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.Views;
using Windows.Foundation;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.View.MySchedule;
using Microsoft.UI;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.Model;
using SeltaVo.Sync.AutoSyncMerge;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Views.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using SeltaVo.View.Utility;
using System.Threading.Tasks;

namespace SeltaVo.View.Controls.Scheduler;

public sealed partial class MonthControl : UserControl, ISchedulerView
{
    /// <summary>
    /// These two constants fix the grid at 42 cells. The row-major index row*7+col and its inverse
    /// in GetMonthDayControl (index/7, index%7) both depend on this layout.
    /// </summary>
    private const int DAYS_IN_WEEK = 7;
    private const int NUMBER_OF_WEEKS = 6;

    /// <summary>
    /// Both arrays are filled together in BuildMonthDayControls. IsControlReady treats a non-null
    /// [0,0] entry as proof that the whole grid exists.
    /// </summary>
    private readonly Border[,] _dayBorders = new Border[NUMBER_OF_WEEKS, DAYS_IN_WEEK];
    private readonly MonthDayControl[,] _dayControls = new MonthDayControl[NUMBER_OF_WEEKS, DAYS_IN_WEEK];
    private readonly TextBlock[] _textLabels = new TextBlock[DAYS_IN_WEEK];
    /// <summary>
    /// Maps each drop-enabled element (the border and the MonthDayControl of every cell) to that
    /// cell's day offset 0..41. It is also the record of which elements hold the drop handlers, so
    /// ReleaseDropHandlers can detach exactly those.
    /// </summary>
    private Dictionary<UIElement, int> _controlsForDrop;
    private VMScheduler _vmScheduler;
    private VMMultiChannelCalendar _vmMultiChannel;
    /// <summary>
    /// Shared by every ShowCalendarPopupAsync call, which replaces its content each time. ShowPopup
    /// uses the separate _flyout field instead.
    /// </summary>
    private readonly TailedFlyout myFlyout = new TailedFlyout();
    private IAutoSyncMergeManager _autoSyncMergeManager;
    /// <summary>
    /// Set by OnDataMergeOccurred and cleared by the next ReloadData, which then reloads items even
    /// when clearCache is false.
    /// </summary>
    private bool _isAutoSyncDataRefreshNeeded;
    private Flyout _flyout;
    public VMScheduler VmSchedule => _vmScheduler;

    public MonthControl()
    {
        InitializeComponent();
        _controlsForDrop = new Dictionary<UIElement, int>();
        Unloaded += MonthControl_Unloaded;
    }

    /// <summary>
    /// Unloaded detaches itself here, and Loaded attaches it again. Each unload releases the drop
    /// handlers and the merge and calendar subscriptions.
    /// </summary>
    private void MonthControl_Unloaded(object sender, RoutedEventArgs e)
    {
        // The handler removes itself here and Loaded adds it back. Without this, repeated load and
        // unload cycles would stack subscriptions.
        Unloaded -= MonthControl_Unloaded;
        ReleaseDropHandlers();
        if (_autoSyncMergeManager != null)
        {
            _autoSyncMergeManager.OnDataMergeOccurred -= OnDataMergeOccurred;
        }
        if (_vmScheduler != null)
        {
            _vmScheduler.CalendarUpdated -= _vmScheduler_CalendarUpdated;
        }
    }

    /// <summary>
    /// Load can run more than once for the same instance. Releasing the drop handlers first clears
    /// _controlsForDrop before the cells are registered again.
    /// </summary>
    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Removing before adding keeps exactly one subscription, even if Loaded fires twice with
        // no Unloaded in between.
        Unloaded -= MonthControl_Unloaded;
        Unloaded += MonthControl_Unloaded;
        ReleaseDropHandlers();
        // On the first load BuildMonthDayControls creates the cells and registers their drop
        // handlers as it goes. On later loads the cells already exist and only the handlers that
        // unload removed are restored.
        if (IsControlReady)
        {
            ReEnableDropHandlers();
        }
        else
        {
            BuildMonthDayControls();
        }

        // make sure the sidebar views are in sync
        if (DataContext is VMScheduler vm)
        {
            _vmScheduler = vm;
            // RefreshVisuals runs after the sync and reads SchedulerInfo.MonthViewDate and
            // MonthViewDateStart to size rows and date the cells.
            SchedulerInfo.SyncViewsInScheduler(_vmScheduler.ActiveDate, CalendarViewType.Month);
            RefreshVisuals();
            // When this holds, loading is bounded to three months either side of the active date:
            // an active date of 15 June loads 15 March to 15 September. Otherwise null bounds are
            // passed and the view model chooses the range.
            if (SchedulerInfo.IsOverDateRangeForMonthView())
            {
                ReloadData(true, _vmScheduler.ActiveDate.AddMonths(-3), _vmScheduler.ActiveDate.AddMonths(3));
            }
            else
            {
                ReloadData(true, null, null);
            }
        }
        else if (DataContext is VMMultiChannelCalendar vmMC)
        {
            _vmMultiChannel = vmMC;
            SchedulerInfo.SyncViewsInScheduler(_vmMultiChannel.ActiveDate, CalendarViewType.Month);
            RefreshVisuals();
            if (SchedulerInfo.IsOverDateRangeForMonthView())
            {
                ReloadData(true, _vmMultiChannel.ActiveDate.AddMonths(-3), _vmMultiChannel.ActiveDate.AddMonths(3));
            }
            else
            {
                ReloadData(true, null, null);
            }
        }

        // The manager is looked up on every load. Unloaded removes the handler, so each load adds
        // exactly one.
        _autoSyncMergeManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
        if (_autoSyncMergeManager != null)
        {
            _autoSyncMergeManager.OnDataMergeOccurred += OnDataMergeOccurred;
        }

        // Only the VMScheduler path listens for CalendarUpdated. A multichannel data context gets
        // no such subscription here.
        if (_vmScheduler != null)
        {
            _vmScheduler.CalendarUpdated += _vmScheduler_CalendarUpdated;
        }
    }

    /// <summary>
    /// Rebuilds cell contents from the view model's current Items without reloading them, and only
    /// while the scheduler is in month mode.
    /// </summary>
    private void _vmScheduler_CalendarUpdated(object sender, EventArgs e)
    {
        if (sender is VMScheduler vm && vm.IsMonthViewMode)
        {
            InitData();
            RefreshDisplay();
        }
    }

    /// <summary>
    /// Only records that a reload is needed; the reload itself waits for the next ReloadData. A
    /// merge touching any of SchedulerInfo.CalendarObjectTypes sets the flag, while a merge of
    /// unrelated types changes nothing.
    /// </summary>
    private void OnDataMergeOccurred(HashSet<string> mergedObjectTypes)
    {
        if (mergedObjectTypes.Overlaps(SchedulerInfo.CalendarObjectTypes))
        {
            _isAutoSyncDataRefreshNeeded = true;
        }
    }

    /// <summary>
    /// Build all the day controls dynamically. These are the ones with a border that highlight on drag over and show shadow when an item is dragged over it.
    /// They are added to _dayControls and added into _controlsForDrop when EnableDropHandler is called
    /// </summary>
    private void BuildMonthDayControls()
    {
        // The header - day of week
        for (var col = 0; col < DAYS_IN_WEEK; col++)
        {
            var label = new TextBlock
            {
                Style = Application.Current.Resources["SFProTextRegular13"] as Style,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            var border = new Border
            {
                BorderThickness = new Thickness(0.5, 0.5, 0.5, 0.5),
                Child = label,
                BorderBrush = Application.Current.Resources["LineGrey"] as SolidColorBrush
            };

            Grid.SetRow(border, 0);
            Grid.SetColumn(border, col);
            mainGrid.Children.Add(border);

            _textLabels[col] = label;
        }

        // The day controls
        var index = 0;
        // Cells occupy grid rows 1..6 because row 0 holds the headers. The index counts row-major,
        // so cell (2,3) gets 2*7+3=17, the same value ReEnableDropHandlers computes.
        for (var row = 0; row < NUMBER_OF_WEEKS; row++)
        {
            for (var col = 0; col < DAYS_IN_WEEK; col++)
            {
                // The day control (DropIndicator, with background, border)
                var border = new Border();
                // Each cell is three layers in one grid slot: the border that paints background
                // and outline, a StackPanel placed over it, and the MonthDayControl inside that
                // panel.
                border.Background = ColorUtils.AppColorD;
                border.BorderBrush = ColorUtils.ColorWhite;
                border.BorderThickness = new Thickness(0.5);
                EnableDropHandler(border, index);
                Grid.SetRow(border, row + 1);
                Grid.SetColumn(border, col);
                mainGrid.Children.Add(border);

                // Add a container of MonthDayControl so that we show a shadow when MonthDayControl is dragged over it.
                // Here is background of the DropIndicator
                var dropIndicator = new StackPanel
                {
                    Margin = new Thickness(0),
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };

                Grid.SetRow(dropIndicator, row + 1);
                Grid.SetColumn(dropIndicator, col);
                mainGrid.Children.Add(dropIndicator);

                // The day control that shows the date and content when you scroll or drag between months
                var monthDayControl = MonthDayControl.GetControl(DateTime.Today, this);
                // The border and the day control are registered with the same index, so a drop on
                // either resolves to the same day.
                EnableDropHandler(monthDayControl, index);
                Grid.SetRow(monthDayControl, row + 1);
                Grid.SetColumn(monthDayControl, col);
                dropIndicator.Children.Add(monthDayControl);
                monthDayControl.ContainerPanel = dropIndicator;

                _dayBorders[row, col] = border;
                _dayControls[row, col] = monthDayControl;
                index++;
            }
        }
    }

    // Drop handler for the dynamic day controls
    private void SchedulerSidebar_DragEnter(object sender, DragEventArgs e)
    {
        // Sets Copy as the accepted operation, which lets the Drop event fire on this target. The
        // caption and glyph are hidden from the drag visual.
        e.DragUIOverride.IsCaptionVisible = false;
        e.DragUIOverride.IsGlyphVisible = false;
        e.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Copy;
    }

    private void SchedulerSidebar_Drop(object sender, DragEventArgs e)
    {
        // Only packages carrying an "Item" property that is a SchedulerSidebarItem are handled;
        // anything else is ignored without feedback.
        if (e.DataView.Properties.TryGetValue("Item", out var dragItem))
        {
            if ((dragItem is SchedulerSidebarItem _sidebarItem))
            {
                // The do-not-call check runs before any date is worked out, so a blocked account
                // never reaches scheduling.
                if (ShowDoNotCallWarningIfNecessary(_sidebarItem))
                {
                    return;
                }

                var time = FindDroppedDateTime(sender);

                if (time.HasValue)
                {
                    // A drop onto a date that IsInputBackDate rejects returns without scheduling
                    // anything.
                    if (SchedulerViewInfo.IsInputBackDate(time, sender as UIElement, false))
                    {
                        return;
                    }

                    // A child-account item schedules with the child account id and also passes its
                    // parent account. Any other item schedules with AccountId alone. Both calls
                    // use the same fixed remaining arguments.
                    if (_sidebarItem.ChildAccount != null)
                    {
                        MCallPlanning.scheduleCalls(_sidebarItem.ChildAccount.child_account__v, time.Value, 8,
                            CallScheduleCallerType.CalendarSidebar, 30,
                            _sidebarItem.ChildAccount.parent_account__v);
                    }
                    else
                    {
                        MCallPlanning.scheduleCalls(_sidebarItem.AccountId, time.Value, 8,
                            CallScheduleCallerType.CalendarSidebar, 30);
                    }

                    // The views are re-synced only when the drop date lies inside the displayed
                    // month. With March displayed, a drop on a trailing April cell leaves the sync
                    // alone.
                    if (SchedulerInfo.IsSchedulerMode)
                    {
                        var monthViewDate = SchedulerInfo.MonthViewDate;
                        if ((LocalizationUtils.LocaleGetFirstDayOfMonth(monthViewDate) <= time.Value.Date) &&
                            (LocalizationUtils.LocaleGetLastDayOfMonth(monthViewDate) >= time.Value.Date))
                        {
                            SchedulerInfo.SyncViewsInScheduler(time.Value.Date, CalendarViewType.Month);
                        }
                    }

                    // clearCache is true so the newly scheduled call is loaded from the source
                    // before the cells are redrawn.
                    ReloadData(true, null, null);
                }
            }
        }
    }

    /// <summary>
    /// Check if need to show the DoNotCall warning; if so, showing the warning dialog.
    /// <param name="item">The SchedulerSidebarItem which cause the warning.</param>
    /// <returns>If DoNotCall warning is shown, return true; else, return false.</returns>
    /// </summary>
    private bool ShowDoNotCallWarningIfNecessary(SchedulerSidebarItem item)
    {
        // A null item counts as no warning, so the caller carries on.
        if (item == null)
        {
            return false;
        }

        // Uses the child account id when the item is a child account and AccountId otherwise. A
        // missing ChildAccount passes null through the ?. operator.
        var dialog = AccountUtils.CheckAndGetDoNotCallAccountMessage(item.IsChildAccount
            ? item.ChildAccount?.child_account__v
            : item.AccountId);
        if (dialog != null)
        {
            // DNC message
            new ScrollableDialogBox(dialog.Title, dialog.Content).ShowWarning();
            return true;
        }

        return false;
    }

    /// <summary>
    /// The day is MonthViewDateStart plus the element's index, at 08:00. With a start of 26
    /// February and index 9, the default is 7 March 08:00, which FindNextAvailableTime may then
    /// move. Elements not in _controlsForDrop give null.
    /// </summary>
    private DateTime? FindDroppedDateTime(object sender)
    {
        var element = sender as UIElement;
        if (element != null && _controlsForDrop.ContainsKey(element))
        {
            var index = _controlsForDrop[element];
            var startTime = SchedulerInfo.MonthViewDateStart.AddDays(index).Date.AddHours(8);

            //Default - 8AM; find next available slot in calendar
            startTime = FindNextAvailableTime(startTime);

            return startTime;
        }

        return null;
    }

    /// <summary>
    /// Find the time of ending of last item (of type "Call") at 8AM, and set the start of new parent call => is the end of the last item in calendar
    /// </summary>
    /// <param name="defaultStartTime"></param>
    /// <returns></returns>
    private DateTime FindNextAvailableTime(DateTime defaultStartTime)
    {
        // With no loaded items there is nothing to avoid, so the 08:00 default stands.
        if (vmItems == null || vmItems.Count == 0)
        {
            return defaultStartTime;
        }

        try
        {
            // Select "Call" objectType items at the same day as Start time
            //Order them by asc
            var callItems = vmItems
                .Where(x => x.AllDay == false
                            && x.DaySpan == 1
                            && x.ItemType == EnumCalendarDataType.call2__v
                            && defaultStartTime.Date == x.StartTime.Date)
                .Select(y => y)
                .OrderBy(z => FindEndTime(z))
                .ToList();

            var date = defaultStartTime;
            //if there are calls, find next available item
            if (callItems.Count > 0)
            {
                var callItem = callItems.Last(); // the last item
                // The result becomes the rounded end of that call, whether it falls before or
                // after 08:00. If rounding fails (the call crosses midnight or rounds up to
                // 24:00), the default is kept.
                if (GetNextAvailableHourAndMinuteInSameDay(callItem, out var hour, out var minute))
                {
                    date = new DateTime(defaultStartTime.Date.Year, defaultStartTime.Date.Month,
                        defaultStartTime.Date.Day, hour, minute, 0);
                }
            }

            return date;
        }
        catch
        {
            return defaultStartTime;
        }
    }

    private DateTime FindEndTime(VMCalendarItem item)
    {
        // A zero or negative duration counts as 30 minutes. GetNextAvailableHourAndMinuteInSameDay
        // uses the same rule, so the sort order and the rounding agree.
        var duration = (item.Duration <= 0) ? 30 : item.Duration;
        return item.StartTime.AddMinutes(duration);
    }

    /// <summary>
    /// Find next available hour (same day)
    /// Round UP to the next 30 minutes
    /// Example: "Call" that ended at 16:00
    /// => RESULT hour: 16, minute: 00
    /// Example: "Call" that ended at 16:01
    /// => RESULT hour: 16:30 / minute: 30
    /// </summary>
    /// <param name="callItem">Targeted (Call) calendar item</param>
    /// <param name="hour">Available "to the hour" hour of targeted item</param>
    /// <param name="minute">Available minute (30) of targeted item</param>
    private bool GetNextAvailableHourAndMinuteInSameDay(VMCalendarItem callItem, out int hour, out int minute)
    {
        hour = minute = 0;
        // All-day items have no end time to follow, so they report failure.
        if (callItem == null || callItem.AllDay)
        {
            return false;
        }

        var duration = (callItem.Duration <= 0) ? 30 : callItem.Duration;
        var endTime = callItem.StartTime.AddMinutes(duration);
        // A call that ends on the next day reports failure. For example, a start of 23:30 with 45
        // minutes ends at 00:15 the next day.
        if (endTime.Date != callItem.StartTime.Date)
        {
            return false;
        }
            
        hour = endTime.Hour;
        minute = endTime.Minute;
        if (minute == 0)
        {
            // keep the same hour and minute
        }
        else if (minute <= 30)
        {
            minute = 30;
        }
        else
        {
            hour++;
            minute = 0;
        }

        return hour < 24;
    }

    /// <summary>
    /// Detaches both handlers from every registered element and empties the map. AllowDrop stays as
    /// it was set.
    /// </summary>
    private void ReleaseDropHandlers()
    {
        foreach (var control in _controlsForDrop)
        {
            control.Key.Drop -= SchedulerSidebar_Drop;
            control.Key.DragEnter -= SchedulerSidebar_DragEnter;
        }

        _controlsForDrop.Clear();
    }

    private void ReEnableDropHandlers()
    {
        for (var row = 0; row < NUMBER_OF_WEEKS; row++)
        {
            for (var col = 0; col < DAYS_IN_WEEK; col++)
            {
                // Gives the same row-major index that BuildMonthDayControls assigned, so drops
                // still resolve to the correct day.
                var index = row * DAYS_IN_WEEK + col;
                EnableDropHandler(_dayBorders[row, col], index);
                EnableDropHandler(_dayControls[row, col], index);
            }
        }
    }

    private void EnableDropHandler(UIElement element, int index)
    {
        if (element == null)
        {
            return;
        }

        // An element that is already registered has its handlers removed first, so it never
        // receives doubled Drop or DragEnter events. Its index is then overwritten.
        if (_controlsForDrop.ContainsKey(element))
        {
            element.Drop -= SchedulerSidebar_Drop;
            element.DragEnter -= SchedulerSidebar_DragEnter;
            _controlsForDrop.Remove(element);
        }

        element.AllowDrop = true;
        element.Drop += SchedulerSidebar_Drop;
        element.DragEnter += SchedulerSidebar_DragEnter;
        _controlsForDrop[element] = index;
    }

    private void LoadCalendarItems(DateTime? startDate = null, DateTime? endDate = null)
    {
        // The scheduler view model takes precedence when both are set. When neither is set,
        // nothing is loaded.
        if (_vmScheduler != null)
        {
            _vmScheduler.LoadCalendarItems(true, startDate, endDate);
        }
        else if (_vmMultiChannel != null)
        {
            _vmMultiChannel.LoadCalendarItems(startDate, endDate);
        }
    }
    
    // Add @clearCache = true to be backward compatible with the original behavior of reloading the data from db at each RefreshDisplay
    public void ReloadData(bool clearCache = false, DateTime? startDate = null, DateTime? endDate = null)
    {
        // Items are reloaded from the view model's source only when a reload is requested or
        // flagged. The three steps below always run, in order: layout and cell dates, then item
        // placement, then redraw.
        if (clearCache || _isAutoSyncDataRefreshNeeded)
        {
            LoadCalendarItems(startDate, endDate);
            _isAutoSyncDataRefreshNeeded = false;
        }
        RefreshVisuals();
        InitData();
        RefreshDisplay();
    }

    /// <summary>
    /// Find the month day control with the provided date
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    private MonthDayControl GetMonthDayControl(DateTime date)
    {
        MonthDayControl control = null;
        date = date.Date;

        // Dates outside the visible 42-day range return null, so such items are never placed. With
        // a start of 26 February in a non-leap year, 3 March gives index 5, which is cell [0,5].
        if (date >= SchedulerInfo.MonthViewDateStart && date <= SchedulerInfo.MonthViewDateEnd)
        {
            var index = date.Subtract(SchedulerInfo.MonthViewDateStart).Days;
            control = _dayControls[index / DAYS_IN_WEEK, index % DAYS_IN_WEEK];
        }

        return control;
    }

    private bool IsDateWithinMonthRange(DateTime date)
    {
        // Unlike GetMonthDayControl, this compares the date with its time of day intact.
        return date >= SchedulerInfo.MonthViewDateStart && date <= SchedulerInfo.MonthViewDateEnd;
    }
    
    private void ResetData()
    {
        // Before the grid is built there are no cells to reset, so InitData and RefreshDisplay
        // also return early.
        if (!IsControlReady)
        {
            return;
        }

        for (var week = 0; week < NUMBER_OF_WEEKS; week++)
        {
            for (var day = 0; day < DAYS_IN_WEEK; day++)
            {
                _dayControls[week, day].ResetDataAndControls();
            }
        }
    }

    private bool vmIsNull => _vmScheduler == null && _vmMultiChannel == null;

    /// <summary>
    /// Falls back to a new empty collection, so callers can enumerate without a null check.
    /// </summary>
    private ObservableCollection<VMCalendarItem> vmItems => _vmScheduler != null
        ? _vmScheduler.Items
        : _vmMultiChannel != null
            ? _vmMultiChannel.Items
            : new ObservableCollection<VMCalendarItem>();

    private void InitData()
    {
        if (!IsControlReady)
        {
            return;
        }

        // Every cell is cleared first so items from a previous month or load do not remain.
        ResetData();

        if (!vmIsNull)
        {
            foreach (var item in vmItems)
            {
                // Each item is placed by its CurrentDate. Items outside the visible range are
                // skipped.
                var control = GetMonthDayControl(item.CurrentDate);
                if (control != null)
                {
                    control.AddData(item);
                }
            }
        }
    }

    public void RefreshDisplay(bool forceRefresh = false)
    {
        if (!IsControlReady)
        {
            return;
        }

        for (var week = 0; week < NUMBER_OF_WEEKS; week++)
        {
            for (var day = 0; day < DAYS_IN_WEEK; day++)
            {
                _dayControls[week, day].RefreshDisplay();
            }
        }
    }

    private void UpdateWeekRows(DateTime date)
    {
        // Four weeks collapses both row5 and row6, five weeks collapses only row6, and six shows
        // both.
        var numWeeks = LocalizationUtils.LocaleGetNumberOfWeeksInMonth(date);
        row5.Height = numWeeks > 4 ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Pixel);
        row6.Height = numWeeks > 5 ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Pixel);
        
        // When the week count changes, the new count is stored and a one-shot SizeChanged handler
        // is attached to capture panelHolder's height after relayout.
        if (numWeeks != saveNumWeeks)
        {
            saveNumWeeks = numWeeks;
            panelHolder.SizeChanged += panelHolder_SizeChanged;
        }
    }

    private int saveNumWeeks;

    private void panelHolder_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is StackPanel sp)
        {
            // The handler detaches itself, so each week-count change captures the height once.
            sp.SizeChanged -= panelHolder_SizeChanged;
            _rowHeight = sp.ActualHeight;
        }
    }

    /// <summary>
    /// Static, so the captured height is shared by every MonthControl instance.
    /// </summary>
    private static double _rowHeight;

    /// <summary>
    /// Update each borders's Background, display each day's header, display items etc.
    /// </summary>
    private void UpdateDayVisual()
    {
        var date = SchedulerInfo.MonthViewDateStart;

        // Header names come from the seven dates starting at MonthViewDateStart, so header order
        // follows whatever weekday that date falls on.
        for (var day = 0; day < DAYS_IN_WEEK; day++)
        {
            var label = _textLabels[day];
            if (label != null)
            {
                label.Text = LocalizationUtils.DateToString(date, "dddd");
            }
            date = date.AddDays(1);
        }

        date = SchedulerInfo.MonthViewDateStart;
        // Computed once before the loop because it depends only on window height and saveNumWeeks.
        var maxVisibleItems = CalculateMaxVisibleItems();

        for (var week = 0; week < NUMBER_OF_WEEKS; week++)
        {
            for (var day = 0; day < DAYS_IN_WEEK; day++)
            {
                var control = _dayControls[week, day];
                if (control != null)
                {
                    control.MaxVisibleItems = maxVisibleItems;
                    // Each cell's header date, background and border brush come from its own data,
                    // so they follow the new MonthViewDateStart after every refresh.
                    control.Data.SetHeaderDate(date);

                    var border = _dayBorders[week, day];
                    if (border != null)
                    {
                        border.Background = control.Data.GetBackgroundBrush();
                        border.BorderBrush = control.Data.GetBorderBrush();
                        border.BorderThickness = new Thickness(0.5, 0.5, 0.5, 0.5);
                    }
                }
                date = date.AddDays(1);
            }
        }
    }

    /// <summary>
    /// Calculate how many rows each day cell can contain based on number of rows and window height
    /// </summary>
    /// <returns>The maximum visible rows</returns>
    private int CalculateMaxVisibleItems()
    {
        // Taller windows show more items per cell, and a six-week month shows one fewer than a
        // shorter one. A height of 950 with six weeks gives 3; a height of 780 or less with five
        // weeks gives 2.
        var windowHeight = App.Window.Bounds.Height;

        if (windowHeight > 1000)
        {
            return saveNumWeeks <= 5 ? 6 : 5;
        }

        if (windowHeight > 900)
        {
            return saveNumWeeks <= 5 ? 4 : 3;
        }

        if (windowHeight > 780)
        {
            return saveNumWeeks <= 5 ? 3 : 2;
        }

        return saveNumWeeks <= 5 ? 2 : 1;
    }

    public void RefreshVisuals()
    {
        var date = SchedulerInfo.MonthViewDate;
        // UpdateWeekRows must run first because it updates saveNumWeeks, which
        // CalculateMaxVisibleItems reads inside UpdateDayVisual.
        UpdateWeekRows(date);
        UpdateDayVisual();
    }

    public void DeleteCalendarItems(List<VMCalendarItem> items, bool deleteFromDB = true)
    {
        // All items are deleted first and the view is redrawn once at the end. ReloadData without
        // clearCache reloads from the source only if a merge flag is set.
        foreach (var item in items)
        {
            ItemDelete(item, deleteFromDB);
        }
        
        ReloadData();
    }

    private void ItemDelete(VMCalendarItem item, bool deleteFromDB = true)
    {
        // deleteFromDB reaches only the scheduler view model; the multichannel Delete takes just
        // the item. Either way, conflicts are recalculated afterwards for the deleted item's
        // account.
        if (_vmScheduler != null)
        {
            _vmScheduler.Delete(item, deleteFromDB);
            
            // update call conflict for all calls for the item account
            recalculateCallConflictsForCalendarItem(item);
        }
        else if (_vmMultiChannel != null)
        {
            _vmMultiChannel.Delete(item);
            
            // update call conflict for all calls for the item account
            recalculateCallConflictsForCalendarItem(item);
        }
    }
    
    public async Task<bool> DeleteCalendarItemAsync(VMCalendarItem item)
    {
        // The deletion happens only after the user confirms, and always with deleteFromDB true.
        // The confirmation result is returned to the caller.
        var confirmed = await ServiceLocator.Current.GetInstance<IDialogServiceMySchedule>().ShowDeleteCallReportConfirmationDialog();
        if (confirmed)
        {
            DeleteCalendarItem(item);
        }

        return confirmed;
    }

    public void DeleteCalendarItem(VMCalendarItem item, bool deleteFromDB = true)
    {
        ItemDelete(item, deleteFromDB);
        
        ReloadData();
    }
    
    public async Task ShowCalendarPopupAsync(MonthViewDayItem monthItem)
    {
        // Items with no data, or that fail ValidateCalendarItemAsync, open no popup.
        if (monthItem.Data?.Data == null)
        {
            return;
        }

        var itemData = monthItem.Data.Data;

        if (itemData != null)
        {
            if (!await SchedulerInfo.ValidateCalendarItemAsync(itemData))
            {
                return;
            }

            // Each popup gets a new TailContainer that replaces the shared flyout's previous
            // content.
            var tailContainer = new TailContainer();
            myFlyout.Content = tailContainer;

            if (SchedulerInfo.IsSchedulerMode)
            {
                var monthViewDate = SchedulerInfo.MonthViewDate;
                if ((LocalizationUtils.LocaleGetFirstDayOfMonth(monthViewDate) <= itemData.CurrentDate.Date) &&
                    (LocalizationUtils.LocaleGetLastDayOfMonth(monthViewDate) >= itemData.CurrentDate.Date))
                {
                    SchedulerInfo.SyncViewsInScheduler(itemData.CurrentDate.Date, CalendarViewType.Month);
                }
            }
            
            // Each supported item type gets its own popup view. Any other type leaves Content
            // null, and the check below then shows nothing.
            switch (itemData.ItemType)
            {
                case EnumCalendarDataType.call2__v:
                    tailContainer.Content = new PopupInfoCall(itemData, this, monthItem, myFlyout);
                    break;
                case EnumCalendarDataType.time_off_territory__v:
                    tailContainer.Content = new PopupInfoToT(itemData, myFlyout, this, monthItem);
                    break;
                case EnumCalendarDataType.external_calendar_event__v:
                    tailContainer.Content = new PopupInfoExternal(itemData, myFlyout, this, monthItem);
                    break;
                case EnumCalendarDataType.medical_event__v:
                    tailContainer.Content = new PopupInfoMedicalEvent(itemData, myFlyout, this, monthItem);
                    break;
                case EnumCalendarDataType.sent_email__v:
                    tailContainer.Content = new PopupInfoSentEmail(itemData, myFlyout, this, monthItem);
                    break;
                case EnumCalendarDataType.medical_inquiry__v:
                    tailContainer.Content = new PopupInfoMedInq(itemData, myFlyout, this, monthItem);
                    break;
                case EnumCalendarDataType.multichannel_activity__v:
                    tailContainer.Content = new PopupInfoMultiChannelActivity(itemData, myFlyout, this, monthItem);
                    break;
            }

            if (tailContainer.Content != null)
            {
                FlyoutBase.SetAttachedFlyout(monthItem, myFlyout);
                FlyoutBase.ShowAttachedFlyout(monthItem);
            }
        }
    }

    /// <summary>
    /// Recalculate call conflicts for all month calendar items for the specific call account.
    /// </summary>
    /// <param name="item"></param>
    private void recalculateCallConflictsForCalendarItem(VMCalendarItem item)
    {
        // Items without call data have no account to recalculate.
        if (item.CallData == null)
        {
            return;
        }

        foreach (var vm in vmItems)
        {
            // Every loaded call on the same account is rechecked, not only those on the deleted
            // item's date. The filter date is the call's datetime if set, otherwise its date, as
            // yyyy-MM-dd, and an empty string when both are missing.
            if ((vm.CallData != null) && (vm.CallData.account__v == item.CallData.account__v))
            {
                var filterDate = "";
                if (vm.CallData.call_datetime__v != null)
                {
                    filterDate = vm.CallData.call_datetime__v.Value.ToString("yyyy-MM-dd");
                }
                else if (vm.CallData.call_date__v != null)
                {
                    filterDate = vm.CallData.call_date__v.Value.ToString("yyyy-MM-dd");
                }

                vm.HasCallConflict =
                    MCallPlanning.getConflictedCallsForAccount(vm.CallData.account__v, filterDate, vm.CallData.id);
            }
        }
    }

    public void ShowPopup(FrameworkElement placementTarget, UserControl popup,
        FlyoutPlacementMode flyoutPlacementMode = FlyoutPlacementMode.Right)
    {
        if (popup == null)
        {
            return;
        }

        // A new flyout is created for every popup and kept in _flyout so HidePopup can close it.
        _flyout = ViewUtils.GetTortenexFlyout();
        _flyout.Content = popup;
        _flyout.Placement = flyoutPlacementMode;
        _flyout.Closing += FlyoutClosing;
        FlyoutBase.SetAttachedFlyout(placementTarget, _flyout);
        FlyoutBase.ShowAttachedFlyout(placementTarget);
    }

    private void FlyoutClosing(FlyoutBase sender, FlyoutBaseClosingEventArgs args)
    {
        sender.Closing -= FlyoutClosing;
        // _flyout is cleared only if the closing flyout is still the current one, so an older
        // flyout closing after a newer one opened leaves the newer reference in place.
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

    /// <summary>
    /// True once BuildMonthDayControls has filled the grid, which happens on the first load.
    /// </summary>
    private bool IsControlReady => _dayControls[0, 0] != null;
}
