/*
 * Holds the activities of one day in the account overview and keeps them in step with the day's
 * visibility and side. AddActivity copies the current IsVisible and IsOnRight values into each new
 * detail, and the setters of those two properties push later changes to all children. So it does
 * not matter whether the side is set before or after the activities are added. Only the first
 * activity shows an arrow, chosen by side. The date flags are derived from ActivityDate and the
 * system clock.
 */
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Base;
using SeltaVo.Localization;
using SeltaVo.Utilities;
using Windows.ApplicationModel;

namespace SeltaVo.ViewModel.Account.Overview
{
    public class VMOverviewDayDetails : TortenexObservableObject
    {
        private bool _isVisible;
        private bool _isOnRight;
        private ObservableCollection<VMActivityDetails> _DayActivities = new ObservableCollection<VMActivityDetails>();
        /// <summary>
        /// MinValue means no date is set; ShowDateLine and CurrentMonth both return false for it.
        /// </summary>
        private DateTime _ActivityDate = DateTime.MinValue;

        //Construtor for abnormal path
        public VMOverviewDayDetails()
        {
            //Only for testing
            if (DesignMode.DesignModeEnabled)
            {
                // Sample data for the designer only; at run time this constructor leaves the day
                // empty and without a date.
                AddActivity(new VMActivityDetails());
                AddActivity(new VMActivityDetails());
                ActivityDate = System.DateTime.Now;
            }
        }

        public VMOverviewDayDetails(DateTime activityDate)
        {
            ActivityDate = activityDate;
        }

        public ObservableCollection<VMActivityDetails> DayActivities
        {
            get
            {
                return _DayActivities;
            }
        }

        public DateTime ActivityDate
        {
            get { return _ActivityDate; }
            set
            {
                if (_ActivityDate != value)
                {
                    _ActivityDate = value;
                    RaisePropertyChanged(nameof(ActivityDate));
                }
            }
        }

        public string AutomationDayName
        {
            get
            {
                // Uses the fixed month/day/four-digit-year format, not the localization culture.
                return $"Placeholder for {_ActivityDate.ToString("MM/dd/yyyy")}";
            }
        }

        public string DateLine
        {
            get
            {
                // Strips the weekday from the culture's long date pattern. For example, "dddd,
                // MMMM d, yyyy" becomes " MMMM d, yyyy" and is then trimmed to "MMMM d, yyyy".
                string datePattern = LocalizationUtils.Culture.DateTimeFormat.LongDatePattern;
                // The forms with a comma or period are removed before the bare "dddd", so the
                // punctuation goes with the weekday.
                datePattern = datePattern.Replace("dddd,", ""); //Remove any white spaces since they will be trimmed anyways
                datePattern = datePattern.Replace("dddd.", "");
                datePattern = datePattern.Replace("dddd", "");
                datePattern = datePattern.Trim(); //Remove trailing white spaces

                // Formats the current clock date, not ActivityDate.
                return DateTime.Now.ToString(datePattern, LocalizationUtils.Culture);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged(nameof(IsVisible));

                    //Update the vmActivity Details to also only show if the day is visible
                    foreach (var item in _DayActivities)
                    {
                        // Children take the day's visibility, so hiding the day hides every
                        // activity in it.
                        item.IsVisible = _isVisible;
                    }

                }
            }
        }

        public bool ShowDateLine
        {
            get
            {
                if (_ActivityDate != DateTime.MinValue)
                {
                    var current = System.DateTime.Now;
                    // Equality with current.Date holds only when ActivityDate is today at
                    // midnight. So today at 00:00 with no activities gives true, and today at
                    // 09:30 gives false.
                    return (_ActivityDate == current.Date) &&
                         DayActivities.Count == 0;
                }
                return false;
            }
        }

        public bool CurrentMonth
        {
            get
            {
                if (_ActivityDate != DateTime.MinValue)
                {
                    var current = System.DateTime.Now;
                    // Month and year must both match, so the same month in another year counts as
                    // false.
                    return (_ActivityDate.Month == current.Month) &&
                        (_ActivityDate.Year == current.Year);
                }
                return false;
            }
        }

        /// <summary>
        /// The date shows on the left when the day sits on the right, and the other way round.
        /// </summary>
        public bool ShowDateLeft => ShowDateLine && IsOnRight;
        public bool ShowDateRight => ShowDateLine && !IsOnRight;
        /// <summary>
        /// For a 1000 by 800 window: 300 - 24 + 59 = 335.
        /// </summary>
        public double ColumnWidth => ((App.Window.Bounds.Width * 0.30) - (App.Window.Bounds.Height * 0.03) + 59);
        public double MaxWidth => (ColumnWidth * 2) + 15;

        public void AddActivity(VMActivityDetails detail)
        {
            //set the arrow to the first object
            if (_DayActivities.Count == 0)
            {
                // The first activity shows the left arrow when the day is on the right, and
                // otherwise the right arrow.
                detail.ShowLeftArrow = _isOnRight;
                detail.ShowRightArrow = !_isOnRight;
            }
            else
            {
                //They should all be off
                detail.ShowLeftArrow = false;
                // Every later activity gets no arrow, so only index 0 ever shows one.
                detail.ShowRightArrow = false;
            }

            //set the right side
            detail.IsOnRight = _isOnRight;

            // A detail added to a hidden day starts hidden.
            detail.IsVisible = _isVisible;
            _DayActivities.Add(detail);
        }

        public bool IsOnRight
        {
            get
            {
                return _isOnRight;
            }
            set
            {
                if (_isOnRight != value)
                {
                    _isOnRight = value;

                    //Set the 1st item to update arrows
                    if (_DayActivities.Count > 0)
                    {
                        // Only index 0 needs its arrows changed, because the others keep both
                        // arrows off.
                        _DayActivities[0].ShowLeftArrow = _isOnRight;
                        _DayActivities[0].ShowRightArrow = !_isOnRight;
                    }

                    //Update the vmActivity Details to be on the right
                    foreach (var item in _DayActivities)
                    {
                        // Children are moved before the day's own notification is raised, so
                        // listeners see the children already updated.
                        item.IsOnRight = _isOnRight;
                    }
                    RaisePropertyChanged(nameof(IsOnRight));
                }
            }
        }
    }
}
