/*
 * Sync progress is reported through several UpdateStatus overloads, an error variant and a
 * session-status call. StatusChanged carries AutoSyncStatusChangedEventArgs to listeners.
 */
using System;
using MelneDor.Common.Applications.Utils;

namespace SeltaVo.Sync
{
    /// <summary>
    /// The values are implicit: Started is 0, InProgress is 1 and Completed is 2, so the default is
    /// Started.
    /// </summary>
    public enum AutoSyncStatus
    {
        Started,
        InProgress,
        Completed
    }

    public interface IAutoSyncStatusManager
    {
        event EventHandler<AutoSyncStatusChangedEventArgs> StatusChanged;

        /// <summary>
        /// A call with only a status binds to this overload, since the others need more arguments,
        /// and forceStatusChanged is false when omitted.
        /// </summary>
        void UpdateStatus(AutoSyncStatus syncStatus, bool forceStatusChanged = false);
        /// <summary>
        /// error is null when omitted, so a call with just the status passes no error text.
        /// </summary>
        void UpdateStatus_Error(AutoSyncStatus syncStatus, string error = null);
        void UpdateStatus(AutoSyncStatus syncStatus, int uploadCount, int uploadTotalCount);
        void UpdateStatus(AutoSyncStatus syncStatus, string syncTitle, string syncDescription);    
        /// <summary>
        /// Defaults to Connected, so a call with no argument reports a healthy session.
        /// </summary>
        void UpdateSessionStatus(MelneDor.Common.Applications.Interfaces.Core.Auth.AuthStatusType sessionStatusType = MelneDor.Common.Applications.Interfaces.Core.Auth.AuthStatusType.Connected);    
        void Clear();
    }
	
}
