/*
 * Builds and opens the media library's presentation list and handles the actions hung off each
 * presentation view model. GetPresentations loads presentations through the custom presentation
 * service, filters them by expiry, duplicate id, date window and sub-presentation integrity, wires
 * each view model's callbacks back into this class, and fills the shared `_allPresentations` list.
 * That list, together with `_sharedSourceKeyMessages`, is later read by citation lookup, opening,
 * sub-presentation setup and downloads, so GetPresentations must run before those. The rest covers
 * downloads, label popups, filter re-application and cleanup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using DynamicData;
using DynamicData.Binding;
using Microsoft.UI.Xaml;
using ReactiveUI;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Enums;
using Tortenex.CrmDesktop.Common.Entities;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Utilities;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Models;
using MelneDor.Common;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Constants;
using MelneDor.Common.Applications.Enums;
using MelneDor.Common.Applications.Factories;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Constants;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.Views;
using SeltaVo.AI;
using SeltaVo.Constants;
using SeltaVo.Data;
using SeltaVo.Model;
using SeltaVo.Presentation;
using SeltaVo.Service;
using SeltaVo.Services;
using SeltaVo.ViewModel;
using SeltaVo.ViewModels.MediaLibrary;
using ClmUtils = ClmPlayer.Utils.ClmUtils;
using ClmPresentState = Tortenex.CrmDesktop.Common.Features.ClmPresentState;
using MediaType = Tortenex.CrmDesktop.Common.Features.MediaType;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public partial class MediaLibraryViewModel : BindableBaseThreadSafe, IMediaLibraryViewModel, IMediaLibraryViewModelCommon,
        ISendPresentationParentContainer, INewPresentationNaming, IMediaUpdateTrigger, IMediaLibraryPresentationProvider
    {

        /// <summary>
        /// Maps an AI citation to a playable slide. Only two object types are recognised, and any
        /// other type returns null. The slide is always taken from a presentation already in
        /// `_allPresentations`, so nothing is found before GetPresentations has filled that list.
        /// </summary>
        public PresentationSlide FindCitationSlide(MediaAiCitation citation)
        {
            // Empty or missing type or id means there is nothing to look up.
            if (citation == null ||
                citation.ObjectType.IsNothing() ||
                citation.ObjectId.IsNothing())
            {
                return null;
            }

            
            IMediaLibraryClmPresentationViewModel presentationVm = null;
            LogicalPresentationSlide logicalSlide = null;

            // A slide citation carries the logical slide id itself, so the first presentation
            // holding a slide with that id wins. If several presentations share the slide, list
            // order decides which one is used.
            if (citation.ObjectType == "clm_presentation_slide__v")
            {
                foreach (var pres in _allPresentations)
                {
                    var found = pres.Slides?.FirstOrDefault(x => x.Id == citation.ObjectId);

                    if (found != null)
                    {
                        presentationVm = pres;
                        logicalSlide = found;
                        break;
                    }
                }
            }
            else if (citation.ObjectType == "binder_node__sys")
            {
                // A binder node citation goes through the database first. Single quotes in the id
                // are doubled before it is placed in the SQL literal, so an id of a'b is queried
                // as 'a''b'.
                MBinderNode node =
                    _dataBaseService.Query<MBinderNode>(
                        _dataBaseService.MainDbConn,
                        $"SELECT * FROM {"binder_node__sys"} WHERE id = '{citation.ObjectId.Replace("'", "''")}'")?.FirstOrDefault();

                // A node without a valid presentation id cannot be tied to any loaded
                // presentation.
                if (node == null || !node.HasValidPresId)
                {
                    return null;
                }

                
                presentationVm = _allPresentations.FirstOrDefault(p =>
                    p.Presentation.Id == node.PresentationId);
                if (presentationVm == null) return null;

                
                // The slide is matched on the content id of its backing document, not on slide id.
                // This leaves logicalSlide null when no slide shares the node's content id.
                logicalSlide = presentationVm.Slides?
                    .FirstOrDefault(s => s.DocBackingObject?.content_id__sys == node.content_id__sys);
            }
            
            // Both branches end here. A slide without a key message has no media to play, so it is
            // treated the same as not found.
            if (presentationVm == null || logicalSlide?.KeyMessage == null)
                return null;

            
            MediaType mediaType =
                ClmUtils.GetMediaType(logicalSlide.KeyMessage, _fileSystemService,
                    logicalSlide.KeyMessage.IsWebsitePresentationSupported);
            // Called before the presentation's status and last-opened values are read into the new
            // slide.
            presentationVm.TriggerInitialStatusLoad();
            return new PresentationSlide(presentationVm.Presentation, logicalSlide, logicalSlide.KeyMessage,
                mediaType, presentationVm.LastOpened, presentationVm.LastOpenedFormated, presentationVm.Status,
                DownloadSlide);
        }

        
        
        /// <summary>
        /// Rebuilds `_allPresentations` from the service and returns only the viewable ones, each
        /// prepared for display. Any exception is logged and null is returned, so callers must
        /// handle a null list as well as an empty one.
        /// </summary>
        public List<IMediaLibraryClmPresentationViewModel> GetPresentations()
        {
            try
            {
                var timer = Stopwatch.StartNew();
                getSharedSourceKeMessages();
                
                // Later shared-resource lookups call FirstOrDefault on this list, so a null result
                // from the service is replaced with an empty list.
                if(_sharedSourceKeyMessages == null)
                {
                    _sharedSourceKeyMessages = new List<LogicalKeyMessage>();
                }
                timer.Restart();
                var service = ServiceLocator.Current.GetInstance<ICustomPresentationService>();
                var presentationsList = service
                    .GetPresentations()
                    .OrderBy(x => x.Name)
                    .ToList();

                // Viewability is checked once per presentation here. Membership is later tested
                // against the view models' Presentation objects, so that test depends on how
                // LogicalPresentation compares for equality.
                var viewablePresentations = new HashSet<LogicalPresentation>(presentationsList.Where(service.GetIsPresentationViewable));

                _allPresentations = new List<IMediaLibraryClmPresentationViewModel>();

                var allPresentations = new Dictionary<string, IMediaLibraryClmPresentationViewModel>();

                // A date is honoured only when its field definition exists. Without a definition
                // the presentation is shown whatever the date holds.
                var startDateFls = ServiceLocator.Current.GetInstance<IClmConfigService>().GetPresentationFieldDefn("start_date__v") != null;
                var endDateFls = ServiceLocator.Current.GetInstance<IClmConfigService>().GetPresentationFieldDefn("end_date__v") != null;

                var today = DateTime.Now.Date;

                foreach (var presentation in presentationsList)
                {
                    // Expired presentations, blank ids and repeats of an id already kept are
                    // skipped. For a repeated id the first presentation in name order is kept.
                    if (!presentation.IsExpired && presentation.Id.IsSomething() &&
                        !allPresentations.ContainsKey(presentation.Id) &&
                        ShouldDisplayByStartDateAndEndDate(presentation, today, startDateFls, endDateFls))
                    {
                        // Every view model gets callbacks into this class. Download, labels,
                        // selection, opening, duplication and deletion all route back here.
                        var newPres = new MediaLibraryClmPresentationViewModel(presentation, _fileSystemService, _messageService, _dataBaseService, _mediaService, _keyMessageDownloadStatusManager,
                            _favoritesUtils, _usageDataUtils, _metadata, _mediaTypeUtils, _labelUtils, this, _logger,
                            _customPresentationService, this)
                        {
                            DownloadPresentation = downloadPres,
                            OpenAddLabels = openAddLabels,
                            SubPresentations = new List<MediaLibraryClmPresentationViewModel>(),
                            SharedResourceKeyMsgs = new List<LogicalKeyMessage>(),
                            UpdateSelectedPresentation = UpdateSelectedPresentation,
                            UpdateSelectedPresentations = UpdateSelectedPresentations,
                            OpenSelectedPresentation = OpenSelectedPresentation,
                            IsStatusColumnEnabled = IsStatusColumnEnabled,
                            RefreshSlideLastOpenedDate = RefreshSlideLastOpenedDate,
                            DuplicatePresentation = duplicatePresentation,
                            DeletePresentationCommand = DeletePresentationCommand,
                        };

						if (!allPresentations.TryAdd(newPres.PresId, newPres))
						{
							_logger.Error($"Presentation {presentation.Id} - {presentation.Name} already exists in {allPresentations.GetType().Name} collection");
						}
                    }
                }

                timer.Restart();
                // Only ids referenced as sub-presentations by some presentation, and also kept by
                // the filter above, become lookup entries.
                _subPresentationsDict = new Dictionary<string, IMediaLibraryClmPresentationViewModel>();
                var allSubPresIds = new HashSet<string>();
                foreach (var pres in presentationsList)
                {
                    allSubPresIds.UnionWith(pres.SubPresentationIds);
                }

                foreach (var presId in allSubPresIds)
                {
                    if (allPresentations.ContainsKey(presId))
                    {
                        _subPresentationsDict.Add(presId, allPresentations[presId]);
                    }
                }

                // A presentation pointing at any sub-presentation that was filtered out or never
                // loaded is dropped. For example, if P lists sub ids A and B and only A survived,
                // P is removed. If P is itself some other presentation's sub-presentation, it is
                // also removed from the lookup.
                foreach (var pres in presentationsList)
                {
                    var hasPresenceOfBadSubpres = false;
                    foreach (var subPresId in pres.SubPresentationIds)
                    {
                        if (!_subPresentationsDict.ContainsKey(subPresId))
                        {
                            hasPresenceOfBadSubpres = true;
                            break;
                        }
                    }

                    if (hasPresenceOfBadSubpres)
                    {
                        // we remove any presentation that contains a bad sub pres id
                        allPresentations.Remove(pres.Id);
                        if (_subPresentationsDict.ContainsKey(pres.Id))
                        {
                            _subPresentationsDict.Remove(pres.Id);
                        }
                    }
                }

                _allPresentations =
                    new List<IMediaLibraryClmPresentationViewModel>(allPresentations.Select(x => x.Value));

                timer.Restart();
                // `_allPresentations` keeps non-viewable presentations too, because
                // sub-presentation lookups and the CLM player need them. Only the viewable subset
                // is returned and prepared.
                var presentations =
                    _allPresentations.Where(x => viewablePresentations.Contains(x.Presentation)).ToList();
                timer.Restart();
                foreach (var presentation in presentations)
                {
                    PreparePresentation(presentation);
                }

                return presentations;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Opens by id from outside the library list. The auto-launch setting is always ignored on
        /// this path.
        /// </summary>
        public async Task OpenPresentation(string presId, string keyMsgMediaFileName)                                      
        {
            var openPresentation = GetPresentation(presId);
            if (openPresentation != null)
            {
                await OpenPresentation(openPresentation, keyMsgMediaFileName, true);
            }
        }

        /// <summary>
        /// Opens a presentation in the CLM player and then jumps to the key message media file. A
        /// presentation that is neither downloaded nor a website presentation is never opened. The
        /// user is asked to download it unless it is both flagged as error and has error status,
        /// and in that case nothing happens.
        /// </summary>
        public async Task OpenPresentation(IMediaLibraryClmPresentationViewModel pres, string keyMsgMediaFileName, bool ignoreAutoLaunchSetting = false)
        {
            if (!pres.IsDownloaded && !pres.IsWebsitePresentation)
            {
                if (!pres.IsError || pres.Status != PresentationStatus.PresentationError)
                {
                    await PromptUserToDownload(pres);
                }
                return;
            }
            
            SelectedPresentation = pres;

            var goToSlideParams = new GoToSlideParameters
            {
                IgnoreAutoLaunchSetting = ignoreAutoLaunchSetting
            };

            // The player receives the whole loaded list and the shared key messages, so it can
            // resolve content beyond the selected presentation.
            var didLaunchClmPlayer = _clmPlayerService.LaunchClmPlayer(SelectedPresentation,
                _allPresentations, _sharedSourceKeyMessages, goToSlideParams, ClmPlayerEditMode.None);
            
            if (didLaunchClmPlayer)
            {
                // Navigation to the requested file happens only when the presentation is allowed
                // in the call. Otherwise the player is told to mark it unavailable.
                if (SelectedPresentation.IsAllowedByCall)
                {
                    await _clmPlayerService.ClmPlayerGoToSlide(SelectedPresentation, keyMsgMediaFileName);
                }
                else
                {
                    _clmPlayerService.MakeUnavailable4Call(SelectedPresentation);
                }
            }
            else
            {
                // A failed launch is logged locally and also uploaded as bad data, tagged with the
                // presentation id.
                var engageLogService = ServiceLocator.Current.GetInstance<IEngageLogUploadService>();
                var log =
                    $"Failed to open the presentation, presId '{pres.Presentation.PresentationId}'";
                _logger.Error(log);
                engageLogService.UploadLog(EngageLogMessageType.BadData, log);
            }
        }

        /// <summary>
        /// Decides visibility by the optional date window. Both bounds are inclusive and compared
        /// by date only, so times of day are ignored. With start three days ago and end today, the
        /// result is true. With only an end date of yesterday, the result is false. With neither
        /// bound in use, the result is always true.
        /// </summary>
        private bool ShouldDisplayByStartDateAndEndDate(LogicalPresentation pres, DateTime today, bool startFls,
            bool endFls)
        {
            DateTime? start = startFls ? pres.StartDate : null;
            DateTime? end = endFls ? pres.EndDate : null;

            if (start == null && end == null)
            {
                return true;
            }

            if (start != null && end != null)
            {
                return start.Value.Date <= today && today <= end.Value.Date;
            }

            if (start != null && end == null)
            {
                return start.Value.Date <= today;
            }

            // Reached only when start is null and end is not, so end.Value cannot throw here.
            return end.Value.Date >= today;
        }

        private void OpenSelectedPresentation(MediaLibraryClmPresentationViewModel pres, ClmPlayerEditMode clmPlayerEditMode, ClmPresentState clmPresentState)
        {
            // Forwards the edit mode and present state to launchClmPlayer, which works from the
            // current selection.
            launchClmPlayer(clmPlayerEditMode, clmPresentState);
        }

        /// <summary>
        /// Replaces the presentation's shared resource list with the loaded shared key messages its
        /// key messages refer to. Ids with no loaded match are dropped silently.
        /// `_sharedSourceKeyMessages` must be non-null, which GetPresentations ensures.
        /// </summary>
        private void initSharedResources(IMediaLibraryClmPresentationViewModel pres)
        {
            var sharedSourceKeyMessageIds =
                pres.KeyMessages.Where(x => x.SharedResource.IsSomething()).Select(x => x.SharedResource).ToHashSet();
            var sharedSourceKeyMessages = new List<LogicalKeyMessage>();
            if (sharedSourceKeyMessageIds.Count() > 0)
            {
                foreach (var sharedResourceId in sharedSourceKeyMessageIds)
                {
                    var res = _sharedSourceKeyMessages.FirstOrDefault(x => x.KeyMessageId == sharedResourceId);
                    if (res != null)
                    {
                        sharedSourceKeyMessages.Add(res);
                    }
                }
            }

            pres.SharedResourceKeyMsgs = sharedSourceKeyMessages;
        }

        private void initUnsavedSharedResources(IMediaLibraryClmPresentationViewModel pres)
        {
            // Same mapping as initSharedResources. Blank ids are removed and repeats collapse to
            // one lookup.
            var sharedSourceKeyMessageIds = pres.KeyMessages
                .Select(x => x.SharedResource).Distinct().Where(x => !string.IsNullOrEmpty(x));
            var sharedSourceKeyMessages = new List<LogicalKeyMessage>();
            if (sharedSourceKeyMessageIds.Count() > 0)
            {
                foreach (var sharedResourceId in sharedSourceKeyMessageIds)
                {
                    var res = _sharedSourceKeyMessages.FirstOrDefault(x => x.KeyMessageId == sharedResourceId);
                    if (res != null)
                    {
                        sharedSourceKeyMessages.Add(res);
                    }
                }
            }

            pres.SharedResourceKeyMsgs = sharedSourceKeyMessages;
        }

        /// <summary>
        /// Fills sub-presentations from the presentation's own sub-presentation id list, in that
        /// list's order. It does nothing when the presentation has none or already has a non-empty
        /// list, so a second call keeps the first result. Each dictionary value must be a
        /// MediaLibraryClmPresentationViewModel, or the casts throw InvalidCastException.
        /// </summary>
        private void initSubPresentations(MediaLibraryClmPresentationViewModel pres, Dictionary<string, IMediaLibraryClmPresentationViewModel> subPresentationsDict)
        {
            if (!pres.HasSubPres)
            {
                return;
            }

            if (pres.SubPresentations != null && pres.SubPresentations.Count() > 0)
            {
                return;
            }

            var subPresIds = pres.Presentation.SubPresentationIds;
            var subPresentations = new List<IMediaLibraryClmPresentationViewModel>();
            foreach (var subPresId in subPresIds)
            {
                if (subPresentationsDict.TryGetValue(subPresId, out var subPres))
                {
                    subPresentations.Add(subPres);
                    // Each sub-presentation gets its shared resources resolved as it is attached,
                    // so the player can use it directly.
                    initSharedResources((MediaLibraryClmPresentationViewModel)subPres);
                }
            }

            pres.SubPresentations = subPresentations.Cast<MediaLibraryClmPresentationViewModel>().ToList();
        }

        private void initSubFromSlidesPresentations(MediaLibraryClmPresentationViewModel pres, Dictionary<string, IMediaLibraryClmPresentationViewModel> subPresentationsDict)
        {
            // whenever our presentation is created from slides (not from a binder) we still want to have the possibility to map
            // that presentation to an actual sub presentation. This is usefull in 2 cases:
            // 1. a presentation that was introduced in the main presentation by a user (instead of by a pipeline user)
            // 2. whenever we create a test media library package (dev usage only), we usually override the sub presentation id by 1 filter
            var subPresIds = pres.Slides.Select(x => x.SubPresentationId).Distinct()
                .Where(x => !string.IsNullOrEmpty(x));

            var subPresentations = new List<IMediaLibraryClmPresentationViewModel>();
            foreach (var subPresId in subPresIds)
            {
                if (subPresentationsDict.TryGetValue(subPresId, out var subPres))
                {
                    subPresentations.Add(subPres);
                    initUnsavedSharedResources((MediaLibraryClmPresentationViewModel)subPres);
                }
            }

            pres.SubPresentations = subPresentations.Cast<MediaLibraryClmPresentationViewModel>().ToList();
        }

        private void openAddLabels(MediaLibraryClmPresentationViewModel pres)
        {
            var addLabelAvm = new List<MediaLibraryClmPresentationViewModel>() {pres};
            openAddLabels(addLabelAvm);
        }

        /// <summary>
        /// The label dialog works on presentation ids, not view models.
        /// </summary>
        private void openAddLabels(List<MediaLibraryClmPresentationViewModel> presentations)
        {
            AddLabelVM.OpenAddLabels(presentations.Select(x => x.PresId).ToList());
        }

        /// <summary>
        /// Starts a background download of the presentation plus any presentations sharing its
        /// external id, without waiting for it. The catch covers only the lookup and scheduling,
        /// not the download, and the UI update runs as soon as the download is scheduled.
        /// </summary>
        public void downloadPres(IMediaLibraryClmPresentationViewModel pres)
        {
            if (pres == null) return;
            try
            {
                var presToDL = FindRelatedMultiProductPresentations(pres);
                
                Task.Run(() =>
                {
                    downloadPresentations(presToDL, false);
                });

                UpdateBackgroundUI();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void downloadPresWithTask(IMediaLibraryClmPresentationViewModel pres, out Task result)
        {
            // The caller always gets a Task. For a null presentation or a failure before the
            // download starts, this Task is already completed, so awaiting it returns at once.
            result = Task.CompletedTask;
            if (pres == null) return;
            
            try
            {
                var presToDL = FindRelatedMultiProductPresentations(pres);
                // The returned task is the download task itself, so awaiting it waits for
                // downloadPresentations to finish and surfaces its exceptions.
                result = Task.Run(() =>
                {
                    downloadPresentations(presToDL, false);
                });

                UpdateBackgroundUI();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// The given presentation always comes first. Others in Presentations with a different
        /// PresId are added when both external ids are non-blank and equal. For example, P1 and P2
        /// with the same external id give [P1, P2], while a blank id on P1 gives just [P1].
        /// </summary>
        private List<IMediaLibraryClmPresentationViewModel> FindRelatedMultiProductPresentations(IMediaLibraryClmPresentationViewModel pres)
        {
            var relatedPres = new List<IMediaLibraryClmPresentationViewModel>() { pres };
            relatedPres.AddRange(Presentations.Where(p => p.PresId != pres.PresId && !string.IsNullOrWhiteSpace(p.Presentation.VaultExternalId) && !string.IsNullOrWhiteSpace(pres.Presentation.VaultExternalId) && p.Presentation.VaultExternalId.Equals(pres.Presentation.VaultExternalId)));
            return relatedPres;
        }

        private void getSharedSourceKeMessages()
        {
            _sharedSourceKeyMessages = ServiceLocator.Current.GetInstance<ICustomPresentationService>().GetSharedSourceKeyMessages();
        }

        private void clearPresentationCache()
        {
            // Empties the loaded list, sets the reload flag atomically and drops the shared key
            // messages. GetPresentations fetches those again before use.
            _presentations.Clear();
            Interlocked.Exchange(ref _shouldLoadPresentations, 1);
            _sharedSourceKeyMessages = null;
        }

        /// <summary>
        /// Detaches child view models, the sync event handler and each presentation. Everything
        /// sits in one try, so an exception in one step skips the steps after it and is only
        /// logged.
        /// </summary>
        public void CleanUp()
        {
            try
            {
                _sendPresentationVM?.CleanUp();

                MediaLibraryTopBarVM?.CleanUp();

                if (_sync != null) {
                    // Unsubscribing stops sync completion from calling back into this instance
                    // after cleanup.
                    _sync.SyncFinished -= syncFinished;
                }
                if (_presentations != null)
                {
                    foreach (var pres in _presentations)
                    {
                        pres?.CleanUp();
                    }
                }

                _sharePresentationDataService?.CleanUp();

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private Dictionary<string, SObject> getPresentationsFromDB(IEnumerable<string> presentationIds)
        {
            Dictionary<string, SObject> presentations = null;
            // Builds an IN list with single quotes doubled. Ids a and b'c give id IN ('a','b''c').
            // A null id becomes an empty literal, and an empty input gives id IN ('').
            string whereClause = "id IN ('" + string.Join("','", presentationIds.Select(id => id?.Replace("'", "''"))) + "')";
            var sObjects = _dataBaseService.QueryVObject(_dataBaseService.MainDbConn, whereClause, "clm_presentation__v");
            if (sObjects != null)
            {
                // Keyed by id. Null is returned when the query returns null, and duplicate ids
                // would make ToDictionary throw.
                presentations = sObjects.ToDictionary(x => x.id);
            }

            return presentations;
        }

        private void openCreateLabelPopup()
        {
            CreateLabelVM.IsCreateLabelsOpen = true;
        }

        private void onLabelCreated(string newLabelName)
        {
            refreshLabelName(null, newLabelName);
        }

        /// <summary>
        /// A missing original name means a new label, which is added to the filters. A missing new
        /// name does nothing. Otherwise the first label whose name exactly equals the original is
        /// renamed, and no match is ignored.
        /// </summary>
        private void refreshLabelName(string originalLabelName, string newLabelName)
        {
            if (string.IsNullOrEmpty(originalLabelName))
            {
                _mediaLibraryFiltersViewModel.AddNewLabel(newLabelName);
                return;
            }

            if (string.IsNullOrEmpty(newLabelName))
            {
                return;
            }

            var labelVm = _mediaLibraryFiltersViewModel.Labels.FirstOrDefault(x => x.Name.Equals(originalLabelName));
            labelVm?.UpdateLabelName(newLabelName);
        }

        /// <summary>
        /// Re-runs the current search after a filter change. Any running operation is cancelled
        /// first, and the first call after SkipFirstApplyFiltersSearch is set only clears the flag.
        /// Because the method is async void, callers cannot await it.
        /// </summary>
        private async void applyFilters()
        {
            Cancel.ExecuteSafe();

            if (SkipFirstApplyFiltersSearch)
            {
                SkipFirstApplyFiltersSearch = false;
            }
            else if (MediaLibraryTopBarVM.IsSearchAdvanced &&
                     IsShowingAdvancedResults &&
                     _LastParameterizedSearchResponse != null)
            {
                UpdateFilteredPresentations(_LastParameterizedSearchResponse.SearchTerm);
                _LastParameterizedSearchResponse.Slides = RefreshAdvancedSearchResults(_LastParameterizedSearchResponse);
                PerformAdvancedSearchComplete(_LastParameterizedSearchResponse);
            }
            else
            {
                Search.ExecuteSafe(MediaLibraryTopBarVM.StandardSearchText);
            }

            // The visibility, label count and search-mode updates run on the UI thread after a
            // fixed 75 ms pause. Their exceptions are logged instead of escaping the dispatcher
            // callback.
            await Task.Delay(75);

            await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
            {
                try
                {
                    RaisePropertyChanged(nameof(NotShareMessage));
                    UpdateIsPresentationsVisible();
                    UpdateLabelDirectoryCounts();
                    UpdateTextSearchModeIfNeeded();
                }
                catch (Exception ex)
                {
                    _logger.WriteException(ex);
                }
            });
        }

        /// <summary>
        /// The My Presentations view falls back from advanced to standard text search.
        /// </summary>
        private void UpdateTextSearchModeIfNeeded()
        {
            if (_selectedNavigationViewMode?.Mode == NavigationPaneViewModes.MyPresentations &&
                MediaLibraryTopBarVM?.TextSearchMode == TextSearchMode.Advanced)
            {
                MediaLibraryTopBarVM.TextSearchMode = TextSearchMode.Standard;
            }
        }
    }
}
