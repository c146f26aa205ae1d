using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.Sync;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Service
{
    public class ObjectSyncListener : IObjectSyncListener
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public ObjectSyncListener(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<ObjectSyncListenerResult> StartListening(CancellationToken cancellationToken)
        {
            // Before starting the upload, ensure the sync queue is not corrupted.
            VaultObjectSyncQueuePopulator.FixQueueErrors(_dbConnectionProvider.SqliteConn);

            // Start upload, but only wait for it until cancellation.
            var uploadTask = CommFunc.RawAutoSyncUpload(CancellationToken.None); // Waiting for the real-time sync to pick this up anyways.

            // The upload is never cancelled, so cancellation only stops the wait here; the upload
            // keeps running in the background.
            var cancelTcs = new TaskCompletionSource();
            using (var ctr = cancellationToken.Register(() => cancelTcs.TrySetResult()))
            {
                var resultTask = await Task.WhenAny(uploadTask, cancelTcs.Task);
                // A canceled wait, a faulted upload and an upload still running all report
                // Cancelled; only a successful upload reports Finished.
                return uploadTask.IsCompletedSuccessfully ? ObjectSyncListenerResult.Finished : ObjectSyncListenerResult.Cancelled;
            }
        }

        /// <summary>
        /// Checks whether the current object has a relevant number of errors to show the alert.
        /// </summary>
        public (bool hasErrors, string expectedId) HasRelevantSyncErrors(SObject currentObject, global::Metadata.SeltaVo.Metadata.VaultObject.ChildRelationship[] childRelationships)
        {
            var conn = _dbConnectionProvider.SqliteConn;

            // Start with the current object's ID.
            var idsToCheck = new HashSet<string> { currentObject.id };
            if (!string.IsNullOrEmpty(currentObject.mobile_id__v))
                idsToCheck.Add(currentObject.mobile_id__v);

            string expectedId = currentObject.id;
            
            // If object has a mobile ID, get the corresponding SF ID and check.
            if (SObject.IsMobileID(currentObject.id))
            {
                // A record created offline keeps its mobile id until the server id is known, so
                // the server id is looked up to match errors keyed by it.
                var id = conn.CreateCommand($"SELECT id FROM {currentObject.SObjName} WHERE mobile_id__v = ?", currentObject.id).ExecuteScalar<string>();
                if (!string.IsNullOrEmpty(id))
                {
                    idsToCheck.Add(id);
                    // When a server id exists it becomes the expected id, so callers compare
                    // against the id the record now has.
                    expectedId = id;
                }
            }

            // Ids are inlined as quoted SQL literals with single quotes doubled. For example, ab'c
            // becomes 'ab''c'.
            var idList = string.Join(",", idsToCheck.Select(id => $"'{id?.Replace("'", "''")}'"));

            // Check if this KEY is in the error list.
            var keyErrorCount = conn.CreateCommand($"SELECT COUNT(*) FROM ErrorList_vod WHERE ObjectType = ? AND Id IN ({idList})", currentObject.SObjName).ExecuteScalar<int>();
            if (keyErrorCount > 0)
                return (true, expectedId);

            // Check if a CHILD of this object is in the error list.
            foreach (var childRelationship in childRelationships)
            {
                // These are ids of child records that have errors. A child counts only if its
                // relationship field points back at one of this object's ids.
                var parentKeys = conn.Query<ErrorListEntry>("SELECT Id FROM ErrorList_vod WHERE ObjectType = ?", childRelationship.ChildObject).Select(e => e.Id).ToList();

                if (parentKeys.Any())
                {
                    var parentKeyList = string.Join(",", parentKeys.Select(id => $"'{id?.Replace("'", "''")}'"));
                    var errorCount = conn.CreateCommand($"SELECT COUNT(*) FROM {childRelationship.ChildObject} " +
                        $"WHERE Id IN ({parentKeyList}) " +
                        $"AND {childRelationship.Field} IN ({idList})").ExecuteScalar<int>();

                    if (errorCount > 0)
                        return (true, expectedId);
                }
            }

            // Nothing found.
            return (false, expectedId);
        }

        private class ErrorListEntry
        {
            public string Id { get; set; }
        }
    }
}
