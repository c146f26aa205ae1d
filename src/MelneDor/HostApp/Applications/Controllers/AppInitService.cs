/*
 * Drives the desktop host from process start to the first visible screen, and routes later launch
 * requests into a meeting, a call or the media library. Initialize checks the OS and launch
 * arguments, wires error and network events, and shows the login window. ExecuteMainFlow then runs
 * ProcessSession to validate a launch request and settle any call or meeting already in progress,
 * and starts the matching flow, installing the WebView2 runtime first when needed. Vault and
 * Microsoft sign-in observables, subscribed in the constructor, separately bring up the main page,
 * sync, update checks and the Microsoft 365 sign-in. Most collaborators come from the service
 * locator on demand, and one semaphore serializes session handling.
 */
using ClmPlayer.Browser;
using CommonServiceLocator;
using Microsoft.UI.Xaml.Controls;
using Prism.Events;
using ReactiveUI;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.CustomAppActions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Threading;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.Services.Core.Settings;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.Views.Features;
using MelneDor.Common;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Parameters;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Models.Events;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using MelneDor.HostApp.Applications.Views.Flyouts;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace MelneDor.HostApp.Applications.Controllers
{
    /// <summary>
    /// Owns the startup and session-routing logic. It holds three Rx subscriptions and disposes the
    /// meeting service, so it is meant to live for the whole app session.
    /// </summary>
    public class AppInitService : IAppInitService, IDisposable
    {
        private static readonly string _uniqueLockerId = Guid.NewGuid().ToString();

        /// <summary>
        /// Latches after the first unhandled dispatcher exception, so the screen-share close and
        /// bring-to-front run only once per process; it is never reset.
        /// </summary>
        private bool _onDispatcherUnhandledExceptionMessageHasBeenShown = false;
        private const string AutoUpgradeNotAvailable = "AutoUpgradeIsNotAvailable";

        private readonly ILogWrapper _logger;
        private readonly IEngageService _engageService;
        private readonly ILocalizationService _localizationService;
        private readonly IClmPlayerService _clmPlayerSerivce;
        private readonly ICrmWindowProvider _windowProvider;
        private readonly ILogInVM _logInVM;
        private readonly IAppStateProvider _appStateProvider;
        private readonly IUpdateService _updateService;
        private readonly ISingleInstanceApp _singleInstanceApp;
        private readonly IAuthProvider _vaultAuthProvider;
        private readonly IMSAuthProvider _msAuthProvider;
        /// <summary>
        /// Subscription to vault authentication changes, disposed in Dispose.
        /// </summary>
        private readonly IDisposable _onVaultAuthenticatedSubscription;
        /// <summary>
        /// Subscription to the merged Microsoft sign-in streams.
        /// </summary>
        private readonly IDisposable _onMSAuthenticatedSubscription;

        /// <summary>
        /// Resolved from the service locator on first access and cached in the backing field below;
        /// the other lazy properties in this class follow the same pattern.
        /// </summary>
        private IHpcrService HpcrService => _hpcrService ??= ServiceLocator.Current.GetInstance<IHpcrService>();
        private ITrayMenuVM _TrayMenuVM;
        private bool _HasCallAppBeenStarted;

        private IHpcrService _hpcrService;
        private IWindowService _windowService;
        private ICallReportService _callReportService;
        private IDataBaseService _dataBaseService;
        private IBrowserInstallerService _browserInstallerService;
        private SessionContextProvider _sessionContextProvider;
        private IDialogService _dialogService;
        private IFileSystemService _fileSystemService;
        private IAppArgumentService _appArgumentService;
        private IWindowService WindowService => _windowService ??= ServiceLocator.Current.GetInstance<IWindowService>();
        private ICallReportService CallReportService => _callReportService ??= ServiceLocator.Current.GetInstance<ICallReportService>();
        private IDataBaseService DataBaseService => _dataBaseService ??= ServiceLocator.Current.GetInstance<IDataBaseService>();
        private IBrowserInstallerService BrowserInstallerService => _browserInstallerService ??= ServiceLocator.Current.GetInstance<IBrowserInstallerService>();
        private SessionContextProvider SessionContextProvider => _sessionContextProvider ??= ServiceLocator.Current.GetInstance<SessionContextProvider>();
        public IDialogService DialogService => _dialogService ??= ServiceLocator.Current.GetInstance<IDialogService>();
        public IFileSystemService FileSystemService => _fileSystemService ??= ServiceLocator.Current.GetInstance<IFileSystemService>();
        public IAppArgumentService AppArgumentService => _appArgumentService ??= ServiceLocator.Current.GetInstance<IAppArgumentService>();

        /// <summary>
        /// A one-slot gate that serializes ProcessSession and the main-flow body of
        /// ExecuteMainFlow. SemaphoreSlim is not reentrant, so no code path may hold it and then
        /// call into the other section.
        /// </summary>
        private SemaphoreSlim _sessionSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Every injected dependency except msAuthProvider is null-checked; the vault auth provider
        /// is taken from the service locator instead of the parameters.
        /// </summary>
        public AppInitService(ILogWrapper logger, IEngageService remoteMeetingController, ILocalizationService localizationService, IClmPlayerService clmPlayerService, ILogInVM logInVM, IAppStateProvider appStateProvider, IUpdateService updateService, ICrmWindowProvider windowProvider, ITrayMenuVM trayMenuVM, ISingleInstanceApp singleInstanceApp, Tortenex.CrmDesktop.Common.Interfaces.Auth.IMSAuthProvider msAuthProvider)
        {
            _logger = logger.ThrowIfNull();
            _engageService = remoteMeetingController.ThrowIfNull();
            _localizationService = localizationService.ThrowIfNull();
            _clmPlayerSerivce = clmPlayerService.ThrowIfNull();
            _TrayMenuVM = trayMenuVM.ThrowIfNull();
            _windowProvider = windowProvider.ThrowIfNull();
            _logInVM = logInVM.ThrowIfNull();
            _appStateProvider = appStateProvider.ThrowIfNull();
            _updateService = updateService.ThrowIfNull();
            _singleInstanceApp = singleInstanceApp.ThrowIfNull();
            // The vault provider must be resolved before the subscription below, which reads its
            // observable immediately.
            _vaultAuthProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
            // DistinctUntilChanged drops repeated values, so only real changes reach the handler.
            // The 250 ms delay and ObserveOn move each change onto the UI scheduler a little
            // later; the handler still does its work on a pool thread.
            _onVaultAuthenticatedSubscription = _vaultAuthProvider.IsVaultAuthenticatedObservable
                .DistinctUntilChanged().Delay(TimeSpan.FromMilliseconds(250)).ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(OnVaultAuthenticated);

            _msAuthProvider = msAuthProvider;
            // Authenticated, "not now" and initial-sign-in-failed all produce a bool on one
            // stream; OnMSAuthenticated acts only on true values.
            _onMSAuthenticatedSubscription = Observable.Merge(_msAuthProvider.IsMSAuthenticatedObservable, _msAuthProvider.NotNowObservable, _msAuthProvider.IsInitialSignInFailedObservable)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(OnMSAuthenticated);

            // LogOut may be absent, and then no logout-driven shutdown is wired.
            if (_logInVM.LogOut != null)
            {
                // Only true values pass. Throttle waits for 250 ms without a new value before it
                // emits, so a burst of logout signals triggers one shutdown.
                _logInVM.LogOut.ObserveOn(RxApp.MainThreadScheduler)
                    .WhenTrue().Throttle(TimeSpan.FromMilliseconds(250))
                    .Subscribe(_ => _singleInstanceApp.ShutdownAndKill());
            }
        }
        /// <summary>
        /// Returns false only after it has shown the error, logged it as fatal and killed the
        /// current process. In practice callers therefore see true or nothing at all.
        /// </summary>
        private bool CheckWindowsVersion()
        {
            if (!IsWindowsSupportedVersion())
            {
                _windowProvider.ShowErrorMessage(_localizationService.GetLocalizedText(LocalizedMessageType.WinOSRequirementFailedMsg));
                _logger.Fatal(null, _localizationService.GetLocalizedText(LocalizedMessageType.WinOSRequirementFailedMsg));
                Process.GetCurrentProcess().Kill();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns false, and the caller should go no further, when the OS check fails or when the
        /// arguments show a Squirrel installer action other than first run.
        /// </summary>
        public async Task<bool> Initialize(ParsedAppArgumentCollection parsedAppArgs)
        {
            if (!CheckWindowsVersion())
            {
                return false;
            }
            // A first-run argument overrides any other Squirrel action. Without first run, any
            // other Squirrel action ends start-up here.
            if (!parsedAppArgs.AnyArg(x => x.IsSquirrelFirstRun))
            {
                if (parsedAppArgs.AnyArg(x => x.IsSquirrelOtherAction))
                {
                    _logger.Info("Ignoring start meeting request. " + parsedAppArgs.GetRawArgsConcat());
                    return false;
                }
            }

            var pubSubService = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // These event subscriptions are made here, so error dialogs and lost-network dialogs
            // work only after Initialize has run.
            pubSubService.GetEvent<ErrorMessageEvent>().Subscribe(OnErrorRequest);
            pubSubService.GetEvent<LostNetworkEvent>().Subscribe(OnLostNetworkMessage);

            _engageService.Initialize(); // Launch Remote Control Service - RmtControlServiceConsole.exe, ensure it's running

            // Raises the per-host limit on concurrent connections for ServicePointManager-based
            // HTTP clients in this process.
            ServicePointManager.DefaultConnectionLimit = 20;

            // The login window is shown on its own before any authentication callback can replace
            // it with the main page.
            _windowProvider.ShowExclusively(AppWindowType.Login, true);

            RunTimeInfo.StartUpEntryPoint = StartUpEntryPoint.RegularStartup;

            _appStateProvider.UpdateState(AppZone.RemoteMeeting, AppState.MeetingMgr); // calls OnAppZoneChanged if there is a zone change; log AppZoneChange and AppState change

            #pragma warning disable CS4014
            // Not awaited; system properties are gathered in the background while start-up
            // continues.
            RunTimeInfo.GatherSystemPropertiesAsync(_logger); // fire and forget

            // Custom app actions carried in the launch arguments are handed to the reactor.
            // Initialize returns only after that initialization completes.
            await ServiceLocator.Current.GetInstance<CustomAppActionReactor>().Initialize(parsedAppArgs);
            return true;
        }

        /// <summary>
        /// Returns Success true only when the arguments carry a relevant flag, no error flag is
        /// present, and the shared auth context ends up parsed (waiting up to 10 s for it). The
        /// session context parsed from the first valid activation-protocol argument is always
        /// returned, even when it is null, so callers can log it.
        /// </summary>
        private async Task<(bool Success, ISessionContext Session)> ProcessSession(ParsedAppArgumentCollection parsedAppArgs)
        {
            ISessionContext authContext = null;
            // Parsing happens before the semaphore is taken, so it runs even while another session
            // is being processed.
            AppArgumentService.TryParseSessionContext(parsedAppArgs.GetFirstOrDefaultArg(x => x.IsActivationProtocol && x.IsValid), out authContext);

            await _sessionSemaphore.WaitAsync();
            try
            {
                // Arguments with no relevant flag fall through to the final return of false
                // without any UI.
                if (parsedAppArgs?.AnyArg(x => x.IsSomething) == true)
                {
                    if (parsedAppArgs.AnyArg(x => x.IsError))
                    {
                        _windowProvider.ShowErrorMessage(_localizationService.GetLocalizedText(LocalizedMessageType.RemoteMeetingStartFailedMsg));
                        _logger.Error(parsedAppArgs.GetRawArgsConcat());
                        return (false, authContext);
                    }
                    else if (!parsedAppArgs.AnyArg(x => x.IsOfflineMode))
                    {
                        try
                        {
                            // Once an update has finished, any new request only brings the
                            // existing window forward.
                            if (_updateService.AppUpdateState == AppUpdateState.Done)
                            {
                                _windowProvider.BringRootToFront();
                                return (false, authContext);
                            }
                            var argument = parsedAppArgs.GetFirstOrDefaultArg(x => x.IsValid && !x.IsExecutablePath && x.IsActivationProtocol);
                            if (argument != null)
                            {
                                // A request for a different user or vault, while someone is signed
                                // in, opens the switch-user dialog and stops here.
                                if (!NotAuthenticatedOrUserIdsMatch(argument))
                                {
                                    await DialogService.ShowSwitchUserDialog(parsedAppArgs);
                                    return (false, authContext);
                                }
                                // Reached only when the IDs match or nobody is signed in; an
                                // unauthenticated user cannot start the session from here.
                                if (!_vaultAuthProvider.IsAuthenticated)
                                {
                                    return (false, authContext);
                                }
                                if (authContext?.MeetingContext == null)
                                {
                                    _logger.Info($"Meeting request cannot be parsed.{Environment.NewLine}Meeting Request: {parsedAppArgs.GetRawArgsConcat()}");
                                    //Abort!  The meeting request most likely is coming from a stale rmtctrl.exe and sent before eng launch and therefore cannot be parsed...
                                    return (false, authContext);
                                }
                                // False means the new context did not parse or the user kept the
                                // current call or meeting.
                                if (!await CheckStartNewCall(authContext.MeetingContext))
                                {
                                    //Abort!  The user wanted to keep ongoing meeting in progress...
                                    return (false, authContext);
                                }
                                // A true result ends processing here without starting a session.
                                if (await PerformTriggerMediaOnCallAppAsync(authContext.MeetingContext))
                                {
                                    return (false, authContext);
                                }
                                // Prepares the user's folder tree just before the request is
                                // accepted.
                                FileSystemService.InitFolderStructure(FileSystemService.GetUserRootFolderPath());
                            }
                        }
                        catch (Exception ex)
                        {
                            // After an exception the method does not return; it goes on to the
                            // auth-context status check below, so it can still report success.
                            _logger.Error(ex);
                            _windowProvider.ShowErrorMessage(_localizationService.GetLocalizedText(LocalizedMessageType.RemoteMeetingStartFailedMsg));
                        }
                    }

                    // The auth context is filled asynchronously by OnVaultAuthenticated. This
                    // waits up to 10 s for it instead of failing a launch that arrived just before
                    // sign-in completed.
                    if (SessionContextProvider.AuthContext.ParsingStatus != HostAppExecutionParamsParsingStatus.SuccessfullyParsed)
                    {
                        await WaitForAuthContextValidAsync(TimeSpan.FromSeconds(10));
                    }

                    // Any status other than these two counts as usable.
                    if (SessionContextProvider.AuthContext.ParsingStatus == HostAppExecutionParamsParsingStatus.NotParsed ||
                        SessionContextProvider.AuthContext.ParsingStatus == HostAppExecutionParamsParsingStatus.ParsingFailed)
                    {
                        _logger.Info($"Remote meeting can not started directly!  Parsing Status: {SessionContextProvider.AuthContext.ParsingStatus}");
                        return (false, authContext);
                    }

                    return (true, authContext);
                }

                return (false, authContext);
            }
            finally
            {
                // Released in finally, so every early return and any exception frees the gate for
                // ExecuteMainFlow and later requests.
                _sessionSemaphore.Release();
            }
        }

        /// <summary>
        /// Returns when the shared auth context is successfully parsed or when the timeout elapses,
        /// whichever comes first. It does not report which one happened, so callers must re-read
        /// the status.
        /// </summary>
        private async Task WaitForAuthContextValidAsync(TimeSpan timeout)
        {
            var tcs = new TaskCompletionSource<bool>();
            var authContextChangedEvent = ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<AuthContextChangedEvent>();
            // The handler runs on the publishing thread and may fire several times; TrySetResult
            // ignores every call after the first. The last argument keeps a strong reference to
            // the lambda until it is unsubscribed.
            var token = authContextChangedEvent.Subscribe((IAuthContext authContext) =>
            {
                if (authContext != null && authContext.ParsingStatus == HostAppExecutionParamsParsingStatus.SuccessfullyParsed)
                {
                    tcs.TrySetResult(true);
                }
            }, ThreadOption.PublisherThread, true);

            try
            {
                // The current status is checked after subscribing. An update published between the
                // check and the subscription therefore cannot be missed.
                if (SessionContextProvider.AuthContext.ParsingStatus == HostAppExecutionParamsParsingStatus.SuccessfullyParsed)
                {
                    return;
                }

                // The delay task is not cancelled; it simply finishes on its own if the event
                // wins.
                await Task.WhenAny(tcs.Task, Task.Delay(timeout));
            }
            finally
            {
                // Unsubscribing in finally also covers the early return for an already-parsed
                // context.
                authContextChangedEvent.Unsubscribe(token);
            }
        }
        /// <summary>
        /// Optionally starts an offline account-mode call for the action's account, then opens the
        /// requested presentation and key message. The presentation step runs even when the account
        /// lookup fails.
        /// </summary>
        public async Task ExecuteClmMediaAction(ClmMediaCustomAppAction customAppAction)
        {
            const string accountSelectionFieldName = "account__v";

            IMediaLibraryViewModel mediaLibraryVM = ServiceLocator.Current.GetInstance<IMediaLibraryViewModel>();
            IEngageLogUploadService engageLogUploadService = ServiceLocator.Current.GetInstance<IEngageLogUploadService>();

            // Looked up before any call is started; a null result means nothing is opened at the
            // end.
            IMediaLibraryClmPresentationViewModel pres = mediaLibraryVM.GetPresentation(customAppAction.PresentationId);

            if (!string.IsNullOrWhiteSpace(customAppAction.AccountId))//--> custom action for transition requirement "ACCOUNT_ID"
            {
                // --> start a ACCOUNT Mode call for offline launch using custom action without call_id
                Dictionary<string, object> accountAttributes = new Dictionary<string, object>();
                accountAttributes.Add(accountSelectionFieldName, customAppAction.AccountId); //--> always "account__v" because of MC limitation

                // The account is looked up by the same field name used in the attributes, fetching
                // only its id and object type; the object type chooses the default call object
                // type.
                MAccount account = DataServiceUtils.GetObjectFromId(accountSelectionFieldName, customAppAction.AccountId, new List<string> { "id", "object_type__v" }) as MAccount;

                if (account != null)
                {
                    var defaultCallObjectTypeId = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDefaultCallObjectTypeId(account.object_type__v);
                    await ServiceLocator.Current.GetInstance<ICallReportService>().StartAccountModeOffline(customAppAction.AccountId, account.object_type__v, defaultCallObjectTypeId, accountAttributes);
                }
                else
                {
                    _logger.Error("launchMediaForAccount: Account not found for id " + customAppAction.AccountId);
                }
                // --> end a ACCOUNT Mode call
            }

            // Opening the presentation is marshalled to the UI thread, and the outer await waits
            // for it to complete.
            if (pres != null)
            {
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
                {
                    await mediaLibraryVM.OpenPresentation(pres, customAppAction.KeyMessageMediaFileName);
                });
            }
        }
        /// <summary>
        /// Runs ProcessSession and, only when it succeeds, takes the session gate and starts the
        /// join, start or media-library flow, then sync and the update check. Returns
        /// ProcessSession's success flag whatever happens in the flows.
        /// </summary>
        public async Task<bool> ExecuteMainFlow(ParsedAppArgumentCollection parsedAppArgs)
        {
            _logger.Info($"ExecuteMainFlow: entered. ArgCount={parsedAppArgs?.ArgCount ?? 0}");
            var result = await ProcessSession(parsedAppArgs);
            _logger.Info($"ExecuteMainFlow: ProcessSession returned Success={result.Success}");
            if (result.Success)
            {
                // Acquired only after ProcessSession has released the same semaphore; it cannot be
                // held across that call because the gate is not reentrant.
                await _sessionSemaphore.WaitAsync();
                try
                {
                    // no need to call clmPlayerService.LoadBrowser to load the browser if browser is ClmPlayer.Browser.BrowserSelector since it uses ClmPlayer's CefSharpAppWrapper / CefRuntimeWrapper (CEF libraries) which load the browser on demand
                    initBrowserInstaller();

                    #region Start meeting flow
                    // MeetingId wins over CallId. For example, an empty MeetingId with CallId "C1"
                    // gives StartCallReport, and both empty gives ViewMediaLibrary.
                    var logEntryPoint = EngageLogEntryPoint.Unknown;
                    if(!string.IsNullOrEmpty(SessionContextProvider.MeetingContext.MeetingId))
                    {
                        logEntryPoint = EngageLogEntryPoint.StartMeeting;
                    }
                    else if (!string.IsNullOrEmpty(SessionContextProvider.MeetingContext.CallId))
                    {
                        logEntryPoint = EngageLogEntryPoint.StartCallReport;
                    }
                    else
                    {
                        logEntryPoint = EngageLogEntryPoint.ViewMediaLibrary; // Default scenario, eg not "new meeting", not "join meeting" and not "full eDetail" 
                    }
                    RunTimeInfo.EngageLogEntryPointStart = logEntryPoint;

                    // No organization or call id is passed here, so the dictionary's org id comes
                    // from the auth endpoint and its CallId entry is null.
                    var environmentInformation = GetEnvironmentInformationDictionary(parsedAppArgs.GetRawArgs(), result.Session?.AuthContext);
                    LogEnvironmentalInformation(environmentInformation);

                    // This runs only when there is no TortenexMeetingId. The root comes forward if
                    // login has never completed, there are no arguments, or no argument carries a
                    // Token query parameter.
                    if (string.IsNullOrEmpty(SessionContextProvider.MeetingContext.TortenexMeetingId))
                    {
                        // Only check for here if we are in a suitable scenario
                        if (RunTimeInfo.LoginCompleteDateTime.HasValue == false ||
                                            parsedAppArgs.ArgCount == 0 ||
                                            !parsedAppArgs.AnyArg(x => x.ContainsQueryParameter(AppArgumentQueryParam.SecurityToken)))
                        {
                            _windowProvider.BringRootToFront();
                        }
                    }

                    var sessionContextProvider = ServiceLocator.Current.GetInstance<SessionContextProvider>();
                    var dataBaseService = ServiceLocator.Current.GetInstance<IDataBaseService>();
                    var browserInstallerService = ServiceLocator.Current.GetInstance<IBrowserInstallerService>();
                    _logger.Info($"ExecuteMainFlow: entry-point branch check. TortenexMeetingId='{sessionContextProvider.MeetingContext.TortenexMeetingId}', MeetingId='{sessionContextProvider.MeetingContext.MeetingId}', CallId='{sessionContextProvider.MeetingContext.CallId}'");

                    // Branch order matters: TortenexMeetingId (join) wins over MeetingId (start),
                    // which wins over the plain media-library flow.
                    if (!string.IsNullOrEmpty(sessionContextProvider.MeetingContext.TortenexMeetingId)) // Join Meeting flow (launch CRM)
                    {
                        // The flow starts at once when the runtime is present or the OS version is
                        // not valid for the installer. Otherwise the flow is stored as the
                        // installer's completion callback and runs only after installation.
                        if (!browserInstallerService.IsValidWindowsVersion() || browserInstallerService.IsWebView2RuntimeInstalled)
                        {
                            RunTimeInfo.Webview2CheckComplete = DateTime.Now;
                            await JoinMeeting();
                        }
                        else
                        {
                            // InstallFinished must be set before StartWebView2RuntimeInstall, so
                            // the callback is in place when installation ends.
                            browserInstallerService.InstallFinished = new BrowserInstallerService.ShowMediaLibraryDelegate(JoinMeeting);
                            await browserInstallerService.StartWebView2RuntimeInstall(true);
                        }
                    }
                    else if (!string.IsNullOrEmpty(sessionContextProvider.MeetingContext.MeetingId)) // Start Meeting flow (launch CRM)
                    {
                        if (!browserInstallerService.IsValidWindowsVersion() || browserInstallerService.IsWebView2RuntimeInstalled)
                        {
                            RunTimeInfo.Webview2CheckComplete = DateTime.Now;
                            await startMeeting();
                        }
                        else
                        {
                            browserInstallerService.InstallFinished = new BrowserInstallerService.ShowMediaLibraryDelegate(startMeeting);
                            await browserInstallerService.StartWebView2RuntimeInstall(true);
                        }
                    }
                    else // Main flow (launch CRM only - do not launch Remote Meeting nor Offline Meeting)
                    {
                        if (!browserInstallerService.IsValidWindowsVersion() || browserInstallerService.IsWebView2RuntimeInstalled)
                        {
                            RunTimeInfo.Webview2CheckComplete = DateTime.Now;
                            await ShowMediaLibrary();
                        }
                        else //do however need to install the WebView2 runtime in the case it is not present for creation of eventsource.log
                        {
                            browserInstallerService.InstallFinished = new BrowserInstallerService.ShowMediaLibraryDelegate(ShowMediaLibrary);
                            await browserInstallerService.StartWebView2RuntimeInstall(false);
                        }
                    }
                    #endregion Start meeting flow

                    // Sync is initialized and the update check started only when an auth context
                    // exists. OnVaultAuthenticated can trigger the same steps after sign-in.
                    if (SessionContextProvider.AuthContext != null)
                    {
                        await ServiceLocator.Current.GetInstance<ISyncManager>().Init();
                        PerformInitialUpdateCheck();
                    }
                }
                finally
                {
                    _sessionSemaphore.Release();
                }
            }
            return result.Success;
        }

        /// <summary>
        /// Returns false when the new context is null or not parsed, or when the user keeps the
        /// current call or meeting. Otherwise it ends the current activity as needed and returns
        /// true. Whenever the context parsed, it is overlaid onto the shared meeting context,
        /// whatever the prompt result.
        /// </summary>
        public async Task<bool> CheckStartNewCall(IMeetingContext newMeetingContext)
        {
            bool retVal = true;

            if (newMeetingContext == null || newMeetingContext.ParsingStatus != HostAppExecutionParamsParsingStatus.SuccessfullyParsed)
            {
                retVal = false;
            }
            else
            {
                IAppStateProvider appStateProvider = ServiceLocator.Current.GetInstance<IAppStateProvider>();
                ICallReportService callService = ServiceLocator.Current.GetInstance<ICallReportService>();

                // Contexts with neither a call id nor a meeting id skip all switching logic and
                // are only overlaid.
                if (!string.IsNullOrEmpty(newMeetingContext.CallId) || !string.IsNullOrEmpty(newMeetingContext.MeetingId))
                {
                    switch (appStateProvider.AppState)
                    {
                        case AppState.MediaLibrary:
                            // A request for the call already open counts as keeping it, and no
                            // prompt is shown. Only a confirmed prompt leads to ending call mode,
                            // stopping call retrieval, ending the meeting and waiting for
                            // close-out.
                            if (callService.IsSameCallId(newMeetingContext.CallId) || !await AskForEndingCurrentCall())
                            {
                                retVal = false; //User doesn't want to switch CALLS (will keep the ongoing one in that case...)
                                break;
                            }
                            ICallModeVM callVM = ServiceLocator.Current.GetInstance<ICallModeVM>();
                            await callService.EndCallMode();
                            callVM.StopGettingCall();
                            _engageService.EndMeeting();
                            await WaitForMeetingToCloseOut();
                            break;
                        case AppState.CallMode:
                            if (callService.IsSameCallId(newMeetingContext.CallId) || !await AskForEndingCurrentCall())
                            {
                                // When the meeting has already closed for an automatic action, the
                                // switch goes ahead (retVal stays true) without ending call mode
                                // again.
                                if (_engageService.Status == MeetingProgressStatus.Closed4AutoAction)
                                {
                                    break;
                                }
                                else
                                {
                                    retVal = false; //User doesn't want to switch CALLS (will keep the ongoing one in that case...)
                                    break;
                                }
                            }
                            await callService.EndCallMode();
                            await WaitForMeetingToCloseOut();
                            break;
                        case AppState.RemoteMeeting:
                            // The prompt itself ends the meeting and waits for close-out when the
                            // user confirms.
                            if (await AskForEndingCurrentRunningMeeting(newMeetingContext.MeetingId).ConfigureAwait(false) == false)
                            {
                                retVal = false; //User doesn't want to switch meetings (will keep the ongoing one in that case...)
                            }
                            break;
                    }
                }
                SessionContextProvider sessionContextProvider = ServiceLocator.Current.GetInstance<SessionContextProvider>();
                // The second argument is false here, whereas OnVaultAuthenticated overlays the
                // auth context with true.
                sessionContextProvider.MeetingContext.Overlay(newMeetingContext, false);
            }

            return retVal;
        }

        /// <summary>
        /// Starts the update check in the background only once per app run, as tracked by the
        /// update service; later calls only log.
        /// </summary>
        private void PerformInitialUpdateCheck()
        {
            _logger.Info($"PerformInitialUpdateCheck  updateService.IsInitialCheckComplete={_updateService.IsInitialCheckComplete}");
            if (!_updateService.IsInitialCheckComplete)
            {
                #pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                _updateService.CheckForUpdatesAsync();
                #pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
            }
        }

        /// <summary>
        /// Polls every 200 ms until the meeting reports Closed4AutoAction or 20 polls have passed,
        /// then waits 1 s more. The longest wait is about 20 × 200 ms + 1000 ms = 5 s.
        /// </summary>
        private async Task WaitForMeetingToCloseOut() //We force the wait to be 4 seconds -- but in reality the meeting closes up _much_ faster - it's just because StopMeeting has to wait for the meeting to close
        {
            for (int loopct = 0; _engageService.Status != MeetingProgressStatus.Closed4AutoAction && loopct < 20; loopct++)
            {
                await Task.Delay(200);
            }
            await Task.Delay(1000);
        }

        /// <summary>
        /// True when nobody is signed in. When someone is signed in, it returns false only if a
        /// user id or vault id is present on both sides and differs. For example, signed-in user
        /// "U1" with argument user "U2" gives false, while a missing argument user id gives true.
        /// </summary>
        private bool NotAuthenticatedOrUserIdsMatch(ParsedAppArgument param)
        {
            bool retVal = true;
            if (_vaultAuthProvider.IsAuthenticated)
            {
                var userIdQueryParam = param.GetQueryParameter(AppArgumentQueryParam.UserId);
                var vaultIdQueryParam = param.GetQueryParameter(AppArgumentQueryParam.VaultId);
                _logger.Info($"User Authenticated. User Id: {_vaultAuthProvider.UserId}, Vault Id: {_vaultAuthProvider.Vault?.Id}");
                if (userIdQueryParam != null)
                {
                    _logger.Info($"User Id from params: {userIdQueryParam}");
                    _logger.Info($"Vault Id from params: {vaultIdQueryParam}");
                }

                if (_vaultAuthProvider.UserId != null && userIdQueryParam != null && _vaultAuthProvider.UserId != userIdQueryParam)
                {
                    retVal = false;
                }

                if (_vaultAuthProvider.Vault?.Id != null && vaultIdQueryParam != null && _vaultAuthProvider.Vault?.Id != vaultIdQueryParam)
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// The login window is hidden and screen sharing closed on the UI thread. The call is not
        /// awaited, so the state update and meeting start may run before that UI work finishes.
        /// </summary>
        private async Task startMeeting()
        {
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                _windowProvider.Hide(AppWindowType.Login);
                _engageService.CloseScreenSharing(true); //If we are going to start a meeting - then we can close the screen share before hand...
            });

            // An ongoing media-library or call-mode state is left as it is; only other states
            // switch to RemoteMeeting.
            if (_appStateProvider.AppState != AppState.MediaLibrary && _appStateProvider.AppState != AppState.CallMode)
            {
                _appStateProvider.UpdateState(AppZone.RemoteMeeting, AppState.RemoteMeeting); // calls OnAppZoneChanged if there is a zone change; log AppZoneChange and AppState change
            }

            await _engageService.Start().ConfigureAwait(false);
        }

        /// <summary>
        /// Same preparation as startMeeting, but it joins an existing meeting instead of starting
        /// one.
        /// </summary>
        private async Task JoinMeeting()
        {
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                _windowProvider.Hide(AppWindowType.Login);
                _engageService.CloseScreenSharing(true); //If we are going to start a meeting - then we can close the screen share before hand...
            });

            if (_appStateProvider.AppState != AppState.MediaLibrary && _appStateProvider.AppState != AppState.CallMode)
            {
                _appStateProvider.UpdateState(AppZone.RemoteMeeting, AppState.RemoteMeeting); // calls OnAppZoneChanged if there is a zone change; log AppZoneChange and AppState change
            }
            await _engageService.Join().ConfigureAwait(false);
        }

        /// <summary>
        /// Shows the media library on the UI thread and makes it the root window.
        /// </summary>
        public async Task ShowMediaLibrary()
        {
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(new Action(async () =>
            {
                // Set only once. ExecuteMainFlow reads it to decide whether to bring the root
                // window forward.
                if (RunTimeInfo.LoginCompleteDateTime == null)
                {
                    RunTimeInfo.LoginCompleteDateTime = DateTime.Now;
                }

                await _engageService.ShowMediaLibraryAsync();
                _windowProvider.BringToFront(AppWindowType.MediaLibrary, false);
                _windowProvider.SetRootZone(AppWindowType.MediaLibrary);
            }));
        }

        /// <summary>
        /// Writes org, user, architecture, Windows mode, user name and call id as one block between
        /// dividers. If a key is missing, for example because the dictionary came back empty after
        /// a WMI failure, the lookup throws and only an error line is logged.
        /// </summary>
        private void LogEnvironmentalInformation(Dictionary<string, string> environmental_ionformation)
        {
            const string envInfoDivider = "********************** Environmental Information **********************";
            const string endEnvInfoDivider = "******************** End Environmental Information ********************";

            try
            {
                _logger.Info($"\r\n{envInfoDivider}\r\n" +
                                    "Org Id: " + environmental_ionformation["sfOrgId"] + "\r\n" +
                                    "Salesforce User Id: " + environmental_ionformation["sfUserId"] + "\r\n" +
                                    "ProcessorArchitecture: " + environmental_ionformation["Processor_architecture"] + "\r\n" +
                                    "Windows_Mode: " + environmental_ionformation["Windows_Mode"]+ "\r\n" +
                                    "Vault User Name: " + environmental_ionformation["vaultUserName"] + "\r\n" +
                                    "Call Id: " + environmental_ionformation["CallId"] + "\r\n" +
                    $"{endEnvInfoDivider}\r\n");
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred creating environmental information dictionary. Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the process from the update service's restart scheduling, or null if scheduling
        /// threw; the exception is logged, not rethrown.
        /// </summary>
        public async Task<Process> ScheduleUpdateRestart()
        {
            Process retVal = null;
            try
            {
                _logger.Info("Application is being restarted.");
                retVal = await _updateService.RestartAppWhenExitedAsync();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Disposes the meeting service and the vault subscription, then kills every running
        /// process named VaultCRM.
        /// </summary>
        public void Dispose()
        {
            _logger.Info("AppInitService being disposed.");
            _engageService.Dispose();
            _logger.Info("***** Application is closed *****\n\n");

            _onVaultAuthenticatedSubscription?.Dispose();
            //Kill all CRM processes that are running...

            Process[] pName = Process.GetProcesses();
            foreach (Process p in pName)
            {
                if (p.ProcessName == "VaultCRM")
                {
                    _logger.Info("VaultCRM Process found with MainWindowTitle of " + p.MainWindowTitle);
                    // Each matching process gets a 500 ms pause before it is killed, so Dispose
                    // blocks the calling thread for about 500 ms per process found.
                    Thread.Sleep(500);
                    p.Kill();
                }
            }
        }
        /// <summary>
        /// Only visible errors produce dialogs. A message containing the localized call-locked text
        /// gives the call-locked dialog; one containing "not found" (any case), or no message at
        /// all, gives the call-failed dialog; any other message shows nothing.
        /// </summary>
        private void OnErrorRequest(ErrorMessageEventModel obj)
        {
            if (obj.IsVisible)
            {
                if (obj.Message != null)
                {
                    if (obj.Message.Contains(_localizationService.GetLocalizedText(LocalizedMessageType.CallLockedMsg)))
                    {
                        DialogService.ShowCallLocked();
                    }
                    else if (obj.Message.Contains("not found", StringComparison.OrdinalIgnoreCase))
                    {
                        DialogService.ShowCallFailed();
                    }
                }
                else
                {
                    DialogService.ShowCallFailed();
                }
            }
        }

        private void OnLostNetworkMessage()
        {
            DialogService.ShowLostNetwork();
        }

        /// <summary>
        /// Marks the exception handled so the default dispatcher handler does not run. The recovery
        /// steps run only once, guarded by the flag.
        /// </summary>
        private async void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            
            _logger.Fatal(e.Exception, "Unknown application error. Application might be closing.");
            e.Handled = true; // Set e.Handled to true to prevent the execution of the default Dispatcher exception handler for this exception.

            //This message typically gets shown because of failed login (especially if the account appears to be inactive or has an invalid username/password)
            if (!_onDispatcherUnhandledExceptionMessageHasBeenShown)  //We don't show this message more than once...
            {
                _onDispatcherUnhandledExceptionMessageHasBeenShown = true;
                _engageService.CloseScreenSharing(true);
                _windowProvider.BringRootToFront();
            }
        }

        /// <summary>
        /// Asks whether to end the current call. Returns true only for the primary button, after a
        /// 200 ms pause and ending call mode; cancel, or a dialog that never set a result, gives
        /// false.
        /// </summary>
        private async Task<bool> AskForEndingCurrentCall()
        {
            // Current meeting is still ongoing.
            // Ask user if he/she wants to continue or wants to stop current meeting.
            ContentDialogResult dialogResult = ContentDialogResult.None;

            _logger.Info("Call is in progress. Asking for ending current call.");

            IMessageService ms = ServiceLocator.Current.GetInstance<IMessageService>();
            // Each text comes from the message catalog, with the third argument as its fallback.
            // The title is used for both the dialog heading and the confirm button.
            string title = ms.GetMessageText(MessageCatalogConstants.MSG_CLM_START_NEW_CALL, MessageCatalogConstants.MSG_CAT_CLM, "Start New Call");      //Title --> Start New Call
            string message =  ms.GetMessageText(MessageCatalogConstants.MSG_CLM_START_SECOND_CALL_ALERT, MessageCatalogConstants.MSG_CAT_CLM, "Any media presented has been captured. Do you want to end the current call and start the new call?"); //Message --> Any media presented has been captured. Do you want to end the current call and start the new call?
            string cancel = ms.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"); //Cancel

            #pragma warning disable CS1998
            // The prompt must run on the UI thread; dialogResult is written there and read after
            // the await.
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
            {
                _windowProvider.BringRootToFront();
                dialogResult = await _windowProvider.ShowUserPromptWindow(new UserPromptInfo(title, message, cancel, title), DialogSize.Regular);
            });
            #pragma warning restore

            if (dialogResult != ContentDialogResult.Primary)
                // User selected "Continue Meeting"
            {
                _logger.Info("User clicked 'Cancel'. Current call is still in progress.");
                return false;
            }

            // User selected "Stop Meeting" - continue with meeting launch.
            _logger.Info("User clicked 'End Call'. Current meeting is being ended.");
            await TaskEx.Delay(200); //Adding this delay allows the EnggageCore a moment to respond with the timers etc. if needed...
            await ServiceLocator.Current.GetInstance<ICallReportService>().EndCallMode();
            return true;
        }

        /// <summary>
        /// Asks whether to end the running meeting. An empty meetingId selects the second message
        /// variant, otherwise the first; both are formatted with the current meeting's description.
        /// True means the meeting was ended and close-out awaited.
        /// </summary>
        private async Task<bool> AskForEndingCurrentRunningMeeting(string meetingId)
        {
            // Current meeting is still ongoing.
            // Ask user if he/she wants to continue or wants to stop current meeting.
            ContentDialogResult dialogResult = ContentDialogResult.None;

            _logger.Info("Meeting is in progress. Asking for ending current meeting.");
            var activeMeetingDescription = string.Format(_localizationService.GetLocalizedText(LocalizedMessageType.RemoteMeetingInProgressMsg), _engageService.GetMeetingDescription());
            var newMeetingDescription = string.Format(_localizationService.GetLocalizedText(LocalizedMessageType.RemoteMeetingInProgressMsg2), _engageService.GetMeetingDescription());
            var errorMessage = string.IsNullOrEmpty(meetingId) == true ? 
                $"{newMeetingDescription}" : $"{activeMeetingDescription}";

            #pragma warning disable CS1998
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
            {
                _windowProvider.BringRootToFront();
                dialogResult = await _windowProvider.ShowUserPromptWindow(new UserPromptInfo(_localizationService.GetLocalizedText(LocalizedMessageType.RemoteMeetingInProgress), errorMessage, _localizationService.GetLocalizedText(LocalizedMessageType.ContinueMeeting), _localizationService.GetLocalizedText(LocalizedMessageType.StopMeeting)), DialogSize.Regular);
            });
            #pragma warning restore

            if (dialogResult != ContentDialogResult.Primary)
                // User selected "Continue Meeting"
            {
                _logger.Info("User clicked 'Cancel'. Current meeting is still in progress.");
                return false;
            }

            // User selected "Stop Meeting" - continue with meeting launch.
            _logger.Info("User clicked 'EndMeeting'. Current meeting is being ended.");
            await TaskEx.Delay(200); //Adding this delay allows the EnggageCore a moment to respond with the timers etc. if needed...
            _engageService.EndMeeting();
            await WaitForMeetingToCloseOut();
            return true;
        }

        /// <summary>
        /// Windows 10 or later passes; lower major versions fail the start-up check.
        /// </summary>
        private bool IsWindowsSupportedVersion()
        {
            var win32Wrapper = ServiceLocator.Current.GetInstance<IWin32Wrapper>();
            return win32Wrapper.GetWindowsMajorVersion() >= 10;
        }

        /// <summary>
        /// Builds the browser selector and gives it and the spinner callback to the installer
        /// service; must run before the WebView2 install branches in ExecuteMainFlow. Failures are
        /// logged and start-up continues.
        /// </summary>
        private void initBrowserInstaller()
        {
            try
            {
                // This is the first time we call GetBrowserSelector(), so this will initialize CrossSessionDataProvider (specifically _dataCommitFolder and _dataFileIdentifier) and BrowserSelector
                IBrowserSelector browserSelector = BrowserSelector.GetBrowserSelector();
                BrowserInstallerService.BrowserSelector = browserSelector;
                BrowserInstallerService.HideInstallSpinner = new BrowserInstallerService.HideInstallSpinnerDelegate(hideWebview2InstallSpinner);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it; exceptions from the UI dispatch are caught and
        /// logged here. The media-library call inside the lambda is not awaited.
        /// </summary>
        private async void hideWebview2InstallSpinner()
        {
            try
            {
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                {
                    _engageService.ShowMediaLibraryAsync();
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private string RemoveWin32(Win32ManagementObjectKey objectKey)
        {
            return objectKey.ToString().Replace("Win32_", string.Empty);
        }

        /// <summary>
        /// False values (for example a failed sign-in signal) are ignored.
        /// </summary>
        private void OnMSAuthenticated(bool canShowMainPage)
        {
            if (canShowMainPage)
            {
                // StartNew returns a task that is not awaited, so ShowMainPage runs on a pool
                // thread and any failure goes unobserved by this handler.
                Task.Factory.StartNew(async () => await ShowMainPage()); //must use the new thread due to bugs with debugging Engage App...
            }
        }

        /// <summary>
        /// Logs the incoming value but acts on the provider's current IsVaultAuthenticated at run
        /// time, so a value that has changed since the event decides the outcome. All work runs on
        /// a pool thread.
        /// </summary>
        private void OnVaultAuthenticated(bool isVaultAuthenticated)
        {
            _logger.Info($"OnVaultAuthenticated: isVaultAuthenticated param={isVaultAuthenticated}, _vaultAuthProvider.IsVaultAuthenticated={_vaultAuthProvider.IsVaultAuthenticated}");
            System.Threading.Tasks.Task.Run(async () => //Required to be run within it's own thread to not cause deadlocks in the UI...
            {
                if (_vaultAuthProvider.IsVaultAuthenticated)
                {
                    var sessionContextProvider = ServiceLocator.Current.GetInstance<SessionContextProvider>();
                    var sessionProvider = ServiceLocator.Current.GetInstance<TortenexSyncCommonProvider>();
                    var commonProvider = ServiceLocator.Current.GetInstance<ITortenexCommonProvider>();
                    // Builds the shared auth context from the provider and both settings objects.
                    // Missing settings or vault give null fields rather than an exception. This is
                    // the update WaitForAuthContextValidAsync waits for.
                    sessionContextProvider.AuthContext.Overlay(AuthContext.Create(_vaultAuthProvider.Vault?.Url,
                        _vaultAuthProvider.SessionId,
                        _vaultAuthProvider.UserName,
                        _vaultAuthProvider.UserId,
                        commonProvider.Settings?.TortenexServerHostAndVersion,
                        sessionProvider.Settings?.McServerUrl,
                        sessionProvider.Settings?.McContextRoot,
                        commonProvider.Settings?.MSAuthServer,
                        _vaultAuthProvider.Vault?.Id), true);

                    _logger.Info($"OnVaultAuthenticated: SessionContextProvider.AuthContext overlaid. ParsingStatus={sessionContextProvider.AuthContext.ParsingStatus}");
                    if (sessionContextProvider.AuthContext != null)
                    {
                        await ServiceLocator.Current.GetInstance<ICcmTranslatorExceptionService>()?.Initialize();
                        var sync = ServiceLocator.Current.GetInstance<ISyncManager>();
                        // The main page is shown before sync initialization. The purge and
                        // application-type steps run only after sync.Init completes.
                        await ShowMainPage();

                        await sync.Init();
                        PurgeAttachmentVaultIdLookupTable();
                        InitApplicationType();

                        PerformInitialUpdateCheck();
                    }
                    // Holds whether the Microsoft 365 sign-in page should be shown. It starts as
                    // the calendar permission and is cleared when the user is already signed in to
                    // Microsoft Graph.
                    var tortenexServerUserInfo = VaultLogInVM.IsAllowedOutlookCalendar();
                    if (tortenexServerUserInfo)
                    {
                        var isMsUserSignedIn = await ServiceLocator.Current.GetInstance<IMSIntegrationAuthService>().IsUserMSGraphAuthenticated();
                        tortenexServerUserInfo = !isMsUserSignedIn;
                    }
                    // For example, calendar allowed and not signed in gives true and shows the
                    // sign-in page; calendar allowed and already signed in gives false and shows
                    // nothing.
                    if (tortenexServerUserInfo) //We must show the MS 365 Sign in page if the user is configured for MS 365 sync - because we can't use Mobile SSO to sign in to the Exchange server via the Graph API (we can only use Mobile SSO on the Vault Server) - so if we get here and don't want to do that - we must revert back to the Login page if these conditions are met (or maybe any conditions...)
                    {
                        await ShowMS365Login();
                    }
                }
            });
        }

        /// <summary>
        /// Creates the lookup table through the database helper, then clears all its rows only when
        /// UpdateQueue_vod has no rows. Any database error is logged and swallowed, and the
        /// connection is disposed by the using block.
        /// </summary>
        private static void PurgeAttachmentVaultIdLookupTable()
        {
            using (var conn = DbFunc.NewDbConn)
            {
                DatabaseFunc.createAttachmentVaultIdLookupTable(conn);
                var cmd = conn.CreateCommand();
                // The same command object is reused for the delete below, with only its text
                // replaced.
                cmd.CommandText = "select Count(*) from UpdateQueue_vod";
                try
                {
                    int count = cmd.ExecuteScalar<int>();
                    if (count < 1)
                    {
                        cmd.CommandText = "DELETE FROM attachment_vault_id_lookup";
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("AppInitService PurgeVaultIdLookupTable", e);
                }
            }
        }

        /// <summary>
        /// Switches the login view model to Microsoft 365 sign-in, reloads its labels and makes the
        /// login window the visible root, all on the UI thread.
        /// </summary>
        private async Task ShowMS365Login()
        {
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
            {
                // The as cast gives null if the registered ILogInVM is not a VaultLogInVM, and the
                // next line would then throw inside the UI callback.
                VaultLogInVM vm = ServiceLocator.Current.GetInstance<ILogInVM>() as VaultLogInVM;
                vm.ViewMode = VaultLogInViewMode.MS365SignIn;
                vm.MS365SignInVM.LoadLabels();

                _windowProvider.Show(AppWindowType.Login);
                _windowProvider.BringToFront(AppWindowType.Login, false);
                _windowProvider.SetRootZone(AppWindowType.Login);
            });
        }

        /// <summary>
        /// The login window is hidden only after ShowMediaLibrary's UI dispatch has been awaited.
        /// </summary>
        private async Task ShowMainPage()
        {
            await ShowMediaLibrary();
            _windowProvider.Hide(AppWindowType.Login);
        }

        /// <summary>
        /// Sets the global legacy application type; any value other than "medical__v", including
        /// null, selects Select.
        /// </summary>
        private void InitApplicationType()
        {
            LegacySupport.LegacyApplicationType = IsUserCustomAppMedical()
                ? LegacyApplicationType.Medical
                : LegacyApplicationType.Select;
        }

        private bool IsUserCustomAppMedical() => GetUserCustomAppValue() == "medical__v";

        /// <summary>
        /// Returns the custom-application field of the signed-in user's record, or null when there
        /// is no record, no value or any exception.
        /// </summary>
        public static string GetUserCustomAppValue()
        {
            try
            {
                // Single quotes in the id are doubled to fit the quoted filter literal. With no
                // logged-in user the filter becomes Id='' and matches no record.
                var logged_user = DataServiceUtils.GetObjectsByQuery("user__sys", $"Id='{MUser.LoginUser?.id?.Replace("'", "''")}'");
                return logged_user?.FirstOrDefault()?.GetValue(ConstantsAPI.FLD_USER_CUSTOM_APPLICATION)?.ToString();
            }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// Logs processor, video and memory details from WMI and returns six identity and platform
        /// entries. Any failure is logged and returns whatever was added so far, which can be an
        /// empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetEnvironmentInformationDictionary(string[] args, IAuthContext authContext, string organizationId = null, string callId = null)
        {
            Dictionary<string, string> environment_information = new Dictionary<string, string>();
            try
            {
                StringBuilder sb = new StringBuilder(string.Empty);
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();
                PropertyDataCollection properties = mc.Properties;
                // 99 matches no known case below, so a machine whose architecture cannot be read
                // is reported as "other".
                ushort Processor_architecture = 99;
                foreach (ManagementObject mo in moc)
                {
                    foreach (PropertyData property in properties)
                    {
                        // A property that cannot be read or converted is skipped without stopping
                        // the other properties.
                        try
                        {
                            sb.AppendLine(property.Name + ":  " + mo.Properties[property.Name].Value);
                            if (property.Name == "Architecture")
                            {
                                Processor_architecture = Convert.ToUInt16(mo.Properties[property.Name].Value?.ToString());
                                _logger.Info("Processor_Architecture: " + mo.Properties[property.Name].Value);
                            }
                        }
                        catch
                        {
                        }
                    }
                    sb.AppendLine();
                    _logger.Info("\r\n\r\nWin32_Processor");
                    _logger.Info(sb.ToString());
                }

                ManagementObjectSearcher gcSearcher = new ManagementObjectSearcher(new SelectQuery("Win32_VideoController"));

                foreach (ManagementObject gcObject in gcSearcher.Get())
                {
                    string graphicCardName = (string)gcObject["Name"];
                    var CurrentBitsPerPixel = gcObject["CurrentBitsPerPixel"];
                    var CurrentHorizontalResolution = gcObject["CurrentHorizontalResolution"];

                    _logger.Info("\r\n\r\nGraphic Card Information from Win32_VideoController\r\n" +
                        "Name = " + graphicCardName + " > " +
                        "CurrentBitsPerPixel = " + CurrentBitsPerPixel + " > " +
                        "CurrentHorizontalResolution = " + CurrentHorizontalResolution);
                }

                ManagementObjectSearcher myOperativeSystemObject =
                new ManagementObjectSearcher("SELECT * FROM CIM_OperatingSystem");
                foreach (ManagementObject moMemory in myOperativeSystemObject.Get())
                {
                    Double TotalVisibleMemorySize = Convert.ToDouble(moMemory["TotalVisibleMemorySize"]);
                    string TotalVisibleMemorySize_Bytes = FormatBytes(TotalVisibleMemorySize);
                    Double TotalVirtualMemorySize = Convert.ToDouble(moMemory["TotalVirtualMemorySize"]);
                    string TotalVirtualMemorySize_Bytes = FormatBytes(TotalVirtualMemorySize);
                    Double FreePhysicalMemory_Bytes = Convert.ToDouble(moMemory["FreePhysicalMemory"]);
                    string FreePhysicalMemory = FormatBytes(FreePhysicalMemory_Bytes);
                    Double FreeVirtualMemory_Bytes = Convert.ToDouble(moMemory["FreeVirtualMemory"]);
                    string FreeVirtualMemory = FormatBytes(FreeVirtualMemory_Bytes);

                    _logger.Info("\r\n\r\nMemory Information from CIM_OperatingSystem\r\n" +
                        "Total Visible Memory = " + TotalVisibleMemorySize + " -> " + TotalVisibleMemorySize_Bytes + "\r\n" +
                        "Total Virtual Memory = " + TotalVirtualMemorySize + " -> " + TotalVirtualMemorySize_Bytes + "\r\n" +
                        "Free Physical Memory = " + FreePhysicalMemory_Bytes + " -> " + FreePhysicalMemory + "\r\n" +
                        "Free Virtual Memory = " + FreeVirtualMemory_Bytes + " -> " + FreeVirtualMemory);
                }

                // An explicit organizationId wins; otherwise the org id is parsed from the auth
                // context's endpoint URL.
                var sfOrgId = organizationId ?? EnvironmentUtils.ParseOrgIdFromEndpointUrl(authContext?.RestApiParams.EndPoint);
                var sfUserId = authContext?.VaultUserId;
                var Architecture = ConvertProcessArchitectureToText(Processor_architecture);
                // Reports the operating system's bitness, not the bitness of this process.
                var WindowsMode = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
                var vaultUserName = authContext?.RestApiParams?.VaultUsername;

                // Add throws on duplicate keys; each key appears once here, and
                // LogEnvironmentalInformation depends on all six being present.
                environment_information.Add("sfOrgId", sfOrgId);
                environment_information.Add("sfUserId", sfUserId);
                environment_information.Add("Processor_architecture", Architecture);
                environment_information.Add("Windows_Mode", WindowsMode);
                environment_information.Add("vaultUserName", vaultUserName);
                environment_information.Add("CallId", callId);
                return environment_information;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred logging environment data. Message: " + ex.Message);
                return environment_information;
            }
        }

        private string FormatBytes(double bytes)
        {
            string[] array = new string[5]
            {
                "B",
                "KB",
                "MB",
                "GB",
                "TB"
            };
            int num = 0;
            double num2 = bytes;
            while (num < array.Length && bytes >= 1024.0)
            {
                num2 = bytes / 1024.0;
                num++;
                bytes /= 1024.0;
            }

            return $"{num2:0.##} {array[num + 1]}";
        }

        /// <summary>
        /// Maps the numeric processor architecture code from WMI to a label. For example 9 gives
        /// "x64" and 5 gives "ARM"; values with no case, such as 4 or the default 99, give "other".
        /// </summary>
        private string ConvertProcessArchitectureToText(ushort Architecture)
        {
            if (Architecture == 0)
            {
                return "x86";
            }
            else if (Architecture == 1)
            {
                return "MIPS";
            }
            else if (Architecture == 2)
            {
                return "Alpha";
            }
            else if (Architecture == 3)
            {
                return "PowerPC";
            }
            else if (Architecture == 5)
            {
                return "ARM";
            }
            else if (Architecture == 6)
            {
                return "ia64";
            }
            else if (Architecture == 9)
            {
                return "x64";
            }
            else
            {
                return "other";
            }
        }

        private async Task<bool> PerformTriggerMediaOnCallAppAsync(IMeetingContext meetingContext)
        {
            ServiceLocator.Current.GetInstance<IHpcrService>();
            return false;
        }
    }
}
