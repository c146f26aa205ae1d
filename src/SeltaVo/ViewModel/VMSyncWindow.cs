/*
 * Runs the app's sync and account-download work behind one shared sync popup and exposes the
 * popup's text, colours, visibilities and commands for binding. InvokeSync handles the
 * incremental, first, full and nitro syncs and runs them on a background thread through CommFunc.
 * SendReceiveShadowAccount, InvokeImport and InvokeAccountMiniSync handle single-account downloads
 * and imports, with InvokeImport writing the records through SaveImportedAccounts. Every entry
 * point first calls ResetSync to restore default UI state, then switches the caption, visibilities
 * and a red brush when it fails. State is shared across calls: the token source from InvokeSync is
 * what Cancel signals, SyncType and LaunchUpdater are kept so OKSyncErrorClicked and the password
 * retry in OKAuth can act on the last sync, and conn is renewed by every ResetSync.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.Auth;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.ViewModel.MySchedule;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Features;
using SQLite;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.ValroNor;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using static SeltaVo.ViewModel.LookupDataFetcher;

namespace SeltaVo.ViewModel
{
    public class VMSyncWindow : TortenexObservableObject
    {
        /// <summary>
        /// Format used by SaveImportedAccounts to store Date fields after parsing; the value is
        /// formatted with the invariant culture so the stored text does not depend on the user's
        /// locale.
        /// </summary>
        public static string DBDATETIMEFORMAT = "yyyy-MM-ddTHH:mm:ss.fff%Z";
        /// <summary>
        /// The three services are resolved once, when the singleton is built, so the service
        /// locator must be configured before Instance is first read.
        /// </summary>
        private readonly IAuthProvider _authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly IDbConnectionProvider _dbConnectionProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
        /// <summary>
        /// Created anew by each InvokeSync and read by Cancel; the other entry points do not
        /// replace it, so Cancel always targets the token of the most recent InvokeSync.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private string _captionText;
        private string _statusText;
        /// <summary>
        /// Starts as an empty string, unlike caption and status, which are filled lazily from
        /// localization the first time they are read.
        /// </summary>
        private string _detailStatusText = "";
        private double _syncProgressValue;
        private bool _isProgressRingActive;
        private bool _isAuthError;
        private bool _error;
        private bool _errorInUpload;
        private bool _confirmMode;
        /// <summary>
        /// MediaConfirm holds the yes or no answer from the media prompt, and MediaResponse turns
        /// true once either answer has been given.
        /// </summary>
        private bool _MediaConfirm;
        private bool _MediaResponse;
        private bool _popupOpen;
        /// <summary>
        /// Stored by InvokeSync and passed back in by OKAuth, so a password retry repeats the same
        /// choice as the sync that failed.
        /// </summary>
        public bool LaunchUpdater = true;
        /// <summary>
        /// The instance is built lazily on first access to Instance; its field initialisers read
        /// Application.Current.Resources and DbFunc.NewPooledConn, so the app's resources must
        /// already be loaded at that point.
        /// </summary>
        private static readonly Lazy<VMSyncWindow> _instance = new Lazy<VMSyncWindow>(() => new VMSyncWindow());
        /// <summary>
        /// Default accent brush from the "ColorD" resource; failure paths replace it with red, and
        /// ResetSync and OKAuth put the resource brush back.
        /// </summary>
        private SolidColorBrush _brush = Application.Current.Resources["ColorD"] as SolidColorBrush;
        private Visibility _cancelVisibility = Visibility.Collapsed;
        private Visibility _okVisibility = Visibility.Collapsed;
        private Visibility _errorVisibility = Visibility.Collapsed;
        private Visibility _errorButtonVisibility = Visibility.Collapsed;
        private Visibility _syncProgressBarVisibility = Visibility.Collapsed;
        private bool _cancelEnable = true;
        /// <summary>
        /// Pooled connection used for message catalog lookups and for SaveImportedAccounts;
        /// ResetSync swaps in a fresh one at the start of every operation.
        /// </summary>
        private SQLiteConnectionWithLock conn = DbFunc.NewPooledConn;

        public static VMSyncWindow Instance { get { return _instance.Value; } }

        public string CaptionText
        {
            get 
            {
                // Filled with the localized "syncing" text only while IsNothing reports the field
                // unset, so an explicit caption set later is kept.
                if (_captionText.IsNothing())
                {
                    _captionText = ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.SYNCING);
                }
                return _captionText; 
            }
            set { SetProperty(ref _captionText, value, "CaptionText"); }
        }

        public string StatusText
        {
            get 
            {
                // Same lazy default as CaptionText, using the localized "loading" text.
                if (_statusText.IsNothing())
                {
                    _statusText = ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.LOADING);
                }
                return _statusText; 
            }
            set { SetProperty(ref _statusText, value, "StatusText"); }
        }

        public string DetailStatusText
        {
            get { return _detailStatusText; }
            set { SetProperty(ref _detailStatusText, value, "DetailStatusText"); }
        }

        /// <summary>
        /// Read from the localization service on every get rather than cached; ResetSync raises
        /// change notifications for these button labels so bindings fetch the text again.
        /// </summary>
        public string CancelContent
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.CANCEL);
            }
        }

        public string OKContent
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.OK);
            }
        }

        public string YESContent
        {
            get
            {
                // Falls back to the literal "Yes" when the message catalog has no entry; NOContent
                // does the same with "No".
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes");
            }
        }

        public string NOContent
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "No");
            }
        }

        public string Username 
        { 
            get 
            {
                // Returns an empty string when no credentials are loaded; InvokeSync raises the
                // change notification so the popup shows the current user.
                if (AuthenticationManager.Instance.CurrentCredentials != null)
                    return AuthenticationManager.Instance.CurrentCredentials.Username;

                return string.Empty;
            } 
        }        

        public SolidColorBrush Brush 
        { 
            get { return _brush; }
            set { SetProperty(ref _brush, value, "Brush"); }
        }
        
        public Visibility CancelVisibility 
        { 
            get { return _cancelVisibility; }
            set { SetProperty(ref _cancelVisibility, value, "CancelVisibility"); }
        }

        public Visibility OKVisibility
        { 
            get { return _okVisibility; }
            set { SetProperty(ref _okVisibility, value, "OKVisibility"); }
        }

        public Visibility ErrorVisibility
        { 
            get { return _errorVisibility; }
            set { SetProperty(ref _errorVisibility, value, "ErrorVisibility"); }
        }
        public Visibility ErrorButtonVisibility
        {
            get { return _errorButtonVisibility; }
            set { SetProperty(ref _errorButtonVisibility, value, "ErrorButtonVisibility"); }
        }
        
        public double SyncProgressValue 
        { 
            get { return _syncProgressValue; }
            set { SetProperty(ref _syncProgressValue, value, "SyncProgressValue"); }
        }

        public Visibility SyncProgressBarVisibility
        { 
            get { return _syncProgressBarVisibility; }
            set { SetProperty(ref _syncProgressBarVisibility, value, "SyncProgressBarVisibility"); }
        }

        public bool IsProgressRingActive
        { 
            get { return _isProgressRingActive; }
            set { SetProperty(ref _isProgressRingActive, value, "IsProgressRingActive"); }
        }
        
        public bool IsAuthError 
        { 
            get { return _isAuthError; }
            set { SetProperty(ref _isAuthError, value, "IsAuthError"); }
        }

        public bool Error
        {
            get { return _error; }
            set { SetProperty(ref _error, value, "Error"); }
        }

        public bool ErrorInUpload
        {
            get { return _errorInUpload; }
            set { SetProperty(ref _errorInUpload, value, "ErrorInUpload"); }
        }
        
        public bool ConfirmMode
        {
            get { return _confirmMode; }
            set { SetProperty(ref _confirmMode, value, "ConfirmMode"); }
        }

        public bool MediaConfirm
        { 
            get { return _MediaConfirm; }
            set { SetProperty(ref _MediaConfirm, value, "MediaConfirm"); }
        }

        public bool MediaResponse
        { 
            get { return _MediaResponse; }
            set { SetProperty(ref _MediaResponse, value, "MediaResponse"); }
        }

        public bool PopupOpen
        { 
            get { return _popupOpen; }
            set { SetProperty(ref _popupOpen, value, "PopupOpen"); }
        }

        public bool CancelEnable
        { 
            get { return _cancelEnable; }
            set { SetProperty(ref _cancelEnable, value, "CancelEnable"); }
        }

        /// <summary>
        /// A new RelayCommand is built on each get, unlike the OK commands below, which are created
        /// once and cached in a field.
        /// </summary>
        public RelayCommand Commandcancel__v
        {
            get
            {
                return new RelayCommand(() =>                         
                    {
                        Cancel();
                    });
            }
        }
        
        public RelayCommand CommandMediaNo
        {
            get
            {
                return new RelayCommand(()=> 
                    { 
                        // MediaConfirm is set before MediaResponse, so when MediaResponse becomes
                        // true the answer is already stored in MediaConfirm.
                        MediaConfirm = false;  
                        MediaResponse = true; 
                    });
            }
        }

        public RelayCommand CommandMediaYes
        {
            get
            {
                return new RelayCommand(()=> 
                    { 
                        MediaConfirm = true; 
                        MediaResponse = true; 
                    });
            }
        }

        RelayCommand<PasswordBox> _okAuthCommand = null;
        /// <summary>
        /// Created on first access and reused; it receives the PasswordBox itself so the password
        /// is read only when the command runs.
        /// </summary>
        public RelayCommand<PasswordBox> OKAuthCommand
        {
            get
            {
                if (_okAuthCommand == null)
                {
                    _okAuthCommand = new RelayCommand<PasswordBox>((passwordBox) =>
                    {
                        OKAuth(passwordBox);
                    });
                }
                return _okAuthCommand;
            }
        }
        
        RelayCommand _okCommand = null;
        public RelayCommand OKCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new RelayCommand(OKClicked);
                }
                return _okCommand;
            }
        }

        RelayCommand _okSyncError = null;
        public RelayCommand OKSyncErrorCommand
        {
            get
            {
                if (_okSyncError == null)
                {
                    _okSyncError = new RelayCommand(OKSyncErrorClicked);
                }
                return _okSyncError;
            }
        }

        /// <summary>
        /// Only closes the popup; no sync is retried and no state is reset.
        /// </summary>
        public RelayCommand CancelAuthCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    PopupOpen = false;
                });
            }
        }

        /// <summary>
        /// Set by InvokeSync, InvokeImport and InvokeAccountMiniSync, and read later by
        /// OKSyncErrorClicked and OKAuth; ResetSync does not clear it.
        /// </summary>
        public SyncCommand SyncType { get; set; }

        /// <summary>
        /// Returns every bound property to its idle default; passing false keeps the current Error
        /// flag and passes the same flag to CommFunc.ResetSyncProgress, so an earlier failure
        /// survives the reset.
        /// </summary>
        public void ResetSync(bool resetError = true)
        {
            CaptionText = ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.SYNCING);
            StatusText = ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.LOADING);
            DetailStatusText = string.Empty;

            CancelVisibility = Visibility.Collapsed;
            OKVisibility = Visibility.Collapsed;
            ErrorVisibility = Visibility.Collapsed;
            ErrorButtonVisibility = Visibility.Collapsed;
            SyncProgressValue = 0;
            SyncProgressBarVisibility = Visibility.Collapsed;
            IsProgressRingActive = false;
            IsAuthError = false;

            if (resetError) Error = false;

            ConfirmMode = false;
            MediaConfirm = false;
            MediaResponse = false;
            CancelEnable = true;

            CommFunc.ResetSyncProgress(resetError);

            Brush = Application.Current.Resources["ColorD"] as SolidColorBrush;
            // Each operation gets a fresh pooled connection, so lookups and inserts never reuse
            // the connection from a previous run.
            conn = DbFunc.NewPooledConn;

            RaisePropertyChanged("CancelContent");
            RaisePropertyChanged("OKContent");
            RaisePropertyChanged("YESContent");
            RaisePropertyChanged("NOContent");
        }

        /// <summary>
        /// Returns true only when the chosen sync step reported success and no cancel was
        /// requested; being offline returns false at once, before any UI state is reset.
        /// </summary>
        public async Task<bool> InvokeSync(bool showHomePage, SyncCommand synctype, bool launchUpdater = true, bool invokedFromLogin = false)
        {
            if (!CommFunc.IsInternet())
            {                
                AutoSyncStatusManager.Instance.UpdateSessionStatus(AuthStatusType.Offline);
                return false;
            }

            // Reset before anything else so that caption, error flags and progress from a previous
            // run never leak into this one.
            ResetSync();
            IsProgressRingActive = true;

            LaunchUpdater = launchUpdater;
            SyncType = synctype;
            RaisePropertyChanged("Username");


            // This token is handed to the background sync and is the one that Cancel signals.
            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;

            CommFunc.UserLoginId = _authProvider.UserName;
            // IsSyncing stays true until the finally block below, which clears it whether the sync
            // succeeds, throws or hits the default case.
            CommFunc.IsSyncing = true;
            CommFunc.IsOverAccountErrorMessage = string.Empty;
            CommFunc.IsOverAccountLimit = false;
            bool syncSuccess = false;
            AutoSyncStatusManager.Instance.UpdateStatus_Error(AutoSyncStatus.Started, string.Empty);
            
            // Saved sync configuration is cleared before each sync and may observe the same
            // cancellation token.
            await ServiceLocator.Current.GetInstance<ISyncConfigService>().ClearSyncConfig(cancellationToken);

            var autoSyncDownloader = ServiceLocator.Current.GetInstance<IAutoSyncDownloadManager>();
            // Snapshot of the media filter fields taken before syncing; after a successful
            // incremental sync it is compared with the new value to decide whether the filters
            // must be rebuilt.
            string existingFilterFields = TortenexSettings.GetText("clm_filter_fields__v", "multichannel_settings__v");

            // The full-text index is cleaned up before every sync except nitro and first refresh;
            // the InitializeAsync call further down excludes only nitro, so a first refresh
            // initialises the index without cleaning it first.
            if (TortenexSettings.IsAdvancedSearchEnabled && SyncType != SyncCommand.NitroRefresh && SyncType != SyncCommand.FirstRefresh)
                await ServiceLocator.Current.GetInstance<IFullTextSearch>().CleanupAsync();
            
            try
            {
                CaptionText = ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.SYNCING);
                switch (SyncType)
                {
                    // Incremental and full refresh purge the data feed tables first; each sync
                    // body runs through Task.Run so the UI thread stays responsive while awaiting
                    // it.
                    case SyncCommand.Incremental:   
                        autoSyncDownloader.PurgeDataFeedTables();
                        syncSuccess = await Task.Run(() => CommFunc.InitiateSendReceiveForIncrementalSync(cancellationToken));
                        break;
                    case SyncCommand.FirstRefresh:
                        syncSuccess = await Task.Run(() => CommFunc.FirstRefresh(cancellationToken));                       
                        break;
                    case SyncCommand.FullRefresh:
                        autoSyncDownloader.PurgeDataFeedTables();
                        syncSuccess = await Task.Run(() => CommFunc.FullRefresh(cancellationToken));
                        break;
                    case SyncCommand.NitroRefresh:    
                        syncSuccess = await Task.Run(() => CommFunc.NitroRefresh(cancellationToken));
                        break;
                    default:
                        // An unknown sync type returns false from inside the try; the finally
                        // still clears IsSyncing and reports Completed, but none of the steps
                        // after the try run.
                        return false;
                }
            }
            catch (Exception e)
            {
                // Any exception is logged as a sync warning and marks Error, while syncSuccess
                // stays false, so the method returns false.
                ActivityLog.updateActionLog("InvokeSync", SyncType.ToString(), e.Message, ActivityLog.logid.SYNCWARNING);
                Error = true;
            }
            finally
            {
                CommFunc.IsSyncing = false;
                AutoSyncStatusManager.Instance.UpdateStatus(AutoSyncStatus.Completed, true);
            }

            // When IsAuthError has been raised during the sync, the method returns false here,
            // reinitialising the search index only where it was cleaned up, and it does not change
            // PopupOpen or the progress ring.
            if (IsAuthError)                
            {                                        
                if (TortenexSettings.IsAdvancedSearchEnabled && SyncType != SyncCommand.NitroRefresh && SyncType != SyncCommand.FirstRefresh)
                    await ServiceLocator.Current.GetInstance<IFullTextSearch>().InitializeAsync();
                return false;
            }

            if (TortenexSettings.IsAdvancedSearchEnabled && SyncType != SyncCommand.NitroRefresh)
                await ServiceLocator.Current.GetInstance<IFullTextSearch>().InitializeAsync();

            // HTML reports are extracted only after a successful sync; a failure there sets Error
            // but leaves the return value unchanged, since that depends only on syncSuccess and
            // cancellation.
            if (syncSuccess)
            {
                if(!await ParseUtils.extractHTMLReports(this._dbConnectionProvider.SqliteConn))
                {
                    Error = true;
                }
            }
                    
            // The scheduler's active date is moved back to today after every sync that gets this
            // far, whatever its outcome.
            SchedulerInfo.ActiveDate = DateTime.Today;
            IsProgressRingActive = false;

            // The popup is closed only when a window with content exists and the active navigation
            // service is not VelreVoNavigationService; all three branches close it, and the error
            // count is queried only when Error is false.
            if (App.Window != null && App.Window.Content != null)
            {
                if (LegacySupport.ActivatedNavigationServiceType != NavigationServiceTypes.VelreVoNavigationService)
                {
                    if (Error)
                    {                        
                        PopupOpen = false;
                    }
                    else if (!Error && SeltaVo.Database.DatabaseFunc.getErrorCount(_dbConnectionProvider.SqliteConn) > 0)
                    {
                        PopupOpen = false;
                    }
                    else
                    {
                        PopupOpen = false;
                    }
                }
            }
            // Cancellation turns a finished sync into a failure: if the sync step returns true but
            // Cancel was pressed, the result is false and none of the success steps below run.
            bool isSendReceiveSuccess = syncSuccess && !cancellationToken.IsCancellationRequested;
            // Only after a successful incremental sync are the media filters rebuilt, and only
            // when the filter fields changed; the admin columns are refreshed every time.
            if (isSendReceiveSuccess && SyncType == SyncCommand.Incremental)
            {                 
                var criteriaBeforeSync = existingFilterFields;
                var criteriaAfterSync = TortenexSettings.GetText("clm_filter_fields__v", "multichannel_settings__v");

                if(criteriaBeforeSync != criteriaAfterSync)
                {
                    ServiceLocator.Current.GetInstance<IMediaLibraryFiltersViewModelCommon>().InitFilters(true);
                }
                ServiceLocator.Current.GetInstance<IMediaLibraryViewModelCommon>().UpdateAdminColumns();
            }

            // Success reports Completed with an empty error through UpdateStatus_Error, while
            // failure reports Completed with a false flag.
            if (isSendReceiveSuccess)
            {
                AutoSyncStatusManager.Instance.UpdateStatus_Error(AutoSyncStatus.Completed, string.Empty);
            }
            else
            {
                AutoSyncStatusManager.Instance.UpdateStatus(AutoSyncStatus.Completed, false);
            }
            if (isSendReceiveSuccess)
            {
                // The sync-completed flag is set on the auth provider only after success; failures
                // never set it here.
                ServiceLocator.Current.GetInstance<IMSAuthProvider>().SetIsSyncCompleted(true);                
            }
            return isSendReceiveSuccess;
        }

        /// <summary>
        /// Returns the service result, or null when the call throws; a null result takes the else
        /// branch below and closes the popup without showing an error.
        /// </summary>
        public async Task<UploadAndParseShadowAccountResult> SendReceiveShadowAccount(string acctDCRId)
        {
            UploadAndParseShadowAccountResult ret = null;

            ResetSync();
            IsProgressRingActive = true;

            CaptionText = ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.SYNCING);
            StatusText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DOWNLOADING_ACCOUNT, MessageCatalogConstants.MSG_CAT_COMMON, "Downloading Account...");

            try
            {                
                // ConfigureAwait(false) lets the rest of the method run off the UI thread, which
                // is why the state changes below go through ThreadingUtil.RunOnUI.
                var syncStatus = await CommFunc.SendReceiveShadowAccount(acctDCRId).ConfigureAwait(false);
                ret = syncStatus;
                                 
            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("SendReceiveShadowAccount", acctDCRId, e.Message, ActivityLog.logid.SYNCWARNING);
            }

            ThreadingUtil.RunOnUI(() =>
            {
                // The failure UI is shown only for a non-null result whose IsSuccess is false: a
                // red brush, the mini-sync failure text, and the error and OK controls.
                if (ret != null && !ret.IsSuccess)
                {                    
                    CaptionText = MessageManager.getMessageCatalogWithDefault(conn, "SYNC_FAILED", MessageCatalogConstants.MSG_CAT_IPAD, "Sync Failed");
                    DetailStatusText = MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_MINISYNC_FAILED, MessageCatalogConstants.MSG_CAT_NETWORK, "Cannot perform the mini-sync. Please try a normal sync.");

                    ErrorVisibility = Visibility.Visible;
                    ErrorButtonVisibility = Visibility.Visible;
                    OKVisibility = Visibility.Visible;
                    Brush = new SolidColorBrush(Colors.Red);

                    IsProgressRingActive = false;
                }
                else
                {
                    IsProgressRingActive = false;
                
                    PopupOpen = false;
                }

            });            
            return ret;
        }

        /// <summary>
        /// Downloads account records from importLink and saves them; it returns the first record's
        /// fields on success and null on any failure, including an empty link, an empty response or
        /// an exception.
        /// </summary>
        public async Task<Dictionary<string, string>> InvokeImport(string importLink, IList<string> territoriesToAdd)
        {
            ResetSync();
            SyncType = SyncCommand.MiniSync;
            // Unlike the other entry points, this keeps the progress ring off and does not set
            // IsSyncing to true, though the finally block still sets it to false.
            IsProgressRingActive = false;
            CommFunc.UserLoginId = _authProvider.UserName;

            string stringResults = null;
            bool importSuccess = false;

            StatusText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DOWNLOADING_ACCOUNT, MessageCatalogConstants.MSG_CAT_COMMON, "Downloading Account...");

            Dictionary<string, string> results = null;

            try
            {
                if (!string.IsNullOrEmpty(importLink))
                {
                    IList<Dictionary<string, string>> recordlist = null;
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();
                    stringResults = await CommFunc.doNetworkAccountRequest(importLink);
                    stopwatch.Stop();

                    if (!string.IsNullOrEmpty(stringResults))
                    {
                        // The response must be a JSON object whose "data" member is an array; a
                        // missing or empty array throws when the list is indexed and is handled by
                        // the catch below.
                        dynamic responseJson = JsonConvert.DeserializeObject(stringResults);

                        recordlist = NetworkCRMMappingUtil.JsonToImportRecordsDictionary(responseJson["data"] as JArray);

                        results = recordlist[0];
                        // The popup closes only once every record has been saved; otherwise
                        // importSuccess stays false and the failure UI below is shown.
                        importSuccess = SaveImportedAccounts(recordlist, territoriesToAdd);
                        if (importSuccess)
                            PopupOpen = false;
                    }
                }
            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("InvokeImport", importLink, e.Message, ActivityLog.logid.SYNCWARNING);
            }
            finally
            {
                CommFunc.IsSyncing = false;
            }

            // Any failure path discards results even if records were parsed, so callers receive
            // either a saved record or null.
            if (!importSuccess)
            {
                results = null;

                CaptionText = MessageManager.getMessageCatalogWithDefault(conn, "SYNC_FAILED", MessageCatalogConstants.MSG_CAT_IPAD, "Sync Failed");
                DetailStatusText = String.Empty;

                ErrorVisibility = Visibility.Visible;
                ErrorButtonVisibility = Visibility.Visible;
                OKVisibility = Visibility.Visible;
                Brush = new SolidColorBrush(Colors.Red);

                IsProgressRingActive = false;
            }

            return results;
        }

        /// <summary>
        /// Builds one parameterised INSERT for each record whose id is not found locally, and runs
        /// them all in one transaction under the connection lock; records that already exist are
        /// skipped, not updated, and an empty list yields true.
        /// </summary>
        public bool SaveImportedAccounts(IList<Dictionary<string, string>> importedRecordDicts, IList<string> territoriesToAdd)
        {
            bool saveSuccess = true;

            try
            {
                var insertStringList = new List<Tuple<string, List<string>>>();
                foreach (var recordDict in importedRecordDicts)
                {
                    var colStringBuilder = new StringBuilder();
                    var valStringBuilder = new StringBuilder();
                    var paramList = new List<string>();

                    // Records missing "_type" or "id" throw here, are caught by the outer handler,
                    // and make the whole save return false with nothing written.
                    var objectType = recordDict["_type"];
                    SObject obj = null;
                    var hasCreateByField = false;
                    var hasCreateDateField = false;
                    var hasModifyDateField = false;
                    var hasTerritoryField = false;

                    // Only these three object types are looked up; a record of any other type
                    // leaves obj null and is always inserted.
                    if (objectType == "account__v")
                        obj = DataServiceUtils.GetObjectFromId("account__v", recordDict["id"], null);
                    else if (objectType == "address__v")
                        obj = DataServiceUtils.GetObjectFromId("address__v", recordDict["id"], null);
                    else if (objectType == "child_account__v")
                        obj = DataServiceUtils.GetObjectFromId("child_account__v", recordDict["id"], null);
                    
                    var paramString = string.Empty;

                    if (obj == null)
                    {
                        colStringBuilder.Append("Insert into " + DBUtils.Esc(objectType) + "(");
                        valStringBuilder.Append("values (");

                        foreach (var kvp in recordDict)
                        {
                            // Fields with no metadata for this object type are dropped, except
                            // "name"; fields with null values are dropped as well.
                            var fieldDef = _metadataProvider.GetObjectField(kvp.Key, objectType, true);
                            if (fieldDef != null)
                            {
                                if (kvp.Value != null)
                                {
                                    colStringBuilder.Append(DBUtils.Esc(kvp.Key) + ",");
                                    // Date values are tried first with the current culture, then
                                    // with the invariant culture; a value that neither parse
                                    // accepts is stored as an empty string, not skipped.
                                    if (fieldDef.Type == FieldType.Date)
                                    {
                                        DateTime dateValue;
                                        var isDateConverted = DateTime.TryParse(kvp.Value, out dateValue);
                                        if (!isDateConverted)
                                            isDateConverted = DateTime.TryParse(kvp.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue);
                                        if (isDateConverted)
                                            paramString = dateValue.ToString(DBDATETIMEFORMAT, CultureInfo.InvariantCulture);
                                        else
                                            paramString = string.Empty;
                                        valStringBuilder.Append("?,");
                                        paramList.Add(paramString);
                                    }
                                    else
                                    {
                                        valStringBuilder.Append("?,");
                                        paramList.Add(kvp.Value);
                                    }


                                    // These flags record which audit and territory columns the
                                    // record already supplied, so the defaults added below are not
                                    // duplicated.
                                    if (kvp.Key == "created_by__v")
                                        hasCreateByField = true;

                                    if (kvp.Key == "territory__v")
                                        hasTerritoryField = true;

                                    if (kvp.Key == "created_date__v")
                                        hasCreateDateField = true;

                                    if (kvp.Key == "modified_date__v")
                                        hasModifyDateField = true;
                                    
                                }
                            }
                            else if (kvp.Key == "name")
                            {
                                colStringBuilder.Append(DBUtils.Esc(kvp.Key) + ","); //no metadata
                                valStringBuilder.Append("?,");
                                paramList.Add(kvp.Value);
                            }
                        }

                        // An account with no territory__v of its own gets a Territory column made
                        // from territoriesToAdd joined with ", ", for example "T1" and "T2" become
                        // "T1, T2"; an empty list binds null.
                        if (objectType == "account__v" && !hasTerritoryField)
                        {                            
                            var isFirst = true;
                            string territoriesString = null;
                            if (territoriesToAdd.Count() > 0) //make into string
                                foreach (var territory in territoriesToAdd)
                                {
                                    if(isFirst)
                                    {
                                        isFirst = false;
                                        territoriesString = territory;
                                    }
                                    else
                                        territoriesString = territoriesString + ", " + territory;
                                   
                                }
                            colStringBuilder.Append("Territory,");
                            valStringBuilder.Append("?,");
                            paramList.Add(territoriesString);
                        }
                        // Missing creation and modification dates default to the current local
                        // time converted by LocalizationUtils, and a missing creator defaults to
                        // the current user's id.
                        if (!hasCreateDateField)
                        {
                            colStringBuilder.Append("created_date__v,");
                            valStringBuilder.Append("?,");
                            paramList.Add(LocalizationUtils.convertSourceDatetimeToDBString(new DateTime?(DateTime.Now)));
                        }
                        if (!hasCreateByField) { 
                            colStringBuilder.Append("created_by__v,");
                            valStringBuilder.Append("?,");
                            paramList.Add(_metadataProvider.GetUserInfo().userId);

                        }
                        if (!hasModifyDateField)
                        {
                            colStringBuilder.Append("modified_date__v,");
                            valStringBuilder.Append("?,");
                            paramList.Add(LocalizationUtils.convertSourceDatetimeToDBString(new DateTime?(DateTime.Now)));

                        }
                        // modified_by__v, IsChanged_vod and IsDeleted are appended to every
                        // inserted record; IsDeleted comes last without a trailing comma, which
                        // closes both lists.
                        colStringBuilder.Append("modified_by__v,");
                        valStringBuilder.Append("?,");
                        paramList.Add(_metadataProvider.GetUserInfo().userId);

                        colStringBuilder.Append("IsChanged_vod,");
                        valStringBuilder.Append("?,");
                        paramList.Add("false");
                        
                        colStringBuilder.Append("IsDeleted");
                        valStringBuilder.Append("?");
                        paramList.Add("false");
                        
                        colStringBuilder.Append(") ");
                        valStringBuilder.Append(")");

                        // Yields "Insert into <type>(c1,c2,...,IsDeleted) values (?,?,...,?)";
                        // each column append is paired with one "?" and one parameter, so
                        // placeholders and paramList stay in the same order and count.
                        var insertSQL = colStringBuilder.ToString() + valStringBuilder.ToString();

                        insertStringList.Add(new Tuple<string, List<string>>(insertSQL, paramList));
                    }
                }

                using (conn.Lock(true))
                {
                    var flag = true;
                    try
                    {
                        // All statements share one transaction: an SQLiteException on any record
                        // rolls back every insert in the batch and makes the method return false.
                        conn.BeginTransaction();

                        foreach (var insertString in insertStringList)
                        {
                            SQLiteCommand insertCommand = conn.CreateCommand();
                            insertCommand.CommandText = insertString.Item1;
                            foreach (string parameterString in insertString.Item2)
                            {
                                // Parameters are bound one by one in the order they were added,
                                // matching the placeholders by position.
                                insertCommand.Bind(parameterString);
                            }
                            insertCommand.ExecuteNonQuery();
                        }
                    }
                    catch (SQLiteException e)
                    {
                        Logger.Critical("Saving Network Account", e.Message);
                        flag = false;
                    }
                    finally
                    {
                        if (flag)
                            conn.Commit();
                        else
                        {
                            conn.Rollback();
                            saveSuccess = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Critical("Saving Network Account failed", e.Message);
                saveSuccess = false;
            }

            if (saveSuccess)
            {
                // Listeners are told that account data changed only after a successful save.
                DataFetcher.NotifyChanged(new MAccount(), null);
            }

            return saveSuccess;
        }

        /// <summary>
        /// Returns a new set on each call, holding only the relationship name "address__vr".
        /// </summary>
        protected ISet<string> RelatedChildrenToSave()
        {
            ISet<string> ret = new HashSet<string>();
            ret.Add("address__vr");
            return ret;
        }

        /// <summary>
        /// Requests an account id from importLink and, when the response is non-empty and starts
        /// with "001", mini-syncs that single account; the raw response is returned even when the
        /// mini-sync fails or is skipped.
        /// </summary>
        public async Task<string> InvokeAccountMiniSync(string importLink)
        {
            
            // SyncType is set before ResetSync, which leaves it unchanged, so OKSyncErrorClicked
            // sees MiniSync and only closes the popup.
            SyncType = SyncCommand.MiniSync;
            ResetSync();
            IsProgressRingActive = true;
            CommFunc.UserLoginId = _authProvider.UserName;
            CommFunc.IsSyncing = true;

            CaptionText = ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.SYNCING);
            StatusText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CONNECTING, MessageCatalogConstants.MSG_CAT_TABLET, "Connecting...");

            string accountId = null;
            bool miniSyncSuccess = false;
            try
            {
                if (!string.IsNullOrEmpty(importLink))
                {
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();
                    accountId = await CommFunc.doNetworkAccountRequest(importLink);
                    stopwatch.Stop();

                    if (!string.IsNullOrEmpty(accountId) && accountId.StartsWith("001"))
                    {
                        var idDict = new Dictionary<string, List<string>>();
                        var accountIds = new List<string>();
                        accountIds.Add(accountId);
                        idDict.Add("account__v", accountIds);

                        stopwatch.Restart();
                        // The popup closes and success is recorded only when MiniSync returns
                        // true; a false result or an exception falls through to the failure UI
                        // below.
                        if (await CommFunc.MiniSync(idDict))
                        {
                            stopwatch.Stop();
                            PopupOpen = false;
                            miniSyncSuccess = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("InvokeAccountMiniSync", importLink, e.Message, ActivityLog.logid.SYNCWARNING);
            }
            finally
            {
                CommFunc.IsSyncing = false;
            }

            if (!miniSyncSuccess)
            {
                CaptionText = MessageManager.getMessageCatalogWithDefault(conn, "SYNC_FAILED", MessageCatalogConstants.MSG_CAT_IPAD, "Sync Failed");
                DetailStatusText = String.Empty;

                ErrorVisibility = Visibility.Visible;
                ErrorButtonVisibility = Visibility.Visible;
                OKVisibility = Visibility.Visible;            
                Brush = new SolidColorBrush(Colors.Red);

                IsProgressRingActive = false;
            }

            return accountId;
        }

        /// <summary>
        /// Has no effect until some InvokeSync has created a token source; after that it updates
        /// the status text, logs the cancel, signals the token, flags the sync stats and disables
        /// the Cancel button until the next ResetSync.
        /// </summary>
        private void Cancel()
        {
            if (cancellationTokenSource != null)
            {
                StatusText = MessageManager.getMessageCatalogWithDefault("CANCELING", MessageCatalogConstants.MSG_CAT_TABLET, "Canceling, please wait...");
                DetailStatusText = "";
                ActivityLog.updateActionLog("Sync", "", "User Canceled Sync.", CommFunc.SyncId, "", "", "", "", ActivityLog.logid.AUTOSYNCUSERCANCELED);
                cancellationTokenSource.Cancel();
                if (CommFunc.syncStats != null)
                {
                    CommFunc.syncStats.Canceled = true;
                }
                CancelEnable = false;
            }
        }

        /// <summary>
        /// Closes the popup and always navigates to the home page.
        /// </summary>
        private void OKClicked()
        {
            PopupOpen = false;
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate(typeof(VHomePage));
        }

        void OKSyncErrorClicked()
        {
            PopupOpen = false;
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            // Navigation happens only after full or incremental syncs: to the Errors page when the
            // local database has at least one error, otherwise to home; other sync types only
            // close the popup.
            if ((SyncType == SyncCommand.FullRefresh || SyncType == SyncCommand.Incremental))
            {
                if (SeltaVo.Database.DatabaseFunc.getErrorCount(_dbConnectionProvider.SqliteConn) > 0)
                {
                    navigationService.Navigate(typeof(Errors));
                }
                else
                {
                    navigationService.Navigate(typeof(VHomePage));
                }
            }
        }

        private void OKAuth(PasswordBox passwordBox)
        {
            // A null PasswordBox or password gives a null secure string, which the overload below
            // ignores.
            OKAuth(passwordBox?.Password?.ConvertToTortenexSecureString(false));
        }

        /// <summary>
        /// Retries the last sync with the newly entered password; it is async void, so exceptions
        /// from InvokeSync do not reach the command that called it.
        /// </summary>
        private async void OKAuth(ISecureString password)
        {
            // An empty or missing password returns at once without changing any state.
            if (password == null || password.IsEmptyContent)
            {
                return;
            }

            if (AuthenticationManager.Instance.CurrentCredentials != null)
            {
                // The password is stored on the current credentials only when credentials exist;
                // the sync is retried either way.
                AuthenticationManager.Instance.CurrentCredentials.UpdatePassword(password);
            }
            
            IsAuthError = false;
            ErrorVisibility = Visibility.Collapsed;
            SyncProgressBarVisibility = Visibility.Visible;
            Brush = Application.Current.Resources["ColorD"] as SolidColorBrush;
            // Repeats the stored SyncType with the saved LaunchUpdater value, passing true for
            // showHomePage and false for invokedFromLogin.
            await InvokeSync(true,SyncType, LaunchUpdater, false);            
        }
    }
}
