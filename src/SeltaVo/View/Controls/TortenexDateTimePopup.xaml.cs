/*
 * Shows a popup for picking a date, a time, or both, and hands the result to an ExtField and to
 * EventValueChanged subscribers. The constructor records the starting value and options.
 * UserControl_Loaded then fills the hour, minute and AM/PM lists, sets the weekday headers, draws
 * the first grid and queues SetTimeComboBoxes to seed the time combos. The calendar switches
 * between a day grid, a 4×4 month grid and a 4×4 year grid through SetCalendarMode, which rebuilds
 * the shown grid from _currentDate, the period being viewed, while SelectedDate holds the chosen
 * value. Each cell is a Border whose Tag is its date or year, covered by a transparent Button
 * whose Tag is that Border, so click and hover handlers recover the cell from the button. SaveExit
 * merges the chosen day with the combo time, passes it to ProxyExtField.SetValue and raises
 * EventValueChanged, while Clear passes null instead.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using System.ComponentModel;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Localization;
using SeltaVo.Settings;
using SeltaVo.Utils;
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.Views.Controls;
using Windows.Graphics;
using FontWeight = Windows.UI.Text.FontWeight;

namespace SeltaVo.View.Controls
{
    public sealed partial class TortenexDateTimePopup : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// _useAmPm begins true and is overwritten in the constructor from
        /// LocalizationUtils.UseAmPmDesignator before any list is built.
        /// </summary>
        private bool _showTimeZone, _useAmPm = true;
        private string _timeZoneOverride;
        private bool _showDateControls;

        /// <summary>
        /// _selectedTime only seeds the time combos in SetTimeComboBoxes; the committed value is
        /// SelectedDate, and _currentDate is the month or year being viewed, the first of a month
        /// except after HeaderButton_Click copies SelectedDate into it.
        /// </summary>
        private DateTime _selectedTime;
        private DateTime _currentDate;
        private DateTime _selectedDate;
        /// <summary>
        /// Bounds of the day grid: _firstDate is walked back to the locale's first weekday and
        /// _lastDate forward to its last weekday, so the grid shows whole weeks around the viewed
        /// month.
        /// </summary>
        private DateTime _firstDate, _lastDate;
        /// <summary>
        /// _firstDayOfWeek starts at the enum default and _lastDayOfWeek at Saturday until
        /// UserControl_Loaded reads the locale values.
        /// </summary>
        private DayOfWeek _firstDayOfWeek;
        private DayOfWeek _lastDayOfWeek = DayOfWeek.Saturday;
        /// <summary>
        /// _numDays counts grid days including both ends; _numWeeks is that divided by 7 and sets
        /// the number of day-grid rows.
        /// </summary>
        private int _numDays, _numWeeks;

        /// <summary>
        /// Width of a year block; the year grid shows 16 years but highlights one block of
        /// Year_GroupRange years.
        /// </summary>
        private const int Year_GroupRange = 10;
        /// <summary>
        /// Name given to every month-cell Border so the hover code can tell month cells from day
        /// cells, since both carry a DateTime Tag.
        /// </summary>
        private readonly string MONTH_BORDER_NAME = "MonthBorder";
        /// <summary>
        /// _isClear makes ChangedDateValue return null; _loaded stays false until SetTimeComboBoxes
        /// has run, which keeps enableDisableTimeBoxes inert before the combos hold values.
        /// </summary>
        private bool _dontAllowDatesFromPast, _allowClear = true, _showNowButton, _isClear, _loaded;
        /// <summary>
        /// Number of hour entries: 12 with AM/PM, 24 otherwise, set in the constructor.
        /// </summary>
        private int _maxHour = 12;
        private string _controlTitle;
        private Tortenex.CrmDesktop.Views.Controls.DateTimeEntryMode _dateTimeEntryMode;
        /// <summary>
        /// Backing lists for comboHour, comboMinute and comboAMPM; the time arithmetic uses item
        /// positions, not their text, so list order is what matters.
        /// </summary>
        private ObservableCollection<string> ListHours = new ObservableCollection<string>(),
            ListMinutes = new ObservableCollection<string>(),
            ListAMPM = new ObservableCollection<string>();
        /// <summary>
        /// The grid currently shown; every refresh goes through SetCalendarMode with this value, so
        /// assigning it before SetCurrentDateOffsetMonth or SetCurrentDateOffsetYear chooses which
        /// grid those calls rebuild.
        /// </summary>
        private DatePickerMode CalendarMode;
        /// <summary>
        /// These brushes are looked up once, when the class is first used, so replacing the
        /// resource entries later does not affect cells drawn afterwards; a missing or differently
        /// typed entry yields null through the as cast.
        /// </summary>
        private static SolidColorBrush CALENDAR_ITEM_BORDER_BRUSH = Application.Current.Resources["CalendarItemBorderBrush"] as SolidColorBrush;
        private static SolidColorBrush CALENDAR_ITEM_HOVER_BACKGROUND_BRUSH = Application.Current.Resources["CalendarItemHoverBackgroundBrush"] as SolidColorBrush;
        private static SolidColorBrush CALENDAR_ITEM_FOREGROUND_BRUSH = Application.Current.Resources["CalendarItemForegroundBrush"] as SolidColorBrush;
        private static SolidColorBrush CALENDAR_ITEM_SELECTED_FOREGROUND_BRUSH = Application.Current.Resources["CalendarItemSelectedForegroundBrush"] as SolidColorBrush;
        private static SolidColorBrush CALENDAR_ITEM_BACKGROUND_BRUSH = Application.Current.Resources["CalendarItemBackgroundBrush"] as SolidColorBrush;
        private static SolidColorBrush CALENDAR_ITEM_SELECTED_BACKGROUND_BRUSH = Application.Current.Resources["CalendarItemSelectedBackgroundBrush"] as SolidColorBrush;
        private static SolidColorBrush TODAY_FOREGROUND_BRUSH = Application.Current.Resources["TodayForegroundBrush"] as SolidColorBrush;
        private static SolidColorBrush TODAY_SELECTED_FOREGROUND_BRUSH = Application.Current.Resources["TodaySelectedForegroundBrush"] as SolidColorBrush;
        /// <summary>
        /// The today-and-selected background comes from the colour theme through ResourceLookup
        /// rather than from Application resources.
        /// </summary>
        private static SolidColorBrush TODAY_SELECTED_BACKGROUND_BRUSH = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ColorTheme_9) as SolidColorBrush;
        private static SolidColorBrush OUT_OF_SCOPE_BACKGROUND_BRUSH = Application.Current.Resources["LightGrey"] as SolidColorBrush;
        #region DATA BINDERS

        /// <summary>
        /// Dependency property behind ShowHeader, defaulting to true.
        /// </summary>
        public static readonly DependencyProperty ShowHeaderProperty =
            DependencyProperty.Register("ShowHeader", typeof(bool), typeof(TortenexDateTimePopup), new PropertyMetadata(true));
        /// <summary>
        /// True for DateAndTime and TimeOnly; only DateOnly hides the time section and makes a day
        /// click save at once.
        /// </summary>
        private bool _showTimePortion => _dateTimeEntryMode != Tortenex.CrmDesktop.Views.Controls.DateTimeEntryMode.DateOnly;

        public bool ShowHeader
        {
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }

        /// <summary>
        /// Value given to ProxyExtField: null after Clear, otherwise SelectedDate including any
        /// time SaveExit merged in.
        /// </summary>
        public DateTime? ChangedDateValue
        {
            get
            {
                if (_isClear)
                    return null;
                else
                    return (SelectedDate);
            }
        }

        /// <summary>
        /// Optional target for the result; SaveExit skips it when null.
        /// </summary>
        public ExtField ProxyExtField { get; set; }

        /// <summary>
        /// Every assignment refreshes the time-zone label, because the zone name is computed from
        /// the chosen date and time.
        /// </summary>
        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                _selectedDate = value;
                UpdateTimezoneInfoIfNeeded();
            }
        }
        //change the time zone to match the selected date
        private void UpdateTimezoneInfoIfNeeded()
        {
            // A time-only entry has no date to base a zone name on, so the label is left alone.
            if (_dateTimeEntryMode == Tortenex.CrmDesktop.Views.Controls.DateTimeEntryMode.TimeOnly)
                return;
            if (!LocalizationUtils.ShouldDisplayTimeZone())
                return;
            //ensure all time controls are bound BEFORE we get the date from them
            if (!TimeControlsAreInitialized())
                return;
            // A non-blank TimeZoneOverride replaces the computed name outright.
            if (!string.IsNullOrWhiteSpace(TimeZoneOverride))
            {
                TimeZoneTextBlock.Text = TimeZoneOverride;
                return;
            }
            // The name is computed for the selected day at the combo time, for example 15 March at
            // 14:30, not for midnight.
            var baseTime = GetTimeZoneDate();
            TimeZoneTextBlock.Text = LocalizationUtils.TimeZoneShortName(baseTime);
        }

        /// <summary>
        /// Returns false until the label exists and every time combo in use has a selection; calls
        /// made before InitializeComponent, or before all combos are seeded, stop here, so
        /// GetTimeZoneDate only runs with valid combo indexes.
        /// </summary>
        private bool TimeControlsAreInitialized()
        {
            if (TimeZoneTextBlock == null)
                return false;
            if (_showTimePortion && UseAmPm)
            {
                if (comboAMPM == null || comboAMPM.SelectedIndex < 0)
                    return false;
            }
            if (_showTimePortion)
            {
                if (comboMinute == null || comboMinute.SelectedIndex < 0)
                    return false;
            }
            if (_showTimePortion)
            {
                if (comboHour == null || comboHour.SelectedIndex < 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the selected day at the hour and minute read from the combo indexes; in DateOnly
        /// mode it returns SelectedDate unchanged.
        /// </summary>
        private DateTime GetTimeZoneDate()
        {
            if (_showTimePortion)
            {
                var hour = 0;
                if(UseAmPm)
                {
                    // Hour index 0 is the "12" entry, so the index plus 12 times the AM/PM index
                    // gives 0–23: "12" AM is 0, "3" PM is 3 + 12 = 15, "12" PM is 12.
                    hour = comboHour.SelectedIndex + (comboAMPM.SelectedIndex * 12);
                }
                else
                {
                    hour = comboHour.SelectedIndex;
                }
                // Minutes come in 5-minute steps, so index 7 is 35; an unselected combo counts as
                // 0.
                var minute = comboMinute.SelectedIndex < 0 ? 0 : (comboMinute.SelectedIndex) * 5;
                //Stoopid Windoze bug with DateTime controls when set to nonstandard locale Calendar System
                if (hour > 23 || hour < 0 || minute > 59 || minute < 0) hour = minute = 0;
                // Seconds are always 0.
                return new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, hour, minute, 0);
            }
            return SelectedDate;
        }

        /// <summary>
        /// ShowTimeZone, ShowDateControls and UseAmPm are set only inside this class and raise
        /// PropertyChanged only when the value actually changes.
        /// </summary>
        public bool ShowTimeZone
        {
            get { return _showTimeZone; }
            private set
            {
                if (_showTimeZone != value)
                {
                    _showTimeZone = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowTimeZone)));
                }
            }
        }

        /// <summary>
        /// Unlike its siblings this setter is public; a non-blank value is shown verbatim the next
        /// time the label refreshes, and setting it does not refresh the label itself.
        /// </summary>
        public string TimeZoneOverride
        {
            get { return _timeZoneOverride; }
            set
            {
                if (_timeZoneOverride != value)
                {
                    _timeZoneOverride = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TimeZoneOverride)));
                }
            }
        }

        public bool ShowDateControls
        {
            get { return _showDateControls; }
            private set
            {
                if (_showDateControls != value)
                {
                    _showDateControls = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowDateControls)));
                }
            }
        }

        public bool UseAmPm
        {
            get { return _useAmPm; }
            private set
            {
                if (_useAmPm != value)
                {
                    _useAmPm = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UseAmPm)));
                }
            }
        }

        /// <summary>
        /// Exposes the timeSection element declared in XAML to callers.
        /// </summary>
        public UIElement TimeSectionGridElement
        {
            get { return timeSection; }
        }
        #endregion
        #region CREATE CONTROL

        /// <summary>
        /// Convenience overload: true means DateAndTime, false means DateOnly, and Clear is always
        /// allowed.
        /// </summary>
        public TortenexDateTimePopup(DateTime origDateTime, bool showTimePortion, EventHandler<EventArgsExtField> eventValueChangedHandler, EventHandler cancelValueChangedHandler) :
            this(origDateTime, showTimePortion ? DateTimeEntryMode.DateAndTime : DateTimeEntryMode.DateOnly, true, eventValueChangedHandler, cancelValueChangedHandler) { }

        /// <summary>
        /// Handlers and options are stored before InitializeComponent, so everything that runs
        /// during or after it sees the final options.
        /// </summary>
        public TortenexDateTimePopup(DateTime origDateTime, DateTimeEntryMode entryMode, bool allowClear, EventHandler<EventArgsExtField> eventValueChangedHandler = null, EventHandler cancelValueChangedHandler = null, bool dontAllowDatesFromPast = false, bool showNowButton = false, string controlTitle = null)
        {
            EventValueChanged = eventValueChangedHandler;
            CancelValueChanged = cancelValueChangedHandler;
            DateTime tmpDate = origDateTime;

            // When past dates are disallowed, a start value earlier than five minutes from now
            // moves to now + 5 minutes; a 09:00 value opened at 10:00 becomes 10:05.
            if (dontAllowDatesFromPast)
            {
                DateTime currentDateFiveMinutesAhead = DateTime.Now.AddMinutes(5);
                if (tmpDate < currentDateFiveMinutesAhead)
                    tmpDate = currentDateFiveMinutesAhead;
            }
            // Assigning through the property calls UpdateTimezoneInfoIfNeeded, which cannot change
            // anything yet because the XAML elements do not exist before InitializeComponent.
            SelectedDate = tmpDate;
            _selectedTime = tmpDate;
            _dateTimeEntryMode = entryMode;
            _allowClear = allowClear;
            _showNowButton = showNowButton;
            _dontAllowDatesFromPast = dontAllowDatesFromPast;
            _controlTitle = controlTitle;

            // UseAmPm decides the hour list size: 12 entries plus a designator combo, or 24
            // without one.
            UseAmPm = LocalizationUtils.UseAmPmDesignator();
            _maxHour = UseAmPm ? 12 : 24;

            // The first view is the month of origDateTime, not of the adjusted value, so with past
            // dates disallowed the grid can open on an earlier month than the selected one.
            _currentDate = GetFirstDateTime(origDateTime);

            this.InitializeComponent();
        }
        public event EventHandler<EventArgsExtField> EventValueChanged;
        public event EventHandler CancelValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Passes ProxyExtField, possibly null, in the event arguments; raised once per SaveExit.
        /// </summary>
        private void RaiseEventValueChanged()
        {
            if (EventValueChanged != null)
            {
                EventValueChanged(this, new EventArgsExtField(ProxyExtField));
            }
        }
        /// <summary>
        /// Raises CancelValueChanged with null event arguments.
        /// </summary>
        private void CancelEventValueChanged()
        {
            if (CancelValueChanged != null)
            {
                CancelValueChanged(this, null);
            }
        }
        #endregion
        #region UI EVENTS
        /// <summary>
        /// One-time setup that needs the XAML elements; the order matters because the weekday
        /// headers and the first grid depend on the week bounds computed here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetInitialControlVisibility();
            UpdateTimezoneInfoIfNeeded(); //set initial timezone based on control creation date (might not work)
            // The locale week bounds must be set before CalculateVariables, since _firstDate is
            // walked back to _firstDayOfWeek and the weekday headers are read from it.
            _firstDayOfWeek = LocalizationUtils.LocaleFirstDayOfWeek();
            _lastDayOfWeek = LocalizationUtils.LocaleLastDayOfWeek();
            CalculateVariables();

            string TodayString = MessageManager.getMessageCatalogWithDefault("Today", MessageCatalogConstants.MSG_CAT_COMMON, "Today");
            string btnReset_Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLEAR, MessageCatalogConstants.MSG_CAT_COMMON, "Clear");
            string btnSave_Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done");

            // Without a title the header reads Today plus today's short date; a title replaces
            // that text.
            if (string.IsNullOrEmpty(_controlTitle))
                lblToday.Text = TodayString + " " + LocalizationUtils.DateToString(DateTime.Today, "d");
            else
                lblToday.Text = _controlTitle;
            btnReset.Content = btnReset_Content;
            btnSave.Content = btnSave_Content;

            AutomationProperties.SetName(btnReset, btnReset_Content);
            AutomationProperties.SetName(btnSave, btnSave_Content);

            // Clear is shown only when clearing is allowed and the Now-button mode is off.
            btnReset.Visibility = _allowClear && !_showNowButton ? Visibility.Visible : Visibility.Collapsed;

            if (_showTimePortion)
            {
                if (UseAmPm)
                {
                    // With AM/PM the list runs 12, 1, …, 11, so an item's index equals hour % 12.
                    ListHours.Add("12");
                    for (int iLoop = 1; iLoop < _maxHour; iLoop++)
                    {
                        string strTime = iLoop.ToString();
                        ListHours.Add(strTime);
                    }
                }
                else
                {
                    // In 24-hour mode the entries are 00–23 and the index equals the hour.
                    for (int iLoop = 0; iLoop < _maxHour; iLoop++)
                    {
                        string strHour = PrependZeroToTime(iLoop.ToString());
                        ListHours.Add(strHour);
                    }
                }

                // Twelve minute entries, 00 to 55 in steps of 5; index × 5 is the minute, so times
                // between steps cannot be picked here.
                for (int iLoop = 0; iLoop < 12; iLoop++)
                {
                    string strMinute = PrependZeroToTime((iLoop * 5).ToString());
                    ListMinutes.Add(strMinute);
                }

                comboHour.ItemsSource = ListHours;
                comboMinute.ItemsSource = ListMinutes;

                if (UseAmPm)
                {
                    // Designator texts come from formatting 01:00 and 13:00 of the viewed day with
                    // the tt pattern, which gives the locale's own AM and PM strings in that
                    // order, so index 1 means PM.
                    ListAMPM.Add(LocalizationUtils.DateToString(_currentDate.Date.AddHours(1), "tt"));
                    ListAMPM.Add(LocalizationUtils.DateToString(_currentDate.Date.AddHours(13), "tt"));

                    comboAMPM.ItemsSource = ListAMPM;
                }
            }
            // The time section is hidden only in DateOnly mode.
            timeSection.Visibility = _showTimePortion ? Visibility.Visible : Visibility.Collapsed;

            // dow0
            dow0.Text = LocalizationUtils.DateToString((_firstDate).AddDays(0), "ddd");
            // Each header is the abbreviated name of _firstDate + n days, which matches column n
            // of the day grid because RefreshDays lays days out from the same _firstDate.
            dow1.Text = LocalizationUtils.DateToString((_firstDate).AddDays(1), "ddd");
            dow2.Text = LocalizationUtils.DateToString((_firstDate).AddDays(2), "ddd");
            dow3.Text = LocalizationUtils.DateToString((_firstDate).AddDays(3), "ddd");
            dow4.Text = LocalizationUtils.DateToString((_firstDate).AddDays(4), "ddd");
            dow5.Text = LocalizationUtils.DateToString((_firstDate).AddDays(5), "ddd");
            dow6.Text = LocalizationUtils.DateToString((_firstDate).AddDays(6), "ddd");
            // Offset 0 only triggers the first build of whichever grid CalendarMode names.
            SetCurrentDateOffsetMonth(0);

            if (_showTimePortion)
            {
                // The time combos are seeded through ThreadingUtil.ForceOnUILow rather than
                // inline; that call sets _loaded, after which the past-time rules apply.
                ThreadingUtil.ForceOnUILow(SetTimeComboBoxes);
            }
        }

        private void SetInitialControlVisibility()
        {
            SetShowTimeZone();
            // Date controls are hidden only for TimeOnly.
            ShowDateControls = _dateTimeEntryMode != DateTimeEntryMode.TimeOnly;
        }

        private void SetShowTimeZone()
        {
            // The zone is shown only for DateAndTime entries and only when the locale setting asks
            // for it.
            ShowTimeZone = _dateTimeEntryMode == DateTimeEntryMode.DateAndTime && LocalizationUtils.ShouldDisplayTimeZone();
        }

        /// <summary>
        /// Seeds the time combos from _selectedTime; each SelectedIndex assignment raises
        /// time_SelectionChanged, and the zone label updates only once the last required combo has
        /// an index.
        /// </summary>
        private void SetTimeComboBoxes()
        {
            if (UseAmPm)
            {
                // Hours 0 and 12 both land on index 0, the "12" entry; 15:37 gives hour index 3,
                // minute index 7 (35) and AM/PM index 1, so minutes are truncated to the 5-minute
                // step below.
                comboHour.SelectedIndex = _selectedTime.Hour % 12;
            }
            else
            {
                comboHour.SelectedIndex = _selectedTime.Hour;
            }
            comboMinute.SelectedIndex = _selectedTime.Minute / 5;

            if (UseAmPm)
            {
                comboAMPM.SelectedIndex = _selectedTime.Hour / 12;
            }
            // From here on enableDisableTimeBoxes acts, and it runs at once so the seeded values
            // are checked against the clock.
            _loaded = true; //next sync here
            enableDisableTimeBoxes();

        }
        /// <summary>
        /// Pads single-digit strings to two characters, "5" to "05"; longer strings pass through
        /// unchanged.
        /// </summary>
        private string PrependZeroToTime(string hour)
        {
            if (hour.Length == 1)
            {
                hour = "0" + hour;
            }
            return hour;
        }

        /// <summary>
        /// Moves the view to the month containing date and rebuilds the current grid.
        /// </summary>
        private void SetCurrentDate(DateTime date)
        {
            _currentDate = GetFirstDateTime(date);
            SetCurrentDateOffsetMonth(0);
        }

        private void SetCurrentDateOffsetMonth(int offsetMonth)
        {
            // AddMonths handles year rollover, so December + 1 becomes January of the next year;
            // UpdateMonthYearMode then rebuilds the grid CalendarMode names.
            _currentDate = _currentDate.AddMonths(offsetMonth);
            UpdateMonthYearMode();
        }

        private void SetCurrentDateOffsetYear(int offsetYear)
        {
            _currentDate = _currentDate.AddYears(offsetYear);
            UpdateMonthYearMode();
        }

        /// <summary>
        /// Rebuilds the grid named by CalendarMode with keepCurrentDate set, so a year grid starts
        /// exactly at _currentDate's year instead of snapping to a decade.
        /// </summary>
        private void UpdateMonthYearMode()
        {
            SetCalendarMode(CalendarMode, true);
        }

        /// <summary>
        /// Truncates to the first day of the month and drops the time.
        /// </summary>
        private DateTime GetFirstDateTime(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        /// <summary>
        /// Derives the day-grid span for the month of _currentDate. With Sunday–Saturday weeks, a
        /// 31-day month starting on a Wednesday ends on a Friday, so _firstDate moves back 3 days
        /// and _lastDate forward 1 day, giving 35 days and 5 weeks.
        /// </summary>
        private void CalculateVariables()
        {
            DateTime currentDate = _currentDate.Date;

            _firstDate = GetFirstDateTime(currentDate);
            _lastDate = (_firstDate).AddMonths(1).AddDays(-1);

            while (_firstDate.DayOfWeek != _firstDayOfWeek)
                _firstDate = _firstDate.AddDays(-1);


            while (_lastDate.DayOfWeek != _lastDayOfWeek)
                _lastDate = _lastDate.AddDays(1);

            // The count is a multiple of 7 when the locale's last weekday is the day before its
            // first, as with Sunday–Saturday; the division then gives 4 to 6 rows.
            _numDays = (_lastDate - _firstDate).Days + 1;
            _numWeeks = _numDays / 7;
        }

        /// <summary>
        /// Style for a day cell: weight, text colour and background depend on whether the date is
        /// selected, is today, or lies outside the viewed month.
        /// </summary>
        private CalendarItemStyleInfo GetDateColors(DateTime date)
        {
            var itemStyle = new CalendarItemStyleInfo()
            {
                FontWeight = GetCalendarItemFontWeight(date),
                Foreground = GetCalendarItemForegroundBrush(date),
                Background = GetCalendarItemBackgroundBrush(date),
            };

            return itemStyle;
        }

        private CalendarItemStyleInfo GetMonthColors(DateTime date)
        {
            var itemStyle = new CalendarItemStyleInfo()
            {
                FontWeight = GetCalendarMonthFontWeight(date),
                Foreground = GetCalendarMonthForegroundBrush(date),
                Background = GetCalendarMonthBackgroundBrush(date)
            };

            return itemStyle;
        }

        /// <summary>
        /// Year cells also need the grid's first year, which decides which block of years is
        /// highlighted.
        /// </summary>
        private CalendarItemStyleInfo GetYearColors(int year, int startYear)
        {
            var itemStyle = new CalendarItemStyleInfo()
            {
                FontWeight = GetCalendarYearFontWeight(year),
                Foreground = GetCalendarYearForegroundBrush(year),
                Background = GetCalendarYearBackgroundBrush(year, startYear)
            };

            return itemStyle;
        }
        /// <summary>
        /// Single entry point for switching or rebuilding a grid: it shows only the matching grid
        /// (the weekday header goes with the day grid), rebuilds that grid and rewrites the header
        /// button text.
        /// </summary>
        private void SetCalendarMode(DatePickerMode mode, bool keepCurrentDate = false)
        {
            CalendarMode = mode;

            gridWeekHeader.Visibility = CalendarMode == DatePickerMode.Date ? Visibility.Visible : Visibility.Collapsed;
            gridDays.Visibility = CalendarMode == DatePickerMode.Date ? Visibility.Visible : Visibility.Collapsed;
            gridMonths.Visibility = CalendarMode == DatePickerMode.Month ? Visibility.Visible : Visibility.Collapsed;
            gridYears.Visibility = CalendarMode == DatePickerMode.Year ? Visibility.Visible : Visibility.Collapsed;

            // With a time portion, Done is enabled only on the day grid; in DateOnly mode its
            // state is left untouched.
            if (_showTimePortion)
            {
                btnSave.IsEnabled = (CalendarMode == DatePickerMode.Date);
            }

            switch (CalendarMode)
            {
                case DatePickerMode.Date:
                    {
                        RefreshDays();
                        // Locales that put the year first get "year month" in the header, and
                        // others get "month year".
                        if (LocalizationUtils.IsLocaleYearFirst())
                        {
                            HeaderButton.Content = LocalizationUtils.LocaleGetYear(_currentDate) + " " + LocalizationUtils.LocaleGetMonthAbbreviated(_currentDate);
                        }
                        else
                        {
                            HeaderButton.Content = LocalizationUtils.LocaleGetMonthAbbreviated(_currentDate) + " " + LocalizationUtils.LocaleGetYear(_currentDate);
                        }
                        break;
                    }

                case DatePickerMode.Month:
                    {
                        RefreshMonths();
                        HeaderButton.Content = LocalizationUtils.LocaleGetYear(_currentDate);
                        break;
                    }
                case DatePickerMode.Year:
                    {
                        RefreshYears(keepCurrentDate);
                        // The header describes the block derived from the rebuilt first cell. A
                        // grid starting at 2023 rounds to 2020, which is below 2023, so the header
                        // reads 2030 - 2039, while a grid starting at 2020 reads 2020 - 2029.
                        int startYear = GetYear(0, 0);
                        int decadeStartYear = ClosestNumber(startYear, Year_GroupRange);
                        if (decadeStartYear < startYear)
                        {
                            decadeStartYear += Year_GroupRange;
                        }
                        int decadeEndYear = decadeStartYear + (Year_GroupRange - 1);        // 1: inclusive

                        HeaderButton.Content = decadeStartYear.ToString() + " - " + decadeEndYear.ToString();
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the visual half of a cell: a Border at row and col with a centred TextBlock of
        /// size 14. The Button added afterwards in the same cell sits above it and receives the
        /// input.
        /// </summary>
        private Border GetCellContent(int row, int col, string text, CalendarItemStyleInfo brush)
        {
            Border buttonBorder = new Border();
            Grid.SetRow(buttonBorder, row);
            Grid.SetColumn(buttonBorder, col);

            buttonBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
            buttonBorder.VerticalAlignment = VerticalAlignment.Stretch;
            buttonBorder.Background = brush.Background;
            buttonBorder.BorderBrush = brush.Border;
            buttonBorder.BorderThickness = new Thickness(brush.BorderThickness);

            TextBlock textFromContent = new TextBlock();
            textFromContent.Text = text;
            textFromContent.Foreground = brush.Foreground;
            textFromContent.FontSize = 14;
            textFromContent.FontWeight = brush.FontWeight;
            textFromContent.VerticalAlignment = VerticalAlignment.Center;
            textFromContent.HorizontalAlignment = HorizontalAlignment.Center;
            textFromContent.Margin = new Thickness(5, 10, 5, 10);

            buttonBorder.Child = textFromContent;

            return buttonBorder;
        }

        /// <summary>
        /// Rebuilds the day grid from scratch. It recalculates the week bounds, removes all
        /// children, grows or shrinks the rows to _numWeeks, and adds two elements per day.
        /// </summary>
        private void RefreshDays()
        {
            CalculateVariables();

            gridDays.Children.Clear();

            // Going from a 6-week month to a 5-week month removes one row; when the counts are
            // equal, neither loop body runs.
            if (_numWeeks > gridDays.RowDefinitions.Count)
            {
                for (int i = _numWeeks - gridDays.RowDefinitions.Count; i != 0; i--)
                {
                    RowDefinition rd = new RowDefinition();
                    rd.Height = new GridLength(1, GridUnitType.Star);
                    gridDays.RowDefinitions.Add(rd);
                }
            }
            else
            {
                for (int i = gridDays.RowDefinitions.Count - _numWeeks; i != 0; i--)
                {
                    gridDays.RowDefinitions.RemoveAt(gridDays.RowDefinitions.Count - 1);
                }
            }

            DateTime tmpDate;

            for (int week = 0; week < _numWeeks; week++)
            {
                for (int day = 0; day < 7; day++)
                {
                    // Cell date is _firstDate + week × 7 + day, the same formula DayButton_Clicked
                    // uses to recover it.
                    tmpDate = _firstDate.AddDays((week * 7) + day);
                    var itemStyle = GetDateColors(tmpDate);
                    Border buttonBorder = GetCellContent(week, day, tmpDate.Day.ToString(), itemStyle);
                    buttonBorder.Tag = tmpDate;

                    // The Button is transparent and keeps the Border in its Tag, which is how
                    // click and hover handlers find the cell.
                    Button btnContent = new Button()
                    {
                        Style = Application.Current.Resources["SunriseTransparentButton"] as Style,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        Tag = buttonBorder
                    };
                    Grid.SetRow(btnContent, week);
                    Grid.SetColumn(btnContent, day);

                    // When past dates are disallowed, days before today are dimmed and get no
                    // handlers, so they do not react to hover and clicking them does nothing.
                    if (tmpDate < DateTime.Now.Date && _dontAllowDatesFromPast)
                    {
                        buttonBorder.Opacity = .5;
                    }
                    else
                    {
                        btnContent.Click += DayButton_Clicked;
                        btnContent.PointerPressed += Button_PointerPressed;
                        btnContent.PointerReleased += Button_PointerReleased;
                        btnContent.PointerEntered += Button_PointerEntered;
                        btnContent.PointerExited += Button_PointerExited;
                    }

                    gridDays.Children.Add(buttonBorder);
                    gridDays.Children.Add(btnContent);
                }
            }
        }

        /// <summary>
        /// Fills a 4×4 grid with 16 consecutive months starting at January of the viewed year, so
        /// the last row shows January to April of the following year.
        /// </summary>
        private void RefreshMonths()
        {
            CalculateVariables();

            gridMonths.Children.Clear();

            DateTime tmpDate;
            DateTime now = DateTime.Now;
            DateTime currentMonth = new DateTime(now.Year, 1, 1);
            tmpDate = new DateTime(_currentDate.Year, 1, 1);

            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    // month runs 1–16 and is used only for the past-date check; the label and Tag
                    // come from tmpDate, which advances one month per cell.
                    int month = row * 4 + col + 1;
                    var itemStyle = GetMonthColors(tmpDate);
                    Border buttonBorder = GetCellContent(row, col, LocalizationUtils.LocaleGetMonthAbbreviated(tmpDate), itemStyle);
                    buttonBorder.Tag = tmpDate;
                    buttonBorder.Name = MONTH_BORDER_NAME;

                    tmpDate = tmpDate.AddMonths(1);

                    Button btnContent = new Button()
                    {
                        Style = Application.Current.Resources["SunriseTransparentButton"] as Style,
                        Tag = buttonBorder
                    };
                    Grid.SetRow(btnContent, row);
                    Grid.SetColumn(btnContent, col);

                    var now1 = DateTime.Now;
                    currentMonth = new DateTime(now1.Year, now1.Month, 1);
                    // The cutoff is one millisecond before the first of the current month, so only
                    // months entirely before this month are dimmed; in May, April and earlier are
                    // dimmed and May stays enabled.
                    DateTime currentMonthLastDay = currentMonth.AddMilliseconds(-1);
                    DateTime convertedSelectedDate;

                    // The past-date check uses the viewed year.
                    // Month 13 maps to January of the following year.
                    if (month > 12)
                    {
                        convertedSelectedDate = new DateTime(_currentDate.AddYears(1).Year, month - 12, 1);
                    }
                    else
                    {
                        convertedSelectedDate = new DateTime(_currentDate.Year, month, 1);
                    }

                    if (convertedSelectedDate < currentMonthLastDay && _dontAllowDatesFromPast)
                    {
                        buttonBorder.Opacity = .5;
                    }
                    else
                    {
                        btnContent.Click += MonthButton_Clicked;
                        btnContent.PointerPressed += Button_PointerPressed;
                        btnContent.PointerReleased += Button_PointerReleased;
                        btnContent.PointerEntered += Button_PointerEntered;
                        btnContent.PointerExited += Button_PointerExited;
                    }
                    gridMonths.Children.Add(buttonBorder);
                    gridMonths.Children.Add(btnContent);
                }
            }
        }

        /// <summary>
        /// Fills 16 year cells, four per row, from startYear; each Border's Tag is the year as an
        /// int, which the hover code uses to tell year cells apart.
        /// </summary>
        private void RefreshYears(bool keepCurrentDate)
        {
            CalculateVariables();

            gridYears.Children.Clear();
            // Year_GroupRange
            int startYear;

            // Navigation passes keepCurrentDate, so the grid starts exactly at _currentDate's
            // year; opening the grid from the header snaps to a decade start instead.
            if (keepCurrentDate)
            {
                startYear = (_currentDate.Year);
            }
            else
            {
                // Uses the selected year's decade when it lies within 16 years of the viewed year,
                // otherwise the viewed year's decade; selected 2024 with viewed 2026 gives a grid
                // of 2020–2035.
                if (Math.Abs(SelectedDate.Year - _currentDate.Year) <= 16)
                {
                    startYear = SelectedDate.Year - (SelectedDate.Year % Year_GroupRange);
                }
                else
                {
                    startYear = _currentDate.Year - (_currentDate.Year % Year_GroupRange);
                }
            }

            DateTime upInYear = new DateTime(startYear, 1, 1);
            DateTime tmpDate;

            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    int index = (row * 4) + col;
                    DateTime calendarInitialDate = DateTime.Now;
                    var calendarInitialStart = new DateTime(calendarInitialDate.Year, 1, 1);

                    // Cell years are startYear + index, for indexes 0–15.
                    tmpDate = upInYear.AddYears(index);
                    var itemStyle = GetYearColors(tmpDate.Year, startYear);
                    Border buttonBorder = GetCellContent(row, col, LocalizationUtils.LocaleGetYear(tmpDate), itemStyle);
                    buttonBorder.Tag = tmpDate.Year;

                    Button btnContent = new Button()
                    {
                        Style = Application.Current.Resources["SunriseTransparentButton"] as Style,
                        Tag = buttonBorder
                    };
                    Grid.SetRow(btnContent, row);
                    Grid.SetColumn(btnContent, col);

                    // When past dates are disallowed, years before the current calendar year are
                    // dimmed and get no handlers.
                    if (tmpDate < calendarInitialStart && _dontAllowDatesFromPast)
                    {
                        buttonBorder.Opacity = .5;
                    }
                    else
                    {
                        btnContent.Click += YearButton_Clicked;
                        btnContent.PointerPressed += Button_PointerPressed;
                        btnContent.PointerReleased += Button_PointerReleased;
                        btnContent.PointerEntered += Button_PointerEntered;
                        btnContent.PointerExited += Button_PointerExited;
                    }

                    // The Border is added before its Button because GetYear reads the first child
                    // in a cell, so this order lets it find the Border and its year.
                    gridYears.Children.Add(buttonBorder);
                    gridYears.Children.Add(btnContent);
                }
            }
        }

        /// <summary>
        /// Returns date's day at the combo hour and minute, using the same index arithmetic as
        /// GetTimeZoneDate; taking date.Date first drops any seconds.
        /// </summary>
        private DateTime GetTime(DateTime date)
        {
            var minutes = comboMinute.SelectedIndex * 5;
            int hour;
            if (UseAmPm)
            {
                hour = comboHour.SelectedIndex + (comboAMPM.SelectedIndex * 12);
            }
            else
            {
                hour = comboHour.SelectedIndex;
            }
            DateTime dateRet = date.Date;
            dateRet = dateRet.AddHours(hour);
            return dateRet.AddMinutes(minutes);
        }
        /// <summary>
        /// Commits the current choice. With getDate, the time is taken from the combos, or stripped
        /// in DateOnly mode; btnNow_Click passes false to keep the exact current time.
        /// </summary>
        private void SaveExit(bool getDate = true)
        {
            if (getDate)
            {
                if (_showTimePortion)
                {
                    SelectedDate = GetTime(SelectedDate);
                }
                else
                {
                    // DateOnly results are midnight of the chosen day.
                    SelectedDate = SelectedDate.Date; //time was sometimes mucking this up
                }
            }
            // _isClear is reset only when a ProxyExtField is attached; without one it stays set,
            // and ChangedDateValue keeps returning null.
            if (ProxyExtField != null)
            {
                ProxyExtField.SetValue(ChangedDateValue, true, true);
                _isClear = false;
            }
            // Subscribers are notified after ProxyExtField has received the value.
            RaiseEventValueChanged();
        }

        /// <summary>
        /// The clicked day is recomputed from the Border's row and column rather than read from its
        /// Tag. In DateOnly mode the click redraws and commits; with a time portion it only moves
        /// the highlight and waits for Done.
        /// </summary>
        private void DayButton_Clicked(object sender, RoutedEventArgs e)
        {
            Button btnContent = sender as Button;
            if (btnContent != null)
            {
                Border buttonBorder = btnContent.Tag as Border;
                if (buttonBorder != null)
                {
                    int row = Grid.GetRow(buttonBorder);
                    int col = Grid.GetColumn(buttonBorder);
                    SelectedDate = _firstDate.AddDays((row * 7) + col);

                    if (_showTimePortion == false)
                    {
                        RefreshDays();
                        SaveExit();
                    }
                    else
                    {
                        RefreshDays();
                    }
                }
            }
            // Rechecks the time rules, since moving between today and another day changes which
            // times are allowed.
            enableDisableTimeBoxes();
        }

        /// <summary>
        /// Switches to the day grid for the clicked month; CalendarMode is set first so the offset
        /// call rebuilds the day grid.
        /// </summary>
        private void MonthButton_Clicked(object sender, RoutedEventArgs e)
        {
            Button btnContent = sender as Button;

            if (btnContent != null)
            {
                Border buttonBorder = btnContent.Tag as Border;
                if (buttonBorder != null)
                {
                    int row = Grid.GetRow(buttonBorder);
                    int col = Grid.GetColumn(buttonBorder);
                    int currentMonth = _currentDate.Month;
                    int month = row * 4 + col + 1;
                    CalendarMode = DatePickerMode.Date;
                    // The offset is relative to _currentDate's month: viewing May 2024 and
                    // clicking the second cell of the last row (month 14) moves 14 − 5 = 9 months,
                    // to February 2025.
                    SetCurrentDateOffsetMonth(month - currentMonth);

                }
            }
        }

        /// <summary>
        /// Switches to the month grid for the clicked year; the year comes from the Border's Tag
        /// through GetYear, and the offset is its distance from _currentDate's year, so clicking
        /// 2031 while viewing 2024 moves 7 years.
        /// </summary>
        private void YearButton_Clicked(object sender, RoutedEventArgs e)
        {
            Button btnContent = sender as Button;

            if (btnContent != null)
            {
                Border buttonBorder = btnContent.Tag as Border;
                if (buttonBorder != null)
                {
                    int row = Grid.GetRow(buttonBorder);
                    int col = Grid.GetColumn(buttonBorder);

                    int year = GetYear(row, col);
                    int currentYear = _currentDate.Year;
                    CalendarMode = DatePickerMode.Month;
                    SetCurrentDateOffsetYear((currentYear - year) * -1);
                }
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveExit(); //- 3/24/2017 - to get the time from the time boxes
        }

        /// <summary>
        /// Selects today at midnight and switches to the day grid, then SetCurrentDate moves the
        /// view to today's month. DateOnly commits immediately; otherwise the time still comes from
        /// the combos on Done.
        /// </summary>
        private void btnToday_Click(object sender, RoutedEventArgs e)
        {
            SelectedDate = DateTime.Today;
            SetCalendarMode(DatePickerMode.Date);

            if (!_showTimePortion)
            {
                SetCurrentDate(SelectedDate);
                SaveExit();
            }
            else
            {
                SetCurrentDate(SelectedDate);
            }
        }

        /// <summary>
        /// Selects the current moment, syncs the combos and the view, and commits without
        /// re-reading the combos, so seconds and off-step minutes stay in the saved value.
        /// </summary>
        private void btnNow_Click(object sender, RoutedEventArgs e)
        {
            DateTime now = DateTime.Now;
            SelectedDate = now;
            _selectedTime = now;
            SetTimeComboBoxes();
            SetCurrentDate(SelectedDate);
            SaveExit(false);
        }

        /// <summary>
        /// Returns to the day grid and rechecks the time rules.
        /// </summary>
        private void Month_Tapped(object sender, TappedRoutedEventArgs e)
        {
            SetCalendarMode(DatePickerMode.Date);
            enableDisableTimeBoxes();
        }

        /// <summary>
        /// Goes to the month grid and rechecks the time rules.
        /// </summary>
        private void Year_Tapped(object sender, TappedRoutedEventArgs e)
        {
            SetCalendarMode(DatePickerMode.Month);
            enableDisableTimeBoxes();
        }
        #endregion

        #region ComboBox Events
        /// <summary>
        /// Mirrors the chosen item into the combo's Text, then rechecks the past-time rules and the
        /// zone label, which depends on the combo time.
        /// </summary>
        private void time_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            cb.Text = cb.SelectedValue.ToString();
            enableDisableTimeBoxes();
            UpdateTimezoneInfoIfNeeded();
        }

        /*
        - checks if the selected date is same as the today's date
        - if yes, don't allow the user to select the time which is in the past time.
        */
        private void enableDisableTimeBoxes()
        {
            // Does nothing until SetTimeComboBoxes has seeded the combos, and nothing at all
            // unless past dates are disallowed; unrealized items are skipped, so only containers
            // that exist at call time change.
            if (!_loaded)
                return;

            if (_dontAllowDatesFromPast)
            {
                // A day after today has no past times, so every realized hour, minute and AM/PM
                // item is enabled.
                if (SelectedDate.Date > DateTime.Today)
                {
                    for (int hours = 0; hours < comboHour.Items.Count; hours++)
                    {
                        var item = (ComboBoxItem)comboHour.ContainerFromIndex(hours);
                        if (item == null)
                        { // this item is not Realized
                            continue;
                        }
                        item.IsEnabled = true;
                    }
                    for (int minutes = 0; minutes < comboMinute.Items.Count; minutes++)
                    {
                        var item = (ComboBoxItem)comboMinute.ContainerFromIndex(minutes);
                        if (item == null)
                        { // this item is not Realized
                            continue;
                        }
                        item.IsEnabled = true;
                    }
                    for (int ampm = 0; ampm < comboAMPM.Items.Count; ampm++)
                    {
                        var item = (ComboBoxItem)comboAMPM.ContainerFromIndex(ampm);
                        if (item == null)
                        { // this item is not Realized
                            continue;
                        }
                        item.IsEnabled = true;
                    }
                }
                else if (SelectedDate.Date < DateTime.Today)
                {
                    // Every time on a day before today is past, so every realized item is
                    // disabled.
                    for (int hours = 0; hours < comboHour.Items.Count; hours++)
                    {
                        var item = (ComboBoxItem)comboHour.ContainerFromIndex(hours);
                        if (item == null)
                        { // this item is not Realized
                            continue;
                        }
                        item.IsEnabled = false;
                    }
                    for (int minutes = 0; minutes < comboMinute.Items.Count; minutes++)
                    {
                        var item = (ComboBoxItem)comboMinute.ContainerFromIndex(minutes);
                        if (item == null)
                        { // this item is not Realized
                            continue;
                        }
                        item.IsEnabled = false;
                    }
                    for (int ampm = 0; ampm < comboAMPM.Items.Count; ampm++)
                    {
                        var item = (ComboBoxItem)comboAMPM.ContainerFromIndex(ampm);
                        if (item == null)
                        { // this item is not Realized
                            continue;
                        }
                        item.IsEnabled = false;
                    }
                }
                else
                {
                    // For today the limit is now + 5 minutes, and current is today at the selected
                    // combo time, so currentH is the selected hour on a 0–23 scale.
                    DateTime current = DateTime.Today;
                    DateTime currentDateFiveMinutesAhead = DateTime.Now.AddMinutes(5);
                    current = GetTime(current);

                    int currentH = current.Hour;
                    int currentM = current.Minute;

                    int t = 0;
                    if (UseAmPm)
                    {
                        // t is 12 when PM is chosen, so hour items are compared on the 24-hour
                        // scale. An AM/PM item stays enabled while the limit hour falls before
                        // that half-day ends: a 14:20 limit disables AM, since 14 < 12 is false,
                        // and keeps PM, since 14 < 24.
                        t = comboAMPM.SelectedIndex * 12;
                        for (int ampm = 0; ampm < comboAMPM.Items.Count; ampm++)
                        {
                            var item = (ComboBoxItem)comboAMPM.ContainerFromIndex(ampm);
                            if (item == null)
                            { // this item is not Realized
                                continue;
                            }
                            item.IsEnabled = (currentDateFiveMinutesAhead.Hour < (ampm + 1) * 12);
                        }
                    }
                    for (int hours = 0; hours < comboHour.Items.Count; hours++)
                    {
                        var item = (ComboBoxItem)comboHour.ContainerFromIndex(hours);
                        if (item == null)
                        { // this item is not Realized
                            continue;
                        }
                        // Hour item h is enabled when h + t reaches the limit hour; with PM chosen
                        // and a 14:20 limit, items 2–11 are enabled, while index 0 ("12") and
                        // index 1 are not.
                        item.IsEnabled = ((hours + t) >= currentDateFiveMinutesAhead.Hour);
                    }
                    // Minutes depend on how the selected hour compares with the limit hour: a
                    // later hour allows every minute, and an earlier hour allows none.
                    if (currentH > currentDateFiveMinutesAhead.Hour)
                    {
                        for (int minutes = 0; minutes < comboMinute.Items.Count; minutes++)
                        {
                            var item = (ComboBoxItem)comboMinute.ContainerFromIndex(minutes);
                            if (item == null)
                            { // this item is not Realized
                                continue;
                            }
                            item.IsEnabled = true;
                        }
                    }
                    else if (currentH < currentDateFiveMinutesAhead.Hour)
                    {
                        for (int minutes = 0; minutes < comboMinute.Items.Count; minutes++)
                        {
                            var item = (ComboBoxItem)comboMinute.ContainerFromIndex(minutes);
                            if (item == null)
                            { // this item is not Realized
                                continue;
                            }
                            item.IsEnabled = false;
                        }
                    }
                    else
                    {
                        // In the same hour, minute item m is enabled when its step end, (m + 1) ×
                        // 5, passes the limit minute. A 14:23 limit enables index 4 (20) onward,
                        // since 25 > 23 but 20 is not; minIndex records the first enabled realized
                        // item.
                        int minIndex = -1;
                        for (int minutes = 0; minutes < comboMinute.Items.Count; minutes++)
                        {
                            var item = (ComboBoxItem)comboMinute.ContainerFromIndex(minutes);
                            if (item == null)
                            { // this item is not Realized
                                continue;
                            }
                            item.IsEnabled = (minutes + 1) * 5 > currentDateFiveMinutesAhead.Minute;
                            if (item.IsEnabled && minIndex < 0)
                                minIndex = minutes;
                        }
                        //if the selected date's time is before the earliest selectable time, set the time back to the earliest
                        if (minIndex > 0 && comboMinute.SelectedIndex < minIndex)
                        {
                            // A minIndex of 0 needs no move, hence the > 0 test; this assignment
                            // raises time_SelectionChanged, which runs this method again with the
                            // index already at minIndex.
                            comboMinute.SelectedIndex = minIndex;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Reruns the time rules on tap, so containers realized since the last pass get the same
        /// enabled state.
        /// </summary>
        private void timeSelection_Tapped(object sender, TappedRoutedEventArgs e)
        {
            enableDisableTimeBoxes();
        }

        /// <summary>
        /// Steps one month back in the day grid or one year back in the month grid, and moves the
        /// year grid to an earlier start year.
        /// </summary>
        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            if (CalendarMode == DatePickerMode.Date)
                SetCurrentDateOffsetMonth(-1);
            else if (CalendarMode == DatePickerMode.Month)
                SetCurrentDateOffsetYear(-1);
            else if (CalendarMode == DatePickerMode.Year)
            {
                // The offset is the distance from _currentDate's year to the computed start year;
                // with keepCurrentDate set, the rebuilt grid then starts exactly there.
                int futureStartYear = GetPreviousStartYear();
                int yearDifference = _currentDate.Year - futureStartYear;
                SetCurrentDateOffsetYear(yearDifference * -1);
            }
        }

        /// <summary>
        /// Picks the first year of the previous page: 12 before the current first cell, or 8 before
        /// when that year rounds down to a decade. First cell 2020 gives 2008, which rounds to 2010
        /// and is not below it, so 2008; first cell 2035 gives 2023, which rounds to 2020, so 2027.
        /// </summary>
        private int GetPreviousStartYear()
        {
            int startYear = 0;
            var potentialStartYear = GetYear(0, 0) - (Year_GroupRange + 2);
            var potentialDecadeStartYear = ClosestNumber(potentialStartYear, Year_GroupRange);
            if (potentialDecadeStartYear < potentialStartYear)
            {
                startYear = (GetYear(0, 0) - (Year_GroupRange - 2));    // make sure there is overlap in the year scopes
            }
            else
            {
                startYear = potentialStartYear;
            }

            return startYear;
        }

        /// <summary>
        /// Steps one month forward in the day grid or one year forward in the month grid, and moves
        /// the year grid to a later start year.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (CalendarMode == DatePickerMode.Date)
                SetCurrentDateOffsetMonth(1);
            else if (CalendarMode == DatePickerMode.Month)
                SetCurrentDateOffsetYear(1);
            else if (CalendarMode == DatePickerMode.Year)
            {
                // The next page starts at the first cell of the last row (first year + 12), or 4
                // years earlier when that year rounds down to a decade. Grid 2020–2035: 2032
                // rounds to 2030, so the page starts at 2028 with header 2030 - 2039. Grid
                // 2028–2043: 2040 rounds to itself, so it starts at 2040.
                var startYear = GetYear(3, 0);
                int decadeStartYear = ClosestNumber(startYear, Year_GroupRange);

                if (decadeStartYear < startYear)
                {
                    startYear -= 4;     // make sure there is overlap in the next scopes
                }

                int yearDifference = _currentDate.Year - startYear;
                SetCurrentDateOffsetYear(yearDifference * -1);
            }
        }

        /// <summary>
        /// Toggles between the month grid and the day grid; any other mode goes to the month grid.
        /// </summary>
        private void HeaderButtonMonth_Click(object sender, RoutedEventArgs e)
        {
            if (CalendarMode == DatePickerMode.Month)
            {
                SetCalendarMode(DatePickerMode.Date);
            }
            else if (CalendarMode != DatePickerMode.Month)
            {
                SetCalendarMode(DatePickerMode.Month);
            }
            enableDisableTimeBoxes();
        }

        /// <summary>
        /// Toggles between the year grid and the day grid; any other mode goes to the year grid.
        /// </summary>
        private void HeaderButtonYear_Click(object sender, RoutedEventArgs e)
        {
            if (CalendarMode == DatePickerMode.Year)
            {
                SetCalendarMode(DatePickerMode.Date);
            }
            else if (CalendarMode != DatePickerMode.Year)
            {
                SetCalendarMode(DatePickerMode.Year);
            }
            enableDisableTimeBoxes();
        }

        /// <summary>
        /// Steps up one level, from day grid to month grid and from month grid to year grid; the
        /// year grid ignores the click.
        /// </summary>
        private void HeaderButton_Click(object sender, RoutedEventArgs e)
        {
            switch (CalendarMode)
            {
                case DatePickerMode.Date:
                    // The month grid then opens on the selected date's year; the full date is
                    // copied, not the first of its month.
                    _currentDate = SelectedDate;
                    SetCalendarMode(DatePickerMode.Month);
                    break;
                case DatePickerMode.Month:
                    SetCalendarMode(DatePickerMode.Year);
                    break;
            }

            enableDisableTimeBoxes();
        }

        /// <summary>
        /// Pressed and entered use the hover look, while released and exited restore the computed
        /// look.
        /// </summary>
        private void Button_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            UpdateVisualState(sender);
        }

        private void Button_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            UpdateVisualState(sender, true);
        }

        private void Button_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            UpdateVisualState(sender);
        }

        private void Button_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            UpdateVisualState(sender, true);
        }

        /// <summary>
        /// On hover the background becomes the hover brush and the text loses its selected
        /// colouring; otherwise both are recomputed from the cell's Tag.
        /// </summary>
        private void UpdateVisualState(object sender, bool isOnHover = false)
        {
            if (isOnHover)
            {
                UpdateCalendarItemBackground(sender, CALENDAR_ITEM_HOVER_BACKGROUND_BRUSH);
                UpdateCalendarItemForeground(sender, true);
            }
            else
            {
                UpdateCalendarItemBackground(sender);
                UpdateCalendarItemForeground(sender);
            }
        }

        /// <summary>
        /// With no brush given, the cell kind is read from the Border: a Tag whose text parses as a
        /// date is a day or month cell, told apart by MONTH_BORDER_NAME, and any other Tag is taken
        /// to be a year int.
        /// </summary>
        private void UpdateCalendarItemBackground(object sender, SolidColorBrush solidColorBrush = null)
        {
            Button btnContent = sender as Button;
            if (btnContent != null)
            {
                Border buttonBorder = btnContent.Tag as Border;
                if (buttonBorder != null)
                {
                    if (solidColorBrush == null)
                    {
                        DateTime tmpDate;
                        bool fromTag = DateTime.TryParse(buttonBorder.Tag.ToString(), out tmpDate);
                        if (fromTag == true)
                        {
                            if (buttonBorder.Name == MONTH_BORDER_NAME)
                            {
                                solidColorBrush = GetCalendarMonthBackgroundBrush(tmpDate);     // different color for YEAR viewmode since they stay selected as opposed to Monthview
                            }
                            else
                            {
                                solidColorBrush = GetCalendarItemBackgroundBrush(tmpDate);
                            }
                        }
                        else
                        {
                            // Year backgrounds are judged against the grid's current first year,
                            // read back from the first cell.
                            int tmpYear = (int)buttonBorder.Tag;
                            solidColorBrush = GetCalendarYearBackgroundBrush(tmpYear, GetYear(0, 0));
                        }
                    }

                    buttonBorder.Background = solidColorBrush;
                }
            }
        }

        /// <summary>
        /// Recomputes text colour by the same Tag rules; onHover only changes the result for
        /// selected cells.
        /// </summary>
        private void UpdateCalendarItemForeground(object sender, bool onHover = false)
        {
            Button btnContent = sender as Button;
            if (btnContent != null)
            {
                Border buttonBorder = btnContent.Tag as Border;
                if (buttonBorder != null)
                {
                    var textBlock = buttonBorder.Child as TextBlock;
                    DateTime tmpDate;
                    bool fromTag = DateTime.TryParse(buttonBorder.Tag.ToString(), out tmpDate);
                    if (fromTag == true)
                    {
                        if (buttonBorder.Name == MONTH_BORDER_NAME)
                        {
                            textBlock.Foreground = GetCalendarMonthForegroundBrush(tmpDate, onHover);
                        }
                        else
                        {
                            textBlock.Foreground = GetCalendarItemForegroundBrush(tmpDate, onHover);
                        }
                    }
                    else
                    {
                        int tmpYear = (int)buttonBorder.Tag;
                        textBlock.Foreground = GetCalendarYearForegroundBrush(tmpYear, onHover);
                    }
                }
            }
        }

        /// <summary>
        /// Day background: the selected day takes precedence, with its own brush when it is also
        /// today. Otherwise, days whose month number differs from the viewed month get the
        /// out-of-scope brush, and only month numbers are compared.
        /// </summary>
        private SolidColorBrush GetCalendarItemBackgroundBrush(DateTime date)
        {
            if (date.Date == SelectedDate.Date)
            {
                if (date.Date == DateTime.Today)
                    return TODAY_SELECTED_BACKGROUND_BRUSH;
                else
                    return CALENDAR_ITEM_SELECTED_BACKGROUND_BRUSH;
            }
            else
                if (date.Month != _currentDate.Month)
            {
                return OUT_OF_SCOPE_BACKGROUND_BRUSH;
            }

            return CALENDAR_ITEM_BACKGROUND_BRUSH;
        }

        /// <summary>
        /// Day text: the selected colours apply only when not hovered; otherwise today keeps its
        /// own colour and every other day gets the plain one.
        /// </summary>
        private SolidColorBrush GetCalendarItemForegroundBrush(DateTime date, bool onHover = false)
        {
            if (date.Date == SelectedDate.Date && onHover == false)
            {
                if (date.Date == DateTime.Today)
                    return TODAY_SELECTED_FOREGROUND_BRUSH;
                else
                    return CALENDAR_ITEM_SELECTED_FOREGROUND_BRUSH;
            }
            else
            {
                if (date.Date == DateTime.Today)
                {
                    return TODAY_FOREGROUND_BRUSH;
                }
                else
                {
                    return CALENDAR_ITEM_FOREGROUND_BRUSH;
                }
            }
        }

        /// <summary>
        /// The selected day and today are bold.
        /// </summary>
        private FontWeight GetCalendarItemFontWeight(DateTime date)
        {
            if (date.Date == SelectedDate.Date || date.Date == DateTime.Today)
                return FontWeights.Bold;
            else
                return FontWeights.Normal;
        }

        /// <summary>
        /// Month text: the selected month of the selected year gets the selected colouring unless
        /// hovered, and its today variant is chosen by month number alone. Otherwise the current
        /// month of the current year gets the today colour.
        /// </summary>
        private SolidColorBrush GetCalendarMonthForegroundBrush(DateTime date, bool onHover = false)
        {
            if (date.Month == SelectedDate.Month)
            {
                if (date.Year == SelectedDate.Year && onHover == false)
                {
                    if (date.Month == DateTime.Today.Month)
                        return TODAY_SELECTED_FOREGROUND_BRUSH;
                    else
                        return CALENDAR_ITEM_SELECTED_FOREGROUND_BRUSH;
                }
            }

            if (date.Month == DateTime.Today.Month)
            {
                if (date.Year == DateTime.Today.Year)
                {
                    return TODAY_FOREGROUND_BRUSH;
                }
            }

            return CALENDAR_ITEM_FOREGROUND_BRUSH;

        }

        /// <summary>
        /// Month background: the selected month and year take precedence; otherwise cells from a
        /// year other than the viewed one, such as the January–April cells of the last row, get the
        /// out-of-scope brush.
        /// </summary>
        private SolidColorBrush GetCalendarMonthBackgroundBrush(DateTime date)
        {
            if (date.Month == SelectedDate.Month)
            {
                if (date.Year == SelectedDate.Year)
                {
                    if (date.Month == DateTime.Today.Month)
                        return TODAY_SELECTED_BACKGROUND_BRUSH;
                    else
                        return CALENDAR_ITEM_SELECTED_BACKGROUND_BRUSH;
                }
            }

            if (date.Year != _currentDate.Year)
            {
                return OUT_OF_SCOPE_BACKGROUND_BRUSH;
            }

            return CALENDAR_ITEM_BACKGROUND_BRUSH;

        }

        /// <summary>
        /// Bold marks the selected month and the current month, each matched by month and year.
        /// </summary>
        private FontWeight GetCalendarMonthFontWeight(DateTime date)
        {
            if ((date.Month == SelectedDate.Month && date.Year == SelectedDate.Year) ||
                (date.Month == DateTime.Today.Month && date.Year == DateTime.Today.Year))
                return FontWeights.Bold;
            else
                return FontWeights.Normal;
        }

        /// <summary>
        /// Year text follows the same pattern as day text, comparing years instead of dates.
        /// </summary>
        private SolidColorBrush GetCalendarYearForegroundBrush(int year, bool onHover = false)
        {
            if (year == SelectedDate.Year && onHover == false)
            {
                if (year == DateTime.Today.Year)
                    return TODAY_SELECTED_FOREGROUND_BRUSH;
                else
                    return CALENDAR_ITEM_SELECTED_FOREGROUND_BRUSH;
            }
            else
            {
                if (year == DateTime.Today.Year)
                {
                    return TODAY_FOREGROUND_BRUSH;
                }
                else
                {
                    return CALENDAR_ITEM_FOREGROUND_BRUSH;
                }
            }

        }

        /// <summary>
        /// Year background: the selected year takes precedence; otherwise only the block from
        /// GetActiveYearScope(startYear) gets the normal brush. With grid 2020–2035 and 2024
        /// selected, the other years of 2020–2029 are normal and 2030–2035 are out of scope.
        /// </summary>
        private SolidColorBrush GetCalendarYearBackgroundBrush(int year, int startYear)
        {
            if (year == SelectedDate.Year)
            {
                if (year == DateTime.Today.Year)
                    return TODAY_SELECTED_BACKGROUND_BRUSH;
                else
                    return CALENDAR_ITEM_SELECTED_BACKGROUND_BRUSH;
            }
            else
            {
                int endYear;
                (startYear, endYear) = GetActiveYearScope(startYear);
                if (year >= startYear && year <= endYear)
                    return CALENDAR_ITEM_BACKGROUND_BRUSH;
                else
                    return OUT_OF_SCOPE_BACKGROUND_BRUSH;

            }

        }

        /// <summary>
        /// The selected year and the current year are bold.
        /// </summary>
        private FontWeight GetCalendarYearFontWeight(int year)
        {
            if ((year == SelectedDate.Year) || (year == DateTime.Today.Year))
                return FontWeights.Bold;
            else
                return FontWeights.Normal;
        }

        /// <summary>
        /// Returns the multiple of m nearest n, taking the second candidate on a tie. For n = 2023
        /// and m = 10: q = 202, n1 = 2020, n2 = 2030, and 3 &lt; 7 gives 2020. For n = 2025 the
        /// differences tie at 5, giving 2030.
        /// </summary>
        private int ClosestNumber(int n, int m)
        {
            int q = n / m;
            int n1 = m * q;
            int n2;
            // Integer division truncates toward zero, so a negative n gets its second candidate
            // below rather than above; n = 0 returns 0.
            if ((n * m) > 0)
                n2 = (m * (q + 1));
            else
                n2 = (m * (q - 1));

            // Smaller the difference, if any.
            if (Math.Abs(n - n1) < Math.Abs(n - n2))
                return n1;

            return n2;
        }

        /// <summary>
        /// Returns, as an inclusive range, the first block of Year_GroupRange years whose start is
        /// a rounded multiple at or after year: 2020 gives 2020–2029, while 2023 and 2027 give
        /// 2030–2039.
        /// </summary>
        private (int, int) GetActiveYearScope(int year)
        {
            int decadeStartYear = ClosestNumber(year, Year_GroupRange);
            if (decadeStartYear < year)
            {
                decadeStartYear += Year_GroupRange;
            }
            int decadeEndYear = decadeStartYear + Year_GroupRange - 1;        // 1: inclusive

            return (decadeStartYear, decadeEndYear);
        }

        /// <summary>
        /// Returns the first child placed at the given row and column, or null; since each cell's
        /// Border is added before its Button, this finds the Border.
        /// </summary>
        private UIElement GetGridElement(Grid grid, int rowIndex, int columnIndex)
        {
            for (int i = 0; i < grid.Children.Count; i++)
            {
                FrameworkElement element = grid.Children[i] as FrameworkElement;

                if (Grid.GetRow(element) == rowIndex && Grid.GetColumn(element) == columnIndex)
                {
                    return element;
                }

            }
            return null;
        }

        /// <summary>
        /// Reads a year back from a year-grid Border's Tag and returns 0 when no such cell exists,
        /// for example before the year grid has been filled.
        /// </summary>
        private int GetYear(int rowIndex, int columnIndex)
        {
            Border buttonBorder = GetGridElement(gridYears, rowIndex, columnIndex) as Border;
            if (buttonBorder != null && buttonBorder.Tag != null)
            {
                return Convert.ToInt32(buttonBorder.Tag);
            }
            return 0;
        }

        /// <summary>
        /// Sets _isClear so that SaveExit passes null to ProxyExtField and subscribers.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            _isClear = true;
            SaveExit();
        }
    }
}
