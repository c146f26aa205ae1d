/*
 * Converts "today", or a fixed CompareDay, into inclusive Start/End ranges for relative date
 * filters such as this week, last N months or N years ago. Between and NotBetween then test a
 * nullable date against a range. The file also runs async delegates to completion on the calling
 * thread through a private single-threaded synchronization context with a message loop. It wraps
 * directory creation and listing so that failures are logged instead of thrown, and it holds
 * shared constant strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SeltaVo.ViewModel.GenericFilters
{
    public class RelativeDateUtils
    {
        
        /// <summary>
        /// Never assigned here, so until set it is the enum default, Sunday. Every week-based
        /// method aligns its ranges to this day.
        /// </summary>
        public static DayOfWeek StartOfWeek { get; set; }

        /// <summary>
        /// When set, it replaces the real current date in every calculation. Day-offset methods
        /// keep its time of day, while the month and year methods use only its year and month.
        /// </summary>
        public static DateTime? CompareDay { get; set; }

        public static DateTime TodayDT
        {
            get { return DateTime.Today; }
        }

        /// <summary>
        /// Start is today shifted by daysTotoday, and End is period days later minus one second, so
        /// End is inclusive. For example, Today() gives 00:00:00 to 23:59:59 of the current day.
        /// </summary>
        public static RelativeDate GetRelativeDate(int daysTotoday, int period)
        {
            var today = CompareDay ?? TodayDT;
            return new RelativeDate() { Start = today.AddDays(daysTotoday), End = today.AddDays(daysTotoday + period).AddSeconds(-1) };
        }

        public static RelativeDate Yesterday()
        {
            return GetRelativeDate(-1, 1);
        }

        public static RelativeDate Today()
        {
            return GetRelativeDate(0, 1);
        }
        
        public static RelativeDate Tomorrow()
        {
            return GetRelativeDate(1, 1);
        }

        /// <summary>
        /// The offset is StartOfWeek minus today's weekday, wrapped into -6..0 so it points at the
        /// current week's start. The method steps back 7n more days and spans 7n days. With Monday
        /// as start, today Wednesday and n=1: offset -2, GetRelativeDate(-9, 7) runs from last
        /// week's Monday to its Sunday 23:59:59.
        /// </summary>
        public static RelativeDate LastNWeek(int n = 1)
        {
            var today = CompareDay ?? TodayDT;
            var daysToMonday = (int)StartOfWeek - (int) today.DayOfWeek;
            if( daysToMonday > 0 )
                daysToMonday -= 7;

            return GetRelativeDate(daysToMonday - 7 * n, 7 * n);
        }

        /// <summary>
        /// Uses the same wrapped offset as LastNWeek with no extra shift, so the current week
        /// always contains today.
        /// </summary>
        public static RelativeDate ThisWeek()
        {
            var today = CompareDay ?? TodayDT;
            var daysToSunday = (int)StartOfWeek - (int)today.DayOfWeek;
            if (daysToSunday > 0)
                daysToSunday -= 7;

            return GetRelativeDate(daysToSunday, 7);
        }

        public static RelativeDate NextNWeek(int n = 1)
        {
            var today = CompareDay ?? TodayDT;
            var daysToSunday = (int)StartOfWeek - (int)today.DayOfWeek;
            // After the wrap the offset is between 1 and 7. If today is StartOfWeek the offset is
            // 7, so the range begins at the next week's start.
            if (daysToSunday <= 0)
                daysToSunday += 7;

            return GetRelativeDate(daysToSunday, 7 * n);
        }

        /// <summary>
        /// Ends one second before the current month begins and starts n months earlier. Called in
        /// March with n=2, it covers 1 January through the last second of February.
        /// </summary>
        public static RelativeDate LastNMonth(int n = 1)
        {
            var today = CompareDay ?? TodayDT;
            var monthStart = new DateTime(today.Year, today.Month, 1);
            return new RelativeDate() {Start = monthStart.AddMonths(-1*n), End = monthStart.AddSeconds(-1)};
        }

        /// <summary>
        /// AddMonths(1) from the first day handles months of different lengths. End is the last
        /// second of the month's final day.
        /// </summary>
        public static RelativeDate ThisMonth()
        {
            var today = CompareDay ?? TodayDT;
            return new RelativeDate() {Start = new DateTime(today.Year, today.Month, 1), End = new DateTime(today.Year, today.Month, 1).AddMonths(1).AddSeconds(-1)};
        }
        /// <summary>
        /// Skips the rest of the current month and covers the following n whole months. From March
        /// with n=2, it runs from 1 April to 31 May 23:59:59.
        /// </summary>
        public static RelativeDate NexNMonth(int n = 1)
        {
            var today = CompareDay ?? TodayDT;
            var monthStart = new DateTime(today.Year, today.Month, 1);
            return new RelativeDate() { Start = monthStart.AddMonths(1), End = monthStart.AddMonths(n+1).AddSeconds(-1) };
        }

        /// <summary>
        /// Runs from the start of the day n days back to the end of today. n=1 therefore spans
        /// yesterday and today.
        /// </summary>
        public static RelativeDate LastNDays(int n = 1)
        {
            var today = CompareDay ?? TodayDT;
            return new RelativeDate() { Start = today.AddDays(-n), End = today.AddDays(1).AddSeconds(-1) };
        }

        /// <summary>
        /// Starts at today, or at CompareDay including its time, and ends n+1 days later minus one
        /// second. n=1 covers today and tomorrow.
        /// </summary>
        public static RelativeDate NextNDays(int n = 1)
        {
            var today = CompareDay ?? TodayDT;
            return new RelativeDate() { Start = today, End = today.AddDays(n + 1).AddSeconds(-1) };
        }

        /// <summary>
        /// Start depends on n, but End is always the last second of the previous year. For the
        /// current year Y and n=2, the range is 1 January of Y-2 to 31 December of Y-1.
        /// </summary>
        public static RelativeDate LastNYear(int n = 1)
        {
            var today = CompareDay ?? TodayDT;
            return new RelativeDate() { Start = new DateTime(today.Year - n, 1, 1), End = new DateTime(today.Year - 1, 12, 31, 23, 59, 59) };
        }

        public static RelativeDate ThisYear()
        {
            var today = CompareDay ?? TodayDT;
            return new RelativeDate() { Start = new DateTime(today.Year, 1, 1), End = new DateTime(today.Year, 12, 31, 23, 59, 59) };
        }

        public static RelativeDate NextNYear(int n = 1)
        {
            var today = CompareDay ?? TodayDT;
            return new RelativeDate() { Start = new DateTime(today.Year + 1, 1, 1), End = new DateTime(today.Year + n, 12, 31, 23, 59, 59) };
        }

        /// <summary>
        /// Unlike LastNWeek, this covers just one week: the one that started 7n days before the
        /// current week's start.
        /// </summary>
        public static RelativeDate NWeekAgo(int n = 1)
        {
            var today = CompareDay ?? TodayDT;
            var daysToSunday = (int)StartOfWeek - (int)today.DayOfWeek;
            if (daysToSunday > 0)
                daysToSunday -= 7;

            return GetRelativeDate(daysToSunday - 7 * n, 7);
        }

        /// <summary>
        /// A single calendar month n months back. With n=1 in March, this is all of February.
        /// </summary>
        public static RelativeDate NMonthAgo(int n = 1)
        {
            var today = CompareDay ?? TodayDT;
            var monthStart = new DateTime(today.Year, today.Month, 1);
            return new RelativeDate() { Start = monthStart.AddMonths(-1 * n), End = monthStart.AddMonths(-1 * n + 1).AddSeconds(-1) };
        }

        /// <summary>
        /// A single calendar year, built by shifting the current year's 1 January back n years.
        /// </summary>
        public static RelativeDate NYearAgo(int n = 1)
        {
            var today = CompareDay ?? TodayDT;
            var yearStart = new DateTime(today.Year, 1, 1);
            return new RelativeDate() { Start = yearStart.AddYears(-1 * n), End = yearStart.AddYears(-1 * n + 1).AddSeconds(-1) };
        }

        /// <summary>
        /// A single day n days back, from 00:00:00 to 23:59:59 when the base date is at midnight.
        /// </summary>
        public static RelativeDate NDaysAgo(int n = 1)
        {
            var today = CompareDay ?? TodayDT;
            return new RelativeDate() { Start = today.AddDays(-n), End = today.AddDays(-n + 1).AddSeconds(-1) };
        }

        /// <summary>
        /// Both ends are inclusive, which pairs with the one-second-early End values above. A null
        /// date is never inside a range.
        /// </summary>
        public static bool Between(DateTime? a, RelativeDate b)
        {
            if (a == null)
                return false;
            return a.Value.CompareTo(b.Start) >= 0 && a.Value.CompareTo(b.End) <= 0;
        }

        /// <summary>
        /// For a non-null date this is the exact negation of Between: true when the date is before
        /// Start or after End. A null date counts as outside.
        /// </summary>
        public static bool NotBetween(DateTime? a, RelativeDate b)
        {
            if (a == null)
                return true;
            return a.Value.CompareTo(b.Start) >= 0 ? a.Value.CompareTo(b.End) > 0 : true;
        }
    }

    public class RelativeDate
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
namespace SeltaVo.Utils
{
    public static class AsyncHelpers
    {
        /// <summary>
        /// Installs the exclusive context on the calling thread and posts the delegate to it. It
        /// then pumps the loop until EndMessageLoop's callback runs. Await continuations inside the
        /// task capture this context, so they are queued back and run on this same thread. The
        /// previous context is restored even when the loop throws.
        /// </summary>
        public static void RunSync(Func<Task> task)
        {
            var oldContext = SynchronizationContext.Current;
            var synch = new ExclusiveSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(synch);
            synch.Post(async _ =>
            {
                try
                {
                    await task();
                }
                catch (Exception e)
                {
                    // Records the failure so that BeginMessageLoop, which checks InnerException
                    // after each item it runs, can stop the loop and rethrow it wrapped in an
                    // AggregateException.
                    synch.InnerException = e;
                    throw;
                }
                finally
                {
                    // Runs on both success and failure, so the loop always gets its stop signal
                    // once the task finishes.
                    synch.EndMessageLoop();
                }
            }, null);
            try
            {
                synch.BeginMessageLoop();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(oldContext);
            }
        }

        /// <summary>
        /// Same flow as the non-generic overload. ret is written inside the posted callback before
        /// the loop stops. It is only returned when the loop exits without throwing, so a failed
        /// task never reaches the return.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> task)
        {
            var oldContext = SynchronizationContext.Current;
            var synch = new ExclusiveSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(synch);
            T ret = default(T);
            synch.Post(async _ =>
            {
                try
                {
                    ret = await task();
                }
                catch (Exception e)
                {
                    synch.InnerException = e;
                    throw;
                }
                finally
                {
                    synch.EndMessageLoop();
                }
            }, null);
            try
            {
                synch.BeginMessageLoop();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(oldContext);
            }
            return ret;
        }

        /// <summary>
        /// A queue of callbacks drained by whichever thread calls BeginMessageLoop. Post may be
        /// called from any thread; the lock on _items guards the queue, and the event wakes the
        /// waiting loop.
        /// </summary>
        private class ExclusiveSynchronizationContext : SynchronizationContext
        {
            private bool _done;
            public Exception InnerException { get; set; }
            /// <summary>
            /// An AutoResetEvent keeps its signal if Set happens while the loop is busy. A Post
            /// made between the empty-queue check and WaitOne therefore still wakes the loop right
            /// away.
            /// </summary>
            readonly AutoResetEvent _workItemsWaiting = new AutoResetEvent(false);
            readonly Queue<Tuple<SendOrPostCallback, object>> _items =
                new Queue<Tuple<SendOrPostCallback, object>>();

            public override void Send(SendOrPostCallback d, object state)
            {
                // The loop thread would block on itself, so synchronous dispatch is refused.
                throw new NotSupportedException("We cannot send to our same thread");
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_items)
                {
                    _items.Enqueue(Tuple.Create(d, state));
                }
                _workItemsWaiting.Set();
            }

            public void EndMessageLoop()
            {
                // _done is flipped by a queued callback rather than set directly. Items queued
                // earlier still run first, because the queue is FIFO, and the flag changes on the
                // loop thread.
                Post(_ => _done = true, null);
            }

            public void BeginMessageLoop()
            {
                // One item is dequeued per pass, and it runs outside the lock. A callback that
                // posts new work cannot deadlock on _items.
                while (!_done)
                {
                    Tuple<SendOrPostCallback, object> task = null;
                    lock (_items)
                    {
                        if (_items.Count > 0)
                        {
                            task = _items.Dequeue();
                        }
                    }
                    if (task != null)
                    {
                        task.Item1(task.Item2);
                        if (InnerException != null) 
                        {
                            throw new AggregateException("AsyncHelpers.Run method threw an exception.", InnerException);
                        }
                    }
                    else
                    {
                        _workItemsWaiting.WaitOne();
                    }
                }
            }

            /// <summary>
            /// Returning this rather than a new instance keeps every captured copy posting into the
            /// same queue that the loop drains.
            /// </summary>
            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    public sealed class DirectoryHelpers
    {
        public static DirectoryInfo CreateDirectory(string folder, string subfolder)
        {
            return CreateDirectory(Path.Combine(folder, subfolder));
        }

        /// <summary>
        /// Returns the existing directory or creates it, including missing parents. On any
        /// exception it logs and returns null, so callers must check for null.
        /// </summary>
        public static DirectoryInfo CreateDirectory(string folder)
        {
            try
            {
                if (System.IO.Directory.Exists(folder))
                    return new DirectoryInfo(folder);
                else
                    return System.IO.Directory.CreateDirectory(folder);
            }
            catch (Exception e)
            {
                Service.Logger.WriteException("CreateDirectory " + folder, e);
                return null;
            }
        }

        /// <summary>
        /// Collects only bare directory names, not full paths. With AllDirectories, equal names
        /// under different parents collapse into one entry of the set. On failure, the names
        /// gathered before the error are returned.
        /// </summary>
        public static HashSet<string> GetSubFolderNamesQuick(string folder, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            var fileNames = new HashSet<string>();
            try
            {
                DirectoryInfo di = new DirectoryInfo(folder);

                foreach (var d in di.EnumerateDirectories(searchPattern, searchOption))
                {
                    fileNames.Add(d.Name);
                }
                return fileNames;
            }
            catch (Exception e)
            {
                Service.Logger.WriteException("GetSubFolderNamesQuick", e);
            }

            return fileNames;
        }
        
        /// <summary>
        /// Looks at the folder's top level only and returns full paths. string.StartsWith(string)
        /// compares using the current culture. On failure, whatever was gathered before the error
        /// is returned, which may be an empty list.
        /// </summary>
        public static List<string> GetFilesStartWith(string folder, string startWith)
        {
            var fileNames = new List<string>();
            try
            {
                DirectoryInfo di = new DirectoryInfo(folder);

                foreach (var f in di.GetFiles())
                {
                    if (f.Name.StartsWith(startWith))
                        fileNames.Add(f.FullName);
                }
                return fileNames;
            }
            catch (Exception e)
            {
                Service.Logger.WriteException("GetFilesStartWith", e);
            }

            return fileNames;
        }
    }
}
namespace SeltaVo
{
    public static class AppConst
    {
        /// <summary>
        /// Values declared const are copied into referencing code at compile time. Assemblies that
        /// use them must be rebuilt after a change, unlike static fields such as VERSION_NUMBER,
        /// which are read at run time.
        /// </summary>
        public const string WMVERSION_KEY = "WinCRMVersion";
        public static string VERSION_NUMBER = "231.1.100";
        public const string SYNC_DEVICE = "winmodern__v";
        public const string TRAN_DEVICE = "winmodern__v";
        /// <summary>
        /// Format strings: {0} takes a base address and {1}, where present, the second argument.
        /// </summary>
        public const string GETLICENSE_REQUEST = "{0}/api/v1/network/license/{1}";
        public const string WHITELIST_USER_COUNTRY = "{0}/api/v1/network/geolocationCountries";
        public const int DB_VERSION = 1;
        public const string LOGON_URL_FILE_NAME = "logonurl.txt";
        public const string DB_NAME = "VodDB.db3";
        public const string ANALYTICS_DB_NAME = "vInsights.db3";
        public const string NITRO_DB_NAME = "nitro.db3";
        public const string SYSTEM_MAINTENANCE = "ISSYSTEMMAINTENANCE=TRUE";
        public const string RESPONSE_ERROR = "RESPONSE_ERROR";
        /// <summary>
        /// Each of these fragments starts with '&amp;', so it must be appended to a URL that
        /// already has a query string.
        /// </summary>
        public const string OBJ_TYPE_ANALYTIC = "&oType=tbref2&NODATA=true&NOMETA=true&NODEL=true&ANALYTIC=true&bd=true";
        public const string OBJ_TYPE_LOADVTRANS = "&oType=vtransupload";
        public const string OBJ_TYPE_NITRO_DATA = "&oType=tbref2&NODATA=false&NOMETA=true&NODEL=true&DEVICE=winmodern__v&VDS=true&bd=true";
        public const string OBJ_TYPE_NITRO_METADATA = "&oType=tbref2&NODATA=true&NOMETA=false&NODEL=true&DEVICE=winmodern__v&VDS=true&bd=true";
        public const string TRANS_REPONSE_FILE_NAME2 = "TransMetadataResponse.txt";
        public const string UNAVAILABLE = "Unavailable";
        /// <summary>
        /// Matches a single character in the Hangul Jamo block, in the span from Hiragana through
        /// the Hangul syllables, or in the listed compatibility ideographs. One compiled instance
        /// is shared through the static property.
        /// </summary>
        public static System.Text.RegularExpressions.Regex CjkRegex { get; } = new System.Text.RegularExpressions.Regex("[\\u1100-\\u11ff\\u3040-\\ud7ff\\uf900-\\ufa2d]", System.Text.RegularExpressions.RegexOptions.Compiled);

        public const bool IsTortenexInternalBuild = false;

        public const string SF_ACCOUNT_OBJ = "account__v";
        public const string SF_CHILDACCOUNT_OBJ = "child_account__v";
        public const string SF_TSF_OBJ = "tsf__v";
        public const string SF_TSF_ALIAS = "tsf__vr";
        public const string MOBILE_ID_FLD = "mobile_id__v";
        public const string SF_FORMATTEDNAME_FLD = "formatted_name__v";
        public const string SF_PRIMARYPARENT_FLD = "primary_parent__v";
        public const string SF_PARENTACCOUNT_FLD = "parent_account__v";
        public const string SF_CHILDACCOUNT_FLD = "child_account__v";
        public const string SF_PRIMARY_FLD = "primary__v";
        public const string SF_CHILDIDENTIFIER_FLD = "child_account_identifier__v";
        public const string SF_CHILDAFFILIATIONCOUNT_FLD = "child_affiliation_count__v";
        public const string SF_CHILDNAME_FLD = "child_name__v";
        public const string SF_CHILDRECORDTYPE_FLD = "child_record_type__v";
        public const string SF_CHILD_FURIGANA_FLD = "child_furigana__v";
        public const string SF_PARENTIDENTIFIER_FLD = "parent_account_identifier__v";
        public const string SF_PARENTAFFILIATIONCOUNT_FLD = "parent_affiliation_count__v";
        public const string SF_PARENTNAME_FLD = "parent_name__v";
        public const string SF_PARENTRECORDTYPE_FLD = "parent_record_type__v";
        public const string SF_PARENTCHILDNAME_FLD = "parent_child_name__v";
        public const string SF_PREFERREDACCOUNT_FLD = "preferred_account__v";
        public const string SF_TSF_TERRITORYNAME_FLD = "territory_name__v";
    }
}
namespace SeltaVo.Utils
{
    /// <summary>
    /// Returns fixed strings through the interface. The DOT variant is the home value followed by a
    /// period.
    /// </summary>
    public class CRMUserContentConstants : IUserContentConstants
    {
        public string VMOBILE_IMAGE_HOME
        {
            get { return "vmobile-image-home"; }
        }

        public string VMOBILE_IMAGE_HOME_DOT
        {
            get { return "vmobile-image-home."; }
        }
    }
}
