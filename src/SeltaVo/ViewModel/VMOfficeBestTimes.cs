/*
 * Holds the weekly "best times" of an address or child account and draws them on a canvas as a
 * grid of one row per day and one column per hour. The constructor first builds the locale's day
 * order, hour headers and 12/24-hour choice. It then reads the stored text, which looks like
 * "&m=540,720;780,1020&tu=…" with times given as minutes from midnight. Each day's text becomes a
 * collection of segments, filed by the day's locale row. Segments get pixel positions from the
 * shared 8.75-pixels-per-quarter-hour scale before they are drawn. Saving turns the rows back into
 * that text in Monday-to-Sunday order and stores it through the data service.
 */
namespace SeltaVo.ViewModel;

using global::Metadata.SeltaVo.Metadata;
using VaultObject = global::Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using CommonServiceLocator;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

/// <summary>
/// Office Best Times View Model
/// Responsible for parsing and saving office best times data serialized on an Address record.
/// </summary>
public class VMOfficeBestTimes : VMBase
{
    /// <summary>
    /// Set only when the constructor is given a VMAddress; it decides which save and load path is
    /// used.
    /// </summary>
    private VMAddress _addressData;

    private VMChildAccount _childAccountData;
    
    /// <summary>
    /// One collection per day, indexed by locale row (the value in _dow), not by DayOfWeek; once
    /// the constructor finishes, no entry is null.
    /// </summary>
    private ObservableCollection<OfficeBestTimeSegment>[] _weekdayBestTimeSegments = new ObservableCollection<OfficeBestTimeSegment>[7];
    
    private string[] _hourHeader = new string[24];
        
    private string[] _daysOfTheWeek = new string[7];
        
    private bool _useAMPM = true;
        
    /// <summary>
    /// Maps each day to its row, counting from the locale's first work day; filled only by
    /// localizeData, so the parameterless constructor leaves it empty.
    /// </summary>
    private Dictionary<DayOfWeek, int> _dow = new Dictionary<DayOfWeek, int>();

    private Canvas _OBTCanvas;

    /// <summary>
    /// Pixel height of a day row and width of an hour column; 4 × 8.75 pixels per quarter hour also
    /// gives 35 per hour.
    /// </summary>
    private const double _cellSize = 35.0;

    public class OfficeBestTimeSegment
    {
        private string _segmentViewText;

        private string _segmentEditText;

        private int _startTime;

        private int _endTime;

        private double _startPositionX;

        private double _segmentLength;

        public string SegmentViewText
        {
            get { return _segmentViewText; }
            set { _segmentViewText = value; }
        }

        public string SegmentEditText
        {
            get { return _segmentEditText; }
            set { _segmentEditText = value; }
        }

        public int StartTime
        {
            get { return _startTime; }
        }

        public int EndTime
        {
            get { return _endTime; }
        }

        public double StartPositionX
        {
            get { return _startPositionX; }
            set { _startPositionX = value; }
        }

        public double SegmentLength
        {
            get { return _segmentLength; }
            set { _segmentLength = value; }
        }

        /// <summary>
        /// Expects at least two elements, start and end minutes; a failed parse leaves that time 0
        /// and both text properties null.
        /// </summary>
        public OfficeBestTimeSegment(string[] bestTimeSegment, bool useAMPM)
        {
            bool result = int.TryParse(bestTimeSegment[0], out _startTime);
            result = result && int.TryParse(bestTimeSegment[1], out _endTime);
            if (result)
            {
                _segmentViewText = convertSegmentTimesToSegmentViewText(_startTime, _endTime, useAMPM);
                _segmentEditText = convertSegmentTimesToSegmentEditText(_startTime, _endTime, useAMPM);
            }
        }

