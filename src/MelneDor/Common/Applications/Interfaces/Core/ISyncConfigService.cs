/*
 * Fetches, clears and recovers the sync configuration, each cancellable. The fetch and server-flag
 * calls return a tuple whose error string accompanies the result.
 */
using MelneDor.Common.Applications.Models.Settings;

namespace MelneDor.Common.Applications.Interfaces.Core;

public interface ISyncConfigService
{
    Task<(SyncConfig syncConfig, string error)> GetSyncConfig(CancellationToken token = default);
    Task ClearSyncConfig(CancellationToken token = default);
    Task<bool> ProcessClearSyncError(CancellationToken token = default);
    Task<(bool ok, string error)> ClearUserFlagOnServer(string fieldName);
}
