/*
 * Creates the day header cells of the list scheduler in code and keeps them in step with the view
 * model. It also handles taps on headers and content cells. PrepareHeaderColumns must run first:
 * it creates one Grid per column with three named labels. RefreshHeaderDisplay then finds those
 * labels by name, writes dates and call counts, tags each header with its date, and publishes a
 * column mask in application resources. A content-cell tap creates or finds a call on that
 * column's date and, for a new call, opens a flyout. The shared fields _selectedCellData, _flyout
 * and _vmCalendarItem tie the tap, the flyout-closed handler and the edit and delete commands
 * together.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.Controls.Scheduler.Converters;
using SeltaVo.View.Utility;
using SeltaVo.Settings;
using SeltaVo.Localization;
using System.Linq;
using Tortenex.CrmDesktop.Views.Controls;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public class ListSchedulerViewContent
    {
        private readonly VMListScheduler _viewModel;
        private readonly Grid _headerColumnsGrid;
        /// <summary>
        /// These are the header grids made by PrepareHeaderColumns, kept so their event handlers
        /// can be detached before a rebuild or in CleanUp.
        /// </summary>
        private List<Grid> DayHeaders = new List<Grid>();
        private List<FrameworkElement> ContentBoxes = new List<FrameworkElement>();
        private ListSchedulerView _ctrl;
        /// <summary>
        /// This is the call last shown in the flyout. The edit and delete commands act on whatever
        /// it holds when they run.
        /// </summary>
        private VMCalendarItem _vmCalendarItem;

        /// <summary>
        /// Both labels come from the common message catalog, falling back to the English text.
        /// </summary>
        public string OpenCallLabel
        {
            get => MessageManager.getMessageCatalogWithDefault("OPENCALL", MessageCatalogConstants.MSG_CAT_COMMON, "OpenCall now");
        }

        public string DeleteLabel
        {
            get => MessageManager.getMessageCatalogWithDefault("DELETE", MessageCatalogConstants.MSG_CAT_COMMON, "Delete");
        }

        public ListSchedulerViewContent(VMListScheduler vm, Grid headerColumnsGrid, ListSchedulerView ctrl)
        {
            _ctrl = ctrl;
            _viewModel = vm;
            _headerColumnsGrid = headerColumnsGrid;
        }

        /// <summary>
        /// This is the single cell currently marked selected. ResetSelectedItem and _flyout_Closed
        /// keep at most one cell selected.
        /// </summary>
        private SchedulerCellData _selectedCellData;

        /// <summary>
        /// Tapped handlers are detached before the old headers are dropped, so a rebuild leaves no
        /// stale handlers behind. MaxSchedulerColumns must be at least 1, because DayHeaders[0] is
        /// indexed at the end.
        /// </summary>
        public void PrepareHeaderColumns()
        {
            foreach (Grid gd in DayHeaders)
            {
                gd.Tapped -= DowPane_Tapped;
            }

            _headerColumnsGrid.Children.Clear();
            DayHeaders.Clear();


            for (int i = 0; i < _viewModel.MaxSchedulerColumns; i++)
            {
                var gd = new Grid() { Background = new SolidColorBrush(Colors.Transparent) };
                gd.HorizontalAlignment = HorizontalAlignment.Stretch;
                gd.Margin = new Thickness(0.0, 18.666619999999998, 0.0, 18.666619999999998);
                // Visibility binds to SchedulerDisplayMode on the inherited DataContext. The
                // column index is passed as a string parameter, the same form
                // ListSchedulerValidColumns.IsValid parses.
                gd.SetBinding(Grid.VisibilityProperty, new Binding()
                {
                    Path = new PropertyPath("SchedulerDisplayMode"),
                    Converter = new SchedulerDayVisibilityConverter(),
                    ConverterParameter = i.ToString(),
                });

                var rowLabel = new RowDefinition() { Height = GridLength.Auto };
                var rowintList = new RowDefinition() { Height = GridLength.Auto };
                // The star row takes the leftover height, and the bottom-aligned counter sits in
                // it, which pins the counter to the bottom of the header.
                var rowSpaceStick = new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Star) };

                gd.RowDefinitions.Add(rowLabel);
                gd.RowDefinitions.Add(rowintList);
                gd.RowDefinitions.Add(rowSpaceStick);

                // Each label's Name is what UpdateCalendarLabelAttributes searches for. Its text
                // is only a placeholder until RefreshHeaderDisplay runs.
                TextBlock NameOfDay = DayHeaderTextBox("NameOfDay", i, 0);
                TextBlock DayOfMonth = DayHeaderTextBox("DayOfMonth", i, 1);
                TextBlock NumOfCalls = DayHeaderTextBox("CallCounter", i, 2);
                NumOfCalls.VerticalAlignment = VerticalAlignment.Bottom;

                gd.Children.Add(NameOfDay);
                gd.Children.Add(DayOfMonth);
                gd.Children.Add(NumOfCalls);

                Grid.SetColumn(gd, i);
                _headerColumnsGrid.Children.Add(gd);
                gd.Tapped += DowPane_Tapped;
                DayHeaders.Add(gd);
            }

            // Only the first header's width is tracked, since all columns are treated as equally
            // wide.
            DayHeaders[0].SizeChanged += HeaderSizeChanged;
        }

        /// <summary>
        /// Tag must already hold a DateTime set by RefreshHeaderDisplay. A null Tag makes the
        /// unboxing cast throw.
        /// </summary>
        private void DowPane_Tapped(object sender, TappedRoutedEventArgs e)
        {
            Grid item = sender as Grid;

            if (!(item is null))
            {
                DateTime date = (DateTime)item.Tag;
                var view = item.GetFirstAncestorOfType<MySchedule.MyScheduleView>();

                if (view is not null)
                {
                    view.ShowDayViewWithTargetDate(date);
                }
            }
        }

        private void HeaderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Grid element = sender as Grid;
            if (!(element is null))
            {
                // The measured width of one column is kept in the header grid's Tag.
                _headerColumnsGrid.Tag = element.ActualWidth;
            }
        }

        /// <summary>
        /// dateStamp drives the labels and, in Days10 mode, skips weekend days. It also becomes the
        /// Tag that a header tap navigates to, so the tagged date always matches the label. A
        /// content cell keeps its own column date; see ContentBoxTappedAsync.
        /// </summary>
        public void RefreshHeaderDisplay()
        {
            // dateStamp moves one day after each header and, in Days10 mode, is passed through the
            // weekend skip before use. So with Saturday and Sunday as the weekend, a Friday start
            // labels the headers Friday, Monday, Tuesday and so on.
            DateTime dateStamp = _viewModel.GetAbsoluteFirstDayInScheduler(out int nCount);
            DateTime firstDay = dateStamp;
            foreach (Grid gd in DayHeaders)
            {
                if (_viewModel.SchedulerDisplayMode == ListSchedulerMode.Days10)
                {
                    dateStamp = LocalizationUtils.LocaleSkipWeekends(dateStamp);
                }

                gd.Tag = dateStamp;
                UpdateCalendarLabelAttributes(gd, dateStamp);
                dateStamp = dateStamp.AddDays(1);
            }

            // Valid columns are worked out from the unskipped first day.
            PrepareListSchedulerValidColumns(firstDay, _viewModel.MaxSchedulerColumns, _viewModel.SchedulerDisplayMode);
        }

        /// <summary>
        /// SizeChanged is detached before Clear, because the first header can no longer be reached
        /// afterwards. The child grids stay in _headerColumnsGrid.
        /// </summary>
        public void CleanUp()
        {
            if (DayHeaders.Count > 0) DayHeaders[0].SizeChanged -= HeaderSizeChanged;
            foreach (Grid gd in DayHeaders)
            {
                gd.Tapped -= DowPane_Tapped;
            }

            DayHeaders.Clear();
        }

        /// <summary>
        /// The FifteenPT resource must be a boxed double, or the cast throws.
        /// </summary>
        private TextBlock DayHeaderTextBox(string name, int index, int whichRow)
        {
            TextBlock label = new TextBlock()
            {
                Text = name + index.ToString(),
                Name = name,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Center,
                Height = (double)Application.Current.Resources["FifteenPT"],
                Style = Application.Current.Resources["SFProTextRegular12"] as Style,
            };

            Grid.SetRow(label, whichRow);
            return label;
        }

        /// <summary>
        /// The method quietly does nothing unless all three named labels are found. Colour
        /// precedence is: today's date gets orange, a weekend gets warm grey, and any other day
        /// gets text grey.
        /// </summary>
        private void UpdateCalendarLabelAttributes(Grid gd, DateTime date)
        {
            TextBlock nameOfDay = ViewUtils.FindChildControl<TextBlock>(gd, "NameOfDay");
            TextBlock dayOfMonth = ViewUtils.FindChildControl<TextBlock>(gd, "DayOfMonth");
            TextBlock callCount = ViewUtils.FindChildControl<TextBlock>(gd, "CallCounter");

            if (nameOfDay is null || dayOfMonth is null || callCount is null)
            {
                return;
            }

            // "dddd" gives the full day name. The denser modes switch to "ddd", the abbreviated
            // name, so the label fits a narrow column.
            string format = "dddd";

            // Handle some custom display modes to use abbrev day names.
            if (_viewModel.SchedulerDisplayMode == ListSchedulerMode.Days10
                || _viewModel.SchedulerDisplayMode == ListSchedulerMode.Days14
                || _viewModel.SchedulerDisplayMode == ListSchedulerMode.LastActivityDates)
            {
                format = "ddd";
            }

            System.Globalization.CultureInfo culture = LocalizationUtils.Culture.Clone() as System.Globalization.CultureInfo;
            nameOfDay.Text = date.ToString(format, culture);
            // "d" is the culture's short date pattern.
            dayOfMonth.Text = date.ToString("d", culture);

            if (date.Date == DateTime.Today.Date)
            {
                nameOfDay.Foreground = Application.Current.Resources["TortenexDarkOrange"] as SolidColorBrush;
                dayOfMonth.Foreground = Application.Current.Resources["TortenexDarkOrange"] as SolidColorBrush;
            }
            else
            {
                if (LocalizationUtils.LocaleIsWeekend(date))
                {
                    nameOfDay.Foreground = Application.Current.Resources["WarmGrey"] as SolidColorBrush;
                    dayOfMonth.Foreground = Application.Current.Resources["WarmGrey"] as SolidColorBrush;
                }
                else
                {
                    nameOfDay.Foreground = Application.Current.Resources["TextGrey"] as SolidColorBrush;
                    dayOfMonth.Foreground = Application.Current.Resources["TextGrey"] as SolidColorBrush;
                }
            }

            // Rudimentary call counter, just lists the # of active data calls.
            int callEntries = GetCallCountForDate(date);
            GetCallCountForDate(date);

            // The count includes only entries flagged IsDataCall.
            callCount.Text = $"{callEntries}";
        }

        public void RefreshContentDisplay()
        {
            _viewModel.RaiseDatalistChanged();
        }

        /// <summary>
        /// Returns 0 when the view model, its day data list, the matching day, or that day's
        /// DayData is missing.
        /// </summary>
        private int GetCallCountForDate(DateTime date)
        {
            if (_viewModel?.DayViewdata == null)
            {
                return 0;
            }

            DayViewData dayViewData = DayViewData.FindByDate(_viewModel.DayViewdata, date);
            if (dayViewData?.DayData is null)
            {
                return 0;
            }

            return dayViewData.DayData.Count(x => x.IsDataCall);
        }

        /// <summary>
        /// The tap is ignored unless the sender is a UserControl whose DataContext is a
        /// SchedulerCellData holding a ListSchedulerItem. IsBusy drops a repeated tap on a cell
        /// that is still being handled. The cell is marked selected before the call lookup, so the
        /// user sees feedback at once.
        /// </summary>
        public async void ContentBoxTappedAsync(object sender) {
            _flyout = null;
            if (!(sender is UserControl control
                    && control.DataContext is SchedulerCellData cellData
                    && cellData.Data is ListSchedulerItem item))
            {
                return;
            }

            if(cellData.IsBusy)
            {
                return;
            }

            cellData.IsBusy = true;
            ResetSelectedItem(cellData);

            int columnIndex = cellData.ColumnIndex;
            // The call goes on the cell's own column date, the one its calls are looked up by. In
            // Days10 that is not the weekday label of the header above it.
            if (SchedulerContentColumnVisibilityConverter.IsInValidColumns(columnIndex, out DateTime? columnDate))
            {
                DateTime targetDate = columnDate.Value;
                // isCreateNewCalendarItem is true only when a new item was made. Tapping a cell
                // that already has a call opens no flyout.
                VMCalendarItem calendarItem = _viewModel.CreateCallIfNotAlreadyExist(item, targetDate, out bool isCreateNewCalendarItem);
                cellData.IsBusy = false;
                if (calendarItem is null)
                {
                    // No calendar item means nothing to show, so the selection is cleared.
                    cellData.IsSelected = false;
                }

                if (calendarItem != null && calendarItem.ItemType == EnumCalendarDataType.call2__v && isCreateNewCalendarItem)
                {
                    // The flyout opens only after this validation passes. A failed validation
                    // returns with no flyout.
                    bool animalValid = await SchedulerInfo.ValidateCalendarItemAsync(calendarItem);
                    if (!animalValid)
                    {
                        return;
                    }

                    // Storing the item on both the list item and the field lets the flyout
                    // commands reach it.
                    item.CalendarItem = calendarItem;
                    _vmCalendarItem = calendarItem;

                    FrameworkElement frameworkElement = sender as FrameworkElement;
                    _flyout = new TailedFlyout
                    {
                        Placement = FlyoutPlacementMode.Right
                    };
                    _flyout.Content = new TailContainer() { Radius = 8, Content = new PopupInfoCall(calendarItem, _ctrl, frameworkElement, _flyout) };

                    _flyout.Closed += _flyout_Closed;
                    // The flyout is attached to the tapped cell and shown to its right. Its Closed
                    // handler later clears the selection.
                    FlyoutBase.SetAttachedFlyout(frameworkElement, _flyout);
                    FlyoutBase.ShowAttachedFlyout(frameworkElement);
                }             
            }
        }

        /// <summary>
        /// The handler unsubscribes itself and then clears the selected cell, so closing the flyout
        /// leaves no cell highlighted.
        /// </summary>
        private void _flyout_Closed(object sender, object e)
        {
            if (sender is Flyout flyout)
            {
                if (_flyout != null)
                {
                    _flyout.Closed -= _flyout_Closed;
                }

                _selectedCellData.IsSelected = false;
                _selectedCellData = null;
            }
        }

        /// <summary>
        /// Deselecting the previous cell before selecting the new one keeps selection to a single
        /// cell.
        /// </summary>
        private void ResetSelectedItem(SchedulerCellData selectedCellData)
        {
            if (_selectedCellData != null)
            {
                _selectedCellData.IsSelected = false;
            }

            selectedCellData.IsSelected = true;
            _selectedCellData = selectedCellData;
        }

        private TailedFlyout _flyout;
        public VMCalendarItem CalendarItem => _vmCalendarItem;
        /// <summary>
        /// A new command is built on each get. Either way it reads _vmCalendarItem only when
        /// executed.
        /// </summary>
        public RelayCommand NavigateEditCallPageCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    _vmCalendarItem?.OpenCallInEdit();
                });
            }
        }

        public RelayCommand DeleteCalendarItemCommand
        {
            get
            {
                // The flyout is closed before the delete starts, so it no longer shows the item
                // being removed.
                return new RelayCommand(async () =>
                {
                    CloseFlyout();
                    await _ctrl?.DeleteCalendarItemAsync(_vmCalendarItem);
                });
            }
        }

        /// <summary>
        /// _flyout is set to null after hiding, so a second call does nothing.
        /// </summary>
        internal void CloseFlyout()
        {
            if (_flyout != null)
            {
                _flyout.Hide();
                _flyout = null;
            }
        }

        /// <summary>
        /// Each refresh replaces the ListForSchedulerValidColumns entry in application resources
        /// with a new mask.
        /// </summary>
        private void PrepareListSchedulerValidColumns(DateTime start, int totalColumns, ListSchedulerMode mode)
        {
            ListSchedulerValidColumns columns = new ListSchedulerValidColumns(start, totalColumns, mode);
            Application.Current.Resources["ListForSchedulerValidColumns"] = columns;
        }
    }
}
