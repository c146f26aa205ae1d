/*
 * Hosts the schedule page, which shows a Day, Week, Month or Scheduler grid for a view model
 * cached in a static field and shared by every instance of the page. It also keeps a calendar
 * picker, the settings flyouts and the bottom app bar in step with that view model. The static
 * OpenMySchedule writes the wanted mode, date and sidebar info into SchedulerInfo before
 * navigating, and OnNavigatedTo reads the saved mode back. OnNavigatedTo subscribes to the view
 * model's PropertyChanged and SyncDayViewInScheduler, and OnNavigatedFrom unsubscribes from both.
 * A mode change loads the matching grid and moves the view model to its active date, and an
 * active-date change moves the calendar's display and selection.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using Tortenex.CrmDesktop.Views.Features;

namespace SeltaVo.View.MySchedule
{
    /// <summary>
    /// MyScheduleView
    /// </summary>
    public sealed partial class MyScheduleView : global::Microsoft.UI.Xaml.Controls.Page, global::Tortenex.CrmDesktop.ValroNor.IModalPage
    {
        /// <summary>
        /// Set to the shared cached view model in OnNavigatedTo and null before that, which is why
        /// OnNavigatedFrom checks it.
        /// </summary>
        private global::SeltaVo.ViewModel.MySchedule.VMScheduler _vm;
        /// <summary>
        /// Static, so schedule state survives leaving the page and coming back, and a new page
        /// instance picks up the same object; it is created on the first navigation and not cleared
        /// here.
        /// </summary>
        private static global::SeltaVo.ViewModel.MySchedule.VMScheduler _vmCache;
        /// <summary>
        /// Holds the latest secondary settings flyout; it is replaced on each
        /// ShowSecondarySettingsFlyout call and hidden when the primary settings open or
        /// LastSelectedEmp changes.
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.Flyout _secondarySettingsFlyout;
        private global::Microsoft.UI.Xaml.Controls.Primitives.Popup _cycleViewPopup;
        private readonly global::Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = global::CommonServiceLocator.ServiceLocator.Current.GetInstance<global::Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        public MyScheduleView()
        {
            // Both configurations are loaded before InitializeComponent, so they are in place
            // before the page's XAML tree is built.
            global::SeltaVo.ViewModel.MySchedule.SchedulerInfo.LoadConfig(true);
            global::SeltaVo.View.MySchedule.SchedulerViewInfo.LoadConfig(true);

            this.InitializeComponent();

            // calendarView only exists after InitializeComponent, so its language can only be set
            // here.
            this.calendarView.Language = global::SeltaVo.Localization.LocalizationUtils.GetCalendarViewLanguage();
        }

        /// <summary>
        /// Returns the catalog title, with "My Schedule" as its default, only for a VMMCCPTargets
        /// or VMSuggestionBlock parameter, which are the same cases where IsModalMode is true; any
        /// other parameter, including null, gives an empty string.
        /// </summary>
        public string GetTitle(object parameter)
        {
            return parameter is global::SeltaVo.ViewModel.MCCP.VMMCCPTargets || parameter is global::SeltaVo.ViewModel.Suggestions.VMSuggestionBlock ?
                global::SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(global::SeltaVo.Settings.MessageCatalogConstants.MSG_CALLPLAN_MYCALLS,
                global::SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CALLPLAN, "My Schedule") : string.Empty;
        }

        /// <summary>
        /// The default null parameter matches neither type, so it gives false.
        /// </summary>
        public bool IsModalMode(object parameter = null)
        {
            return parameter is global::SeltaVo.ViewModel.MCCP.VMMCCPTargets || parameter is global::SeltaVo.ViewModel.Suggestions.VMSuggestionBlock;
        }

        protected override void OnNavigatedTo(global::Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {

            if (_vmCache == null)
            {
                _vmCache = new global::SeltaVo.ViewModel.MySchedule.VMScheduler();
            }

            _vm = _vmCache;
            this.DataContext = _vm;
            // Because the view model is static and outlives the page, these handlers must be
            // removed in OnNavigatedFrom, or earlier page instances would keep receiving its
            // events.
            _vm.PropertyChanged += OnVMPropertyChanged;
            _vm.SyncDayViewInScheduler += SyncDayViewInScheduler;
            if (!_vm.IsCallCyclesVisible)
            {
                // The bar is opened only when call cycles are hidden; once open, the Closing
                // handler keeps reopening it.
                this.OpenBottomAppBar();
            }

            // Each branch sets both origin flags, so flags left on the cached view model by a
            // previous visit never carry over; arriving from MCCP targets also makes the children
            // of mainGrid slide in from the right edge.
            if (e.Parameter is global::SeltaVo.ViewModel.MCCP.VMMCCPTargets)
            {
                _vm.IsFromMCCPTargets = true;
                _vm.IsFromSuggestion = false;
                mainGrid.ChildrenTransitions = new global::Microsoft.UI.Xaml.Media.Animation.TransitionCollection();
                var pt = new global::Microsoft.UI.Xaml.Media.Animation.PaneThemeTransition()
                {
                    Edge = global::Microsoft.UI.Xaml.Controls.Primitives.EdgeTransitionLocation.Right
                };
                mainGrid.ChildrenTransitions.Add(pt);
            }
            else if (e.Parameter is global::SeltaVo.ViewModel.Suggestions.VMSuggestionBlock)
            {
                _vm.IsFromMCCPTargets = false;
                _vm.IsFromSuggestion = true;
            }
            else
            {               
                _vm.IsFromMCCPTargets = false;
                _vm.IsFromSuggestion = false;
            }
            if (_vm.IsDateNotYetInitialized())
            {
                // A view model without a date yet discards the saved mode and starts from
                // GetFirstValidCalendarType.
                global::SeltaVo.ViewModel.MySchedule.SchedulerInfo.SaveViewMode = global::SeltaVo.ViewModel.MySchedule.VMScheduler.GetFirstValidCalendarType();
            }
            // Assigning a different mode reaches OnSelectedViewChanged through
            // OnVMPropertyChanged; when the mode already matches, the direct call still loads the
            // grid and applies the date on every navigation.
            if (_vm.CurrentViewMode != global::SeltaVo.ViewModel.MySchedule.SchedulerInfo.SaveViewMode)
            {
                _vm.CurrentViewMode = global::SeltaVo.ViewModel.MySchedule.SchedulerInfo.SaveViewMode;
            }
            else
            {
                OnSelectedViewChanged();
            }
        }

        protected override void OnNavigatedFrom(global::Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            if (_vm == null)
            {
                return;
            }

            _vm.PropertyChanged -= OnVMPropertyChanged;
            _vm.SyncDayViewInScheduler -= SyncDayViewInScheduler;
        }

        private void OnVMPropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Handles only four properties and ignores the rest.
            switch (e.PropertyName)
            {
                case nameof(global::SeltaVo.ViewModel.MySchedule.VMScheduler.CurrentViewMode):
                    OnSelectedViewChanged();
                    break;
                case nameof(global::SeltaVo.ViewModel.MySchedule.VMScheduler.ActiveDate):
                    OnActiveDateChanged();
                    break;
                case nameof(global::SeltaVo.ViewModel.MySchedule.VMScheduler.IsSettingsFlyoutOpen):
                    // Only a true value acts: any secondary flyout is hidden first, then the
                    // primary flyout is attached to SettingsBtn again, because
                    // ShowSecondarySettingsFlyout attaches its own flyout to the same button.
                    if (_vm.IsSettingsFlyoutOpen)
                    {
                        _secondarySettingsFlyout?.Hide();
                        global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase.SetAttachedFlyout(SettingsBtn, PrimarySettingsFlyout);
                        global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase.ShowAttachedFlyout(SettingsBtn);
                    }
                    break;
                case nameof(global::SeltaVo.ViewModel.MySchedule.VMScheduler.LastSelectedEmp):
                    if (_secondarySettingsFlyout != null)
                    {
                        _secondarySettingsFlyout.Hide();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Keeps the step buttons in sync with the current view mode.
        /// They are shown in Week, Month and Scheduler views and hidden otherwise.
        /// </summary>
        private void UpdateViewModeVisual()
        {
            // Collapsed is the fallback for Day, for unknown modes and for a null view model.
            global::Microsoft.UI.Xaml.Visibility weekMonthVisibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
            switch (_vm?.CurrentViewMode)
            {
                case global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Week:
                    weekMonthVisibility = global::Microsoft.UI.Xaml.Visibility.Visible;
                    break;
                case global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Month:
                    weekMonthVisibility = global::Microsoft.UI.Xaml.Visibility.Visible;
                    break;
                case global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Scheduler:
                    weekMonthVisibility = global::Microsoft.UI.Xaml.Visibility.Visible;
                    break;
            }
            this.BackChevron.Visibility = weekMonthVisibility;
            this.ForwardChevron.Visibility = weekMonthVisibility;
        }

        private void OnSelectedViewChanged()
        {
            // Modes outside these four cases load no grid, but the chevrons are still updated
            // afterwards.
            switch (_vm.CurrentViewMode)
            {
                case global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Day:
                    OnAgendaViewSelected();
                    break;
                case global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Week:
                    OnWeekViewSelected();
                    break;
                case global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Month:
                    OnMonthViewSelected();
                    break;
                case global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Scheduler:
                    OnSchedulerViewSelected();
                    break;
                default:
                    break;
            }
            UpdateViewModeVisual();
        }

        private void OnAgendaViewSelected()
        {
            // The return value is discarded; the call is made for its side effect of loading the
            // named grid. A DateTime.MinValue ActiveDate means no date yet, so on a first visit
            // GoToDate gets DateTime.Now.
            this.FindName("DayViewGrid");
            _vm.GoToDate(_vm.ActiveDate == DateTime.MinValue ? DateTime.Now : _vm.ActiveDate);
        }

        private void OnWeekViewSelected()
        {
            this.FindName("WeekViewGrid");
            _vm.GoToDate(_vm.ActiveDate == DateTime.MinValue ? DateTime.Now : _vm.ActiveDate);
        }

        private void OnMonthViewSelected()
        {
            this.FindName("MonthViewGrid");
            _vm.GoToDate(_vm.ActiveDate == DateTime.MinValue ? DateTime.Now : _vm.ActiveDate);
        }

        private void OnSchedulerViewSelected()
        {
            this.FindName("SchedulerViewGrid");
            _vm.GoToDate(_vm.ActiveDate == DateTime.MinValue ? DateTime.Now : _vm.ActiveDate);
        }

        internal void ShowDayViewWithTargetDate(DateTime date)
        {
            // The date is set before the mode, so the GoToDate that the mode change triggers reads
            // the new date.
            _vm.ActiveDate = date;
            _vm.CurrentViewMode = global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Day;
        }

        public void SyncDayViewInScheduler()
        {
            // Runs when the view model raises SyncDayViewInScheduler, and passes the day view's
            // calculated current date to SchedulerInfo as a Day sync.
            global::SeltaVo.ViewModel.MySchedule.SchedulerInfo.SyncViewsInScheduler(this.DayView.GetCalculatedDayViewCurrentDate(), global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Day);
        }

        /// <summary>
        /// Static entry point. It stores state in SchedulerInfo and then navigates, so a new page
        /// instance finds the mode and date when OnNavigatedTo runs.
        /// </summary>
        public static void OpenMySchedule(global::SeltaVo.ViewModel.MySchedule.CalendarViewType calendarType, DateTime? initialDate, object caller, Action beforeNavigate = null, global::SeltaVo.ViewModel.MCCPTargetSidebarInfo mccpTargetsSibebarInfo = null)
        {
            var navigationService = global::CommonServiceLocator.ServiceLocator.Current.GetInstance<global::SeltaVo.Service.INavigationService>();
            if (initialDate != null)
            {
                // Drops the time of day, so 14:30 on a date becomes midnight of that same date.
                initialDate = initialDate.Value.Date;
            }

            if (beforeNavigate != null)
            {
                // beforeNavigate runs even when no navigation service is available and nothing
                // else happens.
                beforeNavigate();
            }

            if (navigationService != null)
            {
                global::SeltaVo.ViewModel.MySchedule.SchedulerInfo.SaveViewMode = calendarType;

                // A null initialDate is passed as DateTime.MinValue, the same value the
                // view-selection handlers treat as "use now".
                global::SeltaVo.ViewModel.MySchedule.SchedulerInfo.SyncViewsInScheduler(initialDate ?? DateTime.MinValue, global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Day);
                // Without sidebar info, the value stored by an earlier call stays in
                // SchedulerInfo.
                if (mccpTargetsSibebarInfo != null)
                {
                    global::SeltaVo.ViewModel.MySchedule.SchedulerInfo.MCCPTargetSidebarInfo = mccpTargetsSibebarInfo;
                }
                // The caller becomes the navigation parameter, so a VMMCCPTargets or
                // VMSuggestionBlock caller turns on modal mode and the matching origin flag in
                // OnNavigatedTo.
                navigationService.Navigate(typeof(global::SeltaVo.View.MySchedule.MyScheduleView), caller);
            }
        }

        private void ShowCallCyclesMenu()
        {
            // A new manager is built on each call, bound to CallCyclesBtn and the current view
            // model.
            new global::SeltaVo.View.Controls.Scheduler.CallCycleFlyoutManager(CallCyclesBtn, _vm).ShowCallCyclesMenu();
        }

        private void ShowSettingsMenu()
        {
            // The flyout is not shown directly; setting the flag makes OnVMPropertyChanged attach
            // and show the primary flyout.
            _vm.IsSettingsFlyoutOpen = true;
        }

        private async global::System.Threading.Tasks.Task ShowWeekViewAsync()
        {
            // The add flyout is hidden first, then the mode is switched only when Week is not
            // already active, and the sidebar is awaited open only when it is hidden.
            this.AddButtonFlyout.Hide();
            if (!_vm.IsWeekViewMode)
            {
                _vm.CurrentViewMode = global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Week;
            }

            if (!_vm.WeekViewVM.IsSideBarVisible)
            {
                await this.WeekView.ShowSideBarAsync();
            }
        }

        private void ShowAddTimeOffTerritoryView(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            var flyout = new global::SeltaVo.View.Controls.TortenexFlyout()
            {
                IsOpen = false,
                VerticalOffset = 6,
                Placement = global::Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Bottom,
                PlacementTarget = sender as global::Microsoft.UI.Xaml.FrameworkElement,
                MaxHeight = App.Window.Bounds.Height - 100
            };
            // Passes the object name and the date part of the active date, so the record form
            // starts on the day being viewed.
            var pMapping = new global::System.Collections.Generic.Dictionary<string, object>()
            {
                {"SObjName", "time_off_territory__v" },
                {"date__v", _vm.ActiveDate.Date }
            };
            flyout.Content = new global::SeltaVo.View.Controls.RecordTypeSelector(flyout, pMapping, global::Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Writable);
        }

        private void CalendarView_SelectedDatesChanged(global::Microsoft.UI.Xaml.Controls.CalendarView sender, global::Microsoft.UI.Xaml.Controls.CalendarViewSelectedDatesChangedEventArgs args)
        {
            // AddedDates is empty when a date is only deselected, so FirstOrDefault gives null; in
            // that case there is no navigation, but the flyout still hides.
            var selectedDate = args.AddedDates?.FirstOrDefault();
            if (selectedDate != null)
            {
                if (selectedDate.Value.Date != DateTime.MinValue)
                {
                    _vm.GoToDate(selectedDate.Value.Date);
                }
            }
            this.CalendarViewFlyout.Hide();
        }

        private void OnActiveDateChanged()
        {
            // The display always moves to the active date, but the selection is replaced only in
            // Week and Month; clearing it first keeps exactly one date selected.
            this.calendarView.SetDisplayDate(_vm.ActiveDate);
            switch (_vm.CurrentViewMode)
            {
                case global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Week:
                case global::SeltaVo.ViewModel.MySchedule.CalendarViewType.Month:
                    calendarView.SelectedDates.Clear();
                    calendarView.SelectedDates.Add(_vm.ActiveDate);
                    break;
                default:
                    break;
            }
        }

        public void ShowSecondarySettingsFlyout(global::Microsoft.UI.Xaml.Controls.UserControl content)
        {
            // The primary flag is cleared even when content is null, in which case the method does
            // nothing more.
            _vm.IsSettingsFlyoutOpen = false;
            if (content == null)
            {
                return;
            }

            // A new flyout is made on each call and attached to SettingsBtn in place of the
            // primary flyout, which is why opening the settings attaches the primary one again.
            _secondarySettingsFlyout = global::SeltaVo.View.Utility.ViewUtils.GetTortenexFlyout();
            _secondarySettingsFlyout.Content = content;

            global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase.SetAttachedFlyout(SettingsBtn, _secondarySettingsFlyout);
            global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase.ShowAttachedFlyout(SettingsBtn);
        }

        /// <summary>
        /// Returns this page itself.
        /// </summary>
        public global::SeltaVo.View.MySchedule.MyScheduleView Instance => this;

        private void pageRoot_Loaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // The Closing subscription is added on Loaded and removed on Unloaded, so the app bar
            // holds no handler after the page unloads.
            if (this.BottomAppBar != null)
            {
                this.BottomAppBar.Closing += this.BottomAppBar_Closing;
            }
        }

        private void pageRoot_Unloaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (this.BottomAppBar != null)
            {
                this.BottomAppBar.Closing -= this.BottomAppBar_Closing;
            }
        }

        private void BottomAppBar_Closing(object sender, object e)
        {
            // Reopening the bar on every close keeps it effectively always open and sticky.
            this.OpenBottomAppBar();
        }

        private void OpenBottomAppBar()
        {
            if (this.BottomAppBar != null)
            {
                this.BottomAppBar.IsOpen = true;
                this.BottomAppBar.IsSticky = true;
            }
        }

        /// <summary>
        /// Day items render in phases: phase 0 only asks for phase 1, and phase 1 sets the blackout
        /// and asks for phase 2, which this handler ignores.
        /// </summary>
        private void CalendarView_CalendarViewDayItemChanging(global::Microsoft.UI.Xaml.Controls.CalendarView sender, global::Microsoft.UI.Xaml.Controls.CalendarViewDayItemChangingEventArgs args)
        {
            // It's necessary to set an item handler on every FirstPhase.
            if (args.Phase == 0) 
            {
                args.RegisterUpdateCallback(CalendarView_CalendarViewDayItemChanging);
            } 
            else if (args.Phase == 1) 
            {
                // Second phase deals with adding weekend blackout dates if necessary
                if(global::SeltaVo.Localization.LocalizationUtils.LocaleIsWeekend(args.Item.Date.DateTime))
                {
                    // Day items are recycled while scrolling, so IsBlackout is set on every pass,
                    // for weekend dates here and cleared for weekdays below.
                    args.Item.IsBlackout = !global::SeltaVo.ViewModel.MySchedule.SchedulerInfo.EnabledWeekend;
                }
                else
                {
                    args.Item.IsBlackout = false;
                }

                // Register a handler for the next phase.
                args.RegisterUpdateCallback(CalendarView_CalendarViewDayItemChanging);
            }
        }

        private void calendarView_Loaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Converts by name through ToString and Enum.Parse, so a locale value named "Monday"
            // becomes DayOfWeek.Monday; a name that is not a member of DayOfWeek would make Parse
            // throw.
            global::Microsoft.UI.Xaml.Controls.CalendarView calendarView = sender as global::Microsoft.UI.Xaml.Controls.CalendarView;
            (sender as global::Microsoft.UI.Xaml.Controls.CalendarView).FirstDayOfWeek = (global::Windows.Globalization.DayOfWeek)Enum.Parse(typeof(global::Windows.Globalization.DayOfWeek), global::SeltaVo.Localization.LocalizationUtils.LocaleFirstDayOfWeek().ToString());
            // Marks weekend items already in the visual tree at load; unlike the phase handler, it
            // only sets weekend items and leaves weekday items unchanged.
            foreach(global::Microsoft.UI.Xaml.Controls.CalendarViewDayItem dayItem in calendarView.GetDescendantsOfType<global::Microsoft.UI.Xaml.Controls.CalendarViewDayItem>())
            {
                if(global::SeltaVo.Localization.LocalizationUtils.LocaleIsWeekend(dayItem.Date.DateTime))
                {
                    dayItem.IsBlackout = !global::SeltaVo.ViewModel.MySchedule.SchedulerInfo.EnabledWeekend;
                }
            }            
        }
    }
}
