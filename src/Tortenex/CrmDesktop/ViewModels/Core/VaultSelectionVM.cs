/*
 * Drives the choice of a vault. SetVaults wraps each Vault in a VaultVM, and SelectVaultCommand
 * runs DoSelectVault, which clears the previous error and branches on IsOfflineMode. Online, the
 * vault is authenticated, a session is requested when a device id exists, settings are saved, the
 * auth database is initialised and login info is stored. Offline, only a vault already marked
 * synced is accepted, and an offline success result is recorded. Failures set ErrorMessage on the
 * UI dispatcher, and a subscription turns each non-empty message into a prompt window and then
 * clears it.
 */
using System;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Models.Auth;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.ViewModels;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Wrappers;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Tortenex.CrmDesktop.ViewModels.Core
{
    public class VaultSelectionVM : ViewModelBase
    {
        private readonly IAuthService _authService;
        private readonly ISyncLaunchService _syncLaunchService;
        private readonly IAuthDatabaseService _authDatabaseService;
        private readonly IAuthTokenService _tokenService;
        private readonly IAuthProvider _authProvider;
        private readonly ILogWrapper _logger;
        private readonly IAppSettingsService _appSettingsService;
        private readonly IUIDispatcherProvider _uiDispatcherProvider;
        private readonly ILocalizationService _localizationService;
        private readonly INetworkWrapper _networkWrapper;

        public System.Windows.Input.ICommand GoBackCommand { get; }
        public ReactiveCommand<VaultVM, bool> SelectVaultCommand { get; }

        /// <summary>
        /// DoSelectVault reads this on every run, so a change affects the next selection.
        /// </summary>
        public bool IsOfflineMode { get; set; }

        /// <summary>
        /// Set through DisplayError on the UI dispatcher, or reset to empty. The constructor's
        /// subscription reacts to its change notifications.
        /// </summary>
        [Reactive] public string ErrorMessage { get; private set; }

        public ObservableCollection<VaultVM> Vaults { get; } = new();

        public VaultSelectionVM(
            ILogWrapper logger,
            ILocalizationService localizationService,
            IAppSettingsService appSettingsService,
            IUIDispatcherProvider uiDispatcherProvider,
            IAuthService authService,
            IAuthTokenService tokenService,
            IAuthProvider authProvider,
            ISyncLaunchService syncLaunchService,
            IAuthDatabaseService authDatabaseService,
            INetworkWrapper networkWrapper,
            Action goBackAction)
		{
            _logger = logger;
            _localizationService = localizationService;
            _appSettingsService = appSettingsService;
            _uiDispatcherProvider = uiDispatcherProvider;
            _authService = authService;
            _tokenService = tokenService;
            _authProvider = authProvider;
            _syncLaunchService = syncLaunchService;
            _authDatabaseService = authDatabaseService;
            _networkWrapper = networkWrapper;

            GoBackCommand = new RelayCommand(goBackAction);
            // The command yields true only when the chosen vault was accepted. Its IsExecuting
            // stream feeds the busy state through GetBusyCommands.
            SelectVaultCommand = ReactiveCommand.CreateFromTask<VaultVM, bool>(vault =>
            { 
                return DoSelectVault(vault);
            });

            // Subscribes to display the sign in error pop up replacing dialogService.ShowError(.) as this may be called from a background thread and may not display.
            this.WhenAnyValue(vm => vm.ErrorMessage)
            .Where(errorMessage => !string.IsNullOrEmpty(errorMessage))
            .Subscribe(ShowSignInError);
        }

        /// <summary>
        /// Replaces the whole list. A null argument just leaves it empty.
        /// </summary>
        public void SetVaults(IEnumerable<Vault> vaults)
        {
            Vaults.Clear();
            if (vaults != null)
            {
                Vaults.AddRange(vaults.Select(id => new VaultVM(id)));
            }
        }

        public void ClearErrorMessage()
        {
            ErrorMessage = string.Empty;
        }

        private async Task<bool> DoSelectVault(VaultVM vaultVM)
		{
            // Clearing first means a repeated identical error is still a property change, so
            // WhenAnyValue emits it again and the prompt reappears.
            ClearErrorMessage();

            // A null vault fails without showing any error.
            if (vaultVM == null)
			{
                return false;
			}

            return IsOfflineMode ? await PerformSelectVaultOffline(vaultVM) : await PerformSelectVaultOnline(vaultVM);
        }

        private bool IsNetworkAvailable()
        {
            return _networkWrapper.IsNetworkAvailable();
        }

        private async Task<bool> PerformSelectVaultOnline(VaultVM vaultVM)
        {
            var authResult = await _authService.VaultAuthenticate(vaultVM.Vault);
            // Only Success counts. Any other code shows the generic vault error.
            var isSuccess = authResult.ErrorCode == VaultAuthErrorCode.Success;

            if (isSuccess)
            {
                // send priming request to retrieve token
                var deviceId = string.IsNullOrEmpty(_tokenService.DeviceId)
                    ? await _tokenService.RetrieveCredentialAsync(CredentialType.DeviceId)
                    : _tokenService.DeviceId;

                // Without a device id no session is requested, but the selection still succeeds
                // and the database steps still run.
                if (!string.IsNullOrEmpty(deviceId))
                {
                    // The bool result is ignored. A failed session request is only logged and does
                    // not fail the selection.
                    await RequestLongLivedToken(vaultVM, deviceId);
                }

                // The database is initialised before StoreLoginInfo, which is awaited, so the
                // command finishes only after the login info is stored.
                _authDatabaseService.InitializeDatabaseWithAuth();
                
                await _authDatabaseService.StoreLoginInfo();
            }
            else
            {
                DisplayError(_localizationService.GetLocalizedText(LocalizedMessageType.VAULT_ERROR));
            }

            return isSuccess;
        }

        private async Task<bool> PerformSelectVaultOffline(VaultVM vaultVM)
        {
            // No authentication call is made offline; the vault's IsSynced flag alone decides.
            if (!vaultVM.Vault.IsSynced)
            {
                DisplayError(_localizationService.GetLocalizedText(LocalizedMessageType.SELECTED_VAULT_HAS_NOT_BEEN_SYNCED));
                return false;
            }
            else
            {
                // The offline success result is placed on the auth provider before the database is
                // initialised.
                _authProvider.SetOfflineVaultAuthResult(new VaultAuthResult(VaultAuthErrorCode.OfflineSuccess, String.Empty, vaultVM.Vault));
                _authDatabaseService.InitializeDatabaseWithAuth();
            }

            return true;
        }

        private async Task<bool> RequestLongLivedToken(VaultVM vaultVM, string deviceId)
        {
            try
            {
                var vaultDns = new Uri(vaultVM?.Vault?.Url).Host;

                _appSettingsService.AppSettingsProvider.VaultDns = vaultDns;
                _appSettingsService.AppSettingsProvider.VaultId = vaultVM?.Vault.Id;

                // Settings are saved before the session request, so VaultDns and VaultId persist
                // even if the request throws or AuthProfile is null.
                await _appSettingsService.SaveSettingsAsync();

                if (null != _authProvider.AuthProfile)
                {
                    await _authService.RequestSession(_tokenService.AccessToken, _authProvider.AuthProfile, deviceId, vaultDns);
                    return true;
                }
                else
                {
                    _logger.Error($"Null AuthProfile when attempting to request session_renewal_token.");
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Exception when attempting to request session_renewal_token: {e}");
            }

            return false;
        }

        private void ShowSignInError(string errorMessage)
        {
            // The window service is resolved from the global service locator on each call.
            var dialogService = ServiceLocator.Current.GetInstance<IWindowService>();
            var title = _localizationService.GetLocalizedText(LocalizedMessageType.VAULT_SELECTION);
            var buttonInfo = _localizationService.GetLocalizedText(LocalizedMessageType.OK_BUTTON);
            var userPromptInfo = new UserPromptInfo(title, errorMessage, buttonInfo);
            dialogService.ShowUserPromptWindow(userPromptInfo);
            
            // Resetting to empty lets the same message raise the prompt again later. The Where
            // filter ignores the empty value.
            ClearErrorMessage();
        }

        private void DisplayError(string uiString)
        {
            // The task is not awaited, so the calling select method can return before ErrorMessage
            // is set. The prompt subscription runs on the UI thread.
            _uiDispatcherProvider.RunOnUIAsync(() => { ErrorMessage = uiString; });
        }

        protected override IList<IObservable<bool>> GetBusyCommands()
        {
            // Marks the view busy while a selection runs, alongside the base class's streams.
            return base.GetBusyCommands().AddAll(new []
            {
                SelectVaultCommand.IsExecuting
            });
        }
    }

    /// <summary>
    /// Display wrapper whose Name and IsSynced read through to the wrapped Vault.
    /// </summary>
    public class VaultVM : ViewModelBase
    {
        public Vault Vault { get; }

        public string Name => Vault.Name;

        public bool IsSynced
        {
            get => Vault.IsSynced;
            set
            {
                // Writes through to the wrapped Vault object, then raises PropertyChanged for
                // IsSynced.
                Vault.IsSynced = value;
                this.RaisePropertyChanged();
            }
        }

        public VaultVM(Vault vault)
        {
            Vault = vault;
            // Assigns the vault's own value back, which leaves the Vault unchanged but raises a
            // change notification.
            IsSynced = vault.IsSynced;
        }
    }
}
