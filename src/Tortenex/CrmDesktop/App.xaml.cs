/*
 * Boots the WinUI desktop application and supervises its whole lifetime. The constructor sets the
 * process identity and runtime info, builds the service locator, wires exception handlers, claims
 * single-instance ownership, loads settings and registers ReactiveUI views for their view models.
 * OnLaunched logs the launch and, for the first instance only, resolves services, registers
 * windows, parses arguments, subscribes to update and login-failure state, does first-run setup
 * and hands the arguments to the app-init service. Update states flow from the update service
 * through UpdateAvailable into InstallUpdate, which saves settings and ends the process via
 * ShutdownAndKill. The locator must be set before any GetInstance call, so the constructor's order
 * cannot change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ClmPlayer.View.Controls;
using CommonServiceLocator;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prism.Events;
using ReactiveUI;
using Splat;
using Squirrel;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.Views.Controls.Modal;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Windows;
using Tortenex.CrmDesktop.WindowsFunctions;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Presentation.Views;
using MelneDor.HostApp.Utils;
using SeltaVo;
using SeltaVo.View.NetworkIntegration;
using Windows.Networking.Connectivity;
using UnhandledExceptionEventArgs = Microsoft.UI.Xaml.UnhandledExceptionEventArgs;

namespace Tortenex.CRMDesktop
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Explicit AppUserModelID applied to the process in both the constructor and OnLaunched,
        /// so the shell treats this process's windows under one identity.
        /// </summary>
        private static string AppID = $"{{83F7DEEB-E259-410E-9D33-E5F89242AEDB}}";

        //Unique Name for SingleInstance
        private const string UniqueName = "Vault_CRM_Desktop";

        /// <summary>
        /// Stays null until OnLaunched runs; the network handler forces a reconnect and resend only
        /// once it is set.
        /// </summary>
        private DateTime? _ActivationTime = null;

        /// <summary>
        /// Resolved only in OnLaunched for the first instance; ShutdownAndKill uses it to schedule
        /// the restart.
        /// </summary>
        private IAppInitService _appInitService;

        /// <summary>
        /// Assigned in the constructor right after the locator is installed; the later handlers all
        /// log through it.
        /// </summary>
        private readonly ILogWrapper _Logger;
        private readonly IFileSystemService _FileSystemService;
        private readonly IAppSettingsService _AppSettingsService;
        private readonly IAppArgumentService _AppArgumentService;
        private readonly IProtocolRegistryService _protocolRegistryService;
        private readonly IUpdateUninstallStringRegistryService _uninstallStringRegistryService;
        /// <summary>
        /// This and the next three fields are resolved in OnLaunched only when this process is the
        /// first instance.
        /// </summary>
        private IUpdateService _UpdateService;
        private IAppStateProvider _AppStateProvider;
        private ICrmWindowProvider _WindowProvider;
        private IDialogService _DialogService;

        /// <summary>
        /// Registered with the window provider as the SignIn window.
        /// </summary>
        private SignInWindow _SignInWindow;

        /// <summary>
        /// Cleared when another process already holds UniqueName; OnLaunched then returns before
        /// any service setup.
        /// </summary>
        private bool _isFirstInstance = true;
        /// <summary>
        /// Handle of the Win32 resources module loaded by name in the constructor.
        /// </summary>
        private IntPtr _hWin32Resources;
        /// <summary>
        /// Last known connectivity; the change handler compares against it so repeated
        /// notifications with the same status do nothing.
        /// </summary>
        private bool _hasInternet = true;

        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            // Loads the App.xaml resources before anything else; it sits outside the try, so a
            // failure here is not caught by the constructor's handler.
            InitializeComponent();
            try
            {
                Shell32.SetCurrentProcessExplicitAppUserModelID(AppID);
                RunTimeInfo.AppStartTime = DateTime.Now;
                // If reading the version or OS description throws, only the OS name gets a
                // fallback and construction continues.
                try
                {
                    RunTimeInfo.VersionInfo = Assembly.GetEntryAssembly().GetName().Version;
                    RunTimeInfo.OSFullName = RuntimeInformation.OSDescription;
                    AppConst.VERSION_NUMBER = RunTimeInfo.FormattedVersion;
                }
                catch
                {
                    RunTimeInfo.OSFullName = "Unknown Operating System";
                }

                DispatcherHelper.Initialize(false);

                // The locator is created for the CRM application type with the dispatcher queue of
                // the constructing thread; every GetInstance below depends on SetLocatorProvider
                // having run first.
                var serviceLocator = IOCProvider.CreateServiceLocator(LegacyApplicationType.CRM, DispatcherQueue.GetForCurrentThread(), this);
                ServiceLocator.SetLocatorProvider(() => serviceLocator);

                AppDomain.CurrentDomain.FirstChanceException += (sender, eventArgs) =>
                {
                };

                _Logger = ServiceLocator.Current.GetInstance<ILogWrapper>();

                // XAML-level unhandled exceptions go to HandleException as non-terminating, so the
                // error dialog is shown.
                UnhandledException += App_UnhandledException;
                PlatformRegistrationManager.SetRegistrationNamespaces(RegistrationNamespace.WinUI);
                // Errors that reach ReactiveUI's default handler take the same HandleException
                // path, with its own terminating flag.
                RxApp.DefaultExceptionHandler = new RxDefaultExceptionHandler((e,t) => HandleException(e,t));

                // When another instance owns the name, Exit is requested but the constructor keeps
                // going, so the remaining fields are still assigned; OnLaunched checks
                // _isFirstInstance.
                if (!SingleInstance<App>.InitializeAsFirstInstance(UniqueName))
                {
                    _isFirstInstance = false;
                    Exit();
                }

                _AppSettingsService = ServiceLocator.Current.GetInstance<IAppSettingsService>();
                _FileSystemService = ServiceLocator.Current.GetInstance<IFileSystemService>();
                _AppArgumentService = ServiceLocator.Current.GetInstance<IAppArgumentService>();
                _protocolRegistryService = ServiceLocator.Current.GetInstance<IProtocolRegistryService>();
                _uninstallStringRegistryService = ServiceLocator.Current.GetInstance<IUpdateUninstallStringRegistryService>();
                // Blocks for at most three seconds; on timeout Wait returns false, the read task
                // keeps running and construction continues without its result.
                _AppSettingsService.ReadSettingsAsync().Wait(3000);

                _hWin32Resources = Win32Wrapper.LoadLibrary(Universal.Win32ResourcesModule);

                // Forces the light theme regardless of the system setting; WinUI only accepts this
                // during application startup, so it must stay in the constructor.
                Current.RequestedTheme = ApplicationTheme.Light;

                // Adds a custom resolver to the ones ReactiveUI consults when building
                // property-change observables such as WhenAnyValue.
                Locator.CurrentMutable.Register(() => new CustomPropertyResolver(), typeof(ICreatesObservableForProperty));

                // Every CallModeStartedEvent published on the aggregator reaches
                // OnCallModeChanged, which closes the optional update dialog.
                ServiceLocator.Current.GetInstance<IEventAggregator>()
                    .GetEvent<CallModeStartedEvent>()
                    .Subscribe(OnCallModeChanged);

                // Scans this assembly and three others, each located through a type it contains,
                // for IViewFor implementations.
                Locator.CurrentMutable.RegisterViewsForViewModels(Assembly.GetExecutingAssembly());
                Locator.CurrentMutable.RegisterViewsForViewModels(Assembly.GetAssembly(typeof(SearchAccountsView)));
                Locator.CurrentMutable.RegisterViewsForViewModels(Assembly.GetAssembly(typeof(SpinnerModal)));
                Locator.CurrentMutable.RegisterViewsForViewModels(Assembly.GetAssembly(typeof(DoneSelectionModal)));
                // The non-generic base that a view's XAML names (ViewBase<T> closed over its view model) is an IViewFor<T>
                // too, and the last registration is the one resolved; where a base comes after its view in the assembly,
                // the view is registered again so that the modal host shows it rather than the empty base.
                Locator.CurrentMutable.Register(() => new SeltaVo.View.Controls.ViewRecordErrorsView(), typeof(IViewFor<SeltaVo.ViewModel.VMViewRecordErrors>));
                // Same re-registration as above, so that the final registration for each of these
                // view models is the concrete view.
                Locator.CurrentMutable.Register(() => new SeltaVo.View.ObjectPageModalView(), typeof(IViewFor<SeltaVo.ViewModel.ObjectModalVM>));
                Locator.CurrentMutable.Register(() => new SeltaVo.View.Controls.MyAccounts.CreateAccountListView(), typeof(IViewFor<SeltaVo.ViewModel.MyAccounts.CreateAccountListVM>));
                Locator.CurrentMutable.Register(() => new SeltaVo.View.Controls.MyAccounts.EditAccountListView(), typeof(IViewFor<SeltaVo.ViewModel.MyAccounts.EditAccountListVM>));
                Locator.CurrentMutable.Register(() => new SeltaVo.View.Controls.Call.AddOtherCallObjectives(), typeof(IViewFor<SeltaVo.ViewModel.Call.VMAddOtherCallObjectives>));
            }
            catch (Exception e)
            {
                // Construction failures are logged and swallowed, so OnLaunched still runs with
                // whatever fields were assigned before the throw.
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(e);
            }
        }

        protected override async void OnLaunched(LaunchActivatedEventArgs args)
        {
            base.OnLaunched(args);

            // Blank lines separate launch sessions in a log file shared across runs.
            _Logger.Info("\n\n");
            _Logger.Info($"***** Application is being launched! *****");
            _Logger.Info($"***** MelneDor Host App Version: {RunTimeInfo.Version} *****");
            _Logger.Info(RunTimeInfo.OSFullName);
            _Logger.Info("Input Arguments:");
            foreach (var arg in Environment.GetCommandLineArgs())
            {
                // Brackets make leading or trailing whitespace in an argument visible in the log.
                _Logger.Info($"\t[{arg}]");
            }

            // Handle Squirrel Events
            SquirrelAwareApp.HandleEvents(
                onInitialInstall: (_, _) => { },
                onAppUpdate: (_, _) => { },
                onAppObsoleted: (_, _) => { },
                onAppUninstall: SquirrelAppOnUninstall
            );

            // Marks the launch as done for the network handler, which checks this before forcing a
            // resend.
            _ActivationTime = DateTime.Now;
            Shell32.SetCurrentProcessExplicitAppUserModelID(AppID);

            // Takes a baseline before subscribing, so the first change notification is compared
            // against the real state rather than the default.
            _hasInternet = CheckInternetConnection();
            NetworkInformation.NetworkStatusChanged += NetworkInformation_NetworkStatusChanged;

            // A second instance stops here, after logging, the Squirrel callbacks and the network
            // subscription.
            if (!_isFirstInstance)
                return;

            // Needed for SeltaVo to maintain an offline connection using AutoLogin
            var hpcr = ServiceLocator.Current.GetInstance<SeltaVo.Service.IHpcrService>();
            var rmts = ServiceLocator.Current.GetInstance<SeltaVo.Service.IRemoteMeetingTranslationService>();
            // Runs the initializer through the UI dispatcher provider when one is registered,
            // otherwise directly on the current thread.
            var dispatcherProvider = ServiceLocator.Current.GetInstance<IUIDispatcherProvider>();
            if (dispatcherProvider != null)
                dispatcherProvider.RunOnUI(SeltaVo.App.InitiailizeApp);
            else
                SeltaVo.App.InitiailizeApp();

            // Domain-level exceptions pass IsTerminating; when it is true HandleException only
            // traces and logs and shows no dialog.
            AppDomain.CurrentDomain.UnhandledException += (sender, unhandledArgs) =>
            {
                HandleException(unhandledArgs.ExceptionObject as Exception, unhandledArgs.IsTerminating);
            };

            _AppStateProvider = ServiceLocator.Current.GetInstance<IAppStateProvider>();
            // Sets the startup state before the listeners below subscribe to AppState.
            _AppStateProvider.UpdateState(AppZone.User, AppState.AppStartup);
            _UpdateService = ServiceLocator.Current.GetInstance<IUpdateService>();
            _WindowProvider = ServiceLocator.Current.GetInstance<ICrmWindowProvider>();
            _DialogService = ServiceLocator.Current.GetInstance<IDialogService>();
            _appInitService = ServiceLocator.Current.GetInstance<IAppInitService>();
      
            _SignInWindow = new SignInWindow(ServiceLocator.Current.GetInstance<ILogInVM>());
            _WindowProvider.Register(AppWindowType.SignIn, _SignInWindow);

            var mediaLibraryWindow = ServiceLocator.Current.GetInstance<MediaLibraryWindow>();
            _WindowProvider.Register(AppWindowType.MediaLibrary, mediaLibraryWindow);

            // Parsed once here; the variable may be replaced further down by arguments saved
            // before an update restart.
            var startUpArgs = _AppArgumentService.ProcessArguments(Environment.GetCommandLineArgs());

            // These listeners MUST remain after the first instance check, so that we don't get
            // dangling flows when the app is launched for the apps:// protocol (IdlePing)
            _UpdateService
                .WhenAnyValue(x => x.AppUpdateState)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(x => x != AppUpdateState.None)
                .Subscribe(x =>
                {
                    // The lambda captures the startUpArgs variable, not its value, so update
                    // states raised after the reassignment further down use the restored
                    // arguments.
                    UpdateAvailable(x, startUpArgs);
                });

            // WhenAnyValue also emits the current value on subscription; Throttle waits for 500 ms
            // of quiet, so a burst of UserLoginFailed values gives one call that notifies the
            // update service and switches the user zone to Offline.
            _AppStateProvider
                .WhenAnyValue(x => x.AppState)
                .Where(x => x == AppState.UserLoginFailed)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Subscribe(_ =>
                {
                    _UpdateService.CallOrMeetingEnded();
                    _AppStateProvider.UpdateState(AppZone.User, AppState.Offline);
                });

            _protocolRegistryService.UpdateProtocolRegistry();
            _uninstallStringRegistryService?.CopyAppUninstallToRoot();
            // The null-conditional calls skip both uninstall-string steps when the service
            // resolved to null.
            _uninstallStringRegistryService?.UpdateUninstallString();

            // Handle Squirrel Events
            // HandleEvents must be called on the main program thread because it might require to relaunch the app and should finish by killing the process
            SquirrelAwareApp.HandleEvents(
                onInitialInstall: (_, _) => { },
                onAppUpdate: (_, _) => { },
                onAppObsoleted: (_, _) => { },
                onAppUninstall: SquirrelAppOnUninstall
            );

            // First-run setup is skipped under a debugger; if deleting packages or creating a
            // shortcut throws, IsFirstRun stays true and the whole block runs again next launch.
            try
            {
                if (!Debugger.IsAttached && _AppSettingsService.AppSettingsProvider.IsFirstRun)
                {
                    // Only remove the packages on first run so that we don't mess with Squirrel's logic
                    _UpdateService.DeleteLocalPackages();

                    // Create desktop shortcut only on first run
                    EnvironmentUtils.CreateShortcut(Environment.SpecialFolder.Desktop);
                    EnvironmentUtils.CreateShortcut(Environment.SpecialFolder.StartMenu);

                    _AppSettingsService.AppSettingsProvider.IsFirstRun = false;
                    // Saving is fire-and-forget; OnLaunched does not wait for it.
                    _ = _AppSettingsService.SaveSettingsAsync();
                }
            }
            catch(Exception e)
            {
                _Logger.Error(e);
            }

            // Arguments saved by InstallUpdate before a restart replace this launch's command line
            // once; a null list compares as not greater than zero. They are cleared and saved so
            // the next launch does not replay them.
            if (_AppSettingsService.AppSettingsProvider?.ArgsToProcess?.Count() > 0)
            {
                startUpArgs = new ParsedAppArgumentCollection(_AppSettingsService.AppSettingsProvider.ArgsToProcess);
                _AppSettingsService.AppSettingsProvider.ArgsToProcess = null;
                _ = _AppSettingsService.SaveSettingsAsync();
            }

            // A failed initialization is only logged; the app keeps running.
            if (!await _appInitService.Initialize(startUpArgs))
            {
                _Logger.Error("App init failed.", false);
            }

        }

        void App_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Always non-terminating, so a XAML-level error always gets the dialog.
            HandleException(e.Exception, false);
        }

        private void NetworkInformation_NetworkStatusChanged(object sender)
        {
            bool hasInternet = CheckInternetConnection();

            // Two notifications in a row that both report internet access return here on the
            // second one.
            if (hasInternet == _hasInternet)
                return;

            _hasInternet = hasInternet;
            SeltaVo.Service.Log.NetworkLog.LogNetworkAvailability();

            // The session status follows connectivity: ValidSession when online,
            // DevNetworkNotAvailable when offline.
            SeltaVo.Sync.AutoSyncStatusManager.Instance.UpdateSessionStatus(hasInternet ? 
                AuthStatusType.ValidSession : 
                AuthStatusType.DevNetworkNotAvailable);

            // On loss of connectivity nothing more is done beyond the status update.
            if (hasInternet == false)
                return;

            // Setting ConnectionClose stops the shared client from keeping connections alive, so
            // requests after reconnection open new connections; AutoSend then pushes pending work.
            if (_ActivationTime is not null)
            {
                //Connection Lost then internet becomes available - resynch to force renewal of SFID session.
                SeltaVo.Service.HttpClientInstanceAuth.Instance.DefaultRequestHeaders.ConnectionClose = true;
                SeltaVo.Sync.CommFunc.AutoSend();
            }            
        }

        private static bool CheckInternetConnection()
        {
            // A null profile means no connection; only InternetAccess counts, so LocalAccess or
            // ConstrainedInternetAccess are treated as offline.
            ConnectionProfile connections = NetworkInformation.GetInternetConnectionProfile();
            return connections != null && connections.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess;
        }

        /// <summary>
        /// Busy user states suppress any prompt; after that, Leaked installs without asking,
        /// Required shows a dialog then installs as mandatory, and Optional asks unless the same or
        /// a newer version was declined.
        /// </summary>
        private async Task UpdateAvailable(AppUpdateState appUpdateState, ParsedAppArgumentCollection startUpArgs)
        {
            try
            {
                // While the user is in a call, health education, e-sign or sync, the update state
                // is ignored and no dialog appears.
                if (_AppStateProvider.AppState == AppState.UserCallMode ||
                    _AppStateProvider.AppState == AppState.UserHealthEdu ||
                    _AppStateProvider.AppState == AppState.UserESignOpen ||
                    _AppStateProvider.AppState == AppState.UserSyncing || 
                    _AppStateProvider.AppState == AppState.UserESigning)
                {
                    return;
                }
                
                if (appUpdateState == AppUpdateState.Leaked)
                {
                    //If forced logout, just install
                    await InstallUpdate(true, startUpArgs);
                    return;
                }

                if (appUpdateState == AppUpdateState.Required)
                {
                    await _DialogService.ShowRequiredUpdateDialog();
                    await InstallUpdate(true, startUpArgs);
                    return;
                }

                //Ensure that auto updater can meet optional update criteria
                if (appUpdateState == AppUpdateState.Optional)
                {
                    //if the user already declined updates for this version or latter then ignore update
                    if (_AppSettingsService.AppSettingsProvider.DeclinedUpdateVersion != null &&
                        _UpdateService.VersionAvailable != null &&
                        _AppSettingsService.AppSettingsProvider.DeclinedUpdateVersion >= _UpdateService.VersionAvailable)
                    {
                        _UpdateService.DeclineOptionalUpdate();

                        return;
                    }

                    //Update available, ask user to install
                    var updateDialogResponse = await _DialogService.ShowOptionalUpdateDialog();

                    // Only the primary button installs; closing the dialog or any other choice
                    // declines.
                    if (updateDialogResponse == ContentDialogResult.Primary)
                    {
                        await InstallUpdate(false, startUpArgs);
                    }
                    else
                    {
                        _UpdateService.DeclineOptionalUpdate();
                    }                    
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e);
            }
        }

        /// <summary>
        /// Abandons the update when the CLM player's unsaved-changes check returns false. Otherwise
        /// it hides all windows, updates, carries pending arguments across the restart, revokes the
        /// current user's tokens, saves settings and ends the process.
        /// </summary>
        private async Task InstallUpdate(bool mandatoryUpdate, ParsedAppArgumentCollection startUpArgs)
        {
            // The update is abandoned if the CLM player reports unsaved changes that block it. An
            // update quits the app; a mandatory one hides the player's cancel choice.
            if (!await ServiceLocator.Current.GetInstance<IClmPlayerService>().CheckForUnsavedChanges(isAppQuitting: true, hideCancel: mandatoryUpdate))
                return;

            var windowProvider = ServiceLocator.Current.GetInstance<ICrmWindowProvider>();
            // The snapshot id lets a failed update restore exactly the windows that were visible
            // before they were hidden.
            int snapshotId = windowProvider.TakeSnapshotOfVisibleWindows();
            windowProvider.HideAllWindows();

            if (await _UpdateService.UpdateAppAsync() == ExecResult.Failure)
            {
                windowProvider.RestoreVisibleSnapshot(snapshotId);
                return;
            }

            // Arguments are carried over only when there were some, the launch was not a Squirrel
            // first run and no user is signed in; OnLaunched replays them on the next start.
            if (startUpArgs?.ArgCount > 0 &&
                !startUpArgs.AnyArg(x => x.IsSquirrelFirstRun) &&
                !ServiceLocator.Current.GetInstance<IAuthProvider>().IsAuthenticated)
            {
                //After applying an update (if needed), we need to relaunch the app with the same user action as before the update
                _AppSettingsService.AppSettingsProvider.ArgsToProcess = startUpArgs.GetRawArgs();
            }

            await ServiceLocator.Current.GetInstance<IAuthTokenService>().DeleteAndRevokeForCurrentUser(null);

            SaveSettings();

            await ShutdownAndKill();
        }

        private void SaveSettings()
        {
            // Stays null when no connection is selected or no connection provider is available.
            _AppSettingsService.AppSettingsProvider.SelectedConnectionName =
                ServiceLocator.Current.GetInstance<IConnectionProvider>()?.Connections?.FirstOrDefault(x => x.IsSelected)?.DisplayName;
            _AppSettingsService.AppSettingsProvider.CustomConnections = ServiceLocator.Current.GetInstance<IConnectionProvider>()?.SerializeToSetting();
            _AppSettingsService.AppSettingsProvider.LastUsedDate = DateTime.UtcNow;

            _ = _AppSettingsService.SaveSettingsAsync();
        }

        /// <summary>
        /// Runs when another instance forwards its command line: it brings the root window to front
        /// and hands the parsed arguments to the action reactor. It returns true once that
        /// reactor's initialization completes, or throws if it fails.
        /// </summary>
        public async Task<bool> SignalExternalCommandLineArgs(IList<string> args)
        {
            _Logger.Info("Signal from other instance.");

            RunTimeInfo.StartUpEntryPoint = StartUpEntryPoint.SecondInstanceLaunch;

            _WindowProvider.BringRootToFront();

            await ServiceLocator.Current.GetInstance<CustomAppActionReactor>().Initialize(_AppArgumentService.ProcessArguments(args));
            return true;
        }

        /// <summary>
        /// Schedules the update restart and releases the single-instance claim, then cleans the
        /// tray icon and exits; each try swallows its errors, so the final Kill is reached even
        /// when those steps fail.
        /// </summary>
        public async Task<Process> ShutdownAndKill()
        {
            Process retVal = null;
            try
            {
                retVal = await _appInitService.ScheduleUpdateRestart();

                SingleInstance<App>.Cleanup();
            }
            catch
            {
                //not sure if we will have a failure here yet.
            }

            try
            {
                // Clean up tray icon to avoid duplicate icons after restart/update
                ServiceLocator.Current.GetInstance<IWindowsTrayService>()?.Cleanup();
                Exit();
            }
            catch
            {
                //not sure if we will have a failure here yet.
            }

            Process.GetCurrentProcess().Kill();

            return retVal;
        }

        /// <summary>
        /// Null exceptions are ignored; every other one is traced and logged as fatal, and a dialog
        /// is shown only when the runtime is not already terminating.
        /// </summary>
        private async void HandleException(Exception e, bool isTerminating)
        {
            if (e == null)
                return;

            Trace.TraceError(e.ToString());

            _Logger.Fatal(e, "Unknown application error. Application is closing.");

            if (!isTerminating)
            {
                // A dedicated window hosts the dialog, since the ContentDialog needs a window to
                // show in.
                var dialogWindow = new DialogWindow();
                dialogWindow.Show();
                await Task.Delay(200); //Ensure that the window has time to show otherwise when closed, shows the app behind the dialog always...?

                await dialogWindow.ShowContentDialog(new ContentDialog
                {
                    Title = "Unknown application error",
                    Content = $"Application will be closed.{Environment.NewLine}Please restart to continue.",
                    CloseButtonText = "OK",
                });

                dialogWindow.Close();
            }
        }

        /// <summary>
        /// The payload is ignored, so any published call-mode event closes the dialog.
        /// </summary>
        private void OnCallModeChanged(CallModeStatus obj)
        {
            // Close optional update dialog whenever we start or end a call or meeting
            _DialogService.CloseOptionalUpdateDialog();
        }

        /// <summary>
        /// Squirrel uninstall hook: removes shortcuts, the protocol entry and the data folder.
        /// Token revocation has its own try, so a failure in the first block does not skip it.
        /// </summary>
        private void SquirrelAppOnUninstall(SemanticVersion version, IAppTools tools)
        {
            try
            {
                EnvironmentUtils.DeleteShortcut(Environment.SpecialFolder.Desktop);
                EnvironmentUtils.DeleteShortcut(Environment.SpecialFolder.StartMenu);
                _protocolRegistryService?.CleanProtocolRegistryEntry();
                _Logger.Shutdown();
                RemoveDataFolder();
            }
            catch (Exception e)
            {
                _Logger.Error(e);
            }

            try
            {
                // Blocks on the task because this callback is synchronous.
                ServiceLocator.Current.GetInstance<IAuthTokenService>().DeleteAndRevokeForAllUsers().GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                _Logger.Error("Failed to clean windows credentials: " + e.Message, false);
            }
        }

        private void RemoveDataFolder()
        {
            // An empty path, from a missing provider or folder, or a folder that does not exist,
            // leaves nothing to delete.
            string appBaseDataPath = ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>()?.BaseFolder ?? string.Empty;

            if (string.IsNullOrEmpty(appBaseDataPath) || !Directory.Exists(appBaseDataPath))
                return;

            try
            {
                // Deletes recursively, including every subfolder and file under the base folder;
                // failures are logged, not thrown.
                Directory.Delete(appBaseDataPath, true);
            }
            catch (Exception ex)
            {
                _Logger.Error($"Cannot remove data folder: {appBaseDataPath}. Exception: {ex.Message}", false);
            }
        }
    }
}
