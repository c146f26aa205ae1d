/*
 * Runs a background loop that polls a server data feed, stages the returned records in SQLite
 * tables and starts a merge of that staged data. A per-device last event ID, kept both in memory
 * and in the database, tells the server where to resume. Each pass also starts an incremental sync
 * once a stored next-sync time has passed. Polling runs only while the network, session, settings
 * and several caller flags allow it. The poll interval follows server metadata or backs off after
 * errors. InitializeDataFeed creates the cancellation source that ShutdownDataFeed later cancels,
 * so it must run first.
 */
namespace SeltaVo.Sync
{
    using SeltaVo.Model;
    using SeltaVo.Utils;
    using SeltaVo.Service;
    using SeltaVo.Database;
    using SeltaVo.Settings;
    using SeltaVo.Sync.AutoSyncMerge;
    using SeltaVo.ViewModel;
    using SeltaVo.Localization;

    using MelneDor.Common.Applications.Interfaces.Core.Auth;
    using MelneDor.Common.Applications.Interfaces.Core.Settings;

    using CommonServiceLocator;

    using Newtonsoft.Json;

    using System;
    using System.Threading;
    using System.Net;
    using System.Threading.Tasks;
    using System.Linq;
    using System.Collections.Generic;
    using SQLite;

    public class AutoSyncDownloadManager : IAutoSyncDownloadManager
    {
        // CONSTANTS
        private const int DEFAULT_POLLING_DELAY = 30;
        /// <summary>
        /// Back-off intervals in seconds after server errors: 900 (fifteen minutes) for a 404, and
        /// 300 (five minutes) for any other HTTP error or for no response at all.
        /// </summary>
        private const int FIFTEEN_MINUTE_DELAY = 900;
        private const int FIVE_MINUTE_DELAY = 300;
        /// <summary>
        /// ParseDataFeed keeps only feed items whose Context equals one of these two values and
        /// skips all others.
        /// </summary>
        private const string AUTO_SYNC_RESPONSE_UPLOAD_CONTEXT = "UPLOAD";
        private const string AUTO_SYNC_RESPONSE_PUSH_CONTEXT = "PUSH";

        /// <summary>
        /// Replaced on each InitializeDataFeed; ShutdownDataFeed cancels whichever source is
        /// current at that moment.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly Auth.ICommFuncCallerEx _commFuncCaller;
        private readonly IActivityLogWrapper _activityLogWrapper;
        private readonly ITortenexCommonProvider _tortenexCommonProvider;
        /// <summary>
        /// Non-null while a loop counts as running, which makes InitializeDataFeed return early.
        /// ShutdownDataFeed clears it without awaiting the task, so a new loop can start while the
        /// cancelled one is still unwinding.
        /// </summary>
        private Task _downloadTask;

        /// <summary>
        /// Rejects a null caller or log wrapper up front, so the polling loop can use both without
        /// checks.
        /// </summary>
        public AutoSyncDownloadManager(Auth.ICommFuncCallerEx commFuncCaller, IActivityLogWrapper activityLogWrapper, ITortenexCommonProvider tortenexCommonProvider)
        {
            if (commFuncCaller == null)
            {
                throw new ArgumentNullException("commFuncCaller");
            }

            if (activityLogWrapper == null)
            {
                throw new ArgumentNullException("activityLogWrapper");
            }

            _commFuncCaller = commFuncCaller;
            _activityLogWrapper = activityLogWrapper;
            _tortenexCommonProvider = tortenexCommonProvider;
        }

        public void InitializeDataFeed()
        {
            // If the task is currently running do not create a new one
            if (_downloadTask != null)
            {
                return;
            }

            // Creates the three staging tables before the loop starts, so the first last-event-ID
            // read and later inserts have tables to work on.
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                DatabaseFunc.createAutoSyncCompletedContextTable(conn);
                DatabaseFunc.createAutoSyncMetaDataResponseTable(conn);
                DatabaseFunc.createAutoSyncDataResponseTable(conn);
            }

