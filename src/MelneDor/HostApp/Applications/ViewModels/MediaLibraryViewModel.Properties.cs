/*
 * Holds the bindable state of a media library screen: the presentation list and its sorting,
 * download and sync status text, find-presentation and call modes, and a media AI chat panel. Most
 * properties store a backing field through SetProperty, and several setters also raise change
 * notifications for derived properties that read them. The presentation list starts loading on
 * first read through an atomic flag. A chat request adds the user's message, shows a thinking
 * item, awaits the AI client, and then on the UI thread replaces that item with the response or
 * with a retry entry. It then moves the conversation to the top, refreshes the cache once history
 * has loaded, and polls for a title if the conversation has none.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.WinUI.UI.Controls;
using ReactiveUI;
using Splat;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Server;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.FavoritesLibrary.Views.Interface;
using Tortenex.CrmDesktop.Logging.Utilities;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Controls.BarCodes;
using Tortenex.CrmDesktop.ViewModels.Controls.Labels;
using Tortenex.CrmDesktop.ViewModels.DisplayFunctions;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Models;
using Tortenex.CrmDesktop.ViewModels.Models.AI;
using Tortenex.CrmDesktop.ViewModels.Tools;
using Tortenex.CrmDesktop.ViewModels.Tools.BarCodes;
using Tortenex.CrmDesktop.ViewModels.Tools.Compression;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services.Helpers;
using MelneDor.Common.Wrappers.AnalyticsWrapper;
using MelneDor.HostApp.Applications.Downloads;
using MelneDor.HostApp.Applications.ViewModels.Features;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using MelneDor.HostApp.Services;
using SeltaVo;
using SeltaVo.AI;
using SeltaVo.Data;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using ValroNor.Interfaces.Server.Model;
using SeltaVoData;

namespace MelneDor.HostApp.Applications.ViewModels;

public partial class MediaLibraryViewModel : BindableBaseThreadSafe, IMediaLibraryViewModel, IMediaLibraryViewModelCommon, ISendPresentationParentContainer, INewPresentationNaming, IMediaUpdateTrigger, IMediaLibraryPresentationProvider
{
	/// <summary>
	/// Reads Presentations, which can itself start the lazy load. A match moves to Downloading only
	/// from Queued, so any other status is left as it is. The status change is posted to the UI
	/// thread because the event may be raised on another thread.
	/// </summary>
	private void _downloadController_DownloadStarted(object sender, DownloadStartedEventArgs e)
	{
		IMediaLibraryClmPresentationViewModel pres = Presentations.FirstOrDefault((IMediaLibraryClmPresentationViewModel x) => x.PresId == e.PresentationId);
		if (pres == null)
		{
			return;
		}
		if (pres.Status == PresentationStatus.Queued)
		{
			DispatcherHelper.CheckBeginInvokeOnUi(delegate
			{
				pres.Status = PresentationStatus.Downloading;
			});
		}
	}

	public IMediaLibraryTopBarViewModel MediaLibraryTopBarVM { get; }

	public CreateLabelVM? CreateLabelVM
	{
		get
		{
			// Built on first read and cached in _createLabelVm, so every later read returns the
			// same instance.
			return _createLabelVm ?? (_createLabelVm = new CreateLabelVM(_messageService, _labelUtils, _eventAggregator));
		}
	}

	public AddLabelVM? AddLabelVM
	{
		get
		{
			// Passes CreateLabelVM, so the add and create label models share one instance.
			return _addLabelVm ?? (_addLabelVm = new AddLabelVM(_messageService, CreateLabelVM, _eventAggregator));
		}
	}

	public SlideListVM SlideListVM { get; }

	public PresentationComparer PresentationComparer
	{
		get
		{
			return _PresentationComparer;
		}
		set
		{
			SetProperty(ref _PresentationComparer, value, "PresentationComparer");
		}
	}

	public ReadOnlyObservableCollection<IMediaLibraryClmPresentationViewModel> FinalPresentations => _FinalPresentations;

	public List<IMediaLibraryClmPresentationViewModel> Presentations
	{
		get
		{
			// Interlocked.Exchange sets the flag to 0 and returns its old value, so only one
			// reader starts a load after the flag is set to 1, even if several threads read at
			// once. The getter does not wait for that load and returns the list as it stands.
			if (Interlocked.Exchange(ref _shouldLoadPresentations, 0) == 1)
			{
				getPresentationsAsync();
			}
			return _presentations;
		}
	}

	public IMediaLibraryClmPresentationViewModel SelectedPresentation
	{
		get
		{
			return _SelectedPresentation;
		}
		set
		{
			SetProperty(ref _SelectedPresentation, value, "SelectedPresentation");
		}
	}

	/// <summary>
	/// Reads false while the helper is null, before it has been assigned.
	/// </summary>
	public bool IsSearching => _IsSearching?.Value ?? false;

	public bool IsNoSearchResults
	{
		get
		{
			ReadOnlyObservableCollection<IMediaLibraryClmPresentationViewModel> finalPresentations = FinalPresentations;
			if (finalPresentations != null)
			{
				// True only when the collection exists and is empty. A null collection gives
				// false, so the no-results state cannot show before the collection is built.
				return !finalPresentations.Any();
			}
			return false;
		}
	}

	private ReactiveCommand<string, Tuple<string, IList<string>>> Search { get; }

	private ReactiveCommand<string, Unit> Cancel { get; }

	public ReactiveCommand<string, Unit> RefreshSlideLastOpenedDate { get; }

	public bool HasLoadedPresentations
	{
		get
		{
			return _hasLoadedPresentations;
		}
		private set
		{
			SetProperty(ref _hasLoadedPresentations, value, "HasLoadedPresentations");
		}
	}

	/// <summary>
	/// Asks the download controller on every read. Nothing here raises a change notification for
	/// it.
	/// </summary>
	public bool ArePresentationsDownloading => _downloadController.IsActive();

	public string SortColumn
	{
		get
		{
			return _sortColumn;
		}
		set
		{
			SetProperty(ref _sortColumn, value, "SortColumn");
		}
	}

	public bool IsSortDescending
	{
		get
		{
			return _isSortDescending;
		}
		set
		{
			SetProperty(ref _isSortDescending, value, "IsSortDescending");
		}
	}

	public double PercentComplete
	{
		get
		{
			return _percentComplete;
		}
		set
		{
			SetProperty(ref _percentComplete, value, "PercentComplete");
		}
	}

	public string DownloadingStatusText
	{
		get
		{
			return _downloadingStatusText;
		}
		set
		{
			SetProperty(ref _downloadingStatusText, value, "DownloadingStatusText");
		}
	}

	public ISyncManager Sync
	{
		get
		{
			return _sync;
		}
		set
		{
			SetProperty(ref _sync, value, "Sync");
		}
	}

	public bool NoPermissionsError
	{
		get
		{
			return _noPermissionsError;
		}
		set
		{
			// Raises NotShareMessage rather than this property's own name, because NotShareMessage
			// picks its text from this flag.
			_noPermissionsError = value;
			RaisePropertyChanged("NotShareMessage");
		}
	}

	private string CheckingForMediaMessage
	{
		get
		{
			return _CheckingForMediaMessage;
		}
		set
		{
			SetProperty(ref _CheckingForMediaMessage, value, "CheckingForMediaMessage");
		}
	}

	public string MediaUpdateAvailableMessage
	{
		get
		{
			return _MediaUpdateAvailableMessage;
		}
		set
		{
			SetProperty(ref _MediaUpdateAvailableMessage, value, "MediaUpdateAvailableMessage");
		}
	}

	public string MediaUpToDateMessage
	{
		get
		{
			return _MediaUpToDateMessage;
		}
		set
		{
			SetProperty(ref _MediaUpToDateMessage, value, "MediaUpToDateMessage");
		}
	}

	public string EditLabelsLbl
	{
		get
		{
			return _editLabelsLbl;
		}
		set
		{
			SetProperty(ref _editLabelsLbl, value, "EditLabelsLbl");
		}
	}

	public NavigationModeOption SelectedNavigationViewMode
	{
		get
		{
			return _selectedNavigationViewMode;
		}
		set
		{
			// Turns on selection-change suppression before the mode changes and the filters run.
			// The flag is not reset in this setter.
			SupressSelectionChanged = true;
			_selectedNavigationViewMode = value;
			RaisePropertyChanged("SelectedNavigationViewMode");
			// The filters are reapplied only after the new mode is stored, and the top bar label
			// is updated after that. The two dependent properties are raised last, so they read
			// the new mode.
			applyFilters();
			UpdateTopBarMediaLabel();
			RaisePropertyChanged("IsSelectSearchModeEnabled");
			RaisePropertyChanged("IsMediaAgentTabSelected");
		}
	}

	/// <summary>
	/// A null mode gives false.
	/// </summary>
	public bool IsMediaAgentTabSelected => _selectedNavigationViewMode?.Mode == NavigationPaneViewModes.MediaAi;



	private void UpdateTopBarMediaLabel()
	{
		// Resolves the root view model through the service locator on every call and copies its
		// MediaLabel, so the locator must be configured before this runs.
		MediaLibraryTopBarVM.MediaLabel = ServiceLocator.Current.GetInstance<IMediaLibraryRootVM>().MediaLabel;
	}

	public bool SupressSelectionChanged
	{
		get
		{
			return _supressSelectionChanged;
		}
		set
		{
			SetProperty(ref _supressSelectionChanged, value, "SupressSelectionChanged");
		}
	}

	public bool IsSelectSearchModeEnabled
	{
		get
		{
			if (SelectedNavigationViewMode == null || MediaLibraryTopBarVM == null)
			{
				return false;
			}
			// With MyPresentations selected the result is false whatever the top bar allows. In
			// any other mode it follows IsAllowingAdvancedSearch.
			if (SelectedNavigationViewMode.Mode == NavigationPaneViewModes.MyPresentations || !MediaLibraryTopBarVM.IsAllowingAdvancedSearch)
			{
				return false;
			}
			return true;
		}
	}

	public string BackgroundSyncLabel
	{
		get
		{
			// Picks one of two message properties based on IsSyncing. The IsSyncing setter raises
			// only its own name.
			if (!IsSyncing)
			{
				return MediaUpToDateMessage;
			}
			return CheckingForMediaMessage;
		}
	}

	/// <summary>
	/// Compares the strings by value, so it is true whenever the chosen label text equals the
	/// up-to-date message.
	/// </summary>
	public bool RunSyncLabelStoryboard => BackgroundSyncLabel == MediaUpToDateMessage;

	public string ApplyUpdatesLabel
	{
		get
		{
			return _ApplyUpdatesLabel;
		}
		set
		{
			SetProperty(ref _ApplyUpdatesLabel, value, "ApplyUpdatesLabel");
		}
	}

	public string SyncErrorMessage
	{
		get
		{
			return _SyncErrorMessage;
		}
		set
		{
			SetProperty(ref _SyncErrorMessage, value, "SyncErrorMessage");
		}
	}

	public string NoPermissionsMessage
	{
		get
		{
			return _NoPermissionsMessage;
		}
		set
		{
			SetProperty(ref _NoPermissionsMessage, value, "NoPermissionsMessage");
		}
	}

	public string NoPresentationsInDirectoryMessage
	{
		get
		{
			return _NoPresentationsInDirectoryMessage;
		}
		set
		{
			SetProperty(ref _NoPresentationsInDirectoryMessage, value, "NoPresentationsInDirectoryMessage");
		}
	}

	public string NotShareUpdateMessage
	{
		get
		{
			return _NotShareUpdateMessage;
		}
		set
		{
			SetProperty(ref _NotShareUpdateMessage, value, "NotShareUpdateMessage");
		}
	}

	public string NotShareMessage
	{
		get
		{
			// Checked in order: a permission error wins first. Next comes the empty-directory
			// text, used when filters are applied, a directory is selected, and the filtered list
			// is null or empty. Otherwise the general message is returned.
			if (NoPermissionsError)
			{
				return NoPermissionsMessage;
			}
			if (_mediaLibraryFiltersViewModel.IsFiltersApplied && _mediaLibraryFiltersViewModel.SelectedDirectory != null && (FilteredPresentations == null || FilteredPresentations.Count == 0))
			{
				// The directory name fills the {0} placeholder of
				// NoPresentationsInDirectoryMessage.
				return string.Format(NoPresentationsInDirectoryMessage, _mediaLibraryFiltersViewModel.SelectedDirectory.Name);
			}
			return NotShareUpdateMessage;
		}
	}

	public string FetchingPresentationsLabel
	{
		get
		{
			return _FetchingPresentationsLabel;
		}
		set
		{
			SetProperty(ref _FetchingPresentationsLabel, value, "FetchingPresentationsLabel");
		}
	}

	public bool IsStatusColumnEnabled
	{
		get
		{
			// The result is worked out once and cached in a nullable field, where null means not
			// yet decided. A false result is cached as well, so later changes to the feature flag
			// or user row are not picked up.
			if (!_isStatusColumnEnabled.HasValue)
			{
				if (_featureFlags.IsMediaLibraryStatusColumnEnabled)
				{
					try
					{
						string username = _SessionContextProvider.Username;
						// An empty username skips the query and falls through to the cached false
						// below.
						if (!string.IsNullOrEmpty(username))
						{
							IEnumerable<user__sys> source = _dataBaseService.QueryTable<user__sys>(_dataBaseService.MainDbConn, "user__sys");
							bool isStatusColumnEnabled2;
							// An empty or null user table gives false. Otherwise the user row is
							// matched case-insensitively by username, and the column is on only
							// when that row exists and has Enable_CLM_Testing_Features set.
							if (source != null && source.Count() > 0)
							{
								user__sys user__sys = source.FirstOrDefault((user__sys x) => string.Equals(username, x.username__sys, StringComparison.OrdinalIgnoreCase));
								isStatusColumnEnabled2 = user__sys != null && user__sys.Enable_CLM_Testing_Features;
							}
							else
							{
								isStatusColumnEnabled2 = false;
							}
							_isStatusColumnEnabled = isStatusColumnEnabled2;
							return _isStatusColumnEnabled.Value;
						}
					}
					catch (Exception ex)
					{
						// A failed query is logged and the property settles on false.
						_logger.Error(ex);
					}
				}
				_isStatusColumnEnabled = false;
			}
			return _isStatusColumnEnabled.Value;
		}
	}

	public string MediaNameHeaderLabel
	{
		get
		{
			return _MediaNameHeaderLabel;
		}
		set
		{
			SetProperty(ref _MediaNameHeaderLabel, value, "MediaNameHeaderLabel");
		}
	}

	public string PresentationProductHeaderLabel
	{
		get
		{
			// The product label is returned only when UserIdentifier is not IsNothing. Otherwise
			// the header is empty.
			if (!ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>().UserIdentifier.IsNothing())
			{
				return ServiceLocator.Current.GetInstance<IClmConfigService>().ProductLabel;
			}
			return string.Empty;
		}
	}

	public string LaunchMediaMessage
	{
		get
		{
			return _LaunchMediaMessage;
		}
		set
		{
			SetProperty(ref _LaunchMediaMessage, value, "LaunchMediaMessage");
		}
	}

	public string OpenPresentationButtonLabel
	{
		get
		{
			return _openButtonLabel;
		}
		set
		{
			SetProperty(ref _openButtonLabel, value, "OpenPresentationButtonLabel");
		}
	}

	public string PresentationDownloadStatusHeaderLabel
	{
		get
		{
			return _PresentationDownloadStatusHeaderLabel;
		}
		set
		{
			SetProperty(ref _PresentationDownloadStatusHeaderLabel, value, "PresentationDownloadStatusHeaderLabel");
		}
	}

	public string PresentationMediaTypeHeaderLabel
	{
		get
		{
			return _PresentationMediaTypeHeaderLabel;
		}
		set
		{
			SetProperty(ref _PresentationMediaTypeHeaderLabel, value, "PresentationMediaTypeHeaderLabel");
		}
	}

	/// <summary>
	/// Looks up the field definition on every read. Falls back to "Status" when the metadata, the
	/// definition or its label is null.
	/// </summary>
	public string PresentationStatusHeaderLabel => _metadata?.GetFieldDefn("clm_presentation__v", "clm_presentation_status__v", true)?.Label ?? "Status";

	public string PresentationLastOpenedHeaderLabel
	{
		get
		{
			return _PresentationLastOpenedHeaderLabel;
		}
		set
		{
			SetProperty(ref _PresentationLastOpenedHeaderLabel, value, "PresentationLastOpenedHeaderLabel");
		}
	}

	public bool IsPresentatonsVisible
	{
		get
		{
			return _isPresentatonsVisible;
		}
		set
		{
			SetProperty(ref _isPresentatonsVisible, value, "IsPresentatonsVisible");
		}
	}

	public bool IsSyncing
	{
		get
		{
			return _isSyncing;
		}
		set
		{
			SetProperty(ref _isSyncing, value, "IsSyncing");
		}
	}

	public bool IsMerging
	{
		get
		{
			return _isMerging;
		}
		set
		{
			SetProperty(ref _isMerging, value, "IsMerging");
			// Both list-view visibility properties read IsMerging, so they are raised here too.
			RaisePropertyChanged("IsToShowFindPresentationListView");
			RaisePropertyChanged("IsToShowMediaLibraryListView");
		}
	}

	public bool IsSyncError
	{
		get
		{
			return _isSyncError;
		}
		set
		{
			SetProperty(ref _isSyncError, value, "IsSyncError");
		}
	}

	public bool IsMediaSyncing
	{
		get
		{
			return _isMediaSyncing;
		}
		set
		{
			SetProperty(ref _isMediaSyncing, value, "IsMediaSyncing");
		}
	}

	/// <summary>
	/// While not merging, exactly one of the two list views is shown, chosen by
	/// IsFindPresentationMode. While merging, neither is shown.
	/// </summary>
	public bool IsToShowFindPresentationListView => !IsMerging && IsFindPresentationMode;

	public bool IsToShowMediaLibraryListView => !IsMerging && !IsFindPresentationMode;

	public bool IsFullScreenPopupOpen
	{
		get
		{
			return _isFullScreenPopupOpen;
		}
		set
		{
			SetProperty(ref _isFullScreenPopupOpen, value, "IsFullScreenPopupOpen");
			// The value is mirrored into the top bar view model so both stay in step.
			MediaLibraryTopBarVM.IsFullScreenPopupOpen = value;
		}
	}

	public bool IsSendPresentationOpen
	{
		get
		{
			return _isSendPresentationOpen;
		}
		set
		{
			SetProperty(ref _isSendPresentationOpen, value, "IsSendPresentationOpen");
		}
	}

	public ReactiveCommand<Unit, Unit> Share
	{
		get
		{
			return _Share;
		}
		set
		{
			SetProperty(ref _Share, value, "Share");
		}
	}

	public ReactiveCommand<Unit, Unit> StartSlideshowCommand
	{
		get
		{
			return _startSlideshowCommand;
		}
		set
		{
			SetProperty(ref _startSlideshowCommand, value, "StartSlideshowCommand");
		}
	}

	/// <summary>
	/// Each read creates a new RelayCommand that wraps sort.
	/// </summary>
	public ICommand Sort => new RelayCommand<SortData>(sort);

	public ReactiveCommand<Unit, Unit> UpdateNow => _UpdateNow;

	public DataViewMode SelectedDataViewMode
	{
		get
		{
			return _SelectedDataViewMode;
		}
		private set
		{
			// Always notifies, even when the value is unchanged. Switching to tile view resets the
			// sort, and other modes keep the current sort.
			_SelectedDataViewMode = value;
			RaisePropertyChanged("SelectedDataViewMode");
			if (_SelectedDataViewMode == DataViewMode.TileView)
			{
				resetSort();
			}
		}
	}

	public bool IsEnhancedSearchTestingEnabled { get; }

	public bool CanUpdateNow => _CanUpdateNow?.Value ?? false;

	public bool IsUpdateAvailable => _IsUpdateAvailable?.Value ?? false;

	public int ScrollListToTopToggle
	{
		get
		{
			return _ScrollListToTopToggle;
		}
		set
		{
			SetProperty(ref _ScrollListToTopToggle, value, "ScrollListToTopToggle");
		}
	}

	public bool IsShowingAdvancedResults
	{
		get
		{
			return _IsShowingAdvancedResults;
		}
		set
		{
			SetProperty(ref _IsShowingAdvancedResults, value, "IsShowingAdvancedResults");
		}
	}

	public bool CanShare
	{
		get
		{
			return _CanShare;
		}
		set
		{
			SetProperty(ref _CanShare, value, "CanShare");
		}
	}

	public bool IsAppSettingsOpen
	{
		get
		{
			return _isAppSettingsOpen;
		}
		set
		{
			// Opening or closing settings first sets IsFullScreenPopupOpen, which also pushes the
			// value into the top bar view model.
			IsFullScreenPopupOpen = value;
			SetProperty(ref _isAppSettingsOpen, value, "IsAppSettingsOpen");
		}
	}

	public IAppSettingsVM AppSettingsVM
	{
		get
		{
			return _appSettingsVM;
		}
		set
		{
			SetProperty(ref _appSettingsVM, value, "AppSettingsVM");
		}
	}

	public bool IsFavoritesEnabled => _favoritesUtils.IsFavoritesEnabled;

	public bool IsFindPresentationMode
	{
		get
		{
			return _isFindPresentationMode;
		}
		set
		{
			SetProperty(ref _isFindPresentationMode, value, "IsFindPresentationMode");
			// Both list-view visibility properties depend on this flag, so they are raised here.
			RaisePropertyChanged("IsToShowFindPresentationListView");
			RaisePropertyChanged("IsToShowMediaLibraryListView");
		}
	}

	public bool IsWebsitePresentationsEnabled
	{
		get
		{
			return _isWebsitePresentationsEnabled;
		}
		private set
		{
			SetProperty(ref _isWebsitePresentationsEnabled, value, "IsWebsitePresentationsEnabled");
		}
	}

	public bool IsPresentModeFindPresentationMode
	{
		get
		{
			return _isPresentModeFindPresentationMode;
		}
		set
		{
			SetProperty(ref _isPresentModeFindPresentationMode, value, "IsPresentModeFindPresentationMode");
		}
	}

	public bool IsAnyFindPresentationMode
	{
		get
		{
			return _isAnyFindPresentationMode;
		}
		set
		{
			SetProperty(ref _isAnyFindPresentationMode, value, "IsAnyFindPresentationMode");
		}
	}

	public bool IsFavoritesContextItemEnabled
	{
		get
		{
			return _isFavoritesContextItemEnabled;
		}
		set
		{
			_isFavoritesContextItemEnabled = value;
			RaisePropertyChanged("IsFavoritesContextItemEnabled");
		}
	}

	public bool IsLabelsEnabled => _labelUtils.IsLabelsEnabled;

	public bool IsTrainingEnabled
	{
		get
		{
			// True only when training is on, no find-presentation mode is active and call mode is
			// off. None of the setters shown raise this name.
			if (_isTrainingEnabled && !_isAnyFindPresentationMode)
			{
				return !_isCallModeEnabled;
			}
			return false;
		}
	}

	public bool IsCallModeEnabled
	{
		get
		{
			return _isCallModeEnabled;
		}
		set
		{
			SetProperty(ref _isCallModeEnabled, value, "IsCallModeEnabled");
		}
	}

	public IAiAgentClient AiAgentClient => _aiClient;

	public double BottomBarHeight => 50.0;


	public ObservableCollection<MAgentRule> AgentRules => _mediaAgentService.AgentRules;

	public ConversationViewModel SelectedConversation
	{
		get
		{
			return _selectedConversation;
		}
		set
		{
			SetProperty(ref _selectedConversation, value, "SelectedConversation");
		}
	}

	public string PromptText
	{
		get
		{
			return _promptText;
		}
		set
		{
			SetProperty(ref _promptText, value, "PromptText");
			RaisePropertyChanged("IsPromptButtonEnabled");
		}
	}

	/// <summary>
	/// Needs non-empty prompt text and no request in progress. The setters of both inputs raise
	/// this property.
	/// </summary>
	public bool IsPromptButtonEnabled => PromptText.IsSomething() && !IsPromptProcessing;

	public bool IsPromptProcessing
	{
		get
		{
			return _isPromptProcessing;
		}
		set
		{
			SetProperty(ref _isPromptProcessing, value, "IsPromptProcessing");
			RaisePropertyChanged("IsPromptButtonEnabled");
		}
	}


	public ReactiveCommand<Unit, Unit> SendAiPromptCommand { get; private set; }

	public ReactiveCommand<Unit, Unit> NewConversationCommand { get; private set; }

	public ReactiveCommand<MAgentRule, Unit> SelectAgentRuleCommand { get; private set; }

	public ReactiveCommand<Unit, Unit> LoadEarlierMessagesCommand { get; private set; }

	public ReactiveCommand<ConversationViewModel, Unit> DeleteConversationCommand { get; private set; }

	public ReactiveCommand<Unit, Unit> ToggleConversationPanelCommand { get; private set; }

	public bool IsConversationPanelCollapsed
	{
		get
		{
			return _isConversationPanelCollapsed;
		}
		private set
		{
			SetProperty(ref _isConversationPanelCollapsed, value, "IsConversationPanelCollapsed");
		}
	}

	public bool IsLoadingEarlierMessages { get; private set; }

	private async Task OnSelectAgentRule(MAgentRule rule)
	{
		// A null rule does nothing. Otherwise the rule label is shown as the user's message in the
		// selected conversation, which must not be null.
		if (rule == null)
		{
			return;
		}
		ConversationViewModel conv = SelectedConversation;
		string label = rule.RuleLabel;
		conv.AddUserMessage(label);
		await SendAgentRuleRequestAsync(conv, rule, label);
	}

	private async Task SendAgentRuleRequestAsync(ConversationViewModel conv, MAgentRule rule, string label)
	{
		// Sets the busy flag and clears any earlier retry entry before showing the thinking item,
		// so a conversation never shows both at once.
		IsPromptProcessing = true;
		conv.RemoveRetryItem();
		conv.AddThinkingItem();
		try
		{
			IReadOnlyList<MediaAiChatResult> results = await _aiClient.MediaAiAgentRuleAsync(conv.ConversationId, rule.id, MediaTabName.AgentTab);
			DispatcherHelper.CheckBeginInvokeOnUi(delegate
			{
				conv.RemoveThinkingItem();
				conv.AddMediaResponse(results);
				// The user may switch conversations during the await, so results are applied to
				// the screen only if this conversation is still selected.
				if (conv == SelectedConversation)
				{
					HandleMediaAiResults(results);
				}
				IsPromptProcessing = false;
				AddOrPromoteConversation(conv);
				// The flag is read with Volatile.Read because other threads write it with
				// Interlocked. The cache is not updated until history has been marked as loaded.
				if (Volatile.Read(ref _hasChatHistoryLoaded) == InterlockedTrue)
				{
					_cacheService?.UpdateCache(Conversations, (ConversationViewModel vm) => vm.ToModel());
				}
				if (!string.IsNullOrWhiteSpace(conv.Title))
				{
					conv.IsSummarizing = false;
				}
				else
				{
					// With no title yet, the rule label serves as a temporary title while the
					// server-side title is polled in the background.
					conv.IsSummarizing = true;
					conv.Title = label;
					_ = PollForConversationTitleAsync(conv);
				}
			});
		}
		catch (Exception ex)
		{
			// The exception is logged here, and its message is logged again on the UI thread and
			// written to the console.
			_logger.Error(ex);
			DispatcherHelper.CheckBeginInvokeOnUi(delegate
			{
				var logger2 = _logger;
				string text = "API call failed with error: " + ex.Message;
				Console.WriteLine(text);
				logger2.Error(text);
				conv.RemoveThinkingItem();
				// A retry calls back into this method with the same conversation, rule and label,
				// and the first thing that call does is remove this retry item.
				conv.AddRetryItem(() => _ = SendAgentRuleRequestAsync(conv, rule, label));
				// When the message is null, a fixed fallback text is shown in its place.
				conv.AddMediaResponse([new MediaAiChatResult(ex.Message ?? "Unknown Error occurred.")]);
				IsPromptProcessing = false;
				AddOrPromoteConversation(conv);
				if (Volatile.Read(ref _hasChatHistoryLoaded) == InterlockedTrue)
				{
					_cacheService?.UpdateCache(Conversations, (ConversationViewModel vm) => vm.ToModel());
				}
			});
		}
	}

	private async Task SendAiPromptAsync()
	{
		string prompt = PromptText;
		// A blank or whitespace prompt is ignored. The text is captured before PromptText is
		// cleared, and clearing it also raises IsPromptButtonEnabled.
		if (string.IsNullOrWhiteSpace(prompt))
		{
			return;
		}
		ConversationViewModel conv = SelectedConversation;
		conv.AddUserMessage(prompt);
		PromptText = string.Empty;
		await SendAiPromptRequestAsync(conv, prompt);
	}

	/// <summary>
	/// Follows the same steps as the agent-rule request but calls the chat endpoint. The prompt
	/// text serves as the temporary title.
	/// </summary>
	private async Task SendAiPromptRequestAsync(ConversationViewModel conv, string prompt)
	{
		IsPromptProcessing = true;
		conv.RemoveRetryItem();
		conv.AddThinkingItem();
		try
		{
			IReadOnlyList<MediaAiChatResult> results = await _aiClient.MediaAiChatAsync(conv.ConversationId, prompt, MediaTabName.AgentTab);
			DispatcherHelper.CheckBeginInvokeOnUi(delegate
			{
				conv.RemoveThinkingItem();
				conv.AddMediaResponse(results);
				if (conv == SelectedConversation)
				{
					HandleMediaAiResults(results);
				}
				IsPromptProcessing = false;
				AddOrPromoteConversation(conv);
				if (Volatile.Read(ref _hasChatHistoryLoaded) == InterlockedTrue)
				{
					_cacheService?.UpdateCache(Conversations, (ConversationViewModel vm) => vm.ToModel());
				}
				if (!string.IsNullOrWhiteSpace(conv.Title))
				{
					conv.IsSummarizing = false;
				}
				else
				{
					conv.IsSummarizing = true;
					conv.Title = prompt;
					_ = PollForConversationTitleAsync(conv);
				}
			});
		}
		catch (Exception ex)
		{
			_logger.Error(ex);
			DispatcherHelper.CheckBeginInvokeOnUi(delegate
			{
				conv.RemoveThinkingItem();
				// The retry resends the same prompt to the same conversation.
				conv.AddRetryItem(() => _ = SendAiPromptRequestAsync(conv, prompt));
				conv.AddMediaResponse([new MediaAiChatResult(ex.Message ?? "Unknown Error occurred.")]);
				IsPromptProcessing = false;
				AddOrPromoteConversation(conv);
				if (Volatile.Read(ref _hasChatHistoryLoaded) == InterlockedTrue)
				{
					_cacheService?.UpdateCache(Conversations, (ConversationViewModel vm) => vm.ToModel());
				}
			});
		}
	}

	private void AddOrPromoteConversation(ConversationViewModel conv)
	{
		// At index 0 nothing changes. At a higher index the conversation moves to the front. When
		// it is absent it is inserted at the front and the list is trimmed.
		int num = Conversations.IndexOf(conv);
		if (num >= 0)
		{
			if (num > 0)
			{
				Conversations.Remove(conv);
				Conversations.Insert(0, conv);
				// The change for SelectedConversation is raised again after the collection is
				// reordered.
				RaisePropertyChanged("SelectedConversation");
			}
			return;
		}
		Conversations.Insert(0, conv);
		RaisePropertyChanged("SelectedConversation");
		// Only new conversations trigger trimming, and the oldest entries are dropped from the
		// end. With a limit of 3 and [A,B,C], adding D gives [D,A,B,C], which is then cut to
		// [D,A,B].
		while (Conversations.Count > MaxConversationHistoryCount)
		{
			Conversations.RemoveAt(Conversations.Count - 1);
		}
	}

	private async Task PollForConversationTitleAsync(ConversationViewModel conversation)
	{
		// Polls every 5 seconds for up to 2 minutes, which is about 24 attempts. The first request
		// goes out only after the first delay.
		DateTime deadline = DateTime.UtcNow.AddMinutes(2.0);
		while (DateTime.UtcNow < deadline)
		{
			await Task.Delay(TimeSpan.FromSeconds(5.0));
			try
			{
				string title = await _aiClient.GetConversationTitleAsync(conversation.ConversationId);
				// The first non-empty title ends polling and is set on the UI thread. A failed
				// request is logged and polling continues.
				if (title.IsSomething())
				{
					DispatcherHelper.CheckBeginInvokeOnUi(delegate
					{
						conversation.Title = title;
					});
					break;
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
		}
	}

	private void ToggleConversationPanel()
	{
		IsConversationPanelCollapsed = !IsConversationPanelCollapsed;
	}

	private void NewConversation()
	{
		// The new conversation is not added to Conversations here. It joins the list when its
		// first response passes through AddOrPromoteConversation.
		SelectedConversation = new ConversationViewModel();
	}

	public void RefreshChatHistory()
	{
		DispatcherHelper.CheckBeginInvokeOnUi(delegate
		{
			// Runs on the UI thread: it clears the list, starts a fresh conversation, and marks
			// the history as not loaded, which stops cache updates until the history is loaded
			// again.
			Conversations.Clear();
			NewConversation();
			Interlocked.Exchange(ref _hasChatHistoryLoaded, InterlockedFalse);
		});
	}
}