        /// <summary>
        /// Short label drawn inside the bar: nothing up to 30 minutes, the start hour up to 105,
        /// otherwise "start - end". For example 540–720 with AM/PM gives "9 - 12", while 540–600
        /// gives "9".
        /// </summary>
        private string convertSegmentTimesToSegmentViewText(int startTime, int endTime, bool useAMPM)
        {
            StringBuilder stringBuilder = new StringBuilder("");
            TimeSpan startTimeSpan = TimeSpan.FromMinutes(startTime);
            TimeSpan endTimeSpan = TimeSpan.FromMinutes(endTime);
            int duration = endTime - startTime;
            if(duration > 30)
            {
                // In 12-hour form, hours 0 and 12 both show as "12".
                stringBuilder.Append(!useAMPM ? $"{startTimeSpan.Hours}" : $"{(startTimeSpan.Hours % 12 == 0 ? "12" : $"{startTimeSpan.Hours % 12}")}");
                stringBuilder.Append(!startTimeSpan.Minutes.Equals(0) ? ":" + $"{startTimeSpan.Minutes}" : "");

                if(duration > 105)
                {
                    stringBuilder.Append(" - ");
                    stringBuilder.Append(!useAMPM ? $"{endTimeSpan.Hours}" : $"{(endTimeSpan.Hours % 12 == 0 ? "12" : $"{endTimeSpan.Hours % 12}")}");
                    stringBuilder.Append(!endTimeSpan.Minutes.Equals(0) ? ":" + $"{endTimeSpan.Minutes}" : "");
                }
            } 
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Full label such as "9:00 AM - 5:00 PM" for 540–1020 with AM/PM, or "9:00 - 17:00"
        /// without.
        /// </summary>
        private string convertSegmentTimesToSegmentEditText(int startTime, int endTime, bool useAMPM)
        {
            StringBuilder stringBuilder = new StringBuilder();
            TimeSpan startTimeSpan = TimeSpan.FromMinutes(startTime);
            TimeSpan endTimeSpan = TimeSpan.FromMinutes(endTime);
            stringBuilder.Append(!useAMPM ? $"{startTimeSpan.Hours}" : $"{(startTimeSpan.Hours % 12 == 0 ? "12" : $"{startTimeSpan.Hours % 12}")}");
            stringBuilder.Append(startTimeSpan.Minutes.Equals(0) == true ? ":" + "00" : ":" + $"{startTimeSpan.Minutes}");
            stringBuilder.Append(useAMPM == true
                ? startTime >= 720 ? " PM" : " AM"
                : "");
            stringBuilder.Append(" - ");
            stringBuilder.Append(!useAMPM ? $"{endTimeSpan.Hours}" : $"{(endTimeSpan.Hours % 12 == 0 ? "12" : $"{endTimeSpan.Hours % 12}")}");
            stringBuilder.Append(endTimeSpan.Minutes.Equals(0) == true ? ":" + "00" : ":" + $"{endTimeSpan.Minutes}");
            // An end of 1440 has TimeSpan.Hours 0, so it prints "12:00" and is forced to AM to
            // read as midnight rather than noon.
            stringBuilder.Append(useAMPM == true
                ? endTime >= 720 && endTime != 1440 ? " PM" : " AM"
                : "");
            return stringBuilder.ToString();
        }
    }

    public double CellSize
    {
        get { return _cellSize; }
    }

    public ObservableCollection<OfficeBestTimeSegment>[] WeekdayBestTimeSegments
    {
        get { return _weekdayBestTimeSegments; }
        set
        {
            this._weekdayBestTimeSegments = value;
            RaisePropertyChanged("WeekdayBestTimeSegments");
        }
    }

    public string[] HourHeader
    {
        get { return _hourHeader; }
        set
        {
            this._hourHeader = value;
            RaisePropertyChanged("HourHeader");
        }
    }

    public string[] DaysOfTheWeek
    {
        get { return _daysOfTheWeek; }
        set
        {
            this._daysOfTheWeek = value;
            RaisePropertyChanged("DaysOfTheWeek");
        }
    }

    public bool UseAMPM
    {
        get { return _useAMPM; }
        set
        {
            this._useAMPM = value;
            RaisePropertyChanged("UseAMPM");
        }
    }

    public Dictionary<DayOfWeek, int> DOW
    {
        get { return _dow; }
        set { _dow = value; }
    }