            _cts = new CancellationTokenSource();
            // The loop keeps its own token, so a loop left from before a shutdown ends even after
            // a new one has replaced _cts.
            CancellationToken cancelToken = _cts.Token;
            // Task.Run moves the loop off the calling thread. Exceptions inside each pass are
            // caught by the loop itself.
            _downloadTask = Task.Run(async () =>
            {
                await DownloadDataFeedAsync(cancelToken).ConfigureAwait(false);
            });
        }

        public void ShutdownDataFeed()
        {
            // Only signals the loop's token; the loop stops at its next delay or cancellation
            // check. The status is set to Completed at once, not after the loop has ended.
            _cts.Cancel();
            _downloadTask = null;
            AutoSyncStatusManager.Instance.UpdateStatus(AutoSyncStatus.Completed);
        }

        private async Task DownloadDataFeedAsync(CancellationToken cancelToken)
        {
            // Seconds to wait between passes. It starts at 30, then follows server metadata or the
            // error back-offs, and returns to 30 whenever polling is blocked.
            int pollingDelay = DEFAULT_POLLING_DELAY;
            IAutoSyncDownloadWebApiClient autoSyncDownloader = ServiceLocator.Current.GetInstance<IAutoSyncDownloadWebApiClient>();
            // The third flag is the one passed as forceRefresh: true on re-registration further
            // down; here it is false.
            string deviceID = await autoSyncDownloader.GetDeviceIDAsync(true,true,false,cancelToken);
            /*
             * SELTAVO INCREMENTAL SYNC IS REQUIRED TO PULL DATA INTO THE AUTOSYNC TABLES BEFORE AUTOSYNC CAN RUN
             * THE FIRST TIME AUTOSYNC RUNS, lastEventID WILL BE NULL. MUST RETRIEVE LASTEVENTID FOR CURRENT ORG WHICH INCREMENTAL SYNC STORES
             */
            long? lastEventID = GetLastEventIDFromDB(deviceID);
            // These two flags decide when start and stop messages are logged: only on the first
            // pass or when polling changes state, so steady polling logs nothing.
            bool isFirstIteration = true;
            bool isPollingActive = true;

            // Waits ten seconds before the first pass. A cancellation during this wait throws out
            // of the method before the loop is entered, outside the loop's catch.
            await Task.Delay(10000, cancelToken);

            while (!cancelToken.IsCancellationRequested)
            {
                try
                {
                    // Defaults to true, so a pass that skips the session check (offline, auth
                    // error or syncing) is not blocked by the session test alone.
                    bool isValidSession = true;

                    // Check if network is available
                    bool isNetworkAvailable = _commFuncCaller.IsInternet();
                    if (!isNetworkAvailable)
                    {
                        // App is offline. Show this state to the user.
                        AutoSyncStatusManager.Instance.UpdateSessionStatus(AuthStatusType.NoNetwork);
                    }

                    // Check if Auth needs to be checked (caused by an Auth Error)
                    string autoSyncDisabledSetting = TortenexOptions.getVodOption(TortenexOptions.DISABLEAUTOSEND);
                    // An auth error counts only when the option holds exactly the lowercase text
                    // true; any other value, such as True, counts as no error.
                    bool isAuthError = !string.IsNullOrEmpty(autoSyncDisabledSetting) && autoSyncDisabledSetting.Equals("true");

                    if (!isAuthError && isNetworkAvailable && !_commFuncCaller.IsSyncing)
                    {
                        // Check session, it will update the session status as a side-effect if session is invalid
                        isValidSession = await _commFuncCaller.RefreshSessionForOnline();
                    }

                    //SYNC MOBILE IF AT/AFTER NEXT AUTOSYNC DATE/TIME
                    DateTime? nextAutoSyncTime = GetNextAutoSyncTime();
                    if (nextAutoSyncTime == null)
                    {
                        // With no stored time, this pass only schedules the next 4 AM run and
                        // starts no sync.
                        SetNextAutoSyncTime();
                    }
                    else
                    {
                        // The stored time is converted to local time, so comparing it with local
                        // DateTime.Now is consistent.
                        if (DateTime.Now > nextAutoSyncTime.Value)
                        {
                            // The incremental sync runs on the UI thread and the loop awaits it.
                            // The next time is then set to 4 AM after a success, or ten minutes
                            // ahead after a failure.
                            await ThreadingUtil.RunOnUIAsync(async () =>
                            {
                                bool isSyncSuccessful = await VMSyncWindow.Instance.InvokeSync(false, SyncCommand.Incremental);
                                SetNextAutoSyncTime(isSyncSuccessful);
                            });
                        }
                    }

                    // Only check for data if we are online with a valid session, we are not syncing, nor stopped
                    if (isNetworkAvailable
                        && isValidSession
                        && _tortenexCommonProvider.AreSettingsAvailable
                        && !isAuthError
                        && !_commFuncCaller.StopDownloadDataFeed
                        && !_commFuncCaller.PauseDownloadFromUploadError
                        && !_commFuncCaller.IsSyncing )
                    {
                        if (isFirstIteration || !isPollingActive)
                        {
                            _activityLogWrapper.WriteToActivityLog(SyncStatus.AutoSync.ToString(), "AutoSyncDownloadManager", $"Data feed polling started. DeviceID = {deviceID}");
                        }

                        // Track polling state so we know if we are polling/not polling and get a before/after
                        isPollingActive = true;

                        // Download data feed with lastEventID; lastEventID will be null on the very first run and it's ok to post null to VMIS
                        AutoSyncDownloadResponse response = await autoSyncDownloader.GetDataFeedAsync(lastEventID, cancelToken);
                        // If the token fired during the request, this throws so that no response
                        // is stored after shutdown. The loop's catch logs it, and the while check
                        // then ends the loop.
                        cancelToken.ThrowIfCancellationRequested();

                        if (response != null)
                        {
                            if (response.IsSuccess)
                            {
                                if (response.Metadata != null)
                                {
                                    // Server metadata sets the poll interval in seconds, and a
                                    // change is logged only once, when it happens.
                                    if (pollingDelay != response.Metadata.DelayToNextRequest)
                                    {
                                        pollingDelay = response.Metadata.DelayToNextRequest;
                                        _activityLogWrapper.WriteToActivityLog(SyncStatus.AutoSync.ToString(), "AutoSyncDownloadManager", $"Data feed polling interval changed to {pollingDelay} seconds");
                                    }

                                    // A non-empty batch is stored in one transaction. An empty
                                    // batch means nothing new arrived, so this pass merges data
                                    // that is already staged instead.
                                    if (response.Data.Count > 0)
                                    {
                                        // Kept so the in-memory cursor can be put back on
                                        // rollback, which keeps it in step with what the database
                                        // holds.
                                        long? originalLastEventID = lastEventID;
                                        using (SQLiteConnection conn = DbFunc.NewDbConn)
                                        {
                                            conn.BeginTransaction();
                                            bool rollback = false;
                                            try
                                            {
                                                ParseDataFeed(response, conn, cancelToken);
                                                // The highest EventId in the batch becomes the next
                                                // request's cursor; for example, events 101, 105 and
                                                // 103 give 105.
                                                lastEventID = response.Data.Max(x => x.EventId);
                                                _activityLogWrapper.WriteToActivityLog(
                                                    SyncStatus.AutoSync.ToString(),
                                                    "AutoSyncDownloadManager",
                                                    $"DataFeed Last EventID = {lastEventID}");

                                                // Written in the same transaction as the records, so
                                                // a rollback discards the staged rows and the new
                                                // cursor together.
                                                SaveLastEventMetadataToDB(deviceID, conn, lastEventID);
                                            }
                                            catch
                                            {
                                                rollback = true;
                                                throw; // Rethrow the exception to be logged later
                                            }
                                            finally
                                            {
                                                // A cancellation that arrives even after parsing has
                                                // finished still rolls back, so the next start asks
                                                // for the same events again.
                                                if (rollback || cancelToken.IsCancellationRequested)
                                                {
                                                    // If an error occurred or the autosync was stopped, rollback.
                                                    lastEventID = originalLastEventID;
                                                    conn.Rollback();
                                                }
                                                else
                                                {
                                                    conn.Commit();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Block until merge is finished
                                        CommFunc.DataMergeResetEvent.WaitOne();
                                        // Runs on every successful poll that returns no data, so
                                        // staged records keep getting merged between batches.
                                        ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().StartMergeProcess();
                                    }
                                }
                            }
                            else
                            {
                                // A failure that carries a status code is an HTTP error; one
                                // without a code never got a response at all.
                                if (response.StatusCode != null)
                                {
                                    // To avoid hammering the server, increase the poll interval if the server is returning errors
                                    pollingDelay = (response.StatusCode.Value == HttpStatusCode.NotFound) ? FIFTEEN_MINUTE_DELAY : FIVE_MINUTE_DELAY;
                                    _activityLogWrapper.WriteToActivityLog(
                                        SyncStatus.SyncError.ToString(),
                                        "AutoSyncDownloadManager",
                                        $"Received HTTP error code: {response.StatusCode.Value}. Setting datafeed polling delay to {pollingDelay} seconds");

                                    // Force re-registration of device and reset form to start polling from beginning. Ignore possible old
                                    // credentials in FileAuthentication because we missed data anyway for the current session.
                                    if (response.StatusCode.Value == HttpStatusCode.BadRequest
                                        && response.Message == "Re-registration required.")
                                    {
                                        _activityLogWrapper.WriteToActivityLog(
                                            SyncStatus.SyncError.ToString(),
                                            "AutoSyncDownloadManager",
                                            "Sync server requires device ID re-registration. Requesting new device ID...");
                                        // The new device ID replaces the old one for every later
                                        // request and save in this loop.
                                        deviceID    = await autoSyncDownloader.GetDeviceIDAsync(true, true, forceRefresh: true, cancelToken);
                                        // Null makes the next request start the feed from the
                                        // beginning for the new device ID.
                                        lastEventID = null;
                                        using (SQLiteConnection conn = DbFunc.NewDbConn)
                                        {
                                            // Saving under the new ID also deletes the rows of
                                            // every other device ID, so the old cursor is dropped.
                                            SaveLastEventMetadataToDB(deviceID, conn, lastEventID);
                                        }
                                    }

                                    // Handle 401/Unauthorized response from server
                                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                                    {
                                        // pollingDelay has already been set to the five-minute
                                        // back-off above. It stays in force on later passes until
                                        // a successful response supplies its own delay.
                                        await _commFuncCaller.ClearSession();
                                        continue; // Call DownloadDataFeedAsync() immediately instead of waiting pollingDelay.
                                    }
                                }
                                else
                                {
                                    // HTTP response not recieved from server, probably network error
                                    pollingDelay = FIVE_MINUTE_DELAY;
                                    _activityLogWrapper.WriteToActivityLog(
                                        SyncStatus.SyncError.ToString(),
                                        "AutoSyncDownloadManager",
                                        $"Exception from server connection probably from network connectivity issues. Setting datafeed polling delay to {pollingDelay} seconds");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reset polling interval to default so that polling is smooth after being offline/stopped.
                        pollingDelay = DEFAULT_POLLING_DELAY;

                        if (isFirstIteration || isPollingActive)
                        {
                            _activityLogWrapper.WriteToActivityLog(
                                SyncStatus.AutoSync.ToString(),
                                "AutoSyncDownloadManager",
                                "Data feed polling stopped",
                                $"Network available={isNetworkAvailable}",
                                $"SFDC Session valid={isValidSession}",
                                $"AuthError={isAuthError}",
                                $"StopDownloadDataFeed flag={_commFuncCaller.StopDownloadDataFeed}",
                                $"IsSyncing={_commFuncCaller.IsSyncing}");
                        }

                        // Track polling state so we know if we are polling/not polling and get a before/after
                        isPollingActive = false;
                    }

                    // The delay can be cancelled, so shutdown cuts a long back-off short; the
                    // resulting cancellation exception is caught and logged below before the loop
                    // exits.
                    await Task.Delay(pollingDelay * 1000, cancelToken);
                }
                catch (Exception e)
                {
                    // A failure anywhere in a pass, including a rolled-back batch, is logged here.
                    // Because the delay sits inside the try, the loop then starts the next pass
                    // without waiting.
                    _activityLogWrapper.WriteToActivityLog(
                        SyncStatus.SyncError.ToString(),
                        "AutoSyncDownloadManager",
                        $"Error occurred while polling data feed - {e.Message}");

                    Logger.WriteException("AutoSyncDownloadManager:DownloadDataFeedAsync", e);
                }
                // Cleared after the first pass, whether that pass succeeded or threw.
                isFirstIteration = false;
            }
        }

        /// <summary>        
        /// Sets the next time to 4:00AM
        /// 
        /// If it is before 4AM, sets to 4:00 AM same day.
        /// If it is after 4AM, sets to 4:00 AM next day.
        /// If the sync was not successful, sets it to ten minutes from now.
        /// </summary>
        /// <param name="isSyncSuccessful"></param>
        private void SetNextAutoSyncTime(bool isSyncSuccessful = true)
        {
            // Example: a success at 02:30 schedules 04:00 the same day, and one at 09:15 schedules
            // 04:00 the next day; a failure at 09:15 schedules 09:25. At exactly 04:00 the hour is
            // not below 4, so the next day is chosen.
            DateTime now = DateTime.Now;
            DateTime toSetTime;
            string nextSyncTime;
            if (isSyncSuccessful)
            {
                if (now.Hour < 4)
                {
                    toSetTime = DateTime.Now.Date.Add(new TimeSpan(0, 4, 0, 0));

                }
                else
                {
                    toSetTime = DateTime.Now.Date.Add(new TimeSpan(1, 4, 0, 0));
                }
            }
            else
            {
                toSetTime = now.AddMinutes(10);
            }
            // Stored as a DB-format string in the options table, where GetNextAutoSyncTime reads
            // it back.
            nextSyncTime = LocalizationUtils.convertSourceDatetimeToDBString(toSetTime);
            TortenexOptions.updateVodOption(TortenexOptions.NEXTAUTOSYNCTIME, nextSyncTime);
        }

        /// <summary>
        /// Returns the stored next auto sync time converted to local time
        /// </summary>
        /// <returns>
        /// NULL if no value is found in Tortenex_Options
        /// Local Time DateTime object
        /// </returns>
        private DateTime? GetNextAutoSyncTime()
        {
            // A missing or empty value means no schedule exists yet, which makes the loop create
            // one instead of syncing.
            string nextSyncTime = TortenexOptions.getVodOption(TortenexOptions.NEXTAUTOSYNCTIME);
            if (string.IsNullOrEmpty(nextSyncTime))
                return null;

            return LocalizationUtils.convertDBStringToLocalDateTime(nextSyncTime);
        }

        /// <summary>
        /// Stages every record of the UPLOAD and PUSH items as rows in AutoSyncDataResponse_vod on
        /// the caller's open transaction. It then marks each context complete or purges it, and
        /// starts a merge if at least one context was completed.
        /// </summary>
        private void ParseDataFeed(AutoSyncDownloadResponse dataFeedResponse, SQLiteConnection conn, CancellationToken cancelToken)
        {
            // Set once any context is marked complete; a merge is started only in that case.
            bool dataDownloaded = false;

            // Counts records per object type across the whole response for one summary log line;
            // for example, items with 3 and then 2 records of the same type log 5 for that type.
            Dictionary<string, int> objectTypesDownloadedMap = new Dictionary<string, int>();

            foreach (AutoSyncDownloadResponse.DataItem dataItem in dataFeedResponse.Data.Where(
                                                                    x => x.Context == AUTO_SYNC_RESPONSE_UPLOAD_CONTEXT
                                                                    || x.Context == AUTO_SYNC_RESPONSE_PUSH_CONTEXT))
            {
                // Cancellation checks at the item, object and record level stop the parse
                // mid-batch, and the caller then rolls back the transaction.
                cancelToken.ThrowIfCancellationRequested();

                string contextID = dataItem.ContextId;
                if (dataItem.Objects != null)
                {
                    foreach (AutoSyncDownloadResponse.DataObject dataObject in dataItem.Objects)
                    {
                        cancelToken.ThrowIfCancellationRequested();

                        string objectType = dataObject.ObjectType;
                        if (dataObject.Records != null)
                        {
                            if (objectTypesDownloadedMap.ContainsKey(objectType)) // Update Downloaded count Map
                                objectTypesDownloadedMap[objectType] += dataObject.Records.Count;
                            else
                                objectTypesDownloadedMap[objectType] = dataObject.Records.Count;

                            bool objectIsDeleted = dataObject.IsDeleteAction();

                            foreach (AutoSyncDownloadResponse.Record record in dataObject.Records)
                            {
                                cancelToken.ThrowIfCancellationRequested();

                                if (record.Fields != null)
                                {
                                    // ToDictionary throws on duplicate field names within one
                                    // record, which fails the whole batch and rolls it back.
                                    Dictionary<string, object> valuesMap = record.Fields.ToDictionary(x => x.Name, x => x.Value);

                                    // Extract ID & meta columns explicitly for easier merging
                                    valuesMap.TryGetValue(SObject.GetSafeIdName(objectType), out object keyID);
                                    // A missing ID or mobile ID stays null, and the interpolated
                                    // strings below store it as empty text.
                                    valuesMap.TryGetValue("mobile_id__v", out object mobileID);
                                    string modifiedDateFieldName = "modified_date__v";
                                    // Documents carry their modified date in a differently named
                                    // field. The chosen name is then passed through MAttachment,
                                    // which picks the field that is actually read.
                                    if (objectType.Equals("documents"))
                                    {
                                        modifiedDateFieldName = "version_modified_date__v";
                                    }
                                    valuesMap.TryGetValue(MAttachment.WhenAttachmentSysGetAssociatedFieldName(objectType, modifiedDateFieldName), out object lastModDate);
                                    // String dates are reformatted and DateTime values are
                                    // converted to the DB string format; any other type is stored
                                    // as its ToString text.
                                    if (lastModDate != null)
                                    {
                                        if (lastModDate is string)
                                        {
                                            lastModDate = LocalizationUtils.convertDatetimeToDbFormat(lastModDate.ToString());
                                        }
                                        else if (lastModDate is DateTime)
                                        {
                                            lastModDate = LocalizationUtils.convertSourceDatetimeToDBString((DateTime)lastModDate);
                                        }
                                    }

                                    object isDeleted;
                                    // An explicit IsDeleted field takes priority. Only when that
                                    // field is absent and the object's action is a delete does the
                                    // flag become the text true; otherwise it stays null and is
                                    // stored as an empty string.
                                    if (!valuesMap.TryGetValue("IsDeleted", out isDeleted) && objectIsDeleted)
                                    {
                                        isDeleted = objectIsDeleted.ToString().ToLower();
                                    }

                                    // Interpolation turns null values into empty strings for the
                                    // key columns. The full field map goes into Details as JSON,
                                    // with dates written in UTC using the DB date format.
                                    SaveDataFeedRecordToDB(
                                        conn,
                                        contextID,
                                        objectType,
                                        $"{keyID}",
                                        $"{mobileID}",
                                        $"{lastModDate}",
                                        $"{isDeleted}",
                                        JsonConvert.SerializeObject(
                                            valuesMap,
                                            new JsonSerializerSettings
                                            {
                                                DateTimeZoneHandling = DateTimeZoneHandling.Utc, // New APIs return UTC date strings like we want
                                                DateFormatString = LocalizationUtils.DBDATETIMEFORMAT
                                        }));
                                }
                            }
                        }
                    }
                }

                // A context with a summary counts as complete only if the server reports no
                // failures and the rows stored for it equal the summary's record count; for
                // example, a summary of 10 with 9 rows stored purges all 9.
                if (dataItem.Summary != null)
                {
                    if (dataItem.Summary.failures == 0
                        && GetSavedRecordCountForContextID(conn, dataItem.ContextId) == dataItem.Summary.records)
                    {
                        // Update completed context only if downloaded chunk is successful
                        UpdateCompletedContextTable(conn, dataItem.ContextId);
                        dataDownloaded = true;
                    }
                    else
                    {
                        // Purge downloaded chunk if any error occurs
                        PurgeSavedRecordsForContextID(conn, dataItem.ContextId);
                    }
                }
                else if (dataItem.Context == AUTO_SYNC_RESPONSE_PUSH_CONTEXT)
                {
                    // Update complete context if there is no summary for the chunk like in case of "PUSH" contexts.
                    UpdateCompletedContextTable(conn, dataItem.ContextId);
                    dataDownloaded = true;
                }
            }
            // Logged even when no item matched, in which case the list is empty.
            _activityLogWrapper.WriteToActivityLog(
                SyncStatus.AutoSync.ToString(),
                "AutoSyncDownloadManager",
                $"Downloaded {String.Join(",", objectTypesDownloadedMap.Select(x => $" {x.Value} {x.Key}").ToList())}");

            if (dataDownloaded)
            {
                // Wait for any concurrent merge to finish and start new one
                CommFunc.DataMergeResetEvent.WaitOne();
                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().StartMergeProcess();
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so a failed purge leaves the partial rows in place
        /// without failing the batch.
        /// </summary>
        private void PurgeSavedRecordsForContextID(SQLiteConnection conn, string contextID)
        {
            SQLiteCommand command = conn.CreateCommand();
            {
                try
                {
                    command.CommandText = "DELETE FROM AutoSyncDataResponse_vod WHERE ContextId = :1";
                    command.Bind(":1", contextID);
                    command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("AutoSyncDownloadManager:PurgeSavedRecordsForContextID", e);
                }
            }
        }

        /// <summary>
        /// Records the context with the current local time. Errors are logged, not thrown, so the
        /// batch still commits.
        /// </summary>
        private void UpdateCompletedContextTable(SQLiteConnection conn, string contextID)
        {
            SQLiteCommand command = conn.CreateCommand();
            {
                try
                {
                    command.CommandText = "INSERT INTO AutoSyncCompletedContext_vod (ContextId, ContextTimestamp) VALUES (:1, :2)";
                    command.Bind(":1", contextID);
                    command.Bind(":2", LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now));
                    command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("AutoSyncDownloadManager:UpdateCompletedContextTable", e);
                }
            }
        }

        /// <summary>
        /// Only a Busy result is rethrown, which fails the batch and rolls it back. Any other
        /// failure drops just this record, and for a context with a summary the count check then
        /// purges that context.
        /// </summary>
        private void SaveDataFeedRecordToDB(SQLiteConnection conn, string contextID, string objectType, string objectID, string objectMobileID, string lastModifiedDate, string isDeleted, string details)
        {
            SQLiteCommand command = conn.CreateCommand();
            {
                try
                {
                    command.CommandText = "INSERT INTO AutoSyncDataResponse_vod "
                        + "(ContextId, ObjectType, ObjectId, ObjectMobileId, LastModifiedDate, IsDeleted, Details) "
                        + "VALUES (:1 , :2, :3, :4, :5, :6, :7)";
                    command.Bind(":1", contextID);
                    command.Bind(":2", objectType);
                    command.Bind(":3", objectID);
                    command.Bind(":4", objectMobileID);
                    command.Bind(":5", lastModifiedDate);
                    command.Bind(":6", isDeleted);
                    command.Bind(":7", details);
                    command.ExecuteNonQuery();
                }
                catch (SQLiteException e)
                {
                    // DB is busy, let things fail somewhere else, but do not eat exception here
                    if (e.Result == SQLite3.Result.Busy)
                    {
                        throw;
                    }

                    Logger.WriteException("AutoSyncDownloadManager:SaveDataFeedChunkToDB", e);
                }
                catch (Exception e)
                {
                    Logger.WriteException("AutoSyncDownloadManager:SaveDataFeedChunkToDB", e);
                }
            }
        }

        /// <summary>
        /// Returns 0 when the query fails or yields no row, which fails the completeness check for
        /// any context whose summary expects records.
        /// </summary>
        private int GetSavedRecordCountForContextID(SQLiteConnection conn, string contextID)
        {
            int count = 0;

            SQLiteCommand command = conn.CreateCommand();
            {
                try
                {
                    command.CommandText = "SELECT Count(*) FROM AutoSyncDataResponse_vod WHERE ContextId = :1";
                    command.Bind(":1", contextID);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            count = reader.VGetInt32(0) ?? 0;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("AutoSyncDownloadManager:GetSavedRecordCountForContextID", e);
                }
            }

            return count;
        }

        private void SaveLastEventMetadataToDB(string deviceID, SQLiteConnection conn, long? lastEventID)
        {
            SQLiteCommand command = conn.CreateCommand();
            {
                try
                {
                    // A null ID is written as SQL null, as happens after re-registration, so the
                    // feed restarts from the beginning.
                    if (lastEventID != null)
                    {
                        command.CommandText = "INSERT OR REPLACE INTO AutoSyncMetaDataResponse_vod (DeviceId, LastEventId) VALUES (:1, :2)";
                        command.Bind(":1", deviceID);
                        command.Bind(":2", lastEventID.Value);
                        command.ExecuteNonQuery();
                    }
                    else
                    {
                        command.CommandText = "INSERT OR REPLACE INTO AutoSyncMetaDataResponse_vod (DeviceId, LastEventId) VALUES (:1, null)";
                        command.Bind(":1", deviceID);
                        command.ExecuteNonQuery();
                    }

                    // Only save information from current org
                    SQLiteCommand deleteCommand = conn.CreateCommand();
                    {
                        // Deletes the rows of every other device ID, so only rows for the current
                        // device ID remain.
                        deleteCommand.CommandText = "Delete from AutoSyncMetaDataResponse_vod where DeviceID != :1";
                        deleteCommand.Bind(":1", deviceID);
                        deleteCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("AutoSyncDownloadManager:SaveLastEventMetadataToDB", e);
                }
            }
        }

        private long? GetLastEventIDFromDB(string deviceID)
        {
            // Stays null when no row matches or the read fails, which makes the first request
            // start the feed from the beginning.
            long? lastEventID = null;

            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                SQLiteCommand command = conn.CreateCommand();
                {
                    try
                    {
                        command.CommandText = "SELECT LastEventId FROM AutoSyncMetaDataResponse_vod WHERE DeviceId = :1";
                        command.Bind(":1", deviceID);
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            // If several rows match, the last one read wins.
                            while (reader.Read())
                            {
                                lastEventID = reader.VGetInt64(0);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("AutoSyncDownloadManager:GetLastEventIDFromDB", e);
                    }
                }
            }

            return lastEventID;
        }

        /// <summary>
        /// Clears the staged records and completed contexts but keeps the last event ID, so polling
        /// resumes from the saved cursor.
        /// </summary>
        public void PurgeDataFeedTables()
        {
            using (SQLiteConnection conn = DbFunc.NewDbConn)
            {
                SQLiteCommand command = conn.CreateCommand();
                {
                    try
                    {
                        command.CommandText = "DELETE FROM AutoSyncCompletedContext_vod";
                        command.ExecuteNonQuery();

                        command.CommandText = "DELETE FROM AutoSyncDataResponse_vod";
                        command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("AutoSyncDownloadManager:PurgeDataFeedTables", e);
                    }
                }
            }
        }
    }
}
