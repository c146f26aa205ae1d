/*
 * Shows a flyout editor for one best-contact time range on a given weekday. The range is either
 * new, defaulting to 9:00–17:00, or an existing segment. Both constructors store the flyout, the
 * view-model and the day index, fill the two time pickers, and then call init to apply the clock
 * format, the localized labels and the list of the day's other ranges. On save, the pickers' times
 * are turned into minutes from midnight and checked for order, a 30-minute minimum and spacing
 * from the day's other ranges. Only then is the range written into the day's collection, which is
 * re-sorted, redrawn and saved through the view-model before the flyout closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using Windows.UI.Popups;
using SeltaVo.Localization;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// This control lets users set a segment of time for best times to contact an office.
    /// </summary>
    public sealed partial class OfficeBestTimePicker : UserControl
    {
        /// <summary>
        /// Flyout hosting this picker; it is closed after a successful save or an unchanged edit.
        /// </summary>
        private readonly TortenexFlyout _parentFlyout;

        /// <summary>
        /// Index of the weekday being edited; it selects the day's collection in
        /// WeekdayBestTimeSegments and, through DOW, the title.
        /// </summary>
        public int _dayOfTheWeek;

        /// <summary>
        /// Segment of time that the user is editing, if any.
        /// </summary>
        private readonly VMOfficeBestTimes.OfficeBestTimeSegment _OBTSegment;

        /// <summary>
        /// Best time data to be accessed.
        /// </summary>
        private readonly VMOfficeBestTimes _OBTData;

        /// <summary>
        /// Whether the user is editing an already existing segment of time.
        /// </summary>
        private readonly bool _editingSegment;

        /// <summary>
        /// Constructor for adding a new best time segment.
        /// </summary>
        public OfficeBestTimePicker(TortenexFlyout parentFlyout, VMOfficeBestTimes OBTData, int dayOfTheWeek)
        {
            InitializeComponent();
            _parentFlyout = parentFlyout;
            _OBTData = OBTData;
            _dayOfTheWeek = dayOfTheWeek;
            // Default range for a new segment is 9:00 to 17:00.
            StartTime.Time = new TimeSpan(9, 0, 0);
            EndTime.Time = new TimeSpan(17, 0, 0);

            init();
        }

        /// <summary>
        /// Constructor for editing an existing best time segment.
        /// </summary>
        public OfficeBestTimePicker(TortenexFlyout parentFlyout, VMOfficeBestTimes OBTData, VMOfficeBestTimes.OfficeBestTimeSegment OBTSegment, int dayOfTheWeek)
        {
            InitializeComponent();
            _parentFlyout = parentFlyout;
            _OBTData = OBTData;
            _OBTSegment = OBTSegment;
            _dayOfTheWeek = dayOfTheWeek;
            _editingSegment = true;

            // Segment times are minutes from midnight. The end hour wraps modulo 24 because a
            // TimeSpan hour of 24 cannot be shown: an EndTime of 1440 gives hour 24 % 24 = 0,
            // shown as 00:00, which saveButton_Click turns back into 1440.
            int startHour = OBTSegment.StartTime / 60;
            int startMinute = OBTSegment.StartTime % 60;
            int endHour = (OBTSegment.EndTime / 60) % 24;
            int endMinute = OBTSegment.EndTime % 60;
            StartTime.Time = new TimeSpan(startHour, startMinute, 0);
            EndTime.Time = new TimeSpan(endHour, endMinute, 0);

            init();
        }

        /// <summary>
        /// Shared setup run by both constructors after the pickers are filled: applies the clock
        /// format, the labels and error texts, and binds the day's other ranges.
        /// </summary>
        private void init()
        {
            if (_OBTData.UseAMPM)
            {
                StartTime.ClockIdentifier = "12HourClock";
                EndTime.ClockIdentifier = "12HourClock";
            }
            else
            {
                StartTime.ClockIdentifier = "24HourClock";
                EndTime.ClockIdentifier = "24HourClock";
            }
            // The title is the localized day name for the DOW key whose value equals
            // _dayOfTheWeek.
            FlyoutTitle.Text = LocalizationUtils.Culture.DateTimeFormat.GetDayName(_OBTData.DOW.FirstOrDefault(x => x.Value == _dayOfTheWeek).Key);
            StartTime.Header = MessageManager.getMessageCatalogWithDefault("START_TIME", MessageCatalogConstants.MSG_CAT_OFFICEBESTTIMES, "Start Time");
            EndTime.Header = MessageManager.getMessageCatalogWithDefault("END_TIME", MessageCatalogConstants.MSG_CAT_OFFICEBESTTIMES, "End Time");
            AutomationProperties.SetName(saveButton, MessageManager.getMessageCatalogWithDefault("SAVE", MessageCatalogConstants.MSG_CAT_COMMON, "Save"));
            saveButton.Content = MessageManager.getMessageCatalogWithDefault("SAVE", MessageCatalogConstants.MSG_CAT_COMMON, "Save");
            START_END_TIME_ERROR.Text = MessageManager.getMessageCatalogWithDefault("BEST_TIMES_START_END_ERROR", MessageCatalogConstants.MSG_CAT_OFFICEBESTTIMES, "Start time must be earlier than end time");
            BEST_TIMES_MIN_TIME.Text = MessageManager.getMessageCatalogWithDefault("BEST_TIMES_MIN_TIME", MessageCatalogConstants.MSG_CAT_OFFICEBESTTIMES, "Time ranges must be at least 30 minutes long");
            BEST_TIMES_GAP_ERROR.Text = MessageManager.getMessageCatalogWithDefault("BEST_TIMES_GAP_ERROR", MessageCatalogConstants.MSG_CAT_OFFICEBESTTIMES, "Time ranges must be at least 30 minutes apart");
            BEST_TIMES_OTHER.Text = MessageManager.getMessageCatalogWithDefault("BEST_TIMES_OTHER", MessageCatalogConstants.MSG_CAT_OFFICEBESTTIMES, "Other best times on this day");
            // The heading for other ranges is shown only when the day has at least one range; a
            // null collection counts as empty.
            BEST_TIMES_OTHER.Visibility = (_OBTData.WeekdayBestTimeSegments[_dayOfTheWeek]?.Count ?? 0) == 0 ? Visibility.Collapsed : Visibility.Visible;

            START_END_TIME_ERROR.Visibility = Visibility.Collapsed;
            BEST_TIMES_GAP_ERROR.Visibility = Visibility.Collapsed;
            BEST_TIMES_MIN_TIME.Visibility = Visibility.Collapsed;

            if (_OBTData.WeekdayBestTimeSegments[_dayOfTheWeek] == null)
            {
                BEST_TIMES_OTHER.Visibility = Visibility.Collapsed;
            }

            // Binds the same collection instance that saveButton_Click later edits in place.
            OtherBestTimesItemsControl.ItemsSource = _OBTData.WeekdayBestTimeSegments[_dayOfTheWeek];
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears errors from a previous attempt so that only this attempt's failures show.
            START_END_TIME_ERROR.Visibility = Visibility.Collapsed;
            BEST_TIMES_GAP_ERROR.Visibility = Visibility.Collapsed;
            BEST_TIMES_MIN_TIME.Visibility = Visibility.Collapsed;

            bool meetsMinTimeLength = true;
            double startTime = StartTime.Time.TotalMinutes;
            double endTime = EndTime.Time.TotalMinutes;

            // A 00:00 end means the end of the day: 22:00 to 00:00 becomes 1320 to 1440, a
            // duration of 120 instead of a negative one.
            if (endTime == 0) endTime += 1440;

            // An edit with unchanged times closes the flyout without validating or saving.
            if (_editingSegment && startTime == _OBTSegment.StartTime && endTime == _OBTSegment.EndTime)
            {
                _parentFlyout.IsOpen = false;
                return;
            }

            double duration = endTime - startTime;

            // A zero or negative length, e.g. 14:00 to 13:00 (840 to 780), stops here with only
            // the order error shown.
            if (duration <= 0)
            {
                START_END_TIME_ERROR.Visibility = Visibility.Visible;
                return;
            }

            // A range under 30 minutes is not saved, but the gap check still runs, so both errors
            // can show together.
            if (duration < 30)
            {
                BEST_TIMES_MIN_TIME.Visibility = Visibility.Visible;
                meetsMinTimeLength = false;
            }

            // Every other range on the day is checked; the segment being edited is skipped by
            // reference so it cannot conflict with itself.
            foreach (VMOfficeBestTimes.OfficeBestTimeSegment obtSegment in _OBTData.WeekdayBestTimeSegments[_dayOfTheWeek])
            {
                if (obtSegment != _OBTSegment)
                {
                    // A conflict exists if the new start or end falls inside an existing range
                    // widened by 15 minutes on each side, or if the new range encloses it.
                    // Example: with an existing 600–720, a new start of 730 is within 720 + 15, so
                    // the gap error shows and nothing is saved.
                    if (((startTime >= obtSegment.StartTime - 15) && (startTime <= obtSegment.EndTime + 15)) || ((endTime <= obtSegment.EndTime + 15) && (endTime >= obtSegment.StartTime - 15)) || ((startTime <= obtSegment.StartTime) && (endTime >= obtSegment.EndTime)))
                    {
                        BEST_TIMES_GAP_ERROR.Visibility = Visibility.Visible;
                        return;
                    }
                }
            }

            if (meetsMinTimeLength)
            {
                if (_editingSegment)
                {
                    // The old segment is replaced rather than updated, so it is removed before the
                    // new one is added.
                    _OBTData.WeekdayBestTimeSegments[_dayOfTheWeek].Remove(_OBTSegment);
                }

                // The new segment is built from the minute values as strings; its canvas position
                // and length are then computed from its start and end.
                VMOfficeBestTimes.OfficeBestTimeSegment segment = new VMOfficeBestTimes.OfficeBestTimeSegment(new[] { startTime.ToString(), endTime.ToString() }, _OBTData.UseAMPM);
                segment.StartPositionX = _OBTData.segmentStartPositionX(segment.StartTime);
                segment.SegmentLength = _OBTData.calculateSegmentLength(segment.StartTime, segment.EndTime);
                _OBTData.WeekdayBestTimeSegments[_dayOfTheWeek].Add(segment);

                // Sorts by start time, then clears and refills the same collection so its order
                // follows the day while the bound instance stays the same.
                List<VMOfficeBestTimes.OfficeBestTimeSegment> tempSegments = _OBTData.WeekdayBestTimeSegments[_dayOfTheWeek].OrderBy(x => x.StartTime).ToList();
                _OBTData.WeekdayBestTimeSegments[_dayOfTheWeek].Clear();

                foreach (VMOfficeBestTimes.OfficeBestTimeSegment value in tempSegments)
                {
                    _OBTData.WeekdayBestTimeSegments[_dayOfTheWeek].Add(value);
                }
                // Redraw and persist only after the collection is in its final order.
                _OBTData.redrawBestTimesSegmentsToCanvas();
                _OBTData.saveBestTimesFieldToDataBase();

                _parentFlyout.IsOpen = false;
            }
        }
    }
}
