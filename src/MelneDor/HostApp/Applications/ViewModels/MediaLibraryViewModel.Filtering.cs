/*
 * Filters, searches and launches presentations in the media library view. ExecuteSearch is the
 * entry point. It calls PreFilter, loads the search index once, then calls
 * UpdateFilteredPresentations, which narrows the list by navigation mode and then by the filter
 * panel. Finally it ranks the result with weightedSearch. FilteredPresentations,
 * _presentationCandidatesForLabels and _propertyDataFilteredDict are shared state, and
 * _PresentationsLock guards writes to them; code that copies them takes the read lock and works on
 * the copy outside it. The other methods refresh localized text, share or open the selection,
 * rebuild admin-defined column data and reload presentations after the underlying data changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal.Interfaces;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Wrappers.Delegates;
using MelneDor.Interfaces.Applications.Services;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.Services.Utils;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Configuration;
using MelneDor.Common.Applications.Models.GenAI;
using MelneDor.Common.Applications.Configuration;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using MelneDor.Common.Applications.Services.AI.Providers;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Models.Result.Tools;
using MelneDor.Common.Applications.Models.Content;
using Tortenex.CrmDesktop.Common.Localization;
using MelneDor.HostApp.Applications.Services.Build;
using Tortenex.CrmDesktop.Common.Infrastructure.Collections;
using Tortenex.CrmDesktop.Common.Models.EventArgs;
using MelneDor.Common.Applications.Services.AI.Mapping;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Wrappers.Settings;
using MelneDor.Common.Applications.Services.Messages;
using Tortenex.CrmDesktop.Platform;
using MelneDor.Common.Wrappers.Delegates.Platform;
using Tortenex.CrmDesktop.Services;
using SeltaVo.AI;
using Microsoft.Win32;
using Tortenex.CrmDesktop.Common.Dialogs;
using Tortenex.CrmDesktop.Common.Enums;
using Tortenex.CrmDesktop.Common.Models.ParameterModels;
using Tortenex.CrmDesktop.Common.Settings;
using Tortenex.CrmDesktop.Common.Wrappers.Settings.Platform;
using MelneDor.Common.Applications.Services.AI;
using MelneDor.Common.Applications.ViewModels.Interfaces;
using SeltaVo.Dataservice;
using Tortenex.CrmDesktop.Common.Providers;
using Tortenex.CrmDesktop.Universal.Models;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using SeltaVo.Settings;
using SeltaVo.Localization;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public partial class MediaLibraryViewModel : BindableBaseThreadSafe, IMediaLibraryViewModel,
        Tortenex.CrmDesktop.Common.Interfaces.IMediaLibraryViewModelCommon,
        Tortenex.CrmDesktop.ViewModels.Interfaces.ISendPresentationParentContainer,
        Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary.INewPresentationNaming,
        SeltaVo.ViewModel.IMediaUpdateTrigger,
        Tortenex.CrmDesktop.ViewModels.Interfaces.Providers.IMediaLibraryPresentationProvider
    {
        /// <summary>
        /// Pushes the current label candidates into the filter panel. Label counts get a set of
        /// distinct PresId values, so a presentation listed twice counts once. Directory counts get
        /// one Presentation per candidate entry. Any exception is logged and not rethrown, so a
        /// counting failure does not break the caller.
        /// </summary>
        private void UpdateLabelDirectoryCounts()
        {
            try
            {
                var uniqueIds = _presentationCandidatesForLabels.Select(x => x.PresId).ToHashSet();
                _mediaLibraryFiltersViewModel.UpdateLabelCounts(uniqueIds);
                var plist = _presentationCandidatesForLabels.Select(x => x.Presentation).ToList();
                _mediaLibraryFiltersViewModel.UpdateDirectoryCounts(plist);
            }
            catch (Exception ex)
            {
                _logger.WriteException(ex);
            }
        }

        private void UpdateLabelText()
        {
            // Without a user identifier nothing is refreshed, neither the presentation labels nor
            // any of the text properties below.
            if (CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>().UserIdentifier.IsNothing())
            {
                return;
            }

            // Update the labels in all PresentationViewModel objects
            try
            {
                // Exceptions from individual presentations are swallowed so that one failing item
                // does not stop the message texts below from being set.
                if (_presentations?.Any() == true)
                {
                    foreach (var presentation in _presentations)
                    {
                        presentation?.UpdateLabelText();
                    }
                }
            }
            catch (Exception) { }

            // Each GetMessageText call passes a key, a catalog and the text to use when the
            // catalog has no entry.
            CheckingForMediaMessage = _messageService.GetMessageText("CHECKING_FOR_MEDIA_UPDATES", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Checking for media updates");
            ApplyUpdatesLabel = _messageService.GetMessageText("APPLY_UPDATES", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Apply Updates.");
            SyncErrorMessage = _messageService.GetMessageText("METADATA_SYNC_ERROR", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Sync error. Please contact your administrator.");
            NoPermissionsMessage = _messageService.GetMessageText("NO_PERMISSIONS_TO_SHARE_CONTENT_ENGAGE",
                                                                  MessageCatalogConstants.MSG_CAT_REMOTE_MEETING,
                                                                  "You do not have permission to share any content within this meeting. Please contact your admin.");
            NoPresentationsInDirectoryMessage = _messageService.GetMessageText("CLM_NO_PRESENTATIONS_IN",
                                                                  MessageCatalogConstants.MSG_CAT_CLM,
                                                                  "No presentations in {0}");
            NotShareUpdateMessage = _messageService.GetMessageText("CLM_NO_MEDIA",
                                                                   MessageCatalogConstants.MSG_CAT_CLM,
                                                                   "No Media");

            // The fallback here is itself localized text, not a fixed English string.
            FetchingPresentationsLabel = _messageService.GetMessageText("FETCHING_MEDIA_PRESENTATIONS", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, _localizationService.GetLocalizedText(LocalizedMessageType.FetchingMediaPresentations));
            LaunchMediaMessage = _messageService.GetMessageText("LAUNCH_MEDIA", MessageCatalogConstants.MSG_CAT_IPAD, "Launch Media");
            MediaNameHeaderLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_MEDIA_NAME, MessageCatalogConstants.MSG_CAT_CLM, "Media Name");
            PresentationMediaTypeHeaderLabel = _messageService.GetMessageText("MEDIA_TYPE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Media Type");
            OpenPresentationButtonLabel = _messageService.GetMessageText("OPEN", MessageCatalogConstants.MSG_CAT_CLM, "Open");
            PresentationDownloadStatusHeaderLabel = _messageService.GetMessageText("DOWNLOAD_STATUS", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Download Status");
            PresentationLastOpenedHeaderLabel = _messageService.GetMessageText("CLM_LAST_OPENED", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Last Opened");
            MediaUpdateAvailableMessage = _messageService.GetMessageText("MEDIA_UPDATES_AVAILABLE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Media updates available.");
            MediaUpToDateMessage = _messageService.GetMessageText("MEDIA_UP_TO_DATE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Media up to Date");
            EditLabelsLbl = _messageService.GetMessageText("EDIT_LABELS", MessageCatalogConstants.MSG_CAT_CLM, "Edit Labels");
            FindPresentationCloseLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CLOSE, MessageCatalogConstants.MSG_CAT_COMMON, "Close");
            WhatWouldYouLikeLabel = CrmAIMessageManager.WhatWouldYouLikeToKnowMessage;
            FindResearchLabel = CrmAIMessageManager.FindResearchPrepareContentMessage;
            AskTortenexAILabel = CrmAIMessageManager.AskTortenexAIMessage;
            RecentConversationLabel = CrmAIMessageManager.RecentConversationsMessage;

            // PresentationProductHeaderLabel is not assigned in this method, so the slide list
            // receives whatever value it already holds.
            SlideListVM.UpdateLabelText(MediaNameHeaderLabel,
                _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SLIDE_NAME, MessageCatalogConstants.MSG_CAT_CLM, "Slide Name"),
                _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_TYPE, MessageCatalogConstants.MSG_CAT_COMMON, "Type"),
                PresentationProductHeaderLabel,
                PresentationDownloadStatusHeaderLabel,
                PresentationLastOpenedHeaderLabel);

            UpdateContextMenuLabels();
            UpdateNavigationModes();
            // These two properties are raised explicitly because no setter in this method changes
            // them; their values may depend on the texts just loaded.
            RaisePropertyChanged(nameof(PresentationStatusHeaderLabel));
            RaisePropertyChanged(nameof(NotShareMessage));
        }

        /// <summary>
        /// Opens the selected presentation in present state. Nothing happens when sharing is
        /// disallowed or when the player reports an open popup in present mode. Only a
        /// MediaLibraryClmPresentationViewModel can be launched this way.
        /// </summary>
        private void StartSlideshow()
        {
            if (!CanShare || _clmPlayerService.CheckIfAnyPopupIsOpenInPresentMode(true))
            {
                return;
            }

            if (SelectedPresentation is MediaLibraryClmPresentationViewModel launchPresentation)
            {
                OpenSelectedPresentation(launchPresentation, ClmPlayerEditMode.None, ClmPresentState.Present);
            }
        }

        /// <summary>
        /// Launches the current selection in one of three ways: advanced search with a selected
        /// slide, single-window layout, or every eligible selected presentation.
        /// </summary>
        private void ShareSelectedItem()
        {
            if (CanShare)
            {
                // The counter goes up whenever sharing is allowed, even if no branch below ends up
                // launching anything.
                _CurrentShareCount++;
                if (MediaLibraryTopBarVM.IsSearchAdvanced && SlideListVM.SelectedSlide != null)
                {
                    // The slide is matched to its presentation by comparing Presentation
                    // references, not ids.
                    var selectedPresentation = Presentations.FirstOrDefault(x => x.Presentation == SlideListVM.SelectedSlide.Presentation);
                    if (selectedPresentation != null)
                    {
                        var slideNumber = 0;
                        var selectedSlide = selectedPresentation.Slides.FirstOrDefault(x => x.Id == SlideListVM.SelectedSlide.SlideId);
                        if (selectedSlide != null)
                        {
                            // The slide number is the zero-based position in Slides; for example,
                            // the third slide gives 2. It stays 0 when the slide id is not found.
                            slideNumber = selectedPresentation.Slides.IndexOf(selectedSlide);
                        }

                        launchClmPlayer(selectedPresentation, new GoToSlideParameters(slideNumber, false, ClmPresentState.Normal, ""), ClmPlayerEditMode.None);
                        LogSelectedSlideRank();
                        // When the slide's presentation is not among Presentations, control falls
                        // past the else-if chain and nothing is launched.
                        return;
                    }
                }

                else if (IClmWindowingLayout.IsSingleWindow)
                {
                    if (SelectedPresentation is MediaLibraryClmPresentationViewModel singlePresentation)
                    {
                        launchClmPlayer(singlePresentation);
                    }
                }
                else
                {
                    // The filtered selection is copied with ToList before launching. A null
                    // SelectedPresentations yields an empty list, so nothing launches.
                    foreach (var presentation in SelectedPresentations?.Where(x => x.IsAllowedByCall && x.IsOpenPresentationVisible).ToList() ?? new List<IMediaLibraryClmPresentationViewModel>())
                    {
                        launchClmPlayer(presentation);
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the whole presentation that owns the slide, found by matching PresId to the
        /// slide's presentation Id. A null slide or an unmatched id does nothing.
        /// </summary>
        private void DownloadSlide(PresentationSlide presentationSlide)
        {
            if (presentationSlide != null)
            {
                var matchingVMPresentation = Presentations.FirstOrDefault(x => x.PresId == presentationSlide.Presentation.Id);
                if (matchingVMPresentation != null)
                {
                    matchingVMPresentation.DownloadPresentationCommand.Execute(null);
                }
            }
        }

        private void RequestSelectionExecuted(IMediaLibraryClmPresentationViewModel presVM)
        {
            SelectedPresentation = presVM;
        }

        private void OnOpenSettingsEvent()
        {
            // The flag is set through the dispatcher because the event may arrive off the UI
            // thread.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                IsAppSettingsOpen = true;
            });
        }

        public void OnModalClose()
        {
            // AppSettingsVM is released only when the settings modal was the one open.
            if (IsAppSettingsOpen)
            {
                IsAppSettingsOpen = false;
                AppSettingsVM = null;
            }
        }

        private void PresentationFavoriteStatusChanged()
        {
            UpdateContextMenuLabels();
            // The search is rerun only in the Favorites view and only when the flag allows it, so
            // a presentation whose favorite status changed can enter or leave the list. Context
            // menu labels are refreshed in every case.
            if (SelectedNavigationViewMode.Mode == NavigationPaneViewModes.Favorites && _refreshPanelWhenFavoriteStatusChanged)
            {
                Search.ExecuteSafe();
            }
        }

        /// <summary>
        /// Rebuilds DynamicDataCache on each loaded presentation, with one entry per admin-defined
        /// column keyed by column name. If no columns are defined, the method returns early and
        /// existing caches are left untouched.
        /// </summary>
        public void UpdateDynamicDataCache()
        {
            var service = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAdminDefinedColumnsService>();
            if (service.AdminDefinedColumns?.Any() != true)
            {
                return;
            }

            foreach (var presentation in _allPresentations)
            {
                if (presentation.DynamicDataCache == null)
                {
                    // An existing dictionary is cleared and reused rather than replaced.
                    presentation.DynamicDataCache = new Dictionary<string, DynamicFieldData>();
                }
                else
                {
                    presentation.DynamicDataCache.Clear();
                }

                foreach (var dynamicField in service.AdminDefinedColumns)
                {
                    var dynamicData = service.GetDynamicData(presentation, dynamicField);
                    // Dictionary.Add throws on a repeated key, so column names must be distinct
                    // for this loop to complete.
                    presentation.DynamicDataCache.Add(dynamicField.Name, dynamicData);
                }
            }
        }

        public void UpdatePresentationsAfterDataChange()
        {
            try
            {
                // The search index is rebuilt before the write lock is taken, so readers are not
                // held up while it builds.
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataBaseUtils>().BuildSearchIndex();

                _PresentationsLock.EnterWriteLock();

                // The content source depends on whether the document model is enabled. With the
                // model enabled, only database content that has models is used.
                ClmIocController.ContentSource = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IClmConfigService>().IsClmDocumentModelEnabled() ? ClmContentSource.DatabaseWithModelsOnly : ClmContentSource.Database;
                _customPresentationService.ClearCache();
                _eventAggregator.GetEvent<UpdateBackgroundInfoEvent>().Publish(new UpdateProgressStatus() { IsUpdating = true });
                MediaLibraryTopBarVM.RecheckSettings();

                // Dropping the cached index forces it to be obtained again on the next search.
                _searchIndex = null;

                UpdateIsStatusColumnEnabled();
            }
            finally
            {
                _PresentationsLock.ExitWriteLock();
            }

            // Presentations are reloaded on the UI thread only after the write lock is released.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                getPresentationsAsync();
            });
        }

        /// <summary>
        /// Refreshes FilteredPresentations for the current navigation mode and filters, then
        /// returns the search text together with the matching PresId values. The ids follow
        /// weightedSearch order when the text is valid, and FilteredPresentations order otherwise.
        /// The text is returned so the caller can tell which query the ids belong to.
        /// </summary>
        public Tuple<string, IList<string>> ExecuteSearch(string searchText)
        {
            // A single selection is remembered before the list is rebuilt; a multi-selection is
            // cleared.
            PreFilter(true);

            var ids = new List<string>();

            // Text that no longer matches the top bar's current search text is treated as outdated
            // and gets an empty id list. Two empty texts count as a match.
            if (searchText == MediaLibraryTopBarVM.StandardSearchText || (searchText.IsNothing(true) && MediaLibraryTopBarVM.StandardSearchText.IsNothing(true)))
            {
                _PresentationLaunchCount = 0;
                // Each accepted search gets a new eight-character id, and the launch count
                // restarts from zero.
                _UniqueSearchId = Guid.NewGuid().ToString().Substring(0, 8);

                // Filtering runs only when a directory or a label is selected, or when CLM
                // thumbnails are not hidden. Otherwise the id list stays empty.
                if (_mediaLibraryFiltersViewModel.SelectedDirectory != null ||
                    _mediaLibraryFiltersViewModel.SelectedLabel != null ||
                    !_mediaLibraryFiltersViewModel.IsHideClmThumbnailsEnabled)
                {
                    // The index is loaded at most once, even when searches run concurrently.
                    lock (_isInitializedLock)
                    {
                        if (!_isInitialized)
                        {
                            _isInitialized = true;
                            LoadSearchIndex();
                        }
                    }

                    UpdateFilteredPresentations(searchText);

                    var filteredPresentations = new List<IMediaLibraryClmPresentationViewModel>();
                    try
                    {
                        _PresentationsLock.EnterReadLock();
                        // The list is copied under the read lock, and the copy is what gets
                        // searched and returned.
                        filteredPresentations = FilteredPresentations.ToList();
                    }
                    finally
                    {
                        _PresentationsLock.ExitReadLock();
                    }

                    if (IsValidSearchText(searchText) && FilteredPresentations.Any())
                    {
                        _SearchStopwatch.Restart();
                        _SearchTimer.Stop();
                        _SearchTimer.Start();

                        // Words are split on spaces, deduplicated ignoring case and kept only if
                        // valid. For example, "heart  Heart dose" gives ["heart", "dose"],
                        // provided both words pass IsValidSearchText.
                        var splitWords = searchText.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Distinct(StringComparer.CurrentCultureIgnoreCase).Where(x => IsValidSearchText(x)).ToList();

                        ids = weightedSearch(filteredPresentations, searchText, splitWords).Select(x => x.PresId).ToList();

                        var labelSnapshot = new List<IMediaLibraryClmPresentationViewModel>();
                        try
                        {
                            _PresentationsLock.EnterReadLock();
                            labelSnapshot = _presentationCandidatesForLabels.ToList();
                        }
                        finally
                        {
                            _PresentationsLock.ExitReadLock();
                        }

                        // The label candidates are narrowed to the presentations that match the
                        // same query, so label and directory counts reflect the search.
                        var presentationsForLabels = weightedSearch(labelSnapshot, searchText, splitWords).ToList();

                        try
                        {
                            _PresentationsLock.EnterWriteLock();
                            _presentationCandidatesForLabels.Clear();
                            // The candidate list is replaced in place under the write lock, so
                            // readers never see it half-filled.
                            _presentationCandidatesForLabels.AddRange(presentationsForLabels);
                        }
                        finally
                        {
                            _PresentationsLock.ExitWriteLock();
                        }
                    }
                    else
                    {
                        _SearchTimer.Stop();
                        foreach (var pres in filteredPresentations.Where(x => x != null))
                        {
                            // Without a valid query, any earlier search result is cleared from
                            // each presentation and the ids keep filter order.
                            pres.ClearSearchResult();
                        }
                        ids = filteredPresentations.Select(x => x.PresId).ToList();
                    }
                }
            }

            return new Tuple<string, IList<string>>(searchText, ids);
        }

        /// <summary>
        /// Rebuilds FilteredPresentations, _propertyDataFilteredDict and
        /// _presentationCandidatesForLabels under the write lock. The steps are: navigation mode
        /// first, then the filter panel, then the slide list update for advanced search.
        /// </summary>
        private void UpdateFilteredPresentations(string searchText)
        {
            // If no navigation mode is selected, every presentation is used.
            var presList = Presentations;
            try
            {
                MediaLibraryTopBarVM.RecheckSettings();
                _PresentationsLock.EnterWriteLock();
                FilteredPresentations.Clear();
                _propertyDataFilteredDict.Clear();

                if (SelectedNavigationViewMode != null)
                {
                    presList = GetNavFilteredPresentations(Presentations, SelectedNavigationViewMode.Mode);
                }

                if (_mediaLibraryFiltersViewModel.IsFiltersApplied)
                {
                    // The filter panel returns three id sets: ids passing every filter, ids still
                    // available for property values, and the presentations to count for labels.
                    var (filteredPresIds, availablePresIds, labelCandidates) = _mediaLibraryFiltersViewModel.GetFilteredPresentations(presList);

                    // Entries with an empty PresId are skipped. When several entries share an id,
                    // only the first is kept.
                    _propertyDataFilteredDict = presList.Where(item => item.PresId.IsSomething()).Where(item => availablePresIds.Contains(item.PresId)).GroupBy(item => item.PresId).ToDictionary(g => g.Key, g => g.First());

                    FilteredPresentations.AddRange(presList.Where(x => x != null && filteredPresIds.Contains(x.PresId)));

                    _presentationCandidatesForLabels.Clear();
                    _presentationCandidatesForLabels.AddRange(labelCandidates);
                }
                else
                {
                    FilteredPresentations.AddRange(presList);
                    _presentationCandidatesForLabels.Clear();
                    _presentationCandidatesForLabels.AddRange(presList);
                }

                if (MediaLibraryTopBarVM.IsAllowingAdvancedSearch)
                {
                    // The slide list is given the search text and the ids that passed filtering,
                    // so slide search stays within the same presentations.
                    SlideListVM.SetFilteredPresentationIds(searchText, [.. FilteredPresentations.Select(x => x.PresId)]);
                }
            }
            finally
            {
                _PresentationsLock.ExitWriteLock();
            }

            // Filter value visibility is computed from the navigation-filtered list, before filter
            // panel narrowing, and runs on the UI thread after the lock is released.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                _mediaLibraryFiltersViewModel.UpdateFilterValueVisibility(presList);
            });
        }

        /// <summary>
        /// Returns a new list for each known mode. For any other mode, the input list itself is
        /// returned, not a copy.
        /// </summary>
        private List<IMediaLibraryClmPresentationViewModel> GetNavFilteredPresentations(List<IMediaLibraryClmPresentationViewModel> AllPresentations, NavigationPaneViewModes viewMode)
        {
            switch (viewMode)
            {
                // Local media and CLM presentations share one rule: exclude training items and
                // items with a website-type key message.
                case NavigationPaneViewModes.LocalMedia or
                    NavigationPaneViewModes.CLMPresentations:
                    return [.. AllPresentations.Where(x => !x.IsTraining && !HasWebsiteTypeKeyMessage(x))];
                case NavigationPaneViewModes.MyPresentations:
                    return [.. AllPresentations.Where(x => _customPresentationService.GetIsPresentationViewableInMyPresentations(x.Presentation) && !x.IsTraining && !HasWebsiteTypeKeyMessage(x))];
                case NavigationPaneViewModes.Favorites:
                    // The Favorites, Recent and Training modes do not exclude website-type key
                    // messages.
                    return [.. AllPresentations.Where(x => x.IsFavorite && !x.IsTraining)];
                case NavigationPaneViewModes.Recent:
                    // Only the MaxConversationHistoryCount most recently opened presentations are
                    // kept, then sorted by name. For example, with a limit of 10 and 25 opened
                    // items, the latest 10 are shown alphabetically.
                    return [.. AllPresentations.Where(x => x.LastOpened != null && !x.IsTraining)
                                                 .OrderByDescending(x => x.LastOpened!.Value)
                                                 .Take(MaxConversationHistoryCount)
                                                 .OrderBy(x => x.Name)];
                case NavigationPaneViewModes.Training:
                    return [.. AllPresentations.Where(x => x.IsTraining)];
                case NavigationPaneViewModes.WebsitePresentations:
                    return [.. AllPresentations.Where(x => x.IsWebsitePresentation)];
            }
            return AllPresentations;
        }

        /// <summary>
        /// With more than one item selected, both the current and the remembered selection are
        /// cleared. With exactly one selected and saving requested, that item is remembered as
        /// PreviousSingleSelectedPresentation. A null selection changes nothing.
        /// </summary>
        private void PreFilter(bool saveSingleSelection)
        {
            if (SelectedPresentations?.Count() > 1)
            {
                PreviousSingleSelectedPresentation = null;
                SelectedPresentation = null;
            }
            else
            {
                if (SelectedPresentations?.Count() == 1 && saveSingleSelection)
                {
                    PreviousSingleSelectedPresentation = SelectedPresentation;
                }
            }
        }
    }
}
