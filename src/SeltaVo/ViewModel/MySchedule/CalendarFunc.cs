/*
 * Calendar helpers for the schedule. AddWorkDays moves a date forward by a count of days and can
 * skip locale weekends. Call_Data_Id_Prefix reads a three-character id prefix from the call2__v
 * table on first use and keeps it in a static field for all later reads.
 */
using SQLite;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.ResX;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.MySchedule
{
    class CalendarFunc
    {
        /// <summary>
        /// Null until Call_Data_Id_Prefix is first read; after that it holds the cached prefix for
        /// the rest of the process.
        /// </summary>
        static private string _Call_Data_Id_Prefix = null;
        public static DateTime AddWorkDays(DateTime date, int add_days)
        {
            var date_is_weekend = LocalizationUtils.LocaleIsWeekend(date);
            var EXCLUDE_WEEKENDS_FOR_TOT = SchedulerInfo.EXCLUDE_WEEKENDS_FOR_TOT;
            // The start date counts as day one, so one is taken off at once, except for a weekend
            // start with exclusion on and more than one day to add. Example with a Saturday–Sunday
            // weekend and exclusion on: Monday plus 3 gives Wednesday, Saturday plus 1 gives
            // Saturday, and Saturday plus 2 gives Tuesday.
            if ( (EXCLUDE_WEEKENDS_FOR_TOT && date_is_weekend && add_days==1) || !EXCLUDE_WEEKENDS_FOR_TOT || !date_is_weekend )
            {
                // forces minus 1
                add_days--;
            }
            while (add_days > 0)
            {
                date = date.AddDays(1);
                // Only non-weekend days use up the count, or every day when exclusion is off. A
                // count of zero or less leaves the date unchanged.
                if (!EXCLUDE_WEEKENDS_FOR_TOT || !LocalizationUtils.LocaleIsWeekend(date))
                {
                    add_days--;
                }
            }
            return date;
        }

        static private String getCallDataIdPrefix()
        {
            string res = "a04";
            var conn = DbFunc.NewPooledConn;
            // The pooled connection is locked for the whole query, and query errors are swallowed
            // so the default literal can still be returned.
            using (conn.Lock())
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT id FROM call2__v";
                SQLiteDataReader rs = null;
                try
                {
                    rs = cmd.ExecuteReader();
                    while (rs.Read())
                    {
                        res = rs.VGetString(0);
                        // The first id with 18 characters supplies the prefix from its first three
                        // characters.
                        if (res.Length == 18)
                        {
                            res = res.Substring(0, 3);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (rs != null) { rs.Close(); rs.Dispose(); }
                }
                cmd.Dispose();
            }
            return res;
        }

        public static String Call_Data_Id_Prefix
        {
            get
            {
                if (_Call_Data_Id_Prefix == null)
                {
                    _Call_Data_Id_Prefix = getCallDataIdPrefix();
                }
                return _Call_Data_Id_Prefix;
            }
        }

        public static string GetStringOrEmpty(object objVal)
        {
            if (objVal == null)
            {
                return "";
            }
            else
            {
                return objVal.ToString();
            }
        }
    }
}
