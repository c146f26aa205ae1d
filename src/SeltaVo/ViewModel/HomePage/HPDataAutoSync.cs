/*
 * View model for the home-page sync status widget: it combines sync progress, pending uploads,
 * stored sync errors and session state into one WidgetSyncStatus, plus a title and description
 * texts for binding. Two inputs drive it: the status manager's StatusChanged event, which runs on
 * the UI thread and updates the current sync detail or the session type, and the
 * CommFuncIsSyncingChangedEvent from the event aggregator. Both raise notifications for the
 * computed flags and then call RefreshStatus, which recomputes everything from that shared state.
 * Commands start an incremental sync, refresh the session, log out, or open the Errors page.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using Prism.Events;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Models.Events;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.ViewModel.HomePage
{
    public class HPDataAutoSync : TortenexObservableObject, IHomePageVM
    {
        /// <summary>
        /// Resolved from the service locator when the fields are initialized, before the
        /// constructor body runs; LastSync reads the last sync timestamp through it.
        /// </summary>
        private readonly SeltaVo.Service.IMetadataDbService _metadataDbService = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IMetadataDbService>();
        private readonly IAutoSyncStatusManager _statusManager;
        private readonly ITortenexMessageManager _messageManager;
        private readonly IDatabaseFunc _databaseFunc;
        private readonly IRefreshUtils _refreshUtils;
        private readonly IRepoLogin _repoLogin;
        private readonly IDialogServiceMySchedule _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private string _changesCountText;
        private int _errorsCount;
        private int _pendingUploadCount;
        private WidgetSyncStatus _status;
        /// <summary>
        /// _currentSyncDetail and _sessionStatusType are written only by ProcessSyncStatusChanged
        /// and are read by RefreshStatus, IsUploading and the sync command.
        /// </summary>
        private AutoSyncDetail _currentSyncDetail;
        private AuthStatusType _sessionStatusType;
        private string _syncErrorDescription;
        private string _sessionErrorDescription;
        private string _syncDownloadDescription;
        private string _syncUploaddDescription;
        private bool _isLoginFailed;
        public string LabelTitle => _messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_STATUS, MessageCatalogConstants.MSG_CAT_TABLET, "Status");
        /// <summary>
        /// Formats the catalog text with the current ErrorsCount, and the ErrorsCount setter raises
        /// this label's change so that bindings read it again.
        /// </summary>
        public string LabelSyncErrorsCount => string.Format(_messageManager.GetMessageCatalogWithDefault("SYNC_ERROR_COUNT", MessageCatalogConstants.MSG_CAT_COMMON, "{0} Sync Errors"), ErrorsCount);
        public string LabelSyncError => _messageManager.GetMessageCatalogWithDefault("SYNC_ERROR", MessageCatalogConstants.MSG_CAT_COMMON, "Sync Errors");
        public string LabelSyncErrorCount => _messageManager.GetMessageCatalogWithDefault("SYNC_ERROR_COUNT", MessageCatalogConstants.MSG_CAT_COMMON, "{0} Error");
        public string LabelSyncInProgress => _messageManager.GetMessageCatalogWithDefault("SYNC_WIDGET_PROGRESS", MessageCatalogConstants.MSG_CAT_COMMON, "Syncing...");
        public string LabelUploadInProgress => _messageManager.GetMessageCatalogWithDefault("SYNC_WIDGET_UPLOAD", MessageCatalogConstants.MSG_CAT_COMMON, "Uploading {0} of {1}");
        public string LabelDownloadInProgress => _messageManager.GetMessageCatalogWithDefault("SYNC_WIDGET_DOWNLOAD", MessageCatalogConstants.MSG_CAT_COMMON, "Downloading {0} of {1}");
        public string LabelDownloadUnavailable => _messageManager.GetMessageCatalogWithDefault("SYNC_DOWNLOAD_UNAVAILABLE", MessageCatalogConstants.MSG_CAT_COMMON, "Downloads temporarily unavailable.");
        public string LabelLastSync => _messageManager.GetMessageCatalogWithDefault("CURRENT_AS_OF", MessageCatalogConstants.MSG_CAT_SYNC, "Current as of");
        public string LabelUnavailable => _messageManager.GetMessageCatalogWithDefault("UNAVAILABLE", MessageCatalogConstants.MSG_CAT_COMMON, "Unavailable");
        public string LabelSync => _messageManager.GetMessageCatalogWithDefault("REFRESH", MessageCatalogConstants.MSG_CAT_SYNC, "Refresh");
        public string LabelSyncNotCompleting => _messageManager.GetMessageCatalogWithDefault("NBS_NOT_COMPLETING", MessageCatalogConstants.MSG_CAT_SYNC, "Refresh not completing.");
        public string LabelNoConnection => _messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NO_CONNECTION, MessageCatalogConstants.MSG_CAT_TABLET, "Unable to connect.");
        public string LabelLogout => _messageManager.GetMessageCatalogWithDefault("LOG_OUT", MessageCatalogConstants.MSG_CAT_IPAD, "Log Out");
        public string LabelPendingChanges => _messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_PENDING_CHANGES, MessageCatalogConstants.MSG_CAT_TABLET, "Pending Changes");
        /// <summary>
        /// _changesCountText stays null until the first status or upload-count change, so until
        /// then this gives the pending-changes label followed by a space.
        /// </summary>
        public string LabelPendingChangesPlusCount => $"{LabelPendingChanges} {_changesCountText}";
        public string LabelUpload => _messageManager.GetMessageCatalogWithDefault("UPLOAD", MessageCatalogConstants.MSG_CAT_COMMON, "Upload");
        public string LabelDownload => _messageManager.GetMessageCatalogWithDefault("DOWNLOAD", MessageCatalogConstants.MSG_CAT_COMMON, "Download");
        public string LabelErrorNoNetwork => _messageManager.GetMessageCatalogWithDefault("NBS_FAILURE_NO_INTERNET", MessageCatalogConstants.MSG_CAT_SYNC, "Refresh failed due to lack of internet connection.");
        public string LabelLoginFailed => _messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_LOGIN_FAILED, MessageCatalogConstants.MSG_CAT_CLM, "Login Failed");
        public string AGE_DAYS_AGO => _messageManager.GetMessageCatalogWithDefault("AGE_DAYS_AGO", MessageCatalogConstants.MSG_CAT_COMMON, "{0} days ago");
        public string TODAY => _messageManager.GetMessageCatalogWithDefault("Today", MessageCatalogConstants.MSG_CAT_COMMON, "Today");

        /// <summary>
        /// Starts empty and is set to the in-progress label in the constructor; RefreshStatus then
        /// switches it between that label, the upload label and a sync detail's own title.
        /// </summary>
        private string _labelSyncInProgressTitle = string.Empty;
        public string LabelSyncInProgressTitle
        {
            get => _labelSyncInProgressTitle;
            set => SetProperty(ref _labelSyncInProgressTitle, value, nameof(LabelSyncInProgressTitle));
        }

        public int ErrorsCount
        {
            get => _errorsCount;
            set
            {
                // SetProperty returns false when the value is unchanged, so the dependent label is
                // announced again only on a real change.
                if (!SetProperty(ref _errorsCount, value, nameof(ErrorsCount)))
                    return;
                RaisePropertyChanged(nameof(LabelSyncErrorsCount));
            }
        }

        public int PendingUploadCount
        {
            get => _pendingUploadCount;
            set => SetProperty(ref _pendingUploadCount, value, nameof(PendingUploadCount));
        }

        /// <summary>
        /// Recomputed on each read from the metadata database. Elapsed days are truncated toward
        /// zero, so 30 hours ago gives 1 and shows "1 days ago" with the fallback text. Anything
        /// under 24 hours shows Today, and a missing timestamp or a null conversion result shows
        /// Unavailable.
        /// </summary>
        public string LastSync
        {
            get
            {
                string lastSyncTimestamp = _metadataDbService.GetLastSyncTimestamp();
                if (!string.IsNullOrEmpty(lastSyncTimestamp))
                {
                    DateTime? dbStringToLocalDateTime = LocalizationUtils.convertDBStringToLocalDateTime(lastSyncTimestamp);
                    if (dbStringToLocalDateTime.HasValue)
                    {
                        int days = (int)(DateTime.Now - dbStringToLocalDateTime.Value).TotalDays;
                        if (days == 0)
                            return TODAY;
                        return string.Format(AGE_DAYS_AGO, days);
                    }
                }
                return LabelUnavailable;
            }
        }

        public WidgetSyncStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value, nameof(Status));
        }

        /// <summary>
        /// True for the three statuses that signal a problem; RefreshStatus uses it to decide
        /// whether to refresh the bottom bar tabs.
        /// </summary>
        public bool IsErrorStatus => Status == WidgetSyncStatus.Errors || Status == WidgetSyncStatus.NoInternetWarn || Status == WidgetSyncStatus.PendingChangesWarn;

        public bool IsSyncButtonVisible => ErrorsCount == 0 && !IsSyncing;

        /// <summary>
        /// Counts as syncing while the shared CommFunc flag is set or while the current sync detail
        /// is an upload in progress.
        /// </summary>
        public bool IsSyncing => CommFunc.IsSyncing || IsUploading;

        private bool IsUploading => _currentSyncDetail is not null && _currentSyncDetail.HasUploadData() && _currentSyncDetail.Status == AutoSyncStatus.InProgress;

        public string SyncErrorDescription
        {
            get => _syncErrorDescription;
            set => SetProperty(ref _syncErrorDescription, value, nameof(SyncErrorDescription));
        }

        public string SessionErrorDescription
        {
            get => _sessionErrorDescription;
            set => SetProperty(ref _sessionErrorDescription, value, nameof(SessionErrorDescription));
        }

        public string SyncDownloadDescription
        {
            get => _syncDownloadDescription;
            set => SetProperty(ref _syncDownloadDescription, value, nameof(SyncDownloadDescription));
        }

        public string SyncUploadDescription
        {
            get => _syncUploaddDescription;
            set => SetProperty(ref _syncUploaddDescription, value, nameof(SyncUploadDescription));
        }

        public bool IsLoginFailed
        {
            get => _isLoginFailed;
            set => SetProperty(ref _isLoginFailed, value, nameof(IsLoginFailed));
        }

        public HPDataAutoSync(
          IAutoSyncStatusManager statusManager,
          ITortenexMessageManager tortenexMessageManager,
          IDatabaseFunc databaseFunc,
          IRefreshUtils refreshUtils,
          IRepoLogin repoLogin,
          IDialogServiceMySchedule dialogService,
          IEventAggregator eventAggregator)
        {
            // _messageManager is assigned first because LabelSyncInProgress, which is read a few
            // statements later, goes through it.
            _messageManager = tortenexMessageManager;
            _statusManager = statusManager;
            _databaseFunc = databaseFunc;
            _refreshUtils = refreshUtils;
            _repoLogin = repoLogin;
            _dialogService = dialogService;
            _labelSyncInProgressTitle = LabelSyncInProgress;
            _statusManager.StatusChanged += SyncStatusManager_SyncStatusChanged;
            _eventAggregator = eventAggregator;
            // Unsubscribing before subscribing keeps this handler registered at most once on the
            // event.
            _eventAggregator.GetEvent<CommFuncIsSyncingChangedEvent>().Unsubscribe(OnCommFuncIsSyncingChanged);
            _eventAggregator.GetEvent<CommFuncIsSyncingChangedEvent>().Subscribe(OnCommFuncIsSyncingChanged);
            // Runs last, after every dependency is stored, because it reads the error database,
            // the login repository and the sync window.
            RefreshStatus();
        }

        /// <summary>
        /// Each read of these command properties creates a new RelayCommand instance.
        /// </summary>
        public RelayCommand SyncCommand => new RelayCommand(ExecuteSyncCommand);

        public RelayCommand AuthCommand => new RelayCommand(ExecuteAuthCommand);

        public RelayCommand LogoutCommand => new RelayCommand(ExecuteLogoutCommand);

        private void ExecuteLogoutCommand() => CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogOutProvider>().LogOut.ExecuteSafe();

        private async void ExecuteAuthCommand() => await CommFunc.RefreshSessionForOnline();

        public RelayCommand ShowSyncErrorsCommand => new RelayCommand(ExecuteShowSyncErrorsCommand);

        private async void ExecuteSyncCommand()
        {
            // The failure dialog is shown when there is no internet or the session type is
            // OnlineSameUser. Otherwise a sync starts only if none is already running, so repeated
            // taps do not start a second sync.
            if (!CommFunc.IsInternet() || _sessionStatusType == AuthStatusType.OnlineSameUser)
            {
                string title = _messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_REFRESH_FAILED, MessageCatalogConstants.MSG_CAT_SYNC, "Refresh Failed");
                string message = _messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NO_CONNECTION3, MessageCatalogConstants.MSG_CAT_TABLET, "You are not connected to the internet or the server couldn't be reached. Please try again when you are connected.");
                await new TortenexMessageOK(title, message).Show();
            }
            else if (!IsSyncing)
            {
                await VMSyncWindow.Instance.InvokeSync(true, SeltaVo.Sync.SyncCommand.Incremental, true, false);
            }
        }

        private void ExecuteShowSyncErrorsCommand()
        {
            // Marks the Errors item in the bottom bar when that bar exists, then navigates to the
            // Errors page through the registered navigation service.
            VmTortenexSunriseBottomBar.GetInstance()?.UpdateSelectedItem(typeof(Errors));
            Tortenex.CrmDesktop.ValroNor.INavigationServiceBase custom = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>();
            custom.Navigate(typeof(Errors));
        }

        /// <summary>
        /// Asks the login repository whether the 72-hour send/receive interval has passed, and the
        /// out value is discarded.
        /// </summary>
        private bool IsPastSendReceiveInterval72hours() => _repoLogin.IsPastSendReceiveInterval(TimeSpan.FromHours(72.0), out _);

        /// <summary>
        /// Recomputes the widget state from the shared fields. While a sync runs it shows progress
        /// and zero errors; otherwise the first matching case in a fixed priority order sets the
        /// status, and SyncComplete remains if no case matches.
        /// </summary>
        public void RefreshStatus()
        {
            if (IsSyncing)
            {
                ErrorsCount = 0;
                Status = WidgetSyncStatus.SyncInProgress;
                LabelSyncInProgressTitle = LabelSyncInProgress;
                // Upload text takes precedence over download text. The detail's own upload
                // description is preferred, and when there is no upload data but there are pending
                // uploads, the helper builds the text from PendingUploadCount.
                if ((_currentSyncDetail?.HasUploadData() ?? false) || PendingUploadCount > 0)
                {
                    LabelSyncInProgressTitle = LabelUpload;
                    if (_currentSyncDetail?.HasUploadData() ?? false)
                        SyncUploadDescription = _currentSyncDetail.GetUploadDescription();
                    else if (PendingUploadCount > 0)
                        SyncUploadDescription = SyncWidgetUploadTextHelper.GetUploadLabel(1, PendingUploadCount, 280.0);
                }

                else if (!string.IsNullOrWhiteSpace(_currentSyncDetail is null ? null : _currentSyncDetail.SyncDescription))
                {
                    // A blank detail title falls back to the generic in-progress label.
                    LabelSyncInProgressTitle = string.IsNullOrWhiteSpace(_currentSyncDetail.SyncTitle) ? LabelSyncInProgress : _currentSyncDetail.SyncTitle;
                    SyncDownloadDescription = _currentSyncDetail.SyncDescription;
                }
                else
                {
                    SyncDownloadDescription = string.Empty;
                    SyncUploadDescription = string.Empty;
                }
            }
            else
            {
                // The cases are checked in this order: overdue interval, stored errors, pending
                // uploads, login failure, detail error, sync window error. For example, with no
                // overdue interval or stored errors, 2 pending uploads and a failed login give
                // PendingChanges, SessionErrorDescription stays empty, and IsLoginFailed below is
                // still true.
                ErrorsCount = _databaseFunc.GetErrorCount();
                Status = WidgetSyncStatus.SyncComplete;
                SessionErrorDescription = string.Empty;
                if (IsPastSendReceiveInterval72hours())
                {
                    // An overdue interval with no session status gives the not-completing warning,
                    // and any other session status is reported as a network failure.
                    if (_sessionStatusType == AuthStatusType.None)
                    {
                        Status = WidgetSyncStatus.PendingChangesWarn;
                        SessionErrorDescription = LabelSyncNotCompleting;
                    }
                    else
                    {
                        Status = WidgetSyncStatus.NoInternetWarn;
                        SessionErrorDescription = LabelErrorNoNetwork;
                    }
                }
                else if (ErrorsCount > 0)
                {
                    Status = WidgetSyncStatus.Errors;
                    SessionErrorDescription = LabelSyncError;
                }
                else if (PendingUploadCount > 0)
                {
                    Status = WidgetSyncStatus.PendingChanges;
                }
                else if (_sessionStatusType == AuthStatusType.LoginFailed)
                {
                    Status = WidgetSyncStatus.Errors;
                    SessionErrorDescription = LabelLoginFailed;
                }
                else if (!string.IsNullOrWhiteSpace(_currentSyncDetail == null ? null : _currentSyncDetail.Error))
                {
                    Status = WidgetSyncStatus.Errors;
                    SessionErrorDescription = _currentSyncDetail.Error;
                }
                else if (VMSyncWindow.Instance.Error)
                {
                    Status = WidgetSyncStatus.PendingChangesWarn;
                    SessionErrorDescription = LabelSyncError;
                }
            }
            // Set after both branches, so the login-failed flag follows the session type even
            // during a sync.
            IsLoginFailed = _sessionStatusType == AuthStatusType.LoginFailed;
            // The bottom bar tabs are refreshed only when the computed status is a problem status.
            if (IsErrorStatus)
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IBottomAppBarNavSupport>()?.RefreshTabsAsync();
        }

        private void SyncStatusManager_SyncStatusChanged(
          object sender,
          AutoSyncStatusChangedEventArgs e)
        {
            // The status manager's event is processed through ThreadingUtil.RunOnUI, so field
            // updates and property notifications happen on the UI thread.
            ThreadingUtil.RunOnUI(() => ProcessSyncStatusChanged(e));
        }

        private void ProcessSyncStatusChanged(AutoSyncStatusChangedEventArgs e)
        {
            if (e is null)
                return;
            
            // An event that carries a sync detail only replaces the detail, and the session type
            // changes only on events without one. An OfflineSameUser event is ignored while the
            // session is OnlineSameUser, so it does not overwrite that state.
            if (e.SyncDetail is not null)
                _currentSyncDetail = e.SyncDetail;
            else if (e.SessionStatusType != AuthStatusType.OfflineSameUser || _sessionStatusType != AuthStatusType.OnlineSameUser)
                _sessionStatusType = e.SessionStatusType;
            // The pending count is read again before RefreshStatus, so the status and the upload
            // text use the new value; _changesCountText passes the count to the catalog text as
            // its argument.
            if (e.HasStatusChanged || e.HasUploadCountChanged)
            {
                RaisePropertyChanged(nameof(IsUploading));
                RaisePropertyChanged(nameof(IsSyncing));
                RaisePropertyChanged(nameof(IsSyncButtonVisible));
                RaisePropertyChanged(nameof(LastSync));
                PendingUploadCount = _refreshUtils.CountPendingChanges();
                _changesCountText = _messageManager.GetMessageCatalogWithDefault("CHANGES_COUNT", MessageCatalogConstants.MSG_CAT_COMMON, "{0} changes", PendingUploadCount.ToString());
            }
            // RefreshStatus runs for every non-null event, even when neither change flag is set.
            RefreshStatus();
        }

        /// <summary>
        /// Raises the same notifications as a status change but does not recount pending uploads;
        /// the current syncing state is read through IsSyncing.
        /// </summary>
        private void OnCommFuncIsSyncingChanged(bool isSyncing)
        {
            RaisePropertyChanged(nameof(IsUploading));
            RaisePropertyChanged(nameof(IsSyncing));
            RaisePropertyChanged(nameof(IsSyncButtonVisible));
            RaisePropertyChanged(nameof(LastSync));
            RefreshStatus();
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Removes the event aggregator subscription made in the constructor, then resets the
            // description texts and the login-failed flag.
            _eventAggregator.GetEvent<CommFuncIsSyncingChangedEvent>().Unsubscribe(OnCommFuncIsSyncingChanged);
            SyncDownloadDescription = null;
            SyncUploadDescription = null;
            SyncErrorDescription = null;
            SessionErrorDescription = null;
            IsLoginFailed = false;
        }

        public IHomePageWidget HomePageWidget { get; set; }

        public double SectionWidth => 0.3;

        public bool IsAnyData => true;

        /// <summary>
        /// Reads the previous page name from the registered navigation service, cast to
        /// NavigationService.
        /// </summary>
        public string BackName => (CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>() as NavigationService).GetPreviousPageName();
    }
}
