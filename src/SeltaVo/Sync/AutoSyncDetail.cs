/*
 * Holds the auto-sync state: a status, optional upload counts used to build an upload label, and
 * title and description text. UpdateStatus records the new status and, whenever that status is
 * anything other than InProgress, empties the counts and text through ClearData. Two out flags
 * report whether the status changed and whether upload counts were dropped.
 */
namespace SeltaVo.Sync
{
    using System.Diagnostics;
    using SeltaVo.ViewModel.HomePage;

    [DebuggerDisplay("AutoSyncDetail: Title={SyncTitle} Status = {Status}, Error = {Error}, ProgressDetail = {SyncDescription}")]
    public class AutoSyncDetail
    {
        // Data Properties
        public AutoSyncStatus Status { get; protected set; }
        public string Error { get; set; }
        public int? UploadCount { get; set; }
        public int? UploadTotalCount { get; set; }
        public string SyncTitle { get; set; }
        public string SyncDescription { get; set; }

        public AutoSyncDetail(AutoSyncStatus status)
        {
            bool uploadChanged, statusChanged;
            // Runs the same reset as later updates, so a detail created with any status other than
            // InProgress starts with empty title and description rather than null.
            UpdateStatus(status, out statusChanged, out uploadChanged);
        }

        public void UpdateStatus(AutoSyncStatus status, out bool statusChanged, out bool uploadCountChanged)
        {
            uploadCountChanged = false;
            statusChanged = Status != status;
            Status = status;

            // Clear data any time we are not in progress
            if (Status != AutoSyncStatus.InProgress)
            {
                if (HasUploadData())
                {
                    uploadCountChanged = true;
                }

                ClearData();
            }
        }


        public bool HasUploadData()
        {
            // Counts are usable only when both are set and the total is positive; for example, 3
            // of 0 counts as no data, so no label is built.
            return (UploadCount != null && UploadTotalCount != null && UploadTotalCount > 0);
        }

        public string GetUploadDescription()
        {
            if (HasUploadData())
            {
                return SyncWidgetUploadTextHelper.GetUploadLabel(UploadCount.Value, UploadTotalCount.Value, 280);
            }

            return string.Empty;
        }

        public void ClearData()
        {
            UploadCount = null;
            UploadTotalCount = null;
            SyncTitle = string.Empty;
            SyncDescription = string.Empty;
        }
    }
}
