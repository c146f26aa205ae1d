/*
 * Reconciles the record IDs stored in the local SQLite database with the IDs the sync server lists
 * for each object type. Local IDs the server no longer has are marked deleted, and server IDs
 * missing locally are downloaded and saved. DoesIdDeltaRequireRefresh computes the same delta but
 * only to decide whether it is too large, returning true to ask for a full database refresh.
 * SyncObjectTypes and Receive hand the IDs to fetch to GetObjectsFromServerAndSaveToDb, which
 * posts them in chunks and then pages through the results with a query locator. Steps that write
 * or commit wait on CommFunc.DataMergeAvailResetEvent and reset DataMergeResetEvent, then set it
 * again in a finally block.
 */
using CommonServiceLocator;
using System.Collections.Specialized;
using System.Text;
using System.Text.Json;
using SQLite;
using MelneDor.Common;
using MelneDor.Common.Applications.Interfaces.Core;
using SeltaVo.Database;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Universal;
using static SeltaVo.Service.ActivityLog;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Service;

namespace SeltaVo.Sync.Vault;

/// <summary>
/// Resolves its HTTP service, sync client and other services through ServiceLocator rather than
/// taking them as constructor parameters.
/// </summary>
public class ObjectIdSyncService : IObjectIdSyncService
{
    /// <summary>
    /// The ID listing uses the v2 path, while object data is posted and paged through the v3 path;
    /// both have the sync ID and further segments appended.
    /// </summary>
    private const string ENHANCED_SYNC_ID_ENDPOINT = "/api/v2/sync-replication/data";
    private const string ENHANCED_SYNC_DATA_ENDPOINT = "/api/v3/sync-replication/data";
    /// <summary>
    /// Caps the total number of IDs, across all object types, that ChunkByIdCount places in one
    /// batch request.
    /// </summary>
    private const int ENHANCED_SYNC_IDS_LIMIT = 250000;

    private ISyncHttpService? _syncHttpService;
    public ISyncHttpService SyncHttpService
    {
        get
        {
            // Resolved on first access and cached in the backing field, so later accesses reuse
            // the same instance.
            return _syncHttpService ??= ServiceLocator.Current.GetInstance<ISyncHttpService>();
        }
    }

    private SyncClient? _syncClient;
    public SyncClient SyncClient
    {
        get
        {
            return _syncClient ??= ServiceLocator.Current.GetInstance<SyncClient>();
        }
    }
    
    /// <summary>
    /// Make API calls to determine whether required IDs sync is needed to refresh DB instead
    /// </summary>
    public async Task<bool> DoesIdDeltaRequireRefresh(string objectName, int maxObjectsToDelete, int maxObjectsToDownload)
    {
        // Read once so every log entry for this check carries the same sync ID.
        string SyncId = SyncClient.SyncId;
        IReadOnlyList<string>? localObjectIds;
        try
        {
            LogActivity(objectName, SyncId, $"Start getting existing {objectName} IDs to test for refresh required.");
            localObjectIds = GetExistingObjectIds(objectName, SyncId);
        }
        catch (Exception ex)
        {
            // Every failure path returns false, so an error reads to the caller as "no refresh
            // needed" and the exception does not propagate.
            LogActivity(objectName, SyncId, $"Error getting existing object IDs: {ex}", true);
            return false;
        }

        IReadOnlyList<string>? remoteObjectIds;
        string idsParseError = "";
        try
        {
            LogActivity(objectName, SyncId, $"Start getting {objectName} IDs from server.");
            (remoteObjectIds, idsParseError) = await GetObjectIdsFromServer(objectName, SyncId);
        }
        catch (Exception ex)
        {
            LogActivity(objectName, SyncId, $"Error getting existing {objectName} IDs: {ex}", true);
            return false;
        }

        try
        {
            // If GetObjectIdsFromServer returned a null list, the delta computation throws and the
            // catch below turns that into false; idsParseError is only filled, not read here.
            GetObjectIdsDelta(localObjectIds, remoteObjectIds,
                out List<string> remoteIdsToDownload, out List<string> localIdsToDelete);
            // Both limits are exclusive: with maxObjectsToDelete 100, exactly 100 deletions
            // passes, while 101 returns true. Deletions are checked before downloads.
            if (localIdsToDelete.Count > maxObjectsToDelete)
            {
                LogActivity(objectName, SyncId, $"Skip objects sync. Trigger DB refresh instead because there are {localIdsToDelete.Count} of {objectName} to delete");
                return true;
            }
            if (remoteIdsToDownload.Count > maxObjectsToDownload)
            {
                LogActivity(objectName, SyncId, $"Skip objects sync. Trigger DB refresh instead because there are {remoteIdsToDownload.Count} of {objectName} to download");
                return true;
            }
        }
        catch (Exception ex)
        {
            LogActivity(objectName, SyncId, $"Error calculating id sync delta for {objectName}: {ex}", true);
            return false;
        }

        LogActivity(objectName, SyncId, $"Done checking delta for {objectName}. Full DB refresh not required.", true);
        return false;
    }

