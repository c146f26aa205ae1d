/*
 * Drives a scrolling day-by-day agenda of calendar items for the scheduler's day mode. On load it
 * takes the shared scheduler view model from DataContext, loads a three-month window starting at
 * the active date, and hooks the list's template ScrollViewer. As the user scrolls, visible date
 * headers update the scheduler's active date, and wheel or pull-to-refresh at either end of the
 * list loads more past or future days. Scroll handlers are detached around every data reload and
 * reattached afterwards, and an auto-sync merge touching calendar object types only sets a flag,
 * so the next load gesture reloads first.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Views.Features;

namespace SeltaVo.View.Controls.Scheduler
{
    /// <summary>
    /// DayView.
    /// </summary>
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IUIElementOverrides")]
    public sealed partial class DayView : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        private SeltaVo.Service.INavigationService _navigationService;
        private SeltaVo.ViewModel.MySchedule.VMDayView _vm;
        private SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager _autoSyncMergeManager;
        /// <summary>
        /// Set when an auto-sync merge includes calendar object types; the next wheel or
        /// pull-to-refresh at an edge reloads three months from ActiveDate and clears it.
        /// </summary>
        private bool _isAutoSyncDataRefreshNeeded;
        /// <summary>
        /// ScrollViewer found in itemListView's template; stays null until itemListView_Loaded
        /// finds one, and the subscribe and unsubscribe helpers do nothing while it is null.
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer _scrollViewer;
        /// <summary>
        /// Panel whose ItemsUpdatingScrollMode UpdateScrollMode switches between past and future
        /// loads.
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.ItemsStackPanel _itemsStackPanel;
        public SeltaVo.ViewModel.MySchedule.VMScheduler VMScheduler { get; private set; }
        public DayView()
        {
            _navigationService = global::CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>();

            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Reads the shared scheduler view model supplied through DataContext.
            VMScheduler = DataContext as SeltaVo.ViewModel.MySchedule.VMScheduler;

            VMScheduler.GoToDate += GoToDate;
            VMScheduler.PropertyChanged += VMScheduler_PropertyChanged;
            VMScheduler.SettingsUpdated += OnSettingsUpdated;
            // Must be assigned before GoToDate below, because GoToDate returns early while _vm is
            // null.
            _vm = VMScheduler.DayViewVM;
            // DateTime.MinValue means no active date has been set yet, so the current time is used
            // instead.
            GoToDate(VMScheduler.ActiveDate == DateTime.MinValue ? DateTime.Now : VMScheduler.ActiveDate);
            VMScheduler.RestoreSelectedCalendarItem();
            _autoSyncMergeManager = global::CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>();
            if (_autoSyncMergeManager != null)
            {
                // The merge handler only raises _isAutoSyncDataRefreshNeeded; the reload waits for
                // the next edge scroll.
                _autoSyncMergeManager.OnDataMergeOccurred += OnDataMergeOccurred;
            }
        }

        private void OnDataMergeOccurred(HashSet<string> mergedObjectTypes)
        {
            // Overlaps is true when at least one merged type name is a calendar object type, e.g.
            // a merge of a call type set alongside unrelated types still qualifies.
            if (mergedObjectTypes.Overlaps(SeltaVo.ViewModel.MySchedule.SchedulerInfo.CalendarObjectTypes))
            {
                _isAutoSyncDataRefreshNeeded = true;
            }
        }

        private void VMScheduler_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change of the selected employee reloads the agenda at the current active date.
            if (e.PropertyName == "LastSelectedEmp")
            {
                GoToDate(VMScheduler.ActiveDate == DateTime.MinValue ? DateTime.Now : VMScheduler.ActiveDate);
            }
        }

        private void GoToToday()
        {
            // Navigate back to the current date
            if (VMScheduler.CurrentViewMode == SeltaVo.ViewModel.MySchedule.CalendarViewType.Day)
            {
                GoToDate(DateTime.Today.Date);
            }
        }

        public void GoToDate(DateTime date)
        {
            // Does nothing outside Day mode or before Loaded has set VMScheduler.
            if (VMScheduler == null || VMScheduler.CurrentViewMode != SeltaVo.ViewModel.MySchedule.CalendarViewType.Day)
            {
                return;
            }

            if (_vm == null)
            {
                return;
            }

            // Scroll handlers are detached while the data is replaced so view changes caused by
            // the reload do not recompute the active date or start another load.
            UpdateScrollMode();
            UnSubscribeScrollViewerEvents();
            // Loads from the given date to three months later, e.g. 15 Jan to 15 Apr.
            _vm.ReloadDayViewData(date, date.AddMonths(3));

            // Rebinds the grouped collection source so the list shows the newly loaded groups.
            groupedItemsViewSource.Source = _vm.GroupedDayViewData;
            UpdateActiveDate(date);
            SubscribeScrollViewerEvents();
        }

        private void UpdateActiveDate(DateTime date)
        {
            VMScheduler.ActiveDate = date;
        }

        /// <summary>
        /// Returns the date of the DayViewData entry that ViewUtils maps the scroll position to, or
        /// today when the index falls outside 0..Count-1 or the entry is null.
        /// </summary>
        public DateTime GetCalculatedDayViewCurrentDate()
        {
            DateTime todayDate = DateTime.Today.Date;
            int index = SeltaVo.View.Utility.ViewUtils.GetScrollerDataIndex(itemListView, _vm.DayViewData.Count);
            SeltaVo.ViewModel.MySchedule.DayViewData rootItem = null;
            if (index >= 0 && index < _vm.DayViewData.Count)
            {
                rootItem = _vm.DayViewData[index];
            }
            if (rootItem != null)
            {
                todayDate = rootItem.Date.Date;
            }

            return todayDate;
        }

        private void UserControl_Unloaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (_autoSyncMergeManager != null)
            {
                _autoSyncMergeManager.OnDataMergeOccurred -= OnDataMergeOccurred;
            }

            if (VMScheduler != null)
            {
                // Hands the current agenda selection back to the scheduler view model, which
                // Loaded asks to restore through RestoreSelectedCalendarItem.
                VMScheduler.SelectedCalendarItem = _vm.AgendaSelectedItem;
                VMScheduler.GoToDate -= GoToDate;
                VMScheduler.PropertyChanged -= VMScheduler_PropertyChanged;
                VMScheduler.SettingsUpdated -= OnSettingsUpdated;
            }
            
            if (_vm.DayViewData != null)
            {
                // Clears the loaded days so they are not kept once the control leaves the tree.
                _vm.DayViewData.Clear();
            }

            UnSubscribeScrollViewerEvents();
        }

        private void btnSelectAcct_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (!TryGetCalendarItemContext(sender, out SeltaVo.ViewModel.MySchedule.VMCalendarItem calendarItem))
            {
                return;
            }

            // Hides the item's overflow menu before opening the account picker.
            calendarItem.IsMoreIconMenuVisible = false;

            var accountSelectView = new SeltaVo.View.Controls.Scheduler.VMultiChannelActivitySelectAccount(calendarItem, null, this);
            accountSelectView.Show();
        }

        private void btnSelectCall_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (!TryGetCalendarItemContext(sender, out SeltaVo.ViewModel.MySchedule.VMCalendarItem calendarItem))
            {
                return;
            }

            // A full-size popup on the app's XamlRoot; the call picker gets the popup itself so it
            // can close it.
            Microsoft.UI.Xaml.Controls.Primitives.Popup popup = new Microsoft.UI.Xaml.Controls.Primitives.Popup
            {
                XamlRoot = App.XamlRoot,
                VerticalAlignment = global::Microsoft.UI.Xaml.VerticalAlignment.Stretch,
                HorizontalAlignment = global::Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
                VerticalOffset = 0,
                HorizontalOffset = 0
            };

            calendarItem.IsMoreIconMenuVisible = false;

            // Offers only calls scheduled on the same calendar day as the tapped item.
            List<SeltaVo.ViewModel.MySchedule.VMCalendarItem> currentDayCalendarItems = getCurrentDayCalendarItems(calendarItem);

            popup.Child = new PopupMultiChannelActivitySelectCall(popup, calendarItem, currentDayCalendarItems, this, null);

            popup.IsOpen = true;
        }

        /// <summary>
        /// Walks every loaded group and collects items of type call2__v whose CurrentDate falls on
        /// the same day as the given item, ignoring time of day; returns an empty list when none
        /// match.
        /// </summary>
        private List<SeltaVo.ViewModel.MySchedule.VMCalendarItem> getCurrentDayCalendarItems(SeltaVo.ViewModel.MySchedule.VMCalendarItem vmCalendarItem)
        {
            List<SeltaVo.ViewModel.MySchedule.VMCalendarItem> appointments = new List<SeltaVo.ViewModel.MySchedule.VMCalendarItem>();

            foreach (SeltaVo.ViewModel.MySchedule.DayItemsGroup g in _vm.GroupedDayViewData)
            {
                foreach (var d in g.Key.DayData.Where(d => d.ItemType == SeltaVo.ViewModel.MySchedule.EnumCalendarDataType.call2__v && vmCalendarItem.CurrentDate.Date.Equals(d.CurrentDate.Date)).ToList())
                {
                    appointments.Add(d);
                }
            }

            return appointments;
        }


        private void Border_Tapped(object sender, global::Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // Tapping outside a card clears the agenda selection.
            _vm.AgendaSelectedItem = null;
        }

        private async void CardBorder_Tapped(object sender, global::Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            SeltaVo.ViewModel.MySchedule.VMCalendarItem calendarItem = null;

            // The handler is shared by Grid and Border cards; any other sender leaves calendarItem
            // null.
            if (sender is Microsoft.UI.Xaml.Controls.Grid element && element.DataContext is SeltaVo.ViewModel.MySchedule.VMCalendarItem vmCalendarItem)
            {
                calendarItem = vmCalendarItem;
            }
            else if (sender is Microsoft.UI.Xaml.Controls.Border border && border.DataContext is SeltaVo.ViewModel.MySchedule.VMCalendarItem vmTapCalendarItem)
            {
                calendarItem = vmTapCalendarItem;
            }

            // Selection changes before validation, so an item that fails ValidateCalendarItemAsync
            // stays selected but does not move the active date.
            if (_vm.AgendaSelectedItem == null || calendarItem != _vm.AgendaSelectedItem)
            {
                _vm.AgendaSelectedItem = calendarItem;
            }
            if (!await SeltaVo.ViewModel.MySchedule.SchedulerInfo.ValidateCalendarItemAsync(calendarItem))
            {
                return;
            }
            if(_vm.AgendaSelectedItem != null)
            {
                UpdateActiveDate(_vm.AgendaSelectedItem.CurrentDate);
            }
        }

        private void itemListView_Loaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Finds the list's items panel and scroll viewer inside its template once it has
            // loaded; KeepItemsInView is the default mode for future loads.
            _itemsStackPanel = itemListView.GetFirstDescendantOfType<global::Microsoft.UI.Xaml.Controls.ItemsStackPanel>();

            if (_itemsStackPanel != null)
            {
                _itemsStackPanel.ItemsUpdatingScrollMode = global::Microsoft.UI.Xaml.Controls.ItemsUpdatingScrollMode.KeepItemsInView;
            }

            var sv = itemListView.GetFirstDescendantOfType<global::Microsoft.UI.Xaml.Controls.ScrollViewer>();

            if (sv == null)
            {
                return;
            }

            _scrollViewer = sv;
            // Lets vertical scrolling pass to an outer scroller when this list reaches its end.
            _scrollViewer.IsVerticalScrollChainingEnabled = true;
            SubscribeScrollViewerEvents();
        }

        private void SubscribeScrollViewerEvents()
        {
            if (_scrollViewer == null)
            {
                return;
            }
            // Subscribing and unsubscribing always happen in pairs around reloads, so each handler
            // is attached once at a time.
            _scrollViewer.ViewChanged += ScrollViewer_ViewChanged;
            _scrollViewer.PointerWheelChanged += ScrollViewer_PointerWheelChanged;
        }

        private void UnSubscribeScrollViewerEvents()
        {
            if (_scrollViewer == null)
            {
                return;
            }
            _scrollViewer.ViewChanged -= ScrollViewer_ViewChanged;
            _scrollViewer.PointerWheelChanged -= ScrollViewer_PointerWheelChanged;
        }

        private void ScrollViewer_PointerWheelChanged(object sender, global::Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            ListView_PointerWheelChanged(sender, e);
        }

        private void ScrollViewer_ViewChanged(object sender, global::Microsoft.UI.Xaml.Controls.ScrollViewerViewChangedEventArgs e)
        {
            CheckActiveDateFromChange();
        }

        /// <summary>
        /// Sets ActiveDate from the first "tbHeader" TextBlock returned by the visual-tree search
        /// that intersects the scroll viewer's viewport; each header's DataContext is the
        /// DayItemsGroup it heads.
        /// </summary>
        private void CheckActiveDateFromChange()
        {
            if (_scrollViewer != null)
            {
                // Update active Date if needed
                IEnumerable<global::Microsoft.UI.Xaml.Controls.TextBlock> visualChildren = SeltaVo.View.Utility.ViewUtils.FindVisualChildren<global::Microsoft.UI.Xaml.Controls.TextBlock>(itemListView).Where(x => x.Name == "tbHeader");
                if (visualChildren != null)
                {
                    foreach (global::Microsoft.UI.Xaml.Controls.TextBlock tbDate in visualChildren)
                    {
                        if (IsVisibleToUser(tbDate, _scrollViewer))
                        {
                            DateTime date = ((SeltaVo.ViewModel.MySchedule.DayItemsGroup)tbDate.DataContext).Key.Date;
                            UpdateActiveDate(date);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the element's bounds into the container's coordinates and tests vertical overlap
        /// only. With a 600-high container, a header spanning -10 to 15 counts as visible, while
        /// one spanning -30 to -5 does not.
        /// </summary>
        private bool IsVisibleToUser(global::Microsoft.UI.Xaml.FrameworkElement element, global::Microsoft.UI.Xaml.FrameworkElement container)
        {
            if (element == null || container == null)
            {
                return false;
            }

            if (element.Visibility != global::Microsoft.UI.Xaml.Visibility.Visible)
            {
                return false;
            }

            var elementBounds = element.TransformToVisual(container).TransformBounds(new global::Windows.Foundation.Rect(0, 0, element.ActualWidth, element.ActualHeight));
            var containerBounds = new global::Windows.Foundation.Rect(0, 0, container.ActualWidth, container.ActualHeight);
            return elementBounds.Top < containerBounds.Bottom && elementBounds.Bottom > containerBounds.Top;
        }

        private void PullToRefreshBox_RefreshInvoked(global::Microsoft.UI.Xaml.DependencyObject sender, object args)
        {
            // Loads only when the list sits at its top or bottom edge.
            if (!CanLoadData())
            {
                return;
            }
            if (_isAutoSyncDataRefreshNeeded)
            {
                // Picks up merged sync data by reloading three months from the active date before
                // extending the range.
                _vm.ReloadDayViewData(VMScheduler.ActiveDate, VMScheduler.ActiveDate.AddMonths(3));
                _isAutoSyncDataRefreshNeeded = false;
            }

            UnSubscribeScrollViewerEvents();
            // A non-null args extends into the future; null args extends into the past.
            if (args != null)
            {
                UpdateScrollMode();
                _vm.LoadMoreFutureData();
            }
            else
            {
                // Past loads use KeepLastItemInView, future loads KeepItemsInView, to control how
                // the viewport reacts when the item collection changes.
                UpdateScrollMode(true);
                _vm.LoadMorePastData();
            }
            // The active-date check is queued at low priority on the UI thread instead of running
            // at once.
            SeltaVo.Utils.ThreadingUtil.ForceOnUILow(CheckActiveDateFromChange);
            SubscribeScrollViewerEvents();
        }

        /// <summary>
        /// Edge test with a 2-pixel tolerance, reading _scrollViewer without a null check. With
        /// ScrollableHeight 500 the bottom threshold is 498: offset 499 is at the bottom, 1 at the
        /// top, 250 at neither. With ScrollableHeight below 2 the threshold is negative, so loading
        /// is always allowed.
        /// </summary>
        private bool CanLoadData()
        {
            double tolerance = 2; // tolerance wide enough to include both positive and negative offsets
            double verticalOffset = _scrollViewer.VerticalOffset;
            double maxVerticalOffset = _scrollViewer.ScrollableHeight - tolerance;
            bool loadData = false;

            if (maxVerticalOffset < 0 || verticalOffset >= maxVerticalOffset)
            {
                loadData = true;
            }
            else if (maxVerticalOffset < 0 || verticalOffset <= tolerance)
            {
                loadData = true;
            }

            return loadData;
        }

        private void ListView_PointerWheelChanged(object sender, global::Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (!CanLoadData())
            {
                return;
            }
            if (_isAutoSyncDataRefreshNeeded)
            {
                _vm.ReloadDayViewData(VMScheduler.ActiveDate, VMScheduler.ActiveDate.AddMonths(3));
                _isAutoSyncDataRefreshNeeded = false;
            }
            // MouseWheelDelta is read relative to the sender.
            var delta = e.GetCurrentPoint(sender as global::Microsoft.UI.Xaml.UIElement).Properties.MouseWheelDelta;

            UnSubscribeScrollViewerEvents();
            // A negative delta loads future days; zero or positive loads past days.
            if (delta < 0)
            {
                UpdateScrollMode();
                _vm.LoadMoreFutureData();
            }
            else
            {
                UpdateScrollMode(true);
                _vm.LoadMorePastData();
            }
            // Unlike pull-to-refresh, the active date is rechecked immediately before the handlers
            // are reattached.
            CheckActiveDateFromChange();
            SubscribeScrollViewerEvents();
        }

        private void OnSettingsUpdated()
        {
            // Settings changes reload the agenda at the scheduler's active date.
            GoToDate(VMScheduler.ActiveDate);
        }

        private void MainImage_ImageOpened(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Shows the ellipse next to a card's image when the item's account has related
            // accounts; it is collapsed when not, or when the image has no calendar item as its
            // DataContext.
            SeltaVo.Utils.ThreadingUtil.RunOnUI(() =>
            {
                global::Microsoft.UI.Xaml.Controls.Image image = sender as global::Microsoft.UI.Xaml.Controls.Image;
                global::Microsoft.UI.Xaml.Controls.Grid parentGrid = image.Parent as global::Microsoft.UI.Xaml.Controls.Grid;
                if (parentGrid != null)
                {
                    global::Microsoft.UI.Xaml.Shapes.Ellipse ellipse = parentGrid.GetFirstDescendantOfType<global::Microsoft.UI.Xaml.Shapes.Ellipse>();
                    if (ellipse != null)
                    {
                        SeltaVo.ViewModel.MySchedule.VMCalendarItem vMCalendar = (SeltaVo.ViewModel.MySchedule.VMCalendarItem)image.DataContext;
                        bool accountHasRelatedAccounts = false;

                        if (vMCalendar != null)
                        {
                            accountHasRelatedAccounts = vMCalendar.AccountHasRelatedAccounts;
                        }
                        if (accountHasRelatedAccounts)
                        {
                            ellipse.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
                        }
                        else
                        {
                            ellipse.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
                        }
                    }
                }

            }
            );
        }

        private void Grid_Loaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            SetSelectACallOptionVisibility(sender);
        }

        private void Grid_DataContextChanged(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
        {
            SetSelectACallOptionVisibility(sender);
        }

        /// <summary>
        /// The "SelectACall" button and menu item inside the card's UniformGrid are shown only when
        /// the item's day has at least one call whose CallData is not submitted, and the item
        /// either has no MultiChannelActivityData or is owned by the logged-in user. E.g. a day
        /// with two submitted calls hides both controls.
        /// </summary>
        private void SetSelectACallOptionVisibility(object sender)
        {
            if (_vm == null) { return; }
            if (sender is CommunityToolkit.WinUI.Controls.UniformGrid ug && ug.DataContext is SeltaVo.ViewModel.MySchedule.VMCalendarItem calendarItem)
            {
                var disablePresentation = calendarItem != null && calendarItem.MultiChannelActivityData != null && calendarItem.MultiChannelActivityData.ownerid__v != SeltaVo.Model.MUser.LoginUser.id;
                List<SeltaVo.ViewModel.MySchedule.VMCalendarItem> currentDayCalendarItems = getCurrentDayCalendarItems(calendarItem);

                foreach (Microsoft.UI.Xaml.FrameworkElement fe in ug.Children)
                {
                    if (fe.Name == "SelectACallButton" || fe.Name == "SelectACallMenuFlyoutItem")
                    {
                        fe.Visibility = ((currentDayCalendarItems != null && currentDayCalendarItems.Where(x => !x.CallData.IsSubmitted()).Count() > 0) && !disablePresentation) ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
                    }
                }
            }
        }

        private async void UnassignedPresentationDelete_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (!TryGetCalendarItemContext(sender, out SeltaVo.ViewModel.MySchedule.VMCalendarItem calendarItem))
            {
                return;
            }

            // Confirmation dialog with localized text and English defaults; the delete runs only
            // in the confirm-button callback.
            await new TortenexWarning(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("DISCARD_CONFIRMATION", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "This will delete the unassigned presentation"), SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("CLM_EXIT_DISCARD_ACTION", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Discard"), SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_CANCEL, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), (s, a) =>
                {
                    // The date is read before deleting so the reload shows the deleted item's day.
                    DateTime currentDate = calendarItem.CurrentDate;
                    calendarItem.DeleteCalendarItem(true);
                    GoToDate(currentDate);
                    _vm.AgendaSelectedItem = null;
                }).Show();
        }

        private async void DeleteButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (!TryGetCalendarItemContext(sender, out SeltaVo.ViewModel.MySchedule.VMCalendarItem calendarItem))
            {
                return;
            }

            await DeleteWithConfirmation(calendarItem);
        }

        public async global::System.Threading.Tasks.Task DeleteWithConfirmation(SeltaVo.ViewModel.MySchedule.VMCalendarItem item)
        {
            // Public so other code can request a confirmed delete; it follows the same sequence as
            // the unassigned-presentation delete: capture the date, delete, reload that day, clear
            // the selection.
            await new TortenexWarning(SeltaVo.Settings.MessageManager.getMessageCatalog(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure?"), SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_DELETE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Delete"), SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_CANCEL, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), (s, a) =>
                {
                    DateTime currentDate = item.CurrentDate;
                    item.DeleteCalendarItem(true);
                    GoToDate(currentDate);
                    _vm.AgendaSelectedItem = null;
                }).Show();
        }
        private void RecordCall_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (!TryGetCalendarItemContext(sender, out SeltaVo.ViewModel.MySchedule.VMCalendarItem calendarItem))
            {
                return;
            }

            // Starts call recording for the card's medical event.
            calendarItem.MedicalEventRecordACall();
        }
        /// <summary>
        /// Does nothing until itemListView_Loaded has found the ItemsStackPanel.
        /// </summary>
        private void UpdateScrollMode(bool loadingPastData = false)
        {
            // Only update if we have the essentials
            if (_itemsStackPanel != null)
            {
                if (loadingPastData)
                {
                    _itemsStackPanel.ItemsUpdatingScrollMode = global::Microsoft.UI.Xaml.Controls.ItemsUpdatingScrollMode.KeepLastItemInView;
                }
                else
                {
                    // Normal appending or operations can use KeepItemsInView to maintain visible item positions
                    _itemsStackPanel.ItemsUpdatingScrollMode = global::Microsoft.UI.Xaml.Controls.ItemsUpdatingScrollMode.KeepItemsInView;
                }
            }
        }

        /// <summary>
        /// Returns true only when sender is a FrameworkElement whose DataContext is a
        /// VMCalendarItem; every other case yields false and a null item.
        /// </summary>
        private bool TryGetCalendarItemContext(object sender, out SeltaVo.ViewModel.MySchedule.VMCalendarItem calendarItem)
        {
            calendarItem = null;

            if (sender is global::Microsoft.UI.Xaml.FrameworkElement element)
            {
                calendarItem = element.DataContext as SeltaVo.ViewModel.MySchedule.VMCalendarItem;
            }

            return calendarItem != null;
        }
    }
}

#pragma warning restore 1591
