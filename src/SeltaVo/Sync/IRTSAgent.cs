/*
 * Holds auto-send triggers alongside transaction-queue queries. The queue methods take a
 * SQLiteConnection from the caller, who keeps ownership of it, while the trigger methods take no
 * arguments.
 */
using System.Collections.Generic;
using SQLite;

namespace SeltaVo.Sync
{
    public interface IRTSAgent
    {
        bool IsAutoSyncDisabled { get; }

        void TriggerAutoSend();
        void TriggerBulkSaveAutoSend();
        void TriggerSentEmailAutoSend();
        void TriggerRemoteMeetingAutoSend();
        void TriggerPreferencesAutoSend();
        void QueueObjectsOnUI();
        /// <summary>
        /// Both flags are false when omitted, so a plain call sets neither option.
        /// </summary>
        void SyncBuildUpdateQueue(SQLiteConnection conn, bool onlySentEmail = false, bool onlySentRemoteMeeting = false);

        MobileTransactionContext getNextTransactionGroup();
        void writeUploadPausedActivityLog();

        MobileTransactionContext GetTransactionContext(SQLiteConnection conn, string groupId);
        List<string> GetAllTransactionGroupIds(SQLiteConnection conn);
        /// <summary>
        /// Returns one int per string key. The keys share the string type of the group ids used by
        /// GetAllTransactionGroupIds and GetTransactionContext.
        /// </summary>
        Dictionary<string, int> GetTransactionGroupRecordCounts(SQLiteConnection conn);
        void PurgeDeleteTracking(SQLiteConnection conn);
    }

    /// <summary>
    /// A single counter method returning an int.
    /// </summary>
    public interface IRefreshUtils
    {
        int CountPendingChanges();
    }
}