    /// <summary>
    /// This method compares local object IDs versus object IDs on the server:
    /// - Gets online object IDs for requested objects from the server
    /// - Gets corresponding offline object IDs from DB
    /// - Computes and deletes local objects IDs not present on the server
    /// </summary>
    public async Task<bool> SyncObjectTypes(IEnumerable<string> objectNames)
    {
        // Becomes true once any object has IDs to download or delete; it gates the final commit
        // block.
        bool commitDbChanges = false;
        // Set only when a changed object is CLM-related according to IClmConfigService; it gates
        // the helper table rebuild and the media update request.
        bool clmDbChanges = false;
        string SyncId = SyncClient.SyncId;
        LogActivity(string.Empty, SyncId, "Start ID Sync");

        var configService = ServiceLocator.Current.GetInstance<IClmConfigService>();
        try
        {
            Dictionary<string, List<string>> objectIdsToDownload = new Dictionary<string, List<string>>();
            foreach (var objectName in objectNames)
            {
                // Objects for which the metadata provider returns no describe result are skipped
                // entirely.
                var describeObjectResult = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDescribeObjectResult(objectName);
                if (describeObjectResult != null)
                {
                    IReadOnlyList<string>? localObjectIds;
                    try
                    {
                        LogActivity(objectName, SyncId, $"Start getting local object IDs");
                        localObjectIds = GetExistingObjectIds(objectName, SyncId);
                    }
                    catch (Exception ex)
                    {
                        LogActivity(objectName, SyncId, $"Error getting local object IDs: {ex}", true);
                        // A failure reading local IDs, or a null remote list, skips only this
                        // object and the loop moves on to the next one.
                        continue;
                    }
                    LogActivity(objectName, SyncId, $"Start getting remote object IDs");
                    var (remoteObjectIds, idsParseError) = await GetObjectIdsFromServer(objectName, SyncId);
                    if (remoteObjectIds == null)
                    {
                        LogActivity(objectName, SyncId, $"Error getting object IDs from server: {idsParseError}", true);
                        continue;
                    }

                    // Deletions are applied per object straight away, while downloads are gathered
                    // in objectIdsToDownload and fetched together after the loop.
                    GetObjectIdsDelta(localObjectIds, remoteObjectIds,
                        out List<string> remoteIdsToDownload, out List<string> localIdsToDelete);
                    commitDbChanges = commitDbChanges || remoteIdsToDownload.Any() || localIdsToDelete.Any();
                    clmDbChanges |= configService.IsObjectClmRelated(objectName)
                                    && (remoteIdsToDownload.Any() || localIdsToDelete.Any());

                    if (remoteIdsToDownload.Any())
                    {
                        objectIdsToDownload[objectName] = remoteIdsToDownload;
                    }

                    if (localIdsToDelete.Any())
                    {
                        LogActivity(objectName, SyncId, $"Start deleting {localIdsToDelete.Count} local objects");
                        // A failed deletion ends the whole sync with false, so the remaining
                        // objects, the download step and the commit step are all skipped.
                        var (success, deleteLocalError) = await DeleteLocalObjects(objectName, SyncId, localIdsToDelete);
                        if (!success)
                        {
                            LogActivity(objectName, SyncId, $"{deleteLocalError}", true);
                            return false;
                        }
                    }
                    LogActivity(objectName, SyncId, $"Completed aggregating local and remote IDs for {objectName}");
                }
            }

            // One call downloads every gathered object type; the chunking by ID count happens
            // inside it.
            if (objectIdsToDownload.Any())
            {
                LogActivity(string.Empty, SyncId, $"Start downloading and saving {objectIdsToDownload.Values.SelectMany(v => v).Count()} objects");
                
                var (success, error) = await GetObjectsFromServerAndSaveToDb(SyncId, objectIdsToDownload);
                if (!success)
                {
                    // The count here is the number of object types in the dictionary, while the
                    // log at the start of this step reports the total number of IDs.
                    LogActivity(string.Empty, SyncId, $"Error downloading and saving {objectIdsToDownload.Count} objects: {error}");
                    return false;
                }
            }

            if (commitDbChanges)
            {
                try
                {
                    // Waits until a merge may start, then resets DataMergeResetEvent to signal
                    // that one is in progress; the finally block sets it again even after an error
                    // or an early return.
                    CommFunc.DataMergeAvailResetEvent.WaitOne();
                    CommFunc.DataMergeResetEvent.Reset();
                    if (clmDbChanges)
                    {
                        // Helper tables are rebuilt from the ParseUtils.Synced and Refreshed sets,
                        // which DeleteLocalObjects adds to, and are swapped in only when the build
                        // reports changes.
                        bool hasChanges = await RepoSync.BuildClmHelperTables(ParseUtils.Synced, ParseUtils.Refreshed, true);
                        if (hasChanges)
                        {
                            await RepoSync.SwapClmHelperTables(ParseUtils.Synced, ParseUtils.Refreshed);
                        }
                    }
                    if (!await DatabaseFunc.CommitChanges())
                    {
                        LogActivity(string.Empty, SyncId, $"Error committing DB changes after adding new objects", true);
                        return false;
                    }
                    if (clmDbChanges)
                    {
                        // The media update is requested only after CommitChanges succeeds.
                        SyncMediaUpdateDeferral.RequestMediaUpdate();
                    }
                }
                catch (Exception ex)
                {
                    LogActivity(string.Empty, SyncId, $"Error committing DB changes after adding new objects: {ex}", true);
                    return false;
                }
                finally
                {
                    CommFunc.DataMergeResetEvent.Set();
                }
            }

            return true;
        }
        finally
        {
            // Runs on every exit, including early returns and exceptions, so each "Start ID Sync"
            // entry is matched by a finish entry.
            LogActivity(string.Empty, SyncId, $"Finish ID Sync");
        }
    }
    
