/*
 * Drives the zoomed-out month grid of a scheduler SemanticZoom. On load the control records its
 * flip view's size and today's date in static fields of DayViewZoomDataMonth and builds 25 blank
 * month pages. ReloadData then flags the days that have items in dayViewData, refreshes every
 * cell's brushes, binds the pages to the flip view and selects the page holding the focus date.
 * Each DayViewZoomDataDay computes its title, colours and size on read from its parent month,
 * which reads the shared statics and SchedulerInfo. Tapping a day cell hands its date back through
 * semanticZoomProxy.Tag and toggles the zoom.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.View.MySchedule;
using SeltaVo.ViewModel;
using SeltaVo.Localization;
using Windows.UI;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Data;
using System.Collections.ObjectModel;
using SeltaVo.Settings;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class DayViewZoom : UserControl, ISemanticZoomInformation
    {
        #region Property
        public double ItemWidth
        {
            get { return 160; }
        }

        public double ItemHeight
        {
            get { return 100; }
        }

        // do not change this
        private ObservableCollection<DayViewZoomDataMonth> listData = new ObservableCollection<DayViewZoomDataMonth>();
        #endregion
        #region Method
        public DayViewZoom()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Event
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The container size must be stored before GetBlankData runs, because each month
            // computes its cell sizes once, in its constructor, from these statics.
            DayViewZoomDataMonth.ContainerHeight = myFlipView.ActualHeight;
            DayViewZoomDataMonth.ContainerWidth = myFlipView.ActualWidth;
            DayViewZoomDataMonth.DateSelected = DateTime.Today.Date;
            // Replaces the empty initial collection with pages from 12 months before to 12 months
            // after the current month. Nothing is shown until ReloadData assigns it to the flip
            // view.
            listData = DayViewZoomDataMonth.GetBlankData(DateTime.Today.Date);
        }

        public SemanticZoom semanticZoomProxy;
        public ObservableCollection<DayViewData> dayViewData;
        public CalendarViewType CalendarMode;
        /// <summary>
        /// Needs dayViewData assigned beforehand. If it runs before the Loaded handler, listData is
        /// still the empty initial collection, so the flip view gets an empty source and no page is
        /// selected.
        /// </summary>
        public void ReloadData(DateTime focusDate)
        {
            Dictionary<DateTime, bool> dicItems = new Dictionary<DateTime, bool>();

            DayViewZoomDataMonth.DateSelected = focusDate.Date;

            foreach (DayViewData data in this.dayViewData)
            {
                // Only days with at least one entry count. Dictionary.Add throws ArgumentException
                // if two such entries share the same Date.
                if (data.DayData != null && data.DayData.Count > 0)
                {
                    dicItems.Add(data.Date, true);
                }
            }

            // Update cho info = true
            for(int i = 0; i < this.listData.Count; i++)
            {
                for (int j = 0; j < this.listData[i].DayData.Count; j++)
                {
                    DayViewZoomDataDay dateData = this.listData[i].DayData[j];
                    // The lookup is by exact DateTime, so a day matches only if the DayViewData
                    // Date has the same time of day as the cell's midnight date.
                    dateData.HasData = dicItems.ContainsKey(dateData.Date);
                    // Brushes are re-raised for every cell because DateSelected, just changed
                    // above, and SchedulerInfo.SaveViewMode feed all of them.
                    dateData.RefreshBrushInfo();
                }
            }

            myFlipView.ItemsSource = listData;
            if (listData.Count > 0)
            {
                // Tìm showng month
                DateTime monthDisplay = DayViewZoomDataMonth.DateSelected.AddDays(-(DayViewZoomDataMonth.DateSelected.Day - 1));
                // monthDisplay is the first of the focus month: 17 March gives AddDays(-16) and so
                // 1 March, which equals the MonthDate of that page. A focus date outside the
                // 25-month range leaves SelectedIndex as it was.
                for (int i = 0; i < listData.Count; i++)
                {
                    if (listData[i].MonthDate == monthDisplay)
                    {
                        myFlipView.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        private void FlipView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion

        #region ISemanticZoomInformation
        public void CompleteViewChange()
        {

        }

        public void CompleteViewChangeFrom(SemanticZoomLocation source, SemanticZoomLocation destination)
        {

        }

        public void CompleteViewChangeTo(SemanticZoomLocation source, SemanticZoomLocation destination)
        {

        }

        public void InitializeViewChange()
        {

        }

        public bool IsActiveView
        {
            get;
            set;
        }

        public bool IsZoomedInView
        {
            get;
            set;
        }

        public void MakeVisible(SemanticZoomLocation item)
        {
            // no implement
        }

        public SemanticZoom SemanticZoomOwner
        {
            get;
            set;
        }

        public void StartViewChangeFrom(SemanticZoomLocation source, SemanticZoomLocation destination)
        {
            
        }

        public void StartViewChangeTo(SemanticZoomLocation source, SemanticZoomLocation destination)
        {

        }
        #endregion
        #region Event

        private void gridMonth_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Dates for which SchedulerInfo.IsOverDateRangeInSchedulerMode is true are ignored.
        /// semanticZoomProxy must be set before a tap. Tag is written before ToggleActiveView, so
        /// the date is already in place when the switch happens.
        /// </summary>
        private void Border_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var bo = sender as Border;
            if (bo != null)
            {
                DayViewZoomDataDay data = bo.DataContext as DayViewZoomDataDay;
                if ((data != null) && (!SchedulerInfo.IsOverDateRangeInSchedulerMode(data.Date)))
                {
                    // Set focus date
                    semanticZoomProxy.Tag = data.Date;
                    // and back
                    semanticZoomProxy.ToggleActiveView();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// One month page. Setting MonthDate works out how many week rows the month spans and the cell
    /// size for that row count, while the static fields hold the selection and container size
    /// shared by every page.
    /// </summary>
    public class DayViewZoomDataMonth
    {
        private ObservableCollection<DayViewZoomDataDay> dayData;

        private int numColumns = 7;
        private int numRows = 4;
        private DateTime _MonthDate = DateTime.Today.Date;
        private DateTime DateFirstWeekStart = DateTime.Today.Date;
        private DateTime DateFirstWeekEnd = DateTime.Today.Date;

        public double CellWidth { get; set; }
        public double CellHeight { get; set; }

        public DateTime MonthDate
        {
            get { return _MonthDate; }
            set
            {
                // The setter never assigns the backing field itself. InitCurrentDateInfo stores
                // the date part and recomputes the first-week span, the row count and the cell
                // sizes.
                InitCurrentDateInfo(value);
            }
        }

        public ObservableCollection<DayViewZoomDataDay> DayData 
        { 
            get { return dayData; }
            set
            {
                dayData = value;
            }
        }

        public DayViewZoomDataMonth(DateTime date)
        {
            MonthDate = date;
        }

        /// <summary>
        /// Expects MonthDate to be the 1st, as GetBlankData supplies. Rows start at 1 and grow by
        /// one for each later day of the month that falls on the locale's first weekday. For a
        /// 31-day month whose 1st is that weekday, days 8, 15, 22 and 29 hit it, giving 5 rows.
        /// </summary>
        private void InitCurrentDateInfo(DateTime date)
        {
            _MonthDate = date.Date;
            // Parse first day tuần và last day của tuần
            DateFirstWeekStart = LocalizationUtils.LocaleGetFirstDayOfWeekDate(_MonthDate);
            DateFirstWeekEnd = DateFirstWeekStart.AddDays(6);

            date = MonthDate.AddDays(1);
            int currentMonth = date.Month;
            int count = 1;
            DayOfWeek day = LocalizationUtils.LocaleFirstDayOfWeek();
            while (date.Month == currentMonth)
            {
                if (date.DayOfWeek == day)
                {
                    count += 1;
                }
                date = date.AddDays(1);
            }
            numRows = count;

            // numColumns stays 7. With ContainerWidth 1000 this gives (1000 - 120 - 210) / 7 ≈
            // 95.7, and with ContainerHeight 700 and 5 rows, CellHeight is (700 - 20 - 150) / 5 =
            // 106. These sizes are not recomputed if the statics change later.
            CellWidth = (DayViewZoomDataMonth.ContainerWidth - 4 * 30 - 30 * (numColumns)) / numColumns;
            CellHeight = (DayViewZoomDataMonth.ContainerHeight - 4 * 5 - 30 * (numRows)) / numRows;
        }

        public string DateMonthYear
        {
            get
            {
                return LocalizationUtils.getMonthYearOrYearMonth(MonthDate);
            }
        }

        /// <summary>
        /// Static, so one selected date applies to every page. It is compared by exact equality
        /// with midnight cell dates, so it must hold a date with no time part.
        /// </summary>
        public static DateTime DateSelected = DateTime.Today.Date;
        public static double ContainerWidth = 100;
        public static double ContainerHeight = 100;

        /// <summary>
        /// Normalises to the 1st of the month and builds one page per month from 12 months earlier
        /// to 12 months later inclusive, 25 pages in all, each with its own grid of blank days.
        /// </summary>
        public static ObservableCollection<DayViewZoomDataMonth> GetBlankData(DateTime date)
        {
            ObservableCollection<DayViewZoomDataMonth> listData = new ObservableCollection<DayViewZoomDataMonth>();

            date = date.Date.AddDays(-(date.Day - 1));
            DateTime start = date.AddMonths(-12);
            DateTime end = date.AddMonths(12);
            for (; start <= end; start = start.AddMonths(1))
            {
                DayViewZoomDataMonth data = new DayViewZoomDataMonth(start);
                data.DayData = DayViewZoomDataDay.GetBlankData(data, start);
                listData.Add(data);
            }

            return listData;
        }

        /// <summary>
        /// True for the seven days starting at the week start computed for MonthDate. GetTitle uses
        /// it to add the abbreviated weekday name through the "ddd" format.
        /// </summary>
        private bool IsFirstWeek(DateTime date)
        {
            return (date >= DateFirstWeekStart && date <= DateFirstWeekEnd);
        }

        /// <summary>
        /// In Month mode the selected date is orange, and days outside this page's month or on a
        /// weekend are dark. In Week and Scheduler modes the whole week around DateSelected is
        /// orange, but weekend days in it are dark unless EnabledWeekend is on; outside that week
        /// the Month rules for dark apply. Every remaining case, and every other mode, stays light.
        /// </summary>
        public Brush GetBackgroundBrush(DateTime date)
        {
            Brush brush = SchedulerViewInfo.BrushShadeLight;
            int m = date.Month;
            int M = MonthDate.Month;
            if (SchedulerInfo.SaveViewMode == CalendarViewType.Month)
            {
                if (date == DateSelected)
                {
                    brush = SchedulerViewInfo.BrushOrange;
                }
                else if ((m != M) || (LocalizationUtils.LocaleIsWeekend(date)))
                {
                    brush = SchedulerViewInfo.BrushShadeDark;
                }
            }
            else if (SchedulerInfo.SaveViewMode == CalendarViewType.Week
                || SchedulerInfo.SaveViewMode == CalendarViewType.Scheduler)
            {
                DateTime d1 = LocalizationUtils.LocaleGetFirstDayOfWeekDate(DateSelected);
                DateTime d2 = d1.AddDays(6);
                if (date >= d1 && date <= d2)
                {
                    // in same week
                    if (SchedulerInfo.EnabledWeekend || !LocalizationUtils.LocaleIsWeekend(date))
                    {
                        brush = SchedulerViewInfo.BrushOrange;
                    }
                    else
                    {
                        brush = SchedulerViewInfo.BrushShadeDark;
                    }
                }
                else if ((m != M) || (LocalizationUtils.LocaleIsWeekend(date)))
                {
                    brush = SchedulerViewInfo.BrushShadeDark;
                }
            }
            return brush;
        }

        public Brush GetForegroundBrush(DateTime date)
        {
            Brush brush = SchedulerViewInfo.BrushBlack;
            // Compares by reference with the shared orange brush, so the text turns white exactly
            // where GetBackgroundBrush chose that instance.
            if (GetBackgroundBrush(date) == SchedulerViewInfo.BrushOrange)
            {
                brush = SchedulerViewInfo.BrushWhite;
            }
            return brush;
        }

        public Brush GetTodayForegroundBrush(DateTime date)
        {
            Brush brush = SchedulerViewInfo.BrushOrange;
            if (GetBackgroundBrush(date) == SchedulerViewInfo.BrushOrange)
            {
                brush = SchedulerViewInfo.BrushWhite;
            }
            return brush;
        }

        /// <summary>
        /// The out-of-month or weekend test runs after the selected and today tests and overrides
        /// them, so a selected or current date on a weekend gets the dark border, not orange.
        /// </summary>
        public Brush GetBorderBrush(DateTime date)
        {
            Brush brush = SchedulerViewInfo.BrushShadeLight;
            int d = date.Month;
            int m = MonthDate.Month;

            if (date == DateSelected)
            {
                brush = SchedulerViewInfo.BrushOrange;
            }
            else if (date == DateTime.Today.Date)
            {
                brush = SchedulerViewInfo.BrushOrange;
            }

            if ((d != m) || (LocalizationUtils.LocaleIsWeekend(date)))
            {
                brush = SchedulerViewInfo.BrushShadeDark;
            }

            return brush;
        }

        public string GetTitle(DateTime date)
        {
            if (IsFirstWeek(date))
            {
                return LocalizationUtils.DateToString(date, "%d ddd");
            }
            return LocalizationUtils.DateToString(date, "%d");
        }
    }

    /// <summary>
    /// One grid cell. All visual properties are computed from the parent month on each read, so
    /// bindings update only when change notifications are raised, by the HasData setter or by
    /// RefreshBrushInfo.
    /// </summary>
    public class DayViewZoomDataDay : TortenexObservableObject
    {
        private DayViewZoomDataMonth MonthData;
        private bool _hasData;
        public DayViewZoomDataDay(DayViewZoomDataMonth monthData, DateTime date, bool hasData)
        {
            MonthData = monthData;
            Date = date;
            HasData = hasData;
        }

        public bool HasData
        {
            get { return _hasData; }
            set {
                // Notifies only on an actual change, and also raises HasDataVisibility because
                // that value is derived from HasData.
                if (_hasData != value)
                {
                    _hasData = value;
                    RaisePropertyChanged("HasData");
                    RaisePropertyChanged("HasDataVisibility");
                }
            }
        }


        public string Title
        {
            get { return MonthData.GetTitle(Date); }
        }

        public Visibility HasDataVisibility
        {
            get
            {
                return HasData ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        
        public Brush BackgroundBrush
        {
            get
            {
                return MonthData.GetBackgroundBrush(Date);
            }
        }

        public Brush ForegroundBrush
        {
            get
            {
                return MonthData.GetForegroundBrush(Date);
            }
        }

        public Brush TodayForegroundBrush
        {
            get
            {
                return MonthData.GetTodayForegroundBrush(Date);
            }
        }

        public Brush BorderBrush
        {
            get
            {
                return MonthData.GetBorderBrush(Date);
            }
        }

        public Visibility VisibilityTodayText
        {
            get {
                return (Date.Date == DateTime.Today.Date) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string TodayText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("Today", MessageCatalogConstants.MSG_CAT_COMMON, "Today", System.Array.Empty<string>());
            }
        }

        /// <summary>
        /// Read straight from the month with no change notification, so a cell's size stays at what
        /// its month computed in its constructor.
        /// </summary>
        public double CellWidth
        {
            get { return MonthData.CellWidth; }
        }
        public double CellHeight
        {
            get { return MonthData.CellHeight; }
        }

        public DateTime Date { get; set; }

        /// <summary>
        /// Raises only the four brush properties, not Title, the visibilities or the sizes.
        /// </summary>
        public void RefreshBrushInfo()
        {
            RaisePropertyChanged("BackgroundBrush");
            RaisePropertyChanged("ForegroundBrush");
            RaisePropertyChanged("TodayForegroundBrush");
            RaisePropertyChanged("BorderBrush");
        }

        // Method
        public static ObservableCollection<DayViewZoomDataDay> GetBlankData(DayViewZoomDataMonth monthData, DateTime date)
        {
            ObservableCollection<DayViewZoomDataDay> listData = new ObservableCollection<DayViewZoomDataDay>();

            // The grid runs from the week start computed for the 1st to six days after the week
            // start computed for the month's last day. It fills whole weeks, may include days from
            // neighbouring months, and each cell starts with HasData false.
            date = date.Date.AddDays(-(date.Day - 1));
            DateTime start = date;
            DateTime end = date.AddMonths(1).AddDays(-1);
            start = LocalizationUtils.LocaleGetFirstDayOfWeekDate(start);
            end = LocalizationUtils.LocaleGetFirstDayOfWeekDate(end).AddDays(6);
            for (; start <= end; start = start.AddDays(1))
            {
                listData.Add(new DayViewZoomDataDay(monthData, start, false));
            }

            return listData;
        }
    }
}
