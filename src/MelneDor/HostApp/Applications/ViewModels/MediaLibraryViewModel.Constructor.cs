/*
 * Builds the media library screen's view model: it stores the injected services, wires the filter
 * and top-bar view models to callbacks, and subscribes to sync, download and Prism aggregator
 * events. It then turns the reactive pipelines into commands. Search text and mode changes feed
 * the Search, Cancel and advanced-search commands. The filtered presentation list is sorted and
 * bound to the UI on the main thread. App update state and app state together decide whether an
 * update can run now. Find-presentation and call modes park or restore the applied filters and
 * search, then reload presentations from the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CommonServiceLocator;
using DynamicData;
using DynamicData.Binding;
using Prism.Events;
using ReactiveUI;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Parameters;
using MelneDor.Common.Parameters.FeatureFlagsFromFile;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Downloads;
using MelneDor.HostApp.Applications.Interfaces;
using MelneDor.HostApp.Applications.Models.Events;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.ViewModels.Features;
using MelneDor.HostApp.Applications.ViewModels.Sync;
using MelneDor.HostApp.Utils;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Events;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Models.AI;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using Tortenex.CrmDesktop.Views.Converters;
using SeltaVo.AI;
using SeltaVo.Model;
using SeltaVo.ViewModel;
namespace MelneDor.HostApp.Applications.ViewModels;

public partial class MediaLibraryViewModel : BindableBaseThreadSafe, IMediaLibraryViewModel, IMediaLibraryViewModelCommon, ISendPresentationParentContainer, INewPresentationNaming, IMediaUpdateTrigger, IMediaLibraryPresentationProvider
{
    public bool SkipFirstApplyFiltersSearch { get; set; } = true;
    protected object _isInitializedLock = new object();
    private Stopwatch _SearchStopwatch = new Stopwatch();
    /// <summary>
    /// The interval is given in milliseconds, so the timer fires every 10 seconds once started.
    /// </summary>
    private System.Timers.Timer _SearchTimer = new System.Timers.Timer(10000);
    private string _UniqueSearchId = string.Empty;

    private string _UniqueAdvancedSearchId = string.Empty;
    private Stopwatch _AdvancedStopwatch = new Stopwatch();
    /// <summary>
    /// Starts at construction time rather than DateTime.MinValue, so the first progress update is
    /// measured from when the view model was created.
    /// </summary>
    private DateTime _lastProgressUpdate = DateTime.Now;

    /// <summary>
    /// The body runs in dependency order. Fields are assigned first, because the later
    /// subscriptions and child view models read them. The pipelines are built next, and IsMerging,
    /// context menu labels and navigation modes are set last. Field initializers such as
    /// _hasMoreMessages have already run before this body starts.
    /// </summary>
    public MediaLibraryViewModel(
        IDataBaseService dataBaseService,
        IFileSystemService fileSystemService,
        IMessageService messageService,
        ISyncManager sync,
        ILogWrapper logger,
        IMetadataProvider metadata,
        IClmPlayerService clmPlayerService,
        ILocalizationService localizationService,
        IMediaService mediaService,
        SessionContextProvider sessionContextProvider,
        IKeyMessageDownloadStatusManager keyMessageDownloadStatusManager,
        IMediaLibraryFiltersViewModel mediaLibraryFiltersViewModel,
        IFavoritesUtils favoritesUtils,
        IPresentationDownloadController downloadController,
        IUsageDataUtils usageDataUtils,
        IFeatureFlags featureFlags,
        ICustomPresentationService customPresentationService,
        ILabelUtils labelUtils,
        IMediaTypeUtils mediaTypeUtils,
        ISettingsService settingsService,
        IKeyMessageFolderNaming kmFolderNaming,
        IFeatureFlagProvider featureFlagProvider,
        IEngageLogUploadService engageLogUploadService,
        IEventAggregator eventAggregator,
        ILogOutProvider logOutProvider,
        IUpdateService updateService,
        IAppStateProvider appStateProvider,
        IMediaLibraryTopBarViewModel mediaLibraryTopBarVM,
        IAccessTokenProvider accessTokenProvider,
        IDialogService dialogService,
        IAiAgentClient aiAgentClient,
        Tortenex.CrmDesktop.Services.Interfaces.IMediaAgentService mediaAgentService)
    {
        _dataBaseService = dataBaseService;
        _fileSystemService = fileSystemService;
        _messageService = messageService;

        _sync = sync;
        // Removing the handler before adding it leaves at most one copy of this instance's handler
        // on SyncFinished. On a newly built instance the removal finds nothing to remove.
        _sync.SyncFinished -= syncFinished;
        _sync.SyncFinished += syncFinished;

        _metadata = metadata;
        _logger = logger;

        _localizationService = localizationService;

        _clmPlayerService = clmPlayerService;

        _mediaService = mediaService;
        _SessionContextProvider = sessionContextProvider;
        _keyMessageDownloadStatusManager = keyMessageDownloadStatusManager;

        _mediaLibraryFiltersViewModel = mediaLibraryFiltersViewModel;
        // The filters view model calls back into this instance through these delegates, so
        // applying filters or creating a label runs code here.
        _mediaLibraryFiltersViewModel.OnApplyFilters = applyFilters;
        _mediaLibraryFiltersViewModel.OpenCreateLabelPopup = openCreateLabelPopup;

        _favoritesUtils = favoritesUtils;
        _usageDataUtils = usageDataUtils;

        _featureFlags = featureFlags;

        _customPresentationService = customPresentationService;

        _labelUtils = labelUtils;

        _mediaTypeUtils = mediaTypeUtils;

        _settingsService = settingsService;

        _kmFolderNaming = kmFolderNaming;

        _eventAggregator = eventAggregator;
        _logOutProvider = logOutProvider;

        _FeatureFlagProvider = featureFlagProvider;
        _UpdateService = updateService;
        _AppStateProvider = appStateProvider;

        _downloadController = downloadController;

        MediaLibraryTopBarVM = mediaLibraryTopBarVM;

        _accessTokenProvider = accessTokenProvider;

        _dialogService = dialogService;

        // Resolved through the service locator rather than injected, so ServiceLocator.Current
        // must be set and the type registered before construction. Otherwise GetInstance throws an
        // ActivationException.
        _sharePresentationDataService = ServiceLocator.Current.GetInstance<ISendPresentationDataService>();

        _downloadController.DownloadFinished += _downloadController_DownloadFinished;
        _downloadController.DownloadStarted += _downloadController_DownloadStarted;
        _downloadController.AllDownloadsComplete += _downloadController_AllDownloadsComplete;
        _downloadController.CancelComplete += _downloadController_CancelComplete;

        _ = this.WhenAnyValue(x => x.IsMediaSyncing)
                .Skip(1)
                .Where(isMediaSyncing => !isMediaSyncing)
                .Subscribe(_ =>
                {
                });

        // Read once here. A flag change after construction does not update this property.
        IsEnhancedSearchTestingEnabled = _FeatureFlagProvider.FeatureIsEnabled(FeatureFlagName.EnhancedSearchTesting);

        _callReportService = ServiceLocator.Current.GetInstance<ICallReportService>();

        _cacheService = ServiceLocator.Current.GetInstance<IChatHistoryCacheService>();

        _aiClient = aiAgentClient;

        _mediaAgentService = mediaAgentService;

        SendAiPromptCommand = ReactiveCommand.CreateFromTask(SendAiPromptAsync);
        // ReactiveUI sends command failures to ThrownExceptions. With no subscriber they would
        // reach RxApp.DefaultExceptionHandler, which by default rethrows, so each command below
        // logs them on the main thread instead.
        SendAiPromptCommand.ThrownExceptions
             .ObserveOn(RxApp.MainThreadScheduler)
             .Subscribe(ex => _logger.LogError(ex, "SendAiPromptCommand failed", LoggingClassification.SystemInformation, LoggingGroup.Ai));

        // The command can only run while IsPromptProcessing is false, so a new conversation cannot
        // start while a prompt is in flight.
        NewConversationCommand = ReactiveCommand.Create(NewConversation, this.WhenAnyValue(vm => vm.IsPromptProcessing).Select(x => !x));

        SelectAgentRuleCommand = ReactiveCommand.CreateFromTask<MAgentRule>(OnSelectAgentRule);
        SelectAgentRuleCommand.ThrownExceptions
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(ex => _logger.LogError(ex, "SelectAgentRuleCommand failed", LoggingClassification.SystemInformation, LoggingGroup.AiScoring));

        // The command can run only while _hasMoreMessages holds true. The subject starts at true,
        // so the command is enabled until something pushes false.
        LoadEarlierMessagesCommand = ReactiveCommand.CreateFromTask(
            LoadEarlierMessagesAsync,
            _hasMoreMessages.AsObservable()
        );

        LoadEarlierMessagesCommand.ThrownExceptions
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(ex => _logger.LogError(ex, "LoadEarlierMessagesAsync failed", LoggingClassification.SystemInformation, LoggingGroup.Ai));

        DeleteConversationCommand = ReactiveCommand.CreateFromTask<ConversationViewModel>(DeleteConversationAsync);
        DeleteConversationCommand.ThrownExceptions
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(ex => _logger.LogError(ex, "DeleteConversationCommand failed", LoggingClassification.SystemInformation, LoggingGroup.Ai));

        ToggleConversationPanelCommand = ReactiveCommand.Create(ToggleConversationPanel);

        // WhenAnyValue emits the current value at subscription. Skip(1) drops it, so
        // UpdatePromptText runs only on later selection changes.
        _ = this.WhenAnyValue(vm => vm.SelectedConversation)
            .Skip(1)   // skip the initial assignment on startup
            .Subscribe(_ => UpdatePromptText());

        // Both child view models receive MediaLibraryTopBarVM and the logger, so they must be
        // created after those fields are assigned above.
        SlideListVM = new SlideListVM(_logger, MediaLibraryTopBarVM, _messageService);
        AppSettingsVM = new AppSettingsVM(_messageService, _logger, ServiceLocator.Current.GetInstance<IAppSettingsService>(), _localizationService, MediaLibraryTopBarVM);

        // Each Prism event follows the same Unsubscribe-then-Subscribe pattern, so this handler is
        // attached once. Prism's default Subscribe keeps only a weak reference, so these
        // subscriptions do not by themselves keep the view model alive.
        _eventAggregator.GetEvent<DownloadAllEvent>().Unsubscribe(OnDownloadAllRequest);
        _eventAggregator.GetEvent<DownloadAllEvent>().Subscribe(OnDownloadAllRequest);


        _eventAggregator.GetEvent<GoToSlideEvent>().Unsubscribe(OnGoToSlideRequest);
        _eventAggregator.GetEvent<GoToSlideEvent>().Subscribe(OnGoToSlideRequest);

        _eventAggregator.GetEvent<OpenPresentRemotelyEvent>().Unsubscribe(OnOpenPresentRemotelyEvent);
        _eventAggregator.GetEvent<OpenPresentRemotelyEvent>().Subscribe(OnOpenPresentRemotelyEvent);

        _eventAggregator.GetEvent<NewPresentationEvent>().Unsubscribe(OnNewPresentationEvent);
        _eventAggregator.GetEvent<NewPresentationEvent>().Subscribe(OnNewPresentationEvent);

        _eventAggregator.GetEvent<UpdateCustomPresentationInMediaLibraryEvent>().Unsubscribe(UpdatePresentations);
        _eventAggregator.GetEvent<UpdateCustomPresentationInMediaLibraryEvent>().Subscribe(UpdatePresentations);

        _eventAggregator.GetEvent<DuplicatePresentationEvent>().Unsubscribe(DuplicatePresentation);
        _eventAggregator.GetEvent<DuplicatePresentationEvent>().Subscribe(DuplicatePresentation);

        _eventAggregator.GetEvent<DeletePresentationEvent>().Unsubscribe(DeletePresentation);
        _eventAggregator.GetEvent<DeletePresentationEvent>().Subscribe(DeletePresentation);

        _eventAggregator.GetEvent<AddLabelsCompletedEvent>().Unsubscribe(OnAddLabelComplete);
        _eventAggregator.GetEvent<AddLabelsCompletedEvent>().Subscribe(OnAddLabelComplete);

        _eventAggregator.GetEvent<LabelCreatedEvent>().Unsubscribe(onLabelCreated);
        _eventAggregator.GetEvent<LabelCreatedEvent>().Subscribe(onLabelCreated);

        _eventAggregator.GetEvent<CustomPresentationCacheClearedEvent>().Unsubscribe(UpdateContextMenuVisibility);
        _eventAggregator.GetEvent<CustomPresentationCacheClearedEvent>().Subscribe(UpdateContextMenuVisibility);

        // The same handler serves both the start and the end of call mode.
        _eventAggregator.GetEvent<CallModeStartedEvent>().Unsubscribe(CallModeChanged);
        _eventAggregator.GetEvent<CallModeStartedEvent>().Subscribe(CallModeChanged);
        _eventAggregator.GetEvent<CallModeEndedEvent>().Unsubscribe(CallModeChanged);
        _eventAggregator.GetEvent<CallModeEndedEvent>().Subscribe(CallModeChanged);

        // ExecuteSearch runs on the task pool, off the UI thread. Its result comes out of the
        // Search observable and reaches SearchComplete on the main thread through the subscription
        // below.
        Search = ReactiveCommand.CreateFromObservable((string searchTerm) => Observable.Start(() => ExecuteSearch(searchTerm), RxApp.TaskpoolScheduler));

        RefreshSlideLastOpenedDate = ReactiveCommand.Create<string>(
            (searchTerm) => UpdateSlideLastOpenedDate(searchTerm)
        );

        // CanExecute follows Search.IsExecuting. InvokeCommand only executes when CanExecute is
        // true, so piped values are ignored whenever no search is running.
        Cancel = ReactiveCommand.Create<string>(_ => { }, Search.IsExecuting);

        _ = Search.ObserveOn(RxApp.MainThreadScheduler).Subscribe(SearchComplete);

        Search.ThrownExceptions
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(ex => { _logger.LogError(ex, "Search command failed", LoggingClassification.SystemInformation); });

        // Anonymous types compare by value, so DistinctUntilChanged drops repeats of the same mode
        // and text pair. The 250 ms throttle then waits for a pause: typing "a", "ab", "abc"
        // within 250 ms sends one search for "abc".
        this.WhenAnyValue(vm => vm.MediaLibraryTopBarVM.IsSearchStandard, vm => vm.MediaLibraryTopBarVM.StandardSearchText,
                (isSearchStandard, searchText) => new
                {
                    isSearchStandard,
                    searchText
                })
            .DistinctUntilChanged()
            .Where(x => x.isSearchStandard)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .Select(x => x.searchText)
            .InvokeCommand(Search);

        // DistinctUntilChanged is keyed on the text only. A change in IsSearching alone with the
        // same text does not pass, while a new text passes only if a search is running at that
        // moment.
        this.WhenAnyValue(vm => vm.MediaLibraryTopBarVM.SearchText, vm => vm.IsSearching)
            .DistinctUntilChanged(x => x.Item1)
            .Where(x => x.Item2)
            .Select(x => x.Item1)
            .InvokeCommand(Cancel);

        // This feeds the same Search command with a 50 ms throttle and no duplicate suppression,
        // so re-emitting the same text still searches. Skip(1) drops the first value that passes
        // the standard-mode filter.
        this.WhenAnyValue(vm => vm.MediaLibraryTopBarVM.IsSearchStandard, vm => vm.MediaLibraryTopBarVM.StandardSearchText,
                (isSearchStandard, searchText) => new
                {
                    isSearchStandard,
                    searchText
                })
            .Where(x => x.isSearchStandard)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(50))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(x => x.searchText)
            .InvokeCommand(Search);

        this.WhenAnyValue(vm => vm.MediaLibraryTopBarVM.SearchMediaFromCall)
            .DistinctUntilChanged()
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(x =>
            {
            });

        // In advanced mode a blank or whitespace-only search text clears the advanced results once
        // the 50 ms throttle settles.
        this.WhenAnyValue(vm => vm.MediaLibraryTopBarVM.IsSearchAdvanced, vm => vm.MediaLibraryTopBarVM.SearchText)
            .Throttle(TimeSpan.FromMilliseconds(50))
            .Where(x => x.Item1 && string.IsNullOrWhiteSpace(x.Item2))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ClearAdvancedSearchResults());

        // Recomputes each presentation's unread count whenever the message service's update
        // counter changes, including the initial value WhenAnyValue emits at subscription.
        _ = _messageService.WhenAnyValue(x => x.MessageUpdateCount)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(count =>
                        {
                            // The presentation list is only produced by the Bind in the pipeline
                            // below, which is set up after this subscription. An early callback
                            // can therefore see it as null.
                            if (FinalPresentations != null)
                            {
                                foreach (var item in FinalPresentations)
                                {
                                    item.NotificationCount = _messageService.UnreadKeyMessageCount(item.Presentation.Id);
                                }
                            }
                        });

        // Changes to SearchedAndFilteredPresentations become DynamicData change sets. These are
        // sorted with PresentationComparer, re-sorted whenever that property emits a new comparer,
        // and bound on the main thread. A change set larger than 25 items resets the bound
        // collection instead of applying each change. The sort's reset threshold is
        // MaxConversationHistoryCount.
        SearchedAndFilteredPresentations.ToObservableChangeSet()
            .Do(x => _logger.LogInformation($"Message List updated {x.Count}.", LoggingClassification.UiInformation, LoggingGroup.ClmPlayer))
            .Sort(PresentationComparer, SortOptions.None, null, this.WhenAnyValue(vm => vm.PresentationComparer), MaxConversationHistoryCount)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out _FinalPresentations, 25)
            .Do(x => _logger.LogInformation($"FinalPresentations Post Do updated {x.Count}.", LoggingClassification.UiInformation, LoggingGroup.ClmPlayer))
            .Subscribe();

        // NotifyCount mirrors the bound list's size after every change set.
        _ = FinalPresentations.ToObservableChangeSet()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                NotifyCount = FinalPresentations.Count;
                _logger.LogInformation($"MediaLibraryViewModel: FinalPresentations { NotifyCount }.", LoggingClassification.UiInformation, LoggingGroup.ClmPlayer);
            });

        // Only a true logout value clears the merge progress text and resets its value to 0.
        _logOutProvider.LogOut
            .Where(x => x == true)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                MergingProgressText = string.Empty;
                MergingProgressValue = 0;
            });

        // An update counts as available in any of three states: available, downloading, or pending
        // install.
        var updateDownloadProgressObservable = this.WhenAnyValue(x => x._UpdateService.AppUpdateState)
            .Select(x =>
                x == AppUpdateState.UpdateAvailable ||
                x == AppUpdateState.IsDownloadingUpdate ||
                x == AppUpdateState.IsInstallPending);

        // The same three update states are required, but AppState must not be a legacy sync, media
        // library sync or backup. For example, UpdateAvailable during MediaLibrarySyncInProgress
        // yields false.
        var canUpdateNowObservable = this
            .WhenAnyValue(x => x._UpdateService.AppUpdateState, x => x._AppStateProvider.AppState)
            .Select(x =>
                (x.Item1 == AppUpdateState.UpdateAvailable ||
                  x.Item1 == AppUpdateState.IsDownloadingUpdate ||
                  x.Item1 == AppUpdateState.IsInstallPending)
                 && x.Item2 != AppState.LegacySyncInProgress
                 && x.Item2 != AppState.MediaLibrarySyncInProgress
                 && x.Item2 != AppState.BackupInProgress);

        // The helper starts at false and raises PropertyChanged for CanUpdateNow on each new
        // value.
        _CanUpdateNow = new ObservableAsPropertyHelper<bool>(canUpdateNowObservable, _ => RaisePropertyChanged(nameof(CanUpdateNow)), false);

        _IsUpdateAvailable = new ObservableAsPropertyHelper<bool>(updateDownloadProgressObservable, _ => RaisePropertyChanged(nameof(IsUpdateAvailable)), false);

        // UpdateNow is enabled only while canUpdateNowObservable reports true, and it awaits
        // UpdateAppAsync when run.
        _UpdateNow = ReactiveCommand.CreateFromTask(async () => { await _UpdateService.UpdateAppAsync(); }, canUpdateNowObservable);

        // The top bar receives the command and the logout observable rather than its own copies,
        // so its button state follows this view model's rules.
        MediaLibraryTopBarVM.UpdateNow = _UpdateNow;
        MediaLibraryTopBarVM.LogOut = _logOutProvider.LogOut;

        _ = MediaLibraryTopBarVM.SearchRequested
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(SearchRequested);

        // Where runs before Skip(1), so the first true value is dropped whether it is the initial
        // one or the first switch. Starting at false, the first switch to standard does not
        // reload, and the second one does.
        _ = MediaLibraryTopBarVM.WhenAnyValue(vm => vm.IsSearchStandard)
            .Where(x => x)
            .Skip(1)
            .Subscribe(x =>
            {
                RefreshPresentationsFromDB();
            });

        // No Skip is applied, so labels are also set from the initial mode values.
        MediaLibraryTopBarVM.WhenAnyValue(vm => vm.IsSearchStandard, vm => vm.IsSearchAdvanced)
            .Subscribe(_ => UpdateContextMenuLabels());

        // Returns the ContentSearchResponse that the subscription below hands to
        // PerformAdvancedSearchComplete on the main thread.
        PerformAdvancedSearch = ReactiveCommand.CreateFromTask<string, ContentSearchResponse>(
            async searchText => await PerformAdvancedSearchAsync(searchText)
        );

        PerformAdvancedSearch
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(PerformAdvancedSearchComplete);

        PerformAdvancedSearch.IsExecuting
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isExecuting =>
            {
            });

        // Having a subscriber on ThrownExceptions keeps advanced search failures away from
        // RxApp.DefaultExceptionHandler.
        PerformAdvancedSearch.ThrownExceptions
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(ex =>
        {
        });

        _ = this.WhenAnyValue(x => x.SelectedPresentation, x => x.SelectedPresentation.HasThumb, x => x.SelectedPresentation.IsDownloaded)
            .Subscribe(_ =>
            {

            });

        _ = this.WhenAnyValue(x => x.SelectedPresentation.IsFavorite)
            .Subscribe(isFavorite =>
            {


            });

        _ = this.WhenAnyValue(x => x.SelectedPresentation.IsTraining)
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(isTrainingPresentation =>
        {
        });

        _ = this.WhenAnyValue(x => x.SlideListVM.SelectedSlide, x => x.SlideListVM.SelectedSlide.HasThumbnail, x => x.SlideListVM.SelectedSlide.IsDownloading)
            .Subscribe(_ =>
            {

            });

        // Share and StartSlideshowCommand share the CanShare condition, so both are enabled and
        // disabled together.
        Share = ReactiveCommand.Create(ShareSelectedItem,
            this.WhenAnyValue(x => x.CanShare)
            .Select(x => x));

        StartSlideshowCommand = ReactiveCommand.Create(StartSlideshow,
            this.WhenAnyValue(x => x.CanShare)
            .Select(x => x));

        // An open-slide request waits 250 ms, then invokes Share on the main thread. InvokeCommand
        // skips it if CanShare is false at that moment.
        SlideListVM.OpenSlideRequested
            .Delay(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .InvokeCommand(Share);

        SlideListVM.DownloadSlideRequested.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
        {
        });

        _ = this.WhenAnyValue(x => x.IsFindPresentationMode, x => x.IsPresentModeFindPresentationMode, x => x.IsCallModeEnabled)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    // Entering any find-presentation mode or call mode resets the transition
                    // display. In standard search mode it also clears both the test search text
                    // and SearchText.
                    if (x.Item1 || x.Item2 || x.Item3)
                    {
                        ControlsVisibility(_TransitionDisplayMode);
                        ResetTransitionToDefaultState(false);

                        if (MediaLibraryTopBarVM != null && MediaLibraryTopBarVM.IsSearchStandard)
                        {
                            MediaLibraryTopBarVM.SetUnitTestSearchText("");
                            MediaLibraryTopBarVM.SearchText = "";
                        }


                    }
                });

        // Skip(1) drops the initial pair, so a filter tree request is published only when either
        // find mode flag actually changes.
        _ = this.WhenAnyValue(x => x.IsFindPresentationMode, x => x.IsPresentModeFindPresentationMode)
                .Skip(1)
                .Subscribe(x =>
                {
                    _eventAggregator.GetEvent<GetPresentationFilterTreeRequest>().Publish(new GetPresentationFilterTreeRequest());
                });


        _ = this.WhenAnyValue(x => x.TileViewMinimumItemWidth).ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                });

        _ = this.WhenAnyValue(x => x.IsFindPresentationMode, x => x.IsPresentModeFindPresentationMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                });

        // WhenAnyValue emits at subscription, so this runs once during construction too. With a
        // false value it restores the original filters and search, then reloads.
        _ = this.WhenAnyValue(x => x.IsAnyFindPresentationMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    // Entering find mode parks the current filters and search on hold. Leaving it
                    // restores them, so the normal library view returns to its prior state.
                    if (x == true)
                    {
                        _mediaLibraryFiltersViewModel.ResetAppliedFiltersOnHold();
                        MediaLibraryTopBarVM.ResetSearchOnHold();
                    }
                    else
                    {
                        _mediaLibraryFiltersViewModel.ResetOriginalAppliedFilters();
                        MediaLibraryTopBarVM.ResetSearchFromOnHold();
                    }

                    // Both lists are emptied before reloading, so no stale presentations from the
                    // previous mode stay visible.
                    SearchedAndFilteredPresentations.Clear();
                    _presentations.Clear();
                    RefreshPresentationsFromDB();
                });

        _ = _callReportService.WhenAnyValue(x => x.IsCallModeEnabled, x => x.ParentCall)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(x =>
            {
                // The context menu visibility is refreshed in every case except call mode being on
                // with a parent call set.
                if (!(x.Item1 == true && x.Item2 != null))
                {
                    UpdateContextMenuVisibility();
                }
            });

        _SearchTimer.Elapsed += (sender, args) => { };

        // These run last because they depend on the top bar, services and subscriptions set up
        // above.
        IsMerging = true;
        UpdateContextMenuLabels();
        UpdateNavigationModes();
    }


    private List<IMediaLibraryClmPresentationViewModel> _presentations = [];

    private List<IMediaLibraryClmPresentationViewModel> _allPresentations = [];

    private int _shouldLoadPresentations = 1;
    private System.Threading.ReaderWriterLockSlim _PresentationsLock = new System.Threading.ReaderWriterLockSlim();

    public ObservableCollection<NavigationModeOption> NavigationViewModes { get; } = new();

    /// <summary>
    /// Starts at true, so LoadEarlierMessagesCommand is enabled from construction.
    /// </summary>
    BehaviorSubject<bool> _hasMoreMessages = new BehaviorSubject<bool>(true);

    private bool _isSyncing = true;

    /// <summary>
    /// Starts as a new, non-null conversation. The initial emission of this value is the one the
    /// Skip(1) on SelectedConversation drops.
    /// </summary>
    private ConversationViewModel _selectedConversation = new();

    public ObservableCollection<ConversationViewModel> Conversations { get; } = new();

    private string _promptText = string.Empty;

    private object _lock = new object();

    private object _getPresLockObj = new object();

    List<IMediaLibraryClmPresentationViewModel> FilteredPresentations { get; } = new List<IMediaLibraryClmPresentationViewModel>();
    public ObservableCollectionExtended<IMediaLibraryClmPresentationViewModel> SearchedAndFilteredPresentations { get; } = new ObservableCollectionExtended<IMediaLibraryClmPresentationViewModel>();

    List<IMediaLibraryClmPresentationViewModel> _presentationCandidatesForLabels = new List<IMediaLibraryClmPresentationViewModel>();

    private Dictionary<string, IMediaLibraryClmPresentationViewModel> _propertyDataFilteredDict = new Dictionary<string, IMediaLibraryClmPresentationViewModel>();

    /// <summary>
    /// The default and non-score comparers both sort on DateUpdated with the same second argument.
    /// The score comparer sorts on Score with a different second argument.
    /// </summary>
    private PresentationComparer _PresentationComparer = new PresentationComparer(Columns.DateUpdated, false);
    private PresentationComparer _PresentationNonScoreComparer = new PresentationComparer(Columns.DateUpdated, false);
    private PresentationComparer _PresentationScoreComparer = new PresentationComparer(Columns.Score, true);

    private List<string> _selectedPresIdsVisualOrder = [];
    /// <summary>
    /// Default minimum tile width, in the units the view binds it in.
    /// </summary>
    private double _tileViewMinimumItemWidth = 248;
    /// <summary>
    /// Presentation selection starts in single-item mode.
    /// </summary>
    private ItemsSelectionMode _presentationsSelectionMode = ItemsSelectionMode.Single;
}
