/*
 * Implements IRTSAgent by forwarding every member, one to one, to the static
 * RealTimeSyncUtilsWorker, and adds no state or logic of its own. It is the default agent behind
 * RealTimeSyncUtils. Calls made through that facade therefore end up in the worker unless a
 * different agent has been swapped in. Return values and exceptions from the worker pass straight
 * through to the caller.
 */
using SQLite;
using System.Collections.Generic;

namespace SeltaVo.Sync
{
    public class RTSAgent : IRTSAgent
    {
        /// <summary>
        /// Read from the worker on every access rather than cached, so it always reflects the
        /// worker's current value.
        /// </summary>
        public bool IsAutoSyncDisabled => RealTimeSyncUtilsWorker.IsAutoSyncDisabled;

        public void TriggerAutoSend()
        {
            RealTimeSyncUtilsWorker.TriggerAutoSend();
        }

        public void TriggerBulkSaveAutoSend()
        {
            RealTimeSyncUtilsWorker.TriggerBulkSaveAutoSend();
        }

        public void TriggerSentEmailAutoSend()
        {
            RealTimeSyncUtilsWorker.TriggerSentEmailAutoSend();
        }

        public void TriggerRemoteMeetingAutoSend()
        {
            RealTimeSyncUtilsWorker.TriggerRemoteMeetingAutoSend();
        }

        public void TriggerPreferencesAutoSend()
        {
            RealTimeSyncUtilsWorker.TriggerPreferencesAutoSend();
        }

        public void QueueObjectsOnUI()
        {
            RealTimeSyncUtilsWorker.QueueObjectsOnUI();
        }

        /// <summary>
        /// Both filter flags default to false here, and the worker always receives false as its
        /// fourth argument, which callers of this method cannot change.
        /// </summary>
        public void SyncBuildUpdateQueue(SQLiteConnection conn, bool onlySentEmail = false, bool onlySentRemoteMeeting = false)
        {
            RealTimeSyncUtilsWorker.SyncBuildUpdateQueue(conn, onlySentEmail, onlySentRemoteMeeting, false);
        }

        public MobileTransactionContext getNextTransactionGroup()
        {
            return RealTimeSyncUtilsWorker.getNextTransactionGroup();

        }

        public void writeUploadPausedActivityLog()
        {
            RealTimeSyncUtilsWorker.writeUploadPausedActivityLog();
        }

        public List<string> GetAllTransactionGroupIds(SQLiteConnection conn)
        {
            return RealTimeSyncUtilsWorker.GetAllTransactionGroupIds(conn);
        }

        public Dictionary<string, int> GetTransactionGroupRecordCounts(SQLiteConnection conn)
        {
            return RealTimeSyncUtilsWorker.GetTransactionGroupRecordCounts(conn);
        }

        public void PurgeDeleteTracking(SQLiteConnection conn)
        {
            RealTimeSyncUtilsWorker.PurgeDeleteTracking(conn);
        }

        public MobileTransactionContext GetTransactionContext(SQLiteConnection conn, string groupId)
        {
            return RealTimeSyncUtilsWorker.GetTransactionContext(conn, groupId);
        }
    }
}