    /// <summary>
    /// Asks the field metadata of whichever object this view model edits, and is true only when
    /// that field exists and is editable.
    /// </summary>
    public bool IsBestTimesEditable
    {
        get
        {
            string childName = _childAccountData != null ? "child_account__v" : "address__v";
            global::Metadata.SeltaVo.Metadata.VaultObject.Field bestTimesField = MetadataProvider.GetObjectField("best_times__v", childName, true);
            if (bestTimesField != null && bestTimesField.Editable)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Must run only once per instance, because _dow.Add throws on a day key that is already
    /// present.
    /// </summary>
    private void localizeData()
    {
        DayOfWeek[] daysOfWeek = new DayOfWeek[7];
        DayOfWeek[] weekDays = LocalizationUtils.LocaleGetArrayDayOfWeek();

        // Rotates the locale's week so row 0 is the first work day, wrapping past index 6 back to
        // 0.
        int index = LocalizationUtils.LocaleGetIndexFromDow(LocalizationUtils.LocaleFirstWorkDayOfWeek());
        for (int i = 0; i < 7;++i, index++)
        {
            if (index == 7)
            {
                index = 0;
            }
            daysOfWeek[i] = weekDays[index];
        }

        int pos = 0;
        foreach (var dow in daysOfWeek)
        {
            _dow.Add(dow, pos);
            pos++;
        }
            
        // The "t" format specifier in the short time pattern marks an AM/PM designator, so its
        // presence picks the 12-hour clock. It is set on the field, so no change notification is
        // raised.
        _useAMPM = LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern.Contains("t");
        // In 12-hour form, columns run 12, 1 … 11, 12, 1 … 11: at column 12 the header "12" is
        // written, then hour resets and the increment makes column 13 "1".
        int hour = 0;
        for (int col = 0; col < 24; col++)
        {
            if (_useAMPM)
            {
                if (hour == 0)
                    HourHeader[col] = 12.ToString();
                else
                    HourHeader[col] = hour.ToString();

                if (col == 12)
                    hour = 0;
            }
            else
            {
                HourHeader[col] = col.ToString();
            }
                
            hour++;
        }

        for (int i = 0; i < 7; i++)
        {
            DaysOfTheWeek[i] = LocalizationUtils.Culture.DateTimeFormat.GetDayName(daysOfWeek[i]);
        }
    }

    public VMOfficeBestTimes()
    {
    }

    /// <summary>
    /// Any other VMBase type, or null, leaves both sources unset, so every day starts empty and
    /// saving does nothing.
    /// </summary>
    public VMOfficeBestTimes(VMBase vmData, Canvas OBTCanvas)
    {
        _OBTCanvas = OBTCanvas;
        if (vmData != null)
        {
            if (vmData is VMAddress)
            {
                _addressData = (vmData as VMAddress);
            }
            else if (vmData is VMChildAccount)
            {
                _childAccountData = (vmData as VMChildAccount);
            }
        }

        // Has to run before parsing, since the day lookup below and the labels built by the
        // segments depend on _dow and _useAMPM.
        localizeData();
            
        string officeBestTimes = null;
        if (_addressData != null)
        {
            // For a child account that is still new, nothing is read, so its rows start empty.
            officeBestTimes = (_addressData.Model as MAddress).best_times__v;
        }
        else if (_childAccountData != null && !_childAccountData.Model.IsNew_vod)
        {
            HashSet<string> selectFields = new HashSet<string>
            {
                "best_times__v"
            };
            // Reloads only best_times__v from stored data by id, rather than reading the value
            // from the in-memory model.
            MChildAccount childAccount = DataServiceUtils.GetObjectFromId("child_account__v",
                (_childAccountData.Model as MChildAccount).id, selectFields, null) as MChildAccount;
            if (childAccount != null)
                officeBestTimes = childAccount.best_times__v;
        }
            
        if (officeBestTimes != null)
        {
            // Text saved by buildBestTimesString starts with "&", so the first piece is empty; it
            // and any unknown prefix match no branch and are skipped.
            string[] weekdays = officeBestTimes.Split('&');
            foreach (var day in weekdays)
            {
                if (day.StartsWith("m="))
                    _weekdayBestTimeSegments[_dow[DayOfWeek.Monday]] = createBestTimeSegments(day);
                else if (day.StartsWith("tu="))
                    _weekdayBestTimeSegments[_dow[DayOfWeek.Tuesday]] = createBestTimeSegments(day);
                else if (day.StartsWith("w="))
                    _weekdayBestTimeSegments[_dow[DayOfWeek.Wednesday]] = createBestTimeSegments(day);
                else if (day.StartsWith("th="))
                    _weekdayBestTimeSegments[_dow[DayOfWeek.Thursday]] = createBestTimeSegments(day);
                else if (day.StartsWith("f="))
                    _weekdayBestTimeSegments[_dow[DayOfWeek.Friday]] = createBestTimeSegments(day);
                else if (day.StartsWith("sa="))
                    _weekdayBestTimeSegments[_dow[DayOfWeek.Saturday]] = createBestTimeSegments(day);
                else if (day.StartsWith("su="))
                    _weekdayBestTimeSegments[_dow[DayOfWeek.Sunday]] = createBestTimeSegments(day);
            }
        }

        // Days missing from the stored text get empty collections, so drawing and saving can count
        // them without a null check.
        for (var i = 0; i < 7; i++)
        {
            if (_weekdayBestTimeSegments[i] == null)
            {
                _weekdayBestTimeSegments[i] = new ObservableCollection<OfficeBestTimeSegment>();
            }
        }

        drawBestTimesSegmentsToCanvas();
    }

    /// <summary>
    /// Each segment becomes a green bar placed by translation: Y = row × 35 + 7 centres the
    /// 22-pixel bar in its row, and X is the start position rounded to whole pixels.
    /// </summary>
    private void drawBestTimesSegmentsToCanvas()
    {
        int i = 0;
        foreach (var daySegments in _weekdayBestTimeSegments)
        {
            // Null rows can only come from the WeekdayBestTimeSegments setter; they still take up
            // a row, so i advances.
            if (daySegments == null)
            {
                i++;
                continue;
            }

            foreach (var segment in daySegments)
            {
                Border bestTimesSegment = new Border();
                bestTimesSegment.Height = 22;
                bestTimesSegment.Width = segment.SegmentLength;
                bestTimesSegment.Background = Application.Current.Resources["ColorCalendarGreen"] as SolidColorBrush;
                bestTimesSegment.BorderBrush = Application.Current.Resources["ColorE"] as SolidColorBrush;
                bestTimesSegment.BorderThickness = new Thickness(0.5);
                bestTimesSegment.RenderTransform = new TranslateTransform()
                {
                    Y = i * _cellSize + 7,
                    X = (int)Math.Round(segment.StartPositionX)
                };

                TextBlock segmentText = new TextBlock();
                segmentText.Text = segment.SegmentViewText;
                segmentText.HorizontalAlignment = HorizontalAlignment.Center;
                segmentText.VerticalAlignment = VerticalAlignment.Center;
                segmentText.Foreground = new SolidColorBrush(Colors.White);
                bestTimesSegment.Child = segmentText;

                _OBTCanvas.Children.Add(bestTimesSegment);
            }

            i++;
        }
    }

    /// <summary>
    /// Clears every child of the canvas, not only the bars, before drawing the current segments
    /// again.
    /// </summary>
    public void redrawBestTimesSegmentsToCanvas()
    {
        _OBTCanvas.Children.Clear();
        drawBestTimesSegmentsToCanvas();
    }

    /// <summary>
    /// Saves only the best times field, on a new instance that carries the record id and the
    /// rebuilt text.
    /// </summary>
    public void saveBestTimesFieldToDataBase()
    {
        if (_addressData != null)
        {
            MAddress address =
                SObjectBuilder.CreateInstance("address__v") as MAddress;

            address.id = _addressData.Model.id;
            address.best_times__v = buildBestTimesString();
                
            // Auto-sync merging is turned off while saving and afterwards set back from the
            // current navigation's merge status; this restore runs whether or not the save
            // succeeds.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "address__v";
            ds.SelectFields = new HashSet<string>
            {
                "best_times__v"
            };
            if (ds.Save(address, null))
            {
                RealTimeSyncUtils.TriggerAutoSend();
                NotifyDataFetcher(address, null);
            }
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
        }
        else if (_childAccountData != null)
        {
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "child_account__v";
            ds.SelectFields = new HashSet<string>
            {
                "id",
                "best_times__v"
            };

            // A new child account is only updated in memory; no Save call is made here for it.
            if (_childAccountData.Model.IsNew_vod)
            {
                (_childAccountData.Model as MChildAccount).best_times__v = buildBestTimesString();
            }
            else
            {
                MChildAccount childAccount =
                    SObjectBuilder.CreateInstance("child_account__v") as MChildAccount;
                childAccount.id = _childAccountData.Model.id;
                childAccount.best_times__v = buildBestTimesString();

                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                if (ds.Save(childAccount, null))
                {
                    RealTimeSyncUtils.TriggerAutoSend();
                }

                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            }
        }
    }

    /// <summary>
    /// Starts at Monday's row and wraps, so the output is always Monday to Sunday, whatever the
    /// locale's first day. With Sunday first, Monday is row 1, so rows 1–6 are read, then row 0.
    /// </summary>
    private string buildBestTimesString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        int index = DOW[DayOfWeek.Monday];
        int i = 0;
        for (int j = index; i < 7; ++i, j++)
        {
            if (j == 7) j = 0;

            stringBuilder.Append(getDaySegmentStringForField(j));
            
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Returns "" for a day with no segments, otherwise "&amp;" plus the day code and the segments
    /// joined by ";", for example "&amp;m=540,720;780,1020".
    /// </summary>
    private string getDaySegmentStringForField(int dayOfTheWeek)
    {
        StringBuilder stringBuilder = new StringBuilder();
        if (_weekdayBestTimeSegments[dayOfTheWeek].Count() != 0)
        {
            // Looks up the day by its row value; DayOfWeek.ToString gives the English enum names
            // that the switch matches.
            string dayString = DOW.FirstOrDefault(x => x.Value == dayOfTheWeek).Key.ToString();
            switch (dayString)
            {
                case "Monday":
                    stringBuilder.Append("&m=");
                    break;
                case "Tuesday":
                    stringBuilder.Append("&tu=");
                    break;
                case "Wednesday":
                    stringBuilder.Append("&w=");
                    break;
                case "Thursday":
                    stringBuilder.Append("&th=");
                    break;
                case "Friday":
                    stringBuilder.Append("&f=");
                    break;
                case "Saturday":
                    stringBuilder.Append("&sa=");
                    break;
                case "Sunday":
                    stringBuilder.Append("&su=");
                    break;
                default:
                    break;
            }

            int count = 1;
            foreach (var segment in _weekdayBestTimeSegments[dayOfTheWeek])
            {
                stringBuilder.Append(segment.StartTime);
                stringBuilder.Append(",");
                stringBuilder.Append(segment.EndTime);
                if (_weekdayBestTimeSegments[dayOfTheWeek].Count() != count)
                {
                    stringBuilder.Append(";");
                }
                count++;
            }
        }
            
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Expects "code=start,end;start,end"; the text after the first "=" is split into segments, and
    /// each gets its pixel geometry from the current 12/24-hour setting.
    /// </summary>
    private ObservableCollection<OfficeBestTimeSegment> createBestTimeSegments(string daySegments)
    {
        ObservableCollection<OfficeBestTimeSegment> bestTimeSegments = new ObservableCollection<OfficeBestTimeSegment>();
        daySegments = daySegments.Split('=')[1];
        string[] bestTimes = daySegments.Split(';');
        foreach (var segment in bestTimes)
        {
            OfficeBestTimeSegment bestTimeSegment = new OfficeBestTimeSegment(segment.Split(','), UseAMPM);
            bestTimeSegment.StartPositionX = segmentStartPositionX(bestTimeSegment.StartTime);
            bestTimeSegment.SegmentLength = this.calculateSegmentLength(bestTimeSegment.StartTime, bestTimeSegment.EndTime);
            bestTimeSegments.Add(bestTimeSegment);
        }
            
        return bestTimeSegments;
    }

    /// <summary>
    /// Integer division snaps the start down to a quarter hour: 100 minutes becomes 6 quarters, or
    /// 52.5 pixels.
    /// </summary>
    public double segmentStartPositionX(int startTime)
    {
        double pixelsPerFifteenMinutes = 8.75;
        return startTime / 15 * pixelsPerFifteenMinutes;
    }

    /// <summary>
    /// The duration is also truncated to whole quarter hours: 540–1020 is 32 quarters, or 280
    /// pixels, which is 8 hour columns of 35.
    /// </summary>
    public double calculateSegmentLength(int startTime, int endTime)
    {
        int time = (endTime - startTime) / 15;
        double pixelsPerFifteenMinutes = 8.75;
        return time * pixelsPerFifteenMinutes;
    }
}
