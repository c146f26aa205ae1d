/*
 * View model for one day cell header in the month view. SetHeaderDate, or SetData, which calls it,
 * sets the date and then recomputes whether the date link is enabled and whether the day is today.
 * The cell's background and border brushes and its "more items" label are also derived here from
 * the cell's items.
 */
using System.Collections.ObjectModel; 
using Microsoft.UI.Xaml; 
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features; 
using SeltaVo.Localization;
using SeltaVo.View.MySchedule; 

namespace SeltaVo.ViewModel.MySchedule
{
    public class MonthDayHeaderData : TortenexObservableObject
    {
        private ObservableCollection<VMCalendarItem> _dayData = new ObservableCollection<VMCalendarItem>();
        public DateTime _headerDate;
		public bool _showMoreLabel = false;
        private bool _enableDateLink;
        private int _moreItemCount = 0;
        private bool _isToday;

        public MonthDayHeaderData()
        {
            // Set before any date is known, so the date-range check is applied only later, in
            // SetHeaderDate.
            this.EnableDateLink = DefaultEnableDateLink;
        }

        public ObservableCollection<VMCalendarItem> DayData
        {
            get { return _dayData; }
            set
            {
                _dayData = value;
                this.RaisePropertyChanged("DayData");
            }
        }

		public void SetHeaderDate(DateTime dt)
		{
			_headerDate = dt;
			// HeaderFullDateString depends on the date too but is not notified here.
			RaisePropertyChanged("HeaderDate");
			RaisePropertyChanged("HeaderDateString");
            this.EnableDateLink = EnableDateLinkWithDayRange(dt);
            // IsToday is set after HeaderDate so it compares the new date with today's date.
            this.IsToday = this.HeaderDate.Date == DateTime.Today.Date;
        }

		public DateTime HeaderDate {
			get { return _headerDate;}
		}

        public bool ShowMoreLabel { 
            get { return _showMoreLabel; }
            set {
                _showMoreLabel = value;
                RaisePropertyChanged("ShowMoreLabel");
                RaisePropertyChanged("MoreLabel");
            }
        }

        public bool IsSchedulerMode { get => SchedulerInfo.IsSchedulerMode; }

        public bool EnableDateLink
        {
            get => _enableDateLink;
            set
            {
                // Fix for crash by setting the value of the calendar not matching the CalendarDate class the control expects
                // Only set the property if it has actually changed.
                if (_enableDateLink != value) {
                    this._enableDateLink = value;
                    RaisePropertyChanged("EnableDateLink");
                }
            }
        }

        private bool EnableDateLinkWithDayRange(DateTime dt)
        {
            // The link is enabled only when the agenda view option is on, scheduler mode is active
            // and the date is within the scheduler's allowed range.
            return (this.DefaultEnableDateLink && !SchedulerInfo.IsOverDateRangeInSchedulerMode(dt));
        }

        private bool DefaultEnableDateLink
        {
            get => SchedulerInfo.enable_calendar_agenda_view__v && IsSchedulerMode; 
        }

        public string MoreLabel {
            get {
                if (DayData.Count == 0) {
                    return "";
                } else {
                    // The label text is built from the count stored by UpdateMaxVisibleItemCount,
                    // not from DayData directly.
                    return String.Format(SchedulerInfo.LABEL_MORE_ACTIVITIES_LINK, _moreItemCount);
                }
            }
        }

        public void UpdateMaxVisibleItemCount(int maxVisibleItems) {
            // The count is the number of items beyond those shown: 5 items with room for 3 give 2.
            this._moreItemCount = (DayData.Count == 0)? 0: DayData.Count - maxVisibleItems;
        }

		public void SetData(DateTime date) {
			SetHeaderDate(date);
		}

		public string HeaderDateString {
			// The "%d" format gives the day of the month alone, without padding, such as "5".
			get { return LocalizationUtils.DateToString(HeaderDate, "%d"); }
		}
  
		public string HeaderFullDateString {
			get { return LocalizationUtils.DateToString(HeaderDate, "D"); }
		}

		public Brush GetBackgroundBrush() {
			Brush theBrush = SchedulerViewInfo.BrushWhite;
			// Cells whose month differs from the month SchedulerInfo is currently showing get the
			// LightGrey resource instead of white.
			if (HeaderDate.Month != SchedulerInfo.MonthViewDate.Month) {
				theBrush = Application.Current.Resources["LightGrey"] as SolidColorBrush;
			}
			return theBrush;
		}

		public Brush GetBorderBrush() {
			return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.MonthHeaderBorder);
        }

        public bool IsToday
        {
            get { return _isToday; }
            set => SetProperty(ref _isToday, value);
        }
    }
}
