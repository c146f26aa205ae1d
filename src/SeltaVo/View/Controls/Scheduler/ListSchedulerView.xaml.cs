/*
 * Shows a scheduler as a list over a window of several days, backed by the VMListScheduler taken
 * from the DataContext. On load it sets the window from the active date, hooks the scheduler's
 * settings, go-to-date and flip events and auto-sync merge notices, then loads data. On unload it
 * detaches the settings, go-to-date, property and merge handlers, cleans up its helpers and clears
 * the DataContext. A three-page flip view keeps the current window on its middle page, so flipping
 * to either side shifts the window by its own length and snaps back to the middle. Date, mode and
 * data changes all end in ReloadData, which refetches calendar items only when asked to or after a
 * relevant merge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.WinUI.UI.Controls;
using CommonServiceLocator;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Views.Features;
using ReactiveUI;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Logging;
using SeltaVo.Sync.AutoSyncMerge;
using Windows.Foundation;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class ListSchedulerView : UserControl, ISchedulerView
    {
        /// <summary>
        /// Collects the sidebar and content-list scroll viewers as named clients once each of them
        /// is found on load.
        /// </summary>
        private ScrollViewersMediator _mediator;
        private IAutoSyncMergeManager _autoSyncMergeManager;
        /// <summary>
        /// Set by a merge that touched calendar object types, and cleared by the next ReloadData
        /// after it has refetched calendar items.
        /// </summary>
        private bool _isAutoSyncDataRefreshNeeded;
        /// <summary>
        /// The flyout currently shown by ShowPopup, or null once it closes or is hidden.
        /// </summary>
        private Flyout _flyout;
        /// <summary>
        /// Row height for content boxes, exposed to callers through ContentBoxHeight.
        /// </summary>
        const double ContentRowHeight = 104.0;

        public double ContentBoxHeight => ContentRowHeight;
        public bool ShowNameDebugMode => false;

        public ListSchedulerView()
        {
            this.InitializeComponent();

            myFlipView.SelectionChanged += myFlipView_SelectionChanged;
            // Index 1 is the middle of three pages, which leaves one page on either side to flip
            // to. The handler returns at once while ViewModel is still null.
            myFlipView.SelectedIndex = 1;

            _mediator = new ScrollViewersMediator();
        }

        public VMListScheduler ViewModel => DataContext as VMListScheduler;
        public ListSchedulerViewContent HdrContent { get; private set; }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_autoSyncMergeManager != null)
            {
                _autoSyncMergeManager.OnDataMergeOccurred -= OnDataMergeOccurred;
            }

            if (myFlipView != null)
            {
                myFlipView.SelectionChanged -= myFlipView_SelectionChanged;
            }

            // Runs before the ViewModel block because DataContext is set to null at its end, after
            // which ViewModel no longer resolves.
            _mediator.CleanUp();
            HdrContent?.CleanUp();

            if (ViewModel != null)
            {
                ViewModel.VMScheduler.SettingsUpdated -= OnListSchedulerSettingsUpdated;
                ViewModel.VMScheduler.GoToDate -= OnListSchedulerGoToDate;
                ViewModel.PropertyChanged -= _vm_PropertyChanged;
                ViewModel.Cleanup();
                DataContext = null;
            }
        }

        private void OnListSchedulerSettingsUpdated()
        {
            if (ViewModel.VMScheduler == null)
            {
                return;
            }

            // Reloads only when the list mode really changes, and without clearing the cache, so a
            // settings change that keeps the mode costs nothing.
            var newListSchedulerMode = ViewModel.GetAssociatedListSchedulerMode();
            if (newListSchedulerMode != ViewModel.SchedulerDisplayMode)
            {
                ViewModel.SchedulerDisplayMode = newListSchedulerMode;
                ReloadData();
            }
        }

        private void OnListSchedulerGoToDate(System.DateTime date)
        {
            if (ViewModel.VMScheduler.CurrentViewMode == CalendarViewType.Scheduler)
            {
                // The day count is read before ActiveDate changes. The window then starts on the
                // locale's first day of the week that holds the target date.
                var numberOfDays = ViewModel.GetNumberOfDaysInTheScheduler();
                ViewModel.VMScheduler.ActiveDate = date;
                SetDateRange(LocalizationUtils.LocaleGetFirstDayOfWeekDate(ViewModel.VMScheduler.ActiveDate), numberOfDays);
                ReloadData(true);
            }
        }

        public void OnFlipForwardRequested(object sender, System.EventArgs e)
        {
            if (ViewModel?.VMScheduler?.CurrentViewMode != CalendarViewType.Scheduler)
            {
                return;
            }

            // Moving to the next page raises SelectionChanged, whose handler shifts the window and
            // returns the flip view to index 1.
            myFlipView.SelectedIndex++;
        }

        public void OnFlipBackwardRequested(object sender, System.EventArgs e)
        {
            if (ViewModel?.VMScheduler?.CurrentViewMode != CalendarViewType.Scheduler)
            {
                return;
            }

            // Stops the index going below the first page.
            if (myFlipView.SelectedIndex > 0)
            {
                myFlipView.SelectedIndex--;
            }
        }

        /// <summary>
        /// forceRefresh is not used, so this reload never refetches calendar items unless an
        /// auto-sync merge is pending.
        /// </summary>
        public void RefreshDisplay(bool forceRefresh = false)
        {
            ReloadData();
        }

        private void myFlipView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            var flipview = sender as FlipView;
            if (flipview != null)
            {
                try
                {
                    // Detached for the whole update because resetting SelectedIndex to 1 below
                    // would otherwise raise this handler again. The finally block reattaches it
                    // however the block ends.
                    flipview.SelectionChanged -= myFlipView_SelectionChanged;
                    int numberOfDays = ViewModel.GetNumberOfDaysInTheScheduler();
                    System.DateTime adjustedDate = ViewModel.DateStartFirstOfWeek;
                    switch (flipview.SelectedIndex)
                    {
                        case 0:
                            // Index 0 moves the window back by its own length, and index 2 moves
                            // it forward. Index 1 keeps the start. With seven days, flipping to
                            // index 2 starts the next window seven days after the current start.
                            adjustedDate = ViewModel.DateStartFirstOfWeek.AddDays(-1 * numberOfDays);
                            break;
                        case 2:
                            adjustedDate = ViewModel.DateStartFirstOfWeek.AddDays(numberOfDays);
                            break;
                    }

                    SetDateRange(adjustedDate, numberOfDays);
                    UpdateActiveDate(adjustedDate);
                    // Resets to the middle page so that a further flip in either direction is
                    // always possible.
                    flipview.SelectedIndex = 1;

                    // Walks forward and backward one day at a time from the new start. If any of
                    // those days is over the scheduler's date range, the calendar items are
                    // reloaded for a window of three months on each side of the new start.
                    bool isFlipForward = OverTheDateRange(adjustedDate, numberOfDays, true) || OverTheDateRange(adjustedDate, numberOfDays, false);
                    if (isFlipForward)
                    {
                        // Reloads with the cache cleared over a window of three months on each
                        // side of the new start. Otherwise the reload below reuses loaded items.
                        ReloadData(true, adjustedDate.AddMonths(-3), adjustedDate.AddMonths(3));
                    }
                    else
                    {
                        ReloadData();
                    }
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    flipview.SelectionChanged += myFlipView_SelectionChanged;
                }
            }
        }

        /// <summary>
        /// Checks numberOfDays days one step at a time, moving forward when add is true and
        /// backward otherwise, and returns true at the first day that SchedulerInfo reports as over
        /// the range. The start date itself is not checked. With numberOfDays of 0 it returns
        /// false.
        /// </summary>
        bool OverTheDateRange(System.DateTime date, int numberOfDays, bool add)
        {
            var tempDate = date;
            int direction = @add ? 1 : -1;
            for (int i = 0; i < numberOfDays; i++)
            {
                tempDate = tempDate.AddDays(direction);
                if (SchedulerInfo.IsOverDateRangeInSchedulerMode(tempDate))
                {
                    return true;
                }
            }

            return false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // All wiring is skipped when this flag is off, so no data is loaded and no scheduler
            // events are handled.
            if (SchedulerInfo.ENABLE_CALENDAR_SCHEDULER_VIEW_vod__c)
            {
                ViewModel.PropertyChanged += _vm_PropertyChanged;
                var numberOfDays = ViewModel.GetNumberOfDaysInTheScheduler();
                SetDateRange(LocalizationUtils.LocaleGetFirstDayOfWeekDate(ViewModel.VMScheduler.ActiveDate), numberOfDays);
                // Each handler is removed before it is added, so loading this control more than
                // once never attaches a handler twice.
                ViewModel.VMScheduler.SettingsUpdated -= OnListSchedulerSettingsUpdated;
                ViewModel.VMScheduler.SettingsUpdated += OnListSchedulerSettingsUpdated;
                ViewModel.VMScheduler.GoToDate -= OnListSchedulerGoToDate;
                ViewModel.VMScheduler.GoToDate += OnListSchedulerGoToDate;
                ViewModel.VMScheduler.FlipForwardRequested -= OnFlipForwardRequested;
                ViewModel.VMScheduler.FlipForwardRequested += OnFlipForwardRequested;
                ViewModel.VMScheduler.FlipBackwardRequested -= OnFlipBackwardRequested;
                ViewModel.VMScheduler.FlipBackwardRequested += OnFlipBackwardRequested;
                // Loads with a cleared cache first. The settings check after it then reloads again
                // only if the list mode differs from the stored one.
                ReloadData(true);
                OnListSchedulerSettingsUpdated();
                // A null from the locator is tolerated: the control then works without merge
                // notices.
                _autoSyncMergeManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
                if (_autoSyncMergeManager != null)
                {
                    _autoSyncMergeManager.OnDataMergeOccurred += OnDataMergeOccurred;
                }
            }
        }

        private void OnDataMergeOccurred(HashSet<string> mergedObjectTypes)
        {
            // Only flags the need to refresh. The refetch waits for the next ReloadData, whatever
            // its cause.
            if (mergedObjectTypes.Overlaps(SchedulerInfo.CalendarObjectTypes))
            {
                _isAutoSyncDataRefreshNeeded = true;
            }
        }

        void _vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only when NeedReloadData becomes true. If ReloadData's reset to false raises
            // this event again, this check stops it from starting another reload.
            if (ViewModel != null && e.PropertyName == "NeedReloadData" && ViewModel.NeedReloadData)
            {
                ReloadData(true);
            }
        }

        /// <summary>
        /// Returns whether the delete went ahead. The confirmation dialog is shown only for items
        /// that the view model says need it, and a declined dialog leaves the item and the view
        /// unchanged.
        /// </summary>
        public async Task<bool> DeleteCalendarItemAsync(VMCalendarItem item)
        {
            if (ViewModel == null)
            {
                return false;
            }

            bool proceedWithDelete = true;
            if (ViewModel.IsDeleteConfirmationNeeded(item))
            {
                proceedWithDelete = await ServiceLocator.Current.GetInstance<IDialogServiceMySchedule>().ShowDeleteCallReportConfirmationDialog();
            }

            if (proceedWithDelete)
            {
                ViewModel.Delete(item, true);
                ReloadData(true);
            }

            return proceedWithDelete;
        }

        private void ReloadData(bool clearCache = false, DateTime? startDate = null, DateTime? endDate = null)
        {
            if (ViewModel == null)
            {
                return;
            }

            // Calendar items are fetched again only for an explicit cache clear or a pending
            // merge. With no dates given, the range is whatever LoadCalendarItems uses by default.
            if (clearCache || _isAutoSyncDataRefreshNeeded)
            {
                ViewModel.VMScheduler.LoadCalendarItems(false, startDate, endDate);
                _isAutoSyncDataRefreshNeeded = false;
            }

            // This runs on every call, so the day data, the call list and both header and content
            // displays always reflect the current date window.
            ViewModel.InitDayViewData();
            ViewModel.LoadCallSchedulerItems();
            ViewModel.NeedReloadData = false;
            HdrContent?.RefreshHeaderDisplay();
            HdrContent?.RefreshContentDisplay();
        }

        private void UpdateActiveDate(System.DateTime date)
        {
            ViewModel.VMScheduler.ActiveDate = date;
        }

        private void SetDateRange(System.DateTime date, int numberOfDays)
        {
            if (ViewModel == null)
            {
                return;
            }

            // The start is always snapped to the locale's first day of the week. The end lies
            // numberOfDays after that start, not after the given date: with seven days and a
            // Monday week start, a Thursday gives that week's Monday and the following Monday.
            ViewModel.DateStartFirstOfWeek = LocalizationUtils.LocaleGetFirstDayOfWeekDate(date);
            ViewModel.DateEnd = ViewModel.DateStartFirstOfWeek.AddDays(numberOfDays);
        }

        private void ContentBox_Tapped(object sender, TappedRoutedEventArgs e)
        {
            HdrContent?.ContentBoxTappedAsync(sender);
        }

        private void GridDow_Loaded(object sender, RoutedEventArgs e)
        {
            // The header content is built once, from the first load that has a view model. Later
            // loads of the grid reuse it.
            if (ViewModel == null || HdrContent != null)
            {
                return;
            }

            HdrContent = new ListSchedulerViewContent(ViewModel, sender as Grid, this);
            HdrContent.PrepareHeaderColumns();
            HdrContent.RefreshHeaderDisplay();
        }

        private void SchedulerSidebar_Loaded(object sender, RoutedEventArgs e)
        {
            // Add a ScrollViewer to the viewer. The line of code below disregards the ScrollViewer from
            // the SearchCtrl, leaving only the ScrollViewer from the DataGrid.
            var scrollViewer = ListSchedulerSidebar.GetDescendantsOfType<ScrollViewer>().Except(ListSchedulerSidebar.GetDescendantsOfType<SearchCtrl>().FirstOrDefault()?.GetDescendantsOfType<ScrollViewer>() ?? Array.Empty<ScrollViewer>());
            // The sidebar is registered only when exactly one scroll viewer is left. Otherwise it
            // is not registered on this load.
            if (scrollViewer.Count() != 1)
            {
                // We may not be able to find the scroll viewer during load.
                return;
            }

            _mediator.AddClient(new ScrollClient(scrollViewer.First(), _mediator, "SidebarList"));
        }

        private void GridCallListView_Loaded(object sender, RoutedEventArgs e)
        {
            // Nothing is registered if no scroll viewer is found in the call list.
            ScrollViewer scrollViewer = ViewUtils.GetScrollViewer(GridCallListView);
            if (scrollViewer != null)
            {
                _mediator.AddClient(new ScrollClient(scrollViewer, _mediator, "ContentList"));
            }
        }

        public void ShowPopup(FrameworkElement placementTarget, UserControl popup, FlyoutPlacementMode flyoutPlacementMode = FlyoutPlacementMode.Right)
        {
            if (popup == null)
            {
                return;
            }

            // A new flyout is made for each popup. The previous one, if still open, is not hidden
            // here.
            _flyout = ViewUtils.GetTortenexFlyout();

            _flyout.Content = popup;

            _flyout.Placement = flyoutPlacementMode;
            _flyout.Closing += FlyoutClosing;

            FlyoutBase.SetAttachedFlyout(placementTarget, _flyout);
            FlyoutBase.ShowAttachedFlyout(placementTarget);
        }

        private void FlyoutClosing(FlyoutBase sender, FlyoutBaseClosingEventArgs args)
        {
            // The handler removes itself, and it clears _flyout only if that field still refers to
            // this flyout, so a later popup that replaced it stays tracked.
            sender.Closing -= FlyoutClosing;
            if (ReferenceEquals(_flyout, sender))
            {
                _flyout = null;
            }
        }

        void ISchedulerView.HidePopup()
        {
            // Clears the field even when no flyout was open, and the Closing handler may run as
            // well.
            _flyout?.Hide();
            _flyout = null;
        }
    }
}
