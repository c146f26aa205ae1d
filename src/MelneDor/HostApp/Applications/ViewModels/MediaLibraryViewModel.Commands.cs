/*
 * Turns advanced content-search responses into slide rows, tracks which presentations are
 * selected, and drives the media library's context-menu commands, labels and share state. A search
 * response goes to RefreshAdvancedSearchResults, which builds PresentationSlide rows from
 * downloaded presentations. PerformAdvancedSearchComplete applies a response to SlideListVM only
 * while its term still matches the top-bar text, and logs the timing once. Selection changes from
 * the view go through OnSelectedPresentationsChanged, which sets IsSelected flags under _lock and
 * then refreshes the favorite label, context-menu visibility and CanShare. _AdvancedStopwatch and
 * _UniqueAdvancedSearchId are shared by the completion log and the rank log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ClmPlayer.Utils;
using CommunityToolkit.Mvvm.Input;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using SeltaVo.ViewModel;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces;
using ServiceLocator = CommonServiceLocator.ServiceLocator;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using Tortenex.CrmDesktop.Common.Utilities;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public partial class MediaLibraryViewModel : BindableBaseThreadSafe, IMediaLibraryViewModel, IMediaLibraryViewModelCommon,
        ISendPresentationParentContainer, INewPresentationNaming, IMediaUpdateTrigger, IMediaLibraryPresentationProvider
    {
        #region IMediaLibraryPresentationProvider

        /// <summary>
        /// Builds one PresentationSlide per matching slide of each downloaded presentation, grouped
        /// by match ID in the response's order. It returns an empty list when the data is missing
        /// or has no usable IDs. If an exception is thrown, it is logged and the slides added
        /// before the failure are still returned.
        /// </summary>
        private List<PresentationSlide> RefreshAdvancedSearchResults(ContentSearchResponse response)
        {
            List<PresentationSlide> presentationSlides = new List<PresentationSlide>();
            if (response?.Data?.MatchIds == null)
            {
                _logger.Info("Advanced search response data is null.");
                return presentationSlides;
            }

            // Duplicates are dropped and blank IDs removed, keeping first-occurrence order, so
            // ["a","a"," ","b"] becomes ["a","b"].
            var matchIds = response.Data.MatchIds.Distinct().Where(id => !string.IsNullOrWhiteSpace(id)).ToList();
            if (matchIds == null || !matchIds.Any())
            {
                _logger.Info("Advanced search there are no valid key message IDs.");
                return presentationSlides;
            }

            try
            {
                Dictionary<string, List<IMediaLibraryClmPresentationViewModel>> presVMByKeyMessageId = new Dictionary<string, List<IMediaLibraryClmPresentationViewModel>>();

                // Only downloaded presentations from the filtered set can produce rows.
                List<IMediaLibraryClmPresentationViewModel> downloadedPresentations = FilteredPresentations.Where(x => x.IsDownloaded).ToList();
                // Key messages are gathered from all presentations, not just downloaded ones, and
                // are used only to choose each match's media type.
                List<LogicalKeyMessage> downloadedKeyMessages = Presentations.SelectMany(p => p.KeyMessages).ToList();

                presVMByKeyMessageId = new Dictionary<string, List<IMediaLibraryClmPresentationViewModel>>();
                foreach (var vm in downloadedPresentations)
                {
                    foreach (var keyMessage in vm.KeyMessages)
                    {
                        // The lookup map is keyed by match ID, and a presentation that has several
                        // key messages with the same match ID is added to that list only once.
                        var existingPresentations = presVMByKeyMessageId.ContainsKey(keyMessage.AdvancedSearchMatchId) ? presVMByKeyMessageId[keyMessage.AdvancedSearchMatchId] : new List<IMediaLibraryClmPresentationViewModel>();
                        presVMByKeyMessageId[keyMessage.AdvancedSearchMatchId] = existingPresentations;
                        if (!existingPresentations.Contains(vm))
                        {
                            existingPresentations.Add(vm);
                        }
                    }
                }

                // Match IDs that no downloaded presentation carries are skipped, so the output
                // follows the response's ID order.
                foreach (var matchId in matchIds.Where(x => presVMByKeyMessageId.ContainsKey(x)))
                {
                    // The first key message found for this match ID sets the media type for every
                    // slide under the match, including slides of other presentations.
                    var keyMessage = downloadedKeyMessages.FirstOrDefault(x => x.AdvancedSearchMatchId == matchId);
                    // Within one match, presentations are sorted by name, and equal names put the
                    // most recently opened first.
                    foreach (var presentationVM in presVMByKeyMessageId[matchId].OrderBy(x => x.Name).ThenByDescending(x => x.LastOpened))
                    {
                        // Computed once per presentation from the key messages of all its slides,
                        // not only the matching ones.
                        var isContentVersionSupported = ClmHelperService.IsWebsitePresentationSupported(presentationVM.Slides.Select(s => s.KeyMessage));
                        // Runs before Status is copied into the rows below, so each row takes
                        // whatever status the presentation holds at that moment.
                        presentationVM.TriggerInitialStatusLoad();
                        // Slides without a key message are excluded by the null-conditional check.
                        // A presentation with two slides sharing this match ID yields two rows,
                        // ordered by DisplayOrder.
                        foreach (var slide in presentationVM.Slides.Where(x => x.KeyMessage?.AdvancedSearchMatchId == matchId).OrderBy(x => x.DisplayOrder))
                        {
                            presentationSlides.Add(new PresentationSlide(presentationVM.Presentation,
                                                                                    slide,
                                                                                    slide.KeyMessage,
                                                                                    ClmUtils.GetMediaType(keyMessage, _fileSystemService, isContentVersionSupported),
                                                                                    presentationVM.LastOpened,
                                                                                    presentationVM.LastOpenedFormated,
                                                                                    presentationVM.Status,
                                                                                    DownloadSlide));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Advanced search exception: " + ex.Message, false);
            }

            return presentationSlides;
        }

        /// <summary>
        /// Stops the search timer whether or not the response is used. A response whose term no
        /// longer equals the top-bar text is dropped, so a slower earlier search cannot replace
        /// newer results.
        /// </summary>
        private void PerformAdvancedSearchComplete(ContentSearchResponse response)
        {
            _AdvancedStopwatch.Stop();

            if (response?.SearchTerm == MediaLibraryTopBarVM.SearchText)
            {
                _LastParameterizedSearchResponse = response;

                SlideListVM.SetSearchResults(response.SearchTerm, response.Slides);
                if (response.ShouldBeLogged && !string.IsNullOrWhiteSpace(response.SearchTerm))
                {
                    // The flag is cleared before uploading, so the same response is logged at most
                    // once even if it is applied again. The elapsed time is sent with three
                    // decimals in invariant culture, so 1.23456 s becomes "1.235".
                    response.ShouldBeLogged = false;
                    ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog(EngageLogMessageType.MediaLibrary_AdvancedSearch,
                                                                                            _UniqueAdvancedSearchId,
                                                                                            _AdvancedStopwatch.Elapsed.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture),
                                                                                            $"query: {MediaLibraryTopBarVM.SearchText}");
                }
            }
        }

        /// <summary>
        /// Leaves advanced results by hiding them, clearing the slide list's search results and
        /// running the normal search with an empty term.
        /// </summary>
        private void AdvancedSearchWasSelected()
        {
            IsShowingAdvancedResults = false;
            SlideListVM.ClearSearchResults();
            Search.ExecuteSafe(string.Empty);
        }

        /// <summary>
        /// Copies the presentation's last-opened values onto every currently shown slide row of
        /// that presentation. An unknown ID or a missing slide list changes nothing.
        /// </summary>
        private void UpdateSlideLastOpenedDate(string presentationId)
        {
            var presentationVM = Presentations.FirstOrDefault(x => x.PresId == presentationId);
            if (presentationVM != null)
            {
                if (SlideListVM?.SearchedAndFilteredSlides != null)
                {
                    foreach (var slideVM in SlideListVM.SearchedAndFilteredSlides.Where(x => x.Presentation.Id == presentationVM.PresId))
                    {
                        slideVM.LastOpened = presentationVM.LastOpened;
                        slideVM.LastOpenedFormated = presentationVM.LastOpenedFormated;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread and resets CanShare to false before deciding.
        /// </summary>
        private void SetCanShare()
        {
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                CanShare = false;

                // In advanced mode with at least one slide, sharing depends on the selected slide
                // alone. Advanced mode with zero slides falls through to the presentation rule
                // below.
                if (MediaLibraryTopBarVM.IsSearchAdvanced && SlideListVM.FinalSlides.Count > 0)
                {
                    // The slide must have a thumbnail, and its presentation must be found and
                    // allowed by the call. An unknown presentation yields false.
                    if (SlideListVM.SelectedSlide?.HasThumbnail ?? false)
                    {
                        CanShare = (Presentations.FirstOrDefault(x => x.PresId == SlideListVM.SelectedSlide.Presentation.Id)?.IsAllowedByCall ?? false);
                    }
                }
                else
                {
                    // In presentation mode, sharing is enabled if at least one presentation is
                    // selected, allowed by the call and downloaded.
                    if (FinalPresentations?.Any(x => x.IsSelected && x.IsAllowedByCall && x.IsDownloaded) == true)
                    {
                        CanShare = true;
                    }
                }
            });
        }

        /// <summary>
        /// Logs the selected slide's 1-based position in FinalSlides, so the third slide gives rank
        /// 3. Rank is 0 when nothing is selected or the selection is not in the list. The entry
        /// uses the same search ID and stopwatch as the completion log, plus the share count.
        /// </summary>
        private void LogSelectedSlideRank()
        {
            try
            {
                int rank = 0;
                if (SlideListVM.SelectedSlide != null && SlideListVM.FinalSlides.Contains(SlideListVM.SelectedSlide))
                {
                    rank = SlideListVM.FinalSlides.IndexOf(SlideListVM.SelectedSlide) + 1;
                }

                ServiceLocator.Current.GetInstance<IEngageLogUploadService>().UploadLog(EngageLogMessageType.MediaLibrary_AdvancedSearch,
                                                                                            _UniqueAdvancedSearchId,
                                                                                            _AdvancedStopwatch.Elapsed.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture),
                                                                                            $"query: {MediaLibraryTopBarVM.SearchText}",
                                                                                            $"{rank}",
                                                                                            $"{_CurrentShareCount}");
            }
            catch
            {
                // never let logging interfere with the normal function of the app
            }
        }
        #endregion

        #region IMediaLibraryViewModel
        #region Observable Properties
        /// <summary>
        /// Label properties raise change notification through SetProperty and are filled by
        /// UpdateContextMenuLabels.
        /// </summary>
        public string OpenPresentationsButtonLabel
        {
            get => _openPresentationsButtonLabel;
            set => SetProperty(ref _openPresentationsButtonLabel, value);
        }

        public string DownloadPresentationsButtonLabel
        {
            get => _downloadPresentationsButtonLabel;
            set => SetProperty(ref _downloadPresentationsButtonLabel, value);
        }

        public string ToggleIsFavoriteButtonLabel
        {
            get => _toggleIsFavoriteButtonLabel;
            set => SetProperty(ref _toggleIsFavoriteButtonLabel, value);
        }

        public string SendPresentationLabel
        {
            get => _sendPresentationLabel;
            set => SetProperty(ref _sendPresentationLabel, value);
        }

        public string AddLabelsButtonLabel
        {
            get => _addLabelsButtonLabel;
            set => SetProperty(ref _addLabelsButtonLabel, value);
        }

        public string DuplicatePresentationLabel
        {
            get => _duplicatePresentationLabel;
            set => SetProperty(ref _duplicatePresentationLabel, value);
        }
        /// <summary>
        /// Has no backing field: each read asks the message catalog again, with "Edit" as the
        /// fallback. Because no setter raises change notification, bindings see a new value only
        /// when they read it again.
        /// </summary>
        public string EditLabel
        {
            get
            {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_EDIT,
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    "Edit");
            }
        }

        public string DeletePresentationLabel
        {
            get => _deletePresentationLabel;
            set => SetProperty(ref _deletePresentationLabel, value);
        }

        public string StartSlideshowLabel
        {
            get => _startSlideshowLabel;
            set => SetProperty(ref _startSlideshowLabel, value);
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each command is created on the first read of its property and cached in a field, so
        /// later reads return the same instance.
        /// </summary>
        public ICommand PresentationListViewSelectionChanged
        {
            get
            {
                _presentationListViewSelectionChanged ??= new RelayCommand(SelectionChanged);

                return _presentationListViewSelectionChanged;
            }
        }

        public ICommand DownloadPresentationsCommand
        {
            get
            {
                _downloadPresentationsCommand ??= new RelayCommand(OnDownloadPresentations);

                return _downloadPresentationsCommand;
            }
        }

        public ICommand SendPresentationCommand
        {
            get
            {
                _sendPresentationCommand ??= new RelayCommand(OnSendPresentation);

                return _sendPresentationCommand;
            }
        }

        public ICommand ToggleIsFavoriteCommand
        {
            get
            {
                _toggleIsFavoriteCommand ??= new RelayCommand(OnToggleIsFavorite);

                return _toggleIsFavoriteCommand;
            }
        }

        public ICommand DuplicatePresentationCommand
        {
            get
            {
                _duplicatePresentationCommand ??= new RelayCommand(OnDuplicatePresentation);

                return _duplicatePresentationCommand;
            }
        }
        public ICommand EditPresentationCommand
        {
            get
            {
                _editPresentationCommand ??= new RelayCommand(OnEditPresentation);

                return _editPresentationCommand;
            }
        }

        public ICommand DeletePresentationCommand
        {
            get
            {
                _deletePresentationCommand ??= new RelayCommand(OnDeletePresentation);

                return _deletePresentationCommand;
            }
        }

        /// <summary>
        /// Unlike the other commands, this is a settable property and is not created here.
        /// </summary>
        public RelayCommand<MediaLibraryClmPresentationViewModel> RequestSelection { get; set; }

        public ICommand AddLabelsCommand
        {
            get
            {
                _addLabelsCommand ??= new RelayCommand(OnAddLabels);

                return _addLabelsCommand;
            }
        }
        #endregion

        #region Context Menu
        /// <summary>
        /// Visibility flags for context-menu items. Each raises change notification through
        /// SetProperty.
        /// </summary>
        public bool IsDownloadPresentationsVisible
        {
            get => _isDownloadPresentationsVisible;
            set => SetProperty(ref _isDownloadPresentationsVisible, value);
        }

        public bool IsDuplicatePresentationVisible
        {
            get => _isDuplicatePresentationVisible;
            set => SetProperty(ref _isDuplicatePresentationVisible, value);
        }

        public bool IsOpenPresentationVisible
        {
            get => _isOpenPresentationVisible;
            set => SetProperty(ref _isOpenPresentationVisible, value);
        }

        public bool IsDeletePresentationVisible
        {
            get => _isDeletePresentationVisible;
            set => SetProperty(ref _isDeletePresentationVisible, value);
        }

        public bool IsSendPresentationVisible
        {
            get => _isSendPresentationVisible;
            set => SetProperty(ref _isSendPresentationVisible, value);
        }

        public bool IsEditPresentationVisible
        {
            get => _isEditPresentationVisible;
            set => SetProperty(ref _isEditPresentationVisible, value);
        }

        public bool IsStartSlideshowVisible
        {
            get => _isStartSlideshowVisible;
            set => SetProperty(ref _isStartSlideshowVisible, value);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Refreshes the favorite label, then the context-menu visibility, then the share state,
        /// after any change of selection.
        /// </summary>
        private void SelectionChanged()
        {
            ToggleIsFavoriteButtonLabel = GetToggleIsFavoriteButtonLabel();
            UpdateContextMenuVisibility();
            SetCanShare();
        }
        #endregion
        #endregion

        #region IMediaLibraryViewModelCommon
        /// <summary>
        /// Applies the new selection first so that SelectionChanged reads the updated IsSelected
        /// flags.
        /// </summary>
        public void OnSelectedPresentationsChanged(List<IMediaLibraryClmPresentationViewModel> selectedPresentations, IMediaLibraryClmPresentationViewModel selectedPresentation)
        {
            UpdateSelectedPresentations(selectedPresentations, selectedPresentation);
            SelectionChanged();
        }

        /// <summary>
        /// Holds _lock while the selection fields and flags are changed.
        /// </summary>
        public void UpdateSelectedPresentations(List<IMediaLibraryClmPresentationViewModel> selectedPresentations, IMediaLibraryClmPresentationViewModel selectedPresentation)
        {
            lock (_lock)
            {
                if (selectedPresentations != null)
                {
                    // Keeps the IDs in the order the view passed them; the hash set only speeds up
                    // the membership test below.
                    _selectedPresIdsVisualOrder = selectedPresentations.Select(t => t.PresId).ToList();
                    var presentationIdSet = new HashSet<string>(selectedPresentations.Select(t => t.PresId));

                    // Every known presentation is rewritten, so a presentation missing from the
                    // list is deselected.
                    foreach (var pres in _allPresentations)
                    {
                        pres.IsSelected = presentationIdSet.Contains(pres.PresId);
                    }
                }
                else
                {
                    // A null list clears the remembered order but leaves the IsSelected flags as
                    // they were.
                    _selectedPresIdsVisualOrder.Clear();
                }

                if (selectedPresentation != null)
                {
                    // In list view the property is set to null first, so assigning the same
                    // presentation again is still a change from null.
                    if (SelectedDataViewMode == DataViewMode.ListView)
                    {
                        SelectedPresentation = null;
                    }
                    SelectedPresentation = selectedPresentation;
                }
            }
        }
        /// <summary>
        /// Maps each presentation to its index in FinalPresentations and skips those not found.
        /// With FinalPresentations [A, B], the input [B, X, A] gives [1, 0]. A null
        /// FinalPresentations gives an empty list.
        /// </summary>
        public List<int> GetPresentationIndexes(List<IMediaLibraryClmPresentationViewModel> presentations)
        {
            if (FinalPresentations != null)
            {
                return (from presentation in presentations
                        select FinalPresentations.IndexOf(presentation)
                       into index
                        where index != -1
                        select index).ToList();
            }
            else
            {
                return new List<int>();
            }
        }

        private void OnDownloadPresentations()
        {
            // Runs on a thread-pool thread, and only selected presentations that are not yet
            // downloaded are passed on.
            Task.Run(() =>
            {
                var presentations = FinalPresentations?.Where(x => x.IsSelected && !x.IsDownloaded).ToList();
                if (presentations?.Count > 0)
                {
                    downloadPresentations(presentations, false);
                }
            });
        }

        /// <summary>
        /// If any selected presentation is not a favorite, only those are favorited; otherwise all
        /// selected ones are unfavorited. For example, two favorites and one non-favorite result in
        /// one favorite being added. Each changed presentation is notified, and the label is
        /// recomputed afterwards.
        /// </summary>
        private void OnToggleIsFavorite()
        {
            if (SelectedPresentations.Any(x => !x.IsFavorite))
            {
                var presentations = SelectedPresentations.Where(p => !p.IsFavorite).ToList();
                _favoritesUtils.AddFavoriteAll(presentations.Select(p => p.PresId));
                foreach (var presentation in presentations)
                {
                    presentation.NotifyFavoriteStatusChanged();
                }
            }
            else
            {
                var presentations = SelectedPresentations.Where(p => p.IsFavorite).ToList();
                _favoritesUtils.UnFavoriteAll(presentations.Select(p => p.PresId));
                foreach (var presentation in presentations)
                {
                    presentation.NotifyFavoriteStatusChanged();
                }
            }

            ToggleIsFavoriteButtonLabel = GetToggleIsFavoriteButtonLabel();
        }

        /// <summary>
        /// Returns the "Favorite" text when any selected presentation in FinalPresentations is not
        /// a favorite, otherwise "Unfavorite". This includes the case where nothing is selected.
        /// </summary>
        private string GetToggleIsFavoriteButtonLabel()
        {
            string buttonLabel = null;
            if (FinalPresentations?.Any(x => x.IsSelected && !x.IsFavorite) == true)
            {
                buttonLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_FAVORITE,
                    MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
                    "Favorite");
            }
            else
            {
                buttonLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_UNFAVORITE,
                    MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
                    "Unfavorite");
            }

            return buttonLabel;
        }

        /// <summary>
        /// Opens the labels dialog for the selected presentations, even when the list is empty. It
        /// does nothing only when FinalPresentations is null.
        /// </summary>
        private void OnAddLabels()
        {
            var selectedPres = FinalPresentations?.Where(x => x.IsSelected).ToList();
            if (selectedPres != null)
            {
                // Cast requires each selected item to be a MediaLibraryClmPresentationViewModel;
                // any other implementation throws InvalidCastException here.
                var selectedPresentations = selectedPres.Cast<MediaLibraryClmPresentationViewModel>().ToList();
                openAddLabels(selectedPresentations);
            }
        }

        /// <summary>
        /// Reloads every context-menu label from the message catalog with English fallbacks. The
        /// favorite label is recomputed from the current selection rather than looked up directly.
        /// </summary>
        public void UpdateContextMenuLabels()
        {
            OpenPresentationsButtonLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_OPEN, MessageCatalogConstants.MSG_CAT_CLM, "Open");
            DownloadPresentationsButtonLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DOWNLOAD, MessageCatalogConstants.MSG_CAT_CLM, "Download");
            AddLabelsButtonLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_ADD_LABELS, MessageCatalogConstants.MSG_CAT_CLM, "Add Labels");
            ToggleIsFavoriteButtonLabel = GetToggleIsFavoriteButtonLabel();
            SendPresentationLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SHARE, MessageCatalogConstants.MSG_CAT_COMMON, "Share");
            DuplicatePresentationLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DUPLICATE_PRESENTATION, MessageCatalogConstants.MSG_CAT_CLM, "Duplicate");
            DeletePresentationLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DELETE, MessageCatalogConstants.MSG_CAT_CLM, "Delete");
            StartSlideshowLabel = _messageService.GetMessageText(MessageCatalogConstants.MSC_CLM_START_SLIDESHOW, MessageCatalogConstants.MSG_CAT_CLM, "Start Slideshow");
        }
        #endregion
    }
}
