/*
 * Holds process-wide sync state and the entry points for send/receive in a static partial class.
 * Its properties expose session values, sync flags, progress and error state, and they resolve
 * services through the service locator on every access. An incremental send/receive resets the
 * session GUID, drops B tables and starts content tracking. It then runs the sync with the screen
 * locked and compares the document-model setting before and after, to decide whether to wipe
 * cached content or finish tracking. Other members read a login URL file, work out the local org
 * type from folder names, rewrite the online URL through configured redirect pairs, query user
 * metrics over HTTP and push progress status to the sync window on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System.Xml.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Security;
using System.IO.Compression;
using System.Net.Http;
using System.Reactive.Linq;
using SQLite;
using CommonServiceLocator;
using SeltaVo;
using SeltaVo.Database;
using SeltaVo.ViewModel;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Models.Events;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Localization;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Core.Settings;
using Prism.Events;

namespace SeltaVo.Sync
{
    public static partial class CommFunc
    {
        /// <summary>
        /// this static class is for global variable and function to be refer in Mobile CRM (windows version)
        /// </summary>
        public const int QueryLocatorResendDelay = 1500;

        /// <summary>
        /// Resolved from the service locator on every read, so no instance is cached here; the same
        /// holds for the provider properties that follow.
        /// </summary>
        private static IAuthProvider AuthProvider
        {
            get { return ServiceLocator.Current.GetInstance<IAuthProvider>(); }
        }
        private static ICommonFolderPathProvider CommonFolderPathProvider => ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private static IMetadataDbService MetadataDbService => ServiceLocator.Current.GetInstance<IMetadataDbService>();        
        private static IDbConnectionProvider DbConnectionProvider => ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
        private static TortenexSyncCommonProvider TortenexSyncCommonProvider => ServiceLocator.Current.GetInstance<TortenexSyncCommonProvider>();

        /// <summary>
        /// Starts empty and is read and written through IsOverAccountErrorMessage, next to the
        /// IsOverAccountLimit flag that the UI checks.
        /// </summary>
        private static string isOverAccountErrorMessage = string.Empty;
        public const int DELAYERROR = -999;

        /// <summary>
        /// Reads the VMSyncWindow singleton on each access; UpdateProgressUI writes its view
        /// properties through this.
        /// </summary>
        private static VMSyncWindow _syncProgress => VMSyncWindow.Instance;
        
        static MelneDor.Common.Applications.Interfaces.Core.Auth.IAuthService _authService;
        static string connectionErrorMsg;
        public static string ConnectionErrorMsg
        {
            get { return connectionErrorMsg; }
        }

        static AnalyticsSync analyticsSync;
        private const string VtransAutoType = "AUTO";
        private const string VtransFullType = "FULL";
        public static DateTime? lastAuthdate = null;
        static string _crmOnlineVersion = null;
        private static IMobileTransactionUploaderAPI _mobileTransactionUploader = null;
        private static IActivityLogUploadHandler _activityLogUploadHandler = null;
        private static ICrashLogUploadHandler _crashLogUploadHandler = null;
        public static string UserLoginId
        {
            get { return user_login_id; }
            set { user_login_id = value; }
        }
        public static string Version => AppConst.VERSION_NUMBER;
        public static string WMVersion
        {
            get; private set;
        }
        public static string OrgType { get; internal set; }
        public static string OrgId { get; internal set; }
        public static string UserId { get; internal set; }
        private static string ContentServer {
            get; set;
        }
        public static string McServer { get; private set; } = null;
        public static string McContext { get; private set; } = null;
        public static bool IsSystemMaint { get; private set; } = false;
        
        public static string SyncId => syncId;

        /// <summary>
        /// The setter writes only when the value differs, and unlike IsSyncing it publishes no
        /// event.
        /// </summary>
        public static bool EnteringAutoSync
        {
            get { return enteringAutoSync; }
            set
            {
                if (enteringAutoSync != value)
                {
                    enteringAutoSync = value;
                }
            }
        }
        /// <summary>
        /// The change event carries the new value and fires only on an actual transition, so
        /// setting true twice in a row raises a single event.
        /// </summary>
        public static bool IsSyncing
        {
            get { return _isSyncing; }
            set
            {
                if (_isSyncing != value)
                {
                    _isSyncing = value;
                    ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CommFuncIsSyncingChangedEvent>().Publish(_isSyncing);
                }
            }
        }
        public static List<KeyMessageTemplate> MediaToSync => mediaToSync;
        /// <summary>
        /// Gives ssid a fresh GUID string; InitiateSendReceiveForIncrementalSync calls this first,
        /// so each run gets its own id.
        /// </summary>
        public static void resetSSID()
        {
            ssid = System.Guid.NewGuid().ToString();
        }

        // let UI check if there is any error during the sync, and allow UI to display it accordingly.
        public static bool IsOverAccountLimit
        {
            get { return isOverAccountLimit; }
            set { isOverAccountLimit = value; }
        }
        public static string IsOverAccountErrorMessage
        {
            get { return isOverAccountErrorMessage; }
            set { isOverAccountErrorMessage = value; }
        }
        /// <summary>
        /// InitiateSendReceiveForIncrementalSync resets this to 0 at the start of each run.
        /// </summary>
        public static int DownloadCount { get; set; } = 0;

        public static string SfdcSessionId
        {
            get;
            private set;
        }
        public static string SfdcUrl
        {
            get;
            private set;
        }
        public static string SessionId
        {
            get;
            private set;
        }
        public static string SfdcEndPoint
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the shared event object itself, so every caller that sets, resets or waits on it
        /// acts on the same signal; the same goes for DataMergeAvailResetEvent.
        /// </summary>
        public static ManualResetEvent DataMergeResetEvent
        {
            get {  return _dataMergeResetEvent; }
        }

        public static ManualResetEvent DataMergeAvailResetEvent
        {
            get { return _dataMergeAvailResetEvent; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers that add or remove entries change shared
        /// state; IdSyncObjects below works the same way.
        /// </summary>
        public static List<string> ShapeChangedObjects
        {
            get { return _shapeChangedObjects; }
        }
        public static HashSet<string> IdSyncObjects
        {
            get { return _idSyncObjects; }
        }
        public static string MicrosoftAuthServerURL { get; private set; }

        /// <summary>
        /// The document-model setting is read before the sync and again after it, so a change made
        /// by the sync is detected. If it changed, the multi-product KM folder and the content data
        /// file are deleted and chat history is refreshed. Otherwise DoneTracking closes the
        /// tracking opened by PrepareTracking(true). Returns true whenever it completes; exceptions
        /// from any step propagate to the caller.
        /// </summary>
        public static async Task<bool> InitiateSendReceiveForIncrementalSync(CancellationToken cancelToken)
        {
            Logger.Debug("Performance", "Beginning Send/Receive.");
            resetSSID();

            // B tables are dropped on the shared SQLite connection before anything else runs, so
            // the sync starts without leftovers from an earlier run.
            MetadataDbService.DropAllBTables(DbConnectionProvider.SqliteConn);
            SeltaVo.Service.Logger.Info("Sync", "Send/Receive started");
            UserLoginId = AuthProvider.UserName;
            DownloadCount = 0;

            var isOrigDocServiceEnabled = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
            
            await HomePageContentTracking.PrepareTracking(true);
            // lastSyncDateTime is stamped before and after the run, so while the sync runs it
            // holds the start time and afterwards the finish time.
            lastSyncDateTime = DateTime.Now;
            await IncrementalSendReceive(cancelToken);
            Logger.Debug("Performance", "Finished Send/Receive.");
            lastSyncDateTime = DateTime.Now;

            var newSetting = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
            if (isOrigDocServiceEnabled != newSetting)
            {
                await DeleteMultiProductKMFolder();
                await HomePageContentTracking.DeleteContentDataFile();
                ServiceLocator.Current.GetInstance<IMediaUpdateTrigger>().RefreshChatHistory();
            }
            else
            {
                await HomePageContentTracking.DoneTracking();
            }

            return true;
        }

        /// <summary>
        /// Returns true on every path, including when it skips because auto sync is disabled, the
        /// system is in maintenance or DISABLEAUTOSEND is set. The send itself is left to
        /// AutoSendIfLockAvailable, whose outcome is not checked here.
        /// </summary>
        public static bool AutoSend()
        {
            if (RealTimeSyncUtils.IsAutoSyncDisabled || CommFunc.IsSystemMaint)
            {
                return true;
            }

            string skipSend = TortenexOptions.getVodOption(TortenexOptions.DISABLEAUTOSEND);
            // The comparison is exact and case-sensitive, so an option value of "True" or " true"
            // does not skip the send.
            if (!string.IsNullOrEmpty(skipSend) && skipSend.Equals("true"))
            {
                // skip auto send if DISABLEAUTOSEND is set
                return true;
            }
            SeltaVo.Service.Logger.Info("Sync", "Send Submitted started");
            UserLoginId = AuthProvider.UserName;

            AutoSendIfLockAvailable();
            return true;
        }

        /// <summary>
        /// Unlike AutoSend, this checks only DISABLEAUTOSEND and not the auto-sync-disabled or
        /// maintenance flags. It returns null when sending is disabled, so callers must handle a
        /// null result.
        /// </summary>
        public static async Task<UploadAndParseShadowAccountResult> SendReceiveShadowAccount(string masterDCRId)
        {
            string skipSend = TortenexOptions.getVodOption(TortenexOptions.DISABLEAUTOSEND);
            if (!string.IsNullOrEmpty(skipSend) && skipSend.Equals("true"))
            {
                // skip auto send if DISABLEAUTOSEND is set
                return null;
            }
            SeltaVo.Service.Logger.Info("Sync", "Send shadow account started");
            UserLoginId = AuthProvider.UserName;
            // ConfigureAwait(false) lets the continuation resume off the captured context, so
            // callers should not touch UI objects from this result path.
            return await PerformSendReceiveShadowAccount(masterDCRId).ConfigureAwait(false);
        }

        /// <summary>
        /// Auto upload is switched off while the manual upload runs. The finally block sets it back
        /// to true, not to its earlier value, even if the session refresh or the upload throws.
        /// Returns false without uploading when RefreshSessionForOnline fails.
        /// </summary>
        public static async Task<bool> SendActivityLogAsync(bool cleanupTextFileOnly = false)
        {
            bool submitted = false;
            try
            {
                ActivityLog.EnableAutoUpload = false;
                submitted = await RefreshSessionForOnline();
                if (submitted)
                {
                    submitted = await ActivityLogSendReceive(cleanupTextFileOnly);
                }
            }
            finally
            {
                ActivityLog.EnableAutoUpload = true;
            }

            return submitted;
        }

        public static void LoadLoginUrl()
        {
            // The loaded flag is set before the read, so it is true even when the file is missing
            // or unreadable.
            logon_url_loaded = true;

            // load login url from profile dir
            try
            {
                // The URL is the trimmed first line of logonurl.txt, with the trimmed second line
                // appended if there is one; for lines "abc" and " def " the result is "abcdef".
                // Any further lines are ignored, and an empty file leaves logon_url unchanged.
                string logInFileName = Path.Combine(CommonFolderPathProvider.VodFolder, "logonurl.txt");
                if (File.Exists(logInFileName))
                {
                    IList<string> lines = File.ReadAllLines(logInFileName);
                    if (lines != null && lines.Count > 0)
                    {
                        string line = lines[0].Trim();
                        logon_url = line;

                        if (lines.Count > 1)
                        {
                            line = lines[1].Trim();
                            logon_url += line;
                        }
                    }
                }
                else
                {
                    logon_url = null;
                }
            }
            catch (Exception)
            {
                // Any read failure leaves logon_url null, the same as a missing file.
                logon_url = null;
            }
        }

        public static bool AppxLaunchedByProtocol { get; set; }
        // this property is used to skip media content check in case we are triggering this event already
        public static bool SkipMediaContentCheck
        {
            get { return _skipMediaContentCheck; }
            set { _skipMediaContentCheck = value; }
        }

        /// <summary>
        /// this url is used for check network status
        /// </summary>
        public static string getNetworkGeolocationDataCountriesUrl(String urlbase)
        {
            return String.Format("{0}/api/v1/network/geolocationCountries", urlbase);
        }

        /// <summary>
        /// Returns an empty string instead of null while no online version has been stored.
        /// </summary>
        public static string getCRMOnlineVerion
        {
            get
            {
                return _crmOnlineVersion != null ? _crmOnlineVersion : string.Empty;
            }
        }

        private static string GetCrmVersionKey()
        {
            return "WinCRMVersion";
        }

        /// <summary>
        /// Returns false when no local org folder is found, so a first login never counts as a
        /// change. With OrgType "Sandbox" and only a Production folder for the user, it returns
        /// true.
        /// </summary>
        static bool HasOrgTypeChanged()
        {
            // If we don't have any Local OrgType then the Organization Type hasn't change
            if (string.IsNullOrEmpty(LocalOrgType()))
            {
                return false;
            }

            //Otherwise, Comparing local org type with current org type in folder structure
            return OrgType != LocalOrgType();
        }

        // Returns the stored sandox/production If we can't find either directory return string.empty
        static string LocalOrgType()
        {
            string username = AuthProvider.UserName;
            if (string.IsNullOrEmpty(username))
            {
                return string.Empty;
            }

            // Production is checked first, so if both folders exist for the user the result is
            // "Production".
            if (Directory.Exists(Path.Combine(CommonFolderPathProvider.VodFolder, "Production", username)))
            {
                return "Production";
            }

            if (Directory.Exists(Path.Combine(CommonFolderPathProvider.VodFolder, "Sandbox", username)))
            {
                return "Sandbox";
            }

            return string.Empty;
        }

        /// <summary>
        /// A session counts as valid as soon as SessionId is non-empty; its content is not checked.
        /// </summary>
        public static bool IsSessionValid => !string.IsNullOrEmpty(SessionId);
        public static bool IsOffline => SessionId.Contains("Offline");

        /// <summary>
        /// Requests the user__sys record for UserId, restricted to two fields and without label
        /// translations, and collects user_type__v and country_code__v from each object in the data
        /// array. If several objects come back, later values overwrite earlier ones. Either value
        /// stays null when the response is null, data is missing, empty or not an array, or the
        /// field is absent. Parse and HTTP exceptions reach the caller.
        /// </summary>
        public static async Task<(string UserType, string CountryCode)> GetUserMetricsValuesAsync()
        {
            var userId = CommFunc.UserId;
            var crmServer = CommFunc.GetRestAPIUrlBase();

            string url = string.Format("{0}/api/v1/base/data/{1}?ids={2}{3}{4}",
                       crmServer,
                       "user__sys",
                       userId,
                       "&fields=user_type__v,country_code__v",
                       "&noLabelTranslations=true"
                       );
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            StringBuilder x = new StringBuilder();
            // %40 is turned back into @ before encoding, and the Basic header value is the Base64
            // of the UTF-8 text "login:" followed by a fixed password part.
            x.Append(CommFunc.UserLoginId.Replace("%40", "@")).Append(":pwDoesntMatter");
            string x64 = Convert.ToBase64String(new UTF8Encoding().GetBytes(x.ToString()));
            var auth = ServiceLocator.Current.GetInstance<IAuthProvider>();
            request.Headers.Add("X-Vault-Session", auth.SessionId);
            request.Headers.Add("X-Vault-Endpoint", auth.Vault?.XVaultEndPoint);
            request.Headers.Add("capabilityLevel", "3");
            request.Headers.Add("Authorization", ("Basic " + x64));
            string userType = null;
            string countryCode = null;
            // The shared HttpClientInstanceAuto client sends the request, and the using block
            // disposes the response once the body has been read.
            using (var response = await SeltaVo.Service.HttpClientInstanceAuto.Instance.SendAsync(request))
            {
                if (response != null)
                {
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                    {
                        string responseText = await sr.ReadToEndAsync();
                        JToken dataToken = JObject.Parse(responseText)["data"];

                        if (dataToken != null && dataToken.HasValues && dataToken is JArray)
                        {
                            var objArray = (dataToken as JArray).Children<JObject>();

                            foreach (var jsonObject in objArray)
                            {
                                foreach (var prop in jsonObject.Properties())
                                {
                                    if (prop.Name == "user_type__v")
                                    {
                                        userType = (string)prop.Value;
                                    }
                                    else if (prop.Name == "country_code__v")
                                    {
                                        countryCode = (string)prop.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return (userType, countryCode);
        }

        /// <summary>
        /// Applies the first matching rewrite from go_online_url_redirect__v, a comma-separated
        /// list of from;to pairs. For the setting "old;new" and a URL containing "old", every "old"
        /// in the URL becomes "new" and later pairs are not tried. Pairs with fewer than two parts
        /// or an empty from part are skipped, and a null URL is returned as it is.
        /// </summary>
        internal static string GetSfdcUrl()
        {
            // if there's any url redirection
            var sfdcUrl = TortenexSyncCommonProvider?.Settings?.SfdcUrl;
            var idpRedirectUrls = TortenexSettings.GetTextWithDefault("go_online_url_redirect__v", string.Empty, "tortenex_settings__v");
            if (!string.IsNullOrEmpty(idpRedirectUrls))
            {
                foreach (var pair in idpRedirectUrls.Split(','))
                {
                    var data = pair.Split(';');
                    if(data.Length > 1 && !string.IsNullOrEmpty(data[0]) && sfdcUrl != null && sfdcUrl.Contains(data[0]))
                    {
                        sfdcUrl = sfdcUrl.Replace(data[0], data[1]);
                        break;
                    }
                }
            }
            return sfdcUrl;
        }

        public static async Task IncrementalSendReceive(CancellationToken cancellationToken)
        {
            long freeListCount = DatabaseFunc.getFreeListCount();
            // Each run gets a syncId of "SYNCID" plus a new GUID, and the error and warning lists
            // are cleared before the start is logged together with the free-list count.
            syncId = "SYNCID" + System.Guid.NewGuid().ToString();
            //reset sync error
            syncErrors.Clear();
            syncWarnings.Clear();
            ActivityLog.updateActionLog("Sync", "", "Beginning Send / Receive", syncId, freeListCount.ToString(), "", "", "", ActivityLog.logid.SYNC_START);
            
            // The screen stays locked for the whole sync. If PerformIncrementalSendReceive throws,
            // the screen is still unlocked.
            DisplayLocker.LockScreen();
            try
            {
            
                await PerformIncrementalSendReceive(cancellationToken);
            
            }
            finally
            {
                DisplayLocker.UnlockScreen();
            }

            // The log level is reapplied from options only when restart is false.
            if (!restart)
            {
                Logger.Instance.Level = TortenexOptions.getLogLevel();
            }
            // moving cleanup transactions to background thread to allow faster logout when sync is complete
            // Clearing transactions also dropping all temporary tables, which was done synchronously before logout
            var clearTransactionService = ServiceLocator.Current.GetInstance<IClearTransactionService>();
            // Cleanup runs on a thread-pool thread but is still awaited, so this method completes
            // only after the old transactions are cleared.
            await Task.Run(() => clearTransactionService.ClearOldTransactions());
        }

        /// <summary>
        /// Does nothing when there is no main window, and a null _syncProgressStatus leaves the
        /// view unchanged. Otherwise it copies the status onto the sync window on the UI thread.
        /// Status text is copied only when non-empty, so the previous text stays otherwise, and
        /// detail text is cleared when blank. It then reports InProgress with the resulting texts
        /// to AutoSyncStatusManager.
        /// </summary>
        public static void UpdateProgressUI(bool refreshCaption = false)
        {
            if (SeltaVo.App.Window == null)
                return;
            SeltaVo.Utils.ThreadingUtil.RunOnUI(() =>
            {
                if (_syncProgressStatus != null)
                {
                    if (!string.IsNullOrEmpty(_syncProgressStatus.Progress))
                    {
                        _syncProgress.StatusText = _syncProgressStatus.Progress;
                    }

                    if (_syncProgressStatus.Error)
                    {
                        // The error flag is set on every update, but the caption changes only when
                        // refreshCaption is true.
                        _syncProgress.Error = true;

                        // Update caption only when refreshCaption is true,
                        // because new error won't shown until clicking on caption text
                        if (refreshCaption)
                        {
                            _syncProgress.CaptionText = ServiceLocator.Current.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.SYNC_ERROR);
                        }
                    }
                    else
                    {
                        _syncProgress.Error = false;
                    }

                    _syncProgress.IsAuthError = _syncProgressStatus.IsAuthError;

                    // The progress bar is collapsed rather than hidden, so it takes up no layout
                    // space while ShowProgressBar is false.
                    if (_syncProgressStatus.ShowProgressBar)
                    {
                        _syncProgress.SyncProgressBarVisibility = Visibility.Visible;
                    }
                    else
                    {
                        _syncProgress.SyncProgressBarVisibility = Visibility.Collapsed;
                    }

                    if (!string.IsNullOrWhiteSpace(_syncProgressStatus.DetailStatus))
                    {
                        _syncProgress.DetailStatusText = _syncProgressStatus.DetailStatus;
                    }
                    else
                    {
                        _syncProgress.DetailStatusText = "";
                    }

                    AutoSyncStatusManager.Instance.UpdateStatus(AutoSyncStatus.InProgress, _syncProgress.StatusText, _syncProgress.DetailStatusText);
                }
             });
        }
        /// <summary>
        /// Delegates to _syncProgressStatus without the null check that UpdateProgressUI makes, so
        /// the status object must already exist when this is called.
        /// </summary>
        public static void ResetSyncProgress(bool resetError)
        {
            _syncProgressStatus.ResetSyncProgress(resetError);
        }
    }
}