    public async Task<bool> Receive(string objectName, IReadOnlyList<string> objectIds,
        CancellationToken token = default, string? syncId = null, bool commitDbChanges = true)
    {
        // A caller-supplied syncId takes precedence; otherwise the client's current ID is used.
        syncId ??= SyncClient.SyncId;
        LogActivity(objectName, syncId, $"Start objects receive");

        try
        {
            // An empty ID list returns true with no network call and no commit.
            if (objectIds.Any())
            {
                LogActivity(string.Empty, syncId, $"Start downloading and saving {objectIds.Count} objects");
                // Wraps the single object in a dictionary so it goes through the same chunked
                // download as SyncObjectTypes.
                var (success, error) = await GetObjectsFromServerAndSaveToDb(syncId,
                    new Dictionary<string, List<string>>() { { objectName, objectIds.ToList() } });
                if (!success)
                {
                    LogActivity(objectName, syncId, $"Error downloading and saving {objectIds.Count} objects: {error}");
                    return false;
                }

                // When false, the downloaded data is parsed and saved, but
                // DatabaseFunc.CommitChanges is not called here.
                if (commitDbChanges)
                {
                    try
                    {
                        CommFunc.DataMergeAvailResetEvent.WaitOne();
                        CommFunc.DataMergeResetEvent.Reset();

                        if (!await DatabaseFunc.CommitChanges())
                        {
                            LogActivity(objectName, syncId, $"Error commit DB changes after adding new objects", true);
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogActivity(objectName, syncId, $"Error commit DB changes after adding new objects: {ex}", true);
                        return false;
                    }
                    finally
                    {
                        CommFunc.DataMergeResetEvent.Set();
                    }
                }
            }

            return true;
        }
        finally
        {
            LogActivity(objectName, syncId, $"Objects receive ended");
        }
    }
    
    public async Task<(bool success, string error)> GetObjectsFromServerAndSaveToDb(string syncId, Dictionary<string, List<string>> objectIds)
    {
        // The IDs are split into groups of up to 250000 IDs in total, so one request never
        // carries more IDs than the limit.
        var chunks = ChunkByIdCount(objectIds, ENHANCED_SYNC_IDS_LIMIT);
        foreach (var chunk in chunks)
        {
            // Each chunk gets a fresh GUID; the POST registers the chunk's IDs under it, and the
            // following GETs fetch the results for that same GUID.
            var batchGuid = Guid.NewGuid().ToString();
            var content = new StringContent(JsonSerializer.Serialize(new IdentityGetBatchRequest<Dictionary<string, List<string>>>(chunk)), Encoding.UTF8, "application/json");
            // A null response ends the method with the service's message; later chunks are not
            // sent, while earlier chunks have already been parsed.
            var (response, message) = await SyncHttpService.Post($"{ENHANCED_SYNC_DATA_ENDPOINT}/{syncId}/objects/{batchGuid}", content: content);
            if (response == null)
            {
                return (false, message);
            }

            // The first GET carries no queryLocator; each later GET passes the locator the parser
            // returned for the previous page.
            string? queryLocator = null;
            do
            {
                NameValueCollection parameters = new NameValueCollection();
                if (queryLocator != null)
                {
                    parameters.Add("queryLocator", queryLocator);
                }

                (response, message) = await SyncHttpService.Get(
                    $"{ENHANCED_SYNC_DATA_ENDPOINT}/{syncId}/objects/{batchGuid}", parameters);
                if (response == null)
                {
                    return (false, message);
                }

                // Rewinds the response so the reader starts at the beginning of the body.
                response.Seek(0, SeekOrigin.Begin);

                using StreamReader dataReader = new StreamReader(response, Encoding.UTF8);
                (queryLocator, bool wasSaved) =
                    await ParseUtils.parseMetadata(dataReader, false, false, false);
                // The parser's return value drives the loop: RESPONSE_ERROR aborts, null or DONE
                // ends paging, and any other value is sent back as the next locator.
                if (queryLocator.IsSameAs("RESPONSE_ERROR"))
                {
                    return (false, "Error parsing object data: RESPONSE_ERROR");
                }
                else if (queryLocator != null && !queryLocator.IsSameAs("DONE") && !wasSaved)
                {
                    // delay before loading next chunk
                    await Task.Delay(CommFunc.QueryLocatorResendDelay);
                }
            } while (queryLocator != null && !queryLocator.IsSameAs("DONE"));
        }

        return (true, string.Empty);
    }

    /// <summary>
    /// Mark specified objects local BTable (which are used for on-device user groups) as IsDeleted
    /// </summary>
    public async Task<(bool success, string error)> DeleteLocalObjects(string objectName, string syncId, List<string> objectIds)
    {
        try
        {
            CommFunc.DataMergeAvailResetEvent.WaitOne();
            CommFunc.DataMergeResetEvent.Reset();
            IMetadataDbService metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();

            // Accounts are recorded in the account delete delta and removed through DatabaseFunc;
            // every other object type is marked in its "_b" table instead.
            if (objectName == "account__v")
            {
                ParseUtils.addAccountDeltaDeleted(objectIds);
                DatabaseFunc.deleteAccounts(objectIds);
                // not marking bTables for deleted account, since accounts objects don't use BTables
            }
            else
            {
                SQLiteConnectionWithLock sqliteConn = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn;
                // The connection lock is held until the end of the else block, covering table
                // creation, the transaction and the rollback path.
                using var _ = sqliteConn.Lock();
                // CreateBTable is called with the same locked connection before the transaction
                // begins.
                metadataDbService.CreateBTable(objectName, sqliteConn);
                sqliteConn.BeginTransaction();
                try
                {
                    var cmd = sqliteConn.CreateCommand();
                    // The object name is quoted with inner quotes doubled; one prepared command is
                    // rebound for each ID and writes IsDeleted as the text 'true'.
                    cmd.CommandText = "REPLACE INTO \"" + objectName.Replace("\"", "\"\"") + "_b\" (" + "id"
                                           + ", IsDeleted" + ") " + "VALUES (" + ":1, 'true'" + ")";
                    foreach (string objectId in objectIds)
                    {
                        cmd.Bind(":1", objectId);
                        cmd.ExecuteNonQuery();
                    }
                    sqliteConn.Commit();
                }
                catch
                {
                    // Any failure rolls back all rows for this object and rethrows; the outer
                    // catch turns it into (false, message) and the finally block still sets the
                    // event.
                    sqliteConn.Rollback();
                    throw;
                }
                
                // Records the object in ParseUtils.Synced, which SyncObjectTypes passes to
                // BuildClmHelperTables.
                ParseUtils.Synced.Add(objectName);
            }
            return (true, string.Empty);
        }
        catch (Exception ex)
        {
            return (false, $"Error deleting {objectIds.Count} objects: {ex}");
        }
        finally
        {
            CommFunc.DataMergeResetEvent.Set();
        }
    }
    
    /// <summary>
    /// Given the lists of local objects IDs and remote objects IDs,
    /// computes the delta such that:
    /// - Local records that don't exist on the server will be queued for deletion
    /// - Remote records that don't exist locally will be queued for downloading
    /// </summary>
    public void GetObjectIdsDelta(IReadOnlyList<string> localIds, IReadOnlyList<string> remoteIds,
        out List<string> remoteIdsToDownload, out List<string> localIdsToDelete)
    {
        // Hash sets keep each lookup constant time. Example: local [a, b] and remote [b, c] give
        // download [c] and delete [a]. Duplicates in an input list stay in the output, so local
        // [a, a] against an empty remote list gives delete [a, a].
        var localSet = localIds.ToHashSet();
        remoteIdsToDownload = remoteIds.Where(id => !localSet.Contains(id)).ToList();

        var remoteSet = remoteIds.ToHashSet();
        localIdsToDelete = localIds.Where(id => !remoteSet.Contains(id)).ToList();
    }

    /// <summary>
    /// Makes this API call to get list of object IDs:
    /// {{ _syncUrl }}/api/v2/sync-replication/data/{{ _syncId }}/objects/{{ objectName }}/ids
    /// </summary>
    /// <returns>(IDsFromServer, ErrorMessage)</returns>
    public async Task<(IReadOnlyList<string>? Ids, string error)> GetObjectIdsFromServer(string objectName, string syncId)
    {
        // Pages accumulate into one idList; parseObjectIds appends each page's IDs and returns the
        // locator for the next page.
        string? queryLocator = null;
        List<string> idList = new List<string>();
        do
        {
            NameValueCollection? parameters = null;
            if (queryLocator != null)
            {
                parameters = new NameValueCollection();
                parameters.Add("queryLocator", queryLocator);
            }

            var (response, message) = await SyncHttpService.Get($"{ENHANCED_SYNC_ID_ENDPOINT}/{syncId}/objects/{objectName}/ids", parameters);
            if (response == null)
            {
                // A failure on any page returns null and drops the IDs already gathered from
                // earlier pages.
                return (null, message);
            }

            response.Seek(0, SeekOrigin.Begin);

            using StreamReader dataReader = new StreamReader(response, Encoding.UTF8);
            queryLocator = ParseUtils.parseObjectIds(dataReader, idList);
            if (queryLocator.IsSameAs("RESPONSE_ERROR"))
            {
                return (null, "Error parsing object IDs: RESPONSE_ERROR");
            }
        } while (queryLocator != null && !queryLocator.IsSameAs("DONE"));

        return (idList, string.Empty);
    }
    
    /// <summary>
    /// Gets existing/local object IDs with IsNew_vod = 'false'
    /// </summary>
    public IReadOnlyList<string> GetExistingObjectIds(string objectName, string syncId)
    {
        // Rows whose IsNew_vod is anything other than the text 'false' are excluded, so they never
        // enter the delta and are neither deleted nor downloaded again.
        var command = DbFunc.NewPooledConn.CreateCommand();
        command.CommandText = $"Select id from \"{objectName.Replace("\"", "\"\"")}\" where IsNew_vod='false'";
        List<string> ids = new List<string>();
        using var r = command.ExecuteReader();
        while (r.Read())
        {
            ids.Add(r.ValString(0));
        }

