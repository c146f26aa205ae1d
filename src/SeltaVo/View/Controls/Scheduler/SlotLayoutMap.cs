/*
 * Lays out timed calendar items side by side within a day. Each item takes the first column (cell)
 * that is free across every time slot it spans, and its width and left offset follow from how
 * crowded those slots are. The constructor drops all-day items and fills the slot-by-cell grid in
 * enumeration order, so earlier items get lower columns. The public methods then read the finished
 * grid and the id-to-column map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public class SlotLayoutMap
    {
        /// <summary>
        /// Column chosen for each placed item, keyed by UniqueItemId. Items that found no free
        /// column are absent.
        /// </summary>
        private Dictionary<string, int> _idToCell = new Dictionary<string, int>();
        private int _maxCellsPerSlot;
        private int _maxSlotsPerDay;
        private double _fullCellWidth;
        private List<VMCalendarItem> _data;
        private int _maxEventsToShowPerSlot;

        /// <summary>
        /// Grid indexed [slot, cell]. Each entry holds the UniqueItemId of the item occupying it,
        /// or an empty string when the cell is free.
        /// </summary>
        private string[,] _slotFilled;

        public SlotLayoutMap(int maxSlots, int maxCells, double fullCellWidth, IEnumerable<VMCalendarItem> data, int maxEventsToShowPerSlot)
        {
            _data = AllDayItemNotAllowed(data);
            // With no timed items, the grid is never allocated and every size field stays zero.
            if (_data.Count > 0)
            {
                _fullCellWidth = fullCellWidth;
                _maxCellsPerSlot = maxCells;
                _maxSlotsPerDay = maxSlots;
                _maxEventsToShowPerSlot = maxEventsToShowPerSlot;
                ResetLayout();
                BuildLayOut();
            }
        }

        private List<VMCalendarItem> AllDayItemNotAllowed(IEnumerable<VMCalendarItem> data)
        {
            if (data == null) return new List<VMCalendarItem>();
            return data.Where(x => x.AllDay == false).ToList();
        }

        private void ResetLayout()
        {
            _slotFilled = new string[_maxSlotsPerDay, _maxCellsPerSlot];
            for (int i = 0; i < _maxSlotsPerDay; i++)
            {
                for (int j = 0; j < _maxCellsPerSlot; j++)
                {
                    _slotFilled[i, j] = String.Empty;
                }
            }
        }

        private void BuildLayOut()
        {
            foreach (var item in _data)
            {
                // Runs before FindFirstAvailableCell, whose range check reads the item's
                // TimeSlotBegin and TimeSlotEnd.
                item.InitializeTimeDuration();
                var cellFound = FindFirstAvailableCell(item);
                // A negative result means the item is out of range or no column is free across its
                // whole span; such an item is left unplaced.
                if (cellFound >= 0)
                {
                    _idToCell[item.UniqueItemId] = cellFound;
                    var start = GetTimeSlotBeginning(item);
                    var end = GetTimeSlotEnding(item);

                    for (int j = start; j <= end; j++)
                    {
                        _slotFilled[j, cellFound] = item.UniqueItemId;
                    }
                }
            }
        }

        /// <summary>
        /// First-fit search: scans columns left to right and returns the first one that is empty
        /// for every slot from the rounded start to the rounded end, or -1.
        /// </summary>
        private int FindFirstAvailableCell(VMCalendarItem item)
        {
            if (!IsValidRange(item)) return -1;

            for (int j = 0; j < _maxCellsPerSlot; j++)
            {
                bool isAvailable = true;
                var start = GetTimeSlotBeginning(item);
                var end = GetTimeSlotEnding(item);

                for (int i = start; i <= end; i++)
                {
                    if (!String.IsNullOrEmpty(_slotFilled[i, j]))
                    {
                        isAvailable = false;
                        break;
                    }
                }

                if (isAvailable) return j;
            }

            return -1;
        }

        public bool SameAs(SlotLayoutMap layoutMapping)
        {
            // Equal counts, plus no pair in the other map that is missing here, means both maps
            // give every item the same column.
            return layoutMapping._idToCell.Count == _idToCell.Count && !layoutMapping._idToCell.Except(_idToCell).Any();
        }

        public bool IsItemInMapping(VMCalendarItem item)
        {
            return IsValidRange(item) && _idToCell.ContainsKey(item.UniqueItemId);
        }

        public double GetCellWidth(VMCalendarItem item)
        {
            if (!IsValidRange(item)) return _fullCellWidth;
            int divisor = CalculateDivisor(item);
            // Example: fullCellWidth 300 with the busiest spanned slot holding 3 items gives 100;
            // with maxEventsToShowPerSlot 2 the divisor is capped and the width is 150.
            if (divisor >= _maxEventsToShowPerSlot) divisor = _maxEventsToShowPerSlot;
            return _fullCellWidth / divisor;
        }

        public double GetCellLeft(VMCalendarItem item)
        {
            // Unplaced or out-of-range items sit at the left edge.
            if (!IsItemInMapping(item)) return 0.0;
            int cellIndex = _idToCell[item.UniqueItemId];
            return GetCellWidth(item) * cellIndex;
        }

        /// <summary>
        /// Counts the distinct item ids in each slot the item spans, itself included, and returns
        /// the largest count, never less than 1. Unplaced items get 1.
        /// </summary>
        private int CalculateDivisor(VMCalendarItem item)
        {
            int maxNumberOfItems = 1;

            if (!IsItemInMapping(item))
                return maxNumberOfItems;

            var start = GetTimeSlotBeginning(item);
            var end = GetTimeSlotEnding(item);

            var slotOccupied = new Dictionary<int, HashSet<string>>();
            for (int i = start; i <= end; i++)
            {
                slotOccupied.Add(i, FindOccupiedItemsInSameSlot(i));
            }

            var newMaxNumberOfItems = (slotOccupied.Count > 0) ? slotOccupied.Values.Max(x => x.Count) : 0;
            if (maxNumberOfItems < newMaxNumberOfItems)
                maxNumberOfItems = newMaxNumberOfItems;

            if (maxNumberOfItems <= 0) return 1;

            return maxNumberOfItems;
        }

        /// <summary>
        /// Rounds the start minute down to :00 or :30, then adds 15 minutes before the slot lookup;
        /// 9:40 becomes 9:45, and both 9:10 and 9:00 become 9:15.
        /// </summary>
        private int GetTimeSlotBeginning(VMCalendarItem item)
        {
            var tempStartTime = item.StartTime;

            if (item.StartTime.Minute > 0 && item.StartTime.Minute < 30)
            {
                tempStartTime = item.StartTime.AddMinutes(-1 * item.StartTime.Minute);
            }
            else if (item.StartTime.Minute >= 30)
            {
                tempStartTime = item.StartTime.AddMinutes(-1 * (item.StartTime.Minute - 30));
            }

            tempStartTime = tempStartTime.AddMinutes(15);

            return VMCalendarItem.GetTimeSlot(tempStartTime);
        }

        /// <summary>
        /// Moves the end minute to :29 for minutes 1 to 30 and to :59 for minutes 31 to 59; 10:15
        /// and 10:30 become 10:29, 10:45 becomes 10:59, and :00 is kept.
        /// </summary>
        private int GetTimeSlotEnding(VMCalendarItem item)
        {
            var tempEndTime = item.EndTime;

            if (tempEndTime.Minute > 0 && tempEndTime.Minute <= 30)
            {
                tempEndTime = tempEndTime.AddMinutes(29 - tempEndTime.Minute);
            }
            else if (tempEndTime.Minute > 30 && tempEndTime.Minute <= 59)
            {
                tempEndTime = tempEndTime.AddMinutes(59 - tempEndTime.Minute);
            }

            return VMCalendarItem.GetTimeSlot(tempEndTime);
        }

        private HashSet<string> FindOccupiedItemsInSameSlot(int slot)
        {
            HashSet<string> found = new HashSet<string>();
            for (int i = 0; i < _maxCellsPerSlot; i++)
            {
                if (!String.IsNullOrEmpty(_slotFilled[slot, i]))
                {
                    found.Add(_slotFilled[slot, i]);
                }
            }
            return found;
        }

        private bool IsValidRange(VMCalendarItem item)
        {
            return item is not null && item.TimeSlotBegin >= 0 && item.TimeSlotEnd < _maxSlotsPerDay;
        }
    }
}
