/*
 * Builds the data behind a scrolling day-by-day agenda from the calendar items that the parent
 * scheduler view model loads. ReloadDayViewData rebuilds everything for a date span.
 * LoadMoreFutureData and LoadMorePastData extend that span by three months at a time, and
 * UpdateDayViewData merges the new days in. Two collections hold the state: DayViewData has one
 * entry per known day, and GroupedDayViewData has the visible groups that the view binds to. Date
 * ranges and labels record which stretches were loaded with no events. Selection is kept exclusive
 * across every group.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using SeltaVo;
using SeltaVo.Settings;
using SeltaVo.Localization;

namespace SeltaVo.ViewModel.MySchedule 
{
    public class VMDayView : TortenexObservableObject
    {
        public VMDayView(VMScheduler parentVM)
        {
            _parentVM = parentVM;
        }

        private VMScheduler _parentVM;

        private VMCalendarItem _agendaSelectedItem;

        /// <summary>
        /// Localized "No Events" text with two date placeholders, built once when the view model is
        /// created, for example "No Events: Apr 02, 2024 - Jul 01, 2024".
        /// </summary>
        private string _noEventsFormat = MessageManager.getMessageCatalogWithDefault("NO_EVENTS", MessageCatalogConstants.MSG_CAT_COMMON, "No Events") + ": {0} - {1}";

        /// <summary>
        /// Setting an item clears the selection on every group and then marks only that item;
        /// setting null just clears the selection, so at most one item is selected at a time.
        /// </summary>
        public VMCalendarItem AgendaSelectedItem
        {
            set
            {
                SetProperty(ref _agendaSelectedItem, value);
                if(value != null)
                {
                    SetCalendarItemSelected(value);
                }
                else
                {
                    UnSelectAllCalendarItems();
                }
            }
            get { return _agendaSelectedItem; }
        }

        public string NoEventsTodayLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("NO_EVENTS_TODAY", MessageCatalogConstants.MSG_CAT_COMMON, "You have no events today.");
            }
        }

        public string SwipeUpLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("LOAD_DATA_SWIPE_UP", MessageCatalogConstants.MSG_CAT_COMMON, "Swipe up to load more events.");
            }
        }

        public string SwipeDownLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("LOAD_DATA_SWIPE_DOWN", MessageCatalogConstants.MSG_CAT_COMMON, "Swipe down to load more events.");
            }
        }

        /// <summary>
        /// Clears first, so the new item ends up as the only one selected.
        /// </summary>
        private void SetCalendarItemSelected(VMCalendarItem calendarItem)
        {
            UnSelectAllCalendarItems();
            calendarItem.IsSelected = true;
        }

        private void UnSelectAllCalendarItems()
        {
            // GroupedDayViewData is a 2D ObservableCollection which has calendar items in inner collection.
            // VMCalendarItem houses the IsSelected property. When value of this property changes, the coresponding XAML object updates visually.
            foreach (var group in GroupedDayViewData)
            {
                // Takes a snapshot of the selected items in each group's day before clearing their
                // IsSelected flags.
                foreach (var item in group.Key.DayData.Where(d => d.IsSelected).ToList())
                {
                    item.IsSelected = false;
                }            
            }
        }

        // ItemsSource for DayView
        private ObservableCollection<DayViewData> _dayViewData = new ObservableCollection<DayViewData>();
        public ObservableCollection<DayViewData> DayViewData
        {
            get
            {
                return _dayViewData;
            }
            set
            {
                SetProperty(ref _dayViewData, value);
            }
        }

        /// <summary>
        /// Holds only visible days, in ascending date order; past loads insert at the front and
        /// future loads append at the end.
        /// </summary>
        private ObservableCollection<DayItemsGroup> _groupedDayViewData = new ObservableCollection<DayItemsGroup>();
        public ObservableCollection<DayItemsGroup> GroupedDayViewData
        {
            get
            {
                return _groupedDayViewData;
            }
            set
            {
                SetProperty(ref _groupedDayViewData, value);
            }
        }

        private string _noPastEventsText;
        public string NoPastEventsText
        {
            get
            {
                return _noPastEventsText;
            }
            set
            {
                SetProperty(ref _noPastEventsText, value);
            }
        }

        private string _noFutureEventsText;
        public string NoFutureEventsText
        {
            get
            {
                return _noFutureEventsText;
            }
            set
            {
                SetProperty(ref _noFutureEventsText, value);
            }
        }

        private DateRange _noPastEventsDateRange;

        public DateRange NoPastEventsDateRange
        {
            get
            {
                return _noPastEventsDateRange;
            }
            set
            {
                SetProperty(ref _noPastEventsDateRange, value);
            }
        }

        private DateRange _noFutureEventsDateRange;

        public DateRange NoFutureEventsDateRange
        {
            get
            {
                return _noFutureEventsDateRange;
            }
            set
            {
                SetProperty(ref _noFutureEventsDateRange, value);
            }
        }

        /// <summary>
        /// Span of dates loaded so far. Its start moves back with each past load and its end moves
        /// forward with each future load.
        /// </summary>
        private DateRange _dataDateRange;

        public DateRange DataDateRange
        {
            get
            {
                return _dataDateRange;
            }
            set
            {
                SetProperty(ref _dataDateRange, value);
            }
        }

        /// <summary>
        /// Rebuilds both collections for [startDate, endDate) and recomputes the empty-range
        /// labels. IsLoading is true for the duration.
        /// </summary>
        public void ReloadDayViewData(DateTime startDate, DateTime endDate)
        {
            IsLoading = true;

            // Load 1 month extra data in the beginning
            _parentVM.LoadCalendarItems(true, startDate.AddMonths(-1), endDate);

            // Both collections are cleared only after the load, so the new items replace the old
            // days completely.
            _dayViewData.Clear();
            _groupedDayViewData.Clear();
            
            // Creates one day per date with endDate excluded; for example, Jan 1 to Jan 4 gives
            // Jan 1, 2 and 3.
            for (DateTime dayData = startDate; dayData < endDate; dayData = dayData.AddDays(1))
            {
                _dayViewData.Add(new DayViewData(dayData));
            }

            // Groups the loaded items by calendar day in date order and sorts each day with
            // WithAllDayCompare. A group is attached only if a matching day exists, so items from
            // the extra month before startDate are not shown.
            foreach (var sameDate in _parentVM.Items.GroupBy(x => x.CurrentDate.Date, x => x, (a, b) => new {dateKey = a, items = b.ToList()}).OrderBy(x => x.dateKey))
            {
                sameDate.items.Sort(VMCalendarItem.WithAllDayCompare);
                var foundDayData = SeltaVo.ViewModel.MySchedule.DayViewData.FindByDate(_dayViewData, sameDate.dateKey);
                if(foundDayData != null)
                {
                    foundDayData.DayData = new ObservableCollection<VMCalendarItem>(sameDate.items);
                }
            }
            // Falls back to the current time when no group is added. Otherwise it ends as the date
            // of the last group added.
            DateTime lastLoadedEventDate = DateTime.Now;
            // Keeps days that have data, plus startDate itself even when it is empty, then drops
            // days that IsDateVisible rejects.
            var dayDataHasData = _dayViewData.Where(d => d.HasData || d.Date.Date == startDate.Date);
            foreach(var dayData in dayDataHasData.ToList())
            {
                if(IsDateVisible(dayData.Date))
                {
                    DayItemsGroup dayViewData = new DayItemsGroup(dayData, dayData.DayData);
                    _groupedDayViewData.Add(dayViewData);
                    lastLoadedEventDate = dayData.Date;
                }
            }

            // If the start date is empty in the beginning, the first date visible with events will be shown instead.
            if(!_groupedDayViewData.Any())
            {
                // Skip days until an early visible date is found
                var visibleStartDate = startDate.Date;
                // Steps forward at most two days. For example, with weekends hidden, a Saturday
                // start moves past Sunday to Monday; the loop also stops if no visible day appears
                // by startDate plus two.
                while(!IsDateVisible(visibleStartDate) && visibleStartDate.Date < startDate.Date.AddDays(2))
                {
                    visibleStartDate = visibleStartDate.AddDays(1);
                }
                // Keep below the previous loop to avoid showing an invalid date when there are no visible dates
                // Enforces showing a visible date in the beginning, so that scrolling by 1 screensize works in the control
                if(IsDateVisible(visibleStartDate))
                {
                    // The day must fall inside [startDate, endDate) to be found; otherwise nothing
                    // is added and the collection stays empty.
                    var dayData = _dayViewData.Where(
                        dayData => dayData.Date.Date == visibleStartDate.Date
                    ).FirstOrDefault();
                    if(dayData != null)
                    {
                        DayItemsGroup dayViewData = new DayItemsGroup(dayData, dayData.DayData);
                        _groupedDayViewData.Add(dayViewData);
                        lastLoadedEventDate = dayData.Date;
                    }
                }
            }

            //update no events data labels
            NoPastEventsDateRange = new DateRange();
            NoPastEventsText = "";

            DataDateRange = new DateRange(startDate, endDate);

            // A null parent or null Items makes both comparisons false, so the labels are cleared
            // in the final branch.
            if (_parentVM?.Items?.Count == 0)
            {
                // With no items at all, the whole span is recorded as empty, so the next future
                // load starts from its end.
                NoFutureEventsDateRange = new DateRange(startDate, endDate);

                string dateStartDateString = LocalizationUtils.DateToString(lastLoadedEventDate.AddDays(1), "MMM dd, yyyy");
                string endDateString = LocalizationUtils.DateToString(NoFutureEventsDateRange.End, "MMM dd, yyyy");
                NoFutureEventsText = String.Format(_noEventsFormat, dateStartDateString, endDateString);
            }
            else if (_parentVM?.Items?.Count < 4) //bugfix for when in a sim and current date is in the past, no events displays but should not
            {
                // With one to three items, the range is reset while the text still covers the day
                // after the last shown date through endDate.
                NoFutureEventsDateRange = new DateRange();
                string endDateString = LocalizationUtils.DateToString(lastLoadedEventDate.AddDays(1), "MMM dd, yyyy");
                NoFutureEventsText = String.Format(_noEventsFormat, endDateString, LocalizationUtils.DateToString(endDate, "MMM dd, yyyy"));
            }
            else
            {
                NoFutureEventsDateRange = new DateRange();
                NoFutureEventsText = "";
            }
            IsLoading = false;
        }

        /// <summary>
        /// Adds each visible date from the parent's items that is not already in DayViewData. For
        /// past loads, the groups are inserted at positions 0, 1, 2 and so on, so ascending order
        /// is kept ahead of the existing days. For future loads, they are appended.
        /// </summary>
        private void UpdateDayViewData(bool loadPastEvents = false)
        {
            var dayDataGroupedByDate = _parentVM.Items.GroupBy(x => x.CurrentDate.Date, x => x, (a, b) => new { dateKey = a, items = b.ToList() }).OrderBy(x => x.dateKey);
            int insertePastDataLocation = 0;

            foreach (var sameDate in dayDataGroupedByDate)
            {
                if (IsDateVisible(sameDate.dateKey.Date))
                {
                    // Compares exact DateTime values. This matches only because days are created
                    // from date-only values.
                    if (!_dayViewData.Any(d => d.Date == sameDate.dateKey.Date)) //check if date already in _dayViewData
                    {
                        sameDate.items.Sort(VMCalendarItem.WithAllDayCompare);

                        var dayData = new DayViewData(sameDate.dateKey.Date);
                        dayData.DayData = new ObservableCollection<VMCalendarItem>(sameDate.items);
                        _dayViewData.Add(dayData);

                        var dayViewData = new DayItemsGroup(dayData, dayData.DayData);
                        if (loadPastEvents)
                        {
                            try
                            {
                                _groupedDayViewData.Insert(insertePastDataLocation, dayViewData);
                            }
                            catch (Exception e)
                            {
                                // A failed insert is written to the console and the position still
                                // advances.
                                Console.WriteLine(e);
                            }
                            insertePastDataLocation++;
                        }
                        else
                        {
                            _groupedDayViewData.Add(dayViewData);
                        }
                    }
                }
            }
            IsLoading = false;
        }

        /// <summary>
        /// A day is shown when weekends are enabled in the scheduler settings or when the locale
        /// does not treat that day as a weekend.
        /// </summary>
        private bool IsDateVisible(DateTime dateTime)
        {
            return SchedulerInfo.EnabledWeekend || !LocalizationUtils.LocaleIsWeekend(dateTime);
        }

        /// <summary>
        /// Loads the next three months. The window starts from the end of the recorded empty range
        /// if that range is valid, or else from the end of DataDateRange. For example, a range
        /// ending Apr 1 loads Apr 1 to Jul 1.
        /// </summary>
        public void LoadMoreFutureData()
        {
            IsLoading = true;

            DateTime startDate;
            DateTime endDate;

            if (NoFutureEventsDateRange.IsValid)
            {
                startDate = NoFutureEventsDateRange.End;
                endDate = NoFutureEventsDateRange.End.AddMonths(3);
            }
            else
            {
                startDate = DataDateRange.End;
                endDate = DataDateRange.End.AddMonths(3);
            }

            _parentVM.LoadCalendarItems(true, startDate, endDate);
            if (_parentVM?.Items?.Count == 0)
            {
                if (GroupedDayViewData.Any())
                {
                    // Repeated empty loads keep the original start and push the end out by three
                    // months each time.
                    NoFutureEventsDateRange = new DateRange(NoFutureEventsDateRange.IsValid ? NoFutureEventsDateRange.Start : startDate, endDate);

                    // The text runs from the day after the last shown group to the end of the
                    // empty range. It is set only when some group is shown.
                    var endDateString = LocalizationUtils.DateToString(GroupedDayViewData.Last().Key.Date.AddDays(1), "MMM dd, yyyy");
                    string formattedNoEventsText = String.Format(_noEventsFormat, endDateString, LocalizationUtils.DateToString(NoFutureEventsDateRange.End, "MMM dd, yyyy"));

                    NoFutureEventsText = formattedNoEventsText;
                }
            }
            else
            {
                NoFutureEventsDateRange = new DateRange();
                NoFutureEventsText = "";

                // Only the end moves; UpdateDayViewData then appends the new days.
                DataDateRange = new DateRange(DataDateRange.Start, endDate);

                UpdateDayViewData();
            }
            IsLoading = false;
        }

        /// <summary>
        /// Mirrors LoadMoreFutureData backwards. For example, a data range starting Jan 1 loads Oct
        /// 1 to Jan 1 of the year before.
        /// </summary>
        public void LoadMorePastData()
        {
            IsLoading = true;

            DateTime startDate;
            DateTime endDate;

            if (NoPastEventsDateRange.IsValid)
            {
                startDate = NoPastEventsDateRange.Start.AddMonths(-3);
                endDate = NoPastEventsDateRange.Start;
            }
            else
            {
                startDate = DataDateRange.Start.AddMonths(-3);
                endDate = DataDateRange.Start;
            }

            _parentVM.LoadCalendarItems(true, startDate, endDate);
            if (_parentVM?.Items?.Count == 0)
            {
                if (GroupedDayViewData.Any())
                {
                    // Keeps the end of an existing empty range and moves its start back by three
                    // months.
                    NoPastEventsDateRange = new DateRange(startDate, NoPastEventsDateRange.IsValid ? NoPastEventsDateRange.End : endDate);

                    // The text runs from the start of the empty range to the day before the first
                    // shown group.
                    var startDateTime = GroupedDayViewData.First().Key.Date.AddDays(-1);
                    String formattedNoEventsText = String.Format(_noEventsFormat, LocalizationUtils.DateToString(NoPastEventsDateRange.Start, "MMM dd, yyyy"), LocalizationUtils.DateToString(startDateTime, "MMM dd, yyyy"));

                    NoPastEventsText = formattedNoEventsText;
                }
            }
            else
            {
                NoPastEventsDateRange = new DateRange();
                NoPastEventsText = "";

                // Only the start moves; UpdateDayViewData(true) then inserts the earlier days at
                // the front.
                DataDateRange = new DateRange(startDate, DataDateRange.End);

                UpdateDayViewData(true);
            }
            IsLoading = false;
        }

        /// <summary>
        /// Set by each load method for its duration; UpdateDayViewData also clears it when it
        /// finishes.
        /// </summary>
        private bool _isLoading = false;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                SetProperty(ref _isLoading, value);
            }
        }
    }
}
