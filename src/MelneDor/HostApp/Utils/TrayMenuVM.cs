/*
 * Builds the tray icon's context menu and keeps it current. The constructor wires the commands
 * that need only injected services and subscribes to call-mode start and end events. Activated
 * must run afterwards: it resolves the media library view model, creates the download and update
 * commands from it, and subscribes to message, authentication, app-state, call-window and
 * command-availability changes. Most of those changes lead to RefreshOptions, which reloads the
 * localized labels and rebuilds the whole option list from the current call-mode flags. Quit, the
 * banner toggle and download-all do their own work here; the other commands hand off to other view
 * models or providers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Prism.Events;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.Views.Features;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Downloads;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using SeltaVo.Settings;

namespace MelneDor.HostApp.Utils
{
    public class TrayMenuVM : ViewModelBase, ITrayMenuVM
    {
        private ObservableAsPropertyHelper<bool> _CanUpdateNow;
        private IAppStateProvider _appStateProvider;
        private IMessageService _messageService;
        private ISyncManager _syncManager;
        private readonly IAuthProvider _authProvider;
        private IPresentationDownloadController _presentationDownloadController;
        private ICallReportService _callReportService;
        private ICallModeVM _callModeVM;
        private ILogWrapper _logger;
        private IEventAggregator _eventAggregator;
        private IMediaLibraryRootVM _mediaLibraryRootVM;
        private ICrmWindowProvider _windowProvider;
        private IAppUpdateStateProvider _appUpdateStateProvider;
        private IWindowsTrayService _windowsTrayService;
        /// <summary>
        /// Localized hide and show texts, cached by UpdateLabels and chosen between by
        /// UpdateToggleBannerLabel depending on whether the call window is showing.
        /// </summary>
        private string _HideBannerLabel;
        private string _ShowBannerLabel;

        public ReactiveCommand<Unit, WindowOperationResult> BringRootWindowToFrontCmd { get; }
        public ReactiveCommand<Unit, Unit> DownloadAllMediaCmd { get; private set; }
        public ReactiveCommand<Unit, Unit> UpdateNowCmd { get; private set; }
        public ReactiveCommand<Unit, bool> LogOutCmd { get; set; }
        public ReactiveCommand<Unit, Unit> ToggleBannerCmd { get; }
        public ReactiveCommand<Unit, ExecResult> EndCallCmd { get; }
        public ReactiveCommand<Unit, Unit> QuitCmd { get; }

        [Reactive] public string DownloadAllMediaLabel { get; private set; }
        [Reactive] public string SyncLabel { get; private set; }
        [Reactive] public string UpdateNowLabel { get; private set; }
        [Reactive] public string LogOutLabel { get; private set; }
        [Reactive] public string AccountNameLabel { get; private set; }
        [Reactive] public string CallNameLabel { get; private set; }
        [Reactive] public string ToggleBannerLabel { get; private set; }
        [Reactive] public string QuitLabel { get; private set; }
        [Reactive] public string VersionLabel { get; private set; }
        [Reactive] public string EndCallLabel { get; private set; }

        public bool CanUpdateNow => _CanUpdateNow?.Value == true;
        [Reactive] public bool IsUpdateNowShowing { get; private set; }
        [Reactive] public bool IsCallModeActive { get; set; }
        /// <summary>
        /// True only for an active call whose status has no CallId; such calls get no account or
        /// call name rows in the menu.
        /// </summary>
        [Reactive] public bool IsSave4LaterCall { get; private set; }

        public TrayMenuVM(
            IAppStateProvider appStateProvider,
            IAuthProvider authProvider,
            IMessageService messageService,
            ISyncManager sync,
            IPresentationDownloadController presentationDownloadController,
            ICallReportService callReportService,
            ICallModeVM callModeVM,
            ILogWrapper logger,
            IEventAggregator eventAggregator,
            ICrmWindowProvider windowProvider,
            IAppUpdateStateProvider appUpdateStateProvider,
            IWindowsTrayService windowsTrayService)
        {
            _appStateProvider = appStateProvider;
            _authProvider = authProvider;
            _messageService = messageService;
            _syncManager = sync;
            _presentationDownloadController = presentationDownloadController;
            _callReportService = callReportService;
            _callModeVM = callModeVM;
            _logger = logger;
            _eventAggregator = eventAggregator;
            _windowProvider = windowProvider;
            _appUpdateStateProvider = appUpdateStateProvider;
            _windowsTrayService = windowsTrayService;

            // These commands depend only on injected services, so they exist from construction;
            // the download and update commands are created in Activated instead.
            BringRootWindowToFrontCmd = ReactiveCommand.Create(() => _windowProvider.BringRootToFront());
            ToggleBannerCmd = ReactiveCommand.Create(ToggleCallBanner);
            EndCallCmd = ReactiveCommand.CreateFromTask(() => _callModeVM.EndCall(true));
            QuitCmd = ReactiveCommand.CreateFromTask(Quit);

            // Call-mode start and end arrive through the event aggregator with the call status,
            // and each one switches the menu and the tray icon through ToggleCallMode.
            _eventAggregator.GetEvent<CallModeStartedEvent>().Subscribe(x => ToggleCallMode(true, x));
            _eventAggregator.GetEvent<CallModeEndedEvent>().Subscribe(x => ToggleCallMode(false, x));
        }

        public void Activated(CompositeDisposable disposable)
        {
            // The media library view model is resolved here rather than injected. UpdateNowCmd
            // reuses the top bar's own command, so its availability is the top bar's.
            _mediaLibraryRootVM = ServiceLocator.Current.GetInstance<IMediaLibraryRootVM>();

            UpdateNowCmd = _mediaLibraryRootVM.MediaLibraryTopBarViewModel.UpdateNow;
            // Download-all is enabled exactly when the media library top bar's download-all button
            // is enabled.
            DownloadAllMediaCmd = ReactiveCommand.Create(() => DownloadAllMedia(), _mediaLibraryRootVM.WhenAnyValue(vm => vm.MediaLibraryTopBarViewModel.IsDownloadAllButtonEnabled).Select(x => x));

            // CombineLatest waits until each of the three sources has produced a value. After
            // that, any change to the message count, the authentication state or the app state
            // rebuilds the menu, and the combined value itself is ignored.
            _messageService.WhenAnyValue(x => x.MessageUpdateCount)
                .CombineLatest(
                    _authProvider.IsAuthenticatedObservable.WhenAnyValue(x => x),
                    _appStateProvider.WhenAnyValue(x => x.AppState),
                    (_, _, _) => true)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => RefreshOptions())
                .DisposeWith(disposable);

            _callModeVM.WhenAnyValue(vm => vm.IsShowing)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => UpdateToggleBannerLabel(x))
                .DisposeWith(disposable);

            // Mirrors the top bar's update availability; RefreshOptions shows the update entry
            // only while this is true.
            _mediaLibraryRootVM.MediaLibraryViewModel.WhenAnyValue(vm => vm.MediaLibraryTopBarVM.CanUpdateNow)
                .Subscribe(x => IsUpdateNowShowing = x)
                .DisposeWith(disposable);

            // A change in any command's availability rebuilds the menu. Skip(5) drops the first
            // five values, one for each merged stream. The 50 ms throttle collapses bursts: three
            // changes within 20 ms give a single refresh, 50 ms after the last change.
            Observable.Merge(
                    DownloadAllMediaCmd.CanExecute,
                    UpdateNowCmd.CanExecute,
                    LogOutCmd.CanExecute,
                    ToggleBannerCmd.CanExecute,
                    EndCallCmd.CanExecute).Skip(5)
                .Throttle(TimeSpan.FromMilliseconds(50))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    RefreshOptions();
                })
                .DisposeWith(disposable);

            _authProvider.IsVaultAuthenticatedObservable
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => RefreshOptions())
                .DisposeWith(disposable);

            // Builds the menu once right away, so it is filled without waiting for a change
            // notification.
            RefreshOptions();
        }

        private void UpdateToggleBannerLabel(bool isCallWindowShowing)
        {
            // ToggleBannerLabel is set only here, not in UpdateLabels, so it follows the call
            // window's visibility: a showing window offers the hide text, a hidden one the show
            // text.
            ToggleBannerLabel = isCallWindowShowing ? _HideBannerLabel : _ShowBannerLabel;
            RefreshOptions();
        }

        public void RefreshOptions()
        {
            // The context menu is allowed only for an authenticated user, but the options are
            // rebuilt either way.
            _windowsTrayService.AllowContextMenu = _authProvider.IsAuthenticated;

            // Labels are reloaded on every refresh, so catalog changes and the current call's
            // account and call names appear in the menu.
            UpdateLabels();
            var options = new List<WindowsTrayOption>();

            // index numbers the options in the order they are added, so positions shift with the
            // mode. Outside call mode with an update available: 0 download, 1 update, 2 separator,
            // 3 log out, 4 separator, 5 quit, 6 version. In call mode with a CallId and no update:
            // 0 account, 1 call name, 2 separator, 3 banner toggle, 4 end call, 5 separator.
            int index = 0;
            if (!IsCallModeActive)
            {
                options.Add(new WindowsTrayOption(index++, DownloadAllMediaLabel, DownloadAllMediaCmd));
            }

            if (IsUpdateNowShowing)
            {
                options.Add(new WindowsTrayOption(index++, UpdateNowLabel, UpdateNowCmd));
            }

            if (IsCallModeActive && !IsSave4LaterCall)
            {
                // Entries with a label but no command only display information.
                options.Add(new WindowsTrayOption(index++, AccountNameLabel, null));
                options.Add(new WindowsTrayOption(index++, CallNameLabel, null));
                options.Add(new WindowsTrayOption(index++, null, null));
            }

            if (IsCallModeActive)
            {
                options.Add(new WindowsTrayOption(index++, ToggleBannerLabel, ToggleBannerCmd));
                options.Add(new WindowsTrayOption(index++, EndCallLabel, EndCallCmd));
            }

            if (!IsCallModeActive)
            {
                options.Add(new WindowsTrayOption(index++, null, null));
                options.Add(new WindowsTrayOption(index++, LogOutLabel, LogOutCmd));
            }

            // This separator is always added. In call mode it follows the end call entry.
            options.Add(new WindowsTrayOption(index++, null, null));

            if (!IsCallModeActive)
            {
                options.Add(new WindowsTrayOption(index++, QuitLabel, QuitCmd));
                options.Add(new WindowsTrayOption(index++, VersionLabel, null));
            }

            _windowsTrayService.SetAvailableOptions(options);
        }

        private void UpdateLabels()
        {

            DownloadAllMediaLabel = _messageService.GetMessageText("DOWNLOAD_ALL_MEDIA", MessageCatalogConstants.MSG_CAT_CLM, "Download All Media");
            SyncLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_SYNC_REFRESH, MessageCatalogConstants.MSG_CAT_SYNC, "Refresh");
            UpdateNowLabel = _messageService.GetMessageText("UPDATE_APP_NOW", MessageCatalogConstants.MSG_CAT_CLM, "Update now");
            // When ParentCall or its field is null, string.Format puts in an empty string, giving
            // just the label text with nothing after it.
            AccountNameLabel = string.Format(_messageService.GetMessageText("ACCOUNT_NAME", MessageCatalogConstants.MSG_CAT_CLM, "Account Name: {0}"), _callReportService?.ParentCall?.entity_display_name__v);
            CallNameLabel = string.Format(_messageService.GetMessageText("CALL_NAME", MessageCatalogConstants.MSG_CAT_CLM, "Call Name: {0}"), _callReportService?.ParentCall?.name__v);
            _HideBannerLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_HIDE_CALL_BANNER, MessageCatalogConstants.MSG_CAT_CLM, "Hide Banner");
            _ShowBannerLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SHOW_CALL_BANNER, MessageCatalogConstants.MSG_CAT_CLM, "Show Banner");
            QuitLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CORE2_QUIT_VAULT_CRM, MessageCatalogConstants.MSG_CAT_CORE2, "Quit Vault CRM");
            VersionLabel = _messageService.GetMessageText("VERSION", MessageCatalogConstants.MSG_CAT_CLM, "Version") + " " + RunTimeInfo.FormattedVersion;
            EndCallLabel = _messageService.GetMessageText("END_CALL_BUTTON", MessageCatalogConstants.MSG_CAT_CLM, "End Call");
            // The user's display name is read on every refresh from a provider resolved at that
            // moment; if Settings is null, the name part of the text stays empty.
            LogOutLabel = string.Format(_messageService.GetMessageText("LOG_OUT", MessageCatalogConstants.MSG_CAT_CLM, "Log Out {0}"), ServiceLocator.Current.GetInstance<IUserInfoProvider>().Settings?.UserDisplayName);
        }

        private void OpenMediaLibraryWindow()
        {
            _windowProvider.BringToFront(AppWindowType.MediaLibrary, false);
        }

        private void ToggleCallBanner()
        {
            // The IsShowing check and the show or hide call both run inside the UI-thread action,
            // so the choice matches the window's state at that moment.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                if (_callModeVM.IsShowing)
                {
                    _callModeVM.HideCallModeWindow(isUserTriggered: true);
                }
                else
                {
                    _callModeVM.ShowCallModeWindow(isUserTriggered: true);
                }
            });
        }

        private async Task Quit()
        {

            // If the unsaved-changes check returns false, the quit stops here before any state is
            // changed.
            if (!await ServiceLocator.Current.GetInstance<IClmPlayerService>().CheckForUnsavedChanges(true, false))
                return;

            try
            {
                DateTime startQuit = DateTime.Now;
                // AppIsQuitting is set before call mode ends, so that teardown can see the app is
                // quitting.
                _callReportService.AppIsQuitting = true;
                await _callReportService.EndCallMode();

                DateTime endQuit = DateTime.Now;
                // The call-mode teardown time is logged in seconds with three decimals in
                // invariant culture, so 2.5 s becomes "2.500" in any locale, along with the start
                // and end times as database strings.
                await ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog(EngageLogMessageType.WindowsQuitTime, endQuit.Subtract(startQuit).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture), LocalizationHelper.ConvertSourceDatetimeToDBString(startQuit), LocalizationHelper.ConvertSourceDatetimeToDBString(endQuit), null, null, null);

                // Only a successful close goes on to clean up the tray, let the media library
                // window close and kill the process on the UI thread. The return then skips the
                // flag reset below.
                bool quitSuccessful = await ServiceLocator.Current.GetInstance<INavigationServiceBase>().CloseApp();
                if (quitSuccessful)
                {
                    await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                    {
                        ServiceLocator.Current.GetInstance<IWindowsTrayService>()?.Cleanup();
                        ServiceLocator.Current.GetInstance<IMediaLibraryWindow>().AllowClose = true;
                        // Kill ends the process at once, so nothing placed after it in this action
                        // would run.
                        Process.GetCurrentProcess().Kill();
                    });
                    return;
                }

                // Quit was unsuccessful, for some reason.
                _callReportService.AppIsQuitting = false;
            }
            catch (Exception ex)
            {
                // A failure in teardown, log upload or closing is logged, and the quit ends there.
                _logger.Error(ex);
            }

        }

        private void DownloadAllMedia()
        {
            // The media library window is brought forward first. Then the top bar's download-all
            // command runs, and its button state is updated with the current all-downloaded flag.
            OpenMediaLibraryWindow();
            _mediaLibraryRootVM.MediaLibraryTopBarViewModel.DownloadAllCommand.Execute(null);
            _mediaLibraryRootVM.MediaLibraryTopBarViewModel.UpdateDownloadAllButton(_mediaLibraryRootVM.MediaLibraryTopBarViewModel.IsAllPresDownloaded, true, false);
        }

        private void UpdateNow()
        {
            _mediaLibraryRootVM.MediaLibraryTopBarViewModel.UpdateNow.ExecuteSafe();
        }

        private void ToggleCallMode(bool isCallModeActive, CallModeStatus callModeStatus)
        {
            IsCallModeActive = isCallModeActive;
            // Ending call mode always clears IsSave4LaterCall, because it requires
            // IsCallModeActive.
            IsSave4LaterCall = IsCallModeActive && string.IsNullOrEmpty(callModeStatus.CallId);
            RefreshOptions();
            // The tray icon shows the call-mode image while a call is active and the standard
            // image otherwise.
            _windowsTrayService.SetIcon(IsCallModeActive ? Universal.TrayIconCallModePathRelative : Universal.TrayIconStandardPathRelative);
        }
    }
}
