/*
 * Reads a line-tagged sync response and writes its content into the Nitro SQLite database inside
 * one transaction, while recording per-run results in public collections that the sync step reads
 * afterward. Parse dispatches on each line's leading tag. Describe blocks go to
 * ParseNitroMetadata, data blocks to ParseNitroData and delete blocks to ParseNitroDelete; error,
 * warning and no-access blocks go to ParseUtils, and the query locator and last-update timestamp
 * are captured inline. Each sub-parser reads from the same reader up to its own end tag, so
 * Parse's loop resumes after the block. The collections keep growing across Parse calls until
 * Reset clears them, so Reset must run before each new sync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Metadata.Utilities;
using SeltaVo.Service;
using SeltaVo.Sync;

namespace SeltaVo.Sync.Nitro;

/// <summary>
/// This class is used to parse the Nitro Sync Response.
/// </summary>
public class NitroMessageParser : INitroMessageParser
{
    private readonly INitroDbRepository _nitroDbRepository;
    private readonly IActivityLogWrapper _activityLogWrapper;
    private readonly ICommFuncCallerEx _commFuncCaller;

    /// <summary>
    /// Flag if we found timestamp.
    /// </summary>
    public bool ReceivedTimestamp => !string.IsNullOrEmpty(Timestamp);

    /// <summary>
    /// Latest Nitro Timestamp received from the server.
    /// </summary>
    public string Timestamp { get; private set; }

    /// <summary>
    /// Metadata objects, where key is the object name and value tells whether the metadata matched.
    /// </summary>
    public Dictionary<string, bool> NitroMetadataObjects { get; } = new Dictionary<string, bool>();

    /// <summary>
    /// Nitro refreshed objects list
    /// </summary>
    public List<string> NitroRefreshed { get; } = new List<string>();

    /// <summary>
    /// Nitro Synced objects list
    /// </summary>
    public List<string> NitroSynced { get; } = new List<string>();

    /// <summary>
    /// Deleted Records, with a dictionary of Object Name and a List of record ids that are to be deleted.
    /// </summary>
    public Dictionary<string, List<string>> DeletedObjectRecords { get; } = new Dictionary<string, List<string>>();

    public NitroMessageParser(ICommFuncCallerEx commFuncCaller, IActivityLogWrapper activityLogWrapper,
        INitroDbRepository nitroDbRepository)
    {
        _commFuncCaller = commFuncCaller;
        _activityLogWrapper = activityLogWrapper;
        _nitroDbRepository = nitroDbRepository;
    }

    /// <summary>
    /// Nitro sync parser
    /// </summary>
    /// <param name="inputStream">Input stream that has the nitro response string.</param>
    /// <param name="isMetadataSync">Is this nitro metadata sync.</param>
    /// <returns>Return the q_loc if the nitro response had one, or RESPONSE_ERROR if a described object could not be parsed.</returns>
    public string Parse(StreamReader inputStream, bool isMetadataSync)
    {
        // Stays null unless a locator line is seen; the caller treats null, like "DONE", as the
        // end of paging.
        string qLoc = null;
        var startTime = DateTime.Now;
        // Set once any data block fails to load; from then on, timestamp lines are ignored so a
        // partly loaded response does not advance the stored sync point.
        var latestDataResponse = false;
        using (var sqliteConnection = DbFunc.NewNitroDbConn)
        {
            try
            {
                // Every write below shares this transaction, and the finally block commits it on
                // every exit path, including the early RESPONSE_ERROR return and the swallowed
                // general exception.
                sqliteConnection.BeginTransaction();

                if (isMetadataSync)
                {
                    // A metadata sync rebuilds the describe staging table before any describe
                    // block is stored.
                    _nitroDbRepository.DropAndCreateDescribeNitroObjectBTable(sqliteConnection);
                }

                string inString;
                while ((inString = inputStream.ReadLine()) != null)
                {
                    if (inString.StartsWith(":BEGINSOBJECT:"))
                    {
                        if (!ParseNitroMetadata(sqliteConnection, inString, inputStream))
                        {
                            _activityLogWrapper.WriteToActivityLog("VDS SyncError", "",
                                "Error during parsing DescribeObject. ",
                                _commFuncCaller.GetSyncId(), "",
                                "", "", "",
                                ActivityLog.logid.Nitro_Sync_Metadata_Error);
                            return "RESPONSE_ERROR";
                        }
                    }
                    else if (inString.StartsWith(":BEGINERROR:"))
                    {
                        ParseUtils.parseError(inString, inputStream, true);
                    }
                    else if (inString.StartsWith(":BEGINWARNING:"))
                    {
                        ParseUtils.parseWarning(inString, inputStream, false);
                    }
                    else if (inString.StartsWith(":NOACCESSBEGIN:"))
                    {
                        ParseUtils.parseNoAccess(inString, inputStream, false);
                    }
                    else if (inString.StartsWith(":QUERY_LOCATOR:"))
                    {
                        var qLocInputSplit = inString.Split(':');
                        // Everything after the second colon is kept, colons included, so
                        // ":QUERY_LOCATOR:abc:def" splits into "", "QUERY_LOCATOR", "abc", "def"
                        // and yields "abc:def".
                        qLoc = string.Join(":", qLocInputSplit.Skip(2));
                    }
                    else if (inString.StartsWith(":DATABEGIN:"))
                    {
                        if (!ParseNitroData(sqliteConnection, inString, inputStream))
                        {
                            latestDataResponse = true;
                        }
                    }
                    else if (inString.StartsWith(":DELETEBEGIN"))
                    {
                        ParseNitroDelete(sqliteConnection, inString, inputStream);
                    }
                    else if (inString.StartsWith(":LastUpdTs:"))
                    {
                        if (!latestDataResponse)
                        {
                            // ":LastUpdTs:" is 11 characters long, so ":LastUpdTs:12345" stores
                            // "12345"; a later timestamp line overwrites an earlier one.
                            Timestamp = inString.Substring(11);
                        }
                    }
                }
            }
            catch (ParseException)
            {
                // Parse errors pass through unchanged, but the finally block still commits first.
                throw;
            }
            catch (OutOfMemoryException e)
            {
                Logger.WriteException("Parsing Nitro Sync", e);
                _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty,
                    "Out of Memory error while parsing Nitro Sync",
                    _commFuncCaller.GetSyncId(), ActivityLog.logid.Parse_Out_Of_Memory);
                // Out-of-memory is logged to the activity log as well as the local log, then
                // rethrown after the commit.
                throw;
            }
            catch (Exception ex)
            {
                Logger.WriteException("Parsing Nitro Sync", ex);
                // Any other failure ends paging: the caller stops requesting further pages when it
                // sees "DONE".
                qLoc = "DONE";
            }
            finally
            {
                try
                {
                    // Whatever was inserted before a failure is committed, not rolled back; a
                    // commit failure is logged and rethrown.
                    sqliteConnection.Commit();
                }
                catch (SQLiteException sqliteExc)
                {
                    _activityLogWrapper.WriteToActivityLog("VDS SyncError", "Commit Error", sqliteExc.Result.ToString(), _commFuncCaller.GetSyncId(), ActivityLog.logid.SQlite_DB_UTIL_Error);
                    throw;
                }
                catch (Exception e)
                {
                    Logger.WriteException("parseNitro", e);
                    _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty, "Commit Error " + e.StackTrace, _commFuncCaller.GetSyncId(), ActivityLog.logid.SQlite_DB_UTIL_Error);
                    throw;
                }
            }
        }

        var parseNitroResponse = "parseNitroResponse";
        Logger.Debug(parseNitroResponse, $"Time to parse response: {(DateTime.Now.Subtract(startTime)).TotalMilliseconds} ms.");
        return qLoc;
    }

    public void Reset()
    {
        // An empty Timestamp makes ReceivedTimestamp false until a new ":LastUpdTs:" line arrives.
        Timestamp = string.Empty;
        NitroRefreshed.Clear();
        NitroSynced.Clear();
        NitroMetadataObjects.Clear();
        DeletedObjectRecords.Clear();
    }

    /// <summary>
    /// Handles one describe block. A MATCHES header means the local metadata is still current, so
    /// the body is skipped; otherwise the body up to the CRC end tag is parsed as JSON and stored
    /// with its CRC. Failures are logged rather than returned.
    /// </summary>
    private bool ParseNitroMetadata(SQLiteConnection nitroConnection, string input,
        StreamReader inputStream)
    {
        var strCmds = input.Split(':');
        if (strCmds[1].Equals("BEGINSOBJECT"))
        {
            var objectName = strCmds[2];
            // The fourth colon field decides the case; a header with fewer than four fields throws
            // here, which Parse's general catch turns into "DONE".
            if (strCmds[3].Equals("MATCHES"))
            {
                var endTag = ":ENDSOBJECT:" + strCmds[2] + ":MATCHES";
                // Lines are consumed through the end tag so that Parse's loop continues after the
                // block.
                while (input != null && !input.StartsWith(endTag))
                {
                    input = inputStream.ReadLine();
                }

                // Add throws when the same object name appears twice in one run; Parse's general
                // catch then returns "DONE".
                NitroMetadataObjects.Add(objectName, true);
                return true;
            }

            var crc = strCmds[4];
            // The fifth header field is used as the CRC, so ':BEGINSOBJECT:account:X:1a2b' waits
            // for ':ENDSOBJECT:account:CRC32:1a2b'.
            var endDesObjTag = ":ENDSOBJECT:" + strCmds[2] + ":CRC32:" + crc;
            var recordString = new StringBuilder();

            // The header line itself is not part of the JSON body.
            input = inputStream.ReadLine();
            while (input != null && !input.StartsWith(endDesObjTag))
            {
                recordString.AppendLine(input);

                try
                {
                    input = inputStream.ReadLine();
                }
                catch (Exception e)
                {
                    Logger.WriteException("parseDescribe", e);
                    // A read failure ends the body early, and whatever was collected is still
                    // parsed.
                    break;
                }
            }

            // The object is recorded as not matching even when its JSON later fails to parse.
            NitroMetadataObjects.Add(objectName, false);
            var describeNitroObject = ParseDescribeNitroObjectFromJson(recordString.ToString());
            if (describeNitroObject != null)
            {
                // The parsed object is re-serialized before storage, so the stored JSON is the
                // serializer's form rather than the raw body.
                var json = SerializeUtility.MetaSerializeJson<DescribeNitroObject>(describeNitroObject);
                if (!_nitroDbRepository.InsertOrUpdateDescribeNitroObject(nitroConnection, objectName, crc, json))
                {
                    _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty,
                        "Error: failed to parse DescribeObject for " + objectName, _commFuncCaller.GetSyncId(),
                        ActivityLog.logid.Nitro_Sync_Describe_Error);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Parse Record commands/statements that came from the server.
    /// </summary>
    /// <param name="nitroConnection">Nitro Connection to use.</param>
    /// <param name="input">Current input line.</param>
    /// <param name="inputStream">Input stream/reader</param>
    private bool ParseNitroData(SQLiteConnection nitroConnection, string input, StreamReader inputStream)
    {
        // Filled by CsvReader for each row, keyed by column name from the header line.
        Dictionary<string, string> curRow = null;
        // input is in the format :DATABEGIN:objectname:SYNC/REFRESH
        var strCmds = input.Split(':');
        var objectName = strCmds[2];

        // nitro command type: SYNC (full load / rebuilt), REFRESH (incremental load)
        var nitroCmdType = "";
        // Without a fourth field, the type stays empty and falls through to the unknown-type log
        // below.
        if (strCmds.Length > 3)
        {
            nitroCmdType = strCmds[3];
        }

        // nitro begin data end command
        var endTag = ":DATAEND:";
        var sb = new StringBuilder();
        // The first line after the begin tag is the CSV header. It is kept at the start of sb so
        // that CsvReader reads it as column names.
        input = inputStream.ReadLine() + "\n\r";
        // TrimEnd leaves ":DATAEND", so any line starting with that text ends the block.
        if (input.StartsWith(endTag.TrimEnd(':')))
        {
            // An empty block creates no table and does not register the object as synced or
            // refreshed.
            return true;
        }

        var columnNames = ParseUtils.parseCSV(input);

        var hasAllNullCols = new HashSet<string>();

        sb.Append(input);
        input = inputStream.ReadLine();
        while (input != null && !input.StartsWith(endTag.TrimEnd(':')))
        {
            if (input.StartsWith(":BEGINWARNING:"))
            {
                // Warnings inside a data block are handled in place and kept out of the CSV text.
                ParseUtils.parseWarning(input, inputStream, false);
            }
            else
            {
                sb.AppendLine(input);
            }

            try
            {
                input = inputStream.ReadLine();
            }
            catch (Exception e)
            {
                Logger.WriteException("parseNitroData", e);
                break;
            }
        }
        // Only the first block for an object in this run creates its table and registers it; the
        // SYNC and REFRESH lists are later passed to CommitChanges.
        if (!NitroRefreshed.Contains(objectName) && !NitroSynced.Contains(objectName))
        {
            _nitroDbRepository.CreateTable(nitroConnection, objectName, true);

            if (nitroCmdType.Equals("SYNC"))
            {
                if (!NitroSynced.Contains(objectName))
                {
                    NitroSynced.Add(objectName);
                }
            }
            else if (nitroCmdType.Equals("REFRESH"))
            {
                if (!NitroRefreshed.Contains(objectName))
                {
                    NitroRefreshed.Add(objectName);
                }
            }
            else
            {
                _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty,
                    "ERROR: unknown update type: '" + nitroCmdType + "'",
                    CommFunc.SyncId, ActivityLog.logid.Nitrosync);
            }
        }

        try
        {
            if (columnNames.Count > 0)
            {
                using (var reader = new CsvReader(sb.ToString(), true, new[] { "," }))
                {
                    var insertCommand = nitroConnection.CreateCommand();
                    var recordCount = 0;
                    while (reader.ReadNextRecord(out curRow))
                    {
                        // SQLite parameters are 1-based, so the first bound column is ":1".
                        var insertBinding = 1;
                        var insertColNames = new List<string>();

                        insertCommand.ClearBinding();
                        foreach (var col in columnNames)
                        {
                            var value = curRow[col];
                            // Columns whose name is in hasAllNullCols are left out of the
                            // statement when their value is empty.
                            if (value.Equals("") && hasAllNullCols.Contains(col))
                            {
                                continue;
                            }

                            insertColNames.Add(col);

                            insertCommand.Bind(":" + insertBinding, value);
                            insertBinding++;
                        }

                        try
                        {
                            // The statement is rebuilt for each row because the column list can
                            // differ between rows. Rows go into the object's "_b" table, for
                            // example "account_b" for "account".
                            insertCommand.CommandText = ParseUtils.buildInsertStatement(objectName + "_b", insertColNames);
                            insertCommand.ExecuteNonQuery();
                            recordCount++;
                        }
                        catch (SQLiteException e)
                        {
                            // A constraint violation skips just that row without counting it and
                            // continues. Any other SQL error stops the block and returns false,
                            // which makes Parse ignore later timestamp lines.
                            if (e.Result == SQLite3.Result.Constraint)
                            {
                                Logger.Warn("parseNitroData", "Duplicate ID found:" + curRow.Values.FirstOrDefault() ?? string.Empty);
                            }
                            else
                            {
                                Logger.WriteException("parseNitroData", e);
                                Logger.Error("failed SQL", insertCommand.CommandText);
                                _activityLogWrapper.WriteToActivityLog("VDS SyncError", "parseNitroData", e.Message,
                                    _commFuncCaller.GetSyncId(), ActivityLog.logid.Nitro_Sync_Parse_Error);
                                return false;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("parseNitroData", e);
                            _activityLogWrapper.WriteToActivityLog("VDS SyncError", "parseNitroData", e.Message,
                                _commFuncCaller.GetSyncId(), ActivityLog.logid.Nitro_Sync_Parse_Error);
                            return false;
                        }
                    }

                    if (_commFuncCaller.GetSyncStats() != null)
                    {
                        // CommitTables runs an integrity check whenever this counter is above
                        // zero.
                        _commFuncCaller.GetSyncStats().Nitro += recordCount;
                    }
                }
            }
            else if (sb.Length > 0 && sb.ToString().StartsWith(":BEGINERROR:"))
            {
                Logger.Error("parseNitroData", $"Data download failed for {objectName}");
                Logger.Error("parseNitroData", sb.ToString());
            }
        }
        catch (Exception e)
        {
            Logger.WriteException("parseNitroData", e);
            // Returning false here also suppresses the later timestamp in Parse.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Parse delete command/statements.
    /// </summary>
    /// <param name="nitroConnection">SQLite DB Connection (not used atm).</param>
    /// <param name="input">Current input</param>
    /// <param name="inputStream">Input reader/stream</param>
    private void ParseNitroDelete(SQLiteConnection nitroConnection, string input, StreamReader inputStream)
    {
        var endTag = ":DELETEEND:";
        var strCmds = input.Split(':');
        var objectName = strCmds[2];
        var deletedIdList = new List<string>();
        while ((input != null) && (!input.StartsWith(endTag.TrimEnd(':'))))
        {
            deletedIdList.Add(input);
            input = inputStream.ReadLine();
        }

        if (deletedIdList.Count > 0)
        {
            AddDeletedRecords(objectName, deletedIdList);
            _activityLogWrapper.WriteToActivityLog("VDS Sync", "",
                "Found and deleted " + deletedIdList.Count + " rows for " + objectName, _commFuncCaller.GetSyncId(),
                "", "", "", "", ActivityLog.logid.Rows_removed);
        }
    }

    /// <summary>
    /// Unescapes \" to ", then trims trailing whitespace and surrounding quotes, so the body
    /// "{\"a\":1}" becomes {"a":1}. Returns null after logging when deserialization fails.
    /// </summary>
    private DescribeNitroObject ParseDescribeNitroObjectFromJson(string json)
    {
        try
        {
            json = json.Replace(@"\""", "\"");
            json = json.TrimEnd().Trim('"');
            return JsonConvert.DeserializeObject<DescribeNitroObject>(json);
        }
        catch (Exception e)
        {
            Logger.WriteException("parseNitroObject", e);
            _activityLogWrapper.WriteToActivityLog("VDS SyncError", string.Empty,
                "Error: parseDescribeNitroObject " + e.Message, _commFuncCaller.GetSyncId(),
                ActivityLog.logid.NitroDbDownloadError);
        }

        return null;
    }

    /// <summary>
    /// Appends rather than replaces, so several delete blocks for one object are merged into a
    /// single list.
    /// </summary>
    private void AddDeletedRecords(string objectName, List<string> deletedIdList)
    {
        if (!DeletedObjectRecords.ContainsKey(objectName))
        {
            DeletedObjectRecords.Add(objectName, new List<string>());
        }

        DeletedObjectRecords[objectName].AddRange(deletedIdList);
    }
}
