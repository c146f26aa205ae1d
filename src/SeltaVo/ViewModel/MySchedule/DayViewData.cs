/*
 * View model for one schedule day. It holds the day's date, its calendar items and an optional
 * cycle header, and derives labels from them for headers, counts and week numbers. The static
 * FindByDate overloads find a day by calendar date in a plain list or in a list of DayItemsGroup
 * keys.
 */
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommonServiceLocator;
using SeltaVo.Localization;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;

namespace SeltaVo.ViewModel.MySchedule
{
    public class DayViewData:ObservableObject
    {
        /// <summary>
        /// Resolved once per instance through the service locator; RowCount uses it to label the
        /// count with the call object's name.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private DateTime date;
        private string cycleHeader = "";
        private ObservableCollection<VMCalendarItem> dayData = new ObservableCollection<VMCalendarItem>();


		#region View Model Property Bindings 
        public string CycleHeader
        {
            get { return cycleHeader; }
            // Only CycleHeader is notified here; the labels built from it, such as
            // LabelHeaderWithCount, raise no change of their own.
            set 
            {
                this.cycleHeader = value;
                OnPropertyChanged("CycleHeader");
            }
        }

        public string CycleHeaderResolved {
            get {
                // Turns a null header into an empty string for binding.
                if (string.IsNullOrEmpty(CycleHeader)) {
                    return "";
                } else {
                    return CycleHeader;
                }
            }
        }


        public DateTime Date
        {
            get { return date; }
            set 
            {
                this.date = value;
                OnPropertyChanged("Date");
            }
        }

        public ObservableCollection<VMCalendarItem> DayData
        {
            get { return this.dayData; }
            set 
            {
                this.dayData = value;
                OnPropertyChanged("DayData");
            }
        }
        #endregion 

        #region Formatted Date functions
        /// <summary>
        /// Provides user friendly date text
        /// </summary>
        public string DateText
        {
            get
            {
                return LocalizationUtils.DateToString(this.date, "D");
            }
        }

        /// <summary>
        /// used for the day section headers - displays day of week and date (ie. Sunday Nov 22)
        /// </summary>
        public string DateHeaderText
        {
            get
            {
                return LocalizationUtils.DateToString(this.date, "dddd MMM dd");
            }
        }
        #endregion
          
        public int CycleWeekNumber
        {
            get
            {
                // Recomputed from SchedulerInfo on every read, so it follows the current cycle
                // settings for this date.
                return SchedulerInfo.GetCycleWeek(this.Date);
            }
        }

        public bool HasData
        {
            get { return this.DayData.Count > 0; }
        }

        public string RowCount {
            get {
                int ct = CallItemCount;
                // When describe metadata exists for call2__v, its singular and plural labels are
                // used: one call gives "(1 " plus the label plus ")", and three calls give "(3 "
                // plus the plural label plus ")". Without metadata, message catalog texts are
                // used.
                var objInfo = _metadataProvider.GetDescribeObjectResult("call2__v", null);
                if (objInfo == null) {
                    // fallback to use count like other languages
                    if (ct == 1) {
                        return "(" + MessageManager.getMessageCatalogWithDefault("ONE_ROW", MessageCatalogConstants.MSG_CAT_TABLET, "1 row") + ")";
                    } else {
                        return "(" + MessageManager.getMessageCatalogWithDefault("NUMBER_OF_ROWS", MessageCatalogConstants.MSG_CAT_TABLET, "{0} rows)", ct.ToString());
                    }
                } else {
                    if (ct == 1) {
                        return "(1 " + objInfo.Label.Trim() + ")";
                    } else {
                        return "(" + ct.ToString() + " " + objInfo.LabelPlural.Trim() + ")";
                    }
                }
            }
        }

        public int CallItemCount {
            get {
				// Counts only items flagged as data calls, so it can be lower than DayData.Count,
				// which the other count labels use.
				return this.dayData.Where(x => x.IsDataCall == true).Count();
			}
        }

        /// <summary>
        /// Callers use this after removing items so the bound row count is read again.
        /// </summary>
        public void DeletePropertyRaise()
        {
          OnPropertyChanged("RowCount");
        }

        #region Daily Header lines data  

        public string TextNew
        {
            get
            {
                return SchedulerInfo.TEXT_NEW;
            }
        }

        public string TextMap
        {
            get
            {
                return SchedulerInfo.TEXT_MAP;
            }
        }
        #endregion  

        #region Daily label
        public string LabelWeekNumber
        {
            get
            {
                return SchedulerInfo.LABEL_WEEK + " " + CycleWeekNumber;
            }
        }

        public string LabelDowFull
        {
            get
            {
                return LocalizationUtils.LocaleGetDowNameFull(this.Date);
            }
        }

        public string LabelDowFullWithCycleNumber
        {
            get
            {
                return LabelDowFull + " " + CycleWeekNumber;
            }
        }

        public string SortableDowCycleString
        {
            get
            {
                // The cycle week is appended as the character whose code equals the week number.
                // Ordinal sorting therefore orders by day of week (digits 0–6) first and then by
                // week.
                return (((int)Date.DayOfWeek).ToString() + " " + ((char)CycleWeekNumber));
            }
        }

        public string LabelDowFullWithCount
        {
            get
            {
                return LabelDowFull + String.Format(" ({0})", DayData.Count);
            }
        }
        
        public string LabelHeaderWithCount
        {
            get
            {
                // Falls back to the full weekday name when no cycle header is set, then appends
                // the total item count, such as the weekday name followed by "(4)".
                string label = CycleHeader;
                if (String.IsNullOrEmpty(label))
                {
                    label = LabelDowFull;
                }
                return label + String.Format(" ({0})", DayData.Count);
            }
        }

        public string NoEventsLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("NO_EVENTS",MessageCatalogConstants.MSG_CAT_COMMON, "No Events");
            }
        }
        #endregion 

        #region Day header routines
        public static DayViewData FindByDate(ObservableCollection<DayItemsGroup> groupList, DateTime findDate)
        {
            var list = new ObservableCollection<DayViewData>();
            // Collects the group keys so the search below can be reused.
            foreach(var key in groupList) {
                list.Add(key.Key);
            }
            return FindByDate(list, findDate);
        }

        public static DayViewData FindByDate(ObservableCollection<DayViewData> list, DateTime findDate)
        {
            DayViewData result = null;
            findDate = findDate.Date;
            foreach(var data in list) {
                // Only the date parts are compared. The first match in list order is returned, or
                // null if none matches.
                if (data.date.Date == findDate) {
                    result = data;
                    break;
                }
            }
            return result;
        }
        #endregion

        #region Time Slot Functions
        public void RecalculateTimeSlots()
        { 
        }

        #endregion 

        public DayViewData(DateTime date)
        {
            // Sets the field directly, so no change notification is raised during construction.
            this.date = date;
        } 

        public void UpdateCycleHeader()
        {
            // Clears the header, then takes the first non-empty day title in DayData order. If no
            // item has one, the header stays empty.
            CycleHeader = "";
            foreach (VMCalendarItem item in DayData)
            {
                if (!String.IsNullOrEmpty(item.CallCycleData.day_title__v))
                {
                    CycleHeader = item.CallCycleData.day_title__v;
                    break;
                }
            }
        } 
    }
}
