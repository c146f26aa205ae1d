/*
 * A static entry point for writing activity log lines and for reading, locating and clearing the
 * log file. It holds no logic of its own and forwards every call to one IActivityLogAgent kept in
 * a static field. That agent is an ActivityLogAgent from type initialization onward. It can be
 * swapped for the whole process through the unit-test setter, after which every member below
 * reaches the new agent, including the lock and flag properties. The logid enum gives numbered ids
 * 1 to 474, then named ids after them, and -1 for no id.
 */
using System;
using System.Threading.Tasks;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Auth;
using SeltaVo.Settings;

namespace SeltaVo.Service
{
    public class ActivityLog
    {
        /// <summary>
        /// Ids attached to log lines. Members without an initializer take the previous value plus
        /// one, so logId000001 is 1, logId000474 is 474 and AL_AppErrorAndLogout is 475, with each
        /// later named member one more. Inserting or removing a member anywhere before
        /// LOGID_ALREADY_COMMITTED shifts the numeric value of every member after it. A member
        /// added after the aliases at the end would continue from noId and take 0.
        /// </summary>
        public enum logid
        {
            logId000001 = 1, logId000002, logId000003, logId000004, logId000005, logId000006, logId000007, logId000008, logId000009, logId000010,
            logId000011, logId000012, logId000013, logId000014, logId000015, logId000016, logId000017, logId000018, logId000019, logId000020,
            logId000021, logId000022, logId000023, logId000024, logId000025, logId000026, logId000027, logId000028, logId000029, logId000030,
            logId000031, logId000032, logId000033, logId000034, logId000035, logId000036, logId000037, logId000038, logId000039, logId000040,
            logId000041, logId000042, logId000043, logId000044, logId000045, logId000046, logId000047, logId000048, logId000049, logId000050,
            logId000051, logId000052, logId000053, logId000054, logId000055, logId000056, logId000057, logId000058, logId000059, logId000060,
            logId000061, logId000062, logId000063, logId000064, logId000065, logId000066, logId000067, logId000068, logId000069, logId000070,
            logId000071, logId000072, logId000073, logId000074, logId000075, logId000076, logId000077, logId000078, logId000079, logId000080,
            logId000081, logId000082, logId000083, logId000084, logId000085, logId000086, logId000087, logId000088, logId000089, logId000090,
            logId000091, logId000092, logId000093, logId000094, logId000095, logId000096, logId000097, logId000098, logId000099, logId000100,
            logId000101, logId000102, logId000103, logId000104, logId000105, logId000106, logId000107, logId000108, logId000109, logId000110,
            logId000111, logId000112, logId000113, logId000114, logId000115, logId000116, logId000117, logId000118, logId000119, logId000120,
            logId000121, logId000122, logId000123, logId000124, logId000125, logId000126, logId000127, logId000128, logId000129, logId000130,
            logId000131, logId000132, logId000133, logId000134, logId000135, logId000136, logId000137, logId000138, logId000139, logId000140,
            logId000141, logId000142, logId000143, logId000144, logId000145, logId000146, logId000147, logId000148, logId000149, logId000150,
            logId000151, logId000152, logId000153, logId000154, logId000155, logId000156, logId000157, logId000158, logId000159, logId000160,
            logId000161, logId000162, logId000163, logId000164, logId000165, logId000166, logId000167, logId000168, logId000169, logId000170,
            logId000171, logId000172, logId000173, logId000174, logId000175, logId000176, logId000177, logId000178, logId000179, logId000180,
            logId000181, logId000182, logId000183, logId000184, logId000185, logId000186, logId000187, logId000188, logId000189, logId000190,
            logId000191, logId000192, logId000193, logId000194, logId000195, logId000196, logId000197,
            logId000198,logId000199, logId000200, logId000201, logId000202, logId000203, logId000204, logId000205, logId000206,
            logId000207, logId000208, logId000209, logId000210, logId000211, logId000212, logId000213, logId000214, logId000215, logId000216,
            logId000217, logId000218, logId000219, logId000220, logId000221, logId000222, logId000223, logId000224, logId000225, logId000226,
            logId000227, logId000228, logId000229, logId000230, logId000231, logId000232, logId000233, logId000234, logId000235, logId000236,
            logId000237, logId000238, logId000239, logId000240, logId000241, logId000242, logId000243, logId000244, logId000245, logId000246,
            logId000247, logId000248, logId000249, logId000250, logId000251, logId000252, logId000253, logId000254, logId000255, logId000256,
            logId000257, logId000258, logId000259, logId000260, logId000261, logId000262, logId000263, logId000264, logId000265, logId000266,
            logId000267, logId000268, logId000269, logId000270, logId000271, logId000272, logId000273, logId000274, logId000275, logId000276,
            logId000277, logId000278, logId000279, logId000280, logId000281, logId000282, logId000283, logId000284, logId000285, logId000286,
            logId000287, logId000288, logId000289, logId000290, logId000291, logId000292, logId000293, logId000294, logId000295, logId000296,
            logId000297, logId000298, logId000299, logId000300, logId000301, logId000302, logId000303, logId000304, logId000305, logId000306,
            logId000307, logId000308, logId000309, logId000310, logId000311, logId000312, logId000313, logId000314, logId000315, logId000316,
            logId000317, logId000318, logId000319, logId000320, logId000321, logId000322, logId000323, logId000324, logId000325, logId000326,
            logId000327, logId000328, logId000329, logId000330, logId000331, logId000332, logId000333, logId000334, logId000335, logId000336,
            logId000337, logId000338, logId000339, logId000340, logId000341, logId000342, logId000343, logId000344, logId000345, logId000346,
            logId000347, logId000348, logId000349, logId000350, logId000351, logId000352, logId000353, logId000354, logId000355, logId000356,
            logId000357, logId000358, logId000359, logId000360, logId000361, logId000362, logId000363, logId000364, logId000365, logId000366,
            logId000367, logId000368, logId000369, logId000370, logId000371, logId000372, logId000373, logId000374, logId000375, logId000376,
            logId000377, logId000378, logId000379, logId000380, logId000381, logId000382, logId000383, logId000384, logId000385, logId000386,
            logId000387, logId000388, logId000389, logId000390, logId000391, logId000392, logId000393, logId000394, logId000395, logId000396,
            logId000397, logId000398, logId000399, logId000400, logId000401, logId000402, logId000403, logId000404, logId000405, logId000406,
            logId000407, logId000408, logId000409, logId000410, logId000411, logId000412, logId000413, logId000414, 
            logId000415, logId000416, logId000417, logId000418, logId000419, logId000420, logId000421, logId000422, logId000423, logId000424,
            logId000425, logId000426, logId000427, logId000428, logId000429, logId000430, logId000431, logId000432, logId000433, logId000434,
            logId000435, logId000436, logId000437, logId000438, logId000439, logId000440, logId000441, logId000442, logId000443, logId000444,
            logId000445, logId000446, logId000447, logId000448, logId000449, logId000450, logId000451, logId000452, logId000453, logId000454,
            logId000455, logId000456, logId000457, logId000458, logId000459, logId000460, logId000461, logId000462, logId000463, logId000464,
            logId000465, logId000466, logId000467, logId000468, logId000469, logId000470, logId000471, logId000472, logId000473, logId000474,
            // Named ids the callers log under, appended after the last numbered member.
            AL_AppErrorAndLogout, AL_AppErrorNoTimestamp, ANALYTICS_APPLYCHANGE_ERROR, APPLYCHANGE_ERROR, AUTOSEND_START_SHADOW_ACCOUNT, AUTOSYNCUSERCANCELED, AUTO_SEND, AccountEventRefresh,
            AccountObjectRefresh, AccountsReceiveFailed, AcknowledgeSyncError, AcknowledgeSyncRetrySuccessful, AddCallFromTerritory, AndroidDebug, CALL_ERROR_DELETE, CALL_SAVE_INNER_ERROR,
            CALL_SAVE_OUTER_ERROR, CALL_UNDO_DELETE, CALL_UNDO_UPDATE, CANCEL, CS306, CS423, CS474, CacheDelete,
            CallReceived, CallService, CallService2, CommitChangesFailed, CommunicationError2, CommunicationError3, CommunicationErrorDuringReceiveMetadata3, DataDelete,
            DataReceiveError, DataReceiveHttpRequestError, DataReceiveProtocolError, ERROR_MISC, ERROR_RECORD, ERROR_SENDING_LOG, ErrorAZ, FULL_REFRESH_FINISHED,
            FirstRefreshConnectionError, ForceFullRefreshSet, ForceFullSyncCheckError, FullRefresh_Start, GENERAL_EXCEPTION_ERROR, GET_LOGIN_SESSION, INFORMATION, INVALID,
            /// <summary>
            /// INVALID, Invalid and InvalidLogId, like NONE and None or UNKNOWN, Unknown and
            /// Undefined, are separate members with separate counted values, not aliases. Only the
            /// members set equal to noId share a value.
            /// </summary>
            Invalid, InvalidLogId, LayoutUpdateError, LogParseDescribeLayout, LogParseDescribeObject, MI_SAVE_INNER_ERROR, MI_SAVE_OUTER_ERROR, MetadataSendReceiveError,
            MetadataVersionError, NONE, NOT_LOGGED, NULL, NitroDbDownloadError, Nitro_Corrupted_DB, Nitro_Metadata_Sync_Failure, Nitro_Sync_Describe_Error,
            Nitro_Sync_Metadata_Error, Nitro_Sync_Parse_Error, Nitrosync, None, ObjectSyncErrorAZ, ObjectUpdateError, Parse_Out_Of_Memory, ProtocolError,
            REFRESH_COMPLETE, REFRESH_UPLOAD_WITH_ERRORS, REST_API_RETRY, ReceiveMetadata, ReceiveSyncData3, Recreate_DB_After_Corruption, RefreshFirstTime, Restart_Sync_Error,
            Restart_Sync_Info, RetryReceiveSyncData3, Rows_removed, SQlite_DB_UTIL_Error, SYNCCANCEL_REFRESH, SYNCERROR_REFRESH, SYNCERR_Activity_Log_GetResponse_Failed, SYNCERR_Activity_Log_HttpRequest_Failed,
            SYNCERR_Activity_Log_Not_Send, SYNCERR_Failed_Communication_Error_During_Cmd, SYNCERR_Http_Response_Error, SYNCTIME_AUTOSEND, SYNCTIME_REFRESH, SYNCWARNING, SYNC_ANALYTICS_ACCOUNTS_RECEIVE, SYNC_ANALYTICS_ACCOUNTS_RECEIVE_CATCH,
            SYNC_ANALYTICS_ACCOUNTS_RECEIVE_NO_TIMESTAMP, SYNC_ANALYTICS_ACCOUNTS_RECEIVE_RETRY_ERROR, SYNC_ANALYTICS_ACCOUNTS_RECEIVE_RETRY_SUCCESS, SYNC_ANALYTICS_CHECK_SESSION, SYNC_ANALYTICS_FAIL, SYNC_ANALYTICS_INTEGRITY_CHECK_DATA_DELETE, SYNC_ANALYTICS_INTEGRITY_CHECK_FAIL, SYNC_ANALYTICS_NO_TIMESTAMP,
            SYNC_ANALYTICS_PROCESS_RETRY_ERROR, SYNC_ANALYTICS_PROCESS_RETRY_SUCCESS, SYNC_ANALYTICS_RECEIVE_RETRY_ERROR, SYNC_ANALYTICS_RECEIVE_RETRY_SUCCESS, SYNC_COMMUNICATION_ERROR, SYNC_RETRY_HTTP_ERROR, SYNC_RETRY_RESULT, SYNC_START,
            SYNC_STATE_SYSTEM_MAINT, SYNC_UPLOAD_SUCCESSFUL, SYNC_UPLOAD_WITH_ERRORS, SendCommunicationError, SendCommunicationInfo, SendCommunicationRetry, ServerMaintenance, ServerisinMaintenance1,
            ServerisinMaintenance2, Sync, SyncAccountTracking, SyncActionBegin, SyncCancel, SyncError, SyncError4, SyncError5,
            SyncErrorAnalyticsDetails, SyncErrorAnalyticsGeneric, SyncErrorDetails, SyncErrorGeneric, SyncErrorMessage, SyncMessage, SyncParseError, SyncTime,
            SyncTimeEnd, SyncTimeWith_SyncWarnings, SyncTrackingMissing, SyncTrackingNotCreatable, SyncWarningMessage, Sync_Refresh, Sync_Refresh_Field_Formula, Sync_Refresh_Field_Type,
            Sync_Refresh_Object, Sync_SendReceiveComplete, TortenexDbLogException, UNKNOWN, Undefined, Unknown, UnknownUpdateType, UpdateFailed,
            UpdateObjectErrorAZ, UploadComplete, UploadComplete_withErrors, UploadDataDeltaMigration, VDS_COMMIT_CHANGES_FAIL, VDS_SYNCFAILED, VDS_SYNC_ERROR, VaultDirectSync_end,
            Warning_nitroerror, appError, autosend, autosendupload, exceptionlog, weblogid176V213p5, weblogid178V213p5, weblogid179V213p5,
            weblogid180V213p5,
            // TortenexRelatedList: a criteria VQL that gives no predicate.
            LOGID_ALREADY_COMMITTED,
            /// <summary>
            /// The only explicit value in the enum besides the first, and the default log id of
            /// every overload below. MinusOne and NoId are set to the same -1, so Enum.ToString on
            /// -1 may return any of the three names.
            /// </summary>
            noId = -1,
            // Other names callers give "no id".
            MinusOne = noId, NoId = noId
        }

