/*
 * Instance-level access to the activity log for code that takes an IActivityLogWrapper. Each
 * WriteToActivityLog overload fills its missing fields with empty strings and noId, and all of
 * them end in the nine-field ActivityLog.updateActionLog. Cleanup first empties the text file
 * whose path ActivityLog reports, then, unless told otherwise, deletes database rows older than
 * thirty days. The constructor requires both dependencies, and the logger receives file-cleanup
 * failures.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SeltaVo.Auth;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace SeltaVo.Service
{
    public class ActivityLogWrapper : IActivityLogWrapper
    {
        private ITortenexMessageManager _messageManager;
        private IAuthLogger _logger;

        public ActivityLogWrapper(ITortenexMessageManager messageManager, IAuthLogger logger)
        {
            if (messageManager == null) { throw new ArgumentNullException("Argument is missing. 'messageManager'"); }
            if (logger == null) { throw new ArgumentNullException("Argument is missing. 'logger'"); }

            _messageManager = messageManager;
            _logger = logger;
        }

        public Task<string> GetActivityLogsFromTxtFile()
        {
            return ActivityLog.GetActivityLogsFromTxtFile();
        }

        public void WriteToActivityLog(string process, string description, string syncId = "")
        {
            // syncId takes the param1 slot and objectName is left empty, so a three-string call
            // logs process, description and sync id.
            WriteToActivityLog(process, string.Empty, description, syncId, string.Empty, string.Empty, string.Empty, string.Empty, ActivityLog.logid.noId);
        }

        public void WriteToActivityLog(string process, string objectName, string description, string syncId)
        {
            WriteToActivityLog(process, objectName, description, syncId, string.Empty, string.Empty, string.Empty, string.Empty, ActivityLog.logid.noId);
        }

        public void WriteToActivityLog(string process, string objectName, string description, string syncId,
            string retryCount)
        {
            WriteToActivityLog(process, objectName, description, syncId, retryCount, string.Empty, string.Empty,
                string.Empty, ActivityLog.logid.noId);
        }

        /// <summary>
        /// The object id fills the objectName slot of the nine-field line.
        /// </summary>
        public void WriteToActivityLog(string process, string objectId, string description, string syncId, ActivityLog.logid logId)
        {
            WriteToActivityLog(process, objectId, description, syncId, string.Empty, string.Empty, string.Empty, string.Empty, logId);
        }

        public void WriteToActivityLog(string process, string objectName, string description, string param1, string param2,
            string param3, string param4, string param5, ActivityLog.logid logId)
        {
            ActivityLog.updateActionLog(process, objectName, description, param1, param2, param3, param4, param5, logId);
        }

        public async Task<bool> CleanUpActivityLog(bool cleanupTextFileOnly = false)
        {
            // Text cleanup catches its own errors, so the database step still runs after a failed
            // truncation. With cleanupTextFileOnly true, the || short-circuits: no rows are
            // deleted and the result is true. Otherwise the result is the database step's.
            await CleanupActivityLogTextFile();

            return (cleanupTextFileOnly || CleanupActivityLogFromDB());
        }

        public bool CleanupActivityLogFromDB()
        {
            var db = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IDbConnectionProvider>().SqliteConn;
            // A missing table counts as success and returns true without touching the database.
            if (db.DoesTableExist("ActionLog_vod"))
            {
                // Remove logs older than 30 days (timestamps are Unix seconds).
                long ts = (DateTime.Now.ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / TimeSpan.TicksPerSecond
                    - 30L * 24 * 60 * 60;
                // ts is the current time in Unix seconds minus 2,592,000 (30 × 86,400). For a
                // current time of 1,700,000,000 the cutoff is 1,697,408,000, and rows stamped
                // before it are deleted.
                var query = "DELETE FROM ActionLog_vod WHERE timestamp < '" + ts.ToString() + "'";
                var cmd = db.CreateCommand();
                cmd.CommandText = query;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // A failed delete is logged and reported as false; the finally block still
                    // disposes the command.
                    Logger.WriteException("ActivityLogSendReceive ", ex);
                    return false;
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            return true;
        }

        public async Task CleanupActivityLogTextFile()
        {
            var activityFile = ActivityLog.GetActivityFile();
            if (!string.IsNullOrEmpty(activityFile))
            {
                try
                {
                    // FileMode.Create creates the file or truncates an existing one to zero
                    // length. Disposing the stream at once leaves the file empty.
                    using (var fileStream = new FileStream(activityFile, FileMode.Create))
                    {
                        //Just want to make sure the file was created.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // The failure is written both into the activity log itself and to the injected
                    // logger, and nothing is rethrown. The method contains no await, so it
                    // completes synchronously.
                    ActivityLog.updateActionLog("InternalError", "", "Could not erase activity log. " + ex.Message,
                        ActivityLog.logid.logId000120);
                    _logger.WriteException("CleanupActivityLogTextFile", ex);
                }
            }
        }
    }
}
