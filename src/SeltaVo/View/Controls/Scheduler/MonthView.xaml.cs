/*
 * Hosts a month calendar inside a three-slot flip view and keeps it in step with a shared
 * scheduler view model. On load it takes the scheduler from the DataContext and subscribes to its
 * date, flip, settings and property-change events, then detaches them again on unload. Each flip
 * moves the active date one month back or forward, snaps the flip view back to the centre slot and
 * reloads the month control, clearing its cache and passing a seven-month window when
 * IsOverDateRangeForMonthView reports true. Sidebar visibility is held in the month view model,
 * and a static flag carries the open state from one load to the next.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Diagnostics;
using Tortenex.CrmDesktop.Services.Logging;
using System.Threading.Tasks;
using SeltaVo.ViewModel.MySchedule;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using CommunityToolkit.Mvvm.ComponentModel;
using Tortenex.CrmDesktop.ViewModels.MySchedule;
using Vanara.PInvoke;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class MonthView : UserControl
    {
        /// <summary>
        /// Month-specific view model taken from VMScheduler.MonthViewVM; it and VMScheduler stay
        /// null until UserControl_Loaded runs, so the reload and navigation methods depend on load
        /// having happened first.
        /// </summary>
        VMMonthView _vm;
        public VMScheduler VMScheduler { get; private set; }

        public MonthView()
        {
            this.InitializeComponent();
            // Loaded removes and re-adds this handler, so a control that is loaded, unloaded and
            // loaded again still holds exactly one subscription.
            this.myFlipView.SelectionChanged += myFlipView_SelectionChanged;
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext must already be a VMScheduler when Loaded fires, because the as cast
            // gives null otherwise and the next line reads from it.
            VMScheduler = this.DataContext as VMScheduler;
            _vm = VMScheduler.MonthViewVM;
            VMScheduler.GoToDate += GoToDate;
            VMScheduler.FlipForwardRequested += OnFlipForwardRequested;
            VMScheduler.FlipBackwardRequested += OnFlipBackwardRequested;
            VMScheduler.SettingsUpdated += OnSettingsUpdated;
            VMScheduler.PropertyChanged += VMScheduler_PropertyChanged;
            this.myFlipView.SelectionChanged -= myFlipView_SelectionChanged;
            this.myFlipView.SelectionChanged += myFlipView_SelectionChanged;

            // The sidebar reopens only if it was left open last time and the user may add calls.
            if (VMMonthView.IsSidebarOpenedPreviously && VMScheduler.CanAddCall)
            {
                await ShowSideBarAsync();
            }
        }

        private void VMScheduler_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change of selected employee reloads while keeping the cached data.
            if (e.PropertyName == nameof(VMScheduler.LastSelectedEmp))
            {
                ReloadData();
            }
        }

        private void OnSettingsUpdated()
        {
            // Settings changes are ignored while another calendar view is active; in month view
            // the reload clears the cache.
            if (VMScheduler == null || VMScheduler.CurrentViewMode != CalendarViewType.Month)
            {
                return;
            }

            ReloadData(true);
        }

        /// <summary>
        /// Detaching here keeps events raised while the control is off screen from reaching it, and
        /// keeps a later Loaded from adding second subscriptions.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (VMScheduler != null)
            {
                VMScheduler.GoToDate -= GoToDate;
                VMScheduler.FlipForwardRequested -= OnFlipForwardRequested;
                VMScheduler.FlipBackwardRequested -= OnFlipBackwardRequested;
                VMScheduler.SettingsUpdated -= OnSettingsUpdated;
                VMScheduler.PropertyChanged -= VMScheduler_PropertyChanged;
            }

            this.myFlipView.SelectionChanged -= myFlipView_SelectionChanged;
        }

        /// <summary>
        /// Reload data of the month control
        /// </summary>
        public void ReloadData(bool clearCache = false, DateTime? startDate = null, DateTime? endDate = null)
        {
            //The CanAddCall flag, can be used to determine whether to show or hide the sidebar. It is assumed that if CanAddCall=false, the user cannot add a new call, so the sidebar would be pointless to show
            if (!VMScheduler.CanAddCall)
            {
                _vm.IsSideBarVisible = false;
            }

            // The cache flag and the optional date range are passed through unchanged.
            myMonthControl.ReloadData(clearCache, startDate, endDate);
        }

        private void myFlipView_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            var flipView = sender as FlipView;
            if (flipView != null)
            {
                try
                {
                    //Temp remove handler 
                    flipView.SelectionChanged -= myFlipView_SelectionChanged;

                    // Index 1, or any index not handled below, keeps the current month.
                    DateTime nextMonth = SchedulerInfo.MonthViewDate;

                    // 0 - Left, last item
                    // 1 - Center, current item
                    // 2 - Right, next item
                    switch (flipView.SelectedIndex)
                    {
                        // For example, if MonthViewDate is in March, a flip to the left slot gives
                        // February.
                        case 0:
                            // go to last month
                            nextMonth = SchedulerInfo.MonthViewDate.AddMonths(-1);
                            break;
                        case 2:
                            // go to the next month
                            nextMonth = SchedulerInfo.MonthViewDate.AddMonths(1);
                            break;
                    }
                    //update pointer to current object
                    UpdateActiveDate(nextMonth);
                    //set center flipview's position (to the current data)
                    flipView.SelectedIndex = 1;

                    bool lazyLoad = SchedulerInfo.IsOverDateRangeForMonthView();

                    // For example, if nextMonth is 15 June, the reload clears the cache and
                    // requests 15 March to 15 September.
                    if (lazyLoad)
                        ReloadData(true, nextMonth.AddMonths(-3), nextMonth.AddMonths(3));
                    else
                    {
                        ReloadData();
                    }

                }
                catch (Exception ex)
                {
                    // Errors are only written to debug output, and the finally block still
                    // reattaches the handler.
                    Debug.WriteLine(ex.Message + " at MonthView-OnFlipViewSelectionChangedAsync");
                }
                finally
                {
                    flipView.SelectionChanged += myFlipView_SelectionChanged;
                }
            }
        }
        /// <summary>
        /// The new date goes to the shared scheduler view model, so the other views reading
        /// ActiveDate see the same month.
        /// </summary>
        private void UpdateActiveDate(DateTime date)
        {
            VMScheduler.ActiveDate = date;
        }

        public void GoToDate(DateTime date)
        {
            //Guard this when not in the same page
            if (VMScheduler.CurrentViewMode != CalendarViewType.Month)
            {
                return;
            }

            // A jump always reloads with the cache cleared, and the sidebar header is refreshed
            // only while the sidebar is shown.
            UpdateActiveDate(date);
            ReloadData(true);
            if (_vm.IsSideBarVisible)
            {
                SchedulerSidebar.SetHeaderIndex();
            }
        }

        public void OnFlipForwardRequested(object sender, EventArgs e)
        {
            if (VMScheduler?.CurrentViewMode != CalendarViewType.Month)
            {
                return;
            }

            // Moving to index 2 raises SelectionChanged, which advances one month and returns the
            // index to 1.
            myFlipView.SelectedIndex += 1;
        }

        public void OnFlipBackwardRequested(object sender, EventArgs e)
        {
            if (VMScheduler?.CurrentViewMode != CalendarViewType.Month)
            {
                return;
            }

            // The index normally rests at 1, so this step reaches 0 and goes back one month, and
            // the guard keeps it from going below 0.
            if (myFlipView.SelectedIndex > 0)
            {
                myFlipView.SelectedIndex -= 1;
            }
        }
        public async Task ShowSideBarAsync()
        {
            // FindName realizes SideBarGrid if XAML defers it, and the short delay passes before
            // the visibility flag is set.
            FindName("SideBarGrid");
            await Task.Delay(100);
            _vm.IsSideBarVisible = true;
            VMMonthView.IsSidebarOpenedPreviously = true;
        }

        /// <summary>
        /// Clearing the static flag keeps the sidebar closed the next time the control loads.
        /// </summary>
        private async Task HideSidebarAsync()
        {
            await Task.Delay(100);
            _vm.IsSideBarVisible = false;
            VMMonthView.IsSidebarOpenedPreviously = false;
        }
    }
}
