/*
 * Tracks one AutoSyncDetail, starting at Completed, and publishes each change as a StatusChanged
 * event through ThreadingUtil.RunOnUIHigh. Each UpdateStatus overload first lets the detail
 * compare the new status and then sets any extra fields. Each event carries flags telling
 * subscribers whether the status or the upload counts changed. Auth status changes from
 * IAuthService are republished as session-status events that carry no sync detail.
 */
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using SeltaVo.Utils;
using System;
using CommonServiceLocator;

namespace SeltaVo.Sync;

public class AutoSyncStatusManager : IAutoSyncStatusManager
{
    public event EventHandler<AutoSyncStatusChangedEventArgs>? StatusChanged;

    /// <summary>
    /// Resolves the registered IAutoSyncStatusManager through the service locator on first access
    /// and returns that same object afterwards.
    /// </summary>
    public static IAutoSyncStatusManager Instance => lazy.Value;
    private static readonly Lazy<IAutoSyncStatusManager> lazy =
        new(() => ServiceLocator.Current.GetInstance<IAutoSyncStatusManager>()!);

    private readonly AutoSyncDetail _autoSyncDetail = new(AutoSyncStatus.Completed);

    public AutoSyncStatusManager(IAuthService authService)
    {
        // Each auth status value is marshalled to the UI thread and raised as a session event. Its
        // IsConnectionFailed is true for anything but Connected.
        authService.AuthStatusObservable.Subscribe(errorCode =>
        {
            try
            {
                ThreadingUtil.RunOnUIAsync(() => UpdateSessionStatus(errorCode));
            }
            catch (Exception)
            {
                // UpdateSessionStatus will start a task under UI thread.
                // Therefore a TaskCanceledException will occur if we exit the app while in connection failed state
            }
        });
    }

    public void UpdateStatus(AutoSyncStatus syncStatus, bool forceStatusChanged = false)
    {
        bool hasStatusChanged;
        bool hasUploadCountChanged;

        _autoSyncDetail.UpdateStatus(syncStatus, out hasStatusChanged, out hasUploadCountChanged);

        // forceStatusChanged lets a caller mark the status as changed even when the detail reports
        // it unchanged.
        OnSyncStatusChanged(new AutoSyncStatusChangedEventArgs(_autoSyncDetail)
        {
            HasUploadCountChanged = hasUploadCountChanged,
            HasStatusChanged = forceStatusChanged || hasStatusChanged
        });
    }

    public void UpdateStatus_Error(AutoSyncStatus syncStatus, string error = null)
    {
        bool hasStatusChanged;
        bool hasUploadCountChanged;

        _autoSyncDetail.UpdateStatus(syncStatus, out hasStatusChanged, out hasUploadCountChanged);
        // Error is overwritten on every call, so the default null clears an earlier message.
        _autoSyncDetail.Error = error;

        OnSyncStatusChanged(new AutoSyncStatusChangedEventArgs(_autoSyncDetail)
        {
            HasUploadCountChanged = hasUploadCountChanged,
            HasStatusChanged = hasStatusChanged
        });
    }

    public void UpdateStatus(AutoSyncStatus syncStatus, int uploadCount, int uploadTotalCount)
    {
        bool hasStatusChanged;
        bool hasUploadCountChanged;

        // For example, if the detail reports no count change but UploadCount goes from 3 to 5, the
        // event still carries HasUploadCountChanged = true.
        _autoSyncDetail.UpdateStatus(syncStatus, out hasStatusChanged, out hasUploadCountChanged);

        // If uploadCount or uploadTotalCount is different from the last check, mark the count as changed.
        if (_autoSyncDetail.UploadCount != uploadCount)
        {
            _autoSyncDetail.UploadCount = uploadCount;
            hasUploadCountChanged = true;
        }

        if (_autoSyncDetail.UploadTotalCount != uploadTotalCount)
        {
            _autoSyncDetail.UploadTotalCount = uploadTotalCount;
            hasUploadCountChanged = true;
        }

        OnSyncStatusChanged(new AutoSyncStatusChangedEventArgs(_autoSyncDetail)
        {
            HasUploadCountChanged = hasUploadCountChanged,
            HasStatusChanged = hasStatusChanged
        });
    }

    public void UpdateStatus(AutoSyncStatus syncStatus, string syncTitle, string syncDescription)
    {
        bool hasStatusChanged;
        bool hasUploadCountChanged;

        _autoSyncDetail.UpdateStatus(syncStatus, out hasStatusChanged, out hasUploadCountChanged);
        // Title and description are assigned without comparison, so changing only them does not
        // set HasStatusChanged.
        _autoSyncDetail.SyncTitle = syncTitle;
        _autoSyncDetail.SyncDescription = syncDescription;

        OnSyncStatusChanged(new AutoSyncStatusChangedEventArgs(_autoSyncDetail)
        {
            HasUploadCountChanged = hasUploadCountChanged,
            HasStatusChanged = hasStatusChanged
        });
    }

    public void UpdateSessionStatus(AuthStatusType sessionStatusType = AuthStatusType.Connected)
    {
        OnSyncStatusChanged(new AutoSyncStatusChangedEventArgs(sessionStatusType));
    }

    protected void OnSyncStatusChanged(AutoSyncStatusChangedEventArgs e)
    {
        // Handlers run through ThreadingUtil.RunOnUIHigh rather than on the caller's thread, and
        // StatusChanged is read inside that callback.
        ThreadingUtil.RunOnUIHigh(() =>
        {
            StatusChanged?.Invoke(this, e);
        });
    }

    public void Clear()
    {
        // Resets the detail without raising StatusChanged, so subscribers see the reset only with
        // the next update.
        _autoSyncDetail.ClearData();
    }
}
