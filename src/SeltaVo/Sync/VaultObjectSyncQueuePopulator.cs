using System;
using System.Collections.Generic;
using SQLite;

namespace SeltaVo.Sync
{
    /// <summary>
    /// Keeps the upload queue (UpdateQueue_vod) fit for the real-time upload, which always takes the
    /// group of the oldest row: a row without a group would stop the upload of everything behind
    /// it, and a row without data has nothing to send.
    /// </summary>
    public static class VaultObjectSyncQueuePopulator
    {
        /// <summary>
        /// Drops rows that carry no transaction data and gives every row without a group a group
        /// of its own, so each is uploaded on its own. Does nothing when the queue table does not
        /// exist yet.
        /// </summary>
        public static void FixQueueErrors(SQLiteConnection conn)
        {
            if (!conn.DoesTableExist("UpdateQueue_vod"))
            {
                return;
            }

            conn.RunInTransaction(() =>
            {
                conn.Execute("DELETE FROM UpdateQueue_vod WHERE TransactionData IS NULL OR TransactionData = ''");

                var ungrouped = conn.QueryScalars<long>("SELECT Id FROM UpdateQueue_vod WHERE GroupId IS NULL OR GroupId = '' ORDER BY Id");
                foreach (long id in ungrouped)
                {
                    conn.Execute("UPDATE UpdateQueue_vod SET GroupId = ? WHERE Id = ?", Guid.NewGuid().ToString(), id);
                }
            });
        }
    }
}
