/*
 * Backs the media library top bar: the search box with its history of up to five entries, the
 * list/tile toggle, the download-all, new-presentation and end-call buttons, the call banner,
 * localized labels and the time since an update was downloaded. The constructor stores the
 * services, hooks the sync and event-aggregator handlers, builds the commands and sets the
 * starting button state. Activated resolves the media library view model and adds reactive
 * subscriptions, most of them tied to the activation's CompositeDisposable. Outside changes
 * (message catalog, auth, update state, find mode, call mode, a timer) each re-run a recompute
 * method such as UpdateLabelText, UpdateButtons, UpdateDownloadAllButton or UpdateTimeState, which
 * writes the notifying properties the view binds to. Search edits go through
 * SearchTextOrModeChanged, and a requested search reorders the history and saves it to the app
 * settings provider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DynamicData.Binding;
using ReactiveUI;
using SeltaVo.Settings;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Features;
using static Tortenex.CrmDesktop.ViewModels.Features.Legacy;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.ValroNor;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.Utils;
using Tortenex.CrmDesktop.ViewModels.Extensions;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.HostApp.Applications.Models.Events;
using MelneDor.HostApp.Applications.Downloads;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using Microsoft.Win32;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class MediaLibraryTopBarViewModel : ViewModelBase, IMediaLibraryTopBarViewModel, IDataViewModeProvider
    {
        /// <summary>
        /// Most recent search first. It holds at most five entries: the constructor loads at most
        /// five and SearchWasRequested trims back to five before inserting.
        /// </summary>
        public ObservableCollectionExtended<string> SearchHistory { get; } = new ObservableCollectionExtended<string>();
        private string _newPresentationLabel;
        private bool _isNewPresentationButtonEnabled;
        private readonly ILogWrapper _logWrapper;
        private readonly IMessageService _messageService;
        private readonly ILocalizationService _localizationService;
        private readonly ISyncManager _syncManager;

        private readonly IEventAggregator _eventAggregator;
        private readonly IPresentationDownloadController _presentationDownloadController;
        private readonly IAuthProvider _authProvider;
        private readonly IAppUpdateStateProvider _appUpdateStateProvider;
        private readonly IAppSettingsProvider _appSettingsProvider;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Null until Activated resolves it, so code reached earlier (such as UpdateButtons from
        /// the constructor's Init) reads it through null-conditional access.
        /// </summary>
        private IMediaLibraryViewModel _mediaLibraryVM;
        private TimeSinceUpdate _timeSinceUpdate;
        private bool _IsAllowingStandardSearch;
        private bool _IsAllowingAdvancedSearch;
        private DataViewMode _SelectedDataViewMode;
        private bool _isUpdating;
        private string _mainMenuHeaderLabel;
        private string _downloadAllLabel;
        private string _updateNowLabel;
        private string _logOutLabel;
        private string _quitLabel;
        private bool _isDownloadAllButtonEnabled;
        private bool _isFilterButtonShown;
        private bool _CanUpdateNow;
        private bool _IsUpdateAvailable;
        private TextSearchMode _TextSearchMode;
        private string _SearchWatermark;
        private bool _SearchMediaFromCall;
        
        private bool _IsSearchHistoryOpen;
        /// <summary>
        /// A counter rather than a flag: every increment is a new value, so every request raises a
        /// change notification.
        /// </summary>
        private int _RequestSearchTextFocus;
        private bool _IsAllPresDownloaded;

        private string _StandardSearchLabel;
        private string _upgradeAvailableLabel;
        private string _lastSyncLabel;
        private string _lastUpgradeLabel;
        private string _settingsLabel;
        private string _mediaLabel;
        private string _newLabel;
        private string _filterLabel;
        private string _mediaSessionInitiatedLabel;
        private string _callInitiatedLabel;
        private string _callInitiatedWithAccountLabel;
        private string _AdvancedSearchLabel;
        private bool _isCallBannerVisible;
        private bool _isMediaSessionInitiatedTextVisible;
        private bool _isCallInitiatedTextVisible;
        private bool _showEndCallButton;
        private string _endCallButtonLabel;
        private string _filtersToggleButtonLabel;
        private string _newPresentationButtonLabel;
        private string _SearchText = string.Empty;
        private string _StandardSearchText = string.Empty;
        /// <summary>
        /// Re-entrancy guard for UpdateDownloadAllButton, true only while canDownloadAll is being
        /// evaluated and assigned.
        /// </summary>
        private bool _isUpdatingDownloadButton;
        private bool _isFullScreenPopupOpen;
        private bool _isMoreButtonEnabled;

        public MediaLibraryTopBarViewModel(ILogWrapper logWrapper,
                                            IMessageService messageService,
                                            ILocalizationService localizationService,
                                            ISyncManager sync,
                                            IMediaLibraryFiltersViewModel filtersVm,
                                            IEventAggregator eventAggregator,
                                            IPresentationDownloadController presentationDownloadController,
                                            IAuthProvider authProvider,
                                            IAppUpdateStateProvider appUpdateStateProvider,
                                            IAppSettingsService appSettingsService,
                                            ISettingsService settingsService)
        {
            _logWrapper = logWrapper;
            _messageService = messageService;
            _localizationService = localizationService;
            _syncManager = sync;
            _eventAggregator = eventAggregator;
            _presentationDownloadController = presentationDownloadController;
            _authProvider = authProvider;
            _appUpdateStateProvider = appUpdateStateProvider;
            _appSettingsProvider = appSettingsService.AppSettingsProvider;
            _settingsService = settingsService;
            FiltersVm = filtersVm;

            // Removing the handler before adding it means a repeated run leaves one copy of this
            // instance's handler attached.
            _syncManager.SyncFinished -= syncFinished;
            _syncManager.SyncFinished += syncFinished;
            _eventAggregator.GetEvent<UpdateBackgroundInfoEvent>()?.Unsubscribe(OnUpdateBackgroundInfoStatusChanged);
            _eventAggregator.GetEvent<UpdateBackgroundInfoEvent>()?.Subscribe(OnUpdateBackgroundInfoStatusChanged);
            _eventAggregator.GetEvent<CustomPresentationCacheClearedEvent>()?.Unsubscribe(UpdateButtons);
            // Clearing the custom presentation cache re-runs UpdateButtons, which re-reads whether
            // assembling presentations is enabled.
            _eventAggregator.GetEvent<CustomPresentationCacheClearedEvent>().Subscribe(UpdateButtons);
            ListViewButtonCommand = new RelayCommand(listviewSelected);
            TileViewButtonCommand = new RelayCommand(tileviewSelected);
            EndCallModeCommand = new RelayCommand(EndCallMode);

            // The four commands are built once here. Activated later routes their exceptions to
            // the log.
            ChangeSearchMode = ReactiveCommand.Create<TextSearchMode>(x => ChangeSearchModeClosePopup(x));
            SearchRequested = ReactiveCommand.Create(() => SearchWasRequested());
            SelectHistoryItem = ReactiveCommand.Create<string>(x => SelectHistoryAndSearch(x));
            NewPresentationCommand = ReactiveCommand.Create(ExecuteNewPresentation);

            StandardSearchLabel = _localizationService.GetLocalizedText(LocalizedMessageType.SEARCH_STANDARD_LABEL);
            AdvancedSearchLabel = _localizationService.GetLocalizedText(LocalizedMessageType.SEARCH_ADVANCED_LABEL);
            // Only the first five saved entries are loaded, which keeps the five-entry cap from
            // the start.
            if (_appSettingsProvider?.SearchHistory != null)
            {
                SearchHistory.AddRange(_appSettingsProvider.SearchHistory.Take(5));
            }

            // The box starts in standard mode with an empty text, so the standard label is the
            // first watermark.
            SearchWatermark = StandardSearchLabel;
            // Init runs before activation, so UpdateButtons sees no media library view model and
            // treats find mode as off.
            Init();
        }

        protected override bool Activated(CompositeDisposable disposable)
        {
            var disposableResult = base.Activated(disposable);
            // Resolved on each activation rather than injected, and stored for UpdateButtons and
            // the MediaLibraryVM property.
            _mediaLibraryVM = ServiceLocator.Current.GetInstance<IMediaLibraryViewModel>();
            
            // The search settings can change between activations, so both flags are read again
            // here.
            RecheckSettings();
            
            // Exceptions thrown inside these commands go to the log instead of surfacing through
            // ReactiveUI's default handler.
            ChangeSearchMode.ThrownExceptions.Subscribe(x => _logWrapper.Error(x));
            SearchRequested.ThrownExceptions.Subscribe(x => _logWrapper.Error(x));
            SelectHistoryItem.ThrownExceptions.Subscribe(x => _logWrapper.Error(x));

            // WhenAnyValue emits the current value when subscribed, so all labels are filled at
            // activation and again each time the message catalog's update count changes.
            _messageService.WhenAnyValue(x => x.MessageUpdateCount)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(_ => UpdateLabelText())
                            .DisposeWith(disposable);

            _authProvider.IsAuthenticatedObservable.WhenAnyValue(x => x)
                .Subscribe(_ => UpdateLogOutText())
                .DisposeWith(disposable);

            // canDownloadAll depends on the app update state, so each change re-evaluates the
            // button with the current downloaded flag.
            _appUpdateStateProvider.WhenAnyValue(x => x.AppUpdateState)
                .Subscribe(_ => UpdateDownloadAllButton(IsAllPresDownloaded))
                .DisposeWith(disposable);

            // Fires for a change to either property and once at subscription. For example, typing
            // "abc" in standard mode stores "abc" as StandardSearchText and clears the watermark.
            this.WhenAnyValue(vm => vm.SearchText, vm => vm.TextSearchMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => SearchTextOrModeChanged(x.Item1, x.Item2))
                .DisposeWith(disposable);

            // Skip(1) drops the value emitted at subscription, so only real mode changes clear the
            // text. Anything that sets the mode must therefore set the text afterwards.
            this.WhenAnyValue(vm => vm.TextSearchMode)
                .Skip(1)
                .Subscribe(_ => SearchText = string.Empty)
                .DisposeWith(disposable);

            // Entering or leaving either find-presentation mode re-runs UpdateButtons, which hides
            // the call controls and disables New and More while a find mode is on.
            _mediaLibraryVM.WhenAnyValue(x => x.IsFindPresentationMode, x => x.IsPresentModeFindPresentationMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateButtons())
                .DisposeWith(disposable);

            ServiceLocator.Current.GetInstance<ICallReportService>().WhenAnyValue(x => x.IsCallModeEnabled, x => x.ParentCall)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateButtons())
                .DisposeWith(disposable);

            // The first tick comes at once and then one every ten minutes, so TimeSinceUpdate
            // moves from Recent to Some to Many as the days pass.
            Observable.Timer(DateTimeOffset.Now, TimeSpan.FromMinutes(10))
                .Subscribe(x => UpdateTimeState())
                .DisposeWith(disposable);
            
            return disposableResult;
        }

        public TimeSinceUpdate TimeSinceUpdate
        {
            get => _timeSinceUpdate;
            set => this.RaiseAndSetIfChangedTS(ref _timeSinceUpdate, value);
        }

        public bool IsAllowingStandardSearch
        {
            get => _IsAllowingStandardSearch;
            set => this.RaiseAndSetIfChangedTS(ref _IsAllowingStandardSearch, value);
        }

        public bool IsAllowingAdvancedSearch
        {
            get => _IsAllowingAdvancedSearch;
            set => this.RaiseAndSetIfChangedTS(ref _IsAllowingAdvancedSearch, value);
        }

        /// <summary>
        /// Set from outside. The SelectedDataViewMode setter calls it with the new mode before
        /// storing that mode.
        /// </summary>
        public UpdateDataViewModeDelegate UpdateDataViewMode { get; set; }

        public ReactiveUI.ReactiveCommand<Unit, Unit> UpdateNow { get; set; }

        public ICommand ListViewButtonCommand { get; }
        public ICommand TileViewButtonCommand { get; }
        public ICommand QuitAppCommand => ReactiveCommand.CreateFromTask(QuitApp);


        public ReactiveCommand<Unit, bool> LogOut { get; set; } = null;

        public ReactiveCommand<TextSearchMode, Unit> ChangeSearchMode { get; }

        public ICommand EndCallModeCommand { get; }

        public ReactiveCommand<Unit, string> SearchRequested { get; }
        public ReactiveCommand<string, Unit> SelectHistoryItem { get; }

        public ICommand DownloadAllCommand => new RelayCommand(ExecuteDownloadAll);
        public IMediaLibraryFiltersViewModelCommon FiltersVm { get; }
        public IMediaLibraryViewModel MediaLibraryVM => _mediaLibraryVM;

        /// <summary>
        /// The setter raises notifications even when the value is unchanged, and it also notifies
        /// the two derived selection flags below.
        /// </summary>
        public DataViewMode SelectedDataViewMode
        {
            get => _SelectedDataViewMode;
            set
            {
                if(UpdateDataViewMode != null)
                {
                    // The delegate sees the new mode while this property still returns the old
                    // one.
                    UpdateDataViewMode(value);
                }
                _SelectedDataViewMode = value;
                this.RaisePropertyChanged("SelectedDataViewMode");
                this.RaisePropertyChanged("IsTileViewSelected");
                this.RaisePropertyChanged("IsListViewSelected");
            }
        }

        public bool IsTileViewSelected => DataViewMode.TileView == SelectedDataViewMode;

        public bool IsListViewSelected => SelectedDataViewMode == DataViewMode.ListView;

        /// <summary>
        /// Set only from the background update event. IsFilterButtonEnabled is derived from it, so
        /// both are notified.
        /// </summary>
        public bool IsUpdating
        {
            get => _isUpdating;
            private set
            {
                _isUpdating = value;
                this.RaisePropertyChanged(nameof(IsUpdating));
                this.RaisePropertyChanged(nameof(IsFilterButtonEnabled));
            }
        }

        public bool IsFilterButtonEnabled => !IsUpdating;

        public ISyncManager SyncManager => _syncManager;

        public string MainMenuHeaderLabel
        {
            get => _mainMenuHeaderLabel;
            set => this.RaiseAndSetIfChangedTS(ref _mainMenuHeaderLabel, value);
        }

        public string DownloadAllLabel
        {
            get => _downloadAllLabel;
            set => this.RaiseAndSetIfChangedTS(ref _downloadAllLabel, value);
        }

        public string NewPresentationLabel
        {
            get => _newPresentationLabel;
            set => this.RaiseAndSetIfChangedTS(ref _newPresentationLabel, value);
        }

        public string UpdateNowLabel
        {
            get => _updateNowLabel;
            set => this.RaiseAndSetIfChangedTS(ref _updateNowLabel, value);
        }

        public string LogOutLabel
        {
            get => _logOutLabel;
            set => this.RaiseAndSetIfChangedTS(ref _logOutLabel, value);
        }

        public string QuitAppLabel
        {
            get => _quitLabel;
            set => this.RaiseAndSetIfChangedTS(ref _quitLabel, value);
        }

        public bool IsDownloadAllButtonEnabled
        {
            get => _isDownloadAllButtonEnabled;
            set => this.RaiseAndSetIfChangedTS(ref _isDownloadAllButtonEnabled, value);
        }

        public ICommand NewPresentationCommand { get; }

        public bool IsFilterButtonShown
        {
            get => _isFilterButtonShown;
            set => this.RaiseAndSetIfChangedTS(ref _isFilterButtonShown, value);
        }

        public bool IsNewPresentationButtonEnabled
        {
            get => _isNewPresentationButtonEnabled;
            set => this.RaiseAndSetIfChangedTS(ref _isNewPresentationButtonEnabled, value);
        }

        public bool IsMoreButtonEnabled
        {
            get => _isMoreButtonEnabled;
            set => this.RaiseAndSetIfChangedTS(ref _isMoreButtonEnabled, value);
        }

        public bool CanUpdateNow
        {
            get => _CanUpdateNow;
            set => this.RaiseAndSetIfChangedTS(ref _CanUpdateNow, value);
        }

        /// <summary>
        /// Each assignment, changed or not, recomputes TimeSinceUpdate.
        /// </summary>
        public bool IsUpdateAvailable
        {
            get => _IsUpdateAvailable;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _IsUpdateAvailable, value);
                UpdateTimeState();
            }
        }

        public bool IsSearchStandard => TextSearchMode == TextSearchMode.Standard;

        public bool IsSearchAdvanced => TextSearchMode == TextSearchMode.Advanced;

        /// <summary>
        /// The two derived mode flags are notified along with the mode itself.
        /// </summary>
        public TextSearchMode TextSearchMode
        {
            get => _TextSearchMode;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _TextSearchMode, value);
                this.RaisePropertyChanged(nameof(IsSearchStandard));
                this.RaisePropertyChanged(nameof(IsSearchAdvanced));
            }
        }

        public string SearchWatermark
        {
            get => _SearchWatermark;
            set => this.RaiseAndSetIfChangedTS(ref _SearchWatermark, value);
        }


        public string SearchText
        {
            get => _SearchText;
            set => this.RaiseAndSetIfChangedTS(ref _SearchText, Tortenex.CrmDesktop.Common.Features.StringExtensions.NullToEmpty(value));
        }

        public string StandardSearchText
        {
            get => _StandardSearchText;
            private set => this.RaiseAndSetIfChangedTS(ref _StandardSearchText, Tortenex.CrmDesktop.Common.Features.StringExtensions.NullToEmpty(value));
        }

        public bool SearchMediaFromCall
        {
            get => _SearchMediaFromCall;
            set => this.RaiseAndSetIfChangedTS(ref _SearchMediaFromCall, value);
        }

        public bool IsSearchHistoryOpen
        {
            get => _IsSearchHistoryOpen;
            set => this.RaiseAndSetIfChangedTS(ref _IsSearchHistoryOpen, value);
        }

        public int RequestSearchTextFocus
        {
            get => _RequestSearchTextFocus;
            set => this.RaiseAndSetIfChangedTS(ref _RequestSearchTextFocus, value);
        }

        public bool IsAllPresDownloaded
        {
            get => _IsAllPresDownloaded;
            set => this.RaiseAndSetIfChangedTS(ref _IsAllPresDownloaded, value);
        }


        public string StandardSearchLabel
        {
            get => _StandardSearchLabel;
            set => this.RaiseAndSetIfChangedTS(ref _StandardSearchLabel, value);
        }

        public string AdvancedSearchLabel
        {
            get => _AdvancedSearchLabel;
            set => this.RaiseAndSetIfChangedTS(ref _AdvancedSearchLabel, value);
        }

        public string UpgradeAvailableLabel
        {
            get => _upgradeAvailableLabel;
            set => this.RaiseAndSetIfChangedTS(ref _upgradeAvailableLabel, value);
        }

        public string LastSyncLabel
        {
            get => _lastSyncLabel;
            set => this.RaiseAndSetIfChangedTS(ref _lastSyncLabel, value);
        }

		public string LastUpgradeLabel
        {
            get => _lastUpgradeLabel;
            set => this.RaiseAndSetIfChangedTS(ref _lastUpgradeLabel, value);
        }

        public bool IsFullScreenPopupOpen
        {
            get => _isFullScreenPopupOpen;
            set => this.RaiseAndSetIfChangedTS(ref _isFullScreenPopupOpen, value);
        }

        public string SettingsLabel
        {
            get => _settingsLabel;
            set => this.RaiseAndSetIfChangedTS(ref _settingsLabel, value);
        }

        public string MediaLabel
        {
            get => _mediaLabel;
            set => this.RaiseAndSetIfChangedTS(ref _mediaLabel, value);
        }

        public string NewLabel
        {
            get => _newLabel;
            set => this.RaiseAndSetIfChangedTS(ref _newLabel, value);
        }

        public string FilterLabel
        {
            get => _filterLabel;
            set => this.RaiseAndSetIfChangedTS(ref _filterLabel, value);
        }

        public string MediaSessionInitiatedLabel
        {
            get => _mediaSessionInitiatedLabel;
            set => this.RaiseAndSetIfChangedTS(ref _mediaSessionInitiatedLabel, value);
        }

        public string CallInitiatedLabel
        {
            get => _callInitiatedLabel;
            set => this.RaiseAndSetIfChangedTS(ref _callInitiatedLabel, value);
        }

        public string CallInitiatedWithAccountLabel
        {
            get => _callInitiatedWithAccountLabel;
            set => this.RaiseAndSetIfChangedTS(ref _callInitiatedWithAccountLabel, value);
        }

        public bool IsCallBannerVisible
        {
            get => _isCallBannerVisible;
            set => this.RaiseAndSetIfChangedTS(ref _isCallBannerVisible, value);
        } 
        
        public bool IsMediaSessionInitiatedTextVisible
        {
            get => _isMediaSessionInitiatedTextVisible;
            set => this.RaiseAndSetIfChangedTS(ref _isMediaSessionInitiatedTextVisible, value);
        }

        public bool IsCallInitiatedTextVisible
        {
            get => _isCallInitiatedTextVisible;
            set => this.RaiseAndSetIfChangedTS(ref _isCallInitiatedTextVisible, value);
        } 

        public bool ShowEndCallButton
        {
            get => _showEndCallButton;
            set => this.RaiseAndSetIfChangedTS(ref _showEndCallButton, value);
        }

        public string EndCallButtonLabel
        {
            get => _endCallButtonLabel;
            set => this.RaiseAndSetIfChangedTS(ref _endCallButtonLabel, value);
        }

        /// <summary>
        /// Read from the message catalog on every get, with "Cancel" as the fallback text passed as
        /// the third argument. ListLabel and TableLabel work the same way.
        /// </summary>
        public string CancelLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

        public string FiltersToggleButtonLabel
        {
            get => _filtersToggleButtonLabel;
            set => this.RaiseAndSetIfChangedTS(ref _filtersToggleButtonLabel, value);
        }

        public string NewPresentationButtonLabel
        {
            get => _newPresentationButtonLabel;
            set => this.RaiseAndSetIfChangedTS(ref _newPresentationButtonLabel, value);
        }

        public string ListLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_LIST_SUNRISE_BAR, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "List");

        public string TableLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_TABLE, MessageCatalogConstants.MSG_CAT_COMMON, "Table");

        /// <summary>
        /// No pending update state, or no recorded download time, counts as Recent. Otherwise only
        /// the whole days since the download matter.
        /// </summary>
        private void UpdateTimeState()
        {
            if (_appUpdateStateProvider.AppUpdateState == AppUpdateState.None)
            {
                TimeSinceUpdate = TimeSinceUpdate.Recent;
                return;
            }

            var updateService = ServiceLocator.Current.GetInstance<IUpdateService>();
            if (!updateService.UpdateDownloadTime.HasValue)
            {
                TimeSinceUpdate = TimeSinceUpdate.Recent;
                return;
            }

            var elapsedTime = DateTime.Now - updateService.UpdateDownloadTime.Value;
            // For example, a download 3 days and 5 hours ago gives Days = 3, which is Some.
            TimeSinceUpdate = DetermineUpdateTimeState(elapsedTime.Days);
        }

        /// <summary>
        /// 0 or 1 gives Recent, 2 or 3 gives Some, and 4 or more gives Many. A negative count, from
        /// a download time in the future, falls through to Recent.
        /// </summary>
        protected TimeSinceUpdate DetermineUpdateTimeState(int days)
        {
            return (days >= 2 && days < 4) ? TimeSinceUpdate.Some : (days >= 4) ? TimeSinceUpdate.Many : TimeSinceUpdate.Recent;
        }

        private void syncFinished()
        {
            // Posts the work to the UI dispatcher, so the bound properties change on the UI thread
            // whichever thread raises SyncFinished.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                UpdateDownloadAllButton(IsAllPresDownloaded);
                // Settings may have changed during the sync, so the search permission flags are
                // read again.
                RecheckSettings();
            });
        }

        /// <summary>
        /// Download-all is offered only when not everything is downloaded, no download is running,
        /// and no app update is waiting.
        /// </summary>
        private bool canDownloadAll()
        {
            return(!IsAllPresDownloaded
                   && !_presentationDownloadController.IsActive()
                   && _appUpdateStateProvider.AppUpdateState != AppUpdateState.UPDATE_AVAILABLE
                  );
        }

        /// <summary>
        /// IsAllPresDownloaded is stored first on every path. isDownloading forces the button off
        /// without touching the filter button, and a non-syncing call shows the filter button.
        /// </summary>
        public void UpdateDownloadAllButton(bool isAllPresDownloaded, bool isDownloading = false, bool isSyncing = false)
        {
            IsAllPresDownloaded = isAllPresDownloaded;

            if (isDownloading)
            {
                IsDownloadAllButtonEnabled = false;
                return;
            }

            if (!isSyncing)
            {
                IsFilterButtonShown = true;
            }

            // A nested call arriving while the guarded assignment runs returns here after storing
            // the flag, leaving the outer call to finish the computation.
            if (_isUpdatingDownloadButton)
            {
                return;
            }

            _isUpdatingDownloadButton = true;
            IsDownloadAllButtonEnabled = canDownloadAll();
            _isUpdatingDownloadButton = false;
        }

        /// <summary>
        /// Removes the background-update handler added in the constructor.
        /// </summary>
        public void CleanUp()
        {
            _eventAggregator.GetEvent<UpdateBackgroundInfoEvent>()?.Unsubscribe(OnUpdateBackgroundInfoStatusChanged);
        }

        /// <summary>
        /// Derives every call-related and find-mode-related control from three inputs: find mode,
        /// call mode and the presence of a parent call.
        /// </summary>
        public void UpdateButtons()
        {
            var isFindPresVisible = _mediaLibraryVM?.IsAnyFindPresentationMode == true;
            var callReportSrv = ServiceLocator.Current.GetInstance<ICallReportService>();
            var isCallActive = callReportSrv?.IsCallModeEnabled == true;
            var isWithAccount = callReportSrv?.ParentCall != null;
            // New presentation needs the feature enabled, no active call and no find mode.
            IsNewPresentationButtonEnabled = ServiceLocator.Current.GetInstance<ICustomPresentationService>().IsAssemblePresentationsEnabled && !isCallActive && !isFindPresVisible;
            IsMoreButtonEnabled = !isFindPresVisible;
            ShowEndCallButton = isCallActive && !isFindPresVisible;
            IsCallBannerVisible = isCallActive && !isFindPresVisible;
            var withAccountLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CALL_INITIATED, MessageCatalogConstants.MSG_CAT_CLM, "Call Initiated: {0}");
            // For example, with a parent call whose display name is "Smith", the fallback text
            // gives "Call Initiated: Smith". Without a parent call the label is emptied.
            CallInitiatedWithAccountLabel = isWithAccount ? string.Format(withAccountLabel, callReportSrv.ParentCall?.entity_display_name__v) : "";
            // An active call without an account shows the media-session text, and the button reads
            // End Session. With an account the call-initiated text shows and the button reads End
            // Call.
            IsMediaSessionInitiatedTextVisible = isCallActive && !isWithAccount;
            // Unlike the banner and the button, this flag follows the parent call alone and
            // ignores call mode and find mode.
            IsCallInitiatedTextVisible = isWithAccount;
            EndCallButtonLabel = isWithAccount ? _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_END_CALL_BUTTON, MessageCatalogConstants.MSG_CAT_CLM, "End Call") : _messageService.GetMessageText(MessageCatalogConstants.MSG_CORE2_END_SESSION, MessageCatalogConstants.MSG_CAT_CORE2, "End Session");
            SearchMediaFromCall = isCallActive && !isFindPresVisible;
        }

        public void Init()
        {
            // The download button stays disabled and the filter button hidden until
            // UpdateDownloadAllButton first runs after a sync or an update state change.
            IsDownloadAllButtonEnabled = false;
            IsFilterButtonShown = false;
            UpdateButtons();
        }

        private void EndCallMode()
        {
            var mediaLibraryRootVm = ServiceLocator.Current.GetInstance<IMediaLibraryRootVM>();
            mediaLibraryRootVm.EndCallMode();
        }

		private void listviewSelected() 
		{
			SelectedDataViewMode = DataViewMode.ListView; 
		}

		private void tileviewSelected() 
		{
			SelectedDataViewMode = DataViewMode.TileView; 
		}

        /// <summary>
        /// The value is applied on the UI dispatcher, which also refreshes IsFilterButtonEnabled
        /// through the IsUpdating setter.
        /// </summary>
        private void OnUpdateBackgroundInfoStatusChanged(UpdateProgressStatus obj)
        {
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                IsUpdating = obj.IsUpdating;
            });
        }

        /// <summary>
        /// Labels come from two sources: the localization service, and the message catalog with
        /// English fallback text as its third argument.
        /// </summary>
        public void UpdateLabelText()
        {
            UpdateNowLabel = _localizationService.GetLocalizedText(LocalizedMessageType.SYNC_NOW);
            DownloadAllLabel = _localizationService.GetLocalizedText(LocalizedMessageType.DOWNLOAD_ALL_PRESENTATIONS);
            QuitAppLabel = _localizationService.GetLocalizedText(LocalizedMessageType.QUIT);
            NewPresentationLabel = _localizationService.GetLocalizedText(LocalizedMessageType.NEW_PRESENTATION);
            MainMenuHeaderLabel = _localizationService.GetLocalizedText(LocalizedMessageType.MEDIA_HEADING);
            SettingsLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SETTINGS, MessageCatalogConstants.MSG_CAT_CLM, "Settings");
            NewLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_NEW, MessageCatalogConstants.MSG_CAT_COMMON, "New");
            FilterLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_TABLET_FILTER, MessageCatalogConstants.MSG_CAT_TABLET, "Filter");

            StandardSearchLabel = _localizationService.GetLocalizedText(LocalizedMessageType.SEARCH_STANDARD_LABEL);
            AdvancedSearchLabel = _localizationService.GetLocalizedText(LocalizedMessageType.SEARCH_ADVANCED_LABEL);
            UpgradeAvailableLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_UPGRADE_AVAILABLE, MessageCatalogConstants.MSG_CAT_COMMON, "Upgrade Available");
            FiltersToggleButtonLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_FILTER, MessageCatalogConstants.MSG_CAT_CLM, "Filter");
            NewPresentationButtonLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_NEW, MessageCatalogConstants.MSG_CAT_COMMON, "New");
            MediaSessionInitiatedLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CORE2_MEDIA_SESSION_INITIATED, MessageCatalogConstants.MSG_CAT_CORE2, "Media Session Initiated");
            // The last incremental sync option is converted to local time. Both dates are shown as
            // short date and short time of the current culture, and a missing sync date leaves the
            // placeholder empty.
            var lastSyncDate = LocalizationHelper.convertDBStringToLocalDateTime(ServiceLocator.Current.GetInstance<ITortenexOptionsManager>().GetVodOption("Last_Incremental_Sync"));
            var lastSyncString = lastSyncDate.HasValue ? $"{lastSyncDate.Value:d}, {lastSyncDate.Value:t}" : string.Empty;
            var lastRefresdhedText = _messageService.GetMessageText(MessageCatalogConstants.MSG_SYNC_LAST_REFRESH_TIMESTAMP, MessageCatalogConstants.MSG_CAT_SYNC, "Last refreshed {0}");
            LastSyncLabel = string.Format(lastRefresdhedText, lastSyncString);

            var appSettingsSrvc = ServiceLocator.Current.GetInstance<IAppSettingsService>();
            // The upgrade label is filled only when the settings provider exists and has an
            // upgrade time, which is converted to local time before formatting.
            if (appSettingsSrvc?.AppSettingsProvider?.LastAppUpgradedDatetime.HasValue == true)
            {
                var lastUpgraded = appSettingsSrvc.AppSettingsProvider.LastAppUpgradedDatetime.Value.ToLocalTime();
                var lastupgradedText = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_LAST_UPGRADED, MessageCatalogConstants.MSG_CAT_COMMON, "Last upgraded {0}");
                LastUpgradeLabel = string.Format(lastupgradedText, $"{lastUpgraded:d}, {lastUpgraded:t}");
            }
            else
            {
                LastUpgradeLabel = string.Empty;
            }

            //force a refresh;
            SearchTextOrModeChanged(SearchText, TextSearchMode, false);

            UpdateLogOutText();
        }

        public void UpdateLogOutText()
        {
            // A missing user settings object yields a null argument, which string.Format renders
            // as empty text.
            LogOutLabel = String.Format(_localizationService.GetLocalizedText(LocalizedMessageType.MEDIA_LIBRARY_LOGOUT), ServiceLocator.Current.GetInstance<IUserInfoProvider>().Settings?.UserDisplayName);
        }

        /// <summary>
        /// Quits only after the unsaved-changes check agrees. It then ends call mode, notifies the
        /// remote service, logs how long that took, and asks navigation to close the app.
        /// </summary>
        private async Task QuitApp()
        {
            var shouldExit = await ServiceLocator.Current.GetInstance<IClmPlayerService>().CheckForUnsavedChanges(isAppQuitting: true, hideCancel: false);
            if (!shouldExit)
            {
                return;
            }

            DateTime startQuit = DateTime.Now;
            var appStateProvider = ServiceLocator.Current.GetInstance<IAppStateProvider>();
            var callReportService = ServiceLocator.Current.GetInstance<ICallReportService>(); 
            // Raised before EndCallMode runs, and cleared again below if the app does not close.
            callReportService.AppIsQuitting = true;
            await callReportService.EndCallMode();
            await ServiceLocator.Current.GetInstance<IRemoteClmService>().OnAppClose();
            DateTime endQuit = DateTime.Now;
            var processOverallTime = endQuit.Subtract(startQuit);
            // The elapsed seconds are formatted with three decimals in the invariant culture, so
            // 2.5 seconds becomes "2.500" whatever the user's locale.
            await ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog(EngageLogMessageType.WindowsQuitTime, processOverallTime.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture), LocalizationHelper.ConvertSourceDatetimeToDBString(startQuit), LocalizationHelper.ConvertSourceDatetimeToDBString(endQuit), null, null, null);

            bool quit = await ServiceLocator.Current.GetInstance<INavigationServiceBase>().CloseApp();
            if (quit)
            {
                // On the UI dispatcher the tray is cleaned up and the window is allowed to close
                // before the process is killed.
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                {
                    ServiceLocator.Current.GetInstance<IWindowsTrayService>()?.Cleanup();
                    ServiceLocator.Current.GetInstance<IMediaLibraryWindow>().AllowClose = true;
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                });
            }
            else
            {
                callReportService.AppIsQuitting = false;
            }
        }

        /// <summary>
        /// The command carries no CanExecute, so the same conditions as the button's enabled state
        /// are checked again here before anything is published.
        /// </summary>
        private void ExecuteDownloadAll()
        {
            if (!canDownloadAll())
            {
                return;
            }

            _eventAggregator.GetEvent<DownloadAllEvent>().Publish();
            // isDownloading: true turns the button off at once. The returned task is discarded, so
            // this method does not wait for it.
            _ = DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                UpdateDownloadAllButton(IsAllPresDownloaded, isDownloading: true)
            );
        }

        /// <summary>
        /// The command has no CanExecute of its own, so the bound enabled flag is checked here.
        /// </summary>
        private void ExecuteNewPresentation()
        {
            if (!IsNewPresentationButtonEnabled)
            {
                return;
            }

            _eventAggregator.GetEvent<NewPresentationEvent>().Publish();
        }

        /// <summary>
        /// Standard mode keeps the text as StandardSearchText, while advanced mode clears it.
        /// </summary>
        private void SearchTextOrModeChanged(string searchTerm, TextSearchMode textSearchMode, bool allowHistoryToOpen = true)
        {
            //Remember the previous entered search text
            if (textSearchMode == TextSearchMode.Standard)
            {
                StandardSearchText = searchTerm;
            }
            else if(textSearchMode == TextSearchMode.Advanced)
            {
                StandardSearchText = string.Empty;
            }
            //update the watermark.
            if (!string.IsNullOrEmpty(searchTerm))
            {
                SearchWatermark = string.Empty;
            }
            else if (textSearchMode == TextSearchMode.Standard)
            {
                SearchWatermark = StandardSearchLabel;
            }
            else if(textSearchMode == TextSearchMode.Advanced)
            {
                SearchWatermark = AdvancedSearchLabel;
            }
            //allow the history to open if it is not the first entry into search.
            if (allowHistoryToOpen && string.IsNullOrWhiteSpace(searchTerm) && SearchHistory.Any())
            {
                IsSearchHistoryOpen = true;
            }

        }

        /// <summary>
        /// Setting the mode also clears SearchText through the subscription in Activated once the
        /// view model is active.
        /// </summary>
        private void ChangeSearchModeClosePopup(TextSearchMode textSearchMode)
        {
            TextSearchMode = textSearchMode; 
            RequestSearchTextFocus++; //boolean would work if it were always switched to true. this is the reliable way.
        }

        /// <summary>
        /// Moves the text to the front of the history, saves the list to the app settings provider,
        /// and returns the text as the command's output.
        /// </summary>
        private string SearchWasRequested()
        {
            IsSearchHistoryOpen = false;
            if (SearchHistory.Contains(SearchText))
            {
                // An existing entry moves to the front. For example, searching "c" in [a,b,c,d,e]
                // gives [c,a,b,d,e].
                SearchHistory.Move(SearchHistory.IndexOf(SearchText), 0);
            }
            else if (SearchHistory.Count >= 5)
            {
                // With five or more entries, everything from index 4 on is removed before
                // inserting. For example, "f" in [a,b,c,d,e] gives [f,a,b,c,d].
                SearchHistory.RemoveRange(4, SearchHistory.Count - 4);
                SearchHistory.Insert(0, SearchText);
            }
            else
            {
                SearchHistory.Insert(0, SearchText);
            }
            _appSettingsProvider.SearchHistory = SearchHistory.ToList();
            return SearchText;
        }

        private void SelectHistoryAndSearch(string historyText)
        {
            // Setting the text can open the history through SearchTextOrModeChanged, so the
            // history is closed after the text is set.
            SearchText = historyText;
            IsSearchHistoryOpen = false;
            // The chosen entry then goes through the same command as a typed search, which moves
            // it to the front of the history.
            _ = SearchRequested.ExecuteSafe();
        }

        public void RecheckSettings()
        {
            // A flag is true only when the setting's value is exactly "1". A missing service or
            // setting leaves it false.
            IsAllowingStandardSearch = _settingsService?.GetSetting("media_search__v", "multichannel_settings__v") == "1";
            IsAllowingAdvancedSearch = _settingsService?.GetSetting("clm_content_search__v", "multichannel_settings__v") == "1";
        }

        /// <summary>
        /// Null means no search is parked. The tuple holds the text and the mode as they were.
        /// </summary>
        private (string searchText, TextSearchMode textSearchMode)? _searchOnHold;

        /// <summary>
        /// Parks the search text and mode (a find-presentation mode starts with an empty search)
        /// and blanks the search box.
        /// </summary>
        public void ResetSearchOnHold()
        {
            _searchOnHold = (SearchText, TextSearchMode);
            // Once the view model is active, blanking the text runs SearchTextOrModeChanged, which
            // can open the history if it has entries.
            SearchText = string.Empty;
        }

        /// <summary>
        /// Brings back the search parked by ResetSearchOnHold, once; without one nothing changes.
        /// </summary>
        public void ResetSearchFromOnHold()
        {
            if (_searchOnHold is not { } onHold)
            {
                return;
            }

            _searchOnHold = null;
            // The mode is restored first because a mode change clears SearchText through the
            // subscription in Activated. Setting the text afterwards keeps the restored value.
            TextSearchMode = onHold.textSearchMode;
            SearchText = onHold.searchText;
        }

        /// <summary>
        /// Sets both texts directly, including StandardSearchText, whose setter is otherwise
        /// private.
        /// </summary>
        public void SetUnitTestSearchText(string searchText)
        {
            SearchText = searchText;
            StandardSearchText = searchText;
        }
    }
}
