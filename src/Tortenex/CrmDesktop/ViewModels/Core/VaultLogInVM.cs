/*
 * Drives the vault login window: on each activation it first tries a silent login from the vault,
 * user and username saved in app settings, and falls back to an offline login from local storage
 * when the server can't be reached. The interactive LogIn command authenticates the typed
 * username, stores the returned vaults locally, then either auto-selects a single usable vault or
 * switches ViewMode to vault selection. Once a vault is authenticated, or the user data folder
 * changes to a known user, it checks Outlook calendar permissions and MS Graph sign-in and may
 * switch to the MS365 sign-in view. LogOut ends call mode and closes the app before the session is
 * deleted. In testing mode it also keeps a list of auth domains and writes the chosen one back to
 * the debug options.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Microsoft.UI.Dispatching;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Features;
using static Tortenex.CrmDesktop.Common.Features.Universal;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Models.Auth;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using Tortenex.CrmDesktop.Common.Interfaces;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using Tortenex.CrmDesktop.Services;
using MelneDor.Common.Applications;
using Tortenex.CrmDesktop.Services.AI;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Model;
using SeltaVo.Repository;
using MelneDor.Common.Applications.Utils;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ViewModels.Features;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Interfaces.Services;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Parameters.DebugOptionsFromFile;
using MelneDor.Common.Wrappers;
using IAuthService = MelneDor.Common.Applications.Interfaces.Core.Auth.IAuthService;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;


namespace Tortenex.CrmDesktop.ViewModels.Core;

/// <summary>
/// Acts as both the login view model and the logout provider, so the same LogOut command is exposed
/// here and on the tray menu.
/// </summary>
public class VaultLogInVM : ViewModelBase, ILogInVM, ILogOutProvider
{
    #region fields
    private readonly IAppStateProvider _appStateProvider;
    private readonly IUIDispatcherProvider _uiDispatcherProvider;
    private readonly ILogWrapper _logger;
    private readonly ILocalizationService _localizationService;
    private readonly IAppSettingsService _appSettingsService;
    private readonly ISyncLaunchService _syncLaunchService;
    private readonly IAuthDatabaseService _authDatabaseService;
    private readonly IAuthService _authService;
    private readonly IUserVaultsLocalStorageManager _userVaultsLocalStorageManager;
    private readonly INetworkWrapper _networkWrapper;
    private readonly IAuthLocalStorageManager _authLocalStorageManager;
    private readonly ICommonFolderPathProvider _commonFolderPathProvider;
    private readonly IDebugOptionsProvider _debugOptionsProvider;
    /// <summary>
    /// Mutated through UpdateAuthUrl whenever the testing-mode domain selection changes.
    /// </summary>
    private readonly AuthSettings _authSettings;

    private IMetadataProvider _metadataProvider;
    private string _Username;
    private readonly IMSAuthProvider _msAuthProvider;
    private MUser _user;
    private SessionContextProvider _sessionContextProvider;
    private VaultLogInViewMode _ViewMode;
    private ObservableCollection<string> _userNames;
    
    // Environment constants
    private const string DOMAIN_PROD="login.vault-auth.example", DOMAIN_DEV="devauth1.vault-dev.example", DOMAIN_QA="qaauth1.vault-dev.example";
    #endregion

    /// <summary>
    /// Only the first six dependencies are null-checked; the rest are stored as given. Any
    /// exception during construction is written to the logger rather than rethrown.
    /// </summary>
    public VaultLogInVM(ILogWrapper logger,
        IAppStateProvider appStateProvider,
        ILocalizationService localizationService,
        IAppSettingsService appSettingsService,
        IUIDispatcherProvider uIDispatcherProvider,
        ITrayMenuVM trayMenuVM,
        IAuthService authService,
        IAuthTokenService tokenService,
        IAuthProvider authProvider,
        ISyncLaunchService syncLaunchService,
        IAuthDatabaseService authDatabaseService,
        IUserVaultsLocalStorageManager userVaultsLocalStorageManager,
        INetworkWrapper networkWrapper,
        IAuthLocalStorageManager authLocalStorageManager,
        IMSAuthProvider msAuthProvider,
        ICommonFolderPathProvider commonFolderPathProvider,
        IDebugOptionsProvider debugOptionsProvider,
        AuthSettings authSettings)
    {
        try
        {
            _logger = logger.ThrowIfNull();
            _appStateProvider = appStateProvider.ThrowIfNull();
            _localizationService = localizationService.ThrowIfNull();
            _appSettingsService = appSettingsService.ThrowIfNull();
            _uiDispatcherProvider = uIDispatcherProvider.ThrowIfNull();
            TrayMenuVM = trayMenuVM.ThrowIfNull();
            _authService = authService;
            _syncLaunchService = syncLaunchService;
            _authDatabaseService = authDatabaseService;
            AuthProvider = authProvider;
            _msAuthProvider = msAuthProvider;
            _userVaultsLocalStorageManager = userVaultsLocalStorageManager;
            _networkWrapper = networkWrapper;
            _authLocalStorageManager = authLocalStorageManager;
            _commonFolderPathProvider = commonFolderPathProvider;
            _debugOptionsProvider = debugOptionsProvider;
            _authSettings = authSettings;
            // Runs before the child view models and commands are built, and relies on the debug
            // options, app settings and auth settings already being assigned above.
            if (IsTestingMode)
                InitTestingMode();
            // Each child gets a back-navigation callback: vault selection returns to the login
            // form, and MS365 sign-in returns to vault selection.
            VaultSelectionVM = new VaultSelectionVM(logger, localizationService, appSettingsService, uIDispatcherProvider,
                authService, tokenService, authProvider, syncLaunchService, authDatabaseService, networkWrapper, GoBackToLoginView);
            MS365SignInVM = new MS365SignInVM(GoBackToVaultSelectionView);


            //Commands
            LogIn = ReactiveCommand.CreateFromTask(LogInAsync, this.WhenAnyValue(vm => vm.Username)
                .Select(username => !string.IsNullOrWhiteSpace(username)));
            // Enabled only while the auth provider reports an authenticated user.
            LogOut = ReactiveCommand.CreateFromTask(LogOutAsync, authProvider.IsAuthenticatedObservable.WhenTrue());
            // Uses the same non-blank username guard as LogIn. WhenAnyValue also tracks later
            // changes, so the guard reflects the name set by LoadUserNames below.
            NonInteractiveLogIn = ReactiveCommand.CreateFromTask(AttemptNonInteractiveLogin, this.WhenAnyValue(vm => vm.Username)
                .Select(username => !string.IsNullOrWhiteSpace(username)));
            Quit = ReactiveCommand.CreateFromTask(QuitAsync, Observable.Return(false));

            // Fills the username history and preselects a name, which can enable LogIn and
            // NonInteractiveLogIn.
            LoadUserNames();

            // The tray menu's logout entry triggers this same command, so both share its
            // can-execute state and busy tracking.
            TrayMenuVM.LogOutCmd = LogOut;
        }
        catch (Exception ex)
        {
            logger.WriteException(ex);
        }
    }

    #region properties
    public string AppTitle => global::Tortenex.CrmDesktop.Common.Features.Universal.AppTitle;
    /// <summary>
    /// Hides the base ErrorMessage. It is written through DisplayError on the UI thread, and
    /// ClearErrorMessage resets it.
    /// </summary>
    [Reactive] public new string ErrorMessage { get; private set; }
    public string Username
    {
        get => _Username;
        set => this.RaiseAndSetIfChanged(ref _Username, value);
    }
    /// <summary>
    /// Selects which panel is shown: the login form, vault selection, or MS365 sign-in.
    /// </summary>
    public VaultLogInViewMode ViewMode
    {
        get => _ViewMode;
        set => this.RaiseAndSetIfChanged(ref _ViewMode, value);
    }
    public ReactiveCommand<Unit, bool> LogIn { get; }
    public ReactiveCommand<Unit, bool> LogOut { get; }
    public ReactiveCommand<Unit, bool> NonInteractiveLogIn { get; }
    public ReactiveCommand<Unit, bool> Quit { get; }
    public ReactiveCommand<ParsedAppArgument, IAuthContext>? GetUserAndVSessionData => null;
    public ITokenService TokenService => null;
    public IAuthProvider AuthProvider { get; private set; }
    public ITrayMenuVM TrayMenuVM { get; }
    public VaultSelectionVM VaultSelectionVM { get; }
    public MS365SignInVM MS365SignInVM { get; }

    public ObservableCollection<string> UserNames
    {
        get => _userNames;
        set => this.RaiseAndSetIfChanged(ref _userNames, value);
    }
    /// <summary>
    /// Read from the debug options on every access rather than cached.
    /// </summary>
    public bool IsTestingMode => _debugOptionsProvider.IsTestingModeEnabled;
    /// <summary>
    /// In testing mode, every change is pushed into the debug options by the subscription in
    /// Activated.
    /// </summary>
    [Reactive] public string SelectedAuthDomain { get; set; }
    public ReactiveCommand<Unit, Unit> WindowMoved { get; } = ReactiveCommand.Create(()=>Unit.Default); 
    /// <summary>
    /// Filled only by InitTestingMode, so it stays empty outside testing mode.
    /// </summary>
    public ObservableCollection<string> AuthDomains { get; } = [];
    #endregion

    #region Commands
    /// <summary>
    /// Null or empty argument collections skip the settings write. Otherwise the raw args are
    /// stored in settings before logout, to be read back after the restart.
    /// </summary>
    public void RestartWithParams(ParsedAppArgumentCollection parsedAppArgs)
    {
        try
        {
            _logger.Info("User is being logged out and application is being restarted.");
            if (parsedAppArgs?.ArgCount > 0)
            {
                _appSettingsService.AppSettingsProvider.ArgsToProcess = parsedAppArgs.GetRawArgs();
                _appSettingsService.SaveSettingsAsync();
            }

            // Logging out is what ends the session; any exception in this method is logged.
            LogOut.ExecuteSafe();
        }
        catch (Exception ex)
        {
            _logger.Error($"Exception occurred while restarting application. Error: {ex}");
        }
    }

    /// <summary>
    /// Uses an empty string, not null, to clear the message.
    /// </summary>
    public void ClearErrorMessage() => ErrorMessage = string.Empty;

    protected override bool Activated(System.Reactive.Disposables.CompositeDisposable disposable)
    {
        var isActivated = base.Activated(disposable);
        // Tray menu subscriptions are tied to the same disposable, so they end when this view
        // model deactivates.
        TrayMenuVM.Activated(disposable);
        
        // Content
        _appStateProvider.WhenAnyValue(x => x.AppState).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => TrayMenuVM.RefreshOptions()).DisposeWith(disposable);

        // Silent login is attempted on every activation; when it returns false the user stays on
        // the login form.
        NonInteractiveLogIn.ExecuteSafe();

        // Two triggers are merged: vault authentication turning true (DistinctUntilChanged plus
        // Where drop repeats and false values), and a user data folder change that carries a
        // non-blank user identifier. Each trigger rechecks MS Graph status on the main thread.
        Observable.Merge(AuthProvider.IsVaultAuthenticatedObservable.DistinctUntilChanged().Where(isAuth => isAuth).Select(_ => Unit.Default), _commonFolderPathProvider
                .UserDataFolderChangedObservable.Where(udf => !string.IsNullOrWhiteSpace(udf.UserIdentifier))
                .Select(_ => Unit.Default))
            .ObserveOn(RxApp.MainThreadScheduler).Subscribe(async _ =>
            {
                // Resolved through the service locator on each event, not injected.
                var isGraphAuthenticated = await ServiceLocator.Current.GetInstance<IMSIntegrationAuthService>()
                    .IsUserMSGraphAuthenticated();

                // No action is taken unless the vault is authenticated and the user passes every
                // Outlook calendar check.
                if (AuthProvider.IsVaultAuthenticated && IsAllowedOutlookCalendar())
                {
                    if (isGraphAuthenticated)
                    {
                        // Graph is already signed in, so the view only marks sync as ready and
                        // stays where it is.
                        _msAuthProvider.IsSyncReady=true;
                        return;
                    }

                    // Otherwise the MS365 sign-in panel is shown, with its labels loaded first.
                    ViewMode = VaultLogInViewMode.MS365SignIn;
                    MS365SignInVM.LoadLabels();
                }
            }).DisposeWith(disposable);

        // Domain changes
        if (IsTestingMode)
        {
            // Subscribed only in testing mode. The first emission carries the value chosen by
            // InitTestingMode.
            this.WhenAnyValue(x => x.SelectedAuthDomain).ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                domain =>
                {
                    // Writes only when the stored option differs. For example, with the option
                    // unset and a default domain D, InitTestingMode selects D, so the first
                    // emission stores D and rebuilds the auth URL; reselecting D later changes
                    // nothing.
                    if (!_debugOptionsProvider.GetDebugOptionValue(OptionName.AuthorizationDomain).IsSameAs(domain))
                    {
                        _debugOptionsProvider.SetDebugOption(OptionName.AuthorizationDomain,domain);
                        _authSettings.UpdateAuthUrl(_appSettingsService,_debugOptionsProvider);
                    }
                })
                .DisposeWith(disposable);
        }

        return isActivated;
    }
    #endregion
    /// <summary>
    /// Static, so it pulls its services from the service locator. It needs the user's Outlook
    /// calendar flag to be true, CRUD permission on both external calendar objects, and every field
    /// of both editable. Any exception, including a failed lookup, yields false.
    /// </summary>
    public static bool IsAllowedOutlookCalendar()
    {
        try
        {
            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            var authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
            var user=DataServiceUtils.GetObjectFromId("user__sys",authProvider.UserId) as MUser;
            
            // Fails when the lookup returned null, something other than MUser, or a flag that is
            // not true.
            if (user is not {enable_ms_outlook_calendar__v: true}) return false;
            if (!metadataProvider.HasCrudPermissions("external_calendar__v")) return false;
            if (!metadataProvider.HasCrudPermissions("external_calendar_event__v")) return false;
            if (!metadataProvider.HasAllFieldsEditable("external_calendar__v") ||
                !metadataProvider.HasAllFieldsEditable("external_calendar_event__v")) return false;

            return true;
        }
        catch (Exception _)
        {
            return false;
        }
    }

    /// <summary>
    /// The view counts as busy while any login or logout command runs, while authentication is in
    /// progress, or while the vault-authenticated stream reports true.
    /// </summary>
    protected override IList<IObservable<bool>> GetBusyCommands()
    {
        return base.GetBusyCommands()
            .AddAll(LogIn.IsExecuting,
                LogOut.IsExecuting,
                NonInteractiveLogIn.IsExecuting, 
                _authService.IsAuthenticatingObservable, AuthProvider.IsVaultAuthenticatedObservable);
    }

    #region Private Methods
    /// <summary>
    /// Clears the last error, then authenticates the username. On success it saves the user to
    /// settings, caches the returned vaults per user id, and hands them to vault selection. The
    /// result is true only when a vault was auto-selected.
    /// </summary>
    private async Task<bool> LogInAsync()
    {
        ClearErrorMessage();

        var result = await _authService.Authenticate(Username);

        if (result.ErrorCode == AuthErrorCode.None)
        {
            UpdateAppSettings(result.UserId);
            await _appSettingsService.SaveSettingsAsync();

            // Materialized once, because the list is both stored locally and filtered below.
            var vaults = result.Vaults.ToList();

            await _userVaultsLocalStorageManager.SetUserVaultsToLocalStorage(result.UserId, vaults);
            return UpdateVaultsAndSelectVaultIfNeeded(vaults);
        }

        // An unknown username returns false without showing any message.
        if(result.ErrorCode == AuthErrorCode.UnknownUserName)
            return false;

        // Maps the error code to a message: UnableToConnect gives cannot-connect,
        // ClientRegistrationFailed gives no-application-configured, and any other code gives the
        // generic vault-login failure.
        var errorMessage = result.ErrorCode == AuthErrorCode.UnableToConnect
            ? _localizationService.GetLocalizedText(LocalizedMessageType.Error_CannotConnectURL)
            : result.ErrorCode == AuthErrorCode.ClientRegistrationFailed
                ? _localizationService.GetLocalizedText(LocalizedMessageType.Error_NoApplicationConfigured)
                : _localizationService.GetLocalizedText(LocalizedMessageType.Error_VaultLoginFailed);

        DisplayError(errorMessage);
        return false;
    }

    /// <summary>
    /// Fallback used when the server is unreachable. It rebuilds an offline auth result from the
    /// user id and vaults cached by an earlier online login.
    /// </summary>
    private bool PerformOfflineLogin()
    {
        // The user id is looked up from local storage by the current username, so a user who has
        // never logged in online cannot log in offline.
        var userId = _authLocalStorageManager.GetUserIdFromLocalStorage(Username);

        if (string.IsNullOrEmpty(userId))
        {
            DisplayError(_localizationService.GetLocalizedText(LocalizedMessageType.Error_NoApplicationConfigured));
            return false;
        }

        // Settings are updated before the vault check, so they hold this user even when the check
        // below fails.
        UpdateAppSettings(userId);
        var vaults = _userVaultsLocalStorageManager.GetUserVaultsFromLocalStorage(userId);

        if (vaults?.Count == 0)
        {
            DisplayError(_localizationService.GetLocalizedText(LocalizedMessageType.Error_CannotConnectURL));
            return false;
        }

        // The auth provider is given a result marked Offline, so the rest of the app can tell it
        // is not a live session.
        AuthProvider.SetOfflineAuthResult(new AuthResult(Username, userId, vaults, AuthErrorCode.Offline));
        return UpdateVaultsAndSelectVaultIfNeeded(vaults, true);
    }

    private void UpdateAppSettings(string userId)
    {
        _appSettingsService.AppSettingsProvider.UserName = Username;
        _appSettingsService.AppSettingsProvider.UserId = userId;
    }

    /// <summary>
    /// Shared by the online and offline paths. Returns true only when exactly one vault could be
    /// selected automatically; otherwise the user picks a vault.
    /// </summary>
    private bool UpdateVaultsAndSelectVaultIfNeeded(List<Vault> vaults, bool isOfflineMode = false)
    {
        VaultSelectionVM.IsOfflineMode = isOfflineMode;
        // The old list is cleared first, so vaults from a previous attempt don't remain even when
        // this call returns early.
        VaultSelectionVM.SetVaults(null);

        if (vaults == null || !vaults.Any())
            return false;

        foreach (var vault in vaults)
        {
            // Must run before filtering and sorting, which read IsValid and IsSynced.
            vault.CheckSyncStatus();
        }

        // Drops invalid vaults, puts synced vaults first, then sorts by name. For example, B
        // (synced), A (not synced) and C (synced) become B, C, A.
        var usableVaults = vaults.Where(vault => vault.IsValid).OrderByDescending(vault => vault.IsSynced)
            .ThenBy(vault => vault.Name).ToList();
        VaultSelectionVM.SetVaults(usableVaults);

        // Auto-selects only when one usable vault remains and, offline, only if that vault is
        // synced. A single unsynced vault while offline goes to the selection view instead.
        if (usableVaults.Count == 1 &&
            (!isOfflineMode || usableVaults.First().IsSynced))
        {
            // Activated before its select command runs, so its subscriptions exist when the
            // selection is processed.
            VaultSelectionVM.Activator.Activate();
            VaultSelectionVM.SelectVaultCommand?.ExecuteSafe(VaultSelectionVM.Vaults.FirstOrDefault());
            return true;
        }

        // Several vaults, or one unsynced offline vault, leave the choice to the user.
        ViewMode = VaultLogInViewMode.VaultSelection;
        return false;
    }

    /// <summary>
    /// Marshals onto the UI thread because it is called from async login paths.
    /// </summary>
    private void DisplayError(string uiString)
    {
        _uiDispatcherProvider.RunOnUIAsync(() => { ErrorMessage = uiString; });
    }
    
    /// <summary>
    /// Clears the whole session, so going back makes the next login start from scratch.
    /// </summary>
    private void GoBackToLoginView()
    {
        _authService.ClearSession();
        ViewMode = VaultLogInViewMode.LogIn;
    }

    /// <summary>
    /// Clears only the chosen vault and keeps the user session, so another vault can be picked
    /// without logging in again.
    /// </summary>
    private void GoBackToVaultSelectionView()
    {
        AuthProvider.ClearVaultInfo();
        ViewMode = VaultLogInViewMode.VaultSelection;
    }

    /// <summary>
    /// Logout succeeds only if ending call mode and closing the app both return true. Exceptions
    /// are logged, and the method returns whatever retVal held when the exception was thrown.
    /// </summary>
    private async Task<bool> LogOutAsync()
    {
        var retVal = false;

        try
        {
            var callSvc = ServiceLocator.Current.GetInstance<ICallReportService>();
            // Set before ending call mode, and put back to false when either step declines.
            callSvc.AppIsQuitting = true;

            var endCalllModeResult = await callSvc.EndCallMode();

            retVal = endCalllModeResult;

            var closeAppResult = await ServiceLocator.Current.GetInstance<INavigationServiceBase>().CloseApp();

            retVal = retVal && closeAppResult;

            if (retVal)
            {
                // Marks the logout as manual, deletes the session and its renewal token, clears
                // the login time and sets the app window inactive.
                AuthProvider.IsManuallyLoggedOut = true;
                await _authService.DeleteSessionAndSessionRenewalToken();
                RunTimeInfo.LoginCompleteDateTime = null;
                _appStateProvider.UpdateState(AppZone.AppWindow, AppState.Inactive);
            }
            else
                callSvc.AppIsQuitting = false;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        return retVal;
    }

    /// <summary>
    /// Forces a re-authentication check. On success it prepares the auth database and stores login
    /// info on the UI thread, as the silent login does.
    /// </summary>
    public async Task<bool> AttemptReauthenticate()
    {
        var retVal = await _authService.EnsureAuthenticated(true);

        if (retVal)
        {
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
            {
                _authDatabaseService.InitializeDatabaseWithAuth();
                await _authDatabaseService.StoreLoginInfo();
            });

            return true;
        }

        return false;
    }

    /// <summary>
    /// Requires the saved vault DNS, vault id and user id, plus a username; if any is empty it
    /// returns false without calling the server. Any exception is logged and also returns false.
    /// </summary>
    private async Task<bool> AttemptNonInteractiveLogin()
    {
        try
        {
            var vaultDomain = _appSettingsService.AppSettingsProvider.VaultDns;
            var vaultId = _appSettingsService.AppSettingsProvider.VaultId;
            var userId = _appSettingsService.AppSettingsProvider.UserId;

            if (!string.IsNullOrEmpty(vaultDomain) &&
                !string.IsNullOrEmpty(vaultId) &&
                !string.IsNullOrEmpty(userId) &&
                !string.IsNullOrEmpty(Username))
            {
                var result = await _authService.AuthenticateNonInteractive(Username, vaultDomain, vaultId, userId);

                // A connection failure or an Offline result switches to the offline login, whose
                // result is returned.
                if (result.ErrorCode is AuthErrorCode.UnableToConnect or AuthErrorCode.Offline)
                {
                    return PerformOfflineLogin();
                }

                // Authenticate Vault
                if (result.ErrorCode == AuthErrorCode.None)
                {
                    // Only the vault saved in settings is used. If the server no longer lists it,
                    // or its vault authentication fails, the method returns false and the user
                    // logs in interactively.
                    var vault = result.Vaults.Where(v => v.Id == vaultId).FirstOrDefault();
                    if (vault != null)
                    {
                        var vaultAuthResult = await _authService.VaultAuthenticate(vault);
                        if (vaultAuthResult.ErrorCode == VaultAuthErrorCode.None)
                        {
                            // Same database setup as AttemptReauthenticate, run on the UI thread.
                            await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
                            {
                                _authDatabaseService.InitializeDatabaseWithAuth();
                                await _authDatabaseService.StoreLoginInfo();
                            });
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            return false;
        }
    }

    private async Task<bool> QuitAsync()
    {
        return await Task.FromResult(false);
    }

    /// <summary>
    /// Preselects the username saved in settings. When the history has a matching entry (by
    /// IsSameAs), that entry's own spelling is used; otherwise the saved name is used even though
    /// it is not in the list.
    /// </summary>
    private void LoadUserNames()
    {
        var userNamesHistory = _authLocalStorageManager.GetAllUserNamesFromHistoryEntry();
        UserNames = new ObservableCollection<string>(userNamesHistory);

        var existingUser = userNamesHistory.FirstOrDefault(x => x.IsSameAs(_appSettingsService.AppSettingsProvider.UserName));
        if (existingUser != null)
            Username = existingUser;
        else
            Username = _appSettingsService.AppSettingsProvider.UserName;
    }
    /// <summary>
    /// Builds the domain list from the three fixed domains plus the provider default. It then picks
    /// the initial domain in this order: the stored debug option; the provider default when the
    /// option is unset; the app-settings domain when the value is still null; then the auth
    /// settings' default URL.
    /// </summary>
    private void InitTestingMode()
    {
        AuthDomains.Clear();
        AuthDomains.AddRange([DOMAIN_PROD,DOMAIN_DEV,DOMAIN_QA]);
        var domainOption = _debugOptionsProvider.GetDebugOptionValue(OptionName.AuthorizationDomain);
        var defaultToUse = domainOption;
        if (_debugOptionsProvider.DefaultAuthorizationDomain is {} defaultAuthorizationDomain && defaultAuthorizationDomain.IsSomething())
        {
            AuthDomains.AddIfNotContains(defaultAuthorizationDomain);
            //if the option is not set, use the setting, appsetting or default
            if (domainOption.IsNothing())
                defaultToUse = defaultAuthorizationDomain;
        }

        // ??= replaces only a null value, while the following check uses IsNothing.
        defaultToUse??=_appSettingsService.AppSettingsProvider.AuthorizationDomain;
        
        if (defaultToUse.IsNothing())
            defaultToUse = _authSettings.DefaultAuthUrl;

        // With the scheme stripped, a URL taken from settings compares against the scheme-less
        // entries in AuthDomains.
        defaultToUse = defaultToUse.StripScheme();
         
        // Adds the chosen value if it is not already listed, so the selection always has a
        // matching entry.
        if (!string.IsNullOrWhiteSpace(defaultToUse) && !AuthDomains.Contains(defaultToUse))
            AuthDomains.Add(defaultToUse);

        SelectedAuthDomain = defaultToUse;
    }
    #endregion
}
