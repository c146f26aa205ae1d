/*
 * Backs the sync-status widget on the home page: it shows how many changes wait to be sent, how
 * many sync errors are stored and whether the send/receive interval has passed. LoadData gathers
 * all three, and each setter raises a change event for both its own value and Status, so the bound
 * status follows any of them. The Sync command runs an incremental sync through the shared sync
 * window and then reloads. The errors command moves the bottom bar and the navigation to the
 * Errors view.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Database;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.HomePage;

class HPDataSyncStat : TortenexObservableObject,IHomePageVM 
{     
    #region Properties
    public String LabelTitle
    {
        get { return MessageManager.getMessageCatalogWithDefault("SYNC_STATUS", MessageCatalogConstants.MSG_CAT_COMMON, "Sync Status"); }
    }

    public String LabelPendingChanges
    {
        get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_PENDING_CHANGES, MessageCatalogConstants.MSG_CAT_TABLET, "Pending Changes"); }
    }
    public String LabelPendingChangesPlusCount
    {
        // Joins the label and the already localized count text with a space; with the default
        // texts and 3 pending changes it reads "Pending Changes 3 changes".
        get { return LabelPendingChanges + " " + TransCount; }
    }

    public String LabelLastSync
    {
        get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_LAST_SYNC, MessageCatalogConstants.MSG_CAT_Blackberry, "Last Sync"); }
    }

    public String LabelSync
    {
        get { return MessageManager.getMessageCatalogWithDefault("Sync", MessageCatalogConstants.MSG_CAT_COMMON, "Sync"); }
    }

    public String LabelSyncErrorsCount
    {
        // The catalog text is used as a format string that receives ErrorsCount as its {0}
        // argument.
        get { return string.Format(MessageManager.getMessageCatalogWithDefault("SYNC_ERROR_COUNT", MessageCatalogConstants.MSG_CAT_COMMON, "Sync Errors"), ErrorsCount); }
    }

    public String LabelSyncError
    {
        get { return MessageManager.getMessageCatalogWithDefault("SYNC_ERROR", MessageCatalogConstants.MSG_CAT_COMMON, "Sync Errors"); }
    }

    private string _transCount;
    public string TransCount
    {
        get => _transCount;
        set
        {
            if (_transCount != value)
            {
                _transCount = value;
                RaisePropertyChanged("TransCount");
                // Status has no field of its own, so every input to it raises its change event
                // too.
                RaisePropertyChanged("Status");
            }
        }
    }

    private int _errorsCount;
    public int ErrorsCount
    {
        get => _errorsCount;
        set
        {
            if (_errorsCount != value)
            {
                _errorsCount = value;
                RaisePropertyChanged("ErrorsCount");
                RaisePropertyChanged("Status");
            }
        }
    }

    private bool _syncWarn;
    public bool SyncWarn
    {
        get => _syncWarn;
        set
        {
            if (_syncWarn != value)
            {
                _syncWarn = value;
                RaisePropertyChanged("SyncWarn");
                RaisePropertyChanged("Status");
            }
        }
    }

    public string LastSync
    {
        // Read from the metadata database on each get and shown in the user's local date format.
        get { return LocalizationUtils.convertDatetimeToLocalUserFormat(_metadataDbService.GetLastSyncTimestamp()); }
    }

    /// <summary>
    /// Field initializers run before the constructor body, so this service is resolved before the
    /// constructor's LoadData call.
    /// </summary>
    readonly private IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();

    public SyncStatus Status
    {
        get
        {
            // Checks run in priority order: errors beat an overdue sync, which beats pending
            // changes. For example, 2 errors with SyncWarn set give Errors, while 0 errors, no
            // warning and 0 pending changes give NoPendingChanges. The pending count is queried
            // again here rather than read from TransCount.
            if (ErrorsCount > 0)
                return SyncStatus.Errors;
            else if (SyncWarn)
                return SyncStatus.SyncWarn;
            else if (RefreshUtils.countPendingChanges() == 0)
                return SyncStatus.NoPendingChanges;
            else
                return SyncStatus.PendingChanges;
        }
    }

	#endregion

	#region Commands
    public RelayCommand SyncCommand
    {
        get
        {
            // A new command object is created on each read of the property.
            return new RelayCommand(ExecuteSyncCommand);
        }
    }

    public RelayCommand ShowSyncErrorsCommand
    {
        get
        {
            return new RelayCommand(ExecuteShowSyncErrorsCommand);
        }
    }
	#endregion Commands

	#region Function Methods
	private async void ExecuteSyncCommand()
    {
        // The sync is awaited before LoadData, so the reloaded counts and warning reflect its
        // outcome.
        await VMSyncWindow.Instance.InvokeSync(true, SeltaVo.Sync.SyncCommand.Incremental, true, false);
        LoadData();
    }
    private void ExecuteShowSyncErrorsCommand()
    {
        VmTortenexSunriseBottomBar vmTortenexSunriseBottomBar = VmTortenexSunriseBottomBar.GetInstance();
        // If no bottom bar instance exists, only its selection update is skipped; navigation
        // happens either way.
        if (vmTortenexSunriseBottomBar != null)
        {
            vmTortenexSunriseBottomBar.UpdateSelectedItem(typeof(global::SeltaVo.View.Errors));
        }

        ServiceLocator.Current.GetInstance<INavigationService>().Navigate(typeof(global::SeltaVo.View.Errors));
    }
	#endregion

	#region Local Methods

    public HPDataSyncStat()
    {
        LoadData();
    }

    public void LoadData() 
    {
        // The pending count is passed as the text's argument, so TransCount holds display text
        // such as "3 changes" with the default, not a number.
        TransCount = MessageManager.getMessageCatalogWithDefault ("CHANGES_COUNT", MessageCatalogConstants.MSG_CAT_COMMON, "{0} changes", RefreshUtils.countPendingChanges().ToString());
        IDbConnectionProvider connectionProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
        ErrorsCount = DatabaseFunc.getErrorCount(connectionProvider.SqliteConn);
        double warnInterval;
        // SyncWarn is set from the overdue check on every call, so the warning clears once the
        // interval is no longer exceeded.
        if (SeltaVo.Repository.RepoLogin.isPastSendReceiveInterval(out warnInterval))
        {
            SyncWarn = true;
        }
        else
        {
            SyncWarn = false;
        }
    }
    #endregion
    #region IHomePageVM Members

    public IHomePageWidget HomePageWidget
    {
        get
        {
            return _hpWidget;
        }
        set
        {
            _hpWidget = value;
        }
    }

    public double SectionWidth
    {
        // This widget has a fixed SectionWidth of 0.3, and IsAnyData is always true, so it reports
        // data even with nothing pending.
        get { return 0.3; }
    }

    public bool IsAnyData
    {
        get { return true; }
    }

    private IHomePageWidget _hpWidget;

    public string BackName
    {
        get
        {
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            // The previous page name comes from the concrete NavigationService behind the
            // registered interface.
            return (navigationService as NavigationService).GetPreviousPageName();
        }
    }
	#endregion
}
