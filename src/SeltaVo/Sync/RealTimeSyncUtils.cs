/*
 * Static facade that routes each sync call to whichever IRTSAgent is held in one static field, an
 * RTSAgent by default. The field is shared across the whole process, so replacing it through the
 * test hook redirects every later call from every caller until it is set again. Each method is a
 * direct pass-through with no checks of its own.
 */
using SQLite;
using System.Collections.Generic;


namespace SeltaVo.Sync
{
    public class RealTimeSyncUtils
    {
        private static IRTSAgent _agent = new RTSAgent();

        private static IRTSAgent toAgent()
        {
            return _agent;
        }

        /// <summary>
        /// Replaces the shared agent for all callers, and nothing here restores the default, so
        /// code that swaps it has to set it back itself.
        /// </summary>
        internal static void SetAgent_OnlyUsedByUnitTestModule(IRTSAgent unitTestAgent)
        {
            _agent = unitTestAgent;
        }

        /// <summary>
        /// Evaluated against the current agent on every read, so swapping agents changes the result
        /// immediately.
        /// </summary>
        public static bool IsAutoSyncDisabled => toAgent().IsAutoSyncDisabled;

        public static void TriggerAutoSend()
        {
            toAgent().TriggerAutoSend();
        }

        public static void TriggerBulkSaveAutoSend()
        {
            toAgent().TriggerBulkSaveAutoSend();
        }

        public static void TriggerSentEmailAutoSend()
        {
            toAgent().TriggerSentEmailAutoSend();
        }

        public static void TriggerRemoteMeetingAutoSend()
        {
            toAgent().TriggerRemoteMeetingAutoSend();
        }

        public static void TriggerPreferencesAutoSend()
        {
            toAgent().TriggerPreferencesAutoSend();
        }

        public static void QueueObjectsOnUI()
        {
            toAgent().QueueObjectsOnUI();
        }

        /// <summary>
        /// Only the email filter is exposed here, so the remote-meeting flag is left to the agent's
        /// own default.
        /// </summary>
        public static void SyncBuildUpdateQueue(SQLiteConnection conn, bool onlySentEmail = false)
        {
            toAgent().SyncBuildUpdateQueue(conn, onlySentEmail);
        }

        public static MobileTransactionContext getNextTransactionGroup()
        {
            return toAgent().getNextTransactionGroup();
        }

        public static void writeUploadPausedActivityLog()
        {
            toAgent().writeUploadPausedActivityLog();
        }

        public static MobileTransactionContext GetTransactionContext(SQLiteConnection conn, string groupId)
        {
            return toAgent().GetTransactionContext(conn, groupId);
        }

        public static List<string> GetAllTransactionGroupIds(SQLiteConnection conn)
        {
            return toAgent().GetAllTransactionGroupIds(conn);
        }

        public static Dictionary<string, int> GetTransactionGroupRecordCounts(SQLiteConnection conn)
        {
            return toAgent().GetTransactionGroupRecordCounts(conn);
        }

        public static void PurgeDeleteTracking(SQLiteConnection conn)
        {
            toAgent().PurgeDeleteTracking(conn);
        }
    }
}
