/*
 * Holds sync progress text and flags for display, and a new instance starts fully cleared.
 */
namespace SeltaVo.Sync
{
    public class SyncProgressStatus
    {
        public bool IsAuthError { get; set; }
        /// <summary>
        /// Visual progress bar indicator
        /// </summary>
        public string Progress { get; set; }
        /// <summary>
        /// High level sync status
        /// </summary>
        public string Status { get; set; }
        public bool Error { get; set; }
        /// <summary>
        /// Low level sync status
        /// </summary>
        public string DetailStatus { get; set; }
        public bool ShowProgressBar { get; set; }

        public SyncProgressStatus()
        {
            ResetSyncProgress();
        }

        /// <summary>
        /// All fields go back to empty or false, except that Error is kept when resetError is
        /// false. That lets an earlier failure outlive the reset, while IsAuthError is still
        /// cleared.
        /// </summary>
        public void ResetSyncProgress(bool resetError = true)
        {
            IsAuthError = false;
            Progress = string.Empty;
            Status = string.Empty;
            if (resetError)
                Error = false;
            DetailStatus = string.Empty;
            ShowProgressBar = false;
        }
    }
}
