/*
 * Turns line-based sync responses into SQLite rows and files. parseMetadata and parseAnalytics
 * read a stream line by line and match each line's prefix against the begin markers. For most
 * sections they hand the same StreamReader to a section parser that reads on to its end marker, so
 * the loop resumes at the next section. Describe, layout and user JSON is stored per object, and
 * CSV data rows go into per-object _b tables. Static sets, flags and id lists carry state between
 * these calls. Other helpers extract HTML reports, keep LastSync_vod timestamps, build account
 * deltas and match upload transaction responses.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using SeltaVo.Service;
using System.Text;
using System.IO;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;
using SeltaVo.Database;
using SeltaVo.Auth;
using SQLite;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Sync.Vault;
using System.Threading.Tasks;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Models;
using SeltaVo.Localization;
using ControlSectionType = Metadata.ControlSectionType;
using FieldType = Metadata.SeltaVo.Metadata.VaultObject.FieldType;

using Tortenex.CrmDesktop.Common.Utilities;

using Newtonsoft.Json;
using System.Diagnostics;
using Tortenex.CrmDesktop.Common;
using MelneDor.Common.Wrappers;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata.Utilities;
using SeltaVo.Metadata;
using SeltaVo.Settings;

namespace SeltaVo.Sync
{
	/// <summary>
	/// Every member is static, so all callers share the same sets, lists, flags and timestamp. One
	/// parse run's state stays visible to the next until it is reset explicitly.
	/// </summary>
	public class ParseUtils
	{

        /// <summary>
        /// Begin markers sit at the start of a line and are matched with StartsWith, so text after
        /// the marker (object name, CRC, flags) does not stop a match; the parsers split that same
        /// line on ':' to read those extra parts.
        /// </summary>
        public const string BeginsObjectToken = ":BEGINSOBJECT:";
        public const string BeginLayoutToken = ":BEGINLAYOUT:";
        public const string BeginUserToken = ":BEGINUSER:";
        public const string BeginTabsToken = ":BEGINTABS:";
        public const string DataBeginToken = ":DATABEGIN:";
        public const string DeleteBeginToken = ":DELETEBEGIN:";
        public const string NoAccessBeginToken = ":NOACCESSBEGIN:";
        public const string BeginErrorToken = ":BEGINERROR:";
        public const string BeginWarningToken = ":BEGINWARNING:";
        public const string LastUpdTsToken = ":LastUpdTs:";
        public const string QueryLocatorToken = ":QUERY_LOCATOR:";
        public const string BeginAnalyticDataToken = ":BEGINANALYTICDATA:";

        /// <summary>
        /// End markers are mostly compared after TrimEnd(':'), so a line such as the end marker
        /// followed directly by an object name still ends the section. parseDescribe instead builds
        /// a full end line from EndsObjectToken, the object name and either ":MATCHES" or
        /// Crc32Token plus the CRC value.
        /// </summary>
        public const string EndUserToken = ":ENDUSER:";
        public const string EndLayoutToken = ":ENDLAYOUT:";
        public const string Crc32Token = ":CRC32:";
        public const string EndsObjectToken = ":ENDSOBJECT:";
        public const string DataEndToken = ":DATAEND:";
        public const string EndAnalyticDataToken = ":ENDANALYTICDATA:";
        public const string DeleteEndToken = ":DELETEEND:";
        public const string NoAccessEndToken = ":NOACCESSEND:";
        public const string EndErrorToken = ":ENDERROR:";
        public const string EndWarningToken = ":ENDWARNING:";
        public const string EndTabsToken = ":ENDTABS:";

        // transaction response tokens
        public const string TransactionsBeginToken = ":TRANSACTIONSBEGIN:";
        /// <summary>
        /// The plural pair wraps the response for one transaction group and the singular pair one
        /// transaction inside that group; parseTransactionResults reads them nested in that order,
        /// and the singular end marker is followed by the transaction id.
        /// </summary>
        public const string TransactionsEndToken = ":TRANSACTIONSEND:";
        public const string TransactionBeginToken = ":TRANSACTIONBEGIN:";
        public const string TransactionEndToken = ":TRANSACTIONEND:";

        /// <summary>
        /// An agents section whose header is only the begin marker plus "MATCHES" carries nothing
        /// to store; parseAgent skips straight to the end marker in that case.
        /// </summary>
        public const string BeginAgentToken = ":BEGINAIAGENTS:";
        public const string EndAgentToken = ":ENDAIAGENTS:";

        /// <summary>
        /// Set by parseData when an attachment__sys section flagged DOWNLOAD had a header row, and
        /// read by parseMetadata after its loop to decide whether to start the attachment or HTML
        /// report downloads; parseMetadata resets both to false at its start.
        /// </summary>
        private static bool _downloadAttachments = false;
        private static bool _downloadHTMLReports = false;

        /// <summary>
        /// Passed as useBTable to the download methods; parseMetadata sets it to true before
        /// parsing and parseData sets it to true again, so within parseMetadata the downloads
        /// always look up describes with the _b table first.
        /// </summary>
        private static  bool extractAttachmentsb = false ;

        /// <summary>
        /// Names of objects whose _b table was already prepared in this sync. parseData,
        /// parseDelete and ParseAnalyticsData call CreateBTable or CreateAnalyticsBTable only when
        /// the name is in neither set, and parseDelete skips delete sections for refreshed objects.
        /// </summary>
        private static HashSet<string> _refreshed = new HashSet<string>();
        private static HashSet<string> _synced = new HashSet<string>();
        /// <summary>
        /// _noAccess gains object names from no-access sections only during reloadAll, without
        /// duplicates; _access gains every described object name when describes are saved as new.
        /// Neither list is cleared anywhere in this class.
        /// </summary>
        private static List<string> _noAccess = new List<string>();
        private static List<string> _access = new List<string>();
        /// <summary>
        /// Attachment ids collected from downloaded attachment__sys rows, split by whether the
        /// section's suffix was html_report__v. parseMetadata replaces both lists with empty ones
        /// before parsing and hands them to the downloaders afterwards.
        /// </summary>
        private static List<string> _htmlReportsToDownload = new List<string>();
        private static List<string> _attachmentsToDownload = new List<string>();
        /// <summary>
        /// Holds the suffix after '-' in a REFRESH data header for attachment__sys, for example
        /// "account__v" from "attachment__sys-account__v"; cleared with the synced history.
        /// </summary>
        public static HashSet<string> RefreshAttachmentObjects { get; } = new HashSet<string>();
        /// <summary>
        /// Used by parseDescribe to set IsCustom on each field before the describe is serialized
        /// and stored.
        /// </summary>
        private static CustomFieldEvaluator _customFieldEvaluator = new CustomFieldEvaluator();
        
        /// <summary>
        /// timestamp holds the text after the LastUpdTs marker from the most recent accepted line,
        /// and receivedTimestamp records that one arrived; the parse loops set both, but nothing
        /// here resets them.
        /// </summary>
        private static bool receivedTimestamp = false;
        private static string timestamp = null;
        
        private static char delimiter = ',';
        
        /// <summary>
        /// Each service property asks ServiceLocator on every access, so no instance is cached in
        /// this class and the registration current at call time is the one used.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }

        private static IMetadataDbService MetadataDbService
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataDbService>(); }
        }
        private static ICommonFolderPathProvider CommonFolderPathProvider
        {
            get { return ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>(); }
        }

        private static IDbConnectionProvider DbConnectionProvider
        {
            get { return ServiceLocator.Current.GetInstance<IDbConnectionProvider>(); }
        }

        private static IContentDownloader _contentDownloader
        {
            get { return ServiceLocator.Current.GetInstance<IContentDownloader>(); }
        }
        private static IHTMLReportDownloader HTMLReportDownloader
        {
            get { return ServiceLocator.Current.GetInstance<IHTMLReportDownloader>(); }
        }

        private static ICommFuncCaller CommFunc
        {
            get { return ServiceLocator.Current.GetInstance<ICommFuncCaller>(); }
        }

        /// <summary>
        /// Resolved lazily the first time parseMetadata runs with reloadAll and kept in this static
        /// field afterwards.
        /// </summary>
        private static IAuthProvider _authProvider;
        /// <summary>
        /// Reads only the header of the given CSV text through CsvReader and returns the field
        /// headers as a list; parseData and ParseAnalyticsData pass it the first line of a data
        /// section to get column names.
        /// </summary>
        public static List<string> parseCSV(string inputString)
        {
            using (var csv = new CsvReader(inputString, true, ",")) {
                return csv.GetFieldHeaders().ToList();
            }
        }

        /// <summary>
        /// Must run between syncs: while an object name stays in Refreshed or Synced, parseData and
        /// parseDelete will not call CreateBTable for it again. Only these three collections are
        /// cleared here.
        /// </summary>
        public static void ClearSyncedObjectHistory()
        {
            Refreshed.Clear();
            Synced.Clear();
            RefreshAttachmentObjects.Clear();
        }

        /// <summary>
        /// Started once for the process; UpdateDownloadCount restarts it whenever it reports, which
        /// limits unforced progress updates to one per 100 ms.
        /// </summary>
        static readonly Stopwatch _updateTimer = Stopwatch.StartNew();

        /// <summary>
        /// Returns the query locator seen last (null if none) and whether any line other than query
        /// locator lines appeared. Failures in a describe section or unknown lines make it return
        /// ("RESPONSE_ERROR", false); a ParseException from an error section is rethrown.
        /// </summary>
        public static async Task<(string queryLocator, bool hasOtherDataThanQueryLocator)>
            parseMetadata(StreamReader inputStream, bool reloadAll, bool saveDescribeAsNew, bool isAutoSend)
        {
            var queryLocator = (string)null;
            var hasOtherDataThanQueryLocator = false;

            // The connection from DbFunc.NewDBConnWithLock is disposed by the using block on every
            // exit path, including the early returns and rethrows below.
            using (var conn = DbFunc.NewDBConnWithLock)
            {
                // Support tables are created before parsing when reloading everything; these calls
                // sit outside any try, so an exception here leaves the method before a transaction
                // is begun.
                if (reloadAll)
                {
                    var metadataDbService = MetadataDbService;
                    if (_authProvider == null) {
                        _authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
                    }

                    metadataDbService.CreateVodOptionsTable(conn);
                    metadataDbService.CreateCounterTable(conn);
                    metadataDbService.CreateDeletedTable(conn);
                    metadataDbService.CreateUnlockedTable(conn);
                    metadataDbService.CreateTimestampTable(conn);
                    metadataDbService.CreateSyncLogTable(conn);
                    metadataDbService.CreateActionLogTable(conn);
                    DatabaseFunc.createUpdateLogTable(conn);
                    DatabaseFunc.createErrorListTable(conn);
                    DatabaseFunc.createAddLogTable(conn);
                    metadataDbService.CreateObjectErrorTable(conn);
                    metadataDbService.CreateUpdateErrorTable(conn);
                    DatabaseFunc.createExpanderTable(conn);
                    metadataDbService.CreateOrderErrorTable(conn);
                    metadataDbService.CreateAccountDelta(conn);

                    DatabaseFunc.createUpdateQueueTable(conn);
                    DatabaseFunc.createErrorTransactionTable(conn);
                    DatabaseFunc.createSpecialObjectHistoryTable(conn);
                    DatabaseFunc.createUploadTransactionHoldingTable(conn);
                    DatabaseFunc.createDeleteTrackingTable(conn);
                    
                    DatabaseFunc.createAutoSyncCompletedContextTable(conn);
                    DatabaseFunc.createAutoSyncMetaDataResponseTable(conn);
                    DatabaseFunc.createAutoSyncDataResponseTable(conn);
                }
               
                
                // Per-call reset: the download lists are replaced rather than cleared, so a list
                // handed to a downloader by an earlier call is not emptied under it.
                _attachmentsToDownload = new List<string>();
                _htmlReportsToDownload = new List<string>();
                _downloadAttachments = false;
                _downloadHTMLReports = false;

                extractAttachmentsb = true;

                var preParse = DateTime.Now;
                // With isAutoSend the method neither begins nor commits a transaction, so every
                // write below runs under whatever transaction state the connection already has.
                if (!isAutoSend) {
                    conn.BeginTransaction();
                }
                SQLiteCommand cmd = null;
                try
                {
                    cmd = conn.CreateCommand();
                    if (reloadAll)
                    {
                        // On reloadAll the four _b tables are dropped and recreated empty, so the
                        // parsers below fill them from scratch; each CREATE has its own try so one
                        // failure is logged without skipping the others.
                        cmd.CommandText = "DROP TABLE IF EXISTS DescribeObject_b";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DROP TABLE IF EXISTS DescribeLayout_b";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DROP TABLE IF EXISTS UserInfo_b";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DROP TABLE IF EXISTS DescribeTabs_b";
                        cmd.ExecuteNonQuery();

                        try
                        {
                            cmd.CommandText = "CREATE table DescribeObject_b (ObjectName TEXT primary key, CRC TEXT, Data TEXT)";
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("CREATE DescribeObject", e);
                        }
                        try
                        {
                            cmd.CommandText = "CREATE table DescribeLayout_b (ObjectName TEXT primary key, CRC TEXT, Data TEXT)";
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("CREATE DescribeLayout", e);
                        }
                        try
                        {
                            cmd.CommandText = "CREATE table UserInfo_b (User TEXT primary key, Data TEXT)";
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("CREATE UserInfo", e);
                        }
                        try
                        {
                            cmd.CommandText = "CREATE table DescribeTabs_b (Key TEXT primary key, Data TEXT)";
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("CREATE DescribeTabs", e);
                        }

                    }
                    // The New tables are likewise rebuilt empty, but both CREATE statements share
                    // one try, so if the first fails the second is not attempted.
                    if (saveDescribeAsNew)
                    {
                        cmd.CommandText = "DROP TABLE IF EXISTS DescribeObjectNew";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DROP TABLE IF EXISTS DescribeLayoutNew";
                        cmd.ExecuteNonQuery();

                        try
                        {
                            cmd.CommandText =
                                "CREATE table DescribeObjectNew (ObjectName TEXT primary key, CRC TEXT, Data TEXT)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText =
                                "CREATE table DescribeLayoutNew (ObjectName TEXT primary key, CRC TEXT, Data TEXT)";
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("CREATE DescribeObjectNew", e);
                        }
                    }
				} catch (Exception e) {
					Logger.Error("Creating Metadata", e.Message);
					Logger.Info("Creating Metadata", e.StackTrace);
				}

                string input = "";
				bool hasErrors = false;
                try
                {
                    var unknownData = new StringBuilder();
                    // Dispatches on the first matching prefix; each handled branch ends with
                    // continue, so a line is handled by at most one branch, and section parsers
                    // leave the reader just past their end marker.
                    while ((input = inputStream.ReadLine()) != null)
                    {
                        // Any line not starting with the query locator marker flips the flag,
                        // including an empty line: a response made only of ":QUERY_LOCATOR:x" and
                        // a blank line still reports other data.
                        if (!hasOtherDataThanQueryLocator && !input.StartsWith(QueryLocatorToken)) hasOtherDataThanQueryLocator = true;
                        if (input.StartsWith(BeginsObjectToken))
                        {
                            // A failed describe header aborts the whole parse; the return still
                            // passes through the finally below, so rows written so far are
                            // committed when isAutoSend is false.
                            if (!parseDescribe(conn, input, inputStream, saveDescribeAsNew, reloadAll)) {
                                ActivityLog.updateActionLog ("SyncError", "", "Error during parsing DescribeObject. ", CommFunc.SyncId, "", "", "", "");
                                return ("RESPONSE_ERROR", false);
                            }
                                
                            continue;
                        }
                        if (input.StartsWith(BeginLayoutToken))
                        {
                            // The results of parseLayout and parseUser are not checked here; their
                            // failures are only logged inside them.
                            parseLayout(conn, input, inputStream, reloadAll, saveDescribeAsNew);
                            continue;
                        }
                        if (input.StartsWith(BeginUserToken))
                        {
                            parseUser(conn, input, inputStream, reloadAll);
                            continue;
                        }
                        // Only the marker line is consumed here; any lines after it come back
                        // through this loop like any other line.
                        if (input.StartsWith(BeginTabsToken))
                        {
                            Logger.Error("parseMetadata", "Input token contains :BEGINTABS:");
                            continue;
                        }
                        if (input.StartsWith(DataBeginToken))
                        {
                            // A failed data section sets hasErrors, which stops any later
                            // LastUpdTs line from being stored, so the previous sync timestamp
                            // stays in place; a timestamp line that came before the failure has
                            // already been kept.
                            if (!parseData(conn, input, inputStream, reloadAll)) hasErrors = true;
                            continue;
                        }
                        if (input.StartsWith(DeleteBeginToken))
                        {
                            parseDelete(conn, input, inputStream);
                            continue;
                        }
                        if (input.StartsWith(NoAccessBeginToken))
                        {
                            parseNoAccess(input, inputStream, reloadAll);
                            continue;
                        }
                        if (input.StartsWith(BeginErrorToken))
                        {
                            parseError(input, inputStream);
                            continue;
                        }
                        if (input.StartsWith(BeginWarningToken))
                        { 
                            parseWarning(input, inputStream);
                            continue;
                        }
                        if (input.StartsWith(BeginAgentToken))
                        {
                            parseAgent(conn, input, inputStream);
                            continue;
                        }
                        if (input.StartsWith(LastUpdTsToken))
                        {
                            // The timestamp is ignored when describes are being saved as new, and
                            // also once a data section has failed.
                            if (!saveDescribeAsNew && !hasErrors)
                            {
                                // The marker ":LastUpdTs:" is 11 characters long, so
                                // ":LastUpdTs:abc" yields "abc".
                                timestamp = input.Substring(11);
                                receivedTimestamp = true;
                            }
                            continue;
                        }
                        if (input.StartsWith(QueryLocatorToken))
                        {
                            // Splitting ":QUERY_LOCATOR:a:b" gives "", "QUERY_LOCATOR", "a", "b";
                            // skipping two and rejoining with ':' yields "a:b", so a locator that
                            // itself contains colons survives.
                            string[] inputArray = input.Split(':');
                            queryLocator = string.Join(":", inputArray.Skip(2));
                            continue;
                        }
                        // Lines matching no marker are collected; blank lines are ignored here,
                        // though they still count as other data above.
                        if (!string.IsNullOrEmpty(input))
                        {
                            unknownData.AppendLine(input);
                        }
                    }

                    // Any unrecognised content makes the whole response an error, after the
                    // finally block has committed whatever the sections already wrote.
                    if (unknownData.Length > 0)
                    {
                        Logger.Info("Unknown response", unknownData.ToString());

                        ActivityLog.updateActionLog("Sync Error", "Unknown Response", unknownData.ToString());
                        return ("RESPONSE_ERROR", false);
                    }

                }
                catch (ParseException pe)
                {
                    // A ParseException comes from parseError; it is logged to the action log and
                    // rethrown, and the finally commit runs before it propagates.
                    ActivityLog.updateActionLog("Sync Error", "parseMetadata", pe.StackTrace );
                    throw pe;
                }
                catch (Exception e)
                {
                    // Other exceptions are logged and swallowed, so the method continues to the
                    // downloads and returns the locator read so far.
                    Logger.WriteException("Parsing Sync", e);
                    ActivityLog.updateActionLog("Sync Error", "parseMetadata", e.StackTrace );
                }
                finally
                {
                    // Commit failures are logged and rethrown, which replaces any exception
                    // already propagating from the try block.
                    if (!isAutoSend)
                    {
                        try
                        {
                            conn.Commit();
                        }
                        catch (SQLiteException e) {
                            ActivityLog.updateActionLog ("parseMetadata", "Commit Error", e.Result.ToString(), CommFunc.SyncId, "", "", "", "");
                            throw e;
                        } catch (Exception e) {
							Logger.WriteException("parseMetadata", e);
							ActivityLog.updateActionLog("SyncError", "", "Commit Error " + e.StackTrace, CommFunc.SyncId, "", "", "", "");
                            throw e;
						}
                    }
                }

                // Attachment and report downloads run only for incremental syncs and only if
                // parseData saw a downloadable attachment section in this response.
                if (!reloadAll)
                {
                    if (_downloadAttachments)
                    {
                        await DownloadAutomaticallyDownloadedAttachmentContent(extractAttachmentsb);
                    }

                    if (_downloadHTMLReports)
                    {
                        await DownloadAutomaticallyDownloadedHTMLReports(extractAttachmentsb);
                    }
                }
                var postParse = DateTime.Now;
                TimeSpan pt = postParse.Subtract(preParse);
                Logger.Debug("parseResponse", "Time to parse response: " + pt.TotalMilliseconds + " ms.");

                return (queryLocator, hasOtherDataThanQueryLocator);
            }
        }

		/// <summary>
		/// Analytics sections go to SqliteConn3 and data and delete sections to SqliteConn; returns
		/// the last query locator, or "DONE" if a general exception stopped parsing.
		/// </summary>
		public static string parseAnalytics(SQLiteConnection conn, StreamReader inputStream)
		{
			string queryLocator = null;

            var preParse = DateTime.Now;

			string input = "";
			try
            {
                // A transaction is begun here on SqliteConn3; the finally block commits both the
                // passed conn and SqliteConn3.
                DbConnectionProvider.SqliteConn3.BeginTransaction();
                var unknownData = new StringBuilder();
                while ((input = inputStream.ReadLine()) != null)
				{
					if (input.StartsWith(BeginAnalyticDataToken))
					{
                        // analytics data downloaded into SqliteConn3 database to keep it separated from online database (SqliteConn).
                        ParseAnalyticsData(conn, DbConnectionProvider.SqliteConn3, input, inputStream);
						continue;
					}
					if (input.StartsWith(NoAccessBeginToken))
					{
						// Passing false means no-access object names are never recorded during
						// analytics parsing; the section body is only logged.
						parseNoAccess(input, inputStream, false);
						continue;
					}
					if (input.StartsWith(QueryLocatorToken))
					{
						string[] inputArray = input.Split(':');
						queryLocator = string.Join(":", inputArray.Skip(2));
						continue;
					}
					if (input.StartsWith(BeginErrorToken))
					{
						parseError(input, inputStream);
						continue;
					}
					if (input.StartsWith(DataBeginToken))
					{
                        // Each data section gets its own transaction on SqliteConn, committed in
                        // the finally even if parseData throws; commit failures are logged, not
                        // rethrown, and parseData's result is not checked.
                        try
                        {
                            DbConnectionProvider.SqliteConn.BeginTransaction();
                            parseData(DbConnectionProvider.SqliteConn, input, inputStream, false);
                        }
                        finally
                        {
                            try
                            {
                                DbConnectionProvider.SqliteConn.Commit();
                            }
                            catch (Exception ex) {
							Logger.WriteException("parseAnalytics", ex);
							ActivityLog.updateActionLog("SyncError", "", "Error parsing Analytics. " + ex.StackTrace, CommFunc.SyncId, "", "", "", "");
						}
                        }
						continue;
					}
					if (input.StartsWith(DeleteBeginToken))
					{
                        // Delete sections also write to SqliteConn, outside the per-section
                        // transaction used for data sections.
                        parseDelete(DbConnectionProvider.SqliteConn, input, inputStream);
                        continue;
					}
					if (input.StartsWith(LastUpdTsToken))
					{
						// Same 11-character offset as in parseMetadata, but here the timestamp is
						// accepted without any error or mode check.
						timestamp = input.Substring(11);
						ReceivedTimestamp = true;
						continue;
					}
					if (!string.IsNullOrEmpty(input))
					{
						unknownData.AppendLine(input);
					}
				}

				// Unlike parseMetadata, unknown lines are only logged and the locator is still
				// returned.
				if (unknownData.Length > 0)
				{
					Logger.Info("Unknown response", unknownData.ToString());
				}
			}
			catch (ParseException pe)
			{
				throw pe;
			}
			catch (OutOfMemoryException e) {
				// Out-of-memory errors are logged, noted in the action log and rethrown after the
				// finally commits.
				Logger.WriteException("Parsing Analytics Sync", e);
				ActivityLog.updateActionLog("Sync", "", "Out of Memory error while parsing Analytics Sync", ActivityLog.logid.SyncError);
				throw e;
			}
			catch (Exception e)
			{
				// Any other failure ends parsing and replaces the locator with "DONE".
				Logger.Error("Parsing Analytics Sync", e.Message);
				Logger.Info("Parsing Analytics Sync", e.StackTrace);
				queryLocator = "DONE";
			}
			finally
            {
                // Runs on every exit; an exception thrown by either commit escapes the method.
                conn.Commit();
                DbConnectionProvider.SqliteConn3.Commit();
            }

            var postParse = DateTime.Now;
			TimeSpan pt = postParse.Subtract(preParse);
			Logger.Debug("parseAnalyticsResponse", "Time to parse response: " + pt.TotalMilliseconds + " ms.");

			return queryLocator;
		}

		/// <summary>
		/// Reads the user JSON up to the ENDUSER marker, checks that it deserializes, then stores
		/// the raw text in UserInfo, or UserInfo_b on reloadAll, keyed by the user name from the
		/// JSON.
		/// </summary>
		public static bool parseUser(SQLiteConnection conn, string input, StreamReader inputStream, bool reloadAll)
		{
			string endToken = ParseUtils.EndUserToken;
			StringBuilder sb = new StringBuilder();
			input = inputStream.ReadLine();
			// Lines are joined without separators. A null line ends the loop because null == false
			// is false, so a truncated stream parses whatever arrived.
			while (input?.StartsWith(endToken.TrimEnd(':')) == false)
			{
				sb.Append(input);
				try
				{
					input = inputStream.ReadLine();
				}
				catch (Exception e)
				{
					Logger.WriteException("parseUser", e);
					ActivityLog.updateActionLog("SyncError", "", "Error: failed to parse user", CommFunc.SyncId, "", "", "", "");
					return false;
				}
			}

			// Deserialization failure returns false before anything is written or counted.
			var userInfoResult = parseGetUserInfoResult(sb.ToString());
			if (userInfoResult == null)
			{
				ActivityLog.updateActionLog("SyncError", "", "Error: failed to parse user", CommFunc.SyncId, "", "", "", "");
				return false;
			}

			// The stored value is the JSON text as received, compressed and base64-encoded by
			// CompassedDataAndToBase64String, not a re-serialized GetUserInfoResult.
			CommFunc.DownloadCount++;
			var base64String = SerializeUtility.CompassedDataAndToBase64String(sb.ToString());
			var tableName = "UserInfo";
			if (reloadAll) tableName += "_b";

			var cmd = conn.CreateCommand();

			// Upsert by lookup: an existing row is updated with a case-insensitive match on User,
			// otherwise a new row is inserted; write errors are logged and the method still
			// returns true.
			if (MetadataDbService.IsExistingRow(tableName, "User", userInfoResult.userName, conn))
			{ // update
				try
				{
					cmd.CommandText = "update " + tableName + " SET Data=:1 WHERE User=:2 COLLATE NOCASE";
					cmd.Bind(":1", base64String);
					cmd.Bind(":2", userInfoResult.userName);
					cmd.ExecuteNonQuery();
					Logger.Debug("parseUser", "update GetUserInfoResult for " + userInfoResult.userName);
				}
				catch (Exception e)
				{
					Logger.WriteException("parseUser", e);
					ActivityLog.updateActionLog("SyncError", "", "Error: failed to update user");
				}
			}
			else
			{
				try
				{
					cmd.CommandText = "insert into " + tableName + " (User, Data) values (:1, :2) ";
					cmd.Bind(":1", userInfoResult.userName);
					cmd.Bind(":2", base64String);
					cmd.ExecuteNonQuery();
					Logger.Debug("parseUser", "insert GetUserInfoResult for " + userInfoResult.userName);
				}
				catch (Exception e)
				{
					Logger.WriteException("parseUser", e);
					ActivityLog.updateActionLog("SyncError", "", "Error: failed to insert user", CommFunc.SyncId, "", "", "", "");
				}
			}

			UpdateDownloadCount(true);
			return true;
		}

		/// <summary>
		/// Stores layout JSON per object with its CRC, skipping storage when the CRC is "0"; it
		/// returns true in every path that completes, so callers cannot tell a stored layout from a
		/// skipped one.
		/// </summary>
		public static bool parseLayout(SQLiteConnection conn, string input, StreamReader inputStream, bool reloadAll, bool saveDescribeAsNew)
		{
			string[] inputArray = input.Split(':');
			string objectName = inputArray[2];
            // For a header like ":BEGINLAYOUT:obj:CRC32:123" the split parts are "",
            // "BEGINLAYOUT", "obj", "CRC32", "123"; a header with fewer than five parts gets CRC
            // "0".
            var crc32 = inputArray.Count() > 4 ? inputArray[4] : "0";

			var cmd = conn.CreateCommand();

			string endToken = ParseUtils.EndLayoutToken;
			StringBuilder sb = new StringBuilder();
			// Body lines are kept with line breaks, unlike parseUser; a read error ends the loop
			// with the text gathered so far.
			input = inputStream.ReadLine();
			while (input.StartsWith(endToken.TrimEnd(':')) == false)
			{
				sb.AppendLine(input);
				try
				{
					input = inputStream.ReadLine();
				}
				catch (Exception e)
				{
					Logger.WriteException("parseLayout", e);
					break;
				}
			}

            // A CRC of "0" means the body has been consumed but nothing is parsed, stored or
            // counted.
            if (crc32.Trim().Equals("0")) return true;

            var jsonForObject = sb.ToString();
            
            var metadataResult = parseDescribeLayout(conn, jsonForObject);
            // An unparseable layout is logged and counted in the progress display, but the method
            // still reports success.
            if (metadataResult == null) {
                ActivityLog.updateActionLog("Sync", "", "Error: failed to parse DescribeLayout for " + objectName, ActivityLog.logid.LayoutUpdateError);
                UpdateDownloadCount(true);
                return true;
            }

            CommFunc.DownloadCount++;
            var base64String = SerializeUtility.CompassedDataAndToBase64String(jsonForObject);

			// saveDescribeAsNew takes precedence: with both flags set the target is
			// DescribeLayoutNew, with only reloadAll it is DescribeLayout_b, otherwise
			// DescribeLayout.
			var tableName = "DescribeLayout";
			if (reloadAll) tableName += "_b";
			if (saveDescribeAsNew) tableName = "DescribeLayoutNew";

            if (MetadataDbService.IsExistingRow(tableName, "ObjectName", objectName, conn))
            { // update
                try
                {
                    cmd.CommandText = "update " + tableName + " SET CRC=:1, Data=:2 WHERE ObjectName=:3";
                    cmd.Bind(":1", crc32);
                    cmd.Bind(":2", base64String);
                    cmd.Bind(":3", objectName);
                    cmd.ExecuteNonQuery();
                    Logger.Debug("parseLayout", "update DescribeLayout for " + objectName);
                }
                catch (Exception e)
                {
                    Logger.WriteException("parseLayout", e);
					ActivityLog.updateActionLog ("Sync", "", "Error: failed to parse DescribeLayout for " + objectName, ActivityLog.logid.LayoutUpdateError);
                }
            }
            else
            {
                try
                {
                    cmd.CommandText = "insert into " + tableName + " (ObjectName, CRC, Data) values (:1, :2, :3) ";
                    cmd.Bind(":1", objectName);
                    cmd.Bind(":2", crc32);
                    cmd.Bind(":3", base64String);
                    cmd.ExecuteNonQuery();
                    Logger.Debug("parseLayout", "insert DescribeLayout for " + objectName);
                }
                catch (Exception e)
                {
					Logger.Error("parseLayout", e.Message);
					Logger.Info("parseLayout", e.StackTrace);
					ActivityLog.updateActionLog ("Sync", "", "Error: failed to parse DescribeLayout for " + objectName, ActivityLog.logid.LayoutUpdateError);
                }
            }

			UpdateDownloadCount(true);
			return true;

        }

        /// <summary>
        /// Stores one object describe. The header must split into 4, 5 or 6 parts; otherwise false
        /// is returned, which makes parseMetadata abort with RESPONSE_ERROR.
        /// </summary>
        public static bool parseDescribe(SQLiteConnectionWithLock conn, string input, StreamReader inputStream, bool saveDescribeAsNew, bool reloadAll)
        {
			string[] inputArray = input.Split (':');
			if (inputArray.Length != 5 && inputArray.Length != 4 && inputArray.Length != 6) return false;
                
            var metadataProvider = MetadataProvider;
            SQLiteCommand cmd = conn.CreateCommand();
			if (inputArray [1].Equals("BEGINSOBJECT"))
			{
				string objectName = inputArray[2];
				string crc32IsEqual = inputArray[3];

                // When saving as new, every described object is added to Access, whether or not
                // its CRC matched.
                if (saveDescribeAsNew) _access.Add(objectName);

                if (crc32IsEqual.Equals("MATCHES"))
                {
                    // For ":BEGINSOBJECT:obj:MATCHES:IDSYNC" the end line is
                    // ":ENDSOBJECT:obj:MATCHES" and obj is added to IdSyncObjects; nothing is
                    // stored or counted because the local copy is unchanged.
                    string endToken = "" + ParseUtils.EndsObjectToken + inputArray [2] + ":MATCHES";
                    if (inputArray.Length > 4 && inputArray[4].Equals("IDSYNC"))
                    {
                        CommFunc.IdSyncObjects.Add(inputArray[2]); 
                    }
					while (input.StartsWith (endToken) == false) {
						input = inputStream.ReadLine ();
					} 
					return true;
				}
                
                // A changed describe needs the CRC value in the fifth part, e.g.
                // ":BEGINSOBJECT:obj:X:crc" ends at ":ENDSOBJECT:obj:CRC32:crc", with an optional
                // sixth part IDSYNC.
                if (inputArray.Length < 5) return false;

                var crc32 = inputArray.Count() > 4 ? inputArray[4] : "0";
				string endToken2 = "" + ParseUtils.EndsObjectToken + inputArray [2] + ParseUtils.Crc32Token + inputArray [4];
                if (inputArray.Length > 5 && inputArray [5].Equals ("IDSYNC")) {
                    CommFunc.IdSyncObjects.Add(inputArray[2]);
                } 
                StringBuilder jsonObjDescribe = new StringBuilder();
                input = inputStream.ReadLine();
                while (input.StartsWith(endToken2.TrimEnd(':')) == false)
                {
                    jsonObjDescribe.AppendLine(input);
                    try
                    {
                        input = inputStream.ReadLine();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("parseDescribe", e);
                        break;
                    }
                }

                // The JSON is deserialized, each field gets IsCustom from the evaluator, and the
                // object is re-serialized with MetaSerializeJson, so the stored form carries
                // IsCustom; a null result is logged and skipped.
                var describeObjectResult = parseDescribeObject(conn, jsonObjDescribe.ToString());
                if (describeObjectResult != null)
				{
                    foreach (var field in describeObjectResult.Fields) {
                        field.IsCustom = _customFieldEvaluator.IsCustom(describeObjectResult.Name, field.Name);
                    }
                    var value = (CommFunc.DownloadCount += 1);
                
					var base64String = SerializeUtility.MetaSerializeJson(describeObjectResult);
                     

					// Saving as new records the object as shape-changed and inserts into
					// DescribeObjectNew without an existence check; otherwise the describe is
					// upserted into DescribeObject_b, whatever the value of reloadAll.
					if (saveDescribeAsNew)
					{
                        try{
						    CommFunc.ShapeChangedObjects.Add(objectName);
						    cmd.CommandText = "insert into DescribeObjectNew(ObjectName, CRC, Data) values (:1, :2, :3) ";
						    cmd.Bind(":1", objectName);
						    cmd.Bind(":2", crc32);
						    cmd.Bind(":3", base64String);
						    cmd.ExecuteNonQuery();
						    Logger.Debug("parseDescribe", "insert DescribeObjectNew for " + describeObjectResult.Name);
                        } catch (Exception e) {
                            Logger.WriteException("parseDescribe", e);
                        }
					}
					else if (MetadataDbService.IsExistingRow("DescribeObject_b", "ObjectName", objectName, conn))
					{ // update
						// Update and insert failures are logged per object; parsing continues with
						// the next section.
						try
						{
							cmd.CommandText = "update DescribeObject_b SET CRC=:1, Data=:2 WHERE ObjectName=:3";
							cmd.Bind(":1", crc32);
							cmd.Bind(":2", base64String);
							cmd.Bind(":3", objectName);
							cmd.ExecuteNonQuery();
							Logger.Debug("parseDescribe", "update DescribeObject for " + describeObjectResult.Name);
						}
						catch (Exception e)
						{
							Logger.WriteException("parseDescribe", e);
							ActivityLog.updateActionLog("Sync", "", "Error: failed to parse DescribeObject for " + objectName, ActivityLog.logid.ObjectUpdateError);
						}
					}
					else
					{
						try
						{
							cmd.CommandText = "insert into DescribeObject_b (ObjectName, CRC, Data) values (:1, :2, :3) ";
							cmd.Bind(":1", objectName);
							cmd.Bind(":2", crc32);
							cmd.Bind(":3", base64String);
							cmd.ExecuteNonQuery();
							Logger.Debug("parseDescribe", "insert DescribeObject for " + describeObjectResult.Name);
						}
						catch (Exception e)
						{
							Logger.WriteException("parseDescribe", e);
							ActivityLog.updateActionLog("Sync", "", "Error: failed to parse DescribeObject for " + objectName, ActivityLog.logid.ObjectUpdateError);
						}
					}
					
					// The cached describe is cleared so later lookups read the stored version; in
					// new mode the cache is cleared before CreateBTable, in normal mode after it.
					if (saveDescribeAsNew)
					{
                        metadataProvider.ClearDescribeObjectCache(objectName);
                        // createBTable will recreate the table in DescribeObjectNew, but we don't want that on shape changed or discrepancy.
                        if (!crc32IsEqual.Equals("MATCHES")) MetadataDbService.CreateBTable(objectName, conn);
                    } else
					{
						MetadataDbService.CreateBTable(objectName, conn);
                        metadataProvider.ClearDescribeObjectCache(objectName);
                    }
				}
				else
				{
					// A describe that fails to deserialize is logged, yet the method still returns
					// true, so parseMetadata continues.
					ActivityLog.updateActionLog("Sync", "", "Error: failed to parse DescribeObject for " + objectName, ActivityLog.logid.ObjectUpdateError);
				}
			}

			// Every non-MATCHES path ends here, forcing a progress refresh.
			UpdateDownloadCount(true);
            return true;

        }
        
        /// <summary>
        /// Header form ":DATABEGIN:obj[-suffix]:TYPE[:DOWNLOAD]"; for
        /// ":DATABEGIN:attachment__sys-html_report__v:REFRESH:DOWNLOAD" this gives objectName
        /// attachment__sys, suffix html_report__v, updateType REFRESH and isDownload true. Returns
        /// false only when an insert fails with a non-duplicate error or an unexpected exception.
        /// </summary>
        public static bool parseData(SQLiteConnectionWithLock conn, string input, StreamReader inputStream, bool reloadAll)
        {
            var inputArray = input.Split(':');
		    var objectName = inputArray[2];
		    var conditionalObjValue = string.Empty;

			//	process ":FULLSYNC:..." versus ":DATA-object:..."
		    if (objectName.Contains("-"))
		    {
			    // Only the parts on either side of the first '-' are kept; a third part after a
			    // second '-' is dropped.
			    string [] splits = objectName.Split('-');
			    objectName = splits [0];
			    conditionalObjValue = splits [1];
		    }
		    
            var updateType = string.Empty;
            var isDownload = false;
            if (inputArray.Length > 3)
            {
                updateType = inputArray[3];
            }
            if (inputArray.Length > 4)
            {
                isDownload = "DOWNLOAD".Equals(inputArray[4]);
            }
			
            // The first section for an object in this sync creates its _b table and records the
            // update type. SYNC goes to Synced, REFRESH to Refreshed, and unknown types are logged
            // and not recorded, so the table is prepared again on the next section.
            if (!_refreshed.Contains(objectName) && !_synced.Contains(objectName))
            {
                MetadataDbService.CreateBTable(objectName, conn);
                if (updateType.Equals("SYNC"))
                    _synced.Add(objectName);
                else if (updateType.Equals("REFRESH"))
                {
                    // attachment__sys is recorded as synced even on REFRESH, so parseDelete still
                    // applies its delete sections; the suffix names the object whose attachments
                    // are refreshed.
                    if (objectName == "attachment__sys")
                    {
                        _synced.Add(objectName);
                        if (conditionalObjValue.IsSomething())
                            RefreshAttachmentObjects.Add(conditionalObjValue);
                    }
                    else
                    {
                        _refreshed.Add(objectName);
                    }
                }
                else
                {
                    ActivityLog.updateActionLog("SyncError", "", "ERROR: unknown update type: '" + updateType + "'", CommFunc.SyncId, "", "", "", "", ActivityLog.logid.UnknownUpdateType);
                }
            }
            string endToken = DataEndToken;
            var sb = new StringBuilder();
            // The header line gets "\n\r" appended before it is checked and parsed, and it becomes
            // the first row of the CSV text built below; a section whose first line is the end
            // marker stores nothing.
            input = inputStream.ReadLine() + '\n' + '\r';
            if (input.StartsWith(endToken.TrimEnd(':'))) return true;

            var fieldNames = parseCSV(input);
            // Remove Tracking Fields
            fieldNames.Remove("systemmodstamp__v");
            fieldNames.Remove("country_reference__v");

            var scientificNotationFields = new HashSet<string>();
            DescribeObjectResult ObjectResult = null;
            var metadataProvider = MetadataProvider;
            var metadataDbService = MetadataDbService;

            // The describe used for typing comes from DescribeObjectNew first, then
            // DescribeObject, then DescribeObject_b, taking the first table that exists and has
            // the object.
            if (metadataDbService.DoesTableExist("DescribeObjectNew", conn))
            {
                ObjectResult = metadataProvider.GetDescribeObjectNewResult(objectName, conn);
            }
            if (ObjectResult == null &&
                metadataDbService.DoesTableExist("DescribeObject", conn))
            {
                ObjectResult = metadataProvider.GetDescribeObjectResult(objectName, conn);
            }
            if (ObjectResult == null &&
                metadataDbService.DoesTableExist("DescribeObject_b", conn))
            {
                ObjectResult = metadataProvider.GetDescribeObjectBResult(objectName, conn);
            }
            int? attachmentIdIdx = null;
            if (ObjectResult != null)
            {
                // One pass over the header finds the first attachment_id__sys column and marks
                // columns whose empty values must not be written: fields missing from the describe
                // are never marked.
                for (var i = 0; i < fieldNames.Count; i++)
                {
                    if (attachmentIdIdx == null && "attachment_id__sys".Equals(fieldNames[i]))
                    {
                        attachmentIdIdx = i;
                    }
                    foreach (var field in ObjectResult.Fields)
                    {
                        if (field.Name == fieldNames[i])
                        {
                            // Number fields that are not currency and have scale 0 or precision
                            // under 15 stay unmarked. A currency field, a number with scale 2 and
                            // precision 18, or any non-number field is marked.
                            if (field.IsNumberFieldType && field.Type != FieldType.Currency &&
                                (field.Scale == 0 || field.Precision < 15)) break;
                            scientificNotationFields.Add(fieldNames[i]);
                            break;
                        }
                    }
                }
            }

            sb.Append(input);
            input = inputStream.ReadLine();
            // Body rows are buffered with line breaks; warning blocks inside the section are
            // handed to parseWarning and kept out of the CSV text, and a read error ends the
            // section early.
            while (input.StartsWith(endToken.TrimEnd(':')) == false)
            {
                if (input.StartsWith(BeginWarningToken))
                {
                    parseWarning(input, inputStream);
                }
                else
                {
                    sb.AppendLine(input);
                    if (!input.Equals(""))
                    {
                        // Sync statistics are counted per raw line; call2__v lines count only when
                        // they end with a quote, so a quoted field spanning several lines counts
                        // once.
                        if (objectName.Equals("call2__v") && input.EndsWith("\""))
                        {
                            if (CommFunc.SyncStats != null) CommFunc.SyncStats.Calls++;
                        }
                        else if (objectName.Equals("account__v"))
                        {
                            if (CommFunc.SyncStats != null) CommFunc.SyncStats.Accounts++;
                        }
                        else if (objectName.Equals("person__sys"))
                        {
                            if (CommFunc.SyncStats != null) CommFunc.SyncStats.Persons++;
                        }
                        else if (objectName.Equals("Document"))
                        {
                            if (CommFunc.SyncStats != null) CommFunc.SyncStats.Documents++;
                        }
                        else if (objectName.Equals("attachment__sys"))
                        {
                            if (CommFunc.SyncStats != null) ++CommFunc.SyncStats.Attachments;
                            if (isDownload && attachmentIdIdx != null)
                            {
                                // The attachment id is taken by a plain comma split of the raw
                                // line at the header index, and is queued only for DOWNLOAD
                                // sections; the suffix html_report__v routes it to the report
                                // list.
                                var attachmentData = input.Split(',');
                                if (attachmentData.Length > attachmentIdIdx)
                                {
                                    if (conditionalObjValue.Equals("html_report__v"))
                                    {
                                        _htmlReportsToDownload.Add(attachmentData[(int)attachmentIdIdx]);
                                    }
                                    else
                                    {
                                        _attachmentsToDownload.Add(attachmentData[(int)attachmentIdIdx]);
                                    }
                                }
                            }
                        }
                        else if (objectName.Equals("benefit_design__v") || objectName.Equals("benefit_design_line__v"))
                        {
                            if (CommFunc.SyncStats != null) CommFunc.SyncStats.Analytics++;
                        }
                    }
                }

                try
                {
                    input = inputStream.ReadLine();
                }
                catch (Exception e)
                {
                    Logger.WriteException("parseData", e);
                    break;
                }
            }

            if (objectName.Equals("call2__v") && CommFunc.SyncStats != null && CommFunc.SyncStats.Calls > 0)
            {
				ActivityLog.updateActionLog("Sync", "", "Receiving " + CommFunc.SyncStats.Calls + (CommFunc.SyncStats.Calls == 1 ? " Call." : " Calls."), ActivityLog.logid.CallReceived);
            }

            try
            {
                // The whole buffered section, header included, is parsed as CSV. Each record is
                // bound positionally and inserted with REPLACE into obj_b, and the download count
                // rises by one per record.
                if (fieldNames.Count > 0)
                {
                    using (var reader = new CsvReader(sb.ToString(), true, ","))
                    {
                        var cmd = conn.CreateCommand();
                        long num = 0;
                        Dictionary<string, string> record = null;
                        while (reader.ReadNextRecord(out record))
                        {
                            num++;
                            CommFunc.DownloadCount += 1;
                            int idx = 1;
                            var newFieldNames = new List<string>();
                            // The command object is reused for every record, so old bindings are
                            // cleared first; the command text is rebuilt per record because the
                            // column list can differ.
                            cmd.ClearBinding();

                            foreach (var entry in fieldNames)
                            {
                                // Names that are empty, contain '.', or start with '[' are
                                // skipped, so no binding slot is used for them.
                                var data = record[entry];
                                if (string.IsNullOrEmpty(entry) || entry.Contains(".") || entry.StartsWith("["))
                                    continue;
                                // An empty value in a marked column is left out entirely, so that
                                // column gets its default rather than an empty string.
                                if (data == "" && scientificNotationFields.Contains(entry)) continue;
                                newFieldNames.Add(entry);
                                cmd.Bind(":" + idx, data);
                                idx++;
                            }

                            try
                            {
                                // Must run before the insert text is built, because it may append
                                // "id" to the column list at the next bind number.
                                PopulateIdDataToAttachmentCmdBindingAndParams(objectName, newFieldNames, record, cmd);

                                cmd.CommandText = buildInsertStatement(objectName + "_b", newFieldNames);
                                
                                cmd.ExecuteNonQuery();
                            }
                            catch (SQLiteException e)
                            {
                                // Constraint violations are logged as duplicates and the record is
                                // skipped; any other failure stops the section with false, after
                                // the whole section has already been read from the stream.
                                if (e.Result == SQLite3.Result.Constraint)
                                {
                                    Logger.Warn("parseData", "Duplicate ID found:" + record.Values.FirstOrDefault());
                                }
                                else
                                {
                                    Logger.WriteException("parseData", e);
                                    Logger.Error("failed SQL", cmd.CommandText);
                                    ActivityLog.updateActionLog("Sync", "ParseData", e.Message);
                                    return false;
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.WriteException("parseData", e);
                                ActivityLog.updateActionLog("Sync", "ParseData", e.Message);
                                return false;
                            }
                            
                            // Unforced updates are throttled to one per 100 ms; the forced call
                            // after the loop shows the final count.
                            UpdateDownloadCount(false);
                        }
                        UpdateDownloadCount(true);
                    }
                }
                else if (sb.Length > 0)
                {
                    // Without a header row, buffered text that starts with the error marker is
                    // logged as a failed download for the object.
                    if (sb.ToString().StartsWith(BeginErrorToken))
                    {
                        Logger.Error("parseData", "Data download failed for " + objectName);
                        Logger.Error("parseData", sb.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("parseData", e);
            }

			// Download flags are raised only when the attachment section had a header and was
			// marked DOWNLOAD; the suffix html_report__v selects report downloads instead of
			// attachment downloads.
			if (objectName.Equals("attachment__sys") && fieldNames.Any() && isDownload)
            {
                if ("html_report__v".Equals(conditionalObjValue))
                {
                    _downloadHTMLReports = true;
                }
                else
                {
                    _downloadAttachments = true;
                }
                extractAttachmentsb = true ;
            }

            return true;
        }

        /// <summary>
        /// Copies an analytics CSV section into obj_b on conn3 in batches, creating the table the
        /// first time the object is seen in this sync; returns false if any insert fails.
        /// </summary>
        public static bool ParseAnalyticsData(SQLiteConnection conn, SQLiteConnection conn3, string input, StreamReader inputStream)
        {
            var cmd3 = conn3.CreateCommand();
            var objectName = input.Split(':')[2];

            var endToken = ParseUtils.EndAnalyticDataToken;

        
            // As in parseData, the header gets "\n\r" appended and is kept so each batch can be
            // prefixed with it and parsed as a complete CSV text.
            input = inputStream.ReadLine() + '\n' + '\r';
            if (input.StartsWith(endToken.TrimEnd(':'))) return true;

            var columnNames = parseCSV(input);

            var inputHeaderLine = input;

            // The insert text depends only on the header columns; it is set here and rebuilt with
            // the same text for each record.
            cmd3.CommandText = buildInsertStatement(objectName + "_b", columnNames);
            Logger.Debug("SQL", cmd3.CommandText);

            input = inputStream.ReadLine();
            while (input.StartsWith(endToken.TrimEnd(':')) == false)
            {
                var sw = new Stopwatch();
                sw.Start();
                // Each batch starts with the header line followed by up to 10,000 rows; the row
                // that stopped a batch has already been read and starts the next one.
                var sb = new StringBuilder();
                sb.Append(inputHeaderLine);
                var count = 0;
                while (input.StartsWith(endToken.TrimEnd(':')) == false)
                {
                    sb.AppendLine(input);
                    count++;
                    try
                    {
                        input = inputStream.ReadLine();
                    }
                    catch (Exception e)
                    {
                        Logger.Error("parseData", e.Message);
                        Logger.Info("parseData", e.StackTrace);
                        break;
                    }

                    // Caps memory per batch: 25,000 rows become batches of 10,000, 10,000 and
                    // 5,000, each parsed and inserted before more lines are read.
                    if (count >= 10000)
                    {
                        break;
                    }
                }

                // The table is created once per object per sync, after the first batch is buffered
                // and before any insert; the name goes into Refreshed.
                if (!_refreshed.Contains(objectName))
                {
                    MetadataDbService.CreateAnalyticsBTable(conn, conn3, objectName, columnNames);
                    _refreshed.Add(objectName);
                }

                try
                {
                    if (columnNames.Count > 0)
                    {
                        // The batch is turned into UTF-8 bytes and read back through a
                        // StreamReader so CsvReader parses from a stream; the elapsed time logged
                        // next covers buffering plus reader setup.
                        var responseBytes = Encoding.UTF8.GetBytes(sb.ToString());
                        Logger.Debug("Analytics Sync", "Parsing " + responseBytes.Length + " bytes.");
                        using (var stream = new MemoryStream(responseBytes))
                        using (var sr = new StreamReader(stream))
                        using (var reader = new CsvReader(sr, true, ","))
                        {
                            sw.Stop();
                            Logger.Debug("Analytics Sync", "Time to initialize CsvReader: " + sw.Elapsed.TotalMilliseconds + " ms.");

                            sw.Restart();
                            var rows = 0;
                            Dictionary<string, string> record = null;
                            var idx = 1;

                            while (reader.ReadNextRecord(out record))
                            {
                                idx = 1;
                                cmd3.ClearBinding();
                                var newColumnNames = new List<string>();

                                foreach (var column in columnNames)
                                {
                                    var data = record[column];
                                    
                                    newColumnNames.Add(column);
                                    cmd3.Bind(":" + idx, data);

                                    idx++;
                                }

                                try
                                {
                                    // Every header column is bound, including empty values, so the
                                    // bind numbers always match the column list.
                                    cmd3.CommandText = buildInsertStatement(objectName + "_b", newColumnNames);
                                    cmd3.ExecuteNonQuery();
                                    rows++;
                                }
                                catch (SQLiteException e)
                                {
                                    // Any failed insert disposes the command and returns false at
                                    // once, leaving the remaining rows of the section unread by
                                    // this method.
                                    Logger.WriteException("parseAnalyticsData", e);
									Logger.Error("failed SQL", cmd3.CommandText);
                                    cmd3.Dispose();
									return false;
								}
								catch (Exception e)
								{
									Logger.WriteException("parseAnalyticsData", e);
									Logger.Error("failed SQL", cmd3.CommandText);
									cmd3.Dispose();
									return false;
                                }
                            }

                            sw.Stop();
                            Logger.Debug("Analytics Sync",
                                "Time to insert " + rows + " rows: " + sw.Elapsed.TotalMilliseconds + " ms.");

							if (CommFunc.SyncStats != null) {
								CommFunc.SyncStats.Analytics += rows;
							}
						}
                    }
                    else if (sb.Length > 0)
                    {
                        if (sb.ToString().StartsWith(BeginErrorToken))
                        {
                            Logger.Error("parseAnalyticsData", "Data download failed for " + objectName);
                            Logger.Error("parseAnalyticsData", sb.ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("parseAnalyticsData", e);
                }
            }
            cmd3.Dispose();
            return true;
        }

		/// <summary>
		/// Gives attachment__sys records an id when the column list has attachment_id__sys but no
		/// id, copying the attachment id into id.
		/// </summary>
		private static void PopulateIdDataToAttachmentCmdBindingAndParams(string sObjectName, List<string> paramFields, Dictionary<string, string> record, SQLiteCommand cmd)
		{
			if (sObjectName != "attachment__sys" || paramFields.Contains("id") || !paramFields.Contains("attachment_id__sys"))
			{
				return;
			}

			// "id" is appended last and bound at the new count: with five bound columns it becomes
			// the sixth, bound as :6, matching the numbering buildInsertStatement uses.
			if (record.TryGetValue("attachment_id__sys", out string attachmentIdValue) && !string.IsNullOrEmpty(attachmentIdValue))
			{
				paramFields.Add("id");
				cmd.Bind(":" + paramFields.Count, attachmentIdValue);
			}
		}

        // builds an SQLite INSERT statement given an sObject name and the data 
        public static string buildInsertStatement(string sObjectName, List<string> fieldNames)
        {
            // For ("x_b", ["id", "name"]) this yields "Replace into x_b (<id>,<name>) values
            // (:1,:2)" with each name passed through DBUtils.Esc; REPLACE overwrites a row with
            // the same key instead of failing.
            var sb = new StringBuilder("Replace into ");
            sb.Append(sObjectName).Append(" (");
            var sb2 = new StringBuilder(" values (");
            var first = true;
            var bindIdx = 1;
            foreach (var name in fieldNames)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(",");
                    sb2.Append(",");
                }

                // Only column names are written into the SQL text; every value is passed
                // separately by bind number.
                sb.Append(DBUtils.Esc(name));
                sb2.Append(":").Append(bindIdx);

                bindIdx++;
            }

            sb2.Append(")");
            sb.Append(")").Append(sb2);
            return sb.ToString();
        }
        
        /// <summary>
        /// Marks the ids listed in a delete section as deleted in obj_b and returns true on every
        /// path.
        /// </summary>
        public static bool parseDelete(SQLiteConnectionWithLock conn, string input, StreamReader inputStream)
        {
			string endToken = ParseUtils.DeleteEndToken;
			string objectName = input.Split(':')[2];
			// An object seen first in a delete section gets its _b table and is recorded as
			// synced, so a later data section will not prepare the table again.
			if (!_synced.Contains(objectName) && !_refreshed.Contains(objectName) && !CommFunc.IdSyncObjects.Contains(objectName))
			{
				MetadataDbService.CreateBTable(objectName, conn);
				_synced.Add(objectName);
			}
            // Refreshed and id-synced objects skip deletes: the section is read to its end marker
            // and nothing is written.
            if (_refreshed.Contains(objectName) || CommFunc.IdSyncObjects.Contains(objectName))
            {
                while (input != null && !input.StartsWith(endToken.TrimEnd(':')))
                {
                    input = inputStream.ReadLine();
                }
                return true;
            }

            // REPLACE with only id and IsDeleted replaces any existing row with that id, so its
            // other columns are not carried over into the new row.
            var sb = new StringBuilder("Replace into ");
            sb.Append(objectName).Append("_b").Append(" (id, IsDeleted) values ( :1, 'true')");

            input = inputStream.ReadLine();
            var cmd = conn.CreateCommand();
            var c = 0;
            while (input != null && !input.StartsWith(endToken.TrimEnd(':')))
            {
                // Each non-empty line is one id; a failed write is logged and the loop moves on to
                // the next id.
                if (!string.IsNullOrEmpty(input))
                {
                    ++CommFunc.DownloadCount;
                    cmd.CommandText = sb.ToString();
                    cmd.Bind(":1", input);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        c++;
                    }
                    catch(Exception e)
                    {
                        Logger.WriteException("parseDelete", e);
                    }

                    UpdateDownloadCount(false);
                }

                input = inputStream.ReadLine();
            }

            UpdateDownloadCount(true);

			ActivityLog.updateActionLog("Sync", "", "Found and deleted " + (c - 1) + " rows for " + objectName, CommFunc.SyncId, "", "", "", "");
            return true;

        }

        /// <summary>
        /// Forced calls always report; unforced ones report only if more than 100 ms passed since
        /// the last report, and either way the timer restarts.
        /// </summary>
        private static void UpdateDownloadCount(bool forceUpdate = true)
        {
            if (forceUpdate || _updateTimer.ElapsedMilliseconds > 100)
            {
                _updateTimer.Restart();
                CommFunc.UpdateDownloadCount();
            }
        }

        /// <summary>
        /// Logs each line of a no-access section as a warning; the object name is recorded in
        /// NoAccess only during reloadAll, once per name.
        /// </summary>
        public static bool parseNoAccess(string input, StreamReader inputStream, bool reloadAll)
        {
			string endToken = ParseUtils.NoAccessEndToken;
			string objectName = input.Split(':')[2];

            if (reloadAll && !NoAccess.Contains(objectName))
            {
                NoAccess.Add(objectName);
            }

            input = inputStream.ReadLine();
            var c = 0;
            while (input != null && !input.StartsWith(endToken.TrimEnd(':')))
            {
                c++;
                Logger.Warn("NoAccess", input);
                input = inputStream.ReadLine();
            }

            return true;
        }

		/// <summary>
		/// Every line up to the end marker is logged, sent to the action log if non-empty, and
		/// collected; any collected line, even an empty one, makes the method throw ParseException
		/// with the collected text. Only an immediately closed block returns true.
		/// </summary>
		public static bool parseError(string input, StreamReader inputStream, bool isNitro = false)
		{
			string endToken = ParseUtils.EndErrorToken;

			input = inputStream.ReadLine();
			var c = 0;
			var sb = new StringBuilder();
			while (input != null && !input.StartsWith(endToken.TrimEnd(':')))
			{
				c++;
				Logger.Error("Error", input);
                // A line starting with "50K-" sets IsOverAccountLimit and stores the rest of the
                // line, e.g. "50K-abc" stores "abc", which is also what gets logged and collected.
                if (input.StartsWith("50K-"))
                {
                    CommFunc.IsOverAccountLimit = true;
                    input = input.Substring(4);
                    CommFunc.IsOverAccountErrorMessage = input;
                }
                sb.AppendLine(input);
                if (!string.IsNullOrEmpty(input))
                {
					ActivityLog.updateActionLog(isNitro?"VDS SyncError":"SyncError", "Error", input, CommFunc.SyncId, "", "", "", "", ActivityLog.logid.SyncErrorMessage);
                }
				input = inputStream.ReadLine();
			}

            if (sb.Length > 0)
            {
                throw new ParseException(sb.ToString());
            }

            return true;
		}

        /// <summary>
        /// The object type is the third colon-separated part of the header, or "unknown" when
        /// missing; each non-empty line is added to SyncWarnings and the action log, and the method
        /// never throws for a warning.
        /// </summary>
        public static bool parseWarning(string input, StreamReader inputStream, bool isNitro = false)
        {
			string endToken = ParseUtils.EndWarningToken;

            string[] inputArray = input.Split(':');

            var objectType = "unknown";
            if(inputArray.Length > 2)
            {
                objectType = inputArray[2];
            }

            input = inputStream.ReadLine();
           
            var sb = new StringBuilder();
            while (input != null && !input.StartsWith(endToken.TrimEnd(':')))
            {
                if (!string.IsNullOrEmpty(input))
                {
                    CommFunc.SyncWarnings.Add(input);
                    ActivityLog.updateActionLog(isNitro?"VDS SyncWarning":"SyncWarning", "", input, objectType, CommFunc.SyncId, "", "", "", ActivityLog.logid.SyncWarningMessage);
                }
                input = inputStream.ReadLine();
            }

            return true;
        }

		/// <summary>
		/// Stores agent metadata JSON and its CRC as two options; returns false only for a header
		/// that is neither the MATCHES form nor four parts long.
		/// </summary>
		public static bool parseAgent(SQLiteConnectionWithLock conn, string input, StreamReader inputStream)
		{
			string[] inputArray = input.Split(':');

            // ":BEGINAIAGENTS:MATCHES" splits into three parts; nothing is stored and the body is
            // skipped to the end marker.
            if (inputArray.Length == 3 && inputArray[2] == "MATCHES")
            {
                while(input != null && !input.StartsWith(EndAgentToken.TrimEnd(':')))
                {
                    input = inputStream.ReadLine();
                }
                return true;
            }

            if (inputArray.Length != 4)
            {
                return false;
            }

			// :BEGINAIAGENTS:CRC32:4139633297
            var crc32Value = inputArray[3];

			// Get the JSON information
            var jsonObjAgentDefEvents = new StringBuilder();
            input = inputStream.ReadLine();
            while (input != null && !input.StartsWith(EndAgentToken.TrimEnd(':')))
			{
				jsonObjAgentDefEvents.AppendLine(input);
				try
				{
					input = inputStream.ReadLine();
				}
				catch (Exception e)
				{
					Logger.WriteException("parseDescribe", e);
					break;
				}
			}

            // Both options are updated only if the JSON deserializes to a non-null
            // AIAgentMetadata; the JSON text is stored as received, and failures are logged while
            // the method still returns true.
            try {
                var allEventsSteps = Newtonsoft.Json.JsonConvert.DeserializeObject<AIAgentMetadata>(jsonObjAgentDefEvents.ToString());
                if (allEventsSteps != null) {
                    TortenexOptions.updateVodOption (TortenexOptions.AIAGENTMETA, jsonObjAgentDefEvents.ToString (), conn);
                    TortenexOptions.updateVodOption (TortenexOptions.AIAGENTCRC, crc32Value, conn);
                }
            } catch (Exception e) {
                Logger.WriteException("parseDescribe", e);
            }
			return true;
		}

        /// <summary>
        /// Keeps one LastSync_vod row with id 'key' and writes the timestamp into Timestamp, and
        /// also into RefreshTimestamp when isRefresh.
        /// </summary>
        public static void updateTimestamp(SQLiteConnection conn, string timestamp, bool isRefresh)
        {
            // If the lookup fails, idExists stays false and an insert of the 'key' row is tried
            // before the update.
            var cmd = conn.CreateCommand(string.Format("SELECT * FROM LastSync_vod WHERE id = '{0}'", "key"));
            
            bool idExists = false;
            try
            {
                using (var r = cmd.ExecuteReader())
                {
                    if (r.Read())
                    {
                        idExists = true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("updateTimestamp", e);
            }

            try
            {
                if (!idExists)
                {
                    cmd.CommandText = string.Format("INSERT INTO LastSync_vod(id) VALUES('{0}')", "key");
                    cmd.ExecuteNonQuery();
                }
                // Both columns use the same :1 parameter, so a refresh writes the identical value
                // into both.
                string fields = "Timestamp = :1";
                if (isRefresh)
                {
                    fields += ", RefreshTimestamp = :1";
                }
                cmd.CommandText = string.Format("UPDATE LastSync_vod SET {0} WHERE id='{1}'", fields, "key");
                cmd.Bind(":1", timestamp);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("updateTimestamp", e);
            }
        }

		/// <summary>
		/// The parse loops set this when they store a timestamp; callers can reset it between
		/// syncs.
		/// </summary>
		public static bool ReceivedTimestamp
		{
			get { return receivedTimestamp; }
			set { receivedTimestamp = value; }
		}

		/// <summary>
		/// Read-only outside this class; it holds the value from the last accepted LastUpdTs line
		/// and is never cleared here.
		/// </summary>
		public static string Timestamp 
		{ 
			get { return timestamp; }
		}

        /// <summary>
        /// These properties return the live static collections, not copies, so changes made by a
        /// caller affect the next parse.
        /// </summary>
        public static HashSet<string> Refreshed
        {
            get { return _refreshed;  }
        }

        public static List<string> NoAccess
        {
            get { return _noAccess; }
        }

        public static List<string> Access
        {
            get { return _access; }
        }

        public static HashSet<string> Synced
        {
            get { return _synced;  }
        }

        /// <summary>
        /// Sets the analytics sync period to end today: 23:59:59 local time, written in UTC as
        /// yyyy-MM-ddTHH:mm:ss.fffZ.
        /// </summary>
        public static void updateAnalyticsTimestamp(SQLiteConnection conn)
        {
            // Tomorrow's midnight minus one second is 23:59:59 local today; ToUniversalTime shifts
            // it, so at UTC+2 the stored text ends in 21:59:59.000Z, and invariant culture keeps
            // the digits and separators fixed.
            var endOfToday = DateTime.Today.AddDays(1).AddSeconds(-1).ToUniversalTime();
            updateAnalyticsTimestamp(conn, endOfToday.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes AnalyticsTimestamp on the 'key' row; any row at all in LastSync_vod counts as
        /// existing, and the update then targets id 'key'.
        /// </summary>
        public static void updateAnalyticsTimestamp(SQLiteConnection conn, string timestamp)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = "Select * from LastSync_vod";
            var idExists = false;
            try
            {
                using (var r = cmd.ExecuteReader())
                {
                    if (r.Read())
                    {
                        idExists = true;
                    }
                }
            }
            catch (Exception)
            {
                // A failed read is taken to mean the table is missing: it is created and the
                // insert branch runs.
                DatabaseFunc.createAnalyticsTimestampTable();
            }

            if (idExists)
            {
                cmd.CommandText = "Update LastSync_vod set AnalyticsTimestamp=:1 where id='key'";
                cmd.Bind(":1", timestamp);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch(Exception e)
                {
                    Logger.WriteException("updateAnalyticsTimestamp", e);
                }
            }
            else
            {
                cmd.CommandText = "Insert into LastSync_vod(id, AnalyticsTimestamp) values ('key', :1)";
                cmd.Bind(":1", timestamp);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch(Exception e)
                {
                    Logger.WriteException("updateAnalyticsTimestamp", e);
                }
            }

        }

        /// <summary>
        /// Unknown FieldType or ControlSectionType strings become Unknown instead of failing the
        /// whole describe; any other error is logged and null is returned.
        /// </summary>
        public static DescribeObjectResult parseDescribeObject(SQLiteConnection conn, string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<DescribeObjectResult>(json, new JsonConverter[]
                {
                    new EnumWithErrorHandlingJsonConverter<FieldType>(FieldType.Unknown),
                    new EnumWithErrorHandlingJsonConverter<ControlSectionType>(ControlSectionType.Unknown)
                });
            }
            catch (Exception e)
            {
                Logger.WriteException("parseDescribeObject", e);
                ActivityLog.updateActionLog("Sync", "", "Error: parseDescribeObject " + e.Message, ActivityLog.logid.LogParseDescribeObject);
            }
            return null;
        }
        /// <summary>
        /// Parsing goes through MetadataResponseDeserializer; any exception is logged and reported
        /// as null, which parseLayout treats as a failed layout.
        /// </summary>
        public static DescribeLayoutResult parseDescribeLayout(SQLiteConnection conn, string json)
        {
            try
            {
                return new MetadataResponseDeserializer().DeserializeLayoutResult(json);
            }
            catch (Exception e)
            {
                Logger.WriteException("parseDescribeLayout", e);
                ActivityLog.updateActionLog("Sync", "", "Error: parseDescribeLayout " + e.Message, ActivityLog.logid.LogParseDescribeLayout);
            }
            return null;
        }

        /// <summary>
        /// Returns null on malformed JSON, which makes parseUser return false.
        /// </summary>
        public static GetUserInfoResult parseGetUserInfoResult(string jsonData) {
            try
            {
                return JsonConvert.DeserializeObject<GetUserInfoResult>(jsonData);
            }catch(Exception e) {
                Logger.WriteException("parseGetUserInfoResult", e);
                return null;
            }
        }
        

        /// <summary>
        /// Downloads the collected HTML report attachments only if a describe for html_report__v is
        /// found: the _b table, then New, then the main table with useBTable, otherwise only the
        /// main table.
        /// </summary>
        public static async Task DownloadAutomaticallyDownloadedHTMLReports(bool useBTable)
        {
            var metadataProvider = MetadataProvider;
            DescribeObjectResult rs = null;
            if (useBTable) {
                rs = metadataProvider.GetDescribeObjectBResult("html_report__v");
                if (rs == null) 	rs = metadataProvider.GetDescribeObjectNewResult("html_report__v");
                if (rs == null) 	rs = metadataProvider.GetDescribeObjectResult("html_report__v");
			}
            else
                rs = metadataProvider.GetDescribeObjectResult("html_report__v");

			if (rs != null)
				await HTMLReportDownloader.DownloadHTMLReportsFromIds(_htmlReportsToDownload, useBTable);
        }

        /// <summary>
        /// Same lookup as the report download, for attachment__sys; if no describe is found, the
        /// collected ids are left undownloaded.
        /// </summary>
        public static async Task DownloadAutomaticallyDownloadedAttachmentContent(bool useBTable)
        {
            var metadataProvider = MetadataProvider;
            DescribeObjectResult rs = null;
            if (useBTable) {
                rs = metadataProvider.GetDescribeObjectBResult("attachment__sys");
				if (rs == null) rs = metadataProvider.GetDescribeObjectNewResult("attachment__sys");
				if (rs == null) rs = metadataProvider.GetDescribeObjectResult("attachment__sys");
			}
			else
				rs = metadataProvider.GetDescribeObjectResult("attachment__sys");

			if (rs != null)
				await _contentDownloader.DownloadAttachmentFilesFromIds(_attachmentsToDownload, useBTable);
		}

		/// <summary>
		/// Describe lookup with the same fallback order as the download methods.
		/// </summary>
		private static DescribeObjectResult GetDescribeObjectResult(string objectName, bool useBTables, SQLiteConnection conn)
		{
			var metadataProvider = MetadataProvider;
			DescribeObjectResult rs = null;

			if(useBTables)
			{
				rs = metadataProvider.GetDescribeObjectBResult(objectName);
				if(rs == null) rs = metadataProvider.GetDescribeObjectNewResult(objectName);
				if(rs == null) rs = metadataProvider.GetDescribeObjectResult(objectName);
			}
			else
			{
				rs = metadataProvider.GetDescribeObjectResult(objectName);
			}
			return rs;
		}

		/// <summary>
		/// Deletes the branding image.
		/// </summary>
		public static void deleteBrandingImage()
		{
			try
			{
                // Deletes every file in the content folder whose name contains "content_branding"
                // (case-sensitive); per-file errors are logged, and folder errors are swallowed.
                var key = "content_branding";
				var d = new DirectoryInfo(CommonFolderPathProvider.ContentFolder);
				var a = d.GetFiles();
				if (a != null)
				{
                    foreach (FileInfo f in a) {
						try
						{
							if (f.Name.Contains(key))
								f.Delete();
						}
						catch (Exception ex)
						{
							Logger.WriteException("deleteBrandingImage", ex);
						}
					}
				}
            }
            catch (Exception)
			{
            }
        }

		/// <summary>
		/// Deletes the HTML report.
		/// </summary>
		/// <param name="id">Identifier.</param>
		public static async Task DeleteHTMLReport(string id)
		{
			// Null or empty ids are ignored; the id is joined to the reports folder and rejected
			// if the result resolves outside it, e.g. an id of "..\x".
			if (String.IsNullOrEmpty(id))
			{
                return;
            }

            var fDir = DirectoryHelpers.CreateDirectory(CommonFolderPathProvider.HtmlReportsFolder);
            if (!IsWithinFolder(fDir.FullName, Path.Combine(fDir.FullName, id)))
            {
                return;
            }
            // The report folder is obtained through DirectoryHelpers.CreateDirectory and then
            // deleted together with its contents.
            var dir = DirectoryHelpers.CreateDirectory(fDir.FullName, id);
			dir.Delete(true);
        }

		/// <summary>
		/// Deletes the attachment content.
		/// </summary>
		/// <param name="id">Identifier.</param>
		public static void DeleteAttachmentContent(string id, string fullPath = null)
		{
			// Needs at least one of id or fullPath; an existing file at fullPath is deleted and
			// nothing else is done.
			if (String.IsNullOrWhiteSpace(id) && String.IsNullOrWhiteSpace(fullPath))
			{
                return;
            }

            try
			{
                if (System.IO.File.Exists(fullPath))
                {
                    System.IO.File.Delete(fullPath);
                    return;
                }

                // Otherwise every content file whose name contains "content_" + id, ignoring case,
                // is deleted: id "abc" matches "Content_ABC_1.pdf" and also "content_abcd.pdf".
                var key = "content_" + id;
				var d = new DirectoryInfo(CommonFolderPathProvider.ContentFolder);
				var a = d.GetFiles();
				if (a != null)
				{
                    foreach (FileInfo f in a) {
						try
						{
							if (f.Name.ToLower().Contains(key.ToLower()))
								f.Delete();
						}
						catch (Exception ex)
						{
							Logger.WriteException("deleteAttachmentContent", ex);
						}
					}
				}
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes the previously downloaded known images, then downloads them again through the
        /// content downloader.
        /// </summary>
        public static async Task ExtractTortenexImages()
        {
            _contentDownloader.DeleteDownloadedKnownTortenexImages(false);
            await _contentDownloader.DownloadAttachmentKnownTortenexImages();
        }

		/// <summary>
		/// Extracts HTML reports stored as attachments only when both html_report__v and
		/// attachment__sys have describes in the main table; otherwise it returns true without
		/// doing anything.
		/// </summary>
		public static async Task<bool> extractHTMLReports(SQLiteConnection conn)
		{
			List<string> objectNames = new List<string>();
			objectNames.Add("html_report__v");
			objectNames.Add("attachment__sys");

			bool useBTable = true;
			var metadataProvider = MetadataProvider;
			foreach (var objNameItem in objectNames)
			{
				var describeResult = metadataProvider.GetDescribeObjectResult(objNameItem);
				if (describeResult == null)
				{
					useBTable = false;
					break;
				}
			}
            // The first query fetches one attachment's name, body and size__sys by id; the second
            // joins attachments to their reports to list candidate reports.
            var selectByAttachmentId = "Select name__v as Name, Body, size__sys as ContentType From attachment__sys where id = :1";
            var selectByParentId = @"Select
										a.ParentId as ParentId,
										a.id as id,
										a.size__sys as BodyLength 
										from
										[attachment__sys] a,
										[html_report__v] h  
										where
										a.[ParentId] = h.[id]";

            var query = string.Empty;
            var queryById = string.Empty;

            // get html reports from Attachment
			if (useBTable)
			{
				ActivityLog.updateActionLog("extractHTMLReports from Attachment", "", "Extract html reports from Attachment");
                query = selectByParentId;
                queryById = selectByAttachmentId;
            }
            else
            {
                return true; // only continue to process Attachment & Document if the tables are in the BTable
			}

            // Newest attachments come first, so when a report has several, the de-duplication
            // below keeps the most recently modified one.
            query += " order by a.systemmodstamp__v DESC";

            return await extractHTMLReportsBase(conn, query, queryById);
        }

        /// <summary>
        /// Lists report attachments with the query, then fetches each body by id and writes it to a
        /// per-report folder under the reports folder. Returns false if any row or file failed,
        /// while still processing the rest.
        /// </summary>
        private static async Task<bool> extractHTMLReportsBase(SQLiteConnection conn, string query, string queryById)
        {
            var ok = true;

            DirectoryInfo HTMLDirectory = null;
            try
            {
                HTMLDirectory = DirectoryHelpers.CreateDirectory(CommonFolderPathProvider.HtmlReportsFolder);
            }
            catch (Exception e)
            {
                Logger.WriteException("extractHTMLReports", e);
            }
            // If the reports folder cannot be created, nothing is extracted and true is returned.
            if (HTMLDirectory != null)
            {
                try
                {
                    // obtain a list of html reports to process
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = query; Logger.Debug("SQL", cmd.CommandText);
                    var rowId = new List<MAttachment>();
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        int parentIdIdx = r.GetOrdinal("ParentId");
                        int idIdx = r.GetOrdinal("id");
                        int bodyLengthIdx = r.GetOrdinal("BodyLength");
                        while (r.Read())
                        {
                            var id = r.ValString(idIdx);
                            var parentId = r.ValString(parentIdIdx);
                            var bodyLength = r.VGetInt32(bodyLengthIdx);
                            // Rows missing an id, parent id or body length mark the run as failed
                            // but are skipped; only the first attachment per ParentId is kept.
                            if (string.IsNullOrEmpty(parentId) || string.IsNullOrEmpty(id) || !bodyLength.HasValue)
                                ok = false;
                            else
                            {
                                // each html report should appear only once, but just in case
                                if (!rowId.Any(x => x.ParentId.Equals(parentId)))
                                    rowId.Add(new MAttachment { id = id, ParentId = parentId, BodyLength = bodyLength.HasValue ? bodyLength.Value : 0 });
                            }
                        }
                    }

                    // from the list, look up each HTML report in Attachment, extract and store it on disk
                    foreach (var i in rowId)
                    {
                        // One query per listed attachment; an exception here fails that attachment
                        // only and the loop moves on.
                        var cmdById = conn.CreateCommand();
                        cmdById.CommandText = queryById; cmdById.Bind(":1", i.id); Logger.Debug("SQL", cmdById.CommandText);
                        try
                        {
                            using (SQLiteDataReader r = cmdById.ExecuteReader())
                            {
                                int ctypeIdx = r.GetOrdinal("ContentType");
                                int bodyIdx = r.GetOrdinal("Body");
                                int nameIdx = r.GetOrdinal("Name");
                                while (r.Read())
                                {
                                    var fileType = r.ValString(ctypeIdx);
                                    var data64 = r.ValString(bodyIdx);
                                    var fileName = r.ValString(nameIdx);
                                    // An empty body fails this attachment without touching the
                                    // disk.
                                    if (string.IsNullOrEmpty(data64))
                                    {
                                        ok = false;
                                        continue;
                                    }

                                    // The parent id becomes a folder name, so it must resolve
                                    // inside the reports folder.
                                    if (!IsWithinFolder(HTMLDirectory.FullName, Path.Combine(HTMLDirectory.FullName, i.ParentId)))
                                    {
                                        ok = false;
                                        continue;
                                    }

                                    var HTMLReportPathFolder = DirectoryHelpers.CreateDirectory(HTMLDirectory.FullName, i.ParentId);

                                    if (null == HTMLReportPathFolder)
                                    {
                                        ok = false;
                                        continue;
                                    }
                                    
                                    // A marker named "<id>_<length>.txt", e.g. "a1_2048.txt",
                                    // shows that this attachment version is already extracted;
                                    // when it exists the attachment is skipped.
                                    var filename = String.Format("{0}_{1}.txt", i.id, i.BodyLength);
                                    var newHTMLReportFile = Path.Combine(HTMLReportPathFolder.FullName, filename);

                                    // Both the marker and the target file name must stay inside
                                    // the report folder; zip names are exempt from the second
                                    // check because a zip is unpacked rather than written under
                                    // its own name.
                                    if (!IsWithinFolder(HTMLReportPathFolder.FullName, newHTMLReportFile) ||
                                        (!fileName.EndsWith(".zip", StringComparison.CurrentCultureIgnoreCase) &&
                                         !IsWithinFolder(HTMLReportPathFolder.FullName, Path.Combine(HTMLReportPathFolder.FullName, fileName))))
                                    {
                                        ok = false;
                                        continue;
                                    }

                                    // A new version wipes the report folder and recreates it
                                    // before writing, so files from an older version do not
                                    // remain.
                                    if (!File.Exists(newHTMLReportFile))
                                    {
                                        // delete any other files
                                        var files = HTMLReportPathFolder.GetFiles();
                                        if (files != null && files.Length > 0)
                                        {
                                            try
                                            {
                                                HTMLReportPathFolder.Delete(true);
                                            }
                                            catch (Exception e)
                                            {
                                                Logger.WriteException("extractHTMLReports", e);
                                            }
                                            
                                            HTMLReportPathFolder = DirectoryHelpers.CreateDirectory(HTMLDirectory.FullName, i.ParentId);
                                            if (HTMLReportPathFolder == null)
                                            {
                                                ok = false;
                                                continue;
                                            }
                                        }

                                        // write it out to storage
                                        using (var mystream = new FileStream(newHTMLReportFile, FileMode.Create, FileAccess.ReadWrite))
                                        {
                                        }

                                        // The empty marker file is created first, then the base64
                                        // body is decoded.
                                        byte[] array = Convert.FromBase64String(data64);
                                        // Zip bodies are unpacked into the report folder; a failed
                                        // unpack marks the run failed, and no file is written
                                        // under the zip's own name.
                                        if (fileName.EndsWith(".zip", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            using (var mys = new MemoryStream(array))
                                            {
                                                if (!ZipUtils.UnZipStream(HTMLReportPathFolder, mys))
                                                {
                                                    ok = false;
                                                }
                                                continue;
                                            }
                                        }

                                        // Other bodies are written as a single file named after
                                        // the attachment name.
                                        var HTMLReportFileName = Path.Combine(HTMLReportPathFolder.FullName, fileName);
                                        if (HTMLReportFileName != null)
                                        {
                                            using (var outputStream = new FileStream(HTMLReportFileName, FileMode.Create, FileAccess.ReadWrite))
                                            {
                                                outputStream.Write(array, 0, array.Length);
                                                outputStream.Flush();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("extractHTMLReports", e);
                            ok = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("extractHTMLReports", e);
                    ok = false;
                }
            }
            // One action log entry covers all failures in the run.
            if (!ok) ActivityLog.updateActionLog("extractHTMLReports", "", "Extract html reports failed");
            return ok;
		}

        /// <summary>
        /// Both paths are normalised with GetFullPath and compared case-insensitively; a separator
        /// is appended to the base so "C:\r" does not accept "C:\r2\f".
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            var basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
		/// <summary>
		/// Collects ids from DATA sections into the given list and returns the last query locator,
		/// "RESPONSE_ERROR" if unknown lines appeared, or the locator so far if an exception
		/// stopped the read.
		/// </summary>
		public static string parseObjectIds(StreamReader inputStream, List<string> objectIds)
		{
			string queryLocator = null;
			var stopwatch = new Stopwatch();
			stopwatch.Start();
			string input = "";
			try
			{
				var unknownData = new StringBuilder();
				while ((input = inputStream.ReadLine()) != null)
				{
					// Every non-empty line up to the end marker is added with quotes and spaces
					// trimmed, so "\"abc\"" adds abc; the first line after the begin marker is
					// added too.
					if (input.StartsWith(DataBeginToken)) {
						string endToken = DataEndToken.TrimEnd(':');
						while ((input = inputStream.ReadLine()) != null && input.StartsWith(endToken) == false) {
							if (!string.IsNullOrEmpty(input)) {
								objectIds.Add(input.Trim(new[] { '\"', ' '}));
							}
						}
						continue;
					}
					if (input.StartsWith(QueryLocatorToken))
					{
						string[] inputArray = input.Split(':');
						queryLocator = string.Join(":", inputArray.Skip(2));
						continue;
					}
					// Timestamp lines are accepted but ignored here.
					if (input.StartsWith(LastUpdTsToken))
					{
						continue;
					}
					if (!string.IsNullOrEmpty(input))
					{
						unknownData.AppendLine(input);
					}
				}

				// Ids collected before the unknown line remain in the caller's list even though an
				// error is returned.
				if (unknownData.Length > 0)
				{
					return "RESPONSE_ERROR";
				}
			}
			catch (Exception e)
			{
				Logger.WriteException("parseObjectIds Sync", e);
			}
			stopwatch.Stop();

			Logger.Debug("parseObjectIds", "Time to parse response: " + stopwatch.Elapsed.TotalMilliseconds + " ms.");

			return queryLocator;
		}

		////////////////////// Account delta info /////////////////

        public static void GetAccountChanges(SQLiteConnection conn, ref List<string> newAccounts, ref List<string> deletedAccounts)
        {

            // Compares ids in account__v_b with ids in account__v; a failed query is swallowed and
            // leaves that side empty.
            var cmd = conn.CreateCommand();
            cmd.CommandText = "Select id from account__v_b";
            var saccounts = new List<string>();
            try
            {
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        saccounts.Add(r.ValString(0));
                    }
                }
            }
            catch (Exception e) { }

			cmd.CommandText = "Select id from account__v";

            var accounts = new List<string>();
            try
            {
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        accounts.Add(r.ValString(0));
                    }
                }
            }
            catch (Exception e) { }

            // With _b ids {A, B} and main ids {B, C}, A goes to newAccounts and C to
            // deletedAccounts; if the _b query failed, every main id would be reported as deleted.
            foreach(var cid in saccounts)
            {
                if(!accounts.Contains(cid))
                {
                    newAccounts.Add(cid);
                }
            }
            foreach (var o in accounts)
            {
                if (!saccounts.Contains(o))
                {
                    deletedAccounts.Add(o);
                }
            }
            return;
        }

        /// <summary>
        /// Cached results of the column checks, refreshed by every validateAccountDeltaTable call.
        /// </summary>
        static bool definedAccountDelta_Parent_Account_vod = false;
        static bool definedAccountDelta_AccountIdentifier = false;
        static bool definedAccountDelta_Processed = false;
        static bool definedAccount_AccountIdentifier = false;
        /// <summary>
        /// If AccountDelta_vod has no Processed column, CreateAccountDelta is run on SqliteConn and
        /// the delta columns are then treated as present without checking again.
        /// </summary>
        public static void validateAccountDeltaTable()
        {
            definedAccountDelta_Parent_Account_vod = DatabaseFunc.IsFieldDefinedInTable("AccountDelta_vod", "parent_account__v");
            definedAccountDelta_AccountIdentifier = DatabaseFunc.IsFieldDefinedInTable("AccountDelta_vod", "account_identifier__v");
            definedAccountDelta_Processed = DatabaseFunc.IsFieldDefinedInTable("AccountDelta_vod", "Processed");
            definedAccount_AccountIdentifier = DatabaseFunc.IsFieldDefinedInTable("account__v", "account_identifier__v");

            if (!definedAccountDelta_Processed)
            {
                MetadataDbService.CreateAccountDelta(DbConnectionProvider.SqliteConn);
                definedAccountDelta_Parent_Account_vod = true;
                definedAccountDelta_AccountIdentifier = true;
                definedAccountDelta_Processed = true;
            }
        }
        /// <summary>
        /// Writes a delta row with isadd__v "false" and Processed "true" for each matching account
        /// in account__v, using either the given ids or the ids flagged deleted in account__v_b.
        /// </summary>
        public static void addAccountDeltaDeleted(List<string> ids)
        {
            validateAccountDeltaTable();
            var timestamp = Timestamp;
            string where;
            // With ids null the rows come from account__v_b flagged deleted, and the method
            // returns if that table does not exist.
            if (ids != null)
            {
                where = "id in " + ids.ToCommaSeperated();
            }
            else
            {
                where = "id  in (Select id from account__v_b Where IsDeleted = 'true')";
                if (!MetadataDbService.DoesTableExist("account__v_b") ) return;
            }
            // Only ids still present in account__v qualify; if none do, nothing is written. Names
            // are fetched for these ids in one call.
            var parentIds = getUniqueValues("account__v", "id", where);
            if (parentIds.Count == 0)
                return;

			var mapNames = AccountNameHelpers.GetPreferredOrPrimaryAccountNames(parentIds.Keys);

            var cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            var cmdInsert = DbConnectionProvider.SqliteConn.CreateCommand();
            var adelete = "false";
            var select = "id, formatted_name__v, object_type__v";
            if (definedAccount_AccountIdentifier)
                select += ", account_identifier__v";
            // Every read and write below sits in one try with an empty catch, so any failure
            // silently stops the remaining rows.
            cmdInsert.CommandText = "INSERT OR REPLACE Into AccountDelta_vod (id, account__v, Name, object_type__v, isadd__v, modifieddate__v, parent_account__v, account_identifier__v, Processed) values (:1, :2, :3, :4, :5, :6, :7, :8, :9)";
            cmd.CommandText = "Select " + select + " From account__v where "
                + where;
            try {
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
					int idIdx = r.GetOrdinal("id");
					int nameIdx = r.GetOrdinal("formatted_name__v");
					int typeIdx = r.GetOrdinal("object_type__v");
					int parentIdx = r.GetOrdinal("parent_account__v");
					int identifierIdx = r.GetOrdinal("account_identifier__v");

					var account_identifier = "";
					var processed = "true";
                    while (r.Read())
                    {
                        cmdInsert.ClearBinding();

                        var identifier = r.ValString(idIdx);
                        var name = r.ValString(nameIdx);
                        var type = r.ValString(typeIdx);
                        // The delta row id is SyncId + "__" + account id, so running again in the
                        // same sync replaces the row instead of adding a second one.
                        var dirty = CommFunc.SyncId + "__" + identifier;
                        var moddate = LocalizationUtils.getDBNow();
						var parentName = "";
						mapNames.TryGetValue(identifier, out parentName);
						if (identifierIdx >= 0)
                            account_identifier = r.ValString(identifierIdx);

                        cmdInsert.Bind(":1", dirty);
                        cmdInsert.Bind(":2", identifier);
                        cmdInsert.Bind(":3", name);
                        cmdInsert.Bind(":4", type);
                        cmdInsert.Bind(":5", adelete);
                        cmdInsert.Bind(":6", moddate);
						cmdInsert.Bind(":7", parentName);
                        cmdInsert.Bind(":8", account_identifier);
                        cmdInsert.Bind(":9", processed);
                        cmdInsert.ExecuteNonQuery();
                    }
                }
            } catch(Exception e ) {}
        }
        /// <summary>
        /// Writes a delta row with isadd__v "true" and Processed "false" for each account that is
        /// in account__v_b but not in account__v and not flagged deleted; the parent name is filled
        /// in later by processAccountDeltaNew.
        /// </summary>
        public static void addAccountDeltaNew()
        {
            validateAccountDeltaTable();
            var timestamp = Timestamp;
            // The subquery excludes ids already in account__v, so only accounts new in this sync
            // qualify.
            string where = "id not in (Select id from account__v) and IsDeleted != 'true'";

            if (!MetadataDbService.DoesTableExist("account__v_b")) return;
            
			var cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            var cmdInsert = DbConnectionProvider.SqliteConn.CreateCommand();
            var isAdd = "true";
            var select = "id, formatted_name__v, object_type__v";
            if (definedAccount_AccountIdentifier)
                select += ", account_identifier__v";
            // No parent_account__v column is written here; the row waits in the unprocessed state
            // for processAccountDeltaNew.
            cmdInsert.CommandText = "INSERT OR REPLACE Into AccountDelta_vod (id, account__v, Name, object_type__v, isadd__v, modifieddate__v, account_identifier__v, Processed) values (:1, :2, :3, :4, :5, :6, :7, :8)";

            cmd.CommandText = "Select " + select + " From account__v_b Where " 
                + where;
            try {
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
					int idIdx = r.GetOrdinal("id");
					int nameIdx = r.GetOrdinal("formatted_name__v");
					int typeIdx = r.GetOrdinal("object_type__v");
					int parentIdx = r.GetOrdinal("parent_account__v");
					int identifierIdx = r.GetOrdinal("account_identifier__v");

                    var account_identifier = "";
                    var processed = "false";
                    while (r.Read())
                    {

                        cmdInsert.ClearBinding();

                        var identifier = r.ValString(idIdx);
                        var name = r.ValString(nameIdx);
                        var type = r.ValString(typeIdx);
                        var dirty = CommFunc.SyncId + "__" + identifier;
                        var moddate = LocalizationUtils.getDBNow();
                        if (identifierIdx >= 0)
                            account_identifier = r.ValString(identifierIdx);

                        cmdInsert.Bind(":1", dirty);
                        cmdInsert.Bind(":2", identifier);
                        cmdInsert.Bind(":3", name);
                        cmdInsert.Bind(":4", type);
                        cmdInsert.Bind(":5", isAdd);
                        cmdInsert.Bind(":6", moddate);
                        cmdInsert.Bind(":7", account_identifier);
                        cmdInsert.Bind(":8", processed);
                        cmdInsert.ExecuteNonQuery();
                    }
                }
            } catch(Exception e ) 
            {
                Logger.Error("Parsing AccountIds Sync", e.Message);
            }
        }
        /// <summary>
        /// Fills parent_account__v for unprocessed delta rows and marks them processed; it should
        /// run after addAccountDeltaNew, which creates those rows.
        /// </summary>
        public static void processAccountDeltaNew()
        {
            validateAccountDeltaTable();
            string where = "Processed = 'false'";
            
            Dictionary<string, string> mapUniqueValues = new Dictionary<string, string>();
            // Returns delta row id mapped to account id, and fills mapUniqueValues with each
            // distinct account id, so names are fetched once per account.
            var parentIds = getKeyValueFromTable("AccountDelta_vod", "id", "account__v", where, ref mapUniqueValues);
            if (parentIds.Count == 0)
                return;
			var mapNames = AccountNameHelpers.GetPreferredOrPrimaryAccountNames(mapUniqueValues.Keys);

            var cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            // Rows whose account has no name entry get an empty or null parent name but are still
            // marked processed.
            cmd.CommandText = "UPDATE AccountDelta_vod SET parent_account__v = :1, Processed = 'true' WHERE id = :2";
            try
            {
                foreach (var kv in parentIds)
                {
					cmd.ClearBinding();

					var identifier = kv.Key;
					var parentName = "";
					var name = kv.Value;
					if (!string.IsNullOrEmpty(name))
					{
						mapNames.TryGetValue(name, out parentName);
					}

                    cmd.Bind(":1", parentName);
                    cmd.Bind(":2", identifier);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e) 
            {
                Logger.Error("processAccountDeltaNew", e.Message);
            }
        }
        /// <summary>
        /// Returns distinct non-empty values as dictionary keys with null values; the table, field
        /// and where clause are inserted into the SQL text as given.
        /// </summary>
        public static Dictionary<string, string> getUniqueValues(string tableName, string fieldName, string whereClause)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            var cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            cmd.CommandText = string.Format("SELECT DISTINCT {0} FROM {1} WHERE {2}",
                                             fieldName, tableName, whereClause);
            try
            {
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        string name = r.ValString(0);
                        if (!string.IsNullOrEmpty(name))
                        {
                            if (!ret.ContainsKey(name))
                            {
                                ret.Add(name, null);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("getUniqueValues Sync", e.Message);
            }
            return ret;
        }

        //// Get a key->value dictionary of unique records from tableName given fieldKey, fieldValue and a whereClause
        public static Dictionary<string, string> getKeyValueFromTable(string tableName, string fieldKey, string fieldValue, string whereClause, ref Dictionary<string, string> mapUniqueValues)
        {
            // Maps key to value for every row with a non-empty key; Dictionary.Add throws on a
            // repeated key, which ends the read and returns the rows gathered so far.
            Dictionary<string, string> ret = new Dictionary<string, string>();

            if (mapUniqueValues != null)
            {
                mapUniqueValues.Clear();
            }

            bool fillUnique = mapUniqueValues != null;

            var cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            if (string.IsNullOrEmpty(whereClause))
            {
                cmd.CommandText = string.Format("SELECT {0}, {1} FROM {2}",
                                             fieldKey, fieldValue, tableName);
            }
            else
            {
                cmd.CommandText = string.Format("SELECT {0}, {1} FROM {2} WHERE {3}",
                                             fieldKey, fieldValue, tableName, whereClause);
            }

            try
            {
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        string key = r.ValString(0);
                        string val = r.ValString(1);

                        if (!string.IsNullOrEmpty(key))
                        {
                            // When mapUniqueValues is supplied it is cleared first and then gains
                            // each distinct non-empty value as a key.
                            ret.Add(key, val);
                            if (fillUnique)
                            { 
                                if (!string.IsNullOrEmpty(val))
                                {
                                    if (!mapUniqueValues.ContainsKey(val))
                                    {
                                        mapUniqueValues.Add(val, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("getKeyValueFromTable Sync", e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Returns the distinct account ids of delta rows still waiting for processing, as keys
        /// with null values.
        /// </summary>
        public static Dictionary<string, string> getUnprocessedAccountDeltaEntries()
        {
            var cmd = DbConnectionProvider.SqliteConn.CreateCommand();
            cmd.CommandText  = "SELECT DISTINCT account__v FROM AccountDelta_vod WHERE Processed = 'false'";
            Dictionary<string, string> ret = new Dictionary<string, string>();
            try
            {
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    string name = "";
                    while (r.Read())
                    {
                        name = r.ValString(0);
                        if (!string.IsNullOrEmpty(name))
                        {
                            if (!ret.ContainsKey(name))
                            {
                                ret.Add(name, null);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("getUnprocessedAccountDeltaEntries", e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Format template: {0} is the table name and {1} the LIKE pattern text, inserted as given.
        /// </summary>
        public static string DocumentQueryBase = "Select id, Name, ContentType, Body, modified_date__v, SystemModstamp from {0} where Name like {1}";

        // Parses the transaction results from the server
        public static void parseTransactionResults(System.IO.Stream dataStream,
            List<MobileTransactions> TransactionGroups,
            ref int errorCount)
        {
            // Reads the upload response and marks the matching transactions in TransactionGroups;
            // errorCount rises once for a failed group header and once per failed transaction
            // inside it, and exceptions are logged and swallowed.
            using (var inputStream = new System.IO.StreamReader(dataStream))
            {
                var unknownData = new StringBuilder();
                try
                {

                    var input = inputStream.ReadLine();
                    unknownData.Append(input).Append("\n");
                    while (input != null)
                    {
                        // The group header's third part is the group's transaction id and the
                        // fourth its status; lines outside group blocks are skipped.
                        if (input.StartsWith(TransactionsBeginToken))
                        {
                            string endTransactionsToken = TransactionsEndToken;

                            var inputArray = input.Split(':');
                            var localTransId = inputArray[2];
                            var responseStatus = inputArray[3];

                            // A group whose id matches no entry has its inner lines skipped by the
                            // outer loop, because they do not start with the group marker.
                            foreach (var TransactionGroup in TransactionGroups)
                            {
                                // find the transaction group that corresponds to this response
                                if (TransactionGroup.TransactionId.Equals(localTransId))
                                {
                                    if (responseStatus.Equals("success"))
                                    {
                                        foreach (var t in TransactionGroup.Transactions)
                                        {
                                            t.Success = true;
                                            t.ResponseReceived = true;
                                        }
                                    }
                                    else
                                    {
                                        // A group that is not "success" counts once here, before
                                        // any per-transaction errors inside it are counted.
                                        ++errorCount; // responseStatus = error
                                    }

                                    input = inputStream.ReadLine();
                                    unknownData.AppendLine(input);

                                    // Inside a group, only transaction blocks are interpreted;
                                    // other lines are skipped until the group end marker.
                                    while (input != null && input.StartsWith(endTransactionsToken.TrimEnd(':')) == false)
                                    {
                                        if (input.StartsWith(TransactionBeginToken))
                                        {
                                            string endTransactionToken;

                                            var transInputArray = input.Split(':');
                                            // The end line is the transaction end marker followed
                                            // by the transaction id from the fourth part, and it
                                            // is compared without trimming.
                                            endTransactionToken = TransactionEndToken + transInputArray[3];

                                            // so we can construct the parameters for the VAEntireTransactionError object, and we can record the error in the upload table
                                            // record TransactionBeginToken params1-3
                                            var errors = new List<string>();
                                            errors.Add(transInputArray[2]);
                                            errors.Add(transInputArray[3]);

                                            // find the transaction that corresponds to this response
                                            MobileTransaction trans = null;
                                            // The transaction is found by exact id first; failing
                                            // that, a CallReport that contains the id is used, and
                                            // if neither matches, errors are counted but not
                                            // attached.
                                            foreach (var t in TransactionGroup.Transactions)
                                            {
                                                if (t.TransactionId.Equals(transInputArray[3]))
                                                {
                                                    // matched this individual offline transaction to the error response
                                                    trans = t;
                                                    break;
                                                }
                                            }
                                            if (trans == null)
                                            {
                                                foreach (var t in TransactionGroup.Transactions) {
													// or it could be a call with an older id
													if (t is CallReport && (t as CallReport).doesCallReportContainId(transInputArray[3]))
													{
														trans = t;
														break;
													}
												}
                                            }

                                            // The fifth part of the transaction header is its
                                            // status; only "error" counts and marks the
                                            // transaction, and for an expense group every
                                            // transaction in the group is marked unsuccessful.
                                            responseStatus = transInputArray[4];
                                            if (responseStatus.Equals("error"))
                                            {
                                                errorCount++;
                                                if (trans != null)
                                                {
													trans.Success = false;
													trans.ResponseReceived = true;
												}
												// in case of an expense error, we have to make sure that the corresponding transaction list entry is noted as having an error.
												if (TransactionGroup is ExpenseObject)
												{
													// Expense transactions are marked unsuccessful
													// without ResponseReceived being set.
													foreach (var expenseTrans in (TransactionGroup as ExpenseObject).Transactions)
													{
														expenseTrans.Success = false;
													}
												}
                                            }

                                            // record errors reported on this transaction (could be a batch error)
                                            var errorText = string.Empty;
                                            input = inputStream.ReadLine();
                                            unknownData.AppendLine(input);
                                            var first = true;
                                            // Error lines up to the end line are joined with '\n'
                                            // into one text.
                                            while (input != null && input.StartsWith(endTransactionToken) == false)
                                            {
                                                if (first)
                                                {
                                                    first = false;
                                                }
                                                else
                                                {
                                                    errorText += '\n';
                                                }

                                                // 4 char error codes can be returned preceded by a 50_C/5YY:__V prefix (per transaction). 
                                                String err = null;
                                                // Lines longer than five characters that start with
                                                // '4' or '5' and have 'V' at index 3 and ':' at
                                                // index 4 carry a code: "5abV: msg" sets ErrorCode
                                                // "5abV" and keeps "msg".
                                                if (input.Length > 5)
                                                {
                                                    if (input[0] == '4' && input[3] == 'V' && input[4] == ':')
                                                    {
                                                        // we are at responses from VAN
                                                        err = input.Substring(0, 4);
                                                        if (trans != null) trans.ErrorCode = err;
                                                        input = input.Substring(6); // get just the error text
                                                    }
                                                    else if (input[0] == '5' && input[3] == 'V' && input[4] == ':')
                                                    {
                                                        // we are at responses from VAN
                                                        err = input.Substring(0, 4);
                                                        if (trans != null) trans.ErrorCode = err;
                                                        input = input.Substring(6); // get just the error text
                                                    }
                                                }
                                                errorText += input;


                                                input = inputStream.ReadLine();
                                                unknownData.AppendLine(input);
                                            }
                                            // record this error for upload query building
                                            errors.Add(errorText);
                                            // Each error entry holds the header's third part, the
                                            // transaction id and the joined text.
                                            Logger.Error("SendReceive", errorText);

                                            // Errors go to the top-most record so the caller
                                            // counts them once: the parent transaction for orders
                                            // and master-detail groups, the header for expenses,
                                            // otherwise the transaction itself.
                                            if (trans != null)
                                            {
                                                // we log this on the parent-most TransactionGroup item, so the error count is correct in the calling code
                                                // for order/expense this will be the header.
                                                if (TransactionGroup is OrderObject)
                                                {
                                                    (TransactionGroup as OrderObject).ParentTransaction.Errors.Add(errors);
                                                }
                                                else if (TransactionGroup is MasterDetailObject)
												{
													(TransactionGroup as MasterDetailObject).ParentTransaction.Errors.Add(errors);
												}
												else if (TransactionGroup is ExpenseObject)
												{
													(TransactionGroup as ExpenseObject).GetHeader()?.Errors.Add(errors);
												}
												// call objects don't have parents, so we log errors on the transaction objects themselves.
												else
												{
													trans.Errors.Add(errors);
												}
											}
                                        }
                                        // else ignore data within a successful transaction response
                                        input = inputStream.ReadLine();
                                        unknownData.AppendLine(input);
                                    }
                                }
                            }
                        }
                        // else ignore other info we receive and we don't know how to handle (and that we probably don't need to)

                        input = inputStream.ReadLine();
                        // Each outer step reads the next line; after a group's end marker this
                        // moves past it.
                        unknownData.AppendLine(input);
                    }
                }
                catch (Exception e)
                {
                    // Any parsing exception is logged and abandons the remaining lines, leaving
                    // the transactions processed so far as they are.
                    Logger.WriteException("TransactionSend", e);
                }
            }
        }
	}
}