        /// <summary>
        /// Zero-based positions, published to callers, of the timestamp, process and description
        /// among the pieces of a line split on Delimiter.
        /// </summary>
        public const int TIMESTAMP_INDEX = 0;
        public const int PROCESS_INDEX = 6;
        public const int DESCRIPTION_INDEX = 8;
        /// <summary>
        /// Exposed read-only through Delimiter, so that callers split on the same two-character
        /// separator.
        /// </summary>
        private const string delim = ";;";

        public static string Delimiter { get { return delim; } }
        /// <summary>
        /// Shared by every static member of the class, so it is process-wide state rather than
        /// per-caller state.
        /// </summary>
        private static IActivityLogAgent _agent = new ActivityLogAgent();
        /// <summary>
        /// Every member reads the agent through here at call time instead of caching it. A swap
        /// therefore applies from the next call on.
        /// </summary>
        private static IActivityLogAgent toAgent()
        {
            return _agent;
        }
        /// <summary>
        /// Replaces the agent for the whole process, not for one test alone. The default
        /// ActivityLogAgent stays out of use until this is called again with one.
        /// </summary>
        public static void SetAgent_OnlyUsedByUnitTestModule(IActivityLogAgent unitTestAgent)
        {
            _agent = unitTestAgent;
        }

        /// <summary>
        /// The locks and the auto-upload flag live in the agent. With the default agent they are
        /// the statics of ActivityLogWorker, so every caller waits on the same two locks and reads
        /// one flag. A replacement agent supplies its own.
        /// </summary>
        public static AsyncLock ActivityLog_UploadLock { get { return toAgent().ActivityLog_UploadLock; } }
        public static AsyncLock ActivityLog_FileLock { get { return toAgent().ActivityLog_FileLock; } }
        /// <summary>
        /// The setter writes through to the agent. With the default agent it changes the shared
        /// worker flag for all callers at once.
        /// </summary>
        public static bool EnableAutoUpload { get { return toAgent().EnableAutoUpload; } set { toAgent().EnableAutoUpload = value; } }

