/*
 * The default agent behind ActivityLog. Every member forwards to the static ActivityLogWorker, so
 * all instances share the same locks, auto-upload flag and log file, and the instance itself holds
 * no state.
 */
using System;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Service
{
    public class ActivityLogAgent : IActivityLogAgent
    {
        /// <summary>
        /// Returned, not created here, so every caller and every agent instance waits on the same
        /// two locks.
        /// </summary>
        public AsyncLock ActivityLog_UploadLock { get { return ActivityLogWorker.ActivityLog_UploadLock; } }
        public AsyncLock ActivityLog_FileLock { get { return ActivityLogWorker.ActivityLog_FileLock; } }
        public bool EnableAutoUpload { get { return ActivityLogWorker.EnableAutoUpload; } set { ActivityLogWorker.EnableAutoUpload = value; } }

        public void updateActionLog(string process, string objectId, string message, ActivityLog.logid logId)
        {
            ActivityLogWorker.updateActionLog(process, objectId, message, logId);
        }

        public void updateActionLog(string process, string objectName, string description, string param1,
            string param2, string param3, string param4, string param5, ActivityLog.logid logId)
        {
            // The log id passes through unchanged, noId included; defaults are filled before the
            // call reaches here.
            ActivityLogWorker.updateActionLog(process, objectName, description, param1, param2, param3, param4, param5,
                logId);
        }

        public async Task<string> GetActivityLogsFromTxtFile()
        {
            return await ActivityLogWorker.GetActivityLogsFromTxtFile();
        }

        public string GetActivityFile()
        {
            return ActivityLogWorker.GetActivityFile();
        }

        public void ClearActivity()
        {
            ActivityLogWorker.ClearActivity();
        }
    }
}
