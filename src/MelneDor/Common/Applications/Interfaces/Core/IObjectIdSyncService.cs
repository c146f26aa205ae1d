/*
 * Syncs vault objects by name. It can check whether an id delta needs a refresh within delete and
 * download limits, sync whole object types, or receive records by an id list.
 */
namespace MelneDor.Common.Applications.Interfaces.Core;

public interface IObjectIdSyncService
{
    Task<bool> DoesIdDeltaRequireRefresh(
        string objectName,
        int maxObjectsToDelete,
        int maxObjectsToDownload
    );
    Task<bool> SyncObjectTypes(IEnumerable<string> objectNames);
    Task<bool> Receive(
        string objectName,
        IReadOnlyList<string> objectIds,
        CancellationToken token = default,
        string syncId = null,
        bool commitDbChanges = true
    );
}