        // The id callers pass where a log line has no valid id of its own.
        public const logid INVALIDLOGID = logid.InvalidLogId;

        /// <summary>
        /// Three-field form. A call with three strings lands here with noId (-1). A fourth string
        /// cannot convert to logid, so updateActionLog("a","b","c","d") picks the next overload
        /// instead, with "d" as param1 and the rest empty.
        /// </summary>
        public static void updateActionLog(string process, string objectId, string message, logid logId = logid.noId)
        {
            toAgent().updateActionLog(process, objectId, message, logId);
        }

        /// <summary>
        /// Overload with five extra free-form fields; the wrapper fills unused ones with empty
        /// strings, and so do the defaults here for callers that pass fewer (no log id: noId).
        /// </summary>
        public static void updateActionLog(string process, string objectName, string description, string param1,
            string param2 = "", string param3 = "", string param4 = "", string param5 = "", logid logId = logid.noId)
        {
            // Forwards all nine values unchanged; how the fields become a line is left to the
            // agent.
            toAgent().updateActionLog(process, objectName, description, param1, param2, param3, param4, param5,
                logId);
        }

        /// <summary>
        /// The same line by the names some callers give its fields: category, type and details are
        /// the process, object name and description, the other five the free-form fields in order.
        /// </summary>
        public static void updateActionLog(string category, string type, string details, string objectId,
            string objectName, string title, string viewObjId, string parentId)
        {
            // With exactly eight strings, overload resolution prefers this method over the
            // nine-parameter one, because it needs no defaulted parameter. Adding logid.noId as a
            // ninth argument rules this method out. The call therefore goes to the nine-parameter
            // overload rather than back here.
            updateActionLog(category, type, details, objectId, objectName, title, viewObjId, parentId, logid.noId);
        }

        public static async Task<string> GetActivityLogsFromTxtFile()
        {
            // Awaits the agent's task and hands its text on. An exception from the agent surfaces
            // here when awaited.
            return await toAgent().GetActivityLogsFromTxtFile();
        }

        public static string GetActivityFile()
        {
            // Path of the text file as the agent reports it. The wrapper's cleanup treats a null
            // or empty result as no file.
            return toAgent().GetActivityFile();
        }

        public static void ClearActivity()
        {
            // Forwarded as is; what clearing covers is decided by the agent.
            toAgent().ClearActivity();
        }
    }
}
