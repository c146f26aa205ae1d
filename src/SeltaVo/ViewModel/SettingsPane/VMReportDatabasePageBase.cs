/*
 * Shows a SQLite database's tables with row counts, its size, its last sync time and a health
 * status in the settings pane, and lets the user re-sort the table list or request a refresh sync.
 * Subclasses choose the database through GetDatabaseName and GetNewDatabaseConnection, decide
 * which tables appear through InitTableValidationRule, and supply the last sync timestamp. The
 * constructor starts InitTables, which fills Tables and sets DbHealthStatus; LastSync and DBSize
 * are computed on their first read. Each of these paths first checks that the database file exists
 * and otherwise leaves its values empty.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.View.Controls;
using static SeltaVo.Service.Logger;

namespace SeltaVo.ViewModel.SettingsPane
{
    /// <summary>
    /// Each subclass targets one database file and can override GetSyncCommand to change what a
    /// refresh runs.
    /// </summary>
    public abstract class VMReportDatabasePageBase : TortenexObservableObject
    {
        // Database health statuses
        private HealthStatus _dbHealthStatus = HealthStatus.No_Tables;

        // Unicode characters for sorting indicators
        private const string SORT_ASC_INDICATOR = "▼";
        private const string SORT_DEC_INDICATOR = "▲";

        // Backing variables for bindings
        private ObservableCollection<TableInfo> _tables;
        /// <summary>
        /// Null in _lastSync and _dbSize means not yet computed; an empty label field means its
        /// catalog text has not been loaded yet.
        /// </summary>
        private string _lastSyncLabel;
        private string _numberTablesLabel;
        private string _dbSizeLabel;
        private string _healthLabel;
        private string _refreshButtonLabel;
        private string _objectNameHeaderLabel;
        private string _recordCountHeaderLabel;
        private string _lastSync;
        private string _dbSize;
        private string _objectNameSorterText;
        private string _recordCountSorterText;


        /// <summary>
        /// Constructor
        /// </summary>
        protected VMReportDatabasePageBase()
        {
            // InitTables is async void, so the constructor returns before the table list is
            // filled; bindings catch up through the change notifications raised at the end of
            // InitTables.
            InitTables();
        }

        /// <summary>
        /// Get the sync command to be used for the refresh
        /// </summary>
        /// <returns>The command to issue for a refresh</returns>
        protected virtual SyncCommand GetSyncCommand()
        {
            // The default is a full refresh; RefreshDb passes whatever this returns to the sync
            // window.
            return SyncCommand.FullRefresh;
        }

        public ObservableCollection<TableInfo> Tables
        {
            get
            {
                if (_tables == null)
                {
                    // Created through the setter, so a PropertyChanged for Tables is raised the
                    // first time the list is read.
                    Tables = new ObservableCollection<TableInfo>();
                }
                return _tables;
            }
            set
            {
                _tables = value;
                RaisePropertyChanged("Tables");
            }
        }

        public string LastSyncLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_lastSyncLabel))
                {
                    // Each label is fetched lazily from the message catalog with a fallback text,
                    // and it is looked up again on any read while the stored value is empty.
                    LastSyncLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_LAST_SYNC, MessageCatalogConstants.MSG_CAT_Blackberry, "Last Sync");
                }
                return _lastSyncLabel;
            }
            set
            {
                _lastSyncLabel = value; ;
                RaisePropertyChanged("LastSyncLabel");
            }
        }

        public string NumberTablesLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_numberTablesLabel))
                {
                    NumberTablesLabel = MessageManager.getMessageCatalogWithDefault("Table_Count", MessageCatalogConstants.MSG_CAT_ANALYTICS, "Number of Tables");
                }
                return _numberTablesLabel;
            }
            set
            {
                _numberTablesLabel = value; ;
                RaisePropertyChanged("NumberTablesLabel");
            }
        }

        public string DbSizeLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_dbSizeLabel))
                {
                    DbSizeLabel = MessageManager.getMessageCatalogWithDefault("DATABASE_SIZE", MessageCatalogConstants.MSG_CAT_Blackberry, "Database size");
                }
                return _dbSizeLabel;
            }
            set
            {
                _dbSizeLabel = value; ;
                RaisePropertyChanged("DbSizeLabel");
            }
        }

        public string HealthLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_healthLabel))
                {
                    HealthLabel = MessageManager.getMessageCatalogWithDefault("HEALTH", MessageCatalogConstants.MSG_CAT_COMMON, "Health");
                }
                return _healthLabel;
            }
            set
            {
                _healthLabel = value; ;
                RaisePropertyChanged("HealthLabel");
            }
        }

        public string RefreshButtonLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_refreshButtonLabel))
                {
                    RefreshButtonLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_REFRESH_DB, MessageCatalogConstants.MSG_CAT_IPAD, "Refresh Database");
                }
                return _refreshButtonLabel;
            }
            set
            {
                _refreshButtonLabel = value; ;
                RaisePropertyChanged("RefreshButtonLabel");
            }
        }

        public string ObjectNameHeaderLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_objectNameHeaderLabel))
                {
                    ObjectNameHeaderLabel = MessageManager.getMessageCatalogWithDefault("OBJECT_NAME", MessageCatalogConstants.MSG_CAT_IPAD, "Object Name");
                }
                return _objectNameHeaderLabel;
            }
            set
            {
                _objectNameHeaderLabel = value; ;
                RaisePropertyChanged("ObjectNameHeaderLabel");
            }
        }

        public string RecordCountHeaderLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_recordCountHeaderLabel))
                {
                    RecordCountHeaderLabel = MessageManager.getMessageCatalogWithDefault("RECORD_COUNT", MessageCatalogConstants.MSG_CAT_IPAD, "Record Count");
                }
                return _recordCountHeaderLabel;
            }
            set
            {
                _recordCountHeaderLabel = value; ;
                RaisePropertyChanged("RecordCountHeaderLabel");
            }
        }

        public string LastSync
        {
            get
            {
                // GetLastSync fills the value asynchronously, so the first read can return null
                // and the real value arrives through the PropertyChanged raised by the setter. If
                // the database file is missing, the field is set to an empty string directly,
                // which stops further lookups.
                if (_lastSync == null)
                {
                    GetLastSync();
                }
                return _lastSync;
            }
            set
            {
                _lastSync = value;
                RaisePropertyChanged("LastSync");
            }
        }

        public int TableCount
        {
            get
            {
                // TableCount has no setter or notification of its own; InitTables raises its
                // change once the list is filled.
                return Tables.Count;
            }
        }

        public string DBSize
        {
            get
            {
                // Same lazy pattern as LastSync: GetDbSize computes the value in the background
                // and publishes it through the setter, or stores an empty string when there is no
                // file.
                if (_dbSize == null)
                {
                    GetDbSize();
                }
                return _dbSize;
            }
            set
            {
                _dbSize = value;
                RaisePropertyChanged("DBSize");
            }
        }

        public HealthStatus DbHealthStatus
        {
            get { return _dbHealthStatus; }
            set
            {
                _dbHealthStatus = value;
                RaisePropertyChanged("DbHealthStatus");
                // DbHealthStatusLabel is derived from this value, so its change is announced as
                // well.
                RaisePropertyChanged("DbHealthStatusLabel");
            }
        }

        public string DbHealthStatusLabel
        {
            get
            {
                // Maps each status to catalog text; Unknown and any unlisted value produce an
                // empty label.
                switch (DbHealthStatus)
                {
                    case HealthStatus.Good:
                        return MessageManager.getMessageCatalogWithDefault("Good", MessageCatalogConstants.MSG_CAT_ANALYTICS, "Good");
                    case HealthStatus.No_Tables:
                        return MessageManager.getMessageCatalogWithDefault("No_Tables", MessageCatalogConstants.MSG_CAT_ANALYTICS, "No tables loaded.");
                    case HealthStatus.Temp_Tables_Exist:
                        return MessageManager.getMessageCatalogWithDefault("Temp_Tables_Exist", MessageCatalogConstants.MSG_CAT_ANALYTICS, "Temporary tables exist");
                    case HealthStatus.Non_Indexed_Tables_Exist:
                        return MessageManager.getMessageCatalogWithDefault("Non_Indexed_Tables_Exist", MessageCatalogConstants.MSG_CAT_ANALYTICS, "Non-indexed tables exist");
                    case HealthStatus.Unknown:
                    default:
                        return string.Empty;
                }
            }
        }

        public string ObjectNameSorterText
        {
            get
            {
                return _objectNameSorterText;
            }
            set
            {
                _objectNameSorterText = value; ;
                RaisePropertyChanged("ObjectNameSorterText");
            }
        }

        public string RecordCountSorterText
        {
            get
            {
                return _recordCountSorterText;
            }
            set
            {
                _recordCountSorterText = value; ;
                RaisePropertyChanged("RecordCountSorterText");
            }
        }

        /// <summary>
        /// ICommand for column sorting
        /// </summary>
        public RelayCommand<string> ObjectNameheaderCommand
        {
            get
            {
                // A new command is created on each read; its parameter is the column name that
                // SortColumn checks.
                return new RelayCommand<string>(SortColumn);
            }
        }

        /// <summary>
        /// ICommand for db refresh
        /// </summary>
        public RelayCommand<Button> RefreshCommand
        {
            get
            {
                // The Button given as the command parameter is passed on to the confirmation
                // prompt's Show.
                return new RelayCommand<Button>(RefreshDb);
            }
        }

        /// <summary>
        /// Subclass hooks: the database file name (resolved through DbFunc.DataPathFileName), a
        /// fresh connection that the callers here dispose, a predicate choosing which tables to
        /// list, and the raw last-sync value that GetLastSync formats.
        /// </summary>
        protected abstract string GetDatabaseName();
        protected abstract SQLite.SQLiteConnection GetNewDatabaseConnection();
        protected abstract Predicate<string> InitTableValidationRule();
        protected abstract string GetLastSyncTimestamp();

        private async Task<bool> DbExists()
        {
            try
            {
                // Existence is tested by opening the file through the Windows storage API; any
                // exception, such as a missing file, counts as absent.
                var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(DbFunc.DataPathFileName(GetDatabaseName()));
                return file != null;
            }
            catch(Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Initializes the table objects to the UI.
        /// </summary>
        public async void InitTables()
        {
            // Without the database file, the table list stays empty and the health status is left
            // unchanged.
            if(!await DbExists())
            {
                return;
            }

            bool tempTablesExist = false;
            using (var conn = GetNewDatabaseConnection())
            {
                var cmd = conn.CreateCommand();

                // Lists every table in the SQLite schema; each name is then passed through the
                // subclass predicate.
                cmd.CommandText = "select name from SQLITE_MASTER where type ='table'";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var tableName = reader.ValString(0);
                        if (InitTableValidationRule().Invoke(tableName))
                        {
                            // Tables whose names end in "_b" are not listed; finding one only
                            // raises the temporary-tables health state.
                            if (!tableName.EndsWith("_b"))
                            {
                                Tables.Add(new TableInfo
                                {
                                    Name = tableName,
                                });
                            }
                            else
                            {
                                tempTablesExist = true;
                            }
                        }
                    }
                }

                foreach (var table in Tables)
                {
                    // Row counts are read after the name reader has been disposed, reusing the
                    // same command for one COUNT(*) per table. Embedded double quotes are doubled
                    // so the quoted identifier stays intact; for example, a"b becomes "a""b".
                    cmd.CommandText = "Select Count(*) from \"" + table.Name.Replace("\"", "\"\"") + "\"";
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        table.RowCount = reader.VGetInt32(0);
                    }
                }
            }
            // Temporary tables take priority, so a database holding only "_b" tables reports
            // Temp_Tables_Exist rather than No_Tables.
            if(tempTablesExist)
            {
                DbHealthStatus = HealthStatus.Temp_Tables_Exist;
            }
            else if (Tables.Count == 0)
            {
                DbHealthStatus = HealthStatus.No_Tables;
            }
            else
            {
                DbHealthStatus = HealthStatus.Good;
            }

            // TableCount raises no notification of its own, so it is announced here together with
            // Tables once the counts are in.
            RaisePropertyChanged("TableCount");
            RaisePropertyChanged("Tables");
        }

        private async void GetDbSize()
        {
            if (!await DbExists())
            {
                _dbSize = string.Empty;
                return;
            }

            int pgCount = 0;
            using (var conn = GetNewDatabaseConnection())
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = "Pragma page_count";
                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        pgCount = Convert.ToInt32(reader.VGetString(0));
                    }
                }
                catch (Exception ex)
                {
                    WriteException("getPageCount", ex);
                }

                cmd.CommandText = "Pragma page_size";
                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        // Example: 3000 pages of 4096 bytes gives 3000 * 4096 / 1024 = 12000 KB.
                        pgCount = pgCount * Convert.ToInt32(reader.VGetString(0)) / 1024;
                    }
                }
                catch (Exception ex)
                {
                    WriteException("getPageSize", ex);
                }

                // Above 1024 KB the size is shown in MB to one decimal place: 12000 / 1024.0 =
                // 11.71875, rounded to 11.7, giving "11.7 MB". A size of 800 KB stays "800 KB".
                // Unit names come from the catalog, and numbers use the app culture.
                if (pgCount > 1024)
                {
                    double size = pgCount / 1024.0;
                    DBSize = string.Format(LocalizationUtils.Culture, "{0:0.#} {1}", Math.Round(size, 1), MessageManager.getMessageCatalogWithDefault("MB", MessageCatalogConstants.MSG_CAT_TABLET, "MB"));
                }
                else
                {
                    DBSize = string.Format(LocalizationUtils.Culture, "{0:0.#} {1}", pgCount, MessageManager.getMessageCatalogWithDefault("KB", MessageCatalogConstants.MSG_CAT_TABLET, "KB"));
                }
            }
        }

        private async void GetLastSync()
        {
            if (!await DbExists())
            {
                _lastSync = string.Empty;
                return;
            }

            // The subclass timestamp is converted to the user's local date format and published
            // through the setter.
            LastSync = LocalizationUtils.convertDatetimeToLocalUserFormat(GetLastSyncTimestamp());
        }

        private async void RefreshDb(Button sender)
        {
            //Sync
            if (CommFunc.IsSyncing || CommFunc.EnteringAutoSync)
            {
                // While a sync is running or automatic sync is starting, the user gets only an OK
                // message and no refresh begins.
                await new TortenexMessageOK(MessageManager.getMessageCatalogWithDefault(
                                     MessageCatalogConstants.MSG_SYNC_IN_PROGRESS,
                                     MessageCatalogConstants.MSG_COMMON_COMMON,
                                     MessageCatalogConstants.DEFAULT_SYNC_IN_PROGRESS)).Show();
            }
            else
            {
                // Ask user before doing the database refresh.
                var vdUserPrompt = new TortenexWarningYesNo(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_DB_REFRESH_PROMPT, MessageCatalogConstants.MSG_CAT_TABLET, "This will refresh all data from the database. Are you sure?"),
                                                         (s, a) => VMSyncWindow.Instance.InvokeSync(true, GetSyncCommand(), true, false),
                                                         null);
                // The sync starts only from the Yes handler, which passes GetSyncCommand() to
                // VMSyncWindow.
                await vdUserPrompt.Show(sender);
            }
        }

        private void SortColumn(string columnName)
        {
            // With no tables there is nothing to sort, and the indicators are left as they are.
            if (Tables.Count <= 0)
            {
                return;
            }

            // Clicking a header clears the other column's indicator and flips this one. If it
            // shows ▲, it switches to ▼ and rows are ordered descending; from ▼ or empty, it
            // switches to ▲ and rows are ordered ascending. Any column name other than
            // "RecordCountHeader" sorts by name.
            bool isAscending = false;
            if ("RecordCountHeader".Equals(columnName))
            {
                isAscending = SORT_DEC_INDICATOR.Equals(RecordCountSorterText);
                ObjectNameSorterText = string.Empty;
                RecordCountSorterText = isAscending ? SORT_ASC_INDICATOR : SORT_DEC_INDICATOR;
            }
            else
            {
                isAscending = SORT_DEC_INDICATOR.Equals(ObjectNameSorterText);
                RecordCountSorterText = string.Empty;
                ObjectNameSorterText = isAscending ? SORT_ASC_INDICATOR : SORT_DEC_INDICATOR;
            }
            if (isAscending)
            {
                if ("RecordCountHeader".Equals(columnName))
                {
                    // Each sort builds a new collection and assigns it through the setter, so the
                    // list binding is replaced rather than reordered in place; names compare with
                    // the default string comparer.
                    Tables = new ObservableCollection<TableInfo>(Tables.OrderByDescending(x => x.RowCount.Value));
                }
                else
                {
                    Tables = new ObservableCollection<TableInfo>(Tables.OrderByDescending(x => x.Name));
                }
            }
            else
            {
                if ("RecordCountHeader".Equals(columnName))
                {
                    Tables = new ObservableCollection<TableInfo>(Tables.OrderBy(x => x.RowCount));
                }
                else
                {
                    Tables = new ObservableCollection<TableInfo>(Tables.OrderBy(x => x.Name));
                }
            }
        }
    }
}
