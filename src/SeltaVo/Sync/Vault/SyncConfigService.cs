/*
 * Reads the server's sync configuration and, when it asks for client sync errors to be cleared,
 * clears them locally and then resets that flag on the server. GetSyncConfig fetches the
 * configuration once through the HTTP service, parses it as JSON and caches it behind a semaphore
 * until ClearSyncConfig drops it. ProcessClearSyncError runs three steps in a fixed order on one
 * pooled SQLite connection and then over the network: mark error transactions cleared, delete the
 * matching error-list rows, and send an XML user update that sets the flag to false. The first
 * failing step is logged and ends the run with false.
 */
using CommonServiceLocator;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using SQLite;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Models.Settings;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Sync.Vault;

namespace SeltaVo.Sync.Vault
{
    public class SyncConfigService : ISyncConfigService
    {
        /// <summary>
        /// Allows one holder at a time, so a cache reset cannot interleave with a fetch that is
        /// about to store its result in _syncConfig.
        /// </summary>
        private readonly SemaphoreSlim _syncConfigSemaphore = new(1, 1);
        private ISyncHttpService _syncHttpService;
        private Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider;
        private IMetadataDbService _metadataDbService;
        private SyncConfig _syncConfig;
        /// <summary>
        /// Each dependency is resolved from the service locator on first use and then kept in its
        /// backing field.
        /// </summary>
        public ISyncHttpService SyncHttpService => _syncHttpService ??= ServiceLocator.Current.GetInstance<ISyncHttpService>();
        public Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider => _metadataProvider ??= ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        public IMetadataDbService MetadataDbService => _metadataDbService ??= ServiceLocator.Current.GetInstance<IMetadataDbService>();
        /// <summary>
        /// Returns true both when the flag is off and when all three steps succeed. It returns
        /// false when the config cannot be obtained or any step fails, and each of those failures
        /// is logged under the SyncError action.
        /// </summary>
        public async Task<bool> ProcessClearSyncError(CancellationToken token)
        {
            const string MODULE = nameof(SyncConfigService);
            const string METHOD = nameof(ProcessClearSyncError);

            const string ACTION_NAME = "SyncError";

            // Uses the cached config when present, so the flag may reflect an earlier fetch until
            // ClearSyncConfig is called.
            var getSyncConfigResult = await GetSyncConfig(token);
            var syncConfig = getSyncConfigResult.syncConfig;
            if (syncConfig is null)
            {
                string message = $"Error getting syncConfig: {getSyncConfigResult.error}";

                ActivityLog.updateActionLog(ACTION_NAME, $"{MODULE}: {METHOD}", message, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, ActivityLog.logid.ERROR_MISC);

                return false;
            }

            if (syncConfig.ClearClientSyncErrors)
            {
                // The same connection is passed to both SQL steps, so the purge sees the rows the
                // first step just marked.
                var conn = DbFunc.NewPooledConn;

                //clear the user flag on the errorlist
                var clearErrorTransactionsResult = ClearErrorTransactions(conn);
                if (!clearErrorTransactionsResult.ok)
                {
                    string message = $"Error processing ClearClientSyncErrors: {clearErrorTransactionsResult.error}";

                    ActivityLog.updateActionLog(ACTION_NAME, $"{MODULE}: {METHOD}", message, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, ActivityLog.logid.ERROR_MISC);

                    return false;
                }

                // This step must follow ClearErrorTransactions, because it deletes only error-list
                // rows whose ids match transactions already marked IsCleared='TRUE'.
                var purgeErrorsResult = PurgeClearedErrorsFromSyncErrorList(conn);
                if (!purgeErrorsResult.ok)
                {
                    string message = $"Error processing ClearClientSyncErrors: {purgeErrorsResult.error}";

                    ActivityLog.updateActionLog(ACTION_NAME, $"{MODULE}: {METHOD}", message, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, ActivityLog.logid.ERROR_MISC);

                    return false;
                }

                //clear the user flag on the server
                var clearUserFlagResult = await ClearUserFlagOnServer(ConstantsAPI.FLD_CLEAR_CLIENT_SYNC_ERRORS);
                // The server flag is reset only after both local steps have succeeded, so a local
                // failure leaves the flag set for a later attempt.
                if (!clearUserFlagResult.ok)
                {
                    string message = $"Error clearing user flag on server: {clearUserFlagResult.error}";

                    ActivityLog.updateActionLog(ACTION_NAME, $"{MODULE}: {METHOD}", message, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, ActivityLog.logid.ERROR_MISC);

                    return false;
                }
            }

            return true;
        }
        // Clear the cached sync config so that it is requested again
        public async Task ClearSyncConfig(CancellationToken token)
        {
            // Waiting on the semaphore means a fetch already in progress finishes and caches its
            // result before that result is dropped here.
            await _syncConfigSemaphore.WaitAsync(token);
            try
            {
                _syncConfig = null;
            }
            finally
            {
                _syncConfigSemaphore.Release();
            }
        }
        /// <summary>
        /// The whole check, fetch and store runs inside the semaphore, so concurrent callers wait,
        /// and those that arrive after a successful fetch get the cached object. On success the
        /// error is string.Empty. A failed request or parse returns a null config, caches nothing
        /// and lets the next call try again.
        /// </summary>
        public async Task<(SyncConfig syncConfig, string? error)> GetSyncConfig(CancellationToken token)
        {
            await _syncConfigSemaphore.WaitAsync(token);
            try
            {
                if (_syncConfig is not null)
                    return new(_syncConfig, string.Empty);

                // The relative path is joined to the configured server host and version by
                // SyncHttpService.CreateUri.
                var syncConfigResponse = await SyncHttpService.Get("/api/v1/sync-replication/configuration", token: token);
                if (syncConfigResponse.response is null)
                    return new(null, syncConfigResponse.error);

                var parseResult = await ParseSyncConfig(syncConfigResponse.response, token);
                if (parseResult.syncConfig is null)
                    return new(null, parseResult.error);

                _syncConfig = parseResult.syncConfig;

                return new(parseResult.syncConfig, string.Empty);
            }
            finally
            {
                _syncConfigSemaphore.Release();
            }
        }
        /// <summary>
        /// Every exception, including one from cancellation, is turned into a null config plus a
        /// message rather than thrown.
        /// </summary>
        public async Task<(SyncConfig? syncConfig, string? error)> ParseSyncConfig(Stream stream, CancellationToken token)
        {
            try
            {
                // The stream from SyncHttpService.Get is a MemoryStream left positioned at its end
                // after the copy, so without this seek ReadToEndAsync would return an empty
                // string.
                stream.Seek(0, SeekOrigin.Begin);
                using var dataReader = new StreamReader(stream, System.Text.Encoding.UTF8);
                string text = await dataReader.ReadToEndAsync(token);

                // A JSON body of the literal null deserializes to a null object and is reported
                // together with the raw text.
                var syncConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<SyncConfig>(text);
                if (syncConfig is null)
                    return new(null, $"Failed to parse SyncConfig from string: {text}");

                return new(syncConfig, string.Empty);
            }
            catch (Exception ex)
            {
                return new(null, $"Failed to parse SyncConfig: {ex}");
            }
        }
        /// <summary>
        /// Returns (true, string.Empty) on success and (false, message) on any SQL exception.
        /// </summary>
        public (bool ok, string? error) ClearErrorTransactions(SQLiteConnection conn)
        {
            var cmd = conn.CreateCommand();

            try
            {
                // Only clear error transactions if the SObjectId is not in the queues
                cmd.CommandText = "UPDATE ErrorTransactions_vod SET IsCleared = 'TRUE' WHERE " +
                      "SObjectId NOT IN (SELECT SObjectId FROM UpdateQueue_vod WHERE SObjectId IS NOT NULL UNION SELECT MobileId FROM UpdateQueue_vod WHERE MobileId IS NOT NULL) ";

                // A row is marked cleared only when neither its SObjectId nor its MobileId is
                // still in UpdateQueue_vod. The IS NOT NULL filters matter because one NULL in a
                // NOT IN list makes the condition unknown for every row, which would clear
                // nothing.
                cmd.ExecuteNonQuery();

                return new(true, string.Empty);
            }
            catch (Exception ex)
            {
                return new(false, $"Error clearing error transactions: {ex}");
            }
            finally
            {
                cmd.Dispose();
            }
        }
        /// <summary>
        /// Returns (true, string.Empty) on success and (false, message) on failure.
        /// </summary>
        private (bool ok, string? error) PurgeClearedErrorsFromSyncErrorList(SQLiteConnection conn)
        {
            var cmd = conn.CreateCommand();

            try
            {
                // Matches ErrorList_vod.id against ErrorTransactions_vod.SObjectId, so any error
                // entry whose transaction stayed uncleared is kept.
                cmd.CommandText = "DELETE From ErrorList_vod WHERE id IN (SELECT SObjectId from ErrorTransactions_vod WHERE IsCleared='TRUE')";

                cmd.ExecuteNonQuery();

                return new(true, string.Empty);
            }
            catch (Exception ex)
            {
                return new(false, $"Error purge cleared errors: {ex}");
            }
            finally
            {
                cmd.Dispose();
            }
        }
        /// <summary>
        /// Returns false at the first failure: no user, an exception while writing the XML file, or
        /// a failed send.
        /// </summary>
        public async Task<(bool ok, string? error)> ClearUserFlagOnServer(string fieldName)
        {
            var user = this.MetadataProvider.GetUserInfo();
            if (user is null)
                return new(false, "User is null");

            FileInfo file_out;
            try
            {
                // The name is "v" plus the local time down to milliseconds plus ".xml", so two
                // calls in the same millisecond would get the same file.
                file_out = CommFunc.GetTransFile("v" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xml");

                // build command file
                await using (var fs = file_out.OpenWrite())
                {
                    var settings = new XmlWriterSettings()
                    {
                        Encoding = System.Text.Encoding.UTF8,
                        Async = true,
                    };

                    await using (var xmlout = XmlWriter.Create(fs, settings))
                    {
                        await xmlout.WriteStartDocumentAsync();
                        xmlout.WriteStartElement("MOBILE_COMMUNICATION");

                        // The last sync timestamp from the metadata database goes on the root
                        // element next to the user__sys type.
                        var lastSyncTs = MetadataDbService.GetLastSyncTimestamp();
                        xmlout.WriteAttributeString("LastSyncTs", lastSyncTs);
                        xmlout.WriteAttributeString("Type", "user__sys");
                        // Adds a newline text node inside the root element, ahead of the
                        // transaction group.
                        xmlout.WriteValue("\n");

                        xmlout.WriteStartElement("MOBILE_TRANSACTIONS");
                        xmlout.WriteAttributeString("type", "user__sys");
                        xmlout.WriteAttributeString("id", user.userId);

                        xmlout.WriteStartElement("MOBILE_TRANSACTION");
                        xmlout.WriteAttributeString("id", user.userId);
                        xmlout.WriteAttributeString("action", "U");

                        xmlout.WriteStartElement("OBJECT");
                        xmlout.WriteAttributeString("name", "user__sys");

                        // The first field identifies the record to update by the user's id.
                        xmlout.WriteStartElement("FIELD");
                        xmlout.WriteAttributeString("name", "id");
                        xmlout.WriteAttributeString("value", user.userId);
                        await xmlout.WriteEndElementAsync();

                        // The second field carries the change from "true" to "false" for the named
                        // flag. ProcessClearSyncError passes the ClearClientSyncErrors field
                        // constant here.
                        xmlout.WriteStartElement("FIELD");
                        xmlout.WriteAttributeString("name", fieldName);
                        xmlout.WriteAttributeString("value", "false");
                        xmlout.WriteAttributeString("oldValue", "true");
                        await xmlout.WriteEndElementAsync();

                        await xmlout.WriteEndElementAsync(); // Object
                        await xmlout.WriteEndElementAsync(); // MobileTransaction

                        await xmlout.WriteEndElementAsync(); // MobileTransactions

                        await xmlout.WriteEndElementAsync(); // MobileCommunication

                        await xmlout.WriteEndDocumentAsync();
                        await xmlout.FlushAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                return new(false, $"Error building mobile transaction xml: {ex}");
            }

            // This object model mirrors the file, with one group and one transaction both keyed by
            // the user id, and is passed to SendCommunication together with the file.
            var mobileCommunication = new MobileCommunication();
            var mobileTransaction = new MobileTransactions()
            {
                TransactionId = user.userId
            };

            var itemTransaction = new Tortenex.CrmDesktop.Common.Models.MobileTransaction()
            {
                TransactionId = user.userId
            };

            mobileTransaction.Transactions.Add(itemTransaction);
            mobileCommunication.TransactionGroups.Add(mobileTransaction);

            // A failed send returns before the delete below, so in that case the command file
            // stays on disk.
            if (!await CommFunc.SendCommunication(string.Empty, mobileCommunication, file_out))
                return new(false, "Error sending mobile communication");

            // Delete file
            try
            {
                // The file is removed only after a successful send, and errors while deleting are
                // ignored, so the result is true either way.
                file_out?.Delete();
            }
            catch { }

            return new(true, string.Empty);
        }
    }
}
