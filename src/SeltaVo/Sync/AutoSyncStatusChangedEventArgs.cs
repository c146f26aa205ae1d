using System;
using MelneDor.Common.Applications.Interfaces.Core.Auth;

namespace SeltaVo.Sync
{
    /// <summary>
    /// Carries either a sync detail or a session status: session events have a null SyncDetail, and
    /// detail events leave SessionStatusType at its default.
    /// </summary>
    public class AutoSyncStatusChangedEventArgs : EventArgs
    {
        public AutoSyncDetail? SyncDetail { get; set; }

        /// <summary>
        /// True for every session status other than Authenticated.
        /// </summary>
        public bool IsConnectionFailed
        {
            get { return SessionStatusType != AuthStatusType.Connected; }
        }

        public AuthStatusType SessionStatusType { get; set; }

        // In order to suppress unnecessary property change notifications, 
        // we store the boolean value, to know whether or not it is necessary to raise the notification event.  
        public bool HasUploadCountChanged { get; set; }
        public bool HasStatusChanged { get; set; }

        public AutoSyncStatusChangedEventArgs(AutoSyncDetail syncDetail)
        {
            this.SyncDetail = syncDetail;
        }

        public AutoSyncStatusChangedEventArgs(AuthStatusType sessionStatusType)
        {
            this.SyncDetail = null;
            this.SessionStatusType = sessionStatusType;
        }
    }
}
