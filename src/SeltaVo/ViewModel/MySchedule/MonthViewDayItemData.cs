/*
 * View model for one item row inside a month-view day cell. It wraps a calendar item and the date
 * of the cell that shows it. SetData supplies both, and the properties derive the title, attendee
 * count, error flag and continuation arrows from them.
 */
using SeltaVo.Localization;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.MySchedule
{
    public class MonthViewDayItemData:TortenexObservableObject
    {
        /// <summary>
        /// Defaults to today until SetData supplies the cell's date. It is a plain field and raises
        /// no change notification.
        /// </summary>
        public DateTime DataDate = DateTime.Today;

        private VMCalendarItem _data;

        public VMCalendarItem Data
        {
            get { return _data; }
            set { 
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Provide display text for the day view item
        /// </summary>
        public string Title
        {
			get {
				string label = "";
				if (Data != null) {
	                if (SchedulerInfo.IsSchedulerMode) { 
	                    // Scheduler mode uses the regular title; otherwise the multichannel title
	                    // is shown.
	                    label = Data.Title;
	                } else {
	                    label = Data.TitleMC;
	                }
				}
				return label;
			}
        }

        /// <summary>
        /// Provide display attendee count for the day view item
        /// </summary>
        public string AttendeeCount
        {
            get
            {
                string label = "";
                if (Data != null)
                {
                    label = Data.CallAttendeeCount; 
                }
                return label;
            }
        }

		public bool HasError { 
			get {
				bool result = false;
				// The row is flagged when the item has a call conflict or a remote meeting
				// scheduling error.
				if (Data != null && (Data.HasCallConflict || Data.IsRemoteMeetingScheduledError)) {
					result = true;
				}
				return result;
			}
		}

        public bool IsAttendeeCountVisible
        {
            get
            {
                bool result = false;
				if (Data != null && Data.HasCallAttendeesAndEnableAttendeeDisplay)
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// true if item should have a left-pointing arrow visible
        /// </summary>
        public bool IsLeftArrowVisible
        {
            get
            {
                var result = false;
                if (Data != null && Data.AllDay)
                {
                    DateTime thisDataStartTime = Data.StartTime.Date;
                    // Shows a left arrow on an all-day item drawn in a first-day-of-week cell that
                    // is not its start day. This marks an item that continues from the previous
                    // week. DataDate is compared whole, so it must be at midnight to ever match.
                    if (!thisDataStartTime.Equals(DataDate) && LocalizationUtils.LocaleIsFirstDayOfWeek(DataDate))
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// true if item should have a right-pointing arrow visible
        /// </summary>
        public bool IsRightArrowVisible
        {
            get
            {
                var result = false;
                if (Data != null && Data.AllDay)
                {
                    DateTime thisDataStartTime = Data.EndTime.Date;
                    // The mirror of the left arrow: an all-day item whose end day is not this
                    // cell, drawn in a last-day-of-week cell, continues into the next week.
                    if (!thisDataStartTime.Equals(DataDate) && LocalizationUtils.LocaleIsLastDayOfWeek(DataDate))
                    {
                        result = true;
                    }
                }
                return result;
            }
        }
         
        public void SetData(VMCalendarItem data, DateTime date)
        {
            // Data raises its change notification before DataDate is assigned.
            this.Data = data;
            this.DataDate = date;
        }  
    }
}
