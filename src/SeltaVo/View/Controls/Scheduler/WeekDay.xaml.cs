/*
 * Renders one day column of the week or cycle scheduler: a 48-row grid of half-hour drop slots,
 * plus one button for each timed calendar item, placed on the parent view's shared canvas. The
 * parent view, reached through ProxyWeekView, calls RefreshDisplay with the day's column offset.
 * That draws the current-time line and lays items out through SlotLayoutMap at 20 pixels per 15
 * minutes. Dropping a sidebar account on a slot or button schedules a call or cycle entry;
 * dragging a button moves an item by whole days and quarter hours, and dragging its bottom grip
 * changes its duration. Call moves and resizes are saved with sync merging paused, then any remote
 * meetings are rescheduled; tapping an empty slot opens a menu for a new call, time off or
 * applying a call cycle.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI;
using Vanara.PInvoke;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Documents;
using System.Collections.Generic;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Constants;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.MySchedule;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.View.EM.General;
using SeltaVo.ViewModel.EngageMeeting;
using SeltaVo.Service;
using SeltaVo.ViewModel.Call;
using SeltaVo.View.Controls.Scheduler.Converters;
using SeltaVo.Repository;
using SeltaVo.Sync;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Utils;
using SeltaVo.Metadata;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Utility;

namespace SeltaVo.View.Controls.Scheduler
{
    /// <summary>
    /// Interaction logic for WeekDay.xaml
    /// </summary>
    public sealed partial class WeekDay : Microsoft.UI.Xaml.Controls.UserControl
    {
        /// <summary>
        /// Resolved once per control from the service locator; IsAllowToUpdate asks it whether the
        /// current user may update call and cycle entry records.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Every calendar button built by CreateCalendarButton is recorded here, so
        /// UserControl_Unloaded can detach its click and drop handlers and release the references.
        /// </summary>
        private List<Button> _occupiedBtns = new List<Button>();
        /// <summary>
        /// The day this column shows. FindDroppedDateTime and Grid_Tapped add row * 30 minutes to
        /// its date part, and TimerUpdate draws the time line only when it equals today.
        /// </summary>
        private DateTime _date = DateTime.Today;

        // Maximum Cells Per Time slot
        private const int Max_Cells_Per_Slot = 50;

        // Maximum Events To Show In  TimeSlot
        private const int Max_Events_To_Show_Per_Slot = 25;

        /// <summary>
        /// Date and time of the slot last tapped in Grid_Tapped. flyOut_Closed and ProcessCallAdds
        /// read it later, after the menu and the lookup popup have closed.
        /// </summary>
        DateTime selectedDateTime;
        /// <summary>
        /// Canvas that the constructor adds across all 48 rows of the day grid; item buttons and
        /// the time line are placed on WeekCanvas, not on this canvas.
        /// </summary>
        Microsoft.UI.Xaml.Controls.Canvas dayCanvas = new Microsoft.UI.Xaml.Controls.Canvas();
        /// <summary>
        /// Hover colours applied by StackPanel_PointerEntered and StackPanel_PointerExited.
        /// </summary>
        Brush panelColorGreen = new SolidColorBrush(Colors.Green);
        Brush panelColorYellow = new SolidColorBrush(Colors.Yellow);
        /// <summary>
        /// Registered with a default of false. When true, drops on slots add cycle data through
        /// CycleView instead of scheduling calls, and Grid_Tapped opens no new-item menu.
        /// </summary>
        public static readonly DependencyProperty IsCycleViewModeProperty = DependencyProperty.Register("IsCycleViewMode", typeof(bool), typeof(WeekDay), new PropertyMetadata(false));

        /// <summary>
        /// The parent week or cycle view. It owns the shared canvas, the drag bounds, the
        /// best-times display, and the move, resize and refresh operations this control delegates
        /// to; it must be set before RefreshDisplay, TimerUpdate or any drag is handled.
        /// </summary>
        public IWeekView ProxyWeekView { get; set; }
        /// <summary>
        /// Every read goes straight through ProxyWeekView, so reading this before that property is
        /// set throws a NullReferenceException.
        /// </summary>
        public Microsoft.UI.Xaml.Controls.Canvas WeekCanvas { get { return ProxyWeekView.ProxyWeekCanvas; } }

        public bool IsCycleViewMode
        {
            get { return (bool)GetValue(IsCycleViewModeProperty); }
            set { SetValue(IsCycleViewModeProperty, value); }
        }

        /// <summary>
        /// Width of one day column, set by RefreshDisplay to the shared canvas width divided by the
        /// visible day count; drag handling uses it to turn horizontal pixels into days.
        /// </summary>
        private double CanvasWidthFull { get; set; }

        // Never return a width of less than 0
        private double CanvasWidth
        {
            get
            {
                double width = CanvasWidthFull;

                if (width < 0)
                {
                    width = 0;
                }

                return width;
            }
        }

        private double CellWidth
        {
            get
            {
                // Item width inside a column is the whole clamped column width; SlotLayoutMap
                // divides it among overlapping items.
                return CanvasWidth;
            }
        }
        private double CellWidthFull { get { return CanvasWidthFull; } }
        /// <summary>
        /// Pixel height of one quarter hour. Grid rows are 40 pixels per 30 minutes, so 20 pixels
        /// stand for 15 minutes and a 60-minute item is 80 pixels tall.
        /// </summary>
        private double CellHeight { get { return 20; } }
        private DayViewData _data;

        public DayViewData Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Get/Set date field for the Day
        /// </summary>
        public DateTime Date
        {
            get { return this._date; }
            set { this._date = value; }
        }

        /// <summary>
        /// Bounds for the drag in progress, created in btn_ManipulationStarted and cleared at
        /// completion; its DragCulumativePoint supplies the total offset that
        /// btn_ManipulationCompleted turns into a move.
        /// </summary>
        DragWithinArea _dragRestriction = null;
        /// <summary>
        /// Layout from the last RefreshDisplay; IsRefreshNeeded builds a layout for the current
        /// width and data and compares it with this one.
        /// </summary>
        private SlotLayoutMap _layoutMapping;

        /// <summary>
        /// Half-pixel margin on the slot panels, giving a one-pixel gap between neighbouring hours.
        /// </summary>
        const double HALF_PT = 0.5;

        /// <summary>
        /// Slots are created first, then the canvas is added with a row span of 48 so it covers the
        /// whole day column over them.
        /// </summary>
        public WeekDay()
        {
            InitializeComponent();
            CreateDailySlots();
            dayCanvas.VerticalAlignment = VerticalAlignment.Stretch;
            dayCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            Microsoft.UI.Xaml.Controls.Grid.SetRow(dayCanvas, 0);
            Microsoft.UI.Xaml.Controls.Grid.SetColumn(dayCanvas, 0);
            Microsoft.UI.Xaml.Controls.Grid.SetRowSpan(dayCanvas, 48);
            gridWeekDay.Children.Add(dayCanvas);
        }

        /// <summary>
        /// Builds 48 rows of 40 pixels, two per hour, each holding a white StackPanel that accepts
        /// drops. The first half of each hour gets margin on top and the second half on the bottom,
        /// so hours are separated by a gap while the two halves of an hour touch. Row index i * 2 +
        /// j is what FindDroppedDateTime and Grid_Tapped turn back into a time: row 19 is 09:30.
        /// </summary>
        private void CreateDailySlots()
        {
            for (int i = 0; i < 24; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    RowDefinition rowDef = new RowDefinition();
                    rowDef.Height = new Microsoft.UI.Xaml.GridLength(40);
                    gridWeekDay.RowDefinitions.Add(rowDef);

                    StackPanel pnl = new StackPanel();
                    pnl.AllowDrop = true;
                    // UserControl_Unloaded uses this name to find the slots whose handlers it must
                    // detach.
                    pnl.Name = "DailySlot";
                    pnl.Drop += DailySlot_Drop;
                    pnl.DragEnter += DailySlot_DragEnter;
                    pnl.Background = SeltaVo.View.Utility.ColorUtils.ColorWhite;
                    pnl.Margin = ((j == 0) ? new Thickness(HALF_PT, HALF_PT, HALF_PT, 0) : new Thickness(HALF_PT, 0, HALF_PT, HALF_PT));
                    pnl.VerticalAlignment = VerticalAlignment.Stretch;
                    pnl.HorizontalAlignment = HorizontalAlignment.Stretch;
                    Microsoft.UI.Xaml.Controls.Grid.SetRow(pnl, i * 2 + j);
                    gridWeekDay.Children.Add(pnl);
                }
            }
        }

        /// <summary>
        /// Replaces the background of every StackPanel placed directly in the day grid, which
        /// includes all 48 slots. A slot tapped later still gets back whatever brush it had when
        /// its menu opened.
        /// </summary>
        public void OverridePanelBackgroundColor(Microsoft.UI.Xaml.Media.Brush brush)
        {
            for (int i = 0; i < gridWeekDay.Children.Count; i++)
            {
                StackPanel pnl = gridWeekDay.Children[i] as StackPanel;
                if (pnl != null)
                {
                    pnl.Background = brush;
                }
            }
        }

        private void UserControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
        }

        #region Event Handling

        /// <summary>
        /// Hides the default caption and glyph and accepts the drag as a copy, which lets the drop
        /// handler run; the same handler is attached to item buttons, so items accept drops too.
        /// </summary>
        private void DailySlot_DragEnter(object sender, Microsoft.UI.Xaml.DragEventArgs e)
        {
            e.DragUIOverride.IsCaptionVisible = false;
            e.DragUIOverride.IsGlyphVisible = false;
            e.AcceptedOperation = DataPackageOperation.Copy;
        }

        /// <summary>
        /// Handles a sidebar item dropped on a slot or an item button. Do-not-call accounts stop
        /// with a warning; otherwise the target time comes from FindDroppedDateTime. In cycle mode
        /// a 30-minute cycle entry is added for the child account or the account. Otherwise
        /// back-dated targets are rejected, a 30-minute call is scheduled and the scheduler views
        /// are synced to that day. Either way the parent view then reloads its data.
        /// </summary>
        private void DailySlot_Drop(object sender, Microsoft.UI.Xaml.DragEventArgs e)
        {
            DataPackageView dataView = e.DataView;
            if (dataView != null)
            {
                object value;
                // Only drag packages carrying a SchedulerSidebarItem under the "Item" property are
                // handled; anything else is ignored.
                if (dataView.Properties.TryGetValue("Item", out value) && value is SchedulerSidebarItem)
                {
                    if (ShowDoNotCallWarningIfNecessary(value as SchedulerSidebarItem))
                    {
                        return;
                    }
                    DateTime? moveToDate = FindDroppedDateTime(sender);
                    if (moveToDate != null)
                    {
                        var item = value as SchedulerSidebarItem;
                        if (IsCycleViewMode)
                        {
                            if (ProxyWeekView is CycleView)
                            {
                                if (item.ChildAccount != null)
                                {
                                    (ProxyWeekView as CycleView).AddNewCycleData(item.ChildAccount.child_account__v, moveToDate.Value, 30, item.ChildAccount.id, true);
                                }
                                else
                                {
                                    (ProxyWeekView as CycleView).AddNewCycleData(item.AccountId, moveToDate.Value, 30, null, true);
                                }
                            }
                        }
                        else
                        {
                            // True means the time is too far in the past; then nothing is
                            // scheduled and no reload happens.
                            if (SchedulerViewInfo.IsInputBackDate(moveToDate, sender as Microsoft.UI.Xaml.UIElement))
                            {
                                return;
                            }
                            if (item.ChildAccount != null)
                            {

                                // A child account item schedules against the child account and
                                // passes its parent account; a plain account passes an empty
                                // parent.
                                MCallPlanning.scheduleCalls(item.ChildAccount.child_account__v, moveToDate.Value, 8, CallScheduleCallerType.MySchedule, 30, item.ChildAccount.parent_account__v);
                            }
                            else
                            {
                                MCallPlanning.scheduleCalls(item.AccountId, moveToDate.Value, 8, CallScheduleCallerType.MySchedule, 30, "");
                            }
                            SchedulerInfo.SyncViewsInScheduler(moveToDate.Value.Date, CalendarViewType.Day);
                        }
                        // Runs for both the cycle path and the call path once a target time was
                        // found.
                        ProxyWeekView.ReloadData(true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true, after showing the warning, when the account or child account is flagged
        /// do-not-call, and the caller then abandons the drop. Only the title and content of the
        /// returned message dialog are used, shown in a scrollable warning box.
        /// </summary>
        private bool ShowDoNotCallWarningIfNecessary(SchedulerSidebarItem item)
        {
            Windows.UI.Popups.MessageDialog messageDialog = null;

            if (item.ChildAccount != null)
            {
                messageDialog = AccountUtils.CheckAndGetDoNotCallAccountMessage(item.ChildAccount.child_account__v);
            }
            else
            {
                messageDialog = AccountUtils.CheckAndGetDoNotCallAccountMessage(item.AccountId);
            }

            if (messageDialog != null)
            {
                new ScrollableDialogBox(messageDialog.Title, messageDialog.Content).ShowWarning();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the drop target to a start time. A slot gives the day's midnight plus 30 minutes
        /// per row, so row 0 is 00:00 and row 47 is 23:30. An item button gives that item's
        /// StartTime, so dropping on an existing item schedules at the same time. Any other sender
        /// yields null, and the drop does nothing.
        /// </summary>
        private DateTime? FindDroppedDateTime(object sender)
        {
            StackPanel pnl = sender as StackPanel;
            if (pnl != null)
            {
                int row = Microsoft.UI.Xaml.Controls.Grid.GetRow(pnl);
                if (row >= 0)
                {
                    return this.Date.Date.AddMinutes(row * 30);
                }
            }
            else
            {
                Button btn = sender as Button;
                if (btn != null && btn.Tag is VMCalendarItem)
                {
                    var calendarItem = btn.Tag as VMCalendarItem;
                    return calendarItem.StartTime;
                }
            }
            return null;
        }

        /// <summary>
        /// Detaches the drop and click handlers attached in CreateDailySlots and
        /// CreateCalendarButton, empties the button list and clears Data. A control that is loaded
        /// again needs Data set before RefreshDisplay draws any items.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (gridWeekDay == null)
            {
                return;
            }

            for (int i = 0; i < gridWeekDay.Children.Count; i++)
            {
                StackPanel pnl = gridWeekDay.Children[i] as StackPanel;
                if (pnl != null && pnl.Name == "DailySlot")
                {
                    pnl.Drop -= DailySlot_Drop;
                    pnl.DragEnter -= DailySlot_DragEnter;
                }
            }

            foreach (var btn in _occupiedBtns)
            {
                btn.Drop -= DailySlot_Drop;
                btn.DragEnter -= DailySlot_DragEnter;
                btn.Click -= CalendarItem_Click;
            }
            _occupiedBtns.Clear();

            if (Data != null)
            {
                Data = null;
            }
        }

        #endregion

        #region Timer
        /// <summary>
        /// Adds a red line with a dot at the current time to the shared canvas, only when this
        /// column's Date is today. Pixels per minute are 40 × 48 / 1440 ≈ 1.33, so 09:30 (570
        /// minutes) lands at top 760. The left edge is one column width times colOffset, and
        /// z-index -999 keeps the line under item buttons. Each call adds a new grid tagged "Timer"
        /// and removes none.
        /// </summary>
        public void TimerUpdate(int colOffset)
        {
            DateTime nowDateTime = DateTime.Now;

            if (nowDateTime.Date == Date.Date)
            {
                SolidColorBrush redColor = Microsoft.UI.Xaml.Application.Current.Resources["Red"] as SolidColorBrush;

                Border horLine = new Border()
                {
                    BorderBrush = redColor,
                    BorderThickness = new Thickness(1),
                    Height = 2,
                };

                Microsoft.UI.Xaml.Shapes.Ellipse ellipse = new Microsoft.UI.Xaml.Shapes.Ellipse()
                {
                    Height = 8,
                    Width = 8,
                    Fill = redColor,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(-3.5, 0, 0, 0)
                };

                Microsoft.UI.Xaml.Controls.Grid timerGrid = new Microsoft.UI.Xaml.Controls.Grid() { Tag = "Timer" };
                timerGrid.Children.Add(horLine);
                timerGrid.Children.Add(ellipse);

                int currentTimeValue = nowDateTime.Hour * 60 + nowDateTime.Minute;
                double pixelsPerMinute = (40 * 48 * 1.0) / 1440.0;
                int top = (int)(currentTimeValue * pixelsPerMinute);

                double left = WeekCanvas.ActualWidth / SchedulerInfo.NumVisibleDays * colOffset;
                horLine.Width = WeekCanvas.ActualWidth / SchedulerInfo.NumVisibleDays;
                Microsoft.UI.Xaml.Controls.Canvas.SetLeft(timerGrid, left);
                Microsoft.UI.Xaml.Controls.Canvas.SetTop(timerGrid, top);
                Microsoft.UI.Xaml.Controls.Canvas.SetZIndex(timerGrid, -999);

                WeekCanvas.Children.Add(timerGrid);
            }
        }
        #endregion

        /// <summary>
        /// Draws this day into the shared canvas at column colOffset. The time line is drawn even
        /// when there is no data. A SlotLayoutMap of 96 quarter-hour slots gives each item a left
        /// position and a width within the column, and each button is then shifted by the column's
        /// own left edge. All-day items and items the map does not include are skipped.
        /// </summary>
        public void RefreshDisplay(int colOffset)
        {
            TimerUpdate(colOffset);
            if (this.Data == null || this.Data.DayData.Count <= 0)
            {
                return;
            }
            // Column width for this day, with offset colOffset giving its left edge: a 700-pixel
            // canvas over 7 days with offset 3 gives 100-wide columns and a left of 300.
            CanvasWidthFull = (WeekCanvas.ActualWidth / SchedulerInfo.NumVisibleDays);
            var left = CanvasWidthFull * colOffset;

            // 96 slots of 15 minutes cover 24 hours. The map is kept so IsRefreshNeeded can later
            // tell whether widths or data changed.
            _layoutMapping = new SlotLayoutMap(96, Max_Cells_Per_Slot, CellWidth, Data.DayData, Max_Events_To_Show_Per_Slot);
            int i = 0;
            DateTime timeSlot = DateTime.MinValue;
            foreach (VMCalendarItem item in Data.DayData)
            {
                if (!item.AllDay && _layoutMapping.IsItemInMapping(item))
                {
                    CalendarItemHolder citem = GetCalendarItem(item, _layoutMapping);
                    if (citem != null)
                    {
                        // The counter resets to 0 whenever StartTime differs from the previous
                        // drawn item, so the first item at a start time has index 0, and items
                        // with index 0 through 25 are added. Only neighbouring items are compared,
                        // so the limit applies to runs of equal start times in DayData order.
                        i++;
                        if (timeSlot != item.StartTime)
                        {
                            timeSlot = item.StartTime;
                            i = 0;
                        }

                        // Limit the max No. of Events to be shown in 1 timelsot
                        if (i <= Max_Events_To_Show_Per_Slot)
                        {
                            Button btn = citem.GetItem();
                            // GetCalendarItem placed the button relative to the column; adding
                            // left moves it into this day's column on the shared canvas.
                            Microsoft.UI.Xaml.Controls.Canvas.SetLeft(btn, Microsoft.UI.Xaml.Controls.Canvas.GetLeft(btn) + left);
                            this.WeekCanvas.Children.Add(btn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when nothing has been laid out yet, or when a layout built for the current
        /// canvas width and Data differs from the one last drawn. Data must be set once a layout
        /// exists.
        /// </summary>
        public bool IsRefreshNeeded(int colOffset)
        {
            if (_layoutMapping == null)
                return true;

            double canvasWidth = (WeekCanvas.ActualWidth / SchedulerInfo.NumVisibleDays);

            SlotLayoutMap newMapping = new SlotLayoutMap(96, Max_Cells_Per_Slot, canvasWidth, Data.DayData, Max_Events_To_Show_Per_Slot);
            return !_layoutMapping.SameAs(newMapping);
        }

        /// <summary>
        /// Builds the button for one item: a content grid holding the title text, an icon panel
        /// when there are conflicts or attendees, and a bottom grip when the item may be updated,
        /// all wrapped in an outer grid carrying the side border. Drag handlers are attached only
        /// to updatable items. The top is 20 pixels per slot index, so slot 36 (09:00) gives 720,
        /// the same as grid row 18.
        /// </summary>
        private CalendarItemHolder GetCalendarItem(VMCalendarItem item, SlotLayoutMap layoutMapping)
        {
            CalendarItemHolder holder = new CalendarItemHolder(item.TimeSlotBegin, item.TimeSlotEnd);
            double cellWidth = layoutMapping.GetCellWidth(item);

            Button btn = CreateCalendarButton(item, cellWidth);
            Microsoft.UI.Xaml.Controls.Grid contentGrid = CreateContentGrid(item);
            TextBlock txtBlock = CreateTextBlock(item);
            contentGrid.Children.Add(txtBlock);

            StackPanel innerPanel = CreateAndPopulateInnerPanel(item);

            if (innerPanel.Children.Count > 0)
            {
                contentGrid.Children.Add(innerPanel);
                txtBlock.Margin = new Thickness(2, 0, 0, 0);
            }

            // These are the same three flags that fill the inner panel, so whenever icons are
            // added the grid is split into an icon column and a text column.
            if (item.HasCallConflict || item.IsRemoteMeetingScheduledError || item.HasCallAttendeesAndEnableAttendeeDisplay)
            {
                ConfigureGridForInnerPanel(contentGrid, txtBlock);
            }

            // The grip is added after the columns are set up, so it can span all of them.
            if (IsAllowToUpdate(item))
            {
                StackPanel panelDrag = CreateResizeHandle(item, btn, contentGrid);
                contentGrid.Children.Add(panelDrag);
                AttachResizeHandlers(panelDrag);
            }

            Microsoft.UI.Xaml.Controls.Grid grid = CreateOuterGrid(item, contentGrid);
            btn.Content = grid;

            if (IsAllowToUpdate(item))
            {
                AttachDragHandlers(btn);
            }

            double left = layoutMapping.GetCellLeft(item);
            Microsoft.UI.Xaml.Controls.Canvas.SetLeft(btn, left);
            Microsoft.UI.Xaml.Controls.Canvas.SetTop(btn, CellHeight * holder.SlotIndexBegin);

            holder.Item = btn;
            return holder;
        }

        /// <summary>
        /// Sizes the button to the layout width, and to 20 pixels per 15-minute slot of the item's
        /// span, so a 45-minute item is 60 pixels tall. Click, drop and drag-enter handlers are
        /// attached and the button is recorded in _occupiedBtns. When the scheduler was opened from
        /// a suggestion with a call id, the button for that call is handed to
        /// WeekView.SuggestionCallButton.
        /// </summary>
        private Button CreateCalendarButton(VMCalendarItem item, double cellWidth)
        {
            Button btn = new Button()
            {
                Tag = item,
                AllowDrop = true,
                Style = this.Resources["WeekDayButtonStyle"] as Microsoft.UI.Xaml.Style,
                Background = item.CategoryColorBrush,
                Width = cellWidth,
                Height = CellHeight * item.TimeSlotSpan,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                DataContext = item
            };
            btn.Click += CalendarItem_Click;
            btn.Drop += DailySlot_Drop;
            btn.DragEnter += DailySlot_DragEnter;
            _occupiedBtns.Add(btn);

            if (WeekView.IsFromSuggestionBlock && !String.IsNullOrEmpty(WeekView.CallIdToLaunchOnScheduler))
            {
                if (item?.CallData?.id == WeekView.CallIdToLaunchOnScheduler)
                {
                    WeekView.SuggestionCallButton = btn;
                }
            }
            return btn;
        }

        /// <summary>
        /// Builds the label: the title in a semi-bold run, then, for items that have an address and
        /// are not child-account calls, a line break and the address in a smaller run. Text is
        /// white for status "saved__v" and black otherwise, except for call cycle entries, which
        /// are always grey.
        /// </summary>
        private TextBlock CreateTextBlock(VMCalendarItem item)
        {
            TextBlock txtBlock = new TextBlock()
            {
                Foreground = item.CallStatus == "saved__v" ? new SolidColorBrush(Colors.White) : new SolidColorBrush(Colors.Black),
                FontFamily = SchedulerViewInfo.DefaultFontFamily,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top,
                TextTrimming = TextTrimming.Clip,
                Margin = new Thickness(6, 0, 0, 0)
            };

            if (item.ItemType == EnumCalendarDataType.call_cycle_entry__v)
            {
                txtBlock.Foreground = Microsoft.UI.Xaml.Application.Current.Resources["TextGrey"] as SolidColorBrush;
            }

            Run r1 = new Run
            {
                FontSize = (double)Microsoft.UI.Xaml.Application.Current.Resources["Sunrise13"],
                FontWeight = FontWeights.SemiBold,
                Text = item.Title
            };
            txtBlock.Inlines.Add(r1);

            if (!string.IsNullOrWhiteSpace(item.CallAddressText) && !item.IsChildAccountCall)
            {
                Run r2 = new Run
                {
                    FontSize = (double)Microsoft.UI.Xaml.Application.Current.Resources["Sunrise11"],
                    FontWeight = FontWeights.Normal,
                    Text = item.CallAddressText
                };
                LineBreak lineBreak = new LineBreak();
                txtBlock.Inlines.Add(lineBreak);
                txtBlock.Inlines.Add(r2);
            }

            return txtBlock;
        }

        /// <summary>
        /// Planned calls get a tiled background image and other statuses none. External calendar
        /// events get a 5-pixel left border in the category border colour, and other types get no
        /// border here.
        /// </summary>
        private Microsoft.UI.Xaml.Controls.Grid CreateContentGrid(VMCalendarItem item)
        {
            return new Microsoft.UI.Xaml.Controls.Grid
            {
                Background = new TiledBackgroundControl.TiledBrush(){ImageSourceUri = item.CallStatus == "planned__v" ? new Uri("ms-appx:///CRMDesktopResources/Assets/PlannedCallBackgroundTile.png") : null},
                BorderBrush = item.CategoryBorderColor,
                BorderThickness = item.ItemType == EnumCalendarDataType.external_calendar_event__v
                                  ? new Thickness(5, 1, 1, 1)
                                  : new Thickness(0)
            };
        }

        /// <summary>
        /// Holds a conflict icon when the call conflicts or its remote meeting failed to schedule,
        /// and a compact attendee count when attendees are shown. It can come back empty, and then
        /// GetCalendarItem does not add it.
        /// </summary>
        private StackPanel CreateAndPopulateInnerPanel(VMCalendarItem item)
        {
            StackPanel innerPanel = new StackPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(6, 2, 0, 0),
            };

            if (item.HasCallConflict || item.IsRemoteMeetingScheduledError)
            {
                Microsoft.UI.Xaml.Controls.Image img = new Microsoft.UI.Xaml.Controls.Image()
                {
                    Height = 12,
                    Width = 12,
                    Source = new Microsoft.UI.Xaml.Media.Imaging.SvgImageSource()
                    {
                        UriSource = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-ios-ico-agenda-call-conflict.svg"),
                    },
                    HorizontalAlignment = HorizontalAlignment.Center,
                };
                innerPanel.Children.Add(img);
            }

            if (item.HasCallAttendeesAndEnableAttendeeDisplay)
            {
                var attendeeCount = new CallAttendeeCount(item)
                {
                    UseCompactMode = true,
                    Margin = new Thickness(0, 2, 0, 0),
                };
                innerPanel.Children.Add(attendeeCount);
            }

            return innerPanel;
        }

        /// <summary>
        /// Splits the content grid into an auto-sized first column of at least 20 pixels, where the
        /// icon panel stays by default, and a star column that takes the rest for the text.
        /// </summary>
        private void ConfigureGridForInnerPanel(Microsoft.UI.Xaml.Controls.Grid contentGrid, TextBlock txtBlock)
        {
            contentGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new Microsoft.UI.Xaml.GridLength(1, GridUnitType.Auto),
                MinWidth = 20
            });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new Microsoft.UI.Xaml.GridLength(1, GridUnitType.Star)
            });
            Microsoft.UI.Xaml.Controls.Grid.SetColumn(txtBlock, 1);
            txtBlock.Margin = new Thickness(3, 0, 0, 0);
        }

        /// <summary>
        /// Builds the grip at the bottom centre of the item. Its Tag holds the item button, which
        /// the resize handlers use to reach the button and its item. When the content grid has two
        /// columns, the grip spans both so it stays centred across the whole item.
        /// </summary>
        private StackPanel CreateResizeHandle(VMCalendarItem item, Button btn, Microsoft.UI.Xaml.Controls.Grid contentGrid)
        {
            StackPanel panelDrag = new StackPanel()
            {
                Background = item.CategoryColorBrush,
                Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                Tag = btn
            };
            if (contentGrid.ColumnDefinitions.Count > 1)
            {
                Microsoft.UI.Xaml.Controls.Grid.SetColumnSpan(panelDrag, contentGrid.ColumnDefinitions.Count);
            }
            Microsoft.UI.Xaml.Controls.Grid.SetColumn(panelDrag, 0);

            // A 15 × 4 border with only top and bottom edges draws two short lines in the category
            // font colour.
            Border border = new Border()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Width = 15,
                Height = 4,
                BorderBrush = item.CategoryFontColor,
                BorderThickness = new Thickness(0, 1, 0, 1),
                Margin = new Thickness(5),
            };
            panelDrag.Children.Add(border);

            return panelDrag;
        }

        /// <summary>
        /// Wraps the content in a grid with a left-aligned border drawn over its edge. The
        /// thickness binding has no path, so its converter receives the button's DataContext, which
        /// is the item itself, and returns one of the two thicknesses set on it. The brush binds to
        /// the item's CategoryBorderColor, so both follow changes to the item.
        /// </summary>
        private Microsoft.UI.Xaml.Controls.Grid CreateOuterGrid(VMCalendarItem item, Microsoft.UI.Xaml.Controls.Grid contentGrid)
        {
            var thicknessBorder = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Left,
            };

            Microsoft.UI.Xaml.Data.Binding thicknessBinding = new Microsoft.UI.Xaml.Data.Binding()
            {
                Mode = BindingMode.OneWay,
                Converter = new AgendaItemToSideBarBorderConverter()
                {
                    DefaultThickness = new Thickness(5, 0, 0, 0),
                    SubmittedCallThickness = new Thickness(0, 0, 0, 0)
                }
            };

            thicknessBorder.SetBinding(Border.BorderThicknessProperty, thicknessBinding);

            Microsoft.UI.Xaml.Data.Binding brushBinding = new Microsoft.UI.Xaml.Data.Binding()
            {
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("CategoryBorderColor") 
            };

            thicknessBorder.SetBinding(Border.BorderBrushProperty, brushBinding);

            return new Microsoft.UI.Xaml.Controls.Grid
            {
                Children = { thicknessBorder, contentGrid }
            };
        }

        /// <summary>
        /// Only vertical translation is enabled on the grip. The resize handlers change the
        /// button's height rather than moving the grip.
        /// </summary>
        private void AttachResizeHandlers(StackPanel panelDrag)
        {
            panelDrag.ManipulationMode = ManipulationModes.TranslateY;
            panelDrag.ManipulationDelta += Resize_ManipulationDelta;
            panelDrag.ManipulationStarted += Resize_ManipulationStarted;
            panelDrag.ManipulationCompleted += Resize_ManipulationCompleted;
            panelDrag.RenderTransform = new Microsoft.UI.Xaml.Media.TranslateTransform();
        }

        /// <summary>
        /// Enables free dragging on the button. Drag_ManipulationDelta moves it by changing this
        /// TranslateTransform, so its Canvas position stays the same until the view redraws.
        /// </summary>
        private void AttachDragHandlers(Button btn)
        {
            btn.ManipulationMode = ManipulationModes.TranslateX | ManipulationModes.TranslateY;
            btn.ManipulationDelta += Drag_ManipulationDelta;
            btn.ManipulationStarted += btn_ManipulationStarted;
            btn.ManipulationCompleted += btn_ManipulationCompleted;
            btn.RenderTransform = new Microsoft.UI.Xaml.Media.TranslateTransform();
        }

        /// <summary>
        /// Decides whether an item gets a grip and drag handlers. Nothing is updatable when the
        /// user lacks update rights on calls, when the item is locked, or when the scheduler or
        /// cycle view shows a different employee than the viewing user. After that, call cycle
        /// entries follow their own update right, multichannel activities are never updatable,
        /// calls must belong to the current user, and all other types are allowed.
        /// </summary>
        private bool IsAllowToUpdate(VMCalendarItem item)
        {
            if (!_metadataProvider.CanUpdate(EnumCalendarDataType.call2__v.ToString(), true) || item.IsLocked)
            {
                return false;
            }

            var schedulerPageViewModel = DataContext as VMScheduler;

            if (schedulerPageViewModel != null && schedulerPageViewModel != null && schedulerPageViewModel.LastSelectedEmp.id != schedulerPageViewModel.ViewUserId)
            {
                return false;
            }

            var cycleViewModel = DataContext as VMCycleView;

            if (cycleViewModel != null && cycleViewModel.VMScheduler != null && cycleViewModel.VMScheduler.LastSelectedEmp.id != cycleViewModel.VMScheduler.ViewUserId)
            {
                return false;
            }

            bool canUpdate = true;

            if (item.ItemType == EnumCalendarDataType.call_cycle_entry__v)
                canUpdate = _metadataProvider.CanUpdate(item.ItemType.ToString(), true);
            else if (item.ItemType == EnumCalendarDataType.multichannel_activity__v)
                canUpdate = false;
            else if (item.ItemType == EnumCalendarDataType.call2__v && !item.IsCurrentUserData)
                canUpdate = false;

            return canUpdate;
        }

        /// <summary>
        /// Starts a drag: the button is dimmed and raised above the others, and the area the parent
        /// view allows is recorded in _dragRestriction. Best times are shown from the call's
        /// address when it has one, otherwise from the child account record looked up by the call's
        /// child account id.
        /// </summary>
        private void btn_ManipulationStarted(object sender, Microsoft.UI.Xaml.Input.ManipulationStartedRoutedEventArgs e)
        {
            Button btn = sender as Button;
            _dragRestriction = null;
            if (btn != null)
            {
                btn.Opacity = 0.5;
                Microsoft.UI.Xaml.Controls.Canvas.SetZIndex(btn, 999);

                Rect area = this.ProxyWeekView.CalculateAreaAllowedToDrag();
                _dragRestriction = new DragWithinArea(btn, area);

                VMCalendarItem item = btn.Tag as VMCalendarItem;
                if (item != null)
                {
                    MAddress address = item.CallAddressObject;
                    if (address != null)
                    {
                        string bestTimes = address.best_times__v;
                        if (!String.IsNullOrEmpty(bestTimes))
                        {
                            ProxyWeekView.ShowBestTimes(bestTimes);
                        }
                    }
                    else if (item.CallData != null && item.CallData.child_account_id__v != null &&
                             !String.IsNullOrEmpty(item.CallData.child_account_id__v))
                    {
                        var ids = DataServiceUtils.GetObjectsByQuery("child_account__v",
                            new HashSet<string>() { "best_times__v" },
                            "id = '" + item.CallData.child_account_id__v.Replace("'", "''") + "' AND IsDeleted = 'false'");
                        if (ids != null && ids.Count > 0)
                        {
                            var childAccount = ids[0] as MChildAccount;
                            ProxyWeekView.ShowBestTimes(childAccount.best_times__v);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a resize from the grip. Handled is set so the enclosing button's drag handlers do
        /// not also react. The button height at the start is kept in origResizeHeight, which the
        /// delta handler and ProcessResizeResult both measure against.
        /// </summary>
        private void Resize_ManipulationStarted(object sender, ManipulationStartedRoutedEventArgs e)
        {
            e.Handled = true;

            var panelDrag = sender as StackPanel;
            if (panelDrag == null)
            {
                return;
            }

            Button btn = panelDrag.Tag as Button;

            if (btn == null)
            {
                return;
            }


            VMCalendarItem item = btn.Tag as VMCalendarItem;
            if (item == null)
            {
                return;
            }

            Microsoft.UI.Xaml.Controls.Canvas.SetZIndex(btn, 999);

            saveResizePoint.X = 0;
            saveResizePoint.Y = 0;
            origResizeHeight = btn.Height;
            isResizing = true;
        }

        /// <summary>
        /// Moves the button by each delta. A delta that _dragRestriction reports as outside the
        /// allowed area is dropped, so the button stops at the edge instead of leaving it.
        /// </summary>
        private void Drag_ManipulationDelta(object sender, Microsoft.UI.Xaml.Input.ManipulationDeltaRoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                Microsoft.UI.Xaml.Media.TranslateTransform tf = btn.RenderTransform as Microsoft.UI.Xaml.Media.TranslateTransform;
                if (tf != null)
                {
                    if (_dragRestriction != null)
                    {
                        if (!_dragRestriction.IsWithinTheArea(e.Delta.Translation))
                        {
                            return;
                        }
                    }
                    tf.X += e.Delta.Translation.X;
                    tf.Y += e.Delta.Translation.Y;
                }
            }
        }

        /// <summary>
        /// Sets the button height to the start height plus the total vertical drag, rounded down to
        /// whole 20-pixel slots and never below 40 pixels. Starting at 60 and dragging 35 down
        /// gives 95, then 80; dragging 30 up gives 30, which is raised to 40.
        /// </summary>
        private void Resize_ManipulationDelta(object sender, Microsoft.UI.Xaml.Input.ManipulationDeltaRoutedEventArgs e)
        {
            e.Handled = true;

            var panelDrag = sender as StackPanel;
            if (panelDrag == null)
            {
                return;
            }

            Button btn = panelDrag.Tag as Button;

            if (btn == null)
            {
                return;
            }

            VMCalendarItem item = btn.Tag as VMCalendarItem;
            if (item == null)
            {
                return;
            }

            double offsetY = origResizeHeight + e.Cumulative.Translation.Y;

            double offsetHeight = ((int)(offsetY / CellHeight)) * CellHeight;

            if (offsetHeight < CellHeight * 2)
            {
                offsetHeight = CellHeight * 2;
            }

            btn.Height = offsetHeight;
        }


        /// <summary>
        /// Ends a drag. The total offset is read from _dragRestriction before it is cleared;
        /// without a restriction the offset is zero and nothing moves. Best times are hidden and
        /// the button is restored. Then, on the UI thread, the move is processed, the views are
        /// synced to the target day outside cycle mode, the view is redrawn when needed, and any
        /// back-dating message is shown last.
        /// </summary>
        private void btn_ManipulationCompleted(object sender, Microsoft.UI.Xaml.Input.ManipulationCompletedRoutedEventArgs e)
        {
            Point deltaPoint = _dragRestriction != null ? _dragRestriction.DragCulumativePoint : new Point(0, 0);
            _dragRestriction = null;
            Button btn = sender as Button;
            if (btn != null)
            {
                this.ProxyWeekView.HideBestTimes();
                btn.Opacity = 1;
                Microsoft.UI.Xaml.Controls.Canvas.SetZIndex(btn, 0);
                skipButtonClick = true; //Touch up after drag causes button click to occur, so we need to ignore this click event

                ThreadingUtil.ForceOnUI(() =>
                {
                    bool needRefresh;
                    DateTime? moveToDate;
                    bool delayMessage;
                    this.ProcessDragMoveResult(btn, out needRefresh, out moveToDate, deltaPoint, out delayMessage);

                    if (!(ProxyWeekView is CycleView) && moveToDate != null && SchedulerInfo.SaveViewMode != CalendarViewType.Cycle)
                    {
                        SchedulerInfo.SyncViewsInScheduler(moveToDate.Value, CalendarViewType.Day);
                    }

                    if (needRefresh)
                    {
                        this.ProxyWeekView.RefreshDisplay(true);
                    }

                    // Show backdating error message only after refresh is complete.
                    if (delayMessage)
                    {
                        string messageString = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CALL_BACKDATE_WARNING,
                            MessageCatalogConstants.MSG_CAT_CALLREPORT, "You may not save a call more than {0} days in the past."), VMCallUtils.CALL_BACKDATE_THRESHOLD);
                        TortenexMessageOK.ShowMessage(messageString, this);
                    }
                });
            }
        }

        /// <summary>
        /// Ends a resize. The new height is turned into a duration on the UI thread, and the view
        /// is redrawn only when ProcessResizeResult did not hand the change on.
        /// </summary>
        private void Resize_ManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
        {
            e.Handled = true;

            var panelDrag = sender as StackPanel;
            if (panelDrag == null)
            {
                return;
            }
            Button btn = panelDrag.Tag as Button;

            if (btn == null)
            {
                return;
            }

            VMCalendarItem item = btn.Tag as VMCalendarItem;
            if (item == null)
            {
                return;
            }

            Microsoft.UI.Xaml.Controls.Canvas.SetZIndex(btn, 0);

            isResizing = false;

            ThreadingUtil.ForceOnUI(() =>
            {
                bool needRefresh;               
                ProcessResizeResult(btn, out needRefresh);
                if (needRefresh)
                {
                    this.ProxyWeekView.RefreshDisplay(false);
                }
            });
        }

        /// <summary>
        /// Turns the drag offset into whole days and quarter hours: the horizontal offset is
        /// rounded by the full column width and the vertical offset by 20 pixels. A drag of 150
        /// pixels right with 140-pixel columns and 47 pixels down gives 1 day and 2 rows, so 30
        /// minutes. With no movement it returns with needRefresh true and no date. needRefresh
        /// becomes false only when a move is handed on.
        /// </summary>
        private void ProcessDragMoveResult(Button btn, out bool needRefresh, out DateTime? moveToDate, Point deltaPoint, out bool delayMessage)
        {
            moveToDate = null;
            needRefresh = true;
            delayMessage = false;
            int offsetCol = (int)Math.Round(deltaPoint.X / CellWidthFull);
            int offsetRow = (int)Math.Round(deltaPoint.Y / CellHeight);

            if (offsetCol == 0 && offsetRow == 0)
            {
                return;
            }

            VMCalendarItem item = btn.Tag as VMCalendarItem;
            if (item != null)
            {
                DateTime oldDate = item.CurrentDate;
                int offsetMinutes = 15 * offsetRow;
                // moveToDate is the target day without a time. It is set for every item type once
                // there is movement, and the completion handler syncs the views to it.
                moveToDate = oldDate.AddDays(offsetCol).Date;
                switch (item.ItemType)
                {
                    // Time off, medical events and medical inquiries are not moved; the refresh
                    // only redraws them where they were.
                    case EnumCalendarDataType.time_off_territory__v:
                    case EnumCalendarDataType.medical_event__v:
                    case EnumCalendarDataType.medical_inquiry__v:
                        break;
                    case EnumCalendarDataType.call2__v:
                        // A back-dated target leaves the call in place, redraws it and flags
                        // delayMessage, so the warning appears after the redraw.
                        if (!SchedulerViewInfo.IsInputBackDate(moveToDate, btn, true))
                        {
                            needRefresh = false;
                            this.MoveCalendarItemCallReport(item, offsetCol, offsetRow, offsetMinutes, btn);
                        }
                        else delayMessage = true;
                        break;
                    case EnumCalendarDataType.call_cycle_entry__v:
                        needRefresh = false;
                        this.MoveCalendarItemCallCycle(item, offsetCol, offsetRow, offsetMinutes, btn);
                        break;
                }
            }
        }

        /// <summary>
        /// Turns the final height into a duration of 15 minutes per 20-pixel slot, so 80 pixels
        /// becomes 60 minutes; the value passed on is the whole new duration, not a difference. An
        /// unchanged height needs no redraw. Calls and cycle entries are handed on and redraw
        /// themselves, while time off and medical items are only redrawn at their old size.
        /// </summary>
        private void ProcessResizeResult(Button btn, out bool needRefresh)
        {
            double height = btn.Height;
            if (height == origResizeHeight)
            {
                needRefresh = false;
                return;
            }

            needRefresh = true;
            VMCalendarItem item = btn.Tag as VMCalendarItem;

            if (item != null)
            {
                int offsetMinutes = 15 * ((int)(height / CellHeight));
                int increments = (int)((height - origResizeHeight) / CellHeight);

                switch (item.ItemType)
                {
                    case EnumCalendarDataType.time_off_territory__v:
                    case EnumCalendarDataType.medical_event__v:
                    case EnumCalendarDataType.medical_inquiry__v:
                        break;
                    case EnumCalendarDataType.call2__v:
                        needRefresh = false;
                        this.ResizeCalendarItemCallReport(item, offsetMinutes);
                        break;
                    case EnumCalendarDataType.call_cycle_entry__v:
                        needRefresh = false;
                        this.ResizeCalendarItemCallCycle(item, offsetMinutes);
                        break;
                }
            }
        }

        /// <summary>
        /// Computes the new start from the entry's date in the cycle that begins at
        /// SchedulerInfo.BaseCycleDate, moved by offsetCol days and then by offsetMinutes, and lets
        /// the parent view move the entry from its old StartTime.
        /// </summary>
        private void MoveCalendarItemCallCycle(VMCalendarItem item, int offsetCol, int offsetRow,
            int offsetMinutes, Microsoft.UI.Xaml.UIElement button)
        {
            DateTime newStartTime;
            var oldStartTime = item.StartTime;
            var baseStartDate = item.CallCycleData.GetCycleDate(SchedulerInfo.BaseCycleDate);
            baseStartDate = baseStartDate.AddDays(offsetCol);
            newStartTime = baseStartDate.AddMinutes(offsetMinutes);

            this.ProxyWeekView.MoveCalendarItem(oldStartTime, newStartTime, item);
        }

        private void ResizeCalendarItemCallCycle(VMCalendarItem item, int newDuration)
        {
            this.ProxyWeekView.ResizeCalendarItem(item, newDuration);
        }

        /// <summary>
        /// Moves a call after checking its call objectives. Objectives found for the original date
        /// but not for the new date, as reported by CallObjectivesNotCompletedExcept, are
        /// collected. When any would be removed the user confirms first; without them the move
        /// happens at once. A call with no date or date time is not moved.
        /// </summary>
        private void MoveCalendarItemCallReport(VMCalendarItem item, int offsetCol, int offsetRow,
            int offsetMinutes, Microsoft.UI.Xaml.UIElement button)
        {
            var startDateTime = GetConcreteDateTime(item.CallData);
            if (startDateTime == null)
                return;

            var origDate = item.CurrentDate;
            var newStartDateTime = startDateTime.Value.AddDays(offsetCol).AddMinutes(offsetMinutes);

            var origObjectives = CallObjectiveUtils.CallObjectivesWithinDateRange(item.CallData, origDate, eObjectState.eObjStateNone);
            var newObjectives = CallObjectiveUtils.CallObjectivesWithinDateRange(item.CallData, newStartDateTime, eObjectState.eObjStateNone);
            var disAssoc = CallObjectiveUtils.CallObjectivesNotCompletedExcept(origObjectives, newObjectives);

            // Attendee objectives are checked only for unique group activity calls with at least
            // one attendee, and their removals go into the same confirmation.
            if (item.CallData.zvod_unique_group_activities__v && item.CallAttendees != null && item.CallAttendees.Count > 0)
            {
                foreach (var attendee in item.CallAttendees)
                {
                    var attendeeOrigObjectives = CallObjectiveUtils.CallObjectivesWithinDateRange(attendee, origDate, eObjectState.eObjStateNone);
                    var attendeeNewObjectives = CallObjectiveUtils.CallObjectivesWithinDateRange(attendee, newStartDateTime, eObjectState.eObjStateNone);
                    disAssoc.AddRange(CallObjectiveUtils.CallObjectivesNotCompletedExcept(attendeeOrigObjectives, attendeeNewObjectives));
                }
            }

            // Check and confirm disassociation of Call Objectives
            if (disAssoc.Count > 0)
            {
                string Message = "Selected Call Objectives will be removed from this Call Report.  Would you like to continue?";
                // The yes callback moves and redraws; the no callback only redraws, which returns
                // the dragged button to the item's unchanged position.
                var dlg = new TortenexWarningYesNo(
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ALERT_TO_REMOVE_CALLOBJECTIVE,
                        MessageCatalogConstants.MSG_CAT_CALLREPORT, Message),
                    (obj, arg) =>
                    {
                        MoveCallReportItem(item, offsetCol, offsetRow, offsetMinutes, disAssoc);
                        this.ProxyWeekView.RefreshDisplay();
                    }, (obj, arg) => { this.ProxyWeekView.RefreshDisplay(); });
                dlg.Show(button);
            }
            else
            {
                MoveCallReportItem(item, offsetCol, offsetRow, offsetMinutes, disAssoc);
                this.ProxyWeekView.RefreshDisplay();
            }

            // Update the Labels (could be due to the time boundry change)
            this.ProxyWeekView.UpdateCalendarLabels();
        }

        /// <summary>
        /// Applies the move. CurrentDate and StartTime shift by the same days and minutes, the
        /// call's date time and date take the new value, and conflicts are checked for the account
        /// on the new day. Only the two date fields are saved, and attendee calls get their own
        /// updates. The view then moves the item, an automatic send is triggered, and remote
        /// meetings are rescheduled. Merging stays off until finally, which also runs when an
        /// exception ends the work early.
        /// </summary>
        private async void MoveCallReportItem(VMCalendarItem item, int offsetCol, int offsetRow,
            int offsetMinutes, List<MCallObjective> disAssoc)
        {
            var startDateTime = GetConcreteDateTime(item.CallData);
            if (startDateTime == null)
                return;

            try
            {
                CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(false);

                CallObjectiveUtils.DisassociateCallObjectives(disAssoc);

                var oldDate = item.CurrentDate;
                var newStartDateTime = startDateTime.Value.AddDays(offsetCol).AddMinutes(offsetMinutes);
                item.CurrentDate = item.CurrentDate.AddDays(offsetCol);
                item.CallData.call_datetime__v = newStartDateTime;
                item.CallData.call_date__v = newStartDateTime.Date;
                item.StartTime = item.StartTime.AddDays(offsetCol).AddMinutes(offsetMinutes);
                item.CallData.IsChanged_vod = true;
                item.HasCallConflict = MCallPlanning.getConflictedCallsForAccount(item.CallData.account__v,
                    newStartDateTime.ToString("yyyy-MM-dd"), item.CallData.id);

                //Save call2 record
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = EnumCalendarDataType.call2__v.ToString();
                dataService.SelectFields = new HashSet<string>() { "call_datetime__v", "call_date__v" };
                dataService.Save(item.CallData);

                //Save other attendees
                var attendeeSobjects = MyScheduleCallFunc.BuildAttendeeCallDateUpdates(item, newStartDateTime);
                if (attendeeSobjects.Count > 0)
                {
                    dataService.Save(attendeeSobjects);
                }

                // oldDate was taken before CurrentDate shifted, so the view can move the item from
                // its old day to its new one.
                this.ProxyWeekView.MoveCalendarItem(oldDate, item.CurrentDate, item);

                RealTimeSyncUtils.TriggerAutoSend();

                // Reschedule remote meetings (Engage and/or MS Teams) after movement
                await TryRescheduleRemoteMeetingsAfterDragAsync(item);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Merge status is restored from the current navigation state instead of being set
                // back to true.
                CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            }
        }

        /// <summary>
        /// Reschedules a remote meeting after a call moves. An Engage meeting counts when the
        /// call's type is Engage, the meeting is not blocked and there is a meeting id; a Teams
        /// meeting counts when the type is Teams and there is a Teams meeting id. With neither, it
        /// returns at once. A spinner covers the update and is always hidden afterwards. On failure
        /// an error dialog is shown; after an Engage success the user may be asked to send
        /// invitations.
        /// </summary>
        private async Task TryRescheduleRemoteMeetingsAfterDragAsync(VMCalendarItem item)
        {
            var callData = item.CallData;

            // Check if call has an active Engage meeting
            bool hasEngageMeeting = callData.RemoteMeetingType == RemoteMeetingType.Engage
                                    && !callData.IsEngageMeetingBlocked
                                    && StringExtensions.IsSomething(callData.remote_meeting__v);

            // Check if call has an active MS Teams meeting
            bool hasMSTeamsMeeting = callData.RemoteMeetingType == RemoteMeetingType.MicrosoftTeams
                                     && StringExtensions.IsSomething(callData.ms_teams_remote_meeting__v);

            if (!hasEngageMeeting && !hasMSTeamsMeeting)
            {
                return;
            }

            // Create and show spinner control
            string progressTitle = MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_SCHEDULING", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Schedule Meeting");
            var spinner = new SpinnerControl(progressTitle);
            var progress = new GenericPagePopup(spinner);
            progress.Show(false);

            bool success = false;
            try
            {
                // Only one branch can run, because the two flags test different values of
                // RemoteMeetingType. Each branch also reschedules the other kind of meeting when
                // the call has one.
                if (hasEngageMeeting)
                {
                    success = await RescheduleEngageActiveMeetingAsync(callData);
                }
                else if (hasMSTeamsMeeting)
                {
                    success = await RescheduleMSTeamsActiveMeetingAsync(callData);
                }
            }
            catch (Exception)
            {
                // Ignore exceptions from reschedule
            }
            finally
            {
                progress.Hide();
            }

            // Show error if reschedule failed
            if (!success)
            {
                var title = MessageManager.getMessageCatalogWithDefault("meeting_not_scheduled_title__v", MessageCatalogConstants.MSG_CAT_ENGAGE__V, "Meeting Not Scheduled");
                var message = MessageManager.getMessageCatalogWithDefault("engage_meeting_not_scheduled__v", MessageCatalogConstants.MSG_CAT_ENGAGE__V, "Remote Meeting could not be scheduled");
                await new TortenexMessageOK(title, message).Show();
                return;
            }

            // Handle email invitation prompt for Engage meetings
            if (hasEngageMeeting &&
                VMEngageMeetingSchedule.IsSendInvitationsEnabled(Utils.ApprovedEmailEntryPoint.RemoteMeeting) &&
                AnyMissingEmailInvitations(item))
            {
                bool userSaidYes = await AskSendEmailInvitation();
                if (userSaidYes)
                {
                    // The call report view model is built in read state from the call id and
                    // record type, and initialised before the invite is sent.
                    var vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>().CreateInstance(callData.id, EnumCalendarDataType.call2__v.ToString(), callData.object_type__v, eObjectState.Read) as VMCallReport;
                    vm?.PostInitInstance();
                    vm?.SendAEInvite();
                }
            }
        }

        /// <summary>
        /// Loads the Engage meeting record, and fails when it is missing or has no external id.
        /// After a successful update, a Teams meeting on the same call is updated too when its
        /// record is marked scheduled and has an external id; that second result does not change
        /// the returned value.
        /// </summary>
        private async Task<bool> RescheduleEngageActiveMeetingAsync(MCall callData)
        {
            var remoteMeeting = DataServiceUtils.GetObjectFromId("remote_meeting__v", callData.remote_meeting__v) as MRemoteMeeting;
            if (remoteMeeting == null || StringExtensions.IsNothing(remoteMeeting.vexternal_id__v))
            {
                return false;
            }

            bool success = await RescheduleEngageMeetingAsync(callData, remoteMeeting);

            // Cross-reschedule MS Teams if exists
            if (success && StringExtensions.IsSomething(callData.ms_teams_remote_meeting__v))
            {
                var msTeamsRmAfterAE = DataServiceUtils.GetObjectFromId("remote_meeting__v", callData.ms_teams_remote_meeting__v) as MRemoteMeeting;
                if (msTeamsRmAfterAE != null && msTeamsRmAfterAE.scheduled__v && StringExtensions.IsSomething(msTeamsRmAfterAE.vexternal_id__v))
                {
                    await RescheduleMSTeamsMeetingAsync(callData, msTeamsRmAfterAE);
                }
            }

            return success;
        }

        /// <summary>
        /// Updates the Teams meeting first; on success it also updates the Engage meeting when the
        /// call has one that is not blocked and has an external id. Only the Teams result is
        /// returned.
        /// </summary>
        private async Task<bool> RescheduleMSTeamsActiveMeetingAsync(MCall callData)
        {
            var remoteMeeting = DataServiceUtils.GetObjectFromId("remote_meeting__v", callData.ms_teams_remote_meeting__v) as MRemoteMeeting;
            if (remoteMeeting == null || StringExtensions.IsNothing(remoteMeeting.vexternal_id__v))
            {
                return false;
            }

            bool success = await RescheduleMSTeamsMeetingAsync(callData, remoteMeeting);

            // Cross reschedule Engage if exists
            if (success && StringExtensions.IsSomething(callData.remote_meeting__v) && !callData.IsEngageMeetingBlocked)
            {
                var engageRemoteMeeting = DataServiceUtils.GetObjectFromId("remote_meeting__v", callData.remote_meeting__v) as MRemoteMeeting;
                if (engageRemoteMeeting != null && StringExtensions.IsSomething(engageRemoteMeeting.vexternal_id__v))
                {
                    await RescheduleEngageMeetingAsync(callData, engageRemoteMeeting);
                }
            }

            return success;
        }

        /// <summary>
        /// Builds an update request from the call and meeting with no extra records and sends it
        /// under the meeting's external id. The first item of the result is the success flag. It is
        /// written to scheduled__v, with the current time on success and no time on failure, and
        /// only those two fields are saved. Any exception returns false.
        /// </summary>
        private async Task<bool> RescheduleEngageMeetingAsync(MCall callData, MRemoteMeeting remoteMeeting)
        {
            try
            {
                var scheduleMeetingUtils = CommonServiceLocator.ServiceLocator.Current.GetInstance<IScheduleRemoteMeetingUtils>();

                var request = scheduleMeetingUtils.CreateScheduleMeetingRequest(callData, remoteMeeting, new List<SObject>());

                var result = await scheduleMeetingUtils.UpdateMeetingAsync(request, remoteMeeting.vexternal_id__v);
                bool isSuccess = result.Item1;

                remoteMeeting.SetScheduledAndScheduledDateTime(isSuccess, isSuccess ? DateTime.Now : null);
                var ds = DataServiceFactory.GetInstance();
                ds.ObjectName = "remote_meeting__v";
                ds.SelectFields = new HashSet<string> { "scheduled__v", "scheduled_datetime__v" };
                ds.Save(remoteMeeting);

                return isSuccess;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Sends the meeting name, the call start in UTC in round-trip "o" format, and the duration
        /// in minutes. A call without a date time uses the current time, and one without a duration
        /// uses 30. Success means a response whose Status is "SUCCESS"; a null response counts as
        /// failure. The result is saved to the meeting record the same way as in the Engage path.
        /// </summary>
        private async Task<bool> RescheduleMSTeamsMeetingAsync(MCall callData, MRemoteMeeting remoteMeeting)
        {
            try
            {
                var msTeamsMeetingService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMSTeamsRemoteMeetingService>();

                // Create update request
                var request = new DataModelsShared.RemoteMeeting.MSTeamsUpdateRequest(
                    remoteMeeting.meeting_name__v,
                    (callData.call_datetime__v ?? DateTime.Now).ToUniversalTime().ToString("o"),
                    (int)(callData.duration__v ?? 30)
                );

                // Call MS Teams API
                var response = await msTeamsMeetingService.UpdateMSTeamsMeeting(remoteMeeting.vexternal_id__v, request);
                bool isSuccess = response?.Status == "SUCCESS";

                // scheduled__v reflects the reschedule result
                remoteMeeting.SetScheduledAndScheduledDateTime(isSuccess, isSuccess ? DateTime.Now : null);
                var ds = DataServiceFactory.GetInstance();
                ds.ObjectName = "remote_meeting__v";
                ds.SelectFields = new HashSet<string> { "scheduled__v", "scheduled_datetime__v" };
                ds.Save(remoteMeeting);

                return isSuccess;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true for every item, so whether the invitation prompt appears depends only on
        /// the meeting being Engage and invitations being enabled.
        /// </summary>
        private bool AnyMissingEmailInvitations(VMCalendarItem item)
        {
            // Simple approach: if Engage meeting exists, assume there are potential missing invitations
            return true;
        }

        /// <summary>
        /// Turns the callback-based warning dialog into an awaitable answer. The yes and no
        /// callbacks complete the TaskCompletionSource with true or false, and TrySetResult keeps
        /// the first answer if both fire. The method awaits the dialog's Show, then the answer.
        /// </summary>
        private async Task<bool> AskSendEmailInvitation()
        {
            string title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SEND_INVITATION, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Send Invitation");
            string message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SEND_INVITATIONS_PROMPT, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
                "You have not sent invitations for this Engage Meeting. Would you like to send invitations now?");

            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            var dialog = new TortenexWarning(title, message,
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "No"),
                (s, e) => tcs.TrySetResult(true),
                (s, e) => tcs.TrySetResult(false),
                new List<string>());
            await dialog.Show();
            return await tcs.Task;
        }

        /// <summary>
        /// Saves the new duration in minutes on the item and its call, writing only duration__v. It
        /// then triggers an automatic send and has the parent view resize and redraw the item.
        /// Merging is paused meanwhile and restored in finally.
        /// </summary>
        private async void ResizeCalendarItemCallReport(VMCalendarItem item, int newDuration)
        {
            try
            {
                CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(false);

                item.Duration = newDuration;
                item.CallData.IsChanged_vod = true;
                item.CallData.duration__v = newDuration;
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = EnumCalendarDataType.call2__v.ToString();
                dataService.SelectFields = new HashSet<string>() { "duration__v" };
                dataService.Save(item.CallData);

                RealTimeSyncUtils.TriggerAutoSend();

                this.ProxyWeekView.ResizeCalendarItem(item, newDuration);
                this.ProxyWeekView.RefreshDisplay(false);
            }
            finally
            {
                CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            }
        }

        #region Item Clicked

        /// <summary>
        /// Set when a drag ends, so the click that a touch release raises right afterwards is
        /// skipped once; CalendarItem_Click clears it on every click.
        /// </summary>
        private bool skipButtonClick;
        /// <summary>
        /// True between the start and the end of a resize.
        /// </summary>
        private bool isResizing = false;
        private Point saveResizePoint;
        /// <summary>
        /// Button height when the resize started; a release at the same height counts as no change.
        /// </summary>
        private double origResizeHeight;
        /// <summary>
        /// Flyout opened by the apply call cycle menu item, kept so CloseApplyCallCycleFlyout can
        /// close it.
        /// </summary>
        private Microsoft.UI.Xaml.Controls.Flyout _applyCallCycleFlyout;

        /// <summary>
        /// Tag on the placeholder text added to a tapped slot; flyOut_Closed uses it to find and
        /// remove that text.
        /// </summary>
        private const string NEW_EVENT_TAG = "NewEventText";

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the item's popup unless the click follows a drag. The item is validated first, and
        /// the popup is skipped when validation fails. The skip flag is cleared afterwards, so only
        /// one click is swallowed per drag.
        /// </summary>
        private async void CalendarItem_Click(object sender, RoutedEventArgs e)
        {
            #region Click Item
            Button btn = sender as Button;
            if (btn != null)
            {
                if (!skipButtonClick)
                {
                    VMCalendarItem item = btn.Tag as VMCalendarItem;
                    if (item != null)
                    {
                        if (!await SchedulerInfo.ValidateCalendarItemAsync(item))
                        {
                            return;
                        }
                        this.ProxyWeekView.ShowCalendarPopup(btn);
                    }
                }
                skipButtonClick = false;
            }
            #endregion
        }
        #endregion

        #region MouseEvents (optional)
        /// <summary>
        /// Captures the pointer on press and releases it on release. While exactly one pointer is
        /// captured, PointerMoved centres the button on the pointer position relative to the
        /// window.
        /// </summary>
        private void CalendarItem_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                btn.CapturePointer(e.Pointer);
            }
        }

        private void CalendarItem_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                btn.ReleasePointerCapture(e.Pointer);
            }
        }

        private void CalendarItem_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null && btn.PointerCaptures != null && btn.PointerCaptures.Count == 1)
            {
                PointerPoint ptr = e.GetCurrentPoint(null);
                Microsoft.UI.Xaml.Controls.Canvas.SetLeft(btn, ptr.Position.X - btn.ActualWidth / 2);
                Microsoft.UI.Xaml.Controls.Canvas.SetTop(btn, ptr.Position.Y - btn.ActualHeight / 2);
            }
        }
        private void StackPanel_DragOver(object sender, Microsoft.UI.Xaml.DragEventArgs e)
        {
        }
        private void StackPanel_Tapped(object sender, TappedRoutedEventArgs e)
        {

        }
        /// <summary>
        /// Turns a panel green while the pointer is over it and yellow after the pointer leaves.
        /// </summary>
        private void StackPanel_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            StackPanel sp = sender as StackPanel;
            if (sp != null)
            {
                sp.Background = panelColorGreen;
            }
        }

        private void StackPanel_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            StackPanel sp = sender as StackPanel;
            if (sp != null)
            {
                sp.Background = panelColorYellow;
            }
        }

        /// <summary>
        /// Handles a tap on an empty slot, when not in cycle mode and when the scheduler allows new
        /// items. It works out the slot's time from its row and opens a menu: time off when time
        /// off may be added, and call plus apply call cycle when calls may be added. The slot is
        /// highlighted and shows "New Event" text while the menu is open.
        /// </summary>
        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var dockPanel = sender as Microsoft.UI.Xaml.Controls.Grid;
            var schedulerPageViewModel = DataContext as VMScheduler;
            if (dockPanel != null && !IsCycleViewMode && schedulerPageViewModel.EnableNewButton)
            {
                // OriginalSource is the slot only when the tap lands on the slot panel itself;
                // taps on item buttons or other elements open nothing.
                StackPanel slotClicked = e.OriginalSource as StackPanel;
                if (slotClicked != null)
                {
                    int row = Microsoft.UI.Xaml.Controls.Grid.GetRow(slotClicked);
                    selectedDateTime = this.Date.Date.AddMinutes(row * 30);

                    var flyOutItems = new List<TortenexMenuFlyoutItem>();

                    if (SchedulerInfo.GetOperations(EnumCalendarDataType.time_off_territory__v, EnumOperationType.Add))
                    {
                        flyOutItems.Add(SchedulerViewInfo.CalendarMenuItemToT);
                    }

                    if (SchedulerInfo.GetOperations(EnumCalendarDataType.call2__v, EnumOperationType.Add))
                    {
                        flyOutItems.Add(SchedulerViewInfo.CalendarMenuItemCall);
                        flyOutItems.Add(SchedulerViewInfo.CalendarMenuItemApplyCallCycle);
                    }

                    if (flyOutItems.Count > 0)
                    {
                        var originalPanelColor = slotClicked.Background;
                        // The original brush is captured before the highlight so flyOut_Closed can
                        // put it back.
                        slotClicked.Background = Microsoft.UI.Xaml.Application.Current.Resources["LightTeal"] as SolidColorBrush;
                        slotClicked.Children.Add(NewEventText);

                        var menuFlyout = MenuFlyout.GetMenuFlyout(slotClicked, flyOutItems);
                        //This tuple is used to restore the panel color when the flyout is cancelled
                        menuFlyout.Tag = new Tuple<StackPanel, Brush>(slotClicked, originalPanelColor);
                        menuFlyout.Closed += new EventHandler<object>(flyOut_Closed);
                        menuFlyout.IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Closes the apply call cycle flyout, and does nothing when none has been opened.
        /// </summary>
        public void CloseApplyCallCycleFlyout()
        {
            if (_applyCallCycleFlyout != null)
            {
                Utils.FlyoutHelper.SetIsOpen(_applyCallCycleFlyout, false);
            }
        }

        /// <summary>
        /// Builds a new TextBlock on every read, so each tapped slot gets its own placeholder.
        /// </summary>
        private TextBlock NewEventText
        {
            get
            {
                return new TextBlock()
                {
                    Text = MessageManager.getMessageCatalogWithDefault("NEW_EVENT", MessageCatalogConstants.MSG_CAT_SCHEDULER, "New Event"),
                    Foreground = Microsoft.UI.Xaml.Application.Current.Resources["White"] as SolidColorBrush,
                    Style = Microsoft.UI.Xaml.Application.Current.Resources["SFProTextSemiBold13"] as Microsoft.UI.Xaml.Style,
                    Margin = new Thickness(6, 2, 0, 13),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    Tag = NEW_EVENT_TAG
                };
            }
        }

        /// <summary>
        /// Runs when the new-item menu closes, whether or not an item was picked. The slot's colour
        /// is restored and its placeholder removed, then the chosen item acts. Call opens the
        /// account lookup if the slot time passes the back-dating check, otherwise shows the
        /// back-dating message. Time off navigates to a new time off record for that date. Apply
        /// call cycle opens its flyout to the right of the slot.
        /// </summary>
        private void flyOut_Closed(object sender, object e)
        {
            TortenexFlyout flyOut = sender as TortenexFlyout;
            if (flyOut != null)
            {
                if (flyOut.Tag is Tuple<StackPanel, Brush>)
                {
                    var tuple = flyOut.Tag as Tuple<StackPanel, Brush>;
                    if (tuple.Item1 != null && tuple.Item2 != null)
                    {
                        tuple.Item1.Background = tuple.Item2;
                        // Only the placeholder carries NEW_EVENT_TAG, so any other text in the
                        // slot stays.
                        var newDayTextBlock = tuple.Item1.Children.OfType<TextBlock>().FirstOrDefault(t => t.Tag.ToString() == NEW_EVENT_TAG);
                        if (newDayTextBlock != null)
                        {
                            tuple.Item1.Children.Remove(newDayTextBlock);
                        }
                    }
                }

                var menuFlyout = flyOut.Content as MenuFlyout;
                if (menuFlyout != null)
                {
                    // A negative SelectedItem means the menu closed without a choice, so only the
                    // slot restore above takes effect.
                    if (menuFlyout.SelectedItem >= 0)
                    {
                        INavigationService navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>();

                        if (menuFlyout.ListMenuItems[menuFlyout.SelectedItem].Equals(SchedulerViewInfo.CalendarMenuItemCall))
                        {
                            if (VMCallUtils.IsCallBackDatingValid(selectedDateTime))
                            {
                                OpenAccountLookup(menuFlyout.PlacementTarget);
                            }
                            else
                            {
                                string messageString = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CALL_BACKDATE_WARNING,
                                    MessageCatalogConstants.MSG_CAT_CALLREPORT, "You may not save a call more than {0} days in the past."), VMCallUtils.CALL_BACKDATE_THRESHOLD);
                                TortenexMessageOK.ShowMessage(messageString, menuFlyout.PlacementTarget);
                            }
                        }
                        else if (menuFlyout.ListMenuItems[menuFlyout.SelectedItem].Equals(SchedulerViewInfo.CalendarMenuItemToT))
                        {
                            Dictionary<string, object> parameters = new Dictionary<string, object>();
                            parameters.Add("date__v", selectedDateTime.Date);
                            var vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>().CreateInstance(
                                                null, EnumCalendarDataType.time_off_territory__v.ToString(), null, eObjectState.New, parameters);
                            navigationService.Navigate(EnumCalendarDataType.time_off_territory__v.ToString(), vm);
                        }
                        else if (menuFlyout.ListMenuItems[menuFlyout.SelectedItem].Equals(SchedulerViewInfo.CalendarMenuItemApplyCallCycle))
                        {
                            // The flyout's content gets this control as ParentCtrl and the
                            // scheduler view model as DataContext, and the flyout is kept in
                            // _applyCallCycleFlyout so it can be closed later.
                            _applyCallCycleFlyout = new Microsoft.UI.Xaml.Controls.Flyout
                            {
                                FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["SunriseFlyoutStyle"] as Microsoft.UI.Xaml.Style,
                                Content = new ApplyCallCycleWeekFlyout
                                {
                                    ParentCtrl = this,
                                    DataContext = DataContext as VMScheduler
                                },
                                Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Right
                            };
                            Utils.FlyoutHelper.SetParent(_applyCallCycleFlyout, menuFlyout.PlacementTarget);
                            Utils.FlyoutHelper.SetIsOpen(_applyCallCycleFlyout, true);
                        }
                    }
                }
            }
        }
        #endregion

        #region AccountLookup
        /// <summary>
        /// Opens a light-dismiss popup holding the account lookup. The slot is kept in Tag as the
        /// anchor for any back-dating message, and popup_Closed picks up the selection.
        /// </summary>
        private void OpenAccountLookup(Microsoft.UI.Xaml.FrameworkElement placementTarget)
        {
            var popup = new Microsoft.UI.Xaml.Controls.Primitives.Popup()
            {
                XamlRoot = App.XamlRoot,
                VerticalOffset = 0,
                HorizontalOffset = 0,
                IsLightDismissEnabled = true,
                Tag = placementTarget
            };

            popup.Child = LookupAcctCycle.GetLookupAcctCycle(popup, true, false, SchedulerInfo.enable_child_account__v);
            popup.Closed += new EventHandler<object>(popup_Closed);
            popup.IsOpen = true;
        }

        /// <summary>
        /// Reads the lookup's selection when the popup closes. Nothing happens without a selection,
        /// or when its cycle data contains a back date. Otherwise a progress window is shown and a
        /// one-second timer defers ProcessCallAdds, so scheduling runs on a later tick, after the
        /// window has been shown.
        /// </summary>
        void popup_Closed(object sender, object e)
        {
            var popUp = sender as Microsoft.UI.Xaml.Controls.Primitives.Popup;
            if (popUp != null)
            {
                popUp.Closed -= new EventHandler<object>(popup_Closed);
                var border = popUp.Child as Microsoft.UI.Xaml.Controls.Border;
                if (border != null)
                {
                    var lookUp = border.Child as LookupAcctCycle;
                    if (lookUp != null)
                    {
                        recLookup = lookUp.SelectedData;

                        if (recLookup != null)
                        {
                            // Validate Call-Back dates
                            if (SchedulerViewInfo.BackDateInCycleDataOccurs(recLookup.Cycle, popUp.Tag as Microsoft.UI.Xaml.FrameworkElement))
                            {
                                return;
                            }

                            cProgress = GenProgress.ShowProgress(SchedulerInfo.LABEL_ADDING_DATA_PLEASE_WAIT);
                            timer = new DispatcherTimer();
                            timer.Tick += timer_Tick;
                            timer.Interval = new TimeSpan(0, 0, 0, 1);
                            timer.Start();
                        }
                    }
                }
            }
        }

        GenProgress cProgress;

        /// <summary>
        /// The timer is stopped first, so ProcessCallAdds runs only once per selection.
        /// </summary>
        private void timer_Tick(object sender, object e)
        {
            timer.Stop();
            ProcessCallAdds();
        }

        /// <summary>
        /// Schedules a 30-minute call for the chosen account at the tapped slot time, passing the
        /// child account's parent when a child account was chosen. It then opens My Schedule in
        /// week view on the returned date, with CloseCProgressPopup as the callback that closes the
        /// progress window.
        /// </summary>
        private void ProcessCallAdds()
        {
            if (recLookup == null)
                return;

            var parent = recLookup.ChildAccount != null ? recLookup.ChildAccount.parent_account__v : "";
            var newDateTime = MCallPlanning.scheduleCalls(recLookup.Account.id, selectedDateTime, 8, CallScheduleCallerType.MySchedule, 30, parent);
            MyScheduleView.OpenMySchedule(CalendarViewType.Week, newDateTime, this, CloseCProgressPopup);
        }

        private void CloseCProgressPopup()
        {
            if (cProgress != null)
            {
                cProgress.CloseProgressBar();
            }
        }
        #endregion

        /// <summary>
        /// Selection from the last account lookup, set in popup_Closed and read by ProcessCallAdds.
        /// </summary>
        GenLookupData recLookup;
        DispatcherTimer timer;

        #region Utils
        /// <summary>
        /// Returns a concrete DateTime from a call2 object.
        /// First checks call_datetime__v, if that is null then checks the call_date__v, and if that
        /// is also null then returns null.
        /// </summary>
        /// <param name="call"></param>
        /// <returns></returns>
        private DateTime? GetConcreteDateTime(MCall call)
        {
            if (call != null)
            {
                if (call.call_datetime__v != null)
                    return call.call_datetime__v.Value;

                if (call.call_date__v != null)
                    return call.call_date__v.Value;
            }
            return null;
        }
        #endregion
    }
}
