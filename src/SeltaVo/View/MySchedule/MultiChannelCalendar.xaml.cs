/*
 * Hosts a month-based calendar page for an account, with a flip view that moves between months and
 * a calendar flyout that jumps to a chosen date. Forward navigation sets up the shared view model
 * from the passed account detail, binds it and adds the title and sunrise bars. Back navigation
 * only cleans up the view model. Every date change goes through UpdateActiveDate and then
 * ReloadData, which hands the reload to myMonthControl.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Scheduler;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.ValroNor;
using Windows.Foundation;
using Windows.Globalization;

namespace SeltaVo.View.MySchedule
{
    public sealed partial class MultiChannelCalendar : Page, IModalPage
    {
        #region privates
        /// <summary>
        /// One view model serves the page for its whole life, and Initialize runs again on each
        /// forward navigation.
        /// </summary>
        VMMultiChannelCalendar _viewModel = new VMMultiChannelCalendar();
        private ObservableCollection<MonthViewZoomItemData> zoomData = new ObservableCollection<MonthViewZoomItemData>();
        INavigationService _navigationService;
        /// <summary>
        /// The setter pushes the value straight into BottomAppBar.IsOpen, so the field's starting
        /// value reaches the bar only once the setter runs.
        /// </summary>
        public bool KeepBottomAppBarOpen
        {
            get { return _KeepBottomAppBarOpen; }
            set
            {
                _KeepBottomAppBarOpen = value;
                BottomAppBar.IsOpen = _KeepBottomAppBarOpen;
            }
        }
        bool _KeepBottomAppBarOpen = true;
        #endregion

        #region constructor
        public MultiChannelCalendar()
        {
            // Scheduler configuration is loaded before the XAML tree is built and before any date
            // is read from SchedulerInfo.
            SchedulerInfo.LoadConfig(false);
            SchedulerViewInfo.LoadConfig(false);
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

            this.InitializeComponent();
            // The handler is attached in code so that myFlipView_SelectionChanged can detach and
            // reattach itself.
            myFlipView.SelectionChanged += myFlipView_SelectionChanged;
            this.calendarView.Language = LocalizationUtils.GetCalendarViewLanguage();
        }

        #endregion

        #region public methods
        public void ReloadData(bool clearCache = false, DateTime? startDate = null, DateTime? endDate = null)
        {
            myMonthControl.ReloadData(clearCache, startDate, endDate);
        }
        #endregion

        #region Event handler
        private void CalendarView_SelectedDatesChanged(CalendarView sender, CalendarViewSelectedDatesChangedEventArgs args)
        {
            // AddedDates holds DateTimeOffset values, so an empty list yields a default value
            // whose Date is DateTime.MinValue. The MinValue check skips navigation in that case.
            // The flyout still closes.
            var selectedDate = args.AddedDates?.FirstOrDefault();
            if (selectedDate.HasValue && selectedDate.Value.Date != DateTime.MinValue)
            {
                GoToDate(selectedDate.Value.Date);
            }

            CalendarViewFlyout.Hide();
        }
        #endregion

        #region GoToDate LCP Method
        void UpdateActiveDate(DateTime date)
        {
            _viewModel.ActiveDate = date;
        }

        public void GoToDate(DateTime date)
        {
            // A jump to a date always reloads with the cache cleared.
            UpdateActiveDate(date);
            ReloadData(true);
        }

        #endregion

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // On Back the method returns early, so the view model is not re-initialized and the
            // bars are not added again.
            switch (e.NavigationMode)
            {
                case NavigationMode.Back:
                    _viewModel.Cleanup();
                    return;
            }

            MAccount _account = null;

            // A parameter that is not a VMAccountDetail leaves the account null, and Initialize
            // receives null.
            if (e.Parameter != null)
            {
                VMAccountDetail viewModel = e.Parameter as VMAccountDetail;
                if (viewModel != null)
                {
                    _account = viewModel.Model as MAccount;
                }
            }

            _viewModel.Initialize(_account);
            DataContext = _viewModel;

            GoToDate(SchedulerInfo.ActiveDate);

            // Both bars read _viewModel.AccountRec, so they are added only after Initialize has
            // run.
            AddTitlebar();
            AddSunrisebar();
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Each remove helper looks up its bar with the same arguments its add helper uses, so
            // it finds the same bar.
            this.RemoveTitlebar();
            this.RemoveSunrisebar();
        }

        /// <summary>
        /// When the current month change, we can assume that the user is looking for something, we should not hide
        /// already shown data except new data show automatically (ex.dragging will cause that behaviour because
        /// it automatically load new data). 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void myFlipView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The flip view keeps the current month at index 1, with one item on each side.
            // Picking index 0 or 2 means the previous or next month. The handler detaches itself
            // so that resetting the index to 1 does not fire it again, and the finally block
            // reattaches it even after an exception.
            var flipView = sender as FlipView;
            if (flipView != null)
            {
                //control reentrance and initializing 
                try
                {
                    flipView.SelectionChanged -= myFlipView_SelectionChanged;
                    DateTime newMonthDate = SchedulerInfo.MonthViewDate;
                    switch (flipView.SelectedIndex)
                    {
                        case 0: // prev
                            // With MonthViewDate on March 15, index 0 gives February 15 and index
                            // 2 gives April 15. Index 1 keeps March 15.
                            newMonthDate = SchedulerInfo.MonthViewDate.AddMonths(-1);
                            break;
                        case 2: //next
                            newMonthDate = SchedulerInfo.MonthViewDate.AddMonths(1);
                            break;
                        default:
                            break;
                    }
                    // The active date is set first, and the flip view then snaps back to its
                    // center item.
                    UpdateActiveDate(newMonthDate);
                    //reset initialization state
                    flipView.SelectedIndex = 1; //we provide 2 invisible headers for right and left views....

                    // Past the loaded scheduler range, the cache is cleared and a six-month window
                    // is reloaded, so a June date loads March through September. Otherwise the
                    // plain reload runs without clearing the cache.
                    if (SchedulerInfo.IsOverDateRangeInSchedulerMode(newMonthDate))
                    {
                        ReloadData(true, startDate: newMonthDate.AddMonths(-3), endDate: newMonthDate.AddMonths(3));
                    }
                    else
                    {
                        ReloadData();
                    }
                }
                catch (Exception)
                {
                    //NOTE: dont know why, some times need to catch exception because of disposing, catch because not important...
                }
                finally
                {
                    flipView.SelectionChanged += myFlipView_SelectionChanged;
                }
            }
        }

        void AddSunrisebar()
        {
            // The bar is looked up by the account's object type, id and kol value. The
            // null-conditional calls skip every step when no bar comes back. After being added to
            // mainGrid, the bar selects its calendar header by name.
            TortenexSunrisebar sunrisebar = SunrisebarUtils.GetSunrisebar(CachedSunrisebarType.AccountDetail, _viewModel?.AccountRec?.object_type__v, _viewModel?.AccountRec?.id, _viewModel?.AccountRec?.kol_cda__v);
            sunrisebar?.AddSunrisebar(_viewModel, mainGrid, 1);
            sunrisebar?.SelectHeaderByName("MultiChannel_Calendar_vod");
        }

        void RemoveSunrisebar()
        {
            var sunrisebar = SunrisebarUtils.GetSunrisebar(CachedSunrisebarType.AccountDetail, _viewModel?.AccountRec?.object_type__v, _viewModel?.AccountRec?.id, _viewModel?.AccountRec?.kol_cda__v);
            sunrisebar?.RemoveSunrisebar(mainGrid);
        }

        void AddTitlebar()
        {
            TortenexTitlebar titlebar = TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountDetail, _viewModel?.AccountRec?.id);
            titlebar?.AddTitlebar(_viewModel, mainGrid);
        }

        void RemoveTitlebar()
        {
            TortenexTitlebar titlebar = TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountDetail, _viewModel?.AccountRec?.id);
            titlebar?.RemoveTitlebar(mainGrid);
        }

        /// <summary>
        /// FirstDayOfWeek is mapped by name. Enum.Parse needs the locale value's ToString to match
        /// a Windows.Globalization.DayOfWeek member, or it throws.
        /// </summary>
        private void calendarView_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Override default calendar FirstDayOfWeek setting so it consistent with the mobile device setting.
            calendarView.FirstDayOfWeek = (Windows.Globalization.DayOfWeek)Enum.Parse(typeof(Windows.Globalization.DayOfWeek), LocalizationUtils.LocaleFirstDayOfWeek().ToString());
        }
    }
}