        return ids;
    }

    /// <summary>
    /// Groups IDs so that no group exceeds the limit in total, splitting a longer list for one
    /// object with Chunk. With a limit of 250000, A with 200000 IDs and B with 100000 produce [A]
    /// and then [B], because 300000 exceeds the limit. A single object with 600000 IDs produces
    /// three groups of 250000, 250000 and 100000.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, List<string>>[]> ChunkByIdCount(Dictionary<string, List<string>> objectIds, int limit)
    {
        var current = new List<KeyValuePair<string, List<string>>>();
        int count = 0;
        foreach (var kvp in objectIds)
        {
            foreach (var part in kvp.Value.Chunk(limit))
            {
                // The current.Count check avoids yielding an empty group, and since each part is
                // at most limit long, a group never exceeds the limit. An object with an empty
                // list adds no parts.
                if (count + part.Length > limit && current.Count > 0)
                {
                    yield return current.ToArray();
                    current = new List<KeyValuePair<string, List<string>>>();
                    count = 0;
                }
                current.Add(new KeyValuePair<string, List<string>>(kvp.Key, part.ToList()));
                count += part.Length;
            }
        }
        if (current.Count > 0)
        {
            yield return current.ToArray();
        }
    }

    /// <summary>
    /// isError selects the "SyncError" category instead of "Sync"; every entry goes to the
    /// SyncAccountTracking log with the object name in its source label.
    /// </summary>
    private void LogActivity(string objectName, string syncId, string message, bool isError = false)
    {
        ActivityLog.updateActionLog(isError ? "SyncError" : "Sync", $"ObjectsSyncService: {objectName}", message, syncId, logId: ActivityLog.logid.SyncAccountTracking);
    }
}
