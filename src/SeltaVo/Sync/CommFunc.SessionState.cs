/*
 * Keeps the session, authentication and sync state that the static sync class shares across its
 * partial files, and adds a small account sync plus two REST lookups that rely on that state.
 * RefreshSessionForOnline runs under authLock. It asks the auth service to authenticate and then
 * copies the sync provider's settings into the session properties. AuthenticateIfNecessary calls
 * it only when the session id is empty or the session has timed out. GetLicense and
 * GetWhitelistUserCountryData authenticate first, then build requests with
 * ConstructRESTAPIRequestFromURL, which attaches the current session headers. They return an error
 * or cancel state instead of throwing. MiniSync re-authenticates, runs the metadata exchange,
 * stops if any shape-changed object already has a DescribeObject row, then downloads the requested
 * accounts and rewrites the first account's territories while holding the data-merge events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Storage;
using CommonServiceLocator;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Network;
using SeltaVo.ViewModel.Survey;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core.Settings;
using Metadata;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using ReactiveUI;
using SQLite;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using MelneDor.Common.Wrappers;
using MelneDor.Common.Applications.Interfaces.Core;
using System.Text.Json;
using MessageManager = SeltaVo.Settings.MessageManager;
using Timer = System.Timers.Timer;

namespace SeltaVo.Sync;

public static partial class CommFunc
{
    /// <summary>
    /// The synchronous lock prevents the possibility of duplicate syncs
    /// </summary>
    private static readonly AsyncLock _syncLock = new AsyncLock();

    /// <summary>
    /// Serializes RefreshSessionForOnline. It is separate from _syncLock, so GetLicense, which
    /// holds _syncLock, can still authenticate inside its own critical section.
    /// </summary>
    private static readonly AsyncLock authLock = new AsyncLock();
    static private string user_login_id = string.Empty;
    static private string logon_url = string.Empty;
    static private bool logon_url_loaded = false;
    /// <summary>
    /// Generated once, when the class is first initialized, so it stays the same for the whole
    /// process.
    /// </summary>
    static private string ssid = Guid.NewGuid().ToString();
    /// <summary>
    /// MiniSync clears this list at the start of each run, so entries describe only the latest mini
    /// sync.
    /// </summary>
    internal static List<string> syncErrors = new List<string>();
    static string ver = string.Empty;
    static bool restart = false;
    private static bool isOverAccountLimit = false;
    private static bool forced = false;
    static private string syncId = string.Empty;
    static internal List<string> syncWarnings = new List<string>();
    static bool enteringAutoSync = false;
    /// <summary>
    /// Null until a sync runs. MiniSync replaces it with a fresh instance on each call.
    /// </summary>
    internal static SyncStats syncStats = null;
    internal static SyncStats nitroSyncStats = null;
    public static ISecureString UserPassword { get; set; } = new TortenexSecureString();

    private static bool _isSyncing = false;
    private static List<string> _shapeChangedObjects = new List<string>();

    public static HashSet<string> _idSyncObjects = new HashSet<string>();

    public static int RETRYCOUNT = 5;

    private static List<KeyMessageTemplate> mediaToSync = new List<KeyMessageTemplate>();
    private static decimal completedMediaBytes = 0, totalMediaSize = 0, cdnMediaSize = 0;

    /// <summary>
    /// Starts signaled. MiniSync resets it just before writing account territories and sets it
    /// again in a finally block, so code waiting on it blocks only during that write, even if the
    /// write throws.
    /// </summary>
    private static ManualResetEvent _dataMergeResetEvent = new ManualResetEvent(true);
    /// <summary>
    /// Starts signaled. MiniSync waits on it before taking the merge event, so while another party
    /// holds it reset, the territory write cannot begin.
    /// </summary>
    private static ManualResetEvent _dataMergeAvailResetEvent = new ManualResetEvent(true);

    private static readonly SyncProgressStatus _syncProgressStatus = new SyncProgressStatus();
    
#pragma warning disable CA1822
    public static DateTime lastSyncDateTime = DateTime.Now;
#pragma warning restore CA1822

    /// <summary>
    /// When true, MiniSync takes its failure path even if authentication succeeded.
    /// </summary>
    private static bool isMissingWMVer = false;

    /// <summary>
    /// Set by SetAuthError and cleared by ClearAuthError or ResetSessionId. On an authentication
    /// failure, MiniSync copies it into the progress status so the UI can tell an auth error from a
    /// connection error.
    /// </summary>
    private static bool authError = false;

    private static bool _skipMediaContentCheck = false;

    /// <summary>
    /// Refreshes only the accounts listed under the "account__v" key. Other keys in the dictionary
    /// are ignored. The result is true only when that account download succeeds.
    /// </summary>
    public static async Task<bool> MiniSync(Dictionary<string, List<string>> sObjsToRefresh)
    {
        var syncSuccess = false;
        UserLoginId = AuthProvider.UserName!;
        // A new id is created for each mini sync, and every activity-log entry from this run is
        // tagged with it.
        syncId = "SYNCID" + Guid.NewGuid().ToString();

        syncErrors.Clear();
        syncWarnings.Clear();
        DownloadCount = 0;

        ActivityLog.updateActionLog("Sync", "", $"Begin Mini Sync",
            syncId, "", "", "", "", ActivityLog.logid.CS474);

        syncStats = new SyncStats();
        _syncProgressStatus.ResetSyncProgress(true);
        syncStats.SyncType = "mini_sync__v";
        UpdateProgressUI();

        var sw = new Stopwatch();
        sw.Start();
        // Calls the refresh directly instead of AuthenticateIfNecessary, so the session-timeout
        // check is bypassed and authentication runs on every mini sync.
        var authSuccessful = await RefreshSessionForOnline();
        sw.Stop();
        Logger.Debug("session id", SessionId);

        string? authErrorMessage = null;
        var conn = DbConnectionProvider.SqliteConn;

        // On this path the progress status shows the stored connection error message, and the
        // method returns false without contacting the metadata endpoint.
        if (!authSuccessful || isMissingWMVer)
        {
            syncStats.Stop();
            _syncProgressStatus.Progress = connectionErrorMsg!;
            _syncProgressStatus.Status = MessageManager.getMessageCatalogWithDefault(conn,
                MessageCatalogConstants.MSG_COMMON_ERROR,
                MessageCatalogConstants.MSG_CAT_COMMON,
                "Error");
            _syncProgressStatus.Error = true;
            _syncProgressStatus.IsAuthError = authError;

            ActivityLog.updateActionLog("SyncError", "",
                $"SyncErrorDuration = {syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat)} seconds.",
                "mini sync", syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat),
                authErrorMessage, syncId, "", ActivityLog.logid.CS423);
            
            return false;
        }

        //nulls media processed so on each sync - media is scanned to see if any needs to be downloaded
        syncStats.MediaProcessed = false;
        // Both flags are reset so that results from an earlier sync cannot be read as this run's
        // results.
        syncStats.UploadSuccessful = false;
        syncStats.DownloadSuccessful = false;
        
        ParseUtils.ClearSyncedObjectHistory();

        var msg = MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_TABLET_UPDATING_CONFIG, MessageCatalogConstants.MSG_CAT_TABLET, "Updating Configuration...");
        _syncProgressStatus.Progress = msg;

        UpdateProgressUI();

        sw.Restart();
        // If the metadata exchange fails, the method returns at once, and neither the timing log
        // nor the failure log below is written.
        var metadataSendReceiveSuccess = await MetadataSendReceive(conn, SessionId);
        sw.Stop();

        if (!metadataSendReceiveSuccess)
        {
            return false;
        }

        // Single quotes in object names are doubled before the names are joined into the IN list,
        // so a name such as o'x becomes o''x inside the SQL text.
        if (ShapeChangedObjects.Count > 0)
        {
            var queryString = StringUtils.ToCommaSeperated(ShapeChangedObjects.Select(o => o.Replace("'", "''")));
            var cmd = new SQLiteCommand(conn);

            try
            {
                cmd.CommandText = "Select * from DescribeObject where ObjectName in " + queryString;

                using (var rs = cmd.ExecuteReader(false))
                {
                    // One matching row is enough: the first row read logs the error and aborts the
                    // mini sync with false.
                    while (rs.Read())
                    {
                        ActivityLog.updateActionLog("SyncError",
                            sObjsToRefresh.Keys.FirstOrDefault(),
                            "at least one object has one shape changed, don't continue",
                            ActivityLog.logid.CS423);
                        return false;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure while querying DescribeObject also aborts the mini sync with false.
                return false;
            }
        }

        if (sObjsToRefresh.ContainsKey("account__v") && sObjsToRefresh["account__v"] != null)
        {
            var accountIds = sObjsToRefresh["account__v"];
            if (accountIds.Count > 0)
            {
                // AccountsReceive gets every listed id, but territories are rewritten only for the
                // first one. With ids [A, B], both accounts download, but only A's territory
                // string is updated.
                var accountId = accountIds[0];
                ReportMessage(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DOWNLOADING_ACCOUNT,
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    "Downloading Account..."), false);
                sw.Restart();
                // syncSuccess starts false. So when "account__v" is missing, null or empty, the
                // method reports failure even though nothing was attempted.
                syncSuccess = await AccountsReceive(conn, CancellationToken.None, accountIds, true);
                sw.Stop();
                if (syncSuccess)
                {
                    var terrs = SeltaVo.Repository.RepoTerritory.getAccountTerritories(accountId);
                    if (terrs.Count > 0)
                    {
                        // The territories are joined without quotes into one comma-separated
                        // string, which is stored as the account's territory value. An empty
                        // result skips the write.
                        var terrsStr = StringUtils.ToCommaSeperatedNoQuote(terrs);
                        if (!string.IsNullOrEmpty(terrsStr))
                        {
                            try
                            {
                                // The order matters. First wait until merging is allowed, then
                                // mark a merge as in progress, then write. The finally block
                                // releases the merge event even when the update throws.
                                DataMergeAvailResetEvent.WaitOne();
                                DataMergeResetEvent.Reset();
                                DatabaseFunc.updateAccountTerritories(new Dictionary<string, string>
                                {
                                    [accountId] = terrsStr
                                });
                            }
                            finally
                            {
                                DataMergeResetEvent.Set();
                            }
                        }
                    }
                }
            }
        }

        // Stopped before logging, so TotalSeconds covers the whole run, authentication included.
        syncStats.Stop();

        if (syncSuccess)
        {
            ActivityLog.updateActionLog("SyncTime", "",
                $"SyncTime = {syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat)} seconds.",
                "mini Sync",
                syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), syncId, "", "");

            ActivityLog.updateActionLog("Sync", "",
                "mini sync complete", syncId, "", "", "", "");
        }
        else
        {
            ActivityLog.updateActionLog("SyncError", "",
                $"SyncErrorDuration = {syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat)} seconds.",
                "mini Sync", syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), "", syncId, "",
                ActivityLog.logid.CS306);

            ActivityLog.updateActionLog("Sync", "account__v", "Mini sync failed for Account",
                syncId, "", "", "", "");
        }

        return syncSuccess;
    }

    /// <summary>
    /// Holds _syncLock for the whole request, so a license lookup never overlaps other work that
    /// takes the same lock. Cancellation before or after the send, or a TaskCanceledException,
    /// gives the cancel state. An auth failure, a non-success status, a missing entity or any other
    /// exception gives the error state.
    /// </summary>
    public static async Task<NetworkUpdateLicenseState> GetLicense(string licenseEntityId, CancellationToken cancellationToken)
    {
        using (await _syncLock.LockAsync())
        {
            if (!await AuthenticateIfNecessary())
            {
                if (ConnectionErrorMsg != null)
                    ActivityLog.updateActionLog("Network", "AuthFailed",
                        ConnectionErrorMsg, syncId, "", "", "", "");
                return NetworkUpdateLicenseState.CreateErrorState();
            }

            // Checked after authentication, so a cancelled call still pays for any needed
            // re-authentication but sends no request.
            if (cancellationToken.IsCancellationRequested) return NetworkUpdateLicenseState.CreateCancelState();

            var url = SfdcUrl;
            // The URL has the form {SfdcUrl}/api/v1/network/license/{licenseEntityId}. The id is
            // inserted as given, without escaping.
            var licenseEntityUri = string.Format("{0}/api/v1/network/license/{1}", url, licenseEntityId);

            var httpClient = HttpClientInstanceAuth.Instance;
            var httpRequestMessage = ConstructRESTAPIRequestFromURL(HttpMethod.Get, licenseEntityUri);
            try
            {
                using (var response = await httpClient.SendAsync(httpRequestMessage, cancellationToken))
                {
                    if (cancellationToken.IsCancellationRequested) return NetworkUpdateLicenseState.CreateCancelState();
                    if (response != null)
                    {
                        using (var dataStream = await response.Content.ReadAsStreamAsync())
                        using (var dataReader = new StreamReader(dataStream, Encoding.UTF8))
                        {
                            var responseFromServer = await dataReader.ReadToEndAsync();
                            var status = response.StatusCode;
                            if (response.IsSuccessStatusCode)
                            {
                                // Only the first child of the response's "data" token is used. If
                                // "data" is absent, Children() is called on null, and the general
                                // catch below turns that into the error state.
                                var licenseEntity = JObject.Parse(responseFromServer)["data"].Children().FirstOrDefault();
                                if (licenseEntity == null) return NetworkUpdateLicenseState.CreateErrorState();
                                return JsonConvert.DeserializeObject<NetworkUpdateLicenseState>(licenseEntity.ToString());
                            }                                
                        }
                    }
                }
            }
            catch (TaskCanceledException tce)
            {
                ActivityLog.updateActionLog("SyncError",
                    "RequestCanceled",
                    tce.Message, syncId,
                    "", "", "", "");
                return NetworkUpdateLicenseState.CreateCancelState();
            }
            catch (Exception exc)
            {
                var innerException = exc.InnerException == null
                    ? String.Empty
                    : string.Format("InnerExceptionMessage: {0}", exc.InnerException.Message);
                ActivityLog.updateActionLog("SyncError",
                    "Communication error during Network search",
                    exc.Message, syncId,
                    innerException, "", "", "");
                return NetworkUpdateLicenseState.CreateErrorState();
            }
            finally
            {
                // The request message is disposed on every path, including the early returns
                // inside the try block.
                httpRequestMessage?.Dispose();
            }
            
            // Reached when the response is null or its status code is not a success.
            return NetworkUpdateLicenseState.CreateErrorState();
        }
    }
        
    /// <summary>
    /// Unlike GetLicense, this takes no lock and no cancellation token. It returns the deserialized
    /// body on success and the error state on any other outcome.
    /// </summary>
    public static async Task<WhitelistUserCountryData> GetWhitelistUserCountryData()
    {
        if (!await AuthenticateIfNecessary())
        {
            if (ConnectionErrorMsg != null)
                ActivityLog.updateActionLog("Network", "AuthFailed",
                    ConnectionErrorMsg, syncId, "", "", "", "");
            return WhitelistUserCountryData.CreateErrorState();
        }

        // The endpoint is derived from the current SfdcUrl, so it depends on a successful session
        // refresh having set that value.
        var url = getNetworkGeolocationDataCountriesUrl(SfdcUrl);

        var httpClient = HttpClientInstanceAuth.Instance;
        var httpRequestMessage = ConstructRESTAPIRequestFromURL(HttpMethod.Get, url);
        try
        {
            using (var response = await httpClient.SendAsync(httpRequestMessage))
            {
                if (response != null)
                {
                    using (var dataStream = await response.Content.ReadAsStreamAsync())
                    using (var dataReader = new StreamReader(dataStream, Encoding.UTF8))
                    {
                        var responseFromServer = await dataReader.ReadToEndAsync();
                        var status = response.StatusCode;
                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert.DeserializeObject<WhitelistUserCountryData>(responseFromServer);
                        }
                    }
                }
            }
        }
        catch (Exception exc)
        {
            var innerException = exc.InnerException == null
                ? String.Empty
                : $"InnerExceptionMessage: {exc.InnerException.Message}";
            ActivityLog.updateActionLog("SyncError",
                "Communication error during getting whitelist user country",
                exc.Message, syncId,
                innerException, "", "", "");
            return WhitelistUserCountryData.CreateErrorState();
        }
        finally
        {
            httpRequestMessage?.Dispose();
        }
            
        return WhitelistUserCountryData.CreateErrorState();
    }

    public static bool IsInternet()
    {
        return NetworkWrapper.InternetGetConnectedState();
    }

    /// <summary>
    /// Re-authenticates only when there is no session id or the session has timed out. Otherwise it
    /// reports success without any network call.
    /// </summary>
    internal static async Task<bool> AuthenticateIfNecessary()
    {
        if (String.IsNullOrEmpty(SessionId) || sessionHasTimedOut())
        {
            ActivityLog.updateActionLog("Sync", "",
                "Begin authentication", syncId, "", "", "", "");
            return await RefreshSessionForOnline();
        }

        return true;
    }

    /// <summary>
    /// With no recorded authentication time, or with a session lifetime that is missing or -1, the
    /// session is always treated as expired, so every check re-authenticates.
    /// </summary>
    internal static bool sessionHasTimedOut()
    {
        if (lastAuthdate == null)
        {
            return true;
        }

        var sessionSeconds = MetadataProvider.GetUserInfo()?.sessionsSecondsValid;
        if (!sessionSeconds.HasValue || sessionSeconds == -1)
        {
            return true;
        }
        
        // Ten seconds are subtracted from the elapsed time. With a lifetime of 3600, an elapsed
        // 3605 s gives 3595, which is not expired, while an elapsed 3611 s gives 3601 and is
        // expired.
        var diff = DateTime.Now.Subtract((DateTime)lastAuthdate).TotalSeconds - 10;
        return diff > sessionSeconds;
    }

    /// <summary>
    /// Returns the server host-and-version value from the common provider settings as it is stored.
    /// </summary>
    public static string GetRestAPIUrlBase()
    {
        var vanityUrl = ServiceLocator.Current.GetInstance<ITortenexCommonProvider>()
            .Settings.TortenexServerHostAndVersion;
        return vanityUrl;
    }

    /// <summary>
    /// Builds a request that carries the current session and endpoint headers from IAuthProvider
    /// plus Basic credentials. As a side effect, it refreshes UserLoginId from the auth provider,
    /// or sets it to an empty string when the user name is null.
    /// </summary>
    public static HttpRequestMessage ConstructRESTAPIRequestFromURL(HttpMethod method, String url)
    {
        var request = new HttpRequestMessage(method, url);

        var encoder = new StringBuilder();
        UserLoginId = AuthProvider.UserName ?? "";
        // URL-encoded at signs are restored before encoding, so "a%40b" becomes "a@b". A fixed
        // literal after the colon fills the password half of the Basic pair.
        encoder.Append(UserLoginId.Replace("%40", "@")).Append(":pwDoesntMatter");

        var encoded = System.Convert.ToBase64String(new UTF8Encoding().GetBytes(encoder.ToString()));

        var cAuthp = ServiceLocator.Current.GetInstance<IAuthProvider>();
        request.Headers.Add("X-Vault-Session", cAuthp.SessionId);
        request.Headers.Add("X-Vault-Endpoint", cAuthp.Vault?.XVaultEndPoint);
        request.Headers.Add("capabilityLevel", "3");
        request.Headers.Add("Authorization", "Basic " + encoded);

        return request;
    }

    /// <summary>
    /// Adds a UTF-8 JSON body only when jsonObject is non-empty. With null or an empty string, the
    /// request goes out with no content.
    /// </summary>
    public static HttpRequestMessage ConstructRESTAPIJSONRequestFromURL(HttpMethod method, String url, String jsonObject)
    {
        var request = ConstructRESTAPIRequestFromURL(method, url);

        if (!string.IsNullOrEmpty(jsonObject))
        {
            request.Content = new StringContent(jsonObject, System.Text.Encoding.UTF8, "application/json");
        }

        return request;
    }

    /// <summary>
    /// After this reset, SessionId is empty, so the next AuthenticateIfNecessary call always
    /// re-authenticates.
    /// </summary>
    internal static void ResetSessionId()
    {
        SessionId = string.Empty;
        connectionErrorMsg = string.Empty;
        authError = false;
#pragma warning disable CA1065
        SfdcSessionId = string.Empty;
#pragma warning restore CA1065
        SfdcUrl = string.Empty;
    }

    internal static void SetAuthError()
    {
        authError = true;
    }

    internal static void ClearAuthError()
    {
        authError = false;
    }

    internal static void SetConnectionErrorMessage(string message)
    {
        connectionErrorMsg = message;
    }

    /// <summary>
    /// The local session fields are cleared first, and only then is the auth service asked to clear
    /// its own session.
    /// </summary>
    public static async Task ClearSession()
    {
        ResetSessionId();
        await _authService.ClearSession();
    }

    /// <summary>
    /// Resolves the auth service lazily on first use. The provider's settings are copied whenever
    /// they are available, even when authentication reported failure, so the session fields can be
    /// refreshed on a failed attempt.
    /// </summary>
    public static async Task<bool> RefreshSessionForOnline()
    {
        using (await authLock.LockAsync())
        {
            if (_authService == null)
            {
                _authService = ServiceLocator.Current.GetInstance<IAuthService>();
            }

            var isSessionOk = await _authService.EnsureAuthenticated(true);
            if (isSessionOk)
            {
                await _authService.RefreshSyncTortenexCommon();
            }

            if (TortenexSyncCommonProvider?.AreSettingsAvailable == true)
            {
                SessionId = TortenexSyncCommonProvider?.Settings?.Url;
                SfdcSessionId = TortenexSyncCommonProvider?.Settings?.SfdcSessionId;
                SfdcEndPoint = TortenexSyncCommonProvider?.Settings?.SfdcEndPoint;
                // An org type of "1" maps to "Sandbox", and every other value, including null,
                // maps to "Production".
                OrgType = string.Equals(TortenexSyncCommonProvider.Settings.OrgType, "1") ? "Sandbox" : "Production";
                OrgId = TortenexSyncCommonProvider.Settings.OrgId;
                UserId = TortenexSyncCommonProvider.Settings.UserId;
                ContentServer = TortenexSyncCommonProvider?.Settings?.ContentSrvUrl;
                McServer = TortenexSyncCommonProvider?.Settings?.McServerUrl;
                McContext = TortenexSyncCommonProvider?.Settings?.McContextRoot;
                IsSystemMaint = TortenexSyncCommonProvider?.Settings?.IsSystemMaintenance == true;
                MicrosoftAuthServerURL = TortenexSyncCommonProvider?.Settings?.MicrosoftAuthServerUrl;
                // SfdcUrl is recomputed last, after all the settings it may depend on have been
                // copied.
                SfdcUrl = GetSfdcUrl();
            }

            // When the org type changes, the whole local folder for this user under the current
            // org type is deleted recursively, along with all its contents.
            if (HasOrgTypeChanged())
            {
                // when org type changes delete entire vodfolder/usefriendlyenvname/user (entire folder)
                var userFolder = Path.Combine(CommonFolderPathProvider.VodFolder, LocalOrgType(), AuthProvider.UserName!);

                if (Directory.Exists(userFolder))
                {
                    Directory.Delete(userFolder, true);
                }
            }

            // The result reflects only the auth service's answer. Copying settings or deleting the
            // folder does not change it.
            return isSessionOk;
        }
    }

    /// <summary>
    /// Resolves the sync-config service on every call and leaves clearing the sync errors entirely
    /// to that service.
    /// </summary>
    private static async Task ProcessClearSyncErrorSetting()
    {
        var syncConfigService = ServiceLocator.Current.GetInstance<ISyncConfigService>();
        await syncConfigService.ProcessClearSyncError();
    }
}
