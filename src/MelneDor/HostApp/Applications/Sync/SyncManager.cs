/*
 * Runs the start-up sync and then routes the app to the library or back to sign-in. Init
 * initializes the HPCR service; on failure it marks the error and calls syncFinished(false),
 * otherwise it prepares the media library root view model and calls syncFinished(true).
 * syncFinished first waits for any browser installer that is still running. On success it then
 * initializes the media library. On failure it clears the session and cached auth state and shows
 * the sign-in window with an error. The shared stopwatch is restarted in Init and stopped in
 * syncFinished, which logs the elapsed seconds and raises SyncFinished.
 */
using CommonServiceLocator;
using ReactiveUI;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.Views.Features;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using SeltaVo.Service;

namespace MelneDor.HostApp.Applications.Sync
{
    public class SyncManager : ReactiveObject, ISyncManager
    {
        /// <summary>
        /// Receives the sync duration message written at the end of syncFinished.
        /// </summary>
        private readonly ILogWrapper _logger;
        private ILocalizationService _messageService;

        private readonly IBrowserInstallerService _browserInstallerService;
        private readonly ICrmWindowProvider _windowProvider;

        /// <summary>
        /// Set to true when HPCR initialization fails, and rewritten by syncFinished from its
        /// success argument; exposed read-only through IsSyncError.
        /// </summary>
        bool _isSyncError = false;

        public event SyncFinishedDelegate SyncFinished;

        public bool _isSyncing;

        /// <summary>
        /// Stays true from the start of Init until its last step, or until HPCR initialization
        /// fails; the setter goes through RaiseAndSetIfChangedTS so bound views receive change
        /// notifications.
        /// </summary>
        public bool IsSyncing
        {
            get =>
                _isSyncing;
            set =>
                this.RaiseAndSetIfChangedTS(ref _isSyncing, value);
        }

        public bool IsSyncError { get => _isSyncError; }

        /// <summary>
        /// Shared across both methods: Init restarts it and syncFinished stops it, so the logged
        /// time covers initialization plus the finishing work.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();
        private const int InterlockedFalse = 0;

        public SyncManager(ILogWrapper logger, ILocalizationService messageService, IBrowserInstallerService browserInstallerService, ICrmWindowProvider windowProvider)
        {
            _logger = logger;
            _messageService = messageService;
            _browserInstallerService = browserInstallerService;
            _windowProvider = windowProvider;
        }

        /// <summary>
        /// Entry point of the sync. It resolves its collaborators through the service locator at
        /// call time rather than through the constructor.
        /// </summary>
        public async Task Init()
        {
            stopwatch.Restart();
            IHpcrService hpcrInit = ServiceLocator.Current.GetInstance<IHpcrService>();
            IsSyncing = true;

            // A false result from InitializeHPCR takes the failure path: the flags are reset and
            // syncFinished(false) sends the user back to sign-in.
            if (!(await hpcrInit.InitializeHPCR(null)))
            {
                IsSyncing = false;
                _isSyncError = true;
                syncFinished(false);
                return;
            }

            var rootMediaVM = ServiceLocator.Current.GetInstance<IMediaLibraryRootVM>();
            rootMediaVM.InitBottomNavBarItems();

            // InitializationComplete is set through the dispatcher helper so that the view model
            // is changed on the UI thread.
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(new Action(() =>
            {
                rootMediaVM.InitializationComplete = true;
            }));

            syncFinished(true);

            // The search index is built only on the success path, after syncFinished(true) has
            // been called.
            ServiceLocator.Current.GetInstance<IDataBaseUtils>().BuildSearchIndex();

            IsSyncing = false;
            // Tells the auth provider that the sync has completed; the failure path returns before
            // reaching this call.
            ServiceLocator.Current.GetInstance<IMSAuthProvider>().SetIsSyncCompleted(true);
        }

        /// <summary>
        /// Shared end point for both outcomes of Init; the bool chooses between opening the library
        /// and resetting to sign-in.
        /// </summary>
        private async Task syncFinished(bool isSyncSuccessful)
        {
            // If we are installing a maintenance update, wait until that is done
            // to launch the main window
            if (_browserInstallerService?.IsInstalling ?? false)
            {
                await _browserInstallerService?.WaitForInstallerToFinish();
            }

            // For example, isSyncSuccessful false gives _isSyncError true.
            _isSyncError = isSyncSuccessful == false;
            if (isSyncSuccessful)
            {
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(new Action(() =>
                {
                    var mediaLibraryViewModel = ServiceLocator.Current.GetInstance<IMediaLibraryViewModel>();
                    mediaLibraryViewModel.InitializeLibrary();
                }));
            }
            else
            {
                // Deletes the session and its renewal token, and clears metadata, vault info and
                // sync errors, so that the next sign-in starts with no state left from the failed
                // sync.
                await  ServiceLocator.Current.GetInstance<IAuthService>().DeleteSessionAndSessionRenewalToken();
                ServiceLocator.Current.GetInstance<IMetadataProvider>().Clear();
                ServiceLocator.Current.GetInstance<IAuthProvider>().ClearVaultInfo();
                await ServiceLocator.Current.GetInstance<IHpcrService>().ClearSyncErrors();
                // Hides the splash window, shows sign-in and makes sign-in the root zone before
                // the error message is raised on it.
                _windowProvider.Hide(AppWindowType.Splash);
                _windowProvider.Show(AppWindowType.SignIn);
                _windowProvider.SetRootZone(AppWindowType.SignIn);

                // Bringing the root to front and showing the localized "sync is not complete"
                // message run through the UI dispatcher.
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(new Action(() =>
                {
                    _windowProvider.BringRootToFront();
                    _windowProvider.ShowErrorMessage(_messageService.GetLocalizedText(LocalizedMessageType.SyncIsNotComplete));
                }));
            }

            // Both outcomes reach this point, so the elapsed time is logged and SyncFinished is
            // raised after success and after failure alike.
            stopwatch.Stop();
            _logger.Info($"Sync finished in {stopwatch.Elapsed.TotalSeconds} seconds");
            SyncFinished?.Invoke();
        }
    }
}
