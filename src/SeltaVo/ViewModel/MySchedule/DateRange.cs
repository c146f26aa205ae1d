/*
 * An inclusive range of days whose constructor rejects an end before the start. Days counts both
 * ends, so a range from a day to two days later gives 3, and Dates lists those same days starting
 * at Start.
 */
using System; 
using System.Collections.Generic;
using System.Linq;

namespace SeltaVo.ViewModel.MySchedule
{
    public struct DateRange
    {
        public DateRange(DateTime startDate, DateTime endDate)
        : this()
        {
            Start = startDate;
            End = endDate;

            if (End < Start)
                throw new ArgumentException("endDate must be greater than or equal to startDate");
        }
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }
         
        public IList<DateTime> Dates
        {
            get
            {
                var startDate = this.Start;
                return Enumerable.Range(0, this.Days)
                                 .Select(offset => startDate.AddDays(offset))
                                 .ToList();
            }
        }

        public int Days
        {
            // TimeSpan.Days drops partial days, so the time of day on Start and End can change the
            // count.
            get { return (End - Start).Days + 1; }
        }

        public bool IsValid
        {
            get
            {
                // A default-constructed DateRange has MinValue in both fields, so it reports
                // invalid.
                return (Start != DateTime.MinValue && End != DateTime.MinValue);
            }
        }
    }
}
