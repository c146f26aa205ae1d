/*
 * Models one calendar month of an account's activity timeline. Construction builds the month's
 * days in descending date order and, for the current month, expands the month and makes it bold.
 * PopulateActivities then places activity records onto their days through a per-record cache and
 * builds a month summary. Expanding or collapsing through IsChecked shows or hides each day on the
 * UI thread and runs a callback supplied by the owner. The cache keeps activity view models alive
 * across repopulations; CloseMissingActivities and Cleanup deal with the ones no longer shown.
 */
using System;
using System.Linq;

using System.Collections.ObjectModel;
using System.Collections.Generic;
using SeltaVo.Localization;
using SeltaVo.Resources;
using SeltaVo.Model;
using SeltaVo.Data.Managers;
using SeltaVo.Settings;
using System.Collections.Concurrent;
using DataModelsShared;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.ViewModel.Account.Overview
{
    public class VMDetailsForMonth : TortenexObservableObject
    {
        private DateTime _MonthInfo;
        /// <summary>
        /// Last second of the month, the inclusive upper bound when filtering activities.
        /// </summary>
        private DateTime _EndTime;
        private ObservableCollection<VMOverviewDayDetails> _dayDetails = new ObservableCollection<VMOverviewDayDetails>();
        private Action _isChangedAction;
        private VMMonthSummaryDecriptor _activities;
        /// <summary>
        /// Shared by all instances, so successive months with an empty summary alternate sides
        /// across the whole list.
        /// </summary>
        public static bool TOGGLE = true;
        private bool _IsChecked = false;

        public bool _showHeader;
        public bool _isBold;
        /// <summary>
        /// Starts true, which stops PopulateActivities from collapsing an empty month while data is
        /// still loading.
        /// </summary>
        bool _loadingData = true;

        /// <summary>
        /// Keyed by record id; entries persist across calls to PopulateActivities until Cleanup.
        /// </summary>
        private ConcurrentDictionary<string, VMActivityDetails> _activityCache = new ConcurrentDictionary<string, VMActivityDetails>();

        public VMDetailsForMonth(DateTime date)
        {
            this.BuildDateDetails(date);
        }

        public VMDetailsForMonth(DateTime date, Action IsChangedAction)
            : this(date)
        {
            _isChangedAction = IsChangedAction;
        }

        /// <summary>
        /// The callback is assigned only after the first population, so an IsChecked change made
        /// during that population does not run it.
        /// </summary>
        public VMDetailsForMonth(DateTime date, IList<SObject> activities, Action IsChangedAction, MAccount account) : this(date)
        {
            this.PopulateActivities(activities, account);
            _isChangedAction = IsChangedAction;
        }

        public ObservableCollection<VMOverviewDayDetails> DayDetails { get { return _dayDetails; } }

        public VMMonthSummaryDecriptor Activities
        {
            get { return _activities; }
            set
            {
                _activities = value;
                RaisePropertyChanged("Activities");
            }
        }

        public DateTime MonthInfo { get { return _MonthInfo; } }

        public bool CurrentMonth
        {
            get
            {
                DateTime now = DateTime.Now;
                if (_MonthInfo.Month == now.Month &&
                    _MonthInfo.Year == now.Year)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public String MonthTitle
        {
            get
            {
                return _MonthInfo.ToString("MMM yyyy", LocalizationUtils.Culture).ToUpper(LocalizationUtils.Culture);
            }
        }

        /// <summary>
        /// Starts true so that construction can expand the current month, since IsChecked refuses
        /// to expand a month without activities.
        /// </summary>
        private bool _hasActivities = true;

        public bool HasActivities
        {
            get { return _hasActivities; }
            set
            {
                if (_hasActivities != value)
                {
                    _hasActivities = value;
                    RaisePropertyChanged("HasActivities");
                }
            }
        }

        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                // Collapsing is always allowed, but expanding needs activities. A refused change
                // still raises IsChecked so that a bound toggle snaps back to the stored value.
                if (this.HasActivities || !value)
                {
                    if (_IsChecked != value)
                    {
                        _IsChecked = value;
                        RaisePropertyChanged("IsChecked");
                        RaisePropertyChanged("AutomationCheckedState");
                        if (!_IsChecked)
                        {
                            // The work is dispatched to the UI thread in this order: hide the
                            // days, run the callback, show the days. On collapse the days are
                            // already hidden when the callback runs; on expand they are shown
                            // after it.
                            DispatcherHelper.CheckBeginInvokeOnUi(() =>
                            {
                                foreach (VMOverviewDayDetails dayItem in _dayDetails)
                                {
                                    dayItem.IsVisible = false;
                                }
                            });
                        }
                        if (_isChangedAction != null)
                            DispatcherHelper.CheckBeginInvokeOnUi(() =>
                            {
                                _isChangedAction();
                            });
                        if (_IsChecked)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUi(() =>
                            {
                                foreach (VMOverviewDayDetails dayItem in _dayDetails)
                                {
                                    dayItem.IsVisible = true;
                                }
                            });
                        }
                    }
                }
                else
                {
                    RaisePropertyChanged("IsChecked");
                }
            }
        }

        //used for automation checks
        public String AutomationCheckedState
        {
            get
            {
                return IsChecked ? "Expanded" : "Collapsed";
            }
        }

        public Boolean ShowHeaderLine
        {
            get { return _showHeader; }
            set
            {
                if (_showHeader != value)
                {
                    _showHeader = value;
                    RaisePropertyChanged("ShowHeaderLine");
                }
            }
        }

        public Boolean IsBold
        {
            get { return _isBold; }
            set
            {
                if (_isBold != value)
                {
                    _isBold = value;
                    RaisePropertyChanged("IsBold");
                }
            }
        }

        public bool LoadingData
        {
            get { return _loadingData; }
            set
            {
                if (_loadingData != value)
                {
                    _loadingData = value;
                    RaisePropertyChanged("LoadingData");
                }
            }
        }

        private void BuildDateDetails(DateTime date)
        {
            // Moves to the first of the month at midnight; for example, 17 March 14:00 becomes 1
            // March 00:00, and _EndTime becomes 31 March 23:59:59.
            _MonthInfo = new DateTime(date.Year, date.Month, 1);
            _EndTime = _MonthInfo.AddMonths(1).AddSeconds(-1);
            _dayDetails.Clear();
            int numberOfDays = DateTime.DaysInMonth(_MonthInfo.Year, _MonthInfo.Month);

            // Days are added from the last day down, so index 0 holds the last day and index
            // Count-1 the first; PopulateActivities relies on this order.
            for (int i = (numberOfDays - 1); i >= 0; i--)
            {
                // Each day takes the current expanded state, which is still false at this point of
                // construction.
                VMOverviewDayDetails dayDetail = new VMOverviewDayDetails(_MonthInfo.AddDays(i)) { IsVisible = this.IsChecked };
                _dayDetails.Add(dayDetail);
            }

            if (_MonthInfo.Month == DateTime.Now.Month)
            {
                if (_MonthInfo.Year == DateTime.Now.Year)
                {
                    // Expanding here shows the days through the dispatched loop; it runs before
                    // either constructor assigns the callback.
                    IsChecked = true;
                    IsBold = true;
                }
            }
            // The month after the current one gets the header line; AddMonths(1) handles the
            // change of year from December to January.
            if (_MonthInfo.Month == DateTime.Now.AddMonths(1).Month)
            {
                if (_MonthInfo.Year == DateTime.Now.AddMonths(1).Year)
                {
                    ShowHeaderLine = true;
                }
            }
        }

        /// <summary>
        /// Cleans up the summary, each day and every cached activity, then empties the cache, so a
        /// later PopulateActivities creates new view models.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            this._activities?.Cleanup();
            foreach (VMOverviewDayDetails dayDetail in _dayDetails)
            {
                dayDetail.Cleanup();
                dayDetail.DayActivities.Clear();
            }
            foreach (VMActivityDetails ad in this._activityCache.Values)
            {
                ad.Cleanup();
            }
            this._activityCache.Clear();
        }

        /// <summary>
        /// Closes cached activities that no day currently lists, such as those left out of the
        /// month by the last population.
        /// </summary>
        public void CloseMissingActivities()
        {
            List<VMActivityDetails> allActivities = new List<VMActivityDetails>();

            foreach (VMOverviewDayDetails dayDetail in _dayDetails)
            {
                allActivities.AddRange(dayDetail.DayActivities);
            }

            // ToList takes a copy of the cache values before Except compares them, with default
            // equality, against the listed activities.
            foreach (VMActivityDetails activity in _activityCache.Values.ToList().Except(allActivities))
            {
                activity.IsOpened = false;
            }
        }

        /// <summary>
        /// Rebuilds the month from a new record list; the days are emptied first, so repeated calls
        /// replace activities rather than add to them.
        /// </summary>
        public void PopulateActivities(IList<SObject> activities, MAccount account)
        {
            List<VMActivityDetails> dayActivities = new List<VMActivityDetails>();
            foreach (VMOverviewDayDetails dayDetail in _dayDetails)
            {
                dayDetail.DayActivities.Clear();
            }

            foreach (SObject sobject in activities)
            {
                // A record id seen before reuses its existing view model, which is refreshed only
                // when a different model instance arrives.
                if (!this._activityCache.ContainsKey(sobject.id))
                {
                    this._activityCache[sobject.id] = new VMActivityDetails(sobject, account, false);
                }
                else
                {
                    VMActivityDetails cachedActivityDetail = this._activityCache[sobject.id];
                    if (cachedActivityDetail.Model != sobject) cachedActivityDetail.RefreshModel(sobject);
                }

                VMActivityDetails activityDetail = this._activityCache[sobject.id];
                // Blank activities, and those without a time or outside _MonthInfo to _EndTime
                // inclusive, stay in the cache but are not shown.
                if (activityDetail.ActivityType != ActivityType.Blank)
                {
                    DateTime? activityTime = activityDetail.GetActivityTime();
                    if (activityTime != null)
                    {
                        if (activityTime <= _EndTime && activityTime >= _MonthInfo)
                        {
                            dayActivities.Add(activityDetail);
                        }
                    }
                }
            }

            // Sorted by time; every item entered the list with a non-null time.
            List<VMActivityDetails> orderedList = dayActivities.OrderBy(x => x.GetActivityTime().Value).ToList();
            List<SObject> allSmokingInfo = orderedList.Select(x => x.Model).ToList();

            if (Activities != null)
            {
                Activities.Cleanup();
            }
            // The previous summary is cleaned up before it is replaced.
            this.Activities = new VMMonthSummaryDecriptor(allSmokingInfo);
            // An empty summary takes the opposite side from the last one and stores it in the
            // shared TOGGLE. For example, starting with TOGGLE true, consecutive empty months go
            // left, right, left.
            if (Activities.SummaryItems.Count == 0)
            {
                Activities.IsOnRight = !TOGGLE;
                TOGGLE = Activities.IsOnRight;
            }
            DateTime now = DateTime.Now;
            Activities.CurrentMonth = (now.Month == _MonthInfo.Month && now.Year == _MonthInfo.Year);
            foreach (VMActivityDetails dayDetail in orderedList)
            {
                DateTime? activityTime = dayDetail.GetActivityTime();
                if (activityTime != null)
                {
                    var activityDay = activityTime.Value.Day;
                    // Maps a day of the month to its index in the descending list; in a 31-day
                    // month, day 31 goes to index 0 and day 1 to index 30.
                    int daysLeft = _dayDetails.Count - activityDay;
                    _dayDetails[daysLeft].AddActivity(dayDetail);
                }
            }
            // Days with activities or a date line alternate sides, starting on the right, and any
            // such day sets HasActivities.
            bool toggle = false;
            HasActivities = false;
            foreach (VMOverviewDayDetails dayItem in _dayDetails)
            {
                if (dayItem.DayActivities.Count > 0 || dayItem.ShowDateLine)
                {
                    HasActivities = true;
                    dayItem.IsOnRight = !toggle;
                    toggle = dayItem.IsOnRight;
                }
            }

            //Manually set HasActivities for Current Month
            if (_MonthInfo.Year == DateTime.Now.Year && _MonthInfo.Month == DateTime.Now.Month)
            {
                // The current month always counts as having activities, so it can stay expanded.
                HasActivities = true;
            }


            //if this month did not have any calls ensure that it is not expanded
            if (!HasActivities && !LoadingData)
            {
                // Collapses an empty month, but only once loading has finished.
                IsChecked = false;
            }
        }
    }
}
