/*
 * Builds the activity log view. InitializeAsync reads the last lines of the activity file through
 * ReadLastNLinesFromFileAsync while holding ActivityLog's file lock. It splits each line on
 * ActivityLog.Delimiter, turns the millisecond timestamp into a local time string and fills
 * Activities newest first. sort never changes Activities; it returns a new ordered collection for
 * the chosen column. Activity is the row type, carrying the display time plus the raw timestamp
 * string used for ordering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.Localization;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.SettingsPane
{
    public class VMActivityLogPage
    {
        private const int NUMBER_OF_LINES_TO_DISPLAY = 10;


        public string LABEL_TIME => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_TIME, MessageCatalogConstants.MSG_CAT_TABLET, "Time");
        public string LABEL_PROCESS => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_PROCESS, MessageCatalogConstants.MSG_CAT_TABLET, "Process");
        public string LABEL_DESCRIPTION => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_DESCRIPTION, MessageCatalogConstants.MSG_CAT_TABLET, "Description");
        /// <summary>
        /// Filled only by InitializeAsync, which appends without clearing, so a second call adds
        /// the same rows again.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Activity> Activities { get; private set; } = [];


        //default constructor
        public VMActivityLogPage()
        {

        }

        public async Task InitializeAsync()
        {
            string? file = ActivityLog.GetActivityFile();
            if (!string.IsNullOrEmpty(file))
            {
                // Lines come back newest first and still carry their trailing newline character.
                var lastLines = await ReadLastNLinesFromFileAsync(file, NUMBER_OF_LINES_TO_DISPLAY);

                try
                {
                    string tstamp;
                    string time;
                    string process;
                    string description;
                    var tolist = new List<Activity>();
                    foreach (string line in lastLines)
                    {
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            var tolineparts = line.Split(ActivityLog.Delimiter, StringSplitOptions.None);
                            // Lines with fewer fields than LOG_FIELDS_TOTAL are skipped silently,
                            // and extra fields are ignored.
                            if (tolineparts.Length >= (int)ActivityFieldLayout.LOG_FIELDS_TOTAL)
                            {
                                var startdatet = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                                tstamp = tolineparts[(int)ActivityFieldLayout.LOG_TIME_STAMP];
                                // The timestamp is milliseconds since the Unix epoch, so "90000"
                                // becomes 90 seconds after it. The DateTime has unspecified kind,
                                // which ToLocalTime treats as UTC before converting.
                                DateTime dateTime = startdatet.AddSeconds(Convert.ToDouble(tstamp) / 1000.0);
                                dateTime = dateTime.ToLocalTime();
                                time = dateTime.ToString("g", LocalizationUtils.Culture);
                                process = tolineparts[(int)ActivityFieldLayout.LOG_PARENT_ACTIVITY_ID];
                                description = tolineparts[(int)ActivityFieldLayout.LOG_ACTIVITY];
                                tolist.Add(new Activity(time, process, description, tstamp));
                            }
                        }

                    }

                    // Compares the timestamp strings as text, which agrees with numeric order when
                    // they have the same number of digits.
                    foreach (var vv in tolist.OrderByDescending(x => x.TimeStamp))
                    {
                        Activities.Add(vv);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException("VMActivityLogPage::InitializeAsync", ex);
                }
            }

        }

        /// <summary>
        /// Scans the file backwards one byte at a time, recording each newline's distance from the
        /// end in newlinepos. It then reads the byte ranges between consecutive entries and returns
        /// the blocks newest first, each including its own newline. For "ab\ncd\n", the newlines
        /// sit at distances 1 and 4 and the end marker is 7, giving blocks "cd\n" and "ab\n"; the
        /// empty first block is skipped. A trailing newline counts toward numberOfLines, so such a
        /// file yields at most numberOfLines minus one blocks. On any exception, the blocks read so
        /// far are returned.
        /// </summary>
        public static async Task<List<string>> ReadLastNLinesFromFileAsync(string file, int numberOfLines)
        {
            var result = new List<string>();
            try
            {
                // ActivityLog_FileLock is held for the whole scan and read-back.
                using (await ActivityLog.ActivityLog_FileLock.LockAsync())
                using (var stream = System.IO.File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    var newlinepos = new List<long>();
                    int numberReadNewLines = 0;
                    long streamstart = stream.Length;
                    // The leading 1 marks the end of the file. The block from distance 1 to the
                    // first newline's distance covers the last line, including its final byte.
                    newlinepos.Add(1);
                    long i = 1; // Ending \n is not taken into account, even if exists
                    for (i = 1; i < streamstart; ++i)
                    {
                        var myBytes = new byte[1];
                        stream.Seek(-i, System.IO.SeekOrigin.End);
                        stream.Read(myBytes, 0, myBytes.Length);

                        if (System.Text.Encoding.ASCII.GetString(myBytes) == "\n")
                        {
                            ++numberReadNewLines;
                            newlinepos.Add(i);
                        }
                        if (numberReadNewLines >= numberOfLines)
                            break;
                    }
                    // When the start is reached without enough newlines, streamstart+1 is added so
                    // the last block reaches byte 0 and the oldest line is included. The loop
                    // itself never inspects byte 0.
                    if (i == streamstart)
                        newlinepos.Add(i + 1);

                    for (int j = 0; j < newlinepos.Count - 1; ++j)
                    {
                        long blocksize = newlinepos[j + 1] - newlinepos[j];
                        if (blocksize > 0)
                        {
                            var myBytes = new byte[blocksize];
                            stream.Seek(-(newlinepos[j + 1] - 1), System.IO.SeekOrigin.End);
                            stream.Read(myBytes, 0, myBytes.Length);
                            // Bytes are decoded as UTF-8. Splitting on the 0x0A byte cannot cut a
                            // multi-byte UTF-8 character, since those bytes are never 0x0A.
                            result.Add(System.Text.Encoding.UTF8.GetString(myBytes));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("VMActivityLogPage::ReadLastNLinesFromFileAsync", ex);
            }
            return result;
        }

        /// <summary>
        /// Unknown column names sort by Description, and "Time" orders by the TimeStamp string
        /// rather than the formatted Time text. Descending is the ascending result reversed, so
        /// ties also appear in reversed order.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Activity> sort(bool isAscend, string column)
        {
            var orders =
                column switch
                {
                    "Time" => this.Activities.OrderBy(activity => activity.TimeStamp),
                    "Process" => this.Activities.OrderBy(activity => activity.Process),
                    "Description" => this.Activities.OrderBy(activity => activity.Description),
                    _ => this.Activities.OrderBy(activity => activity.Description),
                };

            var newCollection = new System.Collections.ObjectModel.ObservableCollection<Activity>(orders);
            if (!isAscend)
            {
                newCollection = new System.Collections.ObjectModel.ObservableCollection<Activity>(newCollection.Reverse());
            }
            return newCollection;
        }
    }

    /// <summary>
    /// Row shown in the activity log. The setters raise PropertyChanged on every assignment, while
    /// the constructor sets the fields without notifying.
    /// </summary>
    public class Activity : INotifyPropertyChanged
    {
        private string _time;

        public string Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Time)));
            }
        }
        private string _process;

        public string Process
        {
            get
            {
                return _process;
            }
            set
            {
                _process = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Process)));
            }
        }
        private string _description;

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        private string _timeStamp;
        public string TimeStamp
        {
            get
            {
                return _timeStamp;
            }
            set
            {
                _timeStamp = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TimeStamp)));
            }
        }

        public Activity(string time, string process, string description, string timeStamp)
        {
            _time = time;
            _process = process;
            _description = description;
            _timeStamp = timeStamp;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

    }
}
