/*
 * Counts the current user's calls that have an empty parent call, per half-hour slot, over a run
 * of consecutive days, reading them from the local SQLite database. The constructor allocates one
 * MCallCalendarDay per day, each holding 48 CalenderSlot counters, and then runs init. init
 * queries each day in turn and increments the slot that matches each call's time. Days, StartDay
 * and Duration expose the result as plain fields; changing them runs no new query.
 */
using System;
using System.Diagnostics;
using SQLite;
using CommonServiceLocator;

using Tortenex.CrmDesktop.Common.Interfaces.Core;

using SeltaVo.Localization;
using SeltaVo.Service;

namespace SeltaVo.Model
{
    public class MCallCalendar 
    {
        private MCallCalendarDay[] _days;
        private DateTime _startDay;

        private int _duration;
        /// <summary>
        /// Resolved from the service locator in the field initialiser, so the locator must be set
        /// up before any MCallCalendar is constructed, including through the private constructor.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Leaves _days null and runs no query; only the public constructor fills the calendar.
        /// </summary>
        private MCallCalendar()
        {
        }
    
        public MCallCalendar(DateTime day, int duration)
        {
            _startDay = day;
            _duration = duration;

            // A zero duration gives an empty array and no queries; a negative one makes the array
            // allocation throw.
            _days = new MCallCalendarDay[duration];

            for (int i = 0; i < duration; i++)
            {
                _days[i] = new MCallCalendarDay();
            }
            // Must run after every day object exists, because init increments counters inside each
            // day's slots.
            init();
        }

        private void init()
        {
            DateTime playingDay = _startDay;
            IDbConnectionProvider connectionProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
            SQLiteConnection conn = connectionProvider.SqliteConn;

            SQLiteCommand cmd = conn.CreateCommand();

            // One query per day: the same command object is reused with its text replaced on each
            // pass, and playingDay advances by one day at the end of each pass, whether or not the
            // query failed.
            foreach (MCallCalendarDay calday in _days)
            {
                // get array of scheduled calls for the day
                cmd.CommandText = "Select id, call_date__v, call_datetime__v from call2__v where created_by__v="
                    + "'" + _metadataProvider.GetUserInfo()?.userId?.Replace("'", "''") + "'"
                    + " AND call_date__v="
                    + "'" + playingDay.ToString(LocalizationUtils.DBDATEFORMAT) + "'" 
                    + " and parent_call__v" + "=''";
                SQLiteDataReader reader = null;
                Logger.Debug("SQL", cmd.CommandText);

                try
                {
                    reader = cmd.ExecuteReader(false);

                    int i_id = reader.GetOrdinal("id");
                    int i_callDate = reader.GetOrdinal("call_date__v");
                    int i_callDateTime = reader.GetOrdinal("call_datetime__v");

                    while (reader.Read())
                    {
                        string id = reader.VGetString(i_id);
                        string date = reader.VGetString(i_callDate);
                        string dateTime = reader.VGetString(i_callDateTime);

                        if (!string.IsNullOrEmpty(dateTime))
                        {
                            // get bucket index of the scheduled call
                            DateTime? dtTime = LocalizationUtils.getDateFromDB(dateTime);
                            DateTime theTime = (DateTime)dtTime;

                            int bucketNo = theTime.Hour;
                            int mins = theTime.Minute;

                            // Two slots per hour: for example, 14:45 gives 14 * 2 + 1 = 29, and
                            // 09:10 gives 18.
                            int index = bucketNo * 2;
                            if (mins >= 30)
                            {
                                index += 1;
                            }

                            calday.Slots[index].incrementCalls();
                        }
                        else
                        {
                            calday.Slots[16].incrementCalls();
                        }
                    }
                } /* try */
                catch (Exception exc)
                {
                    // A failing day is logged and the loop moves on; that day's slots keep the
                    // counts made before the failure.
                    Logger.WriteException("CallCalendar.init", exc);
                }
                finally
                {
                    // Runs on both success and failure, so each day's reader is closed before the
                    // command text is replaced for the next day.
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                }
                playingDay = playingDay.AddDays(1);
            }
            cmd.Dispose();
        }

        public MCallCalendarDay[] Days
        {
            get { return _days; }
            // Setters here only store values; replacing Days, StartDay or Duration does not
            // re-read the database or update the other two.
            set { _days = value; }
        }

        public DateTime StartDay 
        {
            get { return _startDay; }
            set { _startDay = value; }
        }

        public int Duration 
        {
            get { return _duration; }
            set { _duration = value; }
        }
    }

    /// <summary>
    /// A class representing a days worth calendered call schedule
    /// </summary>
    public class MCallCalendarDay 
    {
        /// <summary>
        /// Indexes computed in MCallCalendar.init run from 0 for 00:00 to 47 for 23:30, which fits
        /// this size.
        /// </summary>
        static int numBuckets = 48; //Bucket for every half hour of the day

        /// <summary>
        /// Every slot is created in the constructor, so Slots never holds a null entry.
        /// </summary>
        CalenderSlot[] slots = new CalenderSlot[numBuckets];

        public MCallCalendarDay()
        {
            for (int i = 0; i < numBuckets; i++)
            {
                slots[i] = new CalenderSlot();
            }
        }

        // 
        // Array of buckets containing no. of scheduled call for each time slot
        //
        public CalenderSlot[] Slots
        {
            get { return slots; }
        }
    }

    /// <summary>
    /// An Entry in the calendar.
    /// </summary>
   public class CalenderSlot
   {
        int numberOfCalls;

        public int NumberOfCalls
        {
            get { return numberOfCalls; }
            set { this.numberOfCalls = value; }
        }

        /// <summary>
        /// Adds one and returns the new count; a fresh slot starts at zero, so its first increment
        /// returns 1.
        /// </summary>
        public int incrementCalls()
        {
            this.numberOfCalls = this.numberOfCalls + 1;
            return this.numberOfCalls;
        }

    }
}
