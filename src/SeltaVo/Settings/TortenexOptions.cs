/*
 * Defines the key strings for user options and reads and writes those options as Key/Value rows in
 * the SQLite table VodOptions_vod, with a static in-memory dictionary in front of it. The
 * one-argument getVodOption and updateVodOption get the shared connection through the service
 * locator, create the table when it is absent, then delegate to the overloads that take a
 * connection. Reads fill the cache on the first lookup of a key, storing null for absent keys.
 * Each write clears the whole cache and then caches the value just written. getLogLevel combines
 * the stored LogLevel option with a per-user level read from user__sys.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation.Diagnostics;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using SeltaVo.Service;
using SQLite;

namespace SeltaVo.Settings
{
    public class TortenexOptions
    {
        /// <summary>
        /// Each constant is stored verbatim in the Key column, so changing a value means rows saved
        /// under the old string are no longer found.
        /// </summary>
        public static string LOGLEVEL = "LogLevel";
        public static string SIDEBAREXPANDED = "SidebarExpanded";
        public static string VIEWSTATUSBAR = "ViewStatusBar";
        public static string DBVERSION = "DatabaseVersion";
        public static string LOGDURATION = "LogDuration";

        //pending changes refresh
        public static string FORCEREFRESH = "ForceRefresh";

        //auto-send values
        public static string SENDINTERVAL = "AutoSendInterval";
        public static string DISABLEAUTOSEND = "AutoSendOff";
        public static string ADDASINDIVIDUALS = "AddAsIndividuals";
        public static string MYSCHEDULEVIEW = "MyScheduleView";
        public static string PENDINGCHANGES = "PendingChanges";
        public static string DISABLESANDBOXWARNING = "DisableSandboxWarning";

        //formulary
        public static string FORMULARYFORREPMARKET = "FormularyForRepMarket";
       
        public static string AUTOADDEDCALL = "AutoAddedCall";

        public static string SEARCHRESULTSCOLUMNORDER = "SearchResultsColumnOrder";
        public static string CONTACTSCOLUMNORDER = "ContactsColumnOrder";
        public static string MEDICALEVENTSCOLUMNORDER = "MedicalEventsColumnOrder";
        public static string DOCUMENTSCOLUMNORDER = "DocumentsColumnOrder";
        public static string COACHINGREPORTSCOLUMNORDER = "CoachingReportsColumnOrder";
        public static string ERRORSCOLUMNORDER = "ErrorsColumnOrder";
        public static string ENABLESPELLCHECK = "EnableSpellcheck";
        public static string SAMPLEINVENTORYCOLUMNORDER = "SampleInventoryColumnOrder";
        public static string SAMPLEINVENTORYITEMCOLUMNORDER = "SampleInventoryItemColumnOrder";
        public static string SAMPLELOTCOLUMNORDER = "SampleLotColumnOrder";
        public static string RECENTSAMPLELOTCOLUMNORDER = "RecentSampleLotColumnOrder";
        public static string TERRITORYSALESREPORTCOLUMNORDER = "TerritorySalesREportColumnOrder";

        public static string OBJECTSTOREFRESH = "ObjectsToRefresh";

        //Media Sync
        public static string LASTMEDIASYNCTIMESTAMP = "LastMediaSyncTimestamp";

        public static string DEFAULTHTMLREPORT = "DefaultHTMLReport";
        public static string DEFAULTACCOUNTHTMLREPORT = "DefaultAccountHTMLReport";
        public static string DEFAULTMYINSIGHTSHTMLREPORT = "DefaultMyInsightsHTMLReport";
        public static string DEFAULTIMHTMLREPORT = "DefaultImHTMLReport";

        //MCCP
        public static string ACTIVEMCCPPLAN = "ActiveMCCPPlan";

        public static string LOCATIONSEARCHHISTORY = "LocationSearchHistory";

        public static string WHITELISTUSERCOUNTRY = "WhitelistUserCountry";

        public static string SIDEBARFILTERS = "SideBarFilters";
        public static string SIDEBAR_DISPLAY_CONFIG = "SideBarDisplayConfig";
        public static string SIDEBAR_SORT_CRITERIA = "SideBarSortCriteria";
        public static string LISTSCHEDULERFILTERS = "ListSchedulerFilters";

        public static string SIDEBARFILTERSBOOKMARK = "SideBarFiltersBookmark";
        public static string LISTSCHEDULERFILTERSBOOKMARK = "ListSchedulerFiltersBookmark";

        public static string SIDEBARFILTERSBOOKMARKINEDITING = "SideBarFiltersBookmarkInEditing";
        public static string LISTSCHEDULERFILTERSBOOKMARKINEDITING = "ListSchedulerFiltersBookmarkInEditing";

        public static string PERSONACCTFILTER = "PersonAcctFilter";
        public static string BUSINESSACCTFILTER = "BusinessAcctFilter";

        // CLM Filter preferences
        public static string CLMRECENTPRESENTATIONS = "RecentClmPresentations";
        public static string CLMFAVORITEPRESENTATIONS = "FavoriteClmPresentations";
        public static string CLMSELECTEDPRESENTATIONVIEW = "SelectedClmPresentationView";
        public static string CLMSELECTEDPRESENTATIONVIEWTYPE = "SelectedClmPresentationViewType";
        public static string CLMSELECTEDDISPLAYBYITEM = "ClmSelectedDisplayByItem";
        public static string CLMSELECTEDLABEL = "ClmSelectedLabel";
        public static string CLMSELECTEDDIRECTORY = "ClmSelectedDirectory";
        public static string CLMSELECTEDFILTERFIELDS = "ClmSelectedFilterFields";

        // Home Page preferences
        public static string HOMEPAGESELECTEDITEM = "HomePageSelectedItem";

        public static string NEXTAUTOSYNCTIME = "NextAutoSyncTime";

        public static string AIAGENTCRC = "AiAgentCrc";
        public static string AIAGENTMETA = "AiAgentMetadata";
       
        /// <summary>
        /// Resolved from the service locator on every access rather than stored. Here it is used
        /// only to escape option values before an insert.
        /// </summary>
        private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
            }
        }
        /// <summary>
        /// Also resolved on each access. SqliteConn is the shared connection used by getLogLevel
        /// and by both one-argument overloads.
        /// </summary>
        private static IDbConnectionProvider DbConnectionProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
            }
        }

        /// <summary>
        /// Maps option keys to values, including null for keys already found absent, so repeated
        /// reads of a missing option skip the database. Being public and static, it is shared by
        /// every caller, and any write or ClearCache empties all of it.
        /// </summary>
        public static Dictionary<string, string> optionCache = new Dictionary<string, string>();

        public static LoggingLevel getLogLevel()
        {
            // Goes through getVodOption, so the LogLevel value may come from the cache and the
            // options table is created if it is absent.
            string voptionLevel = getVodOption(LOGLEVEL);

            // Find user loglevel from user_sys table
            SQLiteCommand command = DbConnectionProvider.SqliteConn.CreateCommand();
            // Single quotes in the user name are doubled to keep it one SQL literal, and COLLATE
            // NOCASE makes the match ignore letter case. If UserName is null, the concatenation
            // inserts nothing and the query compares against an empty string.
            command.CommandText = "Select raiselogginglevel__v from user__sys where username__sys='" + AuthProvider.UserName?.Replace("'", "''") + "' COLLATE NOCASE";
            // Stays "0" when no user row matches or the query throws, because the exception is
            // swallowed and the option level is still evaluated.
            string userLevel = "0";
            try
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        userLevel = reader.ValString(0);
                    }
                }
            }
            catch (Exception) { }

            // In Windows.Foundation.Diagnostics.LoggingLevel, smaller values are more verbose
            // (Verbose is 0, Critical is 4), so returning the smaller of the two picks the more
            // verbose level. For example, an option of Error and a user level of Verbose returns
            // Verbose.
            var voptionLoggingLevel = Logger.VoptionToLoggingLevel(voptionLevel);
            var userLoggingLevel = Logger.VoptionToLoggingLevel(userLevel);

            // Highest verbosity level wins
            if (userLoggingLevel < voptionLoggingLevel)
                return userLoggingLevel;
            return voptionLoggingLevel;
        }

        private static IMetadataDbService MetadataDbService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataDbService>();
            }
        }


        /// <summary>
        /// Supplies only UserName, for the per-user log level query in getLogLevel.
        /// </summary>
        private static IAuthProvider AuthProvider => ServiceLocator.Current.GetInstance<IAuthProvider>();

        /// <summary>
        /// Makes sure the options table exists on the shared connection before writing, because the
        /// overload that takes a connection does not check for it.
        /// </summary>
        public static void updateVodOption(string optionKey, string optionValue)
        {
            IMetadataDbService metadataDbService = MetadataDbService;

            if (!metadataDbService.DoesTableExist("VodOptions_vod"))
            {
                metadataDbService.CreateVodOptionsTable(DbConnectionProvider.SqliteConn);
            }
            updateVodOption(optionKey, optionValue, DbConnectionProvider.SqliteConn);
        }
        
        /// <summary>
        /// Replaces an option by delete-then-insert: it checks whether a row with the key exists,
        /// deletes it if so, then inserts the new pair. Each step logs its exception and carries
        /// on, so the insert is still attempted after a failed existence check or delete.
        /// </summary>
        public static void updateVodOption(string optionKey, string optionValue, SQLiteConnection conn)
        {
            SQLiteCommand command = conn.CreateCommand();

            // Invalidate cache on write
            optionCache.Clear();

            command.CommandText = "Select * from VodOptions_vod" +
                " where Key='" + optionKey?.Replace("'", "''") + "'";
            // Declared outside the try so the finally block can close it even when ExecuteReader
            // or Read throws, and so it is closed before the same command gets new SQL text for
            // the delete.
            SQLiteDataReader reader = null;
            bool optionExists = false;
            try
            {
                reader = command.ExecuteReader();
                if (reader.Read())
                {
                    optionExists = true;
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("updateVodOption", e);
            }
            finally
            {
                reader?.Close();
                reader?.Dispose();
            }
            if (optionExists)
            {
                command.CommandText = @"Delete from VodOptions_vod" +
                                      " where Key='" + optionKey?.Replace("'", "''") + @"'";
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("updateVodOption", e);
                }
            }

            command.CommandText = @"Insert into VodOptions_vod" +
                             "(Key, Value) values ('" + optionKey?.Replace("'", "''") + "','" +
                             MetadataProvider.EscapeSingleQuotes(optionValue) + "')";
            try
            {
                command.ExecuteNonQuery();
                // The cache gets the new value only after the insert succeeds. If the insert
                // fails, the cache stays empty and the next read queries the table.
                optionCache[optionKey] = optionValue;
            }
            catch (Exception e)
            {
                Logger.WriteException("updateVodOption", e);
            }
            // One command object serves the select, the delete and the insert, so it is disposed
            // only after all three.
            command.Dispose();
        }


        /// <summary>
        /// Creating a missing table first means the query runs against an empty table and returns
        /// null, instead of failing and logging a warning.
        /// </summary>
        public static string getVodOption(string optionKey)
        {
            IMetadataDbService metadataDbService = MetadataDbService;

            if (!metadataDbService.DoesTableExist("VodOptions_vod"))
            {
                metadataDbService.CreateVodOptionsTable(DbConnectionProvider.SqliteConn);
            }

            return getVodOption(optionKey, DbConnectionProvider.SqliteConn);
        }
        
        /// <summary>
        /// Returns the cached entry whenever the key is present, even a cached null. Otherwise it
        /// queries the table and caches what it finds. A null key makes ContainsKey throw
        /// ArgumentNullException before any query runs.
        /// </summary>
        public static string getVodOption(string optionKey, SQLiteConnection conn)
        {
            if (optionCache.ContainsKey(optionKey))
                return optionCache[optionKey];

            SQLiteCommand command = conn.CreateCommand();
            command.CommandText = "Select Value from VodOptions_vod" +
                                  " where Key='" + optionKey.Replace("'", "''") + "'";
            try
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Column 0 is read twice, once for the cache and once for the return
                        // value, both from the same current row.
                        optionCache[optionKey] = reader.VGetString(0);
                        return reader.VGetString(0);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn("getVodOption", e.Message);
            }
            // Reached when no row matches or the query throws. Null is cached in both cases, so
            // later reads return null without querying until a write or ClearCache empties the
            // cache.
            optionCache[optionKey] = null;
            return null;
        }

        /// <summary>
        /// Needed when rows change without going through updateVodOption, because reads otherwise
        /// keep returning the cached values.
        /// </summary>
        public static void ClearCache()
        {
            optionCache.Clear();
        }
        
    }
}
