/*
 * Holds the state behind a media library screen: the services it is handed, sort and view
 * settings, visibility flags, localized labels, commands, and the state for searching and AI chat.
 * The bindable properties raise change notifications through SetProperty from the thread-safe base
 * class, so the view follows each new value. Advanced slide search keeps its last response in
 * _LastParameterizedSearchResponse until ClearAdvancedSearchResults drops it. Answers from the AI
 * chat pass through HandleMediaAiResults, which updates the selected conversation before its
 * citations are checked again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reactive.Subjects;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Prism.Events;
using ReactiveUI;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Presenters;
using Tortenex.CrmDesktop.Presenters.SendPresentation;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.ClmPresentations;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Controls.Labels;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Views;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Extensions;
using MelneDor.Common.Applications.Downloads;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Parameters;
using MelneDor.Common.Applications.Parameters.FeatureFlagsFromFile;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Models;
using MelneDor.Common.Parameters;
using MelneDor.Common.Parameters.FeatureFlagsFromFile;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Downloads;
using MelneDor.HostApp.Applications.Interfaces;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.Services.Sync;
using MelneDor.HostApp.Applications.Utils;
using MelneDor.HostApp.Applications.ViewModels.Services.Sync;
using MelneDor.HostApp.Applications.ViewModels.Progress;
using MelneDor.HostApp.Applications.ViewModels.Sync;
using MelneDor.HostApp.Utils;
using SeltaVo.AI;
using SeltaVo.Navigation;
using SeltaVo.Utility;
using SeltaVo.ViewModel;

namespace MelneDor.HostApp.Applications.ViewModels
{
	public partial class MediaLibraryViewModel : MelneDor.Common.Applications.Infrastructure.BindableBaseThreadSafe, IMediaLibraryViewModel, IMediaLibraryViewModelCommon, ISendPresentationParentContainer, INewPresentationNaming, IMediaUpdateTrigger, IMediaLibraryPresentationProvider
	{
		private IDataBaseService _dataBaseService;
		private SessionContextProvider _SessionContextProvider;
		private IFileSystemService _fileSystemService;
		private IMessageService _messageService;
		private IFavoritesUtils _favoritesUtils;
		private ILabelUtils _labelUtils;
		private IUsageDataUtils _usageDataUtils;
		private IFeatureFlags _featureFlags;
		private readonly ICustomPresentationService _customPresentationService;
		private ISyncManager _sync;
		private Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadata;
		private readonly Tortenex.CrmDesktop.ViewModels.Interfaces.Providers.ILogOutProvider _logOutProvider;
		private IPresentationDownloadController _downloadController;
		private readonly IMediaTypeUtils _mediaTypeUtils;
		private ILogWrapper _logger;
		private ILocalizationService _localizationService;
		private IClmPlayerService _clmPlayerService;
		private IMediaService _mediaService;
		private ISettingsService _settingsService;
		private readonly IKeyMessageFolderNaming _kmFolderNaming;
		private IKeyMessageDownloadStatusManager _keyMessageDownloadStatusManager;
		private readonly IEventAggregator _eventAggregator;
		private IMediaLibraryFiltersViewModel _mediaLibraryFiltersViewModel;
		private readonly IAccessTokenProvider _accessTokenProvider;
		private readonly IDialogService _dialogService;
		private Dictionary<string, IMediaLibraryClmPresentationViewModel> _subPresentationsDict;
		private ContentSearchResponse _LastParameterizedSearchResponse = null;
		private bool _isPresentatonsVisible = false;
		private string _downloadingStatusText;
		private double _percentComplete;

		/// <summary>
		/// The list starts sorted by the "Name" column in ascending order, because
		/// _isSortDescending starts false.
		/// </summary>
		private string _sortColumn = "Name";
		private bool _isSortDescending = false;
		private bool _noPermissionsError;
		private bool _isFullScreenPopupOpen;
		/// <summary>
		/// Nullable, so this column flag has three states, and null is kept apart from false.
		/// </summary>
		private System.Nullable<bool> _isStatusColumnEnabled;
		
		private MelneDor.Common.Parameters.FeatureFlagsFromFile.IFeatureFlagProvider _FeatureFlagProvider;
		private IUpdateService _UpdateService;
		private IAppStateProvider _AppStateProvider;
		private System.Windows.Threading.DispatcherTimer _internetChecktimer;

		/// <summary>
		/// Protected, unlike most of the state here, so a derived class can read or set it.
		/// </summary>
		protected bool _isInitialized;
		private Dictionary<string, EnhancedSearchIndex> _searchIndex;
		/// <summary>
		/// These three counters start at zero for each instance and are never reset by the code in
		/// this part of the class.
		/// </summary>
		private int _PresentationLaunchCount = 0;
		private int _CurrentShareCount = 0;
		private int _AdvancedSearchFailSafeCount = 0;
		private IAiAgentClient _aiClient;
		private IMediaAgentService _mediaAgentService;
		/// <summary>
		/// Read once from a client parameter named RefreshPanelWhenFavoriteStatusChanged while the
		/// instance is built. It falls back to false when the parameter gives no value, and it is
		/// readonly, so a change to the parameter later has no effect on this instance.
		/// </summary>
		private readonly bool _refreshPanelWhenFavoriteStatusChanged = new BoolFlagParameter("RefreshPanelWhenFavoriteStatusChanged", ParameterType.Client, false).Value;
		private bool _hasLoadedPresentations = false;
		private CreateLabelVM _createLabelVm;
		private AddLabelVM _addLabelVm;

		/// <summary>
		/// A read-only view over a collection, so binding code can watch FinalPresentations change
		/// but cannot add or remove items through it.
		/// </summary>
		private ReadOnlyObservableCollection<IMediaLibraryClmPresentationViewModel> _FinalPresentations;

		/// <summary>
		/// Interlocked has no bool overloads, so the chat-history flag below is an int. These two
		/// constants name the values it holds.
		/// </summary>
		private const int InterlockedTrue = 1;
		private const int InterlockedFalse = 0;
		private int _hasChatHistoryLoaded;
		private IMediaLibraryClmPresentationViewModel _SelectedPresentation;
		/// <summary>
		/// ReactiveUI output-property helpers must be assigned in the constructor because they are
		/// readonly. Each one turns an observable into a bindable bool.
		/// </summary>
		private readonly ObservableAsPropertyHelper<bool> _IsSearching;
		private string _CheckingForMediaMessage;
		private string _MediaUpdateAvailableMessage;
		private string _MediaUpToDateMessage;
		private string _editLabelsLbl;
		private NavigationModeOption _selectedNavigationViewMode;
		private bool _supressSelectionChanged;
		private string _ApplyUpdatesLabel;
		private string _SyncErrorMessage;
		private string _NoPermissionsMessage;
		private string _NoPresentationsInDirectoryMessage;
		private string _NotShareUpdateMessage;
		private string _FetchingPresentationsLabel;
		private ReactiveCommand<Unit, Unit> _Share;
		private ReactiveCommand<Unit, Unit> _startSlideshowCommand;
		private ReactiveCommand<Unit, Unit> _UpdateNow;
		private DataViewMode _SelectedDataViewMode;
		private readonly ICallReportService _callReportService;
		private readonly IChatHistoryCacheService _cacheService;
		private string _MediaNameHeaderLabel;
		private string _LaunchMediaMessage;
		private readonly ObservableAsPropertyHelper<bool> _CanUpdateNow;
		private readonly ObservableAsPropertyHelper<bool> _IsUpdateAvailable;
		private int _ScrollListToTopToggle;
		private bool _IsShowingAdvancedResults;
		private bool _CanShare;
		private bool _isMigrating;
		private bool _isMerging;
		private bool _isSyncError;
		private bool _isMediaSyncing;
		private string _openButtonLabel;
		private string _PresentationDownloadStatusHeaderLabel;
		private string _PresentationMediaTypeHeaderLabel;
		private string _PresentationLastOpenedHeaderLabel;
		private bool _isAppSettingsOpen;
		private IAppSettingsVM _appSettingsVM;
		private bool _isFindPresentationMode;
		private bool _isWebsitePresentationsEnabled;
		private bool _isPresentModeFindPresentationMode;
		private bool _isAnyFindPresentationMode;
		private bool _isFavoritesContextItemEnabled;
		private bool _isTrainingEnabled;
		private bool _isCallModeEnabled;
		private const int MaxConversationHistoryCount = 50;
		private bool _isPromptProcessing;
		private bool _isConversationPanelCollapsed;
		private bool _updatetriggered;
		private bool _isDownloadAll;
		private bool _isLibraryInitialized;
		private string _openPresentationsButtonLabel;
		private string _downloadPresentationsButtonLabel;
		private string _toggleIsFavoriteButtonLabel;
		private string _sendPresentationLabel;
		private string _addLabelsButtonLabel;
		private string _duplicatePresentationLabel;
		private string _deletePresentationLabel;
		private string _startSlideshowLabel;
		private bool _isDownloadPresentationsVisible;
		private bool _isDuplicatePresentationVisible;
		private bool _isDeletePresentationVisible;
		private bool _isSendPresentationVisible;
		private bool _isEditPresentationVisible;
		private bool _isOpenPresentationVisible;
		private bool _isStartSlideshowVisible;

		private RelayCommand _presentationListViewSelectionChanged;
		private RelayCommand _openPresentationsCommand;
		private RelayCommand _downloadPresentationsCommand;
		private RelayCommand _toggleIsFavoriteCommand;
		private RelayCommand _sendPresentationCommand;
		private RelayCommand _duplicatePresentationCommand;
		private RelayCommand _deletePresentationCommand;
		private RelayCommand _editPresentationCommand;
		private RelayCommand _addLabelsCommand;
		private readonly ISendPresentationDataService _sharePresentationDataService;
		private double _tileViewMinimumWidth;
		private string _findPresentationCloseLabel;
		private string _whatWouldYouLikeLabel;
		private string _findResearchLabel;
		private string _askTortenexAILabel;
		private string _recentConversationLabel;
		private string _findPresentationTitleLabel;
		private string _findPresentationDescriptionLabel;
		private string _findPresentationPlaceholderLabel;
		private string _findPresentationNoResultsLabel;
		private RelayCommand _findPresentationCloseButtonCommand;
		private bool _isSendPresentationOpen;

		/// <summary>
		/// A private auto-property, so it can be replaced as a whole but is hidden from bindings
		/// outside the class.
		/// </summary>
		private IEnumerable<LogicalKeyMessage> _sharedSourceKeyMessages { get; set; }
		/// <summary>
		/// This search command takes the query text and yields a ContentSearchResponse. It has only
		/// a getter, so it can be set only in the constructor.
		/// </summary>
		private ReactiveCommand<string, Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary.ContentSearchResponse> PerformAdvancedSearch { get; }

		private int _notifyCount;
		/// <summary>
		/// Starts empty instead of null, so a binding shows blank text before any merge reports
		/// progress.
		/// </summary>
		private string _mergingProgressText = string.Empty;
		private double _mergingProgressValue;

		/// <summary>
		/// The number of presentations in FinalPresentations, kept in step with every change set.
		/// </summary>
		public int NotifyCount
		{
			get => _notifyCount;
			set => SetProperty(ref _notifyCount, value, nameof(NotifyCount));
		}

		/// <summary>
		/// Text and value of the merge progress; logging out clears both.
		/// </summary>
		public string MergingProgressText
		{
			get => _mergingProgressText;
			set => SetProperty(ref _mergingProgressText, value, nameof(MergingProgressText));
		}

		/// <summary>
		/// Paired with MergingProgressText, and it raises its own change notification, so the view
		/// can update the bar and the text separately.
		/// </summary>
		public double MergingProgressValue
		{
			get => _mergingProgressValue;
			set => SetProperty(ref _mergingProgressValue, value, nameof(MergingProgressValue));
		}

		/// <summary>
		/// Picking another conversation starts the prompt box empty, so a draft typed for one
		/// conversation is never sent to another.
		/// </summary>
		private void UpdatePromptText()
		{
			PromptText = string.Empty;
		}

		/// <summary>
		/// Drops the advanced (slide) search results and the response they came from.
		/// </summary>
		private void ClearAdvancedSearchResults()
		{
			// The stored response goes first, so nothing reads stale advanced results while the
			// slide list clears. The null-conditional call does nothing if SlideListVM has not
			// been created, and the field is still cleared.
			_LastParameterizedSearchResponse = null;
			SlideListVM?.ClearSearchResults();
		}

		/// <summary>
		/// The server names the conversation in its answers: the conversation on screen takes the
		/// server's conversation id (later title polls and messages use it) and, once made, its
		/// title; the citations are then checked against the library.
		/// </summary>
		private void HandleMediaAiResults(IReadOnlyList<MediaAiChatResult> results)
		{
			// SelectedConversation is read once into a local, so the id, the title and the
			// citation check all apply to one conversation even if the selection property is set
			// again meanwhile.
			var conversation = SelectedConversation;
			// Takes the last result whose ConversationId is not blank, so a later answer wins over
			// an earlier one. For example, with results [A with id "c1", B with id "c2", C with a
			// blank id], B is chosen. A null list, an empty list, or a list where every id is
			// blank gives null.
			var named = results?.LastOrDefault(r => !string.IsNullOrWhiteSpace(r.ConversationId));
			// With no selected conversation or no named result, the method returns without
			// changing anything and without checking citations.
			if (conversation == null || named == null)
			{
				return;
			}

			// The id is always written once a named result exists. Later title polls and messages
			// for this conversation then use the server's id.
			conversation.ConversationId = named.ConversationId;
			// A blank or null title leaves the current title alone. The server may send the id
			// before it has made a title, and this keeps the label from being wiped.
			if (!string.IsNullOrWhiteSpace(named.ConversationTitle))
			{
				conversation.Title = named.ConversationTitle;
			}
			// Citations are checked only after the conversation holds the server's id, and only
			// when a named result was found.
			ValidateCitations();
		}
	}
}
